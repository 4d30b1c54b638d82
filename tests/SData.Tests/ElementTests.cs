/*
 * Checks how SData builds and edits its element tree: exemplars that share an analog by spec,
 * child links and local numbering, own versus shared properties, spec renaming, and real and
 * mark-only deletion. The deletion tests compare Describe strings or a save-and-load round trip to
 * show that the data moved with the renumbered ids.
 */
using System.Collections.Generic;
using SData;
using Xunit;

namespace SDataTests
{
    public class ElementTests
    {
        [Fact]
        public void AddElemMakesExemplarsOfOneAnalogPerSpec()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int a = data.AddElem("Насос 1", "PUMP", root);
            // Q is added while a is the only PUMP exemplar, yet b, added later, reports Q too, so
            // parameters belong to the analog.
            data.AddPar(a, "Q", "3.5", 0, "", -1, false, true);
            int b = data.AddElem("Насос 2", "PUMP", root);
            int c = data.AddElem("Клапан", "VALVE", root);

            // Both counts are one above the four elements added here. The analog count trails by
            // one because the two PUMP exemplars share one analog, while R and VALVE each get
            // their own.
            Assert.Equal(5, data.GetElemCount());
            Assert.Equal(4, data.GetElemAnalCount());
            Assert.Equal(data.GetElem(a).id_analog, data.GetElem(b).id_analog);
            Assert.True(data.GetElem(b).AparameterID.ContainsKey("Q"));
            // Lookup by spec and lookup by analog id both return the first exemplar, a, not b.
            Assert.Equal(a, data.GetElem("PUMP").id);
            Assert.Equal(a, data.GetElem(data.GetElem(b).id_analog, SData.SData.GetElemHint.byAnalogID).id);
            Assert.Equal(c, data.GetElem(c, SData.SData.GetElemHint.byExemplarID).id);
        }

        [Fact]
        public void ChildrenAreLinkedAndNumberedLocally()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int a = data.AddElem("A", "A", root);
            int b = data.AddElem("B", "B", root);
            int c = data.AddElem("C", "C", root);
            data.GetElem(a).metka = "N1";
            data.GetElem(b).metka = "N1";
            data.GetElem(c).metka = "KL";

