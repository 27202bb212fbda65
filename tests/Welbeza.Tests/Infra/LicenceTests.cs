/*
 * Runs the LicenseInfo class of the infrastructure engine through the example program, on a new
 * temporary install for each test. The first test checks that a licence query reports every
 * requested product as not licensed. The second checks that raising licence alerts returns null
 * and changes neither the entity store nor the system configuration file.
 */
using Xunit;

namespace Welbeza.Tests.Infra
{
    /// <summary>Licence information of part 008 against the licence stand-in, which always refuses.</summary>
    public class LicenceTests
    {
        [Fact]
        public void GetProductLicenseInfoReportsEveryProductNotLicensed()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Out = obj_Install.Run(InfraInstall.ASSEMBLY, "LicenseInfo", "GetProductLicenseInfo",
                    "<ProductLicenseRequest><ProductNumber>804</ProductNumber><ProductNumber>959</ProductNumber></ProductLicenseRequest>");
                Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
                Assert.Contains("<ProductName>MOMFDN</ProductName>", str_Out);
                Assert.Contains("<ProductName>MOMSDM</ProductName>", str_Out);
                // The request names two product numbers, so there are two product entries. Exactly
                // two Licensed=false elements and two ReturnCode 1 elements are therefore
                // expected. Each added product number would raise both counts by one.
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(str_Out, "<Licensed>false</Licensed>").Count);
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(str_Out, "<ReturnCode>1</ReturnCode>").Count);
            }
        }

        [Fact]
        public void RaiseLicenseRelatedAlertsRaisesNoneForARefusedLicence()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The system configuration is read before the call so the test can show afterwards
                // that the call left it unchanged, text for text.
                string str_Before = System.IO.File.ReadAllText(obj_Install.InstallDir + "Configuration/XML/Welbeza.xml");
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Run(InfraInstall.ASSEMBLY, "LicenseInfo", "RaiseLicenseRelatedAlerts"), "RETURN"));
                Assert.DoesNotContain("<NOTIFICATION>", obj_Install.Store);
                Assert.Equal(str_Before, System.IO.File.ReadAllText(obj_Install.InstallDir + "Configuration/XML/Welbeza.xml"));
            }
        }
    }
}
