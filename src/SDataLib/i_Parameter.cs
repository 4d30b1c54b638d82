using System;
using System.Collections.Generic;
namespace SData
{    /// <summary> <para>Представляет собой класс, регламентирующий работу с данными:   парамтеры  </para>    </summary>
    ///   <description>      <para>Поставшик данный представляет собой хранение параметров - идентификаторов и значений    </para>	</description>
    [Serializable]
    public class i_Parameter
    {
        /// <summary>
        /// The lists are held by reference. name, comment, type and control live in the
        /// identification entry at _par_iden_id, while values and status flags live in the value
        /// entry at _par_id. A change to an identification entry is seen by every instance using
        /// that index, but only this value entry's modified flag is raised.
        /// </summary>
        List<c_Parameter_identification> _parameter_iden;
        List<c_Parameter_value> _parameter_value;
        /// <summary>id здесь - индекс для списка</summary>
        int _par_id;
        /// <summary>id идентификатора для данного параметра</summary>
        int _par_iden_id;
        /// <summary>Создает объекта данного класса</summary>
        public i_Parameter(int par_id, int par_iden_id
            , List<c_Parameter_identification> parameter_iden, List<c_Parameter_value> parameter_value)
        {
            _par_id = par_id;
            _par_iden_id = par_iden_id;
            _parameter_iden = parameter_iden;
            _parameter_value = parameter_value;
        }
        /// <summary>id - индекс для списка</summary>
        public int ID
        {
            get { return _par_id; }
        }
        /// <summary> Имя параметра </summary>
        public string name
        {
            get { return _parameter_iden[_par_iden_id].name; }
            set
            {
                // A parameter still marked added is never flagged modified. Otherwise modified is
                // raised only when the new value differs, and no setter here ever clears it.
                if (!added && _parameter_iden[_par_iden_id].name != value)
                    modified = true;
                _parameter_iden[_par_iden_id].name = value;
            }
        }
        /// <summary> Значение параметра (если тип float или int, то value, если строка, то valueTxt) </summary>
        public string value_smart
        {
            // Type 4 is read as text. Any other type formats value_f with up to nine fractional
            // digits and no trailing zeros, e.g. 2.5 gives "2.5" and 3 gives "3", using the
            // current culture's decimal separator.
            get { return _parameter_iden[_par_iden_id].type == 4 ? _parameter_value[_par_id].value_t : String.Format("{0:#0.#########}", _parameter_value[_par_id].value_f); }
            set
            {
                // TryParse always overwrites f, so this starting value is never kept, and text
                // that fails to parse stores 0. Dots become commas first, so parsing relies on the
                // current culture reading a comma as the decimal separator. A null value throws
                // here.
                float f = float.Parse("1234,567");
                float.TryParse(value.Replace('.', ','), out f);
                if (!added && (_parameter_iden[_par_iden_id].type == 4 ? _parameter_value[_par_id].value_t != value.Trim() : _parameter_value[_par_id].value_f != f))
                    modified = true;
                if (_parameter_iden[_par_iden_id].type == 4)
                    _parameter_value[_par_id].value_t = value.Trim();
                else _parameter_value[_par_id].value_f = f;
            }
        }
        /// <summary> Значения параметра (если тип float или int) </summary>
        public string value
        {
            get { return String.Format("{0:#0.#########}", _parameter_value[_par_id].value_f); }
            set
            {
                float f = float.Parse("1234,567");
                float.TryParse(value.Replace('.', ','), out f);
                if (!added && _parameter_value[_par_id].value_f != f)
                    modified = true;
                _parameter_value[_par_id].value_f = f;
            }
        }
        /// <summary> Значения параметра (если тип string) </summary>
        public string valueTxt
        {
            get { return _parameter_value[_par_id].value_t; }
            set
            {
                // The comparison uses the trimmed text, so assigning " a " over "a" does not raise
                // modified.
                if (!added && _parameter_value[_par_id].value_t != value.Trim())
                    modified = true;
                _parameter_value[_par_id].value_t = value.Trim();
            }
        }
        /// <summary> Значения параметра (если тип string) при первоначальном запуске </summary>
        public string valueTxtDef
        {
            get { return _parameter_value[_par_id].value_t_sav; }
            set
            {
                if (!added && _parameter_value[_par_id].value_t_sav != value.Trim())
                    modified = true;
                _parameter_value[_par_id].value_t_sav = value.Trim();
            }
        }
        /// <summary> Значения параметра (если тип float или int) при первоначальном запуске </summary>
        public string valueDef
        {
            // Unlike value, this uses the default float ToString rather than the nine-digit
            // format.
            get { return "" + _parameter_value[_par_id].value_f_sav;}
            set
            {
                float f = float.Parse("1234,567");
                float.TryParse(value.Replace('.', ','), out f);
                if (!added && _parameter_value[_par_id].value_f_sav != f)
                    modified = true;
                _parameter_value[_par_id].value_f_sav = f;
            }
        }
        /// <summary> Комментарий </summary>
        public string comment
        {
            get { return _parameter_iden[_par_iden_id].comment; }
            set
            {
                if (!added && _parameter_iden[_par_iden_id].comment != value)
                    modified = true;
                _parameter_iden[_par_iden_id].comment = value;
            }
        }
        /// <summary> Тип </summary>
        public int type
        {
            get { return _parameter_iden[_par_iden_id].type; }
            set
            {
                if (!added && _parameter_iden[_par_iden_id].type != value)
                    modified = true;
                _parameter_iden[_par_iden_id].type = value;
            }
        }
        /// <summary> Управляющий параметр </summary>
        public bool control
        {
            get { return _parameter_iden[_par_iden_id].control; }
            set
            {
                if (!added && _parameter_iden[_par_iden_id].control != value)
                    modified = true;
                _parameter_iden[_par_iden_id].control = value;
            }
        }
        /// <summary> Идентификатор в базе WW </summary>
        public int linkID
        {
            get { return _parameter_value[_par_id].id_wwpar; }
            set
            {
                if (!added && _parameter_value[_par_id].id_wwpar != value)
                    modified = true;
                _parameter_value[_par_id].id_wwpar = value;
            }
        }
        /// <summary> Статус удаления </summary>
        public bool deleted
        {
            get { return _parameter_value[_par_id].deleted; }
            set
            {
                _parameter_value[_par_id].deleted = value;
            }
        }
        /// <summary> Статус изменения </summary>
        public bool modified
        {
            get { return _parameter_value[_par_id].modified; }
            set
            {
                _parameter_value[_par_id].modified = value;
            }
        }
        /// <summary> Статус добавления </summary>
        public bool added
        {
            get { return _parameter_value[_par_id].added; }
            set
            {
                _parameter_value[_par_id].added = value;
            }
        }
        /// <summary>
        /// true marks the parameter as modified, added and deleted at once, and false clears all
        /// three.
        /// </summary>
        public void SetAction(bool done)
        {
            modified = done;
            added = done;
            deleted = done;
        }
    }
}
