/*
 * Moves a section, and depending on the level its subsections or every section under its path, to
 * a new security policy by queuing relation and authorization operations. SetAccessRights first
 * looks up the user whose login name is Admin; a caller with that ID skips the per-section
 * complete-access checks, and that ID always receives its own access entry. It then searches the
 * sections in scope, reads the details of their current policies plus the new one, and builds one
 * access list from the new policy's group, owner, admin and everyone settings. For each section
 * that must change it queues removal of the old association, a revoke, a grant and a new
 * association, flushing in batches of Section.NodeCountForOperation keys and, when
 * IsExecuteOperation is set, executing each batch and handing the caller a fresh queue. The method
 * overwrites shared instance members such as OMIObj, SearchObj, obj_DAMSearch,
 * strdict_AdditionalInfo, ErrorXML, OperObj and OperationXML.
 */
#region NameSpaces

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Data;
using System.Xml;
//using Welbeza.OM;
using System.Xml.Xsl;
using System.Xml.XPath;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
        #region Methods Public

        #region Access Control Methods

        /// <summary>
        /// SectionID is the section whose policy is set, OwnerID is the fallback owner for sections
        /// whose owner cannot be found in the search result, and Level selects SECTIONONLY,
        /// SUBSECTIONS or PATHONLY scope. OperationQueueObj is passed by reference because it is
        /// replaced after every executed batch. Returns the error collection XML, with an entry
        /// appended on each early exit.
        /// </summary>
        internal string SetAccessRights(UInt64 SectionID, string OwnerID, UInt64 SecurityPolicyID, Welbeza.DAM_SecurityPolicyLevel Level, ref OperationQueue OperationQueueObj, Boolean IsExecuteOperation)
        {
            #region Variables

            #region Local
            string strReturnXML = null;
            string strSectionInfo = null;
            string strSecurityPolicyID = null;
            string strOwnerID = null;
            string strSectionID = null;
            StringBuilder strBldr_Revoke = null;
            StringBuilder strBldr_Grant = null;
            StringBuilder strBldr_GroupGrant = null;
            StringBuilder strBldr_AdminGrant = null;
            StringBuilder strBldr_everyoneGrant = null;
            XmlNode NODE_SecurityPolicy = null;
            XmlNode ACCESSORID = null;
            XmlNodeList NODELIST_PolicyDefinition = null;
            XmlNode ASSEMBLYID = null;
            // Receives each value from UniqueID.Read, which becomes the ASSEMBLYID of one new
            // section-to-policy association.
            ulong ulint_IDToRead = 0;
            XmlDocument objXmlDoc = null;
            XmlNode NODE_Relationship = null;
            XmlNode ASSEMBLY = null;
            XmlNode CONTAINERTYPEID = null;
            XmlNode CONTAINSTYPEID = null;
            XmlNode RELATIONSHIPTYPEID = null;
            XmlNode RELATIONSHIPTYPE = null;
            XmlNode TYPE = null;
            XmlNode CONTAINSID = null;
            XmlNode CONTAINERID = null;
            string strSecurityPolicy = null;
            XmlDocument objXmlDoc_SecurityPolicy = null;
            string strRelationshipInfo = null;
            StringBuilder strBldr_SectionIDPath = null;
            string strReadInfo = null;
            XmlNode NODE_PolicyDetails = null;
            XmlNode NODE_GroupID = null;
            string strGrantPrivilege = null;
            string strOwnerPrivilege = null;
            ALEngineError ALEngineErrorObj = null;
            XPathDocument xpath_SearchError = null;
            XPathNavigator userNavigator = null;
            XPathNavigator sectionNav = null;
            XPathNavigator userIDNav = null;
            XPathNavigator securityPolicyNav = null;
            XPathNavigator securityPolicyDetailsNav = null;
            XPathNavigator NODE_Owner = null;
            bool isAccessAllowed = false;
            // Stays true unless a SECTIONONLY search returns no section; when false, no
            // REMOVEASSOCIATIONS operation is queued for that section.
            bool blnExecuteOperationExists = true;
            string strEveryonePrivilege = null;
            StringBuilder strBldr_CompleteAccess = null;
            StringBuilder strBldr_FacetsWrite = null;
            StringBuilder strBldr_FacetsDelete = null;
            StringCollection sectionFacetInstancesforRead = null;
            StringCollection sectionFacetInstancesforWrite = null;
            StringCollection sectionFacetInstancesforDelete = null;
            StringCollection sectionFacetInstancesforUpdatePolicy = null;
            StringBuilder strBldr_SearchCriteria = null;
            StringBuilder strBldr_XPath = null;
            string strSectionXML = null;
            StringBuilder strBldr_Facets = null;
            XPathNodeIterator facetInstancesNav = null;
            StringBuilder strBldr_SectionSPRelation = null;
            // Acts as the separator for the policy ID list: empty before the first ID is written
            // and "," after it.
            string strPolicyIDList = string.Empty;
            string strSecurityPolicyInfo = null;
            // Maps each section ID in scope to the ID of its current policy; its keys drive the
            // revoke, grant and association loop.
            StringDictionary strDict_SectionIDPolicyIDPair = null;
            bool is_userAdmin = false;
            // Counts sections already flushed through executed batches; compared with the
            // dictionary size to decide whether a final flush is needed.
            int list_cnt = 0;
            // Starts at 1 so the batch test fires after the Nth key rather than on the first one.
            int inc_cnt = 1;
            // Remembers policy IDs already added to the comma list, so a policy shared by several
            // sections is requested only once.
            List<string> list_duplSecPolicyIDs = null;
            #endregion Local

            #endregion

            try
            {
                #region Initialization

                // OMIObj is used later for the hierarchical section search and for executing the
                // queued operations, all under the caller's user, language and tenant.
                OMIObj = new Framework.OMInterface(UserID, Language, TenantName);

                ALEngineErrorObj = new ALEngineError();

                strdict_AdditionalInfo = new StringDictionary();

                sectionFacetInstancesforRead = new StringCollection();
                sectionFacetInstancesforWrite = new StringCollection();
                sectionFacetInstancesforUpdatePolicy = new StringCollection();
                sectionFacetInstancesforDelete = new StringCollection();

                strDict_SectionIDPolicyIDPair = new StringDictionary();

                // The StringBuilders sized with NodeCountForOperation only take it as an initial
                // capacity; they grow as needed.
                strBldr_SectionSPRelation = new StringBuilder(Section.NodeCountForOperation);

                strBldr_SearchCriteria = new StringBuilder(1000);
                strBldr_XPath = new StringBuilder(Section.NodeCountForOperation);
                strBldr_Facets = new StringBuilder(Section.NodeCountForOperation);
                strBldr_FacetsWrite = new StringBuilder(Section.NodeCountForOperation);
                strBldr_FacetsDelete = new StringBuilder(Section.NodeCountForOperation);
                strBldr_CompleteAccess = new StringBuilder(Section.NodeCountForOperation);
                list_duplSecPolicyIDs = new List<string>();
                obj_DAMSearch = new DAMSearch(UserID, Language, TenantName);

                #endregion

                #region Check if enduser has CA

                // Looks up the account whose LOGINNAME equals "Admin"; its USERID is needed both
                // for the admin test below and for the admin access entry in every grant.
                this.SearchObj = new SearchHelper(UserID, Language, TenantName);
                this.SearchObj.SearchAllFacets = false;
                this.SearchObj.SortColumnName = "USERID";
                this.SearchObj.SortOrder = "ASC";
                // A single result sorted by USERID ascending, so if several users matched, the
                // lowest USERID is taken.
                this.SearchObj.MaxResultSize = 1;
                this.SearchObj.Init("USER", "ENTITY");
                this.SearchObj.AddFilter("LOGINNAME", "EQUALTO", "Admin", false, "USER");
                this.SearchObj.AddFields("USERID", "USER");
                strReadInfo = null;
                ErrorXML = this.SearchObj.DoSearch(ref strReadInfo);
                // Any search error stops the method here, before any operation has been queued.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                xpath_SearchError = new XPathDocument(new System.IO.StringReader(strReadInfo));
                userNavigator = xpath_SearchError.CreateNavigator();
                userIDNav = userNavigator.SelectSingleNode("USERCOLLECTION/USER");
                if (userIDNav != null)
                {
                    // From here on strReadInfo holds the admin's USERID and is not reassigned, so
                    // the admin grant entry below reads it.
                    strReadInfo = userIDNav.SelectSingleNode("USERID").Value;

                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERADMINNOTFOUND", this.GetType().ToString(), "SetAccessRights", null, null);
                    return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                UInt64 userid_temp = 0;
                // If the USERID text fails to parse, userid_temp stays 0 and the caller counts as
                // admin only when UserID is also 0.
                UInt64.TryParse(strReadInfo, out userid_temp);
                if (userid_temp == UserID)
                    is_userAdmin = true;

                #endregion

                //Query to Search for Section and Security Policy for the current section.

                #region Formation of XML to search for section details.

                if (Level == Welbeza.DAM_SecurityPolicyLevel.PATHONLY)
                {
                    #region Read section details from database.
                    // PATHONLY needs the section's stored PATH before the main search can be
                    // built, so the section, its owner and its policy are read first.
                    this.SearchObj = new SearchHelper(UserID, Language, TenantName);
                    this.SearchObj.SearchAllFacets = false;
                    this.SearchObj.SortColumnName = "SECTIONID";
                    this.SearchObj.SortOrder = "ASC";
                    this.SearchObj.MaxResultSize = 1;
                    this.SearchObj.Init("SECTION", "ENTITY");
                    this.SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
                    this.SearchObj.AddFields("SECTIONID", "SECTION");
                    this.SearchObj.AddFields("NAME", "SECTION");
                    this.SearchObj.AddFields("PATH", "SECTION");
                    this.SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                    this.SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                    strSectionInfo = null;
                    ErrorXML = this.SearchObj.DoSearch(ref strSectionInfo);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                        return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                    }
                    #endregion
                    #region Process reply XML. Read section and section path

                    xpath_SearchError = new XPathDocument(new System.IO.StringReader(strSectionInfo));
                    sectionNav = xpath_SearchError.CreateNavigator();
                    // If the section is not found, strBldr_SectionIDPath stays null and nothing is
                    // added to the dictionary at this stage.
                    sectionNav = sectionNav.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                    if (sectionNav != null)
                    {
                        strBldr_SectionIDPath = new StringBuilder();
                        // A trailing backslash is added to the path so the STARTSWITH filter below
                        // matches entries beneath this path; for example "Root\A" becomes
                        // "Root\A\", which "Root\AB" does not start with.
                        strBldr_SectionIDPath.AppendFormat("{0}\\", sectionNav.SelectSingleNode("PATH").Value);
                        if (!is_userAdmin)
                        {
                            // For non-admin callers a missing owner is an error, while a missing
                            // policy node only means the section is not added to the dictionary
                            // here.
                            NODE_Owner = sectionNav.SelectSingleNode("SECTION_OWNER/USER/USERID");
                            if (NODE_Owner != null)
                            {
                                // The OwnerID parameter is overwritten with this section's owner,
                                // so it becomes the fallback owner for every section handled
                                // later.
                                OwnerID = NODE_Owner.Value;
                                securityPolicyNav = sectionNav.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                                if (securityPolicyNav != null)
                                {
                                    strSecurityPolicyID = securityPolicyNav.SelectSingleNode("SECURITYPOLICYID").Value;
                                    // Complete access is checked against the section's own policy
                                    // details; a false result stops with COMPLETEACCESSDENIED,
                                    // carrying the section's ID, name and path for the caller.
                                    if (!IsAccessAllowed(OwnerID, securityPolicyNav.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_COMPLETE_ACCESS", ref isAccessAllowed))
                                    {
                                        CommonFunctionsObj.FormExtraInformationNode(sectionNav.SelectSingleNode("SECTIONID").Value, sectionNav.SelectSingleNode("NAME").Value, sectionNav.SelectSingleNode("PATH").Value);
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SECTIONNAME", sectionNav.SelectSingleNode("NAME").Value);
                                        strdict_AdditionalInfo.Add("SECTIONPATH", sectionNav.SelectSingleNode("PATH").Value);
                                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COMPLETEACCESSDENIED", this.GetType().ToString(), "SetAccessRights", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                        return ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                    // The section itself is recorded now, so the later loop
                                    // handles it whether or not the path search returns it; later
                                    // Adds guard with ContainsKey because StringDictionary.Add
                                    // throws on a duplicate key.
                                    strDict_SectionIDPolicyIDPair.Add(SectionID.ToString(), strSecurityPolicyID);
                                }
                            }
                            else
                            {
                                CommonFunctionsObj.FormExtraInformationNode(sectionNav.SelectSingleNode("SECTIONID").Value, sectionNav.SelectSingleNode("PATH").Value, "Section owner not found");
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SECTIONNAME", sectionNav.SelectSingleNode("NAME").Value);
                                strdict_AdditionalInfo.Add("SECTIONPATH", sectionNav.SelectSingleNode("PATH").Value);
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "SetAccessRights", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                        else
                        {
                            securityPolicyNav = sectionNav.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                            if (securityPolicyNav != null)
                            {
                                strSecurityPolicyID = securityPolicyNav.SelectSingleNode("SECURITYPOLICYID").Value;
                            }
                            // For an admin the section is recorded even without a policy node, in
                            // which case its current policy ID is null.
                            strDict_SectionIDPolicyIDPair.Add(SectionID.ToString(), strSecurityPolicyID);
                        }
                    }
                    #endregion
                }

                #region Read details of the specific section and the folders under that section.

                // Select lists for the owner's USERID and the current SECURITYPOLICYID; they are
                // added to the top-level entity and, for SUBSECTIONS, also inside the subsection
                // relationship.
                strBldr_SectionSPRelation.Append(@"<RELATIONSHIP NAME='SECTION_OWNER'>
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
                                                    </SELECTLIST>
                                                  </RELATIONSHIP>");

                strBldr_Facets.Append(@"<SELECTLIST>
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
                                            </SELECTLIST>");


                // The search is sent with AUTHORIZATIONREQUIRED set to FALSE; for non-admin
                // callers complete access is instead checked per section in this method.
                strBldr_SearchCriteria.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>", TenantName, Language, UserID, SessionID);
                // Filter 1 drops sections marked as deleted at every level; the FILTERLIST is left
                // open so each level can add its own filter 2.
                strBldr_SearchCriteria.Append(@"<FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>");
                switch (Level)
                {
                    case Welbeza.DAM_SecurityPolicyLevel.SECTIONONLY:

                        // SECTIONONLY matches just the given section ID, so the result holds at
                        // most that one section.
                        strBldr_SearchCriteria.AppendFormat(@"<FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <EXPRESSION>SECTIONID</EXPRESSION>
	                                                        <OPERATOR>EQUALTO</OPERATOR>
	                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>", SectionID.ToString());
                        strBldr_SearchCriteria.Append("</FILTERLIST>");
                        strBldr_XPath.Append("SECTIONCOLLECTION/SECTION");
                        break;
                    case Welbeza.DAM_SecurityPolicyLevel.SUBSECTIONS:
                        strBldr_SearchCriteria.AppendFormat(@"<FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <EXPRESSION>SECTIONID</EXPRESSION>
	                                                        <OPERATOR>EQUALTO</OPERATOR>
	                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>", SectionID.ToString());
                        strBldr_SearchCriteria.Append("</FILTERLIST>");
                        // SUBSECTIONS repeats the field and owner/policy select lists inside
                        // SECTION_SUBSECTION, and the XPath //SECTION then picks sections at any
                        // depth of the returned hierarchy.
                        strBldr_SearchCriteria.AppendFormat(@"<RELATIONSHIP NAME='SECTION_SUBSECTION'>
                                                            {0}{1}                                                             
                                                        </RELATIONSHIP>", strBldr_Facets.ToString(), strBldr_SectionSPRelation.ToString());
                        strBldr_XPath.Append("//SECTION");
                        break;
                    case Welbeza.DAM_SecurityPolicyLevel.PATHONLY:
                        // PATHONLY matches every section whose PATH starts with the section's path
                        // plus backslash, after TrimAndReplaceSpecialChars is applied to that
                        // prefix.
                        strBldr_SearchCriteria.AppendFormat(@"<FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <EXPRESSION>PATH</EXPRESSION>
	                                                        <OPERATOR>STARTSWITH</OPERATOR>
	                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(strBldr_SectionIDPath.ToString()));
                        strBldr_SearchCriteria.Append("</FILTERLIST>");
                        strBldr_XPath.Append("SECTIONCOLLECTION/SECTION");
                        break;
                }

                // The owner/policy relationships and the field list are appended at top level for
                // every level, after the level-specific part.
                strBldr_SearchCriteria.Append(strBldr_SectionSPRelation.ToString());
                strBldr_SearchCriteria.Append(strBldr_Facets.ToString());
                strBldr_SearchCriteria.Append(@"</TARGETENTITY>
                                           </SEARCH>");

                #endregion

                #endregion

                ErrorXML = OMIObj.GetHierarchialData(strBldr_SearchCriteria.ToString(), ref strSectionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }

                #region Process search output.
                xpath_SearchError = new XPathDocument(new System.IO.StringReader(strSectionXML));
                sectionNav = xpath_SearchError.CreateNavigator();
                // This iterator covers the sections in scope; the same XPath also prefixes the
                // policy ID query and the per-section lookups in the loop further down.
                facetInstancesNav = sectionNav.Select(strBldr_XPath.ToString());

                if (!is_userAdmin)
                {
                    #region Modified on 13-01-2009 Performance
                    // For non-admin callers the distinct current policy IDs of all sections in
                    // scope are gathered, so a single request returns every policy needed for the
                    // access checks.
                    XPathNodeIterator policiesnavIterator = sectionNav.Select(strBldr_XPath.ToString() + "/SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                    foreach (XPathNavigator itr in policiesnavIterator)
                    {
                        if (!list_duplSecPolicyIDs.Contains(itr.Value))
                        {
                            strBldr_CompleteAccess.AppendFormat("{0}{1}", strPolicyIDList, itr.Value);
                            strPolicyIDList = ",";
                            list_duplSecPolicyIDs.Add(itr.Value);
                        }
                    }
                    #endregion
                }
                // The new policy ID is appended last. Example: current IDs 5, 7, 5 and new ID 9
                // give "5,7,9"; for an admin, strPolicyIDList is still empty, so the list is just
                // "9".
                strBldr_CompleteAccess.AppendFormat("{0}{1}", strPolicyIDList, SecurityPolicyID);
                ErrorXML = obj_DAMSearch.GetSecurityPolicyDetails(strBldr_CompleteAccess.ToString(), ref strSecurityPolicyInfo);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYREADFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                // This one details collection serves both the per-section access checks and the
                // lookup of the new policy below.
                xpath_SearchError = new XPathDocument(new System.IO.StringReader(strSecurityPolicyInfo));
                securityPolicyDetailsNav = xpath_SearchError.CreateNavigator();

                #region Preparing Securitypolicy for each section (Read/Write/Update/Delete).
                foreach (XPathNavigator nav in facetInstancesNav)
                {
                    // Every section returned must have a SECTIONID node, since its Value is read
                    // without a null check.
                    strSectionID = nav.SelectSingleNode("SECTIONID").Value;
                    securityPolicyNav = nav.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

                    if (!is_userAdmin)
                    {
                        // A non-admin pass skips a section with no owner node entirely: it is
                        // neither checked nor added to the dictionary.
                        userIDNav = nav.SelectSingleNode("SECTION_OWNER/USER/USERID");
                        if (userIDNav != null)
                        {
                            if (securityPolicyNav != null)
                            {
                                strSecurityPolicyID = securityPolicyNav.SelectSingleNode("SECURITYPOLICYID").Value;
                                // This overload works from the already-read details navigator
                                // rather than raw policy XML; a false result ends the method with
                                // COMPLETEACCESSDENIED for that section.
                                if (!IsAccessAllowed(securityPolicyDetailsNav, strSectionID, userIDNav.Value, "DW_COMPLETE_ACCESS", strSecurityPolicyID, sectionFacetInstancesforRead, sectionFacetInstancesforWrite, sectionFacetInstancesforUpdatePolicy, sectionFacetInstancesforDelete))
                                {
                                    CommonFunctionsObj.FormExtraInformationNode(nav.SelectSingleNode("SECTIONID").Value, nav.SelectSingleNode("NAME").Value, nav.SelectSingleNode("PATH").Value);
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SECTIONNAME", nav.SelectSingleNode("NAME").Value);
                                    strdict_AdditionalInfo.Add("SECTIONPATH", nav.SelectSingleNode("PATH").Value);
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COMPLETEACCESSDENIED", this.GetType().ToString(), "SetAccessRights", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                    return ALEngineErrorObj.ErrorCollectionXML;
                                }
                                // ContainsKey prevents a duplicate Add, which StringDictionary
                                // would reject, when PATHONLY has already recorded the top
                                // section.
                                if (!strDict_SectionIDPolicyIDPair.ContainsKey(strSectionID))
                                    strDict_SectionIDPolicyIDPair.Add(strSectionID, strSecurityPolicyID);
                            }
                            else
                            {
                                // An owned section without any policy stops the whole method, even
                                // if earlier sections already passed their checks.
                                this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "SetAccessRights", null, null);
                                return strReturnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                    }
                    else
                    {
                        // Admins skip the checks, and sections without a policy node are left out
                        // of the dictionary.
                        if (securityPolicyNav != null)
                        {
                            strSecurityPolicyID = securityPolicyNav.SelectSingleNode("SECURITYPOLICYID").Value;
                            if (!strDict_SectionIDPolicyIDPair.ContainsKey(strSectionID))
                                strDict_SectionIDPolicyIDPair.Add(strSectionID, strSecurityPolicyID);
                        }
                    }
                }
                // When SECTIONONLY finds no section, the section is still recorded with an empty
                // policy ID, so it gets a revoke and grant but no REMOVEASSOCIATIONS for a policy
                // it does not have.
                if (facetInstancesNav.Count == 0 && Level == Welbeza.DAM_SecurityPolicyLevel.SECTIONONLY)
                {
                    blnExecuteOperationExists = false;
                    if (!strDict_SectionIDPolicyIDPair.ContainsKey(SectionID.ToString()))
                        strDict_SectionIDPolicyIDPair.Add(SectionID.ToString(), string.Empty);
                }

                #endregion
                // Finds the new policy in the details collection by an exact text match on its
                // SECURITYPOLICYID; if it is absent, nothing is queued and an error is returned.
                securityPolicyNav = securityPolicyDetailsNav.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/SECURITYPOLICYID[text()='" + SecurityPolicyID + "']");
                if (securityPolicyNav == null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYREADFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                // Moves from the ID node up to its SECURITYPOLICY element and copies that whole
                // element out as XML text.
                securityPolicyNav.MoveToParent(); strSecurityPolicy = securityPolicyNav.OuterXml;

                objXmlDoc_SecurityPolicy = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the policy XML.
                objXmlDoc_SecurityPolicy.XmlResolver = null;
                objXmlDoc_SecurityPolicy.LoadXml(strSecurityPolicy);

                NODE_SecurityPolicy = objXmlDoc_SecurityPolicy.SelectSingleNode("SECURITYPOLICY");
                #endregion

                #region Process Security policy read from server.

                if (NODE_SecurityPolicy != null)
                {
                    NODE_PolicyDetails = NODE_SecurityPolicy.SelectSingleNode("POLICYDETAILS");
                    // Each GROUPID under the policy definition becomes one group entry, whose
                    // privilege is taken from the OMAccessRightValue attribute of the GROUPID's
                    // parent element.
                    NODELIST_PolicyDefinition = NODE_PolicyDetails.SelectNodes("SECURITYPOLICY/descendant::GROUPID");
                    NODE_GroupID = NODE_PolicyDetails.SelectSingleNode("SECURITYPOLICY/DW_COMPLETE_ACCESS");
                    // The DW_COMPLETE_ACCESS and OWNER_PERMISSION elements and their
                    // OMAccessRightValue attributes must exist, since they are read without null
                    // checks; the first supplies the admin's privilege, the second the owner's.
                    strGrantPrivilege = NODE_GroupID.Attributes.GetNamedItem("OMAccessRightValue").Value;
                    strOwnerPrivilege = NODE_PolicyDetails.SelectSingleNode("SECURITYPOLICY/OWNER_PERMISSION").Attributes.GetNamedItem("OMAccessRightValue").Value;

                    //Check if EVERYONE_PERMISSION is present.
                    XmlNode node = NODE_PolicyDetails.SelectSingleNode("SECURITYPOLICY/EVERYONE_PERMISSION");
                    // EVERYONE_PERMISSION is optional; when missing, the everyone entry is granted
                    // "NOACCESS".
                    if (node != null)
                        strEveryonePrivilege = node.Attributes.GetNamedItem("OMAccessRightValue").Value;
                    else
                        strEveryonePrivilege = "NOACCESS";

                    strBldr_AdminGrant = new StringBuilder(Section.NodeCountForOperation);
                    strBldr_GroupGrant = new StringBuilder(Section.NodeCountForOperation);
                    strBldr_everyoneGrant = new StringBuilder(Section.NodeCountForOperation);
                    // With no GROUPID nodes, strBldr_GroupGrant stays empty and each access list
                    // holds only the owner, admin and everyone entries.
                    if (NODELIST_PolicyDefinition.Count > 0)
                    {
                        #region Preparing Groups to be added to Autorization
                        foreach (XmlNode nodeAtt in NODELIST_PolicyDefinition)
                        {
                            ACCESSORID = nodeAtt.ParentNode;
                            strBldr_GroupGrant.Append("<ACCESSCONTROLENTRY>");
                            strBldr_GroupGrant.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", ACCESSORID.Attributes.GetNamedItem("OMAccessRightValue").Value);
                            strBldr_GroupGrant.Append("<ACCESSORTYPE>GROUP</ACCESSORTYPE>");
                            strBldr_GroupGrant.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", nodeAtt.InnerText);
                            strBldr_GroupGrant.Append("</ACCESSCONTROLENTRY>");
                        }
                        #endregion
                    }

                    #region Adding administrator and everyone to Authorization list.
                    // The group, admin and everyone entries are built once here and copied into
                    // every section's access list below; only the owner entry differs from one
                    // section to the next.
                    strBldr_AdminGrant.Append("<ACCESSCONTROLENTRY>");
                    strBldr_AdminGrant.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", strGrantPrivilege);
                    strBldr_AdminGrant.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                    strBldr_AdminGrant.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", strReadInfo);
                    strBldr_AdminGrant.Append("</ACCESSCONTROLENTRY>");

                    strBldr_everyoneGrant.Append("<ACCESSCONTROLENTRY>");
                    strBldr_everyoneGrant.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", strEveryonePrivilege);
                    strBldr_everyoneGrant.Append("<ACCESSORTYPE>EVERYONE</ACCESSORTYPE>");
                    // The everyone entry uses the fixed Section.EveryOneID as its accessor ID.
                    strBldr_everyoneGrant.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", Section.EveryOneID);
                    strBldr_everyoneGrant.Append("</ACCESSCONTROLENTRY>");
                    #endregion

                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "SetAccessRights", null, null);
                    return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                #endregion

                #region Query to get relationship template.
                // The SECTION_SECURITYPOLICY relationship definition supplies the type IDs copied
                // into the association template.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("SECTION_SECURITYPOLICY", out strRelationshipInfo);

                if (ErrorXML == null)
                {
                    objXmlDoc = new XmlDocument();
                    objXmlDoc.XmlResolver = null;
                    objXmlDoc.LoadXml(strRelationshipInfo);
                    NODE_Relationship = objXmlDoc.SelectSingleNode("RELATIONSHIPTYPE");
                    if (NODE_Relationship != null)
                    {
                        // ASSEMBLY is created by objXmlDoc but never appended to it; it stays a
                        // detached template whose OuterXml is sent with each association.
                        ASSEMBLY = objXmlDoc.CreateElement("ASSEMBLY");

                        ASSEMBLYID = objXmlDoc.CreateElement("ASSEMBLYID");
                        ASSEMBLY.AppendChild(ASSEMBLYID);
                        CONTAINERTYPEID = objXmlDoc.CreateElement("CONTAINERTYPEID");
                        CONTAINERTYPEID.InnerText = NODE_Relationship.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        ASSEMBLY.AppendChild(CONTAINERTYPEID);

                        CONTAINSTYPEID = objXmlDoc.CreateElement("CONTAINSTYPEID");
                        CONTAINSTYPEID.InnerText = NODE_Relationship.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        ASSEMBLY.AppendChild(CONTAINSTYPEID);

                        RELATIONSHIPTYPEID = objXmlDoc.CreateElement("RELATIONSHIPTYPEID");
                        RELATIONSHIPTYPEID.InnerText = NODE_Relationship.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        ASSEMBLY.AppendChild(RELATIONSHIPTYPEID);

                        RELATIONSHIPTYPE = objXmlDoc.CreateElement("RELATIONSHIPTYPE");
                        RELATIONSHIPTYPE.InnerText = NODE_Relationship.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        ASSEMBLY.AppendChild(RELATIONSHIPTYPE);

                        TYPE = objXmlDoc.CreateElement("TYPE");
                        TYPE.InnerText = "ENTITY";
                        ASSEMBLY.AppendChild(TYPE);

                        CONTAINSID = objXmlDoc.CreateElement("CONTAINSID");
                        // CONTAINSID is the new policy for every association, while ASSEMBLYID and
                        // CONTAINERID are rewritten for each section in the loop.
                        CONTAINSID.InnerText = SecurityPolicyID.ToString();
                        ASSEMBLY.AppendChild(CONTAINSID);

                        CONTAINERID = objXmlDoc.CreateElement("CONTAINERID");
                        CONTAINERID.InnerText = SectionID.ToString();
                        ASSEMBLY.AppendChild(CONTAINERID);
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYRELATIONSHIPNOTFOUND", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                #endregion

                #region Authorize the facets, disassociate facets from an old security policy and associate with a new one.

                strBldr_Revoke = new StringBuilder();
                strBldr_Grant = new StringBuilder();
                XmlNode CONTAINERID_CLONE = null;
                string strExtraXpath = null;
                // The builders are new and already empty; clearing them here is a no-op.
                strBldr_Revoke.Remove(0, strBldr_Revoke.Length);
                strBldr_Grant.Remove(0, strBldr_Grant.Length);
                // Keeps the level XPath, because strBldr_XPath is reused below to look up
                // individual sections.
                strExtraXpath = strBldr_XPath.ToString();
                //Iterating through Sections of which Security Policy need to be updated.
                foreach (string sectionIDkey in strDict_SectionIDPolicyIDPair.Keys)
                {
                    strSectionID = null;
                    strSecurityPolicyID = null;
                    strOwnerID = null;
                    strSectionID = sectionIDkey;
                    strSecurityPolicyID = strDict_SectionIDPolicyIDPair[sectionIDkey];

                    // The target section is always processed, and other sections only if their
                    // current policy differs from the new one. Example: new policy 9; target 10 on
                    // 9 is processed, child 11 on 9 is skipped, child 12 on 4 is processed.
                    if (strSectionID == SectionID.ToString() || strSecurityPolicyID != SecurityPolicyID.ToString())
                    {
                        strBldr_XPath.Remove(0, strBldr_XPath.Length);
                        // Example: "SECTIONCOLLECTION/SECTION/SECTIONID[text()='12']", or
                        // "//SECTION/SECTIONID[text()='12']" for SUBSECTIONS.
                        strBldr_XPath.AppendFormat("{0}/SECTIONID[text()='{1}']", strExtraXpath.ToString(), strSectionID);
                        securityPolicyNav = sectionNav.SelectSingleNode(strBldr_XPath.ToString());
                        if (securityPolicyNav != null)
                        {
                            // Steps back from the SECTIONID node to its SECTION element, so that
                            // the owner can be read relative to it.
                            securityPolicyNav.MoveToParent();
                            securityPolicyNav = securityPolicyNav.SelectSingleNode("SECTION_OWNER/USER/USERID");
                            // The owner comes from the search result when that section is present.
                            // If that section has no owner node, OwnerID is used instead.
                            strOwnerID = securityPolicyNav != null ? securityPolicyNav.Value : OwnerID;
                        }
                        else
                            strOwnerID = OwnerID;
                        // REMOVEASSOCIATIONS unlinks the section from its current policy ID and is
                        // queued before the new association for the same section.
                        if (blnExecuteOperationExists)
                        {
                            #region Updating Relations
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", strSectionID);
                            OperObj.AddParameter("CONTAINSID", strSecurityPolicyID);
                            OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_SECURITYPOLICY");
                            OperationQueueObj.AddOperation(OperObj);

                            strBldr_Revoke.AppendFormat("<OBJECT><ID>{0}</ID></OBJECT>", strSectionID);
                            #endregion
                        }
                        else
                        {
                            // Even without an association to remove, the section still goes on the
                            // revoke list so its old access entries are cleared before the grant.
                            strBldr_Revoke.AppendFormat("<OBJECT><ID>{0}</ID></OBJECT>", strSectionID);
                        }
                        #region Updating objects
                        // Each section gets its own OBJECTINSTANCE whose access list is the
                        // groups, then the owner, then the admin, then everyone.
                        strBldr_Grant.Append("<OBJECTINSTANCE>");
                        strBldr_Grant.AppendFormat("<OBJECTID>{0}</OBJECTID>", strSectionID);
                        strBldr_Grant.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                        strBldr_Grant.Append("<OBJECTTYPENAME>SECTION</OBJECTTYPENAME>");
                        strBldr_Grant.Append("<ACCESSCONTROLLIST>");
                        // Appending a StringBuilder copies its current text, so the shared group
                        // entries are reused unchanged for every section.
                        strBldr_Grant.Append(strBldr_GroupGrant);
                        //Assigning Ownership.
                        strBldr_Grant.Append("<ACCESSCONTROLENTRY>");
                        strBldr_Grant.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", strOwnerPrivilege);
                        strBldr_Grant.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                        strBldr_Grant.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", strOwnerID);
                        strBldr_Grant.Append("</ACCESSCONTROLENTRY>");
                        strBldr_Grant.Append(strBldr_AdminGrant);
                        strBldr_Grant.Append(strBldr_everyoneGrant);
                        strBldr_Grant.Append("</ACCESSCONTROLLIST>");
                        strBldr_Grant.Append("</OBJECTINSTANCE>");
                        #endregion
                        #region Updating relations

                        ASSEMBLYID = ASSEMBLY.SelectSingleNode("ASSEMBLYID");
                        // Every association gets a fresh ASSEMBLYID from UniqueID.Read, and the
                        // same template is reused with its ID and CONTAINERID rewritten.
                        UniqueID.Read(ref ulint_IDToRead);
                        ASSEMBLYID.InnerText = ulint_IDToRead.ToString();
                        //Changing ContainerID (Section ID) for each section.
                        CONTAINERID_CLONE = ASSEMBLY.SelectSingleNode("CONTAINERID");
                        CONTAINERID_CLONE.InnerText = strSectionID;

                        OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                        // OuterXml yields a string at this moment, so later changes to the
                        // template do not alter operations already queued.
                        OperObj.AddParameter("INPUTXML", ASSEMBLY.OuterXml);
                        OperationQueueObj.AddOperation(OperObj);
                        #endregion
                    }
                    // inc_cnt counts every dictionary key, including skipped ones. If
                    // NodeCountForOperation were 3, batches would flush after the 3rd and 6th
                    // keys; with 7 keys the last one is flushed after the loop.
                    if (inc_cnt % Section.NodeCountForOperation == 0)
                    {
                        if (!string.IsNullOrEmpty(strBldr_Revoke.ToString()))
                        {
                            // The revoke and grant lists are wrapped in their root elements only
                            // when flushed, and so must be emptied afterwards so the next batch
                            // starts without those roots.
                            strBldr_Revoke.Insert(0, "<REVOKELIST>");
                            strBldr_Revoke.Append("</REVOKELIST>");
                            OperObj = new Operation("AUTHORIZATION", "REVOKE");
                            OperObj.AddParameter("INPUTXML", strBldr_Revoke.ToString());
                            OperationQueueObj.AddOperation(OperObj);
                        }
                        if (!string.IsNullOrEmpty(strBldr_Grant.ToString()))
                        {
                            strBldr_Grant.Insert(0, "<AUTHORIZATION>");
                            strBldr_Grant.Append("</AUTHORIZATION>");
                            OperObj = new Operation("AUTHORIZATION", "CREATE");
                            OperObj.AddParameter("INPUTXML", strBldr_Grant.ToString());
                            OperationQueueObj.AddOperation(OperObj);
                        }
                        // Only when executing is the queue sent to the server in batches;
                        // otherwise everything stays in the caller's queue.
                        if (IsExecuteOperation)
                        {
                            if (!string.IsNullOrEmpty(strBldr_Revoke.ToString()) || !string.IsNullOrEmpty(strBldr_Grant.ToString()))
                            {
                                // list_cnt moves up by a full batch even if some keys in it were
                                // skipped, so it is compared with the dictionary count only to
                                // decide whether keys remain after the last full batch.
                                list_cnt += Section.NodeCountForOperation;
                                strBldr_Revoke.Remove(0, strBldr_Revoke.Length);
                                strBldr_Grant.Remove(0, strBldr_Grant.Length);
                                // The whole queue, including the relation operations added for
                                // these sections, is serialized and executed in one call.
                                OperationXML = OperationQueueObj.Xml;
                                ErrorXML = OMIObj.Execute(ref OperationXML);
                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SETTINGACCESSRIGHTSFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                                    return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                                }
                                // Because the queue is passed by reference, the caller is left
                                // holding this new empty queue rather than the executed one.
                                OperationQueueObj = new OperationQueue(true);
                            }
                        }
                        else
                        {
                            // Without execution, the wrapped operations stay in the caller's queue
                            // and only the builders are reset for the next batch.
                            strBldr_Revoke.Remove(0, strBldr_Revoke.Length);
                            strBldr_Grant.Remove(0, strBldr_Grant.Length);
                        }
                    }
                    inc_cnt++;
                }

                // When IsExecuteOperation is false, list_cnt stays 0. The remaining revoke and
                // grant builders are still queued here. The builders are cleared after each batch,
                // so only sections added since the last batch are queued.
                if (list_cnt < strDict_SectionIDPolicyIDPair.Count)
                {
                    if (strDict_SectionIDPolicyIDPair.Count > 0)
                    {
                        // Flushes whatever revoke and grant entries were gathered after the last
                        // full batch, in the same REVOKE-then-CREATE order.
                        if (!string.IsNullOrEmpty(strBldr_Revoke.ToString()))
                        {
                            strBldr_Revoke.Insert(0, "<REVOKELIST>");
                            strBldr_Revoke.Append("</REVOKELIST>");
                            OperObj = new Operation("AUTHORIZATION", "REVOKE");
                            OperObj.AddParameter("INPUTXML", strBldr_Revoke.ToString());
                            OperationQueueObj.AddOperation(OperObj);
                        }
                        if (!string.IsNullOrEmpty(strBldr_Grant.ToString()))
                        {
                            strBldr_Grant.Insert(0, "<AUTHORIZATION>");
                            strBldr_Grant.Append("</AUTHORIZATION>");
                            OperObj = new Operation("AUTHORIZATION", "CREATE");
                            OperObj.AddParameter("INPUTXML", strBldr_Grant.ToString());
                            OperationQueueObj.AddOperation(OperObj);
                        }
                        if (IsExecuteOperation)
                        {
                            // Relation operations queued after the last full batch are executed
                            // here too, together with the final revoke and grant.
                            OperationXML = OperationQueueObj.Xml;
                            ErrorXML = OMIObj.Execute(ref OperationXML);
                            if (ErrorXML != null)
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SETTINGACCESSRIGHTSFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                                return strReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                            }
                            // As in the batch loop, the caller ends up with a new empty queue once
                            // the final execution succeeds.
                            OperationQueueObj = new OperationQueue(true);
                        }
                    }
                }
                #endregion
                // On success no error has been appended to ALEngineErrorObj, so this returns its
                // collection XML without entries added on this path.
                return ALEngineErrorObj.ErrorCollectionXML;

            }
            catch (System.Exception e)
            {
                // Errors raised by the calls above are not turned into error XML; they reach the
                // caller as exceptions.
                throw e;
            }
            finally
            {
                // Clears the navigator and document references whether the method returned
                // normally, returned early or threw.
                sectionNav = null;
                objXmlDoc_SecurityPolicy = null;
                objXmlDoc = null;
                xpath_SearchError = null;
            }
        }

        #endregion

        #endregion

    }

}
