using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using vsegmCS;

namespace SData.Utilities
{
    /// <summary>
    /// Чтение разделов SPB и разбор/сборка их байтов
    /// </summary>
    public static class s_utils
    {
        /// <summary>
        /// Ссылка на набор записей: длина и адрес (с 1); в файле сначала длина, затем адрес
        /// </summary>
        [Serializable]
        public struct ST
        {
            public int lenght;
            public int adr;
        }

        /// <summary>
        /// Связь между элементами; в файле сначала to, затем from
        /// </summary>
        [Serializable]
        public struct MS
        {
            public int from;
            public int to;
        }

        #region Разделы
        //число элементов в разделе
        public static int getRazdelItemsCount(string razdel, TSegmBase baza)
        {
            return baza.GetCount(razdel);
        }

        //размер одного элемента раздела в байтах
        public static int getRazdelItemSize(string razdel, TSegmBase baza)
        {
            return baza.GetElementSize(razdel);
        }

        //байты раздела, начиная с элемента start (с 1)
        public static byte[] getBytesFromSPBRazdel(string razdel, int start, int lengthInBytes, TSegmBase baza)
        {
            return baza.Read(razdel, start, lengthInBytes);
        }
        #endregion

        #region Разбор байтов
        public static List<int> getIntFromBinary(byte[] bytes)
        {
            List<int> result = new List<int>();
            for (int i = 0; i + 4 <= bytes.Length; i += 4)
                result.Add(BitConverter.ToInt32(bytes, i));
            return result;
        }

        public static List<float> getFloatFromBinary(byte[] bytes)
        {
            List<float> result = new List<float>();
            for (int i = 0; i + 4 <= bytes.Length; i += 4)
                result.Add(BitConverter.ToSingle(bytes, i));
            return result;
        }

        public static List<char> getCharFromBinary(byte[] bytes)
        {
            return new List<char>(Encoding.GetEncoding(1251).GetChars(bytes));
        }

        public static List<ST> getSTFromBinary(byte[] bytes)
        {
            List<ST> result = new List<ST>();
            for (int i = 0; i + 8 <= bytes.Length; i += 8)
            {
                ST st = new ST();
                st.lenght = BitConverter.ToInt32(bytes, i);
                st.adr = BitConverter.ToInt32(bytes, i + 4);
                result.Add(st);
            }
            return result;
        }

        public static List<MS> getMSFromBinary(byte[] bytes)
        {
            List<MS> result = new List<MS>();
            for (int i = 0; i + 8 <= bytes.Length; i += 8)
            {
                MS ms = new MS();
                ms.to = BitConverter.ToInt32(bytes, i);
                ms.from = BitConverter.ToInt32(bytes, i + 4);
                result.Add(ms);
            }
            return result;
        }

        //строки фиксированной длины size, без хвостовых пробелов и нулей
        public static List<string> getStringFromBinaryBySize(byte[] bytes, int size)
        {
            List<string> result = new List<string>();
            for (int i = 0; i + size <= bytes.Length; i += size)
                result.Add(Encoding.GetEncoding(1251).GetString(bytes, i, size).TrimEnd(' ', '\0'));
            return result;
        }

        //по строке на каждую ST: lenght байт с адреса adr (с 1)
        public static List<string> getStringFormBinaryByST(byte[] bytes, List<ST> sts)
        {
            List<string> result = new List<string>();
            for (int i = 0; i < sts.Count; i++)
                result.Add(Encoding.GetEncoding(1251).GetString(bytes, sts[i].adr - 1, sts[i].lenght));
            return result;
        }
        #endregion

        #region Сборка байтов
        //копирует min(count, src.Length) байт в dst с позиции pos, возвращает следующую позицию
        public static int copyByteArrayToByteArray(byte[] src, byte[] dst, int count, int pos)
        {
            int n = Math.Min(count, src.Length);
            Array.Copy(src, 0, dst, pos, n);
            return pos + n;
        }

        //строка ровно из n символов: дополнена пробелами или обрезана
        public static string fillStringWithSpaces(string s, int n)
        {
            if (s.Length >= n)
                return s.Substring(0, n);
            return s.PadRight(n, ' ');
        }

        public static int countLettersInListOfString(List<string> list)
        {
            int count = 0;
            foreach (string s in list)
                count += s.Length;
            return count;
        }

        public static bool intTObool(int i)
        {
            return i != 0;
        }

        //первые (до 8) битов: бит k дает 1 << k
        public static byte convertBitArrayToOneByte(BitArray bits)
        {
            int result = 0;
            for (int k = 0; k < bits.Count && k < 8; k++)
                if (bits[k])
                    result |= 1 << k;
            return (byte)result;
        }
        #endregion
    }
}
