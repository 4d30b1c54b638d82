using System.Collections.Generic;
using SData;
using Xunit;

namespace SDataTests
{
    public class SModTests
    {
        [Fact]
        public void DeleteSModMarksTheElementsModel()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int elem = data.AddElem("A", "A", root);
            int smod = data.CreateSMod();
            int other = data.CreateSMod();
            data.GetElem(elem).nomstm = smod;

            data.mng_SMod.DeleteSMod(data.GetElem(elem));

            Assert.True(data.GetSMod(smod).deleted);
            Assert.False(data.GetSMod(other).deleted);
            Assert.Equal(0, data.GetElem(elem).nomstm);
        }

        [Fact]
        public void ModelTypeLoadsBackWithoutPadding()
        {
            SData.SData data = TestModel.New();
            data.AddElem("R", "R", 0);
            int smod = data.CreateSMod();

            Assert.Equal("GRM", TestModel.SaveAndLoad(data).GetSMod(smod).tpsmod);
        }

        [Fact]
        public void MatrixRowsLoadBackAcrossByteAndIntBoundaries()
        {
            SData.SData data = TestModel.New();
            int system = data.AddElem("S", "S", 0);
            for (int k = 1; k <= 33; k++)
                data.AddKontur(system, "K" + k, "", "", false, false, false);
            data.GetElem(data.AddElem("N1", "N", system)).metka = "N1";
            data.GetElem(data.AddElem("N2", "N", system)).metka = "N2";
            int smod = data.CreateSMod();
            data.GetElem(system).nomstm = smod;
            List<string> row = new List<string> { "K1", "K8", "K9", "K32", "K33" };
            data.GetSMod(smod).SMod["N1"] = row;

            Dictionary<string, List<string>> loaded = TestModel.SaveAndLoad(data).GetSMod(smod).SMod;

            Assert.Equal(row, loaded["N1"]);
            Assert.Empty(loaded["N2"]);
        }
    }
}
