using System.Collections.Generic;
using SData;
using Xunit;

namespace SDataTests
{
    public class ElementTests
    {
        [Fact]
        public void DeletingAnElementKeepsTheOtherElementsFormulas()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int x = data.AddElem("X", "X", root);
            int y = data.AddElem("Y", "Y", root);
            data.GetElem(x).addFor("fx1");
            data.GetElem(x).addFor("fx2");
            data.GetElem(y).addFor("fy1");
            data.GetElem(y).addFor("fy2");

            data.DelElem(x);

            List<i_Formula> formulas = data.GetFormuls(x); //Y занял место X
            Assert.Equal(new[] { "fy1", "fy2" }, formulas.ConvertAll(f => f.formula));
            Assert.Equal(new[] { 1, 2 }, formulas.ConvertAll(f => f.id));
        }

        [Fact]
        public void DeletingTheElementOfAStructuralModelUnlinksItAndTheFileStillLoads()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int a = data.AddElem("A", "A", root);
            int b = data.AddElem("B", "B", root); //аналог B следует за аналогом A
            AddPumpAndKontur(data, a);
            AddPumpAndKontur(data, b);
            int smod = data.CreateSMod();
            data.GetElem(a).nomstm = smod;
            data.GetSMod(smod).SMod["N1"] = new List<string> { "P" };

            data.DelElem(a);

            Assert.Null(data.GetElem(smod, SData.SData.GetElemHint.byNomStModID));
            SData.SData loaded = TestModel.SaveAndLoad(data);
            Assert.Equal(TestModel.Describe(data), TestModel.Describe(loaded));
        }

        //контур P и подчиненный элемент N1
        static void AddPumpAndKontur(SData.SData data, int system)
        {
            data.AddKontur(system, "P", "Давление", "", true, false, false);
            data.GetElem(data.AddElem("Насос", "PUMP", system)).metka = "N1";
        }
    }
}
