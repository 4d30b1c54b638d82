/*
 * Round-trip tests for SData's .spb files. Most tests build a model under ru-RU culture through
 * TestModel, save it with SaveToSPB and read it back with LoadFromSPB, then compare the two models
 * or inspect the raw segments through vsegmCS. Raw access opens the file with baz_wklbz and reads
 * byte ranges by segment name. Writes made that way are closed with baz_wykbz before SData opens
 * the file again. Other tests check progress and finish events, the stat text listings, the
 * save-preparation lists and the drag helper.
 */
using System.Collections.Generic;
using SData;
using SData.Utilities;
using Xunit;

namespace SDataTests
{
    public class SaveLoadTests
    {
        [Fact]
        public void ModelLoadsBackEqual()
        {
            TestModel.New(); //культура ru-RU
            SData.SData data = SDataExample.Program.BuildModel(); //система 1, насосы 2 и 3 (PUMP.10), клапан 4
            i_Element pump = data.GetElem(2);
            // The edits after BuildModel give the saved tables non-default content: a changed
            // count and type, a parameter linked to Q, a kontur, an MS link and a second SMod.
            pump.kolAN = 2;
            pump.type = 'Н';
            // The value uses a comma as the decimal separator, which matches the ru-RU culture set
            // by TestModel.New.
            data.AddPar(2, "Qmax", "9,75", 0, "", pump.AparameterID["Q"], true, true);
            data.GetElem(4).addKontur("KL", "Положение", "Механика", false, true, true);
            data.GetElem(4).addMS(4, 1);
            data.GetSMod(data.GetElem(1).nomstm).Apara.Add(3);
            data.GetElem(4).nomstm = data.CreateSMod();
            data.GetSMod(data.GetElem(4).nomstm).tpsmod = "VLV";
            // Element 3 is deleted after its number was added to Apara, yet the asserts below
            // still expect Apara to read back as 3.
            data.DelElem(3, true);

            SData.SData loaded = TestModel.SaveAndLoad(data);

            // Describe prints the tree, parameters, formulas, konturs and MS links. The asserts
            // after it cover the smod lists and group names, which Describe does not print.
            Assert.Equal(TestModel.Describe(data), TestModel.Describe(loaded));
            Assert.Equal(data.GetGrKonNames(), loaded.GetGrKonNames());
            i_SMod smod = loaded.GetSMod(loaded.GetElem(1).nomstm);
            Assert.Equal(new List<int> { 2 }, smod.Atsep);
            Assert.Equal(new List<int> { 3 }, smod.Apara);
            Assert.Equal(new List<string> { "P" }, smod.SMod["N1"]);
            Assert.Equal("VLV", loaded.GetSMod(loaded.GetElem(4).nomstm).tpsmod);
        }

        [Fact]
        public void SaveAndLoadReportProgressAndFinish()
        {
            SData.SData data = TestModel.New();
            data.AddElem("A", "A", 0);
            List<string> events = new List<string>();
            // Each handler appends text in firing order, so a single string comparison checks both
            // the values and their sequence.
            data.eWantToSetProgress += percent => events.Add(percent.ToString());
            data.eSaved += () => events.Add("saved");
            data.eLoaded += loaded => events.Add("loaded " + (loaded == data));
            string file = TestModel.TempFile();

            data.SaveToSPB(file);
            data.LoadFromSPB(file);
            // With false as the second argument the load still reports progress but adds no loaded
            // entry. Only the first load raises eLoaded, and it passes back the same object, hence
            // True.
            data.LoadFromSPB(file, false);
            System.IO.File.Delete(file);

            string steps = "10 30 50 60 80 90 100";
            // Traced: save gives seven steps then saved, the first load gives seven steps then
            // loaded True, and the second load gives only the seven steps.
            Assert.Equal(steps + " saved " + steps + " loaded True " + steps, string.Join(" ", events));
            Assert.Equal(file, data.GetFullFileName());
            Assert.Equal(System.IO.Path.GetFileName(file), data.GetFileName());
            Assert.Equal("A", data.GetElem(1).name);
        }

        [Fact]
        public void NamesAreStoredByLengthAndOneBasedAddress()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("Ай", "R", 0);
            data.AddElem("", "E", root);
            data.AddElem("Бок", "B", root);
            string file = TestModel.TempFile();
            data.SaveToSPB(file);

            vsegmCS.TSegmBase baza = null;
            // Opening the saved file through vsegmCS reads STNAM and NAME exactly as written,
            // without going through SData.
            vsegmCS.VBaz.baz_wklbz(ref baza, 4, file);
            // STNAM is read as 8 bytes per counted entry and split into ints, one length and
            // address pair per name.
            List<int> stnam = s_utils.getIntFromBinary(baza.Read("STNAM", 1, 8 * baza.GetCount("STNAM")));
            byte[] name = baza.Read("NAME", 1, baza.GetCount("NAME"));
            SData.SData loaded = TestModel.New();
            loaded.LoadFromSPB(file);
            System.IO.File.Delete(file);

