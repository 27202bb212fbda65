/*
 * Checks a cart of selected sections, collections and digital assets against a target section,
 * trims the entries that cannot be copied or moved there, and stamps a copy or move catalog job
 * from what is left. The method first reads the target section with its owner and security policy.
 * When validation is on, it reads the sections involved, drops cart entries that would land in the
 * same section, clash with an existing name or go into their own subsection, and, for
 * non-administrators, drops entries the user's policies deny. The trimmed cart is written back
 * through the ref parameter and a JOB document is built from it. The catalog job is then created,
 * the queued cart-association removals run, and a request goes to the media processor. Instance
 * fields such as OMIObj, QMQueueObj, strdict_AdditionalInfo and ALEngineErrorObj carry state
 * between these steps.
 */
using Welbeza;
//using Welbeza.ALCommonExtension.Operation;
//using Welbeza.Audits;
using Welbeza.Framework;
//using Welbeza.InfrastructureEngine;
//using Welbeza.MessageBoardEngine;
//using Welbeza.NotificationEngine;
using Welbeza.Services.Engines.UGMEngine;
//using WELBEZA.ALPluginManager.ExtensionMethods;
//using WELBEZA.ALPluginManager.PluginModules;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class Section : ALBaseEngine
	{
        /// <summary>
        /// Returns ALEngineErrorObj.ErrorCollectionXML on most paths, or CreateCatalogJob's own
        /// result when that is non-empty. SelectedContentsXML is both the input cart and an output:
        /// later XPaths expect its root to be CARTCONTENTS, and it is overwritten with the trimmed
        /// cart plus a JOBDETAILS element. PartialCopyMovePossible turns true when some entries are
        /// dropped while others may still go ahead, and is reset to false on the hard failures that
        /// abort the job. With ValidationRequired false, the create-permission check and all
        /// per-item checks are skipped.
        /// </summary>
        private string Stamp_Copy_Move_CatalogJob(JobType TypeOfJob, string CartID, ulong SectionID, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible)
        {
            // Every local is declared up front and set to null. Several are reused across phases:
            // searchRequest and strbld_Filter are emptied and rebuilt for later queries, and sepr
            // is reset to empty before each comma-joined list so the first item gets no leading
            // comma.
            string result = null;
            XmlDocument cartDocument = null;
            string errorXml = null;
            System.Xml.XmlNode jobNode = null;
            System.Xml.XmlNode targetSectionIdNode = null;
            System.Xml.XmlNode collectionListNode = null;
            System.Xml.XmlNode digitalAssetListNode = null;
            System.Xml.XmlNode sectionListNode = null;
            string targetSectionXml = null;
            XmlDocument targetSectionDocument = null;
            System.Xml.XmlNode targetSection = null;
            System.Xml.XmlNode targetPolicyNode = null;
            System.Xml.XmlNode targetOwnerNode = null;
            XmlNodeList collectionNodes = null;
            XmlNodeList sectionNodes = null;
            XmlNodeList digitalAssetNodes = null;
            StringBuilder strbld_Request = null;
            MediaRequestRouter mediaRequestRouter = null;
            ulong catalogJobId = 0uL;
            StringBuilder searchRequest = null;
            StringBuilder digitalAssetIds = null;
            StringBuilder sectionIds = null;
            StringBuilder collectionIds = null;
            string sepr = string.Empty;
            string sectionsXml = null;
            XPathDocument sectionsDocument = null;
            XPathNavigator sectionsNavigator = null;
            XPathNavigator sectionPolicyNavigator = null;
            XPathNavigator sectionOwnerNavigator = null;
            string securityPolicyId = null;
            StringCollection list_UG = null;
            StringCollection secUG_Parents = null;
            StringCollection sec_DenyAccess = null;
            StringCollection sec_GrantAccess = null;
            XPathNodeIterator sectionIterator = null;
            StringBuilder strbld_Filter = null;
            StringBuilder strbld_RelevantNodes = null;
            short filterCount = 0;
            StringBuilder filterCombination = null;
            System.Xml.XmlNode cartSectionNode = null;
            XPathDocument policyDocument = null;
            XPathNavigator policyNavigator = null;
            List<string> policyIdList = null;
            StringBuilder strbld_SecurityPolicyIds = null;
            string policyDetailsXml = null;
            string sectionId = null;
            string sec_DefaultAccess = null;
            System.Xml.XmlNode notificationNode = null;
            XPathDocument hierarchyDocument = null;
            XPathNavigator hierarchyNavigator = null;
            string targetPath = null;
            string newSectionPath = null;
            StringCollection selectedSectionIds = null;
            string sectionErrorCode = null;
            string collectionErrorCode = null;
            string assetErrorCode = null;
            XPathNodeIterator assetIterator = null;
            XPathNodeIterator collectionIterator = null;
            System.Xml.XmlNode cartAssetIdNode = null;
            System.Xml.XmlNode cartCollectionIdNode = null;
            System.Xml.XmlNode cartSectionIdNode = null;
            System.Xml.XmlNode cartAssetCollectionNode = null;
            System.Xml.XmlNode cartCollectionListNode = null;
            System.Xml.XmlNode cartSectionCollectionNode = null;
            string sourcePath = null;
            string sourceSectionId = null;
            XPathNodeIterator policyIdIterator = null;
            XPathNavigator contentNavigator = null;
            string contentId = null;
            string jobName = null;
            System.Xml.XmlNode jobDetailsNode = null;
            System.Xml.XmlNode jobNameNode = null;
            try
            {
                // The ref flag is cleared first, so a value left over from the caller's variable
                // cannot survive. Only the trimming steps below set it back to true.
                PartialCopyMovePossible = false;
                cartDocument = new XmlDocument();
                // OMIObj, strdict_AdditionalInfo, QMQueueObj and obj_DAMSearch are fields of the
                // partial class. They are built anew on each call with the current user, language
                // and tenant, so the queue and lookups here belong to this job alone.
                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                strdict_AdditionalInfo = new StringDictionary();
                // The numbers passed to the StringBuilder constructors are only initial
                // capacities; each builder grows as the queries are appended.
                searchRequest = new StringBuilder(1000);
                list_UG = new StringCollection();
                secUG_Parents = new StringCollection();
                sec_DenyAccess = new StringCollection();
                sec_GrantAccess = new StringCollection();
                strbld_Filter = new StringBuilder(500);
                strbld_RelevantNodes = new StringBuilder(500);
                filterCombination = new StringBuilder(30);
                // QMQueueObj collects the REMOVEASSOCIATIONS operations for a move. They are
                // executed only after CreateCatalogJob succeeds.
                QMQueueObj = new OperationQueue(true);
                policyIdList = new List<string>();
                strbld_SecurityPolicyIds = new StringBuilder(1000);
                obj_DAMSearch = new DAMSearch(base.UserID, base.Language, base.TenantName);
                // Holds the SECTIONID text of sections chosen directly in the cart. Later it
                // separates those sections from sections that come back only because they contain
                // a chosen collection or asset.
                selectedSectionIds = new StringCollection();
                // The permission checked on each source section depends on the job. A copy checks
                // DW_VIEW_ORIGINAL and a move checks DW_DELETE_PERMISSION. Any other job type
                // leaves sec_DefaultAccess null when it is passed to IsAccessAllowed.
                if (TypeOfJob == JobType.COPY)
                {
                    sec_DefaultAccess = "DW_VIEW_ORIGINAL";
                }
                else if (TypeOfJob == JobType.MOVE)
                {
                    sec_DefaultAccess = "DW_DELETE_PERMISSION";
                }
                // Malformed cart XML makes LoadXml throw, and the catch block below turns that
                // into PASTEFROMCARTFAILED.
                cartDocument.LoadXml(SelectedContentsXML);
                // The JOB element is created by cartDocument but never attached to it. It gathers
                // the job payload that CreateCatalogJob later receives as OuterXml.
                jobNode = cartDocument.CreateElement("JOB");
                // The notification details are deep-cloned rather than moved, so the original
                // stays in the cart XML that is written back to the caller.
                notificationNode = cartDocument.DocumentElement.SelectSingleNode("NOTIFICATIONDETAILS");
                if (notificationNode != null)
                {
                    jobNode.AppendChild(notificationNode.CloneNode(deep: true));
                }
                targetSectionIdNode = cartDocument.CreateElement("TARGETSECTIONID");
                targetSectionIdNode.InnerText = SectionID.ToString();
                jobNode.AppendChild(targetSectionIdNode);
                // The catalog job id is drawn by ref before any validation. The same value then
                // goes to RemoveDeniedAccessNodesFromCopyJobXML, CheckHierarchicalAccess,
                // CreateCatalogJob and the media request.
                UniqueID.Read(ref catalogJobId);
                // Looks up the target section by exact SECTIONID and asks for its PATH, its
                // security policy and its owner's USERID. AUTHORIZATIONREQUIRED is FALSE, so the
                // search applies no access filter of its own; access is judged below with
                // IsAccessAllowed.
                searchRequest.AppendFormat("<SEARCH>\r\n                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>\r\n                                                        <TARGETOBJECT>SECTION</TARGETOBJECT>\r\n                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n                                                        <TARGETENTITY>\r\n                                                            <FILTERLIST>\r\n                                                                <FILTER>\r\n\t\t\t\t                                                     <EXPRESSION>SECTIONID</EXPRESSION>\r\n\t\t\t\t                                                     <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                                     <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>\r\n                                                                     <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t                                                    </FILTER>\r\n                                                            </FILTERLIST>\r\n                                                            <SELECTLIST>\r\n\t\t\t\t                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>SECTIONID</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>SECTIONID</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n                                                                 <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>PATH</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>PATH</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t                                                </SELECTLIST>\r\n                                                            <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'/>\r\n                                                            <RELATIONSHIP NAME='SECTION_OWNER'>\r\n\t\t                                                        <SELECTLIST>\r\n\t\t                                                            <EXPRESSION>\r\n\t                                                                    <FIELDNAME>USERID</FIELDNAME>\r\n\t                                                                    <ALIAS>USERID</ALIAS>\r\n                                                                    </EXPRESSION>\r\n                                                                </SELECTLIST>\r\n                                                           </RELATIONSHIP>\r\n                                                        </TARGETENTITY>\r\n                                                    </SEARCH>", TenantName, Language, UserID, SessionID, SectionID);
                targetSectionXml = null;
                // GetHierarchialData fills targetSectionXml by ref and returns error XML. Here any
                // non-null return counts as failure, and the whole call stops.
                errorXml = OMIObj.GetHierarchialData(searchRequest.ToString(), ref targetSectionXml);
                if (errorXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", GetType().ToString(), "PasteFromCart", (Exception)null, errorXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // The result is expected to be a SECTIONCOLLECTION holding at most the one
                // matching SECTION.
                targetSectionDocument = new XmlDocument();
                targetSectionDocument.LoadXml(targetSectionXml);
                targetSection = targetSectionDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (targetSection != null)
                {
                    // targetPath is the reference for every path test below. For example, with
                    // target "Root\A", a source "Root\C" would become "Root\A\C".
                    targetPath = targetSection.SelectSingleNode("PATH").InnerText;
                    targetPolicyNode = targetSection.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    targetOwnerNode = targetSection.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    // The checks run in this order: no owner gives SECTIONOWNERNOTFOUND, no policy
                    // gives SECURITYPOLICYNOTFOUND, and only then is create permission tested. The
                    // owner and policy must exist even when ValidationRequired is false.
                    if (targetOwnerNode != null)
                    {
                        if (targetPolicyNode != null)
                        {
                            // This IsAccessAllowed overload takes the owner id, the policy's
                            // POLICYDETAILS XML and a permission name. The user needs create
                            // permission on the target section for the paste to go on.
                            if (ValidationRequired && !IsAccessAllowed(targetOwnerNode.InnerText, targetPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                // FormExtraInformationNode builds
                                // CommonFunctionsObj.ExtraInformationNode from the id, path and an
                                // empty third value. The AppendError call that follows attaches
                                // that node to the error.
                                CommonFunctionsObj.FormExtraInformationNode(SectionID.ToString(), targetPath, "");
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", GetType().ToString(), "PasteFromCart", CommonFunctionsObj.ExtraInformationNode);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                        else
                        {
                            CommonFunctionsObj.FormExtraInformationNode(SectionID.ToString(), targetPath, "");
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", GetType().ToString(), "PasteFromCart", CommonFunctionsObj.ExtraInformationNode);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", GetType().ToString(), "PasteFromCart");
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    // In this branch no section was found, so targetPath is still null and the
                    // extra information can identify the target only by its id.
                    CommonFunctionsObj.FormExtraInformationNode(SectionID.ToString(), targetPath, "");
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", GetType().ToString(), "PasteFromCart", CommonFunctionsObj.ExtraInformationNode);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // Without validation, the cart goes through to job creation exactly as the caller
                // supplied it.
                if (ValidationRequired)
                {
                    // This select list is used by the source-section search. It asks for each
                    // section's id, name and path, its owner's USERID and its SECURITYPOLICYID.
                    // Collection and asset relationships are appended below only when the cart
                    // holds such items.
                    strbld_RelevantNodes.Append("<SELECTLIST>\r\n\t\t\t                                   <EXPRESSION>\r\n\t\t\t\t                                    <FIELDNAME>SECTIONID</FIELDNAME>\r\n\t\t\t\t                                    <ALIAS>SECTIONID</ALIAS>\r\n\t\t\t                                   </EXPRESSION>\r\n\t\t\t                                   <EXPRESSION>\r\n\t\t\t\t                                    <FIELDNAME>NAME</FIELDNAME>\r\n\t\t\t\t                                    <ALIAS>NAME</ALIAS>\r\n\t\t\t                                   </EXPRESSION>\r\n\t\t\t                                   <EXPRESSION>\r\n\t\t\t\t                                    <FIELDNAME>PATH</FIELDNAME>\r\n\t\t\t\t                                    <ALIAS>PATH</ALIAS>\r\n\t\t\t                                   </EXPRESSION>\r\n\t\t                                  </SELECTLIST>\r\n                                           <RELATIONSHIP NAME='SECTION_OWNER'>\r\n\t\t                                        <SELECTLIST>\r\n\t\t\t                                            <EXPRESSION>\r\n\t\t                                                    <FIELDNAME>USERID</FIELDNAME>\r\n\t\t                                                    <ALIAS>USERID</ALIAS>\r\n\t                                                    </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                           </RELATIONSHIP>\r\n                                           <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>\r\n                                                <SELECTLIST>\r\n                                                    <EXPRESSION>\r\n                                                        <FIELDNAME>SECURITYPOLICYID</FIELDNAME>\r\n                                                        <ALIAS>SECURITYPOLICYID</ALIAS>\r\n                                                    </EXPRESSION>\t\t                                                \r\n                                                 </SELECTLIST>\r\n                                           </RELATIONSHIP>\r\n                                           ");
                    sectionIds = new StringBuilder(250);
                    // Sections listed directly in the cart. Each id is recorded raw for the later
                    // membership test, and in parsed form for the IN filter.
                    sectionNodes = cartDocument.DocumentElement.SelectNodes("SECTIONCOLLECTION/SECTION");
                    foreach (System.Xml.XmlNode sectionNode in sectionNodes)
                    {
                        selectedSectionIds.Add(sectionNode.SelectSingleNode("SECTIONID").InnerText);
                        // ulong.Parse rejects non-numeric ids with an exception that the catch
                        // block handles, and it normalises the text, so "007" becomes "7". For
                        // example, ids 12 and 15 are joined as "12,15".
                        sectionIds.AppendFormat("{0}{1}", sepr, ulong.Parse(sectionNode.SelectSingleNode("SECTIONID").InnerText).ToString());
                        sepr = ",";
                    }
                    // An empty list adds no filter. Otherwise "12,15" becomes "(12,15)" for the IN
                    // operator, and filterCount gives the filter its FILTERID, starting at 1.
                    if (sectionIds.Length > 0)
                    {
                        sectionIds.Insert(0, "(");
                        sectionIds.Append(")");
                        filterCount++;
                        strbld_Filter.AppendFormat("<FILTER>\r\n\t\t\t\t                                         <FILTERID>{0}</FILTERID>\r\n\t\t\t\t                                         <EXPRESSION>SECTIONID</EXPRESSION>\r\n\t\t\t\t                                         <OPERATOR>IN</OPERATOR>\r\n\t\t\t\t                                         <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n                                                         <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t                                         </FILTER>", filterCount.ToString(), sectionIds.ToString());
                    }
                    sepr = string.Empty;
                    collectionIds = new StringBuilder(250);
                    collectionNodes = cartDocument.SelectNodes("*/COLLECTIONLIST/COLLECTION");
                    foreach (System.Xml.XmlNode collectionNode in collectionNodes)
                    {
                        collectionIds.AppendFormat("{0}{1}", sepr, ulong.Parse(collectionNode.SelectSingleNode("COLLECTIONID").InnerText).ToString());
                        sepr = ",";
                    }
                    if (collectionIds.Length > 0)
                    {
                        collectionIds.Insert(0, "(");
                        collectionIds.Append(")");
                        filterCount++;
                        // With RELATIONSHIPNAME SECTION_COLLECTION, this filter matches the
                        // sections linked to any listed collection, that is, the sections the
                        // chosen collections live in.
                        strbld_Filter.AppendFormat("<FILTER>\r\n\t\t\t\t                                          <FILTERID>{0}</FILTERID>\r\n\t\t\t\t                                          <EXPRESSION>COLLECTIONID</EXPRESSION>\r\n\t\t\t\t                                          <OPERATOR>IN</OPERATOR>\r\n\t\t\t\t                                          <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n                                                          <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t                                          <RELATIONSHIPNAME>SECTION_COLLECTION</RELATIONSHIPNAME>\r\n\t\t\t                                        </FILTER>", filterCount.ToString(), collectionIds.ToString());
                        // The matching relationship in the select list brings back, under each
                        // returned section, only the cart's collections, with ids and names. The
                        // same-section checks later use these to name each rejected collection.
                        strbld_RelevantNodes.AppendFormat("<RELATIONSHIP NAME='SECTION_COLLECTION'>\r\n\t\t\t                                                    <SELECTLIST>\r\n\t\t\t\t                                                    <EXPRESSION>\r\n\t\t\t\t\t                                                    <FIELDNAME>COLLECTIONID</FIELDNAME>\r\n\t\t\t\t\t                                                    <ALIAS>COLLECTIONID</ALIAS>\r\n\t\t\t\t                                                    </EXPRESSION>\r\n                                                                      <EXPRESSION>\r\n\t\t\t\t\t                                                    <FIELDNAME>NAME</FIELDNAME>\r\n\t\t\t\t\t                                                    <ALIAS>NAME</ALIAS>\r\n\t\t\t\t                                                    </EXPRESSION>\r\n\t\t\t                                                    </SELECTLIST>\r\n                                                               <FILTERLIST>\r\n                                                                    <FILTER>\r\n\t\t\t\t                                                        <EXPRESSION>COLLECTIONID</EXPRESSION>\r\n\t\t\t\t                                                        <OPERATOR>IN</OPERATOR>\r\n\t\t\t\t                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n\t\t\t\t                                                        <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>\r\n\t\t\t                                                        </FILTER>\r\n\t\t                                                        </FILTERLIST>\r\n\t\t                                                    </RELATIONSHIP>", collectionIds.ToString());
                    }
                    sepr = string.Empty;
                    digitalAssetIds = new StringBuilder(250);
                    digitalAssetNodes = cartDocument.DocumentElement.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET");
                    foreach (System.Xml.XmlNode digitalAssetNode in digitalAssetNodes)
                    {
                        // Asset ids are parsed and joined in the same way as section and
                        // collection ids, for example "(31,40)".
                        digitalAssetIds.AppendFormat("{0}{1}", sepr, ulong.Parse(digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText).ToString());
                        sepr = ",";
                    }
                    if (digitalAssetIds.Length > 0)
                    {
                        digitalAssetIds.Insert(0, "(");
                        digitalAssetIds.Append(")");
                        filterCount++;
                        // Matches the sections that hold any of the chosen assets, through the
                        // SECTION_DIGITALASSET relationship.
                        strbld_Filter.AppendFormat("<FILTER>\r\n\t\t\t\t                                           <FILTERID>{0}</FILTERID>\r\n\t\t\t\t                                           <EXPRESSION>DIGITALASSETID</EXPRESSION>\r\n\t\t\t\t                                           <OPERATOR>IN</OPERATOR>\r\n\t\t\t\t                                           <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n\t\t\t\t                                           <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                                                           <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>\r\n\t\t\t                                       </FILTER>", filterCount.ToString(), digitalAssetIds.ToString());
                        // Returns the chosen assets under each section with ids and names. The
                        // move checks below use these to find and report each asset in the cart.
                        strbld_RelevantNodes.AppendFormat("<RELATIONSHIP NAME='SECTION_DIGITALASSET'>\r\n\t\t\t                                                    <SELECTLIST>\r\n\t\t\t\t                                                    <EXPRESSION>\r\n\t\t\t\t\t                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>\r\n\t\t\t\t\t                                                    <ALIAS>DIGITALASSETID</ALIAS>\r\n\t\t\t\t                                                    </EXPRESSION>\r\n                                                                     <EXPRESSION>\r\n\t\t\t\t\t                                                    <FIELDNAME>NAME</FIELDNAME>\r\n\t\t\t\t\t                                                    <ALIAS>NAME</ALIAS>\r\n\t\t\t\t                                                    </EXPRESSION>   \r\n\t\t\t                                                    </SELECTLIST>\r\n                                                                <FILTERLIST>\r\n                                                                    <FILTER>\r\n\t\t\t\t                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>\r\n\t\t\t\t                                                        <OPERATOR>IN</OPERATOR>\r\n\t\t\t\t                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n\t\t\t\t                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t                                                        </FILTER>\r\n\t\t                                                        </FILTERLIST>\r\n\t\t                                                    </RELATIONSHIP>", digitalAssetIds.ToString());
                    }
                    sepr = string.Empty;
                    // Numbers every filter in turn. With filterCount 3 this builds "(1) OR (2) OR
                    // (3)", so a section qualifies when it matches any one filter.
                    int filterIndex = 0;
                    while (filterIndex < filterCount)
                    {
                        filterCombination.AppendFormat("{0}({1})", sepr, (filterIndex + 1).ToString());
                        sepr = " OR ";
                        filterIndex++;
                    }
                    // With several filters the result is "<FILTERLIST><FILTERCOMBINATION>((1) OR
                    // (2) OR (3))</FILTERCOMBINATION>" followed by the filters and
                    // "</FILTERLIST>". With a single filter no combination is written.
                    if (filterCount > 1)
                    {
                        filterCombination.Insert(0, "<FILTERCOMBINATION>(");
                        filterCombination.Append(")</FILTERCOMBINATION>");
                        filterCombination.Insert(0, "<FILTERLIST>");
                        strbld_Filter.Insert(0, filterCombination.ToString());
                        strbld_Filter.Append("</FILTERLIST>");
                    }
                    else
                    {
                        strbld_Filter.Insert(0, "<FILTERLIST>");
                        strbld_Filter.Append("</FILTERLIST>");
                    }
                    // filterCount is zero only when all three lists are empty, and then this
                    // search is skipped. An empty FILTERLIST is therefore never sent.
                    if (sectionNodes.Count > 0 || collectionNodes.Count > 0 || digitalAssetNodes.Count > 0)
                    {
                        // Empties the builder that held the target-section query before building
                        // the next query.
                        searchRequest.Remove(0, searchRequest.Length);
                        // Sorts the source sections by PATH in ascending order and embeds the
                        // filter list and the select list built above.
                        searchRequest.AppendFormat("<SEARCH>\r\n                                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>\r\n                                                            <TARGETOBJECT>SECTION</TARGETOBJECT>\r\n                                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n                                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n                                                            <TARGETENTITY>\r\n                                                                <SORTLIST>\r\n\t\t                                                            <SORTEXPRESSION>\r\n\t\t\t                                                            <SORTORDER>ASC</SORTORDER>\r\n\t\t\t                                                            <COLUMNNAME>PATH</COLUMNNAME>\r\n\t\t                                                            </SORTEXPRESSION>\r\n\t                                                            </SORTLIST>\r\n\t                                                            {4}\r\n                                                                {5} \r\n                                                            </TARGETENTITY>\r\n                                                        </SEARCH>", TenantName, Language, UserID, SessionID, strbld_Filter.ToString(), strbld_RelevantNodes.ToString());
                        // Unlike the target lookup, this call treats only a non-empty error string
                        // as failure.
                        errorXml = OMIObj.GetHierarchialData(searchRequest.ToString(), ref sectionsXml);
                        if (!string.IsNullOrEmpty(errorXml))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", GetType().ToString(), "CopyMoveContents", (Exception)null, errorXml);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                        // The search result is read through a read-only XPathDocument. All
                        // removals happen on cartDocument, so the navigators over the result never
                        // change while they are being iterated.
                        sectionsDocument = new XPathDocument(new StringReader(sectionsXml));
                        sectionsNavigator = sectionsDocument.CreateNavigator();
                        // This iterator is enumerated again by three later loops: the
                        // descendant-path filter, the policy-id collection and the access checks.
                        sectionIterator = sectionsNavigator.Select("SECTIONCOLLECTION/SECTION");
                        foreach (XPathNavigator section in sectionIterator)
                        {
                            // All three codes are reset for each section, so a rejection found for
                            // one section never carries over to the next.
                            sectionErrorCode = null;
                            assetErrorCode = null;
                            collectionErrorCode = null;
                            sourceSectionId = section.SelectSingleNode("SECTIONID").Value;
                            sourcePath = section.SelectSingleNode("PATH").Value;
                            // A case-insensitive comparison in the current culture. A source path
                            // equal to the target means the source and target are the same
                            // section.
                            if (!targetPath.Equals(sourcePath, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // The appended backslash keeps sibling names apart. With source
                                // "Root\A", the target "Root\A\B" counts as a subsection, but the
                                // target "Root\AB" does not.
                                if (!targetPath.StartsWith(sourcePath + "\\", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // newSectionPath is where the source section would land. For
                                    // example, section "C" pasted under "Root\A" gives "Root\A\C",
                                    // and a clash with an existing section is recorded as a name
                                    // error.
                                    newSectionPath = targetPath + "\\" + section.SelectSingleNode("NAME").Value;
                                    if (SectionAlreadyExists(newSectionPath))
                                    {
                                        PartialCopyMovePossible = true;
                                        sectionErrorCode = "DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS";
                                    }
                                }
                                else
                                {
                                    PartialCopyMovePossible = true;
                                    // A section pasted into its own subsection is rejected. Copy
                                    // and move get different error codes.
                                    sectionErrorCode = ((TypeOfJob != JobType.MOVE) ? "DAMENGINE_SECTION_CANNOTCOPYSECTIONINTOITSSUBSECTION" : "DAMENGINE_SECTION_CANNOTMOVESECTIONINTOITSSUBSECTION");
                                }
                            }
                            else
                            {
                                // When the source and target are the same section, a move rejects
                                // the section and also the cart's assets and collections held in
                                // it. A copy rejects only the section itself, so copied assets and
                                // collections stay in the cart.
                                PartialCopyMovePossible = true;
                                if (TypeOfJob == JobType.MOVE)
                                {
                                    assetErrorCode = "DAMENGINE_DIGITALASSET_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME";
                                    collectionErrorCode = "DAMENGINE_COLLECTION_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME";
                                    sectionErrorCode = "DAMENGINE_SECTION_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME";
                                }
                                else
                                {
                                    sectionErrorCode = "DAMENGINE_SECTION_COPY_SOURCEANDTARGETSECTIONCANNOTBESAME";
                                }
                            }
                            // assetErrorCode is set only for a move, so the repeated TypeOfJob
                            // test changes nothing today. It keeps this block limited to moves if
                            // codes are ever set for copies.
                            if (assetErrorCode != null && TypeOfJob == JobType.MOVE)
                            {
                                cartAssetCollectionNode = cartDocument.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION");
                                assetIterator = section.Select("SECTION_DIGITALASSET/DIGITALASSET");
                                foreach (XPathNavigator asset in assetIterator)
                                {
                                    contentId = asset.SelectSingleNode("DIGITALASSETID").Value;
                                    // Finds the cart entry by matching the id text taken from the
                                    // search result. The DIGITALASSET element, the parent of the
                                    // id node, is then removed, so the job built later leaves it
                                    // out.
                                    cartAssetIdNode = cartDocument.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='" + contentId + "']");
                                    if (cartAssetIdNode != null)
                                    {
                                        contentNavigator = section.SelectSingleNode("SECTION_DIGITALASSET/DIGITALASSET[DIGITALASSETID='" + contentId + "']");
                                        // The same StringDictionary is reused for every error.
                                        // StringDictionary.Add throws ArgumentException on a
                                        // duplicate key, so clearing it first is required.
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", sourcePath);
                                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", targetPath);
                                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", contentNavigator.SelectSingleNode("NAME").Value);
                                        CommonFunctionsObj.FormExtraInformationNode(contentId, asset.SelectSingleNode("NAME").Value, "");
                                        ALEngineErrorObj.AppendError(assetErrorCode, GetType().ToString(), "Stamp_Copy_Move_CatalogJob", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                        cartAssetCollectionNode.RemoveChild(cartAssetIdNode.ParentNode);
                                    }
                                }
                            }
                            if (collectionErrorCode != null && TypeOfJob == JobType.MOVE)
                            {
                                cartCollectionListNode = cartDocument.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST");
                                collectionIterator = section.Select("SECTION_COLLECTION/COLLECTION");
                                foreach (XPathNavigator collection in collectionIterator)
                                {
                                    contentId = collection.SelectSingleNode("COLLECTIONID").Value;
                                    // Collections follow the same pattern as assets: match by
                                    // COLLECTIONID text, report the collection with source and
                                    // target paths and its name, then remove its COLLECTION
                                    // element from the cart's COLLECTIONLIST.
                                    cartCollectionIdNode = cartDocument.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST/COLLECTION/COLLECTIONID[text()='" + contentId + "']");
                                    if (cartCollectionIdNode != null)
                                    {
                                        contentNavigator = section.SelectSingleNode("SECTION_COLLECTION/COLLECTION[COLLECTIONID='" + contentId + "']");
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", sourcePath);
                                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", targetPath);
                                        strdict_AdditionalInfo.Add("COLLECTIONNAME", contentNavigator.SelectSingleNode("NAME").Value);
                                        CommonFunctionsObj.FormExtraInformationNode(contentId, collection.SelectSingleNode("NAME").Value, "");
                                        ALEngineErrorObj.AppendError(collectionErrorCode, GetType().ToString(), "Stamp_Copy_Move_CatalogJob", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                        cartCollectionListNode.RemoveChild(cartCollectionIdNode.ParentNode);
                                    }
                                }
                            }
                            // Section-level errors apply only to sections chosen directly. A
                            // section returned only because it holds a chosen collection or asset
                            // keeps its cart state, even when its name would clash at the target.
                            if (sectionErrorCode != null && selectedSectionIds.Contains(sourceSectionId))
                            {
                                cartSectionCollectionNode = cartDocument.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION");
                                // The section element is removed through the parent of its
                                // SECTIONID node, and one error is recorded for each removed
                                // section.
                                cartSectionIdNode = cartDocument.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION/SECTION/SECTIONID[text()='" + section.SelectSingleNode("SECTIONID").Value + "']");
                                if (cartSectionIdNode != null)
                                {
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SECTIONNAME", section.SelectSingleNode("NAME").Value);
                                    strdict_AdditionalInfo.Add("SECTIONPATH", section.SelectSingleNode("PATH").Value);
                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", targetPath);
                                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", sourcePath);
                                    CommonFunctionsObj.FormExtraInformationNode(section.SelectSingleNode("SECTIONID").Value, section.SelectSingleNode("NAME").Value, "");
                                    ALEngineErrorObj.AppendError(sectionErrorCode, GetType().ToString(), "Stamp_Copy_Move_CatalogJob", CommonFunctionsObj.ExtraInformationNode);
                                    cartSectionCollectionNode.RemoveChild(cartSectionIdNode.ParentNode);
                                }
                            }
                        }
                        // Administrators skip the whole policy pass below. Non-administrators have
                        // every returned section and its descendants checked against the security
                        // policies.
                        if (!IsUserAdministrator)
                        {
                            searchRequest.Remove(0, searchRequest.Length);
                            // The filter is rebuilt from scratch: one PATH STARTSWITH "<path>\"
                            // filter per returned section. Each path first goes through
                            // ALCommon.TrimAndReplaceSpecialChars. The trailing backslash limits
                            // each match to descendants, so "Root\A\" matches "Root\A\B" but not
                            // "Root\AB".
                            strbld_Filter.Remove(0, strbld_Filter.Length);
                            strbld_Filter.Append("<FILTERLIST>");
                            foreach (XPathNavigator section in sectionIterator)
                            {
                                strbld_Filter.AppendFormat("<FILTER>\r\n\t\t                                                         <EXPRESSION>PATH</EXPRESSION>\r\n\t\t                                                         <OPERATOR>STARTSWITH</OPERATOR>\r\n\t\t                                                         <EXPRESSIONVALUE>{0}\\</EXPRESSIONVALUE>\r\n                                                                 <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t                                                         </FILTER>", ALCommon.TrimAndReplaceSpecialChars(section.SelectSingleNode("PATH").Value));
                            }
                            strbld_Filter.Append("</FILTERLIST>");
                            // The descendant query asks for each section's id, path and name, its
                            // ancestor ids through the bottom-up SECTION_SUBSECTION relationship,
                            // its policy id and its owner.
                            searchRequest.AppendFormat("<SEARCH>\r\n\t                                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>\r\n\t                                                            <TARGETOBJECT>SECTION</TARGETOBJECT>\r\n\t                                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                                            <TARGETENTITY>\r\n                                                                    {4}\r\n                                                                    <SELECTLIST>\r\n                                                                        <EXPRESSION>\r\n                                                                            <FIELDNAME>SECTIONID</FIELDNAME>\r\n                                                                            <ALIAS>SECTIONID</ALIAS>\r\n                                                                        </EXPRESSION>\r\n                                                                        <EXPRESSION>\r\n                                                                            <FIELDNAME>PATH</FIELDNAME>\r\n                                                                            <ALIAS>PATH</ALIAS>\r\n                                                                        </EXPRESSION>\r\n                                                                        <EXPRESSION>\r\n                                                                            <FIELDNAME>NAME</FIELDNAME>\r\n                                                                            <ALIAS>NAME</ALIAS>\r\n                                                                        </EXPRESSION>\r\n                                                                    </SELECTLIST>\r\n                                                                    <RELATIONSHIP NAME='SECTION_SUBSECTION' HIERARCHY='BOTTOMUP'>\r\n                                                                        <SELECTLIST>\r\n                                                                            <EXPRESSION>\r\n                                                                                <FIELDNAME>SECTIONID</FIELDNAME>\r\n                                                                                <ALIAS>SECTIONID</ALIAS>\r\n                                                                            </EXPRESSION>\t\t                                               \r\n                                                                         </SELECTLIST>\r\n                                                                    </RELATIONSHIP>        \r\n                                                                    <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>\r\n                                                                        <SELECTLIST>\r\n                                                                            <EXPRESSION>\r\n                                                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>\r\n                                                                                <ALIAS>SECURITYPOLICYID</ALIAS>\r\n                                                                            </EXPRESSION>\t\t                                               \r\n                                                                         </SELECTLIST>\r\n                                                                    </RELATIONSHIP>\r\n                                                                    <RELATIONSHIP NAME='SECTION_OWNER'>\r\n                                                                        <SELECTLIST>\r\n                                                                            <EXPRESSION>\r\n                                                                                <FIELDNAME>USERID</FIELDNAME>\r\n                                                                                <ALIAS>USERID</ALIAS>\r\n                                                                            </EXPRESSION>\r\n                                                                        </SELECTLIST>                                                        \r\n                                                                   </RELATIONSHIP>\r\n\t                                                            </TARGETENTITY>\r\n                                                            </SEARCH>", TenantName, Language, UserID, SessionID, strbld_Filter.ToString(), strbld_RelevantNodes.ToString());
                            sectionsXml = null;
                            errorXml = OMIObj.GetHierarchialData(searchRequest.ToString(), ref sectionsXml);
                            if (!string.IsNullOrEmpty(errorXml))
                            {
                                // A failed descendant read is a hard failure: the flag goes back
                                // to false and the whole job stops.
                                PartialCopyMovePossible = false;
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", GetType().ToString(), "CopyMoveContents", (Exception)null, errorXml);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                            // hierarchyDocument holds the descendants of the returned sections.
                            // CheckHierarchicalAccess later walks it through hierarchyNavigator.
                            hierarchyDocument = new XPathDocument(new StringReader(sectionsXml));
                            sepr = "";
                            // Gathers policy ids from the returned sections first, then from their
                            // descendants, skipping repeats through policyIdList. For example, 5,
                            // 5 and 9 followed by 9 and 12 gives "5,9,12".
                            foreach (XPathNavigator section in sectionIterator)
                            {
                                policyIdIterator = section.Select("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                                foreach (XPathNavigator policyId in policyIdIterator)
                                {
                                    if (!policyIdList.Contains(policyId.Value))
                                    {
                                        strbld_SecurityPolicyIds.AppendFormat("{0}{1}", sepr, policyId.Value);
                                        sepr = ",";
                                        policyIdList.Add(policyId.Value);
                                    }
                                }
                            }
                            hierarchyNavigator = hierarchyDocument.CreateNavigator();
                            policyIdIterator = hierarchyNavigator.Select("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                            foreach (XPathNavigator policyId in policyIdIterator)
                            {
                                if (!policyIdList.Contains(policyId.Value))
                                {
                                    strbld_SecurityPolicyIds.AppendFormat("{0}{1}", sepr, policyId.Value);
                                    sepr = ",";
                                    policyIdList.Add(policyId.Value);
                                }
                            }
                            // Fetches the details of every policy gathered above in a single call.
                            // A non-null error aborts the job.
                            errorXml = obj_DAMSearch.GetSecurityPolicyDetails(strbld_SecurityPolicyIds.ToString(), ref policyDetailsXml);
                            if (errorXml != null)
                            {
                                PartialCopyMovePossible = false;
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYREADFAILED", GetType().ToString(), "CopyMoveContents", (Exception)null, errorXml);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                            // policyNavigator over the fetched details is shared by
                            // IsAccessAllowed and CheckHierarchicalAccess, so each policy is
                            // fetched only once.
                            policyDocument = new XPathDocument(new StringReader(policyDetailsXml));
                            policyNavigator = policyDocument.CreateNavigator();
                            // Third pass over the returned sections: each one is tested for the
                            // job's permission, DW_VIEW_ORIGINAL for a copy and
                            // DW_DELETE_PERMISSION for a move.
                            foreach (XPathNavigator section in sectionIterator)
                            {
                                sectionPolicyNavigator = section.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                                sectionOwnerNavigator = section.SelectSingleNode("SECTION_OWNER/USER/USERID");
                                sectionId = section.SelectSingleNode("SECTIONID").Value;
                                if (sectionOwnerNavigator != null)
                                {
                                    if (sectionPolicyNavigator != null)
                                    {
                                        securityPolicyId = sectionPolicyNavigator.SelectSingleNode("SECURITYPOLICYID").Value;
                                        // The same four StringCollections go to every
                                        // IsAccessAllowed and CheckHierarchicalAccess call in this
                                        // loop. Whatever those helpers store in them carries over
                                        // from one section to the next.
                                        if (!IsAccessAllowed(policyNavigator, sectionId, sectionOwnerNavigator.Value, sec_DefaultAccess, securityPolicyId, list_UG, secUG_Parents, sec_DenyAccess, sec_GrantAccess))
                                        {
                                            PartialCopyMovePossible = true;
                                            // When access is denied, the section is handed to
                                            // RemoveDeniedAccessNodesFromCopyJobXML along with the
                                            // cart document it edits, the job id and the job type.
                                            // The job continues with what remains.
                                            RemoveDeniedAccessNodesFromCopyJobXML(section, cartDocument, catalogJobId.ToString(), TypeOfJob, false, null, null);
                                        }
                                    }
                                    else
                                    {
                                        // A returned section without a policy or an owner aborts
                                        // the whole job, rather than only dropping that section,
                                        // and clears the flag.
                                        PartialCopyMovePossible = false;
                                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", GetType().ToString(), "CopyMoveContents");
                                        return ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }
                                else
                                {
                                    PartialCopyMovePossible = false;
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", GetType().ToString(), "CopyMoveContents");
                                    return ALEngineErrorObj.ErrorCollectionXML;
                                }
                                // The subsection check runs only for sections whose SECTIONID is
                                // still in the cart's SECTIONCOLLECTION. Sections that were never
                                // chosen, or were removed above, are skipped.
                                cartSectionNode = cartDocument.DocumentElement.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID[text()='" + sectionId + "']");
                                if (cartSectionNode != null)
                                {
                                    // CheckHierarchicalAccess gets the descendant navigator and
                                    // the shared policy data. Through its ref parameters it can
                                    // set PartialCopyMovePossible and update the four collections.
                                    CheckHierarchicalAccess(sectionId, cartDocument, catalogJobId, TypeOfJob, sec_DefaultAccess, policyNavigator, section, hierarchyNavigator, ref PartialCopyMovePossible, ref list_UG, ref secUG_Parents, ref sec_DenyAccess, ref sec_GrantAccess);
                                }
                            }
                        }
                    }
                }
                // JOBDETAILS is added to the cart document, not to jobNode, so the job name is
                // part of the cart XML handed back to the caller.
                jobName = GetJobName(TypeOfJob);
                jobDetailsNode = cartDocument.CreateElement("JOBDETAILS");
                jobNameNode = cartDocument.CreateElement("JOBNAME");
                jobNameNode.InnerText = jobName;
                jobDetailsNode.AppendChild(jobNameNode);
                cartDocument.DocumentElement.AppendChild(jobDetailsNode);
                // The trimmed cart is written back before the error check below, so the caller
                // gets the reduced cart even when the call stops there.
                SelectedContentsXML = cartDocument.InnerXml;
                // With validation on, any recorded error stops the call before anything is
                // stamped. That includes per-item rejections that only set
                // PartialCopyMovePossible. The caller gets the error list, the trimmed cart and
                // the flag.
                if (ValidationRequired && !string.IsNullOrEmpty(ALEngineErrorObj.ErrorCollectionXML))
                {
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // The cart is read again after all removals, so only surviving entries reach the
                // job and the move queue.
                collectionNodes = cartDocument.SelectNodes("CARTCONTENTS/COLLECTIONLIST/COLLECTION");
                if (collectionNodes.Count > 0)
                {
                    // For a move, each surviving collection is queued to lose its CART_COLLECTIONS
                    // link to CartID. A copy leaves the cart unchanged.
                    if (TypeOfJob == JobType.MOVE)
                    {
                        foreach (System.Xml.XmlNode collectionNode in collectionNodes)
                        {
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", CartID);
                            OperObj.AddParameter("CONTAINSID", collectionNode.SelectSingleNode("COLLECTIONID").InnerText);
                            OperObj.AddParameter("RELATIONSHIPNAME", "CART_COLLECTIONS");
                            QMQueueObj.AddOperation(OperObj);
                        }
                    }
                    // The cart's COLLECTIONLIST contents are copied into the job as they are, so
                    // each COLLECTION element keeps its original children.
                    collectionListNode = cartDocument.CreateElement("COLLECTIONLIST");
                    jobNode.AppendChild(collectionListNode);
                    collectionListNode.InnerXml = cartDocument.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST").InnerXml;
                }
                sectionNodes = cartDocument.SelectNodes("CARTCONTENTS/SECTIONCOLLECTION/SECTION");
                if (sectionNodes.Count > 0)
                {
                    // Surviving sections get the same treatment through the CART_SECTIONS
                    // relationship. The cart's SECTIONCOLLECTION contents are copied into the job
                    // under the name SECTIONLIST.
                    if (TypeOfJob == JobType.MOVE)
                    {
                        foreach (System.Xml.XmlNode sectionNode in sectionNodes)
                        {
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", CartID);
                            OperObj.AddParameter("CONTAINSID", sectionNode.SelectSingleNode("SECTIONID").InnerText);
                            OperObj.AddParameter("RELATIONSHIPNAME", "CART_SECTIONS");
                            QMQueueObj.AddOperation(OperObj);
                        }
                    }
                    sectionListNode = cartDocument.CreateElement("SECTIONLIST");
                    jobNode.AppendChild(sectionListNode);
                    sectionListNode.InnerXml = cartDocument.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION").InnerXml;
                }
                digitalAssetNodes = cartDocument.SelectNodes("CARTCONTENTS/DIGITALASSETCOLLECTION/DIGITALASSET");
                if (digitalAssetNodes.Count > 0)
                {
                    // Surviving assets are unlinked through CART_DIGITALASSET for a move. The
                    // cart's DIGITALASSETCOLLECTION contents are copied under the name
                    // DIGITALASSETLIST.
                    if (TypeOfJob == JobType.MOVE)
                    {
                        foreach (System.Xml.XmlNode digitalAssetNode in digitalAssetNodes)
                        {
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", CartID);
                            OperObj.AddParameter("CONTAINSID", digitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText);
                            OperObj.AddParameter("RELATIONSHIPNAME", "CART_DIGITALASSET");
                            QMQueueObj.AddOperation(OperObj);
                        }
                    }
                    digitalAssetListNode = cartDocument.CreateElement("DIGITALASSETLIST");
                    jobNode.AppendChild(digitalAssetListNode);
                    digitalAssetListNode.InnerXml = cartDocument.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION").InnerXml;
                }
                // This is reached when nothing is left to stamp, for example an empty cart sent
                // without validation. No job is created and no queued operation runs.
                if (digitalAssetNodes.Count == 0 && sectionNodes.Count == 0 && collectionNodes.Count == 0)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CARTISEMPTY", GetType().ToString(), "PasteFromCart");
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // CreateCatalogJob returns a non-empty string on failure, and that string is
                // returned as it is. In that case the queue is never executed, so a failed move
                // leaves the cart associations in place.
                result = CreateCatalogJob(catalogJobId, jobNode.OuterXml, TypeOfJob, jobName);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                // The queued association removals run only after the catalog job exists. Execute
                // receives the operation XML by ref through the OperationXML field.
                OperationXML = QMQueueObj.Xml;
                OMIObj.Execute(ref OperationXML);
                strbld_Request = new StringBuilder(256);
                // The router is built with the session values and the "DAM" label. The request is
                // sent only after the job and the cart updates have been made.
                mediaRequestRouter = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");
                // The values are concatenated directly into the element text. TypeOfJob renders as
                // its enum name, so a move produces "<JOBTYPE>MOVE</JOBTYPE>" alongside the
                // catalog job id.
                strbld_Request.Append("<INPUT>");
                strbld_Request.Append("<USERID>" + UserID + "</USERID>");
                strbld_Request.Append("<SESSIONID>" + SessionID + "</SESSIONID>");
                strbld_Request.Append("<TENANTNAME>" + TenantName + "</TENANTNAME>");
                strbld_Request.Append("<LANGUAGE>" + Language + "</LANGUAGE>");
                strbld_Request.Append("<CATALOGJOBID>" + catalogJobId + "</CATALOGJOBID>");
                strbld_Request.Append("<JOBTYPE>" + TypeOfJob + "</JOBTYPE>");
                strbld_Request.Append("</INPUT>");
                // A non-empty return counts as failure. By this point the catalog job already
                // exists and any cart-association removals have already run.
                errorXml = mediaRequestRouter.SendRequestToMediaProcessor(strbld_Request.ToString(), "COPY_MOVE", "1", null);
                if (!string.IsNullOrEmpty(errorXml))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_MSMQREQUEST_FAILED", GetType().ToString(), "Stamp_Copy_Move_CatalogJob", (Exception)null, errorXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception ex)
            {
                // After an unexpected exception the flag is cleared, as for the other hard
                // failures.
                PartialCopyMovePossible = false;
                // The exception is turned into XML and logged under the tenant, then recorded as
                // PASTEFROMCARTFAILED. The error collection, not the logged text, is what gets
                // returned.
                result = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, result);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PASTEFROMCARTFAILED", GetType().ToString(), "Stamp_Copy_Move_CatalogJob", ex);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            // The normal end after the media request is sent. It returns the same error collection
            // that carries failures, so the caller judges the outcome by its content.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
    }
}
