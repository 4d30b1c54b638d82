/*
 * Checks structural models: linking one to an element through nomstm, deleting it through
 * mng_SMod, and what survives a save-and-load round trip, from the model type string to matrix
 * rows. SMod rows map a node's metka to kontur metkas, and GRas rows map it to other nodes'
 * metkas.
 */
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

            // The reverse lookup finds the element whose nomstm equals the model id, and that
            // element's Atsep is the list filled through the model.
            i_Element linked = data.GetElem(smod, SData.SData.GetElemHint.byNomStModID);
            Assert.Equal(system, linked.id);
            Assert.Equal(new List<int> { pump }, linked.Atsep);
            // A new model's type is GRM.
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
            data.GetElem(data.AddElem("B", "B", elem)).metka = "B";
            data.AddKontur(elem, "P", "", "", false, false, false);
            int smod = data.CreateSMod();
            int other = data.CreateSMod();
            data.GetElem(elem).nomstm = smod;
            data.GetSMod(smod).SMod["B"] = new List<string> { "P" };
            data.GetSMod(smod).GRas["B"] = new List<string> { "B" };

            // Only the model linked to elem is marked deleted; the other model stays, and elem's
            // nomstm becomes 0.
            data.mng_SMod.DeleteSMod(data.GetElem(elem));

            Assert.True(data.GetSMod(smod).deleted);
            Assert.False(data.GetSMod(other).deleted);
            Assert.Equal(0, data.GetElem(elem).nomstm);
            //модель без элемента загружается без матриц
            i_SMod loaded = TestModel.SaveAndLoad(data).GetSMod(smod);
            Assert.Empty(loaded.SMod);
            Assert.Empty(loaded.GRas);
        }

        [Fact]
        public void ModelTypeLoadsBackWithoutPadding()
        {
            SData.SData data = TestModel.New();
            data.AddElem("R", "R", 0);
            int smod = data.CreateSMod();

            // The type must load back as exactly GRM, with no fill characters after it.
            Assert.Equal("GRM", TestModel.SaveAndLoad(data).GetSMod(smod).tpsmod);
        }

        [Fact]
        public void MatrixRowsLoadBackAcrossByteAndIntBoundaries()
        {
            SData.SData data = TestModel.New();
            int system = data.AddElem("S", "S", 0);
            // With 33 konturs and 34 nodes, positions 8/9 and 32/33 fall on either side of a byte
            // boundary and a 32-bit boundary. The chosen row members K8, K9, K32, K33 and N9, N33,
            // N34 sit on those positions.
            for (int k = 1; k <= 33; k++)
                data.AddKontur(system, "K" + k, "", "", false, false, false);
            for (int n = 1; n <= 34; n++)
                data.GetElem(data.AddElem("N" + n, "N", system)).metka = "N" + n;
            int smod = data.CreateSMod();
            data.GetElem(system).nomstm = smod;
            List<string> row = new List<string> { "K1", "K8", "K9", "K32", "K33" };
            data.GetSMod(smod).SMod["N1"] = row;
            List<string> graf = new List<string> { "N2", "N9", "N33", "N34" };
            data.GetSMod(smod).GRas["N1"] = graf;
            data.GetSMod(smod).GRas["N34"] = new List<string> { "N1" };

            i_SMod model = TestModel.SaveAndLoad(data).GetSMod(smod);
            Dictionary<string, List<string>> loaded = model.SMod;

            Assert.Equal(row, loaded["N1"]);
            // Nodes that were given no row still load with an empty list rather than a missing
            // key.
            Assert.Empty(loaded["N2"]);
            Assert.Equal(graf, model.GRas["N1"]);
            // N34, the last node, keeps its row too.
            Assert.Equal(new List<string> { "N1" }, model.GRas["N34"]);
            Assert.Empty(model.GRas["N2"]);
        }
    }
}
