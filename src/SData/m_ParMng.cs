/*
 * Keeps all element parameters in two parallel lists and moves them between memory and the
 * sections of an SPB base. One list holds parameter identifiers (name, type, control flag,
 * comment); the other holds parameter values, each pointing back to an identifier by index. Index
 * 0 of each list is a placeholder, so 0 means "no parameter" throughout. Which element owns which
 * identifier or value is kept outside this class and reached through its events, and DeletePar
 * changes nothing unless all five handlers it checks are attached. Loading appends entries and
 * turns file slot numbers into list indexes; saving walks the caller's element tables and turns
 * value links back into file positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SData.Utilities;


namespace SData
{
    [Serializable()]
    public class m_ParMng
    {
        #region базовые поля и методы
        /// <summary>
        /// Identifier list. Each value's id_par_iden is an index into it, so removing an entry
        /// needs the renumbering done in DeleteParIden.
        /// </summary>
        public List<c_Parameter_identification> spm_parameters_iden { get; set; }
        /// <summary>
        /// Value list. Its indexes are what elements, GetPar and other values' id_wwpar refer to,
        /// so any removal must shift those references, as DeleteParValue does.
        /// </summary>
        public List<c_Parameter_value> spm_parameters_values { get; set; }
        /// <summary>
        /// Threshold for Message. A message is sent only when its level is less than or equal to
        /// this value. At 0 every message with a positive level stays silent, and a larger number
        /// lets more through.
        /// </summary>
        public int urgent_level { get; set; }
        public m_ParMng()
        {
            // Both lists start with a placeholder at index 0 so that 0 can mean "no parameter".
            // GetPar rejects 0, and most loops over the lists start at 1.
            spm_parameters_iden = new List<c_Parameter_identification>();
            spm_parameters_iden.Add(new c_Parameter_identification(""));
            spm_parameters_values = new List<c_Parameter_value>();
            spm_parameters_values.Add(new c_Parameter_value(0));
            urgent_level = 0;
        }

        /// <summary>
        /// Инициализируем свойства значений параметров, которые относятся только к аналогу
        /// (используется при полной инициализации элементов из SPB)
        /// </summary>
        /// <param name="par_analog_ids">список параметров, относящихся к элементу</param>
        /// <returns>список значений параметров, созданных и привязанных к элементу</returns>
        public List<int> InitializeParValues(List<int> par_analog_ids)
        {
            // Appends one new value per analog identifier number and returns the indexes they
            // received, in input order. For example, with 5 values already stored and
            // par_analog_ids [2, 3], it returns [5, 6]. An empty input adds nothing and returns an
            // empty list.
            List<int> result = new List<int>();
            for (int i = 0; i < par_analog_ids.Count; i++)
            {
                // The index is read before Add, so it is the slot the new value lands in.
                int index = spm_parameters_values.Count;
                c_Parameter_value temp = new c_Parameter_value(par_analog_ids[i]);
                spm_parameters_values.Add(temp);
                result.Add(index);
            }
            return result;
        }
        #endregion

        #region Методы, решения обработки событий
        /// <summary>
        /// Callback types the manager uses to reach the owner's tables that link elements to
        /// identifiers and values; each has a matching event below.
        /// </summary>
        public delegate void eNeedToFixST_analog_elem_id_TO_par_idens_after_DeleteDelegate(int par_iden_id);
        public delegate void eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValuesDelegate();
        public delegate void eNeedToFixST_exemplar_elem_id_TO_par_values_after_DeleteDelegate(int par_value_id);
        public delegate int eNeededCheckParNameInElementDelegate(int elem_id, string par_name);
        public delegate List<int> eNeededElemExemplarIDsDelegate(int elem_exemplar_id);
        public delegate List<int> eNeededNRANListDelegate();
        public delegate List<int> eNeededParValuesIdsDelegate(int elem_exemplar_id);
        public delegate void eNeededSetParamIDsToElemDelegate(int elem_id, int analog_par_id, int value_par_id);
        public delegate void eWantToSayDelegate(string message);

        /// <summary>
        /// AddPar gets from eNeededElemExemplarIDs the element ids that each receive a new value,
        /// and reports each new identifier/value pair through eNeededSetParamIDsToElem.
        /// loadParFromSPB reads each exemplar's analog number from eNeededNRANList. DeletePar
        /// raises the eNeedToFix events around its removals.
        /// </summary>
        public event eNeededElemExemplarIDsDelegate eNeededElemExemplarIDs;
        public event eNeededParValuesIdsDelegate eNeededParValuesIds;
        public event eNeededSetParamIDsToElemDelegate eNeededSetParamIDsToElem;
        public event eNeedToFixST_analog_elem_id_TO_par_idens_after_DeleteDelegate eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete;
        public event eNeedToFixST_exemplar_elem_id_TO_par_values_after_DeleteDelegate eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete;
        public event eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValuesDelegate eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues;
        public event eNeededCheckParNameInElementDelegate eNeededCheckParNameInElement;
        public event eNeededNRANListDelegate eNeededNRANList;
        #endregion

        /// <summary>
        /// Устанавливаем степень срочности для отсылаемых сообщений
        /// </summary>
        /// <param name="level">степень срочности</param>
        public void SetMessageUrgentLevel(int level)
        {
            urgent_level = level;
        }

        /// <summary>
        /// Стандадртный метод выдачи сообщения. 
        /// Делает проверки уровня срочности и наличия реакций
        /// </summary>
        /// <param name="message_text">текст сообщения</param>
        /// <param name="message_urgent_level">степень срочности сообщения</param>
        private void Message(string message_text, int message_urgent_level)
        {
            // Nothing is sent when no handler is attached. The text is prefixed with its level, so
            // a level-9 message reads "[9] ..." to the subscriber.
            if (eWantToSay != null)
                if (message_urgent_level <= urgent_level)
                    eWantToSay("[" + message_urgent_level.ToString() + "] " + message_text);
        }

        #region выдать параметры
        /// <summary>
        /// Возвращает сцепленный набор параметров (одного) для запрашиваемого элемента. 
        /// Если запрашивается из экземпляра - подтягиваются аналоги
        /// </summary>
        /// <param name="id">ID элемента (аналога ил экземпляра), по которому ищутся параметры</param>
        /// <returns>список параметров</returns>
        public i_Parameter GetPar(int id)
        {
            // Only indexes from 1 to Count-1 are accepted. The placeholder 0, negative ids and
            // out-of-range ids give null instead of throwing.
            i_Parameter result = null;

            // The i_Parameter is given the value index, that value's identifier index and both
            // lists.
            if (id > 0 && id < spm_parameters_values.Count)
                result = new i_Parameter(id, spm_parameters_values[id].id_par_iden, spm_parameters_iden, spm_parameters_values);
            
            return result;
        }

        /// <summary>
        /// Возвращает массив сцепленных наборов параметров для запрашиваемых элементов.
        /// Если запрашивается из экземпляра - подтягиваются аналоги
        /// </summary>
        /// <param name="ids">файл с ID элементов (аналогов ил экземпляров), по которому ищутся параметры</param>
        /// <returns>файл наборов параметров</returns>
        public List<i_Parameter> GetPars(List<int> ids)
        {
            List<i_Parameter> result = new List<i_Parameter>();

            // Ids of 0 or less are skipped, so the result can be shorter than ids. Positive ids
            // index the value list directly, so they must be below GetParCount().
            for (int i = 0; i < ids.Count; i++)
            {
                int par_value_id = ids[i];
                if (par_value_id > 0)
                    result.Add(new i_Parameter(
                        par_value_id, 
                        spm_parameters_values[par_value_id].id_par_iden, 
                        spm_parameters_iden, 
                        spm_parameters_values));
            }

            return result;
        }
        #endregion

        #region работа с параметрами
        /// <summary>
        /// Возвращает размер списка параметров
        /// </summary>
        /// <returns>размер списка параметров</returns>
        public int GetParCount()
        {
            // The count includes the placeholder at index 0, so it is one more than the number of
            // real values.
            return spm_parameters_values.Count;
        }

        /// <summary>
        /// Добавить новый параметр для элемента (аналога)
        /// </summary>
        /// <param name="elem_id">ID иденитификатора элемента (аналога)</param>
        /// <param name="p_name">наименование параметра</param>
        /// <param name="p_value">строковое значение параметра</param>
        /// <param name="p_type">тип параметра (0-арифм., 1-кодир., 2-адрес(КТКН), 4-строка)</param>
        /// <param name="p_comment">комментарий к параметру</param>
        /// <param name="p_wwpar">ID параметра, на который указывает ссылка</param>
        /// <param name="p_control">признак контроля параметра</param>
        /// <param name="sameDefault">признак того, что значения как параметров, так и их значений по умолчанию идентичны</param>
        public int AddPar(int elem_id, string p_name, string p_value, int p_type, 
                          string p_comment, int p_wwpar, bool p_control, bool sameDefault, bool perform_for_other_exemplars)
        {
            //происходит проверк наличия параметра с нужным именем у элемента.
            if (eNeededCheckParNameInElement != null)
            {
                // When a handler is attached and reports a value index above 0 for this name on
                // the element, the existing parameter is updated in place, and no identifier or
                // value is added.
                int element_par_value_id = eNeededCheckParNameInElement(elem_id, p_name);
                if(element_par_value_id > 0)
                {
                    i_Parameter changing_par = GetPar(element_par_value_id);
                    changing_par.type = p_type;
                    // Type 4 is handled as text: its value goes to the text fields, and every
                    // other type goes through value. Defaults are overwritten only when
                    // sameDefault is set.
                    if (p_type == 4)
                    {
                        changing_par.valueTxt = p_value;
                        if (sameDefault)
                            changing_par.valueTxtDef = p_value;
                    }
                    else
                    {
                        changing_par.value = p_value;
                        if (sameDefault)
                            changing_par.valueDef = p_value;
                    }
                    changing_par.linkID = p_wwpar;
                    changing_par.control = p_control;
                    changing_par.comment = p_comment;

                    // The existing value index is returned, the same kind of result the add path
                    // gives.
                    return element_par_value_id;
                }
            }

            //если до этого не нашли - добавляем новый параметр
            c_Parameter_identification newPar_ident = new c_Parameter_identification(p_name);
                newPar_ident.type = p_type;
                newPar_ident.comment = p_comment;
                newPar_ident.control = p_control;

            // A single identifier is shared by all values created below. Its index is taken before
            // Add, so it equals the slot the identifier lands in.
            int newPar_ident_id = spm_parameters_iden.Count;
            spm_parameters_iden.Add(newPar_ident);

            // Without this handler there are no element ids to attach values to. The method
            // reports at level 9 and returns 0, the "no parameter" index.
            if (eNeededElemExemplarIDs == null)
            {
                Message("Нет реализации события eNeededElemExemplarIDs", 9);
                return 0;
            }

            List<int> addingParValue_elem_ids = eNeededElemExemplarIDs(elem_id);
            // result starts at the index the first new value will get. If elem_id is not among the
            // returned ids, the first created value is returned. With an empty id list nothing is
            // added, and the result equals GetParCount().
            int result = spm_parameters_values.Count;
            int newPar_value_id = spm_parameters_values.Count;
            
            // Worked example: with 10 values stored, returned ids [4, 7] and elem_id 7, values 10
            // and 11 are appended. Element 4 gets 10, element 7 gets 11, and 11 is returned. With
            // perform_for_other_exemplars false, only element 4 gets a value and 10 is returned.
            for (int i = 0; i < addingParValue_elem_ids.Count; i++)
            {
                c_Parameter_value newPar_value = new c_Parameter_value(newPar_ident_id);
                    newPar_value.id_wwpar = p_wwpar;
                    newPar_value.type = p_type;
                    //устнавливаем то, как записываются могут значения параметра
                    if (newPar_value.type == 4)
                    {
                        newPar_value.value_t = p_value;
                        if (sameDefault)
                            newPar_value.value_t_sav = p_value;
                    }
                    else
                    {
                        // Non-text values are trimmed, have '.' replaced with ',' and are parsed
                        // as float under the current culture. float.TryParse sets f to 0 when
                        // parsing fails.
                        float f = 1234.567F; if(float.TryParse(p_value.Trim().Replace('.', ','),out f)) {}
                        newPar_value.value_f = f;
                        if (sameDefault)
                            newPar_value.value_f_sav = f;
                    }
                
                // The index is read just before Add so it matches the new slot, and that slot is
                // what the element is told through eNeededSetParamIDsToElem.
                newPar_value_id = spm_parameters_values.Count;
                spm_parameters_values.Add(newPar_value);
                eNeededSetParamIDsToElem(addingParValue_elem_ids[i], newPar_ident_id, newPar_value_id);
                
                if (elem_id == addingParValue_elem_ids[i])
                    result = newPar_value_id;

                // Leaving after the first pass limits the add to the first returned element.
                if (!perform_for_other_exemplars)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Удаляет параметр у выбранного экземпляра с учётом возможности удалить у остальных.
        /// Также исправляются индексы всех распределительных справочников
        /// </summary>
        /// <param name="elem_exemplar_id">Id экземпляра</param>
        /// <param name="par_value_id">Id параметра, который нужно удалить</param>
        /// <param name="force_if_link_occurs">Определяет, должен ли произойти сильный (принудительный) обрыв ссылки</param>
        /// <returns>Код завершения работы функции (если всё прошло успешно - возвращяет 0)</returns>
        public int DeletePar(int elem_exemplar_id, int par_value_id, bool force_if_link_occurs)
        {
            #region проверка на наличие модальности удаления
            // Before deleting, looks for another value whose id_wwpar points at the target,
            // skipping the placeholder. Unless force_if_link_occurs is set, the first such index
            // is returned. So a positive result means blocked by that linking value, 0 means the
            // deletion was done, and -9 means a needed handler is missing.
            bool have_includer_link = false;
            int includer_par_id = -1;
            //ВНИМАНИЕ!! =1 - сделано потому, что на наличие удаления включающего проверям всех, кроме null-параметра
            for (int i = 1; i < spm_parameters_values.Count; i++)
                if (i != par_value_id && spm_parameters_values[i].id_wwpar == par_value_id)
                {
                    have_includer_link = true;
                    includer_par_id = i;
                    break;
                }

            if (have_includer_link && !force_if_link_occurs)
                return includer_par_id;
            #endregion

            #region проверка наличия событий
            // All five handlers must be attached before anything is changed, so a missing one
            // leaves both lists untouched.
            if(eNeededElemExemplarIDs==null) 
            {
                Message("Нет подписчиков на событие eNeededElemExemplarIDs",9);
                return -9;
            }
            if(eNeededParValuesIds==null) 
            {
                Message("Нет подписчиков на событие eNeededParValuesIds", 9); 
                return -9; 
            }
            if(eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete==null) 
            { 
                Message("Нет подписчиков на событие eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete", 9); 
                return -9; 
            }
            if(eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete==null) 
            { 
                Message("Нет подписчиков на событие eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete", 9); 
                return -9; 
            }
            if(eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues==null) 
            { 
                Message("Нет подписчиков на событие eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues", 9);
                return -9; 
            }
            #endregion

            #region собственно логика
            List<int> exemplar_elem_ids = eNeededElemExemplarIDs(elem_exemplar_id);
            // The given value is used only to find its identifier. The deletion then applies to
            // every value of that identifier, not only to the one passed in.
            c_Parameter_value par_value = spm_parameters_values[par_value_id];

            int par_iden_id = par_value.id_par_iden;
            List<int> par_values_ids = new List<int>();
            // Collects, in ascending order, every value index that shares the identifier, skipping
            // the placeholder.
            for (int i = 1; i < spm_parameters_values.Count; i++)
            {
                if (spm_parameters_values[i].id_par_iden == par_iden_id)
                {
                    par_values_ids.Add(i);
                }
            }

            for (int i = 0; i < par_values_ids.Count; i++)
            {
                // The owner is told about each value while its index is still valid. The value is
                // then removed, and the list after it shifts down by one.
                eNeedToFixST_exemplar_elem_id_TO_par_values_after_Delete(par_values_ids[i]);
                DeleteParValue(par_values_ids[i]);

                // Keeps the remaining collected indexes in step with the shifted list. For
                // example, [3, 5, 8] becomes [0, 4, 7] after removing 3, and [0, 0, 6] after
                // removing 4. Then 6 is removed, so the entries first found at 3, 5 and 8 are all
                // gone.
                for (int j = 0; j < par_values_ids.Count; j++)
                {
                    if(par_values_ids[j]==par_values_ids[i]) 
                        par_values_ids[j]=0;
                    if(par_values_ids[j]>par_values_ids[i])
                        par_values_ids[j]=par_values_ids[j]-1;
                }

            }
            // The identifier is removed only after all its values are gone, so DeleteParIden finds
            // no value still pointing at it. The argument-free event is raised once, after both
            // lists have been renumbered.
            eNeedToFixST_analog_elem_id_TO_par_idens_after_Delete(par_iden_id);
            DeleteParIden(par_iden_id);
            eNeedToFixST_exemplarANDanalog_elem_id_TO_par_values_nullValues();

            return 0;
            #endregion
        }

        /// <summary>
        /// Removes one value and renumbers every id_wwpar that pointed at or past it. Links to the
        /// removed value become -1, and larger links drop by one. For example, removing 5 turns
        /// links 3, 5 and 7 into 3, -1 and 6. The owner is not notified here; DeletePar raises its
        /// event before calling this.
        /// </summary>
        public void DeleteParValue(int par_value_id)
        {
            spm_parameters_values.RemoveAt(par_value_id);

            for (int i = 0; i < spm_parameters_values.Count; i++)
            {
                if (spm_parameters_values[i].id_wwpar == par_value_id)
                    spm_parameters_values[i].id_wwpar = -1;
                if (spm_parameters_values[i].id_wwpar > par_value_id)
                    spm_parameters_values[i].id_wwpar = spm_parameters_values[i].id_wwpar - 1;
            }
        }

        /// <summary>
        /// Removes one identifier and shifts down every id_par_iden above it. A value still
        /// pointing at the removed identifier is reported at level 1 and left unchanged, so its
        /// values should be deleted first, as DeletePar does.
        /// </summary>
        public void DeleteParIden(int par_iden_id)
        {
            spm_parameters_iden.RemoveAt(par_iden_id);
            for (int i = 0; i < spm_parameters_values.Count; i++)
            {
                if (spm_parameters_values[i].id_par_iden == par_iden_id)
                    Message("Что-то не так в алгоритме удаления наименования параметра", 1);
                if (spm_parameters_values[i].id_par_iden > par_iden_id)
                    spm_parameters_values[i].id_par_iden = spm_parameters_values[i].id_par_iden - 1;
            }
        }
        #endregion

        #region параметры - словарь
        /// <summary>
        /// Hands both lists and the given value ids to an SParDictionary keyed by string.
        /// </summary>
        public SParDictionary<string, int> GetParDictForElem(List<int> par_ids)
        {
            SParDictionary<string, int> result = new SParDictionary<string, int>(this.spm_parameters_iden, this.spm_parameters_values, par_ids);
            return result;
        }
        #endregion

        #region чтение/запись параметров из/в SPB
        public event eWantToSayDelegate eWantToSay;
        /// <summary>
        /// Получаем разделы для работы с параметрами из SPB и затем разбираем их в массивы
        /// </summary>
        /// <param name="filename">имя обрабатываемого файла baz. SPB</param>
        public void loadParFromSPB(string filename)
        {
            // Progress messages here use levels 80 to 85, so they appear only when urgent_level is
            // at least that high.
            Message("Начало метода чтения разделов с данными по параметрам", 81);

            #region чтение разделов в массивы
            vsegmCS.TSegmBase bazb = null;
            // The base is opened once for all reads and released by baz_wykbz after the last
            // section, before any parameter is built.
            vsegmCS.VBaz.baz_wklbz(ref bazb, 4, filename);
            System.GC.Collect();

            // Byte lengths are item counts times the record size. ST sections hold length/address
            // descriptors, read with getSTFromBinary.
            int buf_length_STPAR = s_utils.getRazdelItemsCount("STPAR", bazb) * Constants.ST_LENGTH;
                List<s_utils.ST> buf_STPAR = new List<s_utils.ST>(); 
                // A blank descriptor is put first so that list position equals the 1-based slot
                // number used in the file. The other indexed buffers get the same padding at index
                // 0, with '!', 33, 0 or an empty string.
                buf_STPAR.Add(new s_utils.ST());
                buf_STPAR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STPAR", 1, buf_length_STPAR, bazb)));
            Message("-Считали STPAR (" + buf_length_STPAR + " байт, " + buf_length_STPAR / Constants.ST_LENGTH + " элементов)", 85);

            int buf_length_STPRAN = s_utils.getRazdelItemsCount("STPRAN", bazb) * Constants.ST_LENGTH;
                List<s_utils.ST> buf_STPRAN = new List<s_utils.ST>();
                buf_STPRAN.Add(new s_utils.ST());
                buf_STPRAN.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STPRAN", 1, buf_length_STPRAN, bazb)));
            Message("-Считали STPRAN (" + buf_length_STPRAN + " байт, " + buf_length_STPRAN / Constants.ST_LENGTH + " элементов)", 85);

            int buf_length_STIDEN = s_utils.getRazdelItemsCount("STIDEN", bazb) * Constants.ST_LENGTH;
                List<s_utils.ST> buf_STIDEN = new List<s_utils.ST>();
                // STIDEN gets no padding because it serves only as the descriptor table for
                // cutting IDEN into names, and it is cleared right after. STKMPR, STZPAR and
                // svSZPR are handled the same way.
                buf_STIDEN.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STIDEN", 1, buf_length_STIDEN, bazb)));
            Message("-Считали STIDEN (" + buf_length_STIDEN + " байт, " + buf_length_STIDEN / Constants.ST_LENGTH + " элементов)", 85);

            int buf_length_TPPAR = s_utils.getRazdelItemsCount("TPPAR", bazb) * Constants.INT_32_LENGTH;
                List<int> buf_TPPAR = new List<int>();
                buf_TPPAR.Add(0);
                buf_TPPAR.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("TPPAR", 1, buf_length_TPPAR, bazb)));
            Message("-Считали TPPAR (" + buf_length_TPPAR + " байт, " + buf_length_TPPAR / Constants.INT_32_LENGTH + " элементов)", 85);

            // KONPAR, IDEN, KMPR, ZPAR and svZPAR hold one byte per character, so their item count
            // is already the byte length.
            int buf_length_KONPAR = s_utils.getRazdelItemsCount("KONPAR", bazb);
                List<char> buf_KONPAR = new List<char>();
                buf_KONPAR.Add('!');
                // KONPAR is read as characters, so each identifier slot holds one flag character.
                buf_KONPAR.AddRange(s_utils.getCharFromBinary(s_utils.getBytesFromSPBRazdel("KONPAR", 1, buf_length_KONPAR, bazb)));
            Message("-Считали KONPAR (" + buf_length_KONPAR + " байт, " + buf_length_KONPAR + " элементов)", 85);

            int buf_length_STKMPR = s_utils.getRazdelItemsCount("STKMPR", bazb) * Constants.ST_LENGTH;
                List<s_utils.ST> buf_STKMPR = new List<s_utils.ST>();
                buf_STKMPR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STKMPR", 1, buf_length_STKMPR, bazb)));
            Message("-Считали STKMPR (" + buf_length_STKMPR + " байт, " + buf_length_STKMPR / Constants.ST_LENGTH + " элементов)", 85);


            int buf_length_IDEN = s_utils.getRazdelItemsCount("IDEN", bazb);
                List<string> buf_IDEN = new List<string>();
                buf_IDEN.Add("");
                buf_IDEN.AddRange(s_utils.getStringFormBinaryByST(s_utils.getBytesFromSPBRazdel("IDEN", 1, buf_length_IDEN, bazb), buf_STIDEN));
            Message("-Считали IDEN (" + buf_length_IDEN + " байт, " + buf_length_IDEN + " элементов)", 85);
            // Descriptor lists are emptied and trimmed once their strings are built, freeing
            // memory before the next sections are read.
            buf_STIDEN.Clear(); buf_STIDEN.TrimExcess();

            int buf_length_KMPR = s_utils.getRazdelItemsCount("KMPR", bazb);
                List<string> buf_KMPR = new List<string>();
                buf_KMPR.Add("");
                buf_KMPR.AddRange(s_utils.getStringFormBinaryByST(s_utils.getBytesFromSPBRazdel("KMPR", 1, buf_length_KMPR, bazb), buf_STKMPR));
            Message("-Считали KMPR (" + buf_length_KMPR + " байт, " + buf_length_KMPR + " элементов)", 85);
            buf_STKMPR.Clear(); buf_STKMPR.TrimExcess();


            int buf_length_PAR = s_utils.getRazdelItemsCount("PAR", bazb) * Constants.INT_32_LENGTH;
                List<float> buf_PAR = new List<float>();
                buf_PAR.Add(0);
                buf_PAR.AddRange(s_utils.getFloatFromBinary(s_utils.getBytesFromSPBRazdel("PAR", 1, buf_length_PAR, bazb)));
            Message("-Считали PAR (" + buf_length_PAR + " байт, " + buf_length_PAR / Constants.INT_32_LENGTH + " элементов)", 85);

            int buf_length_SAVPAR = s_utils.getRazdelItemsCount("SAVPAR", bazb) * Constants.INT_32_LENGTH;
                List<float> buf_SAVPAR = new List<float>();
                buf_SAVPAR.Add(0);
                buf_SAVPAR.AddRange(s_utils.getFloatFromBinary(s_utils.getBytesFromSPBRazdel("SAVPAR", 1, buf_length_SAVPAR, bazb)));
            Message("-Считали SAVPAR (" + buf_length_SAVPAR + " байт, " + buf_length_SAVPAR / Constants.INT_32_LENGTH + " элементов)", 85);

            int buf_length_tipPAR = s_utils.getRazdelItemsCount("tipPAR", bazb) * Constants.INT_32_LENGTH;
                List<int> buf_tipPAR = new List<int>();
                buf_tipPAR.Add(33);
                buf_tipPAR.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("tipPAR", 1, buf_length_tipPAR, bazb)));
            Message("-Считали tipPAR (" + buf_length_tipPAR + " байт, " + buf_length_tipPAR / Constants.INT_32_LENGTH + " элементов)", 85);

            int buf_length_WWPAR = s_utils.getRazdelItemsCount("WWPAR", bazb) * Constants.INT_32_LENGTH;
                List<int> buf_WWPAR = new List<int>();
                buf_WWPAR.Add(0);
                buf_WWPAR.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("WWPAR", 1, buf_length_WWPAR, bazb)));
            Message("-Считали WWPAR (" + buf_length_WWPAR + " байт, " + buf_length_WWPAR / Constants.INT_32_LENGTH + " элементов)", 85);


            int buf_length_STZPAR = s_utils.getRazdelItemsCount("STZPAR", bazb) * Constants.ST_LENGTH;
                List<s_utils.ST> buf_STZPAR = new List<s_utils.ST>();
                buf_STZPAR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STZPAR", 1, buf_length_STZPAR, bazb)));
            Message("-Считали STZPAR (" + buf_length_STZPAR + " байт, " + buf_length_STZPAR / Constants.ST_LENGTH + " элементов)", 85);

            int buf_length_svSZPR = s_utils.getRazdelItemsCount("svSZPR", bazb) * Constants.ST_LENGTH;
                List<s_utils.ST> buf_svSZPR = new List<s_utils.ST>();
                buf_svSZPR.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("svSZPR", 1, buf_length_svSZPR, bazb)));
            Message("-Считали svSZPR (" + buf_length_svSZPR + " байт, " + buf_length_svSZPR / Constants.ST_LENGTH + " элементов)", 85);
            

            int buf_length_ZPAR = s_utils.getRazdelItemsCount("ZPAR", bazb);
                List<string> buf_ZPAR = new List<string>();
                buf_ZPAR.Add("");
                buf_ZPAR.AddRange(s_utils.getStringFormBinaryByST(s_utils.getBytesFromSPBRazdel("ZPAR", 1, buf_length_ZPAR, bazb), buf_STZPAR));
            Message("-Считали ZPAR (" + buf_length_ZPAR + " байт, " + buf_length_ZPAR + " элементов)", 85);
            buf_STZPAR.Clear(); buf_STZPAR.TrimExcess();

            int buf_length_svZPAR = s_utils.getRazdelItemsCount("svZPAR", bazb);
                List<string> buf_svZPAR = new List<string>();
                buf_svZPAR.Add("");
                buf_svZPAR.AddRange(s_utils.getStringFormBinaryByST(s_utils.getBytesFromSPBRazdel("svZPAR", 1, buf_length_svZPAR, bazb), buf_svSZPR));
            Message("-Считали svZPAR (" + buf_length_svZPAR + " байт, " + buf_length_svZPAR + " элементов)", 85);
            buf_svSZPR.Clear(); buf_svSZPR.TrimExcess();
            
            // The base is closed here; everything after this works only on the buffers.
            vsegmCS.VBaz.baz_wykbz(bazb);
            System.GC.Collect();
            #endregion 

            #region создаем параметры
            List<int> par_analog_ids = new List<int>();
                // The handler is invoked directly, so it must be attached before loading. Its list
                // is indexed by exemplar position and gives the analog number used to find that
                // exemplar's descriptor in STPRAN.
                par_analog_ids.AddRange(eNeededNRANList());
            // The counts logged include anything already in the lists, since loading appends
            // rather than replaces.
            Message("--Формируем параметры (" + spm_parameters_iden.Count + " идентификаторов, " + spm_parameters_values.Count + " значений)", 85);

            //1. сначала создаем все элементы со значениями по умолчанию - как будто их никто и не использует
                //1.1. всё по идентификаторам параметров
                Dictionary<int, int> buf_par_iden_relation = new Dictionary<int, int>();
                    // Maps a file identifier slot to the list index of the identifier created from
                    // it, with 0 mapped to 0. Only the first slot of each analog block is
                    // recorded, which is all step 1.2 needs to find a block's start.
                    buf_par_iden_relation.Add(0, 0);
                // Each analog descriptor gives a run of lenght slots starting at adr, and one
                // identifier is created per slot in descriptor order. For example, starting from
                // just the placeholder, descriptors (adr 1, lenght 3) and (adr 4, lenght 2) create
                // identifiers 1 to 5 and map slot 1 to 1 and slot 4 to 4.
                for (int i = 1; i < buf_STPRAN.Count; i++)
                {
                    int par_adr = buf_STPRAN[i].adr;
                    for (int j = 0; j < buf_STPRAN[i].lenght; j++)
                    {
                        int par_ind = par_adr + j;
                        int par_type = buf_TPPAR[par_ind];
                        // Only a '+' in KONPAR sets the control flag.
                        bool control = false; if (buf_KONPAR[par_ind] == '+') control = true; else control = false;

                        c_Parameter_identification par_iden = new c_Parameter_identification(buf_IDEN[par_ind]);
                            par_iden.comment = buf_KMPR[par_ind];
                            par_iden.control = control;
                            par_iden.type = par_type;
                            spm_parameters_iden.Add(par_iden);

                        if (j == 0 && !buf_par_iden_relation.ContainsKey(par_ind))
                            buf_par_iden_relation.Add(par_ind, spm_parameters_iden.Count - 1);
                    }
                }
                    //1.2. по значениям параметров
                    Dictionary<int, int> buf_par_value_relation = new Dictionary<int, int>();
                    // Each exemplar's run length is taken from its analog's STPRAN descriptor. A
                    // mismatch with the exemplar's own STPAR length is reported at level 3, and
                    // loading continues with the analog length.
                    for (int i = 1; i < buf_STPAR.Count; i++)
                    {
                        if (buf_STPRAN[par_analog_ids[i]].lenght != buf_STPAR[i].lenght) Message("!!! Хьюстон, у нас проблемы !!!", 3);

                        // The identifier pointer starts at the block's mapped identifier and falls
                        // back to 1 when the analog's start slot was not recorded.
                        int par_iden_pointer = 1;
                        if (buf_par_iden_relation.ContainsKey(buf_STPRAN[par_analog_ids[i]].adr))
                            par_iden_pointer = buf_par_iden_relation[buf_STPRAN[par_analog_ids[i]].adr];

                        int adressInFile = buf_STPAR[i].adr;
                        int lengthFromFile = buf_STPRAN[par_analog_ids[i]].lenght;
                        for (int j = 0; j < lengthFromFile; j++)
                        {
                            // par_ident_ind steps through the identifiers built in step 1.1, while
                            // par_fileInd steps through the exemplar's slots in the value
                            // sections. The type is looked up in TPPAR with the identifier index.
                            int par_ident_ind = par_iden_pointer + j;
                            int par_fileInd = adressInFile + j;
                            int par_type = buf_TPPAR[par_ident_ind];

                        c_Parameter_value value_par = new c_Parameter_value(par_ident_ind);
                        value_par.type = par_type;
                        value_par.id_wwpar = buf_WWPAR[par_fileInd];
                        // Type 4 values take their current and saved text from ZPAR and svZPAR;
                        // other types take their numbers from PAR and SAVPAR.
                        if (par_type == 4)
                        {
                            value_par.value_t = buf_ZPAR[par_fileInd];
                            value_par.value_t_sav = buf_svZPAR[par_fileInd];
                        }
                        else
                        {
                            value_par.value_f = buf_PAR[par_fileInd];
                            value_par.value_f_sav = buf_SAVPAR[par_fileInd];
                        }

                        // The index is read before Add, so it is the new value's slot.
                        int index = spm_parameters_values.Count;
                        spm_parameters_values.Add(value_par);
                        // Records where each file slot ended up in the list, for the WWPAR rewrite
                        // below. A slot seen twice is reported at level 3 and keeps its first
                        // mapping.
                        if (!buf_par_value_relation.ContainsKey(par_fileInd))
                            buf_par_value_relation.Add(par_fileInd, index);
                        else
                            Message("!!! Хьюстон, у нас опять проблемы (что-то с картой хороших WWPAR) !!!", 3);

                        // The element is told its new identifier/value pair under i, its position
                        // in STPAR.
                        eNeededSetParamIDsToElem(i, par_ident_ind, index);
                    }
                }
                Message("--Сформировали параметры (" + spm_parameters_iden.Count + " идентификаторов, " + spm_parameters_values.Count + " значений)", 85);

                // Links read from WWPAR are file slot numbers and are rewritten to list indexes.
                // For example, if file slot 12 was stored at index 40, a link of 12 becomes 40.
                // Every positive link must name a loaded slot, or the dictionary indexer throws
                // KeyNotFoundException. Links of 0 or below stay as read.
                for (int i = 1; i < spm_parameters_values.Count; i++)
                    if (spm_parameters_values[i].id_wwpar > 0)
                        spm_parameters_values[i].id_wwpar = buf_par_value_relation[spm_parameters_values[i].id_wwpar];
                Message("--Подправили WWPAR", 85);
            #endregion

            System.GC.Collect();
            Message("Конец метода чтения разделов с данными по параметрам", 80);
        }//конец loadParFromSPB


        #region создание памяти
        /// <summary>
        /// Получаем словарь соответствия. 
        /// Слева идут ID в текущем списке, справа - ID в сохраняемом списке
        /// </summary>
        /// <param name="ST_exemplar_elem_id_TO_par_values">Список параметров, ссылающихся на элементы (лист ссылок)</param>
        private Dictionary<int, int> GetSavedParIDs(List<List<int>> ST_exemplar_elem_id_TO_par_values)
        {
            // -1 and 0 map to themselves, so broken and empty links keep their meaning after
            // saving.
            Dictionary<int, int> result = new Dictionary<int, int>();
                result.Add(-1, -1);
                result.Add(0, 0);

            // Numbers the values in the order saveParToSPB writes them: exemplars from 1 upwards,
            // values in table order, counting from 1. For example, tables [ [], [7, 3], [9] ] give
            // 7→1, 3→2 and 9→3. A value listed twice keeps its first number, though the counter
            // still advances for the second slot it is written to.
            int indWorker = 1;
            for (int i = 1; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
            {
                for (int j = 0; j < ST_exemplar_elem_id_TO_par_values[i].Count; j++)
                {
                    int par_id = ST_exemplar_elem_id_TO_par_values[i][j];
                        if (!result.ContainsKey(par_id))
                            result.Add(par_id, indWorker);
                    indWorker++;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes identifiers in the order of ST_analog_elem_id_TO_par_idens and values in the
        /// order of ST_exemplar_elem_id_TO_par_values, walking each table from index 1. Entries not
        /// reached through a table are not written. Each section is written from record 1 with the
        /// byte count actually filled.
        /// </summary>
        public void saveParToSPB(
            string filename,
            List<List<int>> ST_analog_elem_id_TO_par_idens, 
            List<List<int>> ST_exemplar_elem_id_TO_par_values)
        {
            // Progress messages use levels 80 to 85, as in loading.
            Message("Начало метода записи разделов с данными по параметрам", 81);
            vsegmCS.TSegmBase bazb = null;
            vsegmCS.VBaz.baz_wklbz(ref bazb, 4, filename);

            Message("Генерация словаря соответствия идентификаторов параметра", 85);
            // Built first because value links are written as save positions, not list indexes.
            // Every value that another value links to must appear in the exemplar tables,
            // otherwise the lookup during the WWPAR write throws.
            Dictionary<int, int> parIdSavedRelation = GetSavedParIDs(ST_exemplar_elem_id_TO_par_values);

            int reserveSize_STIDEN = spm_parameters_iden.Count;
            // KONPAR takes one byte per identifier, so its buffer is sized by the identifier
            // count. The other identifier buffers are also sized from the whole identifier list,
            // while the loop below fills them per analog table entry.
            byte[] buf_STIDEN = new byte[reserveSize_STIDEN];
            int ind_STIDEN = 0;

            byte[] buf_TPPAR = new byte[reserveSize_STIDEN * Constants.INT_32_LENGTH];
            int ind_TPPAR = 0;

            // A descriptor is reserved for every table row including row 0, but only rows from 1
            // are filled. So ind_STPRAN, not the buffer size, sets how much is saved.
            byte[] buf_STPRAN = new byte[ST_analog_elem_id_TO_par_idens.Count * Constants.ST_LENGTH];
            int ind_STPRAN = 0;


            #region заполняем буферы из svalues(данных par)
            List<string> par_names = new List<string>();
            for (int i = 1; i < reserveSize_STIDEN; i++) par_names.Add(spm_parameters_iden[i].name);
            // Text pools are sized with countLettersInListOfString over every stored name except
            // the placeholder, and the temporary list is dropped right after sizing.
            byte[] buf_IDEN = new byte[s_utils.countLettersInListOfString(par_names)];
            int ind_IDEN = 0;
            par_names.Clear();
            par_names.TrimExcess();

            byte[] buf_STIDEN2 = new byte[reserveSize_STIDEN * Constants.ST_LENGTH];
            int ind_STIDEN2 = 0;

            List<string> par_comments = new List<string>();
            for (int i = 1; i < reserveSize_STIDEN; i++) par_comments.Add(spm_parameters_iden[i].comment);
            byte[] buf_KMPR = new byte[s_utils.countLettersInListOfString(par_comments)];
            int ind_KMPR = 0;
            par_comments.Clear();
            par_comments.TrimExcess();

            byte[] buf_STKMPR = new byte[reserveSize_STIDEN * Constants.ST_LENGTH];
            int ind_STKMPR = 0;

            // Pointers into the written pools are 1-based, matching the padding used when loading.
            int cur_par_name_letter_pointer = 1;
            int cur_par_comment_letter_pointer = 1;
            int current_par_ident_pointer = 1;

            for (int i = 1; i < ST_analog_elem_id_TO_par_idens.Count; i++)
            {
                // Each analog gets an STPRAN descriptor holding its count, then its start pointer.
                // For example, analogs with 3 and 2 identifiers are written as (3, 1) and (2, 4).
                byte[] buf_og_lenght = System.BitConverter.GetBytes(ST_analog_elem_id_TO_par_idens[i].Count);
                byte[] buf_og_adres = System.BitConverter.GetBytes(current_par_ident_pointer);
                current_par_ident_pointer += ST_analog_elem_id_TO_par_idens[i].Count;

                ind_STPRAN = s_utils.copyByteArrayToByteArray(buf_og_lenght, buf_STPRAN, Constants.INT_32_LENGTH, ind_STPRAN);
                ind_STPRAN = s_utils.copyByteArrayToByteArray(buf_og_adres, buf_STPRAN, Constants.INT_32_LENGTH, ind_STPRAN);

                for (int j = 0; j < ST_analog_elem_id_TO_par_idens[i].Count; j++)
                {
                    int par_iden_ind = ST_analog_elem_id_TO_par_idens[i][j];
                    
                    #region файл KONPAR
                    // KONPAR stores '+' for controlled identifiers and a space otherwise, encoded
                    // in code page 1251; loading treats only '+' as controlled.
                    string ctrl = " ";
                    if (spm_parameters_iden[par_iden_ind].control) ctrl = "+";
                    byte[] temp_konpar = System.Text.Encoding.GetEncoding(1251).GetBytes(ctrl);
                    ind_STIDEN = s_utils.copyByteArrayToByteArray(temp_konpar, buf_STIDEN, 1, ind_STIDEN);
                    #endregion

                    #region файл TPPAR
                    byte[] temp_typpar = System.BitConverter.GetBytes(spm_parameters_iden[par_iden_ind].type);
                    ind_TPPAR = s_utils.copyByteArrayToByteArray(temp_typpar, buf_TPPAR, Constants.INT_32_LENGTH, ind_TPPAR);
                    #endregion

                    #region файлы IDEN & STIDEN
                    //на момент записи длина записи и длина наименования должны совпадать
                    byte[] temp_iden = System.Text.Encoding.GetEncoding(1251).GetBytes(spm_parameters_iden[par_iden_ind].name);
                    // Example: names "ab" and "xyz" go into IDEN back to back and get STIDEN
                    // descriptors (2, 1) and (3, 3).
                    byte[] temp_iden_len = System.BitConverter.GetBytes(spm_parameters_iden[par_iden_ind].name.Length);
                    byte[] temp_iden_adr = System.BitConverter.GetBytes(cur_par_name_letter_pointer);
                    cur_par_name_letter_pointer += spm_parameters_iden[par_iden_ind].name.Length;

                    ind_IDEN = s_utils.copyByteArrayToByteArray(temp_iden, buf_IDEN, temp_iden.Length, ind_IDEN);
                    ind_STIDEN2 = s_utils.copyByteArrayToByteArray(temp_iden_len, buf_STIDEN2, Constants.INT_32_LENGTH, ind_STIDEN2);
                    ind_STIDEN2 = s_utils.copyByteArrayToByteArray(temp_iden_adr, buf_STIDEN2, Constants.INT_32_LENGTH, ind_STIDEN2);
                    #endregion

                    #region файлы KMPR & STKMPR
                    byte[] temp_com = System.Text.Encoding.GetEncoding(1251).GetBytes(spm_parameters_iden[par_iden_ind].comment);
                    // Comments follow the same scheme in KMPR and STKMPR, with their own 1-based
                    // pointer.
                    byte[] temp_com_len = System.BitConverter.GetBytes(spm_parameters_iden[par_iden_ind].comment.Length);
                    byte[] temp_com_adr = System.BitConverter.GetBytes(cur_par_comment_letter_pointer);
                    cur_par_comment_letter_pointer += spm_parameters_iden[par_iden_ind].comment.Length;

                    ind_KMPR = s_utils.copyByteArrayToByteArray(temp_com, buf_KMPR, temp_com.Length, ind_KMPR);
                    ind_STKMPR = s_utils.copyByteArrayToByteArray(temp_com_len, buf_STKMPR, Constants.INT_32_LENGTH, ind_STKMPR);
                    ind_STKMPR = s_utils.copyByteArrayToByteArray(temp_com_adr, buf_STKMPR, Constants.INT_32_LENGTH, ind_STKMPR);
                    #endregion

                }
            }
            #endregion

            #region записываем все наименования параметров (тупо, единым большим куском байт по всем элементам) - IDEN & STIDEN
            // Each section is written with its filled byte count. Its buffer is then swapped for
            // an empty array so the GC.Collect after the group can reclaim the memory.
            vsegmCS.VBaz.bbb_zapbzb(bazb, "STPRAN", 1, ind_STPRAN, buf_STPRAN);
                buf_STPRAN = new byte[0];
            Message("-Записали STPRAN (" + ind_STPRAN + " байт, " + ind_STPRAN / Constants.ST_LENGTH + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "KONPAR", 1, ind_STIDEN, buf_STIDEN);
                buf_STIDEN = new byte[0];
            Message("-Записали KONPAR (" + ind_STIDEN + " байт, " + ind_STIDEN / 1 + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "TPPAR", 1, ind_TPPAR, buf_TPPAR);
                buf_TPPAR = new byte[0];
            Message("-Записали TPPAR (" + ind_TPPAR + " байт, " + ind_TPPAR / Constants.INT_32_LENGTH + " элементов)", 85);


            vsegmCS.VBaz.bbb_zapbzb(bazb, "IDEN", 1, ind_IDEN, buf_IDEN);
                buf_IDEN = new byte[0];
            Message("-Записали IDEN (" + ind_IDEN + " байт, " + ind_IDEN / 1 + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "STIDEN", 1, ind_STIDEN2, buf_STIDEN2);
                buf_STIDEN2 = new byte[0];
            Message("-Записали STIDEN (" + ind_STIDEN2 + " байт, " + ind_STIDEN2 / Constants.ST_LENGTH + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "KMPR", 1, ind_KMPR, buf_KMPR);
                buf_KMPR = new byte[0];
            Message("-Записали KMPR (" + ind_KMPR + " байт, " + ind_KMPR / 1 + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "STKMPR", 1, ind_STKMPR, buf_STKMPR);
                buf_STKMPR = new byte[0];
            Message("-Записали STKMPR (" + ind_STKMPR + " байт, " + ind_STKMPR / Constants.ST_LENGTH + " элементов)", 85);
            #endregion

            System.GC.Collect();

            #region заполняем буферы из value(данных par)
            // Value buffers are sized from the total value count. PAR, SAVPAR, tipPAR and WWPAR
            // take one INT_32_LENGTH field per value.
            int reserveSize_STPAR = spm_parameters_values.Count;

            byte[] buf_PAR = new byte[reserveSize_STPAR * Constants.INT_32_LENGTH];
            int ind_PAR = 0;

            byte[] buf_SAVPAR = new byte[reserveSize_STPAR * Constants.INT_32_LENGTH];
            int ind_SAVPAR = 0;

            byte[] buf_tipPAR = new byte[reserveSize_STPAR * Constants.INT_32_LENGTH];
            int ind_tipPAR = 0;

            byte[] buf_WWPAR = new byte[reserveSize_STPAR * Constants.INT_32_LENGTH];
            int ind_WWPAR = 0;

            // As with STPRAN, row 0 is reserved but not filled, so ind_STPAR decides the written
            // size.
            byte[] buf_STPAR = new byte[ST_exemplar_elem_id_TO_par_values.Count * Constants.ST_LENGTH];
            int ind_STPAR = 0;


            List<string> pars_txt = new List<string>();
            for (int i = 1; i < reserveSize_STPAR; i++) pars_txt.Add(spm_parameters_values[i].value_t); 
            byte[] buf_ZPAR = new byte[s_utils.countLettersInListOfString(pars_txt)];
            int ind_ZPAR = 0;
            pars_txt.Clear(); 
            pars_txt.TrimExcess();

            byte[] buf_STZPAR = new byte[reserveSize_STPAR * Constants.ST_LENGTH];
            int ind_STZPAR = 0;

            List<string> pars_txt_sav = new List<string>();
            for (int i = 1; i < reserveSize_STPAR; i++) pars_txt_sav.Add(spm_parameters_values[i].value_t_sav);
            byte[] buf_svZPAR = new byte[s_utils.countLettersInListOfString(pars_txt_sav)];
            int ind_svZPAR = 0;
            pars_txt_sav.Clear();
            pars_txt_sav.TrimExcess();

            byte[] buf_svSZPR = new byte[reserveSize_STPAR * Constants.ST_LENGTH];
            int ind_svSZPR = 0;


            int cur_par_value_letter_pointer = 1;
            int cur_par_value_txt_sav_letter_pointer = 1;
            // The identifier side's pointer scheme is reused here. STPAR holds each exemplar's
            // count, then its start, and each text pool has its own letter pointer.
            int cur_par_value_pointer = 1;
            for (int i = 1; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
            {
                byte[] buf_og_lenght = System.BitConverter.GetBytes(ST_exemplar_elem_id_TO_par_values[i].Count);
                byte[] buf_og_adres = System.BitConverter.GetBytes(cur_par_value_pointer);
                cur_par_value_pointer += ST_exemplar_elem_id_TO_par_values[i].Count;

                ind_STPAR = s_utils.copyByteArrayToByteArray(buf_og_lenght, buf_STPAR, Constants.INT_32_LENGTH, ind_STPAR);
                ind_STPAR = s_utils.copyByteArrayToByteArray(buf_og_adres, buf_STPAR, Constants.INT_32_LENGTH, ind_STPAR);

                for(int j = 0; j<ST_exemplar_elem_id_TO_par_values[i].Count;j++)
                {
                    int par_value_ind = ST_exemplar_elem_id_TO_par_values[i][j];
                    
                    #region файл PAR
                    // Every value writes both its numbers and its texts, whatever its type. An
                    // empty text adds no bytes and leaves its pointer where it was.
                    byte[] temp_val_flt = System.BitConverter.GetBytes(spm_parameters_values[par_value_ind].value_f);
                    ind_PAR = s_utils.copyByteArrayToByteArray(temp_val_flt, buf_PAR, Constants.INT_32_LENGTH, ind_PAR);
                    #endregion

                    #region файл SAVPAR
                    byte[] temp_sav_flt = System.BitConverter.GetBytes(spm_parameters_values[par_value_ind].value_f_sav);
                    ind_SAVPAR = s_utils.copyByteArrayToByteArray(temp_sav_flt, buf_SAVPAR, Constants.INT_32_LENGTH, ind_SAVPAR);
                    #endregion

                    #region файл tipPAR
                    byte[] temp_typpar = System.BitConverter.GetBytes(spm_parameters_values[par_value_ind].type);
                    ind_tipPAR = s_utils.copyByteArrayToByteArray(temp_typpar, buf_tipPAR, Constants.INT_32_LENGTH, ind_tipPAR);
                    #endregion

                    #region файлы WWPAR
                    // The link is stored as the target's save position from GetSavedParIDs, so
                    // after reloading it names a slot in the written PAR order.
                    byte[] temp_wwpar = System.BitConverter.GetBytes(parIdSavedRelation[spm_parameters_values[par_value_ind].id_wwpar]);
                    ind_WWPAR = s_utils.copyByteArrayToByteArray(temp_wwpar, buf_WWPAR, Constants.INT_32_LENGTH, ind_WWPAR);
                    #endregion

                    #region запись значений текстового типа в пулл ZPAR & STZPAR
                    byte[] temp_txt = System.Text.Encoding.GetEncoding(1251).GetBytes(spm_parameters_values[par_value_ind].value_t);
                    byte[] temp_txt_len = System.BitConverter.GetBytes(spm_parameters_values[par_value_ind].value_t.Length);
                    byte[] temp_txt_adr = System.BitConverter.GetBytes(cur_par_value_letter_pointer);
                    cur_par_value_letter_pointer += spm_parameters_values[par_value_ind].value_t.Length;

                    ind_ZPAR = s_utils.copyByteArrayToByteArray(temp_txt, buf_ZPAR, temp_txt.Length, ind_ZPAR);
                    ind_STZPAR = s_utils.copyByteArrayToByteArray(temp_txt_len, buf_STZPAR, Constants.INT_32_LENGTH, ind_STZPAR);
                    ind_STZPAR = s_utils.copyByteArrayToByteArray(temp_txt_adr, buf_STZPAR, Constants.INT_32_LENGTH, ind_STZPAR);
                    #endregion

                    #region запись значений сохранённых текстовых значений в пулл svZPAR & svSZPR
                    byte[] temp_svtxt = System.Text.Encoding.GetEncoding(1251).GetBytes(spm_parameters_values[par_value_ind].value_t_sav);
                    byte[] temp_svtxt_len = System.BitConverter.GetBytes(spm_parameters_values[par_value_ind].value_t_sav.Length);
                    byte[] temp_svtxt_adr = System.BitConverter.GetBytes(cur_par_value_txt_sav_letter_pointer);
                    cur_par_value_txt_sav_letter_pointer += spm_parameters_values[par_value_ind].value_t_sav.Length;

                    ind_svZPAR = s_utils.copyByteArrayToByteArray(temp_svtxt, buf_svZPAR, temp_svtxt.Length, ind_svZPAR);
                    ind_svSZPR = s_utils.copyByteArrayToByteArray(temp_svtxt_len, buf_svSZPR, Constants.INT_32_LENGTH, ind_svSZPR);
                    ind_svSZPR = s_utils.copyByteArrayToByteArray(temp_svtxt_adr, buf_svSZPR, Constants.INT_32_LENGTH, ind_svSZPR);
                    #endregion
                }
            }
            #endregion

            #region записываем все значения параметров (тупо, единым большим куском байт по всем элементам) - par
            // Written with the same pattern as the identifier group: filled byte count, then the
            // buffer is released.
            vsegmCS.VBaz.bbb_zapbzb(bazb, "STPAR", 1, ind_STPAR, buf_STPAR);
                buf_STPAR = new byte[0];
            Message("-Записали STPAR (" + ind_STPAR + " байт, " + ind_STPAR / Constants.ST_LENGTH + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "tipPAR", 1, ind_tipPAR, buf_tipPAR);
                buf_tipPAR = new byte[0];
            Message("-Записали tipPAR (" + ind_tipPAR + " байт, " + ind_tipPAR / Constants.INT_32_LENGTH + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "WWPAR", 1, ind_WWPAR, buf_WWPAR);
                buf_WWPAR = new byte[0];
            Message("-Записали WWPAR (" + ind_WWPAR + " байт, " + ind_WWPAR / Constants.INT_32_LENGTH + " элементов)", 85);


            vsegmCS.VBaz.bbb_zapbzb(bazb, "PAR", 1, ind_PAR, buf_PAR);
                buf_PAR = new byte[0];
            Message("-Записали PAR (" + ind_PAR + " байт, " + ind_PAR / Constants.INT_32_LENGTH + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "SAVPAR", 1, ind_SAVPAR, buf_SAVPAR);
                buf_SAVPAR = new byte[0];
            Message("-Записали SAVPAR (" + ind_SAVPAR + " байт, " + ind_SAVPAR / Constants.INT_32_LENGTH + " элементов)", 85);


            vsegmCS.VBaz.bbb_zapbzb(bazb, "ZPAR", 1, ind_ZPAR, buf_ZPAR);
                buf_ZPAR = new byte[0];
            Message("-Записали ZPAR (" + ind_ZPAR + " байт, " + ind_ZPAR / 1 + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "STZPAR", 1, ind_STZPAR, buf_STZPAR);
                buf_STZPAR = new byte[0];
            Message("-Записали STZPAR (" + ind_STZPAR + " байт, " + ind_STZPAR / Constants.ST_LENGTH + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "svZPAR", 1, ind_svZPAR, buf_svZPAR);
                buf_svZPAR = new byte[0];
            Message("-Записали svZPAR (" + ind_svZPAR + " байт, " + ind_svZPAR / 1 + " элементов)", 85);

            vsegmCS.VBaz.bbb_zapbzb(bazb, "svSZPR", 1, ind_svSZPR, buf_svSZPR);
                buf_svSZPR = new byte[0];
            Message("-Записали svSZPR (" + ind_svSZPR + " байт, " + ind_svSZPR / Constants.ST_LENGTH + " элементов)", 85);
            #endregion

            // The base is closed after the last write, and the following GC.Collect releases the
            // emptied buffers.
            vsegmCS.VBaz.baz_wykbz(bazb);
            System.GC.Collect();
            Message("Конец метода записи разделов с данными по параметрам", 80);
        }//конец saveParToSPB
        #endregion
        #endregion

        #region выгрузка всех значений параметров для стат. информации
        /// <summary>
        /// Dumps both lists as text for diagnostics, with the columns in the order of each header
        /// row.
        /// </summary>
        public string statGet()
        {
            // Builds a tab-separated table for each list, placeholders included. Each row starts
            // with its index and ends with a tab.
            string stat = "";
            stat += "---spm_parameters_iden (total=" + spm_parameters_iden.Count + ")" + Environment.NewLine;
            stat += "i\tname\ttype\tcontrol\tcomment" + Environment.NewLine;
            for (int i = 0; i < spm_parameters_iden.Count; i++)
            {
                stat += i + "\t" + spm_parameters_iden[i].name + "\t" + spm_parameters_iden[i].type + "\t" + spm_parameters_iden[i].control.ToString() + "\t" + spm_parameters_iden[i].comment + "\t" + Environment.NewLine;
            }
            stat += Environment.NewLine;

            stat += "---spm_parameters_values (total=" + spm_parameters_values.Count + ")" + Environment.NewLine;
            stat += "i\tid_par_iden\tid_wwpar\ttype\tvalue_f\tvalue_f_sav\tvalue_t\tvalue_t_sav" + Environment.NewLine;


            for (int i = 0; i < spm_parameters_values.Count; i++)
            {
                stat += i + "\t" + spm_parameters_values[i].id_par_iden + "\t" + spm_parameters_values[i].id_wwpar + "\t" + spm_parameters_values[i].type + "\t" + spm_parameters_values[i].value_f + "\t" + spm_parameters_values[i].value_f_sav + "\t" + spm_parameters_values[i].value_t + "\t" + spm_parameters_values[i].value_t_sav + "\t" + Environment.NewLine;
            }
            stat += Environment.NewLine;

            return stat;
        }
        #endregion
    }
}
