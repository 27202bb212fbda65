using System;
using System.Collections.Specialized;
using System.Text;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Data.Common;
using System.Globalization;

using Welbeza.Framework;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        #region LinkAssets

        /// <summary>
        /// Method to Link DigitalAsset with an existing entity 
        /// </summary>
        /// <param name="LinkAssetXML">LinkAssetXMLBlock</param>
        /// <returns>
        /// DigitalAsset collection XML holding the errors per DigitalAsset, or the error collection XML
        /// </returns>
        public string LinkAssets(string LinkAssetXML)
        {
            #region Variable initialization

                    ALEngineError objALEngineError = null;
                    StringBuilder sbInputXML = null;
                    StringBuilder sbFilterXML = null;
                    StringBuilder sbAppendErrorXML = null;
                    StringBuilder sbFilterList = null;
                    StringBuilder sbForExtraInformation = null;

                    ulong ulID = 0;
                    bool bSendForOperationQueue = false;
                    string strContainsID = null;
                    string IDWhichIsBeingLinked = null;
                    string strContainerTypeID = null;
                    string strContainsTypeID = null;
                    string strRelationshipTypeID = null;
                    string strRelationshipType = null;
                    string strRelationship = null;
                    string strType = null;            
                    string strDigitalAssetNames = null;
                    string strOuterXML = null;
                    string strErrorXml = null;
                    string strInputXML = null;
                    string sSectionDetailsXML = null;
                    string sAccessRights = null;
                    string strSectionName = null;
                    string strSectionPath = null;
                    string strLinkedSectionName = null;
                    string strForSectionsNamePath = null;
                    string strSectionNamePath = null;

                    XPathDocument docLinkAssetsInput = null;
                    XPathDocument docContentResolutionResource = null;
                    XPathDocument docRelationship = null;
                    XPathDocument docSectionsDetail = null;

                    XPathNavigator linkAssetsInputNav = null;
                    XPathNavigator contentResolutionResourceNav = null;
                    XPathNavigator navDigitalAssetNode = null;
                    XPathNavigator navRelationshipNode = null;
                    XPathNavigator navCont = null;
                    XPathNavigator navMarkedAsDeletedNode = null;
                    XPathNavigator navSectionsNodeDesendents = null;
                    XPathNavigator navSectionNamePath = null;
                    XPathNavigator bLinkExpiredAssetNode = null;
                    XPathNodeIterator xndigitalAssetNodeList = null;
                    XPathNodeIterator xnLinkAssetDigitalAssetIDAndFilterIDNodeList = null;

                    OperationQueue objOperationQueue = null;

                    XmlDocument docInputXMLForDigitalWelbeZaToObjects = null;
                    XmlElement xlrootInputXMLForDigitalWelbeZaToObjects = null;

                    StringCollection strColDigitalAssetsWithAccessForLinking = new StringCollection();
                    StringCollection strColSectionIDsOnWhichLinkingAccessAvailable = new StringCollection();
                    StringCollection strColDigitalAssetsWithNoAccessForLinking = new StringCollection();                    
                    StringCollection strColSectionIDsOnWhichLinkingAccessNotAvailable = new StringCollection();

            #endregion

            try
            {
                    objALEngineError = new ALEngineError();
                    sbAppendErrorXML = new StringBuilder();
                    sbFilterXML = new StringBuilder();
                    sbInputXML = new StringBuilder();
                    sbFilterList = new StringBuilder();
                    sbForExtraInformation = new StringBuilder();

                    //Creating a CommonFunctions object
                    CommonFunctions objCommonFunctions = new CommonFunctions(this.UserID, this.Language, this.TenantName);
                    
                    //Loading the linkAssetsInput XMLstring in XPathDocument
                    docLinkAssetsInput = new XPathDocument(new StringReader(LinkAssetXML));

                    //Creating Navigator for the LinkAssets input XML
                    linkAssetsInputNav = docLinkAssetsInput.CreateNavigator();

                    objOperationQueue = new OperationQueue(false);

                    OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);

                    //Creating Instance of Search utility
                    obj_WelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);

                    docInputXMLForDigitalWelbeZaToObjects = new XmlDocument();
                    xlrootInputXMLForDigitalWelbeZaToObjects = docInputXMLForDigitalWelbeZaToObjects.CreateElement("DIGITALASSETCOLLECTION");
                    docInputXMLForDigitalWelbeZaToObjects.AppendChild(xlrootInputXMLForDigitalWelbeZaToObjects);

                    string strSeparator = string.Empty;

                    strdict_AdditionalInfo = new StringDictionary();

                    // The descendant axis picks up every DIGITALASSETID in the input, both the
                    // source assets and the targets nested under LINKASSET. That way one call
                    // fetches section details and access rights for all of them.
                    xndigitalAssetNodeList = linkAssetsInputNav.Select("//DIGITALASSETID");

                    // Builds a parenthesised, comma-separated list, e.g. IDs 12 and 34 give
                    // "(12,34)". Input with no IDs gives "()". The separator is empty only before
                    // the first item.
                    sbFilterList.Append("(");
                    foreach (XPathNavigator navDigitalAssetNodes in xndigitalAssetNodeList)
                    {
                        sbFilterList.AppendFormat("{0}{1}", strSeparator, ParseDigitalAssetID(navDigitalAssetNodes.Value));
                        strSeparator = ",";
                    }                    
                    sbFilterList.Append(")");

                    //To fetch the section details of the assets
                    ErrorXML = GetSectionDetailsForLinkingAndUnLinking(sbFilterList.ToString(), ref sSectionDetailsXML);
                    // Anything that fails before the per-asset loop returns at once with a single
                    // error collection, and no asset is processed.
                    if (ErrorXML != null)
                    {
                        return ErrorXML;
                    }

                    // This is the SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET
                    // tree. The source and target checks below navigate it by parent steps, so
                    // those steps depend on this nesting.
                    docSectionsDetail = new XPathDocument(new StringReader(sSectionDetailsXML));
                    navSectionsNodeDesendents = docSectionsDetail.CreateNavigator();

                    //Getting the Welbeza Tenant Setting
                    ErrorXML = ALCommonObj.GetTenantSetting(TenantName, "ACCESSRIGHTSFORLINKASSET", out sAccessRights);
                    if (ErrorXML != null)
                    {
                        objALEngineError.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTREADFORLINKFAILED", this.GetType().ToString(), "LinkAssets", null, ErrorXML);
                        strErrorXml = objALEngineError.ErrorCollectionXML;
                        return strErrorXml;
                    }

                    // Fills the four collections. Only the "no access" collection is consulted
                    // later, and it is tested with asset IDs for both sources and targets.
                    ErrorXML = CheckAccessForDigitalAsset(navSectionsNodeDesendents, sAccessRights, strColDigitalAssetsWithAccessForLinking, strColSectionIDsOnWhichLinkingAccessAvailable, strColDigitalAssetsWithNoAccessForLinking, strColSectionIDsOnWhichLinkingAccessNotAvailable);
                    if (ErrorXML != null)
                    {
                        objALEngineError.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTCHECKFORDIGITALASSETFAILED", this.GetType().ToString(), "LinkAssets", null, ErrorXML);
                        strErrorXml = objALEngineError.ErrorCollectionXML;
                        return strErrorXml;
                    }
                    
                    //Get the Relationship Details
                    ErrorXML = objCommonFunctions.getRelationshipByName("DIGITALASSET_LINKASSET", out strRelationship);
                    // The container and contains type IDs and the relationship type are read once
                    // here. Every ASSEMBLY entry written below reuses them.
                    if (ErrorXML == null)
                    {
                        docRelationship = new XPathDocument(new StringReader(strRelationship));
                        navRelationshipNode = docRelationship.CreateNavigator();

                        navCont = navRelationshipNode.SelectSingleNode("RELATIONSHIPTYPE");
                        if (navCont != null)
                        {
                            //Extracting relationship details
                            strContainerTypeID = navCont.SelectSingleNode("CONTAINERTYPEID").Value;
                            strContainsTypeID = navCont.SelectSingleNode("CONTAINSTYPEID").Value;
                            strRelationshipTypeID = navCont.SelectSingleNode("RELATIONSHIPTYPEID").Value;
                            strRelationshipType = navCont.SelectSingleNode("RELATIONSHIPTYPE").Value;
                        }
                        else
                        {
                            objALEngineError.AppendError("DAMENGINE_DIGITALASSET_DIGITALWELBEZAASSETRELATIONSHIPNOTFOUND", this.GetType().ToString(), "LinkAssets", null, ErrorXML);
                            strErrorXml = objALEngineError.ErrorCollectionXML;
                            return strErrorXml;
                        }
                    }
                    else
                    {
                        objALEngineError.AppendError("DAMENGINE_DIGITALASSET_DIGITALWELBEZAASSETRELATIONSHIPNOTFOUND", this.GetType().ToString(), "LinkAssets", null, ErrorXML);
                        strErrorXml = objALEngineError.ErrorCollectionXML;
                        return strErrorXml;
                    }

                    // Only top-level DIGITALASSET elements are sources. Each one is validated,
                    // linked and executed on its own, so one asset failing never stops the rest.
                    xndigitalAssetNodeList = linkAssetsInputNav.Select("DIGITALASSETCOLLECTION/DIGITALASSET");
                    foreach (XPathNavigator navDigitalAssetNodes in xndigitalAssetNodeList)
                    {

                        #region Inititalization inside this foreach loop

                        //Added to Avoid Duplicate Entries
                        objOperationQueue = new OperationQueue(false);

                        // A fresh error object for each source. All errors for its targets collect
                        // here and end up in this source's single error node.
                        objALEngineError = new ALEngineError();
                        bSendForOperationQueue = false;
                        IDWhichIsBeingLinked = ParseDigitalAssetID(navDigitalAssetNodes.SelectSingleNode("DIGITALASSETID").Value);
                        // Reuses the input navigator to point at this source's LINKASSET element.
                        // TYPE decides which link mode runs further down.
                        linkAssetsInputNav = navDigitalAssetNodes.SelectSingleNode("LINKASSET");
                        strType = linkAssetsInputNav.GetAttribute("TYPE", "");

                        xnLinkAssetDigitalAssetIDAndFilterIDNodeList = linkAssetsInputNav.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                        sbFilterXML.Remove(0, sbFilterXML.Length);
                        sbFilterXML.AppendFormat("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", IDWhichIsBeingLinked);
                        // Finds the DIGITALASSETID text node for the source in the section
                        // details. The ID was normalised above, so the text() comparison matches
                        // only when the details carry the same digits-only form.
                        navSectionNamePath = navSectionsNodeDesendents.SelectSingleNode(sbFilterXML.ToString());

                        if (navSectionNamePath != null)
                        {
                            // One step up moves from the ID node to its DIGITALASSET element.
                            // NAME, MARKEDASDELETED and ASSETEXPIRED are read relative to that
                            // element.
                            navSectionNamePath.MoveToParent();

                        }

                        //Checking whether the source digitalasset is under a section for which the user has access rights for linking                       
                        if (strColSectionIDsOnWhichLinkingAccessNotAvailable.Contains(IDWhichIsBeingLinked))
                        {
                            sbForExtraInformation.Remove(0, sbForExtraInformation.Length);

                            // NAME is read while the navigator still sits on the asset element.
                            // The two MoveToParent calls then climb through SECTION_DIGITALASSET
                            // to SECTION, where NAME and PATH describe the section. Reordering
                            // these reads would mix up asset and section values.
                            strSectionName = navSectionNamePath.SelectSingleNode("NAME").Value;
                            navSectionNamePath.MoveToParent();
                            navSectionNamePath.MoveToParent();
                            strForSectionsNamePath = navSectionNamePath.SelectSingleNode("NAME").Value;
                            strSectionNamePath = navSectionNamePath.SelectSingleNode("PATH").Value;

                            sbForExtraInformation.AppendFormat("User does not have access for linking on Section: {0}. DigitalAsset: {1}.", strSectionNamePath, strSectionName);
                            objCommonFunctions.FormExtraInformationNode(IDWhichIsBeingLinked, strSectionName, sbForExtraInformation.ToString());

                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", strSectionNamePath);
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", strSectionName);
                            objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_LINKINGACCESSDENIED", this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);

                            PrepareErrorNodeForDigitalAsset(docInputXMLForDigitalWelbeZaToObjects, xlrootInputXMLForDigitalWelbeZaToObjects, IDWhichIsBeingLinked, objALEngineError);
                            // The navigator has been moved to the section here. That is harmless
                            // because it is looked up again for the next source.
                            continue;//foreach (XPathNavigator navDigitalAssetNodes in xndigitalAssetNodeList)
                        }

                        // When the source has no entry in the section details, the deleted and
                        // expiry checks are skipped and linking goes ahead.
                        if (navSectionNamePath != null)
                        {
                            navMarkedAsDeletedNode = navSectionNamePath.SelectSingleNode("MARKEDASDELETED");

                            // Only the exact string "1" counts as deleted. Any other value,
                            // including an empty one, lets the asset through.
                            if (string.Compare(navMarkedAsDeletedNode.Value, "1") == 0)
                            {
                                sbForExtraInformation.Remove(0, sbForExtraInformation.Length);

                                strSectionName = navSectionNamePath.SelectSingleNode("NAME").Value;
                                navSectionNamePath.MoveToParent();
                                navSectionNamePath.MoveToParent();
                                strForSectionsNamePath = navSectionNamePath.SelectSingleNode("NAME").Value;
                                strSectionNamePath = navSectionNamePath.SelectSingleNode("PATH").Value;

                                sbForExtraInformation.AppendFormat("Source DigitalAsset: {0} is marked as deleted.", strSectionName);
                                objCommonFunctions.FormExtraInformationNode(IDWhichIsBeingLinked, strSectionName, sbForExtraInformation.ToString());

                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", strSectionName);
                                objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_SOURCEASSETMARKEDASDELETED", this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);                                
                                PrepareErrorNodeForDigitalAsset(docInputXMLForDigitalWelbeZaToObjects, xlrootInputXMLForDigitalWelbeZaToObjects, IDWhichIsBeingLinked, objALEngineError);
                                continue;
                            }

                            // Expiry is checked only when the feature is on. With it off, expired
                            // assets can be linked.
                            if (IsAssetExpiryEnabled)
                            {
                                bLinkExpiredAssetNode = navSectionNamePath.SelectSingleNode("ASSETEXPIRED");

                                // As with deletion, only "1" marks the asset as expired.
                                if (string.Compare(bLinkExpiredAssetNode.Value, "1") == 0)
                                {
                                    sbForExtraInformation.Remove(0, sbForExtraInformation.Length);

                                    strSectionName = navSectionNamePath.SelectSingleNode("NAME").Value;
                                    navSectionNamePath.MoveToParent();
                                    navSectionNamePath.MoveToParent();
                                    strForSectionsNamePath = navSectionNamePath.SelectSingleNode("NAME").Value;
                                    strSectionNamePath = navSectionNamePath.SelectSingleNode("PATH").Value;

                                    sbForExtraInformation.AppendFormat("Source DigitalAsset: {0} is marked as expired.", strSectionName);
                                    objCommonFunctions.FormExtraInformationNode(IDWhichIsBeingLinked, strSectionName, sbForExtraInformation.ToString());

                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", strSectionName);
                                    objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_SOURCEASSETMARKEDASEXPIRED", this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                    PrepareErrorNodeForDigitalAsset(docInputXMLForDigitalWelbeZaToObjects, xlrootInputXMLForDigitalWelbeZaToObjects, IDWhichIsBeingLinked, objALEngineError);
                                    continue;
                                }
                            }                            
                        }

                        #endregion                        

                        //To fetch the assets to be linked
                        strSeparator = "";
                        // The builder is reused for the target list, e.g. targets 7 and 9 give
                        // "(7,9)". It must be cleared first, or the source list built earlier
                        // would be prefixed to it.
                        sbFilterList.Remove(0, sbFilterList.Length);
                        sbFilterList.Append("(");
                        foreach (XPathNavigator navDigitalAsset in xnLinkAssetDigitalAssetIDAndFilterIDNodeList)
                        {
                            sbFilterList.AppendFormat("{0}{1}", strSeparator, ParseDigitalAssetID(navDigitalAsset.Value));
                            strSeparator = ",";
                        }
                        sbFilterList.Append(")");

                        sbInputXML.Remove(0, sbInputXML.Length);
                        // The search fetches the source by exact ID, plus those of the requested
                        // targets that are already related to it through DIGITALASSET_LINKASSET. A
                        // target that shows up in this result is therefore already linked.
                        // Authorisation is off in this request; access was decided from the
                        // section rights above.
                        sbInputXML.AppendFormat("<SEARCH>" +
                                                       "<TARGETOBJECT>DIGITALASSET</TARGETOBJECT>" +
                                                       "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
		                                               "<SESSIONINFO Language=\"{0}\" UserID=\"{1}\" TenantName=\"{2}\"/>" +
		                                               "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +                                                       
		                                               "<TARGETENTITY>" +                         
			                                               "<SORTLIST>" +
				                                               "<SORTEXPRESSION>" +
					                                               "<SORTORDER>ASC</SORTORDER>" +
					                                               "<COLUMNNAME>DIGITALASSETID</COLUMNNAME>" +
				                                               "</SORTEXPRESSION>" +
			                                               "</SORTLIST>" +
			                                               "<SELECTLIST>" +    
				                                               "<EXPRESSION>" +
					                                               "<FIELDNAME>MARKEDASDELETED</FIELDNAME>" +
				                                               "</EXPRESSION>" + 
                                                                "<EXPRESSION>" +
					                                               "<FIELDNAME>DIGITALASSETID</FIELDNAME>" +
				                                               "</EXPRESSION>" +
			                                               "</SELECTLIST>" +
			                                                "<FILTERLIST>" +
				                                               "<FILTER>" +
					                                               "<EXPRESSION>DIGITALASSETID</EXPRESSION>" +
					                                               "<OPERATOR>EQUALTO</OPERATOR>" +
					                                               "<EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>" +
					                                               "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
				                                               "</FILTER>" +
			                                               "</FILTERLIST>" +
                                                           "<RELATIONSHIP NAME=\"DIGITALASSET_LINKASSET\">" +
			                                               "<SELECTLIST>" +    
				                                               "<EXPRESSION>" +
					                                               "<FIELDNAME>DIGITALASSETID</FIELDNAME>" +
				                                               "</EXPRESSION>" + 
                                                                "<EXPRESSION>" +
					                                               "<FIELDNAME>NAME</FIELDNAME>" +
				                                               "</EXPRESSION>" +
				                                               "<EXPRESSION>" +
					                                               "<FIELDNAME>MARKEDASDELETED</FIELDNAME>" +
				                                               "</EXPRESSION>" + 
                                                               "<EXPRESSION>" +
					                                               "<FIELDNAME>ASSETEXPIRED</FIELDNAME>" +
				                                               "</EXPRESSION>" +
			                                               "</SELECTLIST>" +
                                                            "<FILTERLIST>" +
				                                               "<FILTER>" +
					                                               "<EXPRESSION>DIGITALASSETID</EXPRESSION>" +
					                                               "<OPERATOR>IN</OPERATOR>" +
					                                               "<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>" +
					                                               "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
				                                               "</FILTER>" +
			                                               "</FILTERLIST>" +
		                                               "</RELATIONSHIP>" +
		                                               "</TARGETENTITY>" +
	                                               "</SEARCH>", this.Language, this.UserID.ToString(), this.TenantName, IDWhichIsBeingLinked, sbFilterList.ToString());

                        // When this read fails, the source is reported and no links are attempted
                        // for it. The loop then moves on to the next source.
                        ErrorXML = obj_WelbezaSearch.GetHierarchialData(sbInputXML.ToString(), ref strOuterXML);
                        if (ErrorXML != null)
                        {
                            objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_SOURCEWELBEZAEDASSETREADFAILED", this.GetType().ToString(), "LinkAssets", null, null);                            
                            PrepareErrorNodeForDigitalAsset(docInputXMLForDigitalWelbeZaToObjects, xlrootInputXMLForDigitalWelbeZaToObjects, IDWhichIsBeingLinked, objALEngineError);
                        }
                        else
                        {
                            docContentResolutionResource = new XPathDocument(new StringReader(strOuterXML));                            
                            contentResolutionResourceNav = docContentResolutionResource.CreateNavigator();

                            // Only PEERTOPEER creates links. Any other TYPE, or no TYPE at all,
                            // queues nothing and records no error for this source.
                            switch (strType)
                            {
                                case "PEERTOPEER":
                                    {
                                        //Creating the input XML for Associate Instance

                                        foreach (XPathNavigator navLinkAssetsInputDigitalAssetNodes in xnLinkAssetDigitalAssetIDAndFilterIDNodeList)
                                        {
                                            strContainsID = ParseDigitalAssetID(navLinkAssetsInputDigitalAssetNodes.Value);

                                            sbFilterXML.Remove(0, sbFilterXML.Length);                                            
                                            // A hit under the relationship node means the target
                                            // is already linked to the source. It takes the
                                            // "already linked" branch rather than creating a
                                            // duplicate.
                                            sbFilterXML.AppendFormat("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_LINKASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", strContainsID);
                                            navDigitalAssetNode = contentResolutionResourceNav.SelectSingleNode(sbFilterXML.ToString());

                                            // Target checks mirror the source checks in the same
                                            // order: access, deleted, expired. A failing target
                                            // only adds an error and is skipped with continue. The
                                            // other targets of the same source are still linked.
                                            if (navDigitalAssetNode == null)
                                            {
                                                //Checking whether the linked digitalasset is under a section for which the user has access rights for linking
                                                sbFilterXML.Remove(0, sbFilterXML.Length);
                                                sbFilterXML.AppendFormat("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", strContainsID);
                                                navDigitalAssetNode = navSectionsNodeDesendents.SelectSingleNode(sbFilterXML.ToString());
                                                if (navDigitalAssetNode != null)
                                                    navDigitalAssetNode.MoveToParent();

                                                if (strColSectionIDsOnWhichLinkingAccessNotAvailable.Contains(strContainsID))
                                                {
                                                    sbForExtraInformation.Remove(0, sbForExtraInformation.Length);
                                                    // Reads the asset name first, then climbs two levels
                                                    // to the SECTION element for the section name and
                                                    // path. The order of reads matters because the
                                                    // navigator itself moves.
                                                    strDigitalAssetNames = navDigitalAssetNode.SelectSingleNode("NAME").Value;
                                                    navDigitalAssetNode.MoveToParent();
                                                    navDigitalAssetNode.MoveToParent();
                                                    strLinkedSectionName = navDigitalAssetNode.SelectSingleNode("NAME").Value;
                                                    strSectionPath = navDigitalAssetNode.SelectSingleNode("PATH").Value;

                                                    sbForExtraInformation.AppendFormat("User does not have access for linking on Section: {0}. DigitalAsset: {1}.", strSectionPath, strDigitalAssetNames);
                                                    objCommonFunctions.FormExtraInformationNode(strContainsID, strDigitalAssetNames, sbForExtraInformation.ToString());

                                                    strdict_AdditionalInfo.Clear();
                                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", strDigitalAssetNames);
                                                    strdict_AdditionalInfo.Add("SECTIONPATH", strSectionPath);
                                                    objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_LINKINGACCESSDENIED", this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);

                                                    continue;//foreach (XPathNavigator navLinkAssetsInputDigitalAssetNodes in xnLinkAssetDigitalAssetIDAndFilterIDNodeList)
                                                }

                                                // A target with no entry in the section details
                                                // skips the deleted and expiry checks and is linked.
                                                if (navDigitalAssetNode != null)
                                                {
                                                    navMarkedAsDeletedNode = navDigitalAssetNode.SelectSingleNode("MARKEDASDELETED");
                                                    if (string.Compare(navMarkedAsDeletedNode.Value, "1") == 0)
                                                    {
                                                        sbForExtraInformation.Remove(0, sbForExtraInformation.Length);
                                                        strDigitalAssetNames = navDigitalAssetNode.SelectSingleNode("NAME").Value;
                                                        navDigitalAssetNode.MoveToParent();
                                                        navDigitalAssetNode.MoveToParent();
                                                        strLinkedSectionName = navDigitalAssetNode.SelectSingleNode("NAME").Value;
                                                        strSectionPath = navDigitalAssetNode.SelectSingleNode("PATH").Value;

                                                        sbForExtraInformation.AppendFormat("DigitalAsset: {0} to be linked, is marked as deleted.", strDigitalAssetNames);
                                                        objCommonFunctions.FormExtraInformationNode(strContainsID, strDigitalAssetNames, sbForExtraInformation.ToString());

                                                        strdict_AdditionalInfo.Clear();
                                                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", strDigitalAssetNames);
                                                        objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_ASSETTOBELINKEDMARKEDASDELETED", this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                                        continue;
                                                    }

                                                    if (IsAssetExpiryEnabled)
                                                    {
                                                        bLinkExpiredAssetNode = navDigitalAssetNode.SelectSingleNode("ASSETEXPIRED");

                                                        if (string.Compare(bLinkExpiredAssetNode.Value, "1") == 0)
                                                        {
                                                            sbForExtraInformation.Remove(0, sbForExtraInformation.Length);
                                                            strDigitalAssetNames = navDigitalAssetNode.SelectSingleNode("NAME").Value;
                                                            navDigitalAssetNode.MoveToParent();
                                                            navDigitalAssetNode.MoveToParent();
                                                            strLinkedSectionName = navDigitalAssetNode.SelectSingleNode("NAME").Value;
                                                            strSectionPath = navDigitalAssetNode.SelectSingleNode("PATH").Value;

                                                            sbForExtraInformation.AppendFormat("DigitalAsset: {0} to be linked, is marked as expired.", strDigitalAssetNames);
                                                            objCommonFunctions.FormExtraInformationNode(strContainsID, strDigitalAssetNames, sbForExtraInformation.ToString());

                                                            strdict_AdditionalInfo.Clear();
                                                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", strDigitalAssetNames);
                                                            objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_ASSETTOBELINKEDMARKEDASEXPIRED", this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                                            continue;
                                                        }
                                                    }
                                                }

                                                // This builder holds ASSEMBLY request XML, not error
                                                // text. It is cleared before each entry.
                                                sbAppendErrorXML.Remove(0, sbAppendErrorXML.Length);

                                                //Assembly Entry.
                                                Welbeza.UniqueID.Read(ref ulID);
                                                sbAppendErrorXML.Append("<ASSEMBLY>");
                                                sbAppendErrorXML.AppendFormat("<ASSEMBLYID>{0}</ASSEMBLYID>", ulID.ToString());
                                                sbAppendErrorXML.AppendFormat("<CONTAINERTYPEID>{0}</CONTAINERTYPEID>", strContainerTypeID);
                                                sbAppendErrorXML.AppendFormat("<CONTAINSTYPEID>{0}</CONTAINSTYPEID>", strContainsTypeID);
                                                sbAppendErrorXML.AppendFormat("<RELATIONSHIPTYPEID>{0}</RELATIONSHIPTYPEID>", strRelationshipTypeID);
                                                sbAppendErrorXML.AppendFormat("<RELATIONSHIPTYPE>{0}</RELATIONSHIPTYPE>", strRelationshipType);
                                                sbAppendErrorXML.AppendFormat("<TYPE>{0}</TYPE>", "ENTITY");
                                                sbAppendErrorXML.AppendFormat("<CONTAINSID>{0}</CONTAINSID>", strContainsID);
                                                // The first entry makes the source the container and
                                                // the target the contained asset.
                                                sbAppendErrorXML.AppendFormat("<CONTAINERID>{0}</CONTAINERID>", IDWhichIsBeingLinked);
                                                sbAppendErrorXML.Append("</ASSEMBLY>");

                                                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                                                OperObj.AddParameter("INPUTXML", sbAppendErrorXML.ToString());
                                                objOperationQueue.AddOperation(OperObj);

                                                //Assembly Entry.
                                                Welbeza.UniqueID.Read(ref ulID);
                                                // The second entry swaps CONTAINERID and CONTAINSID,
                                                // so the link is recorded in both directions. Both
                                                // entries go into the same queue and are executed
                                                // together with the rest of this source's links.
                                                sbAppendErrorXML.Remove(0, sbAppendErrorXML.Length);

                                                sbAppendErrorXML.Append("<ASSEMBLY>");
                                                sbAppendErrorXML.AppendFormat("<ASSEMBLYID>{0}</ASSEMBLYID>", ulID.ToString());
                                                sbAppendErrorXML.AppendFormat("<CONTAINERTYPEID>{0}</CONTAINERTYPEID>", strContainerTypeID);
                                                sbAppendErrorXML.AppendFormat("<CONTAINSTYPEID>{0}</CONTAINSTYPEID>", strContainsTypeID);
                                                sbAppendErrorXML.AppendFormat("<RELATIONSHIPTYPEID>{0}</RELATIONSHIPTYPEID>", strRelationshipTypeID);
                                                sbAppendErrorXML.AppendFormat("<RELATIONSHIPTYPE>{0}</RELATIONSHIPTYPE>", strRelationshipType);
                                                sbAppendErrorXML.AppendFormat("<TYPE>{0}</TYPE>", "ENTITY");
                                                sbAppendErrorXML.AppendFormat("<CONTAINSID>{0}</CONTAINSID>", IDWhichIsBeingLinked);
                                                sbAppendErrorXML.AppendFormat("<CONTAINERID>{0}</CONTAINERID>", strContainsID);
                                                sbAppendErrorXML.Append("</ASSEMBLY>");

                                                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                                                OperObj.AddParameter("INPUTXML", sbAppendErrorXML.ToString());
                                                objOperationQueue.AddOperation(OperObj);

                                                // Set once at least one target passed every check.
                                                // When every target was rejected or already linked,
                                                // nothing is executed.
                                                bSendForOperationQueue = true;
                                            }
                                            else
                                            {
                                                sbForExtraInformation.Remove(0, sbForExtraInformation.Length);
                                                // One step up from the matched ID reaches the
                                                // target's DIGITALASSET element inside the search
                                                // result, where NAME is read.
                                                navDigitalAssetNode.MoveToParent();
                                                if (navDigitalAssetNode.SelectSingleNode("NAME") != null)
                                                    strDigitalAssetNames = navDigitalAssetNode.SelectSingleNode("NAME").Value;
                                                // The source name is read from the asset element
                                                // found earlier. That navigator has not been moved
                                                // on this path, because every branch that moves it
                                                // ends with continue.
                                                if (navSectionNamePath != null && navSectionNamePath.SelectSingleNode("NAME") != null)
                                                    strSectionName = navSectionNamePath.SelectSingleNode("NAME").Value;

                                                sbForExtraInformation.AppendFormat("Digital Asset '{0}' is already linked with Source DigitalAsset: {1}.", strDigitalAssetNames, strSectionName);
                                                objCommonFunctions.FormExtraInformationNode(strContainsID, strDigitalAssetNames, sbForExtraInformation.ToString());

                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", strDigitalAssetNames);
                                                strdict_AdditionalInfo.Add("DIGITALASSETID", strContainsID);
                                                objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_ASSETALREADYLINKED", this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // All queued links for one source run in a single Execute call. A
                            // failure is reported once for the source, and the errors already
                            // collected for individual targets are kept.
                            if (bSendForOperationQueue)
                            {
                                #region Operation Queue
                                strInputXML = objOperationQueue.Xml;
                                ErrorXML = OMIObj.Execute(ref strInputXML);                            

                                if (ErrorXML != null)
                                {
                                    sbForExtraInformation.Remove(0, sbForExtraInformation.Length);
                                    // Still points at the source's asset element, so NAME here is
                                    // the source asset name.
                                    strSectionName = navSectionNamePath.SelectSingleNode("NAME").Value;                                    
                                    sbForExtraInformation.AppendFormat("Link Assets failed for Source DigitalAsset: {0}.", strSectionName);
                                    objCommonFunctions.FormExtraInformationNode(IDWhichIsBeingLinked, strSectionName, sbForExtraInformation.ToString());

                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", strSectionName);
                                    objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETFAILED", this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                                }
                                #endregion
                            }

                            // The source gets an error node only when something was recorded for
                            // it. A source whose links all succeeded leaves no trace in the
                            // result.
                            if (!string.IsNullOrEmpty(objALEngineError.ErrorCollectionXML))
                            {                                
                                PrepareErrorNodeForDigitalAsset(docInputXMLForDigitalWelbeZaToObjects, xlrootInputXMLForDigitalWelbeZaToObjects, IDWhichIsBeingLinked, objALEngineError);                                                            
                            }            
                        }
                    }
            }
            catch (Exception exc)
            {
                // Any exception, including a bad ID format in ParseDigitalAssetID, discards the
                // per-asset results gathered so far. It returns a single error collection instead.
                objALEngineError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETFAILED", this.GetType().ToString(), "LinkAssets", exc, null);                            
                strOuterXML = objALEngineError.ErrorCollectionXML;
                return strOuterXML;
            }

            // When at least one source recorded an error, the per-asset collection is returned.
            // Otherwise the result falls back to the error collection of the last error object
            // created.
            if (docInputXMLForDigitalWelbeZaToObjects.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET") != null)            
                return docInputXMLForDigitalWelbeZaToObjects.OuterXml;
            else
                return objALEngineError.ErrorCollectionXML;
        }

        /// <summary>
        /// Normalises an asset ID by parsing it as an unsigned 64-bit number with the invariant
        /// culture and printing it back, so " 0042 " becomes "42". Surrounding whitespace is
        /// allowed, but a sign, decimal point or any other non-digit throws FormatException. A
        /// value above ulong.MaxValue throws OverflowException. Either exception reaches the catch
        /// in LinkAssets and fails the whole call. Because the result holds only digits, it can go
        /// straight into the XPath literals and IN lists built from it.
        /// </summary>
        private static string ParseDigitalAssetID(string value)
        {
            ulong id = ulong.Parse(value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture);
            return id.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
