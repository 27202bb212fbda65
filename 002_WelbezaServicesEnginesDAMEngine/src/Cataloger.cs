/*
 * Manages catalog jobs and related catalog data for the DAM engine. Each request becomes either an
 * OperationQueue of entity operations run through OMInterface or a SearchHelper query, and
 * failures are reported as error-collection XML; most methods return null on success. Create,
 * update, cancel and delete work in the caller's tenant. GetNewCatalogerJobs and GetAllFileFormats
 * instead open a system session, impersonate the Admin user in every tenant in turn, query, sign
 * out, and merge the per-tenant results. Cancellation checks each job's status first and then
 * reuses UpdateCatalogJob, which itself refuses jobs already cancelled. The queue, operation,
 * search and error objects are instance fields, so all calls on one instance share them.
 */
#region Using Directives

using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Configuration.Assemblies;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Specialized;
using Welbeza.Framework;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Microsoft.CSharp;
#endregion
namespace Welbeza.Services.Engines.DAMEngine
{
    #region Class Declarations
    /// <summary>
    /// Implements all the Cataloger related functionalities
    /// </summary>
    public class Cataloger : ALBaseEngine
    {
        /// <summary>
        /// Operation queue rebuilt at the start of each method that writes data; its Xml is the
        /// text OMInterface executes.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        private Operation OperObj = null;
        private OMInterface OMIObj = null;
        /// <summary>
        /// Holds the result of the most recent framework call; each method assigns it and checks it
        /// right away before going on.
        /// </summary>
        private string ErrorXML = null;
        private string OperationXML = null;
        private SearchHelper SearchObj = null;
        /// <summary>
        /// One error collection per instance, created in the constructor; every method appends to
        /// it and returns its ErrorCollectionXML.
        /// </summary>
        private ALEngineError ALEngineErrorObj = null;
        private CommonFunctions CommonFunctionsObj = null;
        #region Constructor
        /// <summary>
        /// UserID, Language and TenantName go to the base engine and come back as this.UserID,
        /// this.Language and this.TenantName, which every search and OMInterface call below uses.
        /// </summary>
        public Cataloger(ulong UserID, string Language , string TenantName)
            : base(UserID , Language, TenantName )
		{
            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Create Catalog Job
        /// </summary>
        /// <param name="CatalogJobXML"></param>
        /// <returns></returns>
        public string CreateCatalogJob(ref string CatalogJobXML)
        {
            try
            {
                // A single CREATEDATA operation carrying the caller's XML unchanged is queued and
                // executed; the input is not parsed here, so shape problems come back from
                // OMInterface as ErrorXML.
                QMQueueObj = new OperationQueue(false);
                //Create the CATALOGJOB entity
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", CatalogJobXML);
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;


                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);  
              
                // Execute returns null when the queue ran cleanly; any non-null value is wrapped
                // as the inner error of the creation-failed code.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null) 
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBCREATIONFAILED", this.GetType().ToString(), "CreateCatalogJob", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                
                return null;
            }
            catch (Exception Ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBCREATIONFAILED", this.GetType().ToString(), "CreateCatalogJob", Ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// This will Update the data from CATALOGJOB entity table
        /// </summary>
        /// <param name="CatalogJobXML">[XML with JobId]</param>
        /// <returns></returns>
        public string UpdateCatalogJob(string CatalogJobXML)
        {
            XmlDocument XmlDocumentObj = null;
            string CatalogTicketId = null;
            string ResultXml = null;
            try
            {
                QMQueueObj = new OperationQueue(false);
                XmlDocumentObj = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // input.
                XmlDocumentObj.XmlResolver = null;
                XmlDocumentObj.LoadXml(CatalogJobXML);
                // If CATALOGJOB/CATALOGJOBID is missing, SelectSingleNode returns null, InnerText
                // throws, and the catch reports an update failure.
                CatalogTicketId = XmlDocumentObj.SelectSingleNode("CATALOGJOB/CATALOGJOBID").InnerText;
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "CATALOGJOBID";
                SearchObj.SortOrder = "ASC";
                // The lookup asks for at most one row that matches this job ID and the Cancelled
                // status; finding one means the job must not be updated.
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("CATALOGJOB", "ENTITY");
                SearchObj.AddFilter("CATALOGJOBID", "EQUALTO", CatalogTicketId, false, "CATALOGJOB");
                SearchObj.AddFilter("STATUS", "EQUALTO", "Cancelled", false, "CATALOGJOB");

                SearchObj.AddFields("ENTITY", null, "CATALOGJOB");

                ResultXml = null;
                ErrorXML = SearchObj.DoSearch(ref ResultXml);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBREADFAILED", this.GetType().ToString(), "UpdateCatalogJob", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // The input document object is reused to hold the search result; any CATALOGJOB
                // child means the job is already cancelled.
                XmlDocumentObj.LoadXml(ResultXml);
                if (XmlDocumentObj.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB") != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBISMARKEDASCANCELED", this.GetType().ToString(), "UpdateCatalogJob", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }  
                // Only a job that is not cancelled reaches this point, and the caller's XML is
                // sent unchanged as UPDATEDATA.
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", CatalogJobXML);
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);  
                
               
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null) 
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), "UpdateCatalogJob", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                
                return null;
            }
            catch (Exception Ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), "UpdateCatalogJob", Ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }


        /// <summary>
        /// Gets the New Jobs
        /// </summary>
        /// <param name="CatalogJobXML">[out Parameter]</param>
        public string GetNewCatalogerJobs(string CatalogerMachineIP, bool IsPrimaryCataloger, out  string CatalogJobXML)
        {
            
            XmlDocument XmlDocumentObj = null;
            XmlDocument XmlDocWithRootNodeObj = null;
            XmlNode XmlNodeCatalogJobCollection = null;
            StringBuilder sb = null;
            XslCompiledTransform XslCompiledTransformObj = null;
            System.IO.StringReader TextReaderObj = null;
            System.Xml.XPath.XPathDocument XPathDocumentObj = null;
            System.Xml.XPath.XPathNavigator XpathNavigatorObj = null;
            MemoryStream StreamObj = null;
            StreamReader sr = null;
            XmlNodeList TempXmlNodeList = null;
            InfrastructureEngineClass ALInfrastructureObj = null;
            InfrastructureEngineClass ALInfrastructureObj1 = null;
            string EncMeKey= null;
            string EncEsKey = null;
            string SessionID=null;
            // This local UserID hides this.UserID. ImpersonateUser fills it by ref, and SignOut
            // and the first InfrastructureEngineClass argument use it. this.UserID is set
            // separately from the USER/USERID value in the returned user data.
            ulong UserID = 0;
            string UserDataForImpersonateUser = null;
            StringCollection TenantCollection = null;
            string UserEmailID = null;
            string UserName = null;
            // The caller's tenant and user are captured before the loop starts switching them.
            string CallerTenantName = this.TenantName;
            ulong CallerUserID = this.UserID;
            try
            {
                XmlDocumentObj = new XmlDocument();
                XmlDocWithRootNodeObj = new XmlDocument();
                TenantCollection = new StringCollection();
                CatalogJobXML = null;
                // Infrastructure object built with zero IDs and no language or tenant; it is used
                // only to open the system session and to impersonate in each tenant.
                ALInfrastructureObj = new InfrastructureEngineClass(0, 0, null, null);
                // Two fixed strings are encrypted and passed to SystemConnect, which fills
                // SessionID for the impersonation calls that follow.
                EncMeKey = Welbeza.ALCommon.Encrypt("SYSTEM_CONNECT_KEY_1_PLACEHOLDER");
                EncEsKey = Welbeza.ALCommon.Encrypt("SYSTEM_CONNECT_KEY_2_PLACEHOLDER");
                ErrorXML = ALInfrastructureObj.SystemConnect(EncMeKey, EncEsKey, ref SessionID);
                // Detached element that collects jobs from every tenant. It is never added to its
                // document, but InnerXml, SelectSingleNode and OuterXml still work on it.
                XmlNodeCatalogJobCollection = XmlDocWithRootNodeObj.CreateElement("CATALOGJOBCOLLECTION");
                TenantCollection = CommonFunctions.GetAllTenants();
                for (int tenantcount = 0; tenantcount < TenantCollection.Count; tenantcount++)
                {
                    UserEmailID = null;
                    UserName = null;
                    // The loop rewrites this.TenantName and, further down, this.UserID; the
                    // caller's values are put back when the method ends.
                    this.TenantName = TenantCollection[tenantcount];
                    // Admin is impersonated in each tenant so the search runs in that tenant's
                    // context. A failure or empty user data in any tenant aborts the whole method
                    // and discards the jobs already gathered.
                    ErrorXML = ALInfrastructureObj.ImpersonateUser("Admin", this.TenantName, SessionID, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", CommonFunctions.GetCallerIdentity(), ref UserID, ref UserDataForImpersonateUser);
                    if ((ErrorXML== null) && (UserDataForImpersonateUser != null))
                    {
                       XPathDocumentObj = new XPathDocument(new StringReader(UserDataForImpersonateUser));
                        XpathNavigatorObj = XPathDocumentObj.CreateNavigator();
                        // The Admin's ID, email and formatted name become the Sender values
                        // stamped on every job from this tenant.
                        this.UserID = Convert.ToUInt64(XpathNavigatorObj.SelectSingleNode("USER/USERID").Value);
                        UserEmailID = XpathNavigatorObj.SelectSingleNode("USER/EMAILID").Value;
                        UserName = ALCommon.FormatUserName(XpathNavigatorObj.OuterXml, this.TenantName, this.Language); 

                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBREADFAILED", this.GetType().ToString(), "GetNewCatalogerJobs", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                    // Search for this tenant's jobs sorted by ID, with filters on the Released and
                    // In-Progress statuses and on this cataloger's IP. A primary cataloger also
                    // adds a CATALOGERMACHINEIP filter with an empty value.
                    SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "CATALOGJOBID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.Init("CATALOGJOB", "ENTITY");
                    SearchObj.AddFilter("STATUS", "EQUALTO", "Released", false, "CATALOGJOB");
                    SearchObj.AddFilter("STATUS", "EQUALTO", "In-Progress", false, "CATALOGJOB");
                    SearchObj.AddFilter("CATALOGERMACHINEIP", "EQUALTO", CatalogerMachineIP, false, "CATALOGJOB");
                    if (IsPrimaryCataloger)
                        SearchObj.AddFilter("CATALOGERMACHINEIP", "EQUALTO", "", false, "CATALOGJOB");
                    SearchObj.AddFields("ENTITY", null, "CATALOGJOB");
                    // The creator's login name and user ID are brought in through the
                    // CATALOGJOB_CREATOR relation alongside the job's own fields.
                    SearchObj.AddFields("LOGINNAME", "CATALOGJOB.CATALOGJOB_CREATOR");
                    SearchObj.AddFields("USERID", "CATALOGJOB.CATALOGJOB_CREATOR");
                    CatalogJobXML = null;
                    ErrorXML = SearchObj.DoSearch(ref CatalogJobXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBREADFAILED", this.GetType().ToString(), "GetNewCatalogerJobs", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }

                    XmlDocumentObj.LoadXml(CatalogJobXML);
                    // COPY and MOVE jobs are removed from the tenant's result before merging, so
                    // only other job types reach the caller.
                    TempXmlNodeList = XmlDocumentObj.SelectNodes("CATALOGJOBCOLLECTION/CATALOGJOB[TYPEOFJOB='COPY' or TYPEOFJOB='MOVE']");
                    foreach (XmlNode TempXmlNode in TempXmlNodeList)
                    {
                        TempXmlNode.ParentNode.RemoveChild(TempXmlNode);
                    }

                    // Each remaining job is tagged with its tenant and the impersonated Admin's
                    // name, email and ID, so merged jobs from different tenants can be told apart.
                    TempXmlNodeList = XmlDocumentObj.SelectNodes("CATALOGJOBCOLLECTION/CATALOGJOB");
                    foreach (XmlNode TempXmlNode in TempXmlNodeList)
                    {
                        ((XmlElement)(TempXmlNode)).SetAttribute("TenantName", this.TenantName);
                        //Add sender nodes
                        ((XmlElement)(TempXmlNode)).SetAttribute("SenderName", UserName);
                        ((XmlElement)(TempXmlNode)).SetAttribute("SenderEmail", UserEmailID);
                        ((XmlElement)(TempXmlNode)).SetAttribute("SenderID", this.UserID.ToString()); 
                    }

                    // Jobs are appended by joining InnerXml strings. For example, tenant A with 2
                    // jobs, B with 0 and C with 1 give 3 CATALOGJOB children in tenant order
                    // before sorting, and a tenant with no jobs adds nothing.
                    if(TempXmlNodeList.Count >0)
                        XmlNodeCatalogJobCollection.InnerXml = XmlNodeCatalogJobCollection.InnerXml + XmlDocumentObj.DocumentElement.InnerXml;
                    // Each tenant's impersonated session is signed out before the next tenant; a
                    // sign-out failure aborts the method with its own error code.
                    ALInfrastructureObj1 = new InfrastructureEngineClass(UserID, this.UserID, this.Language, this.TenantName);
                    ErrorXML = ALInfrastructureObj1.SignOut(UserID);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_SIGNOUTFAILED", this.GetType().ToString(), "GetNewCatalogerJobs", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                // With at least one job, the merged collection goes through
                // SortCatalogJobList.xslt from the installation directory and the output becomes
                // CatalogJobXML. Otherwise the empty CATALOGJOBCOLLECTION element is returned as
                // it is.
                if (XmlNodeCatalogJobCollection.SelectSingleNode("CATALOGJOB") != null)
                {
                    sb = new StringBuilder();
                    StreamObj = new MemoryStream();
                    TextReaderObj = new StringReader(XmlNodeCatalogJobCollection.OuterXml);
                    XPathDocumentObj = new XPathDocument(TextReaderObj);
                    sb.AppendFormat(@"{0}\XSLT\DAM\SortCatalogJobList.xslt", Welbeza.ALCommon.GetInstallationDir());                    
                    XslCompiledTransformObj = Welbeza.ALCommon.GetXslCompiledTransformObject(sb.ToString());
                    XpathNavigatorObj = XPathDocumentObj.CreateNavigator();
                    XslCompiledTransformObj.Transform(XpathNavigatorObj, null, StreamObj);
                    // The transform left the stream positioned at its end; without rewinding,
                    // ReadToEnd would return an empty string.
                    StreamObj.Position = 0;
                    sr = new StreamReader(StreamObj);
                    CatalogJobXML = sr.ReadToEnd();
                }
                else
                {
                    CatalogJobXML = XmlNodeCatalogJobCollection.OuterXml;
                }
                return null;
            }
            catch (Exception Ex)
            {
                // On any exception the out value is cleared so a partial merge is not returned.
                CatalogJobXML = null;
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBCREATIONFAILED", this.GetType().ToString(), "GetNewCatalogerJobs", Ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            finally
            {
                this.TenantName = CallerTenantName;
                this.UserID = CallerUserID;
            }
        }



        /// <summary>
        /// Gets the FileFormat
        /// </summary>
        /// <param name="FileFormatXML"></param>
        /// <returns></returns>
        public string GetAllFileFormats(out string FileFormatXML)
        {
            XmlDocument XmlDocumentObj = null;
            XmlDocument XmlDocWithRootNodeObj = null;
            XmlNode XmlNodeFileFormatCollection=null;
            XmlNode XmlNodeTempXmlNode = null;
            InfrastructureEngineClass ALInfrastructureObj = null;
            InfrastructureEngineClass ALInfrastructureObj1 = null;
            string EncMeKey = null;
            string EncEsKey = null;
            string SessionID = null;
            XmlDocument XmlDocTempUserData = null;
            // This local UserID holds the impersonation session's ID for sign-out, separate from
            // this.UserID, which is set from the user data.
            ulong UserID = 0;
            string UserDataForImpersonateUser = null;
            StringCollection TenantCollection = null;
            string CallerTenantName = this.TenantName;
            ulong CallerUserID = this.UserID;
            try
            {
                FileFormatXML = null;
                XmlDocumentObj = new XmlDocument();
                XmlDocWithRootNodeObj = new XmlDocument();
                XmlDocTempUserData = new XmlDocument();
                TenantCollection = new StringCollection();
                ALInfrastructureObj = new InfrastructureEngineClass(0, 0, null, null);
                EncMeKey = Welbeza.ALCommon.Encrypt("SYSTEM_CONNECT_KEY_1_PLACEHOLDER");
                EncEsKey = Welbeza.ALCommon.Encrypt("SYSTEM_CONNECT_KEY_2_PLACEHOLDER");
                ErrorXML = ALInfrastructureObj.SystemConnect(EncMeKey, EncEsKey, ref SessionID);
                // Root element of the result: each tenant adds one Tenant element, named by a
                // TenantName attribute, that holds its FILEFORMAT rows.
                XmlNodeFileFormatCollection = XmlDocWithRootNodeObj.CreateElement("TENANTCOLLECTION");
                TenantCollection = CommonFunctions.GetAllTenants();
                for (int tenantcount = 0; tenantcount < TenantCollection.Count; tenantcount++)
                {
                    // Switching this.TenantName and this.UserID makes SearchHelper and sign-out
                    // run in the current tenant; the finally block restores the caller's values.
                    this.TenantName = TenantCollection[tenantcount];
                    ErrorXML = ALInfrastructureObj.ImpersonateUser("Admin", this.TenantName, SessionID, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", CommonFunctions.GetCallerIdentity(), ref UserID, ref UserDataForImpersonateUser);
                    if ((ErrorXML == null) && (UserDataForImpersonateUser != null))
                    {
                        XmlDocTempUserData.LoadXml(UserDataForImpersonateUser);
                        this.UserID = Convert.ToUInt64(XmlDocTempUserData.SelectSingleNode("USER/USERID").InnerText);
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_FILEFORMATREADFAILED", this.GetType().ToString(), "GetAllFileFormats", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                    SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "FILEFORMATID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.Init("FILEFORMAT", "ENTITY");
                    // The filter keeps every file format row whose ID is not 0.
                    SearchObj.AddFilter("FILEFORMATID", "NOTEQUALTO", "0", false, "FILEFORMAT");
                    SearchObj.AddFields("ENTITY", null, "FILEFORMAT");
                    FileFormatXML = null;
                    ErrorXML = SearchObj.DoSearch(ref FileFormatXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_FILEFORMATREADFAILED", this.GetType().ToString(), "GetAllFileFormats", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                    XmlDocumentObj.LoadXml(FileFormatXML);
                    // For tenants A and B the output is TENANTCOLLECTION with Tenant TenantName=A
                    // and Tenant TenantName=B, each holding the children of that tenant's search
                    // result. A tenant with no formats still gets an empty Tenant element.
                    XmlNodeTempXmlNode = XmlDocWithRootNodeObj.CreateElement("Tenant");
                    ((XmlElement)(XmlNodeTempXmlNode)).SetAttribute("TenantName", this.TenantName);
                    XmlNodeTempXmlNode.InnerXml = XmlDocumentObj.DocumentElement.InnerXml;
                    XmlNodeFileFormatCollection.AppendChild(XmlNodeTempXmlNode);
                    ALInfrastructureObj1 = new InfrastructureEngineClass(UserID, this.UserID, this.Language, this.TenantName);
                    ErrorXML = ALInfrastructureObj1.SignOut(UserID);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_SIGNOUTFAILED", this.GetType().ToString(), "GetAllFileFormats", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                // With no tenants the result is an empty TENANTCOLLECTION element, not null.
                FileFormatXML = XmlNodeFileFormatCollection.OuterXml;
                return null;
            }
            catch (Exception Ex)
            {
                FileFormatXML = null;
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_FILEFORMATREADFAILED", this.GetType().ToString(), "GetAllFileFormats", Ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            finally
            {
                this.TenantName = CallerTenantName;
                this.UserID = CallerUserID;
            }
         
        }

        /// <summary>
        /// Cancel Catalog Jobs
        /// </summary>
        /// <param name="CatalogJobIDListXML"></param>
        /// <returns></returns>
        public string CancelCatalogJobs(string CatalogJobIDListXML)
        {
            XmlDocument XmlDocumentObj = null;
            XmlNodeList CatalogJobIDNodeList = null;
            StringBuilder UpdateCatalogJobXml = null;
            string ResultXml = null;
            XmlDocument TempXmlDoc = null;
            try
            {
                QMQueueObj = new OperationQueue(false);
                XmlDocumentObj = new XmlDocument();
                XmlDocumentObj.XmlResolver = null;
                UpdateCatalogJobXml = new StringBuilder();
                TempXmlDoc = new XmlDocument();
                // Input is a CATALOGJOBCOLLECTION whose CATALOGJOB children each carry a
                // CATALOGJOBID; with no such nodes the loop does nothing.
                XmlDocumentObj.LoadXml(CatalogJobIDListXML);
                CatalogJobIDNodeList = XmlDocumentObj.SelectNodes("CATALOGJOBCOLLECTION/CATALOGJOB/CATALOGJOBID");
                foreach (XmlNode tempXmlNode in CatalogJobIDNodeList)
                {
                    // The builder is cleared so each job's update XML starts empty.
                    UpdateCatalogJobXml.Remove(0, UpdateCatalogJobXml.Length);
                    SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "CATALOGJOBID";
                    SearchObj.SortOrder = "ASC";
                    // At most one row is fetched, and it must have this job ID and the Released
                    // status; only such a job may be cancelled.
                    SearchObj.MaxResultSize = 1;
                    SearchObj.Init("CATALOGJOB", "ENTITY");
                    SearchObj.AddFilter("CATALOGJOBID", "EQUALTO", tempXmlNode.InnerText, false, "CATALOGJOB");
                    SearchObj.AddFilter("STATUS", "EQUALTO", "Released", false, "CATALOGJOB");
                    SearchObj.AddFields("ENTITY", null, "CATALOGJOB");
                    ResultXml = null;
                    ErrorXML = SearchObj.DoSearch(ref ResultXml);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBREADFAILED", this.GetType().ToString(), "CancelCatalogJobs", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                    TempXmlDoc.LoadXml(ResultXml);
                    if(TempXmlDoc.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB") != null)
                    {
                        // For job 42 this builds CATALOGJOB containing CATALOGJOBID 42 and STATUS
                        // Cancelled. Escape turns characters such as & or < in the ID into
                        // entities so the hand-built XML stays well formed.
                        UpdateCatalogJobXml.Append("<CATALOGJOB>");
                        UpdateCatalogJobXml.AppendFormat("<CATALOGJOBID>{0}</CATALOGJOBID>", System.Security.SecurityElement.Escape(tempXmlNode.InnerText));
                        UpdateCatalogJobXml.Append("<STATUS>Cancelled</STATUS>");
                        UpdateCatalogJobXml.Append("</CATALOGJOB>");
                        // UpdateCatalogJob checks again for a Cancelled status and then writes
                        // through UPDATEDATA. Its errors go into the same error object, this
                        // method adds its own entry on top, and the loop goes on to the next ID.
                        ErrorXML = UpdateCatalogJob(UpdateCatalogJobXml.ToString());
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), "CancelCatalogJobs", null, ErrorXML);
                        }
                    }
                    else
                    {
                        // A job that is not Released is left unchanged. Extra information naming
                        // its ID is formed before the error is appended, and the remaining IDs are
                        // still processed.
                        CommonFunctionsObj.FormExtraInformationNode(tempXmlNode.InnerText, "", "Only released jobs can be marked as canceled.");
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBPROCESSINGHASALREADYSTARTED", this.GetType().ToString(), "CancelCatalogJobs", null, null);
                    }
                    


                }
                // The collection is returned whether or not any job failed, so one bad ID never
                // stops the others.
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception Ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), "UpdateCatalogJob", Ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Delete Catalog Jobs
        /// </summary>
        /// <param name="CatalogJobIDListXML"></param>
        /// <returns></returns>
        public string DeleteCatalogJobs(string CatalogJobIDListXML)
        {

            XmlDocument XmlDocumentObj = null;
            XmlNodeList CatalogJobIDNodeList = null;
            StringBuilder tempSB = null;
            string deleteJobIDs = null;
            StringBuilder updateInputXMLsb=null;
            try
            {
                QMQueueObj = new OperationQueue(false);
                XmlDocumentObj = new XmlDocument();
                XmlDocumentObj.XmlResolver = null;
                tempSB = new StringBuilder(50);
                updateInputXMLsb = new StringBuilder(100);
                XmlDocumentObj.LoadXml(CatalogJobIDListXML);
                CatalogJobIDNodeList = XmlDocumentObj.SelectNodes("CATALOGJOBCOLLECTION/CATALOGJOB/CATALOGJOBID");
                // Each ID gets its own DELETE operation in the queue, and its escaped value is
                // added to a comma-separated list for the batch update.
                foreach (XmlNode tempXmlNode in CatalogJobIDNodeList)
                {
                    OperObj = new Operation("ENTITY", "DELETE");
                    OperObj.AddParameter("ENTITYID", tempXmlNode.InnerText);
                    OperObj.AddParameter("ENTITYTYPENAME", "CATALOGJOB");
                    QMQueueObj.AddOperation(OperObj);
                    // deleteJobIDs is null on the first pass, so the first ID is written without a
                    // prefix; after that it is a comma. For example, IDs 5, 7 and 9 give 5,7,9.
                    tempSB.AppendFormat("{0}{1}",deleteJobIDs, System.Security.SecurityElement.Escape(tempXmlNode.InnerText));
                    if (deleteJobIDs == null)
                        deleteJobIDs = ",";
                }
                // After the deletes, one BATCHUPDATE with AuthorizationRequired FALSE sets
                // MARKASDELETED to 1 through an IN filter on CATALOGJOBID. For the example above
                // the filter value is (5,7,9), and an empty input gives ().
                updateInputXMLsb.Append("<ENTITYCOLLECTION><JOBDETAILS AuthorizationRequired=\"FALSE\">");
                updateInputXMLsb.AppendFormat(@"
	                                    <FILTERLIST>
		                                    <FILTER>
			                                    <EXPRESSION>CATALOGJOBID</EXPRESSION>
			                                    <OPERATOR>IN</OPERATOR>
			                                    <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                    <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
		                                    </FILTER>
	                                    </FILTERLIST>", tempSB);
                updateInputXMLsb.Append("<MARKASDELETED>1</MARKASDELETED></JOBDETAILS></ENTITYCOLLECTION>");
                OperObj = new Operation("ENTITY", "BATCHUPDATE");
                OperObj.AddParameter("INPUTXML", updateInputXMLsb.ToString());
                QMQueueObj.AddOperation(OperObj);
                // All the DELETE operations and the batch update go to OMInterface in a single
                // Execute call.
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);  
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBDELETEFAILED", this.GetType().ToString(), "DeleteCatalogJobs", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // The error collection is returned on success as well as after a failure.
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception Ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBDELETEFAILED", this.GetType().ToString(), "DeleteCatalogJobs", Ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Gets XMPFacetConfigXML file content of all tenants
        /// </summary>
        /// <param name="XMPFacetConfigXML"></param>
        /// <returns></returns>
        public string GetTenantwiseXMPFacetConfigXML(out string XMPFacetConfigXML)
        {
            StringBuilder TenantDreiverPath = null;
            XmlDocument XmlDocumentObj = null;
            XmlDocument XmlDocumentTotalObj = null;
            XmlNode XmlNodeTenantCollection =null;
            XmlNode XmlNodeTempTenant = null;
            StringCollection TenantCollection =null;
            string ReturnErrorXML = null;
            try
            {
                XmlDocumentObj = new XmlDocument();
                XmlDocumentObj.XmlResolver = null;
                TenantDreiverPath = new StringBuilder(20);
                XmlDocumentTotalObj = new XmlDocument();
                TenantCollection = new StringCollection();
                TenantCollection = CommonFunctions.GetAllTenants();
                if(TenantCollection.Count>0)
                    XmlNodeTenantCollection = XmlDocumentTotalObj.CreateElement("TENANTCOLLECTION");
                for (int tenantcount = 0; tenantcount < TenantCollection.Count; tenantcount++)
                {
                    TenantDreiverPath.Remove(0,TenantDreiverPath.Length);
                    // The path is the tenant's configuration folder plus MetadataFacetMapping.xml;
                    // tenants without that file are skipped without an error.
                    TenantDreiverPath.AppendFormat(@"{0}\MetadataFacetMapping.xml", ALCommon.GetTenantConfigurationPath(TenantCollection[tenantcount]));
                    if (File.Exists(TenantDreiverPath.ToString()))
                    {
                        XmlDocumentObj.Load(TenantDreiverPath.ToString());
                        // An element named after the upper-cased tenant wraps a copy of the file's
                        // root element. A tenant name that is not a valid XML name makes
                        // CreateElement throw, and the catch returns the read-failed error.
                        XmlNodeTempTenant = XmlDocumentTotalObj.CreateElement(TenantCollection[tenantcount].ToUpper());
                        XmlNodeTempTenant.InnerXml = XmlDocumentObj.DocumentElement.OuterXml;
                        XmlNodeTenantCollection.AppendChild(XmlNodeTempTenant);
                    }
                }
                // No tenants gives null, while tenants that all lack the file give an empty
                // TENANTCOLLECTION.
                if (TenantCollection.Count > 0)
                    XMPFacetConfigXML = XmlNodeTenantCollection.OuterXml;
                else
                    XMPFacetConfigXML = null;
                return null;
            }
            catch(Exception Ex)
            {
                XMPFacetConfigXML = null;
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_XMP_FACET_MAPPING_READ_FAILED", this.GetType().ToString(), "GetTenantwiseXMPFacetConfigXML", Ex, null);
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }

        /// <summary>
        /// Deletes JobDetails
        /// </summary>
        /// <param name="JobDetailsID">[Encrypted string]</param>
        /// <returns></returns>
        public string DeleteJobDetails(string JobDetailsID)
        {
            try
            {
                QMQueueObj = new OperationQueue(false);
                //Delete the entity
                OperObj = new Operation("ENTITY", "DELETE");
                // The ID goes unchanged to a DELETE operation for the JOBDETAILS entity type.
                OperObj.AddParameter("ENTITYID", JobDetailsID);
                OperObj.AddParameter("ENTITYTYPENAME", "JOBDETAILS");
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);  
                
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_JOBDETAILSDELETEFAILED", this.GetType().ToString(), "DeleteJobDetails", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception Ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBDELETEFAILED", this.GetType().ToString(), "DeleteJobDetails", Ex, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            // Null is reached only when Execute reported no error.
            return null;
        }
        #endregion
    }
    #endregion
}
