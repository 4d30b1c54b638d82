/*
 * Keeps an in-memory store of links, each joining two ids, together with numeric parameters per
 * link and a separate table of fixed-width integer records, and moves all of it to and from a
 * segmented base file. Links live in spm_MS and parameter records in spm_PMS, while
 * ST_ms_id_TO_pms_ids lists, for each link, the spm_PMS indices that belong to it. Slot 0 of every
 * list is a placeholder, so valid ids start at 1. New links come in through AddMS, which raises an
 * event so the subscriber can record which element owns the link; parameters are appended through
 * handlers that GetMS attaches to each i_MS wrapper it returns. loadMSFromSPB reads seven sections
 * into temporary lists and rebuilds the store through AddMS and GetMS, and saveMSToSPB flattens it
 * back into the same sections, walking links in the element order given by the caller.
 */
using System;
using System.Collections.Generic;
using vsegmCS;
using SData.Utilities;

namespace SData
{
    /// <summary>
    /// Класс, организующий подсистему МВС (Многомерные Взаимосвязи). Это хранилище для экземпляров взаимосвязей между двумя экземплярами объектов, имеющими произвольные типы-определители для обеспечения семантики взаимосвязи
    /// Т.е. одним экземпляром взаимосвязи связаны два экземпляра элементов.
    /// </summary>
    [Serializable]
    public class m_MS
    {
        #region Поля, свойства, конструктор

        /// <summary>
        /// Поля, свойства, конструктор
        /// </summary>

        /// <summary>
        /// Основной парадигмой (подходом) для включенного кода был такой прием, как запись раздельной, а точнее транспонированной формы для компоненты, где для каждой записи требуется более одного параметра
        /// В случае подсистемы MS помимо атрибута кодового может потребоваться записать еще и численные значения, для которых понадобится парадигма транспонированной формы, когда параметры располагаются в разных разделах
        /// </summary>

        /// <summary>
        /// Основной массив, который содержит в себе экземпляры взаимосвязей
        /// </summary>
        public List<c_MS> spm_MS { get; set; }

        /// <summary>
        /// Параметры взаимосвязей (транспонированная таблица)
        /// </summary>
        public List<c_PMS> spm_PMS { get; set; }

        /// <summary>
        /// Ссылка на параметры взаимосвязей (транспонированная по отношению к группе/сегменту хранения таблица)
        /// </summary>
        public List<List<int>> ST_ms_id_TO_pms_ids { get; set; }

        /// <summary>
        /// Список ориентиров для экземпляров-элементов в формате integer
        /// </summary>
        public List<int[]> internal_ORIENT { get; set; }

        /// <summary>
        /// Уровень срочности для вывода сообщений
        /// </summary>
        public int urgent_level { get; set; }

        public m_MS()
        {
            // Every list gets a dummy entry at index 0 so that the first real link, parameter and
            // record get id 1; GetMS and GetPMS reject id 0, and the file sections use 1-based
            // addresses that line up with this layout.
            spm_MS = new List<c_MS>();
            // c_MS(0, 0) is the placeholder link and GetMS never returns it.
            spm_MS.Add(new c_MS(0, 0));

            // While this placeholder is in place, ms_eAdding_PMS hands out parameter indices
            // starting at 1.
            spm_PMS = new List<c_PMS>();
            spm_PMS.Add(new c_PMS(0, 0, 0.0f));

            // One parameter-index list per link, at the same position as the link in spm_MS; AddMS
            // and DeleteMS change both lists in the same call to keep them aligned.
            ST_ms_id_TO_pms_ids = new List<List<int>>();
            ST_ms_id_TO_pms_ids.Add(new List<int>());

            // Each record is an int array of Constants.NPAR_LENGTH values; the zero-filled array
            // at index 0 is skipped when saving.
            internal_ORIENT = new List<int[]>();
            internal_ORIENT.Add(new int[Constants.NPAR_LENGTH]);

            // With level 0, Message passes only messages whose level is 0 or lower, so every
            // message in this class (levels 5 to 85) stays silent until SetMessageUrgentLevel
            // raises the level.
            urgent_level = 0;
        }

        /// <summary>
        /// Изменить уровень срочности сообщений на время. Например, можно подавить все сообщения обращения к эксземпляру элемента или связи на время создания копии
        /// </summary>
        public void SetMessageUrgentLevel(int level)
        {
            // The new level applies to all later Message calls; for example, level 85 lets through
            // the load and save progress lines (80, 81, 85) as well as the range error (5) and the
            // missing-handler notice (9).
            urgent_level = level;
        }
        #endregion

        #region Перегрузка сообщений

        /// <summary>
        /// Перегрузка сообщений
        /// </summary>

