/*
 * Holds eight raw byte buffers for table sections and moves them between memory and a segmented
 * base file. loadForFromSPB and saveForToSPB follow the same pattern. Each opens the file with
 * VBaz.baz_wklbz in mode 4, handles the sections in a fixed order (TABL, stnTBL, kstTBL, SHAPKA,
 * stSHPK, stTABL, stzTBL, zTBL) and then closes the segment with baz_wykbz. Loading replaces every
 * buffer, and saving writes every buffer whole, so a load followed by a save writes back what was
 * read. Progress text goes through Message, which filters by urgent_level before raising
 * eWhantToSay.
 */
using vsegmCS;

namespace SData
{
    [System.Serializable]
    public class m_TabMng
    {
        /// <summary>
        /// Signature of the progress callback; the text it receives already carries the level in
        /// square brackets.
        /// </summary>
        public delegate void eWhantToSayDelegate(string message);
        /// <summary>
        /// Raised only from Message, and only for messages whose level passes the urgent_level
        /// filter.
        /// </summary>
        public event eWhantToSayDelegate eWhantToSay;

        /// <summary>
        /// Upper bound on the levels that are reported. The default is 0, and every message in this
        /// class uses level 80, 81 or 85, so nothing is reported until this is raised. For example,
        /// 81 shows the start and end lines but not the per-section lines, which use 85.
        /// </summary>
        public int urgent_level { get; set; }

        /// <summary>
        /// Drops the message when no handler is attached or when its level is above urgent_level.
        /// Otherwise it sends it as "[level] text", so level 81 becomes "[81] " followed by the
        /// text.
        /// </summary>
        private void Message(string message_text, int message_urgent_level)
        {
            if (eWhantToSay != null)
            {
                if (message_urgent_level <= urgent_level)
                {
                    eWhantToSay("[" + message_urgent_level.ToString() + "] " + message_text);
                }
            }
        }

        /// <summary>
        /// Raw section bytes. TABL, SHAPKA and zTBL are treated as 1-byte elements, kstTBL as
        /// INT_32_LENGTH-byte elements, and the four st-prefixed sections as ST_LENGTH-byte
        /// elements; the element counts in the log messages divide by these sizes.
        /// </summary>
        public byte[] _TABL { get; set; }
        public byte[] _stnTBL { get; set; }
        public byte[] _kstTBL { get; set; }
        public byte[] _SHAPKA { get; set; }
        public byte[] _stSHPK { get; set; }
        public byte[] _stTABL { get; set; }
        public byte[] _stzTBL { get; set; }
        public byte[] _zTBL { get; set; }

        /// <summary>
        /// Every buffer starts as an empty array rather than null, so saveForToSPB can read Length
        /// before any load unless a caller assigns null through a setter.
        /// </summary>
        public m_TabMng()
        {
            _TABL = new byte[0];
            _stnTBL = new byte[0];
            _kstTBL = new byte[0];
            _SHAPKA = new byte[0];
            _stSHPK = new byte[0];
            _stTABL = new byte[0];
            _stzTBL = new byte[0];
            _zTBL = new byte[0];
            urgent_level = 0;
        }

        /// <summary>
        /// Same effect as assigning urgent_level directly.
        /// </summary>
        public void SetMessageUrgentLevel(int level)
        {
            this.urgent_level = level;
        }

