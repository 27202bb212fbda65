/*
 * Runs copy and move catalog jobs that carry collections, digital assets and sections into a
 * target section, and stamps a move job for the caller's cart. MoveFromCart finds the caller's
 * cart ID and passes it to Stamp_Copy_Move_CatalogJob. Move and Copy both run a stamped job
 * through CopyMoveContents. CopyMoveContents reads the job's detail rows and the target section's
 * path and vault. It then processes collections, digital assets and sections in that order, may
 * stamp an email notification, and in its finally block writes Done or Error back to the job.
 * Errors are gathered in the shared ErrorXML and ALEngineErrorObj fields instead of being thrown,
 * and checkTargetSectionAccessRights returns its own error XML when a target section is missing or
 * the caller lacks create permission.
 */
#region USING DIRECTIVES

using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class represents the CRUD opeartions and some utility methods on the Section.
    /// </summary>
	public partial class Section : ALBaseEngine
	{
        #region CONSTRUCTOR DECLARATION(S)
        #endregion
        #region METHOD DECLARATION(S)
        #region PROTECTED METHOD(S)
        #endregion

        #region PRIVATE METHOD(S)
        /// <summary>
        /// Validates if target section exists and user has create permission on the section or not.
        /// </summary>
        /// <param name="TargetSectionID"></param>
        /// <param name="TargetSectionPath"></param>
        /// <param name="TargetSectionVaultID"></param>
        /// <returns></returns>
        private string checkTargetSectionAccessRights(ulong TargetSectionID, ref string TargetSectionPath, ref string TargetSectionVaultID)
        {
            // Looks up the target section and checks that the caller holds create permission under
            // the section's security policy. On success it returns null and fills in the path and
            // vault ID. On any failure it returns error XML, and the outputs may be left unset.
            string strOutput_SectionDetailsXML = null;
            XmlNode xmlNode_Section = null;
            XmlDocument xmlDoc_Section = null;
            XmlNode xmlNode_SecurityPolicy = null;
            ALEngineError objError = null;
            XmlNode xmlNode_UserID = null;

            // Errors here go into a fresh local ALEngineError rather than the shared
            // ALEngineErrorObj, so the XML this method returns holds only the error from this
            // check.
            objError = new ALEngineError();

            // SearchObj is a class field, so this replaces whatever search another method of the
            // class built before.
            SearchObj = new SearchHelper(_UserID, _Language, tenantName);

            SearchObj.SearchAllFacets = false;
            SearchObj.SortColumnName = "SECTIONID";
            SearchObj.SortOrder = "ASC";
            // The filter below matches one SECTIONID exactly, so one row is enough, and any second
            // row would be ignored anyway.
            SearchObj.MaxResultSize = 1;
            SearchObj.Init("SECTION", "ENTITY");
            SearchObj.AddFilter("SECTIONID", "EQUALTO", TargetSectionID.ToString(), false, "SECTION");
            SearchObj.AddFields("SECTIONID", "SECTION");
            SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
            SearchObj.AddFields("PATH", "SECTION");
            // The whole security policy entity is fetched through the SECTION_SECURITYPOLICY
            // relationship, because its POLICYDETAILS inner XML is passed to IsAccessAllowed
            // below.
            SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
            SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");

            strOutput_SectionDetailsXML = null;
            // DoSearch returns null on success and fills strOutput_SectionDetailsXML by reference;
            // a non-null return is error XML from the search layer, which is wrapped as the inner
            // error here.
            ErrorXML = SearchObj.DoSearch(ref strOutput_SectionDetailsXML);
            if (ErrorXML != null)
            {
                objError.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", this.GetType().ToString(), "MoveSection", null, ErrorXML);
                return objError.ErrorCollectionXML;
            }

            // Check the section access rights
            xmlDoc_Section = new XmlDocument();
            xmlDoc_Section.LoadXml(strOutput_SectionDetailsXML);

            // An empty result has no SECTIONCOLLECTION/SECTION node, which leads to the
            // target-not-found branch at the end.
            xmlNode_Section = xmlDoc_Section.SelectSingleNode("SECTIONCOLLECTION/SECTION");
            if (xmlNode_Section != null)
            {
                // The path and vault ID are written to the ref outputs before the permission
                // checks, so on an access-denied result the caller's variables may already hold
                // these values.
                TargetSectionPath = xmlNode_Section.SelectSingleNode("PATH").InnerText;
                TargetSectionVaultID = xmlNode_Section.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                xmlNode_SecurityPolicy = xmlNode_Section.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                xmlNode_UserID = xmlNode_Section.SelectSingleNode("SECTION_OWNER/USER/USERID");
                // The owner is checked before the policy. A section that lacks both therefore
                // reports SECTIONOWNERNOTFOUND, not SECURITYPOLICYNOTFOUND.
                if (xmlNode_UserID != null)
                {
                    // Check for create permission on the section
                    if (xmlNode_SecurityPolicy != null)
                    {
                        // The permission is checked for the caller. The section owner's user ID
                        // from the search result tells IsAccessAllowed whether the owner's right
                        // applies to the caller.
                        if (!IsAccessAllowed(xmlNode_UserID.InnerText, xmlNode_SecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, RightsManager.PermissionType.DW_CREATE_PERMISSION.ToString()))
                        {
                            objError.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "MoveSection", null, null);
                            return objError.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        objError.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "MoveSection", null, null);
                        return objError.ErrorCollectionXML;
                    }
                }
                else
                {
                    objError.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "MoveSection", null, null);
                    return objError.ErrorCollectionXML;
                }
            }
            else
            {
                // Could not find the target section 
                objError.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", this.GetType().ToString(), "MoveSection", null, null);
                return objError.ErrorCollectionXML;
            }

            // Null is the success signal; callers compare the result with null, not with an empty
            // string.
            return null;
        }

        /// <summary>
        /// Records the move errors for the collections, digital assets and sections of the cart.
        /// </summary>
        /// <param name="TargetSectionID"></param>
        /// <param name="TargetSectionPath"></param>
        /// <param name="CollectionIDListXML"></param>
        /// <param name="DigitalAssetIDListXML"></param>
        /// <param name="SectionIDListXML"></param>
        private void moveCartContents(ulong TargetSectionID, string TargetSectionPath, string CartID, string TargetSectionVaultID, string CollectionIDListXML,
            string DigitalAssetIDListXML, string SectionIDListXML)
        {
            // The helpers below are local and are only constructed when the matching ID list has
            // content.
            DigitalAsset objDigitalAsset = null;
            Collection objCollection = null;

            // Each of the three blocks runs only for a non-empty ID list and appends its own error
            // code to ALEngineErrorObj when the shared ErrorXML field is non-null at that point.
            // The field keeps whatever an earlier call left in it.
            if (!string.IsNullOrEmpty(CollectionIDListXML))
            {
                objCollection = new Collection(_UserID, _Language, tenantName);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COLLECTIONMOVEFAILED", this.GetType().ToString(), "MoveFromCart", null, ErrorXML);
                }
            }

            if (!string.IsNullOrEmpty(DigitalAssetIDListXML))
            {
                objDigitalAsset = new DigitalAsset(_UserID, _Language, tenantName);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DIGITALASSETMOVEAILED", this.GetType().ToString(), "MoveFromCart", null, ErrorXML);
                }
            }

            // No helper object is built for sections because this class is itself the section
            // engine.
            if (!string.IsNullOrEmpty(SectionIDListXML))
            {
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMOVEAILED", this.GetType().ToString(), "MoveFromCart", null, ErrorXML);
                }
            }
        }

        #endregion

        #region PUBLIC METHOD(S)

        /// <summary>
        /// Stamps a Move catalog job for the contents of the user's cart.
        /// </summary>
        /// <param name="TargetSectionID"></param>
        /// <param name="SelectedContentsXML"></param>
        public string MoveFromCart(UInt64 TargetSectionID, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible)
        {
            string strOutput_CartDetailsXML = null;
            XmlDocument xmlDoc_Cart = null;
            string CartID = null;

            // SearchObj is a shared field; resetting it gives this cart lookup a fresh
            // SearchHelper with no filters from an earlier search.
            SearchObj = null;
            SearchObj = new SearchHelper(_UserID, _Language, tenantName);
            SearchObj.Init("CART", "ENTITY");
            // The cart is found through the CART.USER_CART relationship by the caller's own user
            // ID, so a user can only stamp a move from their own cart.
            SearchObj.AddFilter("USERID", "EQUALTO", _UserID.ToString(), false, "CART.USER_CART");
            SearchObj.SearchAllFacets = false;
            SearchObj.SortColumnName = "CARTID";
            SearchObj.SortOrder = "ASC";
            // One cart per user is assumed; with several, the lowest CARTID wins because of the
            // ascending sort above.
            SearchObj.MaxResultSize = 1;
            SearchObj.AddFields("CARTID", "CART");

            strOutput_CartDetailsXML = null;
            ErrorXML = SearchObj.DoSearch(ref strOutput_CartDetailsXML);
            if (ErrorXML != null)
            {
                // The search error is appended to the shared collection, and the whole collection
                // XML is returned, so earlier errors held by ALEngineErrorObj come back too.
                ALEngineErrorObj.AppendError("DAMENGINE_CART_CARTREADFAILED", this.GetType().ToString(), "MoveFromCart", null, ErrorXML);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }

            xmlDoc_Cart = new XmlDocument();
            xmlDoc_Cart.LoadXml(strOutput_CartDetailsXML);

            // The path is relative to the document element. If the search returns no cart row,
            // SelectSingleNode yields null and reading InnerText throws a NullReferenceException.
            CartID = xmlDoc_Cart.DocumentElement.SelectSingleNode("CART/CARTID").InnerText;

            // Only the job is stamped here; the actual move happens later, when Move is called
            // with the stamped job XML. SelectedContentsXML and PartialCopyMovePossible are passed
            // through by reference so the stamping routine can update them for the caller.
            return Stamp_Copy_Move_CatalogJob(JobType.MOVE, CartID, TargetSectionID, ref SelectedContentsXML, ValidationRequired, ref PartialCopyMovePossible);
        }

        /// <summary>
        /// Moves the contents listed in the catalog job.
        /// </summary>
        /// <param name="MoveJobXML"></param>
        public string Move(ref string MoveJobXML)
        {
            // Move and Copy differ only in the JobType passed on, which picks the move or copy
            // routine for each entity type inside CopyMoveContents.
            return CopyMoveContents(JobType.MOVE, ref MoveJobXML);
        }

        /// <summary>
        /// Copies the contents listed in the catalog job.
        /// </summary>
        /// <param name="CopyJobXML"></param>
        public string Copy(ref string CopyJobXML)
        {
            return CopyMoveContents(JobType.COPY, ref CopyJobXML);
        }

        /// <summary>
        /// Runs one catalog job. CopyJobXML must be a job element with CATALOGJOBID, JOBNAME,
        /// STATUS and a JOBXML child whose inner XML is itself a document holding TARGETSECTIONID
        /// and, optionally, NOTIFICATIONDETAILS/EMAILID. Failures in one entity type do not stop
        /// the later ones. The return value is the shared error collection XML.
        /// </summary>
        string CopyMoveContents(JobType TypeOfJob, ref string CopyJobXML)
        {
            XmlDocument xmlDocJobDetails = null;
            string TargetSectionID = null;
            XmlDocument xmlDoc_JobXML = null;
            XmlDocument xmlDoc_InnerJobXML = null;
            XmlNode xmlNode_JobXML = null;
            Cataloger objCataloger = null;
            string jobXML = null;
            XmlNodeList xmlNodeListCollections = null;
            XmlNodeList xmlNodeListDigitalAssets = null;
            
            string CatalogJobID = null;
            bool ErrorsOccurred = false;

            XmlNode xmlNodeTargetSectionVault = null;
            XmlNode xmlNode_TargetSection = null;


            XmlDocument xmlDoc_TargetSectionDetails = null;
            string TargetSectionPath = null;
            string SearchOut_TargetSectionDetails = null;

            string TargetSectionVaultID = null;
            StringBuilder sbLogMessage = null;
            string _SummaryMailRecepientID = string.Empty;
            StringBuilder sbAdditionalInformation = null;
            StringBuilder sbTransitionNameList = null;
            StringBuilder sbEntityTypeList = null;
            List<string> arrQMMessageIDList = new List<string>();
            StringBuilder sbCategory = new StringBuilder(1000);
            
            Collection objCollection = null;
            DigitalAsset objDigitalAsset = null;
            XmlNode xmlNode_MailIdNotifyInformation = null;

            NotificationHelper objNotificationHelper = null;
            EmailChannel objEmailChannel = null;

            StringBuilder NotificationSubject = new StringBuilder(50);
            // The status starts as Success and becomes Error only if a copy or move step failed
            // before the notification is built.
            string JobNotificationStatus = "Success";
            string JobNotificationRequestingUserName = null;
            string JobNotificationRequestorUserName = null;
            UGMEngine.UserGroup objUG = null;
            XPathDocument xPathUser = null;
            XPathNavigator xPathNavUser = null;
            string strOutput_Searched = null;
            string ReceiverUserName = null;
            StringBuilder sbMessage = null;
            string NotificationText = null;
            Services.Engines.NotificationEngine.NotificationEngine objNotification = null;

            try
            {
                // lock the Catalog Job.
                Monitor.Enter(Lock);

                xmlDocJobDetails = new XmlDocument();
                sbLogMessage = new StringBuilder();
                // OMIObj is a class field. It is recreated for each job so that the hierarchical
                // searches below run under this engine's user, language and tenant.
                OMIObj = new Welbeza.Framework.OMInterface(_UserID, _Language, this.tenantName);
                xmlDoc_JobXML = new XmlDocument();
                xmlDoc_InnerJobXML = new XmlDocument();
                xmlDoc_TargetSectionDetails = new XmlDocument();
                objCataloger = new Cataloger(_UserID, _Language, this.tenantName);
                objDigitalAsset = new DigitalAsset(_UserID, _Language, this.tenantName);
                objCollection = new Collection(_UserID, _Language, this.tenantName);

                // The dictionary is created here because the catch block fills it with the
                // exception message before logging.
                strdict_AdditionalInfo = new StringDictionary();
                sbCategory = new StringBuilder(1000);
                sbAdditionalInformation = new StringBuilder(500);
                sbTransitionNameList = new StringBuilder(500);
                sbEntityTypeList = new StringBuilder(30);

                QMQueueObj = new OperationQueue(true);
                arrQMMessageIDList = new List<string>();
                sbMessage = new StringBuilder(1000);
                obj_DAMSearch = new DAMSearch(_UserID, _Language, this.tenantName);


                // An XmlException from malformed job XML is caught below. In that case
                // xmlDoc_JobXML has no document element, so the finally block skips the status
                // update.
                xmlDoc_JobXML.LoadXml(CopyJobXML);

                CatalogJobID = xmlDoc_JobXML.DocumentElement.SelectSingleNode("CATALOGJOBID").InnerText;
                // The job's JOBNAME is kept in this variable and later placed in the notification
                // subject and body as the job name.
                JobNotificationRequestingUserName = xmlDoc_JobXML.DocumentElement.SelectSingleNode("JOBNAME").InnerText;

                // Read Catalog Job Details
                sbCategory.Remove(0, sbCategory.Length);
                // The job ID is passed through SecurityElement.Escape so that characters such as <
                // or & cannot break the search XML. Authorization is switched off, so all detail
                // rows of the job come back whoever the caller is.
                sbCategory.AppendFormat(@"<SEARCH>
                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                        <TARGETOBJECT>JOBDETAILS</TARGETOBJECT>
                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <TARGETENTITY>
                                                            <FILTERLIST>
                                                                <FILTER>
				                                                     <EXPRESSION>CATALOGJOBID</EXPRESSION>
				                                                     <OPERATOR>EQUALTO</OPERATOR>
				                                                     <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                                     <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
                                                            </FILTERLIST>
                                                        </TARGETENTITY>
                                                    </SEARCH>", this.tenantName, Language, _UserID, SessionID, SecurityElement.Escape(CatalogJobID));
                
                strOutput_Searched = null;
                // GetHierarchialData returns null on success and fills strOutput_Searched by
                // reference; any other value is error XML.
                ErrorXML = OMIObj.GetHierarchialData(sbCategory.ToString(), ref strOutput_Searched);
                if (ErrorXML != null)
                {
                    // The failure is both logged against the job ID and added to the returned
                    // error collection before the method leaves early.
                    CommonFunctionsObj.LogError("DAMENGINE_SECTION_CATALOGJOBDETAILSREADFAILED", CatalogJobID, "Failed to read Job Details.", ErrorXML, null, ErrorType.Technical);

                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CATALOGJOBDETAILSREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                // xmlDocJobDetails holds one JOBDETAILS row per job item. The XPath selections
                // below filter these rows by type, parent and status.
                xmlDocJobDetails.LoadXml(strOutput_Searched);
                xmlNode_JobXML = xmlDoc_JobXML.DocumentElement.SelectSingleNode("JOBXML");
                jobXML = xmlNode_JobXML.InnerXml;
                // JOBXML holds a nested XML document as element content, so its inner XML is
                // parsed into a second document to read the target section and the notification
                // settings.
                xmlDoc_InnerJobXML.LoadXml(jobXML);

                TargetSectionID = xmlDoc_InnerJobXML.DocumentElement.SelectSingleNode("TARGETSECTIONID").InnerText;

                // Read section information
                sbCategory.Remove(0, sbCategory.Length);
                // Besides the path, the vault's VAULTID, MOUNTPOINT, ONMEDIASERVER and
                // MEDIASERVERURL are selected. The whole VAULT node is handed to the digital asset
                // and section routines, which need the storage details, while collections only get
                // the ID and path.
                sbCategory.AppendFormat(@"<SEARCH>
                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                        <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <TARGETENTITY>
                                                            <FILTERLIST>
                                                                <FILTER>
				                                                     <EXPRESSION>SECTIONID</EXPRESSION>
				                                                     <OPERATOR>EQUALTO</OPERATOR>
				                                                     <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                                     <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='SECTION_VAULT'>
		                                                        <SELECTLIST>
		                                                            <EXPRESSION>
	                                                                    <FIELDNAME>VAULTID</FIELDNAME>
	                                                                    <ALIAS>VAULTID</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
	                                                                    <FIELDNAME>MOUNTPOINT</FIELDNAME>
	                                                                    <ALIAS>MOUNTPOINT</ALIAS>
                                                                    </EXPRESSION>
                                                                     <EXPRESSION>
	                                                                    <FIELDNAME>ONMEDIASERVER</FIELDNAME>
	                                                                    <ALIAS>ONMEDIASERVER</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
	                                                                    <FIELDNAME>MEDIASERVERURL</FIELDNAME>
	                                                                    <ALIAS>MEDIASERVERURL</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                           </RELATIONSHIP>
                                                        </TARGETENTITY>
                                                    </SEARCH>", this.tenantName, Language, _UserID, SessionID, SecurityElement.Escape(TargetSectionID));

                
                SearchOut_TargetSectionDetails = null;
                ErrorXML = OMIObj.GetHierarchialData(sbCategory.ToString(), ref SearchOut_TargetSectionDetails);
                if (ErrorXML != null)
                {
                    CommonFunctionsObj.LogError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", CatalogJobID, "Target section read Failed.", ErrorXML, null, ErrorType.Technical);

                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                xmlDoc_TargetSectionDetails.LoadXml(SearchOut_TargetSectionDetails);

                xmlNode_TargetSection = xmlDoc_TargetSectionDetails.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                // If the target section is not found, TargetSectionPath, the vault node and
                // TargetSectionVaultID stay null and are still passed to the copy and move
                // routines below.
                if (xmlNode_TargetSection != null)
                {
                    TargetSectionPath = xmlNode_TargetSection.SelectSingleNode("PATH").InnerText;
                    xmlNodeTargetSectionVault = xmlNode_TargetSection.SelectSingleNode("SECTION_VAULT/VAULT");

                    TargetSectionVaultID = xmlNode_TargetSection.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                }

                // Copy/Move Collections
                xmlNodeListCollections = xmlDocJobDetails.DocumentElement.SelectNodes("JOBDETAILS[ENTITYTYPENAME='COLLECTION' and PARENTSECTIONID=0 and STATUS='New']");
                if (xmlNodeListCollections.Count > 0)
                {
                    // For a move, TargetSectionID is converted to a number. A non-numeric value
                    // raises an exception, which the catch block turns into a harmful error and an
                    // Error job status.
                    if (TypeOfJob == JobType.COPY)
                        ErrorXML = CopyCollections(TargetSectionID, TargetSectionPath, xmlNodeListCollections, false, null, ref xmlDocJobDetails);
                    else
                        ErrorXML = objCollection.MoveCollection(false, null, null, Convert.ToUInt64(TargetSectionID), TargetSectionPath, xmlNodeListCollections);

                    // A failure only sets ErrorsOccurred and records the error; the digital asset
                    // and section steps still run.
                    if (ErrorXML != null)
                    {
                        ErrorsOccurred = true;
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COPYMOVECONTENTFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    }
                }

                // Copy/Move Digital Assets
                xmlNodeListDigitalAssets = xmlDocJobDetails.DocumentElement.SelectNodes("JOBDETAILS[ENTITYTYPENAME='DIGITALASSET' and PARENTSECTIONID=0 and STATUS='New']");
                if (xmlNodeListDigitalAssets.Count > 0)
                {
                    if (TypeOfJob == JobType.COPY)
                        ErrorXML = CopyDigitalAssets(TargetSectionID, TargetSectionPath, xmlNodeTargetSectionVault, xmlNodeListDigitalAssets, false, null, ref xmlDoc_InnerJobXML, ref xmlDocJobDetails);
                    else
                        ErrorXML = objDigitalAsset.Move(TargetSectionID, TargetSectionPath, xmlNodeTargetSectionVault, xmlNodeListDigitalAssets, ref xmlNode_JobXML, ref xmlDocJobDetails);

                    if (ErrorXML != null)
                    {
                        ErrorsOccurred = true;
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COPYMOVECONTENTFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    }
                }

                // Copy/Move Sections
                xmlNodeListCollections = xmlDocJobDetails.DocumentElement.SelectNodes("JOBDETAILS[ENTITYTYPENAME='SECTION' and PARENTSECTIONID=0 and STATUS='New']");
                if (xmlNodeListCollections.Count > 0)
                {
                    if (TypeOfJob == JobType.COPY)
                        ErrorXML = CopySections(TargetSectionID, TargetSectionPath, xmlNodeTargetSectionVault, xmlNodeListCollections, ref xmlDoc_InnerJobXML, ref xmlDocJobDetails);
                    else
                        ErrorXML = MoveSection(Convert.ToUInt64(TargetSectionID), TargetSectionPath, xmlNodeTargetSectionVault, xmlNodeListCollections, ref xmlNode_JobXML, ref xmlDocJobDetails);

                    if (ErrorXML != null)
                    {
                        ErrorsOccurred = true;
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COPYMOVECONTENTFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    }
                }

                // A notification is sent only when the inner job document names a recipient email
                // address. Without it, the job ends after the status update in the finally block.
                xmlNode_MailIdNotifyInformation = xmlDoc_InnerJobXML.DocumentElement.SelectSingleNode("NOTIFICATIONDETAILS/EMAILID");
                if (xmlNode_MailIdNotifyInformation != null)
                {
                    objNotificationHelper = new NotificationHelper(_UserID, _Language, this.tenantName);
                    objEmailChannel = new EmailChannel(PriorityType.NORMAL, false);

                    objNotification = new Services.Engines.NotificationEngine.NotificationEngine(_UserID, _Language, this.tenantName);
                    StringBuilder NotificationBody = new StringBuilder(50);

                    // Read Admin User to retrieve its user ID
                    sbCategory.Remove(0, sbCategory.Length);
                    // The user with login name Admin is looked up, not the caller. Its data
                    // supplies the sender name and the ID given to the notification helper.
                    sbCategory.AppendFormat(@"<SEARCH>
                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                        <TARGETOBJECT>USER</TARGETOBJECT>
                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <TARGETENTITY>
                                                            <FILTERLIST>
                                                                <FILTER>
				                                                     <EXPRESSION>LOGINNAME</EXPRESSION>
				                                                     <OPERATOR>EQUALTO</OPERATOR>
				                                                     <EXPRESSIONVALUE>Admin</EXPRESSIONVALUE>
                                                                     <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
                                                            </FILTERLIST>
                                                        </TARGETENTITY>
                                                    </SEARCH>", this.tenantName, Language, _UserID, SessionID);


                    ReceiverUserName = null;
                    // Despite its name, ReceiverUserName receives the full USERCOLLECTION search
                    // result XML, which is parsed just below.
                    ErrorXML = OMIObj.GetHierarchialData(sbCategory.ToString(), ref ReceiverUserName);
                    if (ErrorXML != null)
                    {
                        // A failed user read is logged and recorded, but it does not set
                        // ErrorsOccurred. The job can still end as Done, just without a
                        // notification.
                        CommonFunctionsObj.LogError("DAMENGINE_SECTION_USERREADFAILED", CatalogJobID, "Email stamping failed. Error Message: User read failed.", null, null, ErrorType.Technical);

                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    }
                    else
                    {
                        // A read-only XPathDocument is enough here because the user XML is only
                        // navigated, never changed.
                        xPathUser = new XPathDocument(new StringReader(ReceiverUserName));
                        objUG = new UGMEngine.UserGroup(_UserID, Language, tenantName);
                        // Create xPathNavigator over which we search for userid.
                        xPathNavUser = xPathUser.CreateNavigator();
                        xPathNavUser = xPathNavUser.SelectSingleNode("USERCOLLECTION/USER");
                        // GetUserName reads the Admin user node and fills the sender name and
                        // _SummaryMailRecepientID by reference. Both are used in the message and
                        // in the helper's Init call.
                        GetUserName(xPathNavUser, ref JobNotificationRequestorUserName, ref _SummaryMailRecepientID);

                        // The status is fixed at this point, so a failure while stamping the
                        // notification below still leaves Success in the message text.
                        if (ErrorsOccurred == true)
                          JobNotificationStatus = "Error";

                        NotificationSubject.AppendFormat(@"<SUBJECT>
                                                        <JOBNAME>{0}</JOBNAME>
                                                        <TYPEOFJOB>{1}</TYPEOFJOB>
                                                        <JOBSTATUS>{2}</JOBSTATUS>
                                                    </SUBJECT>", JobNotificationRequestingUserName, TypeOfJob.ToString(), JobNotificationStatus);
                        
                        // Only the sender name passes through ALCommon.TrimAndReplaceSpecialChars;
                        // the job name and status are inserted as they are.
                        NotificationBody.AppendFormat(@"<MESSAGE>
                                                        <JOBNAME>{0}</JOBNAME>
                                                        <TYPEOFJOB>{1}</TYPEOFJOB>
                                                        <JOBSTATUS>{2}</JOBSTATUS>
                                                        <SENDERNAME>{3}</SENDERNAME>
                                                    </MESSAGE>", JobNotificationRequestingUserName, TypeOfJob.ToString(), JobNotificationStatus, ALCommon.TrimAndReplaceSpecialChars(JobNotificationRequestorUserName));

                        // Init receives the literal 5610 and the recipient ID filled in by
                        // GetUserName. The channel, subject and message are then added before the
                        // notification XML is read out.
                        objNotificationHelper.Init("5610", _SummaryMailRecepientID);

                        // The TO address is the EMAILID text taken from the job's
                        // NOTIFICATIONDETAILS.
                        objEmailChannel.AddRecipient("TO", xmlNode_MailIdNotifyInformation.InnerText, "", "");
                        objNotificationHelper.AddChannel(objEmailChannel);
                        objNotificationHelper.AddSubject(NotificationSubject.ToString());
                        objNotificationHelper.AddMessage(NotificationBody.ToString());
                        objNotificationHelper.GetNotificationXML(ref NotificationText);
                        
                        // StampNotification takes the finished notification XML from
                        // GetNotificationXML.
                        ErrorXML = objNotification.StampNotification(NotificationText);
                        if (!string.IsNullOrEmpty(ErrorXML))
                        {
                            // This is set after the message was built. It only affects the Error
                            // status that the finally block writes to the catalog job.
                            ErrorsOccurred = true;
                            sbLogMessage.Remove(0, sbLogMessage.Length);
                            sbLogMessage.Append("Error occured while stamping job completion notification.");
                            CommonFunctionsObj.LogError("DAMENGINE_SECTION_STAMPINGNOTIFICATIONFAILED", CatalogJobID, sbLogMessage.ToString(), ErrorXML, null, ErrorType.Technical);

                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_STAMPINGNOTIFICATIONFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                        }
                    }
                }
            }
            catch (Exception SourceException)
            {
                // Any exception thrown in the try block ends here. The message goes into the
                // additional-info dictionary so the log entry carries it as a separate field.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", SourceException.Message);

                sbLogMessage.Remove(0, sbLogMessage.Length);
                sbLogMessage.AppendFormat("Exception thrown while Coping/Moving contents. Message : {0}", SourceException.Message);

                ErrorsOccurred = true;
                CommonFunctionsObj.LogError("DAMENGINE_SHARED_EXCEPTION", CatalogJobID, sbLogMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.Harmful);

                // The exception XML is also sent to the tenant's exception trace. The error
                // collection then gets the exception object itself rather than this XML.
                ErrorXML = ALEngineError.PrepareExceptionXML(SourceException);
                Welbeza.Diagnostic.ExceptionTracing.LogError(tenantName, ErrorXML);

                ALEngineErrorObj.AppendError("DAMENGINE_SHARED_EXCEPTION", this.GetType().ToString(), "CopyMoveContents", SourceException, null);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                // C# evaluates the return value before the finally block runs. This method
                // therefore returns the collection as it stands here, and any catalog update error
                // added in finally is not part of that value.
                return ErrorXML;
            }
            finally
            {
                // Update Catalog Job Status
                XmlNode xmlNode_JobStatus = (xmlDoc_JobXML != null && xmlDoc_JobXML.DocumentElement != null) ? xmlDoc_JobXML.DocumentElement.SelectSingleNode("STATUS") : null;
                if (xmlNode_JobStatus != null)
                {
                    // The status is written into the caller's job document, parsed from
                    // CopyJobXML. Done is written only when no step set ErrorsOccurred.
                    if (ErrorsOccurred)
                        xmlNode_JobStatus.InnerText = "Error";
                    else
                        xmlNode_JobStatus.InnerText = "Done";

                    // InnerXml of the whole document is the serialized job element, now carrying
                    // the new STATUS, and it is sent back unchanged otherwise.
                    jobXML = xmlDoc_JobXML.InnerXml;

                    // A failed update is logged and added to the error collection. It reaches the
                    // caller only on the normal path through the final return, not after an early
                    // return or the catch.
                    ErrorXML = objCataloger.UpdateCatalogJob(jobXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        sbLogMessage.Remove(0, sbLogMessage.Length);
                        sbLogMessage.Append("Error occured while updating Catalog Job status.");
                        CommonFunctionsObj.LogError("DAMENGINE_SECTION_CATALOGJOBUPDATIONFAILED", CatalogJobID, sbLogMessage.ToString(), ErrorXML, null, ErrorType.Technical);

                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    }
                }

                // The lock is released here so that the next job can run, whatever happened in the
                // try block.
                Monitor.Exit(Lock);
            }

            // On the normal path this returns every error appended during the run, including any
            // catalog job update error from the finally block.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        #endregion
        #endregion
    }
}
