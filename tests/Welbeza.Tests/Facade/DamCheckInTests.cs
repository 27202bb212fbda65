/*
 * Exercises DAM_CheckIn against a FacadeInstall fixture with its own Root and InstallDir and a
 * store the tests add entity XML to. Upload builds the uploaded-files description PrepareJob
 * reads, pointing at a freshly written file with a random name so uploads do not collide. A
 * check-in runs in two steps: PrepareJob fills the job path and folder string through ref, and
 * MoveJob must then move the job into Cataloger/Admin under the install directory, where an
 * AssetInfo file describes the section and asset. CatalogDigitalAssets builds the same kind of job
 * from an asset already stored, in the background, so its test polls for the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.DAMFacade;
using Xunit;

namespace Welbeza.Tests.Facade
{
    /// <summary>DAM_CheckIn (part 003): check-in jobs for the cataloger, and the cataloger service probe.</summary>
    public class DamCheckInTests
    {
        /// <summary>
        /// The File text is a Windows client path whose last part gives the stored name, while
        /// SavedFilePath is the real file on disk; RenditionType Original with NTFSFolder Originals
        /// is what places it in the job's Originals folder. SectionID is always 5.
        /// </summary>
        private static XPathNavigator Upload(FacadeInstall obj_Install, string str_Name)
        {
            string str_Saved = obj_Install.Root + "/upload-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(str_Saved, "content of " + str_Name);
            return new XPathDocument(new StringReader("<UploadedFiles SectionID=\"5\"><File RenditionType=\"Original\" NTFSFolder=\"Originals\" SavedFilePath=\""
                + str_Saved + "\">C:\\Users\\me\\" + str_Name + "</File></UploadedFiles>")).CreateNavigator();
        }

        [Fact]
        public void PrepareJobAndMoveJobHandTheUploadAndItsAssetInfoToTheCataloger()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                // Section 5 matches the SectionID that Upload writes, so its PATH can appear in
                // AssetInfo.
                obj_Install.AddToStore("<SECTION><SECTIONID>5</SECTIONID><NAME>Marketing</NAME><PATH>/Marketing</PATH></SECTION>");
                DAM_CheckIn obj_CheckIn = new DAM_CheckIn("1", "102", "Acme", "English");
                string str_JobPath = null, str_Folders = null;
                // An empty string from PrepareJob means success; the facet XML supplies the
                // DESCRIPTION later read from AssetInfo.
                Assert.Equal("", obj_CheckIn.PrepareJob("<FACETINFORMATION><DESCRIPTION>Q3</DESCRIPTION></FACETINFORMATION>", Upload(obj_Install, "Report.pdf"),
                    ref str_JobPath, ref str_Folders, null, null, true, ""));
                // Job folder names start with the upload's base name and an underscore, for
                // example Report_ for Report.pdf.
                string str_Job = Path.GetFileName(str_JobPath.Replace('\\', '/'));
                Assert.StartsWith("Report_", str_Job);
                // MoveJob returns null on success.
                Assert.Null(obj_CheckIn.MoveJob(str_JobPath, ref str_Folders));
                string str_Target = obj_Install.InstallDir + "Cataloger/Admin/" + str_Job + "/";
                Assert.Equal("content of Report.pdf", File.ReadAllText(str_Target + "Originals/Report.pdf"));
                XmlDocument obj_AssetInfo = new XmlDocument();
                obj_AssetInfo.Load(str_Target + "AssetInfo");
                // AssetInfo carries the section's PATH as an attribute, marked ForCheckin TRUE,
                // with the asset's name and facet description below it.
                Assert.Equal("/Marketing", obj_AssetInfo.SelectSingleNode("ASSETINFO[@ForCheckin='TRUE']/SECTION/@Path").Value);
                Assert.Equal("Report.pdf", obj_AssetInfo.SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET/NAME").InnerText);
                Assert.Equal("Q3", obj_AssetInfo.SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET/DESCRIPTION").InnerText);
                // The prepared job folder must be gone after MoveJob, so the job is moved rather
                // than copied.
                Assert.False(Directory.Exists(str_JobPath.Replace('\\', '/')));
            }
        }

        [Fact]
        public void CatalogDigitalAssetsCataloguesAStoredAssetAgainInTheBackground()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                string str_Vault = obj_Install.Root + "/vault/";
                Directory.CreateDirectory(str_Vault);
                StringBuilder sb_Store = new StringBuilder("<SECTION><SECTIONID>21</SECTIONID><NAME>Photos</NAME><PATH>/Photos</PATH></SECTION>"
                    + "<DIGITALASSET><DIGITALASSETID>31</DIGITALASSETID><NAME>Photo</NAME><DESCRIPTION>Dawn</DESCRIPTION>"
                    + "<DIGITALASSET_CURRENTREVISION TYPE=\"RELATION\">32</DIGITALASSET_CURRENTREVISION></DIGITALASSET><CONTENTREVISION><CONTENTREVISIONID>32</CONTENTREVISIONID>");
                string[] arr_Renditions = { "Original", "Preview", "Thumbnail" };
                // Revision 32 lists renditions in the order Original, Preview, Thumbnail: index i
                // maps to rendition ID 33 + i and OBJECTID 40 + i.
                for (int i = 0; i < 3; i++) sb_Store.Append("<CONTENTREVISION_RENDITION TYPE=\"RELATION\">" + (33 + i) + "</CONTENTREVISION_RENDITION>");
                sb_Store.Append("</CONTENTREVISION>");
                for (int i = 0; i < 3; i++)
                {
                    // Each file's content names its rendition type, so the copies in the job can
                    // be told apart.
                    File.WriteAllText(str_Vault + arr_Renditions[i] + ".jpg", arr_Renditions[i] + " of Photo");
                    sb_Store.Append("<ASSETRENDITION><ASSETRENDITIONID>" + (33 + i) + "</ASSETRENDITIONID><RENDITIONTYPE>" + arr_Renditions[i] + "</RENDITIONTYPE><FILEFORMAT>jpg</FILEFORMAT>"
                        + "<FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><NAME>" + arr_Renditions[i] + ".jpg</NAME><PATH>" + str_Vault + arr_Renditions[i] + ".jpg</PATH>"
                        + "<OBJECTID>" + (40 + i) + "</OBJECTID></FILE></FILESYSTEM></ASSETRENDITION>");
                }
                obj_Install.AddToStore(sb_Store.ToString());
                // The call returns before the job exists; the loop below waits up to 100 tries of
                // 200 ms, about 20 seconds, for an AssetInfo anywhere under Cataloger/Admin.
                new DAM_CheckIn("1", "102", "Acme", "English").CatalogDigitalAssets("31", "21", "");
                string str_Jobs = obj_Install.InstallDir + "Cataloger/Admin/";
                string[] arr_Jobs = new string[0];
                for (int i = 0; i < 100 && arr_Jobs.Length == 0; i++)
                {
                    Thread.Sleep(200);
                    if (Directory.Exists(str_Jobs)) arr_Jobs = Directory.GetFiles(str_Jobs, "AssetInfo", SearchOption.AllDirectories);
                }
                Assert.Single(arr_Jobs);
                string str_Job = Path.GetDirectoryName(arr_Jobs[0]) + "/";
                Assert.StartsWith("CatalogJob_", Path.GetFileName(Path.GetDirectoryName(arr_Jobs[0])));
                // The asset named Photo is filed as Photo.jpg in Originals, while the preview
                // keeps an extra .jpg, giving Photo.jpg.jpg; no Thumbnail file is checked.
                Assert.Equal("Original of Photo", File.ReadAllText(str_Job + "Originals/Photo.jpg"));
                Assert.Equal("Preview of Photo", File.ReadAllText(str_Job + "Previews/Photo.jpg.jpg"));
                XmlDocument obj_AssetInfo = new XmlDocument();
                obj_AssetInfo.Load(arr_Jobs[0]);
                Assert.Equal("/Photos", obj_AssetInfo.SelectSingleNode("ASSETINFO[@ForCheckin='TRUE']/SECTION/@Path").Value);
                // The stored DESCRIPTION Dawn is carried to the asset entry found by its new name
                // Photo.jpg.
                Assert.Equal("Dawn", obj_AssetInfo.SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET[NAME='Photo.jpg']/DESCRIPTION").InnerText);
            }
        }

        [Fact]
        public void ASecondPrepareJobOnTheSameFacadeMakesAJobOfItsOwnFile()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                DAM_CheckIn obj_CheckIn = new DAM_CheckIn("1", "102", "Acme", "English");
                string str_JobPath = null, str_Folders = null;
                // Both calls share one DAM_CheckIn and the same ref variables; the second must
                // replace str_JobPath with a job for Two.txt whose Originals folder holds that
                // file.
                Assert.Equal("", obj_CheckIn.PrepareJob("", Upload(obj_Install, "One.txt"), ref str_JobPath, ref str_Folders, null, null, true, "/A"));
                Assert.Equal("", obj_CheckIn.PrepareJob("", Upload(obj_Install, "Two.txt"), ref str_JobPath, ref str_Folders, null, null, true, "/A"));
                Assert.StartsWith("Two_", Path.GetFileName(str_JobPath.Replace('\\', '/')));
                Assert.True(File.Exists(str_JobPath.Replace('\\', '/') + "/Originals/Two.txt"));
            }
        }

        [Fact]
        public void PrepareJobWithoutAnOriginalFileIsRefused()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                string str_JobPath = null, str_Folders = null;
                // Only a Preview rendition is listed, with a SavedFilePath of x, so the refusal
                // must come from the missing Original.
                XPathNavigator obj_Files = new XPathDocument(new StringReader("<UploadedFiles SectionID=\"5\"><File RenditionType=\"Preview\" NTFSFolder=\"Previews\" "
                    + "SavedFilePath=\"x\">C:\\a.jpg</File></UploadedFiles>")).CreateNavigator();
                Assert.Contains("Original File must not be empty.", new DAM_CheckIn("1", "102", "Acme", "English").PrepareJob("", obj_Files, ref str_JobPath, ref str_Folders, null, null, true, "/A"));
            }
        }

        [Fact]
        public void IsServiceRunningCountsTheServicesOwnProgramOnly()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                // A random suffix keeps the service name from matching anything else running.
                string str_Service = "WelbezaCataloger" + Guid.NewGuid().ToString("N");
                string str_Program = obj_Install.Root + "/" + str_Service;
                // Copying /bin/sleep under the service's name gives a process whose program file
                // carries that name.
                File.Copy("/bin/sleep", str_Program);
                DAM_CheckIn obj_CheckIn = new DAM_CheckIn("1", "102", "Acme", "English");
                // First a shell whose command line only mentions the service name as an argument,
                // then the renamed program itself; only the second may count as running.
                foreach (string[] arr_Run in new[] { new[] { "/bin/sh", "-c \"sleep 10; true\" " + str_Service }, new[] { str_Program, "10" } })
                {
                    using (Process obj_Process = Process.Start(new ProcessStartInfo(arr_Run[0], arr_Run[1]) { UseShellExecute = false }))
                    {
                        try
                        {
                            // The started process shows its own command line once it has run exec.
                            Thread.Sleep(500);
                            Assert.Equal(arr_Run[0] == str_Program, obj_CheckIn.IsServiceRunning(str_Service));
                        }
                        finally
                        {
                            // Killing and waiting for exit ends each process before the next run
                            // or the fixture's disposal.
                            obj_Process.Kill();
                            obj_Process.WaitForExit();
                        }
                    }
                }
            }
        }
    }
}
