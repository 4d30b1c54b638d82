/*
 * Defines the serialized title records for a base and its sections, and a writer that builds a
 * header byte image from a text description file. GenerateHeader calls
 * GenerateRazdelsTitleFromBZFile to parse one section title per line, keeps the titles in Razdels,
 * and then concatenates the serialized base title with each section title. The buffer size is
 * computed from SerrializedStruct.TypeSize. The constructor only stores the file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SData.Utilities;

namespace SData
{
    /// <summary>
    /// Serialized section title; sName starts as 23 NUL characters.
    /// </summary>
    public class TRazdelTitle : SerrializedStruct<TRazdelTitle>
    {
        public string sName = new String(new char[23]); //Имя раздела
        public char Tip;                                    //Вид (тип данных) раздела
        public int ElementSize;                             //Размер одного элемента раздела
        public int Count;                                   //Число элементов в разделе
        public int iFirstIndexSegment;                      //Первый индексный сегмент для раздела
        public int iWritePos;
    };

    /// <summary>
    /// Serialized base title; sName starts as 19 NUL characters and ModifyDate as 11.
    /// </summary>
    public class TSegmBaseTitle : SerrializedStruct<TSegmBaseTitle>
    {
        public string sName = new String(new char[19]); //Название базы
        public string ModifyDate = new String(new char[11]); //Дата последнего обновления
        public short Version;                               //Версия базы
        public int RazdelCount;                             //Кол-во разделов в базе
    };

    public class SDataFileWriter
    {
        private string filename;
        /// <summary>
        /// Null until GenerateHeader runs; each call replaces it with the sections parsed from the
        /// description file.
        /// </summary>
        private List<TRazdelTitle> Razdels;

        public SDataFileWriter(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Result size is one base title plus one section title per parsed line. For example, 3
        /// parsed lines give TypeSize(TSegmBaseTitle) + 3 × TypeSize(TRazdelTitle) bytes. Exactly
        /// TypeSize bytes are copied from each ToArray result, back to back.
        /// </summary>
        private byte[] GenerateHeader(string BZFile)
        {
            int LengthSize = 0;
            LengthSize += SerrializedStruct<TSegmBaseTitle>.TypeSize();
            Razdels = GenerateRazdelsTitleFromBZFile(BZFile);
            LengthSize += SerrializedStruct<TRazdelTitle>.TypeSize() * Razdels.Count;
            byte[] result = new byte[LengthSize];
            TSegmBaseTitle base_title = new TSegmBaseTitle();
            // Name and date are fixed values; Version keeps the short default of 0.
            base_title.sName = "test_base";
            base_title.RazdelCount = Razdels.Count;
            base_title.ModifyDate = "111";
            byte[] base_title_bytes = base_title.ToArray();
            int result_index = 0;
            for (int i = 0; i < SerrializedStruct<TSegmBaseTitle>.TypeSize(); i++)
            {
                result[result_index] = base_title_bytes[i];
                result_index++;
            }
            for (int i = 0; i < Razdels.Count; i++)
            {
                byte[] razdel_title_bytes = Razdels[i].ToArray();
                for (int j = 0; j < SerrializedStruct<TRazdelTitle>.TypeSize(); j++)
                {
                    result[result_index] = razdel_title_bytes[j];
                    result_index++;
                }
            }

            return result;
        }

        /// <summary>
        /// Skips the first two lines, then splits every remaining line on ':'. In field 1,
        /// characters 0–5 (trimmed) are the name and character 7 is the type; field 2 is the
        /// element size. For field 1 equal to "TABL   B", the name is "TABL" and Tip is 'B'.
        /// </summary>
        List<TRazdelTitle> GenerateRazdelsTitleFromBZFile(string BZFile)
        {
            List<TRazdelTitle> result = new List<TRazdelTitle>();
            // Reads the file with the Windows-1251 code page.
            StreamReader sr = new StreamReader(BZFile, Encoding.GetEncoding(1251));
            sr.ReadLine();
            sr.ReadLine();
            while (!sr.EndOfStream)
            {
                string tmpLine = sr.ReadLine();
                string[] SplitLine = tmpLine.Split(':');
                string tmpName = "";
                char[] _name = new char[6];
                char[] _charSplitLine = SplitLine[1].ToCharArray();
                for (int i = 0; i < 6; i++) _name[i] = _charSplitLine[i];
                tmpName = new string(_name);
                tmpName = tmpName.Trim();
                char tmpTip = _charSplitLine[7];
                string tmpElSize = SplitLine[2].Trim();

                Int32 tmpInt32 = -1;
                // If the size text does not parse, TryParse sets the value to 0, overwriting the
                // -1 set just above.
                Int32.TryParse(tmpElSize, out tmpInt32);
                TRazdelTitle tmp = new TRazdelTitle();
                tmp.sName = tmpName;
                tmp.Tip = tmpTip;
                tmp.ElementSize = tmpInt32;
                // Count, first index segment and write position all start at 0 for every parsed
                // section.
                tmp.Count = 0;
                tmp.iFirstIndexSegment = 0;
                tmp.iWritePos = 0;
                result.Add(tmp);
            }
            return result;
        }
    }
}
