/*
 * Creates a digital asset in a section, or, when versioning is on and the section already holds a
 * live asset with the same ID or name, adds a new content revision to that existing asset. The
 * constructor resolves the user's admin flag and the tenant's asset-expiry setting once, and
 * CreateDigitalAsset reads them on every call. CreateDigitalAsset collects entity operations in
 * OQueue and rendition operations in OMIOQueue, hands both queues to helper methods, then runs
 * OQueue in one OMInterface.Execute call before it runs OMIOQueue. Change tracking, the audit
 * entry and event logging happen only after the main queue has run. Failures come back as
 * error-collection XML strings rather than exceptions, and DigitalAssetXML is rewritten for the
 * caller with the final asset XML.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.Xml.Linq;
using Welbeza;
using Welbeza.Framework;

//using EngineCommon;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.AuditsEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        #region Members

        private OperationQueue QMQueueObj;
        /// <summary>
        /// Reused holder for each Operation built in CreateDigitalAsset; each new Operation is
        /// added to OQueue right after it is built.
        /// </summary>
        private Operation OperObj;
        private OMInterface OMIObj;
        private string ErrorXML;
        private string OperationXML;
        /// <summary>
        /// Recreated before each section search, so no filter or field from an earlier search
        /// carries over.
        /// </summary>
        private SearchHelper SearchObj;
        private ALEngineError ALEngineErrorObj;
        private CommonFunctions CommonFunctionsObj;
        private Section SectionObj;
        private WelbezaSearch obj_WelbezaSearch;
        /// <summary>
        /// Filled only with the asset name and section path used in the frozen-asset error message;
        /// cleared before use.
        /// </summary>
        private System.Collections.Specialized.StringDictionary strdict_AdditionalInfo;
        /// <summary>
        /// Set by the constructor through UserGroup.IsUserAdmin.
        /// </summary>
        private bool IsUserAdmin;
        private UGMEngine.UserGroup UserGroupObj;
        /// <summary>
        /// When true, the versioning lookup only matches assets whose ASSETEXPIRED is 0, so an
        /// expired asset is never taken as the one to version.
        /// </summary>
        private bool IsAssetExpiryEnabled;
        private string str_IsAssetExpiryEnabled;
        /// <summary>
        /// Tenant-settings reader; the constructor and CreateDigitalAsset read tenant flags through
        /// it.
        /// </summary>
        private Welbeza.ALCommon ALCommonObj;

        #endregion

        #region Construtors

        /// <summary>
        /// Nulls every field, then builds the helpers. ALCommonObj must exist before
        /// GetTenantSetting runs, and UserGroupObj must exist before IsUserAdmin, so the order of
        /// the statements below matters.
        /// </summary>
        public DigitalAsset(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            QMQueueObj = null;
            OperObj = null;
            OMIObj = null;
            ErrorXML = null;
            OperationXML = null;
            SearchObj = null;
            ALEngineErrorObj = null;
            CommonFunctionsObj = null;
            SectionObj = null;
            obj_WelbezaSearch = null;
            strdict_AdditionalInfo = null;
            IsUserAdmin = false;
            UserGroupObj = null;
            IsAssetExpiryEnabled = false;
            str_IsAssetExpiryEnabled = null;
            ALCommonObj = null;

            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            // Takes SessionID from the base engine, along with the tenant, user and language.
            ALCommonObj = new Welbeza.ALCommon(TenantName, UserID.ToString(), SessionID.ToString(), Language);

            SectionObj = new Section(UserID, Language, TenantName);
            UserGroupObj = new UGMEngine.UserGroup(UserID, Language, TenantName);
            // IsUserAdmin writes the result straight into the field through the ref parameter.
            UserGroupObj.IsUserAdmin(UserID, ref IsUserAdmin);
            ALCommonObj.GetTenantSetting(TenantName, "ENABLEASSETEXPIRY", out str_IsAssetExpiryEnabled);
            // Case-insensitive compare, so "true", "True" and "TRUE" all turn expiry on. A missing
            // setting leaves the string null, String.Compare then returns non-zero, and expiry
            // stays off.
            if (String.Compare(str_IsAssetExpiryEnabled, "true", true) == 0)
                IsAssetExpiryEnabled = true;
        }
        #endregion

        /// <summary>
        /// Create Digital Asset
        /// </summary>
        public string CreateDigitalAsset(bool EnableVersoning, ref string DigitalAssetXML)
        {
            // CreateDigitalAsset runs one of two paths. On the versioning path it finds the
            // existing asset, queues updates to it and creates a content revision. On the
            // new-asset path it checks the vault, the owner and the create permission, then queues
            // the section asset-count change. Both paths then meet in CreateDigitalAssetHierarchy.
            XmlNode SectionIDNode = null;
            string ErrorString = null;
            string Maindocument = null;
            XmlDocument DigitalAssetXMLDoc = null;
            XmlNode DigitalAssetNode = null;
            XmlNode ContentRevisionNode = null;
            XmlNode ContentRevisionNodeForDAM = null;
            XmlNode DigitalAssetIDNode = null;
            XmlNode VaultNode = null;
            XmlNode SecurityPolicyNode = null;
            UInt64 DigitalAssetID = 0;
            string SectionID = null;
            string VaultPath = null;

            XmlDocument SectionOutputXMLDoc = null;
            XmlDocument XMLdoc = null;
            OperationQueue OQueue = null;
            OperationQueue OMIOQueue = null;
            string RenditionInputXML = null;
            ContentRevision CRObj = null;
            string ContentRevisionInputXML = null;
            string ContentRevisionID = null;
            XmlNode DigitalAssetIDNode1 = null;
            string strIsAudit_Enabled = null;
            bool IsAuditEnabled = false;
            bool IsAuditStampingEnabled = false;
            ALEngineError ALEngineErrorobj = null;
            bool hasRevision = false;
            string str_OverwriteFacetsDuringVersioning = null;
            string str_OverWriteDAMLinksDurningversioning = null;
            XmlNode AssetCountInSectionNode = null;
            UInt64 AssetCountInSection = 0;
            StringBuilder AssetCountinSection_sb = null;
            XmlNode IsRootSectionNode = null;
            string XMLForRollUpPath = null;
            XmlNode MarkedAsDeletedNode_StackupAsset = null;

            // Any exception thrown inside, such as from malformed XML or a missing required node,
            // is turned into a DAMENGINE_DIGITALASSET_CREATEDIGITALASSETFAILED error by the catch
            // block.
            try
            {
                // OQueue holds the entity operations that run together in the single Execute call
                // near the end of the method.
                OQueue = new OperationQueue(true);
                // OMIOQueue is filled by CreateContentRevision and CreateDigitalAssetHierarchy. It
                // runs only after OQueue has executed without error.
                OMIOQueue = new OperationQueue(false);

                ALEngineErrorobj = new ALEngineError();

                OMIObj = new OMInterface(UserID, Language, TenantName);

                AssetCountinSection_sb = new StringBuilder(100);

                /* Get the Digital Asset XML in the  XMLDoc */
                DigitalAssetXMLDoc = new XmlDocument();
                // LoadXml throws on malformed input, which lands in the catch block.
                DigitalAssetXMLDoc.LoadXml(DigitalAssetXML);

                /* Get the DA XML in the DANode */
                DigitalAssetNode = DigitalAssetXMLDoc.DocumentElement;

                /* Get the Section ID 
                * which we will use to read the Section Details XML using Search 
                */

                SectionIDNode = DigitalAssetNode.SelectSingleNode("SECTION_DIGITALASSET");
                // The input must carry a SECTION_DIGITALASSET child naming the target section;
                // both section searches filter on this ID.
                SectionID = SectionIDNode.InnerText;

                // This is the same root element as DigitalAssetNode, so a DIGITALASSETID appended
                // to one shows in the other.
                DigitalAssetIDNode = DigitalAssetNode;

                strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();

                StringBuilder sb = new System.Text.StringBuilder(100);

                StringCollection RelationshipsToExcludeWhileVersioningSC = new StringCollection();
                // Relationship names collected here are skipped when the input's link nodes are
                // copied onto an existing asset during versioning.
                Initialize_RelationsToExclude_WhileVersioning(ref RelationshipsToExcludeWhileVersioningSC);

                string DAName = null;
                string OrginalAssetName = null;

                // When ASSETDISPLAYNAME is non-empty and differs from NAME, the display name
                // replaces NAME for the search, the hierarchy and the audit. Example: NAME
                // "img_01.jpg" with ASSETDISPLAYNAME "Sunset.jpg" sets NAME to "Sunset.jpg" and
                // keeps "img_01.jpg" in OrginalAssetName.
                XmlNode DigitalAssetNameNode = DigitalAssetIDNode.SelectSingleNode("NAME");
                if (DigitalAssetNameNode != null)
                {
                    DAName = DigitalAssetNameNode.InnerText;
                    XmlNode DAassetDisplayNameAttribute = DigitalAssetNameNode.Attributes["ASSETDISPLAYNAME"];
                    if (DAassetDisplayNameAttribute != null)
                    {
                        string str_AssetDisplayname = DAassetDisplayNameAttribute.Value;
                        // The comparison ignores case, so "Photo.JPG" against "photo.jpg" counts
                        // as equal and no swap happens.
                        if ((!string.IsNullOrEmpty(str_AssetDisplayname)) && (String.Compare(str_AssetDisplayname, DAName, true) != 0))
                        {
                            OrginalAssetName = DAName;
                            {
                                DigitalAssetIDNode.SelectSingleNode("NAME").InnerText = str_AssetDisplayname;
                                DAName = str_AssetDisplayname;
                            }
                        }
                    }
                }

                // An asset flagged as expired is never versioned; it always goes down the
                // new-asset path.
                if (IsDigitalAssetExpired(DigitalAssetIDNode))
                {
                    EnableVersoning = false;
                }

                // assetName is the name used for the versioning search and for the audit entry.
                string assetName = DAName;

                if (EnableVersoning)
                {
                    // Inputs marked CONTENTREVISION_CHILDASSET skip the lookup for an existing
                    // asset; the same marker later turns off auditing in the hierarchy call.
                    if (DigitalAssetIDNode.SelectSingleNode("CONTENTREVISION_CHILDASSET") == null)
                    {
                        assetName = DigitalAssetIDNode.SelectSingleNode("NAME").InnerText;


                        //.Read digital asset details from SECTION object type using Search 
                        Boolean HasDigitalAssetId = false;
                        string ExistingDigitalAssetID = null;

                        // An explicit DIGITALASSETID takes precedence over matching by name when
                        // looking for the asset to version.
                        if (DigitalAssetIDNode.SelectSingleNode("DIGITALASSETID") != null)
                        {
                            HasDigitalAssetId = true;
                            ExistingDigitalAssetID = DigitalAssetIDNode.SelectSingleNode("DIGITALASSETID").InnerText;
                        }

                        SearchObj = new SearchHelper(UserID, Language, TenantName);
                        SearchObj.SearchAllFacets = false;

                        SearchObj.SortColumnName = "SECTIONID";
                        SearchObj.SortOrder = "ASC";
                        // Only the first section row, sorted by SECTIONID, is needed, because the
                        // search is pinned to one SECTIONID.
                        SearchObj.MaxResultSize = 1;

                        SearchObj.Init("SECTION", "ENTITY");
                        SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");

                        if (HasDigitalAssetId)
                            SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", ExistingDigitalAssetID, false, "SECTION.SECTION_DIGITALASSET");
                        else
                            SearchObj.AddFilter("NAME", "EQUALTO", assetName, false, "SECTION.SECTION_DIGITALASSET");

                        // Deleted assets are excluded, so a name freed by deletion gets a fresh
                        // asset instead of a new version.
                        SearchObj.AddFilter("MARKEDASDELETED", "EQUALTO", "0", false, "SECTION.SECTION_DIGITALASSET");

                        if (IsAssetExpiryEnabled)
                            SearchObj.AddFilter("ASSETEXPIRED", "EQUALTO", "0", false, "SECTION.SECTION_DIGITALASSET");


                        SearchObj.AddFields("SECTIONID", "SECTION");
                        SearchObj.AddFields("PATH", "SECTION");
                        // ISFROZEN is fetched together with the ID so a frozen asset can be
                        // refused before anything is queued.
                        SearchObj.AddFields("DIGITALASSETID", "SECTION.SECTION_DIGITALASSET", true, true);
                        SearchObj.AddFields("ISFROZEN", "SECTION.SECTION_DIGITALASSET", true, true);
                        SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_VAULT");

                        VaultPath = null;
                        // VaultPath receives the search result XML, which is parsed just below.
                        ErrorString = SearchObj.DoSearch(ref VaultPath);
                        if (ErrorString != null)
                        {
                            ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED",
                                                              (this.GetType()).ToString(), "CreateDigitalAsset", null,
                                                              ErrorString);
                            Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                            return Maindocument;
                        }


                        SectionOutputXMLDoc = new XmlDocument();
                        SectionOutputXMLDoc.LoadXml(VaultPath);
                        // Keeps the section's vault for the hierarchy call. If no revision gets
                        // created, the new-asset search below replaces it.
                        VaultNode = SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_VAULT/VAULT");

                        // A DIGITALASSETID in the result means a matching live asset exists, so
                        // this call becomes a new version of that asset.
                        if (SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID") != null)
                        {
                            XmlNode IsFrozenNode = SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/ISFROZEN");
                            Int16 IsFrozen = 0;
                            // TryParse leaves IsFrozen at 0 for empty or non-numeric text, so only
                            // a positive number blocks versioning.
                            Int16.TryParse(IsFrozenNode.InnerText, out IsFrozen);
                            if (IsFrozen > 0)
                            {
                                // The error message gets the asset name and the section PATH from
                                // the search result.
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", assetName);
                                strdict_AdditionalInfo.Add("SECTIONPATH", SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText);
                                ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETISFROZEN_CREATEVERSIONFAILED",
                                                                  (this.GetType()).ToString(), "CreateDigitalAsset", null,
                                                                  strdict_AdditionalInfo, null);
                                Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                                return Maindocument;
                            }

                            // From here on, every queued update targets the existing asset's ID,
                            // not a new one.
                            DigitalAssetID =
                                Convert.ToUInt64(
                                    SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID").InnerText);

                            // Opens an update for the existing asset that always sets
                            // LASTUPDATEDON. The element is closed after the optional DESCRIPTION
                            // and EXPIRYDATE parts are appended.
                            string DigitalAssetUpdateXML = string.Format(
                                                @"<DIGITALASSET>
                                                    <DIGITALASSETID>{0}</DIGITALASSETID>                                                                                      
                                                      <LASTUPDATEDON>
                                                        {1}
                                                      </LASTUPDATEDON>", DigitalAssetID, CommonFunctions.GetCurrentDateNode());

                            bool IsUpdateOperationAdded = false;

                            if (DigitalAssetIDNode.SelectSingleNode("DESCRIPTION") != null && !string.IsNullOrEmpty(DigitalAssetIDNode.SelectSingleNode("DESCRIPTION").InnerText))
                            {
                                // SecurityElement.Escape keeps the text from breaking the XML; for
                                // example "A & B" becomes "A &amp; B".
                                DigitalAssetUpdateXML += string.Format("<DESCRIPTION>{0}</DESCRIPTION>", System.Security.SecurityElement.Escape(DigitalAssetIDNode.SelectSingleNode("DESCRIPTION").InnerText));
                                IsUpdateOperationAdded = true;
                            }

                            if (DigitalAssetIDNode.SelectSingleNode("EXPIRYDATE") != null && !string.IsNullOrEmpty(DigitalAssetIDNode.SelectSingleNode("EXPIRYDATE").InnerXml))
                            {
                                IsUpdateOperationAdded = true;

                                // The DAY, MONTH and YEAR children must all be present once
                                // EXPIRYDATE has content; they are copied as text without any
                                // checks.
                                DigitalAssetUpdateXML += string.Format(@"<EXPIRYDATE>
                                                                                <DAY>{0}</DAY>
                                                                                <MONTH>{1}</MONTH>
                                                                                <YEAR>{2}</YEAR>
                                                                            </EXPIRYDATE>",
                                                                            DigitalAssetIDNode.SelectSingleNode("EXPIRYDATE/DAY").InnerText,
                                                                            DigitalAssetIDNode.SelectSingleNode("EXPIRYDATE/MONTH").InnerText,
                                                                            DigitalAssetIDNode.SelectSingleNode("EXPIRYDATE/YEAR").InnerText);
                            }

                            DigitalAssetUpdateXML += @"</DIGITALASSET>";
                            // The update is queued only when a description or an expiry date was
                            // supplied; a LASTUPDATEDON change alone is not sent.
                            if (IsUpdateOperationAdded)
                            {
                                OperObj = new Operation("ENTITY", "UPDATEDATA");
                                OperObj.AddParameter("INPUTXML", DigitalAssetUpdateXML);
                                OQueue.AddOperation(OperObj);
                            }

                            XPathDocument aConnectionDocument = null;
                            // Lists the relationship types linked to the asset entity type; these
                            // decide which link nodes of the input are carried over.
                            this.CommonFunctionsObj.ReadAssociated_EntityTypeForAsset(out aConnectionDocument);
                            XPathNavigator aConnectionNavigator = aConnectionDocument.CreateNavigator();
                            if (aConnectionNavigator != null)
                            {
                                // The flag is reused to track whether any link node was found.
                                IsUpdateOperationAdded = false;
                                XmlNode aDALinkXMLNode;
                                string aDALinkXML = "";
                                XPathNodeIterator aRelationNameIterator = aConnectionNavigator.Select("RELATIONSHIPTYPECOLLECTION/RELATIONSHIPTYPE");
                                // For each relationship type not in the exclusion list, the
                                // matching child node of the input, if any, is appended whole
                                // through OuterXml. Example: an input child named after a listed
                                // relationship is copied with all its content.
                                foreach (XPathNavigator aRelationNameLink in aRelationNameIterator )
                                {
                                    var aRelationName = aRelationNameLink.SelectSingleNode("RELATIONSHIPNAME").Value;

                                    if (!(RelationshipsToExcludeWhileVersioningSC.Contains(aRelationName)))
                                    {
                                        aDALinkXMLNode = DigitalAssetIDNode.SelectSingleNode(aRelationName);
                                        if (aDALinkXMLNode != null)
                                        {
                                            IsUpdateOperationAdded = true;
                                            aDALinkXML += aDALinkXMLNode.OuterXml;
                                        }
                                    }
                                }

                                if (IsUpdateOperationAdded)
                                {
                                    // All the collected link nodes go into one UPDATEDATA
                                    // operation on the existing asset.
                                    aDALinkXML = string.Format(@"<DIGITALASSET>
                                                                                   <DIGITALASSETID>{0}</DIGITALASSETID>                                                                                      
                                                                                   {1}
                                                                                </DIGITALASSET>", DigitalAssetID, aDALinkXML);
                                    OperObj = new Operation("ENTITY", "UPDATEDATA");
                                    OperObj.AddParameter("INPUTXML", aDALinkXML);
                                    OQueue.AddOperation(OperObj);
                                }

                            }
                            // Overwriting Facet should be seperate tenant tag
                            ALCommonObj.GetTenantSetting(base.TenantName, "CATALOGER/OVERWRITEFACETSDURINGVERSIONING", out str_OverwriteFacetsDuringVersioning);
                            // ToUpper makes the check case-insensitive, so "true" and "True" also
                            // turn on full facet overwriting.
                            if (!(string.IsNullOrEmpty(str_OverwriteFacetsDuringVersioning)) && str_OverwriteFacetsDuringVersioning.ToUpper() == "TRUE")
                            {
                                // Overwrite the Facet values
                                ErrorString = OverwriteOldFacetsWithNewInformation(DigitalAssetXMLDoc, DigitalAssetID, ref OQueue);
                                if (ErrorString != null)
                                    return ErrorString;
                            }
                            else if (CommonFunctions.IsXMPSupportRequired(base.TenantName))
                            {
                                // Builds a reduced asset document holding the existing asset's ID
                                // plus only the XMP-only relationship nodes found in the input.
                                XmlDocument XMPOnlyFacetsIncludedXMLDOC = new XmlDocument();

                                StringCollection XMPRelationshipNamesSC = new StringCollection();

                                XmlNode XMPOnlyFacetsIncludedXMLRootNode = XMPOnlyFacetsIncludedXMLDOC.CreateElement("DIGITALASSET");
                                XmlNode XMPOnlyFacetsIncludedXMLDigitalAssetIDNode = XMPOnlyFacetsIncludedXMLDOC.CreateElement("DIGITALASSETID");
                                XMPOnlyFacetsIncludedXMLDigitalAssetIDNode.InnerText = DigitalAssetID.ToString();

                                XMPOnlyFacetsIncludedXMLRootNode.AppendChild(XMPOnlyFacetsIncludedXMLDigitalAssetIDNode);

                                XMPRelationshipNamesSC = CommonFunctions.GetRelationshipNamesWhichContainOnlyXMPData(base.TenantName);

                                bool hasatleastOneXMPRelationship = false;

                                for (int i1 = 0; i1 < XMPRelationshipNamesSC.Count; i1++)
                                {
                                    XmlNode FacetXMLNode;

                                    if ((FacetXMLNode = DigitalAssetXMLDoc.DocumentElement.SelectSingleNode(XMPRelationshipNamesSC[i1])) != null)
                                    {
                                        hasatleastOneXMPRelationship = true;
                                        // ImportNode with deep copy is needed because the facet
                                        // node belongs to the input document, not to this new one.
                                        XMPOnlyFacetsIncludedXMLRootNode.AppendChild(XMPOnlyFacetsIncludedXMLDOC.ImportNode(FacetXMLNode, true));
                                    }
                                }
                                // The root is attached and the overwrite runs only when at least
                                // one XMP relationship was present; otherwise nothing is queued.
                                if (hasatleastOneXMPRelationship)
                                {
                                    XMPOnlyFacetsIncludedXMLDOC.AppendChild(XMPOnlyFacetsIncludedXMLRootNode);
                                    // Overwrite the Facet values
                                    ErrorString = OverwriteOldFacetsWithNewInformation(XMPOnlyFacetsIncludedXMLDOC, DigitalAssetID, ref OQueue);
                                    if (ErrorString != null)
                                        return ErrorString;
                                }
                            }

                            // Overwrite links
                            ALCommonObj.GetTenantSetting(base.TenantName, "DAMSETTINGS/OVERWRITELINKSDURINGVERSIONING", out str_OverWriteDAMLinksDurningversioning);
                            // Link overwriting is controlled separately from facet overwriting; it
                            // also matches TRUE case-insensitively.
                            if (!(string.IsNullOrEmpty(str_OverWriteDAMLinksDurningversioning)) && str_OverWriteDAMLinksDurningversioning.ToUpper() == "TRUE")
                            {
                                ErrorString = UnLinkOldDigitalAssetsAndLinkNewDigitalAssets(DigitalAssetXMLDoc, DigitalAssetID, ref OQueue);
                                if (ErrorString != null)
                                    return ErrorString;
                            }


                            // Adds the existing asset's ID to the input XML so the later steps
                            // that read DIGITALASSETID find it.
                            DigitalAssetIDNode1 = DigitalAssetXMLDoc.CreateElement("DIGITALASSETID");
                            DigitalAssetIDNode1.InnerText = DigitalAssetID.ToString();
                            DigitalAssetNode.AppendChild(DigitalAssetIDNode1);

                            //.Create the content revision
                            ContentRevisionNodeForDAM = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");

                            //Read the Content Revision XML Node for DIGITALASSET_CONTENTREVISION 
                            if (ContentRevisionNodeForDAM != null)
                            {
                                ContentRevisionNode = ContentRevisionNodeForDAM.SelectSingleNode("CONTENTREVISION");

                                // Gives the revision a link back to its parent asset, with TYPE
                                // RELATION and PARENTID TRUE, unless the input already supplied
                                // one.
                                if (ContentRevisionNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION") == null)
                                {
                                    ContentRevisionNodeForDAM = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_CONTENTREVISION");
                                    ((XmlElement)ContentRevisionNodeForDAM).SetAttribute("TYPE", "RELATION");
                                    ((XmlElement)ContentRevisionNodeForDAM).SetAttribute("PARENTID", "TRUE");
                                    ContentRevisionNodeForDAM.InnerText = DigitalAssetID.ToString();
                                    ContentRevisionNode.AppendChild(ContentRevisionNodeForDAM);
                                }

                                hasRevision = true;
                                ContentRevisionInputXML = ContentRevisionNode.OuterXml;


                                CRObj = new ContentRevision(UserID, Language, TenantName);
                                // CreateContentRevision rewrites ContentRevisionInputXML and adds
                                // its operations to both queues through the ref parameters.
                                ErrorString = CRObj.CreateContentRevision(ref ContentRevisionInputXML, ref OQueue, ref OMIOQueue);
                                // The rewritten revision XML is placed back into the asset, and
                                // DigitalAssetXML is updated before the error check, so the caller
                                // gets the revised XML even on failure.
                                ContentRevisionNodeForDAM = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");
                                ContentRevisionNodeForDAM.InnerXml = ContentRevisionInputXML;
                                DigitalAssetXML = DigitalAssetNode.OuterXml;

                                if (ErrorString != null)
                                    return ErrorString;

                                EventMessageEngine eventMessageEngineObj = null;
                                string eventMessageOutputXML = null;
                                StringBuilder eventMessageInputXML = null;
                                StringBuilder eventMessageParamXML = null;

                                //Trigger event message
                                eventMessageEngineObj = new EventMessageEngine(SessionID, UserID,
                                                                               Language, TenantName);

                                eventMessageInputXML = new StringBuilder(20);
                                eventMessageInputXML.Append("<EVENT TYPE='ASSETNEWVERSIONUPLOADED' />");

                                eventMessageParamXML = new StringBuilder(16);
                                eventMessageParamXML.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetID);

                                ErrorString = eventMessageEngineObj.StampEvent("DAM", "ASSETNEWVERSIONUPLOADED",
                                                                               eventMessageInputXML.ToString(),
                                                                               eventMessageParamXML.ToString(),
                                                                               out eventMessageOutputXML);

                                // The new revision's ID is read from the rewritten XML and passed
                                // to CreateDigitalAssetHierarchy; on the new-asset path it stays
                                // null.
                                ContentRevisionID = ContentRevisionNodeForDAM.SelectSingleNode("CONTENTREVISION/CONTENTREVISIONID").InnerText;
                            }

                        }
                    }
                }


                // Runs for new assets, and also for versioning calls that produced no revision.
                if (!hasRevision)
                {
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;

                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.MaxResultSize = 1;

                    SearchObj.Init("SECTION", "ENTITY");
                    SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
                    // Fetches the section's security policy, vault and owner; all three are
                    // checked before any count change is queued.
                    SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                    SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_VAULT");
                    SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                    VaultPath = null;
                    ErrorString = SearchObj.DoSearch(ref VaultPath);
                    if (ErrorString != null)
                    {
                        ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED",
                                                          (this.GetType()).ToString(), "CreateDigitalAsset", null,
                                                          ErrorString);
                        Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                        return Maindocument;
                    }


                    SectionOutputXMLDoc = new XmlDocument();
                    SectionOutputXMLDoc.LoadXml(VaultPath);

                    SecurityPolicyNode = SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    VaultNode = SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_VAULT/VAULT");


                    // A section without a vault is rejected before any operation is queued.
                    if (VaultNode == null)
                    {
                        ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_VAULTNOTFOUND",
                                                          (this.GetType()).ToString(), "CreateDigitalAsset", null, null);
                        Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                        return Maindocument;
                    }

                    XmlNode SectionOwnerNode = SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

                    // Files are uploaded into the section only when the user has create permission on it
                    if (SectionOwnerNode != null)
                    {
                        if (SecurityPolicyNode != null)
                        {
                            // IsAccessAllowed receives the owner's user ID and the raw
                            // POLICYDETAILS XML of the section's policy.
                            if (!SectionObj.IsAccessAllowed(SectionOwnerNode.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED",
                                                              (this.GetType()).ToString(), "CreateDigitalAsset", null, null);
                                Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                                return Maindocument;
                            }
                        }
                        else
                        {
                            ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND",
                                                              (this.GetType()).ToString(), "CreateDigitalAsset", null, null);
                            Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                            return Maindocument;
                        }

                    }
                    else
                    {
                        ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND",
                                                              (this.GetType()).ToString(), "CreateDigitalAsset", null, null);
                        Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                        return Maindocument;
                    }

                    AssetCountInSectionNode = SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/ASSETCOUNTINSECTION");

                    // The new count is the stored value plus one, or 1 when the value is missing
                    // or empty. Example: ASSETCOUNTINSECTION "41" gives 42.
                    if (AssetCountInSectionNode != null && !string.IsNullOrEmpty(AssetCountInSectionNode.InnerText))
                    {
                        AssetCountInSection = Convert.ToUInt64(AssetCountInSectionNode.InnerText);
                        AssetCountInSection++;
                    }
                    else
                        AssetCountInSection = 1;

                    // we should not update the asset count if the asset is deleted
                    MarkedAsDeletedNode_StackupAsset = DigitalAssetNode.SelectSingleNode("MARKEDASDELETED");


                    // if the shelve asset is getting overwritten , then rollup has to happen.
                    if (MarkedAsDeletedNode_StackupAsset == null || (MarkedAsDeletedNode_StackupAsset != null && MarkedAsDeletedNode_StackupAsset.InnerText == "0"))
                    {

                        IsRootSectionNode = SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/ISROOTSECTION");
                        // Only a section whose ISROOTSECTION is "0" uses the path roll-up; a root
                        // section, or one without the flag, takes the single UPDATE in the else
                        // branch.
                        if (IsRootSectionNode != null && IsRootSectionNode.InnerText == "0")
                        {
                            AssetCountinSection_sb.Remove(0, AssetCountinSection_sb.Length);

                            // Asks for an increment of 1 along the section PATH, passed through
                            // TrimAndReplaceSpecialChars.
                            AssetCountinSection_sb.AppendFormat(@"<SECTIONCOLLECTION>
                                                                <SECTION>                                                            
                                                                    <PATH>{0}</PATH>      
                                                                    <VALUE>1</VALUE>
                                                                    <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>
                                                                </SECTION>
                                                            </SECTIONCOLLECTION>", ALCommon.TrimAndReplaceSpecialChars(SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText));

                            // PrepareXmlForAssetCountRollUp turns the request into batch-update
                            // XML, returned through XMLForRollUpPath; a failure is wrapped as
                            // DAMENGINE_SECTION_PREPARINGROLLUPXMLFAILED.
                            ErrorString = SectionObj.PrepareXmlForAssetCountRollUp(AssetCountinSection_sb.ToString(), ref XMLForRollUpPath);
                            if (ErrorString != null)
                            {
                                ALEngineErrorobj.AppendError("DAMENGINE_SECTION_PREPARINGROLLUPXMLFAILED",
                                                                  (this.GetType()).ToString(), "CreateDigitalAsset", null, ErrorString);
                                Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                                return Maindocument;
                            }

                            AssetCountinSection_sb.Remove(0, AssetCountinSection_sb.Length);

                            // Adds the section's own absolute ASSETCOUNTINSECTION, selected by
                            // SECTIONID, to the same batch, so the roll-up and the count change go
                            // in one BATCHUPDATE.
                            AssetCountinSection_sb.AppendFormat(@"<SECTION>                                                                
                                                                <FILTERLIST>
                                                                    <FILTER>
                                                                        <EXPRESSION>SECTIONID</EXPRESSION>
                                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                        <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                                    </FILTER>
                                                                </FILTERLIST>
                                                                <ASSETCOUNTINSECTION>{1}</ASSETCOUNTINSECTION>
                                                            </SECTION>",
                                                        SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID").InnerText,
                                                        AssetCountInSection.ToString());

                            CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref XMLForRollUpPath, AssetCountinSection_sb.ToString());
                            OperObj = new Operation("ENTITY", "BATCHUPDATE");
                            OperObj.AddParameter("INPUTXML", XMLForRollUpPath);
                            OQueue.AddOperation(OperObj);
                        }
                        else
                        {
                            AssetCountinSection_sb.Remove(0, AssetCountinSection_sb.Length);

                            // ASSETCOUNTINSECTION gets the computed number, while ASSETCOUNTINPATH
                            // is sent as the literal text ASSETCOUNTINPATH+1.
                            AssetCountinSection_sb.AppendFormat(@"<SECTION MODIFIED='TRUE'>
                                                                <SECTIONID>{0}</SECTIONID>      
                                                                <ASSETCOUNTINSECTION>{1}</ASSETCOUNTINSECTION>
                                                                <ASSETCOUNTINPATH>ASSETCOUNTINPATH+1</ASSETCOUNTINPATH>
                                                             </SECTION>",
                                                         SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID").InnerText,
                                                         AssetCountInSection.ToString());

                            OperObj = new Operation("ENTITY", "UPDATE");
                            OperObj.AddParameter("INPUTXML", AssetCountinSection_sb.ToString());
                            OQueue.AddOperation(OperObj);
                        }
                    }
                }

                // Inputs marked as content-revision child assets are created with auditing off in
                // the hierarchy call; all others with it on.
                if (DigitalAssetIDNode.SelectSingleNode("CONTENTREVISION_CHILDASSET") != null)
                    IsAuditEnabled = false;
                else
                    IsAuditEnabled = true;

                // For a revision, facet primary keys and change tracking are set only when full
                // facet overwrite is on. For a new asset they are always set when change tracking
                // is required.
                if (CommonFunctions.IsChangeManagementTrackingRequired(base.TenantName))
                {
                    if (hasRevision)
                    {
                        if (!(string.IsNullOrEmpty(str_OverwriteFacetsDuringVersioning)) && str_OverwriteFacetsDuringVersioning.ToUpper() == "TRUE")
                        {
                            // Leave Overwrite Facets - Find and set PK and track change on all FacetRelationship nodes
                            CommonFunctionsObj.ReadAsset_FacetTypeHierarchy(out XPathDocument FacetHierarchyXMLDOC);
                            // Selects the TYPE entries under RELATEDFACETTYPECOLLECTION of the
                            // facet hierarchy's root, which drive the marking of facet
                            // relationship nodes in DigitalAssetXMLDoc.
                            XPathNodeIterator FacetHierarchyXMLDOCTypeNavi = FacetHierarchyXMLDOC.CreateNavigator().Select("*/RELATEDFACETTYPECOLLECTION/TYPE");

                            CommonFunctionsObj.SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(FacetHierarchyXMLDOCTypeNavi, DigitalAssetXMLDoc, null);
                        }
                    }
                    else
                    {
                        // New Assets - Find and set PK and track change on all FacetRelationship nodes
                        CommonFunctionsObj.ReadAsset_FacetTypeHierarchy(out XPathDocument FacetHierarchyXMLDOC);
                        XPathNodeIterator FacetHierarchyXMLDOCTypeNavi = FacetHierarchyXMLDOC.CreateNavigator().Select("*/RELATEDFACETTYPECOLLECTION/TYPE");

                        CommonFunctionsObj.SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(FacetHierarchyXMLDOCTypeNavi, DigitalAssetXMLDoc, null);
                    }
                }

                // Queues the rest of the asset into both queues, using the revision ID and the
                // vault chosen above. Nothing has been executed yet, so an error here leaves no
                // changes behind.
                ErrorString = CreateDigitalAssetHierarchy(
                       DigitalAssetNode, ContentRevisionID, VaultNode, IsAuditEnabled, OQueue, OMIOQueue);

                if (ErrorString != null)
                    return ErrorString;


                // Puts back the name that was replaced by the display name, so the XML returned to
                // the caller carries its original NAME.
                if (!string.IsNullOrEmpty(OrginalAssetName))
                {
                    DigitalAssetNameNode = DigitalAssetIDNode.SelectSingleNode("NAME");
                    if (DigitalAssetNameNode != null)
                    {
                        DigitalAssetNameNode.InnerText = OrginalAssetName;
                    }
                }

                // DigitalAssetXML is rewritten before execution, so the caller gets the final XML
                // even if execution fails.
                DigitalAssetXML = DigitalAssetXMLDoc.InnerXml;
                OperationXML = OQueue.Xml;
                // Every operation queued in OQueue runs in this one call; an error is wrapped
                // through PrepareErrorXML and returned before any tracking, audit or rendition
                // step.
                ErrorString = OMIObj.Execute(ref OperationXML);
                if (ErrorString != null)
                {
                    ErrorXML = ALEngineError.PrepareErrorXML(ErrorString);
                    return ErrorXML;
                }

                //We are not using the newly created BusinessEvent method for stamping the change tracking because it will do additional stamping. We need to stamp ONLY for the Digital Asset NOT for the Connections.
                if (CommonFunctions.IsChangeManagementTrackingRequired(base.TenantName))
                {
                    // Stamps one change record for the asset XML after the queue has run; it
                    // records the local time from DateTime.Now.
                    Welbeza.BusinessEvent.AppendChangeByRelationship(
                        SessionID.ToString(),
                        UserID.ToString(),
                        TenantName,
                        Language,
                        "DAM",
                        null,
                        null,
                        null,
                        UserID.ToString(),
                        DateTime.Now,
                        DigitalAssetXML,
                        null);
                }

                //.Stamp the audit entry for the uploading of digital asset

                ALCommonObj.GetTenantSetting(base.TenantName, "AUDITSSETTINGS/AUDITSENABLED", out strIsAudit_Enabled);
                // Unlike the other settings, this one must be exactly "TRUE"; "true" leaves audit
                // stamping off.
                if (!(string.IsNullOrEmpty(strIsAudit_Enabled)) && strIsAudit_Enabled == "TRUE")
                    IsAuditStampingEnabled = true;

                if (IsAuditStampingEnabled)
                {
                    // The outer AUDITLOG_DAM is the relation wrapper and the inner one holds the
                    // entity fields. The generic LOGDESCRIPTION is always written, and a detailed
                    // one is added inside when both the name and the path are non-empty.
                    sb.Append("<AUDITLOG>");
                    sb.AppendFormat("<AUDITLOG_USER TYPE=\"RELATION\">{0}</AUDITLOG_USER>", UserID);
                    sb.AppendFormat("<SESSIONID>{0}</SESSIONID>", SessionID);
                    sb.Append("<LOGDESCRIPTION>Digital Asset is Uploaded.</LOGDESCRIPTION>");
                    sb.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
                    sb.Append("<AUDITLOG_DAM>");

                    assetName = ALCommon.TrimAndReplaceSpecialChars(assetName);

                    // The path comes from whichever section search ran last: the versioning
                    // search, or the security and vault search.
                    var path = ALCommon.TrimAndReplaceSpecialChars(
                        SectionOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText);

                    if (!string.IsNullOrEmpty(assetName) && !string.IsNullOrEmpty(path))
                    {
                        sb.AppendFormat("<LOGDESCRIPTION>Digital Asset '{0}' is uploaded in section '{1}'.</LOGDESCRIPTION>",
                                    assetName, path);
                    }

                    // Reads DIGITALASSETID from the input root; on the versioning path this is the
                    // node appended earlier.
                    sb.AppendFormat("<ENTITY_ID>{0}</ENTITY_ID>", DigitalAssetIDNode.SelectSingleNode("DIGITALASSETID").InnerText);

                    if (!string.IsNullOrEmpty(assetName))
                        sb.AppendFormat("<ENTITY_NAME>{0}</ENTITY_NAME>", assetName);

                    sb.Append("<ADDITIONAL_INFORMATION/>");
                    sb.Append("</AUDITLOG_DAM>");
                    sb.Append("</AUDITLOG_DAM>");
                    sb.Append("</AUDITLOG>");
                    string AuditInputXML = sb.ToString();

                    Audits Auditobj = new Audits(UserID, SessionID, Language, TenantName);
                    // An audit failure is only added to the error collection; the method carries
                    // on, and the error shows up in its final return value.
                    ErrorString = Auditobj.StampAudit(ref AuditInputXML, true, "DIGITAL LIBRARY", "UPLOAD DIGITALASSET");
                    if (!string.IsNullOrEmpty(ErrorString))
                    {
                        ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_AUDIT_ENTRY_FAILED",
                                                          (this.GetType()).ToString(), "CreateDigitalAsset", null,
                                                          ErrorString);
                    }
                }

                /* Create the rendition for the new version */
                RenditionInputXML = OMIOQueue.Xml;

                if (RenditionInputXML != null)
                {
                    XMLdoc = new XmlDocument();
                    XMLdoc.LoadXml(RenditionInputXML);
                    if (XMLdoc.SelectSingleNode("INPUTXML/OPERATION") != null)
                    {
                        ErrorString = OMIObj.Execute(ref RenditionInputXML);
                        if (ErrorString != null)
                        {
                            ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_RENDITIONCREATIONFAILED",
                                                               (this.GetType()).ToString(), "CreateDigitalAsset", null,
                                                               ErrorString);
                            Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                            return Maindocument;
                        }
                    }
                }

                //As part of EN-1469 Improving the performance of Real time Notification for Saving the Eventlog
                StringBuilder logEventInputXML = new StringBuilder();
                String logEventOutputXML = null;
                // Logs CREATEDIGITALASSETINSECTION with the section ID and the asset ID.
                logEventInputXML.AppendFormat("<INPUTXML><SECTIONID>{0}</SECTIONID>", SectionID);
                logEventInputXML.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", DigitalAssetIDNode.SelectSingleNode("DIGITALASSETID").InnerText);

                logEventInputXML.Append("</INPUTXML>");

                logEventOutputXML = logEventInputXML.ToString();
                CommonFunctionsObj.LogEvent("CREATEDIGITALASSETINSECTION", logEventInputXML.ToString());

            }

            catch (Exception aEx)
            {
                // The exception is recorded in the error collection and also written to the
                // tenant's exception trace as exception XML. The caller gets the error collection,
                // not the exception XML.
                ALEngineErrorobj.AppendError("DAMENGINE_DIGITALASSET_CREATEDIGITALASSETFAILED",
                                                           (this.GetType()).ToString(), "CreateDigitalAsset", aEx, null);
                Maindocument = ALEngineError.PrepareExceptionXML(aEx);
                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, Maindocument);

                Maindocument = ALEngineErrorobj.ErrorCollectionXML;
                return Maindocument;
            }

            // On the normal path the caller gets the error collection, which holds an
            // audit-stamping error if one occurred.
            return ALEngineErrorobj.ErrorCollectionXML;

        }
    }
}
