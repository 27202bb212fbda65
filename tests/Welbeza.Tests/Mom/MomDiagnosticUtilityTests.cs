/*
 * Runs the MOM diagnostic report generator and processor as whole programs on a MomInstall. The
 * MomInstall supplies the install tree, the ALFS_FILE rows, the folders, and the settings and log
 * files read back. Seed lays out one case of each kind in the app and media stores. The generator
 * tests check which report section and count each file lands in, and which missing sizes are
 * written back. The processor tests run the generator first, since the processor works from the
 * report parts listed in the settings. A tenant without a connection string, or one whose listed
 * report part is gone, is skipped and logged.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Welbeza.Tests.Mom
{
    /// <summary>
    /// The MOM diagnostic report generator (006) and processor (005), each run as it is started:
    /// the exe under mono on a temp install tree, with the SQL Server stand-in on a free port.
    /// </summary>
    public class MomDiagnosticUtilityTests
    {
        private const string GENERATOR = "MOMDiagnosticUtilityRptGenerator.exe";
        private const string PROCESSOR = "MOMDiagnosticUtilityRptProcessor.exe";

        /// <summary>
        /// App: 1 deleted and present, 2 deleted and gone, 3 in use with a NULL size, 99 an orphan.
        /// Media: 11 deleted and present, 12 in use with size 0, 98 an orphan; after the media folder
        /// comes a media folder that does not exist.
        /// </summary>
        private static void Seed(MomInstall obj_Install)
        {
            obj_Install.AddFolder(1, obj_Install.AppDir, false);
            obj_Install.AddFolder(2, obj_Install.MediaDir, true);
            obj_Install.AddFolder(3, Path.Combine(obj_Install.Inst, "Acme", "FileStore", "gone"), true);
            obj_Install.AddFile(1, obj_Install.AppDir, false, "1", 10, 10);
            // File 2 has a row but no file on disk, so its FILESIZE of 20 cannot be taken from
            // disk.
            obj_Install.AddFile(2, obj_Install.AppDir, false, "1", 20, -1);
            obj_Install.AddFile(3, obj_Install.AppDir, false, "0", null, 30);
            // 99 and 98 are written to disk with no row, which makes them the orphans.
            MomInstall.WriteFile(obj_Install.AppDir, "99", 7);
            obj_Install.AddFile(11, obj_Install.MediaDir, true, "1", 11, 11);
            obj_Install.AddFile(12, obj_Install.MediaDir, true, null, 0, 12);
            MomInstall.WriteFile(obj_Install.MediaDir, "98", 5);
        }

        private static string Text(XmlDocument xml_Doc, string str_XPath)
        {
            XmlNode xn_Node = xml_Doc.SelectSingleNode(str_XPath);
            return xn_Node == null ? null : xn_Node.InnerText;
        }

        private static XmlDocument Load(string str_Path)
        {
            XmlDocument xml_Doc = new XmlDocument();
            xml_Doc.Load(str_Path);
            return xml_Doc;
        }

        [Fact]
        public void Generator_ReportsEachCaseInItsSection_AndFillsMissingFileSizes()
        {
            using (MomInstall obj_Install = new MomInstall())
            {
                Seed(obj_Install);
                obj_Install.Run(GENERATOR);

                XmlDocument xml_Settings = obj_Install.Settings();
                XmlNodeList xn_Reports = xml_Settings.SelectNodes("CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='Acme']/CLEANUP_REPORT/REPORT");
                // Exactly one report part, numbered 0, is listed, and the settings name the log
                // file of the same run. Paths are compared after backslashes become slashes and
                // the path is resolved in full.
                Assert.Equal(1, xn_Reports.Count);
                Assert.Equal(obj_Install.LogFile("MDURG_Acme_*_Report_0.xml"), Path.GetFullPath(xn_Reports[0].InnerText.Replace('\\', '/')));
                Assert.Equal(obj_Install.LogFile("MDURG_Acme_*_LOG.txt"), Path.GetFullPath(Text(xml_Settings, "CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='Acme']/CLEANUP_LOGFILE").Replace('\\', '/')));

                XmlDocument xml_Report = Load(obj_Install.LogFile("MDURG_Acme_*_Report_0.xml"));
                // MISSING is 0 for file 1, which is still on disk, and 1 for file 2, which is not.
                // File 3 is in use, so only two deleted entries appear.
                Assert.Equal("0", Text(xml_Report, "REPORT/APP_SERVER_FILES/MARKASDELETEDFILES/FILE[FILEID='1']/@MISSING"));
                Assert.Equal("1", Text(xml_Report, "REPORT/APP_SERVER_FILES/MARKASDELETEDFILES/FILE[FILEID='2']/@MISSING"));
                Assert.Equal(2, xml_Report.SelectNodes("REPORT/APP_SERVER_FILES/MARKASDELETEDFILES/FILE").Count);
                Assert.Equal("99", Text(xml_Report, "REPORT/APP_SERVER_FILES/ORPHANFILES/FILE/FILEID"));
                Assert.Equal(1, xml_Report.SelectNodes("REPORT/APP_SERVER_FILES/ORPHANFILES/FILE").Count);
                Assert.Equal("0", Text(xml_Report, "REPORT/MEDIA_SERVER_FILES/MARKASDELETEDFILES/FILE[FILEID='11']/@MISSING"));
                Assert.Equal(1, xml_Report.SelectNodes("REPORT/MEDIA_SERVER_FILES/MARKASDELETEDFILES/FILE").Count);
                // The missing media folder listed after the media folder adds no second copy of 98.
                Assert.Equal("98", Text(xml_Report, "REPORT/MEDIA_SERVER_FILES/ORPHANFILES/FILE/FILEID"));
                Assert.Equal(1, xml_Report.SelectNodes("REPORT/MEDIA_SERVER_FILES/ORPHANFILES/FILE").Count);
                // Reads as MARKASDELETED|MARKASDELETED_MISSING|ORPHAN. For the app store, file 1
                // gives 1, file 2 gives 1 missing and 99 gives 1 orphan. For the media store, file
                // 11 and orphan 98 give 1|0|1.
                Assert.Equal("1|1|1", Text(xml_Report, "REPORT/FILE_COUNTS/APP_SERVER/MARKASDELETED") + "|" + Text(xml_Report, "REPORT/FILE_COUNTS/APP_SERVER/MARKASDELETED_MISSING") + "|" + Text(xml_Report, "REPORT/FILE_COUNTS/APP_SERVER/ORPHAN"));
                Assert.Equal("1|0|1", Text(xml_Report, "REPORT/FILE_COUNTS/MEDIA_SERVER/MARKASDELETED") + "|" + Text(xml_Report, "REPORT/FILE_COUNTS/MEDIA_SERVER/MARKASDELETED_MISSING") + "|" + Text(xml_Report, "REPORT/FILE_COUNTS/MEDIA_SERVER/ORPHAN"));

                // Sizes are filled from disk only where they are missing: NULL for file 3 becomes
                // 30 and 0 for file 12 becomes 12. File 2 is gone from disk and keeps 20.
                Assert.Equal(30L, obj_Install.Scalar("SELECT FILESIZE FROM ALFS_FILE WHERE FILEID = @p0", 3L));
                Assert.Equal(12L, obj_Install.Scalar("SELECT FILESIZE FROM ALFS_FILE WHERE FILEID = @p0", 12L));
                Assert.Equal(20L, obj_Install.Scalar("SELECT FILESIZE FROM ALFS_FILE WHERE FILEID = @p0", 2L));
            }
        }

        [Fact]
        public void Generator_WithoutMediaFolders_ReportsDeletedMediaFileRecordsAsMissing()
        {
            using (MomInstall obj_Install = new MomInstall())
            {
                // Only an app folder is added, so file 11 has no media folder to be found in and
                // is reported missing.
                obj_Install.AddFolder(1, obj_Install.AppDir, false);
                obj_Install.AddFile(1, obj_Install.AppDir, false, "1", 10, 10);
                obj_Install.AddFile(11, obj_Install.MediaDir, true, "1", 11, -1);
                obj_Install.Run(GENERATOR);

                XmlDocument xml_Report = Load(obj_Install.LogFile("MDURG_Acme_*_Report_0.xml"));
                Assert.Equal("1", Text(xml_Report, "REPORT/MEDIA_SERVER_FILES/MARKASDELETEDFILES/FILE[FILEID='11']/@MISSING"));
            }
        }

        [Fact]
        public void Generator_SkipsATenantWithoutConnectionString_AndLogsIt()
        {
            using (MomInstall obj_Install = new MomInstall())
            {
                string str_Welbeza = Path.Combine(obj_Install.Inst, "Configuration", "XML", "Welbeza.xml");
                XmlDocument xml_Welbeza = Load(str_Welbeza);
                // Tenant Beta is inserted before the existing tenants, so its skip comes first and
                // the test can show that the run goes on.
                XmlElement xe_Tenant = xml_Welbeza.CreateElement("Tenant");
                xe_Tenant.SetAttribute("Name", "Beta");
                XmlNode xn_List = xml_Welbeza.SelectSingleNode("Welbeza/TenantList");
                xn_List.InsertBefore(xe_Tenant, xn_List.FirstChild);
                xml_Welbeza.Save(str_Welbeza);
                string str_BetaDir = Path.Combine(obj_Install.Inst, "Beta", "Configuration", "XML");
                Directory.CreateDirectory(str_BetaDir);
                // Beta's configuration has a mount point but no connection string.
                File.WriteAllText(Path.Combine(str_BetaDir, "Beta.xml"), "<CONFIGURATION><FILESYSTEM><MOUNTPOINT>FileStore</MOUNTPOINT></FILESYSTEM></CONFIGURATION>");

                obj_Install.Run(GENERATOR);

                Assert.Contains("Can't retrieve Connection string from tenant XML.", File.ReadAllText(obj_Install.LogFile("MDURG_Beta_*_LOG.txt")));
                // No report part is written for Beta, and the settings list none for it.
                Assert.Empty(Directory.GetFiles(obj_Install.LogDir, "MDURG_Beta_*_Report*"));
                XmlDocument xml_Settings = obj_Install.Settings();
                Assert.Equal(0, xml_Settings.SelectNodes("CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='Beta']/CLEANUP_REPORT/REPORT").Count);
                // The next tenant is still processed.
                Assert.Single(Directory.GetFiles(obj_Install.LogDir, "MDURG_Acme_*_Report_*.xml"));
            }
        }

        [Fact]
        public void Processor_AfterGenerator_DeletesReportedFilesAndRows_AndCountsTheSuccesses()
        {
            using (MomInstall obj_Install = new MomInstall())
            {
                Seed(obj_Install);
                obj_Install.Run(GENERATOR);
                obj_Install.Run(PROCESSOR);

                // Deleted file 1, orphan 99, deleted media file 11 and orphan 98 are removed from
                // disk; in-use files 3 and 12 stay.
                Assert.False(File.Exists(Path.Combine(obj_Install.AppDir, "1")));
                Assert.False(File.Exists(Path.Combine(obj_Install.AppDir, "99")));
                Assert.True(File.Exists(Path.Combine(obj_Install.AppDir, "3")));
                Assert.False(File.Exists(Path.Combine(obj_Install.MediaDir, "11")));
                Assert.False(File.Exists(Path.Combine(obj_Install.MediaDir, "98")));
                Assert.True(File.Exists(Path.Combine(obj_Install.MediaDir, "12")));
                // Rows of deleted files 1, 2 and 11 are removed, taking the five seeded rows down
                // to two, those of 3 and 12.
                Assert.Equal(2L, obj_Install.Scalar("SELECT COUNT(*) FROM ALFS_FILE"));
                Assert.Equal(2L, obj_Install.Scalar("SELECT COUNT(*) FROM ALFS_FILE WHERE FILEID IN (3, 12)"));

                string str_Report = obj_Install.LogFile("MDURP_Acme_*_Report_0.xml");
                XmlDocument xml_Report = Load(str_Report);
                // App counts: file 1 removed, orphan 99 removed, and the row of missing file 2
                // removed give 1|1|1, with no failures. Media counts 1|1|0 cover file 11 and
                // orphan 98, with no missing record.
                Assert.Equal("1|1|1|0|0|0", string.Join("|", new[] { "MARKASDELETED_SUCCESS", "ORPHAN_SUCCESS", "MARKASDELETED_MISSING_SUCCESS", "MARKASDELETED_FAILED", "ORPHAN_FAILED", "MARKASDELETED_MISSING_FAILED" }
                    .Select(s => Text(xml_Report, "REPORT/FILE_COUNTS_PROCESSED/APP_SERVER/" + s))));
                Assert.Equal("1|1|0|0|0", string.Join("|", new[] { "MARKASDELETED_SUCCESS", "ORPHAN_SUCCESS", "MARKASDELETED_MISSING_SUCCESS", "MARKASDELETED_FAILED", "ORPHAN_FAILED" }
                    .Select(s => Text(xml_Report, "REPORT/FILE_COUNTS_PROCESSED/MEDIA_SERVER/" + s))));
                // The settings now list the processor's report part in place of the generator's.
                Assert.Equal(str_Report, Path.GetFullPath(Text(obj_Install.Settings(), "CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='Acme']/CLEANUP_REPORT/REPORT").Replace('\\', '/')));
            }
        }

        [Fact]
        public void Processor_SkipsTheTenant_WhenAListedReportPartIsMissing_AndLogsIt()
        {
            using (MomInstall obj_Install = new MomInstall())
            {
                Seed(obj_Install);
                obj_Install.Run(GENERATOR);
                // Deleting the only listed part makes the processor skip the tenant. It logs the
                // missing part, writes no report, and leaves the orphans and all five rows in
                // place.
                string str_Part = obj_Install.LogFile("MDURG_Acme_*_Report_0.xml");
                File.Delete(str_Part);

                obj_Install.Run(PROCESSOR);

                Assert.Contains("is not present on the disk.", File.ReadAllText(obj_Install.LogFile("MDURP_Acme_*_LOG.txt")));
                Assert.Empty(Directory.GetFiles(obj_Install.LogDir, "MDURP_Acme_*_Report*"));
                Assert.True(File.Exists(Path.Combine(obj_Install.AppDir, "99")));
                Assert.True(File.Exists(Path.Combine(obj_Install.MediaDir, "98")));
                Assert.Equal(5L, obj_Install.Scalar("SELECT COUNT(*) FROM ALFS_FILE"));
            }
        }
    }
}
