using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace SData.Utilities
{
    /// <summary>
    /// Запись с фиксированной раскладкой в байтах: открытые поля T в порядке объявления.
    /// Строка занимает столько символов, какова длина её значения в new T() (cp1251), char - 1 байт, short - 2, int - 4
    /// </summary>
    public class SerrializedStruct<T> where T : SerrializedStruct<T>, new()
    {
        public static int TypeSize()
        {
            return new T().ToArray().Length;
        }

        public byte[] ToArray()
        {
            T sample = new T();
            List<byte> result = new List<byte>();
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                object value = field.GetValue(this);
                if (field.FieldType == typeof(string))
                {
                    int size = ((string)field.GetValue(sample)).Length;
                    string text = ((string)value).PadRight(size, '\0').Substring(0, size);
                    result.AddRange(Encoding.GetEncoding(1251).GetBytes(text));
                }
                else if (field.FieldType == typeof(char))
                    result.AddRange(Encoding.GetEncoding(1251).GetBytes(new char[] { (char)value }));
                else if (field.FieldType == typeof(short))
                    result.AddRange(BitConverter.GetBytes((short)value));
                else
                    result.AddRange(BitConverter.GetBytes((int)value));
            }
            return result.ToArray();
        }
    }
}
