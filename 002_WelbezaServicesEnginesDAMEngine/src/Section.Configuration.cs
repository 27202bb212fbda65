/*
 * Creates per-user work-area sections and pushes configuration XML onto sections, using the search
 * helper and the operation queue. Creating a work area follows a fixed chain: look for an existing
 * work area, read the login name, find the "My Files" root and its vault, find the work-area
 * security policy, connect as the system, impersonate the user, and call CreateSection with a
 * SECTION element built here. Configuration changes are not applied directly.
 * SetConfigurationToSectionHierarchy and AddOperationToUpdateConfiguration only queue ENTITY
 * operations, and SetSectionConfiguration runs the queue through the OM interface. Methods return
 * null on success and error-collection XML otherwise, and they reassign the shared SearchObj,
 * OperObj and ALErrorLocalObj fields as they go.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Diagnostic;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.UGMEngine;
//using Interop.BINHEXTRACTLib;
//using SubscriptionEngine;
using System.Collections;
using Welbeza.Services.Engines.AuditsEngine;
using System.Globalization;
using Welbeza.Services.Engines.MessageBoardEngine;

//using ALCommon;
//using ALCommonExtension;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Section related implementation
    /// </summary>
    public partial class Section : ALBaseEngine
    {
        /// <summary>
        /// Creates the user work area (the user's default section under "My Files") for the current user,
        /// unless it already exists.
        /// </summary>
        /// <returns>null if the work area exists or was created, otherwise error XML.</returns>
        public string CreateUserWorkArea()
        {
            string ErrorCollectionXML = null;
            XmlDocument ResultXMLDoc = null;
            string SearchInputXML = null;
            XmlNode SectionNode = null;
            string UserInputXML = null;
            XmlNode UserNode = null;
            string LoginName = null;
            string ParentID = null;
            StringBuilder SectionPath = null; 
            XmlNode SecurityPolicyNode = null;
            string SecurityPolicyInputXML = null;
            string SecurityPolicyID = null;
            string ImpSecurityXML = null;
            string Securitypolicyid;
            string AdminLoginPass;
            InfrastructureEngineClass InfraEngienobject = null;
           

            XmlDocument xmlTemp = null;
            ulong unGenerationID=0;
            ulong ImpUserID = 0;
            Section SectionObj = null;
            XmlDocument UserInputDoc;
            XmlNode TempNode;
            XmlNode TempChildNode;
            string SectionInputXML;
            string VaultID = null;


            try
            {
                // ResultXMLDoc is reused for all four lookups, and each LoadXml replaces its
                // previous content. Values from an earlier search must therefore be copied into
                // strings before the next load, as is done with LoginName, ParentID, VaultID and
                // SecurityPolicyID.
                ResultXMLDoc = new XmlDocument();
                SectionPath = new StringBuilder();

                #region " Check if those section is existing "
                // The existence check filters through the SECTION.USER_WORKAREA relation on the
                // current UserID and is capped at one row. Any hit means the work area already
                // exists, so the method returns null without creating anything, and repeated calls
                // do not add a second work area.
                SearchObj = new SearchHelper(UserID, "English", this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("USERID", "EQUALTO", Convert.ToString(UserID, CultureInfo.CurrentCulture), false, "SECTION.USER_WORKAREA");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchInputXML = null;
                // Each search returns null on success and fills the ref string with result XML. A
                // non-null ErrorXML is wrapped under a step-specific error code and returned at
                // once, so later steps never run on a missing result.
                ErrorXML = SearchObj.DoSearch(ref SearchInputXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RETRIEVINGUSERWORKAREAFAILED", GetType().ToString(), "CreateUserWorkArea", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                ResultXMLDoc.LoadXml(SearchInputXML);
                SectionNode = ResultXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");

                if (SectionNode != null)
                    return null;

                #endregion

                #region " Retrieve login name "
                // A new SearchHelper is built for each lookup instead of reusing SearchObj, so
                // filters and fields from the previous search are not carried into this one.
                SearchObj = new SearchHelper(UserID, "English", this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "USERID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("USER", "ENTITY");

                SearchObj.AddFilter("USERID", "EQUALTO", Convert.ToString(UserID, CultureInfo.CurrentCulture), false, "USER");
                SearchObj.AddFields("LOGINNAME", "USER");
                UserInputXML = null;
                ErrorXML = SearchObj.DoSearch(ref UserInputXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", GetType().ToString(), "CreateUserWorkArea", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                ResultXMLDoc.LoadXml(UserInputXML);
                UserNode = ResultXMLDoc.SelectSingleNode("USERCOLLECTION/USER");

                // The login name becomes the new section's NAME and is also the user passed to
                // ImpersonateUser. If no user row comes back, the method stops with a not-found
                // error. A USER node without a LOGINNAME child would throw here and be handled by
                // the catch block.
                if (UserNode != null)
                    LoginName = UserNode.SelectSingleNode("LOGINNAME").InnerText;
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_LOGEDINUSERNOTFOUND", GetType().ToString(), "CreateUserWorkArea", null, null);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                #endregion

                #region " Retrieve parent section id "
                // Finds the section whose PATH is exactly "My Files". It becomes the parent of the
                // new work area and supplies the vault through its VAULT_ROOTSECTION relation.
                SearchObj = new SearchHelper(UserID, "English", this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("PATH", "EQUALTO", "My Files", false, "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("VAULTID", "SECTION.VAULT_ROOTSECTION");
                SearchInputXML = null;
                ErrorXML = SearchObj.DoSearch(ref SearchInputXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RETRIEVINGWORKAREAFAILED", GetType().ToString(), "CreateUserWorkArea", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                ResultXMLDoc.LoadXml(SearchInputXML);
                SectionNode = ResultXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");

                if (SectionNode != null)
                {
                    // SECTIONID and VAULT_ROOTSECTION/VAULT/VAULTID are read without null checks.
                    // A root section returned without a vault relation makes this throw, and the
                    // catch block reports it.
                    ParentID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                    SectionPath.AppendFormat("My Files\\{0}", LoginName);
                    VaultID = SectionNode.SelectSingleNode("VAULT_ROOTSECTION/VAULT/VAULTID").InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SYSTEMWORKAREANOTFOUND", GetType().ToString(), "CreateUserWorkArea", null, null);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }
                
                 
             
                #endregion

                #region " Retrieve securitypolicyid "
                // The work area is bound to the security policy named SP_USERWORKAREA. If no such
                // policy exists, the method fails rather than create a section without one.
                SearchObj = new SearchHelper(UserID, "English", this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECURITYPOLICYID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECURITYPOLICY", "ENTITY");

                SearchObj.AddFilter("POLICYNAME", "EQUALTO", "SP_USERWORKAREA", false, "SECURITYPOLICY");
                SearchObj.AddFields("SECURITYPOLICYID", "SECURITYPOLICY");

                SecurityPolicyInputXML = null;
                ErrorXML = SearchObj.DoSearch(ref SecurityPolicyInputXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYREAFAILED", GetType().ToString(), "CreateUserWorkArea", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                ResultXMLDoc.LoadXml(SecurityPolicyInputXML);
                SecurityPolicyNode = ResultXMLDoc.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY");

                if (SecurityPolicyNode != null)
                {
                    SecurityPolicyID = SecurityPolicyNode.SelectSingleNode("SECURITYPOLICYID").InnerText;

                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYFORUSERWORKAREANOTFOUND", GetType().ToString(), "CreateUserWorkArea", null, null);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                #endregion

                #region " Impersonate to the same "
                // Section creation below runs under an impersonated session. The method first
                // connects as the system user with two encrypted fixed strings, and the security
                // XML returned by that call is an input to ImpersonateUser, so these two calls
                // must stay in this order.
                InfraEngienobject = new InfrastructureEngineClass(0, 0, null, null);
                Securitypolicyid = Welbeza.ALCommon.Encrypt("SYSTEM_CONNECT_ID_PLACEHOLDER");
                AdminLoginPass = Welbeza.ALCommon.Encrypt("SYSTEM_CONNECT_PASSWORD_PLACEHOLDER");
                ErrorXML = InfraEngienobject.SystemConnect(Securitypolicyid, AdminLoginPass, ref ImpSecurityXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_FAILEDTOCONNECTASSYSTEMUSER", GetType().ToString(), "CreateUserWorkArea", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                UserInputXML = null;
                // Impersonates LoginName, the same user whose work area is being built, passing
                // the local machine address and the caller identity. Success needs both a null
                // ErrorXML and a USER/USERID element in the returned XML, and either failure
                // produces the same error code.
                ErrorXML = InfraEngienobject.ImpersonateUser(LoginName, TenantName, ImpSecurityXML, Welbeza.ALCommon.GetLocalMachineIPAddress(),
                                                                    "INTERNAL", CommonFunctions.GetCallerIdentity(), ref unGenerationID, ref UserInputXML);

                if (ErrorXML == null)
                {
                    xmlTemp = new XmlDocument();
                    xmlTemp.LoadXml(UserInputXML);
                    if (xmlTemp.SelectSingleNode("USER/USERID") != null)
                    {
                        // The impersonated user ID is parsed as an unsigned 64-bit number. A
                        // non-numeric or negative value throws and is reported by the catch block.
                        ImpUserID = Convert.ToUInt64(xmlTemp.SelectSingleNode("USER/USERID").InnerText, CultureInfo.CurrentCulture);

                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_FAILEDTOIMPERSONATEASADMIN", GetType().ToString(), "CreateUserWorkArea", null, null);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;

                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_FAILEDTOIMPERSONATEASADMIN", GetType().ToString(), "CreateUserWorkArea", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;

                }

                #endregion

                #region " Section Creation "
                // The new Section engine is constructed with the impersonated user ID, so
                // CreateSection runs as that session. The owner and work-area relations below
                // still carry this instance's UserID.
                SectionObj = new Section(ImpUserID, "English", TenantName);

                //Form UserParametersXML
                UserInputDoc = new XmlDocument();
                // The SECTION element is created by UserInputDoc but never appended to it. Only
                // its OuterXml is used, so the document itself stays empty.
                SectionNode = UserInputDoc.CreateElement("SECTION");

                TempNode = UserInputDoc.CreateElement("NAME");
                TempNode.InnerText = LoginName;
                SectionNode.AppendChild(TempNode);
               
                TempNode = UserInputDoc.CreateElement("PATH");
                TempNode.InnerText = SectionPath.ToString();
                SectionNode.AppendChild(TempNode);

                // The new section starts as not deleted and not a root section, with both flags
                // written as "0".
                TempNode = UserInputDoc.CreateElement("MARKEDASDELETED");
                TempNode.InnerText = "0";
                SectionNode.AppendChild(TempNode);

                

                TempNode = UserInputDoc.CreateElement("ISROOTSECTION");
                TempNode.InnerText = "0";
                SectionNode.AppendChild(TempNode);
                
                // Each relation child carries TYPE="RELATION" and holds the related entity's ID as
                // text. Owner and security policy are plain relations, while the vault, parent
                // subsection and user work-area relations also carry PARENTID="TRUE".
                TempChildNode = UserInputDoc.CreateElement("SECTION_OWNER");
                ((XmlElement)TempChildNode).SetAttribute("TYPE", "RELATION");
                TempChildNode.InnerText = Convert.ToString(UserID,CultureInfo.CurrentCulture);
                SectionNode.AppendChild(TempChildNode);

                TempChildNode = UserInputDoc.CreateElement("SECTION_SECURITYPOLICY");
                ((XmlElement)TempChildNode).SetAttribute("TYPE", "RELATION");
                TempChildNode.InnerText = SecurityPolicyID;
                SectionNode.AppendChild(TempChildNode);


                TempChildNode = UserInputDoc.CreateElement("SECTION_VAULT");
               ((XmlElement)TempChildNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)TempChildNode).SetAttribute("PARENTID", "TRUE");
                TempChildNode.InnerText = VaultID;
                SectionNode.AppendChild(TempChildNode);

                TempChildNode = UserInputDoc.CreateElement("SECTION_SUBSECTION");
                ((XmlElement)TempChildNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)TempChildNode).SetAttribute("PARENTID", "TRUE");
                TempChildNode.InnerText = ParentID;
                SectionNode.AppendChild(TempChildNode);

                // This USER_WORKAREA relation matches the SECTION.USER_WORKAREA filter used by the
                // existence check at the top. Once CreateSection succeeds, a later call finds this
                // section and returns early.
                TempChildNode = UserInputDoc.CreateElement("USER_WORKAREA");
                ((XmlElement)TempChildNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)TempChildNode).SetAttribute("PARENTID", "TRUE");
                TempChildNode.InnerText = Convert.ToString(UserID,CultureInfo.CurrentCulture);
                SectionNode.AppendChild(TempChildNode);

                // Only the SECTION element's markup is handed to CreateSection, by ref.
                SectionInputXML = SectionNode.OuterXml;

                // CreateSection's result is returned unchanged. The caller gets null on success,
                // or that engine's error XML without this method's own error code added.
                ErrorXML = SectionObj.CreateSection(ref SectionInputXML);

                 

                #endregion

                return ErrorXML;

            }
            catch (Exception Ex)
            {
                // The exception is recorded under the creation-failed code. The exception XML
                // built from it is logged for the tenant, then ErrorCollectionXML is overwritten
                // with the engine error collection, so the caller receives the collection, not the
                // logged exception XML.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERWORKAREACREATIONFAILED", GetType().ToString(), "CreateUserWorkArea", Ex, null);
                ErrorCollectionXML = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, ErrorCollectionXML);

                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Sets configuration for a section.
        /// </summary>
        /// <param name="SectionID">SectionID of the section for which configuration has to be updated.</param>
        /// <param name="ConfigurationXml">Configuration XML.</param>
        /// <param name="Level">Level to which the configuration should propagate if it is an attribute</param>
        /// <returns>null if success, ErrorXML if error occurs.</returns>
        public string SetSectionConfiguration(ulong SectionID, string ConfigurationXml, DAM_AssetDescriptorLevel Level)
        {
            string ErrorCollectionXML = null;
            try
            {
                // A new queue and OM interface are created on every call.
                // SetConfigurationToSectionHierarchy only fills the queue, and nothing is written
                // until OMIObj.Execute runs below.
                QMQueueObj = new OperationQueue(true);
                OMIObj = new Welbeza.Framework.OMInterface(UserID, this.Language, this.TenantName);
                // SetConfigurationToSectionHierarchy assigns its own new ALErrorCommon to this
                // same field. Errors appended after that call, and the value returned at the end,
                // therefore belong to that object, not to the one created here.
                ALErrorLocalObj = new ALErrorCommon();
                ErrorXML = SetConfigurationToSectionHierarchy(SectionID, ConfigurationXml, Level, ref QMQueueObj);

                if (ErrorXML == null)
                {
                    OperationXML = QMQueueObj.Xml;

                    XPathDocument doc = new XPathDocument(new StringReader(OperationXML));
                    XPathNavigator nav = doc.CreateNavigator();
                    // Execute is skipped when the queue XML holds no OPERATION element, which
                    // happens when no section in scope passed the create-permission check. That
                    // case falls through to the final return without running any operation.
                    XPathNodeIterator nodes = nav.Select("descendant::OPERATION");

                    if (nodes.Count > 0)
                    {
                        ErrorXML = OMIObj.Execute(ref OperationXML);

                        if (ErrorXML != null)
                        {
                            ALErrorLocalObj.AppendError("DAMENGINE_SECTION_UPDATIONFAILED", GetType().ToString(), "SetSectionConfiguration", null, ErrorXML);
                            ErrorCollectionXML = ALErrorLocalObj.ErrorCollectionXML;
                            return ErrorCollectionXML;
                        }
                    }
                }
                else
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_SECTION_UPDATIONFAILED", GetType().ToString(), "SetSectionConfiguration", null, ErrorXML);
                    return ALErrorLocalObj.ErrorCollectionXML;
                }
            }
            catch (Exception Ex)
            {
                // The exception is appended together with whatever ErrorCollectionXML held, then
                // the collection is logged for the tenant and returned.
                ALErrorLocalObj.AppendError("DAMENGINE_SECTION_SETSECTIONCONFIGURATION_EXCEPTION", GetType().ToString(), "SetSectionConfiguration", Ex, ErrorCollectionXML);
                ErrorCollectionXML = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(this.TenantName, ErrorCollectionXML);

                return ErrorCollectionXML;
            }

            // On the success path no error code has been appended to the shared collection, and
            // that collection is what is returned.
            return ALErrorLocalObj.ErrorCollectionXML;
        }

        /// <summary>
        /// This method sets the configuration to specific locations in sections
        /// </summary>
        /// <param name="SectionID">Section ID.</param>
        /// <param name="ConfigurationXml">Configuration XML to be set to the section.</param>
        /// <param name="Level">Configuration level to propogate </param>
        /// <param name="OperationQueueObj">Queue object which will be filled with the operations.</param>
        /// <returns>Error code</returns>
        internal string SetConfigurationToSectionHierarchy(ulong SectionID, string ConfigurationXml, DAM_AssetDescriptorLevel Level, ref OperationQueue OperationQueueObj)
        {
            string ErrorCollectionXML = null;
            string InputXml = null;
            XmlNodeList SectionList = null;
            string SectionsTobeProcessed;
            XmlDocument XmlDocSection;
            XmlDocument XmlDocAllowedSection = null;

            XmlNode XmlNodeSection = null;

            XmlNode XmlNodeUser = null;
            XmlNode XmlNodeSP = null;
            string strSPDetails = null;
            string strOwnerUserID = null;
            StringBuilder strInputXml = null;
            StringBuilder SbSubSectionPath = null;
            StringBuilder StrAllUser;
            StringBuilder StrSectionsProcess;

            try
            {
                ALErrorLocalObj = new ALErrorCommon();
                // StrAllUser collects the IDs of permitted sections as a comma list.
                // StrSectionsProcess holds the batch-update XML built from that list.
                StrAllUser = new StringBuilder(1000);
                StrSectionsProcess = new StringBuilder(1000);

                #region " Retrieve section details "
                // This lookup reads the target section by ID, but only its PATH is used
                // afterwards. The path is the exact-match filter for the target itself and, with a
                // trailing backslash, the prefix for its descendants.
                SearchObj = new SearchHelper(UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(CultureInfo.CurrentCulture), false, "SECTION");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("NAME", "SECTION");
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                InputXml = null;
                ErrorXML = SearchObj.DoSearch(ref InputXml);
                if (ErrorXML != null)
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", GetType().ToString(), "SetConfigurationToSectionHierarchy", null, ErrorXML);
                    ErrorCollectionXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                XmlDocSection = new XmlDocument();
                XmlDocSection.LoadXml(InputXml);
                XmlNodeSection = XmlDocSection.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                // When no section has this ID, strInputXml and SbSubSectionPath stay null, and the
                // ToString calls in the next search throw. The catch block rethrows, and
                // SetSectionConfiguration reports it as an exception.
                if (null != XmlNodeSection)
                {
                    strInputXml = new StringBuilder();

                    //Find all subsections
                    strInputXml.AppendFormat("{0}", XmlNodeSection.SelectSingleNode("PATH").InnerText);

                    SbSubSectionPath = new StringBuilder();
                    SbSubSectionPath.AppendFormat("{0}\\", strInputXml);
                }

                #endregion

                #region " Set configuration for all child sections "

                #region" Retrieve All child sections "
                // Unlike the single-row lookups, this search sets no MaxResultSize. It also asks
                // for each section's owner and security policy so permission can be checked
                // section by section.
                SearchObj = new SearchHelper(UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("PATH", "EQUALTO", strInputXml.ToString(), false, "SECTION");
                // Only the recursive level adds the STARTSWITH descendant filter. Any other Level
                // keeps only the exact-path filter on the section itself.
                if (Level == DAM_AssetDescriptorLevel.ASSETDESCRIPTOR_LEVEL_RECURSIVE)
                {
                    SearchObj.AddFilter("PATH", "STARTSWITH", SbSubSectionPath.ToString(), false, "SECTION");
                }

                SearchObj.AddFields("SECTIONID", "SECTION", true, false);
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SectionsTobeProcessed = null;
                ErrorXML = SearchObj.DoSearch(ref SectionsTobeProcessed);
                if (ErrorXML != null)
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", GetType().ToString(), "SetConfigurationToSectionHierarchy", null, ErrorXML);
                    ErrorCollectionXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }
                #endregion

                XmlDocAllowedSection = new XmlDocument();
                XmlDocAllowedSection.LoadXml(SectionsTobeProcessed);
                SectionList = XmlDocAllowedSection.DocumentElement.SelectNodes("SECTION/SECTIONID");
                string seperator = "";

                foreach (XmlNode SectionNode in SectionList)
                {
                    // strOwnerUserID and strSPDetails are declared outside the loop and are
                    // assigned only when their node exists. A section with no owner or no policy
                    // is therefore checked with the values left from the previous section, or with
                    // null for the first one.
                    XmlNodeUser = SectionNode.ParentNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    if (null != XmlNodeUser)
                        strOwnerUserID = XmlNodeUser.InnerText;

                    // The policy's POLICYDETAILS content is passed on as markup. A policy node
                    // without a POLICYDETAILS child throws here.
                    XmlNodeSP = SectionNode.ParentNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    if (null != XmlNodeSP)
                        strSPDetails = XmlNodeSP.SelectSingleNode("POLICYDETAILS").InnerXml;


                    // Only sections for which IsAccessAllowed grants DW_CREATE_PERMISSION, given
                    // their owner and policy, are collected. Any other section is left out of the
                    // update without an error.
                    if (IsAccessAllowed(strOwnerUserID, strSPDetails, "DW_CREATE_PERMISSION"))
                    {
                        // The separator starts empty and becomes a comma after the first match, so
                        // IDs 12, 15 and 20 give "12,15,20" with no leading or trailing comma.
                        StrAllUser.AppendFormat("{0}{1}", seperator, SectionNode.InnerText); //creating section ids to pass to operation
                        seperator = ",";
                        
                    }

                  
                }

                // When no section is permitted the list is empty, no operation is queued, and the
                // method still returns without an error.
                if (!string.IsNullOrEmpty(StrAllUser.ToString()))
                {

                    StrSectionsProcess.Append("<ENTITYCOLLECTION>");
                    // One BATCHUPDATE covers every permitted section through an IN filter such as
                    // "(12,15,20)" and sets AuthorizationRequired='TRUE'. ConfigurationXml is
                    // inserted as raw text into CONFIGURATIONXML, so it must be a well-formed
                    // fragment for the result to parse. Braces in it are not interpreted, because
                    // it is a format argument, not part of the format string.
                    StrSectionsProcess.AppendFormat(@"<SECTION AuthorizationRequired='TRUE'>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>SECTIONID</EXPRESSION>
	                                                            <OPERATOR>IN</OPERATOR>
	                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <CONFIGURATIONXML>{1}</CONFIGURATIONXML>
                                                      </SECTION>", StrAllUser.ToString(), ConfigurationXml);

                    StrSectionsProcess.Append("</ENTITYCOLLECTION>");

                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", StrSectionsProcess.ToString());


                    // The operation is only queued here, and the caller decides when the queue
                    // runs.
                    OperationQueueObj.AddOperation(OperObj);

                    
                }
                #endregion

                return ALErrorLocalObj.ErrorCollectionXML;
            }
            catch (Exception Ex)
            {
                // Exceptions go back to the caller, and SetSectionConfiguration records them under
                // its own exception code.
                throw Ex;
            }
        }

        /// <summary>
        /// Queues one ENTITY UPDATE that sets CONFIGURATIONXML on a single section by ID. It runs
        /// no search and no permission check, and it does not execute the queue.
        /// </summary>
        internal void AddOperationToUpdateConfiguration(ulong SectionID, string ConfigurationXml, ref OperationQueue OperationQueueObj)
        {
            XmlDocument EntityDoc = null;
            XmlNode EntityNode = null;
            XmlNode SectionIDNode = null;
            XmlNode ConfigurationXMLNode = null;
            string EntityXMLData = null;

            EntityDoc = new XmlDocument();
            EntityNode = EntityDoc.CreateElement("SECTION");
            EntityDoc.AppendChild(EntityNode);

            SectionIDNode = EntityDoc.CreateNode(XmlNodeType.Element, "SECTIONID", "");
            SectionIDNode.InnerText = SectionID.ToString();
            EntityNode.AppendChild(SectionIDNode);

            ConfigurationXMLNode = EntityDoc.CreateNode(XmlNodeType.Element, "CONFIGURATIONXML", "");
            // Assigning InnerXml parses ConfigurationXml, so its elements become real children of
            // CONFIGURATIONXML. Malformed markup throws an XmlException here, before anything is
            // queued, and because this method has no try block the exception reaches the caller.
            ConfigurationXMLNode.InnerXml = ConfigurationXml;
            EntityNode.AppendChild(ConfigurationXMLNode);

            EntityXMLData = EntityNode.OuterXml;

            // OperObj is a shared field that each queuing method reassigns for every operation it
            // builds.
            OperObj = new Operation("ENTITY", "UPDATE");
            OperObj.AddParameter("INPUTXML", EntityXMLData);
            OperationQueueObj.AddOperation(OperObj);
        }

        /// <summary>
        /// Wraps the overload that also reports the maximum access right through an out parameter.
        /// That value is dropped here, and only the error string and AccessRightXML reach the
        /// caller.
        /// </summary>
        public string GetMaxAccessRight(string SectionIDListXML, ref string AccessRightXML)
        {
            string ErrorString = null;
            string MaxAccessRight = null;
            try
            {
                ErrorString = GetMaxAccessRight(SectionIDListXML, out MaxAccessRight, ref AccessRightXML);
            }
            catch (Exception Ex)
            {
                // The error object used here is whatever the shared ALErrorLocalObj field last
                // held, since this method does not create one.
                ALErrorLocalObj.AppendError("DAMENGINE_SECTION_GETMAXACCESSRIGHT_EXCEPTION", GetType().ToString(), "GetMaxAccessRight", Ex, ErrorString);
                ErrorString = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(this.TenantName, ErrorString);

                return ErrorString;
            }
            return ErrorString;

        }

    }
}
