/*
 * Helpers shared by the save and load tests. New makes an SData under ru-RU culture, and TempFile
 * gives a unique .spb path in the temp folder. SaveAndLoad combines the two into one round trip.
 * Describe turns a model into text so that two models can be compared with a single string
 * equality.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SData;
using System.Globalization;
using System.IO;
using System.Threading;

namespace SDataTests
{
    /// <summary>
    /// Новые SData под культурой ru-RU, как в среде основной программы, и временные файлы .spb
    /// </summary>
    static class TestModel
    {
        public static SData.SData New()
        {
            CultureInfo ru = new CultureInfo("ru-RU");
            // Both the default for new threads and the current thread are set, and this happens
            // before construction, so the constructor and any later thread format numbers the
            // ru-RU way.
            CultureInfo.DefaultThreadCurrentCulture = ru;
            Thread.CurrentThread.CurrentCulture = ru;
            return new SData.SData();
        }

        public static string TempFile()
        {
            // The N format gives 32 hex digits without hyphens, so each call gets its own file and
            // tests don't share files.
            return Path.Combine(Path.GetTempPath(), "sdata-" + Guid.NewGuid().ToString("N") + ".spb");
        }

        public static SData.SData SaveAndLoad(SData.SData data)
        {
            string file = TempFile();
            data.SaveToSPB(file);
            // Loading into a fresh model from New means nothing left in memory can hide a field
            // that was not saved. Only the loaded model remains, because the file is deleted
            // before returning.
            SData.SData loaded = New();
            loaded.LoadFromSPB(file);
            File.Delete(file);
            return loaded;
        }

        //дерево, параметры, формулы, контуры и МС каждого элемента - без внутренних id, которые загрузка перенумеровывает
        public static string Describe(SData.SData data)
        {
            StringBuilder text = new StringBuilder();
            // The loop starts at 1, skipping element 0. Element ids and their pred, sled and
            // nomstm references are printed, so both models must number elements the same way.
            for (int id = 1; id < data.GetElemCount(); id++)
            {
                i_Element e = data.GetElem(id);
                text.AppendLine(string.Join("|", id, e.name, e.spec, e.metka, e.type, e.telo, e.kolAN, e.pred, e.sled, e.sppred, e.spsled, e.resh, e.nomstm));
                foreach (i_Parameter p in data.GetPars(id))
                    text.AppendLine(" par " + string.Join("|", p.name, p.type, p.value_smart, p.valueDef, p.valueTxtDef, p.comment, p.control,
                        p.linkID > 0 ? data.GetPar(p.linkID).name : "-"));
                foreach (i_Formula f in data.GetFormuls(id))
                    text.AppendLine(" for " + f.formula);
                foreach (i_Kontur k in data.GetKonturs(id))
                    text.AppendLine(" kon " + string.Join("|", k.metka, k.name, k.group_name, k.value_kontur, k.value_savkon, k.value_svkntr));
                foreach (i_MS ms in data.GetMS(id))
                {
                    text.AppendLine(" ms " + ms.id_from + "|" + ms.id_to);
                    // PMS rows are indented under the MS they belong to, so a row moved to another
                    // MS changes the text.
                    foreach (i_PMS pms in data.GetPMS(ms.id))
                        text.AppendLine("  pms " + string.Join("|", pms.type, pms.wwpms, pms.value));
                }
            }
            return text.ToString();
        }
    }
}