        /// <summary>
        /// Сообщения
        /// </summary>
        private void Message(string message_text, int message_urgent_level)
        {
            // Nothing is sent when there is no subscriber; otherwise a message goes out only if
            // its level does not exceed urgent_level, prefixed with the level in brackets, e.g.
            // "[5] ...".
            if (eWhantToSay != null)
                if (message_urgent_level <= urgent_level)
                    eWhantToSay("[" + message_urgent_level + "] " + message_text);
        }

        /// <summary>
        /// Сообщения
        /// </summary>
        public event eWhantToSayDelegate eWhantToSay;
        /// <summary>
        /// Receives the already formatted text, including the bracketed level prefix.
        /// </summary>
        public delegate void eWhantToSayDelegate(string message);
        #endregion

        #region Устаревшее (для обратной компатибильности)

        /// <summary>
        /// Устаревшее (для обратной совместимости)
        /// </summary>
        public event eNeededSetMSIDToElemByExemplarDelegate eNeededSetMSIDToElemByExemplar;
        /// <summary>
        /// Raised by AddMS with the owning element exemplar id and the new link id; saveMSToSPB
        /// takes a per-element list of link ids as its ST_elem_id_TO_ms_ids argument, which is the
        /// kind of grouping this event lets a subscriber build.
        /// </summary>
        public delegate void eNeededSetMSIDToElemByExemplarDelegate(int elem_exemplar_id, int ms_id);
        #endregion

        #region Доступ

        /// <summary>
        /// Получить взаимосвязь по идентификатору
        /// </summary>
        public i_MS GetMS(int id)
        {
            // Null is returned for any id outside 1..spm_MS.Count-1, including the placeholder 0,
            // so callers must check the result before use.
            i_MS result = null;
            // Example: with three real links spm_MS.Count is 4, so ids 1, 2 and 3 pass, and 0 or 4
            // fall through to the message at level 5.
            if (id > 0 && id < spm_MS.Count)
            {
                // A new wrapper is built on every call, pairing the id with the stored c_MS.
                result = new i_MS(id, spm_MS[id]);
                // These subscriptions are the only place in this class where the private handlers
                // ms_eAdding_PMS and ms_eDeleting_PMS are attached, so parameter changes made
                // through the wrapper reach spm_PMS and ST_ms_id_TO_pms_ids through them.
                result.eAdding_PMS += new i_MS.eAdding_PMSDelegate(ms_eAdding_PMS);
                result.eDeleting_PMS += new i_MS.eDeleting_PMSDelegate(ms_eDeleting_PMS);
            }
            else
                this.Message("Идентификатор связи между элементами выходит за границы массива", 5);

            return result;
        }

        /// <summary>
        /// Получить параметры по mid взаимосвязи. Вывод задан конкретным экземплярами (структурами) в List
        /// </summary>
        public List<i_PMS> GetPMS(int ms_id)
        {
            // An id out of range, including 0, gives an empty list rather than null and sends no
            // message.
            List<i_PMS> result = new List<i_PMS>();
            // The bound is ST_ms_id_TO_pms_ids.Count, which equals spm_MS.Count as long as AddMS
            // and DeleteMS keep the two lists aligned.
            if (ms_id > 0 && ms_id < ST_ms_id_TO_pms_ids.Count)
            {
                List<int> id_set = ST_ms_id_TO_pms_ids[ms_id];
                for (int i = 0; i < id_set.Count; i++)
                {
                    // id_set holds global indices into spm_PMS, in the order the parameters were
                    // added to this link.
                    c_PMS pms = spm_PMS[id_set[i]];
                    // The wrapper gets i, the position within this link's list, not the global
                    // spm_PMS index; that position is the pms_nom DeletePMS expects. Example: if
                    // link 2 owns spm_PMS entries 5 and 9, they come back numbered 0 and 1.
                    i_PMS ipms = new i_PMS(i, pms);
                    result.Add(ipms);
                }
            }
            return result;
        }


        /// <summary>
        /// Обработчик события добавления параметра взаимосвязи
        /// </summary>
        private int ms_eAdding_PMS(int ms_id, int type, int wwpms, float value)
        {
            // The new record's index is the current count, so the first real parameter gets 1
            // because of the placeholder.
            int result = spm_PMS.Count;
            spm_PMS.Add(new c_PMS(type, wwpms, value));
            // ms_id is not range-checked here; the event comes from a wrapper built by GetMS,
            // which creates wrappers only for ids in range.
            ST_ms_id_TO_pms_ids[ms_id].Add(result);
            // The global spm_PMS index is returned to the wrapper that raised the event.
            return result;
        }

        /// <summary>
        /// Обработчик события удаления параметра взаимосвязи
        /// </summary>
        private int ms_eDeleting_PMS(int ms_id, int pms_nom)
        {
            // Delegates to DeletePMS and reports 1 whatever position was given.
            this.DeletePMS(ms_id, pms_nom);
            return 1;
        }


