/*
 * Runs the Section job through InfraInstall and checks what was stored with a separate
 * hierarchical search, not with the job's own reply. Sec calls a Section method as the default
 * caller. Tree builds a three-level folder chain that most tests work on. Find reads a section
 * back by its path, with its owner, policy, parent and work-area relations. Each test makes and
 * disposes its own install in a using block. Within a test the calls run in order, and later
 * assertions depend on sections that earlier steps created.
 */
using System.Text.RegularExpressions;
using System.Xml;
using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>Part 002's Section jobs run through the engine example on a copy of install/ (Acme: root "My Files" is 20, policy SP_DEFAULT 10, viewer user 104).</summary>
    public class SectionTests
    {
        /// <summary>
        /// {0} is the folder name and {1} the parent section id, which goes into the
        /// SECTION_SUBSECTION relation marked PARENTID. Every folder made from this template gets
        /// security policy 10 and vault relation 2. For example, string.Format(FOLDER, "Projects",
        /// "20") asks for a Projects folder directly under root 20.
        /// </summary>
        private const string FOLDER = "<SECTION><NAME>{0}</NAME><SECTION_SUBSECTION TYPE=\"RELATION\" PARENTID=\"TRUE\">{1}</SECTION_SUBSECTION>"
            + "<SECTION_SECURITYPOLICY TYPE=\"RELATION\">10</SECTION_SECURITYPOLICY><SECTION_VAULT TYPE=\"RELATION\">2</SECTION_VAULT></SECTION>";

        /// <summary>
        /// Passes the method name and its string arguments to RunAs with a null user, so the call
        /// runs as InfraInstall's default caller. Folders made this way are expected to have owner
        /// 102.
        /// </summary>
        private static string Sec(InfraInstall obj_Install, params string[] args)
        {
            return obj_Install.RunAs(null, InfraInstall.DAM, "Section", args);
        }

        /// <summary>Creates My Files\Design\Logos as the administrator; the id of Design.</summary>
        private static string Tree(InfraInstall obj_Install)
        {
            // CreateSectionsOnPath creates every missing level, so afterwards both My Files\Design
            // and My Files\Design\Logos exist. A RETURN of "(null)" is how each job in these tests
            // reports success.
            Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSectionsOnPath", "My Files\\Design\\Logos"), "RETURN"));
            // Returns the middle level's id because the tests rename, delete, copy or move Design
            // and then check that Logos went with it.
            return Find(obj_Install, "My Files\\Design").SelectSingleNode("SECTIONID").InnerText;
        }

        /// <summary>A later search through the platform's object manager: the SECTION stored at a path, with its relations.</summary>
        private static XmlNode Find(InfraInstall obj_Install, string str_Path)
        {
            // The search runs as tenant Acme, user 102, and filters on PATH equal to str_Path. The
            // path is concatenated into the XML as it is, so paths given here hold only plain
            // names and backslashes. SECTION_SUBSECTION is requested BOTTOMUP, and the tests read
            // the SECTION under it as the parent.
            string str_Search = "<SEARCH><SESSIONINFO TenantName='Acme' UserID='102'/><TARGETOBJECT>SECTION</TARGETOBJECT><TARGETENTITY><FILTERLIST><FILTER>"
                + "<EXPRESSION>PATH</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + str_Path + "</EXPRESSIONVALUE></FILTER></FILTERLIST>"
                + "<RELATIONSHIP NAME='SECTION_OWNER'/><RELATIONSHIP NAME='SECTION_SECURITYPOLICY'/><RELATIONSHIP NAME='SECTION_SUBSECTION' HIERARCHY='BOTTOMUP'/>"
                + "<RELATIONSHIP NAME='USER_WORKAREA'/></TARGETENTITY></SEARCH>";
            // Calls the platform's GetHierarchialData directly rather than going through Section,
            // so the check does not depend on the job under test. The last argument is passed
            // empty.
            string str_Out = obj_Install.Run("Welbeza.Platform", "OMInterface", "GetHierarchialData", str_Search, "");
            // Only the search itself must succeed. Finding nothing is not an error here, because
            // tests that expect a folder to be gone go on to receive null.
            Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(InfraInstall.Value(str_Out, "OutputXml"));
            // SelectSingleNode returns null when no SECTION matched, and the Assert.Null checks
            // rely on that. Only the first match is returned.
            return xDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
        }

        [Fact]
        public void CreateSectionStoresTheFolderUnderItsParent()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The default caller places Projects under root 20. The checks then confirm the
                // parent link, that caller 102 became the owner, and that the template's policy 10
                // was stored.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSection", string.Format(FOLDER, "Projects", "20")), "RETURN"));
                XmlNode xn_Folder = Find(obj_Install, "My Files\\Projects");
                Assert.Equal("20", xn_Folder.SelectSingleNode("SECTION_SUBSECTION/SECTION/SECTIONID").InnerText);
                Assert.Equal("102", xn_Folder.SelectSingleNode("SECTION_OWNER/USER/USERID").InnerText);
                Assert.Equal("10", xn_Folder.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID").InnerText);
            }
        }

        [Fact]
        public void CreateSectionsOnPathCreatesEachMissingLevelOnce()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                XmlNode xn_Logos = Find(obj_Install, "My Files\\Design\\Logos");
                Assert.Equal(str_Design, xn_Logos.SelectSingleNode("SECTION_SUBSECTION/SECTION/SECTIONID").InnerText);
                // Spaces around the separators and a trailing space still give back the existing
                // Logos id. The test expects each level to be trimmed and nothing new to be
                // created.
                string str_Out = Sec(obj_Install, "CreateSectionsOnPath", "My Files \\ Design\\Logos ");
                Assert.Equal(xn_Logos.SelectSingleNode("SECTIONID").InnerText, InfraInstall.Value(str_Out, "SectionID"));
                // A doubled backslash and a trailing backslash are expected to be tolerated too,
                // with the answer being Design's id, the last named level.
                Assert.Equal(str_Design, InfraInstall.Value(Sec(obj_Install, "CreateSectionsOnPath", "My Files\\\\Design\\"), "SectionID"));
            }
        }

        [Fact]
        public void UpdateSectionRenamesTheFolderAndTheSubfolderPaths()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                // UpdateSection is given only the id and the new name. Renaming Design must also
                // rewrite the stored path of Logos below it, which the following searches check by
                // path.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "UpdateSection", "<SECTION><SECTIONID>" + str_Design + "</SECTIONID><NAME>Brand</NAME></SECTION>"), "RETURN"));
                Assert.Equal("Brand", Find(obj_Install, "My Files\\Brand").SelectSingleNode("NAME").InnerText);
                Assert.NotNull(Find(obj_Install, "My Files\\Brand\\Logos"));
                Assert.Null(Find(obj_Install, "My Files\\Design"));
            }
        }

        [Fact]
        public void CreateUserWorkAreaMakesTheUsersFolderOnce()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Runs the same call twice as user 104. Both calls must succeed, and the store
                // count below proves the second one added no folder.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.RunAs("104", InfraInstall.DAM, "Section", "CreateUserWorkArea"), "RETURN"));
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.RunAs("104", InfraInstall.DAM, "Section", "CreateUserWorkArea"), "RETURN"));
                XmlNode xn_Area = Find(obj_Install, "My Files\\viewer");
                Assert.Equal("104", xn_Area.SelectSingleNode("USER_WORKAREA/USER/USERID").InnerText);
                // The work area is expected to carry policy 11, not the template's 10.
                Assert.Equal("11", xn_Area.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID").InnerText);
                // Counts the stored PATH element for the folder by splitting the raw store text. n
                // occurrences give n+1 pieces, so 2 pieces minus 1 means exactly one folder.
                Assert.Equal(1, obj_Install.Store.Split(new[] { "<PATH>My Files\\viewer</PATH>" }, System.StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void ChangeSectionOwnerReplacesTheOwner()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                // ChangeSectionOwner takes the section id first and the new user id second.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "ChangeSectionOwner", str_Design, "104"), "RETURN"));
                XmlNodeList xnl_Owners = Find(obj_Install, "My Files\\Design").SelectNodes("SECTION_OWNER/USER/USERID");
                // Counting the owner nodes checks that the old owner 102 was replaced, not kept
                // alongside 104.
                Assert.Equal(1, xnl_Owners.Count);
                Assert.Equal("104", xnl_Owners[0].InnerText);
            }
        }

        [Fact]
        public void SetSectionConfigurationRecursiveReachesTheSubfolders()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                // Sets the configuration on Design at the recursive level. The check reads it on
                // Logos, one level down, under CONFIGURATIONXML.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "SetSectionConfiguration", str_Design, "<CONFIGURATION><VIEW>Grid</VIEW></CONFIGURATION>",
                    "ASSETDESCRIPTOR_LEVEL_RECURSIVE"), "RETURN"));
                Assert.Equal("Grid", Find(obj_Install, "My Files\\Design\\Logos").SelectSingleNode("CONFIGURATIONXML/CONFIGURATION/VIEW").InnerText);
            }
        }

        [Fact]
        public void SetAccessRightsOnSubsectionsReplacesThePolicy()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                // The arguments are section id, user 102, new policy 11 and the SUBSECTIONS scope.
                // Logos must then hold exactly one policy, 11, so the old 10 was replaced rather
                // than added.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "SetAccessRights", str_Design, "102", "11", "SUBSECTIONS"), "RETURN"));
                XmlNodeList xnl_Policies = Find(obj_Install, "My Files\\Design\\Logos").SelectNodes("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                Assert.Equal(1, xnl_Policies.Count);
                Assert.Equal("11", xnl_Policies[0].InnerText);
            }
        }

        [Fact]
        public void AccessQueriesFollowThePolicy()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Shared gets policy 10 through the template. Under that policy, user 104 is
                // expected to be allowed to view originals but not to create, and DW_VIEW_ORIGINAL
                // is the most that user 104 holds.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSection", string.Format(FOLDER, "Shared", "20")), "RETURN"));
                string str_Shared = Find(obj_Install, "My Files\\Shared").SelectSingleNode("SECTIONID").InnerText;
                Assert.Equal("False", InfraInstall.Value(obj_Install.RunAs("104", InfraInstall.DAM, "Section", "IsAccessAllowed", str_Shared, "DW_CREATE_PERMISSION"), "RequestedAccessRightGranted"));
                Assert.Equal("True", InfraInstall.Value(obj_Install.RunAs("104", InfraInstall.DAM, "Section", "IsAccessAllowed", str_Shared, "DW_VIEW_ORIGINAL"), "RequestedAccessRightGranted"));
                Assert.Equal("DW_VIEW_ORIGINAL", InfraInstall.Value(obj_Install.RunAs("104", InfraInstall.DAM, "Section", "GetMaxAccessRight", str_Shared), "AccessRight"));
                // This form of GetMaxAccessRight takes a SECTIONCOLLECTION and an empty second
                // argument, and answers in AccessRightXML. For the default caller the answer is
                // DW_COMPLETE_ACCESS.
                string str_Out = Sec(obj_Install, "GetMaxAccessRight", "<SECTIONCOLLECTION><SECTION><SECTIONID>" + str_Shared + "</SECTIONID></SECTION></SECTIONCOLLECTION>", "");
                Assert.Contains("<MAXACCESSRIGHT>DW_COMPLETE_ACCESS</MAXACCESSRIGHT>", InfraInstall.Value(str_Out, "AccessRightXML"));
                // Works on the path strings alone: My Files\Design\Logos and My Files\Design\Icons
                // share My Files\Design\, and the result keeps the trailing backslash.
                Assert.Equal("My Files\\Design\\", InfraInstall.Value(Sec(obj_Install, "GetCommonPathBetweenSections", "My Files\\Design\\Logos", "My Files\\Design\\Icons"), "RETURN"));
            }
        }

        [Fact]
        public void AUserWithoutCreateRightIsRefused()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSection", string.Format(FOLDER, "Shared", "20")), "RETURN"));
                string str_Shared = Find(obj_Install, "My Files\\Shared").SelectSingleNode("SECTIONID").InnerText;
                // User 104 tries to create Mine under Shared. The reply must carry the
                // access-denied code, and the search must show that nothing was stored.
                string str_Out = obj_Install.RunAs("104", InfraInstall.DAM, "Section", "CreateSection", string.Format(FOLDER, "Mine", str_Shared));
                Assert.Contains("DAMENGINE_SECTION_ACCESSDENIED", InfraInstall.Value(str_Out, "RETURN"));
                Assert.Null(Find(obj_Install, "My Files\\Shared\\Mine"));
            }
        }

        [Fact]
        public void ASectionThatDoesNotExistIsReported()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // No step creates id 999, so IsAccessAllowed on it reports the target-not-found
                // code instead of a yes or no.
                Assert.Contains("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", InfraInstall.Value(Sec(obj_Install, "IsAccessAllowed", "999", "DW_CREATE_PERMISSION"), "RETURN"));
            }
        }

        [Fact]
        public void DeleteSectionRemovesTheFolderAndItsSubfolders()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                // DeleteSection takes a SECTIONLIST. Deleting Design alone must remove Logos as
                // well.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "DeleteSection", "<SECTIONLIST><SECTION><SECTIONID>" + str_Design + "</SECTIONID></SECTION></SECTIONLIST>"), "RETURN"));
                Assert.Null(Find(obj_Install, "My Files\\Design"));
                Assert.Null(Find(obj_Install, "My Files\\Design\\Logos"));
            }
        }

        [Fact]
        public void MarkSectionForDeleteAndRestoreSectionsMarkTheSubtree()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Design's id is put into a list used by both calls. Marking it sets
                // MARKEDASDELETED to 1 on Logos too, while the folder stays findable by path.
                // RestoreSections with the same list sets the flag back to 0.
                string str_List = "<SECTIONLIST><SECTION><SECTIONID>" + Tree(obj_Install) + "</SECTIONID></SECTION></SECTIONLIST>";
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "MarkSectionForDelete", str_List), "RETURN"));
                Assert.Equal("1", Find(obj_Install, "My Files\\Design\\Logos").SelectSingleNode("MARKEDASDELETED").InnerText);
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "RestoreSections", str_List), "RETURN"));
                Assert.Equal("0", Find(obj_Install, "My Files\\Design\\Logos").SelectSingleNode("MARKEDASDELETED").InnerText);
            }
        }

        [Fact]
        public void CopyStampsAJobThatCopiesTheSubtree()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSectionsOnPath", "My Files\\Archive"), "RETURN"));
                string str_Archive = Find(obj_Install, "My Files\\Archive").SelectSingleNode("SECTIONID").InnerText;
                // Copy's arguments are the target Archive, the literal string "null" as the source
                // path, and the sections to copy inside INPUTXML. Design is copied into Archive
                // along with its child, and the original stays where it was.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "Copy", str_Archive, "null",
                    "<INPUTXML><SECTIONCOLLECTION><SECTION><SECTIONID>" + str_Design + "</SECTIONID></SECTION></SECTIONCOLLECTION></INPUTXML>"), "RETURN"));
                Assert.NotNull(Find(obj_Install, "My Files\\Archive\\Design\\Logos"));
                Assert.NotNull(Find(obj_Install, "My Files\\Design\\Logos"));
            }
        }

        [Fact]
        public void ACopyJobWithoutAStatusReturnsTheException()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Job = "<CATALOGJOB><CATALOGJOBID>1</CATALOGJOBID><JOBNAME>x</JOBNAME></CATALOGJOB>";
                // Given only a CATALOGJOB with no status element, Copy returns the
                // shared-exception code instead of copying.
                Assert.Contains("DAMENGINE_SHARED_EXCEPTION", InfraInstall.Value(Sec(obj_Install, "Copy", str_Job), "RETURN"));
            }
        }

        [Fact]
        public void CopyFromASourcePathCopiesIntoTheTarget()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Tree(obj_Install);
                string str_Logos = Find(obj_Install, "My Files\\Design\\Logos").SelectSingleNode("SECTIONID").InnerText;
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSectionsOnPath", "My Files\\Archive"), "RETURN"));
                string str_Archive = Find(obj_Install, "My Files\\Archive").SelectSingleNode("SECTIONID").InnerText;
                // With source path My Files\Design, Logos is copied directly into Archive, giving
                // My Files\Archive\Logos rather than Archive\Design\Logos.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "Copy", str_Archive, "My Files\\Design",
                    "<INPUTXML><SECTIONCOLLECTION><SECTION><SECTIONID>" + str_Logos + "</SECTIONID></SECTION></SECTIONCOLLECTION></INPUTXML>"), "RETURN"));
                Assert.NotNull(Find(obj_Install, "My Files\\Archive\\Logos"));
            }
        }

        [Fact]
        public void CopyFromASourcePathChecksTheCreateRightOnTheTarget()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Tree(obj_Install);
                string str_Logos = Find(obj_Install, "My Files\\Design\\Logos").SelectSingleNode("SECTIONID").InnerText;
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSection", string.Format(FOLDER, "Shared", "20")), "RETURN"));
                string str_Shared = Find(obj_Install, "My Files\\Shared").SelectSingleNode("SECTIONID").InnerText;
                // The same copy run as user 104 into Shared, where policy 10 gives user 104 no
                // create right, must be refused and leave no copy behind.
                string str_Out = obj_Install.RunAs("104", InfraInstall.DAM, "Section", "Copy", str_Shared, "My Files\\Design",
                    "<INPUTXML><SECTIONCOLLECTION><SECTION><SECTIONID>" + str_Logos + "</SECTIONID></SECTION></SECTIONCOLLECTION></INPUTXML>");
                Assert.Contains("DAMENGINE_SECTION_ACCESSDENIED", InfraInstall.Value(str_Out, "RETURN"));
                Assert.Null(Find(obj_Install, "My Files\\Shared\\Logos"));
            }
        }

        [Fact]
        public void MoveFromCartIntoAnotherVaultRecreatesTheFoldersThereAndDropsTheSource()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                // Creates a second vault and takes its id from the reply with a regex. If no
                // VAULTID appears, the group is empty.
                string str_Vault = obj_Install.Iec("CreateEntityInstance", "<VAULT><NAME>Second</NAME><MOUNTPOINT>Vaults/Second</MOUNTPOINT><VAULTTYPE>USER</VAULTTYPE><ONMEDIASERVER>False</ONMEDIASERVER></VAULT>");
                str_Vault = Regex.Match(str_Vault, "<VAULTID>(\\d+)</VAULTID>").Groups[1].Value;
                // Shared is a root section with parent 0, its own PATH, ISROOTSECTION 1, policy 12
                // and the new vault. Its path has no My Files prefix, so it is searched for as
                // just Shared.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSection", "<SECTION><NAME>Shared</NAME><PATH>Shared</PATH><ISROOTSECTION>1</ISROOTSECTION>"
                    + "<SECTION_SUBSECTION TYPE=\"RELATION\" PARENTID=\"TRUE\">0</SECTION_SUBSECTION><SECTION_SECURITYPOLICY TYPE=\"RELATION\">12</SECTION_SECURITYPOLICY>"
                    + "<SECTION_VAULT TYPE=\"RELATION\">" + str_Vault + "</SECTION_VAULT></SECTION>"), "RETURN"));
                string str_Shared = Find(obj_Install, "Shared").SelectSingleNode("SECTIONID").InnerText;
                // A cart for user 102 is created before MoveFromCart is called. The call's last
                // two arguments are passed as true and false.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("CreateEntityInstance", "<CART><USER_CART TYPE=\"RELATION\" PARENTID=\"TRUE\">102</USER_CART></CART>"), "RETURN"));
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "MoveFromCart", str_Shared,
                    "<CARTCONTENTS><SECTIONCOLLECTION><SECTION><SECTIONID>" + str_Design + "</SECTIONID></SECTION></SECTIONCOLLECTION></CARTCONTENTS>", "true", "false"), "RETURN"));
                // After the move, the folders exist under Shared in the other vault, and none
                // remain under My Files.
                Assert.NotNull(Find(obj_Install, "Shared\\Design\\Logos"));
                Assert.Null(Find(obj_Install, "My Files\\Design"));
                Assert.Null(Find(obj_Install, "My Files\\Design\\Logos"));
            }
        }

        [Fact]
        public void PasteFromCartCopiesAndMoveFromCartMoves()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Design = Tree(obj_Install);
                string str_Logos = Find(obj_Install, "My Files\\Design\\Logos").SelectSingleNode("SECTIONID").InnerText;
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSectionsOnPath", "My Files\\Archive"), "RETURN"));
                string str_Archive = Find(obj_Install, "My Files\\Archive").SelectSingleNode("SECTIONID").InnerText;
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("CreateEntityInstance", "<CART><USER_CART TYPE=\"RELATION\" PARENTID=\"TRUE\">102</USER_CART></CART>"), "RETURN"));
                string str_Cart = "<CARTCONTENTS><SECTIONCOLLECTION><SECTION><SECTIONID>{0}</SECTIONID></SECTION></SECTIONCOLLECTION></CARTCONTENTS>";
                // PasteFromCart copies Logos into Archive. The later move of Design then puts a
                // second Logos under Archive\Design.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "PasteFromCart", str_Archive, string.Format(str_Cart, str_Logos), "true", "false"), "RETURN"));
                Assert.NotNull(Find(obj_Install, "My Files\\Archive\\Logos"));
                // MoveFromCart moves Design. Logos under it keeps its id, Design's parent becomes
                // Archive, and the old path no longer resolves.
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "MoveFromCart", str_Archive, string.Format(str_Cart, str_Design), "true", "false"), "RETURN"));
                XmlNode xn_Moved = Find(obj_Install, "My Files\\Archive\\Design\\Logos");
                Assert.Equal(str_Logos, xn_Moved.SelectSingleNode("SECTIONID").InnerText);
                Assert.Equal(str_Archive, Find(obj_Install, "My Files\\Archive\\Design").SelectSingleNode("SECTION_SUBSECTION/SECTION/SECTIONID").InnerText);
                Assert.Null(Find(obj_Install, "My Files\\Design"));
            }
        }

        [Fact]
        public void PasteFromCartOfTheCartItselfCopiesItsSections()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Tree(obj_Install);
                string str_Logos = Find(obj_Install, "My Files\\Design\\Logos").SelectSingleNode("SECTIONID").InnerText;
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "CreateSectionsOnPath", "My Files\\Archive"), "RETURN"));
                string str_Archive = Find(obj_Install, "My Files\\Archive").SelectSingleNode("SECTIONID").InnerText;
                // This time the cart itself holds Logos through CART_SECTIONS. PasteFromCart is
                // given only the target and takes the sections from the cart.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("CreateEntityInstance", "<CART><USER_CART TYPE=\"RELATION\" PARENTID=\"TRUE\">102</USER_CART>"
                    + "<CART_SECTIONS TYPE=\"RELATION\">" + str_Logos + "</CART_SECTIONS></CART>"), "RETURN"));
                Assert.Equal("(null)", InfraInstall.Value(Sec(obj_Install, "PasteFromCart", str_Archive), "RETURN"));
                Assert.NotNull(Find(obj_Install, "My Files\\Archive\\Logos"));
            }
        }
    }
}
