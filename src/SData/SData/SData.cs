using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SData
{
    /// <summary>
    /// Управление данными в проекте
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlRootAttribute("SData", Namespace = "http://vendor.example", IsNullable = false)]
    public class SData
    {
        //                      КОМПОНЕНТЫ
        public string bz_filepath { get; set; }
        /// <summary>
        /// Holds only the file name. The full path is kept in spb_fullFileName, and both are set by
        /// loading.
        /// </summary>
        public string spb_fileName { get; set; }
        public string spb_fullFileName { get; set; }
        //Только для чтения - используется для сохранения ссылок на элементы между разными экземплярами
        public bool ReadOnly { get; set; }
        //менеджер элементов
        public m_ElemMng mng_Elem { get; set; }
        //менеджер параметров
        public m_ParMng mng_Par { get; set; }
        //менеджер формул
        public m_ForMng mng_For { get; set; }
        //менеджер контуров
        public m_KonturMng mng_Kontur { get; set; }
        //менеджер математических моделей
        public m_SModMng mng_SMod { get; set; }
        //менеджер Маскирующих сигналов (МС)
        public m_MS mng_MS { get; set; }
        //менеджер таблиц
        public m_TabMng mng_Tab { get; set; }
        //Конструкторы

        static SData()
        {
            //кодовая страница 1251 для чтения/записи SPB
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        public SData()
        {
            // Instances made with this constructor start writable. The other constructor takes the
            // flag explicitly.
            ReadOnly = false;
            // InitVals builds a new set of managers and subscribes this object's handlers to them.
            // Every constructor must call it, or the managers stay null. InitEvents is public, and
            // calling it again on the same managers adds a second set of subscriptions, so each
            // event would then reach these handlers twice.
            InitVals();
        }

        public SData(bool ReadOnly)
        {
            this.ReadOnly = ReadOnly;
            InitVals();
        }

        public void ServiceMethod_SetReadOnly(bool value) {
            ReadOnly = value;
        }

        public void SetBZFilePath(String bz_file_path)
        {
            // A non-empty value here makes SaveToSPB skip its own search for the BZ file.
            this.bz_filepath = bz_file_path;
        }
        /// <summary>
        /// Инициализиция переменных, обнуление
        /// </summary>
        void InitVals()
        {
            spb_fileName = "Новый_файл.spb";
            //инициализация менеджеров
            //ВАЖНО: последовательность инициализации формирует условия для
            //установки связей и загрузки данных в том числе и при загрузки проекта из файла!!

            //обязательно создаем элементы
            mng_Elem = new m_ElemMng();
            //обязательно создаем параметры
            mng_Par = new m_ParMng();
            //обязательно создаем формулы
            mng_For = new m_ForMng();
            //обязательно создаем контура
            mng_Kontur = new m_KonturMng();
            //наконец создаем ссылки на мат. модели
            mng_SMod = new m_SModMng();
            //создаем МС
            mng_MS = new m_MS();
            //создаем Таблицы
            mng_Tab = new m_TabMng();
            //инициализация событий
            InitEvents();

            //установить максимальный приоритет на все сообщения
            mng_Elem.SetMessageUrgentLevel(100);
            mng_Par.SetMessageUrgentLevel(100);
            mng_For.SetMessageUrgentLevel(100);
            mng_Kontur.SetMessageUrgentLevel(100);
            mng_SMod.SetMessageUrgentLevel(100);
            mng_MS.SetMessageUrgentLevel(100);
            mng_Tab.SetMessageUrgentLevel(100);

            
        }


        /// <summary>
        /// Инициализация событий
        /// </summary>
        public void InitEvents()
        {
            //выжрать из менеджера Элементов
            //событие менеджер элементов хочет добавить параметр 
            mng_Elem.eNeededAddingPar += new m_ElemMng.eNeededAddingParDelegate(Emng_Elem_eNeededAddingPar);
            //событие менеджер элементов хочет удалить параметр 
            mng_Elem.eNeededDeletingPar += new m_ElemMng.eNeededDeletingParDelegate(Emng_Elem_eNeededDeletingPar);
            //событие менеджер элементов хочет добавить формулу 
            mng_Elem.eNeededAddingFor += new m_ElemMng.eNeededAddingForDelegate(Emng_Elem_eNeededAddingFor);
            //событие менеджер элементов хочет удалить формулу 
            mng_Elem.eNeededDeletingFor += new m_ElemMng.eNeededDeletingForDelegate(mng_Elem_eNeededDeletingFor);
            //событие менеджер элементов хочет добавить контуры 
            mng_Elem.eNeededAddingKontur += new m_ElemMng.eNeededAddingKonturDelegate(mng_Elem_eNeededAddingKontur);
            //событие менеджер элементов хочет добавить МС
            mng_Elem.eNeededAddingMS += new m_ElemMng.eNeededAddingMSDelegate(mng_Elem_eNeededAddingMS);
            //событие менеджер Элментов хочет получить лис допусков
            mng_Elem.eNeededTsepList += new m_ElemMng.eNeededTsepListDelegate(Emng_Elem_eNeededTsepList);
            //событие менеджер Элментов хочет получить словарь парам по ид локальному
            mng_Elem.eNeededParDict += new m_ElemMng.eNeededParDictDelegate(Emng_Elem_eNeededParDict);
            //событие менеджер Элментов хочет получить список формул
            mng_Elem.eNeededFormulsList += new m_ElemMng.eNeededFormulsListDelegate(Emng_Elem_eNeededFormulsList);
            //событие менеджер Элментов хочет проиниализировать параметры
            mng_Elem.eNeededInitializeParValues += new m_ElemMng.eNeededInitializeParValuesDelegate(Emng_Elem_eNeededInitializeParValues);
            //событие менеджер Элментов хочет удалить значение параметра
            mng_Elem.eNeedToDeleteParValue += new m_ElemMng.eNeedToDeleteParValueDelegate(mng_Elem_eNeedToDeleteParValue);
            //событие менеджер Элментов хочет удалить идентификатор параметра
            mng_Elem.eNeedToDeleteParIden += new m_ElemMng.eNeedToDeleteParIdenDelegate(mng_Elem_eNeedToDeleteParIden);
            //удалить формулу
            mng_Elem.eNeedToDeleteFormula += new m_ElemMng.eNeedToDeleteFormulaDelegate(mng_Elem_eNeedToDeleteFormula);
            //удалить контур
            mng_Elem.eNeedToDeleteKontur += new m_ElemMng.eNeedToDeleteKonturDelegate(mng_Elem_eNeedToDeleteKontur);
            //удалить МС
            mng_Elem.eNeedToDeleteMS += new m_ElemMng.eNeedToDeleteMSDelegate(mng_Elem_eNeedToDeleteMS);
            //сказать
            mng_Elem.eWhantToSay += new m_ElemMng.eWhantToSayDelegate(Emng_eWhantToSay);
            //запросить ссылку на текущие данные
            mng_Elem.eWhantGetSData += new m_ElemMng.eWhantGetSDataDelegate(mng_Elem_eWhantGetSData);

            //выжрать из менеджера Параметров
            //событие менеджер параметров запрашивает модифицировать элемент 
            mng_Par.eNeededCheckParNameInElement += new m_ParMng.eNeededCheckParNameInElementDelegate(Emng_Par_eNeededCheckParNameInElement);
            //событие менеджер параметров запрашивает список зарезервированных параметров 
            mng_Par.eNeededNRANList += new m_ParMng.eNeededNRANListDelegate(Emng_Par_eNeededNRANList);
            //событие менеджер параметров запрашивает установить параметры сверки в элемент
            mng_Par.eNeededSetParamIDsToElem += new m_ParMng.eNeededSetParamIDsToElemDelegate(Emng_Par_eNeededSetParamIDsToElem);
            //событие менеджер параметров запрашивает Конкретные значения
            mng_Par.eNeededParValuesIds += new m_ParMng.eNeededParValuesIdsDelegate(Emng_Par_eNeededParValuesIds);
            //событие менеджер параметров запрашивает ид экземпляров элементов
            mng_Par.eNeededElemExemplarIDs += new m_ParMng.eNeededElemExemplarIDsDelegate(Emng_Par_eNeededElemExemplarIDs);
            //событие менеджер параметров просит исправить st_analog_elem_id_TO_par_idens после Удаления
            //parIden
            mng_Par.eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete += new m_ParMng.eNeedToFixST_analog_elem_id_TO_par_idens_after_DeleteDelegate(Emng_Par_eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete);
            //событие менеджер параметров просит исправить st_exemplar_elem_id_TO_par_values после Удаления
            //parValue
            mng_Par.eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete += new m_ParMng.eNeedToFixST_exemplar_elem_id_TO_par_values_after_DeleteDelegate(Emng_Par_eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete);
            //событие менеджер параметров просит исправить st_exemplar_elem_id_TO_par_values и st_analog_elem_id_TO_par_idens после Удаления
            //parValue nullValues
            mng_Par.eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues += new m_ParMng.eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValuesDelegate(Emng_Par_eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues);
            //событие менеджер параметров запрашивает сказать
            mng_Par.eWantToSay += new m_ParMng.eWantToSayDelegate(Emng_eWhantToSay);

            //выжрать из менеджера формул
            //событие менеджер формул запрашивает установить id формула в элементе по ID аналога элемента
            mng_For.eNeededSetFormulaIDToElemByAnalog += new m_ForMng.eNeededSetFormulaIDToElemByAnalogDelegate(Emng_For_eNeededSetFormulaIDToElemByAnalog);
            //событие менеджер формул запрашивает установить id формула в элементе по ID экземпляра элемента
            mng_For.eNeededSetFormulaIDToElemByExemplar += new m_ForMng.eNeededSetFormulaIDToElemByExemplarDelegate(Emng_For_eNeededSetFormulaIDToElemByExemplar);
            //событие менеджер формул запрашивает существующую формулу в языке элемента
            mng_For.eNeededCheckForInElement += new m_ForMng.eNeededCheckForInElementDelegate(Emng_For_eNeededCheckForInElement);
            //событие менеджер формул просит исправить st_analog_elem_id_TO_for после Удаления
            //formula
            mng_For.eNeedToFixST_analog_elem_id_TO_for_after_Delete += new m_ForMng.eNeedToFixST_analog_elem_id_TO_for_after_DeleteDelegate(mng_For_eNeedToFixST_analog_elem_id_TO_for_after_Delete);
            //событие менеджер формул запрашивает сказать
            mng_For.eWhantToSay += new m_ForMng.eWhantToSayDelegate(Emng_eWhantToSay);

            //выжрать из менеджера контуров
            //событие менеджер контуров запрашивает установить id контура 0 в элементе по ID экземпляра элемента
            mng_Kontur.eNeededSetPropertyIDToElem += new m_KonturMng.eNeededSetPropertyIDToElemDelegate(Emng_Kontur_eNeededSetPropertyIDToElem);
            //событие менеджер контуров запрашивает сказать
            mng_Kontur.eWhantToSay += new m_KonturMng.eWhantToSayDelegate(Emng_eWhantToSay);

            //выжрать из менеджера мат. моделей
            //событие менеджер мат. моделей запрашивает установить id nom_st_m в элементе по id
            mng_SMod.eNeededSetNomStMIDToElem += new m_SModMng.eNeededSetNomStMIDToElemDelegate(Emng_SMod_eNeededSetNomStMIDToElem);
            //событие менеджер мат. моделей запрашивает словарь id элементов из элемента
            mng_SMod.eNeededElemIDsDict += new m_SModMng.eNeededElemIDsDictDelegate(Emng_SMod_eNeededElemIDsDict);
            //событие менеджер мат. моделей запрашивает словарь меток элементов из элемента
            mng_SMod.eNeededElemMetkasDict += new m_SModMng.eNeededElemMetkasDictDelegate(Emng_SMod_eNeededElemMetkasDict);
            //событие менеджер мат. моделей запрашивает словарь id контуров из элемента
            mng_SMod.eNeededPropIDsDict += new m_SModMng.eNeededPropIDsDictDelegate(Emng_SMod_eNeededPropIDsDict);
            //событие менеджер мат. моделей запрашивает словарь меток контуров из элемента
            mng_SMod.eNeededPropMetkasDict += new m_SModMng.eNeededPropMetkasDictDelegate(Emng_SMod_eNeededPropMetkasDict);
            //событие менеджер мат. моделей запрашивает сказать
            mng_SMod.eWantToSay += new m_SModMng.eWantToSayDelegate(Emng_eWhantToSay);

            //выжрать из менеджера МС
            //событие менеджер МС запрашивает сказать
            mng_MS.eWhantToSay += new m_MS.eWhantToSayDelegate(Emng_eWhantToSay);
            //событие менеджер Мс запрашивает установить id MS в элементе по ID экземпляра элемента
            mng_MS.eNeededSetMSIDToElemByExemplar += new m_MS.eNeededSetMSIDToElemByExemplarDelegate(Emng_MS_eNeededSetMSIDToElemByExemplar);


            //выжрать из менеджера Таблиц
            //событие менеджер Таблиц запрашивает сказать
            mng_Tab.eWhantToSay += new m_TabMng.eWhantToSayDelegate(Emng_eWhantToSay);
        }

        //выжрать из менеджера Элементов
        private SData mng_Elem_eWhantGetSData()
        {
            // Hands the element manager the whole SData instance, so it can reach the other
            // managers through the event instead of holding a reference itself.
            return this;
        }

        #region Service

        /// <summary>
        /// Инициализиция переменных, обнуление
        /// </summary>
        public void Reset()
        {
            //Обнулить
            InitVals();
            //Запустить сборщик
            System.GC.Collect();
        }

        //выжрать из Элементов
        void Emng_eWhantToSay(string message)
        {
            // сказать
            SayMessage(message);
        }

        //выжрать из Параметров
        void Emng_Par_eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete(int par_value_id)
        {
            //event д исправить ссылки после удаления
            mng_Elem.FixST_exemplar_elem_id_TO_par_values_after_Delete(par_value_id);
        }

        void Emng_Par_eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete(int par_iden_id)
        {
            //event д исправить ссылки после удаления
            mng_Elem.FixST_analog_elem_id_TO_par_idens_after_Delete( par_iden_id);
        }

        /// <summary>
        /// Takes no id: both the exemplar and analog maps are fixed in one call.
        /// </summary>
        void Emng_Par_eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues()
        {
            //event д исправить ссылки после удаления
            mng_Elem.FixST_exemplarANDanalog_elem_id_TO_par_values_nullValues();
        }
        //выжрать из Параметров
        List<int> Emng_Par_eNeededParValuesIds(int elem_exemplar_id)
        {
            //event д получить id значений параметров
            return mng_Elem.GetST_exemplar_elem_id_TO_par_values()[elem_exemplar_id];
        }

        List<int> Emng_Par_eNeededElemExemplarIDs(int elem_exemplar_id)
        {
            return mng_Elem.GetElemExemplarIDsList(elem_exemplar_id);
        }


        //выжрать из Элементов
        List<int> Emng_Elem_eNeededInitializeParValues(List<int> par_analog_ids)
        {
            return mng_Par.InitializeParValues( par_analog_ids);
        }

        /// <summary>
        /// Deletes requested by the element manager are carried out by the manager that owns the
        /// record. This class only routes the call between the two.
        /// </summary>
        void mng_Elem_eNeedToDeleteParValue(int par_value_id)
        {
            mng_Par.DeleteParValue(par_value_id);
        }

        void mng_Elem_eNeedToDeleteParIden(int par_iden_id)
        {
            mng_Par.DeleteParIden(par_iden_id);
        }

        void mng_Elem_eNeedToDeleteFormula(int formula_id)
        {
            mng_For.DelFormula(formula_id);
        }

        /// <summary>
        /// The formula manager reports a deleted formula here, so the element manager can update
        /// its analog-to-formula map.
        /// </summary>
        void mng_For_eNeedToFixST_analog_elem_id_TO_for_after_Delete(int formula_id)
        {
            mng_Elem.FixST_analog_elem_id_TO_for_after_Delete(formula_id);
        }

        void mng_Elem_eNeedToDeleteKontur(int kontur_id)
        {
            mng_Kontur.DeleteKontur(kontur_id);
        }

        void mng_Elem_eNeedToDeleteMS(int ms_id)
        {
            mng_MS.DeleteMS(ms_id);
        }

        //выжрать из Параметров
        //  event д установить параметры сверки в элемент
        void Emng_Par_eNeededSetParamIDsToElem(int elem_id, int analog_par_id, int value_par_id)
        {
            //разрешено использовать только при создании пар
            mng_Elem.SetParamIDsToElem(elem_id, analog_par_id, value_par_id);
        }
        //выжрать из МС
        //  event д установить id MS в элементе по ID экземпляра элемента
        void Emng_MS_eNeededSetMSIDToElemByExemplar(int elem_exemplar_id,  int ms_id) 
        {
            mng_Elem.SetMSIDToElemByExemplarID(elem_exemplar_id, ms_id);
        }
        //выжрать из Формул
        //  event д установить id формула в элементе по ID экземпляра элемента
        void Emng_For_eNeededSetFormulaIDToElemByExemplar(int elem_exemplar_id,  int formula_id)
        {
            //разрешено использовать только при создании пар
            mng_Elem.SetFormulaIDToElemByExemplarID(elem_exemplar_id, formula_id);
        }

        //выжрать из Контуров
        //  event д установить id контура 0 в элементе по ID экземпляра элемента
        void Emng_Kontur_eNeededSetPropertyIDToElem(int elem_exemplar_id, int kontur_id)
        {
            //разрешено использовать только для 0-ового контура (это свойство метки)
            mng_Elem.SetPropertyIDToElemByExemplarID(elem_exemplar_id, kontur_id);
        }

        //выжрать из Формул
        //  event д установить id формула в элементе по ID аналога элемента
        void Emng_For_eNeededSetFormulaIDToElemByAnalog(int elem_analog_id, int formula_id)
        {
            mng_Elem.SetFormulaIDToElemByAnalogID(elem_analog_id, formula_id);
        }

        //выжрать из Мат. Моделей
        //  event д установить id nom_st_m в элементе по id
        void Emng_SMod_eNeededSetNomStMIDToElem(int elem_id, int  nomstm)
        {

            //разрешено использовать так
            mng_Elem.SetNomStModIDToElem(elem_id, nomstm);
        }
        int Emng_Par_eNeededCheckParNameInElement(int elem_id, string par_name)
        {
            // The element must exist, because GetElem's result is used without a null check. The
            // result is the parameter id stored under par_name, or -1 when the element has no
            // parameter of that name.
            if(mng_Elem.GetElem(elem_id).AparameterID.ContainsKey(par_name))
                return mng_Elem.GetElem(elem_id).AparameterID[par_name];
            else
                return -1;
        }

        List<int> Emng_Par_eNeededNRANList()
        {
            return mng_Elem.GetListNRAN();
        }

        //выжрать из Мат. Моделей
        //  event д запрашивает словарь id контуров из элемента
        Dictionary<int, string> Emng_SMod_eNeededPropIDsDict(int nomstm)
        {
            // nomstm is a model id, and the element bound to it is looked up. With no bound
            // element an empty dictionary is returned, not null. Otherwise elem.id must have an
            // entry in the exemplar-to-contour map, because the lookup is not guarded.
            i_Element elem = mng_Elem.GetElem(nomstm, m_ElemMng.GetElemHint.byNomStModID);
            if (elem != null)
                return mng_Kontur.GetDictKontLocalIDtoKontMetka(mng_Elem.GetST_exemplar_elem_id_TO_properties()[elem.id]);
            return new Dictionary<int, string>();
        }
        //выжрать из Мат. Моделей
        //  event д запрашивает словарь меток контуров из элемента
        Dictionary<String, int> Emng_SMod_eNeededPropMetkasDict(int nomstm)
        {
            // Same lookup as above, but the dictionary runs from contour label to local id.
            i_Element elem = mng_Elem.GetElem(nomstm, m_ElemMng.GetElemHint.byNomStModID);
            if (elem != null)
                return mng_Kontur.GetDictKontMetkatoKontLocalID(mng_Elem.GetST_exemplar_elem_id_TO_properties()[elem.id]);
            return new Dictionary<String, int>();
        }
        //выжрать из Мат. Моделей
        //  event д запрашивает словарь id элементов из элемента
        Dictionary<int, string> Emng_SMod_eNeededElemIDsDict(int nomstm)
        {
            // Element labels within the element bound to the model, from local id to label. An
            // unbound model gives an empty dictionary.
            i_Element elem = mng_Elem.GetElem(nomstm, m_ElemMng.GetElemHint.byNomStModID);
            if (elem != null)
                return mng_Elem.GetDictLocalElemIDtoElemMetka(elem.id);
            return new Dictionary<int, string>();
        }
        //выжрать из Мат. Моделей
        //  event д запрашивает словарь меток элементов из элемента
        Dictionary<String, int> Emng_SMod_eNeededElemMetkasDict(int nomstm)
        {
            // Reverse of the previous dictionary, from label to local id. An unbound model gives
            // an empty dictionary.
            i_Element elem = mng_Elem.GetElem(nomstm, m_ElemMng.GetElemHint.byNomStModID);
            if (elem != null)
                return mng_Elem.GetDictElemMetkatoLocalElemID(elem.id);
            return new Dictionary<String, int>();
        }
        //выжрать из Формул
        //  event д запрашивает существующую формулу в языке элемента
        int Emng_For_eNeededCheckForInElement(int elem_id, String formula)
        {
            // Same rule as for parameter names: the element must exist, and -1 means the element
            // has no such formula.
            if (mng_Elem.GetElem(elem_id).Aformula.ContainsKey(formula))
                return mng_Elem.GetElem(elem_id).Aformula[formula];
            else
                return -1;
        }

        //выжрать из Элементов
        //  event д получить список формул по id аналога
        List<i_Formula> Emng_Elem_eNeededFormulsList(int elem_id)
        {
            // elem_id is used here as a key into the analog-to-formula map, so the caller must
            // pass an analog id, not an exemplar id.
            return mng_For.GetFormuls( mng_Elem.GetST_analog_elem_id_TO_formula_ids()[elem_id]);
        }

        //выжрать из Элементов
        //  event д получить словарь параметров по list id
        //  ВАЖНО дорогая и долгая операция, потому как запрашивает у параметров динамическое заполнение словаря значений
        SParDictionary<String, int>  Emng_Elem_eNeededParDict(List<int> par_ids)
        {
            // The returned SParDictionary builds its key names only when they are first needed,
            // not here.
            return mng_Par.GetParDictForElem(par_ids);
        }

        //выжрать из Элементов
        //  event д получить список допусков по id модели
        List<int> Emng_Elem_eNeededTsepList(int nomstm_id)
        {
            // GetSMod must return a model for nomstm_id. A null Atsep is replaced by an empty
            // list, so callers can always iterate.
            List<int> arr = mng_SMod.GetSMod(nomstm_id).Atsep;
            if (arr != null)
                return arr;
            return new List<int>();
        }

        //выжрать из Элементов
        //  event д добавить параметр
        int Emng_Elem_eNeededAddingPar(int elem_id, String p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault)
        {
            //разрешено использовать так
            return mng_Par.AddPar(elem_id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, sameDefault, true);
        }
        //выжрать из Элементов
        //  event д удалить параметр
        int Emng_Elem_eNeededDeletingPar(int elem_exemplar_id, int par_val_id, Boolean force_link)
        {
            //разрешено использовать так
            return mng_Par.DeletePar(elem_exemplar_id,par_val_id, force_link);
        }


        //выжрать из Элементов
        //  event д добавить формулу
        int Emng_Elem_eNeededAddingFor(int elem_id, String formula)
        {
            //разрешено использовать так
            return mng_For.AddFormula(elem_id, formula);
        }

        //выжрать из Элементов
        //  event д удалить формулу
        int mng_Elem_eNeededDeletingFor(int formula_id)
        {
            //разрешено использовать так
            mng_For.DelFormula(formula_id);
            // 0 is returned for every call, whatever DelFormula does, because the delegate type
            // requires an int.
            return 0;
        }

        //выжрать из Элементов
        //  event д добавить MC
        int mng_Elem_eNeededAddingMS(int elem_id, int id_from, int id_to)
        {
            return mng_MS.AddMS(elem_id, id_from, id_to);
        }

        //выжрать из Элементов
        //  event д добавить Контур
        void mng_Elem_eNeededAddingKontur(int elem_id, String metka, String name, String group_name, bool value_kontur, bool value_savkon, bool value_svkntr)
        {
            //разрешено использовать так
            //выжрать
            mng_Kontur.AddKontur(elem_id, metka, name, group_name, value_kontur, value_savkon, value_svkntr);
        }

        #endregion Service

        #region Events

        /// <summary>
        /// Событие в том числе для обработки ошибок
        /// </summary>
        public delegate void eSavedDelegate();
        public event eSavedDelegate eSaved;

        private void Saved()
        {
            // With no subscribers nothing is raised, and the save still counts as finished.
            if (eSaved != null)
                eSaved();
        }

        // Событие после загрузки данных из файла извне
        public delegate void eLoadedDelegate(SData data);
        public event eLoadedDelegate eLoaded;

        private void Loaded()
        {
            // Passes this instance, so a subscriber gets the object that was just filled from the
            // file.
            if (eLoaded != null)
                eLoaded(this);
        }

        //Сказать
        public delegate void eWantToSayMessageDelegate(String message);
        public event eWantToSayMessageDelegate eWantToSayMessage;

        private void SayMessage(String text)
        {   

            if (eWantToSayMessage != null)
                eWantToSayMessage(text);
        }

        //Прогресс
        public delegate void eWantToSetProgressDelegate(int percent);
        public event eWantToSetProgressDelegate eWantToSetProgress;

        /// <summary>
        /// Receives 10, 30, 50, 60, 80, 90 and 100 from each load and save, in that order.
        /// </summary>
        private void SayProgress(int percent)
        {
            if (eWantToSetProgress != null)
                eWantToSetProgress(percent);
        }
        #endregion Events

        #region api Работа с файлом
        //получить имя открытого файла
        public String GetFileName()
        {
            return spb_fileName;
        }

        public String GetFullFileName()
        {
            return spb_fullFileName;
        }
        //установить имя открытого файла
        public void SetFileName(string filename)
        {
            this.spb_fileName = filename;
        }

        private String SplitFilePath(String filepath)
        {
            // Only the platform's DirectorySeparatorChar is split on. A path with no separator
            // comes back unchanged, and on Windows a path written only with '/' also comes back
            // whole.
            String[] spl = filepath.Split(System.IO.Path.DirectorySeparatorChar);
            return spl[spl.Length - 1];
        }

        //загрузить дерево из SPB
        public void LoadFromSPB(String filename)
        {
            _LoadFromSPB(filename, true);
        }
        /// <summary>
        /// Mirrors m_ElemMng.GetElemHint for callers of this class. The two enums are matched by
        /// name in GetElem, not by value.
        /// </summary>
        public enum GetElemHint
        {
            byExemplarID,
            byAnalogID,
            byNomStModID,
        }
        public void LoadFromSPB(String filename, bool sendLoaded)
        {
            _LoadFromSPB(filename, sendLoaded);
        }




        void _LoadFromSPB(String filename, bool sendLoaded)
        {
            //Сбросить все нафиг значения
            Reset();
            // Reset has just replaced every manager and put back the default spb_fileName.
            // spb_fullFileName, bz_filepath, ReadOnly and the subscribers of this class's own
            // events survive Reset, because they live on SData, not on the managers.
            spb_fullFileName = filename;
            // For example, on Windows "D:\\work\\proj.spb" gives spb_fullFileName
            // "D:\\work\\proj.spb" and spb_fileName "proj.spb".
            spb_fileName = SplitFilePath(filename);

            //1. Загрузить элементы
            //создать поля для элементов
            mng_Elem.loadElemFromSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 10%
            SayProgress(10);
            //2. Загрузить параметры
            //создать поля для параметров
            mng_Par.loadParFromSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 30%
            SayProgress(30);
            //3. Загрузить формулы
            //создать поля для формул
            mng_For.loadForFromSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 50%
            SayProgress(50);
            //4. Загрузить контуры
            //создать поля для контуров
            mng_Kontur.loadKonturFromSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 60%
            SayProgress(60);
            //5. Загрузить Мат модели
            //создать поля для Ммат моделей
            mng_SMod.loadSModFromSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 80%
            SayProgress(80);
            //6. Загрузить МС
            //создать поля для МС
            mng_MS.loadMSFromSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 90%
            SayProgress(90);
            //7. Загрузить Таблицы
            //создать поля для Таблиц
            mng_Tab.loadForFromSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 100%
            SayProgress(100);

            //события в конце классового деления (после создания класса)
            //кидаем событие о загрузке из вне
            if(sendLoaded)
                Loaded();

        }

        public void SaveToSPB(String filename)
        {
            String BZ_file_path = "";

            // A non-empty bz_filepath set through SetBZFilePath is used as it is. Only when it is
            // null or empty is a file searched for.
            if (bz_filepath != null && bz_filepath != String.Empty)
            {
                BZ_file_path = bz_filepath;
            }
            else
            {
                //поиск BZ
                //для упаковки
                bool bzFileIsVisible = false;
                String buildFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                buildFilePath = System.IO.Path.GetDirectoryName(buildFilePath);
                System.IO.FileInfo BZ_file = null;
                // The first candidate is spm.bz in the folder of the executing assembly. For
                // example, an assembly in "D:\\app" gives "D:\\app\\spm.bz".
                BZ_file_path = buildFilePath + System.IO.Path.DirectorySeparatorChar + "spm.bz";
                BZ_file = new System.IO.FileInfo(BZ_file_path);
                if (BZ_file != null)
                {
                    if (BZ_file.Exists)
                    {
                        bzFileIsVisible = true;
                    }
                }
                //для разработки
                if (!bzFileIsVisible)
                {
                    // The fixed path is tried only when spm.bz is not next to the assembly. If
                    // neither file exists, BZ_file_path keeps the assembly-folder path.
                    BZ_file = new System.IO.FileInfo("C:\\spm\\exe\\SPM.BZ");
                    if (BZ_file != null)
                    {
                        if (BZ_file.Exists)
                        {
                            BZ_file_path = "C:\\spm\\exe\\SPM.BZ";
                            bzFileIsVisible = true;
                        }
                    }
                }
                
            }

            vsegmCS.TSegmBase BZ_seg = null;
            // baz_forbz gets the BZ path and the target file and fills BZ_seg through ref.
            // baz_wykbz then runs with that segment before any manager writes to filename.
            vsegmCS.VBaz.baz_forbz(ref BZ_seg, BZ_file_path, filename);
            vsegmCS.VBaz.baz_wykbz(BZ_seg);

            //1. Сохранить элементы
            mng_Elem.saveElemToSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 10%
            SayProgress(10);
            //2. Сохранить параметры
            //Для параметров быстрый список id параметр-аналога в элементе
            mng_Par.saveParToSPB(filename, mng_Elem.GetST_analog_elem_id_TO_par_idens(), mng_Elem.GetST_exemplar_elem_id_TO_par_values());
            //отправить сообщение о том что можно двигать бегунок на 30%
            SayProgress(30);
            //3. Сохранить формулы
            mng_For.saveForToSPB(filename, mng_Elem.GetST_analog_elem_id_TO_formula_ids());
            //отправить сообщение о том что можно двигать бегунок на 50%
            SayProgress(50);
            //4. Сохранить контуры
            //Для контуров быстрый список экземпляров в элементе
            mng_Kontur.saveKonturToSPB(filename, mng_Elem.GetST_exemplar_elem_id_TO_properties());
            //отправить сообщение о том что можно двигать бегунок на 60%
            SayProgress(60);
            //5. Сохранить Мат модели
            mng_SMod.saveSModToSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 80%
            SayProgress(80);
            //6. Сохранить МС
            mng_MS.saveMSToSPB(filename, mng_Elem.GetST_exemplar_elem_id_TO_ms_ids());
            //отправить сообщение о том что можно двигать бегунок на 90%
            SayProgress(90);
            //7. Сохранить Таблицы
            mng_Tab.saveForToSPB(filename);
            //отправить сообщение о том что можно двигать бегунок на 100%
            SayProgress(100);

            //События после сохрания
            //кидаем событие о сохранении
            Saved();
        }

        #endregion api Работа с файлом

        #region api Работа с элементами 

        //Статистика по элементам
        public string statGetElem()
        {
            return mng_Elem.statGet();
        }
        //Статистика по параметрам
        public string statGetPar()
        {
            return mng_Par.statGet();
        }

        //получить количество глобальных элементов (должно всегда быть 0)
        public int GetGlobalCount()
        {
            return mng_Elem.GetGlobalCount();
        }
        //получить количество элементов
        public int GetElemCount()
        {
            return mng_Elem.GetElemCount();
        }
        //получить количество элементов-аналогов
        public int GetElemAnalCount()
        {
            return mng_Elem.GetElemAnalCount();
        }
        //получить количество параметров
        public int GetParCount()
        {
            return mng_Par.GetParCount();
        }

        //добавить элемент
        public int AddElem(String name, String special_name, int parent_id)
        {
            return mng_Elem.AddElem(name, special_name,  parent_id);
        }

        //получить элемент по id
        //id может быть как id в структуре
        public i_Element GetElem(int id, GetElemHint hint)
        {
            // Maps this class's GetElemHint onto m_ElemMng.GetElemHint. A hint value not matched
            // by any branch returns null, so a new enum member needs its own branch here.
            i_Element ret = null;
            if(hint == GetElemHint.byNomStModID)
                ret = mng_Elem.GetElem(id, m_ElemMng.GetElemHint.byNomStModID);
            if (hint == GetElemHint.byAnalogID)
                ret = mng_Elem.GetElem(id, m_ElemMng.GetElemHint.byAnalogID);
            if (hint == GetElemHint.byExemplarID)
                ret = mng_Elem.GetElem(id, m_ElemMng.GetElemHint.byExemplarID);

            return ret;
        }
        public i_Element GetElem(int id)
        {
            return mng_Elem.GetElem(id);
        }

        public i_Element GetElem(int parent_id, int local_id)
        {
            return mng_Elem.GetElem(parent_id, local_id);
        }
        #region Специально больше для синтаксиса языка формул
        public i_Element GetElem(String spec)
        {
            return mng_Elem.GetElem(spec);
        }
        //преобразование локальных id в глобальные в рамках parent_id
        public Dictionary<int,int> GetDictLocalElemIDtoGlobalID(int parent_id)
        {
            return mng_Elem.GetDictLocalElemIDtoGlobalID(parent_id);
        }
        //получить список id-меток из нижестоящих элемнтов
        public Dictionary<int,String> GetDictElemIDtoElemMetka(int parent_id)
        {
            return mng_Elem.GetDictElemIDtoElemMetka(parent_id);
        }
        //преобразование локальных id в метки в рамках parent_id
        public Dictionary<int, String> GetDictLocalElemIDtoElemMetka(int parent_id)
        {
            return mng_Elem.GetDictLocalElemIDtoElemMetka(parent_id);
        }
        //преобразование меток в локальные id в рамках parent_id
        public Dictionary<String, int> GetDictElemMetkatoLocalElemID(int parent_id)
        {
            return mng_Elem.GetDictElemMetkatoLocalElemID(parent_id);
        }
        #endregion Специально больше для синтаксиса языка формул
        //удалить элемент
        public void DelElem(int id)
        {
            mng_Elem.DelElem(id);

        }
        public void DelElem(int id, bool just_mark)
        {
            mng_Elem.DelElem(id, just_mark);
        }
        public void DelElem(int id, bool just_mark, bool donot_edit_brothers)
        {
            mng_Elem.DelElem(id, just_mark, donot_edit_brothers);
        }

        //Включить в схему
        public void SetInResh(int elem_id)
        {
            // Both SetInResh and SetOutResh use the same manager call, with true to include the
            // element and false to exclude it.
            mng_Elem.SetInResh(elem_id, true);
        }
        //Убрать из схемы
        public void SetOutResh(int elem_id)
        {
            mng_Elem.SetInResh(elem_id, false);
        }
        #endregion api Работа с элементами 

        #region api Работа с параметрами

        //добавить параметры
        public int AddPar(int elem_id, String p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault)
        {
            //разрешено использовать так
            return mng_Par.AddPar(elem_id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, sameDefault, true);
        }

        //получить Параметр
        //id может быть как id в структуре
        public i_Parameter GetPar(int ParId)
        {
            return mng_Par.GetPar(ParId);
        }

        //получить Параметры по списку id
        public List<i_Parameter> GetPars(int ElemId)
        {
            // ElemId is an exemplar id and must have an entry in the exemplar-to-values map,
            // because the lookup is not guarded.
            return mng_Par.GetPars(mng_Elem.GetST_exemplar_elem_id_TO_par_values()[ElemId]);
        }

        //удалить Параметр
        public int DelPar(int ParId, bool force_if_link_occurs)
        {
            // The owning element is found from the parameter id, because DeletePar needs both ids.
            // The return value is DeletePar's result.
            int elem = mng_Elem.GetElemIdByParId(ParId);
            return mng_Par.DeletePar( elem, ParId, force_if_link_occurs);
        }
        #endregion api Работа с параметрами

        #region api Работа с Мат. Моделями

        //Вернуть ссылку на Мат. Модель
        //  Внимание! Возвращается ссылка на сам обект данных
        public i_SMod GetSMod(int id)
        {
            return mng_SMod.GetSMod(id);
        }
        //Создать Мат. Модель
        public int CreateSMod()
        {
            return mng_SMod.CreateSMod();
        }

        #endregion api Работа с Мат. Моделями


        #region api Работа с формулами

        //Вернуть список формул
        public List<i_Formula> GetFormuls(int ElemId)
        {
            // Formulas are keyed by analog id, so the exemplar id is first turned into its analog.
            // Parameters, contours and MS are keyed by exemplar id directly.
            int analog_id = mng_Elem.GetElem(ElemId).id_analog;
            return mng_For.GetFormuls( mng_Elem.GetST_analog_elem_id_TO_formula_ids()[analog_id]);
        }

        #endregion api Работа с формулами


        #region api Работа с контурами

        //Вернуть список имен групп контуров
        public List<String> GetGrKonNames()
        {
            return mng_Kontur.GetGrKonNames();
        }
        //Вернуть список контуров
        public List<i_Kontur> GetKonturs(int elem_id)
        {
            // Contours are stored per exemplar, so elem_id is used directly as the key.
            return mng_Kontur.GetKonturs( mng_Elem.GetST_exemplar_elem_id_TO_properties()[elem_id]);
        }

        //Добавить контур по метке
        public void AddKontur(int id, String metka, String name, String group_name, bool value_kontur, bool value_savkon, bool value_svkntr)
        {
            //выжрать
            mng_Kontur.AddKontur(id, metka, name, group_name, value_kontur, value_savkon, value_svkntr);
        }

        //Добавить контур
        public void AddKontur(int id, i_Kontur kontur)
        {
            //выжрать
            mng_Kontur.AddKontur(id, kontur.metka, kontur.name, kontur.group_name, kontur.value_kontur, kontur.value_savkon, kontur.value_svkntr);
        }

        #endregion api Работа с контурами


        #region api Работа с МС

        //Вернуть список Маскирующих сигналов
        public List<i_MS> GetMS(int elem_id)
        {
            //выжрать
            List<i_MS> res = new List<i_MS>();
            // MS are listed in the order their ids are stored for the exemplar, and elem_id must
            // have an entry in that map.
            List<int> ms_ids =  mng_Elem.GetST_exemplar_elem_id_TO_ms_ids()[elem_id];
            for (int i = 0; i < ms_ids.Count; i++)
            {
                res.Add(mng_MS.GetMS(ms_ids[i]));
            }
            return res;
        }

        //Вернуть список точек МС
        public List<i_PMS> GetPMS(int ms_id)
        {
            //выжрать
            List<i_PMS> res = new List<i_PMS>();
            // Only positive ids are looked up. An id of 0 or below returns an empty list.
            if(ms_id>0)
                res = mng_MS.GetPMS(ms_id);
            return res;
        }

        #endregion api Работа с МС

    }


    /// <summary>
    /// Генерированный класс Словаря параметров
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    [Serializable]
    public class SParDictionary<TKey, TValue>
     
    {
        public List<c_Parameter_identification> _spm_parameters_iden { get; set; }
        public List<c_Parameter_value> _spm_parameters_values { get; set; }
        public List<int> _par_ids { get; set; }
        public List<string> _keys { get; set; }

        /// <summary>
        /// The three lists are kept as the caller's references, not copied. Keys are not computed
        /// here; _keys stays null until ContainsKey, Keys or the indexer is first used.
        /// </summary>
        public SParDictionary(List<c_Parameter_identification> spm_parameters_iden, List<c_Parameter_value> spm_parameters_values, List<int> par_ids)
        {
            _keys = null;
            this._spm_parameters_iden = spm_parameters_iden;
            this._spm_parameters_values = spm_parameters_values;
            this._par_ids = par_ids;
        }

        #region Using methods
        //ContainsKey
        public bool ContainsKey(string key)
        {
            bool ret = false;
            
            if (_keys == null)
            {
                _keys = new List<string>();
                // On the first call the whole key list is built and the loop does not stop at a
                // match, so later calls, Keys and the indexer reuse the cached names. After this,
                // _keys is never rebuilt, so names or ids changed later are not seen.
                for (int i = 0; i < _par_ids.Count; i++)
                {
                    // _par_ids[i] is used as a position in _spm_parameters_values, and that
                    // record's id_par_iden is used as a position in _spm_parameters_iden, so ids
                    // must equal list positions. For example, par id 5 whose value record has
                    // id_par_iden 2 gets the key _spm_parameters_iden[2].name.
                    _keys.Add(_spm_parameters_iden[_spm_parameters_values[_par_ids[i]].id_par_iden].name);
                    if (_spm_parameters_iden[_spm_parameters_values[_par_ids[i]].id_par_iden].name == key)
                        ret = true;
                }
            }
            else
                ret = _keys.Contains(key);

            return ret;
        }

        public ICollection<String> Keys
        {
            get
            {
                if (_keys == null)
                {
                    _keys = new List<string>();
                    for (int i = 0; i < _par_ids.Count; i++)
                        _keys.Add(_spm_parameters_iden[_spm_parameters_values[_par_ids[i]].id_par_iden].name);
                }
                return _keys;
            }
        }

        public ICollection<int> Values
        {
            get
            {
                // Values returns the live _par_ids list. Position i in Values matches position i
                // in Keys.
                return _par_ids;
            }
        }
        public int this[String key]
        {
            get
            {        
                if (_keys == null)
                {
                    _keys = new List<string>();
                    for (int i = 0; i < _par_ids.Count; i++)
                        _keys.Add(_spm_parameters_iden[_spm_parameters_values[_par_ids[i]].id_par_iden].name);
                }
                // A key that is not in the list makes IndexOf return -1, and _par_ids[-1] throws
                // ArgumentOutOfRangeException, so check ContainsKey first. With duplicate names,
                // the first matching position wins. For example, with _par_ids [7, 9] and names
                // ["U", "I"], this["I"] is 9.
                return _par_ids[_keys.IndexOf(key)];
            }
        }


        public int Count
        {
            get
            {
                return _par_ids.Count;
            }
        }
        public bool IsReadOnly {
            get {
                // Always reports true. The class has no members that add or remove entries.
                return true;
            }
        }
        #endregion Using methods
    }
    // Классы для функций аля словари
    public class s_drag_object
    {
        i_Element draged_elem;
        Object parent_object;

        public delegate void eDragFinishedDelegate();
        public event eDragFinishedDelegate eDragFinished;

        public s_drag_object(i_Element draged_elem, Object parent_object)
        {
            // Keeps the dragged element and its source object as given, for the drop handler to
            // read back.
            this.draged_elem = draged_elem;
            this.parent_object = parent_object;

        }

        public i_Element GetDragedElem()
        {
            return this.draged_elem;
        }

        public Object GetParnetObject()
        {
            return this.parent_object;
        }

        public void FinishDragEvent()
        {
            // Does nothing when nobody is subscribed to eDragFinished.
            if (eDragFinished != null)
                eDragFinished();
         }
    }

    //Класс для оптимизации сохранения в SPB_file
    [Serializable]
    public class s_SPBsavePrepare
    {
        public List<int> elem_analog_list { get { return this._elem_analog_list; }  }
        public List<int> elem_exemplar_list { get { return this._elem_exemplar_list; } }
        List<int> _elem_analog_list;
        List<int> _elem_exemplar_list;
        
            public s_SPBsavePrepare(SData data)
            {
                _elem_analog_list = new List<int>();
                // Position 0 always holds 0, and the tree walk starts at element id 1, so element
                // 1 is treated as the root. Recursion depth equals the depth of the element tree.
                _elem_analog_list.Add(0);
                _elem_analog_list.AddRange( GetWriteElemAnalogList(data, 1));


                _elem_exemplar_list = new List<int>();
                _elem_exemplar_list.Add(0);
                _elem_exemplar_list.AddRange(GetWriteElemExemplarList(data, 1));

            }



        //расход ресурсов !!!!!!!
        // выполнить список элементов-экземпляров
        List<int>  GetWriteElemExemplarList(SData data, int id_to_start) {
            List<int> ret = new List<int>();
            i_Element item = data.GetElem(id_to_start);
            //кладем если не удален
            if (!item.deleted)
            {
                ret.Add(item.id);
            }

            //посмотреть, есть ли подчиненные для данного элемента
            int i = item.sled;
            // Walks the children of item in order. sled is the first child and spsled is the next
            // sibling, and an id of 0 or below ends the chain. A deleted element is left out, but
            // its children are still walked. For example, if 1 has children 2 and 3, and 2 has
            // child 4, the result is [1, 2, 4, 3].
            while (i > 0)
            {
                ret.AddRange(GetWriteElemExemplarList(data, i));
                i = data.GetElem(i).spsled; // следующий
            }

            return ret;
        }

        // выполнить список элементов-аналогов
        List<int> GetWriteElemAnalogList(SData data, int id_to_start)
        {
            List<int> ret = new List<int>();
            i_Element item = data.GetElem(id_to_start);
            //кладем если не удален
            if (!item.deleted)
            {
                // The id of the element's analog is added, not the element id, so one analog id
                // appears once for every non-deleted exemplar that uses it.
                ret.Add(item.id_analog);
            }


            //посмотреть, есть ли подчиненные для данного элемента
            int i = item.sled;
            while (i > 0)
            {
                ret.AddRange(GetWriteElemAnalogList(data, i));
                i = data.GetElem(i).spsled; // следующий
            }
            return ret;
        }
        //получить упорядоченный список параметров (порядок id параметров)
        List<int> GetWriteParValuesList(SData data)
        {
            List<int> list_of_par_values = new List<int>();
            list_of_par_values.Add(0);
            // Starts at 1 and stops before GetParCount(), and slot 0 is the fixed 0. For example,
            // with a count of 4 and parameter 2 deleted, the result is [0, 1, 3].
            for (int i = 1; i < data.GetParCount(); i++)
            {
                i_Parameter par = data.GetPar(i);
                //кладем если не удален
                if (!par.deleted)
                {
                    list_of_par_values.Add(i);
                }
            }
            return list_of_par_values;
        }

    }
}