        /// <summary>
        /// Replaces all eight buffers with the matching sections of the file. For each section, the
        /// item count times the element size gives the byte count, which is read starting at item
        /// 1.
        /// </summary>
        public void loadForFromSPB(string filename)
        {
            Message("Начало метода чтения разделов с данными по таблицам", 81);
            TSegmBase Segment = null;
            // Segment starts as null and is filled through the ref argument; the same mode 4 is
            // used when saving.
            VBaz.baz_wklbz(ref Segment, 4, filename);
            System.GC.Collect();
            int elementsCount;
            //------------------------------------------------------------------
            elementsCount = Utilities.s_utils.getRazdelItemsCount("TABL", Segment);
            // TABL uses its item count directly as the byte count, because its elements are one
            // byte each.
            _TABL = Utilities.s_utils.getBytesFromSPBRazdel("TABL", 1, elementsCount, Segment);
            // Dividing by 1 keeps the message format the same as the other sections; bytes and
            // elements are equal here.
            Message("-Считали TABL (" + elementsCount + " байт, " + elementsCount / 1 + " элементов)", 85);
            //------------------------------------------------------------------
            elementsCount = Utilities.s_utils.getRazdelItemsCount("stnTBL", Segment) * Utilities.Constants.ST_LENGTH;
            // The count is in items, so multiplying by ST_LENGTH turns it into bytes. For example,
            // 3 items read 3 × ST_LENGTH bytes and the log shows 3 elements.
            _stnTBL = Utilities.s_utils.getBytesFromSPBRazdel("stnTBL", 1, elementsCount, Segment);
            Message("-Считали stnTBL (" + elementsCount + " байт, " + elementsCount / Utilities.Constants.ST_LENGTH + " элементов)", 85);
            //------------------------------------------------------------------
            elementsCount = Utilities.s_utils.getRazdelItemsCount("kstTBL", Segment) * Utilities.Constants.INT_32_LENGTH;
            // kstTBL items are INT_32_LENGTH bytes each, so the byte count is the item count times
            // INT_32_LENGTH.
            _kstTBL = Utilities.s_utils.getBytesFromSPBRazdel("kstTBL", 1, elementsCount, Segment);
            Message("-Считали kstTBL (" + elementsCount + " байт, " + elementsCount / Utilities.Constants.INT_32_LENGTH + " элементов)", 85);
            //------------------------------------------------------------------
            elementsCount = Utilities.s_utils.getRazdelItemsCount("SHAPKA", Segment);
            _SHAPKA = Utilities.s_utils.getBytesFromSPBRazdel("SHAPKA", 1, elementsCount, Segment);
            Message("-Считали SHAPKA (" + elementsCount + " байт, " + elementsCount / 1 + " элементов)", 85);
            //------------------------------------------------------------------
            elementsCount = Utilities.s_utils.getRazdelItemsCount("stSHPK", Segment) * Utilities.Constants.ST_LENGTH;
            _stSHPK = Utilities.s_utils.getBytesFromSPBRazdel("stSHPK", 1, elementsCount, Segment);
            Message("-Считали stSHPK (" + elementsCount + " байт, " + elementsCount / Utilities.Constants.ST_LENGTH + " элементов)", 85);
            //------------------------------------------------------------------
            elementsCount = Utilities.s_utils.getRazdelItemsCount("stTABL", Segment) * Utilities.Constants.ST_LENGTH;
            _stTABL = Utilities.s_utils.getBytesFromSPBRazdel("stTABL", 1, elementsCount, Segment);
            Message("-Считали stTABL (" + elementsCount + " байт, " + elementsCount / Utilities.Constants.ST_LENGTH + " элементов)", 85);
            //------------------------------------------------------------------
            elementsCount = Utilities.s_utils.getRazdelItemsCount("stzTBL", Segment) * Utilities.Constants.ST_LENGTH;
            _stzTBL = Utilities.s_utils.getBytesFromSPBRazdel("stzTBL", 1, elementsCount, Segment);
            Message("-Считали stzTBL (" + elementsCount + " байт, " + elementsCount / Utilities.Constants.ST_LENGTH + " элементов)", 85);
            //------------------------------------------------------------------
            elementsCount = Utilities.s_utils.getRazdelItemsCount("zTBL", Segment);
            _zTBL = Utilities.s_utils.getBytesFromSPBRazdel("zTBL", 1, elementsCount, Segment);
            Message("-Считали zTBL (" + elementsCount + " байт, " + elementsCount / 1 + " элементов)", 85);
            //------------------------------------------------------------------
            //------------------------------------------------------------------
            VBaz.baz_wykbz(Segment);
            System.GC.Collect();
            // Logged at level 80, so it is shown at a lower threshold than the start line (81) and
            // the per-section lines (85).
            Message("Конец метода чтения разделов с данными по таблицам", 80);
        }

        /// <summary>
        /// Writes each buffer as its whole section starting at item 1, with the array length as the
        /// byte count. Sections are written in the same order loadForFromSPB reads them.
        /// </summary>
        public void saveForToSPB(string filename)
        {
            Message("Начало метода записи разделов с данными по таблицам", 81);
            TSegmBase Segment = null;
            VBaz.baz_wklbz(ref Segment, 4, filename);
            //--------------------------------------------------
            VBaz.bbb_zapbzb(Segment, "TABL", 1, _TABL.Length, _TABL);
            Message("-Записали TABL (" + _TABL.Length + " байт, " + _TABL.Length / 1 + " элементов)", 85);
            //--------------------------------------------------
            VBaz.bbb_zapbzb(Segment, "stnTBL", 1, _stnTBL.Length, _stnTBL);
            // The logged element count uses integer division, so any bytes beyond a whole multiple
            // of ST_LENGTH are not counted in the message but are still written.
            Message("-Записали stnTBL (" + _stnTBL.Length + " байт, " + _stnTBL.Length / Utilities.Constants.ST_LENGTH + " элементов)", 85);
            //--------------------------------------------------
            VBaz.bbb_zapbzb(Segment, "kstTBL", 1, _kstTBL.Length, _kstTBL);
            Message("-Записали kstTBL (" + _kstTBL.Length + " байт, " + _kstTBL.Length / Utilities.Constants.INT_32_LENGTH + " элементов)", 85);
            //--------------------------------------------------
            VBaz.bbb_zapbzb(Segment, "SHAPKA", 1, _SHAPKA.Length, _SHAPKA);
            Message("-Записали SHAPKA (" + _SHAPKA.Length + " байт, " + _SHAPKA.Length / 1 + " элементов)", 85);
            //--------------------------------------------------
            VBaz.bbb_zapbzb(Segment, "stSHPK", 1, _stSHPK.Length, _stSHPK);
            Message("-Записали stSHPK (" + _stSHPK.Length + " байт, " + _stSHPK.Length / Utilities.Constants.ST_LENGTH + " элементов)", 85);
            //--------------------------------------------------
            VBaz.bbb_zapbzb(Segment, "stTABL", 1, _stTABL.Length, _stTABL);
            Message("-Записали stTABL (" + _stTABL.Length + " байт, " + _stTABL.Length / Utilities.Constants.ST_LENGTH + " элементов)", 85);
            //--------------------------------------------------
            VBaz.bbb_zapbzb(Segment, "stzTBL", 1, _stzTBL.Length, _stzTBL);
            Message("-Записали stzTBL (" + _stzTBL.Length + " байт, " + _stzTBL.Length / Utilities.Constants.ST_LENGTH + " элементов)", 85);
            //--------------------------------------------------
            VBaz.bbb_zapbzb(Segment, "zTBL", 1, _zTBL.Length, _zTBL);
            Message("-Записали zTBL (" + _zTBL.Length + " байт, " + _zTBL.Length / 1 + " элементов)", 85);
            //--------------------------------------------------
            VBaz.baz_wykbz(Segment);
            System.GC.Collect();
            Message("Конец метода записи разделов с данными по таблицам", 80);
        }
    }
}
