using SData;
using Xunit;

namespace SDataTests
{
    public class FormulaTests
    {
        [Fact]
        public void DeletedFormulaLeavesTheElementsList()
        {
            SData.SData data = TestModel.New();
            int elem = data.AddElem("A", "A", 0);
            int f1 = data.GetElem(elem).addFor("f1");
            data.GetElem(elem).addFor("f2");

            data.GetElem(elem).delFor(f1);

            Assert.Equal(new[] { "f2" }, data.GetFormuls(elem).ConvertAll(f => f.formula));
            Assert.Equal(new[] { "f2" }, TestModel.SaveAndLoad(data).GetFormuls(elem).ConvertAll(f => f.formula));
        }
    }
}
