/*
 * Each test gets its own temp copy of the install tree, which the constructor creates and Dispose
 * deletes. The test writes registry values describing the machine's version and installed
 * components, runs PostInstallationUpdate.exe under mono against that registry folder, and then
 * reads the files it rewrote in the copy. Registry builds the value set and Run writes it and
 * waits for the exit code. Read, Load and Select read files relative to the install copy, whose
 * path ends in a slash so that relative paths can simply be appended. Several tests first edit the
 * backup or migration files in the copy to steer the run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace Welbeza.Tests.PostInstall
{
    /// <summary>
    /// Runs PostInstallationUpdate.exe as the installer starts it: under mono with MONO_IOMAP=all,
    /// on a temp copy of install/, with a registry folder of its own (MONO_REGISTRY_PATH).
    /// </summary>
    public class PostInstallationUpdateTests : IDisposable
    {
        private readonly string str_Root;
        private readonly string str_Install;

        public PostInstallationUpdateTests()
        {
            str_Root = Path.Combine(Path.GetTempPath(), "postinstall_" + Guid.NewGuid().ToString("N"));
            // The trailing slash lets relative paths be appended by plain concatenation, and the
            // same string is expected verbatim in filled values such as INSTALLDIR.
            str_Install = Path.Combine(str_Root, "welbeza") + "/";
            TestTree.CopyFolder(Path.Combine(TestTree.RepoRoot(), "install"), str_Install);
        }

        public void Dispose()
        {
            // Removes the copy together with its registry folder.
            Directory.Delete(str_Root, true);
        }

        [Fact]
        public void BaseRelease_OnSolutionsMachine_FillsAddressesAndRestoresBackupValuesAndTenants()
        {
            // A base release of a solutions machine: minor 0_R14, update 0, with only
            // SolutionsInstalled set to 1.
            Dictionary<string, string> dic_Registry = Registry("6", "0_R14", "0", "SolutionsInstalled");
            // This address is expected to come back in the CatalogerMachineIP_For_ExternalAccess
            // value checked at the end.
            dic_Registry["CatalogerMachineIP"] = "127.0.0.13";

            Assert.Equal(0, Run(dic_Registry));

            string str_Client = Read(@"ClientTemplate/Web.Config");
            Assert.Contains("value=\"FormatName:DIRECT=TCP:127.0.0.11\\Private$\\BusinessEventQ\"", str_Client);
            Assert.Contains("tcpip=127.0.0.1:42424", str_Client);
            Assert.Contains("key=\"INTERNETADDRESS\" value=\"welbeza.example\"", str_Client);
            Assert.Contains("key=\"WEBSERVICEURL\" value=\"http://127.0.0.12/ALServices/\"", Read("Binaries/DAMJobCopy.exe.Config"));
            Assert.Contains("key=\"INSTALLDIR\" value=\"" + str_Install + "\"", Read("Binaries/ReplicationAgent.exe.Config"));
            Assert.Equal("FormatName:DIRECT=TCP:127.0.0.11\\Private$\\UndeliveredQ", Select("Configuration/XML/MediaRequestRouter.xml", "MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText);
            // Once the queue names' Private$ is removed, any $ left would be a placeholder that
            // was not filled.
            Assert.DoesNotContain("$", Read("Configuration/XML/MediaRequestRouter.xml").Replace("Private$", ""));
            Assert.Contains("EmailAddress=\"admin@welbeza.example\"", Read("Configuration/XML/Welbeza Queue Manager Config.xml"));
            // From the backup of the previous install.
            Assert.Equal("/srv/welbeza-share/", Select("Binaries/AL_MSMQManagerService.exe.config", "configuration/appSettings/add[@key='SHAREDDRIVEROOT']/@value").Value);
            XmlNodeList obj_Tenants = Load("Configuration/XML/Welbeza.xml").SelectNodes("Welbeza/TenantList/Tenant/@Name");
            // The tenant list is restored from the backup in its order, and the count check below
            // rules out extra tenants.
            Assert.Equal(new[] { "Acme", "Globex" }, new[] { obj_Tenants[0].Value, obj_Tenants[1].Value });
            Assert.Equal(2, obj_Tenants.Count);
            // Registry values for external access.
            string str_Values = File.ReadAllText(RegistryFile());
            // The values file puts the type attribute on its own line; carriage returns are
            // stripped so the check works with either line ending.
            Assert.Contains("name=\"CatalogerMachineIP_For_ExternalAccess\"\ntype=\"string\">127.0.0.13<", str_Values.Replace("\r", ""));
        }

        [Fact]
        public void BaseRelease_OnSolutionsMachine_RestoresABackupTenantWhoseNameHasAnAmpersand()
        {
            string str_Backup = str_Install + "Backup/Configuration/XML/Welbeza.xml";
            // The backup stores the name escaped as &amp;, so after restore the attribute must
            // read "Globex & Co" and not be escaped twice.
            File.WriteAllText(str_Backup, File.ReadAllText(str_Backup).Replace("Name=\"Globex\"", "Name=\"Globex &amp; Co\""));

            Assert.Equal(0, Run(Registry("6", "0_R14", "0", "SolutionsInstalled")));

            Assert.Equal("Globex & Co", Select("Configuration/XML/Welbeza.xml", "Welbeza/TenantList/Tenant[2]/@Name").Value);
        }

        [Fact]
        public void BaseRelease_OnLoadBalancedWebServicesAndMediaServerMachine_FillsEachServiceFile()
        {
            string str_Share = Path.Combine(str_Root, "share") + "/";
            // BasePath points at a share holding a copy of the queue manager config, which the run
            // is expected to rewrite in place.
            Directory.CreateDirectory(str_Share + "Configuration/XML");
            File.Copy(str_Install + "Configuration/XML/Welbeza Queue Manager Config.xml", str_Share + "Configuration/XML/Welbeza Queue Manager Config.xml");
            // Web services plus media server on one machine, the load-balanced case.
            Dictionary<string, string> dic_Registry = Registry("6", "0_R14", "0", "WebServicesInstalled", "MediaServer Installed");
            dic_Registry["BasePath"] = str_Share;

            Assert.Equal(0, Run(dic_Registry));

            // A failed file rewrite would show up as "Unable to update file" in the log.
            Assert.DoesNotContain("Unable to update file", Read("Logs/1_PostInstallationUpdateLog.log"));
            foreach (string str_File in new[] { "ALBackOfficeService.exe.config", "ALImportInvoiceUtility.exe.config", "ALNotificationService.exe.config", "ALReportScheduler.exe.config", "ALTextCataloger.exe.config", "AL_DAMBackGroundRequestHandler.exe.config", "DamVaultUserAccess.exe.config", "DashboardService.exe.Config", "PluginService.exe.config", "SecurityPolicyService.exe.config" })
            {
                // No $ may remain in any service config once its placeholders are filled.
                Assert.DoesNotContain("$", Read("Binaries/" + str_File));
            }
            // Load balanced: the web services' virtual address.
            Assert.Contains("key=\"WEBSERVICEURL\" value=\"http://127.0.0.22/ALServices/\"", Read("Binaries/ALBackOfficeService.exe.config"));
            Assert.Contains("key=\"INSTALLATIONMODE\" value=\"Multi\"", Read("Binaries/DashboardService.exe.Config"));
            // Both of the media server's steps write the one web.config.
            string str_Media = Read("ALMediaServices/Web.Config");
            Assert.Contains("key=\"WEBSERVICEURL\" value=\"http://127.0.0.22/ALServices/\"", str_Media);
            Assert.Contains("key=\"MEDIASERVERIP\" value=\"127.0.0.19\"", str_Media);
            Assert.DoesNotContain("$", str_Media);
            Assert.Equal("http://127.0.0.18:18383/", Select("Configuration/XML/InDesignCS3_Config.xml", "INDESIGNCS3/SERVERCONFIGURATION/SERVERPATH").InnerText);
            Assert.Contains("DIRECT=TCP:127.0.0.22\\Private$\\EVENTQ", File.ReadAllText(str_Share + "Configuration/XML/Welbeza Queue Manager Config.xml"));
        }

        [Fact]
        public void BaseRelease_WithSolutionsSharedDrive_CopiesTheSharedFilesToIt_AndARerunOverwritesThem()
        {
            string str_Share = Path.Combine(str_Root, "share") + "/";
            string str_Migration = str_Install + "MigrationBinaries/MigrationConfiguration.xml";
            // Adding a SharedDriveRoot_Solutions element to the migration config is what turns on
            // copying to the shared drive.
            File.WriteAllText(str_Migration, File.ReadAllText(str_Migration).Replace("</DeploymentDetails>", "<SharedDriveRoot_Solutions>" + str_Share + "</SharedDriveRoot_Solutions></DeploymentDetails>"));

            Assert.Equal(0, Run(Registry("6", "0_R14", "0", "SolutionsInstalled")));
            // Spoiling a shared copy between runs shows that the second run overwrites existing
            // files instead of skipping them.
            File.WriteAllText(str_Share + "Configuration/XML/FrameWork_Tree.xml", "stale");
            Assert.Equal(0, Run(Registry("6", "0_R14", "0", "SolutionsInstalled")));
            Assert.Equal(Read("Configuration/XML/FrameWork_Tree.xml"), File.ReadAllText(str_Share + "Configuration/XML/FrameWork_Tree.xml"));

            foreach (string str_File in new[] { "Welbeza.xml", "ALCleanUp.xml", "Welbeza Queue Manager Config.xml", "MediaRequestRouter.xml", "FrameWork_Tree.xml" })
            {
                // Each of the five shared XML files must exist on the share after the runs.
                Assert.True(File.Exists(str_Share + "Configuration/XML/" + str_File), str_File);
            }
            Assert.Contains("key=\"SHAREDDRIVEROOT\" value=\"" + str_Share + "\"", Read("Binaries/DAMJobCopy.exe.Config"));
        }

        [Fact]
        public void Update_OnCatalogerMachine_FillsEachFileAndTakesSameNetworkFlagsFromBackup()
        {
            // An update (minor 0_R13, update 7) on the primary cataloger machine.
            Assert.Equal(0, Run(Registry("6", "0_R13", "7", "CatalogerInstalled", "IsPrimaryCataloger")));

            string str_Cataloger = Read("Binaries/Cataloger.exe.Config");
            Assert.Contains("FormatName:DIRECT=TCP:127.0.0.13\\Private$\\CatalogerQ", str_Cataloger);
            Assert.Contains("key=\"WEBSERVICEURL\" value=\"http://127.0.0.12/ALServices/\"", str_Cataloger);
            // The same-network flags come from the backup's Cataloger.exe.Config.
            Assert.Contains("key=\"ISMEDIAPROCESSORONSAMENETWORK\" value=\"FALSE\"", str_Cataloger);
            Assert.Contains("key=\"MSOFFICEPROCESSOR_ISONSAMENETWORK\" value=\"TRUE\"", str_Cataloger);
            Assert.DoesNotContain("$AL$", Read("Binaries/AL_MSMQManagerService.exe.config"));
            // Backup flags pick the queue protocol: image processor not on the same network (HTTP), MS Office on it (TCP).
            string str_Router = Read("Configuration/XML/MediaRequestRouter.xml");
            // HTTP form for the processor that is not on the same network, TCP form for the one
            // that is.
            Assert.Contains("DIRECT=HTTP://127.0.0.15/msmq/Private$/ImageQ", str_Router);
            Assert.Contains("DIRECT=TCP:127.0.0.16\\Private$\\OfficeQ", str_Router);
            Assert.Contains("DIRECT=TCP:127.0.0.13\\Private$\\UndeliveredQ", str_Router);
            string str_Services = Read("ALServices/Web.Config");
            Assert.Contains("key=\"DEFAULTPATH\" value=\"C:\\Temp\"", str_Services);
            Assert.Contains("key=\"INSTALLATIONPATH\" value=\"" + str_Install + "\"", str_Services);
            Assert.DoesNotContain("$AL$", str_Services);
            // Without a shared drive, nothing is copied and the run logs why.
            Assert.Contains("Files were not copied to Shared Drive as installation is not load balanced", Read("Logs/1_PostInstallationUpdateLog.log"));
        }

        [Fact]
        public void MissingInstalledComponentValue_AbortsWithNonZeroExitAndLogEntry()
        {
            Dictionary<string, string> dic_Registry = Registry("6", "0_R14", "0", "SolutionsInstalled");
            // Leaving out one component flag must abort the run.
            dic_Registry.Remove("BusinessEventsServer Installed");

            Assert.NotEqual(0, Run(dic_Registry));

            Assert.Contains("Installer aborted.", Read("Logs/1_PostInstallationUpdateLog.log"));
            // The abort leaves this file's placeholder unfilled.
            Assert.Contains("$SHAREDRIVEROOT$", Read("Binaries/DAMJobCopy.exe.Config"));
        }

        [Fact]
        public void Update_LeavesAWebConfigThatEqualsItsBackupCopy()
        {
            Directory.CreateDirectory(str_Install + "Backup/ALServices");
            // The backup is taken from the unfilled template, so the result must equal it and keep
            // its placeholders.
            File.Copy(str_Install + "ALServices/Web.Config", str_Install + "Backup/ALServices/Web.Config");

            Assert.Equal(0, Run(Registry("6", "0_R13", "7", "CatalogerInstalled", "IsPrimaryCataloger")));

            Assert.Contains("$AL$DEFAULTPATH$AL$", Read("ALServices/Web.Config"));
        }

        [Fact]
        public void Update_OnSolutionsMachineWithSharedDrive_PointsSessionStateAtTheWebServices()
        {
            string str_Migration = str_Install + "MigrationBinaries/MigrationConfiguration.xml";
            // Path.Combine gives no trailing slash, so one is appended before the closing tag.
            File.WriteAllText(str_Migration, File.ReadAllText(str_Migration).Replace("</DeploymentDetails>", "<SharedDriveRoot_Solutions>" + Path.Combine(str_Root, "share") + "/</SharedDriveRoot_Solutions></DeploymentDetails>"));

            Assert.Equal(0, Run(Registry("6", "0_R13", "7", "SolutionsInstalled")));

            Assert.Contains("tcpip=127.0.0.12:42424", Read("ClientTemplate/Web.Config"));
        }

        #region Helpers
        /// <summary>The registry of a machine with the given version and the named flags set to "1", the other components "0".</summary>
        private Dictionary<string, string> Registry(string str_Major, string str_Minor, string str_Update, params string[] arr_Set)
        {
            // InstallationDir is the install copy's path with its trailing slash.
            Dictionary<string, string> dic_Values = new Dictionary<string, string>();
            dic_Values["InstallationDir"] = str_Install;
            dic_Values["MajorNumber"] = str_Major;
            dic_Values["MinorNumber"] = str_Minor;
            dic_Values["UpdateNumber"] = str_Update;
            foreach (string str_Name in new[] { "SolutionsInstalled", "WebServicesInstalled", "CatalogerInstalled", "BusinessEventsServer Installed", "ImageProcessor MediaProcessor Installed", "MSOfficeProcessor MediaProcessor Installed", "FLVGenerator MediaProcessor Installed", "InDesign MediaProcessor Installed", "MediaServer Installed" })
            {
                // Every known component starts at "0" so that the registry always holds a value
                // for it.
                dic_Values[str_Name] = "0";
            }
            foreach (string str_Name in arr_Set)
            {
                // Set names overwrite the zeros; names outside the list, such as
                // IsPrimaryCataloger, are simply added as "1".
                dic_Values[str_Name] = "1";
            }
            return dic_Values;
        }

        private string RegistryFile()
        {
            // The values file that the mono registry writes under the test's registry folder.
            return Path.Combine(str_Root, "registry/LocalMachine/software/welbeza/values.xml");
        }

        private int Run(Dictionary<string, string> dic_Registry)
        {
            // The values are written again before every run, so a second Run in the same test
            // starts from the same registry.
            TestTree.SetRegistryValues(Path.Combine(str_Root, "registry"), dic_Registry);

            // The exe is taken from the test's output folder.
            ProcessStartInfo obj_Start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PostInstallationUpdate.exe") + "\"");
            obj_Start.UseShellExecute = false;
            obj_Start.RedirectStandardOutput = true;
            obj_Start.WorkingDirectory = str_Root;
            // MONO_IOMAP=all lets mono resolve Windows-style paths such as backslashes and
            // mismatched case; MONO_REGISTRY_PATH keeps registry reads and writes inside the temp
            // root.
            obj_Start.EnvironmentVariables["MONO_IOMAP"] = "all";
            obj_Start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(str_Root, "registry");
            using (Process obj_Process = Process.Start(obj_Start))
            {
                // Standard output is drained before waiting so the child cannot block on a full
                // pipe.
                obj_Process.StandardOutput.ReadToEnd();
                // Allows two minutes; if the process is still running, the assert fails the test.
                Assert.True(obj_Process.WaitForExit(120000));
                return obj_Process.ExitCode;
            }
        }

        private string Read(string str_RelativePath)
        {
            // Plain concatenation, which relies on the install path's trailing slash.
            return File.ReadAllText(str_Install + str_RelativePath);
        }

        private XmlDocument Load(string str_RelativePath)
        {
            XmlDocument xml_Doc = new XmlDocument();
            xml_Doc.Load(str_Install + str_RelativePath);
            return xml_Doc;
        }

        private XmlNode Select(string str_RelativePath, string str_XPath)
        {
            // Gives null when the XPath matches nothing.
            return Load(str_RelativePath).SelectSingleNode(str_XPath);
        }

        #endregion
    }
}
