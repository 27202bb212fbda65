/*
 * Drives the DAM service layer through a CollInstall fixture to check that user personalisation
 * records, security policies and vaults can be created, read back, changed and removed. Each test
 * opens its own CollInstall in a using block, so the fixture is disposed when that test ends.
 * Calls go through obj_Dam.Dam with a class name, a method name and string arguments, and single
 * outputs are pulled out with InfraInstall.Value by name; a RETURN of "(null)" is what every
 * success assertion expects. IDs made by one call are scraped from the returned XML with a regex
 * and fed into later calls, so the steps inside a test must run in order.
 */
using System.IO;
using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>User DAM personalisation, security policies and vaults, run for Acme through the engine example.</summary>
    public class PolicyVaultTests
    {
        /// <summary>
        /// Format template for a security-policy request: {0} is an optional SECURITYPOLICYID
        /// element (empty on create, filled on update), {1} the policy name and {2} the access
        /// right given to group 8 under READ. The owner, everyone and complete-access entries are
        /// fixed, so only the name and the READ right change between calls.
        /// </summary>
        private const string POLICY = "<SECURITYPOLICY>{0}<POLICYNAME>{1}</POLICYNAME><POLICYDETAILS><SECURITYPOLICY><READ OMAccessRightValue='{2}'><GROUPID>8</GROUPID></READ>" +
            "<OWNER_PERMISSION OMAccessRightValue='DW_COMPLETE_ACCESS'/><EVERYONE_PERMISSION OMAccessRightValue='DW_READ_PERMISSION'/>" +
            "<DW_COMPLETE_ACCESS OMAccessRightValue='DW_COMPLETE_ACCESS'/></SECURITYPOLICY></POLICYDETAILS></SECURITYPOLICY>";

        [Fact]
        public void PersonalisationIsCreatedUpdatedAndReadBack()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // This first update sends no USERDAMPERSONALIZATIONID, only a RELATION to 102
                // marked as parent, and its RETURN must still be "(null)"; the record's ID is read
                // from the preferences output afterwards.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("UserDAMPesonalization", "UpdateUserDAMPesonalization",
                    "<USERDAMPERSONALIZATION><CONFIGURATIONXML><VIEW>Grid</VIEW></CONFIGURATIONXML><USER_DAMPERSONALISATION TYPE='RELATION' PARENTID='TRUE'>102</USER_DAMPERSONALISATION></USERDAMPERSONALIZATION>"), "RETURN"));
                string str_Prefs = InfraInstall.Value(obj_Dam.Dam("UserDAMPesonalization", "GetUserCatalogerPreferences", ""), "UserCatalogerPreferences");
                Assert.Contains("<VIEW>Grid</VIEW>", str_Prefs);
                // Takes the first run of digits after USERDAMPERSONALIZATIONID; if the tag is
                // absent, Groups[1].Value is an empty string and the next update goes out with an
                // empty ID.
                string str_ID = System.Text.RegularExpressions.Regex.Match(str_Prefs, "<USERDAMPERSONALIZATIONID>(\\d+)<").Groups[1].Value;

                // The second update names the ID and carries only a new CONFIGURATIONXML; its own
                // output is not checked, only the view read back below, which must have changed
                // from Grid to List.
                obj_Dam.Dam("UserDAMPesonalization", "UpdateUserDAMPesonalization",
                    "<USERDAMPERSONALIZATION><USERDAMPERSONALIZATIONID>" + str_ID + "</USERDAMPERSONALIZATIONID><CONFIGURATIONXML><VIEW>List</VIEW></CONFIGURATIONXML></USERDAMPERSONALIZATION>");
                Assert.Contains("<VIEW>List</VIEW>", obj_Dam.Dam("UserDAMPesonalization", "GetUserCatalogerPreferences", ""));
            }
        }

        [Fact]
        public void SecurityPolicyIsCreatedUpdatedAndDeleted()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // An empty {0} makes this a create: a policy named Editors with read permission
                // for group 8, whose new ID comes from the SecurityPolicyXML output.
                string str_Created = InfraInstall.Value(obj_Dam.Dam("SecurityPolicy", "CreateSecurityPolicy", string.Format(POLICY, "", "Editors", "DW_READ_PERMISSION")), "SecurityPolicyXML");
                string str_ID = System.Text.RegularExpressions.Regex.Match(str_Created, "<SECURITYPOLICYID>(\\d+)<").Groups[1].Value;
                Assert.Contains("<POLICYNAME>Editors</POLICYNAME>", obj_Dam.Dam("DAMSearch", "GetSecurityPolicyDetails", str_ID, ""));

                // The update names the same ID and changes both the name and the READ right, so
                // both Writers and DW_MODIFY_PERMISSION must show in the details read back next.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("SecurityPolicy", "UpdateSecurityPolicy",
                    string.Format(POLICY, "<SECURITYPOLICYID>" + str_ID + "</SECURITYPOLICYID>", "Writers", "DW_MODIFY_PERMISSION")), "RETURN"));
                string str_Details = obj_Dam.Dam("DAMSearch", "GetSecurityPolicyDetails", str_ID, "");
                Assert.Contains("<POLICYNAME>Writers</POLICYNAME>", str_Details);
                Assert.Contains("DW_MODIFY_PERMISSION", str_Details);

                // Deletion takes the ID inside a SECURITYPOLICYCOLLECTION wrapper rather than as a
                // bare argument.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("SecurityPolicy", "DeleteSecurityPolicy",
                    "<SECURITYPOLICYCOLLECTION><SECURITYPOLICY><SECURITYPOLICYID>" + str_ID + "</SECURITYPOLICYID></SECURITYPOLICY></SECURITYPOLICYCOLLECTION>"), "RETURN"));
                // After deletion the details call still answers, but its SecurityPolicyDetails
                // output must hold no SECURITYPOLICY element.
                Assert.DoesNotContain("<SECURITYPOLICY>", InfraInstall.Value(obj_Dam.Dam("DAMSearch", "GetSecurityPolicyDetails", str_ID, ""), "SecurityPolicyDetails"));
            }
        }

        [Fact]
        public void UpdatedPolicyGrantsItsNewGroupOnTheSectionsThatUseIt()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Policy 2000 is updated with no create step in this test, so it has to exist in
                // the fixture's store already; the new READ right is DW_READ_PERMISSION for group
                // 8.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("SecurityPolicy", "UpdateSecurityPolicy",
                    string.Format(POLICY, "<SECURITYPOLICYID>2000</SECURITYPOLICYID>", "DefaultSP", "DW_READ_PERMISSION")), "RETURN"));
                // The whole store text must hold exactly two GROUP entries for accessor 8 after
                // the update, the sections the test name refers to; any other such entry anywhere
                // in the store would change this count.
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(obj_Dam.Store, "<ACCESSORTYPE>GROUP</ACCESSORTYPE>\\s*<ACCESSORID>8</ACCESSORID>").Count);
            }
        }

        [Fact]
        public void PolicyUpdateThatDropsAGroupKeepsTheOtherEntriesOfTheAccessList()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Local template: {0} is the optional ID element and {1} an extra GROUPID inside
                // READ, so the create grants READ to groups 8 and 9 and the update with an empty
                // {1} keeps only group 8.
                string str_Private = "<SECURITYPOLICY>{0}<POLICYNAME>Private</POLICYNAME><POLICYDETAILS><SECURITYPOLICY><READ OMAccessRightValue='READ'><GROUPID>8</GROUPID>{1}</READ>"
                    + "<OWNER_PERMISSION OMAccessRightValue='FULLCONTROL'/><EVERYONE_PERMISSION OMAccessRightValue='NOACCESS'/><DW_COMPLETE_ACCESS OMAccessRightValue='FULLCONTROL'/>"
                    + "</SECURITYPOLICY></POLICYDETAILS></SECURITYPOLICY>";
                // The ID is scraped from the raw create output rather than from a named output
                // value.
                string str_ID = System.Text.RegularExpressions.Regex.Match(obj_Dam.Dam("SecurityPolicy", "CreateSecurityPolicy", string.Format(str_Private, "", "<GROUPID>9</GROUPID>")),
                    "<SECURITYPOLICYID>(\\d+)<").Groups[1].Value;
                // Applies the new policy through Section.SetAccessRights with 2007, 102 and
                // SECTIONONLY, after which the store must list a GROUP entry for accessor 9.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Section", "SetAccessRights", "2007", "102", str_ID, "SECTIONONLY"), "RETURN"));
                Assert.Matches("<ACCESSORTYPE>GROUP</ACCESSORTYPE>\\s*<ACCESSORID>9</ACCESSORID>", obj_Dam.Store);

                // Dropping group 9 must remove only that entry: the checks below demand that group
                // 8's READ entry, the FULLCONTROL entry for user 102 and the NOACCESS entry for
                // EVERYONE all remain.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("SecurityPolicy", "UpdateSecurityPolicy",
                    string.Format(str_Private, "<SECURITYPOLICYID>" + str_ID + "</SECURITYPOLICYID>", "")), "RETURN"));
                // One snapshot of the store serves all four checks.
                string str_Store = obj_Dam.Store;
                Assert.DoesNotMatch("<ACCESSORTYPE>GROUP</ACCESSORTYPE>\\s*<ACCESSORID>9</ACCESSORID>", str_Store);
                Assert.Matches("<PRIVILEGENAME>READ</PRIVILEGENAME>\\s*<ACCESSORTYPE>GROUP</ACCESSORTYPE>\\s*<ACCESSORID>8</ACCESSORID>", str_Store);
                Assert.Matches("<PRIVILEGENAME>FULLCONTROL</PRIVILEGENAME>\\s*<ACCESSORTYPE>USER</ACCESSORTYPE>\\s*<ACCESSORID>102</ACCESSORID>", str_Store);
                Assert.Matches("<PRIVILEGENAME>NOACCESS</PRIVILEGENAME>\\s*<ACCESSORTYPE>EVERYONE</ACCESSORTYPE>", str_Store);
            }
        }

        [Fact]
        public void UpdateSecurityPolicyWithoutPolicyIdIsRefused()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // The shared template with an empty {0} sends no SECURITYPOLICYID to the update,
                // and RETURN must then carry the named failure code instead of "(null)".
                string str_Out = obj_Dam.Dam("SecurityPolicy", "UpdateSecurityPolicy", string.Format(POLICY, "", "Nameless", "DW_READ_PERMISSION"));
                Assert.Contains("DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED", InfraInstall.Value(str_Out, "RETURN"));
            }
        }

        [Fact]
        public void VaultIsCreatedSizedRenamedAndDeleted()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // The mount point lies under the fixture's Root so that the directory the vault
                // makes can be checked on disk.
                string str_Mount = obj_Dam.Install.Root + "/vaults/Photos";
                // Creates a USER vault under policy 2000 at that mount point; the VaultXML output
                // supplies the new vault's ID.
                string str_Vault = InfraInstall.Value(obj_Dam.Dam("Vault", "CreateVault", "<VAULT><NAME>Photos</NAME><VAULTTYPE>USER</VAULTTYPE><MOUNTPOINT>" + str_Mount +
                    "</MOUNTPOINT><VAULT_SECURITYPOLICY>2000</VAULT_SECURITYPOLICY></VAULT>"), "VaultXML");
                string str_ID = System.Text.RegularExpressions.Regex.Match(str_Vault, "<VAULTID>(\\d+)<").Groups[1].Value;
                // Creating the vault must both make the mount directory and store a
                // VAULT_ROOTSECTION relation.
                Assert.True(Directory.Exists(str_Mount));
                Assert.Contains("<VAULT_ROOTSECTION TYPE=\"RELATION\">", obj_Dam.Store);

                // Ten bytes written straight into the mount point make the expected TOTALUSEDSPACE
                // exactly 10, so the figure reflects the files on disk when it is asked for.
                File.WriteAllText(str_Mount + "/a.txt", "0123456789");
                Assert.Contains("<TOTALUSEDSPACE>10</TOTALUSEDSPACE>", obj_Dam.Dam("Vault", "PrepareTotalUsedDiskSpaceXml", str_ID, "VAULT", ""));

                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Vault", "UpdateVault", "<VAULT><VAULTID>" + str_ID + "</VAULTID><NAME>Pictures</NAME></VAULT>"), "RETURN"));
                // Carriage returns are stripped so the match on a newline and four spaces holds
                // whatever line ending the store uses; the renamed vault must carry Pictures as
                // both NAME and PATH.
                Assert.Contains("<NAME>Pictures</NAME>\n    <PATH>Pictures</PATH>", obj_Dam.Store.Replace("\r", ""));

                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Vault", "DeleteVault", str_ID), "RETURN"));
                // Once deleted, no VAULTID element with this ID may remain anywhere in the store.
                Assert.DoesNotContain("<VAULTID>" + str_ID + "</VAULTID>", obj_Dam.Store);
            }
        }
    }
}
