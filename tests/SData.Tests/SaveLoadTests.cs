using System.Collections.Generic;
using SData;
using Xunit;

namespace SDataTests
{
    public class SaveLoadTests
    {
        [Fact]
        public void ExampleModelLoadsBackEqual()
        {
            TestModel.New();
            SData.SData data = SDataExample.Program.BuildModel();

            SData.SData loaded = TestModel.SaveAndLoad(data);

            Assert.Equal(TestModel.Describe(data), TestModel.Describe(loaded));
            i_SMod smod = loaded.GetSMod(loaded.GetElem(1).nomstm);
            Assert.Equal(new List<int> { 2 }, smod.Atsep);
            Assert.Equal(new List<string> { "P" }, smod.SMod["N1"]);
        }

        [Fact]
        public void CyrillicTeloLoadsBack()
        {
            SData.SData data = TestModel.New();
            int elem = data.AddElem("A", "A", 0);
            data.GetElem(elem).telo = 'Ж';

            Assert.Equal('Ж', TestModel.SaveAndLoad(data).GetElem(elem).telo);
        }

        [Fact]
        public void FileNameWithoutDirectoryIsKept()
        {
            SData.SData data = TestModel.New();
            data.AddElem("A", "A", 0);
            string file = System.IO.Path.GetFileName(TestModel.TempFile());
            data.SaveToSPB(file);

            SData.SData loaded = TestModel.New();
            loaded.LoadFromSPB(file);
            System.IO.File.Delete(file);

            Assert.Equal(file, loaded.GetFileName());
        }

        [Fact]
        public void TablesSurviveRepeatedSaves()
        {
            string file = TestModel.TempFile();
            TestModel.New().SaveToSPB(file);
            byte[] tabl = { 1, 2, 3 };
            byte[] stnTBL = { 1, 0, 0, 0, 9, 0, 0, 0 };
            vsegmCS.TSegmBase baza = null;
            vsegmCS.VBaz.baz_wklbz(ref baza, 4, file);
            vsegmCS.VBaz.bbb_zapbzb(baza, "TABL", 1, tabl.Length, tabl);
            vsegmCS.VBaz.bbb_zapbzb(baza, "stnTBL", 1, stnTBL.Length, stnTBL);
            vsegmCS.VBaz.baz_wykbz(baza);
            SData.SData data = TestModel.New();
            data.LoadFromSPB(file);

            data.SaveToSPB(file);
            data.SaveToSPB(file);

            vsegmCS.VBaz.baz_wklbz(ref baza, 4, file);
            Assert.Equal(tabl, baza.Read("TABL", 1, baza.GetCount("TABL")));
            Assert.Equal(stnTBL, baza.Read("stnTBL", 1, 8 * baza.GetCount("stnTBL")));
            System.IO.File.Delete(file);
        }
    }
}
