/*
 * Builds a small element model in memory, saves it to the .spb file named by the only argument,
 * then loads that file into a new SData. It prints statistics and each element's name, spec,
 * metka, formulas and contours. The printed output therefore reflects what was read back from the
 * file, not the model held by BuildModel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using SData;

namespace SDataExample
{
    /// <summary>
    /// Пример: строит небольшую модель через SData, сохраняет её в .spb, загружает в новый SData и печатает
    /// </summary>
    public static class Program
    {
        static int Main(string[] args)
        {
            // With no argument or with several, only the usage line is printed and exit code 1 is
            // returned.
            if (args.Length != 1)
            {
                Console.WriteLine("Использование: SDataExample <файл.spb>");
                return 1;
            }
            //SData разбирает и печатает числа по-русски, как в среде основной программы
            CultureInfo ru = new CultureInfo("ru-RU");
            CultureInfo.DefaultThreadCurrentCulture = ru;
            // DefaultThreadCurrentCulture affects only threads created later, so the running
            // thread's culture is set as well.
            Thread.CurrentThread.CurrentCulture = ru;

            global::SData.SData data = BuildModel();
            data.SaveToSPB(args[0]);

            global::SData.SData loaded = new global::SData.SData();
            // A fresh instance is loaded so that none of the state built in memory can mask what
            // the file holds.
            loaded.LoadFromSPB(args[0]);
            Console.WriteLine(loaded.statGetElem());
            Console.WriteLine(loaded.statGetPar());
            for (int id = 1; id < loaded.GetElemCount(); id++)
            {
                i_Element elem = loaded.GetElem(id);
                Console.WriteLine(elem.name + " [" + elem.spec + ", " + elem.metka + "]");
                foreach (i_Formula formula in loaded.GetFormuls(id))
                    Console.WriteLine("  формула: " + formula.formula);
                foreach (i_Kontur kontur in loaded.GetKonturs(id))
                    Console.WriteLine("  контур: " + kontur.metka + " " + kontur.name + " (" + kontur.group_name + ")");
            }
            return 0;
        }

        /// <summary>
        /// Небольшая модель: система из двух насосов одного аналога и клапана
        /// </summary>
        public static global::SData.SData BuildModel()
        {
            global::SData.SData data = new global::SData.SData();
            int system = data.AddElem("Система", "SYS.01", 0);
            int pump1 = data.AddElem("Насос 1", "PUMP.10", system);
            // Both pumps share the spec PUMP.10 and are told apart by the metka values N1 and N2
            // set below.
            int pump2 = data.AddElem("Насос 2", "PUMP.10", system); //второй экземпляр того же аналога
            int valve = data.AddElem("Клапан", "VALVE.3", system);
            data.GetElem(pump1).metka = "N1";
            data.GetElem(pump2).metka = "N2";
            data.GetElem(valve).metka = "KL";

            data.AddPar(pump1, "Q", "3.5", 0, "подача", -1, false, true);
            data.GetElem(pump1).addPar("Марка", "НЦ-10", 4, "тип насоса", -1, false, true);
            // The formula refers to the pumps through the metka values set above, so those must
            // stay consistent.
            data.GetElem(system).addFor("Q = N1.Q + N2.Q");
            data.AddKontur(system, "P", "Давление", "Гидравлика", true, false, false);
            data.GetElem(pump1).addMS(pump1, valve);
            // Index [0] depends on the addMS call above having added a link for pump1.
            data.GetMS(pump1)[0].addPMS(1, -1, 0.5f);

            int smod = data.CreateSMod();
            data.GetElem(system).nomstm = smod;
            data.GetSMod(smod).Atsep.Add(pump1);
            // The key N1 matches pump1's metka.
            data.GetSMod(smod).SMod["N1"] = new List<string> { "P" };
            return data;
        }
    }
}