        #endregion

        #region Работа с данными

        /// <summary>
        /// Работа с данными
        /// </summary>

        /// <summary>
        /// Добавить экземпляр взаимосвязи
        /// </summary>
        public int AddMS(int exemplar_elem_id, int id_from, int id_to)
        {
            // The new link id is the current count, so on a fresh instance ids follow insertion
            // order starting at 1; loadMSFromSPB relies on this when it attaches parameters.
            int result = spm_MS.Count;
            spm_MS.Add(new c_MS(id_from, id_to));
            // Adding the empty parameter list in the same step keeps the new link's id valid for
            // GetPMS and for the add handler.
            ST_ms_id_TO_pms_ids.Add(new List<int>()); // Для каждого mid свой spl

            // The link is created and its id returned whether or not a subscriber exists; without
            // one, only a level 9 message records that no element was told.
            if (this.eNeededSetMSIDToElemByExemplar != null)
                this.eNeededSetMSIDToElemByExemplar(exemplar_elem_id, result);
            else
                this.Message("Не назначена реализация события eNeededSetMSIDToElemByExemplar", 9);
            return result;
        }

        /// <summary>
        /// Удалить экземпляр взаимосвязи по id в массиве
        /// </summary>
        public void DeleteMS(int ms_id)
        {
            // RemoveAt shifts every later link down by one id in both lists together, so an id
            // greater than ms_id held outside this class now refers to the next link; the link's
            // parameter records stay in spm_PMS.
            this.spm_MS.RemoveAt(ms_id);
            this.ST_ms_id_TO_pms_ids.RemoveAt(ms_id);
        }

        /// <summary>
        /// Удалить параметр во взаимосвязи по id связи и номеру строки в spl
        /// </summary>
        public void DeletePMS(int ms_id, int pms_nom)
        {
            // Only the reference is taken out of the link's list; the c_PMS record stays in
            // spm_PMS and later positions in this list move down by one. Example: removing
            // position 0 from [5, 9] leaves [9].
            this.ST_ms_id_TO_pms_ids[ms_id].RemoveAt(pms_nom);
        }

        #endregion

        #region Работа с sPMB

        /// <summary>
        /// Работа с sPMB
        /// </summary>

        /// <summary>
        /// Прочитать раздельные сегменты
        /// </summary>
        public void loadMSFromSPB(string filename)
        {
            Message("Начало метода чтения разделов с данными по связям 3-го порядка", 81);

            vsegmCS.TSegmBase baseGroup = null;
            // The base group is opened into baseGroup by reference and stays open until baz_wykbz
            // below, after every section has been copied into memory.
            vsegmCS.VBaz.baz_wklbz(ref baseGroup, 4, filename);
            GC.Collect();

            int lenght = 0;

            // The section's record count times the record size gives the byte count to read; the
            // same pattern repeats for each section below.
            lenght = s_utils.getRazdelItemsCount("STMS", baseGroup) * (Constants.ST_LENGTH);
            List<s_utils.ST> ST_elem_id_TO_ms = new List<s_utils.ST>();
            // Dummy entry at index 0 so that element exemplar ids from the file, which start at 1,
            // index this list directly.
            ST_elem_id_TO_ms.Add(new s_utils.ST());
            // Each ST record carries adr, a 1-based position in the MS section, and lenght, the
            // number of consecutive links that belong to that element.
            ST_elem_id_TO_ms.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STMS", 1, lenght, baseGroup)));
            Message("-Считали STMS (" + lenght + " байт, " + lenght / (Constants.ST_LENGTH) + " элементов)", 85);

            // MS records are sized with ST_LENGTH too; saveMSToSPB writes each link as two
            // INT_32_LENGTH fields, the same width it uses for one ST record.
            lenght = s_utils.getRazdelItemsCount("MS", baseGroup) * (Constants.ST_LENGTH);
            List<s_utils.MS> spl_MS = new List<s_utils.MS>();
            // The placeholder makes the 1-based adr values from STMS valid indices into spl_MS.
            spl_MS.Add(new s_utils.MS());
            spl_MS.AddRange(s_utils.getMSFromBinary(s_utils.getBytesFromSPBRazdel("MS", 1, lenght, baseGroup)));
            Message("-Считали MS (" + lenght + " байт, " + lenght / (Constants.ST_LENGTH) + " элементов)", 85);

            lenght = s_utils.getRazdelItemsCount("STPMS", baseGroup) * (Constants.ST_LENGTH);
            List<s_utils.ST> ST_ms_id_TO_pms_ms = new List<s_utils.ST>();
            ST_ms_id_TO_pms_ms.Add(new s_utils.ST());
            // STPMS holds, per link in file order, the adr and lenght of its run in the three
            // parameter sections.
            ST_ms_id_TO_pms_ms.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STPMS", 1, lenght, baseGroup)));
            Message("-Считали STPMS (" + lenght + " байт, " + lenght / (Constants.ST_LENGTH) + " элементов)", 85);

            lenght = s_utils.getRazdelItemsCount("TIPPMS", baseGroup) * (Constants.INT_32_LENGTH);
            List<int> TIPPMS = new List<int>();
            // TIPPMS, WWPMS and PARMS are parallel columns of the same parameter records, each
            // padded with a zero at index 0 so one 1-based index from STPMS selects the same
            // record in all three.
            TIPPMS.Add(0);
            TIPPMS.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("TIPPMS", 1, lenght, baseGroup)));
            Message("-Считали TIPPMS (" + lenght + " байт, " + lenght / (Constants.INT_32_LENGTH) + " элементов)", 85);

