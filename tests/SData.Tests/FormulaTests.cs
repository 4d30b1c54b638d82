/*
 * Checks formula handling: an id is shared per analog and text, and a deleted formula stays gone
 * after a save-and-load round trip.
 */
using SData;
using Xunit;

namespace SDataTests
{
    public class FormulaTests
    {
        [Fact]
        public void AddForKeepsOneIdPerTextForTheAnalog()
        {
            SData.SData data = TestModel.New();
            int a = data.AddElem("Насос 1", "PUMP", 0);
            int b = data.AddElem("Насос 2", "PUMP", 0);

            int q = data.GetElem(a).addFor("Q = H * 2");
            int again = data.GetElem(b).addFor("Q = H * 2");
            int other = data.GetElem(a).addFor("H = 1");

            // The same text added through another exemplar of the analog gets the same id, and
            // both exemplars list the analog's formulas in the order they were added.
            Assert.Equal(q, again);
            Assert.NotEqual(q, other);
            Assert.Equal(new[] { "Q = H * 2", "H = 1" }, data.GetFormuls(b).ConvertAll(f => f.formula));
            Assert.Equal(new[] { q, other }, data.GetFormuls(a).ConvertAll(f => f.id));
        }

        [Fact]
        public void DeletedFormulaLeavesTheElementsList()
        {
            SData.SData data = TestModel.New();
            int elem = data.AddElem("A", "A", 0);
            int f1 = data.GetElem(elem).addFor("f1");
            data.GetElem(elem).addFor("f2");

            data.GetElem(elem).delFor(f1);

            Assert.Equal(new[] { "f2" }, data.GetFormuls(elem).ConvertAll(f => f.formula));
            // The removal also holds in the saved file.
            Assert.Equal(new[] { "f2" }, TestModel.SaveAndLoad(data).GetFormuls(elem).ConvertAll(f => f.formula));
        }
    }
}
