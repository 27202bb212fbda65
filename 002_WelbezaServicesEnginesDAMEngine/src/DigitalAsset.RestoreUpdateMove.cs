/*
 * Restores digital assets from the recycle bin, updates a digital asset, and checks a target
 * section before a move, reporting problems as error collection XML. RestoreDigitalAssets works in
 * stages. It first confirms the caller is an administrator. It then searches for the sections that
 * hold the requested assets and, for each section, either records per-asset errors or queues
 * operations that detach the assets from the recycle bin and raise the section's asset count. At
 * the end it queues one batch update and sends the whole queue in a single Execute call. Instance
 * members such as QMQueueObj, OMIObj, OperObj, ErrorXML, strdict_AdditionalInfo and
 * ALEngineErrorObj are reassigned and shared between steps, so the order of steps within a method
 * matters. Move searches for the target section and checks that the caller may create in it.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text;
//using ApplicationLogging;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Specialized;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
	/// Provides methods that can be performed on an Digital Asset
	/// </summary>
	public partial class DigitalAsset : ALBaseEngine
	{
        /// <summary>
        /// Moves one or more digital assets identified by their id's from the Recycle Bin to their primary section
        /// </summary>
        /// <param name="DigitalAssetIDListXML">Xml containing a list of digitalassets in the format "DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID"</param>
        /// <returns>Error XML</returns>
        public string RestoreDigitalAssets(string DigitalAssetIDListXML)
        {
            // Passed to every AppendError call so that each recorded error names the method that
            // raised it.
            const string METHOD_NAME = "RestoreDigitalAssets";

            string strErrorCollectionXML = null;
            XmlDocument XMLDocObj_SectionCollectionOUT = null;
            string strSectionCollectionOUT                  = null;
            XmlNodeList XMLNodeList_Sections = null;
            XmlNodeList XMLNodeList_SectionDigitalAsset = null;
            XmlDocument XMLDoc_InputEntity = null;
            XmlNode XmlNode_Entity = null;
            XmlNode XmlNode_MarkedAsDeleted = null;
            StringBuilder SBXml_InputAssetIds = null;

            XmlDocument XMLDoc_InputXmlDoc = null;
            XmlNodeList XMLNodeList_DigitalAssetCollection = null;
            string strNumbertag = null;
            string strRecycleBinID                          = null;            
            StringCollection stringcol_ParentOtherThanSearch = null;
            XmlNode XmlNode_HasChilds = null;
            StringBuilder StrBuilderObj = null;
            StringBuilder SBXml_FilterList	= null;
            XmlNode XmlNode_Section = null;
            XmlNode XmlNode_SectionID = null;
            XmlNode XmlNode_AssetCountInSection = null;
            StringBuilder SBXml_AssetCount = null;
            StringBuilder SBXml_AssetCollection = null;
            StringBuilder SBXml_DigitalAssetIds = null;
            StringBuilder SBXml_Filters = null;
            XmlNode XmlNode_Exp = null;
            XmlNode XmlNode_FilterList = null;
            XmlNode XmlNode_Filter = null;
            XmlNode XmlNode_ExpVal = null;

            string strAssetIDList = null;
            string strAssetIDOperator = null;
            string strUpdateXml = null;
            short ShortMarkedAsDeleted_Section = 0;
            bool UserIsAdmin = false;
            string strMoveToRecycleBinFailed                 = null;

            try
            {
                // A fresh queue for this call; every DISASSOCIATEINSTANCEEX, UPDATE and
                // BATCHUPDATE operation built below is added here and runs only when the queue is
                // executed at the end.
                QMQueueObj = new OperationQueue(true);

                // Holds parent asset IDs reported by GetParentOnlyIfHasChildSetToFalse for
                // restored child assets. It is filled across all sections and never cleared during
                // the loop.
                stringcol_ParentOtherThanSearch = new StringCollection();
                
                // Reused buffer for the per-asset error message text; it is emptied with Remove(0,
                // Length) before each message is built.
                StrBuilderObj = new StringBuilder();
                // Shared dictionary of named values attached to each appended error; it is cleared
                // before each use because StringDictionary.Add throws on a duplicate key.
                strdict_AdditionalInfo = new StringDictionary();

                // Receives the search request XML sent to GetHierarchialData.
                SBXml_FilterList = new StringBuilder(1000);
                
                OMIObj = new Framework.OMInterface(UserID, Language, TenantName);

                // Reused for several short strings: the per-section count expression and later the
                // parenthesised ID lists for the batch filters.
                SBXml_AssetCount = new StringBuilder(100);
                // Collects one INCREMENT entry per restorable section, wrapped in
                // SECTIONCOLLECTION, as input for the asset count roll-up.
                SBXml_AssetCollection = new StringBuilder(1000);
                // Comma-joined IDs of every asset that will be restored; if it is still empty
                // after the loop, no batch update is queued.
                SBXml_DigitalAssetIds = new StringBuilder(1000);
                // Comma-joined parent asset IDs whose HASCHILDS flag is set in the second batch
                // entity.
                SBXml_Filters = new StringBuilder(1000);

                OMIObj = new OMInterface(UserID, Language, TenantName);


                /// Check whether user is an Admin/Administrator Group
                if ((ErrorXML = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref UserIsAdmin)) != null)
                {
                    // The helper returns non-null error XML only when the check itself fails. That
                    // XML is nested as the inner error, and the method stops before reading the
                    // input.
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTOREDIGITALASSETS_CHECK_WHETHER_USER_IS_ADMIN_FAILED", GetType().ToString(), METHOD_NAME, null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // Non-administrators are rejected outright, so nothing is searched or queued for
                // them.
                if (!UserIsAdmin)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTOREDIGITALASSETS_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", GetType().ToString(), METHOD_NAME, null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }


                // Malformed input makes LoadXml throw; the catch block at the end turns that into
                // a MARKASAVAILABLEFAILED error.
                XMLDoc_InputXmlDoc = new XmlDocument();
                XMLDoc_InputXmlDoc.LoadXml(DigitalAssetIDListXML);
                XMLNodeList_DigitalAssetCollection = XMLDoc_InputXmlDoc.SelectNodes(
                                    "DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                SBXml_InputAssetIds = new StringBuilder();
                // Builds an SQL-style list such as "(12,40)". strNumbertag is null on the first
                // pass, so no leading comma is written, and it becomes "," afterwards. Input with
                // no valid IDs yields "()".
                SBXml_InputAssetIds.Append("(");
                foreach (XmlNode XmlNode_CurrentDigitalAsset in XMLNodeList_DigitalAssetCollection)
                {
                    ulong ulongDigitalAssetID;
                    // IDs that are not unsigned integers are skipped without an error. Parsing
                    // also normalises the text, so "abc" is dropped and "007" is written as 7.
                    if (!ulong.TryParse(XmlNode_CurrentDigitalAsset.InnerText, out ulongDigitalAssetID))
                        continue;
                    SBXml_InputAssetIds.AppendFormat("{0}{1}", strNumbertag, ulongDigitalAssetID);
                    strNumbertag = ",";
                }
                SBXml_InputAssetIds.Append(")");


                // GetAttribute returns an empty string when RECYCLEBINID is absent; the lookup
                // further down fills the value in that case.
                strRecycleBinID = XMLDoc_InputXmlDoc.DocumentElement.GetAttribute("RECYCLEBINID");
                // Stays empty for administrators. Otherwise it holds the security policy and owner
                // relationships that the per-section access check reads from the search result.
                string strSecurityPolicy_Filter = "";// Only those sections are shown to which the user has rights
                if (!IsUserAdmin)
                    strSecurityPolicy_Filter = @"<RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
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
                                                    <RELATIONSHIP NAME='SECTION_OWNER'>
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>USERID</FIELDNAME>
			                                                    <ALIAS>USERID</ALIAS>
		                                                    </EXPRESSION>		                                                    
	                                                    </SELECTLIST>
                                                    </RELATIONSHIP>";

                // Requests every section related to any of the input assets. Filter 1 selects the
                // sections, and filter 2 inside SECTION_DIGITALASSET limits the returned asset
                // rows to the input IDs. Each asset row carries ID, NAME and ISCHILD, and each
                // section carries SECTIONID, NAME, PATH and MARKEDASDELETED. Placeholder {4} is
                // used twice for the same ID list, and {5} inserts the optional security
                // relationships.
                SBXml_FilterList.AppendFormat(@"<SEARCH>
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
		                                                </FILTERLIST>	
                                                        <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                <ALIAS>DIGITALASSETID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>ISCHILD</FIELDNAME>
					                                                <ALIAS>ISCHILD</ALIAS>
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
		                                                    </FILTERLIST>
		                                                </RELATIONSHIP>	
                                                        {5}	                                                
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
                                                            <EXPRESSION>
				                                                <FIELDNAME>MARKEDASDELETED</FIELDNAME>
				                                                <ALIAS>MARKEDASDELETED</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>", TenantName, Language,
                                                UserID.ToString(), SessionID.ToString(), SBXml_InputAssetIds.ToString(), strSecurityPolicy_Filter);



                // The result is written into strSectionCollectionOUT as a SECTIONCOLLECTION
                // document.
                ErrorXML = OMIObj.GetHierarchialData(SBXml_FilterList.ToString(), ref strSectionCollectionOUT);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", GetType().ToString(),
                                                METHOD_NAME, null, ErrorXML);
                    strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }

                // Falls back to the configured recycle bin when the input did not name one. A
                // lookup failure returns the helper's error XML as it is, without adding it to
                // ALEngineErrorObj.
                if (string.IsNullOrEmpty(strRecycleBinID))
                {
                    ErrorXML = CommonFunctionsObj.GetRecycleBinID(ref strRecycleBinID);
                    if (!string.IsNullOrEmpty(ErrorXML))
                        return ErrorXML;
                }

                // The result is parsed only after both the search and the recycle bin lookup have
                // succeeded.
                XMLDocObj_SectionCollectionOUT = new XmlDocument();
                XMLDoc_InputEntity = new XmlDocument();
                XMLDocObj_SectionCollectionOUT.LoadXml(strSectionCollectionOUT);
                XMLNodeList_Sections = XMLDocObj_SectionCollectionOUT.SelectNodes("SECTIONCOLLECTION/SECTION");

                // Template for the batch update of assets. It filters DIGITALASSETID IN (list) and
                // sets MARKEDASDELETED to 0, with partial batch updates forbidden and
                // authorization required.
                XmlNode_Entity = XMLDoc_InputEntity.CreateElement("DIGITALASSET");
                ((XmlElement)XmlNode_Entity).SetAttribute("ForbidPartialBatchUpdate", "true");
                ((XmlElement)XmlNode_Entity).SetAttribute("AuthorizationRequired", "TRUE");

                XmlNode_FilterList = XMLDoc_InputEntity.CreateElement("FILTERLIST");
                XmlNode_Filter = XMLDoc_InputEntity.CreateElement("FILTER");
                XmlNode_FilterList.AppendChild(XmlNode_Filter);

                XmlNode_Exp = XMLDoc_InputEntity.CreateElement("EXPRESSION");
                XmlNode_Exp.InnerText = "DIGITALASSETID";
                XmlNode_Filter.AppendChild(XmlNode_Exp);
                XmlNode_Exp = XMLDoc_InputEntity.CreateElement("OPERATOR");
                XmlNode_Exp.InnerText = "IN";
                XmlNode_Filter.AppendChild(XmlNode_Exp);
                XmlNode_Exp = XMLDoc_InputEntity.CreateElement("ISCASESENSITIVE");
                XmlNode_Exp.InnerText = "NO";
                XmlNode_Filter.AppendChild(XmlNode_Exp);

                // The IN value is left empty here and filled once the loop has gathered every
                // restorable ID.
                XmlNode_ExpVal = XMLDoc_InputEntity.CreateElement("EXPRESSIONVALUE");
                XmlNode_Filter.AppendChild(XmlNode_ExpVal);

                // Setting this to 0 is what marks the restored assets as no longer deleted; the
                // node is removed later when the same template is reused for parent assets.
                XmlNode_MarkedAsDeleted = XMLDoc_InputEntity.CreateElement("MARKEDASDELETED");
                XmlNode_MarkedAsDeleted.InnerText = "0";

                XmlNode_Entity.AppendChild(XmlNode_FilterList);
                XmlNode_Entity.AppendChild(XmlNode_MarkedAsDeleted);
                
                // One reusable SECTION update node. Its SECTIONID and ASSETCOUNTINSECTION text is
                // overwritten for each section, and it is serialised with OuterXml before the next
                // overwrite, so each queued UPDATE keeps its own values.
                XmlNode_Section = XMLDocObj_SectionCollectionOUT.CreateElement("SECTION");
                ((XmlElement)XmlNode_Section).SetAttribute("MODIFIED", "TRUE");
                XmlNode_SectionID = XMLDocObj_SectionCollectionOUT.CreateElement("SECTIONID");
                XmlNode_AssetCountInSection = XMLDocObj_SectionCollectionOUT.CreateElement("ASSETCOUNTINSECTION");
                
                XmlNode_Section.AppendChild(XmlNode_SectionID);
                XmlNode_Section.AppendChild(XmlNode_AssetCountInSection);
                // Separators for the two comma-joined ID lists; each starts empty and becomes ","
                // after its first item.
                strAssetIDList = "";
                strAssetIDOperator = "";
                // The roll-up input is opened before the loop and closed after it, so it is well
                // formed even when no section qualifies.
                SBXml_AssetCollection.Append("<SECTIONCOLLECTION>");
                foreach (XmlNode XmlNode_CurrentSection in XMLNodeList_Sections)
                {
                    // The TryParse result is ignored; text that fails to parse leaves 0, and the
                    // section is then treated as not deleted.
                    Int16.TryParse(XmlNode_CurrentSection.SelectSingleNode("MARKEDASDELETED").InnerText,
                    out ShortMarkedAsDeleted_Section);
                    // A section that is itself marked as deleted blocks restoring. Each of its
                    // assets gets one error, and nothing is queued for it.
                    if (ShortMarkedAsDeleted_Section > 0)
                    {
                        XMLNodeList_SectionDigitalAsset = XmlNode_CurrentSection.SelectNodes(
                                                "SECTION_DIGITALASSET/DIGITALASSET");
                        foreach (XmlNode XmlNode_CurrentDigitalAsset in XMLNodeList_SectionDigitalAsset)
                        {
                            // Clears the shared message buffer so that this asset's message does
                            // not follow the previous one.
                            StrBuilderObj.Remove(0, StrBuilderObj.Length);
                            StrBuilderObj.AppendFormat("Unable to restore DigitalAsset: {0}.Section: {1} is marked as deleted.",
                                        XmlNode_CurrentDigitalAsset.SelectSingleNode("NAME").InnerText,
                                        XmlNode_CurrentSection.SelectSingleNode("PATH").InnerText);

                            // This call sets CommonFunctionsObj.ExtraInformationNode, which the
                            // AppendError call below reads, so it must run first.
                            CommonFunctionsObj.FormExtraInformationNode(XmlNode_CurrentDigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText,
                                                                        XmlNode_CurrentDigitalAsset.SelectSingleNode("NAME").InnerText,
                                                                        StrBuilderObj.ToString());


                            // Cleared first because Add on an existing key would throw.
                            strdict_AdditionalInfo.Clear();                            
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", XmlNode_CurrentDigitalAsset.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", XmlNode_CurrentSection.SelectSingleNode("PATH").InnerText);
                            ALEngineErrorObj.AppendError(
                                "DAMENGINE_DIGITALASSET_RESTORE_SECTIONMARKEDASDELETED", GetType().ToString(),
                                 METHOD_NAME, CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        }                        
                    }
                    else
                    {
                        // Non-administrators need modify rights on each section. The checks run in
                        // this order: owner missing gives SECTIONOWNERNOTFOUND, then a missing
                        // policy gives SECURITYPOLICYNOTFOUND, then a denied DW_MODIFY_PERMISSION
                        // gives MODIFICATION_ACCESSDENIED.
                        if (!IsUserAdmin)
                        {
                            // Reset for every section; an empty value after the checks means
                            // access was granted.
                            strMoveToRecycleBinFailed = "";
                            XmlNode XmlNode_SecurityPolicy = XmlNode_CurrentSection.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                            XmlNode XmlNode_Owner = XmlNode_CurrentSection.SelectSingleNode("SECTION_OWNER/USER/USERID");
                            if (XmlNode_Owner != null)
                            {
                                if (XmlNode_SecurityPolicy != null)
                                {
                                    // POLICYDETAILS is passed as inner XML together with the
                                    // owner's user ID, so the owner can be considered by the
                                    // access decision.
                                    if (!SectionObj.IsAccessAllowed(XmlNode_Owner.InnerText, XmlNode_SecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                                        strMoveToRecycleBinFailed = "DAMENGINE_SECTION_MODIFICATION_ACCESSDENIED";
                                }
                                else
                                    strMoveToRecycleBinFailed = "DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND";
                            }
                            else
                                strMoveToRecycleBinFailed = "DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND";

                            // A denied section produces one error per asset it holds, and continue
                            // skips all queuing for that section.
                            if (!string.IsNullOrEmpty(strMoveToRecycleBinFailed))
                            {
                                XMLNodeList_SectionDigitalAsset = XmlNode_CurrentSection.SelectNodes("SECTION_DIGITALASSET/DIGITALASSET");
                                foreach (XmlNode XmlNode_CurrentDigitalAsset in XMLNodeList_SectionDigitalAsset)
                                {
                                    StrBuilderObj.Remove(0, StrBuilderObj.Length);
                                    StrBuilderObj.AppendFormat("Unable to restore DigitalAsset: {0}.Access Denied while updating Section: {1}.", 
                                        XmlNode_CurrentDigitalAsset.SelectSingleNode("NAME").InnerText,
                                        XmlNode_CurrentSection.SelectSingleNode("PATH").InnerText);

                                    CommonFunctionsObj.FormExtraInformationNode(XmlNode_CurrentDigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText,
                                                                                XmlNode_CurrentDigitalAsset.SelectSingleNode("NAME").InnerText,
                                                                                StrBuilderObj.ToString());


                                    strdict_AdditionalInfo.Clear();                                    
                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", XmlNode_CurrentDigitalAsset.SelectSingleNode("NAME").InnerText);                                    
                                    strdict_AdditionalInfo.Add("SECTIONPATH", XmlNode_CurrentSection.SelectSingleNode("PATH").InnerText);
                                    ALEngineErrorObj.AppendError(
                                       strMoveToRecycleBinFailed, GetType().ToString(),
                                         METHOD_NAME, CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                }
                                continue;
                            }
                        }
                        // Reached for sections that are not deleted and, for non-administrators,
                        // that passed the access check.
                        XMLNodeList_SectionDigitalAsset = XmlNode_CurrentSection.SelectNodes(
                                                    "SECTION_DIGITALASSET/DIGITALASSET");                        
                        foreach (XmlNode XmlNode_CurrentDigitalAsset in XMLNodeList_SectionDigitalAsset)
                        {
                            // Appends to the list shared across all sections; with assets 12 and
                            // 40 in one section and 55 in another, it becomes "12,40,55".
                            SBXml_DigitalAssetIds.AppendFormat("{0}{1}", strAssetIDList,
                            XmlNode_CurrentDigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText);
                            strAssetIDList = ",";

                            // Queues removal of the asset's RECYCLEBIN_DIGITALASSET link to the
                            // recycle bin container; it does not run until the queue is executed.
                            OperObj = new Operation("RELATION", "DISASSOCIATEINSTANCEEX");
                            OperObj.AddParameter("CONTAINERID", strRecycleBinID); // Target Section ID
                            OperObj.AddParameter("CONTAINSID", XmlNode_CurrentDigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText); // Source DigitalAsset ID
                            OperObj.AddParameter("RELATIONSHIPNAME", "RECYCLEBIN_DIGITALASSET");
                            QMQueueObj.AddOperation(OperObj);

                            // If the related asset is a child, then the parent asset count has to be updated, irrespective of whether the parent matches the filter or not                                           
                            if (XmlNode_CurrentDigitalAsset.SelectSingleNode("ISCHILD[text()=1]") != null)
                                GetParentOnlyIfHasChildSetToFalse(XmlNode_CurrentDigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText, ref stringcol_ParentOtherThanSearch);
                        }

                        // Because the parent collection is not cleared between sections, this pass
                        // appends every parent gathered so far, not only those from this section.
                        if (stringcol_ParentOtherThanSearch.Count > 0)
                        {
                            foreach (string strParentID in stringcol_ParentOtherThanSearch)
                            {
                                SBXml_Filters.AppendFormat("{0}{1}", strAssetIDOperator, strParentID);
                                strAssetIDOperator = ",";
                            }
                        }


                        // The value is written as the field name plus this section's restored
                        // count; for 3 assets it is "ASSETCOUNTINSECTION+3".
                        SBXml_AssetCount.Remove(0, SBXml_AssetCount.Length);
                        SBXml_AssetCount.AppendFormat("ASSETCOUNTINSECTION+{0}", XMLNodeList_SectionDigitalAsset.Count);

                        // The shared node is overwritten here and serialised on the next lines
                        // before another section can change it.
                        XmlNode_SectionID.InnerText = XmlNode_CurrentSection.SelectSingleNode("SECTIONID").InnerText;
                        XmlNode_AssetCountInSection.InnerText = SBXml_AssetCount.ToString();


                        // Queues the section count update, flagged MODIFIED=TRUE, after this
                        // section's disassociate operations.
                        OperObj = new Operation("ENTITY", "UPDATE");
                        OperObj.AddParameter("INPUTXML", XmlNode_Section.OuterXml);
                        QMQueueObj.AddOperation(OperObj);

                        // Adds an INCREMENT entry keyed by the cleaned section path, with the same
                        // count, for the roll-up built after the loop.
                        SBXml_AssetCollection.AppendFormat(@"<SECTION>                                                            
                                                    <PATH>{0}</PATH>
                                                    <VALUE>{1}</VALUE>
                                                    <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>
                                                </SECTION>",
                                    Welbeza.ALCommon.TrimAndReplaceSpecialChars(XmlNode_CurrentSection.SelectSingleNode("PATH").InnerText),
                                                        XMLNodeList_SectionDigitalAsset.Count);
                    }
                }
                // Closes the roll-up input that was opened before the loop.
                SBXml_AssetCollection.Append("</SECTIONCOLLECTION>");

                // Skipped when no asset was restorable. In that case the queue holds only section
                // operations, or nothing at all, and is still executed.
                if (!string.IsNullOrEmpty(SBXml_DigitalAssetIds.ToString()))
                {
                    // Builds the batch update input from the per-path increments into
                    // strUpdateXml; the asset entities are added to that same string below.
                    ErrorXML = SectionObj.PrepareXmlForAssetCountRollUp(SBXml_AssetCollection.ToString(), ref strUpdateXml);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASAVAILABLEFAILED", GetType().ToString(),
                                                   METHOD_NAME, null, ErrorXML);
                        strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorCollectionXML;
                    }

                    SBXml_AssetCount.Remove(0, SBXml_AssetCount.Length);
                    // Produces the IN value, for example "(12,40,55)", from the restored IDs.
                    SBXml_AssetCount.AppendFormat("({0})", SBXml_DigitalAssetIds.ToString());

                    XmlNode_ExpVal.InnerText = SBXml_AssetCount.ToString();
                    // Serialises the template at this point, so the MARKEDASDELETED=0 update for
                    // the restored assets is fixed before the template changes below.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref strUpdateXml, XmlNode_Entity.OuterXml);

                    // When any parent IDs were collected, the same template is reused for them. It
                    // gains HASCHILDS=1, loses MARKEDASDELETED, and takes the parent IDs as its
                    // filter, so parents are not undeleted.
                    if (!string.IsNullOrEmpty(SBXml_Filters.ToString()))
                    {                        
                        XmlNode_HasChilds = XMLDoc_InputEntity.CreateElement("HASCHILDS");                        
                        XmlNode_HasChilds.InnerText = "1";
                        XmlNode_Entity.AppendChild(XmlNode_HasChilds);
                        XmlNode_Entity.RemoveChild(XmlNode_MarkedAsDeleted);
                        SBXml_AssetCount.Remove(0, SBXml_AssetCount.Length);
                        SBXml_AssetCount.AppendFormat("({0})", SBXml_Filters.ToString());
                        XmlNode_ExpVal.InnerText = SBXml_AssetCount.ToString();

                        CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref strUpdateXml, XmlNode_Entity.OuterXml);  
                    }

                    // The batch update is queued last, after every disassociate and section update
                    // operation.
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", strUpdateXml);
                    QMQueueObj.AddOperation(OperObj);
                    
                }
                // Sends every queued operation in a single Execute call; an error here is wrapped
                // as MARKASAVAILABLEFAILED.
                OperationXML = QMQueueObj.Xml;
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASAVAILABLEFAILED", GetType().ToString(),
                                                METHOD_NAME, null, ErrorXML);
                    strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }
            }
            catch (Exception e)
            {
                // The exception XML is only logged; the value returned is the error collection,
                // which also keeps any per-asset errors added earlier.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASAVAILABLEFAILED", GetType().ToString(),
                                                METHOD_NAME, null, ErrorXML);
                strErrorCollectionXML = ALEngineError.PrepareExceptionXML(e);
                Diagnostic.ExceptionTracing.LogError(TenantName, strErrorCollectionXML);
                strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorCollectionXML;
            }
            // May return per-asset errors even when Execute succeeded, because skipped sections
            // are reported while other sections are still restored.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Updates a digital asset for the input data.
        /// </summary>
        /// <param name="DigitalAssetXML">DigitalAsset XML</param>
        /// <returns>Error Collection XML</returns>        
        public string UpdateDigitalAsset(string DigitalAssetXML)
        {
            // Null until the overload sets it; the overload's result is returned unchanged when no
            // exception occurs.
            string strErrorCollectionXML = null;
            try
            {
                // Delegates to the overload with DW_EDITSI_PERMISSION as the permission the update
                // requires.
                strErrorCollectionXML = UpdateDigitalAsset(DigitalAssetXML, "DW_EDITSI_PERMISSION");
            }
            catch (Exception e)
            {
                // Only exceptions thrown out of the overload reach here; errors the overload
                // returns as XML pass through untouched.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED",
                GetType().ToString(), "UpdateDigitalAsset", e, null);
                strErrorCollectionXML = ALEngineError.PrepareExceptionXML(e);
                Diagnostic.ExceptionTracing.LogError(TenantName, strErrorCollectionXML);
                strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorCollectionXML;
            }
            return strErrorCollectionXML;
        }

        /// <summary>
        /// Searches for the target section and requires DW_CREATE_PERMISSION on it, collecting
        /// errors in a local ALEngineError rather than the shared ALEngineErrorObj.
        /// </summary>
        public string Move(ulong TargetSectionID, string DigitalAssetIDListXML)
        {            
            string strErrorCollectionXML = null;
            string strSecCheckXml = null;
            string Vaultid = null;
            string SectionPath = null;                        
            XmlDocument SecCheckXml = null;
            XmlNode SecCheckSecurityPolicy = null;
            XmlNode SecCheckOwner = null;
            ALEngineError engineErrorObj = null;

            try
            {
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // Errors from this method go into this new collection, so errors already in
                // ALEngineErrorObj are not included in what Move returns.
                engineErrorObj = new ALEngineError();

                //Combined Checking
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                // Sorting by SECTIONID with a single result, combined with the SECTIONID equality
                // filter, returns at most the one target section.
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "EQUALTO", TargetSectionID.ToString(), false, "SECTION");
                SearchObj.AddFields("PATH", "SECTION");
                // Requests the whole security policy entity, which supplies the POLICYDETAILS read
                // by the access check.
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY"); 
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");                

                strSecCheckXml = null;
                // Only a non-null ErrorXML is treated as a search failure.
                ErrorXML = SearchObj.DoSearch(ref strSecCheckXml);

                if (ErrorXML != null)
                {
                    engineErrorObj.AppendError("DAMENGINE_DIGITALASSET_TARGETSECTIONREADFAILED", GetType().ToString(), "Move", null, ErrorXML);
                    strErrorCollectionXML = engineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }
                
                // When no section matches, SelectSingleNode returns null and reading InnerText
                // throws, which the catch reports as DIGITALASSETMOVEFAILED.
                SecCheckXml = new XmlDocument();
                SecCheckXml.LoadXml(strSecCheckXml);
                SectionPath = SecCheckXml.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText;
                Vaultid = SecCheckXml.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_VAULT/VAULT/VAULTID").InnerText;
                SecCheckSecurityPolicy = SecCheckXml.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                SecCheckOwner = SecCheckXml.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                // The checks run in this order: a missing owner gives TARGETSECTIONOWNERNOTFOUND,
                // then a missing policy gives TARGETSECTIONSECURITYPOLICYNOTFOUND, then a denied
                // create permission gives ACCESSDENIED.
                if (SecCheckOwner != null)
                {
                    if (SecCheckSecurityPolicy != null)
                    {
                        // Create permission is checked because the assets would be placed into
                        // this section.
                        if (!SectionObj.IsAccessAllowed(SecCheckOwner.InnerText, SecCheckSecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                        {
                            engineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", GetType().ToString(), "Move", null, null);
                            strErrorCollectionXML = engineErrorObj.ErrorCollectionXML;
                            return strErrorCollectionXML;
                        }
                    }
                    else
                    {
                        engineErrorObj.AppendError("DAMENGINE_DIGITALASSET_TARGETSECTIONSECURITYPOLICYNOTFOUND", GetType().ToString(), "Move", null, null);
                        strErrorCollectionXML = engineErrorObj.ErrorCollectionXML;
                        return strErrorCollectionXML;
                    }
                }
                else
                {
                    engineErrorObj.AppendError("DAMENGINE_DIGITALASSET_TARGETSECTIONOWNERNOTFOUND", GetType().ToString(), "Move", null, null);
                    strErrorCollectionXML = engineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }

                if (ErrorXML != null)
                {
                    engineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", GetType().ToString(), "Move", null, ErrorXML);
                    strErrorCollectionXML = engineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }
            }
            catch (Exception e)
            {
                // The exception is recorded in the local collection, and its prepared XML is
                // logged to the tenant's error trace before the collection is returned.
                engineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", GetType().ToString(), "Move", e, null);
                strErrorCollectionXML = ALEngineError.PrepareExceptionXML(e);
                Diagnostic.ExceptionTracing.LogError(base.TenantName, strErrorCollectionXML);
                strErrorCollectionXML = engineErrorObj.ErrorCollectionXML;
                return strErrorCollectionXML;
            }

            // Returns the local collection, which contains no errors when every check passed.
            return engineErrorObj.ErrorCollectionXML;
        }
	}
}
