/*
 * Creates, renames and deletes sections and sets their access rights, recording every failure in
 * an error collection that is returned as XML. Each public method first reads the affected section
 * (or its parent) with a SearchHelper query and checks the owner and security policy against a
 * permission name. It then adds Operation objects to an OperationQueue and runs the whole queue
 * through OMInterface.Execute in a single call. Several fields (SearchObj, ErrorXML, QMQueueObj,
 * OperObj, strdict_AdditionalInfo) are shared between methods and reassigned on every call. Create
 * and update return null on success; delete returns whatever errors it collected, and a failure on
 * one section does not stop the others.
 */
using System;
using System.Xml;
using System.Text;
using Welbeza;
using Welbeza.Framework;
using System.Collections;
using System.Xml.Linq;
using System.Collections.Specialized;

namespace Welbeza.Services.Engines.DAMEngine
{
    ///<summary>
    ///<para>Descriptiton</para>
    ///<para>
    ///This class manages all the section activities.
    ///Basically its creates new Section, updates Section details, deletes the existing Section and also sets the Access Rights on the Section
    ///</para>
    ///</summary>
    public partial class Section : ALBaseEngine
    {

        #region Private Members

        /// <summary>
        /// Operation queue shared by CreateSection and the SetAccessRights overloads. Each of them
        /// assigns a new OperationQueue at the start of the call, so operations queued by an
        /// earlier call on this instance are not carried over.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        private Operation OperObj = null;
        private OMInterface OMIObj = null;
        /// <summary>
        /// Holds the failure XML from the most recent search, access-rights or execute call.
        /// Callers treat any non-null value as failure and wrap it in their own error code.
        /// </summary>
        private string ErrorXML = null;
        private string OperationXML = null;
        private const ulong EveryOneID = 500;
        private const int NodeCountForOperation = 100;
        /// <summary>
        /// Reassigned to a new SearchHelper before every search, so the filters and fields of one
        /// query never reach the next one.
        /// </summary>
        private SearchHelper SearchObj = null;
        private ALEngineError ALEngineErrorObj = null;
        private CommonFunctions CommonFunctionsObj = null;
        private ALErrorCommon ALErrorLocalObj = null;
        /// <summary>
        /// Name and path pairs attached to an error. Callers clear it before filling it, so details
        /// from one section are not mixed with another's.
        /// </summary>
        private StringDictionary strdict_AdditionalInfo = null;
        private WelbezaSearch obj_WelbezaSearch = null;
        /// <summary>
        /// Filled through the ref argument of IsUserAdmin in the constructors and stays fixed for
        /// the lifetime of the instance.
        /// </summary>
        private bool IsUserAdministrator = false;
        private DAMSearch obj_DAMSearch = null;
        private UGMEngine.UserGroup ObjUserGroup = null;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Sets up the base engine, then the error collector, the common helpers and the user group
        /// helper, all with the same user, language and tenant. The administrator flag is resolved
        /// last because it needs the user group helper.
        /// </summary>
        public Section(ulong UserID, string Language, string TenantName) :
            base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            ObjUserGroup = new UGMEngine.UserGroup(UserID, Language, TenantName);
            ObjUserGroup.IsUserAdmin(UserID, ref IsUserAdministrator);
        }
        /// <summary>
        /// Does the same setup as the other constructor. The only difference is that SessionID is
        /// also passed to the base engine.
        /// </summary>
        public Section(ulong SessionID, ulong UserID, string Language, string TenantName) :
            base(SessionID, UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            ObjUserGroup = new UGMEngine.UserGroup(UserID, Language, TenantName);
            ObjUserGroup.IsUserAdmin(UserID, ref IsUserAdministrator);
        }
        #endregion Constructors

        #region Public Functions

