/*
 * Tests configuration reads and small engine helpers. Each test starts a fresh InfraInstall with
 * the single tenant Acme, calls one method through Iec or Run, and reads one named output value
 * with InfraInstall.Value.
 */
using System.IO;
using Xunit;

namespace Welbeza.Tests.Infra
{
    /// <summary>Configuration reads, the OM cache stamp and the small helpers of part 008.</summary>
    public class ConfigurationTests
    {
        [Fact]
        public void GetAllTenantsReadsTheTenantList()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The tenant list holds just Acme.
                Assert.Equal("<TenantList><Tenant Name=\"Acme\" /></TenantList>", InfraInstall.Value(obj_Install.Iec("GetAllTenants", ""), "TenantListXml"));
            }
        }

        [Fact]
        public void GetTenantXmlReadsTheTenantConfiguration()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Assert.Contains("<FILESYSTEM><MOUNTPOINT>FileStore</MOUNTPOINT>", InfraInstall.Value(obj_Install.Iec("GetTenantXml", "Acme", ""), "TenantXml"));
            }
        }

        [Fact]
        public void GetAllProtectedFoldersListsTheMountPointsAndVaults()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The comparison is exact text: one MOUNTPOINT for each of FileStore, XmlStore and
                // Vaults/Main in that order. Type uses single quotes and Path uses double quotes.
                Assert.Equal("<TENANTCOLLECTION><TENANT Name=\"Acme\"><MOUNTPOINT Type='FILEMOUNTPOINT' Path=\"FileStore\" /><MOUNTPOINT Type='XMLMOUNTPOINT' Path=\"XmlStore\" />"
                    + "<MOUNTPOINT Type='VAULTMOUNTPOINT' Path=\"Vaults/Main\" /></TENANT></TENANTCOLLECTION>", InfraInstall.Value(obj_Install.Iec("GetAllProtectedFolders"), "OutPutXml"));
            }
        }

        [Fact]
        public void InvalidateOMCacheStampsOnlyTheCacheFilesThatExist()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Only the empty SCHEMA cache file is made. Invalidation must write content into
                // it and must not create the missing ENTITYTYPE file.
                Directory.CreateDirectory(obj_Install.InstallDir + "OMCACHE");
                File.WriteAllText(obj_Install.InstallDir + "OMCACHE/ACME_ALOM_SCHEMA.txt", "");
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("InvalidateOMCache"), "RETURN"));
                Assert.NotEqual("", File.ReadAllText(obj_Install.InstallDir + "OMCACHE/ACME_ALOM_SCHEMA.txt"));
                Assert.False(File.Exists(obj_Install.InstallDir + "OMCACHE/ACME_ALOM_ENTITYTYPE.txt"));
            }
        }

        [Fact]
        public void GetWebServiceTimeoutDefaultsToAnHour()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // 3600000 milliseconds is 60 × 60 × 1000, one hour.
                Assert.Equal("3600000", InfraInstall.Value(obj_Install.Iec("GetWebServiceTimeout"), "RETURN"));
            }
        }

        [Fact]
        public void IsUserAdminHoldsForUser102Only()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Calls InfrastructureEngine.IsUserAdmin directly with a user id: 102 gives True
                // and 200 gives False.
                Assert.Equal("True", InfraInstall.Value(obj_Install.Run(InfraInstall.ASSEMBLY, "InfrastructureEngine", "IsUserAdmin", "102"), "RETURN"));
                Assert.Equal("False", InfraInstall.Value(obj_Install.Run(InfraInstall.ASSEMBLY, "InfrastructureEngine", "IsUserAdmin", "200"), "RETURN"));
            }
        }

        [Fact]
        public void GetErrorMessageGivesTheFirstMessageOrTheInputWithoutOne()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Returns the first MESSAGE of an ERRORCOLLECTION. Input without one, such as
                // "<OTHER />", comes back unchanged.
                Assert.Equal("Boom", InfraInstall.Value(obj_Install.Iec("GetErrorMessage", "<ERRORCOLLECTION><ERROR><ERRORCODE>X</ERRORCODE><MESSAGE>Boom</MESSAGE></ERROR></ERRORCOLLECTION>"), "RETURN"));
                Assert.Equal("<OTHER />", InfraInstall.Value(obj_Install.Iec("GetErrorMessage", "<OTHER />"), "RETURN"));
            }
        }
    }
}
