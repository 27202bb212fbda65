/*
 * Exercises the DAM engine's DigitalAsset operations end to end. Each test builds its own
 * AssetInstall and performs an operation through its helpers. It then reads the stored asset back
 * in a separate lookup and asserts on fragments of the returned XML. A result of "(null)" means
 * the call reported no error, and failures are checked by the error code contained in the output.
 * Several tests address assets by fixed IDs such as 31 and 35 and by fixed file names, so they
 * depend on how a fresh install numbers new records.
 */
using System.IO;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>Part 002's DigitalAsset jobs run through the engine example on a copy of install/; each result is seen in a later search.</summary>
    public class DigitalAssetTests
    {
        /// <summary>
        /// Root element name that AssetInstall.Ids wraps around the asset IDs for the operations
        /// taking a DIGITALASSETCOLLECTION; the expiry calls use ENTITYCOLLECTION instead.
        /// </summary>
        private const string COLLECTION = "DIGITALASSETCOLLECTION";

        [Fact]
        public void CreateDigitalAssetStoresTheAssetAndMovesItsFileIntoTheVault()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                // The description passed as extra XML must come back unchanged in the later
                // lookup. That lookup also asks for the section and current original rendition
                // relations, so both appear in the result.
                string str_ID = obj.Create(obj.AssetXml("photo.txt", "<DESCRIPTION>Sunset</DESCRIPTION>"));
                string str_Found = obj.Asset(str_ID, "SECTION_DIGITALASSET", "DIGITALASSET_CURRENTORIGINALRENDITION");
                Assert.Contains("<DESCRIPTION>Sunset</DESCRIPTION>", str_Found);
                Assert.Contains("<SECTIONID>21</SECTIONID>", str_Found);
                // The stored rendition is renamed on check-in, with .Original.33.TXT after the
                // file name, and the vault file is checked under that name below.
                Assert.Contains("<NAME>photo.txt.Original.33.TXT</NAME>", str_Found);
                Assert.True(File.Exists(obj.Install.InstallDir + "Vaults/Main/photo.txt.Original.33.TXT"));
                // The source file under the root's in folder must be gone, so the file is moved
                // into the vault, not copied.
                Assert.False(File.Exists(obj.Install.Root + "/in/photo.txt"));
            }
        }

        [Fact]
        public void CreateDigitalAssetChecksAnAssetIntoMyFilesOfAFreshInstall()
        {
            using (AssetInstall obj = new AssetInstall(false))
            {
                // Replace swaps every >21< in the asset XML, so the asset is filed under section
                // 20 instead of 21, the section a default asset lands in. On this install built
                // with false, that check-in must still succeed.
                string str_ID = obj.Create(obj.AssetXml("photo.txt").Replace(">21<", ">20<"));
                Assert.Contains("<SECTIONID>20</SECTIONID>", obj.Asset(str_ID, "SECTION_DIGITALASSET"));
            }
        }

        [Fact]
        public void CreatingAnAssetOfTheSameNameAddsAVersionWithItsChildrenAndAFrozenAssetRefusesIt()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                // Wraps the child's asset XML in PARENT_CHILDASSET. Inserted right after the
                // parent's DIGITALASSET_CONTENTREVISION, it becomes part of the parent asset's
                // XML.
                string str_Child = obj.AssetXml("kid.txt").Replace("<DIGITALASSET>", "<PARENT_CHILDASSET><DIGITALASSET>") + "</PARENT_CHILDASSET>";
                // A second create under the same name must return the existing asset's ID instead
                // of a new one; this is how a version is added.
                Assert.Equal(str_ID, obj.Create(obj.AssetXml("photo.txt").Replace("</DIGITALASSET_CONTENTREVISION>", "</DIGITALASSET_CONTENTREVISION>" + str_Child)));
                string str_Found = obj.Asset(str_ID, "DIGITALASSET_CONTENTREVISION");
                // Worked numbers: the first create stores version 1 with NEXTVERSIONNUMBER 2. The
                // second gives the new revision VERSIONNUMBER 2 and moves the counter on to 3, and
                // the attached child sets HASCHILDS to 1.
                Assert.Contains("<VERSIONNUMBER>2</VERSIONNUMBER>", str_Found);
                Assert.Contains("<NEXTVERSIONNUMBER>3</NEXTVERSIONNUMBER>", str_Found);
                Assert.Contains("<HASCHILDS>1</HASCHILDS>", str_Found);

                // After Freeze succeeds, the same-name create that added a version above is
                // refused with the frozen error code instead of returning the ID.
                Assert.Equal("(null)", obj.Da("Freeze", AssetInstall.Ids(COLLECTION, str_ID)));
                Assert.Contains("DAMENGINE_DIGITALASSET_DIGITALASSETISFROZEN_CREATEVERSIONFAILED", obj.Da("CreateDigitalAsset", "true", obj.AssetXml("photo.txt")));
            }
        }

        [Fact]
        public void CreateWithFacetInfoValidationNeedsTheMandatoryFacetAndReportsUndeclaredFields()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                // Without any keyword facet, the validating create fails on the mandatory facet;
                // GetDefaultFacetSettings lists KEYWORD as mandatory.
                Assert.Contains("DAMENGINE_DIGITALASSET_MANDATORYFACETNOTASSOCIATED", obj.Da("CreateDigitalAssetWithFacetInfoValidation", "true", obj.AssetXml("a.txt")));
                string str_Return = obj.Da("CreateDigitalAssetWithFacetInfoValidation", "true",
                    obj.AssetXml("a.txt", "<DIGITALASSET_KEYWORDS><KEYWORD><KEYWORDNAME>sun</KEYWORDNAME><COLOR>red</COLOR></KEYWORD></DIGITALASSET_KEYWORDS>"));
                // COLOR is no declared KEYWORD field, so the call reports the validation failure
                // and names the field. The asset is still stored, since the lookup of ID 31 finds
                // its keyword.
                Assert.Contains("DAMENGINE_DIGITALASSET_FACETINFOVALIDATIONFAILED", str_Return);
                Assert.Contains("COLOR", str_Return);
                Assert.Contains("<KEYWORDNAME>sun</KEYWORDNAME>", obj.Asset("31", "DIGITALASSET_KEYWORDS"));
            }
        }

        [Fact]
        public void AVersionOverwritingASeriesFacetMatchesEachKeyedRecordToItsOwnStoredRecord()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                // Edits this install's object model so that DIGITALASSET_KEYWORDS becomes a series
                // relationship. It also adds an XMPMETADATA facet type and its relationship before
                // the closing OBJECTMODEL tag.
                string str_Model = obj.Install.InstallDir + "Configuration/XML/OMRelationships.xml";
                File.WriteAllText(str_Model, File.ReadAllText(str_Model).Replace("Name=\"DIGITALASSET_KEYWORDS\"", "Name=\"DIGITALASSET_KEYWORDS\" IsSeries=\"True\"")
                    .Replace("</OBJECTMODEL>", "<TYPE Name=\"XMPMETADATA\" ObjectType=\"FACET\" /><RELATIONSHIP Name=\"DIGITALASSET_XMPMETADATA\" Container=\"DIGITALASSET\" Contains=\"XMPMETADATA\" /></OBJECTMODEL>"));
                string str_Tenant = obj.Install.InstallDir + "Acme/Configuration/XML/Acme.xml";
                // Turns on facet overwriting during versioning for tenant Acme by inserting the
                // setting before the CATALOGER closing tag.
                File.WriteAllText(str_Tenant, File.ReadAllText(str_Tenant).Replace("</CATALOGER>", "<OVERWRITEFACETSDURINGVERSIONING>TRUE</OVERWRITEFACETSDURINGVERSIONING></CATALOGER>"));
                string str_ID = obj.Create(obj.AssetXml("a.txt"));
                // The versioning create carries a keyword with its own KEYWORDID 99 and an ICON
                // file entry, and the stored record keeps that key.
                Assert.Equal(str_ID, obj.Create(obj.AssetXml("a.txt", "<DIGITALASSET_KEYWORDS><KEYWORD><KEYWORDID>99</KEYWORDID><KEYWORDNAME>sun</KEYWORDNAME><FILESYSTEM><FILE><FIELDNAME>ICON</FIELDNAME></FILE></FILESYSTEM></KEYWORD></DIGITALASSET_KEYWORDS>")));
                Assert.Contains("<KEYWORDID>99</KEYWORDID><KEYWORDNAME>sun</KEYWORDNAME>", obj.Asset(str_ID, "DIGITALASSET_KEYWORDS"));
                // Beside a stored record, a new one keeps its key; each keyed record is then matched to its own stored record.
                string str_Moon = "<KEYWORD><KEYWORDID>98</KEYWORDID><KEYWORDNAME>moon</KEYWORDNAME><FILESYSTEM><FILE><FIELDNAME>ICON</FIELDNAME><OBJECTID>0</OBJECTID></FILE></FILESYSTEM></KEYWORD>";
                // Adds moon with key 98 beside the stored sun record, then sends the same two keys
                // again with moon renamed to star.
                obj.Create(obj.AssetXml("a.txt", "<DIGITALASSET_KEYWORDS><KEYWORD><KEYWORDID>99</KEYWORDID><KEYWORDNAME>sun</KEYWORDNAME></KEYWORD>" + str_Moon + "</DIGITALASSET_KEYWORDS>"));
                obj.Create(obj.AssetXml("a.txt", "<DIGITALASSET_KEYWORDS><KEYWORD><KEYWORDID>99</KEYWORDID><KEYWORDNAME>sun</KEYWORDNAME></KEYWORD>" + str_Moon.Replace("moon", "star") + "</DIGITALASSET_KEYWORDS>"));
                // Key 98 must end up named star rather than overwriting sun. Its ICON file entry,
                // sent with OBJECTID 0, is stored with Operation CREATE and OBJECTID 98, the key
                // of its own record.
                Assert.Contains("<KEYWORDID>98</KEYWORDID><KEYWORDNAME>star</KEYWORDNAME><FILESYSTEM><FILE Operation=\"CREATE\"><FIELDNAME>ICON</FIELDNAME><OBJECTID>98</OBJECTID>", obj.Asset(str_ID, "DIGITALASSET_KEYWORDS"));
            }
        }

        [Fact]
        public void GetDefaultFacetSettingsListsTheConfiguredFacetTypes()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                // The three empty strings fill the method's parameters, and the results are read
                // from obj.Last by output name.
                obj.Da("GetDefaultFacetSettings", "", "", "");
                // Both lists hold the single configured facet type KEYWORD between $AL$ markers.
                Assert.Equal("$AL$KEYWORD$AL$", Infra.InfraInstall.Value(obj.Last, "str_IsMandatoryInfo"));
                Assert.Equal("$AL$KEYWORD$AL$", Infra.InfraInstall.Value(obj.Last, "str_ShowInDrpDwnFacets"));
            }
        }

        [Fact]
        public void UpdateDigitalAssetChangesItsFieldsAndIsRefusedToAnotherUserAndOnceExpired()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                // An update XML carrying just the ID and DESCRIPTION is enough to change the
                // description.
                Assert.Equal("(null)", obj.Da("UpdateDigitalAsset", "<DIGITALASSET><DIGITALASSETID>" + str_ID + "</DIGITALASSETID><DESCRIPTION>Dawn</DESCRIPTION></DIGITALASSET>"));
                Assert.Contains("<DESCRIPTION>Dawn</DESCRIPTION>", obj.Asset(str_ID));

                // Run as user 103 through the --user switch, the same update is refused with an
                // access-denied code.
                Assert.Contains("ACCESSDENIED", obj.Da("--user", "103", "UpdateDigitalAsset", "<DIGITALASSET><DIGITALASSETID>" + str_ID + "</DIGITALASSETID><DESCRIPTION>X</DESCRIPTION></DIGITALASSET>"));
                Assert.Equal("(null)", obj.Da("MarkDigitalAssetAsExpired", AssetInstall.Ids("ENTITYCOLLECTION", str_ID)));
                // Once the asset is marked expired, the administrator's update is refused too. The
                // description stays Dawn, so neither refused update wrote anything.
                Assert.Contains("EXPIRED", obj.Da("UpdateDigitalAsset", "<DIGITALASSET><DIGITALASSETID>" + str_ID + "</DIGITALASSETID><DESCRIPTION>X</DESCRIPTION></DIGITALASSET>"));
                Assert.Contains("<DESCRIPTION>Dawn</DESCRIPTION>", obj.Asset(str_ID));
            }
        }

        [Fact]
        public void AnotherUserWithoutCreateRightIsRefusedANewAsset()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                // User 103 is refused the create. The lookup of ID 31 then returns an empty
                // collection, showing that no asset was stored.
                Assert.Contains("DAMENGINE_DIGITALASSET_ACCESSDENIED", obj.Da("--user", "103", "CreateDigitalAsset", "true", obj.AssetXml("photo.txt")));
                Assert.Equal("<DIGITALASSETCOLLECTION></DIGITALASSETCOLLECTION>", obj.Asset("31"));
            }
        }

        [Fact]
        public void LockAndUnLock()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                // Lock records who locked the asset: the lookup includes DIGITALASSET_LOCKEDBY,
                // which must name user 102, the administrator the calls run as.
                Assert.Equal("(null)", obj.Da("Lock", AssetInstall.Ids(COLLECTION, str_ID)));
                string str_Found = obj.Asset(str_ID, "DIGITALASSET_LOCKEDBY");
                Assert.Contains("<ISLOCKED>1</ISLOCKED>", str_Found);
                Assert.Contains("<DIGITALASSET_LOCKEDBY><USER><USERID>102</USERID>", str_Found);
                // UnLock both resets ISLOCKED to 0 and empties the LOCKEDBY relation.
                Assert.Equal("(null)", obj.Da("UnLock", AssetInstall.Ids(COLLECTION, str_ID)));
                str_Found = obj.Asset(str_ID, "DIGITALASSET_LOCKEDBY");
                Assert.Contains("<ISLOCKED>0</ISLOCKED>", str_Found);
                Assert.Contains("<DIGITALASSET_LOCKEDBY></DIGITALASSET_LOCKEDBY>", str_Found);
            }
        }

        [Fact]
        public void FreezeAndUnFreeze()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                // Freeze and UnFreeze mirror Lock and UnLock: the flag goes to 1 and back to 0,
                // and UnFreeze also empties DIGITALASSET_FROZENBY.
                Assert.Equal("(null)", obj.Da("Freeze", AssetInstall.Ids(COLLECTION, str_ID)));
                Assert.Contains("<ISFROZEN>1</ISFROZEN>", obj.Asset(str_ID));
                Assert.Equal("(null)", obj.Da("UnFreeze", AssetInstall.Ids(COLLECTION, str_ID)));
                string str_Found = obj.Asset(str_ID, "DIGITALASSET_FROZENBY");
                Assert.Contains("<ISFROZEN>0</ISFROZEN>", str_Found);
                Assert.Contains("<DIGITALASSET_FROZENBY></DIGITALASSET_FROZENBY>", str_Found);
            }
        }

        [Fact]
        public void AChildAssetIsMarkedForDeleteAndRestoredWithItsParentsChildFlag()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_Child = obj.AssetXml("kid.txt").Replace("<DIGITALASSET>", "<PARENT_CHILDASSET><DIGITALASSET>") + "</PARENT_CHILDASSET>";
                string str_Parent = obj.Create(obj.AssetXml("parent.txt").Replace("</DIGITALASSET_CONTENTREVISION>", "</DIGITALASSET_CONTENTREVISION>" + str_Child));
                Assert.Contains("<HASCHILDS>1</HASCHILDS>", obj.Asset(str_Parent));

                // 35 is taken as the child asset's ID; the asserts on the parent's HASCHILDS only
                // hold if that is the child created above.
                Assert.Equal("(null)", obj.Da("MarkDigitalAssetForDelete", AssetInstall.Ids(COLLECTION, "35")));
                Assert.Contains("<MARKEDASDELETED>1</MARKEDASDELETED>", obj.Asset("35"));
                // Marking the only child for delete clears the parent's HASCHILDS, and restoring
                // it sets the flag back to 1.
                Assert.Contains("<HASCHILDS>0</HASCHILDS>", obj.Asset(str_Parent));

                Assert.Equal("(null)", obj.Da("RestoreDigitalAssets", AssetInstall.Ids(COLLECTION, "35")));
                Assert.Contains("<MARKEDASDELETED>0</MARKEDASDELETED>", obj.Asset("35"));
                Assert.Contains("<HASCHILDS>1</HASCHILDS>", obj.Asset(str_Parent));
            }
        }

        [Fact]
        public void MarkForPermanentDeleteTakesOnlyAssetsInTheRecycleBin()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_Binned = obj.Create(obj.AssetXml("a.txt"));
                string str_Live = obj.Create(obj.AssetXml("b.txt"));
                obj.Da("MarkDigitalAssetForDelete", AssetInstall.Ids(COLLECTION, str_Binned));
                // Calls the RecycleBin class directly with both IDs joined by a comma in one
                // DIGITALASSETID element; RETURN is read out of the example's output.
                Assert.Equal("(null)", Infra.InfraInstall.Value(obj.Install.RunAs(null, Infra.InfraInstall.DAM, "RecycleBin", "MarkForPermanentDelete",
                    "<RECYCLEBIN><DIGITALASSETIDCOLLECTION><DIGITALASSETID>" + str_Binned + "," + str_Live + "</DIGITALASSETID></DIGITALASSETIDCOLLECTION></RECYCLEBIN>"), "RETURN"));
                // MARKEDASDELETED is 0 for a live asset, 1 after MarkDigitalAssetForDelete and 2
                // once marked for permanent delete. The live asset listed beside the binned one
                // stays at 0.
                Assert.Contains("<MARKEDASDELETED>2</MARKEDASDELETED>", obj.Asset(str_Binned));
                Assert.Contains("<MARKEDASDELETED>0</MARKEDASDELETED>", obj.Asset(str_Live));
            }
        }

        [Fact]
        public void DisAssociateParentChild()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_Child = obj.AssetXml("kid.txt").Replace("<DIGITALASSET>", "<PARENT_CHILDASSET><DIGITALASSET>") + "</PARENT_CHILDASSET>";
                string str_Parent = obj.Create(obj.AssetXml("parent.txt").Replace("</DIGITALASSET_CONTENTREVISION>", "</DIGITALASSET_CONTENTREVISION>" + str_Child));
                // The second argument names the child by ID 35 inside a bare DIGITALASSETID
                // element. Afterwards the child has ISCHILD 0 and the parent HASCHILDS 0.
                Assert.Equal("(null)", obj.Da("DisAssociateParentChild", str_Parent, "<DIGITALASSETID>35</DIGITALASSETID>"));
                Assert.Contains("<ISCHILD>0</ISCHILD>", obj.Asset("35"));
                Assert.Contains("<HASCHILDS>0</HASCHILDS>", obj.Asset(str_Parent));
            }
        }

        [Fact]
        public void DeleteDigitalAsset()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                Assert.Equal("(null)", obj.Da("DeleteDigitalAsset", AssetInstall.Ids(COLLECTION, str_ID), ""));
                // Unlike marking for delete, this removes the asset from the store, so the lookup
                // returns an empty collection.
                Assert.Equal("<DIGITALASSETCOLLECTION></DIGITALASSETCOLLECTION>", obj.Asset(str_ID));
            }
        }

        [Fact]
        public void DeleteAssetsRelatedToFacetSeries()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("a.txt", "<DIGITALASSET_KEYWORDS><KEYWORD><KEYWORDNAME>sun</KEYWORDNAME></KEYWORD></DIGITALASSET_KEYWORDS>"));
                string str_Other = obj.Create(obj.AssetXml("b.txt"));
                // The filter selects assets whose DIGITALASSET_KEYWORDS hold a KEYWORDNAME equal
                // to sun. Only the matching asset goes straight to MARKEDASDELETED 2; the other
                // stays at 0.
                Assert.Equal("(null)", obj.Da("DeleteAssetsRelatedToFacetSeries", "<FILTERLIST><FILTER><EXPRESSION>KEYWORDNAME</EXPRESSION><OPERATOR>EQUALTO</OPERATOR>"
                    + "<EXPRESSIONVALUE>sun</EXPRESSIONVALUE><RELATIONSHIPNAME>DIGITALASSET_KEYWORDS</RELATIONSHIPNAME></FILTER></FILTERLIST>"));
                Assert.Contains("<MARKEDASDELETED>2</MARKEDASDELETED>", obj.Asset(str_ID));
                Assert.Contains("<MARKEDASDELETED>0</MARKEDASDELETED>", obj.Asset(str_Other));
            }
        }

        [Fact]
        public void ChangeDigitalAssetOwner()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                // The new owner appears as the user inside DIGITALASSET_OWNER.
                Assert.Equal("(null)", obj.Da("ChangeDigitalAssetOwner", str_ID, "103"));
                Assert.Contains("<DIGITALASSET_OWNER><USER><USERID>103</USERID>", obj.Asset(str_ID, "DIGITALASSET_OWNER"));
            }
        }

        [Fact]
        public void IncrementDownloadCounts()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                // The first call's result is not checked; after two calls on a new asset, the
                // count must be 2.
                obj.Da("IncrementDownloadCounts", AssetInstall.Ids(COLLECTION, str_ID));
                Assert.Equal("(null)", obj.Da("IncrementDownloadCounts", AssetInstall.Ids(COLLECTION, str_ID)));
                Assert.Contains("<DOWNLOADCOUNT>2</DOWNLOADCOUNT>", obj.Asset(str_ID));
            }
        }

        [Fact]
        public void LinkAndUnLinkAssets()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_A = obj.Create(obj.AssetXml("a.txt"));
                string str_B = obj.Create(obj.AssetXml("b.txt"));
                // {0} is filled with LINKASSET or UNLINKASSET, so the same PEERTOPEER pair of A
                // and B serves both calls. The XML holds no other braces for string.Format to
                // read.
                string str_Pair = "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>" + str_A + "</DIGITALASSETID><{0} TYPE=\"PEERTOPEER\">"
                    + AssetInstall.Ids(COLLECTION, str_B) + "</{0}></DIGITALASSET></DIGITALASSETCOLLECTION>";
                Assert.Equal("(null)", obj.Da("LinkAssets", string.Format(str_Pair, "LINKASSET")));
                // Cutting out B's own opening DIGITALASSET and ID leaves only the linked assets,
                // so finding A's ID proves the link is seen from B's side as well.
                Assert.Contains("<DIGITALASSETID>" + str_A + "</DIGITALASSETID>", obj.Asset(str_B, "DIGITALASSET_LINKASSET").Replace("<DIGITALASSET><DIGITALASSETID>" + str_B, ""));
                Assert.Equal("(null)", obj.Da("UnLinkAssets", string.Format(str_Pair, "UNLINKASSET")));
                // Unlinking empties A's link relation.
                Assert.Contains("<DIGITALASSET_LINKASSET></DIGITALASSET_LINKASSET>", obj.Asset(str_A, "DIGITALASSET_LINKASSET"));
            }
        }

        [Fact]
        public void MarkAndUnMarkAsSourceAssetForLink()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                Assert.Equal("(null)", obj.Da("MarkAsSourceAssetForLink", str_ID));
                // The source asset must show up in cart 25 through CART_ASSETMARKEDFORLINK, and
                // unmarking empties that relation again.
                Assert.Contains("<CARTID>25</CARTID>", obj.Asset(str_ID, "CART_ASSETMARKEDFORLINK"));
                Assert.Equal("(null)", obj.Da("UnMarkAsSourceAssetForLink", str_ID));
                Assert.Contains("<CART_ASSETMARKEDFORLINK></CART_ASSETMARKEDFORLINK>", obj.Asset(str_ID, "CART_ASSETMARKEDFORLINK"));
            }
        }

        [Fact]
        public void MarkDigitalAssetAsExpiredAndReviveAssets()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                // Expiry takes an ENTITYCOLLECTION of IDs and records the administrator in
                // DIGITALASSET_EXPIREDBY.
                Assert.Equal("(null)", obj.Da("MarkDigitalAssetAsExpired", AssetInstall.Ids("ENTITYCOLLECTION", str_ID)));
                string str_Found = obj.Asset(str_ID, "DIGITALASSET_EXPIREDBY");
                Assert.Contains("<ASSETEXPIRED>1</ASSETEXPIRED>", str_Found);
                Assert.Contains("<DIGITALASSET_EXPIREDBY><USER><USERID>102</USERID>", str_Found);

                // Revival is given a new expiry date as day, month and year, plus a reason. The
                // YEAR check below shows that the date is stored with the asset.
                Assert.Equal("(null)", obj.Da("ReviveAssets", "<DIGITALASSETCOLLECTION><EXPIRYDATE><DAY>1</DAY><MONTH>1</MONTH><YEAR>2090</YEAR></EXPIRYDATE>"
                    + "<REASONFORASSETREVIVAL>Needed</REASONFORASSETREVIVAL><DIGITALASSET><DIGITALASSETID>" + str_ID + "</DIGITALASSETID></DIGITALASSET></DIGITALASSETCOLLECTION>"));
                str_Found = obj.Asset(str_ID, "DIGITALASSET_EXPIREDBY", "DIGITALASSET_REVIVEDBY");
                Assert.Contains("<ASSETEXPIRED>0</ASSETEXPIRED>", str_Found);
                Assert.Contains("<YEAR>2090</YEAR>", str_Found);
                // The exact string checks that EXPIREDBY is empty and that REVIVEDBY, which
                // follows it, names user 102.
                Assert.Contains("<DIGITALASSET_EXPIREDBY></DIGITALASSET_EXPIREDBY><DIGITALASSET_REVIVEDBY><USER><USERID>102</USERID>", str_Found);
            }
        }

        [Fact]
        public void MarkDigitalAssetAsExpiredExpiresEveryListedAsset()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_A = obj.Create(obj.AssetXml("a.txt"));
                string str_B = obj.Create(obj.AssetXml("b.txt"));
                // Both IDs go in one collection, and each must be expired, not only the first.
                Assert.Equal("(null)", obj.Da("MarkDigitalAssetAsExpired", AssetInstall.Ids("ENTITYCOLLECTION", str_A, str_B)));
                Assert.Contains("<ASSETEXPIRED>1</ASSETEXPIRED>", obj.Asset(str_A));
                Assert.Contains("<ASSETEXPIRED>1</ASSETEXPIRED>", obj.Asset(str_B));
            }
        }

        [Fact]
        public void MoveThroughTheSectionMoveJobTakesTheAssetAndItsFilesToTheTargetSectionsVault()
        {
            using (AssetInstall obj = new AssetInstall())
            {
                string str_ID = obj.Create(obj.AssetXml("photo.txt"));
                // Adds a second vault 27 mounted at Vaults/Second and a root section 26 in it with
                // zero asset counts. It also adds catalog job 29, whose job details 28 point at
                // the asset with status New.
                obj.Install.AddToStore("<VAULT><VAULTID>27</VAULTID><MOUNTPOINT>Vaults/Second</MOUNTPOINT></VAULT><SECTION><SECTIONID>26</SECTIONID><PATH>Archive</PATH>"
                    + "<ISROOTSECTION>1</ISROOTSECTION><ASSETCOUNTINSECTION>0</ASSETCOUNTINSECTION><ASSETCOUNTINPATH>0</ASSETCOUNTINPATH><SECTION_OWNER TYPE=\"RELATION\">102</SECTION_OWNER>"
                    + "<SECTION_SECURITYPOLICY TYPE=\"RELATION\">20</SECTION_SECURITYPOLICY><SECTION_VAULT TYPE=\"RELATION\">27</SECTION_VAULT></SECTION>"
                    + "<CATALOGJOB><CATALOGJOBID>29</CATALOGJOBID><STATUS>New</STATUS></CATALOGJOB><JOBDETAILS><JOBDETAILSID>28</JOBDETAILSID><CATALOGJOBID>29</CATALOGJOBID>"
                    + "<ENTITYTYPENAME>DIGITALASSET</ENTITYTYPENAME><ENTITYID>" + str_ID + "</ENTITYID><PARENTSECTIONID>0</PARENTSECTIONID><STATUS>New</STATUS></JOBDETAILS>");
                // Section.Move is run through Install.Run rather than RunAs, with job XML naming
                // job 29 and target section 26; the asset must land in section 26.
                Assert.Equal("(null)", Infra.InfraInstall.Value(obj.Install.Run(Infra.InfraInstall.DAM, "Section", "Move", "<CATALOGJOB><CATALOGJOBID>29</CATALOGJOBID>"
                    + "<JOBNAME>Move</JOBNAME><STATUS>New</STATUS><JOBXML><MOVE><TARGETSECTIONID>26</TARGETSECTIONID></MOVE></JOBXML></CATALOGJOB>"), "RETURN"));
                Assert.Contains("<SECTIONID>26</SECTIONID>", obj.Asset(str_ID, "SECTION_DIGITALASSET"));
                // The rendition file keeps its vault name but now lies under the second vault's
                // mount point.
                Assert.True(File.Exists(obj.Install.InstallDir + "Vaults/Second/photo.txt.Original.33.TXT"));
            }
        }
    }
}