        ///<summary>
        ///Function to set the values for different section columns. And inserts the values into the Section Table
        ///</summary>
        ///<param name="SectionXML">XML containing the values for the section columns in database; on success it holds the created section.</param>
        ///<returns>In case of any error a failure xml is formed and returned as string.</returns>
        public string CreateSection(ref string SectionXML)
        {
            string strErrorDetailsXML = null;
            XmlDocument objDocument = null;
            XmlNode objRootSectionDocument = null;
            XmlNode objPathNode = null;
            XmlNode objRootNode = null;
            StringBuilder StrPathToInsert = null;
            XmlNode objSecurityPolicyNode = null;
            string strParentPolicyID = null;
            string strVaultName = null;
            ulong ulSectionIDToInsert = 0;
            XmlNode objRootSectionNode = null;
            string strOwnerID = null;
            XmlDocument objSearchOutputXMLDocument = null;
            XmlNode objSearchNodeForOwnerID = null;
            // This local hides the field of the same name, so the errors collected here belong
            // only to this call.
            ALEngineError ALEngineErrorObj = null;

            try
            {
                // A new queue collects the create operation and the access-rights operations, so
                // all of them run in one Execute call near the end of the method.
                QMQueueObj = new OperationQueue(true);
                StrPathToInsert = new StringBuilder();
                objDocument = new XmlDocument();
                ALEngineErrorObj = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();
                objDocument.LoadXml(SectionXML);
                objRootNode = objDocument.DocumentElement;

                // SECTION_SUBSECTION holds the parent section ID. When it is "0", the parent
                // lookup is skipped and objPathNode stays null, so the input must then already
                // contain PATH.
                XmlNode objParentSectionIDNode = objRootNode.SelectSingleNode("SECTION_SUBSECTION");
                string strParentSectionIDNodeValue = objParentSectionIDNode.InnerText;
                if (strParentSectionIDNodeValue != "0")
                {
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";
                    // The search is by exact ID, so one row is enough. It requests only what the
                    // checks below need: the parent's path, its owner's USERID, its full security
                    // policy and its vault type.
                    SearchObj.MaxResultSize = 1;
                    SearchObj.Init("SECTION", "ENTITY");
                    SearchObj.AddFilter("SECTIONID", "EQUALTO", strParentSectionIDNodeValue, false, "SECTION");
                    SearchObj.AddFields("PATH", "SECTION");
                    SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                    SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                    SearchObj.AddFields("VAULTTYPE", "SECTION.SECTION_VAULT");
                    string strSearchResultXML = null;
                    ErrorXML = SearchObj.DoSearch(ref strSearchResultXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONREADFAILED", this.GetType().ToString(), "CreateSection", null, ErrorXML);
                        strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorDetailsXML;
                    }
                    objSearchOutputXMLDocument = new XmlDocument();
                    objSearchOutputXMLDocument.LoadXml(strSearchResultXML);
                    objSecurityPolicyNode = objSearchOutputXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    objSearchNodeForOwnerID = objSearchOutputXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                    XmlNode VaultNode = objSearchOutputXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_VAULT/VAULT/VAULTTYPE");
                    // The parent's vault type is kept so that ISSYSTEMVAULT can be set on the new
                    // section further down.
                    strVaultName = VaultNode.InnerText;
                    // There are three outcomes, and each failure returns at once. A missing owner
                    // gives the owner-not-found error. An owner without a policy gives the
                    // policy-missing error. When both are present, DW_CREATE_PERMISSION is checked
                    // against the parent's owner and POLICYDETAILS.
                    if (objSearchNodeForOwnerID != null)
                    {
                        if (objSecurityPolicyNode != null)
                        {
                            if (!IsAccessAllowed(objSearchNodeForOwnerID.InnerText, objSecurityPolicyNode.SelectSingleNode(
                                 "POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "CreateSection", null, null);
                                strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                                return strErrorDetailsXML;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONSECURITYPOLICYDOESNOTEXISTS", this.GetType().ToString(), "CreateSection", null, null);
                            strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                            return strErrorDetailsXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONOWNERDNOTFOUND", this.GetType().ToString(), "CreateSection", null, null);
                        strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorDetailsXML;
                    }
                    // Only the parent's PATH node is needed from here on, to build the child's
                    // path.
                    objRootSectionDocument = objSearchOutputXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                    objPathNode = objRootSectionDocument.SelectSingleNode("PATH");
                }
                // A created section is marked as not being a root unless the caller says so. This
                // matters because DeleteSection refuses to delete any section whose ISROOTSECTION
                // is "1".
                if (objRootNode.SelectSingleNode("ISROOTSECTION") == null)
                {
                    XmlNode objRootNodeToInsert = objDocument.CreateElement("ISROOTSECTION");
                    objRootNodeToInsert.InnerText = "0";
                    objRootNode.AppendChild(objRootNodeToInsert);
                }

                //To mark the Section as not deleted, by default the entry will be 0
                if (objRootNode.SelectSingleNode("MARKEDASDELETED") == null)
                {
                    XmlNode objMarkedAsDeleteNodeToInsert = objDocument.CreateElement("MARKEDASDELETED");
                    objMarkedAsDeleteNodeToInsert.InnerText = "0";
                    objRootNode.AppendChild(objMarkedAsDeleteNodeToInsert);
                }

                // The owner defaults to the calling user and is written as a TYPE="RELATION" node.
                // In either branch, strOwnerID is the owner later passed to SetAccessRights.
                if (objRootNode.SelectSingleNode("SECTION_OWNER") == null)
                {
                    XmlNode objSectionOwnerIDNodeToInsert = objDocument.CreateElement("SECTION_OWNER");
                    ((XmlElement)objSectionOwnerIDNodeToInsert).SetAttribute("TYPE", "RELATION");
                    objSectionOwnerIDNodeToInsert.InnerText = UserID.ToString();
                    strOwnerID = UserID.ToString();
                    objRootNode.AppendChild(objSectionOwnerIDNodeToInsert);
                }
                else
                {
                    strOwnerID = objRootNode.SelectSingleNode("SECTION_OWNER").InnerText;
                }
                // A missing PATH is built as the parent path, a backslash and NAME. For example,
                // parent "Root\Images" with name "Logos" gives "Root\Images\Logos". A PATH
                // supplied by the caller is used as given.
                if (objRootNode.SelectSingleNode("PATH") == null)
                {
                    XmlNode objPathNodeToInsert1 = objDocument.CreateElement("PATH");
                    StrPathToInsert.AppendFormat("{0}\\{1}", objPathNode.InnerText, objRootNode.SelectSingleNode("NAME").InnerText);
                    objPathNodeToInsert1.InnerText = StrPathToInsert.ToString();
                    objRootNode.AppendChild(objPathNodeToInsert1);

                }
                else
                {
                    StrPathToInsert.Append(objRootNode.SelectSingleNode("PATH").InnerText);
                }
                // The duplicate check uses the final path. TARGETSECTIONPATH cuts the path at its
                // last backslash, so "Root\Images\Logos" is reported as the target "Root\Images".
                if (SectionAlreadyExists(StrPathToInsert.ToString()))
                {
                    CommonFunctionsObj.FormExtraInformationNode(null, objRootNode.SelectSingleNode("NAME").InnerText, null);
                    strdict_AdditionalInfo.Clear(); //Setting the additional information node
                    strdict_AdditionalInfo.Add("NAME", objRootNode.SelectSingleNode("NAME").InnerText);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", StrPathToInsert.ToString().Substring(0, StrPathToInsert.ToString().LastIndexOf("\\")));

                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS", this.GetType().ToString(), "CreateSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorDetailsXML;
                }
                // ISSYSTEMVAULT is derived from the parent's vault type through GetVaultTypeEnum.
                // When no parent was looked up, strVaultName is still null when it is passed in.
                if (objRootNode.SelectSingleNode("ISSYSTEMVAULT") == null)
                {
                    XmlNode objVaultNode = objDocument.CreateElement("ISSYSTEMVAULT");
                    objVaultNode.InnerText = CommonFunctionsObj.GetVaultTypeEnum(strVaultName);
                    objRootNode.AppendChild(objVaultNode);
                }
                // By Default Section request xml  will not contain <ASSETCOUNTINPATH> nodes
                XmlNode objSectionCountinPathNode = objRootNode.SelectSingleNode("ASSETCOUNTINPATH");
                // ASSETCOUNTINPATH is set to "0" both when the node is missing and when it is
                // present but empty, so the stored value is never blank.
                if (objSectionCountinPathNode == null)
                {
                    objSectionCountinPathNode = objDocument.CreateElement("ASSETCOUNTINPATH");
                    objSectionCountinPathNode.InnerText = "0";
                    objRootNode.AppendChild(objSectionCountinPathNode);
                }
                else
                {
                    // While user select del key without giving any value in client application asset vount in section textbox box then the empty will get pass sever-side 
                    if (string.IsNullOrEmpty(objSectionCountinPathNode.InnerText))
                        objSectionCountinPathNode.InnerText = "0";
                }

                // By Default Section request xml  will not contain <ASSETCOUNTINSECTION>  nodes
                XmlNode objSectionCountinSectionNode = objRootNode.SelectSingleNode("ASSETCOUNTINSECTION");
                // ASSETCOUNTINSECTION follows the same rule as ASSETCOUNTINPATH: it is set to "0"
                // when missing or empty.
                if (objSectionCountinSectionNode == null)
                {
                    objSectionCountinSectionNode = objDocument.CreateElement("ASSETCOUNTINSECTION");
                    objSectionCountinSectionNode.InnerText = "0";
                    objRootNode.AppendChild(objSectionCountinSectionNode);
                }
                else
                {
                    // While user select del key without giving any value in client application asset vount in section textbox box then the empty will get pass sever-side 
                    if (string.IsNullOrEmpty(objSectionCountinSectionNode.InnerText))
                        objSectionCountinSectionNode.InnerText = "0";
                }

                // A security policy is required. Without it, creation fails before any operation
                // is queued and nothing is written.
                if (objRootNode.SelectSingleNode("SECTION_SECURITYPOLICY") != null)
                {
                    strParentPolicyID = objRootNode.SelectSingleNode("SECTION_SECURITYPOLICY").InnerText;

                    //We need to explicity set the Access Rights of the section base on the UserID and the UniqueID
                    if (objRootNode.SelectSingleNode("SECTIONID") == null)
                    {
                        // When the caller gives no SECTIONID, a new one is read from UniqueID. The
                        // ID must exist before queuing because the access rights below are set on
                        // it.
                        Welbeza.UniqueID.Read(ref ulSectionIDToInsert);
                        objRootSectionNode = objDocument.CreateElement("SECTIONID");
                        objRootSectionNode.InnerText = ulSectionIDToInsert.ToString();
                        objRootNode.AppendChild(objRootSectionNode);
                    }
                    else
                    {
                        ulSectionIDToInsert = Convert.ToUInt64(objRootNode.SelectSingleNode("SECTIONID").InnerText);
                    }


                    // The policy node is removed before OuterXml is taken for CREATEDATA, so the
                    // section row is created without it and the policy is applied only through
                    // SetAccessRights. CREATEDATA goes into the queue first, and SetAccessRights
                    // adds its operations to the same queue by ref.
                    objRootNode.RemoveChild(objRootNode.SelectSingleNode("SECTION_SECURITYPOLICY"));
                    OperObj = new Operation("ENTITY", "CREATEDATA");
                    OperObj.AddParameter("INPUTXML", objRootNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                    ErrorXML = SetAccessRights(ulSectionIDToInsert, strOwnerID, Convert.ToUInt64(strParentPolicyID), DAM_SecurityPolicyLevel.eSection, ref QMQueueObj, false);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", this.GetType().ToString(), "CreateSection", null, ErrorXML);
                        strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorDetailsXML;
                    }

                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", this.GetType().ToString(), "CreateSection", null, null);
                    strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorDetailsXML;
                }

                // The create and access-rights operations run together as the calling user.
                // Nothing was written before this Execute call.
                string strOperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref strOperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", this.GetType().ToString(), "CreateSection", null, ErrorXML);
                    strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorDetailsXML;
                }
                // On success, the caller's SectionXML is replaced with the completed node. It now
                // holds the SECTIONID, the default values and the path, but no
                // SECTION_SECURITYPOLICY node.
                SectionXML = objRootNode.OuterXml;
            }

            catch (Exception objExcep)
            {
                // The exception details are logged for the tenant. The value returned is still the
                // collected error XML, not the prepared exception XML.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", this.GetType().ToString(), "CreateSection", objExcep, null);
                strErrorDetailsXML = ALEngineError.PrepareExceptionXML(objExcep);
                Diagnostic.ExceptionTracing.LogError(TenantName, strErrorDetailsXML);
                strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorDetailsXML;
            }

            // A null return tells the caller that the section was created.
            return null;

        }
        ///<summary>
        ///The function expects a set of SectionIDs that needs to be deleted from the Section Table
        ///</summary>
        ///<param name="SectionIDListXML">is the XML containing the list of sectionIDs that needs to be deleted</param>
        ///<returns>FailureXML/SuccessXML</returns>
        public string DeleteSection(string SectionIDListXML)
        {
            string strErrorDetailsXML = null;
            string strErrorXML = null;
            string SearchResultXML = null;
            string strCommaIDList = null, strVaultID = null;
            XmlDocument objSearchResultXMLDocument = null;
            XmlNodeList objNodeList = null;
            Hashtable htblAssetVaultOfSection = null;
            XmlNode objSubSectionNode = null;
            StringCollection objSearchSection = null;

            try
            {
                
                strdict_AdditionalInfo = new StringDictionary();
                // The IDs from the input XML are flattened into one comma-separated list so a
                // single IN filter can fetch all the sections.
                strCommaIDList = GetCommaSeparatedIDList(SectionIDListXML);
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                // Sorting by PATH descending places a longer path that shares a prefix ahead of
                // the shorter one. For example, "Root\A\B" comes before "Root\A", so subsections
                // are handled before their parents.
                SearchObj.SortColumnName = "PATH";
                SearchObj.SortOrder = "DESC";
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "IN", strCommaIDList, false, "SECTION");
                // The whole section entity is fetched together with its vault ID. The loop reads
                // ISROOTSECTION, SECTIONID, NAME, PATH and VAULTID from each result.
                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                SearchResultXML = null;
                strErrorXML = SearchObj.DoSearch(ref SearchResultXML);
                if (strErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "DeleteSection", null, strErrorXML);
                    strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorDetailsXML;
                }
                objSearchResultXMLDocument = new XmlDocument();
                objSearchResultXMLDocument.LoadXml(SearchResultXML);
                objNodeList = objSearchResultXMLDocument.SelectNodes("SECTIONCOLLECTION/SECTION");
                //to get the vault's in which the sections are availble.
                htblAssetVaultOfSection = new Hashtable();
                objSearchSection = new StringCollection();//Maintains the sections whose are searchable.

                // Each section is handled on its own. A refusal or failure records an error with
                // that section's ID, name and path and moves to the next section, so the rest are
                // still processed.
                foreach (XmlNode objXmlNode in objNodeList)
                {
                    objSubSectionNode = objXmlNode.SelectSingleNode("ISROOTSECTION");
                    if (objSubSectionNode != null)
                    {
                        // A section marked as a root is never passed on for deletion. Only an
                        // error is recorded for it.
                        if (objSubSectionNode.InnerText == "1")//Dont delete the root section
                        {
                            CommonFunctionsObj.FormExtraInformationNode(objXmlNode.SelectSingleNode("SECTIONID").InnerText, objXmlNode.SelectSingleNode("NAME").InnerText, objXmlNode.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", objXmlNode.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", objXmlNode.SelectSingleNode("PATH").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CANNOTDELETEROOTSECTION", this.GetType().ToString(), "DeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, strErrorXML);
                            continue;
                        }
                    }
                    // CheckAccessControlAndDeleteSection does the access check and the deletion
                    // for this one section. A non-null result means this section was not deleted.
                    strErrorXML = CheckAccessControlAndDeleteSection(objXmlNode);
                    if (strErrorXML != null)
                    {
                        CommonFunctionsObj.FormExtraInformationNode(objXmlNode.SelectSingleNode("SECTIONID").InnerText, objXmlNode.SelectSingleNode("NAME").InnerText, objXmlNode.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Clear(); //Setting the additional information node
                        strdict_AdditionalInfo.Add("SECTIONNAME", objXmlNode.SelectSingleNode("NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", objXmlNode.SelectSingleNode("PATH").InnerText);
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONDELETEFAILED", this.GetType().ToString(), "DeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, strErrorXML);
                        continue;
                    }
                    
                    // The table keeps only the first deleted section ID per vault ID. Later
                    // sections in the same vault leave the existing entry unchanged.
                    strVaultID = objXmlNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                    if (!htblAssetVaultOfSection.ContainsKey(strVaultID))
                    {
                        htblAssetVaultOfSection.Add(strVaultID, objXmlNode.SelectSingleNode("SECTIONID").InnerText);
                    }
                }
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONDELETEFAILED", this.GetType().ToString(), "DeleteSection", ex, null);
                strErrorDetailsXML = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, strErrorDetailsXML);

                strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorDetailsXML;
            }

            // The method has no separate success value. It returns the error collection built
            // during the loop, including any root-section refusals.
            strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
            return strErrorDetailsXML;
        }
        /// <summary>
        /// This function is used for updating a section.
        /// </summary>
        /// <param name="SectionXML">Section XML containing all the section properties that is to be updated</param>
        public string UpdateSection(string SectionXML)
        {
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            OMInterface objOMInterface = null;
            string strOperationXML = null;
            string strErrorXML = null;
            string strErrorDetailsXML = null;
            XmlDocument objInputDocument = null;
            XmlNode objInputRootNode = null;
            string strSectionID = null;
            XmlNode objSecurityPolicyNode = null;
            string strSectionName = null;
            XmlDocument objSearchOutputXMLDocument = null;
            XmlNode objSearchNodeForOwnerID = null;
            string strSearchOutputXML = null;
            ulong u64UserID = 0;
            ulong u64ServiceAccountID = 0;
            try
            {
                // The queue receives any path rewrite operations first and the UPDATEDATA
                // operation last, and all of them run in one Execute call.
                objOperationQueue = new OperationQueue(true);                                
                objInputDocument = new XmlDocument();
                objInputDocument.LoadXml(SectionXML);
                objInputRootNode = objInputDocument.DocumentElement;
                // SECTIONID is required. NAME is optional, and its presence alone decides whether
                // paths are recomputed.
                strSectionID = objInputRootNode.SelectSingleNode("SECTIONID").InnerText;
                if (objInputRootNode.SelectSingleNode("NAME") != null)
                {
                    strSectionName = objInputRootNode.SelectSingleNode("NAME").InnerText;
                }

                // The current owner and security policy of the section itself are read to check
                // DW_MODIFY_PERMISSION. The three outcomes are the same as in CreateSection's
                // parent check.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "EQUALTO", strSectionID, false, "SECTION");
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                strSearchOutputXML = null;
                strErrorXML = SearchObj.DoSearch(ref strSearchOutputXML);
                if (strErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "UpdateSection", null, strErrorXML);
                    strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorDetailsXML;
                }
                objSearchOutputXMLDocument = new XmlDocument();
                objSearchOutputXMLDocument.LoadXml(strSearchOutputXML);
                objSecurityPolicyNode = objSearchOutputXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                objSearchNodeForOwnerID = objSearchOutputXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

                if (objSearchNodeForOwnerID != null)
                {
                    if (objSecurityPolicyNode != null)
                    {
                        if (!IsAccessAllowed(objSearchNodeForOwnerID.InnerText, objSecurityPolicyNode.SelectSingleNode(
                             "POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "UpdateSection", null, null);
                            strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                            return strErrorDetailsXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYDOESNOTEXISTS", this.GetType().ToString(), "UpdateSection", null, null);
                        strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorDetailsXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERDNOTFOUND", this.GetType().ToString(), "UpdateSection", null, null);
                    strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorDetailsXML;
                }

                // For a new name, the path updates for the section and its subsections are queued
                // first. Any PATH in the input is then removed, so UPDATEDATA cannot overwrite the
                // recomputed path.
                if (strSectionName != null)//composing the Operation for Name or SecuritypolicyID(excluding the Path), parentSectionID(parentSectionID will wont be passed in request xml)
                {
                    strErrorXML = FormOperationNodesForUpdatingPath(strSectionID, strSectionName,
                                                                    ref objOperationQueue);
                    if (strErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPDATEFAILED", this.GetType().ToString(), "UpdateSection", null, strErrorXML);
                        strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorDetailsXML;
                    }
                    if (objInputRootNode.SelectSingleNode("PATH") != null)
                    {
                        objInputRootNode.RemoveChild(objInputRootNode.SelectSingleNode("PATH"));
                    }
                }

                // SectionXML is not a ref parameter, so this reassignment changes only the local
                // copy that is sent in the operation.
                SectionXML = objInputRootNode.OuterXml;
                objOperation = new Operation("ENTITY", "UPDATEDATA");
                objOperation.AddParameter("INPUTXML", SectionXML);
                objOperationQueue.AddOperation(objOperation);
                strOperationXML = objOperationQueue.Xml;

                // The queue runs under the service account returned by impersonating "Admin", not
                // as the calling user. The permission check above was done for the caller. If
                // impersonation fails, an error is returned before anything runs.
                if (!CommonFunctionsObj.ImpersonateUser("Admin", ref u64UserID, ref u64ServiceAccountID))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_IMPERSONATINGUSERFAILED", this.GetType().ToString(), "UpdateSection", null, null);
                    strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorDetailsXML;
                }
                objOMInterface = new OMInterface(u64ServiceAccountID, Language, TenantName);
                strErrorXML = objOMInterface.Execute(ref strOperationXML);
                if (strErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPDATEFAILED", this.GetType().ToString(), "UpdateSection", null, strErrorXML);
                    strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorDetailsXML;
                }
            }

            catch (Exception objExcep)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPDATEFAILED", this.GetType().ToString(), "UpdateSection", objExcep, null);
                strErrorDetailsXML = ALEngineError.PrepareExceptionXML(objExcep);
                Diagnostic.ExceptionTracing.LogError(TenantName, strErrorDetailsXML);
                strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorDetailsXML;
            }

            // A null return tells the caller that the update ran.
            return null;
        }
        /// <summary>
        /// To generate an operations for updating the path field of the section. This function will be internally called during section update. If the path of the section is modified.
        /// </summary>
        /// <param name="SectionID">SectionID of the section for which the path is to be updated.</param>
        /// <param name="ModifiedName">The updated section name</param>
        /// <param name="QMQueueObj">Operation queue receiving the operations for updating path and subpaths</param>
        /// <returns>Failure XML</returns>
        internal string FormOperationNodesForUpdatingPath(string SectionID, string ModifiedName, ref OperationQueue QMQueueObj)
        {
            XmlDocument objSectionsDocument = null;
            XmlNode objPath = null;
            string strPathToBeReplaced = null;
            StringBuilder StrNewPath = null;
            string strSectionName = null;
            string strErrorDetailsXML = null;
            string strSubSectionSearchResultXML = null;
            XmlDocument objSubSectionsDocument = null;
            XmlNodeList objSubSectionCollections = null;
            string strCurrentSectionPath = null;
            StringBuilder stringOldNewPath = null;
            StringBuilder tempstringPath = null;
            
            try
            {

                // A null ModifiedName queues nothing and returns null.
                if (ModifiedName != null)
                {
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.Init("SECTION", "ENTITY");
                    SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID, false, "SECTION");
                    SearchObj.AddFields("NAME", "SECTION");
                    SearchObj.AddFields("PATH", "SECTION");
                    string strSearchOutputXML = null;
                    ErrorXML = SearchObj.DoSearch(ref strSearchOutputXML);
                    if (ErrorXML != null)
                    {

                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "FormOperationNodesForUpdatingPath", null, ErrorXML);
                        strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorDetailsXML;
                    }
                    //Deserialize
                    objSectionsDocument = new XmlDocument();
                    objSectionsDocument.LoadXml(strSearchOutputXML);
                    objPath = objSectionsDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                    // The names are compared in upper case. A rename that changes only letter case
                    // therefore rewrites no paths and queues nothing.
                    if (objPath.SelectSingleNode("NAME").InnerText.ToUpper() != ModifiedName.ToUpper())
                    {
                        stringOldNewPath = new StringBuilder();
                        strPathToBeReplaced = objPath.SelectSingleNode("PATH").InnerText;
                        strSectionName = objPath.SelectSingleNode("NAME").InnerText;
                        // The trailing backslash makes the STARTSWITH filter match only real
                        // subsections. "Root\A\B\" matches "Root\A\B\D" but not a sibling such as
                        // "Root\A\BB".
                        stringOldNewPath.AppendFormat("{0}\\", strPathToBeReplaced);
                        //Search the subsections of the Section
                        SearchObj = new SearchHelper(UserID, Language, TenantName);
                        SearchObj.SearchAllFacets = false;
                        SearchObj.SortColumnName = "SECTIONID";
                        SearchObj.SortOrder = "ASC";
                        // Authorization is turned off for this search, so subsections are found
                        // whether or not the caller has access to each of them.
                        SearchObj.AuthorizationRequired = false;
                        SearchObj.Init("SECTION", "ENTITY");
                        SearchObj.AddFilter("PATH", "STARTSWITH", stringOldNewPath.ToString(), false, "SECTION");
                        // A second filter on the section's own exact path is added next to the
                        // subsection prefix filter.
                        SearchObj.AddFilter("PATH", "EQUALTO", strPathToBeReplaced, false, "SECTION");
                        SearchObj.AddFields("SECTIONID", "SECTION");
                        SearchObj.AddFields("PATH", "SECTION");
                        strSubSectionSearchResultXML = null;
                        ErrorXML = SearchObj.DoSearch(ref strSubSectionSearchResultXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SUBSECTIONREADFAILED", this.GetType().ToString(), "FormOperationNodesForUpdatingPath", null, ErrorXML);
                            strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                            return strErrorDetailsXML;
                        }
                        StrNewPath = new StringBuilder();
                        // The new base path cuts the old path at the last occurrence of the old
                        // name and appends the new name. For example, "Root\A\B" renamed from "B"
                        // to "C" becomes "Root\A\C".
                        StrNewPath.AppendFormat("{0}{1}", strPathToBeReplaced.Remove(strPathToBeReplaced.LastIndexOf(strSectionName)), ModifiedName);
                        //Check whether Path exists with the updated sectionname
                        if (SectionAlreadyExists(StrNewPath.ToString()))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS", this.GetType().ToString(), "FormOperationNodesForUpdatingPath", null, null);
                            strErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                            return strErrorDetailsXML;
                        }
                        
                        tempstringPath = new StringBuilder();
                        objSubSectionsDocument = new XmlDocument();
                        objSubSectionsDocument.LoadXml(strSubSectionSearchResultXML);
                        objSubSectionCollections = objSubSectionsDocument.SelectNodes("SECTIONCOLLECTION/SECTION");

                        // Each result's PATH has the first occurrence of the old base path
                        // removed, and the rest is appended to the new base. Continuing the
                        // example, "Root\A\B\D" becomes "Root\A\C\D", and "Root\A\B" itself
                        // becomes "Root\A\C".
                        foreach (XmlNode subSectionNode in objSubSectionCollections)
                        {

                            tempstringPath.Remove(0, tempstringPath.Length);
                            strCurrentSectionPath = subSectionNode.SelectSingleNode("PATH").InnerText;
                            tempstringPath.AppendFormat("{0}{1}", StrNewPath.ToString(), strCurrentSectionPath.Remove(strCurrentSectionPath.IndexOf(strPathToBeReplaced), strPathToBeReplaced.Length));
                            subSectionNode.SelectSingleNode("PATH").InnerText = tempstringPath.ToString();
                            //The above updated path is given for UpdateData operation
                            OperObj = new Operation("ENTITY", "UPDATE");
                            OperObj.AddParameter("INPUTXML", subSectionNode.OuterXml);
                            QMQueueObj.AddOperation(OperObj);
                        }
                    }
                }
                return null;
            }
            catch (Exception excep)
            {
                // Exceptions are passed up to the caller. When called from UpdateSection, its
                // catch block records and logs them.
                throw excep;
            }

        }
        /// <summary>
        /// Function to set the Access Rights for the Section created
        /// </summary>
        /// <param name="SectionID">Section ID to set Access Rights</param>
        /// <param name="OwnerID">Owner ID of the section</param>
        /// <param name="SecurityPolicyID">Security Policy that is to be associated</param>
        /// <param name="Level">Section Security Policy level</param>
        /// <returns>A string containing Failure XML if failed else success XML</returns>
        public string SetAccessRights(ulong SectionID, string OwnerID, ulong SecurityPolicyID, DAM_SecurityPolicyLevel Level)
        {
            // This is a standalone entry point for setting access rights on an existing section.
            // It uses its own error collector, separate from the field.
            string ErrorDetailsXML = null;
            ALEngineError ALEngineErrorObj = null;

            try
            {

                // A new queue is handed to the overload with the final flag true. Unlike
                // CreateSection, this method does not call OMInterface.Execute itself.
                QMQueueObj = new OperationQueue(true);
                ALEngineErrorObj = new ALEngineError();
                ErrorXML = SetAccessRights(SectionID, OwnerID, SecurityPolicyID, Level, ref QMQueueObj, true);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SETTINGACCESSRIGHTSFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception objExcep)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SETTINGACCESSRIGHTSFAILED", this.GetType().ToString(), "SetAccessRights", objExcep, null);
                ErrorDetailsXML = ALEngineError.PrepareExceptionXML(objExcep);
                Diagnostic.ExceptionTracing.LogError(TenantName, ErrorDetailsXML);

                ErrorDetailsXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorDetailsXML;
            }

            // On success, this returns the ErrorCollectionXML of a collector to which nothing was
            // appended.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        #endregion Public Functions

    }
}
