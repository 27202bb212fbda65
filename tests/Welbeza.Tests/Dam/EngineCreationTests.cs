using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>Part 002's engine classes are created for tenant Acme through the engine example, as a web-service host creates them.</summary>
    public class EngineCreationTests
    {
        private const string ASSEMBLY = "Welbeza.Services.Engines.DAMEngine";

        [Fact]
        public void EachEngineClassIsCreatedForAcme()
        {
            string[] arr_Classes = { "AssetRendition", "Cart", "Cataloger", "CommonFunctions", "ContentRevision", "DAMJob", "DAMProcess", "DAMSearch",
                "DigitalAsset", "FileWatcher", "RecycleBin", "SecurityPolicy", "Section", "UserDAMPesonalization", "Vault", "Collection" };
            using (InfraInstall obj_Install = new InfraInstall())
            {
                foreach (string str_Class in arr_Classes)
                {
                    string str_Out = obj_Install.Run(ASSEMBLY, str_Class);
                    Assert.Equal(ASSEMBLY + "." + str_Class, InfraInstall.Value(str_Out, "CREATED"));
                }
            }
        }
    }
}
