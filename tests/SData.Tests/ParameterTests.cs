/*
 * Checks parameters: adding one through an exemplar reaches every exemplar of the analog, a
 * repeated name updates the existing parameter, and deleting a parameter that another links to
 * needs the force flag.
 */
using System.Collections.Generic;
using SData;
using Xunit;

namespace SDataTests
{
    public class ParameterTests
    {
        [Fact]
        public void AddParGivesEveryExemplarTheParameterAndUpdatesByName()
        {
            SData.SData data = TestModel.New();
            int a = data.AddElem("Насос 1", "PUMP", 0);
            int b = data.AddElem("Насос 2", "PUMP", 0);

            int q = data.AddPar(a, "Q", "3.5", 0, "подача", -1, false, true);
            int h = data.GetElem(a).addPar("H", "2,25", 0, "", -1, true);
            int m = data.GetElem(a).addPar("Марка", "НЦ-10", 4, "", -1, false);
            // A second AddPar for Q returns Q's id and changes a's value to 7, while valueDef
            // keeps the first value, shown as 3,5.
            int again = data.AddPar(a, "Q", "7", 0, "подача", -1, false, false);

            Assert.Equal(q, again);
            Assert.Equal(new[] { "7", "3,5", "2,25", "НЦ-10" }, new[] { data.GetPar(q).value, data.GetPar(q).valueDef, data.GetPar(h).value, data.GetPar(m).valueTxt });
            Assert.Equal(4, data.GetPar(m).type);
            Assert.True(data.GetPar(h).control);
            Assert.Equal(new List<string> { "Q", "H", "Марка" }, data.GetPars(a).ConvertAll(p => p.name));
            // b never had its values set, so it reads the first values.
            Assert.Equal(new List<string> { "3,5", "2,25", "НЦ-10" }, data.GetPars(b).ConvertAll(p => p.value_smart));
            Assert.Equal(q, data.GetElem(a).AparameterID["Q"]);
            //текст сравнивается с текстом
            data.GetPar(m).value_smart = "НЦ-10";
            Assert.False(data.GetPar(m).modified);
            data.GetPar(m).value_smart = "НЦ-20";
            Assert.True(data.GetPar(m).modified);
        }

        [Fact]
        public void DelParOfALinkedParameterNeedsForce()
        {
            SData.SData data = TestModel.New();
            int a = data.AddElem("Насос 1", "PUMP", 0);
            int b = data.AddElem("Насос 2", "PUMP", 0);
            int q = data.AddPar(a, "Q", "1", 0, "", -1, false, true);
            int link = data.AddPar(a, "Qmax", "2", 0, "", q, false, true);

            // Without force the call refuses and returns the id of Qmax, which links to Q, so b
            // keeps both parameters.
            Assert.Equal(link, data.DelPar(q, false));
            Assert.Equal(2, data.GetPars(b).Count);

            // With force the call returns 0, removes Q from both exemplars and resets Qmax's
            // linkID to -1.
            Assert.Equal(0, data.DelPar(q, true));
            i_Parameter left = Assert.Single(data.GetPars(a));
            Assert.Equal(new object[] { "Qmax", "2", -1 }, new object[] { left.name, left.value, left.linkID });
            Assert.Equal("Qmax", Assert.Single(data.GetPars(b)).name);

            // Deleting by name through b removes the parameter from a as well.
            Assert.Equal(0, data.GetElem(b).delPar("Qmax", false));
            Assert.Empty(data.GetPars(a));
            Assert.Empty(data.GetPars(b));
        }
    }
}
