/*
 * Maintains security policy entities and keeps the access entries of the sections that use them in
 * step with each policy. Creating sends the policy XML as one ENTITY CREATEDATA operation and
 * returns the processed result through the ref argument. Updating reads the stored POLICYDETAILS
 * and compares its groups, owner right and everyone right with the incoming XML. It then revokes
 * and re-grants rights on each linked section that has an owner, in batches of 100, before saving
 * the policy with ENTITY UPDATE. Deleting moves each linked section to the policy named DefaultSP
 * and queues the deletes, then runs everything in one OMInterface.Execute call. All three methods
 * work through the same queue, operation, error-XML and error-collection fields, so calls on one
 * instance overwrite each other's working state.
 */
using System;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Security;
//using Welbeza.Objects;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using System.Collections.Specialized;

namespace Welbeza.Services.Engines.DAMEngine
{

/// <summary>
/// Each public method returns error XML, or null where it succeeds, and does not throw. Exceptions
/// are caught, logged with ExceptionTracing under the tenant name, and appended to the shared error
/// collection.
/// </summary>
public class SecurityPolicy : ALBaseEngine
{
    /// <summary>
    /// Accessor ID used for the EVERYONE accessor, both in the revoke list and in the
    /// ACCESSCONTROLENTRY written when the everyone right changes.
    /// </summary>
    private const ulong EveryOneID = 500;
    /// <summary>
    /// Working queue and operation, rebuilt inside each method and again for every batch in
    /// UpdateSecurityPolicy. Nothing in them carries over between calls.
    /// </summary>
    OperationQueue QMQueueObj=null;
    Operation OperObj=null;
    OMInterface OMIObj=null;
    /// <summary>
    /// Holds the last error returned by a search or Execute call. Each call site checks it for null
    /// right after the call, so an older value is never read again.
    /// </summary>
    string ErrorXML=null;
    /// <summary>
    /// Passed by ref to OMIObj.Execute, so after the call it holds the reply. CreateSecurityPolicy
    /// parses that reply for the created data.
    /// </summary>
    string OperationXML=null;
    /// <summary>
    /// Created in the constructor and replaced only at the start of DeleteSecurityPolicy. Create
    /// and Update therefore append to whatever the instance has already collected.
    /// </summary>
    ALEngineError ALEngineErrorObj=null;
    /// <summary>
    /// Search helpers used by the update and delete paths. obj_WelbezaSearch is created in
    /// UpdateSecurityPolicy and reused there for both the policy read and the section read.
    /// </summary>
    SearchHelper SearchObj=null;
    CommonFunctions CommonFunctionsObj=null;
    WelbezaSearch obj_WelbezaSearch = null;
  	/// <summary>
  	/// Filled with SECTIONNAME and SECTIONPATH for each section whose owner is missing during an
  	/// update. It is cleared before every use, so each error carries only its own section.
  	/// </summary>
  	System.Collections.Specialized.StringDictionary strdict_AdditionalInfo=null;

    /// <summary>
    /// The user ID, language and tenant name pass to the base engine, and every helper, search and
    /// OMInterface built later reads them from there.
    /// </summary>
    public   SecurityPolicy(ulong UserID, string Language,string TenantName):base(UserID,Language,TenantName)
    {
        ALEngineErrorObj = new ALEngineError();
        CommonFunctionsObj = new CommonFunctions(UserID,Language,TenantName);
    }
    
    /// <summary>
    /// The ref argument is both input and output. On success it is replaced by the CREATEDATA
    /// result taken from the Execute reply, and the method returns null. On failure the argument is
    /// left unchanged and the error collection is returned.
    /// </summary>
    public string CreateSecurityPolicy(ref string SecurityPolicyXML)
    {
        try
        {
            // The queue holds a single CREATEDATA operation whose INPUTXML is the caller's policy
            // XML as given.
            QMQueueObj = new OperationQueue(false);
		    OperObj = new Operation("ENTITY", "CREATEDATA");
		    OperObj.AddParameter("INPUTXML", SecurityPolicyXML);
            QMQueueObj.AddOperation(OperObj);

            OperationXML = QMQueueObj.Xml;

		    OMIObj = new OMInterface( UserID, Language,TenantName);
		    // Execute rewrites OperationXML with its reply. A non-null return means the create
		    // failed and the reply is not parsed.
		    ErrorXML = OMIObj.Execute(ref OperationXML);

            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_SECURITYPOLICYCREATIONFAILED"
                    , GetType().ToString()
                    , "CreateSecurityPolicy"
                    , null
                    , ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
             // Assigned only after a successful Execute, so a caller that gets null back can read
             // the new policy from SecurityPolicyXML.
             SecurityPolicyXML =CommonFunctions.processReturnXML(OperationXML,"CREATEDATA");
        }
        catch (System.Exception ex)
        {
            // Any exception, including malformed XML inside processReturnXML, lands here and
            // becomes an error entry that carries the exception.
            ErrorXML = ALEngineError.PrepareExceptionXML(ex);
            ExceptionTracing.LogError(TenantName, ErrorXML);
            ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_SECURITYPOLICYCREATIONFAILED"
                    , GetType().ToString()
                    , "CreateSecurityPolicy"
                    , ex
                    , null);
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        return null;
    }

