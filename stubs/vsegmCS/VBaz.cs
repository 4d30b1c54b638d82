// STAND-IN: a small working replacement for the vsegmCS segmented-file ("base") library,
// which no registry serves. It keeps only the members that SData calls and its own simple
// binary layout: a count of sections, then for each section its name, type letter,
// element size, element count and bytes. It is not the real vsegmCS file format.
using System;
using System.Collections.Generic;
using System.IO;

namespace vsegmCS
{
    /// <summary>
    /// Открытая база: именованные разделы из элементов одного размера
    /// </summary>
    public class TSegmBase
    {
        class TRazdel
        {
            public char Tip;
            public int ElementSize;
            public int Count;
            public byte[] Data = new byte[0];
        }

        readonly Dictionary<string, TRazdel> razdels = new Dictionary<string, TRazdel>();
        readonly List<string> order = new List<string>();

        public string FileName { get; private set; }

        internal TSegmBase(string fileName)
        {
            FileName = fileName;
        }

        TRazdel Razdel(string name)
        {
            TRazdel razdel;
            if (!razdels.TryGetValue(name, out razdel))
                throw new KeyNotFoundException("Раздел " + name + " отсутствует в базе " + FileName);
            return razdel;
        }

        internal void AddRazdel(string name, char tip, int elementSize, int count, byte[] data)
        {
            if (!razdels.ContainsKey(name))
                order.Add(name);
            razdels[name] = new TRazdel { Tip = tip, ElementSize = elementSize, Count = count, Data = data };
        }

        /// <summary>Число элементов в разделе</summary>
        public int GetCount(string name)
        {
            return Razdel(name).Count;
        }

        /// <summary>Размер одного элемента раздела в байтах</summary>
        public int GetElementSize(string name)
        {
            return Razdel(name).ElementSize;
        }

        /// <summary>lengthInBytes байт раздела, начиная с элемента start (с 1)</summary>
        public byte[] Read(string name, int start, int lengthInBytes)
        {
            TRazdel razdel = Razdel(name);
            byte[] result = new byte[lengthInBytes];
            Array.Copy(razdel.Data, (start - 1) * razdel.ElementSize, result, 0, lengthInBytes);
            return result;
        }

        internal void Write(string name, int start, int lengthInBytes, byte[] data)
        {
            TRazdel razdel = Razdel(name);
            int offset = (start - 1) * razdel.ElementSize;
            byte[] result = new byte[offset + lengthInBytes];
            Array.Copy(razdel.Data, result, Math.Min(offset, razdel.Data.Length));
            Array.Copy(data, 0, result, offset, lengthInBytes);
            razdel.Data = result;
            razdel.Count = (start - 1) + lengthInBytes / razdel.ElementSize;
        }

        internal void Save()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(FileName)))
            {
                writer.Write(order.Count);
                foreach (string name in order)
                {
                    TRazdel razdel = razdels[name];
                    writer.Write(name);
                    writer.Write(razdel.Tip);
                    writer.Write(razdel.ElementSize);
                    writer.Write(razdel.Count);
                    writer.Write(razdel.Data.Length);
                    writer.Write(razdel.Data);
                }
            }
        }

        internal static TSegmBase Load(string fileName)
        {
            TSegmBase baza = new TSegmBase(fileName);
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string name = reader.ReadString();
                    char tip = reader.ReadChar();
                    int elementSize = reader.ReadInt32();
                    int elements = reader.ReadInt32();
                    baza.AddRazdel(name, tip, elementSize, elements, reader.ReadBytes(reader.ReadInt32()));
                }
            }
            return baza;
        }
    }

    /// <summary>
    /// Операции над базой
    /// </summary>
    public static class VBaz
    {
        /// <summary>Создать новую пустую базу baseFile с разделами из схемы bzSchemaFile</summary>
        public static void baz_forbz(ref TSegmBase baza, string bzSchemaFile, string baseFile)
        {
            baza = new TSegmBase(baseFile);
            string[] lines = File.ReadAllLines(bzSchemaFile);
            //две строки заголовка, затем "N:NAME  T:SIZE"
            for (int i = 2; i < lines.Length; i++)
            {
                string[] parts = lines[i].Split(':');
                baza.AddRazdel(parts[1].Substring(0, 6).Trim(), parts[1][7], int.Parse(parts[2].Trim()), 0, new byte[0]);
            }
        }

        /// <summary>Открыть существующую базу</summary>
        public static void baz_wklbz(ref TSegmBase baza, int mode, string baseFile)
        {
            baza = TSegmBase.Load(baseFile);
        }

        /// <summary>Записать базу в её файл и закрыть</summary>
        public static void baz_wykbz(TSegmBase baza)
        {
            baza.Save();
        }

        /// <summary>Записать lengthInBytes байт в раздел, начиная с элемента start (с 1)</summary>
        public static void bbb_zapbzb(TSegmBase baza, string section, int start, int lengthInBytes, byte[] data)
        {
            baza.Write(section, start, lengthInBytes, data);
        }
    }
}
