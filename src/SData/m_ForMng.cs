/*
 * Keeps an in-memory, index-addressed list of formula strings, where a formula's id is its
 * position and slot 0 holds an empty placeholder. It loads and saves that list through three
 * sections of a segment base: STFOR groups formulas by element, STZFOR locates each formula's
 * text, and FOR holds the text bytes. The class never stores which element owns a formula. Instead
 * it raises events so a subscriber can record the link, report an existing match, or repair ids
 * after a deletion. Progress and warnings go out through the eWhantToSay event, filtered by
 * urgent_level.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SData
{
    [Serializable]
    public class m_ForMng
    {
        #region События
        /// <summary>
        /// Called once for each formula added by AddFormula, so the subscriber can attach the new
        /// id to the exemplar element.
        /// </summary>
        public delegate void eNeededSetFormulaIDToElemByExemplarDelegate(int elem_exemplar_id, int formula_id);
        /// <summary>
        /// Called once for each formula built while loading, with the 1-based STFOR record number
        /// as the analog element id.
        /// </summary>
        public delegate void eNeededSetFormulaIDToElemByAnalogDelegate(int elem_analog_id, int formula_id);
        /// <summary>
        /// The subscriber returns an existing formula id for this element and text. A value of 0 or
        /// less means none was found.
        /// </summary>
        public delegate int eNeededCheckForInElementDelegate(int elem_id, string formula);
        /// <summary>
        /// Raised after RemoveAt, when every id above the removed one has already shifted down by
        /// one.
        /// </summary>
        public delegate void eNeedToFixST_analog_elem_id_TO_for_after_DeleteDelegate(int formula_id);
        public event m_ForMng.eNeedToFixST_analog_elem_id_TO_for_after_DeleteDelegate eNeedToFixST_analog_elem_id_TO_for_after_Delete;

        public event m_ForMng.eNeededSetFormulaIDToElemByExemplarDelegate eNeededSetFormulaIDToElemByExemplar;
        public event m_ForMng.eNeededSetFormulaIDToElemByAnalogDelegate eNeededSetFormulaIDToElemByAnalog;
        public event m_ForMng.eNeededCheckForInElementDelegate eNeededCheckForInElement;

        public delegate void eWhantToSayDelegate(string message);
        public event m_ForMng.eWhantToSayDelegate eWhantToSay;
        #endregion

        #region Переменные сохраняемые
        /// <summary>
        /// Position equals formula id, so inserting or removing anywhere but the end renumbers
        /// later formulas.
        /// </summary>
        public List<c_Formula> spm_formuls { get; set; }
        #endregion

        #region Переменные не сохраняемые 
        /// <summary>
        /// Messages pass only when their level is at most this value. With the default 0, every
        /// message this class sends (levels 9, 80, 81 and 85) is suppressed.
        /// </summary>
        public int urgent_level { get; set; }
        #endregion

        #region Конструкторы
        public m_ForMng()
        {
            spm_formuls = new List<c_Formula>();
            // Reserves id 0, so real formulas start at 1 and 0 can serve as "not found" in
            // AddFormula and GetFormula.
            spm_formuls.Add(new c_Formula(""));

            urgent_level = 0;
        }
        #endregion

        #region Методы совсем частные
        public void SetMessageUrgentLevel(int level)
        {
            urgent_level = level;
        }
        /// <summary>
        /// Sends nothing when no handler is attached. The level is prefixed in brackets, e.g. "[85]
        /// text".
        /// </summary>
        private void Message(string message_text, int message_urgent_level)
        {
            if ((eWhantToSay != null) && (message_urgent_level <= urgent_level))
                eWhantToSay("[" + message_urgent_level + "] " + message_text);
        }
        #endregion

        #region Методы по работе с данными
        /// <summary>
        /// An id past the end yields an empty formula tagged with id 0 instead of failing.
        /// </summary>
        public i_Formula GetFormula(int formula_id)
        {
            i_Formula formula = new i_Formula(new c_Formula(""), 0);
            if (formula_id < spm_formuls.Count)
            {
                formula = new i_Formula(spm_formuls[formula_id], formula_id);                
            }
            return formula;
        }
        /// <summary>
        /// Unlike GetFormuls, stops at the first out-of-range id and returns only the formulas
        /// collected before it. For ids [1, 99, 2] with 5 formulas, only formula 1 comes back.
        /// </summary>
        public List<i_Formula> GetFormula(List<int> formula_ids)
        {
            List<i_Formula> l_i_formuls = new List<i_Formula>();
            for (int i = 0; i < formula_ids.Count; i++)
            {
                int formula_id = formula_ids[i];
                i_Formula formula = new i_Formula(new c_Formula(""), 0);
                if (formula_id < spm_formuls.Count)
                {
                    formula = new i_Formula(spm_formuls[formula_id], formula_id);
                    l_i_formuls.Add(formula);
                }
                else
                {
                    return l_i_formuls;
                }
            }
            return l_i_formuls;
        }
        public void DelFormula(int formula_id)
        {
            // Later formulas move down one place, so their ids change and the event below lets
            // holders of ids adjust.
            spm_formuls.RemoveAt(formula_id);
            if (eNeedToFixST_analog_elem_id_TO_for_after_Delete != null)
                eNeedToFixST_analog_elem_id_TO_for_after_Delete(formula_id);
        }
        /// <summary>
        /// Out-of-range ids become empty formulas with id 0, so the result always has as many
        /// entries as the input.
        /// </summary>
        public List<i_Formula> GetFormuls(List<int> formuls_id)
        {
            List<i_Formula> formuls = new List<i_Formula>();
            for (int i = 0; i < formuls_id.Count; i++)
                formuls.Add(GetFormula(formuls_id[i]));
            return formuls;
        }
        public int AddFormula(int elem_exemplar_id, string formula)
        {
            if (eNeededCheckForInElement != null)
            {
                int formula_id_if_exist = eNeededCheckForInElement(elem_exemplar_id, formula);
                // A positive id is reused and nothing is appended or linked.
                if (formula_id_if_exist > 0)
                {
                    return formula_id_if_exist;
                }
            }
            // The count before Add is the index the new formula will get, e.g. 4 existing entries
            // give id 4.
            int new_formula_id = spm_formuls.Count;
            spm_formuls.Add(new c_Formula(formula));
            if (eNeededSetFormulaIDToElemByExemplar != null)
                eNeededSetFormulaIDToElemByExemplar(elem_exemplar_id, new_formula_id);
            else
                Message("Не установлена связь на событие eNeededSetFormulaIDToElemByExemplar", 9);
            return new_formula_id;
        }
        /// <summary>
        /// Appends to the current list rather than replacing it. A fresh manager therefore numbers
        /// loaded formulas from 1, in STFOR order.
        /// </summary>
        public void loadForFromSPB(string filename)
        {
            Message("Начало метода чтения разделов с данными по формулам", 81);
            vsegmCS.TSegmBase baza = null;
            vsegmCS.VBaz.baz_wklbz(ref baza, 4, filename);
            GC.Collect();

            //STFOR--
            int STFOR_count = Utilities.s_utils.getRazdelItemsCount("STFOR", baza) * Utilities.Constants.ST_LENGTH;
            List<Utilities.s_utils.ST> l_ST_FOR = new List<Utilities.s_utils.ST>();
            // The dummy entry makes l_ST_FOR 1-based, matching the element ids passed to the
            // analog event.
            l_ST_FOR.Add(new Utilities.s_utils.ST());
            l_ST_FOR.AddRange(Utilities.s_utils.getSTFromBinary(Utilities.s_utils.getBytesFromSPBRazdel("STFOR", 1, STFOR_count, baza)));
            Message("-Считали STFOR (" + STFOR_count + " байт, " + (STFOR_count / Utilities.Constants.ST_LENGTH) + " элементов)", 85);
            //STZFOR--
            int STZFOR_count = Utilities.s_utils.getRazdelItemsCount("STZFOR", baza) * Utilities.Constants.ST_LENGTH;
            List<Utilities.s_utils.ST> l_ST_STZFOR = new List<Utilities.s_utils.ST>();
            l_ST_STZFOR.AddRange(Utilities.s_utils.getSTFromBinary(Utilities.s_utils.getBytesFromSPBRazdel("STZFOR", 1, STZFOR_count, baza)));
            Message("-Считали STZFOR (" + STZFOR_count + " байт, " + (STZFOR_count / Utilities.Constants.ST_LENGTH) + " элементов)", 85);
            //FOR--
            int FOR_count = Utilities.s_utils.getRazdelItemsCount("FOR", baza);
            List<string> l_for_FOR = new List<string>();
            // Placeholder at index 0, so the 1-based start positions stored in STFOR index
            // l_for_FOR directly.
            l_for_FOR.Add("");
            l_for_FOR.AddRange(Utilities.s_utils.getStringFormBinaryByST(Utilities.s_utils.getBytesFromSPBRazdel("FOR", 1, FOR_count, baza), l_ST_STZFOR));
            Message("-Считали FOR (" + FOR_count + " байт, " + FOR_count + " элементов)", 85);
            l_ST_STZFOR.Clear();
            l_ST_STZFOR.TrimExcess();
            // Every section has been read into lists by this point, and baza is not used
            // afterwards.
            vsegmCS.VBaz.baz_wykbz(baza);
            GC.Collect();
            
            // Each STFOR record gives a start (adr) and a count into l_for_FOR. For example, adr 3
            // with lenght 2 takes formulas 3 and 4 for that element.
            for (int ST_id = 1; ST_id < l_ST_FOR.Count; ST_id++)
            {
                int  start_of_formula_ids = l_ST_FOR[ST_id].adr;
                int count_of_formula_ids = l_ST_FOR[ST_id].lenght;
                for (int i = 0; i < count_of_formula_ids; i++)
                {
                    int k = start_of_formula_ids + i;
                    int new_formula_id = spm_formuls.Count;
                    spm_formuls.Add(new c_Formula(l_for_FOR[k]));
                    if (eNeededSetFormulaIDToElemByAnalog != null)
                        eNeededSetFormulaIDToElemByAnalog(ST_id, new_formula_id);
                    else
                        Message("Не установлена связь на событие eNeededSetFormulaIDToElemByAnalog", 9);
                }
            }
            Message("--Сформировали формулы (" + spm_formuls.Count + " формул)", 85);
            l_ST_FOR.Clear();
            l_ST_FOR.TrimExcess();
            l_for_FOR.Clear();
            l_for_FOR.TrimExcess();
            Message("Конец метода чтения разделов с данными по формулам", 80);
        }
        /// <summary>
        /// The outer list is indexed by element id with entry 0 skipped, and each inner list holds
        /// that element's formula ids. Formulas are written in element order, so ids may be
        /// renumbered when the file is read back.
        /// </summary>
        public void saveForToSPB(string filename, List <List<int>> ST_elem_id_TO_formula_ids)
        {
            Message("Начало метода записи разделов с данными по формулам", 81);
            vsegmCS.TSegmBase baza = null;
            vsegmCS.VBaz.baz_wklbz(ref baza, 4, filename);
            int ST_FOR_count = spm_formuls.Count;
            byte[] b_ST_FOR = new byte[ST_elem_id_TO_formula_ids.Count * Utilities.Constants.ST_LENGTH];
            int ST_FOR_actual_count = 0;
            List<string> l_for_string = new List<string>();
            // Collects every stored formula except the placeholder, only to size the FOR buffer by
            // their total letters.
            for (int i = 1; i < ST_FOR_count; i++)//первая пустая
                l_for_string.Add(spm_formuls[i].formula);
            byte[] byte_FOR = new byte[Utilities.s_utils.countLettersInListOfString(l_for_string)];
            int FOR_actual_count = 0;
            l_for_string.Clear();
            l_for_string.TrimExcess();
            byte[] b_STZ_FOR = new byte[ST_FOR_count * Utilities.Constants.ST_LENGTH];
            int STZ_FOR_actual_count = 0;
            // Both counters are 1-based positions: curr_id_FOR counts formulas in write order and
            // curr_letter_STZFOR counts characters in FOR.
            int curr_id_FOR = 1;//пропускаем первый 
            int curr_letter_STZFOR = 1;//пропускаем первый
            // Worked example: element 1 with formulas [3, 5], where formula 3 is "a+b" and formula
            // 5 is "c", produces STFOR length 2 and start 1. It also produces STZFOR records of
            // length 3 at start 1 and length 1 at start 4. curr_id_FOR then becomes 3 for element
            // 2.
            for (int i = 1; i < ST_elem_id_TO_formula_ids.Count; i++)
            {
                //заполняем ST_FOR
                byte[] lenght_ST_FOR = BitConverter.GetBytes(ST_elem_id_TO_formula_ids[i].Count);
                byte[] start_ST_FOR = BitConverter.GetBytes(curr_id_FOR);
                curr_id_FOR += ST_elem_id_TO_formula_ids[i].Count;
                // Each record is written as the count followed by the start. The returned value
                // becomes the next write offset and ends as the byte count written.
                ST_FOR_actual_count = Utilities.s_utils.copyByteArrayToByteArray(lenght_ST_FOR, b_ST_FOR, lenght_ST_FOR.Length, ST_FOR_actual_count);
                ST_FOR_actual_count = Utilities.s_utils.copyByteArrayToByteArray(start_ST_FOR, b_ST_FOR, start_ST_FOR.Length, ST_FOR_actual_count);
                for (int j = 0; j < ST_elem_id_TO_formula_ids[i].Count; j++)
                {
                    int formula_id = ST_elem_id_TO_formula_ids[i][j];
                    //FOR
                    byte[] b_formula = Encoding.GetEncoding(1251).GetBytes(spm_formuls[formula_id].formula);
                    FOR_actual_count = Utilities.s_utils.copyByteArrayToByteArray(b_formula, byte_FOR, b_formula.Length, FOR_actual_count);
                    //STZFOR
                    byte[] b_STZFOR_lenght = BitConverter.GetBytes(spm_formuls[formula_id].formula.Length);
                    byte[] b_STZFOR_start = BitConverter.GetBytes(curr_letter_STZFOR);
                    curr_letter_STZFOR += spm_formuls[formula_id].formula.Length;
                    STZ_FOR_actual_count = Utilities.s_utils.copyByteArrayToByteArray(b_STZFOR_lenght, b_STZ_FOR, b_STZFOR_lenght.Length, STZ_FOR_actual_count);
                    STZ_FOR_actual_count = Utilities.s_utils.copyByteArrayToByteArray(b_STZFOR_start, b_STZ_FOR, b_STZFOR_start.Length, STZ_FOR_actual_count);
                }
            }
            // Only the filled part of each buffer is written, using the actual counts rather than
            // the allocated sizes.
            vsegmCS.VBaz.bbb_zapbzb(baza, "STFOR", 1, ST_FOR_actual_count, b_ST_FOR);
            b_ST_FOR = new byte[0];
            Message("-Записали STFOR (" + ST_FOR_actual_count + " байт, " + (ST_FOR_actual_count / Utilities.Constants.ST_LENGTH) + " элементов)", 85);
            vsegmCS.VBaz.bbb_zapbzb(baza, "STZFOR", 1, STZ_FOR_actual_count, b_STZ_FOR);
            b_STZ_FOR = new byte[0];
            Message("-Записали STZFOR (" + STZ_FOR_actual_count + " байт, " + (STZ_FOR_actual_count / Utilities.Constants.ST_LENGTH) + " элементов)", 85);
            vsegmCS.VBaz.bbb_zapbzb(baza, "FOR", 1, FOR_actual_count, byte_FOR);
            byte_FOR = new byte[0];
            Message("-Записали FOR (" + FOR_actual_count + " байт, " + (FOR_actual_count/1) + " элементов)", 85);
            vsegmCS.VBaz.baz_wykbz(baza);
            GC.Collect();
            Message("Конец метода записи разделов с данными по формулам", 80);
        }
        #endregion
    }
}
