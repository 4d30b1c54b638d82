using System.Collections.Generic;
using SData;
using Xunit;

namespace SDataTests
{
    public class SaveLoadTests
    {
        [Fact]
        public void ExampleModelLoadsBackEqual()
        {
            TestModel.New();
            SData.SData data = SDataExample.Program.BuildModel();

            SData.SData loaded = TestModel.SaveAndLoad(data);

            Assert.Equal(TestModel.Describe(data), TestModel.Describe(loaded));
            i_SMod smod = loaded.GetSMod(loaded.GetElem(1).nomstm);
            Assert.Equal(new List<int> { 2 }, smod.Atsep);
            Assert.Equal(new List<string> { "P" }, smod.SMod["N1"]);
        }
    }
}
