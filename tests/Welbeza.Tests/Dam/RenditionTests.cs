/*
 * Checks asset rendition jobs by running the DAM program through InfraInstall.Run against a host
 * configuration that Seed prepares. Seed points vault 2 at a folder under the install directory
 * with 100 bytes already counted, and adds policy 8200, revision 8300, asset 8100 and section 8400
 * linking them, so expected used space is 100 plus the stored file's length. Picture writes PNGs
 * of a chosen size, Rendition wraps a file path in request XML tied to revision 8300, and Create
 * sends that request and returns the new rendition ID. Tests then inspect the vault folder, the
 * store text and the images produced.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>Part 002's AssetRendition jobs for tenant Acme through the engine example, run with the host's DefaultPath.</summary>
    public class RenditionTests
    {

        /// <summary>A section of vault Main (mount point under the install tree) holding asset 8100 with revision 8300.</summary>
        private static string Seed(InfraInstall obj_Install)
        {
            // The config is taken first and returned to each seeding test, which passes it with
            // --config on every Run.
            string str_Config = obj_Install.HostConfig();
            // Vault 2 is updated, not created, so it must already exist in the install; its mount
            // point moves under the install directory and its used space is set to 100, the base
            // the size checks add to.
            obj_Install.Iec("UpdateEntityInstance", "<VAULT><VAULTID>2</VAULTID><MOUNTPOINT>" + obj_Install.InstallDir + "Vaults/Main</MOUNTPOINT><TOTALUSEDSPACE>100</TOTALUSEDSPACE></VAULT>");
            obj_Install.Iec("CreateEntityInstance", "<SECURITYPOLICY><SECURITYPOLICYID>8200</SECURITYPOLICYID><POLICYDETAILS><SECURITYPOLICY/></POLICYDETAILS></SECURITYPOLICY>");
            obj_Install.Iec("CreateEntityInstance", "<CONTENTREVISION><CONTENTREVISIONID>8300</CONTENTREVISIONID></CONTENTREVISION>");
            // Asset 8100 is neither deleted nor expired and has 8300 as both its revision and its
            // current revision; the refusal test depends on 8300 being reachable from this asset.
            obj_Install.Iec("CreateEntityInstance", "<DIGITALASSET><DIGITALASSETID>8100</DIGITALASSETID><NAME>red.png</NAME><MARKEDASDELETED>0</MARKEDASDELETED><ASSETEXPIRED>0</ASSETEXPIRED>"
                + "<DIGITALASSET_CONTENTREVISION TYPE=\"RELATION\">8300</DIGITALASSET_CONTENTREVISION><DIGITALASSET_CURRENTREVISION TYPE=\"RELATION\">8300</DIGITALASSET_CURRENTREVISION></DIGITALASSET>");
            // Section 8400 links the asset to vault 2, owner 102 and policy 8200, so a rendition
            // of revision 8300 can be traced through its asset and section to vault 2's folder.
            obj_Install.Iec("CreateEntityInstance", "<SECTION><SECTIONID>8400</SECTIONID><NAME>Photos</NAME><SECTION_VAULT TYPE=\"RELATION\">2</SECTION_VAULT><SECTION_OWNER TYPE=\"RELATION\">102</SECTION_OWNER>"
                + "<SECTION_SECURITYPOLICY TYPE=\"RELATION\">8200</SECTION_SECURITYPOLICY><SECTION_DIGITALASSET TYPE=\"RELATION\">8100</SECTION_DIGITALASSET></SECTION>");
            return str_Config;
        }

        /// <summary>
        /// Saves a new Bitmap of the given width and height as a PNG under Root and returns its
        /// path; the Bitmap is disposed once written.
        /// </summary>
        private static string Picture(InfraInstall obj_Install, string str_Name, int int_Width, int int_Height)
        {
            string str_Path = Path.Combine(obj_Install.Root, str_Name);
            using (Bitmap obj_Bitmap = new Bitmap(int_Width, int_Height)) obj_Bitmap.Save(str_Path, ImageFormat.Png);
            return str_Path;
        }

        /// <summary>
        /// The request ties the rendition to revision 8300 as parent and always names red.png,
        /// whatever file PATH points at. Tests edit the result with string Replace, such as
        /// swapping 8300 for 8399 or inserting an ASSETRENDITIONID before NAME, so this exact text
        /// matters to them.
        /// </summary>
        private static string Rendition(string str_Type, string str_Path)
        {
            return "<ASSETRENDITION><CONTENTREVISION_RENDITION TYPE=\"RELATION\" PARENTID=\"TRUE\">8300</CONTENTREVISION_RENDITION><NAME>red.png</NAME><RENDITIONTYPE>" + str_Type
                + "</RENDITIONTYPE><FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><NAME>red.png</NAME><PATH>" + str_Path + "</PATH></FILE></FILESYSTEM></ASSETRENDITION>";
        }

        /// <summary>
        /// Fails the test unless RETURN is "(null)"; if no ASSETRENDITIONID appears, the returned
        /// ID is an empty string.
        /// </summary>
        private static string Create(InfraInstall obj_Install, string str_Config, string str_Type, string str_Path)
        {
            string str_Out = obj_Install.Run("--config", str_Config, InfraInstall.DAM, "AssetRendition", "CreateAssetRendition", Rendition(str_Type, str_Path));
            Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
            return System.Text.RegularExpressions.Regex.Match(str_Out, "<ASSETRENDITIONID>(\\d+)<").Groups[1].Value;
        }

        [Fact]
        public void CreateAssetRenditionStoresTheFileInTheVaultWithItsAttributes()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = Seed(obj_Install);
                string str_ID = Create(obj_Install, str_Config, "PREVIEW", Picture(obj_Install, "red.png", 40, 30));
                // Stored name is original name, rendition type, new ID and upper-case extension;
                // for ID 5 it would be red.png.PREVIEW.5.PNG.
                string str_Name = "red.png.PREVIEW." + str_ID + ".PNG";
                Assert.True(File.Exists(obj_Install.InstallDir + "Vaults/Main/" + str_Name));
                string str_Store = obj_Install.Store;
                // Dots are escaped because the name is used inside a regex pattern.
                Assert.Matches("<NAME>" + str_Name.Replace(".", "\\.") + "</NAME>\\s*<RENDITIONTYPE>PREVIEW</RENDITIONTYPE>", str_Store);
                // The 40 by 30 picture must be recorded as HEIGHT 30 followed by WIDTH 40.
                Assert.Matches("<HEIGHT>30</HEIGHT>\\s*<WIDTH>40</WIDTH>", str_Store);
                Assert.Contains("<CONTENTREVISION_RENDITION TYPE=\"RELATION\">" + str_ID + "<", str_Store);
                // Creating a PREVIEW rendition must also make it the asset's current preview.
                Assert.Contains("<DIGITALASSET_CURRENTPREVIEWRENDITION TYPE=\"RELATION\">" + str_ID + "<", str_Store);
                // Used space grows from the seeded 100 by the stored file's size; a 120-byte file
                // would give 220.
                Assert.Contains("<TOTALUSEDSPACE>" + (100 + new FileInfo(obj_Install.InstallDir + "Vaults/Main/" + str_Name).Length) + "</TOTALUSEDSPACE>", str_Store);
            }
        }

        [Fact]
        public void CreateAssetRenditionRefusesARevisionOfNoAsset()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = Seed(obj_Install);
                // Only the revision number changes, to 8399, which no seeded asset points to, so
                // the not-found code must appear in the output.
                string str_Out = obj_Install.Run("--config", str_Config, InfraInstall.DAM, "AssetRendition", "CreateAssetRendition",
                    Rendition("PREVIEW", Picture(obj_Install, "red.png", 4, 3)).Replace(">8300<", ">8399<"));
                Assert.Contains("DAMENGINE_ASSETRENDITION_DIGITALASSETNOTFOUND", str_Out);
            }
        }

        [Fact]
        public void UpdateAssetRenditionTakesTheNewFilesAttributesAndSize()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = Seed(obj_Install);
                string str_ID = Create(obj_Install, str_Config, "PREVIEW", Picture(obj_Install, "red.png", 40, 30));
                long lng_Old = new FileInfo(obj_Install.InstallDir + "Vaults/Main/red.png.PREVIEW." + str_ID + ".PNG").Length;
                string str_New = Picture(obj_Install, "big.png", 80, 60);
                // The update request is the create request with ASSETRENDITIONID inserted before
                // NAME and the larger 80 by 60 picture as PATH.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Run("--config", str_Config, InfraInstall.DAM, "AssetRendition", "UpdateAssetRendition",
                    Rendition("PREVIEW", str_New).Replace("<NAME>red.png</NAME><RENDITIONTYPE>", "<ASSETRENDITIONID>" + str_ID + "</ASSETRENDITIONID><NAME>red.png</NAME><RENDITIONTYPE>")), "RETURN"));
                string str_Store = obj_Install.Store;
                // Attributes must follow the new picture, and used space must be 100 plus the new
                // file's length, not that plus the old file's size, so the old size has to be
                // taken back out.
                Assert.Matches("<HEIGHT>60</HEIGHT>\\s*<WIDTH>80</WIDTH>", str_Store);
                Assert.Contains("<TOTALUSEDSPACE>" + (100 + new FileInfo(str_New).Length) + "</TOTALUSEDSPACE>", str_Store);
                Assert.True(lng_Old > 0);
            }
        }

        [Fact]
        public void DynamicRenderingOfAFileWritesTheRenditionAsked()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = Seed(obj_Install);
                // With "false" the first argument is a file path; 20, 20, 72, jpg and an empty
                // last argument are passed as they stand, and the written file's path comes back
                // in RenderedFilePath.
                string str_Path = InfraInstall.Value(obj_Install.Run("--config", str_Config, InfraInstall.DAM, "AssetRendition", "DynamicRendering",
                    Picture(obj_Install, "red.png", 40, 30), "20", "20", "72", "jpg", "false", ""), "RenderedFilePath");
                // The returned path uses backslashes, so it is matched with them here and
                // converted to forward slashes before opening.
                Assert.StartsWith(obj_Install.InstallDir + "Data\\Dynamic Previews\\", str_Path);
                using (Image obj_Image = Image.FromFile(str_Path.Replace('\\', '/')))
                {
                    Assert.Equal(ImageFormat.Jpeg, obj_Image.RawFormat);
                    // Only the JPEG format and the height of 20 are checked for the 40 by 30
                    // source.
                    Assert.Equal(20, obj_Image.Height);
                }
            }
        }

        [Fact]
        public void DynamicRenderingOfARenditionKeepsItsAspectOnTheLongestSide()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = Seed(obj_Install);
                string str_ID = Create(obj_Install, str_Config, "PREVIEW", Picture(obj_Install, "red.png", 40, 20));
                // TMPDIR is pointed at Root for this one run and restored in finally even if Run
                // throws, so the change does not outlast the test.
                string str_Temp = Environment.GetEnvironmentVariable("TMPDIR");
                Environment.SetEnvironmentVariable("TMPDIR", obj_Install.Root);
                string str_Out;
                // With "true" the first argument is a rendition ID rather than a path.
                try { str_Out = obj_Install.Run("--config", str_Config, InfraInstall.DAM, "AssetRendition", "DynamicRendering", str_ID, "20", "20", "72", "jpg", "true"); }
                finally { Environment.SetEnvironmentVariable("TMPDIR", str_Temp); }
                // Rendering must leave the stored rendition file in place.
                Assert.True(File.Exists(obj_Install.InstallDir + "Vaults/Main/red.png.PREVIEW." + str_ID + ".PNG"));
                using (Image obj_Image = Image.FromFile(InfraInstall.Value(str_Out, "RenderedFilePath").Replace('\\', '/')))
                {
                    // A 40 by 20 rendition fitted into 20 by 20 keeps its 2:1 aspect on the
                    // longest side: width 40 becomes 20 and height 20 becomes 10.
                    Assert.Equal(20, obj_Image.Width);
                    Assert.Equal(10, obj_Image.Height);
                }
            }
        }

        [Fact]
        public void GenerateLowResolutionFilesRendersTheAssetsOriginalOnceAndThenReusesIt()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = Seed(obj_Install);
                string str_ID = Create(obj_Install, str_Config, "ORIGINAL", Picture(obj_Install, "red.png", 200, 100));
                // The asset is pointed at the new ORIGINAL rendition directly through Iec before
                // the low-resolution run.
                obj_Install.Iec("UpdateEntityInstance", "<DIGITALASSET><DIGITALASSETID>8100</DIGITALASSETID><DIGITALASSET_CURRENTORIGINALRENDITION TYPE=\"RELATION\">" + str_ID
                    + "</DIGITALASSET_CURRENTORIGINALRENDITION></DIGITALASSET>");
                string str_Tags = "<tags><tag id=\"t1\" type=\"ASSET\" value=\"8100\"/></tags>";
                string str_Out = InfraInstall.Value(obj_Install.Run("--config", str_Config, InfraInstall.DAM, "AssetRendition", "GenerateLowResolutionFiles", str_Tags, ""), "generatedLowResFileDetails");
                // The output must be exactly the input tag plus a FilePath attribute in single
                // quotes; any other shape leaves str_File empty and the existence check fails.
                string str_File = System.Text.RegularExpressions.Regex.Match(str_Out, "^<tags><tag id='t1' type='ASSET' value='8100' FilePath='([^']*)'/></tags>$").Groups[1].Value;
                Assert.True(File.Exists(str_File.Replace('\\', '/')));
                string str_Again = InfraInstall.Value(obj_Install.Run("--config", str_Config, InfraInstall.DAM, "AssetRendition", "GenerateLowResolutionFiles", str_Tags, ""), "generatedLowResFileDetails");
                // A second run must report the same file; doubled backslashes are collapsed in
                // both outputs first, so escaped and plain forms of one path compare equal.
                Assert.Equal(str_Out.Replace("\\\\", "\\"), str_Again.Replace("\\\\", "\\"));
            }
        }

        [Fact]
        public void IsMediaServerAndSolutionTogetherReadsTheMachinesInstallFlagsAndConvertPPTToPDFGivesNoFile()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Runs without --config: before any registry value is set the probe must answer
                // False, and after both flags are set to 1 it must answer True.
                Assert.Equal("False", InfraInstall.Value(obj_Install.Run(InfraInstall.DAM, "AssetRendition", "IsMediaServerAndSolutionTogether"), "RETURN"));
                TestTree.SetRegistryValues(obj_Install.Registry, new System.Collections.Generic.Dictionary<string, string> { { "MediaServer Installed", "1" }, { "SolutionsInstalled", "1" } });
                Assert.Equal("True", InfraInstall.Value(obj_Install.Run(InfraInstall.DAM, "AssetRendition", "IsMediaServerAndSolutionTogether"), "RETURN"));
                // For asset 8100 the conversion must answer "(null)" in both RETURN and
                // PDFFilePath, the test's sign that no PDF was produced.
                string str_Out = obj_Install.Run(InfraInstall.DAM, "AssetRendition", "ConvertPPTToPDF", "8100");
                Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
                Assert.Equal("(null)", InfraInstall.Value(str_Out, "PDFFilePath"));
            }
        }
    }
}