            // The parent's sled points at its first child, and spsled/sppred chain the siblings in
            // the order they were added: a, b, c.
            Assert.Equal(a, data.GetElem(root).sled);
            Assert.Equal(new[] { b, a, c, b }, new[] { data.GetElem(a).spsled, data.GetElem(b).sppred, data.GetElem(b).spsled, data.GetElem(c).sppred });
            Assert.Equal(new List<int> { a, b, c }, data.GetElem(root).AchildID);
            // Local numbers count children from 1 in that order, so child 2 of root is b.
            Assert.Equal(b, data.GetElem(root, 2).id);
            Assert.Equal(new Dictionary<int, int> { { 1, a }, { 2, b }, { 3, c } }, data.GetDictLocalElemIDtoGlobalID(root));
            Assert.Equal(new Dictionary<int, string> { { a, "N1" }, { b, "N1" }, { c, "KL" } }, data.GetDictElemIDtoElemMetka(root));
            Assert.Equal(new Dictionary<int, string> { { 1, "N1" }, { 2, "N1" }, { 3, "KL" } }, data.GetDictLocalElemIDtoElemMetka(root));
            //повторная метка не попадает в словарь, но локальный номер занимает
            Assert.Equal(new Dictionary<string, int> { { "N1", 1 }, { "KL", 3 } }, data.GetDictElemMetkatoLocalElemID(root));
        }

        [Fact]
        public void ExemplarPropertiesAreOwnAndAnalogPropertiesShared()
        {
            SData.SData data = TestModel.New();
            int a = data.AddElem("Насос 1", "PUMP", 0);
            int b = data.AddElem("Насос 2", "PUMP", 0);
            i_Element elem = data.GetElem(a);
            elem.name = "Насос";
            elem.metka = "N1";
            elem.type = 'Т';
            elem.telo = '-';
            // kolAN is set through b but read back through a, so it is an analog property; name,
            // metka, type and telo set through a stay a's own.
            data.GetElem(b).kolAN = 2.5f;

            // Renaming the spec on one exemplar renames the analog: b shows the new spec, lookup
            // by it returns a, and the old spec finds nothing.
            elem.spec = "PUMP.2";

            i_Element same = data.GetElem(a);
            Assert.Equal(new object[] { "Насос", "N1", 'Т', '-', 2.5f }, new object[] { same.name, same.metka, same.type, same.telo, same.kolAN });
            // b was never given a metka, so it still holds the default text "metka".
            Assert.Equal("metka", data.GetElem(b).metka);
            Assert.Equal("PUMP.2", data.GetElem(b).spec);
            Assert.Equal(a, data.GetElem("PUMP.2").id);
            Assert.Null(data.GetElem("PUMP"));
        }

        [Fact]
        public void RenamingToAnExistingSpecIsRefused()
        {
            SData.SData data = TestModel.New();
            int a = data.AddElem("A", "A", 0);
            data.AddElem("B", "B", 0);
            List<string> said = new List<string>();
            data.eWantToSayMessage += said.Add;

            data.GetElem(a).spec = "B";

            Assert.Equal("A", data.GetElem(a).spec);
            Assert.Contains(said, m => m.Contains("Данный код уже существует"));
        }

        [Fact]
        public void DelElemOfASubtreeRenumbersTheRest()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int a = AddElemWithData(data, "A", root);
            AddElemWithData(data, "A1", a);
            int b = AddElemWithData(data, "B", root);
            int c = data.AddElem("C", "C", root);
            data.GetElem(b).addFor("fb");
            string before = Describe(data, b);

            // Deleting a also removes its child A1, so two ids go and every later id moves down by
            // two: B takes a's id and C moves from c to c - 2.
            data.DelElem(a);

            Assert.Equal(4, data.GetElemCount());
            Assert.Equal(4, data.GetElemAnalCount());
            Assert.Equal(before, Describe(data, a)); //B занял место A
            // The links are rewritten to the new ids: root's first child and C's previous sibling
            // are now a, and a's next sibling is c - 2.
            Assert.Equal(new[] { a, a, c - 2 }, new[] { data.GetElem(root).sled, data.GetElem(c - 2).sppred, data.GetElem(a).spsled });
            // The shrunk model must save and load to the same description, so the file holds the
            // renumbered state.
            Assert.Equal(TestModel.Describe(data), TestModel.Describe(TestModel.SaveAndLoad(data)));
        }

        [Fact]
        public void DeletingTheFirstExemplarMakesTheNextOneFirst()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int a = data.AddElem("Насос 1", "PUMP", root);
            data.AddPar(a, "Q", "3.5", 0, "", -1, false, true);
            data.AddElem("Насос 2", "PUMP", root);

            // Removing the first of two PUMP exemplars shifts the second into id a. It becomes the
            // exemplar found by spec and keeps the analog's Q, and the analog survives, so the
            // analog count stays 3.
            data.DelElem(a);

            Assert.Equal(a, data.GetElem("PUMP").id);
            Assert.Equal("Насос 2", data.GetElem("PUMP").name);
            Assert.Equal("Q", Assert.Single(data.GetPars(a)).name);
            Assert.Equal(3, data.GetElemAnalCount());
        }

        [Fact]
        public void DelElemJustMarkKeepsTheElementOutOfTheTree()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int a = data.AddElem("A", "A", root);
            int b = data.AddElem("B", "B", root);
            int c = data.AddElem("C", "C", root);

            // With true as the second argument the element is only marked: the count stays 5, b
            // keeps its id with deleted set and resh 0, and the sibling chain closes over it from
            // a to c.
            data.DelElem(b, true);

            Assert.Equal(5, data.GetElemCount());
            Assert.True(data.GetElem(b).deleted);
            Assert.Equal(0, data.GetElem(b).resh);
            Assert.Equal(new[] { c, a }, new[] { data.GetElem(a).spsled, data.GetElem(c).sppred });
        }

        [Fact]
        public void SetInReshAndSetOutReshCoverTheSubtree()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int a = data.AddElem("A", "A", root);
            int a1 = data.AddElem("A1", "A1", a);
            int b = data.AddElem("B", "B", root);

            // SetOutResh clears resh on a and its child a1 only; b, outside that subtree, keeps
            // resh equal to its own id.
            data.SetOutResh(a);
            Assert.Equal(new[] { 0, 0, b }, new[] { data.GetElem(a).resh, data.GetElem(a1).resh, data.GetElem(b).resh });

            data.SetInResh(a);
            Assert.Equal(new[] { a, a1 }, new[] { data.GetElem(a).resh, data.GetElem(a1).resh });
        }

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

            // Y moves into x's id and brings its two formulas, whose ids start again from 1 once
            // X's two are gone.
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
            // The model is tied to a through nomstm and gets one row, keyed by the metka N1 of a's
            // pump.
            data.GetElem(a).nomstm = smod;
            data.GetSMod(smod).SMod["N1"] = new List<string> { "P" };

            // After a is deleted, no element points at the model, and the model with its matrices
            // must still save and load to the same description.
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

        //элемент со своим параметром, контуром и МС
        static int AddElemWithData(SData.SData data, string spec, int parent)
        {
            int elem = data.AddElem(spec, spec, parent);
            data.GetElem(elem).addPar("P" + spec, "1", 0, "", -1, false, true);
            data.AddKontur(elem, spec, "", "G", true, false, false);
            // The MS runs from the parent to the new element and gets one point typed by the
            // spec's length, so Describe shows a point count of 1.
            data.GetElem(elem).addMS(parent, elem);
            data.GetMS(elem)[0].addPMS(spec.Length);
            return elem;
        }

        /// <summary>
        /// Joins an element's name with its parameters, formulas, konturs and MS (from&gt;to:point
        /// count), so one string shows whether all of that data followed the element to a new id.
        /// </summary>
        static string Describe(SData.SData data, int elem)
        {
            return string.Join(";", data.GetElem(elem).name,
                string.Join(",", data.GetPars(elem).ConvertAll(p => p.name + "=" + p.value)),
                string.Join(",", data.GetFormuls(elem).ConvertAll(f => f.formula)),
                string.Join(",", data.GetKonturs(elem).ConvertAll(k => k.metka + "/" + k.group_name)),
                string.Join(",", data.GetMS(elem).ConvertAll(ms => ms.id_from + ">" + ms.id_to + ":" + data.GetPMS(ms.id).Count)));
        }
    }
}
