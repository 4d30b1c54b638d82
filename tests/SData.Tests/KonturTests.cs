/*
 * Checks that konturs keep every field, can be copied to another element, and join named groups
 * that are shared across elements.
 */
using System.Collections.Generic;
using SData;
using Xunit;

namespace SDataTests
{
    public class KonturTests
    {
        [Fact]
        public void KontursJoinGroupsByName()
        {
            SData.SData data = TestModel.New();
            int a = data.AddElem("A", "A", 0);
            int b = data.AddElem("B", "B", 0);

            data.AddKontur(a, "K1", "Давление", "Гидравлика", true, false, true);
            data.GetElem(a).addKontur("K2", "Ток", "Электрика", false, true, false);
            // Passing an existing kontur to AddKontur gives b the same kontur, with all its fields
            // and the same group id.
            data.AddKontur(b, data.GetKonturs(a)[0]);

            List<i_Kontur> konturs = data.GetKonturs(a);
            Assert.Equal(new[] { "K1/Давление/Гидравлика/True/False/True", "K2/Ток/Электрика/False/True/False" }, konturs.ConvertAll(Text));
            Assert.Equal(new[] { "K1/Давление/Гидравлика/True/False/True" }, data.GetKonturs(b).ConvertAll(Text));
            // Group names list each group once, after an empty first name.
            Assert.Equal(new List<string> { "", "Гидравлика", "Электрика" }, data.GetGrKonNames());
            Assert.Equal(konturs[0].group_id, data.GetKonturs(b)[0].group_id);
        }

        static string Text(i_Kontur k)
        {
            return string.Join("/", k.metka, k.name, k.group_name, k.value_kontur, k.value_savkon, k.value_svkntr);
        }
    }
}
