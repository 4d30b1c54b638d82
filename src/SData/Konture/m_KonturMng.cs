/*
 * Keeps an in-memory table of contour records, their group names and element/group pairs, and
 * moves them to and from a binary file of named sections through VBaz and s_utils. Each list keeps
 * a placeholder at index 0, so contour and group ids are list positions starting at 1, and
 * positions stored in the file are 1-based too. Adding a contour or loading a file raises
 * eNeededSetPropertyIDToElem so a handler can link element ids to contour ids. Diagnostics go out
 * through eWhantToSay, filtered by urgent_level. saveKonturToSPB writes contours in the order the
 * per-element id lists name them, and loadKonturFromSPB rebuilds them in that file order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using vsegmCS;
using SData.Utilities;

namespace SData
{
    /// <summary>
    /// Every public id handed out is an index into one of the three lists, so removing an entry
    /// shifts all later ids (see DeleteKontur).
    /// </summary>
    [Serializable]
    public class m_KonturMng
    {
        #region Инициализация
        /// <summary>
        /// Pairs an element id with a group number; within this class kon_GRK entries are created
        /// only by loadKonturFromSPB and written back, in the same field order, by saveKonturToSPB.
        /// </summary>
        [Serializable]
        public struct ST_GRK
        {
            public int ElemID { get; set; }
            public int NGrKon { get; set; }

            /// <summary>
            /// The ": this()" call zero-initialises the struct before its auto-properties are
            /// assigned, which C# struct constructor rules require here.
            /// </summary>
            public ST_GRK(int ElemID, int NGrKon)
                : this()
            {
                this.ElemID = ElemID;
                this.NGrKon = NGrKon;
            }
        }

        /// <summary>
        /// Decoded form of one 12-byte OPKON record: an int parameter number followed by two
        /// floats, used only while loading and then copied into c_Kontur fields.
        /// </summary>
        [Serializable]
        private struct t_OPKON
        {
            public int n_par { get; set; }
            public float from_value { get; set; }
            public float to_value { get; set; }

            public t_OPKON(int n_par, float from_value, float to_value)
                : this()
            {
                this.n_par = n_par;
                this.from_value = from_value;
                this.to_value = to_value;
            }
        }

        /// <summary>
        /// Contour records; index 0 holds the placeholder c_Kontur(0) from the constructor, so real
        /// contours start at 1 and a contour id is its position here.
        /// </summary>
        public List<c_Kontur> spm_konturs { get; set; }
        /// <summary>
        /// Group names indexed by grkon_id; index 0 is a placeholder, and AddOrGetGrkonID keeps the
        /// names unique.
        /// </summary>
        public List<string> kon_grkon { get; set; }
        /// <summary>
        /// Element/group pairs read from the GRK section, with a default entry at index 0 that
        /// saving skips.
        /// </summary>
        public List<ST_GRK> kon_GRK { get; set; }
        /// <summary>
        /// Message forwards only levels less than or equal to this, so with urgent_level 50 the
        /// level-9 and level-50 messages pass and the level-85 read-progress lines are dropped.
        /// </summary>
        public int urgent_level { get; set; }

        /// <summary>
        /// Seeds all three lists with their index-0 placeholders; loops elsewhere start at 1 and
        /// buffer sizes use Count - 1 on that basis.
        /// </summary>
        public m_KonturMng()
        {        
            spm_konturs = new List<c_Kontur>();
            spm_konturs.Add(new c_Kontur(0));
            kon_grkon = new List<string>();
            kon_grkon.Add("");
            kon_GRK = new List<ST_GRK>();
            kon_GRK.Add(new ST_GRK());
        }
        #endregion

        #region BinaryProvidedEvents
        public void SetMessageUrgentLevel(int level)
        {
            urgent_level = level;
        }

        /// <summary>
        /// Raised with (element id, contour id) whenever a contour is added or loaded, so the
        /// handler can record which contours belong to which element.
        /// </summary>
        public delegate void eNeededSetPropertyIDToElemDelegate(int elem_exemplar_id, int kontur_id);
        public event eNeededSetPropertyIDToElemDelegate eNeededSetPropertyIDToElem;
        public delegate void eWhantToSayDelegate(string message);
        public event eWhantToSayDelegate eWhantToSay;

        /// <summary>
        /// Prefixes the level in brackets, e.g. level 50 gives "[50] text"; nothing is sent when no
        /// handler is attached or the level is above urgent_level.
        /// </summary>
        private void Message(string message_text, int message_urgent_level)
        {
            if (eWhantToSay != null && (message_urgent_level <= urgent_level))
                eWhantToSay("[" + message_urgent_level + "] " + message_text);
        }
        #endregion

        #region Get
        /// <summary>
        /// Wraps each requested contour together with its group name, looked up through grkon_id,
        /// in an i_Kontur, keeping the order of konturs_ids; an id outside spm_konturs makes the
        /// List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public List<i_Kontur> GetKonturs(List<int> konturs_ids)
        {
            List<i_Kontur> result = new List<i_Kontur>();
            for(int i = 0; i < konturs_ids.Count; i++)
            {
                i_Kontur kon = new i_Kontur(spm_konturs[konturs_ids[i]], kon_grkon[spm_konturs[konturs_ids[i]].grkon_id]);
                result.Add(kon);
            }
            return result;
        }

        public List<string> GetGrKonNames()
        {
            return kon_grkon;
        }

        /// <summary>
        /// Keys are 1-based positions in konturs_id, not contour ids: ids [5, 2] give {1: metka of
        /// contour 5, 2: metka of contour 2}.
        /// </summary>
        public Dictionary<int, string> GetDictKontLocalIDtoKontMetka(List<int> konturs_id)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            List<i_Kontur> kons = GetKonturs(konturs_id);
            for (int i = 0; i < kons.Count; i++)
                result.Add(i + 1, kons[i].metka);
            return result;
        }

        /// <summary>
        /// Reverse of the previous map; two requested contours with the same metka make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, int> GetDictKontMetkatoKontLocalID(List<int> konturs_id)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            List<i_Kontur> kons = GetKonturs(konturs_id);
            for (int i = 0; i < kons.Count; i++)
                result.Add(kons[i].metka, i + 1);
            return result;
        }
        #endregion

        #region Add
        /// <summary>
        /// Returns the index of group_name, appending it first if absent: with kon_grkon = ["",
        /// "A"], "A" returns 1, while "B" is appended and returns 2.
        /// </summary>
        public int AddOrGetGrkonID(string group_name)
        {
            int result = -1;
            //Попробуем получить теперь grkon по имени
            if (!kon_grkon.Contains(group_name))
            {
                result = kon_grkon.Count;
                kon_grkon.Add(group_name);
            }
            else
                result = kon_grkon.FindIndex(item => { return item == group_name; });
            return result;
        }

        /// <summary>
        /// Only metka, name, group and the three flags are taken from the i_Kontur; opkon and wwkon
        /// keep whatever c_Kontur(grkon_id) sets.
        /// </summary>
        public void AddKontur(int ElemID, i_Kontur kontur)
        {
            _AddKontur(ElemID, kontur.metka, kontur.name, kontur.group_name, kontur.value_kontur, kontur.value_savkon, kontur.value_svkntr);
        }

        public void AddKontur(int ElemID, string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr)
        {
            _AddKontur(ElemID, metka, name, group_name, value_kontur, value_savkon, value_svkntr);
        }

        /// <summary>
        /// The new contour id is the list count before the append, so with the placeholder plus
        /// three contours the new one gets id 4.
        /// </summary>
        private void _AddKontur(int ElemID, string metka, string name, string group_name, bool value, bool value_sav, bool value_svk)
        {
            int grkon_id = AddOrGetGrkonID(group_name);

            c_Kontur kon = new c_Kontur(grkon_id);
            kon.metka = metka;
            kon.name = name;             
            kon.value_kontur = value;
            kon.value_savkon = value_sav;
            kon.value_svkntr = value_svk;

            int kontur_id = spm_konturs.Count;
            spm_konturs.Add(kon);
            // The handler is called only after the record is in the list, so it can already read
            // the contour back through GetKonturs; without a handler the contour is stored but
            // linked to no element, and a level-9 message is sent.
            if (eNeededSetPropertyIDToElem != null)
                eNeededSetPropertyIDToElem(ElemID, kontur_id);
            else
                Message("Нет реализации события eNeededSetPropertyIDToElem", 9);
        }

        /// <summary>
        /// Removing the record shifts every later contour id down by one, and the loop renumbers
        /// wwkon links to match: deleting 3 turns wwkon 3 into -1, 5 into 4 and leaves 2 unchanged.
        /// Only wwkon fields are renumbered here.
        /// </summary>
        public void DeleteKontur(int kontur_id)
        {
            spm_konturs.RemoveAt(kontur_id);
            for (int i = 0; i < spm_konturs.Count; i++)
            {                
                // The equality test runs first, and the -1 it writes is below any valid kontur_id,
                // so the greater-than test after it cannot shift that value again.
                if (spm_konturs[i].wwkon == kontur_id)                
                    spm_konturs[i].wwkon = -1;
                if (spm_konturs[i].wwkon > kontur_id)                
                    spm_konturs[i].wwkon = spm_konturs[i].wwkon - 1;
                
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// ST_exemplar_elem_id_TO_properties_ids[i] lists the contour ids of element i (row 0 is
        /// ignored), and contours are written in that order, not in spm_konturs order. Each
        /// per-contour buffer holds kol_kon - 1 entries, one per stored contour, so the lists are
        /// assumed to name each stored contour once in total.
        /// </summary>
        public void saveKonturToSPB(string filename, List<List<int>> ST_exemplar_elem_id_TO_properties_ids)
        {
            TSegmBase bin_file = null;
            // The handle filled in by VBaz.baz_wklbz is passed to every section write and finally
            // to VBaz.baz_wykbz.
            VBaz.baz_wklbz(ref bin_file, 4, filename);

            int kol_kon = spm_konturs.Count;
            // One ST record per element row, each holding two INT_32_LENGTH fields; row 0 is sized
            // for but never written.
            byte[] save_STKON = new byte[ST_exemplar_elem_id_TO_properties_ids.Count * Constants.ST_LENGTH];
            int save_STKON_i = 0;
            // 12 bytes per contour: the parameter number and the two values, each copied with
            // INT_32_LENGTH.
            byte[] save_OPKON = new byte[(kol_kon - 1) * 12];
            int save_OPKON_i = 0;
            byte[] save_KONTUR = new byte[(kol_kon - 1) * Constants.INT_32_LENGTH];
            int save_KONTUR_i = 0;
            byte[] save_SAVKON = new byte[(kol_kon - 1) * Constants.INT_32_LENGTH];
            int save_SAVKON_i = 0;
            byte[] save_SVKNTR = new byte[(kol_kon - 1) * Constants.INT_32_LENGTH];
            int save_SVKNTR_i = 0;
            // Each metka is padded to four characters and encoded one byte per character, hence 4
            // bytes per contour.
            byte[] save_METKON = new byte[(kol_kon - 1) * 4];
            int save_METKON_i = 0;
            byte[] save_WWKON = new byte[(kol_kon - 1) * Constants.INT_32_LENGTH];
            int save_WWKON_i = 0;
            byte[] save_GRKON = new byte[(kol_kon - 1) * Constants.INT_32_LENGTH];
            int save_GRKON_i = 0;

            // Distinct names in first-seen order, used only to size NAMKON and STNKON; code page
            // 1251 uses one byte per character, so summed string lengths equal byte counts.
            List<string> kon_names = new List<string>();

            for (int i = 1; i < spm_konturs.Count; i++)
                if (!kon_names.Contains(spm_konturs[i].name))
                    kon_names.Add(spm_konturs[i].name);

            int kol_kon_names = kon_names.Count;
            int all_names_length = 0;
            for (int i = 0; i < kon_names.Count; i++)
                all_names_length += kon_names[i].Length;
            byte[] save_NAMKON = new byte[all_names_length];
            int save_NAMKON_i = 0;
            byte[] save_WNMKON = new byte[(kol_kon - 1) * Constants.INT_32_LENGTH];
            int save_WNMKON_i = 0;
            byte[] save_STNKON = new byte[kol_kon_names * Constants.ST_LENGTH];
            int save_STNKON_i = 0;

            // Rebuilt with a placeholder at 0 while writing, so a name's index in this list is the
            // 1-based name number stored in WNMKON.
            kon_names = new List<string>();
            kon_names.Add("");
            // kon_ith_i is the 1-based position of the next contour in the per-contour sections;
            // kon_ith_j is the 1-based offset of the next name in NAMKON.
            int kon_ith_i = 1;
            int kon_ith_j = 1;

            for (int i = 1; i < ST_exemplar_elem_id_TO_properties_ids.Count; i++)
            {
                // An element with 2 contours followed by one with 3 gets STKON records (2, 1) and
                // (3, 3): the count, then the position of its first contour.
                byte[] number_length = BitConverter.GetBytes(ST_exemplar_elem_id_TO_properties_ids[i].Count);
                byte[] number_adress = BitConverter.GetBytes(kon_ith_i);
                kon_ith_i = kon_ith_i + ST_exemplar_elem_id_TO_properties_ids[i].Count;
                save_STKON_i = s_utils.copyByteArrayToByteArray(number_length, save_STKON, Constants.INT_32_LENGTH, save_STKON_i);
                save_STKON_i = s_utils.copyByteArrayToByteArray(number_adress, save_STKON, Constants.INT_32_LENGTH, save_STKON_i);
                
                // Every per-contour section gains one entry for each id listed here, so entry k of
                // OPKON, KONTUR, METKON and the others describes the same contour, and a contour
                // listed twice is written twice.
                for (int j = 0; j < ST_exemplar_elem_id_TO_properties_ids[i].Count; j++)
                {
                    int kontur_id = ST_exemplar_elem_id_TO_properties_ids[i][j];

                    byte[] save_n_par = BitConverter.GetBytes(spm_konturs[kontur_id].opkon_n_par);
                    byte[] save_val_from = BitConverter.GetBytes(spm_konturs[kontur_id].opkon_val_from);
                    byte[] save_val_to = BitConverter.GetBytes(spm_konturs[kontur_id].opkon_val_to);
                    save_OPKON_i = s_utils.copyByteArrayToByteArray(save_n_par, save_OPKON, Constants.INT_32_LENGTH, save_OPKON_i);
                    save_OPKON_i = s_utils.copyByteArrayToByteArray(save_val_from, save_OPKON, Constants.INT_32_LENGTH, save_OPKON_i);
                    save_OPKON_i = s_utils.copyByteArrayToByteArray(save_val_to, save_OPKON, Constants.INT_32_LENGTH, save_OPKON_i);

                    byte[] save_value_kon;
                    // Flags are stored as int 1 or 0; loading turns them back with
                    // s_utils.intTObool.
                    if (spm_konturs[kontur_id].value_kontur)
                        save_value_kon = BitConverter.GetBytes(1);
                    else
                        save_value_kon = BitConverter.GetBytes(0);
                    save_KONTUR_i = s_utils.copyByteArrayToByteArray(save_value_kon, save_KONTUR, Constants.INT_32_LENGTH, save_KONTUR_i);

                    byte[] save_value_sav;
                    if (spm_konturs[kontur_id].value_savkon)
                        save_value_sav = BitConverter.GetBytes(1);
                    else
                        save_value_sav = BitConverter.GetBytes(0);
                    save_SAVKON_i = s_utils.copyByteArrayToByteArray(save_value_sav, save_SAVKON, Constants.INT_32_LENGTH, save_SAVKON_i);

                    byte[] save_value_svkn;
                    if (spm_konturs[kontur_id].value_svkntr)
                        save_value_svkn = BitConverter.GetBytes(1);
                    else
                        save_value_svkn = BitConverter.GetBytes(0);
                    save_SVKNTR_i = s_utils.copyByteArrayToByteArray(save_value_svkn, save_SVKNTR, Constants.INT_32_LENGTH, save_SVKNTR_i);

                    // The padded metka is copied at its full encoded length, so METKON stays
                    // aligned with the other sections only while that length is 4.
                    byte[] save_metka = System.Text.Encoding.GetEncoding(1251).GetBytes(s_utils.fillStringWithSpaces(spm_konturs[kontur_id].metka, 4));                    
                    save_METKON_i = s_utils.copyByteArrayToByteArray(save_metka, save_METKON, save_metka.Length, save_METKON_i);

                    byte[] save_wwkon = BitConverter.GetBytes(spm_konturs[kontur_id].wwkon);
                    save_WWKON_i = s_utils.copyByteArrayToByteArray(save_wwkon, save_WWKON, Constants.INT_32_LENGTH, save_WWKON_i);

                    // On load this number is looked up in the saved group names and re-added by
                    // name, so group ids are remapped to the loading manager's kon_grkon.
                    byte[] save_grkon = BitConverter.GetBytes(spm_konturs[kontur_id].grkon_id);
                    save_GRKON_i = s_utils.copyByteArrayToByteArray(save_grkon, save_GRKON, Constants.INT_32_LENGTH, save_GRKON_i);

                    byte[] name_adress;
                    byte[] save_name;
                    byte[] name_lenght;
                    byte[] save_number;

                    // A name seen before reuses its name number, and empty arrays go to the NAMKON
                    // and STNKON copies; names "ab", "cd", "ab" give WNMKON 1, 2, 1 and STNKON
                    // records (2, 1) and (2, 3).
                    if (kon_names.Contains(spm_konturs[kontur_id].name)) //Нашли имя до этого
                    {
                        name_adress = BitConverter.GetBytes(kon_names.FindIndex(item => { return item == spm_konturs[kontur_id].name; }));
                        save_name = new byte[0];
                        name_lenght = new byte[0];
                        save_number = new byte[0];
                    }
                    else
                    {
                        name_adress = BitConverter.GetBytes(kon_names.Count);
                        kon_names.Add(spm_konturs[kontur_id].name);
                        save_name = System.Text.Encoding.GetEncoding(1251).GetBytes(spm_konturs[kontur_id].name);
                        name_lenght = BitConverter.GetBytes(spm_konturs[kontur_id].name.Length);
                        // Offsets are 1-based: the first new name starts at 1 and, if it is "ab",
                        // the next new name starts at 3.
                        save_number = BitConverter.GetBytes(kon_ith_j);
                        kon_ith_j = kon_ith_j + spm_konturs[kontur_id].name.Length;
                    }
                    save_WNMKON_i = s_utils.copyByteArrayToByteArray(name_adress, save_WNMKON, Constants.INT_32_LENGTH, save_WNMKON_i);
                    save_NAMKON_i = s_utils.copyByteArrayToByteArray(save_name, save_NAMKON, save_name.Length, save_NAMKON_i);

                    save_STNKON_i = s_utils.copyByteArrayToByteArray(name_lenght, save_STNKON, Constants.INT_32_LENGTH, save_STNKON_i);
                    save_STNKON_i = s_utils.copyByteArrayToByteArray(save_number, save_STNKON, Constants.INT_32_LENGTH, save_STNKON_i);
                }
            }
            // Each section is written with the offset returned by its last copy, i.e. the bytes
            // filled. Its buffer is then replaced with an empty array so it can be released before
            // the next one is written.
            VBaz.bbb_zapbzb(bin_file, "STKON", 1, save_STKON_i, save_STKON);

            save_STKON = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "OPKON", 1, save_OPKON_i, save_OPKON);

            save_OPKON = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "KONTUR", 1, save_KONTUR_i, save_KONTUR);

            save_KONTUR = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "SAVKON", 1, save_SAVKON_i, save_SAVKON);

            save_SAVKON = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "SVKNTR", 1, save_SVKNTR_i, save_SVKNTR);

            save_SVKNTR = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "METKON", 1, save_METKON_i, save_METKON);

            save_METKON = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "WWKON", 1, save_WWKON_i, save_WWKON);

            save_WWKON = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "GRKON", 1, save_GRKON_i, save_GRKON);

            save_GRKON = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "WNMKON", 1, save_WNMKON_i, save_WNMKON);

            save_WNMKON = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "NAMKON", 1, save_NAMKON_i, save_NAMKON);

            save_NAMKON = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "STNKON", 1, save_STNKON_i, save_STNKON);

            save_STNKON = new byte[0];
            #region GRK
            // GRK holds the kon_GRK pairs, GRKSTN one (length, 1-based offset) record per group
            // name and GRKNAM the names back to back, all skipping index 0. Groups "AB" and "CDE"
            // give GRKSTN (2, 1), (3, 3) and GRKNAM "ABCDE".
            int all_grkon_names_length = 0;
            for (int i = 1; i < kon_grkon.Count; i++)
                all_grkon_names_length += kon_grkon[i].Length;
            byte[] save_GRK = new byte[(kon_GRK.Count - 1) * Constants.ST_LENGTH];
            int save_GRK_i = 0;
            byte[] save_GRKSTN = new byte[(kon_grkon.Count - 1) * Constants.ST_LENGTH];
            int save_GRKSTN_i = 0;
            byte[] save_GRKNAM = new byte[all_grkon_names_length];
            int save_GRKNAM_i = 0;

            for (int i = 1; i < kon_GRK.Count; i++)
            {
                byte[] ElemID = BitConverter.GetBytes(kon_GRK[i].ElemID);
                byte[] NGrKon = BitConverter.GetBytes(kon_GRK[i].NGrKon);
                save_GRK_i = s_utils.copyByteArrayToByteArray(ElemID, save_GRK, Constants.INT_32_LENGTH, save_GRK_i);
                save_GRK_i = s_utils.copyByteArrayToByteArray(NGrKon, save_GRK, Constants.INT_32_LENGTH, save_GRK_i);
            }
            int GRKNAM_i = 1;
            for (int i = 1; i < kon_grkon.Count; i++)
            {
                byte[] grkon_lenght = BitConverter.GetBytes(kon_grkon[i].Length);
                byte[] grkon_number = BitConverter.GetBytes(GRKNAM_i);
                GRKNAM_i = GRKNAM_i + kon_grkon[i].Length;
                save_GRKSTN_i = s_utils.copyByteArrayToByteArray(grkon_lenght, save_GRKSTN, Constants.INT_32_LENGTH, save_GRKSTN_i);
                save_GRKSTN_i = s_utils.copyByteArrayToByteArray(grkon_number, save_GRKSTN, Constants.INT_32_LENGTH, save_GRKSTN_i);
                byte[] save_grkon_name = System.Text.Encoding.GetEncoding(1251).GetBytes(kon_grkon[i]);
                save_GRKNAM_i = s_utils.copyByteArrayToByteArray(save_grkon_name, save_GRKNAM, save_grkon_name.Length, save_GRKNAM_i);
            }
            VBaz.bbb_zapbzb(bin_file, "GRK", 1, save_GRK_i, save_GRK);

            save_GRK = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "GRKSTN", 1, save_GRKSTN_i, save_GRKSTN);

            save_GRKSTN = new byte[0];
            VBaz.bbb_zapbzb(bin_file, "GRKNAM", 1, save_GRKNAM_i, save_GRKNAM);

            save_GRKNAM = new byte[0];
            #endregion
            // GC.Collect afterwards asks the runtime to reclaim the large buffers dropped above.
            VBaz.baz_wykbz(bin_file);

            GC.Collect();
        }
        #endregion

        #region Load
        /// <summary>
        /// Most lists get a placeholder at 0 so file entry k sits at index k, matching the 1-based
        /// positions saveKonturToSPB writes. Contours are appended to spm_konturs rather than
        /// replacing it, their number comes from the KONTUR section, and element links are raised
        /// only after all contours are in the list.
        /// </summary>
        public void loadKonturFromSPB(string filename)
        {
            TSegmBase bin_file = null;
            VBaz.baz_wklbz(ref bin_file, 4, filename);

            // Item counts from getRazdelItemsCount are multiplied by the record size to get the
            // byte length to read.
            int kol_STKON = (s_utils.getRazdelItemsCount("STKON", bin_file)) * Constants.ST_LENGTH;
            List<s_utils.ST> ST_exemplar_elem_id_TO_properties_ids = new List<s_utils.ST>(); 
            ST_exemplar_elem_id_TO_properties_ids.Add(new s_utils.ST());
            ST_exemplar_elem_id_TO_properties_ids.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STKON", 1, kol_STKON, bin_file)));
            Message("-Считали STKON (" + kol_STKON + " байт, " + (kol_STKON / Constants.ST_LENGTH) + " элементов)", 85);

            int kol_KONTUR = (s_utils.getRazdelItemsCount("KONTUR", bin_file)) * Constants.INT_32_LENGTH;
            List<int> value_konturs = new List<int>();
            value_konturs.Add(0);
            value_konturs.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("KONTUR", 1, kol_KONTUR, bin_file)));
            Message("-Считали KONTUR (" + kol_KONTUR + " байт, " + (kol_KONTUR / Constants.INT_32_LENGTH) + " элементов)", 85);

            int kol_SAVKON = (s_utils.getRazdelItemsCount("SAVKON", bin_file)) * Constants.INT_32_LENGTH;
            List<int> value_savkons = new List<int>();
            value_savkons.Add(0);
            value_savkons.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("SAVKON", 1, kol_SAVKON, bin_file)));
            Message("-Считали SAVKON (" + kol_SAVKON + " байт, " + (kol_SAVKON / Constants.INT_32_LENGTH) + " элементов)", 85);

            int kol_SVKNTR = (s_utils.getRazdelItemsCount("SVKNTR", bin_file)) * Constants.INT_32_LENGTH;
            List<int> value_svkons = new List<int>();
            value_svkons.Add(0);
            value_svkons.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("SVKNTR", 1, kol_SVKNTR, bin_file)));
            Message("-Считали SVKNTR (" + kol_SVKNTR + " байт, " + (kol_SVKNTR / Constants.INT_32_LENGTH) + " элементов)", 85);
            
            // METKON holds 4 bytes per metka, so the count is multiplied by 4 and the bytes are
            // split into 4-character strings.
            int kol_METKON = (s_utils.getRazdelItemsCount("METKON", bin_file));
            List<string> metki_konturs = new List<string>();
            metki_konturs.Add("");
            metki_konturs.AddRange(s_utils.getStringFromBinaryBySize(s_utils.getBytesFromSPBRazdel("METKON", 1, kol_METKON * 4, bin_file), 4));
            Message("-Считали METKON (" + (kol_METKON * 4) + " байт, " + (kol_METKON) + " элементов)", 85);
            
            int kol_WWKON = (s_utils.getRazdelItemsCount("WWKON", bin_file)) * Constants.INT_32_LENGTH;
            List<int> wwkons = new List<int>();
            wwkons.Add(0);
            wwkons.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("WWKON", 1, kol_WWKON, bin_file)));
            Message("-Считали WWKON (" + kol_WWKON + " байт, " + (kol_WWKON / Constants.INT_32_LENGTH) + " элементов)", 85);

            int kol_WNMKON = (s_utils.getRazdelItemsCount("WNMKON", bin_file)) * Constants.INT_32_LENGTH;
            List<int> wnames = new List<int>();
            wnames.Add(0);
            wnames.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("WNMKON", 1, kol_WNMKON, bin_file)));
            Message("-Считали WNMKON (" + kol_WNMKON + " байт, " + (kol_WNMKON / Constants.INT_32_LENGTH) + " элементов)", 85);

            // These length/offset records are not padded because getStringFormBinaryByST uses them
            // to cut NAMKON; the resulting name list is padded instead, so name number k from
            // WNMKON indexes it directly.
            int kol_STNKON = (s_utils.getRazdelItemsCount("STNKON", bin_file)) * Constants.ST_LENGTH;
            List<s_utils.ST> kon_names_STN = new List<s_utils.ST>();
            kon_names_STN.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STNKON", 1, kol_STNKON, bin_file)));
            Message("-Считали STNKON (" + kol_STNKON + " байт, " + (kol_STNKON / Constants.ST_LENGTH) + " элементов)", 85);

            int kol_NAMKON = (s_utils.getRazdelItemsCount("NAMKON", bin_file));
            List<string> kon_names = new List<string>();
            kon_names.Add("");
            kon_names.AddRange(s_utils.getStringFormBinaryByST(s_utils.getBytesFromSPBRazdel("NAMKON", 1, kol_NAMKON, bin_file), kon_names_STN));
            Message("-Считали NAMKON (" + kol_NAMKON + " байт, " + (kol_NAMKON) + " элементов)", 85);

            int kol_GRKON = (s_utils.getRazdelItemsCount("GRKON", bin_file)) * Constants.INT_32_LENGTH;
            List<int> grkons = new List<int>();
            grkons.Add(0);
            grkons.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("GRKON", 1, kol_GRKON, bin_file)));
            Message("-Считали GRKON (" + kol_GRKON + " байт, " + (kol_GRKON / Constants.INT_32_LENGTH) + " элементов)", 85);

            int kol_GRK = (s_utils.getRazdelItemsCount("GRK", bin_file)) * Constants.ST_LENGTH;
            List<s_utils.ST> grk_grk = new List<s_utils.ST>();
            grk_grk.Add(new s_utils.ST());
            grk_grk.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("GRK", 1, kol_GRK, bin_file)));
            Message("-Считали GRK (" + kol_GRK + " байт, " + (kol_GRK / Constants.ST_LENGTH) + " элементов)", 85);

            int kol_GRKSTN = (s_utils.getRazdelItemsCount("GRKSTN", bin_file)) * Constants.ST_LENGTH;
            List<s_utils.ST> grk_stn = new List<s_utils.ST>();
            grk_stn.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("GRKSTN", 1, kol_GRKSTN, bin_file)));
            Message("-Считали GRKSTN (" + kol_GRKSTN + " байт, " + (kol_GRKSTN / Constants.ST_LENGTH) + " элементов)", 85);

            int kol_GRKNAM = (s_utils.getRazdelItemsCount("GRKNAM", bin_file));
            List<string> grk_nam = new List<string>();
            grk_nam.Add("");
            grk_nam.AddRange(s_utils.getStringFormBinaryByST(s_utils.getBytesFromSPBRazdel("GRKNAM", 1, kol_GRKNAM, bin_file), grk_stn));
            Message("-Считали GRKNAM (" + kol_GRKNAM + " байт, " + (kol_GRKNAM) + " элементов)", 85);

            // Record k sits at index k after the placeholder; each record is three INT_32_LENGTH
            // fields, an int then two floats, so with INT_32_LENGTH 4, record 2 of the file starts
            // at byte 24.
            List<t_OPKON> tempOPKON = new List<t_OPKON>();
            tempOPKON.Add(new t_OPKON());
            int kol_OPKON = (s_utils.getRazdelItemsCount("OPKON", bin_file));
            int length_OPKONn_i = 3 * Constants.INT_32_LENGTH;
            int all_length_OPKON = kol_OPKON*length_OPKONn_i;
            byte[] bytes_OPKON = s_utils.getBytesFromSPBRazdel("OPKON", 1, all_length_OPKON, bin_file);
            for (int i = 0; i < kol_OPKON; i++)
            {
                t_OPKON one_OPKON = new t_OPKON();
                one_OPKON.n_par = BitConverter.ToInt32(bytes_OPKON, i * length_OPKONn_i + 0 * Constants.INT_32_LENGTH);
                one_OPKON.from_value = BitConverter.ToSingle(bytes_OPKON, i * length_OPKONn_i + 1 * Constants.INT_32_LENGTH);
                one_OPKON.to_value = BitConverter.ToSingle(bytes_OPKON, i * length_OPKONn_i + 2 * Constants.INT_32_LENGTH);
                tempOPKON.Add(one_OPKON);
            }
            bytes_OPKON = null;

            // The file is released before records are built; everything after this works from the
            // in-memory lists.
            VBaz.baz_wykbz(bin_file);

            GC.Collect();
            for (int i = 1; i < grk_grk.Count; i++)
            {   
                // The first int of each saved pair, ElemID, is taken from lenght and the second,
                // NGrKon, from adr.
                kon_GRK.Add(new ST_GRK(grk_grk[i].lenght, grk_grk[i].adr));
            }
            // One contour per KONTUR entry; when another section is shorter, that field keeps its
            // c_Kontur default and a level-50 message is sent instead of an exception.
            for (int i = 1; i < value_konturs.Count; i++)
            {
                string group_name = "";
                // The saved group number becomes a name, and AddOrGetGrkonID re-adds it by name,
                // so grkon_id fits this manager's kon_grkon even if it already held other groups;
                // an out-of-range number keeps the empty default name.
                if (i < grkons.Count && grkons[i] < grk_nam.Count)
                    group_name = grk_nam[grkons[i]];
                else
                    Message("Ошибки обработки GRKON", 50);

                int grkon_id = AddOrGetGrkonID(group_name);
                c_Kontur kon = new c_Kontur(grkon_id);
                // id is the file position; it equals the contour's index in spm_konturs only when
                // the manager held just the placeholder before loading.
                kon.id = i;
                kon.metka = metki_konturs[i];
                if (i < wnames.Count)
                    kon.name = kon_names[wnames[i]];
                else
                {
                    kon.name = "";
                    Message("Ошибки обработки WNMKON", 50);
                }
                if (i < tempOPKON.Count)
                {
                    kon.opkon_n_par = tempOPKON[i].n_par;
                    kon.opkon_val_from = tempOPKON[i].from_value;
                    kon.opkon_val_to = tempOPKON[i].to_value;
                }
                else
                    Message("Ошибки обработки OPKON", 50);

                if (i < wwkons.Count)
                    kon.wwkon = wwkons[i];
                else
                    Message("Ошибки обработки WWKON", 50);

                kon.value_kontur = s_utils.intTObool(value_konturs[i]);

                if (i < value_savkons.Count)
                    kon.value_savkon = s_utils.intTObool(value_savkons[i]);
                else
                    Message("Ошибки обработки SAVKON", 50);

                if (i < value_svkons.Count)
                    kon.value_svkntr = s_utils.intTObool(value_svkons[i]);
                else
                    Message("Ошибки обработки SVKNTR", 50);

                spm_konturs.Add(kon);
            }
            // STKON row i names lenght contours starting at position adr, so a record (2, 1) for
            // element 1 raises the event with (1, 1) and (1, 2); rows with length 0 raise nothing.
            // These ids match list indexes under the same condition as kon.id.
            for (int i = 1; i < ST_exemplar_elem_id_TO_properties_ids.Count; i++)
            { 
                s_utils.ST ST_STKON = ST_exemplar_elem_id_TO_properties_ids[i];
                if (ST_STKON.lenght > 0)
                {
                    if (eNeededSetPropertyIDToElem != null)
                    {
                        for (int j = ST_STKON.adr; j < ST_STKON.adr + ST_STKON.lenght; j++)
                            eNeededSetPropertyIDToElem(i, j);
                    }
                    else
                        Message("Нет реализации события eNeededSetPropertyIDToElem", 9);
                }
            }
        }
        #endregion
    }
}
