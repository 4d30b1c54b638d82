/*
 * Checks an MS link and its points: the link's ids, adding points with and without values, and
 * deleting a point by position.
 */
using SData;
using Xunit;

namespace SDataTests
{
    public class MSTests
    {
        [Fact]
        public void MSKeepsItsPoints()
        {
            SData.SData data = TestModel.New();
            int a = data.AddElem("A", "A", 0);
            int b = data.AddElem("B", "B", 0);

            int id = data.GetElem(a).addMS(a, b);
            i_MS ms = Assert.Single(data.GetMS(a));
            ms.addPMS(1);
            ms.addPMS(2, 5, 0.5f);

            Assert.Equal(new[] { id, a, b }, new[] { ms.id, ms.id_from, ms.id_to });
            // addPMS with only a type fills wwpms -1 and value 1234.567. The expected text uses a
            // decimal comma, so it depends on the current culture.
            Assert.Equal(new[] { "1|-1|1234,567", "2|5|0,5" }, data.GetPMS(id).ConvertAll(p => p.type + "|" + p.wwpms + "|" + p.value));

            ms.deletePMS(0);

            Assert.Equal(2, Assert.Single(data.GetPMS(id)).type);
            Assert.Empty(data.GetMS(b));
            Assert.Empty(data.GetPMS(0));
        }
    }
}