            lenght = s_utils.getRazdelItemsCount("WWPMS", baseGroup) * (Constants.INT_32_LENGTH);
            List<int> WWPMS = new List<int>();
            WWPMS.Add(0);
            WWPMS.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("WWPMS", 1, lenght, baseGroup)));
            Message("-Считали WWPMS (" + lenght + " байт, " + lenght / (Constants.INT_32_LENGTH) + " элементов)", 85);

            lenght = s_utils.getRazdelItemsCount("PARMS", baseGroup) * (Constants.INT_32_LENGTH);
            // PARMS values are 4-byte floats, so the byte count uses INT_32_LENGTH.
            List<float> PARMS = new List<float>();
            PARMS.Add(0);
            PARMS.AddRange(s_utils.getFloatFromBinary(s_utils.getBytesFromSPBRazdel("PARMS", 1, lenght, baseGroup)));
            Message("-Считали PARMS (" + lenght + " байт, " + lenght / (Constants.INT_32_LENGTH) + " элементов)", 85);

            // Here the count stays a number of records, not bytes, because the loop below walks
            // record by record.
            lenght = s_utils.getRazdelItemsCount("ORIENT", baseGroup);
            // One record is NPAR_LENGTH 32-bit integers.
            int struct_length = (Constants.NPAR_LENGTH) * (Constants.INT_32_LENGTH);
            // internal_ORIENT is replaced outright, so records held before the load are dropped,
            // whereas the link and parameter lists are appended to.
            internal_ORIENT = new List<int[]>();
            internal_ORIENT.Add(new int[Constants.NPAR_LENGTH]);
            byte[] bts = s_utils.getBytesFromSPBRazdel("ORIENT", 1, lenght * struct_length, baseGroup);
            for (int x = 0; x < lenght; x++)
            {
                // Record x starts at byte x * struct_length and its fields follow at 4-byte steps;
                // exactly 24 fields are read, so NPAR_LENGTH must be at least 24, and any fields
                // past the 24th stay 0.
                int[] st = new int[Constants.NPAR_LENGTH];
                st[0] = BitConverter.ToInt32(bts, x * struct_length);
                st[1] = BitConverter.ToInt32(bts, x * struct_length + 4);
                st[2] = BitConverter.ToInt32(bts, x * struct_length + 8);
                st[3] = BitConverter.ToInt32(bts, x * struct_length + 12);
                st[4] = BitConverter.ToInt32(bts, x * struct_length + 16);
                st[5] = BitConverter.ToInt32(bts, x * struct_length + 20);
                st[6] = BitConverter.ToInt32(bts, x * struct_length + 24);
                st[7] = BitConverter.ToInt32(bts, x * struct_length + 28);
                st[8] = BitConverter.ToInt32(bts, x * struct_length + 32);
                st[9] = BitConverter.ToInt32(bts, x * struct_length + 36);
                st[10] = BitConverter.ToInt32(bts, x * struct_length + 40);
                st[11] = BitConverter.ToInt32(bts, x * struct_length + 44);
                st[12] = BitConverter.ToInt32(bts, x * struct_length + 48);
                st[13] = BitConverter.ToInt32(bts, x * struct_length + 52);
                st[14] = BitConverter.ToInt32(bts, x * struct_length + 56);
                st[15] = BitConverter.ToInt32(bts, x * struct_length + 60);
                st[16] = BitConverter.ToInt32(bts, x * struct_length + 64);
                st[17] = BitConverter.ToInt32(bts, x * struct_length + 68);
                st[18] = BitConverter.ToInt32(bts, x * struct_length + 72);
                st[19] = BitConverter.ToInt32(bts, x * struct_length + 76);
                st[20] = BitConverter.ToInt32(bts, x * struct_length + 80);
                st[21] = BitConverter.ToInt32(bts, x * struct_length + 84);
                st[22] = BitConverter.ToInt32(bts, x * struct_length + 88);
                st[23] = BitConverter.ToInt32(bts, x * struct_length + 92);
                this.internal_ORIENT.Add(st);
            }
            bts = null;
            this.internal_ORIENT.TrimExcess();
            Message("-Считали ORIENT (" + (lenght * struct_length) + " байт, " + lenght + " элементов)", 85);

            // The base is closed here, before the links are rebuilt, since everything needed is
            // now in the temporary lists.
            VBaz.baz_wykbz(baseGroup);
            GC.Collect();

            // Сформируем множество МС 
            for (int elem_exemplar_id = 1; elem_exemplar_id < ST_elem_id_TO_ms.Count; elem_exemplar_id++)
            {
                // adr and lenght describe this element's run in spl_MS; e.g. adr 3 and lenght 2
                // add the links at spl_MS[3] and spl_MS[4].
                int begin_id = ST_elem_id_TO_ms[elem_exemplar_id].adr;
                int count = ST_elem_id_TO_ms[elem_exemplar_id].lenght;
                for (int i = 0; i < count; i++)
                {
                    int ind = begin_id + i;
                    // An index past the end of spl_MS is skipped without a message; each AddMS
                    // call that does run also raises eNeededSetMSIDToElemByExemplar, so the
                    // subscriber learns the owner of every rebuilt link.
                    if (ind < (spl_MS.Count))
                        this.AddMS(elem_exemplar_id, spl_MS[ind].from, spl_MS[ind].to);
                }
            }
            // The temporary lists are emptied once their contents have been copied into the store,
            // releasing their memory.
            ST_elem_id_TO_ms.Clear();
            ST_elem_id_TO_ms.TrimExcess();
            spl_MS.Clear();
            ST_elem_id_TO_ms.TrimExcess();

            // Сформируем множество PMS
            for (int ms_number_in_ST_ms_id_TO_ms_pms = 1; ms_number_in_ST_ms_id_TO_ms_pms < ST_ms_id_TO_pms_ms.Count; ms_number_in_ST_ms_id_TO_ms_pms++)
            {
                // The link id is taken from the STPMS record number, which matches the id AddMS
                // gave only if spm_MS held just the placeholder before the load and the MS runs
                // were contiguous in file order, as saveMSToSPB writes them.
                int begin_id = ST_ms_id_TO_pms_ms[ms_number_in_ST_ms_id_TO_ms_pms].adr;
                int count = ST_ms_id_TO_pms_ms[ms_number_in_ST_ms_id_TO_ms_pms].lenght;
                for (int pms_number_in_ST_ms_id_TO_ms_pms = 0; pms_number_in_ST_ms_id_TO_ms_pms < count; pms_number_in_ST_ms_id_TO_ms_pms++)
                {
                    int ind = begin_id + pms_number_in_ST_ms_id_TO_ms_pms;
                    // GetMS returns a wrapper wired to ms_eAdding_PMS, the handler that appends to
                    // spm_PMS and to this link's index list; a null result, for an id beyond the
                    // rebuilt links, skips the parameter.
                    i_MS ms = this.GetMS(ms_number_in_ST_ms_id_TO_ms_pms);
                    if (ms != null)
                        ms.addPMS(TIPPMS[ind], WWPMS[ind], PARMS[ind]);
                }
            }

            // Both counts include the placeholder at index 0, so each is one above the real number
            // of links or parameters.
            Message("--Сформировали связи 3-го порядка (" + this.spm_MS.Count + " связей, " + this.spm_PMS.Count + " параметров к связям)", 85);
            ST_ms_id_TO_pms_ms.Clear();
            ST_ms_id_TO_pms_ms.TrimExcess();
            TIPPMS.Clear();
            TIPPMS.TrimExcess();
            WWPMS.Clear();
            WWPMS.TrimExcess();
            PARMS.Clear();
            PARMS.TrimExcess();

            Message("Конец метода чтения разделов с данными по связям 3-го порядка", 80);
        }

        /// <summary>
        /// Запись sPMB. Рабочие точки идентификаторов
        /// </summary>
        public void saveMSToSPB(string filename, List<List<int>> ST_elem_id_TO_ms_ids)
        {
            Message("Начало метода записи разделов с данными по связям 3-го порядка", 81);

            vsegmCS.TSegmBase basegroup = null;
            // Same base-open call as in the load, again by reference.
            vsegmCS.VBaz.baz_wklbz(ref basegroup, 4, filename);

            // Buffers are sized from whole-list counts, which include the index 0 placeholders, so
            // they can be larger than what gets filled; each *_posit tracks the bytes actually
            // used, and only that many are written for these sections.
            byte[] ST_elem_id_TO_ms_ids_bts = new byte[ST_elem_id_TO_ms_ids.Count * (Constants.ST_LENGTH)];
            int ST_elem_id_TO_ms_ids_bts_posit = 0;
            byte[] MS_bts = new byte[spm_MS.Count * (Constants.ST_LENGTH)];
            int MS_bts_posit = 0;
            byte[] ST_ms_id_TO_pms_sets = new byte[ST_ms_id_TO_pms_ids.Count * (Constants.ST_LENGTH)];
            int ST_ms_id_TO_pms_sets_posit = 0;
            byte[] PMS_WWPMS_bts = new byte[spm_PMS.Count * (Constants.INT_32_LENGTH)];
            int PMS_WWPMS_bts_posit = 0;
            byte[] PMS_TIPPMS_bts = new byte[spm_PMS.Count * (Constants.INT_32_LENGTH)];
            int PMS_TIPPMS_bts_posit = 0;
            byte[] PMS_PARMS_bts = new byte[spm_PMS.Count * (Constants.INT_32_LENGTH)];
            int PMS_PARMS_bts_posit = 0;

            // Both running offsets start at 1 to match the placeholder the loader puts at index 0
            // of each section.
            int shift_ST = 1;
            int shift_MS = 1;
            // Подсчитываем на каждый элемент КО количество соответствующих МВС, так же формируем смещения для каждого в общем массиве
            for (int elem_exemplar_id = 1; elem_exemplar_id < (ST_elem_id_TO_ms_ids.Count); elem_exemplar_id++)
            {
                // Each element gets an STMS record of its link count and the start offset of its
                // run in MS. Example: if element 1 has 2 links and element 2 has 3, the records
                // are (2, 1) and (3, 3), and shift_ST ends at 6.
                byte[] count_ms_for_elem_exemplar_id = BitConverter.GetBytes(ST_elem_id_TO_ms_ids[elem_exemplar_id].Count);
                byte[] shift_ST_wait = BitConverter.GetBytes(shift_ST);
                // The offset was captured before adding the count, so it points at this element's
                // first link.
                shift_ST += ST_elem_id_TO_ms_ids[elem_exemplar_id].Count;
                // copyByteArrayToByteArray returns the advanced position, which is fed back in for
                // the next field.
                ST_elem_id_TO_ms_ids_bts_posit = s_utils.copyByteArrayToByteArray(count_ms_for_elem_exemplar_id, ST_elem_id_TO_ms_ids_bts, (Constants.INT_32_LENGTH), ST_elem_id_TO_ms_ids_bts_posit);
                ST_elem_id_TO_ms_ids_bts_posit = s_utils.copyByteArrayToByteArray(shift_ST_wait, ST_elem_id_TO_ms_ids_bts, (Constants.INT_32_LENGTH), ST_elem_id_TO_ms_ids_bts_posit);

                // Перебираем ms_id для элемента КО и записываем в массив MS_bts
                for (int ms_count_in_elem_exemplar_id = 0; ms_count_in_elem_exemplar_id < (ST_elem_id_TO_ms_ids[elem_exemplar_id].Count); ms_count_in_elem_exemplar_id++)
                {
                    // The caller's per-element list decides which links are saved and in what
                    // order; a link in no element's list is not written.
                    int ms_id = ST_elem_id_TO_ms_ids[elem_exemplar_id][ms_count_in_elem_exemplar_id];

                    // Each MS record is written as id_to followed by id_from.
                    byte[] ms_id_to = BitConverter.GetBytes(spm_MS[ms_id].id_to);
                    byte[] ms_id_from = BitConverter.GetBytes(spm_MS[ms_id].id_from);

                    MS_bts_posit = s_utils.copyByteArrayToByteArray(ms_id_to, MS_bts, (Constants.INT_32_LENGTH), MS_bts_posit);
                    MS_bts_posit = s_utils.copyByteArrayToByteArray(ms_id_from, MS_bts, (Constants.INT_32_LENGTH), MS_bts_posit);

                    // Формируем ST массив ST_ms_id_TO_pms_sets
                    byte[] length_ms_set = BitConverter.GetBytes(ST_ms_id_TO_pms_ids[ms_id].Count);
                    // STPMS records are written in the same order as MS records, so on reload the
                    // n-th STPMS record belongs to the n-th rebuilt link; shift_MS is the 1-based
                    // start of this link's run in the parameter sections.
                    byte[] shift_ms_set = BitConverter.GetBytes(shift_MS);
                    shift_MS += ST_ms_id_TO_pms_ids[ms_id].Count; // Смещение для следующего ms

                    ST_ms_id_TO_pms_sets_posit = s_utils.copyByteArrayToByteArray(length_ms_set, ST_ms_id_TO_pms_sets, (Constants.INT_32_LENGTH), ST_ms_id_TO_pms_sets_posit);
                    ST_ms_id_TO_pms_sets_posit = s_utils.copyByteArrayToByteArray(shift_ms_set, ST_ms_id_TO_pms_sets, (Constants.INT_32_LENGTH), ST_ms_id_TO_pms_sets_posit);

                    for (int pms_count_in_ms_id = 0; pms_count_in_ms_id < ST_ms_id_TO_pms_ids[ms_id].Count; pms_count_in_ms_id++)
                    {
                        // pms_id is the global spm_PMS index; only the parameter values are
                        // written, in this link's list order, so the global indices themselves are
                        // not kept in the file.
                        int pms_id = ST_ms_id_TO_pms_ids[ms_id][pms_count_in_ms_id];

                        // The three parameter fields go to three separate buffers at the same
                        // position, giving parallel TIPPMS, WWPMS and PARMS sections.
                        byte[] pms_id_type = BitConverter.GetBytes(spm_PMS[pms_id].type);
                        PMS_TIPPMS_bts_posit = s_utils.copyByteArrayToByteArray(pms_id_type, PMS_TIPPMS_bts, (Constants.INT_32_LENGTH), PMS_TIPPMS_bts_posit);

                        byte[] pms_id_wwpms = BitConverter.GetBytes(spm_PMS[pms_id].wwpms);
                        PMS_WWPMS_bts_posit = s_utils.copyByteArrayToByteArray(pms_id_wwpms, PMS_WWPMS_bts, (Constants.INT_32_LENGTH), PMS_WWPMS_bts_posit);


                        // BitConverter.GetBytes on the float yields 4 bytes, matching
                        // INT_32_LENGTH.
                        byte[] pms_id_value = BitConverter.GetBytes(spm_PMS[pms_id].value);
                        PMS_PARMS_bts_posit = s_utils.copyByteArrayToByteArray(pms_id_value, PMS_PARMS_bts, (Constants.INT_32_LENGTH),  PMS_PARMS_bts_posit);
                    }
                }
            }

            // The filled length, not the buffer size, is passed as the byte count, so unused slack
            // at the end is not written.
            VBaz.bbb_zapbzb(basegroup, "STMS", 1, ST_elem_id_TO_ms_ids_bts_posit, ST_elem_id_TO_ms_ids_bts);
            // Replacing the buffer drops the reference right after the section is written, before
            // the next buffer is handled.
            ST_elem_id_TO_ms_ids_bts = new byte[0];
            Message("-Записали STMS (" + ST_elem_id_TO_ms_ids_bts_posit + " байт, " + ST_elem_id_TO_ms_ids_bts_posit / (Constants.ST_LENGTH) + " элементов)", 85);
            VBaz.bbb_zapbzb(basegroup, "MS", 1, MS_bts_posit, MS_bts);
            MS_bts = new byte[0];
            Message("-Записали MS (" + MS_bts_posit + " байт, " + MS_bts_posit / (Constants.ST_LENGTH) + " элементов)", 85);

            VBaz.bbb_zapbzb(basegroup, "STPMS", 1, ST_ms_id_TO_pms_sets_posit, ST_ms_id_TO_pms_sets);
            ST_ms_id_TO_pms_sets = new byte[0];
            Message("-Записали STPMS (" + ST_ms_id_TO_pms_sets_posit + " байт, " + ST_ms_id_TO_pms_sets_posit / (Constants.ST_LENGTH) + " элементов)", 85);


            VBaz.bbb_zapbzb(basegroup, "TIPPMS", 1, PMS_TIPPMS_bts_posit, PMS_TIPPMS_bts);
            PMS_TIPPMS_bts = new byte[0];
            Message("-Записали TIPPMS (" + PMS_TIPPMS_bts_posit + " байт, " + PMS_TIPPMS_bts_posit / (Constants.INT_32_LENGTH) + " элементов)", 85);
            VBaz.bbb_zapbzb(basegroup, "WWPMS", 1, PMS_WWPMS_bts_posit, PMS_WWPMS_bts);
            PMS_WWPMS_bts = new byte[0];
            Message("-Записали WWPMS (" + PMS_WWPMS_bts_posit + " байт, " + PMS_WWPMS_bts_posit / (Constants.INT_32_LENGTH) + " элементов)", 85);

            VBaz.bbb_zapbzb(basegroup, "PARMS", 1, PMS_PARMS_bts_posit, PMS_PARMS_bts);
            PMS_PARMS_bts = new byte[0];
            Message("-Записали PARMS (" + PMS_PARMS_bts_posit + " байт, " + PMS_PARMS_bts_posit / (Constants.INT_32_LENGTH) + " элементов)", 85);

            // Сохранение ORIENT
            int ORIENT_lenth = this.internal_ORIENT.Count;
            int ORIENT_bts_posit = 0;
            // One record per entry after the placeholder, each NPAR_LENGTH ints; with only the
            // placeholder present the buffer is empty.
            byte[] ORIENT_bts = new byte[(ORIENT_lenth - 1) * (Constants.NPAR_LENGTH) * (Constants.INT_32_LENGTH)];
            for (int x = 1; x < ORIENT_lenth; x++)
            {
                // Fields 0 to 23 are converted, mirroring the 24 offsets the loader reads.
                byte[] a0 = BitConverter.GetBytes(this.internal_ORIENT[x][ 0]);
                byte[] a1 = BitConverter.GetBytes(this.internal_ORIENT[x][ 1]);
                byte[] a2 = BitConverter.GetBytes(this.internal_ORIENT[x][ 2]);
                byte[] a3 = BitConverter.GetBytes(this.internal_ORIENT[x][ 3]);
                byte[] a4 = BitConverter.GetBytes(this.internal_ORIENT[x][ 4]);
                byte[] a5 = BitConverter.GetBytes(this.internal_ORIENT[x][ 5]);
                byte[] a6 = BitConverter.GetBytes(this.internal_ORIENT[x][ 6]);
                byte[] a7 = BitConverter.GetBytes(this.internal_ORIENT[x][ 7]);
                byte[] a8 = BitConverter.GetBytes(this.internal_ORIENT[x][ 8]);
                byte[] a9 = BitConverter.GetBytes(this.internal_ORIENT[x][ 9]);
                byte[] a10 = BitConverter.GetBytes(this.internal_ORIENT[x][10]);
                byte[] a11 = BitConverter.GetBytes(this.internal_ORIENT[x][11]);
                byte[] a12 = BitConverter.GetBytes(this.internal_ORIENT[x][12]);
                byte[] a13 = BitConverter.GetBytes(this.internal_ORIENT[x][13]);
                byte[] a14 = BitConverter.GetBytes(this.internal_ORIENT[x][14]);
                byte[] a15 = BitConverter.GetBytes(this.internal_ORIENT[x][15]);
                byte[] a16 = BitConverter.GetBytes(this.internal_ORIENT[x][16]);
                byte[] a17 = BitConverter.GetBytes(this.internal_ORIENT[x][17]);
                byte[] a18 = BitConverter.GetBytes(this.internal_ORIENT[x][18]);
                byte[] a19 = BitConverter.GetBytes(this.internal_ORIENT[x][19]);
                byte[] a20 = BitConverter.GetBytes(this.internal_ORIENT[x][20]);
                byte[] a21 = BitConverter.GetBytes(this.internal_ORIENT[x][21]);
                byte[] a22 = BitConverter.GetBytes(this.internal_ORIENT[x][22]);
                byte[] a23 = BitConverter.GetBytes(this.internal_ORIENT[x][23]);
               
                int j = 0;
                // Each loop copies the 4 bytes of one field and advances ORIENT_bts_posit, so the
                // 24 fields of a record are laid out back to back, as the loader expects.
                for (; (j < a0.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a0[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a1.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a1[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a2.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a2[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a3.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a3[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a4.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a4[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a5.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a5[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a6.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a6[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a7.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a7[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a8.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a8[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a9.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a9[j]; ORIENT_bts_posit++; }

                j = 0;
                for (; (j < a10.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a10[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a11.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a11[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a12.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a12[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a13.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a13[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a14.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a14[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a15.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a15[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a16.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a16[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a17.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a17[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a18.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a18[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a19.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a19[j]; ORIENT_bts_posit++; }

                j = 0;
                for (; (j < a20.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a20[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a21.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a21[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a22.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a22[j]; ORIENT_bts_posit++; }
                j = 0;
                for (; (j < a23.Length) && (j < 4); j++) { ORIENT_bts[ORIENT_bts_posit] = a23[j]; ORIENT_bts_posit++; }
            }

            // Here the whole buffer length is passed; its record stride, NPAR_LENGTH *
            // INT_32_LENGTH, equals struct_length in loadMSFromSPB.
            VBaz.bbb_zapbzb(basegroup, "ORIENT", 1, ORIENT_bts.Length, ORIENT_bts);
            // The record count is the byte count divided by NPAR_LENGTH and then by INT_32_LENGTH.
            Message("-Записали ORIENT (" + ORIENT_bts_posit + " байт, " + ORIENT_bts_posit / (Constants.NPAR_LENGTH) / (Constants.INT_32_LENGTH) + " элементов)", 85);

            // Closes the base opened at the start, followed by GC.Collect as in the load.
            VBaz.baz_wykbz(basegroup);
            GC.Collect();

            Message("Конец метода записи разделов с данными по связям 3-го порядка", 80);
        }
        #endregion
    }
}
