/*
 * Marks digital assets as deleted by linking them to a recycle bin and sending every resulting
 * change as one queued batch. MarkDigitalAssetForDelete reads the asset IDs from the input XML and
 * searches for the sections that hold those assets. For each section it checks delete permission
 * against the section owner and security policy, caching each result by policy ID. For every
 * permitted section it queues a recycle-bin association per asset, a section update carrying the
 * asset count, and a decrement entry for the asset count roll-up. After the loop it adds batch
 * entries that set MARKEDASDELETED on the collected assets and HASCHILDS on parent IDs from
 * GetParentIncaseLastChild, executes the queue through OMInterface, and stamps a DELETEASSETS
 * event. Denials and lookup failures go into ALEngineErrorObj, whose collection XML is returned.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Collections.Specialized;
using System.Globalization;

using Welbeza;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.UGMEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// Takes XML shaped as DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID, with an optional
        /// RECYCLEBINID attribute on the root, and returns error collection XML. Assets in
        /// permitted sections are processed while each asset in a denied section gets its own error
        /// entry, so a non-empty result does not mean nothing was marked. The method reassigns
        /// instance members QMQueueObj, OMIObj, OperObj, OperationXML, ErrorXML and
        /// strdict_AdditionalInfo, so calls on the same instance must not run at the same time.
        /// </summary>
        public string MarkDigitalAssetForDelete(string DigitalAssetIDListXML)
        {
            string ReturnXML = null;
            XmlDocument getParentAssetsXmlDoc = null;
            XmlNodeList sectionNodeList = null;
            XmlNodeList digitalAssetNodeList = null;
            XmlNode securityPolicyIDNode = null;
            XmlDocument sectionXmlDoc = null;
            XmlDocument deleteDigitalAssetRelationXmlDoc = null;
            XmlNode filterValueNode = null;
            XmlNode markedforDeleteNode = null;
            XmlNode markedAsDeletedNode = null;
            // Holds the parenthesised, comma-separated ID list used as the EXPRESSIONVALUE of both
            // IN filters in the section search.
            StringBuilder digitalAssetIDListSB = null;            
            XPathDocument DigitalAssetIDListXPathDoc = null;
            XPathNavigator DigitalAssetIDListXPathNav = null;
            XPathNodeIterator DigitalAssetIDListXPathNavIterator = null;
            // Starts as null so the first ID is written without a leading comma, because
            // AppendFormat renders a null argument as empty text; it is reset to "" before the
            // section loop and reused there.
            string delimiter = null;
            string RecycleBinID = null;
            XmlDocument assemDoc = null;
            XmlNode assembyElement = null;
            XmlNode cloneOfContainerTypeIDElement = null;
            XmlNode cloneOfContainsTypeIDElement = null;
            XmlNode cloneOfRelationshipTypeIDElement = null;
            XmlNode cloneOfRelationshipTypeElement = null;
            XmlNode entityElement = null;
            XmlNode cloneOfContainsIDElement = null;
            XmlNode containerIDElement = null;
            string relationshipContent = null;
            // Receives a new value from Welbeza.UniqueID for each association operation, giving
            // every ASSEMBLY its own ASSEMBLYID.
            ulong assemblyId = 0;
            XmlNode ownerNode = null;
            // Holds security policy IDs that granted delete access without the delete-only flag;
            // sections under such a policy skip every access check and go straight to processing.
            StringCollection restrictedSectionIDCollection = null;
            // Holds policy IDs that granted delete access with isDeleteOnlyAccessExist set; on the
            // owner path these skip further checks, but on the other-user path they are checked
            // again.
            StringCollection tempRestrictedSectionIDCollection = null;
            StringBuilder countSB = null;
            StringCollection parentSectionIDCollection = null;
            StringCollection childSectionCollection = null;
            XmlNode hasChildsNode = null;
            StringBuilder logSB = null;
            // Holds policy IDs denied while the current user was the section owner; only the owner
            // path reads it.
            StringCollection deletionDeniedSectionIDCollection = null;
            bool isDeleteOnlyAccessExist = false;
            string securityPolicyID = null;
            // Holds policy IDs denied on either path; only the other-user path reads it, and it
            // then rejects the section without a new check.
            StringCollection sectionIDInRestrictedAccessStateCollection = null;
            // Collects one SECTION decrement entry per permitted section; it becomes the input of
            // PrepareXmlForAssetCountRollUp.
            StringBuilder assetLimitsRollUpForDigitalAssetSB = null;            
            string assetLimitRollUpInputXML = null;
            XmlNode updateSectionNode = null;
            // Comma-separated IDs of every asset in a permitted section, without parentheses; if
            // it stays empty, no batch update is queued and no event is stamped.
            StringBuilder digitalAssetIDegitalAssetIDListInList = null;
            StringBuilder additionalInfoSB = null;
            string delimdigitalAssetID = null;
            // Comma-separated parent IDs gathered from GetParentIncaseLastChild; these become the
            // target of the HASCHILDS=0 batch entry.
            StringBuilder digitalAssetIDSB = null;
            EventMessageEngine objEventMessages = null;
            string outputXML = null;
            StringBuilder xmlEventNode = null;
            StringBuilder xmlNodeForEvent = null;
            
            try
            {
                // Operations queued here are sent only by the single Execute call near the end,
                // after all sections have been examined.
                QMQueueObj = new OperationQueue(true);
                restrictedSectionIDCollection = new StringCollection();
                tempRestrictedSectionIDCollection = new StringCollection();
                parentSectionIDCollection = new StringCollection();
                childSectionCollection = new StringCollection();
                deletionDeniedSectionIDCollection = new StringCollection();
                sectionIDInRestrictedAccessStateCollection = new StringCollection();                
                logSB = new StringBuilder();
                // Shared by every error entry for its named values; it is cleared before each use
                // because StringDictionary.Add throws on a duplicate key.
                strdict_AdditionalInfo = new StringDictionary();  

                additionalInfoSB = new StringBuilder();

                // This instance serves the section search; a fresh one is created before the queue
                // is executed.
                OMIObj = new OMInterface(UserID, Language, TenantName);
                countSB = new StringBuilder(100);                
                assetLimitsRollUpForDigitalAssetSB = new StringBuilder(1000);
                digitalAssetIDegitalAssetIDListInList = new StringBuilder(1000);
                digitalAssetIDSB = new StringBuilder(1000);

                // Malformed input XML throws here, and the catch block reports it.
                DigitalAssetIDListXPathDoc = new XPathDocument(new StringReader(DigitalAssetIDListXML));
                DigitalAssetIDListXPathNav = DigitalAssetIDListXPathDoc.CreateNavigator();
                // The path is relative to the document root, so IDs nested under any other root
                // element are not found.
                DigitalAssetIDListXPathNavIterator = DigitalAssetIDListXPathNav.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                digitalAssetIDListSB = new StringBuilder();
                
                digitalAssetIDListSB.Append("(");
                foreach (XPathNavigator digitalAssetIDListElement in DigitalAssetIDListXPathNavIterator)
                {
                    // Each ID is parsed as an unsigned integer and written back in invariant form,
                    // so only digits reach the filter text. For example, "12", " 007" and "45"
                    // become (12,7,45). A non-numeric, negative or too-large value throws and ends
                    // in the catch block.
                    digitalAssetIDListSB.AppendFormat("{0}{1}", delimiter, ulong.Parse(digitalAssetIDListElement.Value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                    delimiter = ",";
                }
                // With no IDs the list is just "()", which is still placed into the search
                // filters.
                digitalAssetIDListSB.Append(")");

                // GetAttribute returns an empty string when RECYCLEBINID is absent, which triggers
                // the lookup further down. If the root is not DIGITALASSETCOLLECTION,
                // SelectSingleNode returns null and the call throws.
                RecycleBinID = DigitalAssetIDListXPathNav.SelectSingleNode("DIGITALASSETCOLLECTION").GetAttribute("RECYCLEBINID", "");

                //query sections where selected asset association rights exists.
                additionalInfoSB.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
                                                        <FILTERLIST>
		                                                    <FILTER>
		                                                        <FILTERID>1</FILTERID>
		                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
		                                                        <OPERATOR>IN</OPERATOR>
		                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>      
                                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>                                                              
	                                                        </FILTER>
                                                            <FILTER>
			                                                    <FILTERID>3</FILTERID>
			                                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>  
                                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>                                                                   
			                                                </FILTER>
		                                                </FILTERLIST>		                                                
		                                                <RELATIONSHIP NAME='SECTION_OWNER'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
					                                                <ALIAS>SECURITYPOLICYID</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>POLICYDETAILS</FIELDNAME>
					                                                <ALIAS>POLICYDETAILS</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
	                                                    <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                <ALIAS>DIGITALASSETID</ALIAS>
				                                                </EXPRESSION>
                                                                 <EXPRESSION>
					                                                <FIELDNAME>ISCHILD</FIELDNAME>
					                                                <ALIAS>ISCHILD</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <FILTERLIST>
				                                                <FILTER>
				                                                    <FILTERID>2</FILTERID>
				                                                    <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                    <OPERATOR>IN</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
			                                                    </FILTER>
                                                                <FILTER>
				                                                    <FILTERID>3</FILTERID>
				                                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
			                                                    </FILTER>
		                                                    </FILTERLIST>
		                                                </RELATIONSHIP>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SECTIONID</FIELDNAME>
				                                                <ALIAS>SECTIONID</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>NAME</FIELDNAME>
				                                                <ALIAS>NAME</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>PATH</FIELDNAME>
				                                                <ALIAS>PATH</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>", 
                                                TenantName, Language, UserID.ToString(), SessionID.ToString(), digitalAssetIDListSB.ToString()
                                                );

                
                // Filled by GetHierarchialData; it is parsed only after the recycle bin
                // relationship template has been built.
                string sectionListXML = null;

                // The search runs without authorization and returns SECTIONCOLLECTION/SECTION
                // nodes for sections linked to the requested assets that are not yet marked
                // deleted. Each section carries its owner USERID, its SECURITYPOLICY with ID and
                // POLICYDETAILS, and the matching DIGITALASSET children with DIGITALASSETID,
                // ISCHILD and NAME.
                ErrorXML = OMIObj.GetHierarchialData(additionalInfoSB.ToString(), ref sectionListXML);
                if (ErrorXML != null)
                {
                    // The search error is wrapped into the error collection, and the method
                    // returns before anything is queued.
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", null, ErrorXML);
                    ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnXML;
                }
                else
                {
                    //getRecycleBinID() in case not passed.
                    if (String.IsNullOrEmpty(RecycleBinID))
                    {
                        // This lookup runs only when the input supplied no RECYCLEBINID; its error
                        // XML is returned as it is, without being added to ALEngineErrorObj.
                        ErrorXML = CommonFunctionsObj.GetRecycleBinID(ref RecycleBinID);
                        if (!String.IsNullOrEmpty(ErrorXML))
                            return ErrorXML;
                    }

                    //Get the DigitalAsset-RecycleBin Relationship.
                    ErrorXML = CommonFunctionsObj.getRelationshipByName("RECYCLEBIN_DIGITALASSET", out relationshipContent);
                    // The ASSEMBLY template below is built only when the relationship lookup
                    // reports no error.
                    if (ErrorXML == null)
                    {
                        assemDoc = new XmlDocument();
                        assemDoc.LoadXml(relationshipContent);
                        XmlNode relationshipTypeNode = assemDoc.SelectSingleNode("RELATIONSHIPTYPE");
                        if (relationshipTypeNode != null)
                        {
                            // Builds one ASSEMBLY element whose type IDs are copied from the
                            // RECYCLEBIN_DIGITALASSET definition and whose CONTAINERID is the
                            // recycle bin. ASSEMBLYID and CONTAINSID stay empty here and are
                            // filled for each asset inside the section loop.
                            assembyElement = assemDoc.CreateElement("ASSEMBLY");

                            assemblyId = 0;
                            entityElement = assemDoc.CreateElement("ASSEMBLYID");
                            assembyElement.AppendChild(entityElement);

                            cloneOfContainerTypeIDElement = assemDoc.CreateElement("CONTAINERTYPEID");
                            // If any of the four copied children is missing from the definition,
                            // SelectSingleNode returns null and the access throws into the catch
                            // block.
                            cloneOfContainerTypeIDElement.InnerText = relationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                            assembyElement.AppendChild(cloneOfContainerTypeIDElement);
                            
                            cloneOfContainsTypeIDElement = assemDoc.CreateElement("CONTAINSTYPEID");
                            cloneOfContainsTypeIDElement.InnerText = relationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                            assembyElement.AppendChild(cloneOfContainsTypeIDElement);
                            
                            cloneOfRelationshipTypeIDElement = assemDoc.CreateElement("RELATIONSHIPTYPEID");
                            cloneOfRelationshipTypeIDElement.InnerText = relationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                            assembyElement.AppendChild(cloneOfRelationshipTypeIDElement);

                            cloneOfRelationshipTypeElement = assemDoc.CreateElement("RELATIONSHIPTYPE");
                            cloneOfRelationshipTypeElement.InnerText = relationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                            assembyElement.AppendChild(cloneOfRelationshipTypeElement);
                            
                            entityElement = assemDoc.CreateElement("TYPE");
                            entityElement.InnerText = "ENTITY";
                            assembyElement.AppendChild(entityElement);
                            
                            cloneOfContainsIDElement = assemDoc.CreateElement("CONTAINSID");
                            assembyElement.AppendChild(cloneOfContainsIDElement);

                            containerIDElement = assemDoc.CreateElement("CONTAINERID");
                            // Every association built from this template points at the same
                            // recycle bin ID, whether it came from the input or from
                            // GetRecycleBinID.
                            containerIDElement.InnerText = RecycleBinID;
                            assembyElement.AppendChild(containerIDElement);


                        }
                        else
                        {
                            // A definition without a RELATIONSHIPTYPE root ends the call before
                            // any section is examined.
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETRECYCLEBINRELATIONSHIPNOTFOUND", (this.GetType()).ToString(), "MarkDigitalAssetForDelete");
                            ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnXML;
                        }
                    }
                }

                sectionXmlDoc = new XmlDocument();
                getParentAssetsXmlDoc = new XmlDocument();
                deleteDigitalAssetRelationXmlDoc = new XmlDocument();
                // Sections are handled in document order. An asset linked to several sections
                // appears under each of them and is processed once per permitted section.
                sectionXmlDoc.LoadXml(sectionListXML);
                sectionNodeList = sectionXmlDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
                
                //Get the markedasdeleted node.
                markedforDeleteNode = getParentAssetsXmlDoc.CreateElement("DIGITALASSET");
                ((XmlElement)markedforDeleteNode).SetAttribute("ForbidPartialBatchUpdate", "true");
                //create node for restricted on delete access.
                ((XmlElement)markedforDeleteNode).SetAttribute("AuthorizationRequired", "TRUE");
                // This FILTERLIST selects the rows to update by DIGITALASSETID IN (...). Its
                // EXPRESSIONVALUE stays empty until the section loop has collected the permitted
                // IDs.
                XmlNode accessCriteriaNode = getParentAssetsXmlDoc.CreateElement("FILTERLIST");
                XmlNode filterNode = getParentAssetsXmlDoc.CreateElement("FILTER");

                accessCriteriaNode.AppendChild(filterNode);

                XmlNode expressionNode = getParentAssetsXmlDoc.CreateElement("EXPRESSION");
                expressionNode.InnerText = "DIGITALASSETID";
                filterNode.AppendChild(expressionNode);

                expressionNode = getParentAssetsXmlDoc.CreateElement("OPERATOR");
                expressionNode.InnerText = "IN";
                filterNode.AppendChild(expressionNode);
                
                expressionNode = getParentAssetsXmlDoc.CreateElement("ISCASESENSITIVE");
                expressionNode.InnerText = "NO";
                filterNode.AppendChild(expressionNode);

                filterValueNode = getParentAssetsXmlDoc.CreateElement("EXPRESSIONVALUE");
                filterNode.AppendChild(filterValueNode);

                // MARKEDASDELETED=1 is the value written by the first batch entry; it is removed
                // again before the node is reused for the parent entry.
                markedAsDeletedNode = getParentAssetsXmlDoc.CreateElement("MARKEDASDELETED");
                markedAsDeletedNode.InnerText = "1";

                markedforDeleteNode.AppendChild(accessCriteriaNode);
                markedforDeleteNode.AppendChild(markedAsDeletedNode);

                //craete node for section update xml.
                updateSectionNode = sectionXmlDoc.CreateElement("SECTION");
                ((XmlElement)updateSectionNode).SetAttribute("MODIFIED", "TRUE");

                // The same SECTIONID and ASSETCOUNTINSECTION children are overwritten for every
                // section. Each queued operation takes an OuterXml string, so reusing the node
                // does not change operations already queued.
                XmlNode tempSectionIDNode = sectionXmlDoc.CreateElement("SECTIONID");
                XmlNode assetCountInSectionNode = sectionXmlDoc.CreateElement("ASSETCOUNTINSECTION");
                updateSectionNode.AppendChild(tempSectionIDNode);
                updateSectionNode.AppendChild(assetCountInSectionNode);

                delimdigitalAssetID = "";
                // The delimiter is reset here because it still holds a comma from the input ID
                // loop; from now on it drives the per-asset list.
                delimiter = "";

                //update the asset count starts
                assetLimitsRollUpForDigitalAssetSB.Append("<SECTIONCOLLECTION>");
                //update the asset count ends

                foreach (XmlNode sectionNode in sectionNodeList)
                {
                    securityPolicyIDNode = sectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    ownerNode = sectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

                    // A section is processed only when both its policy and its owner are present;
                    // otherwise the else branch at the end reports which one is missing.
                    if (securityPolicyIDNode != null && ownerNode != null)
                    {
                        // The descendant axis gathers every DIGITALASSET under
                        // SECTION_DIGITALASSET, which the search has already limited to the
                        // requested, not yet deleted assets.
                        digitalAssetNodeList = sectionNode.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET");

                        // Access results are cached by this security policy ID, so sections that
                        // share a policy reuse one IsAccessAllowed result.
                        securityPolicyID = securityPolicyIDNode.SelectSingleNode("SECURITYPOLICYID").InnerText;

                        // A policy already granted without the delete-only flag bypasses both
                        // paths and falls through to the processing below.
                        if (!restrictedSectionIDCollection.Contains(securityPolicyID))
                        {
                            // Compares the owner's USERID text with the current UserID as strings.
                            // The owner path and the other-user path read different caches.
                            if (ownerNode.InnerText == UserID.ToString())
                            {
                                // On the owner path, a delete-only grant recorded earlier is also
                                // enough to skip further checks.
                                if (!tempRestrictedSectionIDCollection.Contains(securityPolicyID))
                                {
                                    if (!deletionDeniedSectionIDCollection.Contains(securityPolicyID))
                                    {
                                        // Receives the section owner's ID, the policy XML and the
                                        // DW_DELETE_PERMISSION name, and reports through a ref
                                        // argument whether the grant is delete-only. That flag
                                        // decides which cache the policy joins when access is
                                        // allowed.
                                        if (!SectionObj.IsAccessAllowed(ownerNode.InnerText, securityPolicyIDNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref isDeleteOnlyAccessExist))
                                        {
                                            // Each asset in the denied section gets its own
                                            // DELETEACCESSDENIED error. FormExtraInformationNode
                                            // must run just before AppendError, because
                                            // AppendError reads the ExtraInformationNode it has
                                            // just built.
                                            foreach (XmlNode digitalAssetNode in digitalAssetNodeList)
                                            {
                                                logSB.Remove(0, logSB.Length);
                                                logSB.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed."
                                                                                                    , sectionNode.SelectSingleNode("PATH").InnerText, digitalAssetNode.SelectSingleNode("NAME").InnerText);
                                                CommonFunctionsObj.FormExtraInformationNode(digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText, digitalAssetNode.SelectSingleNode("NAME").InnerText, logSB.ToString());
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", digitalAssetNode.SelectSingleNode("NAME").InnerText);
                                                strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode.SelectSingleNode("PATH").InnerText);
                                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                            }

                                            // Recording the denial in both caches lets later
                                            // sections with the same policy be rejected on either
                                            // path without another check.
                                            if (!sectionIDInRestrictedAccessStateCollection.Contains(securityPolicyID))
                                                sectionIDInRestrictedAccessStateCollection.Add(securityPolicyID);

                                            if (!deletionDeniedSectionIDCollection.Contains(securityPolicyID))
                                                deletionDeniedSectionIDCollection.Add(securityPolicyID);

                                            // Skips all queuing for this section, so its assets
                                            // are neither associated with the recycle bin nor
                                            // included in the MARKEDASDELETED batch.
                                            continue;
                                        }
                                        else
                                        {
                                            // A delete-only grant goes into the cache that only
                                            // the owner path trusts; a full grant goes into the
                                            // cache that both paths trust.
                                            if (isDeleteOnlyAccessExist)
                                            {
                                                if (!tempRestrictedSectionIDCollection.Contains(securityPolicyID))
                                                    tempRestrictedSectionIDCollection.Add(securityPolicyID);
                                            }
                                            else
                                            {
                                                if (!restrictedSectionIDCollection.Contains(securityPolicyID))
                                                    restrictedSectionIDCollection.Add(securityPolicyID);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The policy was already denied on the owner path, so
                                        // errors are reported without calling IsAccessAllowed
                                        // again.
                                        foreach (XmlNode digitalAssetNode in digitalAssetNodeList)
                                        {
                                            logSB.Remove(0, logSB.Length);
                                            logSB.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", sectionNode.SelectSingleNode("PATH").InnerText, digitalAssetNode.SelectSingleNode("NAME").InnerText);
                                            CommonFunctionsObj.FormExtraInformationNode(digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText, digitalAssetNode.SelectSingleNode("NAME").InnerText, logSB.ToString());
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", digitalAssetNode.SelectSingleNode("NAME").InnerText);
                                            strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode.SelectSingleNode("PATH").InnerText);
                                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                        }

                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // When the owner is another user only the restricted-access cache
                                // is consulted, so a policy recorded as delete-only is evaluated
                                // again here.
                                if (!sectionIDInRestrictedAccessStateCollection.Contains(securityPolicyID))
                                {
                                    if (!SectionObj.IsAccessAllowed(ownerNode.InnerText, securityPolicyIDNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref isDeleteOnlyAccessExist))
                                    {
                                        foreach (XmlNode digitalAssetNode in digitalAssetNodeList)
                                        {
                                            logSB.Remove(0, logSB.Length);
                                            logSB.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", sectionNode.SelectSingleNode("PATH").InnerText, digitalAssetNode.SelectSingleNode("NAME").InnerText);
                                            CommonFunctionsObj.FormExtraInformationNode(digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText, digitalAssetNode.SelectSingleNode("NAME").InnerText, logSB.ToString());
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", digitalAssetNode.SelectSingleNode("NAME").InnerText);
                                            strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode.SelectSingleNode("PATH").InnerText);
                                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                        }

                                        // Only the restricted-access cache is updated, so a later
                                        // section with this policy whose owner is the current user
                                        // still runs its own check.
                                        if (!sectionIDInRestrictedAccessStateCollection.Contains(securityPolicyID))
                                            sectionIDInRestrictedAccessStateCollection.Add(securityPolicyID);
                                        
                                        continue;
                                    }
                                    else
                                    {
                                        if (isDeleteOnlyAccessExist)
                                        {
                                            if (!tempRestrictedSectionIDCollection.Contains(securityPolicyID))
                                                tempRestrictedSectionIDCollection.Add(securityPolicyID);
                                        }
                                        else
                                        {
                                            if (!restrictedSectionIDCollection.Contains(securityPolicyID))
                                                restrictedSectionIDCollection.Add(securityPolicyID);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (XmlNode digitalAssetNode in digitalAssetNodeList)
                                    {
                                        logSB.Remove(0, logSB.Length);
                                        // This repeated-denial message identifies the asset by
                                        // DIGITALASSETID, while the named values below still carry
                                        // its NAME.
                                        logSB.AppendFormat("DigitalAsset Deletion failed.Source Section : {0} DigitalAsset: {1}", sectionNode.SelectSingleNode("PATH").InnerText
                                                                                    , digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText);
                                        CommonFunctionsObj.FormExtraInformationNode(digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText, digitalAssetNode.SelectSingleNode("NAME").InnerText, logSB.ToString());
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", digitalAssetNode.SelectSingleNode("NAME").InnerText);
                                        strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode.SelectSingleNode("PATH").InnerText);
                                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                    }

                                    continue;
                                }
                            }
                        }
                        
                        // Resets the per-section collections before this section's assets are
                        // handled, so parent IDs and sibling lists do not carry over from the
                        // previous section.
                        if (sectionNode.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET[ISCHILD=1]") != null)
                        {
                            childSectionCollection.Clear();
                            parentSectionIDCollection.Clear();

                            foreach (XmlNode digitalAssetNode in digitalAssetNodeList)
                            {
                                // Every asset ID of the section is added, not only those with
                                // ISCHILD=1; GetParentIncaseLastChild receives this list below.
                                childSectionCollection.Add(digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText);
                            }
                        }

                        foreach (XmlNode digitalAssetNode in digitalAssetNodeList)
                        {
                            // IDs from all permitted sections accumulate in one list, so an ID
                            // found in two permitted sections is appended twice.
                            digitalAssetIDegitalAssetIDListInList.AppendFormat("{0}{1}", delimiter, digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText);
                            delimiter = ",";

                            //for remove reln
                            Welbeza.UniqueID.Read(ref assemblyId);
                            // assemblyId has just been read from Welbeza.UniqueID, so every queued
                            // association gets its own ASSEMBLYID, while CONTAINSID names the
                            // asset.
                            assembyElement.SelectSingleNode("ASSEMBLYID").InnerText = assemblyId.ToString(); ;
                            assembyElement.SelectSingleNode("CONTAINSID").InnerText = digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                                                                           
                            // ASSOCIATEINSTANCE with this ASSEMBLY links the asset to the recycle
                            // bin given in CONTAINERID.
                            OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                            OperObj.AddParameter("INPUTXML", assembyElement.OuterXml);                            
                            QMQueueObj.AddOperation(OperObj);

                            // Only assets whose ISCHILD text equals 1 are passed, together with
                            // the section's asset IDs. The call receives parentSectionIDCollection
                            // by ref, and the loop below reads that collection.
                            if (digitalAssetNode.SelectSingleNode("ISCHILD[text()=1]") != null)
                                GetParentIncaseLastChild(digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText, childSectionCollection, ref parentSectionIDCollection);
                        }
                             
                        if (parentSectionIDCollection.Count > 0)
                        {
                            foreach (string parentSectionID in parentSectionIDCollection)
                            {
                                // Parent IDs from every section are joined into one list.
                                // delimdigitalAssetID becomes a comma only after the first ID, so
                                // no leading comma appears.
                                digitalAssetIDSB.AppendFormat("{0}{1}", delimdigitalAssetID, parentSectionID);
                                delimdigitalAssetID = ",";
                            }
                        }

                        countSB.Remove(0, countSB.Length);
                        // With three assets in the section the text is ASSETCOUNTINSECTION-3,
                        // which is written into the ASSETCOUNTINSECTION element of the section
                        // update.
                        countSB.AppendFormat("ASSETCOUNTINSECTION-{0}", digitalAssetNodeList.Count);

                        tempSectionIDNode.InnerText = sectionNode.SelectSingleNode("SECTIONID").InnerText;
                        assetCountInSectionNode.InnerText = countSB.ToString();
                       
                        // One ENTITY UPDATE is queued for each permitted section, after that
                        // section's association operations.
                        OperObj = new Operation("ENTITY", "UPDATE");
                        OperObj.AddParameter("INPUTXML", updateSectionNode.OuterXml);
                        QMQueueObj.AddOperation(OperObj);
                       
                        //for assetlimit.
                        assetLimitsRollUpForDigitalAssetSB.AppendFormat(@"<SECTION>                                                            
                                                            <PATH>{0}</PATH>
                                                            <VALUE>{1}</VALUE>
                                                            <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                         </SECTION>", 
                                                        Welbeza.ALCommon.TrimAndReplaceSpecialChars(sectionNode.SelectSingleNode("PATH").InnerText), 
                                                        digitalAssetNodeList.Count.ToString()
                                                        );  
                    }
                    else                      
                    {
                        // When both the owner and the policy are missing, only the missing-owner
                        // error is reported, and the section's assets are not processed.
                        if (ownerNode == null)
                        {
                            CommonFunctionsObj.FormExtraInformationNode(sectionNode.SelectSingleNode("SECTIONID").InnerText, sectionNode.SelectSingleNode("NAME").InnerText, sectionNode.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", sectionNode.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode.SelectSingleNode("PATH").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                        }
                        else
                        {
                            CommonFunctionsObj.FormExtraInformationNode(sectionNode.SelectSingleNode("SECTIONID").InnerText, sectionNode.SelectSingleNode("NAME").InnerText, sectionNode.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", sectionNode.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode.SelectSingleNode("PATH").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                        }
                    }
                }
                // The collection is closed even when no section contributed, but it is used only
                // when assets were collected.
                assetLimitsRollUpForDigitalAssetSB.Append("</SECTIONCOLLECTION>");
               
                // If every section was denied or lacked an owner or policy, nothing has been
                // queued at all, and no batch update is added here.
                if(!string.IsNullOrEmpty(digitalAssetIDegitalAssetIDListInList.ToString()))
                {
                    // Turns the collected decrement entries, one per permitted section with its
                    // path and asset count, into batch-update XML. The DIGITALASSET entries are
                    // then added to that XML.
                    ErrorXML = SectionObj.PrepareXmlForAssetCountRollUp(assetLimitsRollUpForDigitalAssetSB.ToString(), ref assetLimitRollUpInputXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASDELETEDFAILED", this.GetType().ToString(), "MarkDigitalAssetForDelete", null, ErrorXML);
                        ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnXML;
                    }

                    countSB.Remove(0, countSB.Length);
                    countSB.AppendFormat("({0})", digitalAssetIDegitalAssetIDListInList.ToString());
                    // For assets 12 and 45 the filter value becomes (12,45), so one entry sets
                    // MARKEDASDELETED=1 on both.
                    filterValueNode.InnerText = countSB.ToString();
                    // OuterXml is taken now, before the node is changed below, so this entry keeps
                    // MARKEDASDELETED and the asset filter.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref assetLimitRollUpInputXML, markedforDeleteNode.OuterXml);

                    if (!string.IsNullOrEmpty(digitalAssetIDSB.ToString()))
                    {
                        // The same node is reused for the parents: HASCHILDS=0 is added and
                        // MARKEDASDELETED removed, so the parents are updated but not marked
                        // deleted.
                        hasChildsNode = getParentAssetsXmlDoc.CreateElement("HASCHILDS");
                        hasChildsNode.InnerText = "0";
                        markedforDeleteNode.AppendChild(hasChildsNode);
                        markedforDeleteNode.RemoveChild(markedAsDeletedNode);

                        countSB.Remove(0, countSB.Length);
                        countSB.AppendFormat("({0})", digitalAssetIDSB.ToString());
                        filterValueNode.InnerText = countSB.ToString();
                        CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref assetLimitRollUpInputXML, markedforDeleteNode.OuterXml);
                    }

                    // The roll-up and DIGITALASSET entries travel in one BATCHUPDATE, queued after
                    // all the association and section operations.
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", assetLimitRollUpInputXML);
                    QMQueueObj.AddOperation(OperObj);
                }
                
                // The serialized queue is passed by ref to Execute, which sends every queued
                // operation in this one call.
                OperationXML = QMQueueObj.Xml;
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {                    
                    // A failed execution is reported as a whole, and the method returns before any
                    // event is stamped.
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASDELETEDFAILED", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", null, ErrorXML);
                    ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnXML;
                }                

                // The event is stamped only when at least one asset came from a permitted section
                // and the queue executed without error.
                if (digitalAssetIDegitalAssetIDListInList.Length > 0)
                {
                    objEventMessages = null;
                    outputXML = null;

                    objEventMessages = new EventMessageEngine(SessionID, UserID, Language, TenantName);

                    xmlEventNode = new StringBuilder(20);
                    xmlEventNode.Append(@"<EVENT TYPE='DELETEASSETS' />");

                    xmlNodeForEvent = new StringBuilder(16);
                    xmlNodeForEvent.Append("<DIGITALASSETID>");
                    xmlNodeForEvent.Append(digitalAssetIDegitalAssetIDListInList);
                    // The event carries the same comma list, for example 12,45, inside one
                    // DIGITALASSETID element.
                    xmlNodeForEvent.Append("</DIGITALASSETID>");

                    ErrorXML = objEventMessages.StampEvent("DAM", "DELETEASSETS", xmlEventNode.ToString(), xmlNodeForEvent.ToString(),out outputXML);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, such as an unparsable ID or a missing child node, is appended to
                // the error collection.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASDELETEDFAILED", (this.GetType()).ToString(), "MarkDigitalAssetForDelete", ex);
                // ReturnXML briefly holds the exception XML so that ExceptionTracing can log it,
                // and is then replaced by the collection.
                ReturnXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, ReturnXML);
                ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnXML;
            }

            // Without an early return, the result is the collection of per-asset denial and
            // per-section lookup errors, which may hold entries even though permitted assets were
            // marked.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
    }
}
