/*
 * Holds three operations of the DigitalAsset engine class. ReviveAssets takes a collection of
 * asset IDs with expiry dates and revival reasons, drops assets whose date has passed, and checks
 * edit access on each owning section unless the caller is an administrator. It then queues
 * relationship work and one batch update on QMQueueObj, executes them through OMIObj and
 * optionally stamps an audit entry. DeleteAssetsRelatedToFacetSeries searches assets with a
 * caller-supplied filter, marks them for delete, then sends them to the recycle bin for permanent
 * delete. OverwriteOldFacetsWithNewInformation only queues facet disassociate and update
 * operations on a transactional queue the caller owns. All three share instance fields (OMIObj,
 * OperObj, ErrorXML, ALEngineErrorObj, CommonFunctionsObj) and report failures by appending to
 * ALEngineErrorObj.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;
//using Welbeza.MPSecurity;
//using Welbeza.SRSecurity;
//using Welbeza.EngineCommon;
using Welbeza.ObjectManager;

using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;

//using Welbeza.ManagedMediaProcessorWrapper;
using BINHEXTRACTLib;
using System.Xml.Linq;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class DigitalAsset 
	{
		/// <summary>
		/// Returns ALEngineErrorObj.ErrorCollectionXML in every path, including success. Some steps
		/// return early: a missing relationship type, a failed section lookup, a failed admin
		/// check, a failed policy read, a failed OMI execute, a failed audit stamp or an exception.
		/// Per-asset problems are only appended and skipped, so other assets in the same call can
		/// still be revived.
		/// </summary>
		public string ReviveAssets (string DigitalAssetCollectionXML)
		{					
            XPathDocument InputCollectionXMLDoc = null;
            XPathNavigator InputCollectionXMLNav = null;
            StringBuilder sbDigitalAssetIDList = null;
            string DigitalAssetIDList = null;
            // Receives the ASSEMBLY template built from the DIGITALASSET_REVIVEDBY relationship
            // type and is passed as a string to every processAssetsForRevival call. It stays empty
            // when the relationship lookup returns an error.
            StringBuilder sbDigitalAssetFilter = new StringBuilder(100);
            StringBuilder sbDAAllInfo = null;
            string sectionXML = null;
            XPathDocument sectionXMLDoc = null;
            XPathNavigator sectionXMLNav = null;
            XPathNodeIterator NISection = null;
            XPathDocument userCollectionWithPolicyXMLDoc = null;
            XPathNavigator userCollectionWithPolicyXMLNav = null;
            string userCollectionWithPolicyXML = null;
            string sectionId;
            XPathNavigator POLNameNav = null;
            XPathNavigator UserIDNav = null;
            XPathNavigator ExpiryDateNav = null;
            XPathNavigator CommonExpiryDateNav = null;
            XPathNavigator ReasonForAssetRevivalNav = null;
            StringCollection sc_userIDList = null;
            StringCollection sc_superAdminList = null;
            StringCollection sc_adminList = null;
            StringCollection sc_POLIDList = null;
            Section SectionObj;
            StringBuilder sbPOLExtraInformation = null;
            bool isExpired = false;
            // Starts true and turns false when the collection-level EXPIRYDATE is absent, empty or
            // already past. Assets without their own date fall back on it.
            bool isCommonExpiryDateValid = true;
            string AssetID = null;
            string AssetNum = null;
            XmlDocument InputDigitalAssetXMLDoc = null;
            XmlElement rootDigitalAssetNode = null;
            XmlNode InputDigitalAssetNode = null;
            XmlNodeList InputDigitalAssetNodeList = null;
            XmlNodeList subInputDigitalAssetNodeList = null;
            // ReviveAssets itself never adds to this list. It is handed to
            // processAssetsForRevival, and only the IDs found in it afterwards go into the batch
            // update.
            StringCollection sc_revivedAssetIDList = null;
            XmlNode expiryDateNode = null;
            bool isAdmin = false;
            string relationshipTypeXML = null;
            XPathDocument RELTypeCollectionDocObj = null;
            XPathNavigator RELTypeCollectionNavObj = null;
            XPathNodeIterator RELTypeNodeIteratorObj = null;
            bool isAuditsEnabled = false;
            Welbeza.Services.Engines.AuditsEngine.Audits AUDObj = null;
            string collectionXML = null;
            try
            {
                //Reading the input DigitalAsset filter xml
                InputCollectionXMLDoc = new XPathDocument(new StringReader(DigitalAssetCollectionXML));
                InputCollectionXMLNav = InputCollectionXMLDoc.CreateNavigator();

                sbDigitalAssetIDList = new StringBuilder(100); 

                // Assigns the shared OMIObj field. The later Execute call relies on this instance.
                OMIObj = new OMInterface ( base.UserID, base.Language, base.TenantName );
                sc_userIDList = new StringCollection();
                sc_superAdminList = new StringCollection();
                // These four collections are created once and passed to every IsAccessAllowed
                // call, so whatever that method keeps in them carries over from one section to the
                // next.
                sc_POLIDList = new StringCollection();
                sc_adminList = new StringCollection();
                sbPOLExtraInformation = new StringBuilder(50);

                //Section query to get PolicyID and UserID Information
                SectionObj = new Section(this.UserID, base.Language, base.TenantName);

                //create Operation Queue Object
                QMQueueObj = new OperationQueue(true);
                // Shared dictionary that is cleared and refilled before each edit-access-denied
                // error, so section name and path describe only the current asset.
                strdict_AdditionalInfo = new StringDictionary();
                StringBuilder sbDigitalAssetIDFilter = new StringBuilder (50);
                // Passed by ref to processAssetsForRevival. Whatever it collects is later wrapped
                // in AUDITLOGCOLLECTION when auditing is enabled.
                StringBuilder sbExtraInfo = new StringBuilder(200);
                InputDigitalAssetXMLDoc = new XmlDocument();
                sbDAAllInfo = new StringBuilder(1000);
                sc_revivedAssetIDList =  new StringCollection();

                #region If DigitalAsset present 
                //If DigitalAssetID is specified
                if (InputCollectionXMLNav.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID") != null)
                {
                    // A collection-level EXPIRYDATE that is present but empty counts the same as a
                    // missing one: both mark the common date invalid.
                    CommonExpiryDateNav = InputCollectionXMLNav.SelectSingleNode("DIGITALASSETCOLLECTION/EXPIRYDATE");
                    if (CommonExpiryDateNav != null && !string.IsNullOrEmpty (CommonExpiryDateNav.InnerXml))
                    {
                        if ( CommonFunctions.IsExpiryDateOver(CommonExpiryDateNav) )
                            isCommonExpiryDateValid = false;
                    }
                    else
                        isCommonExpiryDateValid = false;

                    // Rebuilds the working document with a DIGITALASSETCOLLECTION root.
                    // updateAssetCollectionXMLForCommonExpiryDate writes into this document, and
                    // the batch update later reads DIGITALASSET nodes from it.
                    InputDigitalAssetXMLDoc = new XmlDocument();
                    rootDigitalAssetNode = InputDigitalAssetXMLDoc.CreateElement("DIGITALASSETCOLLECTION");
                    InputDigitalAssetXMLDoc.AppendChild(rootDigitalAssetNode);

                    // Copies the collection-level revival reason into the working document after
                    // passing it through TrimAndReplaceSpecialChars, because it is assigned as
                    // InnerXml.
                    XPathNavigator commonReasonForAssetRevivalNav = InputCollectionXMLNav.SelectSingleNode("DIGITALASSETCOLLECTION/REASONFORASSETREVIVAL");
                    if (commonReasonForAssetRevivalNav != null)
                    {
                        InputDigitalAssetNode = InputDigitalAssetXMLDoc.CreateNode (XmlNodeType.Element, "REASONFORASSETREVIVAL", "");
                        InputDigitalAssetNode.InnerXml = Welbeza.ALCommon.TrimAndReplaceSpecialChars(commonReasonForAssetRevivalNav.Value);
                        rootDigitalAssetNode.AppendChild(InputDigitalAssetNode);
                    }
                    InputDigitalAssetNode = null;

                    // Separator for building comma lists: empty before the first ID and "," after
                    // it. IDs 5 then 9 give "5,9".
                    AssetNum = "";
                    //Iterate till digital asset node is not null
                    foreach (XPathNavigator DigitalAssetNav in InputCollectionXMLNav.Select("DIGITALASSETCOLLECTION/DIGITALASSET"))
                    {
                        // Reset for each asset so that an earlier asset's expired state cannot
                        // carry over.
                        isExpired = false;
                        AssetID = DigitalAssetNav.SelectSingleNode("DIGITALASSETID").Value;
                        ReasonForAssetRevivalNav = DigitalAssetNav.SelectSingleNode("REASONFORASSETREVIVAL");

                        ///Check whether the individual Asset Expiry date is present and whether it has already passed.
                        ///If it is absent, the asset is revived only when a common Expiry date is present and has not passed.
                        ExpiryDateNav = DigitalAssetNav.SelectSingleNode("EXPIRYDATE");
                        // Example: an asset with its own future date is kept even if the common
                        // date has passed. An asset with no date or an empty one is kept only when
                        // the common date is valid.
                        if (ExpiryDateNav != null && !string.IsNullOrEmpty(ExpiryDateNav.InnerXml))
                        {

                            if (CommonFunctions.IsExpiryDateOver(ExpiryDateNav))
                                isExpired = true;
                            else
                                isExpired = false;
                        }
                        else if (!isCommonExpiryDateValid)
                            isExpired = true;

                        // Expired assets get an INVALIDEXPIRYDATE error entry and are left out of
                        // the ID list. They are never looked up, access-checked or updated.
                        if (isExpired)
                        {
                            // The builder is reused for every message, so it is emptied first to
                            // stop text from an earlier asset leaking in.
                            sbPOLExtraInformation.Remove(0, sbPOLExtraInformation.Length);
                            sbPOLExtraInformation.AppendFormat("Expiry date specified for Digital Asset in not valid");
                            this.CommonFunctionsObj.FormExtraInformationNode( AssetID,
                                "", sbPOLExtraInformation.ToString());
                            ALEngineErrorObj.AppendError(
                                "DAMENGINE_DIGITALASSRT_INVALIDEXPIRYDATE",
                                this.GetType().ToString(),
                                "ReviveAssets",
                                CommonFunctionsObj.ExtraInformationNode,
                                null,
                                null,
                                ref ErrorXML);
                            continue;
                        }

                        //build the common collection which is used across for the fetch of sections and relationship create
                        sbDigitalAssetIDList.AppendFormat("{0}{1}", AssetNum, AssetID);
                        AssetNum = ",";

                        // When the asset has no EXPIRYDATE node, the common one is used. A present
                        // but empty node is passed on unchanged.
                        if (ExpiryDateNav == null)
                            ExpiryDateNav = CommonExpiryDateNav;
                        updateAssetCollectionXMLForCommonExpiryDate(ExpiryDateNav, ReasonForAssetRevivalNav, AssetID, ref InputDigitalAssetXMLDoc);
                    }
                    
                }

                #endregion
                // Nothing further runs when every asset was rejected as expired or no IDs were
                // given.
                if (sbDigitalAssetIDList.Length > 0)
                {
                    //Check whether auditing is enabled for Applications
                    isAuditsEnabled = this.CommonFunctionsObj.IsAuditsEnabled();

                    // RelationshipType access to build the OMI XML which form the assembly !
                    ErrorXML = this.CommonFunctionsObj.getRelationshipByName("DIGITALASSET_REVIVEDBY", out relationshipTypeXML);
                    if (ErrorXML == null)
                    {
                        RELTypeCollectionDocObj = new XPathDocument(new StringReader(relationshipTypeXML));
                        RELTypeCollectionNavObj = RELTypeCollectionDocObj.CreateNavigator();

                        // Current is read without MoveNext, so it still points at the document
                        // root. That is why the paths below start with RELATIONSHIPTYPE.
                        RELTypeNodeIteratorObj = RELTypeCollectionNavObj.Select("RELATIONSHIPTYPE");
                        if (RELTypeNodeIteratorObj != null)
                        {
                            // Container and contains types come from the relationship type, and
                            // the requesting user is the contained object. $ASSEMBLYID$ and
                            // $CONTAINERID$ are left as placeholders in the template for
                            // processAssetsForRevival.
                            sbDigitalAssetFilter.AppendFormat(@"<ASSEMBLY>
                                        <ASSEMBLYID>$ASSEMBLYID$</ASSEMBLYID>
                                        <CONTAINERTYPEID>{0}</CONTAINERTYPEID>
                                        <CONTAINSTYPEID>{1}</CONTAINSTYPEID>
                                        <RELATIONSHIPTYPEID>{2}</RELATIONSHIPTYPEID>
                                        <RELATIONSHIPTYPE>{3}</RELATIONSHIPTYPE>
                                        <TYPE>ENTITY</TYPE>
                                        <CONTAINSID>{4}</CONTAINSID>
                                        <CONTAINERID>$CONTAINERID$</CONTAINERID>
                                    </ASSEMBLY>", RELTypeNodeIteratorObj.Current.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID").InnerXml,
                                                   RELTypeNodeIteratorObj.Current.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID").InnerXml,
                                                   RELTypeNodeIteratorObj.Current.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID").InnerXml,
                                                   RELTypeNodeIteratorObj.Current.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE").InnerXml,
                                                   this.UserID);
                           
                        }                        
                        else
                        {
                            // Returns at once with the accumulated error collection, so no section
                            // lookup or update happens.
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSET_REVIVEDBYRELATIONSHIPNOTFOUND",
                                GetType().ToString(), "MarkDigitalAssetAsExpired", null, null);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    // The comma list of surviving IDs is turned into SECTIONCOLLECTION XML, which
                    // lists each section with its owner, policy and contained assets.
                    DigitalAssetIDList = sbDigitalAssetIDList.ToString();
                    //Get the section list from the input digital asset ID list
                    ErrorXML = getSectionfromDigitalAssetIDList(DigitalAssetIDList, ref sectionXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                        return ErrorXML;

                    sectionXMLDoc = new XPathDocument(new StringReader(sectionXML));
                    sectionXMLNav = sectionXMLDoc.CreateNavigator();
                    // This iterator is consumed only by the non-admin loop. The admin branch
                    // selects its own.
                    NISection = sectionXMLNav.Select("SECTIONCOLLECTION/SECTION");

                    //Check whether the user requesting for the revival is admin or belongs to admin group
                    ErrorXML = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref isAdmin);
                    if (!string.IsNullOrEmpty(ErrorXML))
                        return ErrorXML;

                    // Administrators skip all edit-access checks, and every section in the lookup
                    // is processed.
                    if (!isAdmin)
                    {
                        //Walk through all assets, sections and validate whether asset can be edited by the requesting user
                        //Get the security policy information to iterate users and check for edit access validation
                        ErrorXML = getSecurityPolicyDetails(sectionXMLNav, ref userCollectionWithPolicyXML);
                        if (!string.IsNullOrEmpty(ErrorXML))
                            return ErrorXML;

                        userCollectionWithPolicyXMLDoc = new XPathDocument(new StringReader(userCollectionWithPolicyXML));
                        userCollectionWithPolicyXMLNav = userCollectionWithPolicyXMLDoc.CreateNavigator();
                        // The ID list has already served the section lookup. It is emptied here
                        // and reused later to build per-node filter values.
                        sbDigitalAssetIDList.Remove (0, sbDigitalAssetIDList.Length);

                        foreach (XPathNavigator sectionNav in NISection)
                        {
                            // walk through all Sections
                            sectionId = sectionNav.SelectSingleNode("SECTIONID").Value;

                            // Policy ID and owner user ID of the section are both needed for the
                            // access check.
                            POLNameNav = sectionNav.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                            UserIDNav = sectionNav.SelectSingleNode("SECTION_OWNER/USER/USERID");

                            // A section without an owner user is skipped with no error, and its
                            // assets are not revived.
                            if (UserIDNav != null)
                            {
                                if (POLNameNav != null)
                                {
                                    //Check whether the user has editsi access @ section and proceed with the next operation.
                                    if (!SectionObj.IsAccessAllowed(userCollectionWithPolicyXMLNav, sectionId, UserIDNav.Value, "DW_EDITSI_PERMISSION",
                                            POLNameNav.Value, sc_userIDList, sc_adminList, sc_POLIDList, sc_superAdminList))
                                    {
                                        // The message is built once per denied section and reused
                                        // for each of its assets.
                                        sbPOLExtraInformation.Remove(0, sbPOLExtraInformation.Length);
                                        sbPOLExtraInformation.AppendFormat("User does not have edit access on Section: {0} Path: {1}",
                                            sectionNav.SelectSingleNode("NAME").Value,
                                            sectionNav.SelectSingleNode("PATH").Value);
                                        // Each asset of the denied section gets its own error with
                                        // its ID, name, section name and path, so the caller can
                                        // tell which assets were left expired.
                                        foreach (XPathNavigator dNode in sectionNav.Select("SECTION_DIGITALASSET/DIGITALASSET"))
                                        {
                                            CommonFunctionsObj.FormExtraInformationNode(
                                                dNode.SelectSingleNode("DIGITALASSETID").Value,
                                                dNode.SelectSingleNode("NAME").Value,
                                                sbPOLExtraInformation.ToString());
                                            this.strdict_AdditionalInfo.Clear();
                                            this.strdict_AdditionalInfo.Add("SECTIONNAME", sectionNav.SelectSingleNode("NAME").Value);
                                            this.strdict_AdditionalInfo.Add("SECTIONPATH", sectionNav.SelectSingleNode("PATH").Value);
                                            ALEngineErrorObj.AppendError(
                                                "DAMENGINE_DIGITALASSET_REVIVE_EDITACCESSDENIED",
                                                this.GetType().ToString(),
                                                "ReviveAssets",
                                                CommonFunctionsObj.ExtraInformationNode,
                                                strdict_AdditionalInfo,
                                                null,
                                                ref ErrorXML);
                                        }
                                    }
                                    else
                                    {
                                        // Called only when access is allowed. The queue and audit
                                        // builder are passed by ref and the revived-ID list by
                                        // reference, so results gather across sections.
                                        processAssetsForRevival (ref QMQueueObj, sbDigitalAssetFilter.ToString(), sectionNav, InputDigitalAssetXMLDoc,
                                                                    ref sbExtraInfo, isAuditsEnabled, sc_revivedAssetIDList);
                                    }
                                }
                                else
                                {
                                    // A section with an owner but no security policy is reported
                                    // once, without asset details, and its assets are not revived.
                                    ALEngineErrorObj.AppendError(
                                        "DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND",
                                        this.GetType().ToString(),
                                        "ReviveAssets",
                                        null,
                                        null);
                                }
                            }
                        }
                    }
                    else 
                    {
                        // Selects sections again from the navigator rather than reusing the
                        // earlier iterator.
                        NISection = sectionXMLNav.Select("SECTIONCOLLECTION/SECTION");
                        
                        foreach (XPathNavigator sectionNav in NISection)
                        {
                            processAssetsForRevival (ref QMQueueObj, sbDigitalAssetFilter.ToString(), sectionNav, InputDigitalAssetXMLDoc,
                                                        ref sbExtraInfo, isAuditsEnabled, sc_revivedAssetIDList);                           
                        }
                    }

                    // The update runs only when processAssetsForRevival recorded at least one
                    // revived ID. Otherwise any operations already queued are never executed.
                    if (sc_revivedAssetIDList.Count > 0)
                    {
                        // Template for one DIGITALASSET update: clears ASSETEXPIRED, stamps
                        // LASTUPDATEDON with the current date, and keeps $FILTERVALUE$ and
                        // $EXPIRYDATE$ to fill in per node. AuthorizationRequired is FALSE because
                        // access was already checked above.
                        sbDigitalAssetIDFilter.AppendFormat ( @"<DIGITALASSET AuthorizationRequired='FALSE'>
	                                                        <FILTERLIST>
		                                                        <FILTER>
			                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
			                                                        <OPERATOR>IN</OPERATOR>
			                                                        <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                                        <EXPRESSIONVALUE>($FILTERVALUE$)</EXPRESSIONVALUE>
		                                                        </FILTER>
	                                                        </FILTERLIST><ASSETEXPIRED>0</ASSETEXPIRED>
                                                            <LASTUPDATEDON>{0}</LASTUPDATEDON>
                                                            <EXPIRYDATE>$EXPIRYDATE$</EXPIRYDATE>
                                                        </DIGITALASSET>",
                                                   CommonFunctions.GetCurrentDateNode());

                        // All per-node updates go into one ENTITYCOLLECTION, sent as a single
                        // BATCHUPDATE.
                        sbDAAllInfo.Append("<ENTITYCOLLECTION>");
                        subInputDigitalAssetNodeList = InputDigitalAssetXMLDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET");
                        // A DIGITALASSET node may hold several DIGITALASSETID children sharing one
                        // EXPIRYDATE. Each node yields at most one filter entry covering its
                        // revived IDs.
                        foreach (XmlNode mediaNode in subInputDigitalAssetNodeList)
                        {
                            sbDigitalAssetIDList.Remove(0, sbDigitalAssetIDList.Length);
                            AssetNum = "";
                            expiryDateNode = mediaNode.SelectSingleNode("EXPIRYDATE");
                            InputDigitalAssetNodeList = mediaNode.SelectNodes("DIGITALASSETID");
                            foreach (XmlNode DigitalAssetIDNode in InputDigitalAssetNodeList)
                            {
                                // Only IDs recorded as revived are kept. For a node with IDs 5, 9
                                // and 12 where 9 was denied, the filter value becomes "(5,12)".
                                if (sc_revivedAssetIDList.Contains(DigitalAssetIDNode.InnerText))
                                {
                                    sbDigitalAssetIDList.AppendFormat("{0}{1}", AssetNum, DigitalAssetIDNode.InnerText);
                                    AssetNum = ",";
                                }
                            }
                            // A node whose IDs were all rejected adds nothing to the batch.
                            if (sbDigitalAssetIDList.Length == 0)
                                continue;
                            OperationXML = sbDigitalAssetIDFilter.ToString();
                            OperationXML = OperationXML.Replace ("$FILTERVALUE$", sbDigitalAssetIDList.ToString());
                            // The node's EXPIRYDATE InnerXml replaces the placeholder verbatim,
                            // giving each group its own expiry date.
                            OperationXML = OperationXML.Replace("$EXPIRYDATE$", expiryDateNode.InnerXml);
                            sbDAAllInfo.Append(OperationXML);
                        }

                        sbDAAllInfo.Append("</ENTITYCOLLECTION>");
                        
                        //Add the operation for updating
                        OperObj = new Operation("ENTITY", "BATCHUPDATE");
                        OperObj.AddParameter("INPUTXML", sbDAAllInfo.ToString());
                        QMQueueObj.AddOperation(OperObj);
                        // The whole queue is serialized and executed in one call, so relationship
                        // creation and the batch update succeed or fail together as one request.
                        OperationXML = QMQueueObj.Xml;

                        //Execute OMI to update the data
                        ErrorXML = this.OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError
                                        (
                                            "DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED",
                                            this.GetType().ToString(),
                                            "ReviveAssets",
                                            null,
                                            ErrorXML
                                        );
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }

                        // Auditing happens only after the update succeeded, so failed revivals are
                        // never logged as revived.
                        if (isAuditsEnabled)
                        {
                            // Insert audit information to the AUDITLOGCOLLECTION Node, before the 1st child node too;
                            sbExtraInfo.Insert(0, @"<AUDITLOGCOLLECTION>
                                                <CONFIGURATION>
                                                $AUDITLOG_USER$
                                                $SESSIONID$
                                                <LOGDESCRIPTION>Asset Revived</LOGDESCRIPTION>
                                                </CONFIGURATION>");

                            // Audit Log entries should be modified here ..
                            sbExtraInfo.Replace("$AUDITLOG_USER$", "<AUDITLOG_USER TYPE=\"RELATION\">" + this.UserID + "</AUDITLOG_USER>");
                            // The audit user is written as a RELATION-typed element carrying the
                            // requesting user ID, and the session ID is taken from the instance.
                            sbExtraInfo.Replace("$SESSIONID$", "<SESSIONID>" + this.SessionID + "</SESSIONID>");
                            sbExtraInfo.Append("</AUDITLOGCOLLECTION>");

                            if (sbExtraInfo != null)
                            {
                                AUDObj = new Welbeza.Services.Engines.AuditsEngine.Audits(this.UserID, this.SessionID, this.Language, this.TenantName);
                                collectionXML = sbExtraInfo.ToString();
                                // The collection is passed by ref. A non-empty result adds a
                                // STAMPING_AUDIT_ENTRY_FAILED error even though the asset update
                                // has already been executed.
                                ErrorXML = AUDObj.StampAuditEx(ref collectionXML, true, "DIGITAL LIBRARY", "ASSET REVIVED");
                                if (!string.IsNullOrEmpty(ErrorXML))
                                {
                                    ALEngineErrorObj.AppendError
                                        (
                                            "DAMENGINE_DIGITALASSET_STAMPING_AUDIT_ENTRY_FAILED",
                                            this.GetType().ToString(),
                                            "ReviveAssets",
                                            null,
                                            ErrorXML
                                        );
                                    return ALEngineErrorObj.ErrorCollectionXML;
                                }
                            }
                        }
                    }                    
                }
            }
            catch (Exception exc)
            {
                // Any exception, including a null navigator from a missing child node, becomes one
                // REVIVEDIGITALASSETFAILED entry with the exception attached.
                ALEngineErrorObj.AppendError
                                (
                                    "DAMENGINE_DIGITALASSET_REVIVEDIGITALASSETFAILED",
                                    this.GetType().ToString(),
                                    "MarkDigitalAssetAsExpired",
                                    exc,
                                    null
                                );
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            // Reached on success. It still returns the collection, which may hold per-asset errors
            // for expired, denied or policy-less assets.
            return ALEngineErrorObj.ErrorCollectionXML;
		}

        /// <summary>
        /// Delete Assets Related to Facets
        /// </summary>
        /// <param name="FacetSeriesFilterXML">
        /// Search Filter XML for getting the DigitalAssets.
        /// </param>
        /// <returns>
        /// Error XML in case of errors, null on success
        /// </returns>
        public string DeleteAssetsRelatedToFacetSeries (string FacetSeriesFilterXML)
        {
            // Holds the result of each sub-call. Every one of them returns null on success and
            // error XML on failure.
            string result = null;
            StringBuilder sbDAGetFilter = null;
            string AssetCollXML = null;
            RecycleBin RBObj = null;
            XPathDocument strDocument = null;
            XPathNavigator strNavigator = null;

            try
            {
                // Assigns the shared OMIObj field for this user, language and tenant before the
                // search.
                OMIObj = new OMInterface (this.UserID, this.Language, this.TenantName);
                //Create OMC Search XML to get the assets with the FacetSeriesFilter
                sbDAGetFilter = new StringBuilder(20);
                // FacetSeriesFilterXML is inserted verbatim inside TARGETENTITY, after the
                // SELECTLIST, so it must be well-formed filter markup. The search returns only
                // DIGITALASSETID, and authorization is not required.
                sbDAGetFilter.AppendFormat (@"<SEARCH>
                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                        <ALIAS>DIGITALASSETID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                {4}
                                            </TARGETENTITY>
                                            <SESSIONINFO SessionID='{0}' Language='{1}' TenantName='{2}' UserID='{3}'></SESSIONINFO>
                                         </SEARCH>",
                                            this.SessionID.ToString(),
                                            this.Language,
                                            this.TenantName,
                                            this.UserID.ToString(),
                                            FacetSeriesFilterXML);
                //Execute the search for getting the list of assets
                result = OMIObj.GetHierarchialData(sbDAGetFilter.ToString(), ref AssetCollXML);
                // A null result means AssetCollXML now holds a DIGITALASSETCOLLECTION of matching
                // asset IDs.
                if (result == null)
                {
                    strDocument = new XPathDocument(new StringReader (AssetCollXML));
                    strNavigator = strDocument.CreateNavigator();

                    XPathNodeIterator NIIteratorAssets = strNavigator.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                    // When no asset matches, nothing is deleted and the method falls through to
                    // return null.
                    if (NIIteratorAssets.Count > 0) //Assets are present 
                    {
                        //Mark for Delete and create the recyclebin entries
                        result = MarkDigitalAssetForDelete(AssetCollXML);
                        if ( result == null)
                        {
                            // Builds a single DIGITALASSETID element holding all IDs as a comma
                            // list. IDs 3, 7 and 8 give <DIGITALASSETID>3,7,8</DIGITALASSETID>.
                            StringBuilder sbAssetDelXML = new StringBuilder (16);
                            sbAssetDelXML.Append ("<DIGITALASSET><DIGITALASSETIDCOLLECTION>");
                            sbAssetDelXML.AppendFormat ("<DIGITALASSETID>");
                            // Reading Count earlier does not advance the iterator, so MoveNext
                            // starts at the first ID.
                            while (NIIteratorAssets.MoveNext())
                            {
                                // CurrentPosition is 1-based, so only the first ID is written
                                // without a leading comma.
                                if (NIIteratorAssets.CurrentPosition == 1)
                                    sbAssetDelXML.Append (NIIteratorAssets.Current.Value);
                                else
                                    sbAssetDelXML.AppendFormat (",{0}", NIIteratorAssets.Current.Value);
                            }
                            sbAssetDelXML.AppendFormat ("</DIGITALASSETID>");
                            sbAssetDelXML.Append ("</DIGITALASSETIDCOLLECTION></DIGITALASSET>");
                            RBObj = new RecycleBin (this.UserID, this.Language, this.TenantName);
                            // Hands the whole ID list to the recycle bin in one call. Any error is
                            // wrapped as ASSETPERMANENTDELETEFAILED.
                            result = RBObj.MarkForPermanentDelete(sbAssetDelXML.ToString());
                            if (result != null)
                            {
                                ALEngineErrorObj.AppendError
                                            (
                                                "DAMENGINE_DIGITALASSET_ASSETPERMANENTDELETEFAILED",
                                                this.GetType().ToString(),
                                                "DeleteAssetsRelatedToFacetSeries",
                                                null,
                                                result
                                            );
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                        else
                        {
                            // The mark-for-delete error text is attached as the inner error of an
                            // ASSETDELETEFAILED entry.
                            ALEngineErrorObj.AppendError
                                            (
                                                "DAMENGINE_DIGITALASSET_ASSETDELETEFAILED",
                                                this.GetType().ToString(),
                                                "DeleteAssetsRelatedToFacetSeries",
                                                null,
                                                result
                                            );
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }                       
                    }
                }
                else
                {
                    // A failed search is reported as GETASSETIDFAILED, with the search error
                    // attached.
                    ALEngineErrorObj.AppendError
                            (
                                "DAMENGINE_DIGITALASSET_GETASSETIDFAILED",
                                this.GetType().ToString(),
                                "DeleteAssetsRelatedToFacetSeries",
                                null,
                                result
                            );
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // Success, including the case where the filter matched no assets.
                return null;
            }
            catch (Exception exc)
            {
                ALEngineErrorObj.AppendError
                (
                    "DAMENGINE_DIGITALASSET_DELETEASSETSRELATEDTOFACETFAILED",
                    this.GetType().ToString(),
                    "DeleteAssetsRelatedToFacetSeries",
                    exc,
                    null
                );
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Only queues operations on the caller's transactional queue and executes nothing itself.
        /// It returns null on success and the error collection on failure. It uses the shared
        /// OMIObj for the read, so OMIObj must already be set, and it may append disassociate
        /// elements to InputDigitalAssetXMLDoc, which the caller keeps.
        /// </summary>
        private string OverwriteOldFacetsWithNewInformation(XmlDocument InputDigitalAssetXMLDoc, UInt64 DigitalAssetID, ref OperationQueue QMQueueObjWithTransaction)
        {
            XPathDocument DigitalAssetFacetSeriesCollectionDoc = null;
            XPathNavigator DigitalAssetFacetSeriesCollectionNav = null;
            XPathNodeIterator DigitalAssetFacetSeriesCollectionNodeIterator = null;
            XmlNode InputDigitalAssetNode = null;
            StringBuilder sbDAQueryBuilder;
            string collectionXML = null;
            string RetErrorXML;

            string FacetCollectionName;
            XmlDocument OldDigitalAssetXMLDoc = null;
            HybridDictionary hashDictionary = null;
            string xpath;
            StringCollection OldFacetNames = null;
            StringCollection deletedRelationships = null;
            XmlNode deleteDigitalAssetNode = null;
            XmlNode DigitalAssetIDNode = null;
            bool relationshipFound = false;

            XPathNavigator PGENode;
            XmlNode OldDigitalAssetNode = null;
            try
            {
                sbDAQueryBuilder = new StringBuilder(50);
                hashDictionary = new HybridDictionary ();
                deletedRelationships = new StringCollection();

                // Builds an unattached DIGITALASSET element carrying only the asset ID. Facet
                // relationship nodes from the input are copied into it later to form the
                // UPDATEDATA payload.
                deleteDigitalAssetNode = InputDigitalAssetXMLDoc.CreateElement("DIGITALASSET");

                //Add the DigitalAssetID
                DigitalAssetIDNode = InputDigitalAssetXMLDoc.CreateElement("DIGITALASSETID");
                DigitalAssetIDNode.InnerText = DigitalAssetID.ToString();
                deleteDigitalAssetNode.AppendChild (DigitalAssetIDNode);

                OldFacetNames = new StringCollection();
                // Gets the relationship names that carry only XMP data for this tenant. Each one
                // missing from the input asset is cleared.
                OldFacetNames = CommonFunctions.GetRelationshipNamesWhichContainOnlyXMPData(this.TenantName);
                for (int i = 0; i < OldFacetNames.Count; i++)
                {
                    // Looks for a direct child of the input's root element with this relationship
                    // name. Absence means the new information no longer has it.
                    if ( InputDigitalAssetXMLDoc.DocumentElement.SelectSingleNode (OldFacetNames[i]) == null)
                    {
                        // Removes every instance of this relationship where the asset is the
                        // container (ISCONTAINER TRUE, ISCONTAINS FALSE).
                        OperObj = new Operation ("RELATION", "DISASSOCIATEALLINSTANCESEX");
                        OperObj.AddParameter ("OBJECTID", DigitalAssetID.ToString());
                        OperObj.AddParameter ("OBJECTTYPE", "ENTITY");
                        OperObj.AddParameter ("RELATIONSHIPNAME", OldFacetNames[i]);
                        OperObj.AddParameter("ISCONTAINER", "TRUE");
                        OperObj.AddParameter("ISCONTAINS", "FALSE");

                        // Remembered so that later code can look up the old values of these
                        // relationships and add explicit disassociate entries for them.
                        deletedRelationships.Add (OldFacetNames[i]);

                        QMQueueObjWithTransaction.AddOperation(OperObj);
                    }
                    
                }

                // Loads the facet type hierarchy. Its RELATEDFACETTYPECOLLECTION/TYPE nodes drive
                // both the search and the update.
                CommonFunctionsObj.ReadAsset_FacetTypeHierarchy(out DigitalAssetFacetSeriesCollectionDoc);
                DigitalAssetFacetSeriesCollectionNav = DigitalAssetFacetSeriesCollectionDoc.CreateNavigator();
                DigitalAssetFacetSeriesCollectionNodeIterator = DigitalAssetFacetSeriesCollectionNav.Select("*/RELATEDFACETTYPECOLLECTION/TYPE");
                // With no facet types defined, nothing beyond the XMP disassociations is queued
                // and the method returns null.
                if (DigitalAssetFacetSeriesCollectionNodeIterator.Count > 0 )
                {
                    // Opens a search for exactly this asset ID. The TARGETENTITY element is left
                    // open so a section for each facet type can be appended, and it is closed
                    // after the loop.
                    sbDAQueryBuilder.AppendFormat (@"<SEARCH>
                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>      
                                                    </FILTER>
                                                </FILTERLIST>		                                                
                                                <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
		                                                    <ALIAS>DIGITALASSETID</ALIAS>
	                                                    </EXPRESSION>
                                                </SELECTLIST>
                                        ",
                                        this.TenantName,
                                        this.Language,
                                        this.UserID.ToString(),
                                        this.SessionID.ToString(),
                                        DigitalAssetID);
                    while (DigitalAssetFacetSeriesCollectionNodeIterator.MoveNext())
                    {
                        //Start adding <DIGITALASSET_xxxxxx Type="NILLABLE"/>
                        FacetCollectionName = AddFacetHierarchyToBeSearched(DigitalAssetFacetSeriesCollectionNodeIterator.Current, ref hashDictionary);
                        sbDAQueryBuilder.Append( FacetCollectionName );
                    }
                    sbDAQueryBuilder.Append ("</TARGETENTITY> </SEARCH>");
                    
                    //Execute the search 
                    ErrorXML = OMIObj.GetHierarchialData(sbDAQueryBuilder.ToString(), ref collectionXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError
                                    (
                                        "DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED",
                                        this.GetType().ToString(),
                                        "OverwriteOldFacetsWithNewInformation",
                                        null,
                                        ErrorXML
                                    );
                        RetErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return RetErrorXML;
                    }
                  
                    OldDigitalAssetXMLDoc = new XmlDocument();
                    // The old data is kept as a separate document so it can be compared with the
                    // input document without changing either one.
                    OldDigitalAssetXMLDoc.LoadXml (collectionXML);

                    // The first iterator is used up by the search loop, so a fresh one is selected
                    // for the second pass.
                    DigitalAssetFacetSeriesCollectionNodeIterator = DigitalAssetFacetSeriesCollectionNav.Select("*/RELATEDFACETTYPECOLLECTION/TYPE");

                    while (DigitalAssetFacetSeriesCollectionNodeIterator.MoveNext())
                    {
                        //Start adding <DIGITALASSET_xxxxxx Type="NILLABLE"/>
                        UpdateFacetHierarchy (InputDigitalAssetXMLDoc, OldDigitalAssetXMLDoc, DigitalAssetFacetSeriesCollectionNodeIterator.Current, "DIGITALASSET", hashDictionary);

                        FacetCollectionName = DigitalAssetFacetSeriesCollectionNodeIterator.Current.GetAttribute ("RelationshipName", "");
                        // The path starts from the document, so the input document's root element
                        // must be DIGITALASSET for this lookup to match.
                        xpath = "DIGITALASSET/" + FacetCollectionName;
                        //Look up in the new digitalasset XML for the FacetSeriesCollectionName
                        InputDigitalAssetNode =  InputDigitalAssetXMLDoc.SelectSingleNode ( xpath.ToString());
                        if (InputDigitalAssetNode != null)
                        {
                            relationshipFound = true;
                            // ImportNode into the same document makes a deep copy, so the original
                            // node stays in the input while the copy goes into the update payload.
                            deleteDigitalAssetNode.AppendChild(InputDigitalAssetXMLDoc.ImportNode (InputDigitalAssetNode, true));
                        }  
                    }

                    //Check for xmp types
                    for (int i = 0; i < deletedRelationships.Count; i++)
                    {
                        // For each XMP relationship cleared above, checks whether the old asset
                        // data actually held a value.
                        xpath = "DIGITALASSET/" + deletedRelationships[i];
                        // Unlike the input lookup, this path is relative to the old document's
                        // root element, which holds DIGITALASSET children.
                        OldDigitalAssetNode = OldDigitalAssetXMLDoc.DocumentElement.SelectSingleNode(xpath);
                        if (OldDigitalAssetNode != null)
                        {
                            // Finds the facet type whose RelationshipName attribute equals the
                            // cleared relationship, to learn its TYPENAME.
                            xpath = "*/RELATEDFACETTYPECOLLECTION/TYPE[@RelationshipName='" + deletedRelationships[i] + "']";
                            DigitalAssetFacetSeriesCollectionNav = DigitalAssetFacetSeriesCollectionDoc.CreateNavigator();
                            PGENode = DigitalAssetFacetSeriesCollectionNav.SelectSingleNode(xpath);
                            if (PGENode != null)
                            {
                                FacetCollectionName = PGENode.SelectSingleNode("TYPENAME").Value;
                                // RetErrorXML here only holds the dictionary value stored for that
                                // type name. With TYPENAME T and stored value V, the path becomes
                                // "T/V" under the old relationship node.
                                RetErrorXML = (string)hashDictionary[FacetCollectionName];
                                xpath = FacetCollectionName + "/" + RetErrorXML;

                                InputDigitalAssetNode = OldDigitalAssetNode.SelectSingleNode(xpath);
                                if (InputDigitalAssetNode != null)
                                {
                                    // Adds an element named after the relationship, marked TYPE
                                    // RELATION and DISASSOCIATE TRUE and holding the old value, to
                                    // the input document's root element rather than to the update
                                    // payload.
                                    DigitalAssetIDNode = InputDigitalAssetXMLDoc.CreateElement (deletedRelationships[i]);
                                    //set Type as RELATION
                                    ((XmlElement)DigitalAssetIDNode).SetAttribute ("TYPE", "RELATION");
                                    ((XmlElement)DigitalAssetIDNode).SetAttribute("DISASSOCIATE", "TRUE");
                                    DigitalAssetIDNode.InnerText = InputDigitalAssetNode.InnerText;
                                    InputDigitalAssetXMLDoc.DocumentElement.AppendChild ( DigitalAssetIDNode);
                                }
                            }

                        }
                    }
                    

                    // The UPDATEDATA operation is queued only when at least one facet relationship
                    // node was present in the input. Otherwise the payload would carry nothing but
                    // the ID.
                    if (relationshipFound == true)
                    {
                        OperObj = new Operation("ENTITY", "UPDATEDATA");
                        OperObj.AddParameter("INPUTXML", deleteDigitalAssetNode.OuterXml);
                        QMQueueObjWithTransaction.AddOperation(OperObj);
                    }
                }
                // Success means operations were queued, not applied. They take effect only when
                // the caller executes its transactional queue.
                return null;
            }
            catch (Exception exc)
            {
                ALEngineErrorObj.AppendError
                        (
                            "DAMENGINE_DIGITALASSET_DIGITALASSETCREATIONFAILED",
                            this.GetType().ToString(),
                            "OverwriteOldFacetsWithNewInformation",
                            exc,
                            null
                        );
                
                // The exception is both appended to the error collection and logged through
                // ExceptionTracing for the tenant. The returned value is the error collection, not
                // the exception XML.
                RetErrorXML = ALEngineError.PrepareExceptionXML(exc);
                ExceptionTracing.LogError(this.TenantName, RetErrorXML);
                RetErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return RetErrorXML;
            }
        }
	}
}
