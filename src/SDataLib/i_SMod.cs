using System.Collections.Generic;
namespace SData
{
    /// <summary>
    /// хранит данные о технологических и автоматных операторах,
    /// структуре программы из них, параметрах автоматных и технологических операторов
    /// </summary>
    /// <description>
    /// <para>Свойства класса</para>
    /// <para>"kwkon", "int" - используемый символ конца строки непечатный и зависит от архитектуры</para>
    /// <para>"ngkon", "int" - затраты на организацию конца программы (по умолчанию 6)</para>
    /// <para>"tpsmod", "string" - типовая структура программы</para>
    /// <para>"dlsmod", "int" - длина структуры программы</para>
    /// <para>"adsmod", "int" - число автоматных операторов структуры программы</para>
    /// <para>"dlpara", "int" - длина описания параметров автоматных операторов структуры программы</para>
    /// <para>"adpar", "int" - число параметров автоматных операторов структуры программы</para>
    /// <para>"dltsep", "int" - длина описания технологических операторов структуры программы</para>
    /// <para>"adtsep", "int" - число технологических операторов структуры программы</para>
    /// <para>"dlgras", "int" - длина описания функциональных операторов структуры программы (не используется)</para>
    /// <para>"adgras", "int" - число функциональных операторов структуры программы (не используется)</para>
    /// </description>
    [System.Serializable]
    public class i_SMod
    {
        /// <summary>_id здесь - индекс для списка</summary>
        int _id;
        /// <summary>
        /// These collections are shared, and each instance reads and writes only the entry at _id.
        /// The dictionary getters throw KeyNotFoundException when no entry for _id exists, while
        /// the setters add one.
        /// </summary>
        List<m_SModMng.OPSTRM> _opstrm;

        Dictionary<int, List<int>> _tsep;

        Dictionary<int, List<int>> _para;

        Dictionary<int, Dictionary<string, List<string>>>
            _matr_prop;

        Dictionary<int, Dictionary<string, List<string>>>
            _justMatr_prop; 
        Dictionary<int, Dictionary<string, List<string>>>
            _justNotMatr_prop; 
        Dictionary<int, Dictionary<string, List<string>>>
            _matr_graf;