    /// <summary>
    /// Runs in this order: find the Admin user, read the stored policy, diff it against
    /// SecurityPolicyXML, rewrite the section ACLs when anything changed, then save the policy. The
    /// stored policy must be read before the final ENTITY UPDATE, because after the update the diff
    /// would find nothing. Batch and missing-owner errors do not stop the method. The admin lookup,
    /// the policy read, the section read and the final update do stop it and return at once.
    /// </summary>
    public string UpdateSecurityPolicy(string SecurityPolicyXML)
    {
        string sSecurityPolicyID=null;
        StringBuilder SecAttrBldr = null;
        StringBuilder StrBldSectionsXML = null;
        StringBuilder TempSectionXML = null;
        XmlDocument objXMLDoc=null;
        XmlNode objXMLNode=null;
        XmlNode oAdminUserNode = null;
        string sAdminUserID=null;
        int iCount = 0;
        // Maps a group ID to the new OMAccessRightValue it must be granted on every section. It
        // holds groups whose level changed and groups that appear only in the new policy. The
        // first value added for a group wins.
        HybridDictionary objGroupOperationAccessRewritingHash=null; 
        // Groups to revoke on every section: those missing from the new policy, and those whose
        // access right changed.
        List<string> arrGroupRevocationIDList = new List<string>();
        // Groups already settled by the diff, whether unchanged, moved to an equal right, or
        // changed. The second pass skips them, so they are never re-granted as new groups.
        List<string> arrGroupAuthorizationIDList = new List<string>();
        string sSearchResultXml=null;
        XPathDocument oCurrentSPXml = null;
        XPathNavigator oCurrentSPNav = null;
        XPathNodeIterator oCurrentSPAccessNodes = null;
        XPathNodeIterator oCurrentSPGroupNodes = null;
        XPathDocument oNewSPXml=null;
        XPathNavigator oNewSPNav = null;
        XPathNavigator oNewSPGroupIDNav = null;
        StringBuilder assignxml = null;
        string sOriginalGroupID = null;
        string sOriginalAccess=null;
        string sNewAccess=null;
        // Both flags are set to true when the owner or everyone right differs between the stored
        // and the new policy.
        bool bSecurityPolicyUserEqualtypermissions = false;
        bool bSecurityPolicyEveryoneEqualtypermissions = false;
        XPathNavigator oSPUserNav=null;
        XPathNavigator oNewSPOwnerNode=null;
        XPathNavigator oSPEveryOneNav=null;
        XPathNavigator oNewSPEveryOneNav=null;
        XPathNavigator oSPCompleteEveryoneNav=null;
        string sCurrentOwnerAccess = null;
        string sNewOwnerAccess = null;
        string sCurrentEveryoneAccess = null;
        string sNewEveryoneAccess = null;
        XPathDocument xpathDocSearchOutXML = null;
        XPathNavigator xpathDocsearchNavg = null;
        XPathNodeIterator oItrSectionNode = null;
        string sSectionID = null;
        UGMEngine.UserGroup objUserGroup = null;
        bool bIsAdmin = false;
        string sCompleteAccess=null;
        try
        {
            //HashTable to store the actions to be performed per group
            objGroupOperationAccessRewritingHash = new HybridDictionary();
            QMQueueObj = new OperationQueue(true);
            objXMLDoc = new XmlDocument();
            strdict_AdditionalInfo=new StringDictionary();
            OMIObj = new OMInterface( UserID, Language,TenantName);
            objXMLDoc.LoadXml(SecurityPolicyXML);
            objXMLNode = objXMLDoc.DocumentElement;
            // SECURITYPOLICYID must be a child of the root element. If it is missing,
            // SelectSingleNode returns null, the NullReferenceException goes to the catch block,
            // and an UPDATESECURITYPOLICYFAILED error is returned.
            sSecurityPolicyID = objXMLNode.SelectSingleNode("SECURITYPOLICYID").InnerText;
            SearchObj = new SearchHelper(UserID, Language, TenantName);
            SearchObj.SearchAllFacets = false;
            SearchObj.SortColumnName = "USERID";
            SearchObj.SortOrder = "ASC";
            // At most one user whose LOGINNAME equals Admin is fetched, sorted by USERID. That
            // user's ID is what gets complete access on sections with an admin owner.
            SearchObj.MaxResultSize = 1;
            SearchObj.Init("USER", "ENTITY");
            SearchObj.AddFilter("LOGINNAME", "EQUALTO", "Admin",false, "USER");
            SearchObj.AddFields("USERID", "USER");
            sSearchResultXml = null;
            ErrorXML = SearchObj.DoSearch(ref sSearchResultXml);
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECTION_USERREADFAILED"
                    , GetType().ToString()
                    , "UpdateSecurityPolicy"
                    , null
                    , ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            objXMLDoc = new XmlDocument();
            objXMLDoc.LoadXml(sSearchResultXml);
            oAdminUserNode = objXMLDoc.SelectSingleNode("USERCOLLECTION/USER");
            // With no such user the update stops before anything is read or changed.
            if (oAdminUserNode != null)
            {
                sAdminUserID = oAdminUserNode.SelectSingleNode("USERID").InnerText;
            }
            else
            {
                ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_USERADMINNOTFOUND"
                    , GetType().ToString()
                    , "UpdateSecurityPolicy"
                    , null
                    , null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
                                
        
            // The capacity only avoids regrowth. The same builder is emptied later and reused for
            // the section search.
            TempSectionXML = new StringBuilder(1850);

            //Forming the request XML to read the details of the current security policy
           		TempSectionXML.Append("<SEARCH>\r\n\t                                                <TARGETOBJECT>SECURITYPOLICY</TARGETOBJECT>\r\n\t                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n                                                    <SESSIONINFO Language=\"" + Language + "\" UserID=\"" + UserID + "\" TenantName=\"" + TenantName + "\"/>");
                                // AUTHORIZATIONREQUIRED FALSE lets the read succeed whatever the
                                // caller's own rights on the policy. MAXRESULTSIZE 1 limits the
                                // result to the one matching ID.
                                TempSectionXML.Append("\r\n\t                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
            TempSectionXML.Append("\r\n\t                                                \t<MAXRESULTSIZE>1</MAXRESULTSIZE>");
            TempSectionXML.Append("\r\n\t                                                \t<TARGETENTITY>");
            TempSectionXML.Append("\r\n\t                                                \t\t<PRIVILEGENAME>READ</PRIVILEGENAME>");
            TempSectionXML.Append("\r\n\t                                                \t\t<FILTERLIST>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t<FILTER>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t\t<EXPRESSION>SECURITYPOLICYID</EXPRESSION>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t\t<OPERATOR>EQUALTO</OPERATOR>");
            // The policy ID comes from caller XML, so SecurityElement.Escape encodes characters
            // such as < and & before it goes into the request.
            TempSectionXML.Append("\r\n\t                                                \t\t\t\t<EXPRESSIONVALUE>" + SecurityElement.Escape(sSecurityPolicyID) + "</EXPRESSIONVALUE>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t\t<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t</FILTER>");
            TempSectionXML.Append("\r\n\t                                                \t\t</FILTERLIST>");
            TempSectionXML.Append("\r\n\t                                                \t\t<SELECTLIST>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t<EXPRESSION>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t\t<FIELDNAME>POLICYDETAILS</FIELDNAME>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t\t<ALIAS>POLICYDETAILS</ALIAS>");
            TempSectionXML.Append("\r\n\t                                                \t\t\t</EXPRESSION>");
            TempSectionXML.Append("\r\n\t                                                \t\t</SELECTLIST>");
            TempSectionXML.Append("\r\n\t                                                \t</TARGETENTITY>");
            TempSectionXML.Append("\r\n\t                                                </SEARCH>");
            obj_WelbezaSearch = new WelbezaSearch(UserID, Language, TenantName);
            sSearchResultXml = null;
            // The hierarchical result nests the stored policy document under
            // SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS, which is why the paths below
            // repeat SECURITYPOLICY.
            ErrorXML = obj_WelbezaSearch.GetHierarchialData(TempSectionXML.ToString(), ref sSearchResultXml);

            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_SECURITYREADFAILED"
                    , GetType().ToString()
                    , "UpdateSecurityPolicy"
                    , null
                    , ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }

            oCurrentSPXml = new XPathDocument(new System.IO.StringReader(sSearchResultXml));
            oCurrentSPNav = oCurrentSPXml.CreateNavigator();
            // Selects every child of the stored policy root, meaning each access-level element.
            // Each one carries an OMAccessRightValue attribute and may hold several GROUPID
            // children.
            oCurrentSPAccessNodes = oCurrentSPNav.Select("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/*");

            // The incoming XML is parsed a second time as an XPathDocument for navigation. Its
            // paths start at the root SECURITYPOLICY without the collection wrapper.
            oNewSPXml = new XPathDocument(new System.IO.StringReader(SecurityPolicyXML));
            oNewSPNav = oNewSPXml.CreateNavigator();

            assignxml = new StringBuilder();
            // Each group found under each stored access element ends in exactly one of three
            // outcomes: kept as is, revoked, or revoked and re-granted with a new right.
            foreach (XPathNavigator oCurrentSPAccessNode in oCurrentSPAccessNodes)
            {
                oCurrentSPGroupNodes = oCurrentSPAccessNode.Select("GROUPID");

                foreach (XPathNavigator oCurrentSPGroupNode in oCurrentSPGroupNodes)
                {
                    sOriginalGroupID = oCurrentSPGroupNode.Value;
                    // The XPath builder is emptied before each use, because it is shared by both
                    // lookups in this loop.
                    assignxml.Remove(0, assignxml.Length);
                    assignxml.AppendFormat("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/{0}/GROUPID[text()='{1}']", oCurrentSPAccessNode.Name, sOriginalGroupID);

                    // A group still listed under an element with the same name is unchanged. It
                    // only goes into the settled list, so no ACL work is done for it.
                    oNewSPGroupIDNav = oNewSPNav.SelectSingleNode(assignxml.ToString());
                    if (oNewSPGroupIDNav != null)
                    {
                        if (!arrGroupAuthorizationIDList.Contains(sOriginalGroupID))
                            arrGroupAuthorizationIDList.Add(sOriginalGroupID);
                    }
                    else
                    {
                        assignxml.Remove(0, assignxml.Length);
                        // Otherwise the group is looked up under any element of the new policy, to
                        // tell a removed group from a moved one.
                        assignxml.AppendFormat("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/*/GROUPID[text()='{0}']", sOriginalGroupID);
                        oNewSPGroupIDNav = oNewSPNav.SelectSingleNode(assignxml.ToString());
                        // A group absent from the whole new policy is revoked on each section and
                        // never re-granted.
                        if (oNewSPGroupIDNav == null)
                        {
                            if (!arrGroupRevocationIDList.Contains(sOriginalGroupID))
                                arrGroupRevocationIDList.Add(sOriginalGroupID);
                        }
                        else
                        {
                            sOriginalAccess = oCurrentSPAccessNode.GetAttribute("OMAccessRightValue", "");
                            // Moves from the GROUPID node to its element so the new level's
                            // OMAccessRightValue can be read.
                            oNewSPGroupIDNav.MoveToParent();
                            sNewAccess = oNewSPGroupIDNav.GetAttribute("OMAccessRightValue", "");
                            // The comparison ignores case. For example, READ under one element and
                            // read under another count as equal, so the group only goes into the
                            // settled list.
                            if (String.Compare(sOriginalAccess,sNewAccess,true)==0)
                            {
                                if (!arrGroupAuthorizationIDList.Contains(sOriginalGroupID))
                                    arrGroupAuthorizationIDList.Add(sOriginalGroupID);
                            }
                            else
                            {
                                // A real change puts the group in all three collections. REVOKE is
                                // queued before CREATE in each batch, so the old right is removed
                                // and then the new value from the hash is granted.
                                if (!arrGroupAuthorizationIDList.Contains(sOriginalGroupID))
                                    arrGroupAuthorizationIDList.Add(sOriginalGroupID);
                                if (!arrGroupRevocationIDList.Contains(sOriginalGroupID))
                                    arrGroupRevocationIDList.Add(sOriginalGroupID);
                                if (!objGroupOperationAccessRewritingHash.Contains(sOriginalGroupID))
                                    objGroupOperationAccessRewritingHash.Add(sOriginalGroupID, sNewAccess);
                            }
                        }
                    }
                }
            }

            // Groups that are only in the new policy get their new access right assigned
            oCurrentSPGroupNodes = oNewSPNav.Select("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/*/GROUPID");
            foreach (XPathNavigator oNewSPGroupNode in oCurrentSPGroupNodes)
            {
                sOriginalGroupID = oNewSPGroupNode.Value;
                // For example, group 9 present only in the new policy under an element with
                // OMAccessRightValue WRITE gets hash[9] = WRITE. A group listed twice keeps the
                // value of its first element.
                if (!arrGroupAuthorizationIDList.Contains(sOriginalGroupID))
                {
                    if (!objGroupOperationAccessRewritingHash.Contains(sOriginalGroupID))
                    {
                        oNewSPGroupNode.MoveToParent();
                        sNewAccess = oNewSPGroupNode.GetAttribute("OMAccessRightValue", "");
                        objGroupOperationAccessRewritingHash.Add(sOriginalGroupID, sNewAccess);
                    }
                }
            }

                // OWNER_PERMISSION must exist in both the stored and the new policy. A missing
                // node makes GetAttribute throw, and the catch block turns that into an update
                // failure.
                oSPUserNav = oCurrentSPNav.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/OWNER_PERMISSION");
                oNewSPOwnerNode = oNewSPNav.SelectSingleNode("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/OWNER_PERMISSION");
                sCurrentOwnerAccess = oSPUserNav.GetAttribute("OMAccessRightValue", "");
                sNewOwnerAccess = oNewSPOwnerNode.GetAttribute("OMAccessRightValue", "");
                if (String.Compare(sCurrentOwnerAccess,sNewOwnerAccess,true)!=0)
                {
                    bSecurityPolicyUserEqualtypermissions = true;
                }

                oSPEveryOneNav = oCurrentSPNav.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/EVERYONE_PERMISSION");
                oNewSPEveryOneNav = oNewSPNav.SelectSingleNode("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/EVERYONE_PERMISSION");
                // A missing EVERYONE_PERMISSION counts as NOACCESS on either side. Adding or
                // removing the node therefore raises the flag only when the other side holds a
                // different value.
                if (oSPEveryOneNav != null)
                    sCurrentEveryoneAccess = oSPEveryOneNav.GetAttribute("OMAccessRightValue", "");
                else
                    sCurrentEveryoneAccess = "NOACCESS";
                if (oNewSPEveryOneNav != null)
                    sNewEveryoneAccess = oNewSPEveryOneNav.GetAttribute("OMAccessRightValue", "");
                else
                    sNewEveryoneAccess = "NOACCESS";
                if (String.Compare(sCurrentEveryoneAccess,sNewEveryoneAccess,true)!=0)
                {
                    bSecurityPolicyEveryoneEqualtypermissions = true;
                }

                // DW_COMPLETE_ACCESS is required in the new policy. Its right is granted to the
                // Admin user on sections whose owner is an admin.
                oSPCompleteEveryoneNav = oNewSPNav.SelectSingleNode("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/DW_COMPLETE_ACCESS");
                sCompleteAccess = oSPCompleteEveryoneNav.GetAttribute("OMAccessRightValue", "");

            // With no revocation, no grant and neither flag set, the section search is skipped and
            // only the ENTITY UPDATE runs.
            if (arrGroupRevocationIDList.Count > 0 || objGroupOperationAccessRewritingHash.Count > 0 || bSecurityPolicyEveryoneEqualtypermissions || bSecurityPolicyUserEqualtypermissions)
            {
                sSearchResultXml = null;
                TempSectionXML.Remove(0, TempSectionXML.Length);
                // Reads every section linked to the policy through SECTION_SECURITYPOLICY, with
                // its name, path and owner. No MAXRESULTSIZE is set here.
                TempSectionXML.Append("<SEARCH>\r\n\t                                                <TARGETOBJECT>SECTION</TARGETOBJECT>\r\n\t                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                                <SESSIONINFO Language=\"" + Language + "\" UserID=\"" + UserID + "\" TenantName=\"" + TenantName + "\"/>");
                                    TempSectionXML.Append("\r\n\t                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                TempSectionXML.Append("\r\n\t                                                <TARGETENTITY>");
                TempSectionXML.Append("\r\n\t\t                                                <PRIVILEGENAME>READ</PRIVILEGENAME>");
                TempSectionXML.Append("\r\n\t\t                                                <SELECTLIST>");
                TempSectionXML.Append("\r\n\t\t\t                                                <EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t\t\t                                                <FIELDNAME>SECTIONID</FIELDNAME>");
                TempSectionXML.Append("\r\n\t\t\t\t                                                <ALIAS>SECTIONID</ALIAS>");
                TempSectionXML.Append("\r\n\t\t\t                                                </EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t\t                                                <EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t\t\t                                                <FIELDNAME>NAME</FIELDNAME>");
                TempSectionXML.Append("\r\n\t\t\t\t                                                <ALIAS>NAME</ALIAS>");
                TempSectionXML.Append("\r\n\t\t\t                                                </EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t\t                                                <EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t\t\t                                                <FIELDNAME>PATH</FIELDNAME>");
                TempSectionXML.Append("\r\n                                            \t\t\t\t    <ALIAS>PATH</ALIAS>");
                TempSectionXML.Append("\r\n\t\t\t                                                </EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t                                                 </SELECTLIST>");
                TempSectionXML.Append("\r\n                                            \t\t     <FILTERLIST>");
                TempSectionXML.Append("\r\n\t\t\t                                                <FILTER>");
                TempSectionXML.Append("\r\n                                            \t\t\t\t    <EXPRESSION>SECURITYPOLICYID</EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t    <OPERATOR>EQUALTO</OPERATOR>");
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t    <EXPRESSIONVALUE>" + SecurityElement.Escape(sSecurityPolicyID) + "</EXPRESSIONVALUE>");
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t    <ISCASESENSITIVE>False</ISCASESENSITIVE>");
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t    <RELATIONSHIPNAME>SECTION_SECURITYPOLICY</RELATIONSHIPNAME>");
                TempSectionXML.Append("\r\n\t\t\t                            \t\t\t\t    </FILTER>");
                TempSectionXML.Append("\r\n                                                            <FILTER>");
                TempSectionXML.Append("\r\n                                            \t\t\t\t    <EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t    <OPERATOR>NOTEQUALTO</OPERATOR>");
                // Sections whose MARKEDASDELETED equals 2 are filtered out and keep their current
                // entries.
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t    <EXPRESSIONVALUE>2</EXPRESSIONVALUE>");
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t    <ISCASESENSITIVE>False</ISCASESENSITIVE>");
                TempSectionXML.Append("\r\n\t\t\t                            \t\t\t\t    </FILTER>");
                TempSectionXML.Append("\r\n\t\t                            \t\t\t\t     </FILTERLIST>");
                TempSectionXML.Append("\r\n\t\t                            \t\t\t\t     <RELATIONSHIP NAME=\"SECTION_OWNER\">");
                			TempSectionXML.Append("\r\n                            \t\t\t\t\t\t\t <SELECTLIST>");
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t<EXPRESSION>");
                TempSectionXML.Append("\r\n\t\t\t\t\t                            \t\t\t\t<FIELDNAME>USERID</FIELDNAME>");
                TempSectionXML.Append("\r\n\t\t\t\t\t                            \t\t\t\t<ALIAS>USERID</ALIAS>");
                TempSectionXML.Append("\r\n\t\t\t\t                            \t\t\t\t</EXPRESSION>");
                			TempSectionXML.Append("\r\n\t\t\t                            \t\t\t\t</SELECTLIST>");
                			TempSectionXML.Append("\r\n\t\t                            \t\t\t\t    </RELATIONSHIP>");
                TempSectionXML.Append("\r\n\t                            \t\t\t\t</TARGETENTITY>");
                TempSectionXML.Append("\r\n                            \t\t\t\t</SEARCH>");
                ErrorXML = obj_WelbezaSearch.GetHierarchialData(TempSectionXML.ToString(), ref sSearchResultXml);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(
                          "DAMENGINE_SECURITYPOLICY_SECTIONREADFAILED"
                        , GetType().ToString()
                        , "UpdateSecurityPolicy"
                        , null
                        , ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                xpathDocSearchOutXML = new XPathDocument(new System.IO.StringReader(sSearchResultXml));
                xpathDocsearchNavg = xpathDocSearchOutXML.CreateNavigator();
                // Iterates the SECTIONID nodes and steps up to each SECTION from there, so every
                // section is handled exactly once.
                oItrSectionNode = xpathDocsearchNavg.Select("SECTIONCOLLECTION/SECTION/SECTIONID");
                 SecAttrBldr = new StringBuilder();
                 StrBldSectionsXML = new StringBuilder();

                 XPathNavigator oSectionNode;
                 XPathNavigator oNavigator;
                 ulong iOwnerUserID;

                while(oItrSectionNode.MoveNext())
                {
                    oNavigator = oItrSectionNode.Current;
                    sSectionID = oNavigator.Value;
                    oNavigator.MoveToParent();
                    oSectionNode = oNavigator.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    // A section without an owner gets no revoke or grant. It is reported in the
                    // error collection instead.
                    if (oSectionNode != null)
                    {
                        // One OBJECT per section lists every accessor to revoke: the revoked
                        // groups, the owner's user ID when the owner right changed, and EveryOneID
                        // when the everyone right changed.
                        if (arrGroupRevocationIDList.Count > 0 || bSecurityPolicyUserEqualtypermissions || bSecurityPolicyEveryoneEqualtypermissions)
                        {
                            StrBldSectionsXML.AppendFormat("<OBJECT><ID>{0}</ID>", sSectionID);
                            foreach (string sRevokeGroupID in arrGroupRevocationIDList)
                            {
                                StrBldSectionsXML.AppendFormat("<ACCESSOR><ID>{0}</ID></ACCESSOR>", sRevokeGroupID);
                            }
                            if (bSecurityPolicyUserEqualtypermissions)
                            {
                                StrBldSectionsXML.AppendFormat("<ACCESSOR><ID>{0}</ID></ACCESSOR>", oSectionNode.Value);
                            }
                            if (bSecurityPolicyEveryoneEqualtypermissions)
                            {
                                StrBldSectionsXML.AppendFormat("<ACCESSOR><ID>{0}</ID></ACCESSOR>", EveryOneID);
                            }
                            StrBldSectionsXML.Append("</OBJECT>");
                        }
                        // One OBJECTINSTANCE per section holds the new ACL entries. The same
                        // condition shape as the revoke block ensures that every revoked owner or
                        // everyone accessor gets its new right back.
                        if (objGroupOperationAccessRewritingHash.Count > 0 || bSecurityPolicyUserEqualtypermissions || bSecurityPolicyEveryoneEqualtypermissions)
                        {
                            SecAttrBldr.Append("<OBJECTINSTANCE>");
                            SecAttrBldr.AppendFormat("<OBJECTID>{0}</OBJECTID>", sSectionID);
                            SecAttrBldr.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                            SecAttrBldr.Append("<OBJECTTYPENAME>SECTION</OBJECTTYPENAME>");
                            SecAttrBldr.Append("<ACCESSCONTROLLIST>");
                            // Each group from the hash becomes a GROUP entry with its new
                            // privilege value. Every section receives the same set.
                            foreach (string sGroupID in objGroupOperationAccessRewritingHash.Keys)
                            {
                                SecAttrBldr.Append("<ACCESSCONTROLENTRY>");
                                SecAttrBldr.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", objGroupOperationAccessRewritingHash[sGroupID]);
                                SecAttrBldr.Append("<ACCESSORTYPE>GROUP</ACCESSORTYPE>");
                                SecAttrBldr.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", sGroupID);
                                SecAttrBldr.Append("</ACCESSCONTROLENTRY>");
                            }
                            if (bSecurityPolicyUserEqualtypermissions)
                            {
                                SecAttrBldr.Append("<ACCESSCONTROLENTRY>");
                                SecAttrBldr.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", sNewOwnerAccess);
                                SecAttrBldr.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                                SecAttrBldr.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", oSectionNode.Value);
                                SecAttrBldr.Append("</ACCESSCONTROLENTRY>");

                                /* For Admin user assign complete access */
                                objUserGroup = new UGMEngine.UserGroup(UserID, Language, TenantName);
                                iOwnerUserID = 0;
                                // An owner ID that does not parse leaves iOwnerUserID at 0, and
                                // that value is what IsUserAdmin is asked about.
                                UInt64.TryParse(oSectionNode.Value, out iOwnerUserID);
                                // The admin check is made on the section owner. The extra
                                // complete-access entry, however, names the Admin user found at
                                // the start, not the owner.
                                objUserGroup.IsUserAdmin(iOwnerUserID, ref bIsAdmin);
                                if (bIsAdmin)
                                {
                                    SecAttrBldr.Append("<ACCESSCONTROLENTRY>");
                                    SecAttrBldr.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", sCompleteAccess);
                                    SecAttrBldr.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                                    SecAttrBldr.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", sAdminUserID);
                                    SecAttrBldr.Append("</ACCESSCONTROLENTRY>");
                                }
                            }
                            // The everyone entry uses the new EVERYONE_PERMISSION value, or
                            // NOACCESS when that node is missing.
                            if (bSecurityPolicyEveryoneEqualtypermissions)
                            {
                                SecAttrBldr.Append("<ACCESSCONTROLENTRY>");
                                SecAttrBldr.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", sNewEveryoneAccess);
                                SecAttrBldr.Append("<ACCESSORTYPE>EVERYONE</ACCESSORTYPE>");
                                SecAttrBldr.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", EveryOneID);
                                SecAttrBldr.Append("</ACCESSCONTROLENTRY>");
                            }
                            SecAttrBldr.Append("</ACCESSCONTROLLIST>");
                            SecAttrBldr.Append("</OBJECTINSTANCE>");
                        }
                        // CurrentPosition counts from 1, so a flush happens after sections 100,
                        // 200 and so on. With 250 owned sections, two flushes happen here and the
                        // last 50 go in the flush after the loop. A flush is skipped when the
                        // section at that position has no owner, and its entries then wait for a
                        // later flush.
                        if (oItrSectionNode.CurrentPosition % 100 == 0)
                        {
                            QMQueueObj = new OperationQueue(true);
                            if (!string.IsNullOrEmpty(StrBldSectionsXML.ToString()))
                            {
                                // The wrappers are added only at flush time, and the REVOKE
                                // operation is queued before CREATE. Changed groups, owner and
                                // everyone are therefore removed before their new rights are
                                // written.
                                StrBldSectionsXML.Insert(0, "<REVOKELIST>");
                                StrBldSectionsXML.Append("</REVOKELIST>");
                                OperObj = new Operation("AUTHORIZATION", "REVOKE");
                                OperObj.AddParameter("INPUTXML", StrBldSectionsXML.ToString());
                                QMQueueObj.AddOperation(OperObj);
                                StrBldSectionsXML.Remove(0, StrBldSectionsXML.Length);
                            }
                            if (!string.IsNullOrEmpty(SecAttrBldr.ToString()))
                            {
                                SecAttrBldr.Insert(0, "<AUTHORIZATION>");
                                SecAttrBldr.Append("</AUTHORIZATION>");
                                OperObj = new Operation("AUTHORIZATION", "CREATE");
                                OperObj.AddParameter("INPUTXML", SecAttrBldr.ToString());
                                QMQueueObj.AddOperation(OperObj);
                                SecAttrBldr.Remove(0, SecAttrBldr.Length);
                            }
                            // iCount counts positions already flushed. The check after the loop
                            // uses it to decide whether a remainder is left.
                            iCount += 100;
                            OperationXML = QMQueueObj.Xml;
                            ErrorXML = OMIObj.Execute(ref OperationXML);

                            // A failed batch is recorded but processing goes on. Later batches and
                            // the policy update still run, and the error is returned at the end.
                            if (ErrorXML != null)
                            {
                                ALEngineErrorObj.AppendError(
                                      "DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED"
                                    , GetType().ToString()
                                    , "UpdateSecurityPolicy"
                                    , null
                                    , ErrorXML);
                            }
                        }
                    }
                    else
                    {
                        // FormExtraInformationNode builds the node that is read back through
                        // ExtraInformationNode for this error, which carries the section name and
                        // path.
                        CommonFunctionsObj.FormExtraInformationNode(oNavigator.SelectSingleNode("NAME").Value, oNavigator.SelectSingleNode("PATH").Value, "Section owner not found");
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", oNavigator.SelectSingleNode("NAME").Value);
                        strdict_AdditionalInfo.Add("SECTIONPATH", oNavigator.SelectSingleNode("PATH").Value);
                        ALEngineErrorObj.AppendError(
                                          "DAMENGINE_SECURITYPOLICY_SECTIONOWNERNOTFOUND"
                                        , GetType().ToString()
                                        , "UpdateSecurityPolicy"
                                        , CommonFunctionsObj.ExtraInformationNode
                                        , strdict_AdditionalInfo
                                        , null
                                        , null);
                    }                
                    
                }
                        // Flushes whatever the last partial batch collected. For example, with 250
                        // sections iCount is 200, so this runs. With exactly 200 sections it does
                        // not, and the builders are already empty.
                        if (iCount < oItrSectionNode.Count)
                        {
                        if (oItrSectionNode.Count > 0)
                        {                            
                            QMQueueObj = new OperationQueue(true);
                            if (!string.IsNullOrEmpty(StrBldSectionsXML.ToString()))
                            {
                                StrBldSectionsXML.Insert(0, "<REVOKELIST>");
                                StrBldSectionsXML.Append("</REVOKELIST>");
                                OperObj = new Operation("AUTHORIZATION", "REVOKE");
                                OperObj.AddParameter("INPUTXML", StrBldSectionsXML.ToString());
                                QMQueueObj.AddOperation(OperObj);

                                StrBldSectionsXML.Remove(0, StrBldSectionsXML.Length);
                            }

                            if (!string.IsNullOrEmpty(SecAttrBldr.ToString()))
                            {
                                SecAttrBldr.Insert(0, "<AUTHORIZATION>");
                                SecAttrBldr.Append("</AUTHORIZATION>");
                                OperObj = new Operation("AUTHORIZATION", "CREATE");
                                OperObj.AddParameter("INPUTXML", SecAttrBldr.ToString());
                                QMQueueObj.AddOperation(OperObj);

                                SecAttrBldr.Remove(0, SecAttrBldr.Length);
                            }
                            OperationXML = QMQueueObj.Xml;
                            ErrorXML = OMIObj.Execute(ref OperationXML);

                            if (ErrorXML != null)
                            {
                                ALEngineErrorObj.AppendError(
                                      "DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED"
                                    , GetType().ToString()
                                    , "UpdateSecurityPolicy"
                                    , null
                                    , ErrorXML);
                            }
                        }
                    }
                }
            
            // The policy entity is saved whether or not any section ACL changed, and only after
            // all section batches have been executed.
            OperObj = new Operation("ENTITY", "UPDATE");
            OperObj.AddParameter("INPUTXML", SecurityPolicyXML);
		    // A fresh queue and a fresh OMInterface, so nothing left from the batches goes into
		    // this call.
		    QMQueueObj = new OperationQueue(true);
            QMQueueObj.AddOperation(OperObj);

            OperationXML = QMQueueObj.Xml;

		    OMIObj = new OMInterface( UserID, Language,TenantName);
		    ErrorXML = OMIObj.Execute(ref OperationXML);

            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED"
                    , GetType().ToString()
                    , "UpdateSecurityPolicy"
                    , null
                    , ErrorXML);
                 // A failed save returns at once. Any section changes already executed stay in
                 // place.
                 return ALEngineErrorObj.ErrorCollectionXML;
            }

        }
        catch (System.Exception ex)
        {
            ErrorXML = ALEngineError.PrepareExceptionXML(ex);
            ExceptionTracing.LogError(TenantName, ErrorXML);
            ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED"
                    , GetType().ToString()
                    , "UpdateSecurityPolicy"
                    , ex
                    , null);
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        // On success the collection is still returned. It may hold batch and missing-owner errors
        // gathered above, unlike Create and Delete, which return null.
        return ALEngineErrorObj.ErrorCollectionXML;
    }


    /// <summary>
    /// Takes a SECURITYPOLICYCOLLECTION of policy IDs and moves every section of each policy to
    /// DefaultSP before deleting it. All reassignments and deletes build up in one queue that is
    /// executed once at the end, so nothing is sent if any read or SetAccessRights call fails
    /// first.
    /// </summary>
    public string DeleteSecurityPolicy(string SecurityPolicyIDListXML)
    {
        XmlDocument oXMLDocSecurityPolicyIDList=null;
        XmlNodeList oSecurityPolicyNodeCollection = null;
        string sSecurityPolicyID=null;
        string sDefaultSPSearchResultXML=null;
        XmlDocument oSearchResultXmlDoc=null;
        XmlNode oXmlNodeResult=null;
        string sDefaultSecurityPolicyID=null;

        string sSearchResultXML=null;
        XmlDocument oSectionCollectionXmlDoc=null;
        XmlNodeList oSectionNodeCollection = null;
        XmlNode oSectionNode=null;
        XmlNode oUserNode=null;

        Section objSection=null;
        try
        {
            objSection = new Section(UserID, Language, TenantName);
            // The error collection is replaced here, so errors from earlier calls on this instance
            // are not returned by a delete.
            ALEngineErrorObj = new ALEngineError();
            QMQueueObj = new OperationQueue(true);
            oXMLDocSecurityPolicyIDList = new XmlDocument();
            SearchObj = new SearchHelper(UserID, Language, TenantName);
            SearchObj.SearchAllFacets = false;
            SearchObj.SortColumnName = "SECURITYPOLICYID";
            SearchObj.SortOrder = "ASC";
            SearchObj.MaxResultSize = 1;
            SearchObj.Init("SECURITYPOLICY", "ENTITY");
            // Sections of the deleted policies are moved to the single policy named DefaultSP.
            // Without it the method stops before any change.
            SearchObj.AddFilter("POLICYNAME", "EQUALTO", "DefaultSP",false, "SECURITYPOLICY");
            SearchObj.AddFields("ENTITY", "SECURITYPOLICYID", "SECURITYPOLICY");
            sDefaultSPSearchResultXML = null;
            ErrorXML = SearchObj.DoSearch(ref sDefaultSPSearchResultXML);
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_DEFAULTSECURITYPOLICYREADFAILED"
                    , GetType().ToString()
                    , "DeleteSecurityPolicy"
                    , null
                    , ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            oSearchResultXmlDoc = new XmlDocument();
            oSearchResultXmlDoc.LoadXml(sDefaultSPSearchResultXML);
            oXmlNodeResult = oSearchResultXmlDoc.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY");
            // The DefaultSP ID is later converted with Convert.ToUInt64, so a non-numeric ID
            // throws into the catch block.
            if (oXmlNodeResult != null)
            {
                sDefaultSecurityPolicyID = oXmlNodeResult.SelectSingleNode("SECURITYPOLICYID").InnerText;
            }
            else
            {
                ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_DEFAULTSECURITYPOLICYNOTFOUND"
                    , GetType().ToString()
                    , "DeleteSecurityPolicy"
                    , null
                    , null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }


            oXMLDocSecurityPolicyIDList.LoadXml(SecurityPolicyIDListXML);
            // An empty collection queues nothing, but the single Execute still runs with the empty
            // queue.
            oSecurityPolicyNodeCollection = oXMLDocSecurityPolicyIDList.SelectNodes("SECURITYPOLICYCOLLECTION/SECURITYPOLICY");
            foreach (XmlNode oSecurityPolicyIDNode in oSecurityPolicyNodeCollection)
            {
                sSecurityPolicyID = oSecurityPolicyIDNode.SelectSingleNode("SECURITYPOLICYID").InnerText;
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.Init("SECTION", "ENTITY");
                // The filter is on the SECTION_SECURITYPOLICY relationship, and no MAXRESULTSIZE
                // is set, so every linked section is returned.
                SearchObj.AddFilter("SECURITYPOLICYID", "EQUALTO", sSecurityPolicyID,false, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("NAME", "SECTION");
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                sSearchResultXML = null;
                ErrorXML = SearchObj.DoSearch(ref sSearchResultXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(
                          "DAMENGINE_SECURITYPOLICY_SECTIONREADFAILED"
                        , GetType().ToString()
                        , "DeleteSecurityPolicy"
                        , null
                        , ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                oSectionCollectionXmlDoc = new XmlDocument();
                oSectionCollectionXmlDoc.LoadXml(sSearchResultXML);

                oSectionNodeCollection = oSectionCollectionXmlDoc.SelectNodes("SECTIONCOLLECTION/SECTION/SECTIONID");
                foreach (XmlNode oSectionNodeTemp in oSectionNodeCollection)
                {
                    oSectionNode = oSectionNodeTemp.ParentNode;
                    // A section with no owner USERID leaves oUserNode null, and the InnerText read
                    // throws into the catch block. Otherwise SetAccessRights appends DefaultSP
                    // reassignment operations to the shared queue, which it receives by ref.
                    oUserNode = oSectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    //Assign default SP to section if user has permission.
                    ErrorXML = objSection.SetAccessRights(
                             System.Convert.ToUInt64(oSectionNodeTemp.InnerText)
                            ,oUserNode.InnerText
                            ,System.Convert.ToUInt64(sDefaultSecurityPolicyID)
                             , Welbeza.DAM_SecurityPolicyLevel.SectionSecurityPolicyLevel
                            ,ref QMQueueObj
                            ,false
                             );

                    // The error string from SetAccessRights is returned as is, not wrapped in this
                    // class's error collection.
                    if (!string.IsNullOrEmpty(ErrorXML))
                        return ErrorXML;
                }

                // Each policy's delete is queued after its sections' reassignments, so the
                // sections are moved before the policy is removed in the same Execute call.
                OperObj = new Operation("ENTITY", "DELETE");
                OperObj.AddParameter("ENTITYID", sSecurityPolicyID);
                OperObj.AddParameter("ENTITYTYPENAME", "SECURITYPOLICY");
		        QMQueueObj.AddOperation(OperObj);
            }
		   

            // One Execute runs every reassignment and every delete for all listed policies.
            OperationXML = QMQueueObj.Xml;

		    OMIObj = new OMInterface( UserID, Language,TenantName);
		    ErrorXML = OMIObj.Execute(ref OperationXML);

            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_DELETESECURITYPOLICYFAILED"
                    , GetType().ToString()
                    , "DeleteSecurityPolicy"
                    , null
                    , ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }

        }
        catch (System.Exception ex)
        {
            // Failed XML parsing, a failed ID conversion or a missing owner node all end here as
            // DELETESECURITYPOLICYFAILED with the exception attached.
            ErrorXML = ALEngineError.PrepareExceptionXML(ex);
            ExceptionTracing.LogError(TenantName, ErrorXML);
            ALEngineErrorObj.AppendError(
                      "DAMENGINE_SECURITYPOLICY_DELETESECURITYPOLICYFAILED"
                    , GetType().ToString()
                    , "DeleteSecurityPolicy"
                    , ex
                    , null);
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        // Null signals that all reassignments and deletes were executed without error.
        return null;
    }
}
}