            // Traced: Ай has length 2 at address 1; the empty name has length 0 at address 3; Бок
            // has length 3, also at address 3, because the empty name takes no bytes of NAME.
            Assert.Equal(new List<int> { 2, 1, 0, 3, 3, 3 }, stnam);
            // NAME holds the names back to back in code page 1251, with no separators.
            Assert.Equal("АйБок", System.Text.Encoding.GetEncoding(1251).GetString(name));
            Assert.Equal(new[] { "Ай", "", "Бок" }, new[] { loaded.GetElem(1).name, loaded.GetElem(2).name, loaded.GetElem(3).name });
        }

        [Fact]
        public void StatListsElementsAndParameters()
        {
            SData.SData data = TestModel.New();
            int a = data.AddElem("Насос", "PUMP", 0);
            data.AddPar(a, "Q", "3.5", 0, "подача", -1, false, true);

            // The listings are tab-separated, so the tabs around each expected field keep it from
            // matching inside other text.
            Assert.Contains("\tPUMP", data.statGetElem());
            Assert.Contains("\tНасос\t", data.statGetElem());
            Assert.Contains("Q\t0\tFalse\tподача", data.statGetPar());
            // The value was passed as 3.5, but the listing is expected to show 3,5, the ru-RU
            // form.
            Assert.Contains("3,5", data.statGetPar());
        }

        [Fact]
        public void SavePrepareListsLiveExemplarsInTreeOrder()
        {
            SData.SData data = TestModel.New();
            int root = data.AddElem("R", "R", 0);
            int a = data.AddElem("A", "PUMP", root);
            int b = data.AddElem("B", "PUMP", root);
            int a1 = data.AddElem("A1", "VALVE", a);
            // B is marked deleted and must drop out of the lists, while A1 follows directly after
            // its parent A.
            data.GetElem(b).deleted = true;

            s_SPBsavePrepare prepare = new s_SPBsavePrepare(data);

            Assert.Equal(new List<int> { 0, root, a, a1 }, prepare.elem_exemplar_list);
            // The analog list holds 0 to 3, one position for each entry of the exemplar list.
            Assert.Equal(new List<int> { 0, 1, 2, 3 }, prepare.elem_analog_list);
        }

        [Fact]
        public void DragObjectHandsBackItsElementAndReportsTheEnd()
        {
            SData.SData data = TestModel.New();
            i_Element elem = data.GetElem(data.AddElem("A", "A", 0));
            s_drag_object drag = new s_drag_object(elem, data);
            bool finished = false;
            drag.eDragFinished += () => finished = true;

            // eDragFinished is raised before FinishDragEvent returns, so the flag is already set
            // when the assert runs.
            drag.FinishDragEvent();

            Assert.Same(elem, drag.GetDragedElem());
            Assert.Same(data, drag.GetParnetObject());
            Assert.True(finished);
        }

        [Fact]
        public void CyrillicTeloLoadsBack()
        {
            SData.SData data = TestModel.New();
            int elem = data.AddElem("A", "A", 0);
            // A Cyrillic telo must come back as the same character, not as a code-page substitute.
            data.GetElem(elem).telo = 'Ж';

            Assert.Equal('Ж', TestModel.SaveAndLoad(data).GetElem(elem).telo);
        }

        [Fact]
        public void FileNameWithoutDirectoryIsKept()
        {
            SData.SData data = TestModel.New();
            data.AddElem("A", "A", 0);
            // Only the file name is kept, so the file is written in the current working directory
            // rather than the temp folder.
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
            // An empty model is saved first to create a valid file. TABL and stnTBL are then
            // written into it by hand.
            TestModel.New().SaveToSPB(file);
            byte[] tabl = { 1, 2, 3 };
            byte[] stnTBL = { 1, 0, 0, 0, 9, 0, 0, 0 };
            vsegmCS.TSegmBase baza = null;
            vsegmCS.VBaz.baz_wklbz(ref baza, 4, file);
            vsegmCS.VBaz.bbb_zapbzb(baza, "TABL", 1, tabl.Length, tabl);
            vsegmCS.VBaz.bbb_zapbzb(baza, "stnTBL", 1, stnTBL.Length, stnTBL);
            // The base is closed so that LoadFromSPB can open the file with the tables in place.
            vsegmCS.VBaz.baz_wykbz(baza);
            SData.SData data = TestModel.New();
            data.LoadFromSPB(file);

            // Saving twice checks that the tables carry over from a loaded model and again from a
            // file the model wrote itself.
            data.SaveToSPB(file);
            data.SaveToSPB(file);

            vsegmCS.VBaz.baz_wklbz(ref baza, 4, file);
            Assert.Equal(tabl, baza.Read("TABL", 1, baza.GetCount("TABL")));
            // As with STNAM, the byte length of stnTBL is its count times 8.
            Assert.Equal(stnTBL, baza.Read("stnTBL", 1, 8 * baza.GetCount("stnTBL")));
            System.IO.File.Delete(file);
        }
    }
}
