/*
 * Unlinks digital assets from each other and marks a single asset as the current user's source
 * asset for a later link. UnLinkAssets reads a request of target assets, each with a link TYPE and
 * the assets to detach, and loads their section details. It checks access through the tenant's
 * ACCESSRIGHTSFORLINKASSET setting and queues, per target, relationship removals that run through
 * OMIObj.Execute. It returns a DIGITALASSETCOLLECTION of per-asset error nodes when any occur.
 * MarkAsSourceAssetForLink validates one asset, then swaps the asset held in the user's cart
 * through the CART_ASSETMARKEDFORLINK relationship. Both methods overwrite instance members such
 * as OMIObj, obj_WelbezaSearch, OperObj, ErrorXML and strdict_AdditionalInfo on every call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.IO;
using System.Collections.Specialized;
using Welbeza.Services.Engines.SubscriptionEngine;
using MEDIAPROCESSORWRAPPERLib;
//using ManagedMediaProcessorWrapper;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class consists functions which helps to perform the various operations on DigitalAsset
    /// </summary>
    public partial class DigitalAsset : ALBaseEngine
    {		
        /// <summary>
        /// Takes XML with DIGITALASSETCOLLECTION/DIGITALASSET entries, each holding a
        /// DIGITALASSETID and an UNLINKASSET with a TYPE attribute and its own asset collection. It
        /// returns error XML: a setup failure returns at once, and later failures are gathered per
        /// target asset.
        /// </summary>
        public string UnLinkAssets(string UnLinkAssetXML)
        {		
	        // Set only when at least one destination has had its removal operations queued for the
	        // current target; it decides whether that target's queue is executed.
	        bool AtLeastOneSucceeded = false;
	        string strTargetAssetID = null;
	        string strOutXML = null;
	        string strOutputXML = null;
	        string strDigitalAssetDetails = null;
            string strTargetSectionID = null;
            // Doubles as the separator while the ID list is built: null for the first ID, then a
            // comma.
            string strAllowed = null;
            string strAccessAllowed = null;
            string strSourceSectionID = null;
            string strTargetSectionName = null;
            string strTargetSectionPath = null;
            string strSourceAssetName = null;
            string strTargetAssetName = null;
            StringBuilder sbXPath = null;
            StringBuilder sbDigitalAssetIDs = null;
            StringBuilder sbNames = null;
            StringBuilder sbExtraInformation = null;
            XPathDocument objXPDocUnLinkInput = null;
            XPathDocument objXPDocSectionAndSourceDigitalAsset = null;
            XPathNavigator objXPNavUnLinkInput = null;
            XPathNavigator objXPNavSectionAndSourceDigitalAsset = null;
            XPathNavigator objXPNavChildDigitalAsset = null;
            XPathNavigator objXPNavTargetDigitalAsset = null;
            XPathNavigator objXPNavDestinationDigitalAsset = null;
            XmlDocument objXMLDocTemp = null;
            XmlElement objXMLAssetCollectionElem = null;
            StringBuilder sbContainerID = null;
            XPathNodeIterator objXPNodeListUnLinkDigitalAssets = null;
            XPathNodeIterator objXPNodeDestinationAsset = null;
            XPathNodeIterator objXPNodeListDigitalAssetsTobeUnlinked = null;
            ALEngineError objALError = null;
            OperationQueue objOperationQueue = null;
            CommonFunctions objCommonFunctions = null;
            System.Collections.Specialized.StringCollection strcol_AssetIDs = null;
            System.Collections.Specialized.StringCollection strcol_SectionIDs = null;
            System.Collections.Specialized.StringCollection strcol_AllowedAssetIDs = null;
            System.Collections.Specialized.StringCollection strcol_TargetAssetIDs = null;
    				
	        try
	        {
		        objALError = new ALEngineError();
		        sbContainerID = new StringBuilder();
		        sbNames = new StringBuilder();
		        sbExtraInformation = new StringBuilder();
		        sbXPath = new StringBuilder();	
		        sbDigitalAssetIDs = new StringBuilder();	
		        objCommonFunctions = new CommonFunctions(UserID, Language, TenantName);
		        objXPDocUnLinkInput = new XPathDocument(new StringReader(UnLinkAssetXML));
		        objXPNavUnLinkInput = objXPDocUnLinkInput.CreateNavigator();
		        // Replaced by a fresh queue for each target inside the loop before anything is
		        // added, so this instance is never executed.
		        objOperationQueue = new OperationQueue(true);
		        OMIObj = new Welbeza.Framework.OMInterface (UserID,Language,TenantName);
		        obj_WelbezaSearch = new WelbezaSearch(UserID,Language,TenantName);

		        // Instance-level dictionary, cleared before each error is appended so keys from a
		        // previous error don't leak into the next.
		        strdict_AdditionalInfo = new StringDictionary();
		        strcol_AssetIDs = new System.Collections.Specialized.StringCollection();
		        strcol_SectionIDs = new System.Collections.Specialized.StringCollection();
		        strcol_AllowedAssetIDs = new System.Collections.Specialized.StringCollection();
		        strcol_TargetAssetIDs = new System.Collections.Specialized.StringCollection();

		        // Result document; PrepareErrorNodeForDigitalAsset adds one DIGITALASSET node
		        // under this root for each target that ends with errors.
		        objXMLDocTemp = new System.Xml.XmlDocument();
		        objXMLAssetCollectionElem = objXMLDocTemp.CreateElement("DIGITALASSETCOLLECTION");
		        objXMLDocTemp.AppendChild(objXMLAssetCollectionElem);
    		
		        // The descendant axis also matches the nested destination IDs under UNLINKASSET,
		        // so one section lookup covers targets and destinations alike.
		        objXPNodeListDigitalAssetsTobeUnlinked = objXPNavUnLinkInput.Select("//DIGITALASSETID");
		        sbDigitalAssetIDs.Append("(");
		        foreach(XPathNavigator objXPNavNodeLoop in objXPNodeListDigitalAssetsTobeUnlinked)
		        {
			        // For input IDs 10 and 20 this builds "(10,20)"; with no IDs the string is
			        // "()".
			        sbDigitalAssetIDs.AppendFormat("{0}{1}",strAllowed,objXPNavNodeLoop.Value);
			        strAllowed = ",";
		        }

		        sbDigitalAssetIDs.Append(")");

		        // A non-null return is already error XML from the helper and is returned
		        // unchanged, without wrapping in this method's error code.
		        if((strOutputXML = GetSectionDetailsForLinkingAndUnLinking(sbDigitalAssetIDs.ToString(),ref strDigitalAssetDetails)) != null)
			        return strOutputXML;		       
    			
		        // The details are read below as
		        // SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET, with NAME, PATH and
		        // MARKEDASDELETED read at those levels.
		        objXPDocSectionAndSourceDigitalAsset = new XPathDocument(new StringReader(strDigitalAssetDetails));
		        objXPNavSectionAndSourceDigitalAsset = objXPDocSectionAndSourceDigitalAsset.CreateNavigator();

		        //Compare the access rights for digitalasset and section
		        if ((strOutputXML = ALCommonObj.GetTenantSetting(TenantName, "ACCESSRIGHTSFORLINKASSET", out strAccessAllowed)) != null)	
		        {
			        // Setup failures return only the error collection; no asset in the request is
			        // processed.
			        objALError.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTREADFORUNLINKFAILED", this.GetType().ToString(), "UnLinkAssets", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }
	
		        // Fills the four collections from the section details and the access setting; of
		        // these, only strcol_TargetAssetIDs is read afterwards, and an ID found there is
		        // reported as access denied.
		        if((strOutputXML = CheckAccessForDigitalAsset(objXPNavSectionAndSourceDigitalAsset,strAccessAllowed, 
                    strcol_AssetIDs, strcol_SectionIDs, strcol_AllowedAssetIDs, strcol_TargetAssetIDs)) != null)
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTCHECKFORDIGITALASSETFAILED", this.GetType().ToString(), "UnLinkAssets", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }

		        // Evaluated from the root navigator, which is still in place here because it is
		        // reassigned only inside the loop.
		        objXPNodeListUnLinkDigitalAssets = objXPNavUnLinkInput.Select("DIGITALASSETCOLLECTION/DIGITALASSET");

		        foreach(XPathNavigator objXPNav1 in objXPNodeListUnLinkDigitalAssets)
		        {
			        // A new queue and error object per target let each target's removals execute
			        // as a separate batch and keep its errors separate from the others.
			        objOperationQueue = new OperationQueue(false);
			        AtLeastOneSucceeded = false;
			        objALError = new ALEngineError();

			        // Throws, and falls into the catch below, if a DIGITALASSET entry has no
			        // DIGITALASSETID child.
			        strTargetAssetID = objXPNav1.SelectSingleNode("DIGITALASSETID").Value;

			        // From here on this navigator points at the current UNLINKASSET element, not
			        // the document root.
			        objXPNavUnLinkInput = objXPNav1.SelectSingleNode("UNLINKASSET");
			        // Holds the link TYPE despite its name; the switch below branches on it.
			        strTargetSectionID = objXPNavUnLinkInput.GetAttribute("TYPE","");
			        // These are the assets to detach from the current target.
			        objXPNodeDestinationAsset = objXPNavUnLinkInput.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

			        sbXPath.Remove(0,sbXPath.Length);
			        sbXPath.AppendFormat("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']",strTargetAssetID);
			        // Null when the target is missing from the section details; otherwise the move
			        // to the parent leaves the navigator on the DIGITALASSET element.
			        objXPNavTargetDigitalAsset = objXPNavSectionAndSourceDigitalAsset.SelectSingleNode(sbXPath.ToString());

			        if(objXPNavTargetDigitalAsset!=null)
				        objXPNavTargetDigitalAsset.MoveToParent();

            		
			        // Access-denied target: it is reported and none of its destinations are
			        // touched.
			        if (strcol_TargetAssetIDs.Contains(strTargetAssetID)==true)
			        {
				        sbExtraInformation.Remove(0,sbExtraInformation.Length);			        
				        // Overwrites the TYPE value with the asset's NAME; this branch never
				        // reaches the switch, so the TYPE is no longer needed.
				        strTargetSectionID = objXPNavTargetDigitalAsset.SelectSingleNode("NAME").Value;
                        
                        // Two steps up go from DIGITALASSET to SECTION_DIGITALASSET to SECTION,
                        // where the section NAME and PATH are read.
                        objXPNavTargetDigitalAsset.MoveToParent();
				        objXPNavTargetDigitalAsset.MoveToParent();
				        strTargetSectionName = objXPNavTargetDigitalAsset.SelectSingleNode("NAME").Value;		
				        strTargetSectionPath = objXPNavTargetDigitalAsset.SelectSingleNode("PATH").Value;

				        sbExtraInformation.AppendFormat("User does not have access for unlinking on Section: {0}. DigitalAsset: {1}.",strTargetSectionPath, strTargetSectionID);
				        // FormExtraInformationNode must run before AppendError, which reads the
				        // node it builds through ExtraInformationNode.
				        objCommonFunctions.FormExtraInformationNode(strTargetAssetID, strTargetSectionID, sbExtraInformation.ToString());
				        strdict_AdditionalInfo.Clear();
    	                strdict_AdditionalInfo.Add("SECTIONPATH", strTargetSectionPath);
    	                strdict_AdditionalInfo.Add("DIGITALASSETNAME", strTargetSectionID);
				        objALError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETS_UNLINKINGACCESSDENIED", this.GetType().ToString(), "UnLinkAssets", 
                                               objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
				
				        // Added directly here because the end-of-loop error check sits in the else
				        // branch and is not reached from this path.
				        PrepareErrorNodeForDigitalAsset(objXMLDocTemp, objXMLAssetCollectionElem, strTargetAssetID, objALError);
			        }
			        else
			        {
                        // A target missing from the details skips the deleted check and goes on to
                        // the TYPE switch.
                        if (objXPNavTargetDigitalAsset != null)
                        {
                            objXPNavDestinationDigitalAsset = objXPNavTargetDigitalAsset.SelectSingleNode("MARKEDASDELETED");
                            // Only the exact text "1" counts as deleted; any other value,
                            // including empty, lets the target proceed.
                            if (string.Compare(objXPNavDestinationDigitalAsset.Value, "1") == 0)
                            {
                                sbExtraInformation.Remove(0, sbExtraInformation.Length);	
                                strTargetAssetName = objXPNavTargetDigitalAsset.SelectSingleNode("NAME").Value;
                                objXPNavTargetDigitalAsset.MoveToParent();
                                objXPNavTargetDigitalAsset.MoveToParent();
                                strTargetSectionName = objXPNavTargetDigitalAsset.SelectSingleNode("NAME").Value;
                                strTargetSectionPath = objXPNavTargetDigitalAsset.SelectSingleNode("PATH").Value;

                                sbExtraInformation.AppendFormat("Source DigitalAsset: {0} is marked as deleted.", strTargetAssetName);
                                objCommonFunctions.FormExtraInformationNode(strTargetAssetID, strTargetAssetName, sbExtraInformation.ToString());
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", strTargetAssetName);
                                objALError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_SOURCEASSETMARKEDASDELETED", this.GetType().ToString(), "UnLinkAssets", 
                                                       objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);

                                PrepareErrorNodeForDigitalAsset(objXMLDocTemp, objXMLAssetCollectionElem, strTargetAssetID, objALError);

                                // Skips the switch and the end-of-loop check, so the target gets
                                // exactly one error node and no operations.
                                continue;
                            }
                        }

				        // Only PEERTOPEER queues any work; every other TYPE leaves the queue
				        // empty.
				        switch(strTargetSectionID)//Registers type
				        {
    			
					        case "PEERTOPEER":
						        // Each destination is checked on its own; a failure on one does
						        // not stop the others.
						        foreach(XPathNavigator objXPNav3 in objXPNodeDestinationAsset)
						        {
							        strSourceAssetName = objXPNav3.Value;

							        sbXPath.Remove(0,sbXPath.Length);
							        sbXPath.AppendFormat("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']",strSourceAssetName);
							        // Same lookup as for the target, keyed on the destination ID;
							        // null when that asset is absent from the section details.
							        objXPNavChildDigitalAsset = objXPNavSectionAndSourceDigitalAsset.SelectSingleNode(sbXPath.ToString());

							        if(objXPNavChildDigitalAsset!=null)
								        objXPNavChildDigitalAsset.MoveToParent();

							        // The denial is appended to this target's error object without
							        // an immediate node; the end-of-loop check adds the node once
							        // all destinations are done.
							        if (strcol_TargetAssetIDs.Contains(strSourceAssetName)==true)
							        {
								        sbExtraInformation.Remove(0,sbExtraInformation.Length);								        
								        strSourceSectionID = objXPNavChildDigitalAsset.SelectSingleNode("NAME").Value;
                                        
                                        objXPNavChildDigitalAsset.MoveToParent();
								        objXPNavChildDigitalAsset.MoveToParent();
								        strTargetSectionName = objXPNavChildDigitalAsset.SelectSingleNode("NAME").Value;		
								        strTargetSectionPath = objXPNavChildDigitalAsset.SelectSingleNode("PATH").Value;

								        sbExtraInformation.AppendFormat("User does not have access for unlinking on Section: {0}. DigitalAsset: {1}.",strTargetSectionPath, strSourceSectionID);
								        objCommonFunctions.FormExtraInformationNode(strSourceAssetName, strSourceSectionID, sbExtraInformation.ToString());
								        strdict_AdditionalInfo.Clear();
		        		                strdict_AdditionalInfo.Add("SECTIONPATH", strTargetSectionPath);
		        		                strdict_AdditionalInfo.Add("DIGITALASSETNAME", strSourceSectionID);
								        objALError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETS_UNLINKINGACCESSDENIED", this.GetType().ToString(), "UnLinkAssets", 
                                                               objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
							        }
							        else
							        {
                                        if (objXPNavChildDigitalAsset != null)
                                        {
                                            objXPNavDestinationDigitalAsset = objXPNavChildDigitalAsset.SelectSingleNode("MARKEDASDELETED");
                                            // A deleted destination is recorded and skipped
                                            // without queueing anything.
                                            if (string.Compare(objXPNavDestinationDigitalAsset.Value, "1") == 0)
                                            {
                                                sbExtraInformation.Remove(0, sbExtraInformation.Length);
                                                strSourceSectionID = objXPNavChildDigitalAsset.SelectSingleNode("NAME").Value;

                                                sbExtraInformation.AppendFormat("DigitalAsset: {0} to be unlinked, is marked as deleted.", strSourceSectionID);
                                                objCommonFunctions.FormExtraInformationNode(strSourceAssetName, strSourceSectionID, sbExtraInformation.ToString());
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", strSourceSectionID);
                                                objALError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_ASSETTOBEUNLINKEDMARKEDASDELETED", this.GetType().ToString(), "UnLinkAssets", 
                                                                       objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);

                                                // Moves to the next destination; the error already
                                                // appended stays with this target.
                                                continue;
                                            }
                                        }

								        // The link is removed in both directions,
								        // target-to-destination and destination-to-target, under
								        // DIGITALASSET_LINKASSET.
								        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
								        OperObj.AddParameter("CONTAINERID", strTargetAssetID);
								        OperObj.AddParameter("CONTAINSID", strSourceAssetName);
								        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_LINKASSET");
								        objOperationQueue.AddOperation(OperObj);
 								
								        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
								        OperObj.AddParameter("CONTAINERID", strSourceAssetName);
								        OperObj.AddParameter("CONTAINSID", strTargetAssetID);
								        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_LINKASSET");
								        objOperationQueue.AddOperation(OperObj);
								
								        // One removable destination is enough to run the queue,
								        // even if other destinations produced errors.
								        AtLeastOneSucceeded = true;
							        }
						        }
						        break;
					        // These types, and any unknown TYPE, queue nothing, so the target ends
					        // with no operations and no error of its own.
					        case "CONTAINERCONTAINS":
					        case "PARENTCHILD":
					        default:
						        break;
				        }

			            if (AtLeastOneSucceeded == true)
			            {
				            // ErrorXML is passed by reference with the queued operations; a
				            // non-null return from Execute marks the batch as failed.
				            ErrorXML = objOperationQueue.Xml;
				            strOutXML = OMIObj.Execute(ref ErrorXML);

				            if(strOutXML != null)	
				            {
					            sbExtraInformation.Remove(0, sbExtraInformation.Length);
					            // objXPNavTargetDigitalAsset is still on the target's DIGITALASSET
					            // element here, because only the branches that moved it upward
					            // skip this code.
					            strTargetAssetName = objXPNavTargetDigitalAsset.SelectSingleNode("NAME").Value;
        					
					            sbExtraInformation.AppendFormat("UnLink Assets failed for Source DigitalAsset: {0}.", strTargetAssetName);
					            objCommonFunctions.FormExtraInformationNode(strTargetAssetID, strTargetAssetName, sbExtraInformation.ToString());
					            strdict_AdditionalInfo.Clear();
    		                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", strTargetAssetName);
					            // The Execute result is handed to AppendError as inner error XML,
					            // alongside the target's name.
					            objALError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETFAILED", this.GetType().ToString(), "UnLinkAssets", 
                                                       objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, strOutXML);
				            }
			            }

                        //The below check is done to ensure the DigitalAsset node is added only when there is an error. 
                        if (!string.IsNullOrEmpty(objALError.ErrorCollectionXML))
				            PrepareErrorNodeForDigitalAsset(objXMLDocTemp, objXMLAssetCollectionElem, strTargetAssetID, objALError);
			        }
				
		        }
    	
	        }
	        catch(Exception e)
	        {
		        // The catch appends to whichever error object is current, which may already hold
		        // that target's errors, and returns only that collection, dropping nodes gathered
		        // in objXMLDocTemp.
		        objALError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETFAILED", this.GetType().ToString(), "UnLinkAssets", e, null);
		        strOutXML = objALError.ErrorCollectionXML;
		        return strOutXML;
	        }
	
            // Any per-asset error node makes the whole collection the result, including when other
            // targets succeeded.
            if (objXMLDocTemp.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET") != null)
            {
                return objXMLDocTemp.OuterXml;
            }
            else
            {
                // With no error nodes this is the error collection of the last target processed,
                // or of the setup object when the request held no DIGITALASSET entries.
                return objALError.ErrorCollectionXML;
            }
        }
		
		/// <summary>
		/// Checks that the asset is neither deleted nor, when expiry is enabled, expired, and that
		/// the user holds the tenant's link access right on its section. It then replaces whatever
		/// asset the user's cart marks for linking with this one and returns error XML on failure,
		/// or null when the asset is already marked.
		/// </summary>
		public string MarkAsSourceAssetForLink(string str_DigitalAssetID)
        {
	        // Receives a new unique ID that becomes the ASSEMBLYID of the new cart relationship
	        // instance.
	        ulong ulSectionID = 0;
            ulong ulTargetSectionID = 0;
	        string strOutputXML = null;
	        string strOutXML = null;
	        string strCartID = null;
	        string strinOutSection = null;
	        string strRelationshipDetails = null;
	        string strProofID = null;
	        string strRelationshipType = null;
	        string strDigitalAssetSecIDs = null;
	        // Set by Section.IsAccessAllowed for the asset's section.
	        bool blnHasRight = false;
	        StringBuilder sbXPath = null;
	        StringBuilder sbValues = null;
	        StringBuilder sbInputXML = null;
            StringBuilder sbWhereClause = null;
            StringBuilder sbAssembly = null;
            StringBuilder sbNames = null;
	        XPathDocument objXPDocSearchOutput = null;
	        XPathDocument objXPDocRelInput = null;			
	        XPathNavigator objXPNavRelationshipType = null;
	        XPathNavigator objXPNavSearchOutput = null;
	        XPathNavigator objXPNavcartDocXPathNav = null;
	        XPathNavigator objXPNavSectionID = null;
	        XPathNavigator objXPNavCartID = null;
	        XPathNavigator objXPNavDigitalAssetID = null;
	        XPathNavigator objXPNav;
            XPathNavigator objXPNavTargetSection;
            XPathNavigator objXPNavDestinationDigitalAsset;
            OperationQueue objOperationQueue = null;
	        ALEngineError objALError = null;
	        CommonFunctions objCommonFunctions;
	        XPathNavigator objXPNav1;
            XPathNavigator objXPNav2;
	        XmlDocument xmlDocTemp = null;
	        XmlElement xmlAssetCollectionElem = null;
	        StringBuilder sbExtraInformation = null;
	        string strNodeValue = null;
    	
	        try
	        {
		        objCommonFunctions = new CommonFunctions(UserID, Language, TenantName);
		        objOperationQueue = new OperationQueue(true);
		        objALError = new ALEngineError();
		        OMIObj = new Welbeza.Framework.OMInterface (UserID,Language,TenantName);
		        // SectionObj is an instance member, recreated here for the access check.
		        SectionObj = new Section(UserID,Language,TenantName);

		        sbXPath = new StringBuilder();
		        sbValues = new StringBuilder();
		        sbInputXML = new StringBuilder();
		        sbWhereClause = new StringBuilder();
		        sbAssembly = new StringBuilder();

		        obj_WelbezaSearch = new WelbezaSearch(UserID,Language,TenantName);

		        xmlDocTemp = new System.Xml.XmlDocument();
		        xmlAssetCollectionElem = xmlDocTemp.CreateElement("DIGITALASSETCOLLECTION");
		        xmlDocTemp.AppendChild(xmlAssetCollectionElem);
		        sbExtraInformation = new StringBuilder();
		        strdict_AdditionalInfo = new StringDictionary();

		        sbNames = new StringBuilder();
		        // Placeholders: {0} language, {1} user ID, {2} tenant, {3} the asset ID.
		        // Authorization is off in the search, so access is checked separately against the
		        // section below.
		        sbNames.AppendFormat(@"<SEARCH>
	                                <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}'/>
	                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                <TARGETENTITY>
		                                <SORTLIST>
			                                <SORTEXPRESSION>
				                                <SORTORDER>ASC</SORTORDER>
				                                <COLUMNNAME>DIGITALASSETID</COLUMNNAME>
			                                </SORTEXPRESSION>
		                                </SORTLIST>
		                               	<SELECTLIST>
			                                <EXPRESSION>
				                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
			                                </EXPRESSION>
			                                <EXPRESSION>
				                                <FIELDNAME>MARKEDASDELETED</FIELDNAME>
			                                </EXPRESSION>
                                            <EXPRESSION>
				                                <FIELDNAME>ASSETEXPIRED</FIELDNAME>
			                                </EXPRESSION>
                                            <EXPRESSION>
				                                <FIELDNAME>NAME</FIELDNAME>
			                                </EXPRESSION>
		                                </SELECTLIST>
		                                <FILTERLIST>
			                            <FILTER>
				                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                            <OPERATOR>EQUALTO</OPERATOR>
				                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
				                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                            </FILTER>
		                            </FILTERLIST>
		                            <RELATIONSHIP NAME=""SECTION_DIGITALASSET"">
			                            <SELECTLIST>
				                            <EXPRESSION>
					                            <FIELDNAME>SECTIONID</FIELDNAME>
				                            </EXPRESSION>
			                            </SELECTLIST>
		                            </RELATIONSHIP>
	                            </TARGETENTITY>
                            </SEARCH>", Language, UserID.ToString(),TenantName,System.Security.SecurityElement.Escape(str_DigitalAssetID));
                
		        // On success the result XML arrives in strOutXML by reference; a non-null return
		        // is error XML and ends the call.
		        if((strOutputXML = obj_WelbezaSearch.GetHierarchialData(sbNames.ToString(),ref strOutXML)) != null)	
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;	
		        }

		        // The ID is placed into the search XML with markup escaped, so an unknown ID returns no
		        // DIGITALASSET, and the single-node lookups below are then null.
		        objXPDocSearchOutput = new XPathDocument(new StringReader(strOutXML));
		        objXPNavSearchOutput = objXPDocSearchOutput.CreateNavigator();
		        sbWhereClause.Remove(0, sbWhereClause.Length);
		        sbWhereClause.Append("DIGITALASSETCOLLECTION/DIGITALASSET/MARKEDASDELETED");
		        // Assumes the search found the asset; with no DIGITALASSET node this navigator is
		        // null and the Value access throws into the catch.
		        objXPNavDestinationDigitalAsset = objXPNavSearchOutput.SelectSingleNode(sbWhereClause.ToString());

		        // Only the exact text "1" blocks the asset as deleted.
		        if (string.Compare(objXPNavDestinationDigitalAsset.Value, "1") == 0)
		        {
			        sbExtraInformation.Remove(0, sbExtraInformation.Length);
			        strNodeValue = objXPNavSearchOutput.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/NAME").Value;
			
			        sbExtraInformation.AppendFormat("DigitalAsset: {0} is marked as deleted.", strNodeValue);
			        objCommonFunctions.FormExtraInformationNode(str_DigitalAssetID, strNodeValue, sbExtraInformation.ToString());
			        strdict_AdditionalInfo.Clear();
	                strdict_AdditionalInfo.Add("DIGITALASSETNAME", strNodeValue);
			        objALError.AppendError("DAMENGINE_DIGITALASSET_SOURCEASSETFORLINKISMARKEDASDELETED", this.GetType().ToString(), "MarkAsSourceAssetForLink", 
                                           objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;	
		        }

                // The expiry check applies only while IsAssetExpiryEnabled is set; otherwise
                // ASSETEXPIRED is ignored.
                if (IsAssetExpiryEnabled)
                {
                    sbWhereClause.Remove(0, sbWhereClause.Length);
                    sbWhereClause.Append("DIGITALASSETCOLLECTION/DIGITALASSET/ASSETEXPIRED");
                    objXPNavDestinationDigitalAsset = objXPNavSearchOutput.SelectSingleNode(sbWhereClause.ToString());

                    if (string.Compare(objXPNavDestinationDigitalAsset.Value, "1") == 0)
                    {
                        sbExtraInformation.Remove(0, sbExtraInformation.Length);
                        strNodeValue = objXPNavSearchOutput.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/NAME").Value;

                        sbExtraInformation.AppendFormat("DigitalAsset: {0} is marked as expired.", strNodeValue);
                        objCommonFunctions.FormExtraInformationNode(str_DigitalAssetID, strNodeValue, sbExtraInformation.ToString());
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", strNodeValue);
                        objALError.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "MarkAsSourceAssetForLink", 
                                               objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        strOutXML = objALError.ErrorCollectionXML;
                        return strOutXML;
                    }
                }

		        sbWhereClause.Remove(0, sbWhereClause.Length);
		        sbWhereClause.Append("DIGITALASSETCOLLECTION/DIGITALASSET/SECTION_DIGITALASSET/SECTION/SECTIONID");
		        // SelectSingleNode takes the first SECTIONID in document order, so an asset in
		        // several sections is checked against the first one only.
		        objXPNavSectionID = objXPNavSearchOutput.SelectSingleNode(sbWhereClause.ToString());

		        // An asset with no section is reported as access denied; strOutputXML is null at
		        // this point, so no inner error is attached.
		        if(objXPNavSectionID == null)
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", this.GetType().ToString(), 
                                           "MarkAsSourceAssetForLink", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }

		        // strProofID holds the tenant's link access setting and is passed to the section
		        // access check.
		        if((strOutputXML = ALCommonObj.GetTenantSetting(TenantName, "ACCESSRIGHTSFORLINKASSET", out strProofID)) != null)	
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTREADFORLINKFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }
    			
		        // UInt64.Parse throws on a non-numeric or negative SECTIONID, which the catch
		        // reports as a general mark failure.
		        ulTargetSectionID = UInt64.Parse(objXPNavSectionID.Value);
		        if((strOutputXML = SectionObj.IsAccessAllowed(ulTargetSectionID, strProofID,out blnHasRight)) != null)	
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_ISACCESSALLOWEDFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }

		        // The access call succeeded but refused the right, which gives the same
		        // ACCESSDENIED error as an asset with no section.
		        if (blnHasRight == false)
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", this.GetType().ToString(), 
                                           "MarkAsSourceAssetForLink", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }


		        sbValues.Remove(0,sbValues.Length);
		        // Finds the user's cart via USER_CART, placeholder {1} serving both the session
		        // and the filter, together with any asset it already marks for linking.
		        sbValues.AppendFormat(@"<SEARCH xmlns:dt='urn:schemas-microsoft-com:datatypes'>
	                                <TARGETOBJECT>CART</TARGETOBJECT>
	                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}'/>
	                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                <TARGETENTITY>
		                                <SORTLIST>
			                                <SORTEXPRESSION>
				                                <SORTORDER>ASC</SORTORDER>
				                                <COLUMNNAME>CARTID</COLUMNNAME>
			                                </SORTEXPRESSION>
		                                </SORTLIST>
		                                <SELECTLIST>
			                                <EXPRESSION>
				                                <FIELDNAME>CARTID</FIELDNAME>
			                                </EXPRESSION>
		                                </SELECTLIST>
                                        <RELATIONSHIP NAME=""CART_ASSETMARKEDFORLINK"">
		                                <SELECTLIST>
			                                <EXPRESSION>
    		 			                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                                    </EXPRESSION>
                                                    <EXPRESSION>
    		 			                                <FIELDNAME>MARKEDASDELETED</FIELDNAME>
				                                 </EXPRESSION>
		                                 </SELECTLIST>
	                                     </RELATIONSHIP>
                                         <FILTERLIST>
			                                <FILTER>
				                                <EXPRESSION>USERID</EXPRESSION>
				                                <OPERATOR>EQUALTO</OPERATOR>
				                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                <RELATIONSHIPNAME>USER_CART</RELATIONSHIPNAME>
			                                </FILTER>
		                                </FILTERLIST>
	                                </TARGETENTITY>
                                    </SEARCH>", Language, UserID.ToString(),TenantName);
    			
		        if((strOutputXML = obj_WelbezaSearch.GetHierarchialData(sbValues.ToString(),ref strCartID)) != null)
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_CARTIDREADFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }
    		
		        objXPDocSearchOutput = new XPathDocument(new StringReader(strCartID));
		        objXPNavSearchOutput = objXPDocSearchOutput.CreateNavigator();
		        // Only the first cart returned is used.
		        objXPNavCartID = objXPNavSearchOutput.SelectSingleNode("CARTCOLLECTION/CART/CARTID");

		        if (objXPNavCartID != null)
		        {
			        strinOutSection = objXPNavCartID.Value;
		        }
		        else
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_CARTFORUSERDOESNOTEXISTS", this.GetType().ToString(), "ClearFromCart", null, null);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }

		        sbWhereClause.Remove(0, sbWhereClause.Length);
		        sbWhereClause.Append("CARTCOLLECTION/CART/CART_ASSETMARKEDFORLINK/DIGITALASSET/DIGITALASSETID");
		        // Only the first marked asset is read, so the cart is expected to hold at most
		        // one.
		        objXPNav = objXPNavSearchOutput.SelectSingleNode(sbWhereClause.ToString());
		        if (objXPNav != null)
		        {
			        strDigitalAssetSecIDs = objXPNav.Value;
			        // Ordinal comparison; re-marking the same asset returns null without queueing
			        // or executing anything.
			        if (string.Compare(str_DigitalAssetID,strDigitalAssetSecIDs) == 0)
			        {
				        return null;
			        }
		        }

		        // A different asset already marked is unlinked from the cart first; being queued
		        // before the association below, the removal runs first.
		        if (string.IsNullOrEmpty(strDigitalAssetSecIDs)==false)
		        {
			        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
			        OperObj.AddParameter("CONTAINERID", strinOutSection);
			        OperObj.AddParameter("CONTAINSID", strDigitalAssetSecIDs);
			        OperObj.AddParameter("RELATIONSHIPNAME", "CART_ASSETMARKEDFORLINK");
			        objOperationQueue.AddOperation(OperObj);
		        }

		        // getRelationshipByName returns null on success and supplies the relationship
		        // definition whose type IDs go into the ASSEMBLY XML.
		        if((strOutputXML = objCommonFunctions.getRelationshipByName("CART_ASSETMARKEDFORLINK", out strRelationshipDetails)) == null)		
		        {
			        objXPDocRelInput = new XPathDocument(new StringReader(strRelationshipDetails));
			        objXPNavRelationshipType = objXPDocRelInput.CreateNavigator();
			        objXPNav1 = objXPNavRelationshipType.SelectSingleNode("RELATIONSHIPTYPE");

			        if(objXPNav1 != null)
			        {
				        // Fills ulSectionID with a new unique value that serves as the assembly
				        // ID, not as a section.
				        Welbeza.UniqueID.Read(ref ulSectionID);			
				        sbInputXML.Append("<ASSEMBLY>");
				        sbInputXML.AppendFormat("<ASSEMBLYID>{0}</ASSEMBLYID>",ulSectionID.ToString());
				        // Throws into the catch if the relationship definition lacks any of these
				        // child nodes.
				        sbInputXML.AppendFormat("<CONTAINERTYPEID>{0}</CONTAINERTYPEID>",objXPNav1.SelectSingleNode("CONTAINERTYPEID").Value);
				        sbInputXML.AppendFormat("<CONTAINSTYPEID>{0}</CONTAINSTYPEID>",objXPNav1.SelectSingleNode("CONTAINSTYPEID").Value);
				        sbInputXML.AppendFormat("<RELATIONSHIPTYPEID>{0}</RELATIONSHIPTYPEID>",objXPNav1.SelectSingleNode("RELATIONSHIPTYPEID").Value);
				        sbInputXML.AppendFormat("<RELATIONSHIPTYPE>{0}</RELATIONSHIPTYPE>",objXPNav1.SelectSingleNode("RELATIONSHIPTYPE").Value);
				        sbInputXML.AppendFormat("<TYPE>{0}</TYPE>","ENTITY");
				        // The marked asset is the contained side and the cart is the container.
				        sbInputXML.AppendFormat("<CONTAINSID>{0}</CONTAINSID>",str_DigitalAssetID);
				        sbInputXML.AppendFormat("<CONTAINERID>{0}</CONTAINERID>",strinOutSection);				        
				        sbInputXML.Append("</ASSEMBLY>");

				        // The ASSEMBLY XML travels as a single INPUTXML parameter of an
				        // ASSOCIATEINSTANCE operation.
				        OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
				        OperObj.AddParameter("INPUTXML", sbInputXML.ToString());
				        objOperationQueue.AddOperation(OperObj);				
			        }
			        else
			        {
				        objALError.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMARKEDFORLINKRELATIONSHIPNOTFOUND", 
                            this.GetType().ToString(), "MarkAsSourceAssetForLink", null, strOutputXML);
				        strOutXML = objALError.ErrorCollectionXML;
				        return strOutXML;
			        }
		        }
		        else
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMARKEDFORLINKRELATIONSHIPNOTFOUND", 
                        this.GetType().ToString(), "MarkAsSourceAssetForLink", null, strOutputXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }

		        strOutputXML = objOperationQueue.Xml;
		        // Here the queue XML goes in by reference and the return lands in ErrorXML; a
		        // non-null return means the batch failed.
		        ErrorXML = OMIObj.Execute(ref strOutputXML);

		        if(ErrorXML != null)	
		        {
			        objALError.AppendError("DAMENGINE_DIGITALASSET_MARKASSOURCEASSETFORLINKFAILED", 
			                               this.GetType().ToString(), "MarkAsSourceAssetForLink", null, ErrorXML);
			        strOutXML = objALError.ErrorCollectionXML;
			        return strOutXML;
		        }
		
	        }

	        catch(Exception e)
	        {
		        // Any exception, including a missing search node or a bad SECTIONID, ends here
		        // with the exception attached to the error.
		        objALError.AppendError("DAMENGINE_DIGITALASSET_MARKASSOURCEASSETFORLINKFAILED", 
			                                this.GetType().ToString(), "MarkAsSourceAssetForLink", e, null);
		        strOutXML = objALError.ErrorCollectionXML;
		        return strOutXML;
	        }

	        // Reached only on success, when nothing has been appended to objALError, so the caller
	        // gets an empty error collection.
	        return objALError.ErrorCollectionXML;
        }
    }
}
