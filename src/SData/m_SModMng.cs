/*
 * Keeps the metadata of structural models as parallel collections indexed by model ID. It moves
 * that metadata to and from an .spb file, writing four sections and reading five. Index 0 of every
 * list and key 0 of every dictionary is a placeholder, so real models start at ID 1 and the value
 * 0 can mean no model. CreateSMod appends a slot to all collections at once, GetSMod wraps one ID
 * in an i_SMod over the same collections, and DeleteSMod only sets a flag. saveSModToSPB flattens
 * element tables, parameter lists and two bit matrices into sections, storing 1-based addresses in
 * each OPSTRM record, and loadSModFromSPB splits the sections back by those addresses. The
 * label/ID dictionaries for the matrices and the element-to-model links come from the owner
 * through events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SData.Utilities;
using vsegmCS;

namespace SData
{
    //Метаданные структурных моделей
    [Serializable]
    public class m_SModMng
    {
        /// <summary>
        /// One model's record. On disk it takes 60 bytes: the three leading ints at offsets 0, 4
        /// and 8, tpsmod as 16 bytes in code page 1251 at 12, then the four dl/ad pairs as ints at
        /// 28 to 56. Each ad field is a 1-based start index into its section and each dl the number
        /// of ints in it. saveSModToSPB recomputes all four pairs, while kwkon, adkon and ngkon are
        /// only carried through.
        /// </summary>
        [Serializable]
        public class OPSTRM //структура для базы СПБ файла.
        {
            public int kwkon { get; set; } //количество концепций(бит в битовой матрице)
            public int adkon { get; set; } //адрес списка концепций основной раздел KONEL
            public int ngkon { get; set; } //номер грани
            public string tpsmod { get; set; } //тип
            public int dlsmod { get; set; } //длина
            public int adsmod { get; set; } //адрес матрицы свойств для моделей
            public int dlpara { get; set; } //длина
            public int adpar { get; set; } //адрес параметров для моделей
            public int dltsep { get; set; } //длина
            public int adtsep { get; set; } //адрес таблицы элементов для моделей
            public int dlgras { get; set; } //длина
            public int adgras { get; set; } //адрес матрицы для моделей для графа
        };

        /// <summary>
        /// Index i in this list and in the three flag lists, and key i in the dictionaries below,
        /// all describe model i, so every new model must be added to all of them together.
        /// </summary>
        public List<OPSTRM> spm_opstrm { get; set; } //УЛ и его методы
        public List<bool> deleted { get; set; } //список УЛ помеченных на удаление
        public List<bool> added { get; set; } //список УЛ добавленных
        public List<bool> modified { get; set; } //список УЛ модифицированных

        /// <summary>
        /// Written unchanged to the TSEP and PARA sections; an empty list is stored as length 0
        /// with no data.
        /// </summary>
        public Dictionary<int, List<int>> smod_tsep { get; set; } //список ID элементов модели
        public Dictionary<int, List<int>> smod_para { get; set; } //список ID кодов подмножеств свойств модели
        /// <summary>
        /// Not read or written by the save and load methods here; each model only gets an empty
        /// entry, and the whole dictionary is handed to i_SMod.
        /// </summary>
        public Dictionary<int, Dictionary<string, List<string>>> justSMod_matr_prop
        { get; set; } //список меток свойств для каждого элемента модели (смежность строгая)
        public Dictionary<int, Dictionary<string, List<string>>> justNotSMod_matr_prop
        { get; set; } //список меток свойств для каждого элемента модели (смежность строгая) - не было в модели, а в базе есть, были удалены из модели
        /// <summary>
        /// Saved to BIMATR as a bit matrix of elements by properties through
        /// convertMatrMarksDictToPropBimatrList.
        /// </summary>
        public Dictionary<int, Dictionary<string, List<string>>> smod_matr_prop
        { get; set; } //список меток свойств для каждого элемента модели (смежность строгая)
        /// <summary>
        /// Same shape, but the values are element labels; saved as a square bit matrix over the
        /// model's elements.
        /// </summary>
        public Dictionary<int, Dictionary<string, List<string>>> smod_matr_graf
        { get; set; } //список меток элементов для каждого элемента модели (смежность строгая)

        /// <summary>
        /// Threshold for Message: a message is raised only when its level is at most this value.
        /// With the default 0 the save and load progress messages (levels 80 to 85) are suppressed;
        /// set 85 or more to see all of them.
        /// </summary>
        public int urgent_level { get; set; } //уровень сообщений об ошибках

        /// <summary>
        /// Seeds every collection with the placeholder for ID 0, so spm_opstrm.Count is always the
        /// next free ID and the flag lists stay aligned with it by index.
        /// </summary>
        public m_SModMng()
        {
            spm_opstrm = new List<OPSTRM>();
            spm_opstrm.Add(new OPSTRM()); //добавляем пустой УЛ

            deleted = new List<bool>();
            deleted.Add(false);
            modified = new List<bool>();
            modified.Add(false);
            added = new List<bool>();
            added.Add(false);

            smod_tsep = new Dictionary<int, List<int>>();
            smod_tsep.Add(0, new List<int>());

            smod_para = new Dictionary<int, List<int>>();
            smod_para.Add(0, new List<int>());

            smod_matr_prop = new Dictionary<int, Dictionary<string, List<string>>>();
            smod_matr_prop.Add(0, new Dictionary<string, List<string>>());

            justSMod_matr_prop = new Dictionary<int, Dictionary<string, List<string>>>();
            justSMod_matr_prop.Add(0, new Dictionary<string, List<string>>());

            justNotSMod_matr_prop = new Dictionary<int, Dictionary<string, List<string>>>();
            justNotSMod_matr_prop.Add(0, new Dictionary<string, List<string>>());

            smod_matr_graf = new Dictionary<int, Dictionary<string, List<string>>>();
            smod_matr_graf.Add(0, new Dictionary<string, List<string>>());

            urgent_level = 0; 
        }

        public void SetMessageUrgentLevel(int level)
        {
            urgent_level = level;
        }

        //Ошибки level 0 - примечание, 100 - критическая.
        private void Message(string message_text, int message_urgent_level)
        {
            // Does nothing without a subscriber; otherwise prefixes the text with its level in
            // brackets, so level 7 gives "[7] " followed by the text.
            if (eWantToSay != null)
                if (message_urgent_level <= urgent_level)
                    eWantToSay("[" + message_urgent_level + "] " + message_text);
        }
        
        //-------------------------------- Методы ---------------------------
        public i_SMod GetSMod(int id)
        {
            // Returns null for IDs outside 0..Count-1. ID 0 is accepted and yields a wrapper over
            // the placeholder. The i_SMod receives the manager's own collections and flag lists,
            // not only the data of one model.
            i_SMod sm = null;
            if (id > (-1) && id < spm_opstrm.Count)
            {
                sm = new i_SMod(id, spm_opstrm, smod_tsep, smod_para, smod_matr_prop, justSMod_matr_prop, justNotSMod_matr_prop, smod_matr_graf, added, deleted, modified);
            }
            return sm;
        }

        public int CreateSMod() { return _CreateSMod("GRM"); }
        public int CreateSMod(string smod_type_name) { return _CreateSMod(smod_type_name); }
        private int _CreateSMod(string smod_type_name) //созлание нового элемента, возвращает его id
        {
            // Example: with entries whose adtsep+dltsep are 0 and 1+2, the loop ends at 4, one
            // past the largest end. With only the placeholder it stays 0 and becomes 1 below. The
            // address is provisional, because saveSModToSPB reassigns adtsep.
            int new_smod_adtsep = 0; 
            for (int i = 0; i < spm_opstrm.Count; i++) //определим максимальную длину списка
                if ((spm_opstrm[i].adtsep + spm_opstrm[i].dltsep) > new_smod_adtsep) new_smod_adtsep = spm_opstrm[i].adtsep + spm_opstrm[i].dltsep + 1;
            if (new_smod_adtsep == 0) new_smod_adtsep = 1;
            // Taken before the Add below, so the new ID equals the index where the record lands.
            int NewSModID = spm_opstrm.Count; //ID нового УЛ
            OPSTRM newSMod = new OPSTRM();

            newSMod.adgras = 0;
            newSMod.adkon = 0;
            newSMod.adpar = 0;
            newSMod.adsmod = 0;
            newSMod.adtsep = new_smod_adtsep;
            newSMod.dlgras = 0;
            newSMod.dlpara = 0;
            newSMod.dlsmod = 0;
            newSMod.dltsep = 0;
            newSMod.kwkon = 0;
            newSMod.ngkon = 0;
            newSMod.tpsmod = smod_type_name;

            // Every parallel collection gets an entry for the new ID. added is true only for
            // models made here; loaded models get false.
            spm_opstrm.Add(newSMod);
            smod_matr_graf.Add(NewSModID, new Dictionary<string, List<string>>());
            smod_matr_prop.Add(NewSModID, new Dictionary<string, List<string>>());
            justSMod_matr_prop.Add(NewSModID, new Dictionary<string, List<string>>());
            justNotSMod_matr_prop.Add(NewSModID, new Dictionary<string, List<string>>());
            smod_para.Add(NewSModID, new List<int>());
            smod_tsep.Add(NewSModID, new List<int>());
            deleted.Add(false); modified.Add(false); added.Add(true);

            return NewSModID;
        }

        /// <summary>
        /// Leaves all data in place. For an element with a positive id and a nomstm below the model
        /// count, it flags that model in deleted and detaches the element by setting its nomstm to
        /// 0. Elements with id 0 or less are ignored.
        /// </summary>
        public void DeleteSMod(i_Element element) //не удаление, а взведение пометки об удалении
        {
            if (element.id <= 0) return;
            if (element.nomstm < spm_opstrm.Count) { deleted[element.nomstm] = true; element.nomstm = 0; }
        }

        /// <summary>
        /// loadSModFromSPB uses the two ID-to-label events to decode matrices, and saveSModToSPB
        /// uses the two label-to-ID events to encode them. Each handler receives the model ID.
        /// </summary>
        public delegate Dictionary<int, string> eNeededElemIDsDictDelegate(int nomstm);
        public event eNeededElemIDsDictDelegate eNeededElemIDsDict;

        public delegate Dictionary<string, int> eNeededElemMetkasDictDelegate(int nomstm);
        public event eNeededElemMetkasDictDelegate eNeededElemMetkasDict;
        
        public delegate Dictionary<int, string> eNeededPropIDsDictDelegate(int nomstm);
        public event eNeededPropIDsDictDelegate eNeededPropIDsDict;

        public delegate Dictionary<string, int> eNeededPropMetkasDictDelegate(int nomstm);
        public event eNeededPropMetkasDictDelegate eNeededPropMetkasDict;

        /// <summary>
        /// Raised during loading for each NOMSTM entry that names an existing model; the first
        /// argument is the element ID and the second the model ID.
        /// </summary>
        public delegate void eNeededSetNomStMIDToElemDelegate(int elem_id, int nomstm); //x <- nomstm
        public event eNeededSetNomStMIDToElemDelegate eNeededSetNomStMIDToElem;

        public delegate void eWantToSayDelegate(string message);
        public event eWantToSayDelegate eWantToSay;

        /// <summary>
        /// Сохраняет основные сущности метаданных сигнальных моделей в структурированный файл приложения (*.spb). 
        /// </summary>
        /// <param name="filename">Имя файла приложения</param>
        public void saveSModToSPB(string filename)
        {
            Message("Начало метода записи разделов с данными по структурным моделям", 81);
            TSegmBase baza = null;
            // The base is opened before any section is built and is closed by baz_wykbz at the end
            // of the method.
            VBaz.baz_wklbz(ref baza, 4, filename);
            System.GC.Collect();

            List<int> TSEPList = new List<int>();
            List<int> ParaList = new List<int>();
            List<int> BIMATRList = new List<int>();
            // Next free 1-based address in each section. Loading prepends a 0 to each list it
            // reads, so the stored addresses index straight into those lists.
            int new_tsep_items = 1;
            int new_para_items = 1;
            int new_bimatr_items = 1;

            //Первый элемент в разделе  (последний) всегда будет 0, но первый использновать нельзя, т.к это значение служит интовым нулем, построились так
            for (int i = 1; i < spm_opstrm.Count; i++)
            {
                List<int> matrBIT = new List<int>();
                
                //1 - ТАБЛИЦА ЭЛЕМЕНТОВ
                spm_opstrm[i].adtsep = new_tsep_items;
                // Example: model 1 with [5,7] and model 2 with [9] get adtsep 1 and 4 and dltsep 2
                // and 1, giving TSEP [5,7,0,9,0]. After loading prepends 0, GetRange(1,2) and
                // GetRange(4,1) return the two lists. A model with no items still gets the current
                // address, but its length is 0 and it adds nothing. Every entry from index 1 is
                // written; the deleted flags are not consulted here.
                spm_opstrm[i].dltsep = smod_tsep[i].Count;
                if (spm_opstrm[i].dltsep > 0)
                {
                    TSEPList.AddRange(smod_tsep[i]);
                    TSEPList.Add(0);
                    new_tsep_items = new_tsep_items + smod_tsep[i].Count+1;
                }

                //2 - ПАРАМЕТРЫ
                spm_opstrm[i].adpar = new_para_items;
                spm_opstrm[i].dlpara = smod_para[i].Count;
                if (spm_opstrm[i].dlpara > 0)
                {
                    ParaList.AddRange(smod_para[i]);
                    ParaList.Add(0);
                    new_para_items = new_para_items + smod_para[i].Count+1;
                }

                //3 - МАТР СВОЙСТВ
                spm_opstrm[i].adsmod = new_bimatr_items;
                // Both label-to-ID events must have handlers, since they are invoked without a
                // null check. An empty matrix or empty dictionaries give an empty list, so dlsmod
                // is 0.
                matrBIT = convertMatrMarksDictToPropBimatrList(smod_matr_prop[i], eNeededElemMetkasDict(i), eNeededPropMetkasDict(i));
                spm_opstrm[i].dlsmod = matrBIT.Count;
                if (spm_opstrm[i].dlsmod > 0)
                {
                    BIMATRList.AddRange(matrBIT);
                    BIMATRList.Add(0);
                    new_bimatr_items = new_bimatr_items + matrBIT.Count+1;
                }
                
                //4 - МАТР ГРАФ
                spm_opstrm[i].adgras = new_bimatr_items;
                matrBIT = convertMatrMarksDictToElemBimatrList(smod_matr_graf[i], eNeededElemMetkasDict(i));
                spm_opstrm[i].dlgras = matrBIT.Count;
                if (spm_opstrm[i].dlgras > 0)
                {
                    BIMATRList.AddRange(matrBIT);
                    BIMATRList.Add(0);
                    new_bimatr_items = new_bimatr_items + matrBIT.Count+1;
                }
            }

            //Запись в Раздел TSEP
            byte[] inputInByte_tsep = new byte[TSEPList.Count * Constants.INT_32_LENGTH];
            int itsep = 0;
            for (int i = 0; i < TSEPList.Count; i++)
            {
                byte[] tmp = BitConverter.GetBytes(TSEPList[i]);
                // The value returned by copyByteArrayToByteArray is kept as the next write offset
                // and is also reported as the byte count in the message.
                itsep = s_utils.copyByteArrayToByteArray(tmp, inputInByte_tsep, Constants.INT_32_LENGTH, itsep);
            }
            VBaz.bbb_zapbzb(baza, "TSEP", 1, inputInByte_tsep.Length, inputInByte_tsep);
            // Replacing the buffer and the list drops the references to the large arrays before
            // the next section is built.
            inputInByte_tsep = new byte[] { }; //Очищаем массив 
            TSEPList = new List<int>(); //Очищаем Лист
            TSEPList.TrimExcess();
            Message("-Записали TSEP (" + itsep + " байт, " + (itsep / Constants.INT_32_LENGTH) + " элементов)", 85);

            //Запись в Раздел PARA
            byte[] inputInByte_para = new byte[ParaList.Count * Constants.INT_32_LENGTH];
            int ipara = 0;
            for (int i = 0; i < ParaList.Count; i++)
            {
                byte[] tmp = BitConverter.GetBytes(ParaList[i]);
                ipara = s_utils.copyByteArrayToByteArray(tmp, inputInByte_para, Constants.INT_32_LENGTH, ipara);
            }
            VBaz.bbb_zapbzb(baza, "PARA", 1, inputInByte_para.Length, inputInByte_para);
            inputInByte_para = new byte[] { }; //Очищаем массив 
            ParaList = new List<int>(); //Очищаем Лист
            ParaList.TrimExcess();
            Message("-Записали PARA (" + ipara + " байт, " + ipara / Constants.INT_32_LENGTH + " элементов)", 85);

            //Запись в Раздел BIMATR
            byte[] inputInByte_bimatr = new byte[BIMATRList.Count * Constants.INT_32_LENGTH];
            int ibimatr = 0;
            for (int i = 0; i < BIMATRList.Count; i++)
            {
                byte[] tmp = BitConverter.GetBytes(BIMATRList[i]);
                ibimatr = s_utils.copyByteArrayToByteArray(tmp, inputInByte_bimatr, Constants.INT_32_LENGTH, ibimatr);
            }
            VBaz.bbb_zapbzb(baza, "BIMATR", 1, inputInByte_bimatr.Length, inputInByte_bimatr);
            inputInByte_bimatr = new byte[] { }; //Очищаем массив 
            BIMATRList = new List<int>(); //Очищаем Лист
            BIMATRList.TrimExcess();
            Message("-Записали BIMATR (" + ibimatr + " байт, " + ibimatr / Constants.INT_32_LENGTH + " элементов)", 85);
            System.GC.Collect();

            //Запись в Раздел OPSTRM
            int L = spm_opstrm.Count;
            int il = 0;
            // Entry 0 is not written, which leaves L-1 records of 60 bytes each: 12 for the three
            // leading ints, 16 for the type name and 32 for the eight remaining ints.
            byte[] inputInByte = new byte[(L - 1) * 60];
            for (int i = 1; i < L; i++)
            {
                byte[] kwkon_bytearray = BitConverter.GetBytes(spm_opstrm[i].kwkon);
                byte[] adkon_bytearray = BitConverter.GetBytes(spm_opstrm[i].adkon);
                byte[] ngkon_bytearray = BitConverter.GetBytes(spm_opstrm[i].ngkon);
                // Names shorter than 16 characters are padded with spaces, and the copy loop below
                // stops at 16 bytes, so a longer name is cut. Code page 1251 uses one byte per
                // character.
                string tpsmod = spm_opstrm[i].tpsmod; if (tpsmod.Length < 16) tpsmod = tpsmod.PadRight(16, ' ');
                byte[] tpsmod_bytearray = Encoding.GetEncoding(1251).GetBytes(tpsmod);
                byte[] dlsmod_bytearray = BitConverter.GetBytes(spm_opstrm[i].dlsmod);
                byte[] adsmod_bytearray = BitConverter.GetBytes(spm_opstrm[i].adsmod);
                byte[] dlpara_bytearray = BitConverter.GetBytes(spm_opstrm[i].dlpara);
                byte[] adpar_bytearray = BitConverter.GetBytes(spm_opstrm[i].adpar);
                byte[] dltsep_bytearray = BitConverter.GetBytes(spm_opstrm[i].dltsep);
                byte[] adtsep_bytearray = BitConverter.GetBytes(spm_opstrm[i].adtsep);
                byte[] dlgras_bytearray = BitConverter.GetBytes(spm_opstrm[i].dlgras);
                byte[] adgras_bytearray = BitConverter.GetBytes(spm_opstrm[i].adgras);

                // The order of these loops sets the offsets that loadSModFromSPB reads (0, 4, 8,
                // 12, then 28 to 56 in steps of 4), so both must change together.
                int j = 0;
                //Запись байт в массив
                for (j = 0; (j < kwkon_bytearray.Length && j < 4); j++) { inputInByte[il] = kwkon_bytearray[j]; il++; }
                for (j = 0; (j < adkon_bytearray.Length && j < 4); j++) { inputInByte[il] = adkon_bytearray[j]; il++; }
                for (j = 0; (j < ngkon_bytearray.Length && j < 4); j++) { inputInByte[il] = ngkon_bytearray[j]; il++; }
                for (j = 0; (j < tpsmod_bytearray.Length && j < 16); j++) { inputInByte[il] = tpsmod_bytearray[j]; il++; }
                for (j = 0; (j < dlsmod_bytearray.Length && j < 4); j++) { inputInByte[il] = dlsmod_bytearray[j]; il++; }
                for (j = 0; (j < adsmod_bytearray.Length && j < 4); j++) { inputInByte[il] = adsmod_bytearray[j]; il++; }
                for (j = 0; (j < dlpara_bytearray.Length && j < 4); j++) { inputInByte[il] = dlpara_bytearray[j]; il++; }
                for (j = 0; (j < adpar_bytearray.Length && j < 4); j++) { inputInByte[il] = adpar_bytearray[j]; il++; }
                for (j = 0; (j < dltsep_bytearray.Length && j < 4); j++) { inputInByte[il] = dltsep_bytearray[j]; il++; }
                for (j = 0; (j < adtsep_bytearray.Length && j < 4); j++) { inputInByte[il] = adtsep_bytearray[j]; il++; }
                for (j = 0; (j < dlgras_bytearray.Length && j < 4); j++) { inputInByte[il] = dlgras_bytearray[j]; il++; }
                for (j = 0; (j < adgras_bytearray.Length && j < 4); j++) { inputInByte[il] = adgras_bytearray[j]; il++; }
            }

            VBaz.bbb_zapbzb(baza, "OPSTRM", 1, inputInByte.Length, inputInByte);
            Message("-Записали OPSTRM (" + il + " байт, " + il / 60 + " элементов)", 85);
            inputInByte = new byte[] { }; //Очищаем массив OPSTRM
            VBaz.baz_wykbz(baza);
            System.GC.Collect();
            Message("Конец метода записи разделов с данными по структурным моделям", 80);
        }

        /// <summary>
        /// Читает основные сущности метаданных сигнальных моделей из структурированного файла приложения (*.spb). 
        /// </summary>
        /// <param name="filename">Имя файла приложения</param>
        public void loadSModFromSPB(string filename)
        {
            Message("Начало метода чтения разделов с данными по структурным моделям", 81);
            TSegmBase baza = null;
            VBaz.baz_wklbz(ref baza, 4, filename);
            System.GC.Collect();

            //Считываем Раздел OPSTRM во временный список            
            int str_count = s_utils.getRazdelItemsCount("OPSTRM", baza);
            int b = 60;
            // getRazdelItemsCount gives the number of records, and each record is read as a
            // 60-byte block.
            byte[] inputInByte = s_utils.getBytesFromSPBRazdel("OPSTRM", 1, str_count * b, baza);
            for (int i = 0; i < str_count; i++)
            {
                OPSTRM s = new OPSTRM();
                s.kwkon = BitConverter.ToInt32(inputInByte, i * b + 0);
                s.adkon = BitConverter.ToInt32(inputInByte, i * b + 4);
                s.ngkon = BitConverter.ToInt32(inputInByte, i * b + 8);
                s.tpsmod = Encoding.GetEncoding(1251).GetString(inputInByte, i * b + 12, 16).TrimEnd(' ');
                s.dlsmod = BitConverter.ToInt32(inputInByte, i * b + 28);
                s.adsmod = BitConverter.ToInt32(inputInByte, i * b + 32);
                s.dlpara = BitConverter.ToInt32(inputInByte, i * b + 36);
                s.adpar = BitConverter.ToInt32(inputInByte, i * b + 40);
                s.dltsep = BitConverter.ToInt32(inputInByte, i * b + 44);
                s.adtsep = BitConverter.ToInt32(inputInByte, i * b + 48);
                s.dlgras = BitConverter.ToInt32(inputInByte, i * b + 52);
                s.adgras = BitConverter.ToInt32(inputInByte, i * b + 56);
                // Records are appended after existing entries. On a fresh instance the k-th record
                // (counting from 0) gets ID k+1, which matches the ID it had when saved, because
                // saving skips the placeholder.
                int new_i = spm_opstrm.Count; //ID нового УЛ

                spm_opstrm.Add(s);
                // The ContainsKey guards avoid a duplicate-key exception when a dictionary already
                // has an entry for this ID.
                if (!smod_tsep.ContainsKey(new_i)) smod_tsep.Add(new_i, new List<int>());
                if (!smod_para.ContainsKey(new_i)) smod_para.Add(new_i, new List<int>());
                if (!smod_matr_prop.ContainsKey(new_i)) smod_matr_prop.Add(new_i, new Dictionary<string, List<string>>());
                if (!justSMod_matr_prop.ContainsKey(new_i)) justSMod_matr_prop.Add(new_i, new Dictionary<string, List<string>>());
                if (!justNotSMod_matr_prop.ContainsKey(new_i)) justNotSMod_matr_prop.Add(new_i, new Dictionary<string, List<string>>());
                if (!smod_matr_graf.ContainsKey(new_i)) smod_matr_graf.Add(new_i, new Dictionary<string, List<string>>());

                // Loaded models are marked neither added, deleted nor modified.
                added.Add(false); deleted.Add(false); modified.Add(false);
            };
            inputInByte = null;
            spm_opstrm.TrimExcess();
            Message("-Считали OPSTRM (" + (str_count * 60) + " байт, " + str_count + " элементов)", 85);

            //-Считываем Раздел NOMSTM
            int L_nomstm = s_utils.getRazdelItemsCount("NOMSTM", baza) * Constants.INT_32_LENGTH;

            List<int> NOMSTMList = new List<int>();
            // The leading 0 shifts the list so that index i is element ID i and the stored value
            // is that element's model ID.
            NOMSTMList.Add(0); //Пустой элемент задача 0 быть
            NOMSTMList.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("NOMSTM", 1, L_nomstm, baza)));

            Message("-Считали NOMSTM (" + L_nomstm + " байт, " + L_nomstm / Constants.INT_32_LENGTH + " элементов)", 85);

            for (int i = 1; i < NOMSTMList.Count; i++)
            {
                // Non-positive values are skipped without a message. A value at or above the model
                // count logs level 7, and a missing handler logs level 9. Each else binds to the
                // nearest preceding if.
                if (NOMSTMList[i] > 0)
                    if (NOMSTMList[i] < spm_opstrm.Count)
                        if (eNeededSetNomStMIDToElem != null) eNeededSetNomStMIDToElem(i, NOMSTMList[i]);
                        else Message("Нет реализации для события eNeededSetNomStMIDToElem", 9);
                    else Message("NOMSTM ссылается на не существующую модель", 7);
            }
            NOMSTMList.Clear(); NOMSTMList.TrimExcess();

            //-Считываем Раздел TSEP
            int L_tsep = s_utils.getRazdelItemsCount("TSEP", baza) * Constants.INT_32_LENGTH;

            List<int> TSEPList = new List<int>();
            // Aligns the list indexes with the 1-based addresses written by saveSModToSPB.
            TSEPList.Add(0); //Пустой элемент задача 0 быть
            TSEPList.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("TSEP", 1, L_tsep, baza)));
            
            Message("-Считали TSEP (" + L_tsep + " байт, " + L_tsep / Constants.INT_32_LENGTH + " элементов)", 85);

            //-Считываем Раздел PARA
            int L_para = s_utils.getRazdelItemsCount("PARA", baza) * Constants.INT_32_LENGTH;

            List<int> ParaList = new List<int>();
            ParaList.Add(0); //Пустой элемент задача 0 быть
            ParaList.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("PARA", 1, L_para, baza)));

            Message("-Считали PARA (" + L_para + " байт, " + L_para / Constants.INT_32_LENGTH + " элементов)", 85);

            //-Считываем Раздел BIMATR
            int L_bimatr = s_utils.getRazdelItemsCount("BIMATR", baza) * Constants.INT_32_LENGTH;

            List<int> BIMATRList = new List<int>();
            BIMATRList.Add(0); //Пустой элемент задача 0 быть
            BIMATRList.AddRange(s_utils.getIntFromBinary(s_utils.getBytesFromSPBRazdel("BIMATR", 1, L_bimatr, baza)));

            Message("-Считали BIMATR (" + L_bimatr + " байт, " + L_bimatr / Constants.INT_32_LENGTH + " элементов)", 85);

            //-Распределяем считанные разделы по моделям
            for (int i = 1; i < spm_opstrm.Count; i++)
            {
                // Blocks are cut with GetRange using each record's address and length, so the 0
                // separator after a block falls outside the range. A zero length leaves the entry
                // as it was.
                if (spm_opstrm[i].dltsep > 0) smod_tsep[i] = TSEPList.GetRange(spm_opstrm[i].adtsep, spm_opstrm[i].dltsep);
                if (spm_opstrm[i].dlpara > 0) smod_para[i] = ParaList.GetRange(spm_opstrm[i].adpar, spm_opstrm[i].dlpara);
                // Matrices are decoded only when both ID-to-label events have handlers. Otherwise
                // smod_matr_prop and smod_matr_graf keep their previous entries and no message is
                // logged.
                if (eNeededElemIDsDict != null && eNeededPropIDsDict != null)
                {
                    if (spm_opstrm[i].dlsmod > 0) smod_matr_prop[i] =
                        convertPropBimatrListToMatrMarksDict(eNeededElemIDsDict(i), eNeededPropIDsDict(i), BIMATRList.GetRange(spm_opstrm[i].adsmod, spm_opstrm[i].dlsmod));
                    if (spm_opstrm[i].dlgras > 0) smod_matr_graf[i] =
                        convertElemBimatrListToMatrMarksDict(eNeededElemIDsDict(i), BIMATRList.GetRange(spm_opstrm[i].adgras, spm_opstrm[i].dlgras));
                }
            }

            Message("--Сформировали матрицы", 85);
            VBaz.baz_wykbz(baza);
            System.GC.Collect();

            Message("Конец метода чтения разделов с данными по структурным моделям", 80);
        }

        /// <summary>
        /// Decodes the layout built by convertMatrMarksDictToPropBimatrList: matr_ints[0] is the
        /// number of ints per row, matr_ints[1] the row count, and the rows follow. Row i (from 1)
        /// belongs to element ID i. Bit p of the row, counted across its ints from bit 0 of the
        /// first, stands for property ID p+1, and each set bit whose ID is in DictKontIDsToMetka
        /// adds that label. Fewer than two ints or an empty dictionary gives an empty result.
        /// </summary>
        public Dictionary<string, List<string>> convertPropBimatrListToMatrMarksDict(
            Dictionary<int, string> DictElemIDsToMetka, 
            Dictionary<int, string> DictKontIDsToMetka, 
            List<int> matr_ints)
        {
            Dictionary<string, List<string>> resultDictionary = new Dictionary<string, List<string>>();
            if (matr_ints.Count < 2) return resultDictionary;
            if (DictElemIDsToMetka.Count <= 0 || DictKontIDsToMetka.Count <= 0) return resultDictionary;

            int intsInOneRow = matr_ints[0];
            int rowCount = matr_ints[1];
            int indMatrIntsList = 2;
            
            for (int i = 1; i <= rowCount; i++)
            {
                List<string> ValMarksList = new List<string>();
                int num_in_bm = 1;
                for (int j = 0; j < intsInOneRow; j++,indMatrIntsList++)
                {
                    BitArray bitarray;
                    try
                    { bitarray = new BitArray(matr_ints.GetRange(indMatrIntsList, 1).ToArray()); }
                    catch (Exception)
                    { Message("Ошибки при работе с матрицами свойств", 50); bitarray = new BitArray(new int[8] ); }
                    
                    for (int k = 0; k < bitarray.Count; k++)
                    {
                        if (bitarray[k] && DictKontIDsToMetka.ContainsKey(num_in_bm))
                            ValMarksList.Add(DictKontIDsToMetka[num_in_bm]);
                        num_in_bm++;
                    }
                }

                // A row is dropped with a level 3 message when its element ID has no label or that
                // label already has a row.
                if (DictElemIDsToMetka.ContainsKey(i) && !resultDictionary.ContainsKey(DictElemIDsToMetka[i]))
                    resultDictionary.Add(DictElemIDsToMetka[i], ValMarksList);
                else Message("Найдены повторяющиеся метки в элементе", 3);
            }
            return resultDictionary;
        }

        /// <summary>
        /// Builds [h, w, rows...], where w is the number of element labels and h = max(1,
        /// ceil(n/32)) ints per row for n property labels. Rows follow the key order of
        /// DictMetkaToElemIDs and bits follow the key order of DictMetkaToKontIDs, not the ID
        /// values. The decoder maps position p to ID p+1, so a round trip matches only when those
        /// orders are the IDs 1, 2, 3 and so on. Returns an empty list when any input is empty.
        /// </summary>
        public List<int> convertMatrMarksDictToPropBimatrList(
            Dictionary<string, List<string>> MatrMarksDict, 
            Dictionary<string, int> DictMetkaToElemIDs,
            Dictionary<string, int> DictMetkaToKontIDs)
        {
            List<int> resultList = new List<int>();
            if (MatrMarksDict.Count <= 0) return resultList;
            if (DictMetkaToElemIDs.Count <= 0 || DictMetkaToKontIDs.Count <= 0) return resultList;

            string[] ep = new string[DictMetkaToElemIDs.Count]; //( порядок предполагается как в итогоом бит-векторе)
            DictMetkaToElemIDs.Keys.CopyTo(ep, 0);
            string[] kp = new string[DictMetkaToKontIDs.Count]; //(порядок предполагается как в итогоом бит-векторе)
            DictMetkaToKontIDs.Keys.CopyTo(kp, 0);
            // Example: 32 labels keep h at 1, while the 33rd label sees by = 32 and raises h to 2.
            int h = 1;
            int by = 0;
            foreach (string key in kp)
            {
                if (by > 31) { h = h + 1; by = 0; }
                by = by + 1;
            }
            int w = ep.Length;

            resultList.Add(h);
            resultList.Add(w);
           
            for (int j = 0; j < ep.Length; j++)
            {
                List<byte> blist = new List<byte>();
                if (MatrMarksDict.ContainsKey(ep[j]))
                {
                    //Получили осмысленную строку
                    List<bool> row_bits = new List<bool>();
                    for (int k = 0; k < kp.Length; k++)
                        if (MatrMarksDict[ep[j]].Contains(kp[k])) row_bits.Add(true); else row_bits.Add(false);
                    // Bits are packed eight per byte with convertBitArrayToOneByte. The last
                    // partial group is padded with false and emitted too, so when the count is a
                    // multiple of 8 an extra zero byte follows. Bytes are padded to h*4 and only
                    // the first h*4 are read as ints, so that extra byte is never read.
                    List<bool> byte_bits = new List<bool>();
                    for (int k = 0; k < row_bits.Count; k++)
                    {
                        byte_bits.Add(row_bits[k]);
                        if (byte_bits.Count == 8) 
                        {
                            blist.Add(s_utils.convertBitArrayToOneByte(new BitArray(byte_bits.ToArray())));
                            byte_bits = new List<bool>();
                        }
                    }
                    for (int k = byte_bits.Count; k < 8; k++)  byte_bits.Add(false);
                    blist.Add(s_utils.convertBitArrayToOneByte(new BitArray(byte_bits.ToArray()))); 
                    byte_bits = new List<bool>();
                    if (blist.Count < h * 4)
                        for (int k = blist.Count; k < h * 4; k++) blist.Add(0);
                }
                else //Сделли пустую строку
                    for (int k = 0; k < h * 4; k++) blist.Add(0);

                byte[] blist_to_array = blist.ToArray();
                // BitConverter.ToInt32 reads in the machine's byte order, the same order
                // BitConverter.GetBytes uses when the section is written.
                for (int k=0; k<h; k++)
                    resultList.Add(BitConverter.ToInt32(blist_to_array, k*4));
            }
            return resultList;
        }

        /// <summary>
        /// Same layout as the property decoder, but both rows and bits map through
        /// DictElemIDsToMetka: row i to ID i and bit p to ID p+1. Without the guards of that
        /// decoder, a set bit or a row with no ID throws KeyNotFoundException, a repeated label
        /// throws ArgumentException, and a list shorter than its header makes GetRange throw.
        /// </summary>
        public Dictionary<string, List<string>> convertElemBimatrListToMatrMarksDict(Dictionary<int, string> DictElemIDsToMetka, List<int> matr_ints)
        {
            Dictionary<string, List<string>> resultDictionary = new Dictionary<string, List<string>>();
            if (matr_ints.Count < 2) return resultDictionary;
            if (DictElemIDsToMetka.Count <= 0) return resultDictionary;

            int intsInOneRow = matr_ints[0];
            int rowCount = matr_ints[1];
            int indMatrIntsList = 2;

            for (int i = 1; i <= rowCount; i++)
            {
                List<string> ValMarksList = new List<string>();
                int num_in_bm = 1;
                for (int j = 0; j < intsInOneRow; j++, indMatrIntsList++)
                {
                    BitArray bitarray = new BitArray(matr_ints.GetRange(indMatrIntsList, 1).ToArray());

                    for (int k = 0; k < bitarray.Count; k++)
                    {
                        if (bitarray[k])
                            ValMarksList.Add(DictElemIDsToMetka[num_in_bm]);
                        num_in_bm++;
                    }
                }

                resultDictionary.Add(DictElemIDsToMetka[i], ValMarksList);
            }
            return resultDictionary;
        }

        /// <summary>
        /// Builds a square w-by-w matrix over the element labels in the key order of
        /// DictMetkaToElemIDs. Bit k of row j is set when label k is listed for label j, and h ints
        /// per row is computed as in the property encoder. Bytes are flushed every eight bits and
        /// at the last label, so no extra byte appears. Rows for labels absent from MatrMarksDict
        /// become h*4 zero bytes.
        /// </summary>
        public List<int> convertMatrMarksDictToElemBimatrList(Dictionary<string, List<string>> MatrMarksDict, Dictionary<string, int> DictMetkaToElemIDs)
        {
            List<int> resultList = new List<int>();
            if (MatrMarksDict.Count <= 0) return resultList;
            if (DictMetkaToElemIDs.Count <= 0) return resultList;

            string[] ep = new string[DictMetkaToElemIDs.Count]; //( порядок предполагается как в итогоом бит-векторе)
            DictMetkaToElemIDs.Keys.CopyTo(ep, 0);

            int h = 1;
            int by = 0;
            foreach (string key in ep)
            {
                if (by > 31) { h = h + 1; by = 0; }
                by = by + 1;
            }
            int w = ep.Length;

            resultList.Add(h);
            resultList.Add(w);

            for (int j = 0; j < ep.Length; j++)
            {
                List<byte> blist = new List<byte>();
                if (MatrMarksDict.ContainsKey(ep[j]))
                {
                    //Получили осмысленную строку
                    List<bool> byte_bits = new List<bool>();
                    for (int k = 0; k < ep.Length; k++)
                    {
                        if (MatrMarksDict[ep[j]].Contains(ep[k])) byte_bits.Add(true); else byte_bits.Add(false);
                        if (byte_bits.Count == 8 || k == ep.Length - 1)
                        { blist.Add(s_utils.convertBitArrayToOneByte(new BitArray(byte_bits.ToArray()))); byte_bits = new List<bool>(); }
                    } 
                }

                if (blist.Count < h * 4) for (int k = blist.Count; k < h * 4; k++) blist.Add(0);
                byte[] blist_to_array = blist.ToArray();
                for (int k = 0; k < h; k++)
                    resultList.Add(BitConverter.ToInt32(blist_to_array, k * 4));
            }
            return resultList;
        }
    }; //end class m_SModMng
};//end namespace
