/*
 * Runs the Collection, RecycleBin, Vault and DAMSearch engine classes for Acme. Each test builds
 * and disposes its own CollInstall. It then checks three things: each call's RETURN value, which
 * is "(null)" on success; error codes in the raw output; and the entity store text afterwards.
 * Most tests act on the fixture's collection 2004 (Seaside, owned by administrator 102) and its
 * assets 2002 (Sunrise.jpg) and 2003 (Harbour.jpg). Several tests repeat a call as user 2006 to
 * see it refused.
 */
using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>Collections and the recycle bin, run for Acme through the engine example.</summary>
    public class CollectionTests
    {
        /// <summary>
        /// A collection list that names only 2004. It is passed to the mark, restore, move and
        /// delete calls.
        /// </summary>
        private const string LIST = "<COLLECTIONLIST><COLLECTION><COLLECTIONID>2004</COLLECTIONID></COLLECTION></COLLECTIONLIST>";
        /// <summary>
        /// Format template whose {0} takes one asset ID. For example, string.Format(ASSET, "2003")
        /// gives a list holding only Harbour.jpg.
        /// </summary>
        private const string ASSET = "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>{0}</DIGITALASSETID></DIGITALASSET></DIGITALASSETCOLLECTION>";

        /// <summary>
        /// Lists a collection's assets through DAMSearch.GetCollectionAssets, asking for the
        /// DIGITALASSET relation, and keeps only the CollectionAssets value. An empty collection
        /// gives an empty SEARCHOUTPUTXML element, which the remove step relies on.
        /// </summary>
        private static string Assets(CollInstall obj_Dam, string str_CollectionID)
        {
            return InfraInstall.Value(obj_Dam.Dam("DAMSearch", "GetCollectionAssets", str_CollectionID, "<COLLECTIONCONTENTS><DIGITALASSET/></COLLECTIONCONTENTS>", ""), "CollectionAssets");
        }

        [Fact]
        public void CollectionIsCreatedInASectionAndUpdated()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Creates Boats with PARENTID='TRUE' on section 2007 (Archive) and reads the new
                // ID back with a regex. The input names no owner, yet the reply must show the
                // caller 102 as owner, and the store must link the section to the new ID.
                string str_Created = InfraInstall.Value(obj_Dam.Dam("Collection", "CreateCollection",
                    "<COLLECTION><NAME>Boats</NAME><MARKEDASDELETED>0</MARKEDASDELETED><SECTION_COLLECTION TYPE='RELATION' PARENTID='TRUE'>2007</SECTION_COLLECTION></COLLECTION>"), "CollectionXML");
                string str_ID = System.Text.RegularExpressions.Regex.Match(str_Created, "<COLLECTIONID>(\\d+)<").Groups[1].Value;
                Assert.Contains("<COLLECTION_OWNER TYPE=\"RELATION\">102</COLLECTION_OWNER>", str_Created);
                Assert.Contains("<SECTION_COLLECTION TYPE=\"RELATION\">" + str_ID + "</SECTION_COLLECTION>", obj_Dam.Store);

                // The update sends only the ID and the new NAME; success is then checked in the
                // stored text, not in the reply.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "UpdateCollection",
                    "<COLLECTION><COLLECTIONID>" + str_ID + "</COLLECTIONID><NAME>Ships</NAME></COLLECTION>"), "RETURN"));
                Assert.Contains("<NAME>Ships</NAME>", obj_Dam.Store);
            }
        }

        [Fact]
        public void VaultHoldingACollectionMadeWithoutItsDeletedFlagIsNotDeleted()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Creates a new vault, then finds its root section by matching lazily from the
                // vault's ID to the first VAULT_ROOTSECTION after it in the store.
                string str_Vault = InfraInstall.Value(obj_Dam.Dam("Vault", "CreateVault", "<VAULT><NAME>Photos</NAME><VAULTTYPE>USER</VAULTTYPE><MOUNTPOINT>" + obj_Dam.Install.Root
                    + "/vaults/Photos</MOUNTPOINT><VAULT_SECURITYPOLICY>2000</VAULT_SECURITYPOLICY></VAULT>"), "VaultXML");
                string str_ID = System.Text.RegularExpressions.Regex.Match(str_Vault, "<VAULTID>(\\d+)<").Groups[1].Value;
                string str_Root = System.Text.RegularExpressions.Regex.Match(obj_Dam.Store, "<VAULTID>" + str_ID + "</VAULTID>[\\s\\S]*?<VAULT_ROOTSECTION TYPE=\"RELATION\">(\\d+)<").Groups[1].Value;
                // Unlike the first test, this collection carries no MARKEDASDELETED. DeleteVault
                // must still count it as content and refuse with VAULTNOTEMPTY.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "CreateCollection",
                    "<COLLECTION><NAME>Boats</NAME><SECTION_COLLECTION TYPE='RELATION' PARENTID='TRUE'>" + str_Root + "</SECTION_COLLECTION></COLLECTION>"), "RETURN"));
                Assert.Contains("DAMENGINE_VAULT_VAULTNOTEMPTY", obj_Dam.Dam("Vault", "DeleteVault", str_ID));
            }
        }

        [Fact]
        public void CreateCollectionWithoutSectionIsRefused()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // No SECTION_COLLECTION is given at all, so creation must fail with the
                // section-missing code.
                Assert.Contains("DAMENGINE_COLLECTION_SECTIONNODEDOESNOTEXISTS", obj_Dam.Dam("Collection", "CreateCollection", "<COLLECTION><NAME>Boats</NAME></COLLECTION>"));
            }
        }

        [Fact]
        public void AssetsAreAddedRemovedAndPastedFromTheCart()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Adding and then removing 2003 leaves the collection empty before the paste
                // steps.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "AddToCollection", "2004", string.Format(ASSET, "2003")), "RETURN"));
                Assert.Contains("Harbour.jpg", Assets(obj_Dam, "2004"));

                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "RemoveFromCollection", "2004", string.Format(ASSET, "2003")), "RETURN"));
                Assert.Equal("<SEARCHOUTPUTXML></SEARCHOUTPUTXML>", Assets(obj_Dam, "2004"));

                // With an asset list, only 2002 is pasted, although cart 2005 holds both assets.
                // Without a list (the second paste) the whole cart is pasted. Exactly two
                // DIGITALASSETID elements must result, so 2002 is not added twice.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "PasteFromCart", "2004", string.Format(ASSET, "2002")), "RETURN"));
                string str_Assets = Assets(obj_Dam, "2004");
                Assert.Contains("Sunrise.jpg", str_Assets);
                Assert.DoesNotContain("Harbour.jpg", str_Assets);

                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "PasteFromCart", "2004"), "RETURN"));
                str_Assets = Assets(obj_Dam, "2004");
                Assert.Contains("Harbour.jpg", str_Assets);
                Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(str_Assets, "<DIGITALASSETID>").Count);
            }
        }

        [Fact]
        public void PasteFromCartIntoACollectionTheUserMayNotChangeIsRefused()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Collection 2004 is owned by 102, and DefaultSP grants everyone else only
                // DW_READ_PERMISSION. The refused paste must leave Sunrise.jpg out of the
                // collection.
                Assert.Contains("DAMENGINE_COLLECTION_ACCESSDENIED", obj_Dam.RunAs(CollInstall.NONADMIN, "Collection", "PasteFromCart", "2004", string.Format(ASSET, "2002")));
                Assert.DoesNotContain("Sunrise.jpg", Assets(obj_Dam, "2004"));
            }
        }

        [Fact]
        public void CollectionIsMarkedForDeleteRestoredAndPermanentlyDeleted()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Marking for delete links 2004 into the recycle bin. Restore is then refused for
                // 2006 but allowed for 102, and the allowed restore removes the
                // RECYCLEBIN_COLLECTION link.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "MarkCollectionForDelete", LIST), "RETURN"));
                Assert.Contains("<RECYCLEBIN_COLLECTION TYPE=\"RELATION\">2004</RECYCLEBIN_COLLECTION>", obj_Dam.Store);

                Assert.Contains("DAMENGINE_SECTION_RESTORECOLLECTIONS_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP",
                    obj_Dam.RunAs(CollInstall.NONADMIN, "Collection", "RestoreCollections", LIST));
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "RestoreCollections", LIST), "RETURN"));
                Assert.DoesNotContain("<RECYCLEBIN_COLLECTION", obj_Dam.Store);

                // The collection is put back in the bin first. Permanent delete keeps the record
                // and sets its MARKEDASDELETED to 2.
                obj_Dam.Dam("Collection", "MarkCollectionForDelete", LIST);
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("RecycleBin", "MarkForPermanentDelete",
                    "<RECYCLEBIN><COLLECTIONIDCOLLECTION><COLLECTIONID>2004</COLLECTIONID></COLLECTIONIDCOLLECTION></RECYCLEBIN>"), "RETURN"));
                // Carriage returns are stripped so that the multi-line match, with \n and
                // four-space indents, holds whatever line endings the store is written with.
                Assert.Contains("<COLLECTIONID>2004</COLLECTIONID>\n    <NAME>Seaside</NAME>\n    <MARKEDASDELETED>2</MARKEDASDELETED>", obj_Dam.Store.Replace("\r", ""));
            }
        }

        [Fact]
        public void RecycleBinIsEmptiedByAnAdministratorOnly()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Puts the collection in the bin so that emptying it has a record to mark. The
                // non-administrator's attempt must fail before the administrator's succeeds.
                obj_Dam.Dam("Collection", "MarkCollectionForDelete", LIST);
                Assert.Contains("DAMENGINE_RECYCLEBIN_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", obj_Dam.RunAs(CollInstall.NONADMIN, "RecycleBin", "MarkAllForPermanentDelete"));
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("RecycleBin", "MarkAllForPermanentDelete"), "RETURN"));
                Assert.Contains("<MARKEDASDELETED>2</MARKEDASDELETED>", obj_Dam.Store);
            }
        }

        [Fact]
        public void MoveCollectionNeedsCreateRightOnTheTargetSection()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // The administrator may move 2004 into Archive (2007), while 2006 gets the
                // collection's access-denied code.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "MoveCollection", "2007", LIST), "RETURN"));
                Assert.Contains("DAMENGINE_COLLECTION_ACCESSDENIED", obj_Dam.RunAs(CollInstall.NONADMIN, "Collection", "MoveCollection", "2007", LIST));
            }
        }

        [Fact]
        public void CollectionChangesOwnerAndIsDeleted()
        {
            using (CollInstall obj_Dam = new CollInstall())
            {
                // Hands ownership to 2006 and checks the store. DeleteCollection then removes the
                // record entirely, unlike permanent delete, which leaves it marked 2.
                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "ChangeCollectionOwner", "2004", CollInstall.NONADMIN), "RETURN"));
                Assert.Contains("<COLLECTION_OWNER TYPE=\"RELATION\">2006</COLLECTION_OWNER>", obj_Dam.Store);

                Assert.Equal("(null)", InfraInstall.Value(obj_Dam.Dam("Collection", "DeleteCollection", LIST), "RETURN"));
                Assert.DoesNotContain("<COLLECTIONID>2004</COLLECTIONID>", obj_Dam.Store);
            }
        }
    }
}
