/*
 * Deletes one section entity and, when the caller is not an administrator, first checks delete
 * permission on that section and on every section whose path lies beneath it. The section's PATH
 * and SECTIONID are read from the incoming node. A hierarchical search then returns each matching
 * section with its owner and security policy. Each policy is checked with IsAccessAllowed against
 * DW_DELETE_PERMISSION, and the two StringCollections cache policy IDs so repeated policies can
 * skip that check. The delete itself is queued as a single ENTITY DELETE operation and run through
 * OMInterface. The class fields QMQueueObj, OMIObj, OperObj, strdict_AdditionalInfo,
 * CommonFunctionsObj and ALEngineErrorObj carry state between these steps, and every failure
 * returns ALEngineErrorObj's error collection XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
//using Welbeza.DIRInterface;
//using Welbeza.ALAdminTool.Export;
using System.Xml.Serialization;
//using Welbeza.ALAdminTool.Import;
using System.Collections.Specialized;
using System.Xml.Linq;
using Welbeza.Diagnostic;
namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
              /// <summary>
              /// Returns null when the section was deleted, otherwise the error collection XML.
              /// SectionNode must contain PATH and SECTIONID children. If either is missing,
              /// InnerText throws a NullReferenceException, and the catch block turns it into a
              /// SECTIONDELETEFAILED error.
              /// </summary>
              private string CheckAccessControlAndDeleteSection(XmlNode SectionNode)
        {
            string strResult = null;
            string strRequest = null;
            string strResponse = null;
            string strPath = null;
            string strSectionID = null;
            string strSearchResult = null;
            XmlDocument xmldocSearchResult = null;
            XmlDocument xmldocPolicyDetails = null;
            XmlNodeList xmlnodelstSection = null;
            XmlNode xmlnodeSecurityPolicyTemp = null;
            XmlNode xmlnodeSectionOwnerTemp = null;
            StringBuilder strbldrPathTemp = null;
            StringCollection strcolViewCreateDeletePolicies = null;
            StringCollection strcolCreateDeletePolicies = null;
            bool bIsAccessAllowed = false;
            string strPolicyTemp = null;
            StringBuilder strbldrTemp = null;
            StringBuilder strbldrSearchRequest = null;
            try
            {
                // A new queue is built on each call so that the request sent at the end holds only
                // this section's delete operation.
                QMQueueObj = new OperationQueue(false);
                strbldrPathTemp = new StringBuilder();
                strcolViewCreateDeletePolicies = new StringCollection();
                strcolCreateDeletePolicies = new StringCollection();
                strbldrTemp = new StringBuilder();
                // strdict_AdditionalInfo is a class field shared with other methods, so it is
                // replaced here before any error details are added to it.
                strdict_AdditionalInfo = new StringDictionary();
                strbldrSearchRequest = new StringBuilder();
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // get Section path from xmldoc SectionNode
                strPath = SectionNode.SelectSingleNode("PATH").InnerText;
                // The trailing backslash keeps the STARTSWITH filter from matching siblings that
                // share a name prefix. For example, "Root\A" becomes "Root\A\", which matches
                // "Root\A\B" but not "Root\AB". The separate EQUALTO filter below uses the bare
                // path for the section itself.
                strbldrPathTemp.AppendFormat("{0}\\", strPath);
                // get Section ID from xmldoc SectionNode
                strSectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                //Code for sections access control
                if (IsUserAdministrator == false)
                {
                    // Both path values go through TrimAndReplaceSpecialChars before they are
                    // placed in the XML text. The SECTION_OWNER and SECTION_SECURITYPOLICY
                    // relationships make the result carry each section's owner USERID and its
                    // SECURITYPOLICYID and POLICYDETAILS, which the loop below reads.
                    strbldrSearchRequest.AppendFormat(@"<SEARCH>
	                                                    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                    <TARGETENTITY>
		                                                    <FILTERLIST>
			                                                    <FILTER>
				                                                    <FILTERID>1</FILTERID>
				                                                    <EXPRESSION>PATH</EXPRESSION>
				                                                    <OPERATOR>STARTSWITH</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
				                                                    <FILTER>
				                                                    <FILTERID>2</FILTERID>
				                                                    <EXPRESSION>PATH</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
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
                                                    </SEARCH>", this.TenantName, this.Language, this.UserID.ToString(), this.SessionID.ToString(), Welbeza.ALCommon.TrimAndReplaceSpecialChars(strbldrPathTemp.ToString()), Welbeza.ALCommon.TrimAndReplaceSpecialChars(strPath));

                    // The search result arrives through the ref argument. A non-null return value
                    // is treated as an error description and passed straight into the
                    // SECTIONREADFAILED error.
                    strResponse = OMIObj.GetHierarchialData(strbldrSearchRequest.ToString(), ref strSearchResult);

                    if (null != strResponse)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(),
                            "CheckAccessControlAndDeleteSection", null, strResponse);
                        strResult = ALEngineErrorObj.ErrorCollectionXML;
                        return strResult;
                    }

                    xmldocSearchResult = new XmlDocument();
                    xmldocPolicyDetails = new XmlDocument();
                    // If the search returns no SECTION elements, the loop does nothing, no
                    // permission check takes place, and the delete below goes ahead.
                    xmldocSearchResult.LoadXml(strSearchResult);
                    xmlnodelstSection = xmldocSearchResult.SelectNodes("SECTIONCOLLECTION/SECTION");
                    foreach (XmlNode xmlnodeitem in xmlnodelstSection)
                    {
                        // Either lookup can return null. A missing owner aborts the whole delete,
                        // while a section with no security policy is passed over without any
                        // permission check.
                        xmlnodeSecurityPolicyTemp = xmlnodeitem.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                        xmlnodeSectionOwnerTemp = xmlnodeitem.SelectSingleNode("SECTION_OWNER/USER/USERID");

                        if (null != xmlnodeSectionOwnerTemp)
                        {
                            if (null != xmlnodeSecurityPolicyTemp)
                            {
                                strPolicyTemp = xmlnodeSecurityPolicyTemp.SelectSingleNode("SECURITYPOLICYID").InnerText;

                                // A policy ID already in strcolCreateDeletePolicies is skipped in
                                // both branches below, so that policy is evaluated only once per
                                // call.
                                if (false == strcolCreateDeletePolicies.Contains(strPolicyTemp))
                                {
                                    // The owner is matched by comparing the USERID text with
                                    // UserID.ToString(), so the two string forms must be identical
                                    // for the owner branch to be taken.
                                    if (xmlnodeSectionOwnerTemp.InnerText == this.UserID.ToString())
                                    {
                                        // Only in the owner branch is a policy already in
                                        // strcolViewCreateDeletePolicies also skipped. In the
                                        // non-owner branch such a policy is evaluated again.
                                        if (false == strcolViewCreateDeletePolicies.Contains(strPolicyTemp))
                                        {
                                            xmldocPolicyDetails.LoadXml(xmlnodeSecurityPolicyTemp.SelectSingleNode("POLICYDETAILS").OuterXml);
                                            // A false return means delete is denied, and the whole
                                            // operation stops at the first denied section. When
                                            // access is allowed, the by-ref flag decides which
                                            // cache collection receives the policy ID.
                                            if (false == IsAccessAllowed(xmlnodeSectionOwnerTemp.InnerText,
                                                xmlnodeSecurityPolicyTemp.SelectSingleNode("POLICYDETAILS").InnerXml,
                                                "DW_DELETE_PERMISSION", ref bIsAccessAllowed))
                                            {
                                                // The builder is reused across iterations, so it is
                                                // emptied before the denial message is formatted.
                                                strbldrTemp.Remove(0, strbldrTemp.Length);
                                                strbldrTemp.AppendFormat("User does not have delete access on Section : {0} Path : {1}",
                                                    xmlnodeitem.SelectSingleNode("NAME").InnerText,
                                                    SectionNode.SelectSingleNode("PATH").InnerText
                                                    );
                                                // This sets CommonFunctionsObj.ExtraInformationNode,
                                                // which AppendError below reads. It must therefore
                                                // run before the error is appended.
                                                CommonFunctionsObj.FormExtraInformationNode(xmlnodeitem.SelectSingleNode("SECTIONID").InnerText,
                                                    xmlnodeitem.SelectSingleNode("NAME").InnerText,
                                                    strbldrTemp.ToString());

                                                // Cleared because the dictionary is a field and may
                                                // still hold entries from an earlier error.
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("SECTIONNAME", xmlnodeitem.SelectSingleNode("NAME").InnerText);
                                                strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(),
                                                   "CheckAccessControlAndDeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                                strResult = ALEngineErrorObj.ErrorCollectionXML;
                                                // The method returns before anything is queued, so a
                                                // single denied section leaves the whole subtree
                                                // undeleted.
                                                return strResult;
                                            }
                                            //retrieve the returned security policy from IsAccessAllowed into a collection for view create policies 
                                            if (true == bIsAccessAllowed)
                                            {
                                                // A true flag puts the policy ID in
                                                // strcolViewCreateDeletePolicies. That collection
                                                // skips later checks only for sections the current
                                                // user owns.
                                                if (false == strcolViewCreateDeletePolicies.Contains(strPolicyTemp))
                                                    strcolViewCreateDeletePolicies.Add(strPolicyTemp);
                                            }
                                            else
                                            {
                                                // A false flag puts the policy ID in
                                                // strcolCreateDeletePolicies. That collection makes
                                                // every later section with this policy skip the
                                                // check, whoever owns it.
                                                if (false == strcolCreateDeletePolicies.Contains(strPolicyTemp))
                                                    strcolCreateDeletePolicies.Add(strPolicyTemp);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Non-owner branch: this check runs even when the policy
                                        // is already in strcolViewCreateDeletePolicies. It is
                                        // skipped only by the create-delete cache tested above.
                                        xmldocPolicyDetails.LoadXml(xmlnodeSecurityPolicyTemp.SelectSingleNode("POLICYDETAILS").OuterXml);
                                        if (false == IsAccessAllowed(xmlnodeSectionOwnerTemp.InnerText,
                                            xmlnodeSecurityPolicyTemp.SelectSingleNode("POLICYDETAILS").InnerXml,
                                            "DW_DELETE_PERMISSION", ref bIsAccessAllowed))
                                        {
                                            // Same denial handling as in the owner branch: reset
                                            // the message, build the extra-information node, fill
                                            // the dictionary, then return the error collection.
                                            strbldrTemp.Remove(0, strbldrTemp.Length);
                                            strbldrTemp.AppendFormat("User does not have delete access on Section : {0} Path : {1}",
                                                xmlnodeitem.SelectSingleNode("NAME").InnerText,
                                                SectionNode.SelectSingleNode("PATH").InnerText
                                                );
                                            CommonFunctionsObj.FormExtraInformationNode(xmlnodeitem.SelectSingleNode("SECTIONID").InnerText,
                                                xmlnodeitem.SelectSingleNode("NAME").InnerText,
                                                strbldrTemp.ToString());

                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("SECTIONNAME", xmlnodeitem.SelectSingleNode("NAME").InnerText);
                                            strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DELETE_DELETEACCESSDENIED",
                                                this.GetType().ToString(),
                                               "CheckAccessControlAndDeleteSection",
                                                CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo,
                                                null, null);
                                            strResult = ALEngineErrorObj.ErrorCollectionXML;
                                            return strResult;
                                        }
                                        //retrieve the returned security policy from IsAccessAllowed into a collection for view policies                                            
                                        if (true == bIsAccessAllowed)
                                        {
                                            // The flag is sorted into the cache collections in the
                                            // same way as in the owner branch.
                                            if (false == strcolViewCreateDeletePolicies.Contains(strPolicyTemp))
                                                strcolViewCreateDeletePolicies.Add(strPolicyTemp);
                                        }
                                        else
                                        {
                                            // Once a policy is stored here, later sections that
                                            // carry it take neither branch.
                                            if (false == strcolCreateDeletePolicies.Contains(strPolicyTemp))
                                                strcolCreateDeletePolicies.Add(strPolicyTemp);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For the missing-owner error the extra-information node receives the
                            // section's PATH where the other errors pass its NAME. The dictionary
                            // takes the NAME and PATH of the result section, not of the requested
                            // one.
                            CommonFunctionsObj.FormExtraInformationNode(xmlnodeitem.SelectSingleNode("SECTIONID").InnerText,
                                xmlnodeitem.SelectSingleNode("PATH").InnerText, "Section owner not found");
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", xmlnodeitem.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", xmlnodeitem.SelectSingleNode("PATH").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(),
                                                   "CheckAccessControlAndDeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                            strResult = ALEngineErrorObj.ErrorCollectionXML;
                            return strResult;
                        }
                    }
                }
                // The delete operation is identified only by SECTIONID and entity type.
                // Administrators reach this point directly without running the search above.
                OperObj = new Operation("ENTITY", "DELETE");
                OperObj.AddParameter("ENTITYID", strSectionID);
                OperObj.AddParameter("ENTITYTYPENAME", "SECTION");
                QMQueueObj.AddOperation(OperObj);
                strRequest = QMQueueObj.Xml;

                // A new OMInterface instance replaces the one used for the search before the
                // queued request is executed.
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // The request is passed by ref. As with the search, a non-null return value
                // signals failure.
                strResponse = OMIObj.Execute(ref strRequest);

                if (null != strResponse)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONDELETEFAILED", this.GetType().ToString(),
                        "CheckAccessControlAndDeleteSection", null, strResponse);
                    strResult = ALEngineErrorObj.ErrorCollectionXML;
                    return strResult;
                }
            }
            catch (System.Exception exc)
            {
                // This catches anything thrown above, including LoadXml failures on malformed
                // search results or policy details, and missing child nodes in either document.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONDELETEFAILED", this.GetType().ToString(),
                    "CheckAccessControlAndDeleteSection", exc, null);
                // The exception XML is used only for the trace log. The caller receives the error
                // collection, which already contains the appended exception.
                strResult = ALEngineError.PrepareExceptionXML(exc);
                ExceptionTracing.LogError(this.TenantName, strResult);
                strResult = ALEngineErrorObj.ErrorCollectionXML;
                return strResult;
            }
            // Null is the success value, and callers can tell it apart from the error XML strings
            // returned everywhere else.
            return null;
        }


    }
}
