/*
 * Runs the ContentRevision engine class in three tests. The first walks CollInstall's asset 2002
 * through creating, editing, making current and deleting a revision. The second uses an
 * AssetInstall to check that a revision of one asset is not made current on another, and the third
 * that user 2006 cannot update a revision. Results are read from RETURN, from error codes in the
 * raw output, from the store text, and from a search of asset 2002 with its current and all its
 * revisions.
 */
using System.IO;
using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>Content revisions of a digital asset, run for Acme through the engine example.</summary>
    public class ContentRevisionTests
    {
        /// <summary>
        /// Searches for asset 2002 with its section, current revision and every revision. It
        /// returns the whole raw output rather than one value, so the asserts can match revision
        /// XML directly.
        /// </summary>
        private static string Revisions(CollInstall obj_Dam)
        {
            return obj_Dam.Dam("DAMSearch", "ExecuteSearch", "<SEARCH><SESSIONINFO TenantName='Acme' Language='English' UserID='102'/><TARGETOBJECT>DIGITALASSET</TARGETOBJECT>" +
                "<TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>DIGITALASSETID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>2002</EXPRESSIONVALUE></FILTER></FILTERLIST>" +
                "<SELECTLIST><EXPRESSION><FIELDNAME>NAME</FIELDNAME></EXPRESSION></SELECTLIST><RELATIONSHIP NAME='SECTION_DIGITALASSET'/>" +
                "<RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'/><RELATIONSHIP NAME='DIGITALASSET_CONTENTREVISION'/></TARGETENTITY></SEARCH>", "", "");
        }

        [Fact]
        public void RevisionIsCreatedUpdatedMadeCurrentAndDeleted()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // The new file holds "hello", five bytes. CollInstall sets the Main vault's
                // TOTALUSEDSPACE to 100, so 100 + 5 gives the 105 checked below.
                string str_File = obj_Dam.Install.Root + "/Sunrise2.jpg";
                File.WriteAllText(str_File, "hello");
                string str_Created = InfraInstall.Value(obj_Dam.Dam("ContentRevision", "CreateContentRevision",
                    "<CONTENTREVISION><DIGITALASSET_CONTENTREVISION TYPE='RELATION' PARENTID='TRUE'>2002</DIGITALASSET_CONTENTREVISION><COMMENTS>second</COMMENTS>" +
                    "<CONTENTREVISION_RENDITION><ASSETRENDITION><NAME>Sunrise.jpg</NAME><RENDITIONTYPE>ORIGINAL</RENDITIONTYPE><FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME>" +
                    "<PATH>" + str_File + "</PATH><NAME>Sunrise2.jpg</NAME></FILE></FILESYSTEM></ASSETRENDITION></CONTENTREVISION_RENDITION></CONTENTREVISION>"), "ContentRevisionXML");
                string str_ID = System.Text.RegularExpressions.Regex.Match(str_Created, "<CONTENTREVISIONID>(\\d+)<").Groups[1].Value;
                string str_Found = Revisions(obj_Dam);
                // The new revision must be current and carry VERSIONNUMBER 2, the
                // NEXTVERSIONNUMBER that the fixture gives asset 2002.
                Assert.Contains("<DIGITALASSET_CURRENTREVISION><CONTENTREVISION><CONTENTREVISIONID>" + str_ID + "</CONTENTREVISIONID><COMMENTS>second</COMMENTS>", str_Found);
                Assert.Contains("<VERSIONNUMBER>2</VERSIONNUMBER>", str_Found);
                Assert.Contains("<TOTALUSEDSPACE>105</TOTALUSEDSPACE>", obj_Dam.Store);

                // Edits the original revision 2010 by its ID; only COMMENTS is sent.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("ContentRevision", "UpdateContentRevision",
                    "<CONTENTREVISION><CONTENTREVISIONID>2010</CONTENTREVISIONID><COMMENTS>first, edited</COMMENTS></CONTENTREVISION>"), "RETURN"));
                Assert.Contains("<COMMENTS>first, edited</COMMENTS>", Revisions(obj_Dam));

                string str_Delete = "<CONTENTREVISIONCOLLECTION><CONTENTREVISION><CONTENTREVISIONID>" + str_ID + "</CONTENTREVISIONID></CONTENTREVISION></CONTENTREVISIONCOLLECTION>";
                // The new revision can't be deleted while it is current. Once
                // SetAsCurrentContentRevision(2002, 2010) makes the original current again, the
                // same delete succeeds and the revision drops out of the search.
                Assert.Contains("DAMENGINE_CONTENTREVISION_CANNOTDELETECURRENTCONTENTREVISION", obj_Dam.Dam("ContentRevision", "DeleteContentRevision", str_Delete));

                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("ContentRevision", "SetAsCurrentContentRevision", "2002", "2010"), "RETURN"));
                Assert.Contains("<DIGITALASSET_CURRENTREVISION><CONTENTREVISION><CONTENTREVISIONID>2010</CONTENTREVISIONID>", Revisions(obj_Dam));

                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("ContentRevision", "DeleteContentRevision", str_Delete), "RETURN"));
                Assert.DoesNotContain("<CONTENTREVISIONID>" + str_ID + "</CONTENTREVISIONID>", Revisions(obj_Dam));
            }
        }

        [Fact]
        public void ARevisionOfAnotherAssetIsNotMadeCurrent()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                // Both assets are created in section 21. The test expects 39 as b.txt's current
                // revision and 32 as a.txt's. Setting 39 as current on a.txt must be refused and
                // leave 32 current.
                string str_Current = "<DIGITALASSET_CURRENTREVISION><CONTENTREVISION><CONTENTREVISIONID>";
                string str_ID = obj.Create(obj.AssetXml("a.txt"));
                Assert.Contains(str_Current + "39<", obj.Asset(obj.Create(obj.AssetXml("b.txt")), "DIGITALASSET_CURRENTREVISION"));
                Assert.Contains("DAMENGINE_CONTENTREVISION_ACCESSDENIED", obj.Install.RunAs(null, InfraInstall.DAM, "ContentRevision", "SetAsCurrentContentRevision", str_ID, "39"));
                Assert.Contains(str_Current + "32<", obj.Asset(str_ID, "DIGITALASSET_CURRENTREVISION"));
            }
        }

        [Fact]
        public void RevisionIsNotUpdatedWithoutModifyAccess()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // DefaultSP gives 2006 only read permission, so updating revision 2010 of the
                // administrator's asset 2002 is refused.
                Assert.Contains("DAMENGINE_CONTENTREVISION_ACCESSDENIED", obj_Dam.RunAs(CollInstall.NONADMIN, "ContentRevision", "UpdateContentRevision",
                    "<CONTENTREVISION><CONTENTREVISIONID>2010</CONTENTREVISIONID><COMMENTS>x</COMMENTS></CONTENTREVISION>"));
            }
        }
    }
}
