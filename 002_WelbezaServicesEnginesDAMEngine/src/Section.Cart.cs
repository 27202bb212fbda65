/*
 * Copies and moves content into a section, and strips denied sections out of a pending job. Copy
 * reads the target section through a hierarchical search and requires create permission on it. It
 * then rewrites the input selection into COPY job XML, stores that as a catalog job and queues a
 * COPY_MOVE request for the media processor. PasteFromCart hands a copy to
 * Stamp_Copy_Move_CatalogJob, and MoveFromCart checks the target, reads the cart's undeleted
 * collections, sections and assets through the Cart engine and passes them to moveCartContents.
 * CreateCatalogJob wraps job XML in a CATALOGJOB record named by GetJobName, and
 * CheckHierarchicalAccess walks section lists in a search result, removing sections whose policy
 * check fails; errors collect in the shared ALEngineErrorObj and are returned as its XML.
 */
namespace Welbeza.Services.Engines.DAMEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using Welbeza;
    using Welbeza.Diagnostic;
    using Welbeza.Framework;
    using Welbeza.Services.Engines;
    using Welbeza.Services.Engines.TMSEngine;


    /// <summary>
    /// The engine implements methods to perform operations like copy and move, with respect to Section.
    /// </summary>
    public partial class Section : ALBaseEngine
    {
        #region Private Methods

        /// <summary>
        /// Method to check the hierarchical access when a section is copied or moved and 
        /// to remove section nodes where the user is denied acess from the original xml and 
        /// to replace the original xml with the modified one
        /// </summary>
        /// <param name="SourceSectionID">SectionID on which operation is to be checked</param>
        /// <param name="CartContentXMLDoc">XmlDoc to be modified</param>
        /// <param name="CatalogJobID">CatalogJobID to update Job XML</param>
        /// <param name="TypeOfJob">Indicates the job type copy or move</param>
        /// <param name="RequiredAccessOnSource">RequiredAccessOnSource</param>
        /// <param name="xpNav_SecurityPolicyDetails">Security Policy Details</param>
        /// <param name="xpNav_Section">xpNav_Section</param>
        /// <param name="xpNav_SubSection">XPath navigator to query on input xml to get child section details</param>
        /// <param name="PartialCopyMovePossible">Flag indicates whether a partial operation is possible in case of access denied to child subsections</param>
        /// <param name="SPIDCollectionForAnyUser">Collection of SP without an owner</param>
        /// <param name="SPIDCollectionForOwner">Collection of SP with owner as specified</param>
        /// <param name="SPIDCollectionDeniedForAnyUser">Collection of SP without an owner, for which permission is denied</param>
        /// <param name="SPIDCollectionDeniedForOwner">Collection of SP with owner as specified, for which permission is denied</param>
        /// <returns>String containing a formatted XML on successful operation. Otherwise, null</returns>
        private string CheckHierarchicalAccess(string SourceSectionID, XmlDocument CartContentXMLDoc, ulong CatalogJobID,
                 JobType TypeOfJob, string RequiredAccessOnSource, XPathNavigator xpNav_SecurityPolicyDetails, XPathNavigator xpNav_Section,
                 XPathNavigator xpNav_SubSection, ref bool PartialCopyMovePossible,
                 ref StringCollection SPIDCollectionForAnyUser, ref StringCollection SPIDCollectionForOwner,
                 ref StringCollection SPIDCollectionDeniedForAnyUser, ref StringCollection SPIDCollectionDeniedForOwner)
        {

            // Walks the section list in xpNav_SubSection outward from SourceSectionID. It selects
            // each SECTION whose SECTION_SUBSECTION list holds a SECTION with that ID, checks it,
            // and then recurses with that section's own ID. A chain where A is listed under B and
            // B under C is therefore visited as B, then C. PartialCopyMovePossible and the four
            // policy ID collections are shared by reference across every level of the recursion.
            XPathNodeIterator xpNodeIterator_TargetSection = null;
            XPathNavigator xpNav_SecurityPolicy = null;
            XPathNavigator xpNavigator_User = null;
            string SectionID = null;
            string SPID = null;
            string ReturnXML = null;

            // SourceSectionID is joined into the XPath as an unquoted literal, so it is compared
            // as a number. An ID of 42 yields SECTION_SUBSECTION/SECTION/SECTIONID=42, which
            // matches any section listing 42 among its subsections. With no match the loop body
            // never runs and the method returns null.
            xpNodeIterator_TargetSection = xpNav_SubSection.Select("SECTIONCOLLECTION/SECTION[SECTION_SUBSECTION/SECTION/SECTIONID="
                                     + SourceSectionID + "]");
            // Matching sections are handled in document order. A missing owner or policy on any of
            // them ends this level with error XML, even when earlier sections at the same level
            // were already checked and trimmed.
            foreach (XPathNavigator xpNav_TargetSection in xpNodeIterator_TargetSection)
            {
                //Check if AnyUser is allowed on securitypolicy OR Owner is allowed in security policy
                // and then required access
                //NOTE: We assume AnyUser and Owner on one Security Policy are mutually exclusive
                //that is if AnyUser is there , there is no Owner in that SP

                // Get the security policy related to section
                xpNav_SecurityPolicy = xpNav_TargetSection.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

                // Get the owner security policy related to section
                xpNavigator_User = xpNav_TargetSection.SelectSingleNode("SECTION_OWNER/USER/USERID");

                // Get the section id
                SectionID = xpNav_TargetSection.SelectSingleNode("SECTIONID").Value;

                // Get the user details
                if (xpNavigator_User != null)
                {
                    // Both an owner USERID and a SECURITYPOLICY node must exist; the owner alone
                    // is not enough to run the access check.
                    if (xpNav_SecurityPolicy != null)
                    {
                        // The policy ID and the owner's user ID are handed to IsAccessAllowed
                        // together with the required access string, the section ID and the four
                        // policy ID collections.
                        SPID = xpNav_SecurityPolicy.SelectSingleNode("SECURITYPOLICYID").Value;

                        // Check the access and if access for security policy is denied , remove the node of that section from XML
                        if (!this.IsAccessAllowed(xpNav_SecurityPolicyDetails, SectionID, xpNavigator_User.Value,
                            RequiredAccessOnSource, SPID, SPIDCollectionForAnyUser,
                            SPIDCollectionForOwner, SPIDCollectionDeniedForAnyUser, SPIDCollectionDeniedForOwner))
                        {
                            // A denial does not stop the walk. The flag turns true, the denied
                            // section is taken out of CartContentXMLDoc through
                            // RemoveDeniedAccessNodesFromCopyJobXML, and recursion still proceeds
                            // from this section's ID.
                            PartialCopyMovePossible = true;
                            RemoveDeniedAccessNodesFromCopyJobXML(xpNav_Section, CartContentXMLDoc,
                                    CatalogJobID.ToString(), TypeOfJob, true, SectionID, xpNav_TargetSection);
                        }
                    }
                    else
                    {
                        // A section without a policy cannot be checked, so partial operation is
                        // ruled out and the error is recorded against CopyMoveContents.
                        PartialCopyMovePossible = false;
                        this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", base.GetType().ToString(), "CopyMoveContents", null);

                        ReturnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnXML;
                    }
                }
                else
                {
                    // The same holds when the section has no owner: the flag is set back to false
                    // even if an earlier section had set it to true, and this level stops.
                    PartialCopyMovePossible = false;
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "CopyMoveContents", null);

                    ReturnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnXML;
                }

                // Check for other child subsections hierarchically
                CheckHierarchicalAccess(SectionID, CartContentXMLDoc, CatalogJobID, TypeOfJob, 
                                            RequiredAccessOnSource, xpNav_SecurityPolicyDetails, xpNav_Section, xpNav_SubSection, 
                                            ref PartialCopyMovePossible, ref SPIDCollectionForAnyUser, ref SPIDCollectionForOwner, 
                                            ref SPIDCollectionDeniedForAnyUser, ref SPIDCollectionDeniedForOwner);
                
            }

            // Null is returned once the loop over this level's matches finishes; denied sections
            // found at this level have already been removed from CartContentXMLDoc.
            return null;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Gets pasted contents in case of partial copy and marks objects user has no permission as deleted
        /// </summary>
        /// <param name="SectionID">Gets Section ID where the move is to be performed</param>
        /// <param name="SelectedContentsXML">Selected Contents XML.</param>
        /// <param name="ValidationRequired">Indicates whether validation for cross subsection transfer of Digital Asset is 
        /// required or not</param>
        /// <param name="PartialCopyMovePossible">Output value. True for partial copy move</param>
        /// <returns>Null on success, Otherwise error details in XML format</returns>
        public string PasteFromCart(ulong SectionID, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible)
        {
            // Copy from the cart runs through the shared stamping path with COPY as the job type
            // and no source path. SelectedContentsXML and PartialCopyMovePossible are passed by
            // reference, so whatever Stamp_Copy_Move_CatalogJob writes into them reaches the
            // caller.
            return this.Stamp_Copy_Move_CatalogJob(JobType.COPY, null, SectionID, ref SelectedContentsXML, ValidationRequired, ref PartialCopyMovePossible);
        }

        /// <summary>
        /// Copy selected directories and assets. Directories can be transferred from source tenant to target tenant.
        /// </summary>
        /// <param name="SectionID">Target SectionID to which objects are to be copied</param>
        /// <param name="SectionPath">Source Section Path. Base path or directory from which objects need to be copied. It can be null when copy is performed between tenants.</param>
        /// <param name="InputXML">Objects to be copied, collections, sections are passed in INPUTXML.</param>
        /// <returns>Null on success, Otherwise error details in XML format</returns>
        public string Copy(ulong SectionID, string SectionPath, string InputXML)
        {
            // Copy runs in a fixed order: read the target section, check create permission on it,
            // turn InputXML into the COPY job XML, store it as a catalog job, then queue a
            // COPY_MOVE request. Any failure returns error XML, and the later steps are skipped.
            XmlDocument InputXMLDoc = null;
            string OutputXML = null;
            string Result = null;
            XmlDocument CopyJobXMLDocInst = null;
            XmlNode CopyRootNode = null;
            XmlNode DAPIDsElement = null;
            XmlNode ColIDsElement = null;
            XmlNode SecIDsElement = null;
            XmlNode TargetSecIDElement = null;
            XmlDocument TargetSecInfoXmlDoc = null;
            string DirectoryPath = null;
            // DIGITALASSETID may carry a comma-separated list of IDs; the comma is the only
            // delimiter used to split it.
            char[] commaDelimiters = { ',' };

            string[] AssetIDArray = null;
            Welbeza.Services.Engines.TMSEngine.TMEngine TMEngineInst = null;
            string TypeInfo = null;
            XPathDocument TypeInfoDOM = null;
            XPathNavigator TypeInfoXPNav = null;
            string FacetTypeInfo = null;
            string FacetTypeName = null;
            string PrimaryFieldName = null;
            // PrimaryFieldInfoHash caches facet type name to primary key field name, so type info
            // is fetched once per facet type for the whole call. NewPrimaryIDsHash holds, per
            // facet type, the ID last created for it, where 0 means none yet.
            Hashtable PrimaryFieldInfoHash = null;
            Hashtable NewPrimaryIDsHash = null;
            string RelationName = null;
            string RelationPath1 = null;
            string objtype = null;
            StringBuilder strbTemp = null;
            XPathNavigator _xNavFacetNode;
            XPathDocument _xmlDocFacetDoc;
            ulong copyAssetId = 0;

            XPathNavigator RelFacetNode;

            // Keys are copied out of NewPrimaryIDsHash into this list so that its values can be
            // reset without changing the table while it is being enumerated.
            List<string> lstPrimaryIDKeys = new List<string>();

            try
            {
                // RelationPath holds only the FILTER element, which is slotted into FILTERLIST of
                // the search text below.
                string RelationPath = null;
                // TMEngine, DAMSearch and OMInterface are all created for the current user,
                // language and tenant.
                TMEngineInst = new TMEngine(base.UserID, base.Language, base.TenantName);

                this.obj_DAMSearch = new DAMSearch(base.UserID, base.Language, base.TenantName);
                CopyJobXMLDocInst = new XmlDocument();
                // NodeCountForOperation is only the initial capacity of the builder; the search
                // text may grow past it.
                StringBuilder responseXml = new StringBuilder(NodeCountForOperation);
                this.OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

                PrimaryFieldInfoHash = new Hashtable();
                NewPrimaryIDsHash = new Hashtable();

                // The job XML has COPY as its root with TARGETSECTIONID first. COLLECTIONLIST,
                // SECTIONLIST and DIGITALASSETLIST are appended later, and only when the input has
                // items of that kind.
                CopyRootNode = CopyJobXMLDocInst.CreateElement("COPY");
                TargetSecIDElement = CopyJobXMLDocInst.CreateElement("TARGETSECTIONID");
                CopyRootNode.AppendChild(TargetSecIDElement);
                TargetSecIDElement.InnerText = SectionID.ToString();
                CopyRootNode.AppendChild(TargetSecIDElement);

                //Create the filter for the section search

                // The search reads the target section itself by its ID, whatever the source path.
                // SectionID is a ulong, so it can be placed in the XML without escaping.
                RelationPath = @"  <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>SECTIONID</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>" + SectionID + @"</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>";

                // Placeholders {0} to {3} carry the session values and {4} receives the filter.
                // The search selects SECTIONID and PATH plus the related security policy ID and
                // owner user ID, which the checks below read.
                responseXml.AppendFormat(@"<SEARCH>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
	                                                <FILTERLIST>{4}</FILTERLIST>		                                                	                                                    
	                                                <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>SECTIONID</FIELDNAME>
			                                                <ALIAS>SECTIONID</ALIAS>
		                                                </EXPRESSION>			                                                
		                                                <EXPRESSION>
			                                                <FIELDNAME>PATH</FIELDNAME>
			                                                <ALIAS>PATH</ALIAS>
		                                                </EXPRESSION>                                                            
	                                                </SELECTLIST>
			                                        <RELATIONSHIP NAME=""SECTION_SECURITYPOLICY"">
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
						                                        <ALIAS>SECURITYPOLICYID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
			                                        </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='SECTION_OWNER'>
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>USERID</FIELDNAME>
			                                                    <ALIAS>USERID</ALIAS>
		                                                    </EXPRESSION>
	                                                    </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>", base.TenantName, base.Language, base.UserID.ToString(), base.SessionID.ToString(),
                                             RelationPath);
                // Any non-empty Result from the hierarchical read counts as failure and is
                // attached to the error. OutputXML is reused afterwards for the policy details.
                Result = this.OMIObj.GetHierarchialData(responseXml.ToString(), ref OutputXML);
                if (!(string.IsNullOrEmpty(Result)))
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", base.GetType().ToString(), "Copy", null, Result);
                    return this.ALEngineErrorObj.ErrorCollectionXML;
                }

                // Check the permission on Target Section

                TargetSecInfoXmlDoc = new XmlDocument();
                // The filter is on SECTIONID, so at most one SECTION comes back.
                TargetSecInfoXmlDoc.LoadXml(OutputXML);
                // No SECTION in the result stops the copy with TARGETSECTIONNOTFOUND.
                XmlNode TargetSecNode = TargetSecInfoXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (TargetSecNode != null)
                {
                    // SectionID is set again to the ID read back from the search, the same target.
                    SectionID = UInt64.Parse(TargetSecInfoXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID").InnerText);

                    // Either node may be missing on its own. The owner is tested first, so a
                    // target lacking both reports SECTIONOWNERNOTFOUND rather than
                    // SECURITYPOLICYNOTFOUND.
                    XmlNode TargetSecNodeSecPolicy = TargetSecNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                    XmlNode TargetSecNodeOwner = TargetSecNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

                    if (TargetSecNodeOwner != null)
                    {
                        string SPID = null;
                        if (TargetSecNodeSecPolicy != null) { SPID = TargetSecNodeSecPolicy.InnerText; }
                        // The policy details are read into OutputXML, replacing the search result,
                        // which is no longer needed. Here any non-null Result, even an empty
                        // string, counts as failure, unlike the IsNullOrEmpty test used after the
                        // search.
                        Result = this.obj_DAMSearch.GetSecurityPolicyDetails(SPID.ToString(), ref OutputXML);
                        if (Result != null)
                        {
                            this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYREADFAILED", base.GetType().ToString(), "SetAccessRights", null, Result);
                            return this.ALEngineErrorObj.ErrorCollectionXML;
                        }

                        // The details are parsed into a read-only XPathDocument. Only the
                        // POLICYDETAILS inner XML of the first SECURITYPOLICY is passed to the
                        // permission check.
                        XPathDocument TempDoc = new XPathDocument(new StringReader(OutputXML));
                        XPathNavigator TempNav = TempDoc.CreateNavigator();

                        if (TargetSecNodeSecPolicy != null)
                        {
                            // The caller must hold DW_CREATE_PERMISSION on the target under its
                            // policy details (the owner ID tells whether the owner's right
                            // applies) before anything is copied into it.
                            if (!this.IsAccessAllowed(TargetSecNodeOwner.InnerText,
                            TempNav.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", base.GetType().ToString(), "Copy", null);
                                return this.ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                        else
                        {
                            // A target with an owner but no policy cannot be checked, so the copy
                            // is refused rather than allowed.
                            this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", base.GetType().ToString(), "Copy", null);
                            return this.ALEngineErrorObj.ErrorCollectionXML;
                        }

                    }
                    else
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "Copy", null);
                        return this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", base.GetType().ToString(), "Copy", null);
                    return this.ALEngineErrorObj.ErrorCollectionXML;
                }

                // With null or empty InputXML this block is skipped entirely, and a job holding
                // only TARGETSECTIONID is still created and queued.
                if (!(string.IsNullOrEmpty(InputXML)))
                {
                    strbTemp = new StringBuilder(NodeCountForOperation);
                    InputXMLDoc = new XmlDocument();
                    // XmlResolver is cleared before loading, so the input is parsed without
                    // resolving external resources.
                    InputXMLDoc.XmlResolver = null;
                    InputXMLDoc.LoadXml(InputXML);
                    // Collections and sections are carried over verbatim: the inner XML of
                    // COLLECTIONLIST and of SECTIONCOLLECTION becomes the content of the job's
                    // COLLECTIONLIST and SECTIONLIST.
                    XmlNodeList _colIDs = InputXMLDoc.SelectNodes("INPUTXML/COLLECTIONLIST/COLLECTION");
                    if (_colIDs.Count > 0)
                    {
                        ColIDsElement = CopyJobXMLDocInst.CreateElement("COLLECTIONLIST");
                        CopyRootNode.AppendChild(ColIDsElement);
                        ColIDsElement.InnerXml = InputXMLDoc.SelectSingleNode("INPUTXML/COLLECTIONLIST").InnerXml;
                    }

                    XmlNodeList _sectionIDs = InputXMLDoc.SelectNodes("INPUTXML/SECTIONCOLLECTION/SECTION");
                    if (_sectionIDs.Count > 0)
                    {
                        SecIDsElement = CopyJobXMLDocInst.CreateElement("SECTIONLIST");
                        CopyRootNode.AppendChild(SecIDsElement);
                        SecIDsElement.InnerXml = InputXMLDoc.SelectSingleNode("INPUTXML/SECTIONCOLLECTION").InnerXml;
                    }

                    XmlNodeList _assetIDs = InputXMLDoc.SelectNodes("INPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET");
                    if (_assetIDs.Count > 0)
                    {
                        DAPIDsElement = CopyJobXMLDocInst.CreateElement("DIGITALASSETLIST");
                        CopyRootNode.AppendChild(DAPIDsElement);
                        // Collection-level EXCLUDERELATION and ISCOPYCOMMENT go into strbTemp
                        // ahead of every DIGITALASSET, so they end up as direct children of the
                        // job's DIGITALASSETLIST.
                        if (InputXMLDoc.SelectNodes("INPUTXML/DIGITALASSETCOLLECTION/EXCLUDERELATION").Count > 0)
                            strbTemp.Append(InputXMLDoc.SelectSingleNode("INPUTXML/DIGITALASSETCOLLECTION/EXCLUDERELATION").OuterXml);

                        if (InputXMLDoc.SelectNodes("INPUTXML/DIGITALASSETCOLLECTION/ISCOPYCOMMENT").Count > 0)
                            strbTemp.Append(InputXMLDoc.SelectSingleNode("INPUTXML/DIGITALASSETCOLLECTION/ISCOPYCOMMENT").OuterXml);

                        // Type info for the DIGITALASSET entity supplies the relationship names
                        // that are used below to tell relation children apart from plain fields.
                        Result = TMEngineInst.GetAssociatedObjectTypes("ENTITY", "DIGITALASSET", ref TypeInfo);
                        if (!(string.IsNullOrEmpty(Result)))
                        {
                            this.ALEngineErrorObj.AppendError("ENGINECOMMON_DIGITALASSET_ASSOCIATEDOBJECTTYPESREADFAILED", base.GetType().ToString(), "Copy", null, Result);
                            return this.ALEngineErrorObj.ErrorCollectionXML;
                        }
                        // TypeInfo is parsed once, and its navigator is reused for every relation
                        // lookup across all asset nodes.
                        TypeInfoDOM = new XPathDocument(new StringReader(TypeInfo));
                        TypeInfoXPNav = TypeInfoDOM.CreateNavigator();
                        // $RELATIONSHIPNAME$ is replaced by a child element name. For a child
                        // named R, the query finds a RELATIONSHIPNAME whose text is R anywhere
                        // under FACETCOLLECTION/RELATIONSHIPTYPE.
                        RelationPath1 = @"//FACETCOLLECTION/RELATIONSHIPTYPE/RELATIONSHIPNAME[text()='$RELATIONSHIPNAME$']";
                        XmlNodeList digiAssetNode = InputXMLDoc.SelectNodes("INPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET");
                        foreach (XmlNode _digiAssetNode in digiAssetNode)
                        {
                            // copyAssetId is cleared for each asset node before new IDs are read
                            // into it.
                            copyAssetId = 0;
                            /*Get assets IDs in case of CSV*/
                            DirectoryPath = _digiAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                            // RemoveEmptyEntries drops empty pieces, so '11,,12,' gives the two
                            // IDs 11 and 12, and each becomes its own DIGITALASSET element in the
                            // job.
                            AssetIDArray = DirectoryPath.Split(commaDelimiters, StringSplitOptions.RemoveEmptyEntries);

                            /*Reset the new primary IDs for every asset node*/
                            if (NewPrimaryIDsHash.Count > 0)
                            {
                                // Assigning Hashtable values inside a foreach over the same table
                                // would throw, so the keys are gathered into lstPrimaryIDKeys
                                // first and reset from there.
                                foreach (DictionaryEntry _hashEntry in NewPrimaryIDsHash)
                                {
                                    lstPrimaryIDKeys.Add(_hashEntry.Key.ToString());
                                }
                                // After the reset every facet type counts as having no ID, so the
                                // first relation of each type in this asset node creates a fresh
                                // one.
                                foreach (string _key in lstPrimaryIDKeys)
                                {
                                    NewPrimaryIDsHash[_key] = 0;
                                }
                            }


                            // The same children are copied for every ID in the list, and
                            // NewPrimaryIDsHash is not reset between these IDs. With '11,12' and
                            // one relation child R of facet type F, asset 11 gets a new F with a
                            // fresh primary ID, while asset 12 gets only an R element with
                            // TYPE="RELATION" holding that same ID.
                            foreach (string AssetID in AssetIDArray)
                            {
                                strbTemp.Append("<DIGITALASSET>");

                                if (_digiAssetNode.SelectNodes("EXCLUDERELATION").Count > 0)
                                    strbTemp.Append(_digiAssetNode.SelectSingleNode("EXCLUDERELATION").OuterXml);

                                if (_digiAssetNode.SelectNodes("ISCOPYCOMMENT").Count > 0)
                                    strbTemp.Append(_digiAssetNode.SelectSingleNode("ISCOPYCOMMENT").OuterXml);

                                // Each split ID is written as its own DIGITALASSETID, which is why
                                // the child loop below skips the original DIGITALASSETID that
                                // holds the whole list.
                                strbTemp.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", AssetID);

                                // Every element child is classified by its name. Names that the
                                // type info lists as relationship names are rewritten, and all
                                // others are copied as they are.
                                foreach (XmlNode _objNode in _digiAssetNode.SelectNodes("*"))
                                {
                                    objtype = _objNode.Name;
                                    
                                    if (objtype.Equals("DIGITALASSETID"))
                                        continue;
                                    RelationName = RelationPath1.Replace("$RELATIONSHIPNAME$", objtype);

                                    // A null result means the name is not a relationship of
                                    // DIGITALASSET, and the child falls through to the plain copy
                                    // in the else branch.
                                    RelFacetNode = TypeInfoXPNav.SelectSingleNode(RelationName);
                                    if (RelFacetNode != null)
                                    {
                                        // A relation child with no element inside carries no facet
                                        // to clone, so it is copied unchanged.
                                        if (_objNode.SelectSingleNode("*") == null)
                                        {
                                            strbTemp.Append(_objNode.OuterXml);
                                            continue;
                                        }

                                        // get the facet type name
                                        FacetTypeName = _objNode.SelectSingleNode("*").Name;
                                        
                                        /*Get Appropriate Primary field From Hashtable*/
                                        if (PrimaryFieldInfoHash.ContainsKey(FacetTypeName))
                                            PrimaryFieldName = PrimaryFieldInfoHash[FacetTypeName].ToString();
                                        else
                                        {
                                            // On a cache miss the facet's type info is read, and
                                            // the first FIELD whose ISPRIMARYKEY is TRUE gives the
                                            // primary field name. That name is cached and the type
                                            // is registered with ID 0, so the check below creates
                                            // a new ID for it.
                                            FacetTypeInfo = "";
                                            Result = TMEngineInst.GetTypeInfobyName("FACET", FacetTypeName, ref FacetTypeInfo);
                                            if (!(string.IsNullOrEmpty(FacetTypeInfo)))
                                            {
                                                _xmlDocFacetDoc = new XPathDocument(new StringReader(FacetTypeInfo));
                                                _xNavFacetNode = _xmlDocFacetDoc.CreateNavigator();
                                                if (_xNavFacetNode.SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD[ISPRIMARYKEY[text()='TRUE']]") != null)
                                                {
                                                    PrimaryFieldName = _xNavFacetNode.SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD[ISPRIMARYKEY[text()='TRUE']]")
                                                        .SelectSingleNode("FIELDNAME").InnerXml;
                                                    PrimaryFieldInfoHash.Add(FacetTypeName, PrimaryFieldName);
                                                    NewPrimaryIDsHash.Add(FacetTypeName, 0);
                                                }
                                            }
                                        }

                                        /*If no new primary ID exists yet for the facet type, create one and copy the facet node with it.
                                         * Otherwise only a reference to the existing ID is appended.*/
                                        if (NewPrimaryIDsHash[FacetTypeName].Equals(0))
                                        {
                                            // New ID for primary field for Relationship Chain
                                            Welbeza.UniqueID.Read(ref copyAssetId);

                                            // The facet's opening tag is replaced so that the new
                                            // ID becomes its first child. With facet type F,
                                            // primary field FID and new ID 501,
                                            // <R><F><N>x</N></F></R> becomes
                                            // <R><F><FID>501</FID><N>x</N></F></R>. Replace acts
                                            // on every occurrence of the exact text <F>.
                                            strbTemp.Append(_objNode.OuterXml.Replace((new StringBuilder("<").Append(FacetTypeName).Append(">")).ToString(),
                                                (new StringBuilder("<").Append(FacetTypeName).Append("><")).Append(PrimaryFieldName).Append(">")
                                                    .Append(copyAssetId).Append("</").Append(PrimaryFieldName).Append(">").ToString()));
                                            // Storing the ID makes later relations of the same
                                            // facet type in this asset node refer to this facet
                                            // instead of creating another.
                                            NewPrimaryIDsHash[FacetTypeName] = copyAssetId;
                                        }
                                        else
                                        {
                                            // The reference reuses the relation element name with
                                            // TYPE="RELATION" and the stored ID as its text, so
                                            // several relations can point at one copied facet.
                                            strbTemp.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{0}>", objtype, NewPrimaryIDsHash[FacetTypeName]);
                                        }
                                    }
                                    else
                                        strbTemp.Append(_objNode.OuterXml);
                                }
                                // Each split ID's element is closed here; all of them accumulate
                                // in strbTemp until the loop over asset nodes ends.
                                strbTemp.Append("</DIGITALASSET>");
                            }
                        }
                        // The whole builder becomes the content of DIGITALASSETLIST at once, with
                        // any collection-level EXCLUDERELATION and ISCOPYCOMMENT first. Just after
                        // this, an input with no collection, section or asset makes the method
                        // return null without creating a job.
                        DAPIDsElement.InnerXml = strbTemp.ToString();
                    }

                    // If No Collection, Section and Asset is there
                    if (((_assetIDs.Count == 0) && (_sectionIDs.Count == 0)) && (_colIDs.Count == 0))
                        return null;
                }


                /* Create Catalog Job for Copy operation */
                UInt64 CatalogJobID = 0;
                // A fresh unique ID from Welbeza.UniqueID identifies the catalog job; the same
                // value is sent as CATALOGJOBID in the request below.
                Welbeza.UniqueID.Read(ref CatalogJobID);

                // CreateCatalogJob already returns error collection XML, so its result is passed
                // back unchanged, and no request is sent for a job that was not stored.
                Result = CreateCatalogJob(CatalogJobID, CopyRootNode.OuterXml, JobType.COPY, null);
                if (!string.IsNullOrEmpty(Result))
                    return Result;

                // The request carries only session values, the job ID and JOBTYPE COPY; the
                // selection itself lives in the stored job XML.
                StringBuilder strMediaRequestXml = new StringBuilder(256);
                // Create the message for the media processor.
                MediaRequestRouter mediaRequest = new MediaRequestRouter(base.TenantName, base.UserID.ToString(),
                base.SessionID.ToString(), base.Language, "DAM");

                strMediaRequestXml.Append("<INPUT>");
                strMediaRequestXml.Append("<USERID>" + base.UserID + "</USERID>");
                strMediaRequestXml.Append("<SESSIONID>" + base.SessionID + "</SESSIONID>");
                strMediaRequestXml.Append("<TENANTNAME>" + base.TenantName + "</TENANTNAME>");
                strMediaRequestXml.Append("<LANGUAGE>" + base.Language + "</LANGUAGE>");
                strMediaRequestXml.Append("<CATALOGJOBID>" + CatalogJobID.ToString() + "</CATALOGJOBID>");
                strMediaRequestXml.Append("<JOBTYPE>COPY</JOBTYPE>");
                strMediaRequestXml.Append("</INPUT>");

                // A non-empty Result is reported as a failed request. Nothing here removes the
                // catalog job created above.
                Result = mediaRequest.SendRequestToMediaProcessor(strMediaRequestXml.ToString(), "COPY_MOVE", "1", null);

                if (!string.IsNullOrEmpty(Result))
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_STAMPING_MSMQREQUEST_FAILED", base.GetType().ToString(),
                        "Stamp_Copy_Move_CatalogJob", null, Result);
                    return this.ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception exInst)
            {
                // Any exception from parsing, reads or job creation ends here. The exception XML
                // is logged for the tenant, and the error collection is returned instead of
                // rethrowing.
                Result = ALEngineError.PrepareExceptionXML(exInst);
                ExceptionTracing.LogError(base.TenantName, Result);
                this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PASTEFROMCARTFAILED", base.GetType().ToString(), "Copy", exInst);
                Result = this.ALEngineErrorObj.ErrorCollectionXML;
                return Result;
            }
            return null;

        }


        /// <summary>
        /// Creates Catalog Job
        /// </summary>
        /// <param name="CatalogJobID">Catalog Job ID</param>
        /// <param name="JobXML">Job XML</param>
        /// <param name="TypeOfJob">Indicates the Job is of type copy or move</param>
        /// <param name="JobName"> Name of the job</param>
        /// <returns>Null on success, Otherwise error details in XML format</returns>
        private string CreateCatalogJob(ulong CatalogJobID, string JobXML, JobType TypeOfJob, string JobName)
        {
            // Builds a CATALOGJOB record around JobXML and hands it to Cataloger.CreateCatalogJob.
            // It returns null on success, or the error collection XML when the Cataloger reports
            // an error.
            XmlDocument CatalogJobXMLDocInst = null;
            XmlNode CatalogJobRootNode = null;
            XmlNode CatalogJobInternalNode = null;
            XmlNode SubmitTimeNode = null;
            Cataloger CatalogerInst = null;
            string InputXML = null;
            string ReturnXML = null;

            JobName = null;
            CatalogerInst = new Cataloger(base.UserID, base.Language, base.TenantName);

            // Creating Catalog JobXML as an input for Create Catalog Job method.

            CatalogJobXMLDocInst = new XmlDocument();
            CatalogJobRootNode = CatalogJobXMLDocInst.CreateElement("CATALOGJOB");
            CatalogJobInternalNode = CatalogJobXMLDocInst.CreateElement("CATALOGJOBID");
            CatalogJobInternalNode.InnerText = CatalogJobID.ToString();
            CatalogJobRootNode.AppendChild(CatalogJobInternalNode);

            CatalogJobInternalNode = CatalogJobXMLDocInst.CreateElement("JOBNAME");
            // An empty name falls back to GetJobName, which derives it from the job type and the
            // current time.
            if (string.IsNullOrEmpty(JobName))
            {
                JobName = GetJobName(TypeOfJob);
            }
            CatalogJobInternalNode.InnerText = JobName;
            CatalogJobRootNode.AppendChild(CatalogJobInternalNode);

            CatalogJobInternalNode = CatalogJobXMLDocInst.CreateElement("STATUS");
            // The job is stored as Released with priority 1.
            CatalogJobInternalNode.InnerText = "Released";
            CatalogJobRootNode.AppendChild(CatalogJobInternalNode);

            CatalogJobInternalNode = CatalogJobXMLDocInst.CreateElement("PRIORITY");
            CatalogJobInternalNode.InnerText = "1";
            CatalogJobRootNode.AppendChild(CatalogJobInternalNode);

            CatalogJobInternalNode = CatalogJobXMLDocInst.CreateElement("TYPEOFJOB");
            // Any JobType other than COPY is recorded as MOVE.
            if (TypeOfJob == JobType.COPY)
                CatalogJobInternalNode.InnerText = "COPY";
            else
                CatalogJobInternalNode.InnerText = "MOVE";

            CatalogJobRootNode.AppendChild(CatalogJobInternalNode);

            CatalogJobInternalNode = CatalogJobXMLDocInst.CreateElement("JOBXML");
            // JobXML is inserted as markup through InnerXml, so it must be well-formed fragment
            // text; malformed text makes this assignment throw.
            CatalogJobInternalNode.InnerXml = JobXML;
            CatalogJobRootNode.AppendChild(CatalogJobInternalNode);

            CatalogJobInternalNode = CatalogJobXMLDocInst.CreateElement("SUBMITTIME");

            // Submit time is stored as separate unpadded DAY, MONTH, YEAR, HOUR, MINUTE and SECOND
            // values in local time, each read from DateTime.Now in turn.
            SubmitTimeNode = CatalogJobXMLDocInst.CreateElement("DAY");
            SubmitTimeNode.InnerText = DateTime.Now.Day.ToString();
            CatalogJobInternalNode.AppendChild(SubmitTimeNode);

            SubmitTimeNode = CatalogJobXMLDocInst.CreateElement("MONTH");
            SubmitTimeNode.InnerText = DateTime.Now.Month.ToString();
            CatalogJobInternalNode.AppendChild(SubmitTimeNode);

            SubmitTimeNode = CatalogJobXMLDocInst.CreateElement("YEAR");
            SubmitTimeNode.InnerText = DateTime.Now.Year.ToString();
            CatalogJobInternalNode.AppendChild(SubmitTimeNode);

            SubmitTimeNode = CatalogJobXMLDocInst.CreateElement("HOUR");
            SubmitTimeNode.InnerText = DateTime.Now.Hour.ToString();
            CatalogJobInternalNode.AppendChild(SubmitTimeNode);

            SubmitTimeNode = CatalogJobXMLDocInst.CreateElement("MINUTE");
            SubmitTimeNode.InnerText = DateTime.Now.Minute.ToString();
            CatalogJobInternalNode.AppendChild(SubmitTimeNode);

            SubmitTimeNode = CatalogJobXMLDocInst.CreateElement("SECOND");
            SubmitTimeNode.InnerText = DateTime.Now.Second.ToString();
            CatalogJobInternalNode.AppendChild(SubmitTimeNode);
            CatalogJobRootNode.AppendChild(CatalogJobInternalNode);

            // The creator is stored as a relation holding the current user's ID.
            CatalogJobInternalNode = CatalogJobXMLDocInst.CreateElement("CATALOGJOB_CREATOR");
            ((XmlElement)CatalogJobInternalNode).SetAttribute("TYPE", "RELATION");
            CatalogJobInternalNode.InnerText = base.UserID.ToString();
            CatalogJobRootNode.AppendChild(CatalogJobInternalNode);

            InputXML = CatalogJobRootNode.OuterXml;

            // The record is passed by reference. The return value goes into the ErrorXML field,
            // where non-null signals failure.
            ErrorXML = CatalogerInst.CreateCatalogJob(ref InputXML);
            if (this.ErrorXML != null)
            {
                this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CATALOGJOBCREATIONFAILED", base.GetType().ToString(), "Copy", null, this.ErrorXML);
                ReturnXML = this.ALEngineErrorObj.ErrorCollectionXML;
            }

            return ReturnXML;
        }

        /// <summary>
        /// Gets job Name
        /// </summary>
        /// <param name="TypeOfJob">Indicates type of job</param>
        /// <returns>Job Name</returns>
        private string GetJobName(JobType TypeOfJob)
        {
            // The name is a localized prefix, Paste_Shared for COPY and Move_Shared for any other
            // type, then an underscore and the current year, month, day, hour, minute and second
            // run together. The parts are not zero-padded, so month 3 and day 7 appear as 37, and
            // the name length varies.
            StringBuilder sbTempXML = null;

            sbTempXML = new StringBuilder(50);
            if (TypeOfJob == JobType.COPY)
                sbTempXML.AppendFormat("{0}_{1}{2}{3}{4}{5}{6}",
                    Localization.GetStringByPath("ALResource", base.TenantName, base.Language, "Paste_Shared")
                        , DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute,
                    DateTime.Now.Second);
            else
                sbTempXML.AppendFormat("{0}_{1}{2}{3}{4}{5}{6}",
                Localization.GetStringByPath("ALResource", base.TenantName, base.Language, "Move_Shared")
                , DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute,
                DateTime.Now.Second);
            return sbTempXML.ToString();
        }

        /// <summary>
        /// Moves selected contents in cart to a target section
        /// </summary>
        /// <param name="TargetSectionID">Target Section Id</param>
        /// <returns>Null on success, Otherwise error details in XML format</returns>
        public string MoveFromCart(ulong TargetSectionID)
        {
            //Check access rights on target section
            string Result = null;

            // A move runs in stages. checkTargetSectionAccessRights validates the target and
            // supplies PrimarySectionID and MoveJobName, the Cart engine returns the cart
            // contents, and the undeleted items are gathered into three list fragments.
            // moveCartContents then receives those fragments with the cart ID.
            string PrimarySectionID = null;

            XmlDocument CartContentInstXMLDoc = null;
            XmlNode CartContentMainNode = null;
            XmlNode CartDigitalAssetNode = null;
            XmlNode DigitalAssetNode = null;
            XmlNode IDNode = null;
            XmlNode CartCollectionNode = null;
            XmlNode CollectionNode = null;
            XmlNode CartSectionNode = null;
            XmlNode SectionNode = null;
            
            string PasteFromCartInputXML = null;
            string XMLPrimarySecToMove = null;
            Engines.Cart CartInst = null;
            XmlNodeList CollectionNodeList = null, SectionNodeList = null, DigitalAssetNodeList = null;
            StringBuilder sbCollectionlist = null, sbSectionlist = null, sbDigitalAssetList = null;
            XmlNode currentXmlNode = null;
            string CartID = null;
            string MoveJobName = null;

            try
            {
                Result = checkTargetSectionAccessRights(TargetSectionID, ref PrimarySectionID, ref MoveJobName);
                if (Result != null) return Result;

                // Generating a Paste From Cart input xml.
                CartContentInstXMLDoc = new XmlDocument();
                // The request for Cart.PasteFromCart is a template: CART_DIGITALASSET,
                // CART_COLLECTIONS and CART_SECTIONS each hold one entry with empty ID and
                // MARKEDASDELETED elements.
                CartContentMainNode = CartContentInstXMLDoc.CreateElement("CARTCONTENTS");
                CartContentInstXMLDoc.AppendChild(CartContentMainNode);

                CartDigitalAssetNode = CartContentInstXMLDoc.CreateElement("CART_DIGITALASSET");
                CartContentMainNode.AppendChild(CartDigitalAssetNode);

                DigitalAssetNode = CartContentInstXMLDoc.CreateElement("DIGITALASSET");
                CartDigitalAssetNode.AppendChild(DigitalAssetNode);

                IDNode = CartContentInstXMLDoc.CreateElement("DIGITALASSETID");
                DigitalAssetNode.AppendChild(IDNode);

                IDNode = CartContentInstXMLDoc.CreateElement("MARKEDASDELETED");
                DigitalAssetNode.AppendChild(IDNode);

                CartCollectionNode = CartContentInstXMLDoc.CreateElement("CART_COLLECTIONS");
                CartContentMainNode.AppendChild(CartCollectionNode);

                CollectionNode = CartContentInstXMLDoc.CreateElement("COLLECTION");
                CartCollectionNode.AppendChild(CollectionNode);

                IDNode = CartContentInstXMLDoc.CreateElement("COLLECTIONID");
                CollectionNode.AppendChild(IDNode);

                IDNode = CartContentInstXMLDoc.CreateElement("MARKEDASDELETED");
                CollectionNode.AppendChild(IDNode);

                CartCollectionNode.AppendChild(CollectionNode);

                CartSectionNode = CartContentInstXMLDoc.CreateElement("CART_SECTIONS");
                CartContentMainNode.AppendChild(CartSectionNode);

                SectionNode = CartContentInstXMLDoc.CreateElement("SECTION");
                CartSectionNode.AppendChild(SectionNode);

                IDNode = CartContentInstXMLDoc.CreateElement("SECTIONID");
                SectionNode.AppendChild(IDNode);

                IDNode = CartContentInstXMLDoc.CreateElement("MARKEDASDELETED");
                SectionNode.AppendChild(IDNode);

                CartSectionNode.AppendChild(SectionNode);

                // The document's InnerXml is the serialized CARTCONTENTS element; the same
                // document is reused below to load the cart reply.
                PasteFromCartInputXML = CartContentInstXMLDoc.InnerXml;
                
                // Read the cart contents
                CartInst = new Engines.Cart(base.UserID, base.Language, base.TenantName);
                // A null Result with a null XMLPrimarySecToMove returns null with nothing moved. A
                // non-null Result is returned to the caller as it is.
                Result = CartInst.PasteFromCart(PasteFromCartInputXML, ref XMLPrimarySecToMove);
                if (Result == null)
                {
                    if (XMLPrimarySecToMove != null)
                    {
                        CartContentInstXMLDoc.LoadXml(XMLPrimarySecToMove);

                        // CARTID is optional; without it CartID stays null and is passed on as
                        // null.
                        currentXmlNode = CartContentInstXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CARTID");

                        if (currentXmlNode != null) CartID = currentXmlNode.InnerText;

                        //To get The CollectionList XML
                        sbCollectionlist = new StringBuilder();
                        // Only entries whose MARKEDASDELETED text is 0 are taken; any other value,
                        // or a missing element, leaves the entry out.
                        CollectionNodeList = CartContentInstXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_COLLECTIONS/COLLECTION[MARKEDASDELETED='0']");
                        if (CollectionNodeList.Count > 0)
                        {
                            sbCollectionlist.Append("<COLLECTIONLIST>");
                            foreach (XmlNode _collectionNode in CollectionNodeList)
                            {
                                // Each list is rebuilt with just the ID of every entry. A kind
                                // with no entries stays an empty string rather than an empty
                                // wrapper element.
                                sbCollectionlist.AppendFormat(@"<COLLECTION>
                                                           <COLLECTIONID>{0}</COLLECTIONID>
                                                       </COLLECTION>", _collectionNode.SelectSingleNode("COLLECTIONID").InnerText);
                            }
                            sbCollectionlist.Append("</COLLECTIONLIST>");
                        }


                        // To Get The Section List XML
                        sbSectionlist = new StringBuilder();
                        SectionNodeList = CartContentInstXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_SECTIONS/SECTION[MARKEDASDELETED='0']");
                        if (SectionNodeList.Count > 0)
                        {
                            sbSectionlist.Append("<SECTIONLIST>");
                            foreach (XmlNode _sectionNode in SectionNodeList)
                            {
                                sbSectionlist.AppendFormat(@"<SECTION>
                                                         <SECTIONID>{0}</SECTIONID>
                                                    </SECTION>", _sectionNode.SelectSingleNode("SECTIONID").InnerText);
                            }
                            sbSectionlist.Append("</SECTIONLIST>");
                        }

                        // To Get The Digital Asset List  XML
                        sbDigitalAssetList = new StringBuilder();
                        DigitalAssetNodeList = CartContentInstXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET[MARKEDASDELETED='0']");
                        if (DigitalAssetNodeList.Count > 0)
                        {
                            sbDigitalAssetList.Append("<DIGITALASSETLIST>");
                            foreach (XmlNode _digitalAssetNode in DigitalAssetNodeList)
                            {
                                sbDigitalAssetList.AppendFormat(@"<DIGITALASSET>
                                                         <DIGITALASSETID>{0}</DIGITALASSETID>
                                                    </DIGITALASSET>",
                                                                _digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText);
                            }
                            sbDigitalAssetList.Append("</DIGITALASSETLIST>");

                        }

                        // The cart is reported as empty only when all three lists are empty; one
                        // remaining item of any kind is enough to go on.
                        if (DigitalAssetNodeList.Count == 0 && SectionNodeList.Count == 0 && CollectionNodeList.Count == 0)
                        {
                            this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CARTISEMPTY",
                                                        base.GetType().ToString(),
                                                        "MoveFromCart", null);
                            Result = this.ALEngineErrorObj.ErrorCollectionXML;

                            return Result;
                        }

                        // moveCartContents receives the three fragments, with empty strings for
                        // kinds absent from the cart, plus the cart ID and the primary section and
                        // job name from the access check.
                        moveCartContents(TargetSectionID, PrimarySectionID, CartID, MoveJobName, sbCollectionlist.ToString(), sbDigitalAssetList.ToString(), sbSectionlist.ToString());
                    }
                    else
                    {
                        // Nothing to move
                        return null;
                    }
                }
                else
                {
                    return Result;
                }
            }
            catch (Exception exObj)
            {
                // The exception is logged for the tenant and recorded under the PasteFromCart
                // method name.
                Result = ALEngineError.PrepareExceptionXML(exObj);
                ExceptionTracing.LogError(base.TenantName, Result);

                this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PASTEFROMCARTFAILED", base.GetType().ToString(), "PasteFromCart", exObj);
            }
            // Both the path after moveCartContents and the exception path end here, returning the
            // current error collection XML.
            return this.ALEngineErrorObj.ErrorCollectionXML;
        }
        #endregion Public Methods
    }
}