        /// <summary>
        /// Each status list must have an element at _id, or every property touching added, modified
        /// or deleted throws ArgumentOutOfRangeException.
        /// </summary>
        List<bool> _deleted, _added, _modified;
        /// <summary>Создает объект данного класса</summary>
        public i_SMod(int id, List<m_SModMng.OPSTRM> opstrm, Dictionary<int, List<int>> tsep, Dictionary<int, List<int>> para, Dictionary<int, Dictionary<string, List<string>>> matr_prop, Dictionary<int, Dictionary<string, List<string>>> justMatr_prop, Dictionary<int, Dictionary<string, List<string>>> justNotMatr_prop, 
            Dictionary<int, Dictionary<string, List<string>>> matr_graf, List<bool> added_status, List<bool> deleted_status, List<bool> modified_status)
        {
            // References to the given collections are kept, not copies. Changes made through this
            // object appear in the caller's collections and in every other i_SMod built from them.
            _id = id;
            _opstrm = opstrm;
            _tsep = tsep;
            _para = para;
            _matr_prop = matr_prop;
            _justMatr_prop = justMatr_prop;
            _justNotMatr_prop = justNotMatr_prop;
            _matr_graf = matr_graf;
            _added = added_status;
            _deleted = deleted_status;
            _modified = modified_status;
        }
        #region Матрицы связности
        /// <summary>
        /// "matr_prop", "string" - матрица связности
        /// </summary>
        public Dictionary<string, List<string>> SMod
        {
            // Replacing a matrix or an operator list does not mark the structure as modified. Only
            // the scalar properties in the Свойства region do.
            get { return _matr_prop[_id]; }
            set { _matr_prop[_id] = value; }
        }
        public Dictionary<string, List<string>> justSMod
        {
            get { return _justMatr_prop[_id]; }
            set { _justMatr_prop[_id] = value; }
        }
        public Dictionary<string, List<string>> justNotSMod
        {
            get { return _justNotMatr_prop[_id]; }
            set { _justNotMatr_prop[_id] = value; }
        }
        /// <summary>
        /// "matr_graf", "string" - матрица расширенной графической структуры 
        /// </summary>
        public Dictionary<string, List<string>> GRas
        {
            get { return _matr_graf[_id]; }
            set { _matr_graf[_id] = value; }
        }
        #endregion
         #region Информация по операторам
        /// <summary>
        /// "tsep", "int" - технологические операторы заданные в матрице связности и технологической карты
        /// </summary>
        public List<int> Atsep
        {
            get { return _tsep[_id]; }
            set { _tsep[_id] = value; }
        }
        /// <summary>
        /// "para", "int" - параметры автоматных операторов
        /// </summary>
        public List<int> Apara
        {
            get { return _para[_id]; }
            set { _para[_id] = value; }
        }
        #endregion
        /// <summary> Статус удаления </summary>
        public bool deleted
        {
            get { return _deleted[_id]; }
            set
            {
                _deleted[_id] = value;
            }
        }
        /// <summary> Статус изменения </summary>
        public bool modified
        {
            get { return _modified[_id]; }
            set
            {
                _modified[_id] = value;
            }
        }
        /// <summary> Статус добавления </summary>
        public bool added
        {
            get { return _added[_id]; }
            set
            {
                _added[_id] = value;
            }
        }
        /// <summary>
        /// true sets all three status flags and false clears them. These setters do not affect each
        /// other, so their order does not matter.
        /// </summary>
        public void SetActions(bool done)
        {
            deleted = done;
            modified = done;
            added = done;
        }
        #region Свойства
        /// <summary> используемый символ конца строки непечатный и зависит от архитектуры </summary>
        public int kwkon
        {
            get { return _opstrm[_id].kwkon; }
            set
            {
                // Unlike i_Parameter, modified is raised on every assignment to an item not marked
                // added, even when the value is unchanged.
                if (!added)
                    modified = true;
                // Assigning a field through the list indexer compiles only because OPSTRM is a
                // reference type, so this changes the shared element in place.
                _opstrm[_id].kwkon = value;
            }
        }
        /// <summary> Константы из списка operatorConstants , т.ч. "adkon","Номер автоматного оператора, которому будет приписана его константная составляющая (ноль - фиктивный автоматный оператор, добавляемый за счет затрат (постоянных и на одну (самую первую) строку) на выполнение описаний списка параметров, определения набора допустимых символов и задания начала автоматной программы  </summary>
        public int adkon
        {
            get { return _opstrm[_id].adkon; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].adkon = value;
            }
        }
        /// <summary> затраты на организацию конца программы (по умолчанию 6) </summary>
        public int ngkon
        {
            get { return _opstrm[_id].ngkon; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].ngkon = value;
            }
        }
        /// <summary> типовая структура программы </summary>
        public string tpsmod
        {
            get { return _opstrm[_id].tpsmod; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].tpsmod = value;
            }
        }
        /// <summary> длина структуры программы </summary>
        public int dlsmod
        {
            get { return _opstrm[_id].dlsmod; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].dlsmod = value;
            }
        }
        /// <summary> число автоматных операторов структуры программы </summary>
        public int adsmod
        {
            get { return _opstrm[_id].adsmod; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].adsmod = value;
            }
        }
        /// <summary> длина описания параметров автоматных операторов структуры программы </summary>
        public int dlpara
        {
            get { return _opstrm[_id].dlpara; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].dlpara = value;
            }
        }
        /// <summary> число параметров автоматных операторов структуры программы</summary>
        public int adpar
        {
            get { return _opstrm[_id].adpar; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].adpar = value;
            }
        }
        /// <summary> длина описания технологических операторов структуры программы  </summary>
        public int dltsep
        {
            get { return _opstrm[_id].dltsep; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].dltsep = value;
            }
        }
        /// <summary> число технологических операторов структуры программы  </summary>
        public int adtsep
        {
            get { return _opstrm[_id].adtsep; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].adtsep = value;
            }
        }
        /// <summary> длина описания функциональных операторов структуры программы (не используется)</summary>
        public int dlgras
        {
            get { return _opstrm[_id].dlgras; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].dlgras = value;
            }
        }
        /// <summary> число функциональных операторов структуры программы (не используется)</summary>
        public int adgras
        {
            get { return _opstrm[_id].adgras; }
            set
            {
                if (!added)
                    modified = true;
                _opstrm[_id].adgras = value;
            }
        }
    #endregion

}
}
