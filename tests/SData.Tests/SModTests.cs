using System.Collections.Generic;
using SData;
using Xunit;

namespace SDataTests
{
    public class SModTests
    {
        [Fact]
        public void StructuralModelIsLinkedToAnElementByNomstm()
        {
            SData.SData data = TestModel.New();
            int system = data.AddElem("S", "S", 0);
            int pump = data.AddElem("Насос", "PUMP", system);
            data.GetElem(pump).metka = "N1";
            data.AddKontur(system, "P", "Давление", "", true, false, false);

            int smod = data.CreateSMod();
            i_SMod model = data.GetSMod(smod);
            model.Atsep.Add(pump);
            model.Apara.Add(7);
            model.SMod["N1"] = new List<string> { "P" };
            data.GetElem(system).nomstm = smod;

            i_Element linked = data.GetElem(smod, SData.SData.GetElemHint.byNomStModID);
            Assert.Equal(system, linked.id);
            Assert.Equal(new List<int> { pump }, linked.Atsep);
            Assert.Equal("GRM", model.tpsmod);
            i_SMod loaded = TestModel.SaveAndLoad(data).GetSMod(smod);
            Assert.Equal(new List<int> { 7 }, loaded.Apara);
            Assert.Equal(new List<string> { "P" }, loaded.SMod["N1"]);
        }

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
