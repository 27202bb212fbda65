/*
 * Creates, updates, deletes and switches the content revisions of a digital asset. It reads
 * related records through SearchHelper or a hand-written search request, builds XML operations
 * into OperationQueue objects and runs them through OMInterface.Execute. Each public operation
 * first resolves the asset's section and requires its owner and security policy to grant
 * DW_MODIFY_PERMISSION via Section.IsAccessAllowed. All methods share the error collection, the
 * current queue, the last operation and the last ErrorXML through instance fields, so errors
 * appended in one call stay in the collection for later calls on the same object. Failures are
 * returned as error-collection XML rather than thrown.
 */
using System;
using System.Xml;
using System.Text;
using Welbeza.Framework;
//using Welbeza.ALCommonExtension;
//using Welbeza.Services.DirectoryEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Engine bound to one user, language and tenant through ALBaseEngine. Those values are passed
    /// to every helper it creates, so an instance only serves that user and tenant.
    /// </summary>
    public class ContentRevision:ALBaseEngine
    {
        /// <summary>
        /// Queue used by UpdateContentRevision, DeleteContentRevision and
        /// SetAsCurrentContentRevision. Each of them assigns a fresh queue at its start, so nothing
        /// queued in one call carries into the next. CreateContentRevision uses two local queues
        /// instead and never touches this field.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        /// <summary>
        /// Scratch slot for the operation being built. Each Operation assigned here is added to a
        /// queue straight after its parameters are set, so only the queue holds earlier ones. The
        /// vault used-space update in creation is kept in a separate local instead.
        /// </summary>
        private Operation OperObj= null;                        
        /// <summary>
        /// Executor for queue XML and, in SetAsCurrentContentRevision, for the hierarchical section
        /// search. It is created anew before use in each method that needs it.
        /// </summary>
        private OMInterface OMIObj = null;
        /// <summary>
        /// Result of the latest search, execute or helper call. Most checks treat null as success;
        /// the deleted-asset check and the media-processor request test it with IsNullOrEmpty
        /// instead. Any failure text is passed into AppendError as the inner error of a new entry.
        /// </summary>
        private String ErrorXML = null;
        /// <summary>
        /// Replaced with a new SearchHelper before every lookup, so no lookup inherits another's
        /// target object, filters, selected fields, sort column or result limit.
        /// </summary>
        private SearchHelper SearchObj = null;
        /// <summary>
        /// Error collection shared by every method of this instance. AppendError adds entries and
        /// ErrorCollectionXML serialises the whole collection. An engine object that serves several
        /// calls therefore returns earlier errors along with the new ones, and non-fatal entries
        /// from a loop are returned together with the final result.
        /// </summary>
        private ALEngineError ALEngineErrorObj = null;
        /// <summary>
        /// Used only for IsAccessAllowed, which checks the section owner's ID against the section's
        /// POLICYDETAILS for DW_MODIFY_PERMISSION.
        /// </summary>
        private Section SectionObj = null;
        /// <summary>
        /// True only when the tenant setting ENABLEASSETEXPIRY equals "true", ignoring case. When
        /// it is set, update, delete and set-as-current refuse an asset whose ASSETEXPIRED text is
        /// exactly "1".
        /// </summary>
        private bool IsAssetExpiryEnabled = false;
        /// <summary>
        /// Raw setting text filled by GetTenantSetting in the constructor. If it stays null,
        /// String.Compare treats it as unequal to "true", so expiry checks stay off.
        /// </summary>
        private string str_IsAssetExpiryEnabled = null;
        /// <summary>
        /// Shared helper used for the tenant setting and the deleted-asset check in
        /// UpdateContentRevision and DeleteContentRevision. SetAsCurrentContentRevision declares a
        /// local of the same name, which hides this field inside that method.
        /// </summary>
        private CommonFunctions CommonFunctionsObj = null;

        /// <summary>
        /// Builds the error collection and helpers once per engine and reads the asset-expiry
        /// setting here. A change to that tenant setting therefore only affects engines constructed
        /// afterwards.
        /// </summary>
        public ContentRevision(UInt64 UserID, String Language, String TenantName)
            : base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            SectionObj = new Section(UserID, Language, TenantName);
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            // The case-insensitive comparison returns 0 for "true", "TRUE" or "True". Any other
            // value, including an empty or missing setting, leaves IsAssetExpiryEnabled false.
            CommonFunctionsObj.GetTenantSetting(TenantName, "ENABLEASSETEXPIRY", ref str_IsAssetExpiryEnabled);
            if (String.Compare(str_IsAssetExpiryEnabled, "true", true) == 0)
                IsAssetExpiryEnabled = true;

        }

        /// <summary>
        /// Creates a content revision and executes the transactional queue, then the
        /// non-transactional queue filled by the inner call. On success, the
        /// result is the error collection, which can still hold non-fatal errors such as a skipped
        /// rendition for lack of disk space.
        /// </summary>
        public String CreateContentRevision(ref String ContentRevisionXML)
        {
            String FinalXML = null;
            String ErrorStr = null;
            OperationQueue QMQueueObjWithTransaction = null;
            OperationQueue QMQueueObjectWithOutTransaction = null;
          
            try
            {
                // The transactional queue receives the association removals, the asset update, the
                // original rendition with its vault space update, and the revision itself. The
                // non-transactional queue receives every other rendition. The inner method only
                // fills the queues; execution happens here.
                QMQueueObjWithTransaction = new OperationQueue(true);
                QMQueueObjectWithOutTransaction = new OperationQueue(false);
                // ContentRevisionXML is passed on by reference and overwritten by the inner call,
                // so the caller gets back the revision XML with its generated IDs and relation
                // elements. Any non-null string from the inner call, whatever it lists, makes this
                // method return that string before either queue is executed.
                ErrorXML = CreateContentRevision(ref ContentRevisionXML, ref QMQueueObjWithTransaction, ref QMQueueObjectWithOutTransaction);

                if (ErrorXML == null)
                {
                    // The transactional batch runs first. If it fails, the method returns before
                    // the second batch, so renditions in the non-transactional queue are not
                    // created without their revision.
                    FinalXML = QMQueueObjWithTransaction.Xml;

                    OMIObj = new OMInterface(UserID, Language, TenantName);

                    ErrorXML = OMIObj.Execute(ref FinalXML);

                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }

                    // Runs only after the first batch succeeded. A failure here is reported, but
                    // the revision, the asset update and the original rendition from the first
                    // batch have already been executed by then.
                    FinalXML = QMQueueObjectWithOutTransaction.Xml;
                    ErrorXML = OMIObj.Execute(ref FinalXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }
                }
                else 
                {
                    return ErrorXML;
                }
            }
            catch (Exception e)
            {
                // Exceptions here come from queue serialisation or execution. The prepared
                // exception XML is written to the tenant's error log, and the caller receives the
                // collection with the new CONTENTREVISIONCREATIONFAILED entry instead.
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", e, null);
                ErrorStr = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, ErrorStr);
                ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorStr;
            }
            // Returned on success as well, so it carries whatever the shared collection holds at
            // this point, including entries from earlier calls on this instance.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        //Lets callers reuse the content revision creation
        //by passing two OperationQueues by reference
        internal String CreateContentRevision(ref String ContentRevisionXML, ref OperationQueue QMQueueObjWithTransaction, ref OperationQueue QMQueueObjWithOutTransaction)
        {
            // Validates access and fills the two queues for a new revision without executing
            // anything. Transactional queue order: remove the current-revision link, remove the
            // existing current-rendition links, update the asset's version counter if one is
            // taken, add the original rendition and its vault space update, and create the
            // revision last. Non-original renditions and their space updates go to the other
            // queue. On return the ref XML holds the enriched revision snapshot.
            System.Xml.XmlDocument ContentRevisionXMLDoc = null;
            System.Xml.XmlNode ContentRevisionNode = null;
            System.Xml.XmlNode DigitalAssetNode = null;
            System.Xml.XmlNode ContentRevisionIDNode = null;
            String ErrorStr = null;
            System.Xml.XmlNode Node = null;
            ulong ContentRevisionID = 0;
            ulong AssetRenditionID = 0;
            System.Xml.XmlNode TempNode;
            System.Xml.XmlNodeList ContnetRevisionRenditions;
            String DigitalAssetID = null;
            String SectionXML = null;
            System.Xml.XmlDocument SectionxmlDoc = null;
            System.Xml.XmlNode SectionNode = null;
            String SectionID = null;
            System.Xml.XmlNode PolicyDetails = null;
            String CurrentContentRevisionID = null;
            System.Xml.XmlDocument DadXmlDoc = null;
            System.Xml.XmlNode CurrentContentRevisionNode = null;
            String ViToAMXML = null;
            String DigitalAssetCurrentThumbnailRenditionId = null;
            String DigitalAssetCurrentOriginalRenditionId = null;
            String DigitalAssetCurrentPreviewRenditionId = null;
            String DigitalAssetAndRenditionsXML = null;
            System.Xml.XmlDocument DigitalAssetAndRenditionsDoc = null;
            System.Xml.XmlNode DigitalAssetCurrentThumbnailRenditionNode = null;
            System.Xml.XmlNode DigitalAssetCurrentOriginalRenditionNode = null;
            System.Xml.XmlNode DigitalAssetCurrentPreviewRenditionNode = null;
            System.Xml.XmlNode ContentRevisionRenditionNode = null;
            String FileSize = null;
            System.Xml.XmlNode WatermarkNode = null;
            System.Xml.XmlNode NameNode = null;
            System.Text.StringBuilder NewNameBuilder = null;
            String FileFormat = null;
            String ContentRevisionRenditionName = null;
            String ContentRevisionRenditionRenditionType = null;
            String RenditionMountPointPath = null;
            String RenditionFilePath = null;
            bool DiskSpaceAvaialbleCheck = true;
            string ErrorMessage = null;
            Operation VaultTotalUsedSpaceUpdateOperation = null;
            bool IsFileOnMediaServer = false;
            UInt64 OutSizeinBytes = 0;
            AssetRendition AssetRenditionObj = null;

            try
            {
                AssetRenditionObj = new AssetRendition(UserID, Language, TenantName);
                ContentRevisionXMLDoc = new System.Xml.XmlDocument();
                NewNameBuilder = new StringBuilder();
                CommonFunctions Comm_Functions = new CommonFunctions(UserID, Language, TenantName);
                // The input must have root CONTENTREVISION with a DIGITALASSET_CONTENTREVISION
                // child whose text is the asset ID. A missing element makes the next property
                // access throw, and the catch block reports it as a creation failure.
                ContentRevisionXMLDoc.LoadXml(ContentRevisionXML);
                ContentRevisionNode = ContentRevisionXMLDoc.SelectSingleNode("CONTENTREVISION");
                DigitalAssetNode = ContentRevisionNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION");
                DigitalAssetID = DigitalAssetNode.InnerText;
                // Looks up the section that contains the asset, fetching its security policy,
                // vault and owner. With MaxResultSize 1 and ascending SECTIONID, the section with
                // the lowest ID is the one read if the asset appears in several.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_VAULT");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SectionXML = null;
                ErrorXML = SearchObj.DoSearch(ref SectionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONREADFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                SectionxmlDoc = new  System.Xml.XmlDocument();
                SectionxmlDoc.LoadXml(SectionXML);
                SectionNode = SectionxmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                SectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                PolicyDetails = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                // The vault's MOUNTPOINT is stored for the ACTUALFILE entry of each rendition.
                // VaultNode itself is passed to the media-server, disk-space, file-update and
                // used-space helpers later. Without a vault the method stops with VAULTNOTFOUND
                // before anything is queued.
                XmlNode VaultNode = SectionNode.SelectSingleNode("SECTION_VAULT/VAULT");
                if (VaultNode != null)
                    RenditionMountPointPath = VaultNode.SelectSingleNode("MOUNTPOINT").InnerText;
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_VAULTNOTFOUND", this.GetType().ToString(), "CreateContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                // Access is granted only when an owner and a security policy both exist and
                // IsAccessAllowed accepts the owner's ID against POLICYDETAILS for
                // DW_MODIFY_PERMISSION. A missing owner, a missing policy and a refusal each
                // return with their own error code.
                XmlNode OwnerIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                if (OwnerIDNode != null)
                {
                    if (PolicyDetails != null)
                    {
                        if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetails.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "CreateContentRevision", null, null);
                            ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorStr;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "CreateContentRevision", null, null);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "CreateContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                // Reads the asset's current revision together with the asset fields
                // NEXTVERSIONNUMBER and DATECATALOGED. Those fields are needed later to number the
                // new revision and to send the asset's own update.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "CONTENTREVISIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "CONTENTREVISION.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.DIGITALASSET_CURRENTREVISION", true, true);
                SearchObj.AddFields("NEXTVERSIONNUMBER", "CONTENTREVISION.DIGITALASSET_CURRENTREVISION", true, true);
                SearchObj.AddFields("DATECATALOGED", "CONTENTREVISION.DIGITALASSET_CURRENTREVISION", true, true);
                // The ref parameter is reused as the search buffer. From here on, any early return
                // leaves the caller holding this search result rather than the input XML.
                ContentRevisionXML = null;
                ErrorXML = SearchObj.DoSearch(ref ContentRevisionXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                DadXmlDoc = new System.Xml.XmlDocument();
                DadXmlDoc.LoadXml(ContentRevisionXML);
                // DigitalAssetNode is switched from the input's DIGITALASSET_CONTENTREVISION
                // element to the asset record nested in the search result. The version-number step
                // later edits this node and sends it whole as an asset update.
                CurrentContentRevisionNode = DadXmlDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                DigitalAssetNode = CurrentContentRevisionNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/DIGITALASSET");

                if (ContentRevisionNode != null)
                {
                    // Queues removal of the asset's link to its current revision. The new revision
                    // takes that place through the DIGITALASSET_CURRENTREVISION element added to
                    // it below, and both changes sit in the same transactional batch.
                    CurrentContentRevisionID = CurrentContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                    OperObj.AddParameter("CONTAINSID", CurrentContentRevisionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTREVISION");
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "CreateContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                // Reads the asset's current thumbnail, original and preview rendition links. Each
                // link that exists is queued for removal and absent ones are skipped, so an asset
                // with only an original gets a single removal here.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "DIGITALASSETID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "DIGITALASSET");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTORIGINALRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTPREVIEWRENDITION");
                DigitalAssetAndRenditionsXML = null;
                ErrorXML = SearchObj.DoSearch(ref DigitalAssetAndRenditionsXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTORIGINAL_PREVIEW_THUMBNAIL_RENDITIONREADFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                DigitalAssetAndRenditionsDoc =  new  System.Xml.XmlDocument();
                DigitalAssetAndRenditionsDoc.LoadXml(DigitalAssetAndRenditionsXML);
                DigitalAssetCurrentThumbnailRenditionNode = DigitalAssetAndRenditionsDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTTHUMBNAILRENDITION/ASSETRENDITION");
                if (DigitalAssetCurrentThumbnailRenditionNode != null)
                {
                    DigitalAssetCurrentThumbnailRenditionId = DigitalAssetCurrentThumbnailRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                    OperObj.AddParameter("CONTAINSID", DigitalAssetCurrentThumbnailRenditionId);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }
                DigitalAssetCurrentOriginalRenditionNode = DigitalAssetAndRenditionsDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");
                if (DigitalAssetCurrentOriginalRenditionNode != null)
                {
                    DigitalAssetCurrentOriginalRenditionId = DigitalAssetCurrentOriginalRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                    OperObj.AddParameter("CONTAINSID", DigitalAssetCurrentOriginalRenditionId);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTORIGINALRENDITION");
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }
                DigitalAssetCurrentPreviewRenditionNode = DigitalAssetAndRenditionsDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION");
                if (DigitalAssetCurrentPreviewRenditionNode != null)
                {
                    DigitalAssetCurrentPreviewRenditionId = DigitalAssetCurrentPreviewRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                    OperObj.AddParameter("CONTAINSID", DigitalAssetCurrentPreviewRenditionId);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTPREVIEWRENDITION");
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }

                // A caller-supplied CONTENTREVISIONID is kept and parsed with Convert.ToUInt64,
                // which throws on non-numeric text. Otherwise a new ID comes from UniqueID.Read.
                // The ID must be known before the rendition loop, which links each rendition to
                // it.
                if (ContentRevisionNode.SelectSingleNode("CONTENTREVISIONID") == null)
                {
                    ContentRevisionIDNode = ContentRevisionXMLDoc.CreateElement("CONTENTREVISIONID");
                    UniqueID.Read(ref ContentRevisionID);
                    ContentRevisionIDNode.InnerText = ContentRevisionID.ToString();
                    ContentRevisionNode.AppendChild(ContentRevisionIDNode);
                }
                else
                {
                    ContentRevisionID = Convert.ToUInt64(ContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText);
                }

                // Adds a DIGITALASSET_CURRENTREVISION element with the asset ID as its text, typed
                // RELATION with PARENTID TRUE, unless the caller supplied one. It makes the new
                // revision the asset's current one when created.
                if (ContentRevisionNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION") == null)
                {
                    XmlNode DigitalAssetContentRevision = null;
                    DigitalAssetContentRevision = ContentRevisionXMLDoc.CreateElement("DIGITALASSET_CURRENTREVISION");
                    ((System.Xml.XmlElement)DigitalAssetContentRevision).SetAttribute(@"TYPE", "RELATION");
                    ((System.Xml.XmlElement)DigitalAssetContentRevision).SetAttribute(@"PARENTID", "TRUE");
                    DigitalAssetContentRevision.InnerText = DigitalAssetID;
                    ContentRevisionNode.AppendChild(DigitalAssetContentRevision);
                }

                // DATECREATED and MODIFIEDON default to the current date from GetCurrentDateNode.
                // Values the caller supplied are left as they are.
                if (ContentRevisionNode.SelectSingleNode("DATECREATED") == null)
                {
                    Node = ContentRevisionXMLDoc.CreateElement("DATECREATED");
                    Node.InnerXml = CommonFunctions.GetCurrentDateNode();
                    ContentRevisionNode.AppendChild(Node);
                }
                if (ContentRevisionNode.SelectSingleNode("MODIFIEDON") == null)
                {
                    Node = ContentRevisionXMLDoc.CreateElement("MODIFIEDON");
                    Node.InnerXml = CommonFunctions.GetCurrentDateNode();
                    ContentRevisionNode.AppendChild(Node);
                }

                // The creator relation defaults to this engine's UserID when the caller did not
                // name one.
                if (ContentRevisionNode.SelectSingleNode("CONTENTREVISION_CREATOR") == null)
                {
                    XmlNode CreatedByNode = null;
                    CreatedByNode = ContentRevisionXMLDoc.CreateElement("CONTENTREVISION_CREATOR");
                    ((System.Xml.XmlElement)CreatedByNode).SetAttribute(@"TYPE", "RELATION");
                    CreatedByNode.InnerText = UserID.ToString();
                    ContentRevisionNode.AppendChild(CreatedByNode);
                }

                // Only when no VERSIONNUMBER is given does the revision take the asset's
                // NEXTVERSIONNUMBER, and the asset's counter is advanced. Example:
                // NEXTVERSIONNUMBER 4 gives the revision VERSIONNUMBER 4 and queues an asset
                // update with NEXTVERSIONNUMBER 5 and a fresh DATECATALOGED. A supplied
                // VERSIONNUMBER leaves the asset record unchanged and queues no asset update.
                if (ContentRevisionNode.SelectSingleNode("VERSIONNUMBER") == null)
                {
                    XmlNode VersionNumberNode = null;
                    VersionNumberNode = ContentRevisionXMLDoc.CreateElement("VERSIONNUMBER");
                    UInt64 DigitalAssetNextVersionNumber = Convert.ToUInt64(DigitalAssetNode.SelectSingleNode("NEXTVERSIONNUMBER").InnerText);
                    VersionNumberNode.InnerText = DigitalAssetNextVersionNumber.ToString();
                    ContentRevisionNode.AppendChild(VersionNumberNode);

                    DigitalAssetNextVersionNumber = DigitalAssetNextVersionNumber + 1;

                    DigitalAssetNode.SelectSingleNode("NEXTVERSIONNUMBER").InnerText = DigitalAssetNextVersionNumber.ToString();

                    DigitalAssetNode.SelectSingleNode("DATECATALOGED").InnerXml = CommonFunctions.GetCurrentDateNode();
                    ((System.Xml.XmlElement)DigitalAssetNode).SetAttribute(@"MODIFIED", "TRUE");
                    // The UPDATE carries the whole asset element, marked MODIFIED TRUE. It runs in
                    // the transactional batch together with the link removals queued above.
                    OperObj = new Operation("ENTITY", "UPDATE");
                    OperObj.AddParameter("INPUTXML", DigitalAssetNode.OuterXml);
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }



                // Matches ASSETRENDITION elements under any child of the revision, in document
                // order. Each one without an ASSETRENDITIONID gets a new ID. Its RENDITIONTYPE,
                // compared in upper case so 'Preview' and 'PREVIEW' both match, decides which
                // current-rendition relation to the asset it receives. Other types get none. A
                // rendition without RENDITIONTYPE makes the comparison throw.
                ContnetRevisionRenditions = ContentRevisionNode.SelectNodes("*/ASSETRENDITION");
                foreach (System.Xml.XmlNode ChildContentRevisionNode in ContnetRevisionRenditions)
                {
                    if (ChildContentRevisionNode.SelectSingleNode("ASSETRENDITIONID") == null)
                    {
                        ContentRevisionIDNode = ContentRevisionXMLDoc.CreateElement("ASSETRENDITIONID");
                        UniqueID.Read(ref AssetRenditionID);
                        ContentRevisionIDNode.InnerText = AssetRenditionID.ToString();
                        ChildContentRevisionNode.AppendChild(ContentRevisionIDNode);
                    }

                    if (ChildContentRevisionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "THUMBNAIL")
                    {
                        XmlNode DigitalAssetCurrentRendition = null;
                        DigitalAssetCurrentRendition = ContentRevisionXMLDoc.CreateElement("DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                        ((System.Xml.XmlElement)DigitalAssetCurrentRendition).SetAttribute(@"TYPE", "RELATION");
                        ((System.Xml.XmlElement)DigitalAssetCurrentRendition).SetAttribute(@"PARENTID", "TRUE");
                        DigitalAssetCurrentRendition.InnerText = DigitalAssetID;
                        ChildContentRevisionNode.AppendChild(DigitalAssetCurrentRendition);
                    }

                    if (ChildContentRevisionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                    {
                        XmlNode DigitalAssetCurrentRendition = null;
                        DigitalAssetCurrentRendition = ContentRevisionXMLDoc.CreateElement("DIGITALASSET_CURRENTORIGINALRENDITION");
                        ((System.Xml.XmlElement)DigitalAssetCurrentRendition).SetAttribute(@"TYPE", "RELATION");
                        ((System.Xml.XmlElement)DigitalAssetCurrentRendition).SetAttribute(@"PARENTID", "TRUE");
                        DigitalAssetCurrentRendition.InnerText = DigitalAssetID;
                        ChildContentRevisionNode.AppendChild(DigitalAssetCurrentRendition);
                    }

                    if (ChildContentRevisionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "PREVIEW")
                    {
                        XmlNode DigitalAssetCurrentRendition = null;
                        DigitalAssetCurrentRendition = ContentRevisionXMLDoc.CreateElement("DIGITALASSET_CURRENTPREVIEWRENDITION");
                        ((System.Xml.XmlElement)DigitalAssetCurrentRendition).SetAttribute(@"TYPE", "RELATION");
                        ((System.Xml.XmlElement)DigitalAssetCurrentRendition).SetAttribute(@"PARENTID", "TRUE");
                        DigitalAssetCurrentRendition.InnerText = DigitalAssetID;
                        ChildContentRevisionNode.AppendChild(DigitalAssetCurrentRendition);
                    }


                }


                // Snapshot returned through the ref parameter. It has the generated IDs and
                // relation elements. It is taken before the loop below adds file sizes, new names
                // and CONTENTREVISION_RENDITION links and before renditions are detached, so those
                // changes do not reach the caller.
                ContentRevisionXML = ContentRevisionNode.OuterXml;
                if (ContentRevisionNode != null)
                {
                    // Drains the first CONTENTREVISION_RENDITION element. Each pass takes its
                    // first ASSETRENDITION, queues it as a separate entity or drops it, and
                    // removes it. This repeats until none is left, and the empty container is then
                    // removed. The revision created at the end therefore carries no rendition
                    // content of that container.
                    TempNode = ContentRevisionNode.SelectSingleNode("CONTENTREVISION_RENDITION");
                    

                    while (TempNode != null)
                    {
                        if (TempNode.SelectSingleNode("ASSETRENDITION") != null)
                        {


                            ContentRevisionRenditionNode = TempNode.SelectSingleNode("ASSETRENDITION");

                            // The flag starts true and turns false at the first rendition that
                            // does not fit in the vault. From then on, each remaining rendition is
                            // dropped with a disk-full error and its size is never read.
                            if (DiskSpaceAvaialbleCheck)
                            {


                                // CheckforUsingMediaServer takes the FILESYSTEM/FILE node by
                                // reference and reports whether the file lives on a media server.
                                // PATH is read from the node it leaves in place, and the flag
                                // tells DirectoryOperations how to reach the file.
                                WatermarkNode = ContentRevisionRenditionNode.SelectSingleNode("FILESYSTEM/FILE");
                                
                                IsFileOnMediaServer = Comm_Functions.CheckforUsingMediaServer(VaultNode, ref WatermarkNode);
                                RenditionFilePath = WatermarkNode.SelectSingleNode("PATH").InnerText;

                                DirectoryOperations DirectoryOperationsObj = new DirectoryOperations(UserID, Language, TenantName, IsFileOnMediaServer);
                                // The byte size read here drives both the disk-space check and the
                                // vault used-space update. A failed size read aborts the whole
                                // creation with the error collection.
                                ErrorXML = DirectoryOperationsObj.GetFileSize(RenditionFilePath, ref OutSizeinBytes);
                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_GETFILESIZE", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                                    return ErrorStr;
                                }
                                FileSize = OutSizeinBytes.ToString();

                                // The vault node is passed by reference, so the check works with
                                // the vault record read from the section lookup.
                                bool CheckForDiskSpace = Vault.CheckIfDiskSpaceAvailable(OutSizeinBytes, ref VaultNode);
                                if (CheckForDiskSpace == false)
                                {
                                    // A non-original rendition that does not fit is only dropped,
                                    // with a DISKISFULL error. An ORIGINAL rendition that does not
                                    // fit aborts creation: the inner call then returns a non-null
                                    // collection, and the outer method executes neither queue.
                                    DiskSpaceAvaialbleCheck = CheckForDiskSpace;
                                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DISKISFULL", this.GetType().ToString(), "CreateContentRevision", null, null);
                                    if (ContentRevisionRenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                                    {
                                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ORIGINALRENDITIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", null, null);
                                        return ALEngineErrorObj.ErrorCollectionXML;
                                    }

                                }
                                else
                                {
                                    // Links the rendition to the new revision by ID through a
                                    // CONTENTREVISION_RENDITION relation element placed inside the
                                    // rendition itself.
                                    XmlNode ContentRevisionChild;
                                    ContentRevisionChild = ContentRevisionXMLDoc.CreateElement("CONTENTREVISION_RENDITION");
                                    ((System.Xml.XmlElement)ContentRevisionChild).SetAttribute(@"TYPE", "RELATION");
                                    ContentRevisionChild.InnerText = ContentRevisionID.ToString();
                                    ContentRevisionRenditionNode.AppendChild(ContentRevisionChild);

                                    // FILESIZE is filled from the measured byte count only when
                                    // the caller did not supply one.
                                    if (ContentRevisionRenditionNode.SelectSingleNode("FILESIZE") == null)
                                    {
                                        Node = ContentRevisionXMLDoc.CreateElement("FILESIZE");
                                        Node.InnerText = FileSize;
                                        ContentRevisionRenditionNode.AppendChild(Node);
                                    }

                                    // The builder is shared by every loop pass, so it is emptied
                                    // before composing the next name.
                                    NewNameBuilder.Remove(0, NewNameBuilder.Length);

                                    ContentRevisionRenditionName = ContentRevisionRenditionNode.SelectSingleNode("NAME").InnerText;
                                    ContentRevisionRenditionRenditionType =
                                        ContentRevisionRenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText;


                                    // Rendition names become NAME.TYPE.ID.FORMAT, with FORMAT from
                                    // GetFileFormat and thumbnails forced to JPEG. TYPE keeps its
                                    // original casing. Example: NAME 'beach.png', type 'Preview',
                                    // ID 123 and format 'PNG' give 'beach.png.Preview.123.PNG',
                                    // and a thumbnail of it becomes
                                    // 'beach.png.Thumbnail.123.JPEG'.
                                    FileFormat = AssetRenditionObj.GetFileFormat(ref ContentRevisionRenditionNode, RenditionFilePath);

                                    if (ContentRevisionRenditionRenditionType.ToUpper() == "THUMBNAIL")
                                        FileFormat = "JPEG";
                                    
                                    // With an empty format, the extension of NAME is used instead.
                                    // 'report.pdf' gives GetExtension '.pdf', which becomes 'pdf'
                                    // after its last dot, so the name is
                                    // 'report.pdf.Original.123.pdf'. A name without a dot, such as
                                    // 'report', gives the three-part 'report.Original.123'. A name
                                    // ending in a dot, such as 'notes.', has an empty extension
                                    // and gives 'notes..Original.123'.
                                    if (FileFormat == "")
                                    {
                                        String Extension = String.Empty;
                                        if (ContentRevisionRenditionName.Contains("."))
                                        {
                                            Extension = System.IO.Path.GetExtension(ContentRevisionRenditionName);
                                            Extension = Extension.Substring(Extension.LastIndexOf('.') + 1);
                                        }

                                        if(Extension == "")
                                            NewNameBuilder.AppendFormat("{0}.{1}.{2}"
                                            , ContentRevisionRenditionName, ContentRevisionRenditionRenditionType
                                            , ContentRevisionRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText);
                                        else

                                            NewNameBuilder.AppendFormat("{0}.{1}.{2}.{3}"
                                            , ContentRevisionRenditionName, ContentRevisionRenditionRenditionType
                                            , ContentRevisionRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText, Extension);
                                    }
                                    else
                                        NewNameBuilder.AppendFormat("{0}.{1}.{2}.{3}"
                                        , ContentRevisionRenditionName, ContentRevisionRenditionRenditionType
                                            , ContentRevisionRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText, FileFormat);

                                    ContentRevisionRenditionNode.SelectSingleNode("NAME").InnerText = NewNameBuilder.ToString();

                                    // Only the ACTUALFILE entry gets the vault mount point and
                                    // goes through UpdateFileNode. An error from that call aborts
                                    // creation under FILEMOVE. After a successful call, the
                                    // entry's NAME is set to the new rendition name as well.
                                    NameNode = ContentRevisionRenditionNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");

                                    if (NameNode != null)
                                    {
                                        ((System.Xml.XmlElement)NameNode).SetAttribute("MountPoint", RenditionMountPointPath);
                                        ErrorXML = Comm_Functions.UpdateFileNode(ref NameNode, VaultNode);
                                        if (ErrorXML != null)
                                        {
                                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_FILEMOVE", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                                            ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                                            return ErrorStr;
                                        }
                                        NameNode.SelectSingleNode("NAME").InnerText = NewNameBuilder.ToString();
                                    }

                                    // The rendition is created as its own entity from its
                                    // serialised XML, which now holds the revision link, the size
                                    // and the new name.
                                    OperObj = new Operation("ENTITY", "CREATEDATA");
                                    OperObj.AddParameter("INPUTXML", ContentRevisionRenditionNode.OuterXml);

                                    // Requests an XML that adds this rendition's byte count to the
                                    // vault's total used space. The update operation is built only
                                    // when no error message came back and the XML is non-empty.
                                    string XmlForUpdateTotalUsedSpaceForVault = null;
                                        ErrorMessage = Comm_Functions.GetTotalUsedDiskSpaceXml(VaultNode.SelectSingleNode("VAULTID").InnerText, OutSizeinBytes, "ADD", ref XmlForUpdateTotalUsedSpaceForVault);
                                        if (string.IsNullOrEmpty(ErrorMessage) && !string.IsNullOrEmpty(XmlForUpdateTotalUsedSpaceForVault))
                                        {
                                            VaultTotalUsedSpaceUpdateOperation = new Operation("ENTITY", "UPDATE");
                                            VaultTotalUsedSpaceUpdateOperation.AddParameter("INPUTXML", XmlForUpdateTotalUsedSpaceForVault);
                                        }


                                    // The ORIGINAL rendition and its space update go into the
                                    // transactional batch with the revision. Any other type goes
                                    // into the non-transactional batch, which the outer method
                                    // runs afterwards.
                                    if (ContentRevisionRenditionRenditionType.ToUpper() == "ORIGINAL")
                                    {
                                        QMQueueObjWithTransaction.AddOperation(OperObj);
                                        QMQueueObjWithTransaction.AddOperation(VaultTotalUsedSpaceUpdateOperation);
                                    }
                                    else
                                    {
                                        QMQueueObjWithOutTransaction.AddOperation(OperObj);
                                        QMQueueObjWithOutTransaction.AddOperation(VaultTotalUsedSpaceUpdateOperation);
                                    }
                                }
                            }
                            else
                            {
                                // Reached for each rendition after space ran out. The rendition is
                                // still removed from its container below, so it is neither created
                                // separately nor left inside the revision XML.
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DISKISFULL", this.GetType().ToString(), "CreateContentRevision", null, null);
                            }
                            TempNode.RemoveChild(ContentRevisionRenditionNode);


                        }
                        else
                        {
                            ViToAMXML = QMQueueObjWithOutTransaction.Xml;
                            break;
                        }
                    }

                    // TempNode is non-null here only when the loop ended through the break, that
                    // is when a container existed and was drained. The container is then detached
                    // from the revision.
                    if (TempNode != null)
                    {
                        ContentRevisionNode.RemoveChild(TempNode);
                    }
                }
                // The revision itself is the last operation in the transactional queue, after the
                // link removals, the asset update and the original rendition.
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", ContentRevisionNode.OuterXml);

                QMQueueObjWithTransaction.AddOperation(OperObj);
            }
            catch (Exception e)
            {
                // Any exception, including XML parse errors and access to missing elements, is
                // logged for the tenant and returned as the collection. The queues may already
                // hold some operations at this point, but they are not executed because the outer
                // method sees a non-null result.
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", e, null);
                ErrorStr = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, ErrorStr);
                ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorStr;
            }
            // Returned on success too. The outer method treats only a null string as success.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Applies a caller's CONTENTREVISION XML as one UPDATEDATA operation. It first checks that
        /// the revision's asset exists, is not deleted or, when enabled, expired, and that its
        /// section's owner and policy allow DW_MODIFY_PERMISSION. Unlike the other public methods,
        /// it returns null on success rather than the error collection.
        /// </summary>
        public String UpdateContentRevision(String ContentRevisionXML)
        {
            String QMXML = null;
            System.Xml.XmlDocument ContentRevisionXMLDoc;
            System.Xml.XmlNode ContentRevisionNode=null;
            String DigitalAssetID = null;
            String ErrorStr = null;
            String ContentRevisionID=null;
            String SectionXML;
            System.Xml.XmlDocument SectionXMLDoc;
            System.Xml.XmlNode SectionNode=null;
            System.Xml.XmlNode PolicyDetails;
            System.Xml.XmlNode OwnerIDNode = null;
            System.Xml.XmlDocument DigitalAssetRequestXMLDoc;
            String DigitalAssetResponseXML;
            System.Xml.XmlNode DigitalAssetNode=null;
            System.Xml.XmlNode MarkedAsDeletedNode = null;
            try
            {
                // A non-transactional queue is enough here because only a single operation is
                // queued.
                QMQueueObj = new OperationQueue(false);
                ContentRevisionXMLDoc = new System.Xml.XmlDocument();
                ContentRevisionXMLDoc.LoadXml(ContentRevisionXML);
                ContentRevisionNode = ContentRevisionXMLDoc.SelectSingleNode("CONTENTREVISION");
                // CONTENTREVISIONID is required. The owning asset is found through its
                // DIGITALASSET_CONTENTREVISION relation to that revision, not from anything else
                // in the input.
                ContentRevisionID =ContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID, false, "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                DigitalAssetResponseXML = null;
                ErrorXML = SearchObj.DoSearch(ref DigitalAssetResponseXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETREADFAILED", this.GetType().ToString(), "UpdateContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                DigitalAssetRequestXMLDoc = new System.Xml.XmlDocument();
                DigitalAssetRequestXMLDoc.LoadXml(DigitalAssetResponseXML);
                DigitalAssetNode = DigitalAssetRequestXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");
                // No asset owning the revision means the revision ID is unknown or detached, and
                // the method stops with DIGITALASSETNOTFOUND.
                if (DigitalAssetNode != null)
                {
                    DigitalAssetID = DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;

                    //Checking if the digitalasset has been marked as a deleted
                    ErrorXML = CommonFunctionsObj.CheckIfAssetDeleted(DigitalAssetNode, "UpdateContentRevision", ALEngineErrorObj);
                    // CheckIfAssetDeleted receives the shared collection. Any non-empty string it
                    // returns is handed back as is and stops the update.
                    if (!string.IsNullOrEmpty(ErrorXML))
                        return ErrorXML;
                    
                    // ASSETEXPIRED is compared with the exact text "1". Any other value, or a
                    // missing node, lets the update go on.
                    if (IsAssetExpiryEnabled)
                    {
                        MarkedAsDeletedNode = DigitalAssetNode.SelectSingleNode("ASSETEXPIRED");
                        if ((MarkedAsDeletedNode != null) && (MarkedAsDeletedNode.InnerText == "1"))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "UpdateContentRevision", null, null);
                            ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorStr;
                        }
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETNOTFOUND", this.GetType().ToString(), "UpdateContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                // Same section lookup as in creation, but a missing section is reported as
                // SECTIONNOTFOUND instead of failing on a null node.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                SectionXML = null;
                ErrorXML = SearchObj.DoSearch(ref SectionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONREADFAILED", this.GetType().ToString(), "UpdateContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                SectionXMLDoc = new System.Xml.XmlDocument();
                SectionXMLDoc.LoadXml(SectionXML);
                // The owner and policy rule matches creation. Each missing piece returns its own
                // error code before anything is queued.
                SectionNode = SectionXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");

                if (SectionNode != null)
                {
                    PolicyDetails = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    OwnerIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    if (OwnerIDNode != null)
                    {
                        if (PolicyDetails != null)
                        {
                            if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetails.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "UpdateContentRevision", null, null);
                                ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                                return ErrorStr;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "UpdateContentRevision", null, null);
                            ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorStr;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "UpdateContentRevision", null, null);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONNOTFOUND", this.GetType().ToString(), "UpdateContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                if (ContentRevisionNode.SelectSingleNode("MODIFIEDON") == null)
                {
                    XmlNode Node = ContentRevisionXMLDoc.CreateElement("MODIFIEDON");
                    Node.InnerXml = CommonFunctions.GetCurrentDateNode();
                    ContentRevisionNode.AppendChild(Node);
                }
                // Queued as UPDATEDATA with the ContentRevisionXML argument as INPUTXML, then
                // executed immediately. Execution errors are reported as
                // CONTENTREVISIONUPDATIONFAILED.
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", ContentRevisionXML);
                QMQueueObj.AddOperation(OperObj);

                QMXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(UserID, Language, TenantName);

                ErrorXML = OMIObj.Execute(ref QMXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONUPDATIONFAILED", this.GetType().ToString(), "UpdateContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONUPDATIONFAILED", this.GetType().ToString(), "UpdateContentRevision", e, null);
                ErrorStr = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, ErrorStr);
                ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorStr;
            }
            // Null signals success for this method only. Errors appended to the shared collection
            // in earlier calls are not returned here.
            return null;
        }

        /// <summary>
        /// Deletes listed revisions of one asset in a single transactional batch. The first
        /// CONTENTREVISION in the collection selects the asset and the access check, and every
        /// listed ID is then checked on its own. Example: asset 10 with current revision 7 and
        /// input IDs 7, 8 and 9, where 9 belongs to asset 11. ID 7 adds
        /// CANNOTDELETECURRENTCONTENTREVISION, 9 adds ACCESSDENIED, and only 8 is deleted.
        /// </summary>
        public String DeleteContentRevision(String ContentRevisionIDListXML)
        {
            String QMXML = null;
            System.Xml.XmlDocument ContentRevisionXMLDoc;
            System.Xml.XmlNode ContentRevisionNode = null;
            String DigitalAssetID =null;
            String ErrorStr = null;
            String ContentRevisionID=null;
            System.Xml.XmlNodeList ContentRevisionIDList;
            String SectionXML;
            System.Xml.XmlDocument SectionXMLDoc;
            System.Xml.XmlNode SectionNode = null;
            System.Xml.XmlNode PolicyDetails;
            String CurrentContentRevisionID;
            String DigitalAssetResponseXML;
            System.Xml.XmlDocument DigitalAssetRequestXMLDoc;
            System.Xml.XmlNode DigitalAssetNode = null;
            String SectionID = null;
            System.Xml.XmlNode OwnerIDNode = null;
            System.Xml.XmlNode MarkedAsDeletedNode = null;
            String RevisionAssetResponseXML;
            System.Xml.XmlDocument RevisionAssetXMLDoc;
            System.Xml.XmlNode RevisionAssetIDNode = null;


            try
            {
                // Transactional, so the DELETE operations queued for all accepted IDs are executed
                // as one batch.
                QMQueueObj = new OperationQueue(true);
                ContentRevisionXMLDoc = new System.Xml.XmlDocument();
                ContentRevisionXMLDoc.LoadXml(ContentRevisionIDListXML);
                // Only the first revision's ID is used to find the asset, its current revision and
                // its deleted and expired flags.
                ContentRevisionNode = ContentRevisionXMLDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                ContentRevisionID = ContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "DIGITALASSETID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID, false, "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                SearchObj.AddFields("ASSETEXPIRED", "DIGITALASSET");
                SearchObj.AddFields("MARKEDASDELETED", "DIGITALASSET");
                SearchObj.AddFields("CONTENTREVISIONID", "DIGITALASSET.DIGITALASSET_CURRENTREVISION");
                DigitalAssetResponseXML = null;
                ErrorXML = SearchObj.DoSearch(ref DigitalAssetResponseXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETREADFAILED", this.GetType().ToString(), "DeleteContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                DigitalAssetRequestXMLDoc = new System.Xml.XmlDocument();
                DigitalAssetRequestXMLDoc.LoadXml(DigitalAssetResponseXML);
                DigitalAssetNode = DigitalAssetRequestXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");
                // The current revision's ID is kept so the loop below can refuse to delete the
                // revision the asset currently points to.
                if (DigitalAssetNode != null)
                {
                    DigitalAssetID = DigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                    CurrentContentRevisionID = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;

                    //Checking if the digitalasset has been marked as a deleted
                    ErrorXML = CommonFunctionsObj.CheckIfAssetDeleted(DigitalAssetNode, "DeleteContentRevision", ALEngineErrorObj);
                    if (!string.IsNullOrEmpty(ErrorXML))
                        return ErrorXML;
                    
                    // Same expiry rule as in the update: exact text "1" refuses the request, and
                    // only when expiry is enabled for the tenant.
                    if (IsAssetExpiryEnabled)
                    {
                        MarkedAsDeletedNode = DigitalAssetNode.SelectSingleNode("ASSETEXPIRED");
                        if ((MarkedAsDeletedNode != null) && (MarkedAsDeletedNode.InnerText == "1"))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "DeleteContentRevision", null, null);
                            ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorStr;
                        }
                    }

                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETNOTFOUND", this.GetType().ToString(), "DeleteContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                // Section lookup for the asset of the first ID. The owner and policy check that
                // follows covers every ID in the list, because each one is later required to
                // belong to this same asset.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                SectionXML = null;
                ErrorXML = SearchObj.DoSearch(ref SectionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONREADFAILED", this.GetType().ToString(), "DeleteContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                SectionXMLDoc = new System.Xml.XmlDocument();
                SectionXMLDoc.LoadXml(SectionXML);
                SectionNode = SectionXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                SectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                PolicyDetails = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                
                OwnerIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                if (OwnerIDNode != null)
                {
                    if (PolicyDetails != null)
                    {
                        if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetails.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "DeleteContentRevision", null, null);
                            ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorStr;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "DeleteContentRevision", null, null);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "DeleteContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                // Takes every CONTENTREVISIONID under any CONTENTREVISION, including the first one
                // used above. Repeated IDs are not filtered out, so each occurrence is checked and
                // queued separately.
                ContentRevisionIDList = ContentRevisionXMLDoc.SelectNodes("CONTENTREVISIONCOLLECTION/CONTENTREVISION/CONTENTREVISIONID");

                foreach (System.Xml.XmlNode ChildContentRevision in ContentRevisionIDList)
                {
                    // Exact text comparison with the current revision's ID. A match adds an error
                    // and the loop moves on to the next ID without stopping the batch.
                    if (ChildContentRevision.InnerText != CurrentContentRevisionID)
                    {
                        // Looks up the owning asset of each candidate, so only revisions owned by
                        // the asset that passed the access check are deleted. A different owner,
                        // or none, adds ACCESSDENIED and skips that ID.
                        SearchObj = new SearchHelper(UserID, Language, TenantName);
                        SearchObj.SearchAllFacets = false;
                        SearchObj.SortColumnName = "DIGITALASSETID";
                        SearchObj.SortOrder = "ASC";
                        SearchObj.MaxResultSize = 1;

                        SearchObj.Init("DIGITALASSET", "ENTITY");
                        SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ChildContentRevision.InnerText, false, "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                        SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                        RevisionAssetResponseXML = null;
                        ErrorXML = SearchObj.DoSearch(ref RevisionAssetResponseXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETREADFAILED", this.GetType().ToString(), "DeleteContentRevision", null, ErrorXML);
                            ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorStr;
                        }
                        RevisionAssetXMLDoc = new System.Xml.XmlDocument();
                        RevisionAssetXMLDoc.LoadXml(RevisionAssetResponseXML);
                        RevisionAssetIDNode = RevisionAssetXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                        if (RevisionAssetIDNode == null || RevisionAssetIDNode.InnerText != DigitalAssetID)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "DeleteContentRevision", null, null);
                            continue;
                        }

                        // Deletion is by entity ID with entity type name CONTENTREVISION.
                        OperObj = new Operation("ENTITY", "DELETE");
                        OperObj.AddParameter("ENTITYID", ChildContentRevision.InnerText);
                        OperObj.AddParameter("ENTITYTYPENAME", "CONTENTREVISION");
                        QMQueueObj.AddOperation(OperObj);
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CANNOTDELETECURRENTCONTENTREVISION", this.GetType().ToString(), "DeleteContentRevision", null, null);
                    }
            }
                // The batch is executed even when every ID was skipped. Execution errors are
                // reported as CONTENTREVISIONDELETIONFAILED.
                QMXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(UserID, Language, TenantName);

                ErrorXML = OMIObj.Execute(ref QMXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONDELETIONFAILED", this.GetType().ToString(), "DeleteContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONDELETIONFAILED", this.GetType().ToString(), "DeleteContentRevision", e, null);
                ErrorStr = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, ErrorStr);
                ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorStr;
            }
            // The collection is the result and includes any skip errors appended by the loop.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        

        /// <summary>
        /// Makes ContentRevisionID the asset's current revision. After the access, deleted and
        /// expiry checks, it verifies the revision belongs to the asset and syncs HASCHILDS. It
        /// removes the asset's links to its current revision and current renditions, then links the
        /// new revision and its renditions, all in one transactional batch. When the tenant needs
        /// XMP support, it then asks the media processor to refresh facet info from the new
        /// original file.
        /// </summary>
        public String SetAsCurrentContentRevision(UInt64 DigitalAssetID, UInt64 ContentRevisionID)
        {
            String QMXML = null;
            System.Xml.XmlNode CurrentContentRevisionIDNode = null;
            String CurrentContentRevisionID = null;
            String ErrorStr = null;
            String SectionXML = null;
            System.Xml.XmlDocument SectionXMLDoc;
            System.Xml.XmlNode SectionNode = null;
            System.Xml.XmlNode PolicyDetails;
            System.Xml.XmlNode OwnerIDNode = null;
            System.Xml.XmlDocument DigitalAssetRequestXMLDoc;
            String DigitalAssetResponseXML;
            String SectionID = null;
            System.Xml.XmlNode HasChildsNode = null;
            System.Xml.XmlDocument SearchWelbeZaedToContentRevisionXMLDoc = null;
            System.Xml.XmlNode ContentRevisionChildNode = null;
            System.Xml.XmlNode DigitalAssetIDNode = null;

            System.Xml.XmlNode CurrentThumbNailRenditionIDNode = null, CurrentOriginalRenditionIDNode = null, CurrentPreviewRenditionIDNode = null;
            String CurrentRenditionID = null;
            String ContentRevisionRenditionXML = null;
            System.Xml.XmlDocument ContentRevisionRenditionXmlDoc = null;
            System.Xml.XmlNode ThumbnailRenditionNode = null, OriginalRenditionNode = null, PreviewRenditionNode = null;
            String ContentRevisionRenditionThumbnailRenditionID = null, ContentRevisionRenditionOriginalRenditionID = null, ContentRevisionRenditionPreviewRenditionID = null;
            String OriginalRenditionID = null;
            String PreviewRenditionID = null;
            System.Xml.XmlDocument DigitalAssetXmlDoc;
            CommonFunctions CommonFunctionsObj = null;

            System.Xml.XmlDocument RelationshipTypeXmlDoc;
            System.Xml.XmlNode RelationshipTypeNode = null;
            System.Xml.XmlNode AssemblyNode = null;

            System.Xml.XmlNode AssemblyIDNode = null;
            UInt64 AssemblyIDInt = 0;
            UInt64 CurrentUniqueID =0 ;
            System.Text.StringBuilder StrBuild = null;

            System.Xml.XmlNode ContainerNode = null;
            System.Xml.XmlNode ContainsNode= null;
            System.Xml.XmlNode RelationshipTypeIDNode= null;
            System.Xml.XmlNode RelationNode = null; 
            System.Xml.XmlNode TypeNode = null;
            System.Xml.XmlNode ContainerIDNode= null;
            System.Xml.XmlNode ContainsIDNode= null;
            String RelationshipType = null;
            System.Xml.XmlNode ContentRevisionNode = null;
            System.Xml.XmlNode ContentRevisionFileNode;
            System.Xml.XmlNode MediaServerNode;
            string MediaRelativePath = null;
            string IsFileOnMediaServer = "FALSE";
            string WelbeZaedToContentRevisionXML;
            string MetadataProcessor=null;

            try
            {
                // Transactional, so the HASCHILDS update, the removal of the old links and the
                // creation of the new ones are executed as one batch.
                QMQueueObj = new OperationQueue(true);
                CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);

                DigitalAssetXmlDoc = new System.Xml.XmlDocument();

                RelationshipTypeXmlDoc = new System.Xml.XmlDocument();

                StrBuild = new StringBuilder();
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // Hand-written search for the asset's section with the owner ID, the security
                // policy and the asset's ASSETEXPIRED and MARKEDASDELETED fields. Placeholder {4}
                // is the asset ID, used in the top-level filter and in the SECTION_DIGITALASSET
                // relationship filter, so only that asset is nested under the section.
                // AUTHORIZATIONREQUIRED is FALSE in this request; access is checked afterwards
                // through IsAccessAllowed.
                StrBuild.AppendFormat(@"<SEARCH>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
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
			                                                    <FIELDNAME>ASSETEXPIRED</FIELDNAME>
			                                                    <ALIAS>ASSETEXPIRED</ALIAS>
		                                                    </EXPRESSION> 
                                                            <EXPRESSION>
			                                                    <FIELDNAME>MARKEDASDELETED</FIELDNAME>
			                                                    <ALIAS>MARKEDASDELETED</ALIAS>
		                                                    </EXPRESSION>                                                           
	                                                    </SELECTLIST>
                                                        <FILTERLIST>
		                                                    <FILTER>
		                                                        <FILTERID>2</FILTERID>
		                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
		                                                        <OPERATOR>EQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
	                                                        </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>                                                   
                                                </TARGETENTITY>
                                            </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), DigitalAssetID.ToString());
                // GetHierarchialData returns the section with its related records nested inside
                // it, which is the shape the XPath reads below expect.
                ErrorXML = OMIObj.GetHierarchialData(StrBuild.ToString(), ref SectionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                SectionXMLDoc = new System.Xml.XmlDocument();
                SectionXMLDoc.LoadXml(SectionXML);
                SectionNode = SectionXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                SectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                PolicyDetails = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                OwnerIDNode = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

                // The deleted check reads the asset nested under SECTION_DIGITALASSET in the
                // section result, so no separate asset read is needed for it.
                ErrorXML = CommonFunctionsObj.CheckIfAssetDeleted(SectionNode.SelectSingleNode("SECTION_DIGITALASSET/DIGITALASSET"), "SetAsCurrentContentRevision", ALEngineErrorObj);
                if (!string.IsNullOrEmpty(ErrorXML))
                    return ErrorXML;

                // Same expiry rule as in the update and delete methods, applied to the nested
                // asset.
                if (IsAssetExpiryEnabled)
                {
                    XmlNode MarkedAsDeleted = SectionNode.SelectSingleNode("SECTION_DIGITALASSET/DIGITALASSET/ASSETEXPIRED");
                    if ((MarkedAsDeleted != null) && (MarkedAsDeleted.InnerText == "1") )
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }
                }
                

                // The owner and policy rule matches the other methods. Each missing piece returns
                // its own error before any relation is touched.
                if (OwnerIDNode != null)
                {
                    if (PolicyDetails != null)
                    {
                        if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, PolicyDetails.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                            ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorStr;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                // Reads the asset's current revision link, its three current rendition links and
                // HASCHILDS. A missing current revision stops the method, while a missing
                // rendition link only means there is nothing to remove for that type.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "DIGITALASSETID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID.ToString(), false, "DIGITALASSET");
                SearchObj.AddFields("CONTENTREVISIONID", "DIGITALASSET.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTORIGINALRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTPREVIEWRENDITION");
                SearchObj.AddFields("HASCHILDS", "DIGITALASSET");
                DigitalAssetResponseXML = null;
                ErrorXML = SearchObj.DoSearch(ref DigitalAssetResponseXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                DigitalAssetRequestXMLDoc = new System.Xml.XmlDocument();
                DigitalAssetRequestXMLDoc.LoadXml(DigitalAssetResponseXML);
                CurrentContentRevisionIDNode = DigitalAssetRequestXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID");
                HasChildsNode = DigitalAssetRequestXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/HASCHILDS");
                // The existing current revision ID is needed for the removal operation queued
                // later.
                if (CurrentContentRevisionIDNode != null)
                {
                    CurrentContentRevisionID = CurrentContentRevisionIDNode.InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null,null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

               
                CurrentThumbNailRenditionIDNode = DigitalAssetRequestXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTTHUMBNAILRENDITION/ASSETRENDITION/ASSETRENDITIONID");
                if (CurrentThumbNailRenditionIDNode != null)
                {
                    // CurrentRenditionID holds the current thumbnail link's rendition ID. The
                    // original and preview IDs go into their own variables.
                    CurrentRenditionID = CurrentThumbNailRenditionIDNode.InnerText;
                }
                CurrentOriginalRenditionIDNode = DigitalAssetRequestXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/ASSETRENDITIONID");
                if (CurrentOriginalRenditionIDNode != null)
                {
                    OriginalRenditionID = CurrentOriginalRenditionIDNode.InnerText;
                }
                CurrentPreviewRenditionIDNode = DigitalAssetRequestXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION/ASSETRENDITIONID");
                if (CurrentPreviewRenditionIDNode != null)
                {
                    PreviewRenditionID = CurrentPreviewRenditionIDNode.InnerText;
                }
                
                // Reads the target revision together with any digital assets linked to it through
                // CONTENTREVISION_CHILDASSET. Their presence decides the HASCHILDS value set
                // below.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "CONTENTREVISIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("CONTENTREVISION", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID.ToString(), false, "CONTENTREVISION");
                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                WelbeZaedToContentRevisionXML = null;
                ErrorXML = SearchObj.DoSearch(ref WelbeZaedToContentRevisionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                // Confirms the target revision is owned by this asset through
                // DIGITALASSET_CONTENTREVISION. A revision of another asset, or one with no owner,
                // is refused with ACCESSDENIED before anything is queued.
                SearchHelper RevisionAssetSearchObj = new SearchHelper(UserID, Language, TenantName);
                RevisionAssetSearchObj.SearchAllFacets = false;
                RevisionAssetSearchObj.SortColumnName = "DIGITALASSETID";
                RevisionAssetSearchObj.SortOrder = "ASC";
                RevisionAssetSearchObj.MaxResultSize = 1;
                RevisionAssetSearchObj.Init("DIGITALASSET", "ENTITY");
                RevisionAssetSearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID.ToString(), false, "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                RevisionAssetSearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                String RevisionAssetResponseXML = null;
                ErrorXML = RevisionAssetSearchObj.DoSearch(ref RevisionAssetResponseXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                System.Xml.XmlDocument RevisionAssetXMLDoc = new System.Xml.XmlDocument();
                RevisionAssetXMLDoc.LoadXml(RevisionAssetResponseXML);
                System.Xml.XmlNode RevisionAssetIDNode = RevisionAssetXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                if (RevisionAssetIDNode == null || RevisionAssetIDNode.InnerText != DigitalAssetID.ToString())
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                SearchWelbeZaedToContentRevisionXMLDoc = new System.Xml.XmlDocument();
                SearchWelbeZaedToContentRevisionXMLDoc.LoadXml(WelbeZaedToContentRevisionXML);


                // A minimal DIGITALASSET element with only the ID and HASCHILDS is built for a
                // partial UPDATEDATA. The elements are created by DigitalAssetXmlDoc but never
                // attached to it; only their serialised form is used.
                ContentRevisionChildNode = DigitalAssetXmlDoc.CreateElement("DIGITALASSET");

                DigitalAssetIDNode = DigitalAssetXmlDoc.CreateElement("DIGITALASSETID");
                DigitalAssetIDNode.InnerText = DigitalAssetID.ToString();
                ContentRevisionChildNode.AppendChild(DigitalAssetIDNode);
                ContentRevisionChildNode.AppendChild(DigitalAssetXmlDoc.CreateElement("HASCHILDS"));

                // HASCHILDS is rewritten only when it disagrees with the target revision. Child
                // assets and "0" give "1"; no child assets and "1" give "0". An already matching
                // value, or any other stored text, queues no update.
                if (SearchWelbeZaedToContentRevisionXMLDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION/CONTENTREVISION_CHILDASSET/DIGITALASSET") != null)
                {
                    if (HasChildsNode.InnerText == "0")
                    {
                        ContentRevisionChildNode.SelectSingleNode("HASCHILDS").InnerText = "1";
                        OperObj = new Operation("ENTITY", "UPDATEDATA");
                        OperObj.AddParameter("INPUTXML", ContentRevisionChildNode.OuterXml);
                        QMQueueObj.AddOperation(OperObj);
                    }
                }
                else
                {
                    if (HasChildsNode.InnerText == "1")
                    {
                        ContentRevisionChildNode.SelectSingleNode("HASCHILDS").InnerText = "0";
                        OperObj = new Operation("ENTITY", "UPDATEDATA");
                        OperObj.AddParameter("INPUTXML", ContentRevisionChildNode.OuterXml);
                        QMQueueObj.AddOperation(OperObj);
                    }

                }



                // Lists every rendition of the target revision with its type. No MaxResultSize is
                // set here, unlike the single-record lookups.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "ASSETRENDITIONID";
                SearchObj.SortOrder = "ASC";

                SearchObj.Init("ASSETRENDITION", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID.ToString(), false, "ASSETRENDITION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "ASSETRENDITION");
                SearchObj.AddFields("RENDITIONTYPE", "ASSETRENDITION");
                ContentRevisionRenditionXML = null;
                ErrorXML = SearchObj.DoSearch(ref ContentRevisionRenditionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTTHUMBNAILRENDITIONREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                ContentRevisionRenditionXmlDoc = new System.Xml.XmlDocument();
                ContentRevisionRenditionXmlDoc.LoadXml(ContentRevisionRenditionXML);
                    
                // XPath 1.0 has no upper-case function, so translate maps lower-case letters to
                // upper case to compare RENDITIONTYPE case-insensitively. SelectSingleNode takes
                // the first rendition of each type.
                ThumbnailRenditionNode = ContentRevisionRenditionXmlDoc.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='THUMBNAIL']]");
                if (ThumbnailRenditionNode != null)
                {
                    ContentRevisionRenditionThumbnailRenditionID = ThumbnailRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                }
                // An original rendition is required and its absence stops the method. Thumbnail
                // and preview are optional; a missing one leaves that current link empty after the
                // old one is removed.
                OriginalRenditionNode = ContentRevisionRenditionXmlDoc.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='ORIGINAL']]");
                if (OriginalRenditionNode != null)
                {
                    ContentRevisionRenditionOriginalRenditionID = OriginalRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ORIGINALRENDITIONNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                PreviewRenditionNode = ContentRevisionRenditionXmlDoc.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='PREVIEW']]");
                if (PreviewRenditionNode != null)
                {
                    ContentRevisionRenditionPreviewRenditionID = PreviewRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                }


                //XML FOR ORIGINAL RENDITION
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                // Second read of the original rendition, this time with its ACTUALFILE file entry.
                // That entry supplies the relative path and the media-server flag for the XMP
                // request sent after execution.
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "ASSETRENDITIONID";
                SearchObj.SortOrder = "ASC";

                SearchObj.Init("ASSETRENDITION", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID.ToString(), false, "ASSETRENDITION.CONTENTREVISION_RENDITION");
                SearchObj.AddFilter("RENDITIONTYPE", "EQUALTO", "Original", false, "ASSETRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "ASSETRENDITION");
                SearchObj.AddFields("ENTITY", "ACTUALFILE", "ASSETRENDITION", true, false, true, default(OMFileTransferMode));
                
                ContentRevisionRenditionXML = null;
                ErrorXML = SearchObj.DoSearch(ref ContentRevisionRenditionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ASSETRENDITIONNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }
                ContentRevisionRenditionXmlDoc.LoadXml(ContentRevisionRenditionXML);
                ContentRevisionNode = ContentRevisionRenditionXmlDoc.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION");

                if(ContentRevisionNode != null)
                {

                    ContentRevisionFileNode = ContentRevisionNode.SelectSingleNode(@"FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']/PATH");

                    if (ContentRevisionFileNode != null)
                        MediaRelativePath = ContentRevisionFileNode.InnerText;

                    MediaServerNode = ContentRevisionFileNode.ParentNode.SelectSingleNode("ONMEDIASERVER");
                    // ONMEDIASERVER is compared after ToUpper, so 'true' or 'True' yields the
                    // string flag "TRUE"; otherwise the flag stays "FALSE".
                    if(MediaServerNode !=null)
                    {
                        if(MediaServerNode.InnerText.ToUpper()=="TRUE")
                            IsFileOnMediaServer ="TRUE";
                    }   


                }


                // The new link is described by an ASSEMBLY element built from the relationship
                // type's metadata. It holds a new ASSEMBLYID, the container and contains type IDs,
                // and the relationship type ID and name copied from RELATIONSHIPTYPE. It also
                // holds TYPE ENTITY, then CONTAINSID as the revision and CONTAINERID as the asset.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("DIGITALASSET_CURRENTREVISION", out RelationshipType);
                if (ErrorXML == null)
                {
                    RelationshipTypeXmlDoc.LoadXml(RelationshipType);

                    /*This Node holds the value of the relation type
                     */
                    RelationshipTypeNode = RelationshipTypeXmlDoc.SelectSingleNode("RELATIONSHIPTYPE");

                    if (RelationshipTypeNode != null)
                    {
                        AssemblyNode = RelationshipTypeXmlDoc.CreateElement("ASSEMBLY");

                        AssemblyIDNode = RelationshipTypeXmlDoc.CreateElement("ASSEMBLYID");

                        // Each ASSEMBLY gets its own new ID, so this method draws one ID for the
                        // revision link and one per rendition link it creates, up to four in all.
                        UniqueID.Read(ref CurrentUniqueID);
                        AssemblyIDInt = CurrentUniqueID;
                        AssemblyIDNode.InnerText = AssemblyIDInt.ToString();

                        AssemblyNode.AppendChild(AssemblyIDNode);

                        ContainerNode = RelationshipTypeXmlDoc.CreateElement("CONTAINERTYPEID");
                        ContainerNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        AssemblyNode.AppendChild(ContainerNode);

                        ContainsNode = RelationshipTypeXmlDoc.CreateElement("CONTAINSTYPEID");
                        ContainsNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        AssemblyNode.AppendChild(ContainsNode);


                        RelationshipTypeIDNode = RelationshipTypeXmlDoc.CreateElement("RELATIONSHIPTYPEID");
                        RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        AssemblyNode.AppendChild(RelationshipTypeIDNode);

                        RelationNode = RelationshipTypeXmlDoc.CreateElement("RELATIONSHIPTYPE");
                        RelationNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        AssemblyNode.AppendChild(RelationNode);

                        TypeNode = RelationshipTypeXmlDoc.CreateElement("TYPE");
                        TypeNode.InnerText = "ENTITY";
                        AssemblyNode.AppendChild(TypeNode);


                        ContainsIDNode = RelationshipTypeXmlDoc.CreateElement("CONTAINSID");
                        ContainsIDNode.InnerText = ContentRevisionID.ToString();
                        AssemblyNode.AppendChild(ContainsIDNode);

                        ContainerIDNode = RelationshipTypeXmlDoc.CreateElement("CONTAINERID");
                        ContainerIDNode.InnerText = DigitalAssetID.ToString();
                        AssemblyNode.AppendChild(ContainerIDNode);

                    }
                }
                else
                {
                    // A failed relationship-type read stops the method with RELATIONSHIPREADFAILED
                    // before the queue is executed.
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RELATIONSHIPREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                // Removals are queued before any ASSOCIATEINSTANCE, so within the batch the old
                // current links come ahead of the new ones.
                OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                OperObj.AddParameter("CONTAINSID", CurrentContentRevisionID);
                OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTREVISION");
                QMQueueObj.AddOperation(OperObj);

                // Only rendition links that exist on the asset are removed. The revision link is
                // removed without a check because a missing current revision already stopped the
                // method.
                if (CurrentRenditionID != null)
                {
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                    OperObj.AddParameter("CONTAINSID", CurrentRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                    QMQueueObj.AddOperation(OperObj);
                }
                if (OriginalRenditionID != null)
                {
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                    OperObj.AddParameter("CONTAINSID", OriginalRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTORIGINALRENDITION");
                    QMQueueObj.AddOperation(OperObj);
                }
                if (PreviewRenditionID != null)
                {
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                    OperObj.AddParameter("CONTAINSID", PreviewRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTPREVIEWRENDITION");
                    QMQueueObj.AddOperation(OperObj);
                }


                // Links the target revision as the asset's current revision using the ASSEMBLY
                // built above.
                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
                QMQueueObj.AddOperation(OperObj);

                // RelationshipTypeXmlDoc is replaced here and reloaded for each rendition type.
                // Each ASSEMBLY's OuterXml is taken as a string when its operation is built, so
                // reloading the document for the next type leaves earlier queued operations
                // unchanged.
                RelationshipTypeXmlDoc = new System.Xml.XmlDocument();
                System.Xml.XmlNode TempNode=null;
                // Each rendition present in the target revision gets a current-rendition ASSEMBLY
                // built like the revision link, with CONTAINSID set to that rendition's ID.
                // Example: a revision with original 21 and preview 22 but no thumbnail gets two
                // ASSOCIATEINSTANCE operations. The asset then ends up with no current thumbnail
                // link.
                if (ContentRevisionRenditionThumbnailRenditionID != null)
                {
                    ErrorXML = CommonFunctionsObj.getRelationshipByName("DIGITALASSET_CURRENTTHUMBNAILRENDITION", out RelationshipType);
                    if (ErrorXML == null)
                    {
                        RelationshipTypeXmlDoc.LoadXml(RelationshipType);

                        /*This Node holds the value of the relation type
                         */
                        RelationshipTypeNode = RelationshipTypeXmlDoc.SelectSingleNode("RELATIONSHIPTYPE");

                        if (RelationshipTypeNode != null)
                        {
                            TempNode = RelationshipTypeXmlDoc.CreateElement("ASSEMBLY");

                            AssemblyIDNode = RelationshipTypeXmlDoc.CreateElement("ASSEMBLYID");
                            UniqueID.Read(ref CurrentUniqueID);
                            AssemblyIDInt = CurrentUniqueID;
                            AssemblyIDNode.InnerText = AssemblyIDInt.ToString();

                            TempNode.AppendChild(AssemblyIDNode);

                            ContainerNode = RelationshipTypeXmlDoc.CreateElement("CONTAINERTYPEID");
                            ContainerNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                            TempNode.AppendChild(ContainerNode);

                            ContainsNode = RelationshipTypeXmlDoc.CreateElement("CONTAINSTYPEID");
                            ContainsNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                            TempNode.AppendChild(ContainsNode);


                            RelationshipTypeIDNode = RelationshipTypeXmlDoc.CreateElement("RELATIONSHIPTYPEID");
                            RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                            TempNode.AppendChild(RelationshipTypeIDNode);

                            RelationNode = RelationshipTypeXmlDoc.CreateElement("RELATIONSHIPTYPE");
                            RelationNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                            TempNode.AppendChild(RelationNode);

                            TypeNode = RelationshipTypeXmlDoc.CreateElement("TYPE");
                            TypeNode.InnerText = "ENTITY";
                            TempNode.AppendChild(TypeNode);


                            ContainsIDNode = RelationshipTypeXmlDoc.CreateElement("CONTAINSID");
                            ContainsIDNode.InnerText = ContentRevisionRenditionThumbnailRenditionID;
                            TempNode.AppendChild(ContainsIDNode);

                            ContainerIDNode = RelationshipTypeXmlDoc.CreateElement("CONTAINERID");
                            ContainerIDNode.InnerText = DigitalAssetID.ToString();
                            TempNode.AppendChild(ContainerIDNode);

                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RELATIONSHIPREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }
                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                    OperObj.AddParameter("INPUTXML", TempNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }
                // This ID is non-null here in practice, because a revision without an original
                // rendition already returned earlier.
                if (ContentRevisionRenditionOriginalRenditionID != null)
                {
                    ErrorXML = CommonFunctionsObj.getRelationshipByName("DIGITALASSET_CURRENTORIGINALRENDITION", out RelationshipType);
                    if (ErrorXML == null)
                    {
                        RelationshipTypeXmlDoc.LoadXml(RelationshipType);

                        /*This Node holds the value of the relation type
                         */
                        RelationshipTypeNode = RelationshipTypeXmlDoc.SelectSingleNode("RELATIONSHIPTYPE");

                        if (RelationshipTypeNode != null)
                        {
                            TempNode = RelationshipTypeXmlDoc.CreateElement("ASSEMBLY");

                            AssemblyIDNode = RelationshipTypeXmlDoc.CreateElement("ASSEMBLYID");

                            UniqueID.Read(ref CurrentUniqueID);
                            AssemblyIDInt = CurrentUniqueID;
                            AssemblyIDNode.InnerText = AssemblyIDInt.ToString();
                            TempNode.AppendChild(AssemblyIDNode);

                            ContainerNode = RelationshipTypeXmlDoc.CreateElement("CONTAINERTYPEID");
                            ContainerNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                            TempNode.AppendChild(ContainerNode);

                            ContainsNode = RelationshipTypeXmlDoc.CreateElement("CONTAINSTYPEID");
                            ContainsNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                            TempNode.AppendChild(ContainsNode);


                            RelationshipTypeIDNode = RelationshipTypeXmlDoc.CreateElement("RELATIONSHIPTYPEID");
                            RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                            TempNode.AppendChild(RelationshipTypeIDNode);

                            RelationNode = RelationshipTypeXmlDoc.CreateElement("RELATIONSHIPTYPE");
                            RelationNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                            TempNode.AppendChild(RelationNode);

                            TypeNode = RelationshipTypeXmlDoc.CreateElement("TYPE");
                            TypeNode.InnerText = "ENTITY";
                            TempNode.AppendChild(TypeNode);


                            ContainsIDNode = RelationshipTypeXmlDoc.CreateElement("CONTAINSID");
                            ContainsIDNode.InnerText = ContentRevisionRenditionOriginalRenditionID;
                            TempNode.AppendChild(ContainsIDNode);

                            ContainerIDNode = RelationshipTypeXmlDoc.CreateElement("CONTAINERID");
                            ContainerIDNode.InnerText = DigitalAssetID.ToString();
                            TempNode.AppendChild(ContainerIDNode);

                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RELATIONSHIPREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }

                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                    OperObj.AddParameter("INPUTXML", TempNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }
                if (ContentRevisionRenditionPreviewRenditionID != null)
                {
                    ErrorXML = CommonFunctionsObj.getRelationshipByName("DIGITALASSET_CURRENTPREVIEWRENDITION", out RelationshipType);
                    if (ErrorXML == null)
                    {
                        RelationshipTypeXmlDoc.LoadXml(RelationshipType);

                        /*This Node holds the value of the relation type
                         */
                        RelationshipTypeNode = RelationshipTypeXmlDoc.SelectSingleNode("RELATIONSHIPTYPE");

                        if (RelationshipTypeNode != null)
                        {
                            TempNode = RelationshipTypeXmlDoc.CreateElement("ASSEMBLY");

                            AssemblyIDNode = RelationshipTypeXmlDoc.CreateElement("ASSEMBLYID");
                            UniqueID.Read(ref CurrentUniqueID);
                            AssemblyIDInt = CurrentUniqueID;
                            AssemblyIDNode.InnerText = AssemblyIDInt.ToString();
                            TempNode.AppendChild(AssemblyIDNode);

                            ContainerNode = RelationshipTypeXmlDoc.CreateElement("CONTAINERTYPEID");
                            ContainerNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                            TempNode.AppendChild(ContainerNode);

                            ContainsNode = RelationshipTypeXmlDoc.CreateElement("CONTAINSTYPEID");
                            ContainsNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                            TempNode.AppendChild(ContainsNode);


                            RelationshipTypeIDNode = RelationshipTypeXmlDoc.CreateElement("RELATIONSHIPTYPEID");
                            RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                            TempNode.AppendChild(RelationshipTypeIDNode);

                            RelationNode = RelationshipTypeXmlDoc.CreateElement("RELATIONSHIPTYPE");
                            RelationNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                            TempNode.AppendChild(RelationNode);

                            TypeNode = RelationshipTypeXmlDoc.CreateElement("TYPE");
                            TypeNode.InnerText = "ENTITY";
                            TempNode.AppendChild(TypeNode);


                            ContainsIDNode = RelationshipTypeXmlDoc.CreateElement("CONTAINSID");
                            ContainsIDNode.InnerText = ContentRevisionRenditionPreviewRenditionID;
                            TempNode.AppendChild(ContainsIDNode);

                            ContainerIDNode = RelationshipTypeXmlDoc.CreateElement("CONTAINERID");
                            ContainerIDNode.InnerText = DigitalAssetID.ToString();
                            TempNode.AppendChild(ContainerIDNode);

                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RELATIONSHIPREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorStr;
                    }
                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                    OperObj.AddParameter("INPUTXML", TempNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }


                // The HASCHILDS update, all removals and the new links execute together. On
                // failure the XMP step below does not run.
                QMXML = QMQueueObj.Xml;

                ErrorXML = OMIObj.Execute(ref QMXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SETASCURRENTFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorStr;
                }

                // The XMP refresh runs only after the relations were executed. Its failure is
                // returned as an error even though the revision switch has already taken effect.
                if (CommonFunctions.IsXMPSupportRequired(TenantName))
                {
                    if (!string.IsNullOrEmpty(MediaRelativePath))
                    {
                        // GetXMPProcessor picks a metadata processor for the file path. An error
                        // string from it is returned directly without an entry in the collection,
                        // and an empty processor means no request is sent.
                        ErrorXML = CommonFunctionsObj.GetXMPProcessor(MediaRelativePath, ref MetadataProcessor);
                        if (ErrorXML != null)
                            return ErrorXML;

                        if (!string.IsNullOrEmpty(MetadataProcessor))
                        {
                            // The request is built by plain string concatenation. Only FILEPATH
                            // passes through TrimAndReplaceSpecialChars; the other values are
                            // inserted as they are.
                            StringBuilder InputXML = new StringBuilder(256);
                            MediaRequestRouter MediaReqRouterObj = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");
                            InputXML.Append("<INPUT>");
                            InputXML.Append("<USERID>" + UserID + "</USERID>");
                            InputXML.Append("<SESSIONID>" + SessionID + "</SESSIONID>");
                            InputXML.Append("<TENANTNAME>" + TenantName + "</TENANTNAME>");
                            InputXML.Append("<LANGUAGE>" + Language + "</LANGUAGE>");
                            InputXML.Append("<OPERATION>UPDATE_FACETINFO_FROM_FILEINFO</OPERATION>");
                            InputXML.Append("<DIGITALASSETID>" + DigitalAssetID + "</DIGITALASSETID>");
                            InputXML.Append("<FILEPATH>" + ALCommon.TrimAndReplaceSpecialChars(MediaRelativePath) + "</FILEPATH>");
                            InputXML.Append("<METADATAPROCESSOR>" + MetadataProcessor + "</METADATAPROCESSOR>");
                            InputXML.Append("<ISFILEONMEDIASERVER>" + IsFileOnMediaServer + "</ISFILEONMEDIASERVER>");
                            InputXML.Append("</INPUT>");
                            // Sent to the XMPProcessor target. Any non-empty reply counts as
                            // failure and is wrapped under STAMPING_XMPUPDATEREQUEST_FAILED.
                            ErrorXML = MediaReqRouterObj.SendRequestToMediaProcessor(InputXML.ToString(), "XMPProcessor", "1", null);
                            if (!string.IsNullOrEmpty(ErrorXML))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_XMPUPDATEREQUEST_FAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as access to a node missing from a search result, are logged
                // and reported as SETASCURRENTFAILED. If one is thrown after Execute, the relation
                // changes have already been applied.
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SETASCURRENTFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", e, null);
                ErrorStr = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, ErrorStr);
                ErrorStr = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorStr;
            }
            // Returned on success as well, as in creation and deletion; only UpdateContentRevision
            // returns null.
            return ALEngineErrorObj.ErrorCollectionXML;

        }

    }
}
