/*
 * Records rendition files against digital-asset content revisions, renders resized or cropped
 * copies on demand, and builds cached low-resolution JPEGs for tagged assets, graphic elements and
 * uploaded files. Create and update both work the same way. They find the owning digital asset and
 * its section, check modify permission against the section's security policy, and measure the file
 * against vault free space. They then derive a rendition name, fill in dimensions through a media
 * processor, write the record through the object manager, and adjust the vault's used disk space.
 * Low-resolution generation sends each file through the file-path overload of DynamicRendering,
 * which reads the public ProcessingConditions field once and then clears it. Every method appends
 * failures to one error collector created in the constructor and returns that collector's XML.
 */
using System;
using System.Data;
using System.Configuration;
using System.Xml;
using System.Text;
using System.IO;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper;
//using Welbeza.Controls.FormManager.FormHelper;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Engine bound to one user, language and tenant through the base constructor. The fields below
    /// are scratch objects that each method overwrites as it goes, so one instance should not run
    /// two of these methods at the same time.
    /// </summary>
    public class AssetRendition : ALBaseEngine
    {
        # region "Private Members"
        /// <summary>
        /// Operation queue rebuilt before each object-manager call. Its Xml property becomes the
        /// request string passed by ref to OMInterface.Execute.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        /// <summary>
        /// Single create or update operation wrapped into QMQueueObj. It carries the rendition or
        /// vault XML as its INPUTXML parameter.
        /// </summary>
        private Operation OperObj = null;
        /// <summary>
        /// Object-manager entry point used for hierarchical reads and for executing queued create
        /// and update operations. Several methods replace it with a fresh instance before each
        /// Execute.
        /// </summary>
        private Welbeza.Framework.OMInterface OMIObj = null;
        /// <summary>
        /// Last error string returned by a search, object-manager call, file operation or render.
        /// It is shared across methods, so generateLowResolutionFile sees the value
        /// DynamicRendering left in it.
        /// </summary>
        private string ErrorXML = null;
        /// <summary>
        /// Search builder recreated for each lookup. Init chooses the target entity, AddFilter and
        /// AddFields shape the query, and DoSearch fills a result string by ref.
        /// </summary>
        private SearchHelper SearchObj = null;
        /// <summary>
        /// Error collector created once per instance. Each failing step calls AppendError, and
        /// methods return its ErrorCollectionXML as their error message.
        /// </summary>
        private ALEngineError ALEngineErrorObj = null;
        /// <summary>
        /// Section helper whose IsAccessAllowed decides modify permission from a section owner's ID
        /// and the section's policy details.
        /// </summary>
        private Section SectionObj = null;
        /// <summary>
        /// Extra conditions for the next file-path render. DynamicRendering copies this value into
        /// the renderer and then sets it back to null, so a caller must set it immediately before
        /// each call.
        /// </summary>
        public string ProcessingConditions = null;

        # endregion


        #region "Public Methods"

        /// <summary>
        /// The Section helper is built here with the same user, language and tenant as the engine,
        /// so permission checks run in the caller's context.
        /// </summary>
        public AssetRendition(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            SectionObj = new Section(UserID, Language, TenantName);
        }

        /***********************************************************************************************
        	 * Description          : To Save the Assets Rendition details in database 
        	 *                        and copy the Rendition file to return Vault
             * Parameters           : RenditionXML [IN]         - Input Xml consists of ASSETRENDITION details   
             * Return Value         : Error Message
        **********************************************************************************************/
        public string CreateAssetRendition(ref string RenditionXML)
        {
            // RenditionXML must hold an ASSETRENDITION root with CONTENTREVISION_RENDITION, NAME,
            // RENDITIONTYPE and a FILESYSTEM/FILE containing PATH. On success the argument is
            // replaced by the object manager's create result, run through processReturnXML, and
            // null is returned. A failed check below returns the error collection XML, except a
            // failed XMP processor lookup, which returns its raw error string.
            String InputXML = null;
            String ReturnMessage = null;
            String VaultDiskSpaceXML = null;
            XmlNode ContentRevisionNode = null;
            String ContentRevisionID = null;
            XmlNode AssetRenditionNode = null;
            String CurrentContentRevisionID = null;

            XmlNode DigitalAssetIDNode = null;
            String DigitalAssetID = null;

            XmlNode SecurityPloicyNode = null;
            String SectionXML = null;
            XmlDocument SectionDoc = null;

            XmlNode SectionIDNode = null;
            String SectionID = null;

            XmlNode VaultNode = null;
            string RenditionFilePath = null;
            
            XmlDocument DigitalAssetDoc = null;
            XmlNode OwnerIDNode = null;
            XmlDocument RenditionDoc = null;
            XmlNode NewFileSizeNode = null;
            XmlNode AssetRenditionIDNode = null;
            UInt64 AssetRenditionID = 0;
            StringBuilder RenditionName = new StringBuilder();
            String FilePath = null;
            String Extension = null;
            XmlNode FileNode = null;
            XmlNode CurrentThumbnailRenditionNode = null;
            XmlNode CurrentPreviewRenditionNode = null;
            String RenditionType = null;
            String FileFormat = null;
            UInt64 RenditionFileSize = 0;
            XmlNode EmptyNode = null;
            string UpdateVaultDiskSpace = null;
            Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            CommonFunctions CommonFunctionsObj = null;

            bool IsMediaServerActived = false;
            StringBuilder fileInputXml = null;
            MediaRequestRouter mediaRequestRouterInstance;
            string processors = null;

            try
            {
		        DigitalAssetDoc = new XmlDocument();
		        RenditionName = new StringBuilder();

                CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);

                // Malformed input makes LoadXml throw XmlException. The catch at the end reports
                // it as a rendition creation failure.
                DigitalAssetDoc.LoadXml(RenditionXML);

                AssetRenditionNode = DigitalAssetDoc.SelectSingleNode("ASSETRENDITION");
                // A missing CONTENTREVISION_RENDITION element makes the next line throw
                // NullReferenceException, which ends in the same catch.
                ContentRevisionNode = AssetRenditionNode.SelectSingleNode("CONTENTREVISION_RENDITION");
                ContentRevisionID = ContentRevisionNode.InnerText;

                //Fetch DigitalAssetID the Current ContentRevisionID of DigitalAsset
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                // First lookup: finds the digital asset that owns this content revision through
                // the DIGITALASSET_CONTENTREVISION relationship. It also pulls the asset's current
                // revision ID, so later steps can tell whether the rendition belongs to the latest
                // version. The result is capped at one row, sorted ascending by DIGITALASSETID.
                SearchObj.Init(AssetConstants.DIGITALASSET, AssetConstants.ENTITY);
                SearchObj.AddFilter(AssetConstants.CONTENTREVISIONID, AssetConstants.EQUALTO, ContentRevisionID, false,
                                    "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "DIGITALASSETID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.AddFields(AssetConstants.DIGITALASSETID, AssetConstants.DIGITALASSET);
                SearchObj.AddFields(AssetConstants.CONTENTREVISIONID, "DIGITALASSET.DIGITALASSET_CURRENTREVISION");
                // DoSearch writes its result into the ref argument, so the variable is cleared
                // before reuse.
                InputXML = null;
                ErrorXML = SearchObj.DoSearch(ref InputXML);
                // A non-null ErrorXML means the search itself failed. An empty result is not
                // caught here; it shows up as a missing DIGITALASSET node just below.
                if (ErrorXML != null)
                {
                    //Raise unable to read the In welbezaMetaDataDB database
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETREADFAILED", GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }
		
                RenditionDoc = new XmlDocument();
                RenditionDoc.LoadXml(InputXML);
                // No matching asset means the revision ID in the input does not belong to any
                // digital asset, and the method stops before touching the vault.
                DigitalAssetIDNode = RenditionDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");
                if (DigitalAssetIDNode != null)
                {
                    DigitalAssetID = DigitalAssetIDNode.SelectSingleNode("DIGITALASSETID").InnerText;
                }
                else
                {
                    //Raise Digital fetching failed in the welbezaMetaDataDB database
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETNOTFOUND", GetType().ToString(), "CreateAssetRendition", null, null);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }

                //Fetch current ContentRevisionID
                CurrentThumbnailRenditionNode =
                    RenditionDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION");
                // CurrentThumbnailRenditionNode temporarily holds the asset's current
                // CONTENTREVISION node. The same variable is reused later for the new thumbnail
                // relation element.
                if (CurrentThumbnailRenditionNode != null)
                {
                    CurrentContentRevisionID = CurrentThumbnailRenditionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                }
                else
                {
                    //Raise Digital fetching failed in the welbezaMetaDataDB database
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_CURRENTCONTENTREVISIONNOTFOUND", GetType().ToString(), "CreateAssetRendition", null, null);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }
		
                //Fetch SecurityPolicyID of the Section
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                // Second lookup: finds the section that contains the asset. One hierarchical
                // result brings back the section's security policy, its vault and its owner's
                // USERID.
                SearchObj.Init(AssetConstants.SECTION, AssetConstants.ENTITY);
                SearchObj.AddFilter("DIGITALASSETID", AssetConstants.EQUALTO, DigitalAssetID, false,
                                    "SECTION.SECTION_DIGITALASSET");
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.AddFields(AssetConstants.ENTITY, null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields(AssetConstants.ENTITY, null, "SECTION.SECTION_VAULT");
                SearchObj.AddFields(AssetConstants.USERID, "SECTION.SECTION_OWNER");
                SectionXML = null;
                ErrorXML = SearchObj.DoSearch(ref SectionXML);
                if (ErrorXML != null)
                {
                    //Raise unable to read the In welbezaMetaDataDB database
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECTIONREADFAILED", GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }
                SectionDoc = new XmlDocument();
                SectionDoc.LoadXml(SectionXML);
                // The code assumes at least one section. With none, SectionIDNode is null and the
                // next line throws, which the catch reports.
                SectionIDNode = SectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                SectionID = SectionIDNode.SelectSingleNode("SECTIONID").InnerText;
                // The policy may be absent here. That case is reported only after the owner check
                // below, so the owner error takes precedence.
                SecurityPloicyNode = SectionIDNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

                //Fetch Vault path
                VaultNode = SectionIDNode.SelectSingleNode("SECTION_VAULT/VAULT");
                // The vault's MOUNTPOINT is later set as the MountPoint attribute of the
                // ACTUALFILE node. A section without a vault stops creation with VAULTNOTFOUND.
                if (VaultNode != null)
                    RenditionFilePath = VaultNode.SelectSingleNode("MOUNTPOINT").InnerText;
                else
                {
                    //Raise no vault found error message
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_VAULTNOTFOUND", GetType().ToString(), "CreateAssetRendition", null, null);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }

                OwnerIDNode = SectionIDNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                // Checks run in a fixed order: missing owner, then missing policy, then
                // permission. The permission test passes the section owner's USERID, not the
                // engine's own UserID, together with the POLICYDETAILS inner XML and the
                // DW_MODIFY_PERMISSION privilege.
                if (OwnerIDNode != null)
                {
                    if (SecurityPloicyNode != null)
                    {
                        if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, SecurityPloicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                        {
                            //Raise no Modify Permission to user in the MessageContainer
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ACCESSDENIED", GetType().ToString(), "CreateAssetRendition", null, null);
                            ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnMessage;
                        }
                    }
                    else
                    {
                        //Raise No Security Policy were found associated with the section
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECURITYPOLICYNOTFOUND", GetType().ToString(), "CreateAssetRendition", null, null);
                        ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnMessage;
                    }
                }
                else
                {
                    //Raise the no owner information found in the section
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECTIONOWNERNOTFOUND", GetType().ToString(), "CreateAssetRendition", null, null);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }
               
                // Takes the first FILESYSTEM/FILE of the input without filtering on FIELDNAME. The
                // ACTUALFILE lookup further down does filter on it.
                EmptyNode = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE");
               
                // Checking for copying to media server.
                IsMediaServerActived = CommonFunctionsObj.CheckforUsingMediaServer(VaultNode, ref EmptyNode);
                FilePath = EmptyNode.SelectSingleNode("PATH").InnerText;

                DirectoryOperationsObj = new Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations(UserID, Language, TenantName, IsMediaServerActived);

                // RenditionFileSize is filled by ref. The same figure drives the free-space check,
                // the FILESIZE element and the ADD to the vault's used disk space.
                ErrorXML = DirectoryOperationsObj.GetFileSize(FilePath, ref RenditionFileSize);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_GETFILESIZE", GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }

                // When the vault cannot hold the file, DISKISFULL is appended and the whole save
                // branch is skipped. No record is written and the vault total is left unchanged.
                if (!Vault.CheckIfDiskSpaceAvailable(RenditionFileSize, ref VaultNode))
                {
                    //Raise Vault is full in MessageContainer
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DISKISFULL", GetType().ToString(), "CreateAssetRendition", null, null);
                }
                else
                {
                    // A FILESIZE sent by the caller is kept as is; only a missing one is filled
                    // with the measured size. UpdateAssetRendition instead always overwrites it.
                    if (AssetRenditionNode.SelectSingleNode("FILESIZE") == null)
                    {
                        NewFileSizeNode = DigitalAssetDoc.CreateElement(AssetConstants.FILESIZE);
                        NewFileSizeNode.InnerText = RenditionFileSize.ToString();
                        AssetRenditionNode.AppendChild(NewFileSizeNode);
                    }

                    //Set the unique name for the file
                    if (AssetRenditionNode.SelectSingleNode("ASSETRENDITIONID") == null)
                    {
                        AssetRenditionIDNode = DigitalAssetDoc.CreateElement("ASSETRENDITIONID");
                        UniqueID.Read(ref AssetRenditionID);
                        AssetRenditionIDNode.InnerText = AssetRenditionID.ToString();
                        AssetRenditionNode.AppendChild(AssetRenditionIDNode);
                    }
                    // RenditionName is emptied before building so the name format below is the
                    // only content.
                    RenditionName.Remove(0, RenditionName.Length);
                    String originalname = AssetRenditionNode.SelectSingleNode("NAME").InnerText;
                    // GetFileFormat returns the rendition's FILEFORMAT, or derives one from the
                    // file path and writes it into the node as a side effect. An empty result
                    // sends naming to the extension of NAME instead.
                    Extension = GetFileFormat(ref AssetRenditionNode, FilePath);
                    RenditionType = AssetRenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText;
                    // Thumbnails always get "JPEG" as their format, whatever the file says, so
                    // their names and the format passed to GetRenditionAttributes match the
                    // generated thumbnail.
                    if (RenditionType.ToUpper() == "THUMBNAIL") Extension = "JPEG"; //Setting thme extension as jpeg.  Since Media server also setting extension as JPEG for these renditions.
                                     
                    // Example: NAME "logo.png", type PREVIEW, ID 4512 and no format gives
                    // FileFormat "png" and the name "logo.png.PREVIEW.4512.png".
                    if (String.IsNullOrEmpty(Extension))
                    {
                        // Extension is not found. Hence using the extension from the name.
                        FileFormat = string.Empty;
                        if (originalname.Contains("."))
                        {
                            // Path.GetExtension returns the last extension with its dot, e.g.
                            // "a.b.png" gives ".png", and the Substring keeps only "png".
                            FileFormat = Path.GetExtension(originalname);
                            FileFormat = FileFormat.Substring(FileFormat.LastIndexOf('.') + 1);
                        }
                        // A NAME without any extension drops the fourth part. For example "logo"
                        // becomes "logo.PREVIEW.4512".
                        if (FileFormat == "")
                            RenditionName.AppendFormat("{0}.{1}.{2}", originalname
                                                                    , RenditionType
                                                                    , AssetRenditionNode.SelectSingleNode(AssetConstants.ASSETRENDITIONID).InnerText);
                        else
                            RenditionName.AppendFormat("{0}.{1}.{2}.{3}", originalname
                                                                        , RenditionType
                                                                        , AssetRenditionNode.SelectSingleNode(AssetConstants.ASSETRENDITIONID).InnerText
                                                                        , FileFormat);
                    }
                    else
                    {
                        // FileFormat takes the resolved format so GetRenditionAttributes looks up
                        // the same file format. For example "logo.png" with format PNG becomes
                        // "logo.png.PREVIEW.4512.PNG".
                        FileFormat = Extension;
                        /* Bug#: 39632 - Naming Convention for Low Resolution Rendition   */
                        RenditionName.AppendFormat("{0}.{1}.{2}.{3}", originalname
                                                                    , RenditionType
                                                                    , AssetRenditionNode.SelectSingleNode(AssetConstants.ASSETRENDITIONID).InnerText
                                                                    , Extension);
                    }

                    // NAME is overwritten with the generated name. FILENAME and the ACTUALFILE
                    // node's NAME are then set to the same string, so all three agree in the
                    // stored record.
                    AssetRenditionNode.SelectSingleNode("NAME").InnerText = RenditionName.ToString();

                    XmlNode fileNameNode;
                    // FILENAME is created when absent and overwritten when present, so the
                    // caller's value never survives.
                    fileNameNode = AssetRenditionNode.SelectSingleNode("FILENAME");
                    if (fileNameNode == null) {
                        fileNameNode = DigitalAssetDoc.CreateElement("FILENAME");
                        fileNameNode.InnerText = RenditionName.ToString();
                        AssetRenditionNode.AppendChild(fileNameNode);
                    }else
                        fileNameNode.InnerText = RenditionName.ToString();

                    // Only the file node whose FIELDNAME equals ACTUALFILE gets the vault mount
                    // point and goes through UpdateFileNode with the vault node. If that node is
                    // missing, these steps are skipped.
                    FileNode = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='" + AssetConstants.ACTUALFILE + "']");
                    if (FileNode != null)
                    {
                        ((XmlElement)FileNode).SetAttribute("MountPoint", RenditionFilePath);
                        
                        // FileNode is passed by ref, so NAME is set on whatever node
                        // UpdateFileNode leaves. An error here aborts before the record is
                        // created.
                        ErrorXML = CommonFunctionsObj.UpdateFileNode(ref FileNode, VaultNode); 
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_MOVEFILE", GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                            ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnMessage;
                        }
                        FileNode.SelectSingleNode("NAME").InnerText = RenditionName.ToString();
                    }
                        
                    // Renditions of older revisions never become the asset's current thumbnail or
                    // preview. Only when the rendition's revision equals the asset's current
                    // revision are relation elements added.
                    if (CurrentContentRevisionID == ContentRevisionID)
                    {
                        if (RenditionType.ToUpper() == "THUMBNAIL")
                        {
                            //Set the new Thumbnail Rendition as the Current Thumbnail Rendition of DigitalAsset
                            if (AssetRenditionNode.SelectSingleNode(AssetConstants.DIGITALASSET_CURRENTTHUMBNAILRENDITION) == null)
                            {
                                // The relation element carries TYPE RELATION, PARENTID TRUE and
                                // the digital asset ID as text. An element already present in the
                                // input is left untouched.
                                CurrentThumbnailRenditionNode = DigitalAssetDoc.CreateElement(AssetConstants.DIGITALASSET_CURRENTTHUMBNAILRENDITION);
                                ((XmlElement)CurrentThumbnailRenditionNode).SetAttribute("TYPE", "RELATION");
                                ((XmlElement)CurrentThumbnailRenditionNode).SetAttribute("PARENTID", "TRUE");
                                CurrentThumbnailRenditionNode.InnerText = DigitalAssetID;
                                AssetRenditionNode.AppendChild(CurrentThumbnailRenditionNode);
                            }
                        }
                        if (RenditionType.ToUpper() == "PREVIEW")
                        {
                            //Set the new Preview Rendition as the Current Preview Rendition of DigitalAsset
                            if (AssetRenditionNode.SelectSingleNode(AssetConstants.DIGITALASSET_CURRENTPREVIEWRENDITION) == null)
                            {
                                CurrentPreviewRenditionNode = DigitalAssetDoc.CreateElement(AssetConstants.DIGITALASSET_CURRENTPREVIEWRENDITION);
                                ((XmlElement)CurrentPreviewRenditionNode).SetAttribute("TYPE", "RELATION");
                                ((XmlElement)CurrentPreviewRenditionNode).SetAttribute("PARENTID", "TRUE");
                                CurrentPreviewRenditionNode.InnerText = DigitalAssetID;
                                AssetRenditionNode.AppendChild(CurrentPreviewRenditionNode);
                            }
                        }
                    }
                    
                    // Fills HEIGHT, WIDTH, DEPTH and DPI through a media processor when HEIGHT or
                    // WIDTH is missing. A non-empty return aborts creation before anything is
                    // written.
                    ReturnMessage = GetRenditionAttributes(FilePath, FileFormat, RenditionType, ref AssetRenditionNode, ref DigitalAssetDoc);
                    if (!string.IsNullOrEmpty(ReturnMessage))
                    {
                        return ReturnMessage;
                    }

                    // The enriched ASSETRENDITION node, with FILESIZE, ID, names, format,
                    // relations and dimensions, becomes the CREATEDATA payload.
                    RenditionXML = AssetRenditionNode.OuterXml;

                    // A one-operation queue is serialised to XML. Execute takes it by ref and
                    // replaces it with the object manager's response, which becomes the new
                    // RenditionXML.
                    QMQueueObj = new OperationQueue(false);
                    OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                    OperObj = new Operation(AssetConstants.ENTITY, AssetConstants.CREATEDATA);
                    OperObj.AddParameter(AssetConstants.INPUTXML, RenditionXML);
                    QMQueueObj.AddOperation(OperObj);
                    InputXML = QMQueueObj.Xml;
                    ErrorXML = OMIObj.Execute(ref InputXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONCREATIONFAILED", GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                        ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnMessage;
                    }
                    RenditionXML = InputXML;

                    // The UpdateVaultDiskSpace attribute defaults to TRUE. Only the text FALSE, in
                    // any case, skips the vault update: "false" skips it, "no" does not.
                    UpdateVaultDiskSpace = ((XmlElement)(AssetRenditionNode)).GetAttribute("UpdateVaultDiskSpace");
                    if (string.IsNullOrEmpty(UpdateVaultDiskSpace)) UpdateVaultDiskSpace = "TRUE";

                    if (string.Compare(UpdateVaultDiskSpace, "FALSE", true) != 0)
                    {
                        //Getting the updated vaullt totalusedDiskSpace xml
                        ErrorXML = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(VaultNode.SelectSingleNode("VAULTID").InnerText, RenditionFileSize, "ADD", ref VaultDiskSpaceXML);
                        if (string.IsNullOrEmpty(ErrorXML))
                        {
                            QMQueueObj = new OperationQueue(false);
                            OperObj = new Operation(AssetConstants.ENTITY, AssetConstants.UPDATE);
                            OperObj.AddParameter(AssetConstants.INPUTXML, VaultDiskSpaceXML);
                            QMQueueObj.AddOperation(OperObj);
                            InputXML = QMQueueObj.Xml;
                            ErrorXML = OMIObj.Execute(ref InputXML);
                            if (ErrorXML != null)
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_UPDATEVAULTTOTALUSEDDISKSPACEFAILED", GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                                ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                                return ReturnMessage;
                            }
                        }
                    }
                    // processReturnXML reshapes the create response before it is handed back
                    // through the ref argument. It runs only on the save branch.
                    RenditionXML = CommonFunctions.processReturnXML(RenditionXML, AssetConstants.CREATEDATA);
                }

                //For Adobe XMP
                // don't update XMP for versions !!
                if (RenditionType.ToUpper() == "ORIGINAL" && !String.IsNullOrEmpty(FilePath) && ContentRevisionID == CurrentContentRevisionID)
                {
                    // XMP metadata is refreshed only for ORIGINAL renditions with a file path that
                    // belong to the asset's current revision, and only when the tenant requires
                    // XMP support.
                    if (CommonFunctions.IsXMPSupportRequired(TenantName))
                    {
                        // Looks up the metadata processors for this file. An error is returned as
                        // is, without being added to the error collection.
                        ErrorXML = CommonFunctionsObj.GetXMPProcessor(FilePath, ref processors);

                        if (ErrorXML != null)
                            return ErrorXML;

                        // With no processor for this file type, the XMP request is skipped and the
                        // method returns null.
                        if (!String.IsNullOrEmpty(processors))
                        {
                            fileInputXml = new StringBuilder(256);
                            mediaRequestRouterInstance = new MediaRequestRouter(TenantName, UserID.ToString(),
                                                                                SessionID.ToString(), Language,
                                                                                "DAM");

                            // Values are concatenated without escaping, so the IDs, tenant,
                            // language, processor list and file path must not contain XML markup
                            // characters.
                            fileInputXml.Append("<INPUT>");
                            fileInputXml.Append("<USERID>" + UserID + "</USERID>");
                            fileInputXml.Append("<SESSIONID>" + SessionID + "</SESSIONID>");
                            fileInputXml.Append("<TENANTNAME>" + TenantName + "</TENANTNAME>");
                            fileInputXml.Append("<LANGUAGE>" + Language + "</LANGUAGE>");
                            fileInputXml.Append("<OPERATION>UPDATE_FACETINFO_FROM_FILEINFO</OPERATION>");
                            fileInputXml.Append("<DIGITALASSETID>" + DigitalAssetID + "</DIGITALASSETID>");
                            fileInputXml.Append("<METADATAPROCESSOR>" + processors + "</METADATAPROCESSOR>");
                            fileInputXml.Append("<FILEPATH>" + FilePath + "</FILEPATH>");
                            fileInputXml.Append("<ISFILEONMEDIASERVER>FALSE</ISFILEONMEDIASERVER>");
                            fileInputXml.Append("</INPUT>");

                            // The request goes to the XMPProcessor queue through the media request
                            // router. A non-empty reply is treated as failure and wrapped in the
                            // error collection.
                            ErrorXML = mediaRequestRouterInstance.SendRequestToMediaProcessor(fileInputXml.ToString(),
                                                                                              "XMPProcessor",
                                                                                              "1", null);

                            if (!string.IsNullOrEmpty(ErrorXML))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_XMPUPDATEREQUEST_FAILED",
                                                             GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are appended to the collector and logged through the
                // tenant's exception trace. The method then returns the collection, not the raw
                // exception XML.
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONCREATIONFAILED", GetType().ToString(), "CreateAssetRendition", ex, null);
                ReturnMessage = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, ReturnMessage);
                ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnMessage;
            }
            // Reaching the end returns null.
            return null;
        }


        /***********************************************************************************************
        	 * Description          : To Update the Assets Rendition details in database 
        	 *                        and copy the Rendition file to return Vault if any updations are there
             * Parameters           : RenditionXML [IN]         - Input Xml consists of ASSETRENDITION details   
             * Return Value         : Error Message
        **********************************************************************************************/
        public string UpdateAssetRendition(string RenditionXML)
        {
            // RenditionXML needs an ASSETRENDITION root with ASSETRENDITIONID, NAME and
            // RENDITIONTYPE. It is taken by value, so the caller never receives the updated XML.
            // Null is returned on success and error collection XML on the failures checked below.
            String InputXML = null;
            String ReturnMessage = null;
            XmlNode ContentRevisionNode = null;
            String ContentRevisionID = null;
            XmlNode AssetRenditionNode = null;
            String CurrentContentRevisionID = null;
            XmlNode FileSizeNode = null;
            XmlNode DigitalAssetIDNode = null;
            String DigitalAssetID = null;
            XmlDocument InputXMLDoc = null;

            XmlNode SecurityPloicyNode = null;
            String SectionXML = null;
            XmlDocument SectionDoc = null;

            XmlNode SectionIDNode = null;
            string SectionID = null;

            XmlNode VaultNode = null;
            
            XmlDocument DigitalAssetDoc = null;
            XmlNode OwnerIDNode = null;
            XmlNode FileNode = null;
            StringBuilder RenditionName = new StringBuilder();
            String FilePath = null;
            string Extension = null;
            String RenditionType = null;
            String OldFileSize = null;
            UInt64 RenditionFileSize = 0;
            XmlNode NewFileSizeNode = null;
            CommonFunctions CommonFunctionsObj = null;
            Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            String FileFormat = null;
            string StringBuilderND = null;
            ulong NDRenditionFileSize = 0;
            StringBuilder fileInputXml = null;
            MediaRequestRouter mediaRequestRouterInstance;
            string processors = null;

            bool IsMediaServerActived = false;
            XmlNode PathNode;

            try
            {
                DigitalAssetDoc = new XmlDocument();
                CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);

                // OMIObj is created up front because the first lookup uses its GetHierarchialData
                // rather than a SearchHelper.
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                DigitalAssetDoc.LoadXml(RenditionXML);

                AssetRenditionNode = DigitalAssetDoc.SelectSingleNode("ASSETRENDITION");
                
                // The rendition ID is required; without it the next lines throw and the catch
                // reports an update failure.
                string ssAssetrenditionId = AssetRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;

                // ISFILEUPDATED defaults by content. With a FILESYSTEM/FILE/PATH present it
                // becomes "TRUE", otherwise "FALSE".
                string fileUpdated = ((XmlElement)AssetRenditionNode).GetAttribute("ISFILEUPDATED", "");
                if (string.IsNullOrEmpty(fileUpdated))
                    fileUpdated = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE/PATH") != null ? "TRUE" : "FALSE";

                StringBuilder SearchXML = new StringBuilder(256);

                // Hand-built hierarchical search starting from the content revision linked to this
                // rendition through CONTENTREVISION_RENDITION. It returns the revision ID, the
                // owning asset ID, the asset's current revision ID and the rendition's stored
                // FILESIZE in one call. Authorization is turned off for this read.
                SearchXML.AppendFormat(@"<SEARCH>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETOBJECT>CONTENTREVISION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>ASSETRENDITIONID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>  
                                                            <RELATIONSHIPNAME>CONTENTREVISION_RENDITION</RELATIONSHIPNAME>    
                                                        </FILTER>
                                                    </FILTERLIST>		                                                
                                                    <SELECTLIST>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>CONTENTREVISIONID</FIELDNAME>
		                                                        <ALIAS>CONTENTREVISIONID</ALIAS>
	                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='DIGITALASSET_CONTENTREVISION'>
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
			                                                    <ALIAS>DIGITALASSETID</ALIAS>
		                                                    </EXPRESSION>
	                                                    </SELECTLIST>
                                                        <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'>
	                                                        <SELECTLIST>
		                                                        <EXPRESSION>
			                                                        <FIELDNAME>CONTENTREVISIONID</FIELDNAME>
			                                                        <ALIAS>CONTENTREVISIONID</ALIAS>
		                                                        </EXPRESSION>
	                                                        </SELECTLIST>
                                                        </RELATIONSHIP>   
                                                    </RELATIONSHIP>  
                                                    <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>FILESIZE</FIELDNAME>
			                                                    <ALIAS>FILESIZE</ALIAS>
		                                                    </EXPRESSION>
	                                                    </SELECTLIST>
                                                    </RELATIONSHIP>    
                                                </TARGETENTITY> 
                                            </SEARCH>",
                                           TenantName, Language, UserID, SessionID, ssAssetrenditionId);

                string contentRevisionResultXML = null;
                // The result is written by ref into contentRevisionResultXML. A non-null error
                // stops the update before any permission check.
                ErrorXML = OMIObj.GetHierarchialData(SearchXML.ToString(), ref contentRevisionResultXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETREADFAILED", GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }

                InputXMLDoc = new XmlDocument();
                InputXMLDoc.LoadXml(contentRevisionResultXML);
                ContentRevisionNode = InputXMLDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                if (ContentRevisionNode != null)
                {
                    // The nested asset and current-revision paths are assumed present. If either
                    // is missing, SelectSingleNode returns null and the InnerText read throws.
                    ContentRevisionID = ContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                    DigitalAssetIDNode = ContentRevisionNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/DIGITALASSET/DIGITALASSETID");
                    DigitalAssetID = DigitalAssetIDNode.InnerText;
                    CurrentContentRevisionID = ContentRevisionNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/DIGITALASSET" + 
                                                                                    "/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
                }
                else
                {
                    //Raise Digital Asset not found in welbezaMetaDataDB database
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_CONTENTREVISIONNOTFOUND", GetType().ToString(), "UpdateAssetRendition", null, null);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }

                // Reads the size stored before this update so it can be subtracted from the vault
                // total later.
                FileSizeNode = InputXMLDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION/FILESIZE");
                if (FileSizeNode != null && !string.IsNullOrEmpty(FileSizeNode.InnerText))
                {
                    OldFileSize = FileSizeNode.InnerText;
                    // TryParse leaves NDRenditionFileSize at 0 for non-numeric text. OldFileSize
                    // stays non-empty in that case, so a DELETE of 0 is still sent.
                    UInt64.TryParse(OldFileSize, out NDRenditionFileSize);
                    FileSizeNode = null;
                }

                //Fetch SecurityPolicyID of the Section
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                // Same section lookup as in CreateAssetRendition: policy, vault and owner of the
                // section holding the asset, one row, ascending SECTIONID.
                SearchObj.Init(AssetConstants.SECTION, AssetConstants.ENTITY);
                SearchObj.AddFilter("DIGITALASSETID", AssetConstants.EQUALTO, DigitalAssetID, false,
                                    "SECTION.SECTION_DIGITALASSET");
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.AddFields(AssetConstants.ENTITY, null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields(AssetConstants.ENTITY, null, "SECTION.SECTION_VAULT");
                SearchObj.AddFields(AssetConstants.USERID, "SECTION.SECTION_OWNER");
                SectionXML = null;
                ErrorXML = SearchObj.DoSearch(ref SectionXML);
                if (ErrorXML != null)
                {
                    //Raise unable to read the In welbezaMetaDataDB database
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECTIONREADFAILED", GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }

                SectionDoc = new XmlDocument();
                SectionDoc.LoadXml(SectionXML);
                SectionIDNode = SectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                SectionID = SectionIDNode.SelectSingleNode("SECTIONID").InnerText;
                SecurityPloicyNode = SectionIDNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

                //Fetch Vault
                VaultNode = SectionIDNode.SelectSingleNode("SECTION_VAULT/VAULT");

                OwnerIDNode = SectionIDNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                // Same precedence as create: missing owner, then missing policy, then the
                // DW_MODIFY_PERMISSION test with the section owner's USERID.
                if (OwnerIDNode != null)
                {
                    if (SecurityPloicyNode != null)
                    {
                        if (!SectionObj.IsAccessAllowed(OwnerIDNode.InnerText, SecurityPloicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, 
                                                        "DW_MODIFY_PERMISSION"))
                        {
                            //Raise no Modify Permission to user in the MessageContainer
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ACCESSDENIED", GetType().ToString(), "UpdateAssetRendition", null, null);
                            ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnMessage;
                        }
                    }
                    else
                    {
                        //Raise No Security Policy were found associated with the section
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECURITYPOLICYNOTFOUND", GetType().ToString(), "UpdateAssetRendition", null, null);
                        ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnMessage;
                    }
                }
                else
                {
                    //Raise the no owner information found in the section
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECTIONOWNERNOTFOUND", GetType().ToString(), "UpdateAssetRendition", null, null);
                    ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnMessage;
                }

                // Storage work runs when a new file path is supplied or the file is flagged as not
                // updated. With ISFILEUPDATED TRUE and no PATH, the record is not rewritten at
                // all.
                if (AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE/PATH") != null || String.Compare(fileUpdated, "False", true) == 0)
                {
                    bool IsDiskFullAndSetTheMaxDisk = false;
                    // Only a supplied path is measured. Without one, FilePath stays null and
                    // RenditionFileSize stays 0, so any later ADD to the vault total adds nothing.
                    if (AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE/PATH") != null)
                    {
                        PathNode = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE");
                        // PathNode is passed by ref, so PATH is read only after the media-server
                        // check has had a chance to replace it.
                        IsMediaServerActived = CommonFunctionsObj.CheckforUsingMediaServer(VaultNode, ref PathNode);
                        FilePath = PathNode.SelectSingleNode("PATH").InnerText;

                        DirectoryOperationsObj = new Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations(UserID, Language
                                                                                                                    , TenantName, IsMediaServerActived);
                        ErrorXML = DirectoryOperationsObj.GetFileSize(FilePath, ref RenditionFileSize);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_GETFILESIZE", GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                            ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnMessage;
                        }

                        // Unlike create, a full vault ends the update at once with DISKISFULL.
                        if (!Vault.CheckIfDiskSpaceAvailable(RenditionFileSize, ref VaultNode))
                        {
                            IsDiskFullAndSetTheMaxDisk = true;
                            //Raise Vault is full in MessageContainer
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DISKISFULL", GetType().ToString(), "UpdateAssetRendition", null, null);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                        else
                        {
                            // The stored FILESIZE always takes the newly measured size, whether or
                            // not the caller supplied one.
                            if ( AssetRenditionNode.SelectSingleNode("FILESIZE") == null)
                            {
                                NewFileSizeNode = DigitalAssetDoc.CreateElement(AssetConstants.FILESIZE);
                                NewFileSizeNode.InnerText = RenditionFileSize.ToString();
                                AssetRenditionNode.AppendChild(NewFileSizeNode);
                            }
                            else
                            {
                                AssetRenditionNode.SelectSingleNode("FILESIZE").InnerText = RenditionFileSize.ToString();
                            }
                        }
                    }
                    if (false == IsDiskFullAndSetTheMaxDisk)
                    {
                        //Set the unique name for the file
                        RenditionName.Remove(0, RenditionName.Length);
                        String originalname = AssetRenditionNode.SelectSingleNode("NAME").InnerText;
                        // With FilePath null and no FILEFORMAT in the node, GetFileFormat gets a
                        // null extension from Path.GetExtension and returns empty. Naming then
                        // falls back to the extension of NAME.
                        Extension = GetFileFormat(ref AssetRenditionNode, FilePath);
                        RenditionType = AssetRenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText;
                        // Thumbnails are named and probed as JPEG, as in create.
                        if (RenditionType.ToUpper() == "THUMBNAIL") Extension = "JPEG"; //Setting thme extension as jpeg.  Since Media server also setting extension as JPEG for these renditions.
                        // Checking if Extension is present in filepath.
                        if (Extension == "" || Extension == null)
                        {
                            FileFormat = string.Empty;
                            if (originalname.Contains("."))
                            {
                                FileFormat = Path.GetExtension(originalname);
                                FileFormat = FileFormat.Substring(FileFormat.LastIndexOf('.') + 1);
                            }
                            if (FileFormat == "")
                                RenditionName.AppendFormat("{0}.{1}.{2}", originalname
                                                                        , RenditionType
                                                                        , AssetRenditionNode.SelectSingleNode(AssetConstants.ASSETRENDITIONID).InnerText);
                            else
                                RenditionName.AppendFormat("{0}.{1}.{2}.{3}", originalname
                                                                            , RenditionType
                                                                            , AssetRenditionNode.SelectSingleNode(AssetConstants.ASSETRENDITIONID).InnerText
                                                                            , FileFormat);
                        }
                        else
                        {
                            // Uses the ID read at the start, which is the same ASSETRENDITIONID
                            // the other two formats read from the node. For example "logo.png"
                            // with format PNG and ID 4512 becomes "logo.png.PREVIEW.4512.PNG".
                            FileFormat = Extension;
                            /* Bug#: 39632 - Naming Convention for Low Resolution Rendition   */
                            RenditionName.AppendFormat("{0}.{1}.{2}.{3}", originalname
                                                                        , RenditionType
                                                                        , ssAssetrenditionId
                                                                        , Extension);
                        }

                        // NAME, FILENAME and the ACTUALFILE node's NAME all get the generated
                        // name, keeping them identical in the stored record.
                        AssetRenditionNode.SelectSingleNode("NAME").InnerText = RenditionName.ToString();

                        XmlNode fileNameNode;
                        fileNameNode = AssetRenditionNode.SelectSingleNode("FILENAME");
                        if (fileNameNode == null)
                        {
                            fileNameNode = DigitalAssetDoc.CreateElement("FILENAME");
                            fileNameNode.InnerText = RenditionName.ToString();
                            AssetRenditionNode.AppendChild(fileNameNode);
                        }
                        else
                            fileNameNode.InnerText = RenditionName.ToString();

                        FileNode = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='" + AssetConstants.ACTUALFILE + "']");
                        // Unlike create, the update path sets only NAME on the ACTUALFILE node. No
                        // MountPoint attribute or UpdateFileNode call is made here.
                        if (FileNode != null)
                        {
                            FileNode.SelectSingleNode("NAME").InnerText = RenditionName.ToString();
                        }
                        // Dimensions are re-read only when the file is flagged as updated, so a
                        // metadata-only update keeps the stored HEIGHT and WIDTH.
                        if (String.Compare(fileUpdated, "True", true) == 0)
                        {
                            ReturnMessage = GetRenditionAttributes(FilePath, FileFormat, RenditionType, ref AssetRenditionNode, ref DigitalAssetDoc);
                            if (!string.IsNullOrEmpty(ReturnMessage))
                            {
                                return ReturnMessage;
                            }
                        }

                        // The whole ASSETRENDITION node goes to the object manager as one
                        // UPDATEDATA operation. The vault total is adjusted only after it
                        // succeeds.
                        RenditionXML = AssetRenditionNode.OuterXml;
                        QMQueueObj = new OperationQueue(false);
                        OperObj = new Operation(AssetConstants.ENTITY, AssetConstants.UPDATEDATA);
                        OperObj.AddParameter(AssetConstants.INPUTXML, RenditionXML);
                        QMQueueObj.AddOperation(OperObj);
                        InputXML = QMQueueObj.Xml;
                        ErrorXML = OMIObj.Execute(ref InputXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONUPDATIONFAILED", GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                            ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnMessage;
                        }

                        QMQueueObj = new OperationQueue(false);
                        // Vault accounting runs only when the input carries a FILESYSTEM element.
                        // The old size is removed and the new one added, e.g. old 1000 and new
                        // 1500 gives DELETE 1000 then ADD 1500, a net +500.
                        if (AssetRenditionNode.SelectSingleNode("FILESYSTEM") != null)
                        {
                            if (!string.IsNullOrEmpty(OldFileSize))
                            {
                                // The DELETE of the old size is built and executed immediately in
                                // its own queue, separate from the ADD below.
                                ErrorXML = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(VaultNode.SelectSingleNode("VAULTID").InnerText, NDRenditionFileSize, "DELETE", ref StringBuilderND);
                                if (string.IsNullOrEmpty(ErrorXML))
                                {
                                    if (!string.IsNullOrEmpty(StringBuilderND))
                                    {
                                        QMQueueObj = new OperationQueue(false);
                                        OperObj = new Operation(AssetConstants.ENTITY, AssetConstants.UPDATE);
                                        OperObj.AddParameter(AssetConstants.INPUTXML, StringBuilderND);
                                        QMQueueObj.AddOperation(OperObj);
                                        // StringBuilderND is cleared so the ADD call below can
                                        // fill it afresh.
                                        StringBuilderND = null;
                                        InputXML = QMQueueObj.Xml;
                                        OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                                        ErrorXML = OMIObj.Execute(ref InputXML);
                                        if (ErrorXML != null)
                                        {
                                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_VAULTTOTLAUSEDDISKSPACEUPDATIONFAILED",
                                                                         GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                                            ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                                            return ReturnMessage;
                                        }
                                    }
                                }
                            }
                            // The ADD is only queued here. It is executed after the block together
                            // with any other queued work.
                            QMQueueObj = new OperationQueue(false);
                            ErrorXML = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(VaultNode.SelectSingleNode("VAULTID").InnerText, RenditionFileSize, "ADD", ref StringBuilderND);
                            if (string.IsNullOrEmpty(ErrorXML))
                            {
                                if (!string.IsNullOrEmpty(StringBuilderND))
                                {
                                    OperObj = new Operation(AssetConstants.ENTITY, AssetConstants.UPDATE);
                                    OperObj.AddParameter(AssetConstants.INPUTXML, StringBuilderND);
                                    QMQueueObj.AddOperation(OperObj);
                                }
                            }
                        }
                        // Executes whatever the queue holds. When there was no FILESYSTEM element
                        // or the ADD XML came back empty, the queue has no operation.
                        InputXML = QMQueueObj.Xml;
                        OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                        ErrorXML = OMIObj.Execute(ref InputXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_VAULTTOTLAUSEDDISKSPACEUPDATIONFAILED", GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                            ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnMessage;
                        }
                    }
                }

                //For Adobe XMP
                if (RenditionType != null && RenditionType.ToUpper() == "ORIGINAL" && !String.IsNullOrEmpty(FilePath) && ContentRevisionID == CurrentContentRevisionID)
                {
                    // XMP refresh runs under the same rule as create. RenditionType is null when
                    // the storage block was skipped, and the null check above covers that case.
                    if (CommonFunctions.IsXMPSupportRequired(TenantName))
                    {
                        // A processor lookup error is returned raw, without being added to the
                        // error collection.
                        ErrorXML = CommonFunctionsObj.GetXMPProcessor(FilePath, ref processors);

                        if (ErrorXML != null)
                            return ErrorXML;

                        if (!String.IsNullOrEmpty(processors))
                        {
                            fileInputXml = new StringBuilder(256);
                            mediaRequestRouterInstance = new MediaRequestRouter(TenantName, UserID.ToString(),
                                                                                SessionID.ToString(), Language,
                                                                                "DAM");

                            // Same unescaped request as in create. Values must not contain XML
                            // markup characters.
                            fileInputXml.Append("<INPUT>");
                            fileInputXml.Append("<USERID>" + UserID + "</USERID>");
                            fileInputXml.Append("<SESSIONID>" + SessionID + "</SESSIONID>");
                            fileInputXml.Append("<TENANTNAME>" + TenantName + "</TENANTNAME>");
                            fileInputXml.Append("<LANGUAGE>" + Language + "</LANGUAGE>");
                            fileInputXml.Append("<OPERATION>UPDATE_FACETINFO_FROM_FILEINFO</OPERATION>");
                            fileInputXml.Append("<DIGITALASSETID>" + DigitalAssetID + "</DIGITALASSETID>");
                            fileInputXml.Append("<METADATAPROCESSOR>" + processors + "</METADATAPROCESSOR>");
                            fileInputXml.Append("<FILEPATH>" + FilePath + "</FILEPATH>");
                            fileInputXml.Append("<ISFILEONMEDIASERVER>FALSE</ISFILEONMEDIASERVER>");
                            fileInputXml.Append("</INPUT>");

                            ErrorXML = mediaRequestRouterInstance.SendRequestToMediaProcessor(fileInputXml.ToString(),
                                                                                              "XMPProcessor",
                                                                                              "1", null);

                            if (!string.IsNullOrEmpty(ErrorXML))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_XMPUPDATEREQUEST_FAILED",
                                                             GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are recorded as update failures, logged for the tenant and returned
                // as the error collection.
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONUPDATIONFAILED", GetType().ToString(), 
                                             "UpdateAssetRendition", ex, null);
                ReturnMessage = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, ReturnMessage);
                ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnMessage;
            }
            return (null);
        }


        /***********************************************************************************************
        	 * Description          : To Get the Dynamic Rendition of the given Rendition    
             * Parameters           : AssetRenditionID    [IN]         - AssetRenditionID  
             *                        TargetHeight        [IN]         - Height of the target rendition
             *                        TargetWidth         [IN]         - Width of the target rendition
             *                        TargetDPI           [IN]         - DPI of the target rendition
             *                        TargetFormat        [IN]         - File format of target rendition
             *                        UseLongest          [IN]         - Check only the higher resolution of source rendition
             *                        RenderedFilePath    [OUT]        - FilePath to the rendered file
             * Return Value         : Error Message
        **********************************************************************************************/
        public string DynamicRendering(UInt64 AssetRenditionID, Int32 TargetHeight, Int32 TargetWidth, Int32 TargetDPI, string TargetFormat, bool UseLongest
                                       , out String RenderedFilePath)
        {
            // Renders a stored rendition into a new file. The method fetches its dimensions,
            // format and ACTUALFILE, and optionally resizes by the longest side. It then moves the
            // source to a temp path and writes the output under DefaultPath\Dynamic Previews.
            // RenderedFilePath is set only when rendering succeeds.
            String FilePath = null;
            XmlDocument AssetRenditionDoc = null;
            XmlNode AssetRenditionNode = null;
            String InputXML = null;            
            StringBuilder TempStringBuilder = null;
            UInt64 UniqueNumber = 0;
            string NewFilePath = null;
            bool IsFileToCopy = false;
            string StrDefaultPath = null;
            string FileFormat = null;
            string RenditionType = null;
            DynamicRendering DynamicRenderingInstance = null;
            bool IsMediaServerActived = false;
            CommonFunctions CommonFunctionsObj = null;
            XmlNode PathNode;
            Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;

            int sourceHeight = 0;
            int sourceWidth = 0;
	        try
            {
                // The out parameter is set first so every return path leaves it assigned. It stays
                // null unless Render succeeds.
                RenderedFilePath = null;

                // The tenant's media-server setting selects the mode for both the renderer and
                // DirectoryOperations.
                IsMediaServerActived = ALCommon.IsMediaServerActivated(TenantName);
                DynamicRenderingInstance = new DynamicRendering(UserID, SessionID, Language, TenantName, IsMediaServerActived);
                TempStringBuilder = new StringBuilder();
                CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);

                DirectoryOperationsObj = new Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations(UserID, Language
                                                                                                                        , TenantName, IsMediaServerActived);

                //Fetch AssetRenditionData
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                // One-row lookup of the rendition by ID. It loads HEIGHT, WIDTH, FILEFORMAT and
                // the ACTUALFILE file entry.
                SearchObj.Init("ASSETRENDITION", "ENTITY");
                SearchObj.AddFilter("ASSETRENDITIONID", AssetConstants.EQUALTO, AssetRenditionID.ToString(), false,
                                    "ASSETRENDITION");
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "ASSETRENDITIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.AddFields("HEIGHT", "ASSETRENDITION");
                SearchObj.AddFields("WIDTH", "ASSETRENDITION");

                SearchObj.AddFields("FILEFORMAT", "ASSETRENDITION");
                SearchObj.AddFields(AssetConstants.ENTITY, AssetConstants.ACTUALFILE, "ASSETRENDITION", true, false, true, default(OMFileTransferMode));

                InputXML = null;
                ErrorXML = SearchObj.DoSearch(ref InputXML);
                if (ErrorXML != null)
                {
                    //Raise unable to read the In welbezaMetaDataDB database
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONREADFAILED", GetType().ToString(), "DynamicRendering", null, ErrorXML);
                    StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                    return StrDefaultPath;
                }

                AssetRenditionDoc = new XmlDocument();
                AssetRenditionDoc.LoadXml(InputXML);
                AssetRenditionNode = AssetRenditionDoc.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION");
                if (AssetRenditionNode != null)
                { 
                    //Fetch the file stored in FILESYSTEM/FILE[FIELDNAME='ACTUALFILE
                    FileFormat = AssetRenditionNode.SelectSingleNode("FILEFORMAT").InnerText;
                    // With UseLongest, TargetHeight is treated as the size of the longest side,
                    // and both targets are recomputed from the source aspect ratio.
                    if (UseLongest)
                    {
                        /*Renendition attributes check*/
                        sourceHeight = System.Convert.ToInt32(AssetRenditionNode.SelectSingleNode("HEIGHT").InnerText);
                        sourceWidth = System.Convert.ToInt32(AssetRenditionNode.SelectSingleNode("WIDTH").InnerText);
                        // Stored dimensions that are zero or negative are measured again from the
                        // file. The fresh values are also written back to the rendition record.
                        if (sourceHeight <= 0 || sourceWidth <= 0)
                        {
                            StringBuilder tempStringBuilder = new StringBuilder(100);
                            // A minimal ASSETRENDITION with only the ID is built. Because it lacks
                            // HEIGHT and WIDTH, GetRenditionAttributes always probes the file for
                            // it.
                            tempStringBuilder.AppendFormat(@"<ASSETRENDITION>
                                                            <ASSETRENDITIONID>{0}</ASSETRENDITIONID>                                                            
                                                        </ASSETRENDITION>"
                                                        , AssetRenditionID.ToString());
                            XmlDocument dunDoc = new XmlDocument();
                            dunDoc.LoadXml(tempStringBuilder.ToString());
                            XmlNode dunNode = dunDoc.DocumentElement;

                            PathNode = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']/PATH");
                            if (PathNode != null && !string.IsNullOrEmpty(PathNode.InnerText))
                            {
                                // RenditionType is still null here, so only the file format guides
                                // the media processor choice.
                                ErrorXML = GetRenditionAttributes(PathNode.InnerText, FileFormat, RenditionType, ref dunNode
                                                                  , ref dunDoc);
                                if (ErrorXML != null)
                                {
                                    //Raise unable to read the In welbezaMetaDataDB database
                                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONREADFAILED", GetType().ToString(), "DynamicRendering", null, ErrorXML);
                                    StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                                    return StrDefaultPath;
                                }
                                // The probed dimensions are persisted with UPDATEDATA before use,
                                // so the next request finds valid values in the record.
                                InputXML = dunNode.OuterXml;
                                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                                
                                QMQueueObj = new OperationQueue(false);
                                OperObj = new Operation(AssetConstants.ENTITY, AssetConstants.UPDATEDATA);
                                OperObj.AddParameter(AssetConstants.INPUTXML, InputXML);
                                
                                QMQueueObj.AddOperation(OperObj);
                                StrDefaultPath = QMQueueObj.Xml;
                                ErrorXML = OMIObj.Execute(ref StrDefaultPath);
                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONUPDATIONFAILED", GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                                    StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                                    return StrDefaultPath;
                                }
                                // The new values replace the zero source sizes only when both
                                // HEIGHT and WIDTH came back non-empty.
                                if (dunNode.SelectSingleNode("HEIGHT") != null && !string.IsNullOrEmpty(dunNode.SelectSingleNode("HEIGHT").InnerText)
                                    && dunNode.SelectSingleNode("WIDTH") != null && !string.IsNullOrEmpty(dunNode.SelectSingleNode("WIDTH").InnerText))
                                {
                                    sourceHeight = System.Convert.ToInt32(dunNode.SelectSingleNode("HEIGHT").InnerText);
                                    sourceWidth = System.Convert.ToInt32(dunNode.SelectSingleNode("WIDTH").InnerText);
                                }
                            }
                        }
                        
                        // Example: source 1000 wide by 500 high with TargetHeight 200 gives
                        // TargetWidth 200 and TargetHeight 100. A 400 by 800 source gives height
                        // 200 and width 100.
                        GetTargetAttributes(sourceHeight, sourceWidth, TargetHeight, ref TargetHeight, ref TargetWidth);
                    }
                    
                        // Without an ACTUALFILE entry, or without its PATH, the method stops with
                        // ASSETRENDITIONFILENOTFOUND.
                        if (AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']") != null)
                        {
                            PathNode = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");
                            if (PathNode.SelectSingleNode("PATH") != null)
                            {
                                // PathNode is passed by ref, so PATH is read only after the
                                // media-server copy step.
                                CommonFunctionsObj.CopyFileToMediaServer(ref PathNode);
                                 
                                FilePath = PathNode.SelectSingleNode("PATH").InnerText;
                                if (!IsFileToCopy)
                                {
                                    // NewFilePath first holds just the source extension, e.g.
                                    // "tif" for a path ending in ".tif". The line below turns it
                                    // into a full temp path.
                                    NewFilePath = FilePath.Substring(FilePath.LastIndexOf('.') + 1);

                                    UniqueID.Read(ref UniqueNumber);
                                    TempStringBuilder.Remove(0, TempStringBuilder.Length);
                                    // The temp folder is the machine-level Temp variable, or the
                                    // process temp path when that variable is unset. Example:
                                    // folder T, number 5501 and "tif" give "T\5501.tif".
                                    TempStringBuilder.AppendFormat(@"{0}\{1}.{2}", Environment.GetEnvironmentVariable("Temp",
                                                                                                                        EnvironmentVariableTarget.
                                                                                                                            Machine) ?? System.IO.Path.GetTempPath(), UniqueNumber,
                                                                   NewFilePath);
                                    NewFilePath = TempStringBuilder.ToString();
                                    // The source file is handed to MoveFile with the temp path as
                                    // destination, and rendering then reads from that temp path.
                                    ErrorXML = DirectoryOperationsObj.MoveFile(FilePath, NewFilePath);
                                    if (ErrorXML != null)
                                    {
                                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_MOVEFILE",
                                                                 GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                                        StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                                        return StrDefaultPath;
                                    }
                                    // A missing DefaultPath setting makes the AppSettings indexer
                                    // return null. ToString then throws, which the catch reports.
                                    StrDefaultPath = ConfigurationManager.AppSettings["DefaultPath"].ToString();

                                    // A second unique number is drawn for the output name,
                                    // separate from the one used for the temp file.
                                    UniqueID.Read(ref UniqueNumber);
                                    TempStringBuilder.Remove(0, TempStringBuilder.Length);
                                    TempStringBuilder.AppendFormat(@"{0}\Dynamic Previews", StrDefaultPath);

                                    // The Dynamic Previews folder is created on first use. Failure
                                    // to create it stops rendering.
                                    if (!DirectoryOperationsObj.IsFolderExists(TempStringBuilder.ToString()))
                                    {
                                        ErrorXML = DirectoryOperationsObj.CreateFolder(TempStringBuilder.ToString());
                                        if (ErrorXML != null)
                                        {
                                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_CREATEFOLDER",
                                                                         GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                                            StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                                            return StrDefaultPath;
                                        }
                                    }

                                    FileFormat = FileFormat.ToUpper();
                                    // Example output: "P\Dynamic Previews\<guid>_5502.png" for
                                    // DefaultPath P, number 5502 and TargetFormat png. The GUID
                                    // keeps names unique even when numbers repeat.
                                    TempStringBuilder.AppendFormat(@"\{0}_{1}.{2}", Guid.NewGuid().ToString(), UniqueNumber, TargetFormat);
                                    // Render takes the temp source, the output path, the format,
                                    // the computed height and width, and the DPI.
                                    ErrorXML = DynamicRenderingInstance.Render(NewFilePath, TempStringBuilder.ToString(), TargetFormat, TargetHeight, TargetWidth,
                                                                               TargetDPI);
                                    // A render error is appended without an early return. The
                                    // final return then sends the collection and RenderedFilePath
                                    // stays null.
                                    if (ErrorXML == null)
                                        RenderedFilePath = TempStringBuilder.ToString();
                                    else
                                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_RENDITIONGENERATIONFAILED", GetType().ToString(),
                                                                     "DynamicRendering", null, ErrorXML);
                                    
                                }
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONFILENOTFOUND", GetType().ToString(), "DynamicRendering", null, null);
                                StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                                return StrDefaultPath;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONFILENOTFOUND", GetType().ToString(), "DynamicRendering", null, null);
                            StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                            return StrDefaultPath;
                        }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONNOTFOUND", GetType().ToString(), "DynamicRendering", null, null);
                    StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                    return StrDefaultPath;
                }
                // Returns the error collection XML. The caller relies on RenderedFilePath, not on
                // this value, to find the output.
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception ex)
            {
                // The out path is cleared again so a failure after rendering never reports a path.
                RenderedFilePath = null;
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_RENDITIONGENERATIONFAILED", GetType().ToString(), "DynamicRendering", ex, null);
                StrDefaultPath = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, StrDefaultPath);
                
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }
        /***********************************************************************************************
        	 * Description          : To Get the PDF of the given PPT Digital Asset    
             * Parameters           : DigitalAssetID    [IN]         - DigitalAssetID
             *                        PDFFilePath       [OUT]        - Generated PDF File
             * Return Value         : Error Message
        **********************************************************************************************/
        public string ConvertPPTToPDF(UInt64 DigitalAssetID, out string PDFFilePath)
        {
            
            String ErrorMessage = null;
            
	        try
            {
                PDFFilePath = null;
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception ex)
            {
                PDFFilePath = null;
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_PDFGENERATIONFROMPPTFAILED", GetType().ToString(), "ConvertPPTToPDF", ex, null);
                ErrorMessage = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, ErrorMessage);
                
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /***********************************************************************************************
        	 * Description          : To Get the Dynamic Rendition of the given Rendition    
             * Parameters           : FilePath        [IN]         - FilePath
             *                        TargetHeight    [IN]         - Height of the target rendition
             *                        TargetWidth     [IN]         - Width of the target rendition
             *                        TargetDPI       [IN]         - DPI of the target rendition
             *                        TargetFormat    [IN]         - File format of target rendition
             *                        UseLongest      [IN]         - Check only the higher resolution of source rendition
             *                        RenderedFilePath [OUT]        - FilePath to the rendered file
             *                        ActionListXML   [IN]         - Actions to be performed                         
             * Return Value         : Error Message
        **********************************************************************************************/
        public string DynamicRendering(string FilePath, Int32 TargetHeight, Int32 TargetWidth, Int32 TargetDPI, string TargetFormat, bool UseLongest,
                                       string ActionListXML, out String RenderedFilePath)
        {
            // Renders an arbitrary file path into DefaultPath\Dynamic Previews. It accepts an
            // optional ACTIONLIST, such as the crop built by generateLowResolutionFile, and
            // consumes ProcessingConditions once.
            StringBuilder TempStringBuilder = null;
            UInt64 UniqueNumber = 0;
            String StrDefaultPath = null;
            DynamicRendering DynamicRenderingInstance = null;
            bool IsMediaServerActived = false;
            Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            
            try
            {
                // The out path is null unless Render succeeds.
                RenderedFilePath = null;

                TempStringBuilder = new StringBuilder();
                IsMediaServerActived = ALCommon.IsMediaServerActivated(TenantName);
                DynamicRenderingInstance = new DynamicRendering(UserID, SessionID, Language, TenantName,IsMediaServerActived);
                

                // A missing DefaultPath setting throws here, and the catch reports a generation
                // failure.
                StrDefaultPath = ConfigurationManager.AppSettings["DefaultPath"].ToString();

                DirectoryOperationsObj = new Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations(UserID, Language
                                                                                                                        , TenantName, IsMediaServerActived);

                // The unique number becomes part of the output name after the folder check.
                UniqueID.Read(ref UniqueNumber);
                TempStringBuilder.Remove(0, TempStringBuilder.Length);
                TempStringBuilder.AppendFormat(@"{0}\Dynamic Previews", StrDefaultPath);

                // The Dynamic Previews folder is created when absent. A creation error stops the
                // method.
                if (!DirectoryOperationsObj.IsFolderExists(TempStringBuilder.ToString()))
                {
                    ErrorXML = DirectoryOperationsObj.CreateFolder(TempStringBuilder.ToString());
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_CREATEFOLDER",
                                                     GetType().ToString(), "DynamicRendering", null, ErrorXML);
                        StrDefaultPath = ALEngineErrorObj.ErrorCollectionXML;
                        return StrDefaultPath;
                    }
                }

                // Example: DefaultPath P, number 88 and format JPG give "P\Dynamic
                // Previews\<guid>_88.JPG".
                TempStringBuilder.AppendFormat(@"\{0}_{1}.{2}", Guid.NewGuid().ToString(), UniqueNumber, TargetFormat);
                // Null ActionListXML means the file is rendered without extra actions, as for
                // uploaded files.
                DynamicRenderingInstance.ActionListInformation = ActionListXML;
                DynamicRenderingInstance.ProcessingConditions = this.ProcessingConditions;
                // ProcessingConditions is handed over and then cleared, so it affects only this
                // render and a later call without a fresh value uses none.
                this.ProcessingConditions = null;
                ErrorXML = DynamicRenderingInstance.Render(FilePath, TempStringBuilder.ToString(), TargetFormat, TargetHeight, TargetWidth,
                                                           TargetDPI);
                // On success the output path is returned through RenderedFilePath. On failure the
                // error is appended and the path stays null.
                if (ErrorXML == null) RenderedFilePath = TempStringBuilder.ToString();
                else
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_RENDITIONGENERATIONFAILED", GetType().ToString(), "DynamicRendering",
                                                 null, ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception ex)
            {
                RenderedFilePath = null;
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_RENDITIONGENERATIONFAILED", GetType().ToString(), "DynamicRendering", ex, null);
                StrDefaultPath = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, StrDefaultPath);
                
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            
        }

        /***********************************************************************************************
        	 * Description          : To Generate the low resolution files of the tagged assets, default
             *                        graphic elements and uploaded files and save them to the low resolution media folder
             * Parameters           : HighResFileDetails          [IN]     - Xml with the tags of the high resolution files
             *                        generatedLowResFileDetails  [OUT]    - Xml with the tags and their low resolution file paths
             * Return Value         : Error Message
        **********************************************************************************************/
        public string GenerateLowResolutionFiles(string HighResFileDetails, ref string generatedLowResFileDetails)
        {
            // Input is a tags root with an optional sharedDriveRootForSolution attribute and tag
            // children. ASSET tags carry an asset ID in value; DEFAULT tags carry a graphic
            // element ID; UPLOAD tags carry a file path and optional ArtworkID, ObjectID and
            // UseCachedFile. Output is a tags list giving each tag's low-resolution JPEG path.
            // Files are reused when a JPEG named after the source file's cache key already exists,
            // and generated otherwise.
            bool IsMediaServerActived = false;
            string ReturnMessage = null;
            StringBuilder SearchXML = null;
            StringBuilder AssetIDs = null;
            string SearchResultXML = null;
            XPathDocument HighResDoc = null;
            XPathNavigator HighResNav = null;
            XPathNodeIterator AssetTagIterator = null;
            XPathNodeIterator DefaultTagIterator = null;
            string GraphicElementID = null;
            string GraphicElementFileID = null;
            string Separator = "";
            XPathDocument ResultDoc = null;
            XPathNavigator ResultNav = null;
            XPathNodeIterator DigitalAssetIterator = null;
            XPathNavigator OriginalRenditionNav = null;
            XPathNavigator FileNav = null;
            string ObjectID = null;
            string LowResFolderPath = null;
            StringBuilder LowResFilePath = null;
            string ServiceType = null;
            Welbeza.FileTransferInfrastructure FileTransferObj = null;
            StringBuilder FileCollectionXML = null;
            string TransferXML = null;
            string ServiceURL = null;
            StringBuilder OutputXML = null;
            string SharedDriveRoot = null;
            Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            Hashtable LowResFiles = null;
            StringBuilder GetFileCollectionXML = null;
            XPathNodeIterator GraphicElementIterator = null;
            StringBuilder GraphicElementIDs = null;
            XPathNodeIterator UploadTagIterator = null;
            string UploadFilePath = null;
            string UploadFileID = null;
            string ArtworkID = null;
            string UploadObjectID = null;
            string AssetFileID = null;
            string CachedFileID = null;
            Dictionary<string, string> AssetFileIds = null;
            XPathNavigator ModifiedOnNav = null;
            WelbezaSearch SearchEngineObj = null;
            string UseCachedFile = null;
            UInt64 UniqueNumber = 0;
            string SolutionsInstalled = null;
            // The order of these parts sets the cache key. A file ID f whose MODIFIEDON has DAY d
            // and MONTH m gives "f_d_m", so a changed modification time leads to a new
            // low-resolution name.
            string[] ModifiedOnParts = { "DAY", "MONTH", "YEAR", "HOUR", "MINUTE", "SECOND" };

            try
            {
                LowResFilePath = new StringBuilder(100);
                SearchXML = new StringBuilder(100);
                AssetIDs = new StringBuilder(100);
                FileCollectionXML = new StringBuilder(100);
                OutputXML = new StringBuilder(100);
                IsMediaServerActived = ALCommon.IsMediaServerActivated(TenantName);
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // A missing root tags element makes SelectSingleNode return null, and the
                // attribute read below throws into the catch.
                HighResDoc = new XPathDocument(new StringReader(HighResFileDetails));
                HighResNav = HighResDoc.CreateNavigator();
                DirectoryOperationsObj = new Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations(UserID, Language
                                                                                                            , TenantName, IsMediaServerActived);
                LowResFiles = new Hashtable();
                GetFileCollectionXML = new StringBuilder(100);
                GraphicElementIDs = new StringBuilder(100);
                AssetFileIds = new Dictionary<string, string>();

                // Example: root S gives "S\LowResMedia\". Without the attribute, the installation
                // directory is used instead.
                SharedDriveRoot = HighResNav.SelectSingleNode("tags").GetAttribute("sharedDriveRootForSolution", "");
                if (!string.IsNullOrEmpty(SharedDriveRoot))
                    LowResFolderPath = string.Format(@"{0}\LowResMedia\", SharedDriveRoot);
                else
                    LowResFolderPath = string.Format(@"{0}\LowResMedia\", ALCommon.GetInstallationDir());

                ServiceType = "ALSOLUTIONMTOMWS";
                // The file transfer object serves both the existence checks against this service
                // URL and the final save of the generated files.
                ServiceURL = ALCommon.GetWebServiceURL(ServiceType);
                FileTransferObj = new Welbeza.FileTransferInfrastructure(SessionID.ToString(), UserID.ToString()
                                                                          , TenantName, Language);
                FileTransferObj.FileTransferServiceName = ServiceType;

                //Collect the IDs of the tagged digital assets
                AssetTagIterator = HighResNav.Select("tags/tag[@type='ASSET']");
                // Builds a comma list of asset IDs for an SQL-style IN filter, e.g. tags with
                // values 101 and 102 give "101,102".
                foreach (XPathNavigator AssetTag in AssetTagIterator)
                {
                    AssetIDs.AppendFormat("{0}{1}", Separator, AssetTag.GetAttribute("value", ""));
                    Separator = ",";
                }

                //Fetch the file ids of the current original renditions of the digital assets
                if (AssetIDs.Length > 0)
                {
                    // First pass collects file metadata only, with no file content, so cache keys
                    // can be computed. Deleted and expired assets are filtered out and the READ
                    // privilege is required.
                    SearchXML.Append("<SEARCHCOLLECTION>");
                    SearchXML.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>                                            
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTER>
                                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                            <FILTERID>2</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>  
                                                        <FILTER>
                                                            <EXPRESSION>ASSETEXPIRED</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                            <FILTERID>3</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>                                              
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>NAME</FIELDNAME>
                                                            <ALIAS>NAME</ALIAS>
                                                        </EXPRESSION>
                                                     </SELECTLIST>  
                                                    <RELATIONSHIP NAME='DIGITALASSET_CURRENTORIGINALRENDITION'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ACTUALFILE</FIELDNAME>
                                                                <ALIAS>ACTUALFILE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                               <SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'/>
                                             </SEARCH>", AssetIDs.ToString(), SessionID.ToString(), UserID.ToString(), TenantName, Language);
                    // The collection also carries session info after its searches.
                    SearchXML.AppendFormat(@"<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                        </SEARCHCOLLECTION>", SessionID.ToString(), UserID.ToString(), TenantName, Language);
                    SearchEngineObj = new WelbezaSearch(UserID, Language, TenantName);
                    ErrorXML = SearchEngineObj.GetHierarchialDataEx(SearchXML.ToString(), ref SearchResultXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETREADFAILED", GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                        ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnMessage;
                    }
                    if (!string.IsNullOrEmpty(SearchResultXML))
                    {
                        ResultDoc = new XPathDocument(new StringReader(SearchResultXML));
                        ResultNav = ResultDoc.CreateNavigator();
                        DigitalAssetIterator = ResultNav.Select("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET");
                        foreach (XPathNavigator DigitalAssetNav in DigitalAssetIterator)
                        {
                            OriginalRenditionNav = DigitalAssetNav.SelectSingleNode("DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");
                            // Assets without a current original rendition get no cache key. Their
                            // low-resolution path then falls back to the raw asset ID.
                            if (OriginalRenditionNav != null)
                            {
                                ObjectID = DigitalAssetNav.SelectSingleNode("DIGITALASSETID").Value;
                                FileNav = OriginalRenditionNav.SelectSingleNode("FILESYSTEM/FILE/FILEID");
                                // A FILESYSTEM/FILE/FILEID is assumed present on every original
                                // rendition; without it FileNav is null and this throws.
                                AssetFileID = FileNav.Value;
                                ModifiedOnNav = OriginalRenditionNav.SelectSingleNode("FILESYSTEM/FILE/MODIFIEDON");
                                if (ModifiedOnNav != null)
                                {
                                    foreach (string ModifiedOnPart in ModifiedOnParts)
                                    {
                                        if (ModifiedOnNav.SelectSingleNode(ModifiedOnPart) != null)
                                            AssetFileID = AssetFileID + "_" + ModifiedOnNav.SelectSingleNode(ModifiedOnPart).Value;
                                    }
                                }
                                // The first key seen for an ID is kept, so a repeated ID in the
                                // result cannot overwrite it.
                                if (!AssetFileIds.TryGetValue(ObjectID, out CachedFileID))
                                    AssetFileIds.Add(ObjectID, AssetFileID);
                            }
                        }
                    }
                }
                // AssetIDs is emptied so that it can be refilled below with only the assets whose
                // JPEG is missing.
                AssetIDs.Remove(0, AssetIDs.Length);

                //Collect the IDs of the default graphic elements
                DefaultTagIterator = HighResNav.Select("tags/tag[@type='DEFAULT']");
                Separator = "";
                // For DEFAULT tags the graphic element IDs for this first lookup come from the id
                // attribute.
                while (DefaultTagIterator.MoveNext())
                {
                    GraphicElementIDs.AppendFormat("{0}{1}", Separator, DefaultTagIterator.Current.GetAttribute("id", ""));
                    Separator = ",";
                }
                if (GraphicElementIDs.Length > 0)
                {
                    SearchXML.Remove(0, SearchXML.Length);
                    // Graphic element lookup by ID list, selecting ORIGINALFILE without content,
                    // to build cache keys the same way as for assets.
                    SearchXML.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>                                            
                                                    <FILTERLIST>                                                        
                                                        <FILTER>
                                                            <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>                                                            
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>                                                
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ORIGINALFILE</FIELDNAME>
                                                            <ALIAS>ORIGINALFILE</ALIAS>
                                                        </EXPRESSION>
                                                     </SELECTLIST>  
                                                </TARGETENTITY>
                                               <SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'/>
                                             </SEARCH>", GraphicElementIDs.ToString(), SessionID.ToString(), UserID.ToString(), TenantName, Language);
                    SearchEngineObj = new WelbezaSearch(UserID, Language, TenantName);
                    ErrorXML = SearchEngineObj.GetHierarchialData(SearchXML.ToString(), ref SearchResultXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DEFAULTGEREADFAILED", GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                        ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnMessage;
                    }
                    if (!string.IsNullOrEmpty(SearchResultXML))
                    {
                        ResultDoc = new XPathDocument(new StringReader(SearchResultXML));
                        ResultNav = ResultDoc.CreateNavigator();
                        DefaultTagIterator = ResultNav.Select("GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT");
                        while (DefaultTagIterator.MoveNext())
                        {
                            GraphicElementID = DefaultTagIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                            FileNav = DefaultTagIterator.Current.SelectSingleNode("FILESYSTEM/FILE/FILEID");
                            // FILEID is assumed present; MODIFIEDON parts are appended only when
                            // they exist.
                            GraphicElementFileID = FileNav.Value;
                            ModifiedOnNav = DefaultTagIterator.Current.SelectSingleNode("FILESYSTEM/FILE/MODIFIEDON");
                            if (ModifiedOnNav != null)
                            {
                                foreach (string ModifiedOnPart in ModifiedOnParts)
                                {
                                    if (ModifiedOnNav.SelectSingleNode(ModifiedOnPart) != null)
                                        GraphicElementFileID = GraphicElementFileID + "_" + ModifiedOnNav.SelectSingleNode(ModifiedOnPart).Value;
                                }
                            }
                            if (!AssetFileIds.TryGetValue(GraphicElementID, out CachedFileID))
                                AssetFileIds.Add(GraphicElementID, GraphicElementFileID);
                        }
                    }
                    // Cleared so it can collect only the graphic elements whose JPEG is missing.
                    GraphicElementIDs.Remove(0, GraphicElementIDs.Length);
                }

                //Use the low resolution files that already exist and collect the IDs of the missing ones
                Separator = "";
                OutputXML.Append("<tags>");
                AssetTagIterator = HighResNav.Select("tags/tag[@type='ASSET']");
                foreach (XPathNavigator AssetTag in AssetTagIterator)
                {
                    LowResFilePath.Remove(0, LowResFilePath.Length);
                    // The cache key is looked up by the tag's value. Example: cached key "77_5_3"
                    // gives "S\LowResMedia\77_5_3.jpg"; an uncached asset 101 gives
                    // "S\LowResMedia\101.jpg".
                    if (!AssetFileIds.TryGetValue(AssetTag.GetAttribute("value", ""), out CachedFileID))
                        LowResFilePath.AppendFormat("{0}{1}.jpg", LowResFolderPath, AssetTag.GetAttribute("value", ""));
                    else
                        LowResFilePath.AppendFormat("{0}{1}.jpg", LowResFolderPath, CachedFileID);
                    // A missing JPEG puts the asset into the regeneration list. An existing one is
                    // reported at once with its path run through TrimAndReplaceSpecialChars.
                    if (!FileTransferObj.IsFileExists(LowResFilePath.ToString(), ServiceURL))
                    {
                        AssetIDs.AppendFormat("{0}{1}", Separator, AssetTag.GetAttribute("value", ""));
                        Separator = ",";
                    }
                    else
                    {
                        OutputXML.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}'/>",
                                               AssetTag.GetAttribute("id", ""),
                                               AssetTag.GetAttribute("type", ""),
                                               AssetTag.GetAttribute("value", ""),
                                               ALCommon.TrimAndReplaceSpecialChars(LowResFilePath.ToString()));
                    }
                }
                Separator = "";
                // The second DEFAULT pass keys lookups and regeneration on the value attribute,
                // while the first pass used id.
                DefaultTagIterator = HighResNav.Select("tags/tag[@type='DEFAULT']");
                while (DefaultTagIterator.MoveNext())
                {
                    LowResFilePath.Remove(0, LowResFilePath.Length);
                    if (!AssetFileIds.TryGetValue(DefaultTagIterator.Current.GetAttribute("value", ""), out CachedFileID))
                        LowResFilePath.AppendFormat("{0}{1}.jpg", LowResFolderPath, DefaultTagIterator.Current.GetAttribute("value", ""));
                    else
                        LowResFilePath.AppendFormat("{0}{1}.jpg", LowResFolderPath, CachedFileID);
                    if (!FileTransferObj.IsFileExists(LowResFilePath.ToString(), ServiceURL))
                    {
                        GraphicElementIDs.AppendFormat("{0}{1}", Separator, DefaultTagIterator.Current.GetAttribute("value", ""));
                        Separator = ",";
                    }
                    else
                    {
                        OutputXML.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}'/>",
                                               DefaultTagIterator.Current.GetAttribute("id", ""),
                                               DefaultTagIterator.Current.GetAttribute("type", ""),
                                               DefaultTagIterator.Current.GetAttribute("value", ""),
                                               ALCommon.TrimAndReplaceSpecialChars(LowResFilePath.ToString()));
                    }
                }

                //Generate the low resolution files of the uploaded files
                UseCachedFile = null;
                // Each upload is either matched to a cached JPEG or rendered immediately. Its
                // output tag is appended straight to OutputXML.
                UploadTagIterator = HighResNav.Select("tags/tag[@type='UPLOAD']");
                foreach (XPathNavigator UploadTag in UploadTagIterator)
                {
                    UploadFilePath = UploadTag.GetAttribute("value", "");
                    ArtworkID = UploadTag.GetAttribute("ArtworkID", "");
                    UploadObjectID = UploadTag.GetAttribute("ObjectID", "");
                    UseCachedFile = UploadTag.GetAttribute("UseCachedFile", "");
                    // Reuse needs ArtworkID, ObjectID and UseCachedFile equal to Yes in any case.
                    // Example: artwork A1 and object O2 look for "A1_O2.jpg".
                    if (!string.IsNullOrEmpty(ArtworkID) && !string.IsNullOrEmpty(UploadObjectID) && string.Compare(UseCachedFile, "Yes", true) == 0)
                    {
                        UploadFileID = string.Format("{0}_{1}", ArtworkID, UploadObjectID);
                        LowResFilePath.Remove(0, LowResFilePath.Length);
                        LowResFilePath.AppendFormat("{0}{1}.jpg", LowResFolderPath, UploadFileID);
                        if (FileTransferObj.IsFileExists(LowResFilePath.ToString(), ServiceURL))
                        {
                            OutputXML.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}'/>",
                                                   UploadTag.GetAttribute("id", ""),
                                                   UploadTag.GetAttribute("type", ""),
                                                   UploadTag.GetAttribute("value", ""),
                                                   ALCommon.TrimAndReplaceSpecialChars(LowResFilePath.ToString()));
                            // A cached upload is reported and skipped. A cached upload whose file
                            // is missing keeps the A1_O2 style ID and is rendered under that name.
                            continue;
                        }
                    }
                    else
                    {
                        // Uploads not marked for caching get a fresh unique number as their file
                        // name, so they are never reused later.
                        UniqueNumber = 0;
                        ALCommon.GenerateUniqueID(ref UniqueNumber);
                        UploadFileID = UniqueNumber.ToString();
                    }
                    // Renders the upload and appends its FILE entries and output tag to the shared
                    // builders.
                    generateLowResForExternalFiles(UploadFilePath, "SERVICES", HighResNav, UploadTag.GetAttribute("id", ""), LowResFolderPath,
                                                   ref FileCollectionXML, ref GetFileCollectionXML, ref OutputXML, LowResFiles,
                                                   IsMediaServerActived, UploadFileID);
                }

                // A second pass runs when any asset or graphic element still lacks a JPEG, or when
                // there are upload tags whose files must be saved.
                if (AssetIDs.Length > 0 || GraphicElementIDs.Length > 0 || UploadTagIterator.Count > 0)
                {
                    SearchXML.Remove(0, SearchXML.Length);
                    SearchXML.Append("<SEARCHCOLLECTION>");
                    if (AssetIDs.Length > 0)
                    {
                        // This search marks ACTUALFILE with FileRequired YES so the result carries
                        // usable file paths for rendering.
                        SearchXML.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>                                            
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTER>
                                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                            <FILTERID>2</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>      
                                                        <FILTER>
                                                            <EXPRESSION>ASSETEXPIRED</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                            <FILTERID>3</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>                                          
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>NAME</FIELDNAME>
                                                            <ALIAS>NAME</ALIAS>
                                                        </EXPRESSION>
                                                     </SELECTLIST>  
                                                    <RELATIONSHIP NAME='DIGITALASSET_CURRENTORIGINALRENDITION'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME  FileRequired='YES'>ACTUALFILE</FIELDNAME>
                                                                <ALIAS>ACTUALFILE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                               <SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'/>
                                             </SEARCH>", AssetIDs.ToString(), SessionID.ToString(), UserID.ToString(), TenantName, Language);
                    }
                    if (GraphicElementIDs.Length > 0)
                    {
                        // Graphic elements are fetched with their ORIGINALFILE marked FileRequired
                        // YES for the same reason.
                        SearchXML.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>                                            
                                                    <FILTERLIST>                                                        
                                                        <FILTER>
                                                            <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>                                                
                                                    </FILTERLIST> 
                                                    <SELECTLIST>                                                        
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='YES'>ORIGINALFILE</FIELDNAME>
                                                            <ALIAS>ORIGINALFILE</ALIAS>
                                                        </EXPRESSION>
                                                     </SELECTLIST>                                                      
                                                </TARGETENTITY>                                                
                                             </SEARCH>", GraphicElementIDs.ToString());
                    }
                    SearchXML.AppendFormat(@"<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                        </SEARCHCOLLECTION>", SessionID.ToString(), UserID.ToString(), TenantName, Language);
                    SearchEngineObj = new WelbezaSearch(UserID, Language, TenantName);
                    ErrorXML = SearchEngineObj.GetHierarchialDataEx(SearchXML.ToString(), ref SearchResultXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETREADFAILED", GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                        ReturnMessage = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnMessage;
                    }
                    if (!string.IsNullOrEmpty(SearchResultXML))
                    {
                        ResultDoc = new XPathDocument(new StringReader(SearchResultXML));
                        ResultNav = ResultDoc.CreateNavigator();
                        DigitalAssetIterator = ResultNav.Select("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET");
                        // The FILECOLLECTION opening tag is added only if the upload step has not
                        // already opened it, so both builders have exactly one opening tag.
                        if (GetFileCollectionXML.ToString().IndexOf("<FILECOLLECTION>") == -1)
                            GetFileCollectionXML.Append("<FILECOLLECTION>");
                        if (FileCollectionXML.ToString().IndexOf("<FILECOLLECTION>") == -1)
                            FileCollectionXML.Append("<FILECOLLECTION>");
                        foreach (XPathNavigator DigitalAssetNav in DigitalAssetIterator)
                        {
                            OriginalRenditionNav = DigitalAssetNav.SelectSingleNode("DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");
                            if (OriginalRenditionNav != null)
                            {
                                ObjectID = DigitalAssetNav.SelectSingleNode("DIGITALASSETID").Value;
                                FileNav = OriginalRenditionNav.SelectSingleNode("FILESYSTEM/FILE");
                                // Each asset's original file is rendered. Its destination name
                                // uses the cache key from AssetFileIds when present, otherwise the
                                // asset ID.
                                generateLowResolutionFile(FileNav, HighResNav, ObjectID, LowResFolderPath, ref FileCollectionXML,
                                                          ref GetFileCollectionXML, ref OutputXML, LowResFiles, IsMediaServerActived, AssetFileIds);
                            }
                        }
                        GraphicElementIterator = ResultNav.Select("SEARCHOUTPUTXML/GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT");
                        foreach (XPathNavigator GraphicElementNav in GraphicElementIterator)
                        {
                            // Graphic elements follow the same rendering and naming as assets.
                            ObjectID = GraphicElementNav.SelectSingleNode("GRAPHICELEMENTID").Value;
                            FileNav = GraphicElementNav.SelectSingleNode("FILESYSTEM/FILE");
                            generateLowResolutionFile(FileNav, HighResNav, ObjectID, LowResFolderPath, ref FileCollectionXML,
                                                      ref GetFileCollectionXML, ref OutputXML, LowResFiles, IsMediaServerActived, AssetFileIds);
                        }
                    }
                    // The closing tags are appended here, after all generated entries.
                    OutputXML.Append("</tags>");
                    FileCollectionXML.Append("</FILECOLLECTION>");
                    GetFileCollectionXML.Append("</FILECOLLECTION>");

                    //Save the generated files to the low resolution media folder
                    if (!IsMediaServerActived)
                    {
                        // Without a media server, rendering happened locally. SaveFile sends the
                        // FILE entries to the solution service, which writes each JPEG to its
                        // LowResMedia destination. A SolutionsInstalled registry value of "0" sets
                        // the service URL explicitly first.
                        SolutionsInstalled = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "SolutionsInstalled");
                        if (SolutionsInstalled == "0")
                            FileTransferObj.ToUseServiceURL = ALCommon.GetWebServiceURL(ServiceType);
                        FileTransferObj.FileTransferServiceName = ServiceType;
                        TransferXML = FileCollectionXML.ToString();
                        ErrorXML = FileTransferObj.SaveFile(ref TransferXML);
                        // generatedLowResFileDetails is filled only after a successful save. On
                        // error the caller's value is left unchanged.
                        if (string.IsNullOrEmpty(ErrorXML))
                            generatedLowResFileDetails = OutputXML.ToString();
                        else
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SAVEFILETOLOWRESMEDIAFAILED", GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                    }
                    else
                    {
                        //Fetch the generated files from the media server
                        if (!IsMediaServerAndSolutionTogether())
                        {
                            // With a separate media server, the rendered JPEGs are first pulled
                            // from it. Each entry names the same path as source and destination,
                            // and the files are then saved to LowResMedia as in the local case.
                            FileTransferObj.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMEDIASERVERMTOMWS");
                            TransferXML = GetFileCollectionXML.ToString();
                            ErrorXML = FileTransferObj.GetFile(ref TransferXML);
                        }
                        // The save runs only when the fetch, or the skipped fetch on a shared
                        // machine, leaves ErrorXML empty.
                        if (string.IsNullOrEmpty(ErrorXML))
                        {
                            FileTransferObj.FileTransferServiceName = ServiceType;
                            FileTransferObj.ToUseServiceURL = ALCommon.GetWebServiceURL(ServiceType);
                            TransferXML = FileCollectionXML.ToString();
                            ErrorXML = FileTransferObj.SaveFile(ref TransferXML);
                            if (string.IsNullOrEmpty(ErrorXML))
                                generatedLowResFileDetails = OutputXML.ToString();
                            else
                                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SAVEFILETOLOWRESMEDIAFAILED", GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                        }
                        else
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_GETFILEFROMMEDIASERVERFAILED", GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                    }
                }
                else
                {
                    // When every file was already cached, the list of existing paths is returned
                    // at once without any save.
                    OutputXML.Append("</tags>");
                    generatedLowResFileDetails = OutputXML.ToString();
                }
                // Returns the error collection; callers read the tag list from
                // generatedLowResFileDetails.
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_LOWRESGENERATIONFAILED", GetType().ToString(), "GenerateLowResolutionFiles", ex, null);
                ReturnMessage = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, ReturnMessage);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Scales a target box to the source's aspect ratio by fixing the longer source side to
        /// TargetAttribute. Results are written through the ref parameters and the return value is
        /// always null.
        /// </summary>
        private string GetTargetAttributes(int RenditionHeight, int RenditionWidth, int TargetAttribute, ref int TargetHeight, ref int TargetWidth)
        {
            double RenditionAspectRatio;
            try
            {
                
                // Example: width 1000 and height 500 give a ratio of 2.0. A height of 0 would make
                // the ratio infinite, so callers need positive source sizes.
                RenditionAspectRatio = ((double)RenditionWidth) / ((double)RenditionHeight);
                if (RenditionWidth > RenditionHeight)
                {
                    // Landscape sources fix the width. With ratio 2.0 and attribute 200, the width
                    // becomes 200 and the height 200 / 2.0 = 100.
                    TargetWidth = TargetAttribute;
                    TargetHeight = (int)(TargetWidth / RenditionAspectRatio);
                }
                else if (RenditionWidth < RenditionHeight || RenditionWidth == RenditionHeight)
                {
                    // Portrait and square sources fix the height. A 400 by 800 source has ratio
                    // 0.5, so attribute 200 gives height 200 and width 100.
                    TargetHeight = TargetAttribute;
                    TargetWidth = (int)(TargetHeight * RenditionAspectRatio);
                }

            }
            catch (Exception)
            {
                // Exceptions are rethrown unchanged to the caller's own catch.
                throw;

            }
            return null;
        }
        /// <summary>
        /// Builds an EXTRAINFORMATION block for a dynamic-rendering job. The output folder is
        /// JobPath joined with the job ID, e.g. job 42 under J gives "J\42".
        /// </summary>
        private  string GenerateExtraInformationForMediaProcessor(string UniqueID, string JobPath)
        {
            System.Text.StringBuilder TempStringBuilder = null;
            System.Text.StringBuilder TempStringBuilder1 = new StringBuilder(100);

            TempStringBuilder1.AppendFormat(@"{0}\{1}", JobPath, UniqueID);
            TempStringBuilder = new StringBuilder(500);
            TempStringBuilder.Append("<EXTRAINFORMATION>");
            TempStringBuilder.Append("<REQUESTGENERATOR>DYNAMICRENDERING</REQUESTGENERATOR>");
            TempStringBuilder.AppendFormat("<JOBID>{0}</JOBID>", UniqueID);
            TempStringBuilder.AppendFormat("<OUTPUTFOLDERPATH>{0}</OUTPUTFOLDERPATH>", ALCommon.TrimAndReplaceSpecialChars(TempStringBuilder1.ToString()));
            TempStringBuilder.AppendFormat("<ISMEDIAPROCESSORONSAMENETWORK>TRUE</ISMEDIAPROCESSORONSAMENETWORK>");
            TempStringBuilder.Append("</EXTRAINFORMATION>");
            return TempStringBuilder.ToString();
        }
        /// <summary>
        /// Fills HEIGHT, WIDTH, DEPTH and DPI on RenditionNode by asking the media processor
        /// registered for the file's extension. Elements that already exist are overwritten. It
        /// returns null when done or skipped and the error collection only when the file-format
        /// lookup fails.
        /// </summary>
        private string GetRenditionAttributes(string Path, string Extension, string RenditionType, ref XmlNode RenditionNode, ref XmlDocument RenditionXMLDoc)
        {
            MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass CatalogObject = null;
            string UseVersion3XmlSchema = null;
            string ErrorMessage = null;
            XPathDocument XPathDoc = null;
            XPathNavigator XPathNav = null;
            XPathNavigator ExtensionNamesXPathNav = null;
            string MediaProcessorName = null;
            StringBuilder TempStringBuilder1 = null;
            MediaProcessorWrapper MediaProcessorWrapperObj = null;
            int MediaServerTimeOut = 0;
            XmlNode ChildNode;
            bool UseManagedMediaProcessor = false;
            string ApplicationType = null;
            string ExtraInformation = null;
            StringBuilder sbExtraInformation;
            
            try
            {
                // Probing happens only when HEIGHT or WIDTH is missing. A node with both keeps its
                // values, including DEPTH and DPI.
                if ((RenditionNode.SelectSingleNode("HEIGHT") == null) || (RenditionNode.SelectSingleNode("WIDTH") == null))
                {
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    // Loads the file-format records matching the extension. The result string is
                    // stored in the variable UseVersion3XmlSchema and parsed below.
                    SearchObj.Init("FILEFORMAT", "ENTITY");
                    SearchObj.AddFilter("FILEEXTENSION", AssetConstants.EQUALTO, Extension, false, "FILEFORMAT");
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "FILEFORMATID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.AddFields(AssetConstants.ENTITY, null, "FILEFORMAT");
                    UseVersion3XmlSchema = null;
                    ErrorXML = SearchObj.DoSearch(ref UseVersion3XmlSchema);
                    if (ErrorXML != null)
                    {
                        //Raise unable to read the In welbezaMetaDataDB database
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_FILEFORMATREADFAILED", GetType().ToString(), "DynamicRendering", null, ErrorXML);
                        ErrorMessage = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorMessage;
                    }
                    XPathDoc = new XPathDocument(new StringReader(UseVersion3XmlSchema));
                    XPathNav = XPathDoc.CreateNavigator();
                    TempStringBuilder1 = new StringBuilder();
                    // The translate call lowercases FILEEXTENSION so matching ignores case. For
                    // example "PNG" and "png" both match the lowered extension "png".
                    TempStringBuilder1.AppendFormat("FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='{0}']]", Extension.ToLower());
                    if (XPathNav.SelectSingleNode(TempStringBuilder1.ToString()) != null)
                    {
                        ExtensionNamesXPathNav = XPathNav.SelectSingleNode(TempStringBuilder1.ToString());
                        if (ExtensionNamesXPathNav != null)
                        {
                            // PREVIEWGENERATOR names the processor DLL and APPLICATIONTYPE is
                            // passed to it. A format record lacking either element throws, and the
                            // exception is rethrown.
                            MediaProcessorName = ExtensionNamesXPathNav.SelectSingleNode("PREVIEWGENERATOR").Value;
                            ApplicationType = ExtensionNamesXPathNav.SelectSingleNode("APPLICATIONTYPE").Value;
                            if (ExtensionNamesXPathNav.SelectSingleNode("GENERATORTYPE") != null)
                            {
                                // GENERATORTYPE .NET, in any case, selects the managed wrapper.
                                // Any other value or no element uses the native wrapper.
                                if (ExtensionNamesXPathNav.SelectSingleNode("GENERATORTYPE").Value.ToUpper() == ".NET")
                                    UseManagedMediaProcessor = true;
                            }
                        }
                    }
                    // Without a matching format or with an empty generator name, nothing is probed
                    // and the node keeps its missing dimensions.
                    if (MediaProcessorName != null)
                    {
                        if (MediaProcessorName.Length > 0)
                        {
                            TempStringBuilder1 = new StringBuilder();
                            // Processor binaries are looked up in a Binaries folder under the
                            // installation directory.
                            TempStringBuilder1.AppendFormat(@"{0}Binaries", ALCommon.GetInstallationDir());
                            // The MediaprocessingTimeOut setting, when present, must be numeric or
                            // Convert.ToInt32 throws.
                            if (ConfigurationManager.AppSettings["MediaprocessingTimeOut"] != null)
                                MediaServerTimeOut = Convert.ToInt32(ConfigurationManager.AppSettings["MediaprocessingTimeOut"]);
                            if (!UseManagedMediaProcessor)
                            {
                                CatalogObject = new MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass();
                                // The native wrapper receives the file path and extension. Its
                                // timeout is set even when the setting is absent and the value is
                                // 0.
                                CatalogObject.SetFileAttributes(Path, null, null, null, Extension, 0, 0, 0, 0, 0, null);
                                CatalogObject.GeneratorName = MediaProcessorName;
                                CatalogObject.MediaProcessorFolderPath = TempStringBuilder1.ToString();
                                CatalogObject.ThreadTimeout = MediaServerTimeOut;
                                CatalogObject.GetInfo();
                                // ReturnValue 0 means the probe succeeded. Any other value leaves
                                // the node unchanged and adds no error.
                                if (CatalogObject.ReturnValue == 0)
                                {
                                    if (RenditionNode.SelectSingleNode("HEIGHT") == null)
                                    {
                                        ChildNode = RenditionXMLDoc.CreateElement("HEIGHT");
                                        ChildNode.InnerText = CatalogObject.Height.ToString();
                                        RenditionNode.AppendChild(ChildNode);
                                    }
                                    else
                                    {
                                        RenditionNode.SelectSingleNode("HEIGHT").InnerText = CatalogObject.Height.ToString();
                                    }
                                    if (RenditionNode.SelectSingleNode("WIDTH") == null)
                                    {
                                        ChildNode = RenditionXMLDoc.CreateElement("WIDTH");
                                        ChildNode.InnerText = CatalogObject.Width.ToString();
                                        RenditionNode.AppendChild(ChildNode);
                                    }
                                    else
                                    {
                                        RenditionNode.SelectSingleNode("WIDTH").InnerText = CatalogObject.Width.ToString();
                                    }
                                    if (RenditionNode.SelectSingleNode("DEPTH") == null)
                                    {
                                        ChildNode = RenditionXMLDoc.CreateElement("DEPTH");
                                        ChildNode.InnerText = CatalogObject.Depth.ToString();
                                        RenditionNode.AppendChild(ChildNode);
                                    }
                                    else
                                    {
                                        RenditionNode.SelectSingleNode("DEPTH").InnerText = CatalogObject.Depth.ToString();
                                    }
                                    if (RenditionNode.SelectSingleNode("DPI") == null)
                                    {
                                        ChildNode = RenditionXMLDoc.CreateElement("DPI");
                                        ChildNode.InnerText = CatalogObject.DPI.ToString();
                                        RenditionNode.AppendChild(ChildNode);
                                    }
                                    else
                                    {
                                        RenditionNode.SelectSingleNode("DPI").InnerText = CatalogObject.DPI.ToString();
                                    }
                                }
                            }
                            else
                            {
                                // Only the three processors named here get an EXTRAINFORMATION
                                // block. Any other managed processor gets null extra information.
                                switch (MediaProcessorName)
                                {
                                    case "MSOfficeProcessorWrapper.dll":
                                        sbExtraInformation = new StringBuilder(100);
                                        sbExtraInformation.AppendFormat(@"<EXTRAINFORMATION>
	                                                                    <REQUESTGENERATOR>UPLOADRENDITION</REQUESTGENERATOR>
	                                                                    <OUTPUTFOLDERPATH></OUTPUTFOLDERPATH>
	                                                                    <ISMEDIAPROCESSORONSAMENETWORK/>
	                                                                    <APPLICATIONTYPE>{0}</APPLICATIONTYPE>
	                                                                    <JOBID/>
	                                                                    <JOBPATH></JOBPATH>", ALCommon.TrimAndReplaceSpecialChars(ApplicationType));
                                        sbExtraInformation.Append("</EXTRAINFORMATION>");
                                        ExtraInformation = sbExtraInformation.ToString();
                                        break;
                                    case "CatalogerGenericQWrapper.dll":
                                        sbExtraInformation = new StringBuilder(100);
                                        sbExtraInformation.AppendFormat(@"<EXTRAINFORMATION>
	                                                                    <REQUESTGENERATOR>UPLOADRENDITION</REQUESTGENERATOR>
	                                                                    <OUTPUTFOLDERPATH></OUTPUTFOLDERPATH>
	                                                                    <ISMEDIAPROCESSORONSAMENETWORK/>
	                                                                    <APPLICATIONTYPE>{0}</APPLICATIONTYPE>
	                                                                    <JOBID/>
	                                                                    <JOBPATH></JOBPATH>", ALCommon.TrimAndReplaceSpecialChars(ApplicationType));
                                        sbExtraInformation.Append("</EXTRAINFORMATION>");
                                        ExtraInformation = sbExtraInformation.ToString();
                                        break;
                                    case "FLVWrapper.dll":
                                        sbExtraInformation = new StringBuilder(100);
                                        // Placeholder {0} is the extension, {1} the application
                                        // type and {2} the rendition type, so FLV generation knows
                                        // which rendition it serves.
                                        sbExtraInformation.AppendFormat(@"<EXTRAINFORMATION>
                                                                        <APPLICATIONTYPE>FLVGENERATOR</APPLICATIONTYPE>
                                                                        <MEDIAPROCESSOR>{1}</MEDIAPROCESSOR>
	                                                                    <REQUESTGENERATOR>UPLOADRENDITION</REQUESTGENERATOR>
	                                                                    <OUTPUTFOLDERPATH></OUTPUTFOLDERPATH>
	                                                                    <ISMEDIAPROCESSORONSAMENETWORK/>
	                                                                    <RENDITIONTYPE>{2}</RENDITIONTYPE>
                                                                        <EXTENTIONTYPE>{0}</EXTENTIONTYPE>
	                                                                    <JOBID/>
	                                                                    <JOBPATH></JOBPATH>", Extension, ALCommon.TrimAndReplaceSpecialChars(ApplicationType), RenditionType);
                                        sbExtraInformation.Append("</EXTRAINFORMATION>");
                                        ExtraInformation = sbExtraInformation.ToString();
                                        break;
                                }
                                MediaProcessorWrapperObj = new MediaProcessorWrapper(SessionID, UserID, TenantName, Language);
                                MediaProcessorWrapperObj.SetFileAttributes(Path, null, null, null, Extension, 0, 0, 0, 0, 0, null, ExtraInformation);
                                MediaProcessorWrapperObj.GeneratorName = MediaProcessorName;
                                MediaProcessorWrapperObj.MediaProcessorFolderPath = TempStringBuilder1.ToString();
                                // The managed wrapper keeps its own default timeout unless a
                                // non-zero setting was read.
                                if (MediaServerTimeOut != 0)
                                    MediaProcessorWrapperObj.ThreadTimeout = MediaServerTimeOut;
                                MediaProcessorWrapperObj.GetInfo();
                                // As with the native path, ReturnValue 0 is the only case in which
                                // dimensions are written.
                                if (MediaProcessorWrapperObj.ReturnValue == 0)
                                {
                                    if (RenditionNode.SelectSingleNode("HEIGHT") == null)
                                    {
                                        ChildNode = RenditionXMLDoc.CreateElement("HEIGHT");
                                        ChildNode.InnerText = MediaProcessorWrapperObj.Height.ToString();
                                        RenditionNode.AppendChild(ChildNode);
                                    }
                                    else
                                    {
                                        RenditionNode.SelectSingleNode("HEIGHT").InnerText = MediaProcessorWrapperObj.Height.ToString();
                                    }
                                    if (RenditionNode.SelectSingleNode("WIDTH") == null)
                                    {
                                        ChildNode = RenditionXMLDoc.CreateElement("WIDTH");
                                        ChildNode.InnerText = MediaProcessorWrapperObj.Width.ToString();
                                        RenditionNode.AppendChild(ChildNode);
                                    }
                                    else
                                    {
                                        RenditionNode.SelectSingleNode("WIDTH").InnerText = MediaProcessorWrapperObj.Width.ToString();
                                    }
                                    if (RenditionNode.SelectSingleNode("DEPTH") == null)
                                    {
                                        ChildNode = RenditionXMLDoc.CreateElement("DEPTH");
                                        ChildNode.InnerText = MediaProcessorWrapperObj.Depth.ToString();
                                        RenditionNode.AppendChild(ChildNode);
                                    }
                                    else
                                    {
                                        RenditionNode.SelectSingleNode("DEPTH").InnerText = MediaProcessorWrapperObj.Depth.ToString();
                                    }
                                    if (RenditionNode.SelectSingleNode("DPI") == null)
                                    {
                                        ChildNode = RenditionXMLDoc.CreateElement("DPI");
                                        ChildNode.InnerText = MediaProcessorWrapperObj.DPI.ToString();
                                        RenditionNode.AppendChild(ChildNode);
                                    }
                                    else
                                    {
                                        RenditionNode.SelectSingleNode("DPI").InnerText = MediaProcessorWrapperObj.DPI.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown, so create, update and dynamic rendering report them
                // through their own catch blocks.
                throw;
            }
            // ErrorMessage is set only when the format lookup failed, so a skipped or failed probe
            // still returns null.
            return ErrorMessage;
        }

        /// <summary>
        /// Returns the rendition's file format. A non-empty FILEFORMAT element wins. Otherwise the
        /// format is derived from the path's extension through the file-format collection and
        /// written back into RenditionNode as FILEFORMAT.
        /// </summary>
        internal string GetFileFormat(ref XmlNode RenditionNode, string FilePath)
        {
            XmlNode FileFormatNode;
            string FileFormat = null;
            string fileFormats;
            XPathDocument XPathDoc = null;
            
            XPathNavigator XPathNav = null;            
            string XPath;
            string Extension = null;
            StringBuilder TempStringBuilder1 = null;
            FileFormatNode = RenditionNode.SelectSingleNode("FILEFORMAT");
            if (FileFormatNode != null && !string.IsNullOrEmpty(FileFormatNode.InnerText))
            {
                FileFormat = FileFormatNode.InnerText;
                return FileFormat;
            }
            else
            {
                CommonFunctions CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
                // Any non-empty string returned by this call makes the method return an empty
                // format without touching the node.
                fileFormats = CommonFunctionsObj.GetFileFormatCollectionXML(ref XPathDoc);
                if (!string.IsNullOrEmpty(fileFormats))
                {
                    return string.Empty;
                }
                // Path.GetExtension returns null only for a null path, and an empty string when
                // there is no extension. The Substring below keeps an empty extension empty.
                Extension = System.IO.Path.GetExtension(FilePath);
                if (Extension == null)
                    return string.Empty;
                // Strips the dot, e.g. ".tif" becomes "tif".
                Extension = Extension.Substring(Extension.IndexOf(".") + 1);
                XPath = @"FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";

                TempStringBuilder1 = new StringBuilder(100);
                // Builds a case-insensitive match on FILEEXTENSION for the lowered extension.
                TempStringBuilder1.AppendFormat(@"{0}'{1}']]", XPath, Extension.ToLower());
                XPathNav = XPathDoc.CreateNavigator();
                if ((XPathNav = XPathNav.SelectSingleNode(TempStringBuilder1.ToString())) != null)
                {

                    // A matching record supplies its FILEFORMAT text. If that is empty, FileFormat
                    // stays null and null is written back.
                    XPathNav = XPathNav.SelectSingleNode("FILEFORMAT");
                    if (XPathNav != null && !string.IsNullOrEmpty(XPathNav.Value))
                    {
                        FileFormat = XPathNav.Value;
                    }
                }
                else
                    FileFormat = Extension.ToUpper();
                // The derived format is stored in the node so later steps and the saved record
                // carry it.
                if (FileFormatNode != null)
                    FileFormatNode.InnerText = FileFormat;
                else
                {
                    FileFormatNode = RenditionNode.OwnerDocument.CreateElement("FILEFORMAT");
                    FileFormatNode.InnerText = FileFormat;
                    RenditionNode.AppendChild(FileFormatNode);
                }

                return FileFormat;
            }
           
        }
        /// <summary>
        /// Pushes one file to the media-server transfer service. PATH and DESTINATIONPATH are both
        /// the source path, so the file lands at the same path there. The transfer error, or null,
        /// is returned.
        /// </summary>
        internal string TransferFileToMediaServer(string SourceFilePath, string str_FileName)
        {
            
            StringBuilder InputStringBuilder = null;
            string inputXML = null;
            Welbeza.FileTransferInfrastructure mtomObject;
            string serviceType = "ALMEDIASERVERMTOMWS";
      
            mtomObject = new Welbeza.FileTransferInfrastructure(SessionID.ToString(), UserID.ToString()
                                                                  , TenantName,Language); 
            mtomObject.ToUseServiceURL =Welbeza.ALCommon.GetWebServiceURL(serviceType);
            InputStringBuilder = new StringBuilder(100);
            ErrorXML = null;
            // The name and path go through TrimAndReplaceSpecialChars before being placed in the
            // FILECOLLECTION request.
            InputStringBuilder.AppendFormat(@"<FILECOLLECTION>
                                            <FILE>
                                                <NAME>{0}</NAME>
                                                <PATH>{1}</PATH>
                                                <DESTINATIONPATH>{1}</DESTINATIONPATH>
                                            </FILE>
                                          </FILECOLLECTION>", ALCommon.TrimAndReplaceSpecialChars(str_FileName), ALCommon.TrimAndReplaceSpecialChars(SourceFilePath));
            inputXML = InputStringBuilder.ToString();
            ErrorXML = mtomObject.SaveFile(ref inputXML);
            
            return ErrorXML;
        }
        
        /// <summary>
        /// Renders one stored file to a 72 DPI JPEG and appends three things to the shared
        /// builders: a save entry, a fetch entry and an output tag. The tag is found by matching
        /// the tag's value to ID. The JPEG is named after the cache key in dict_AssetFileIds when
        /// present, otherwise after ID.
        /// </summary>
        internal  string generateLowResolutionFile(XPathNavigator xpNav_FileSystem,
                                        XPathNavigator xpNav_HighResDetailsRoot, string ID, string OutputFolderPath,
                                        ref StringBuilder sb_FileCollectionXML, ref StringBuilder sb_GetFileCollectionXML,
                                        ref StringBuilder sb_Output, Hashtable coll_LowResFiles, bool IsMediaServerActived, Dictionary<string, string> dict_AssetFileIds)
        {
            string filePath;
            XPathNavigator fileonmediaServerNode;
            XPathNavigator tagNavigator;
            string[] cropDimensions;
            string cropDimensionsSeparator = ";";
            StringBuilder sbDimensionActions = null;
            int dpi = 72;
            string assetFilePath = null;
            string assetFileIdstr = null;

            sbDimensionActions = new StringBuilder(100);
            if (xpNav_FileSystem != null)
            {
                // Only the first tag whose value equals ID is used, both for crop dimensions and
                // for the output tag.
                tagNavigator = xpNav_HighResDetailsRoot.SelectSingleNode("tags/tag[@value='" + ID + "']");
                if (tagNavigator != null && !string.IsNullOrEmpty(tagNavigator.GetAttribute("Dimensions","")))
                {
                    sbDimensionActions.Remove(0, sbDimensionActions.Length);
                    // Dimensions is split on semicolons as x;y;width;height. Example
                    // "10;20;300;200" becomes the crop argument "300x200+10+20".
                    cropDimensions = tagNavigator.GetAttribute("Dimensions", "").Split(cropDimensionsSeparator.ToCharArray());
                    sbDimensionActions.Append("<ACTIONLIST>");
                    sbDimensionActions.AppendFormat("<ACTION SEQUENCENUMBER='1' NAME='crop' ARGUMENT='{0}x{1}+{2}+{3}'/>", cropDimensions[2], cropDimensions[3], cropDimensions[0], cropDimensions[1]);
                    sbDimensionActions.Append("</ACTIONLIST>");
                }
                
                // PATH is required on the file node; without it Value is read from null and
                // throws.
                filePath = xpNav_FileSystem.SelectSingleNode("PATH").Value;
                fileonmediaServerNode = xpNav_FileSystem.SelectSingleNode("ONMEDIASERVER");

                //media server active for hires
                if (IsMediaServerActived && fileonmediaServerNode != null
                    && string.Compare(fileonmediaServerNode.Value, "FALSE", true) == 0)
                {
                    // With a media server active, a file marked ONMEDIASERVER FALSE is first
                    // copied there so the renderer can reach it.
                    TransferFileToMediaServer(filePath, Path.GetFileName(filePath));
                }

                // Set immediately before rendering because DynamicRendering clears it after one
                // use.
                ProcessingConditions = "<USE_FALTTEN_ATTRIBUTE>FALSE</USE_FALTTEN_ATTRIBUTE>";

                // Height and width 0 with format JPG and 72 DPI. The crop list is empty when the
                // tag has no Dimensions.
                ErrorXML = DynamicRendering(filePath,0, 0,dpi, "JPG", false, sbDimensionActions.ToString(), out assetFilePath);

                if (string.IsNullOrEmpty(ErrorXML))
                {
                    XPathNavigator navigator = xpNav_HighResDetailsRoot.SelectSingleNode("tags/tag[@value='" + ID + "']");
                    if (navigator != null)
                    {
                        //if assetfileid doesnt exist
                        if (!dict_AssetFileIds.TryGetValue(ID,out assetFileIdstr))
                        {
                            // Uncached items are saved as "<ID>.jpg" in the low-resolution folder,
                            // and the output tag points to the same name.
                            sb_FileCollectionXML.AppendFormat(@"<FILE>
                                                                <NAME>{2}.jpg</NAME>
                                                                <PATH>{0}</PATH>
                                                                <DESTINATIONPATH>{1}\\{2}.jpg</DESTINATIONPATH>
                                                            </FILE>", ALCommon.TrimAndReplaceSpecialChars(assetFilePath)
                                                            , OutputFolderPath, ID);

                            sb_GetFileCollectionXML.AppendFormat(@"<FILE>                                                                                
                                                                <SOURCEPATH>{0}</SOURCEPATH>
                                                                <DESTINATIONPATH>{0}</DESTINATIONPATH>
                                                            </FILE>", ALCommon.TrimAndReplaceSpecialChars(assetFilePath) );
                            // Hashtable.Add throws ArgumentException if the same ID is added twice
                            // in one run, and GenerateLowResolutionFiles reports that through its
                            // catch.
                            coll_LowResFiles.Add(ID, assetFilePath);

                            sb_Output.AppendFormat(@"<tag id='{0}' type='{1}' value='{2}' FilePath='{3}\{4}.jpg'/>",
                                                navigator.GetAttribute("id", ""),
                                                navigator.GetAttribute("type", ""),
                                                navigator.GetAttribute("value", ""), OutputFolderPath,  ID);
                        }
                        else {
                            // Cached items are saved and reported under the cache key, e.g.
                            // "77_5_3.jpg", so the next request finds the file by that key.
                            sb_FileCollectionXML.AppendFormat(@"<FILE>
                                                                <NAME>{2}.jpg</NAME>
                                                                <PATH>{0}</PATH>
                                                                <DESTINATIONPATH>{1}\\{2}.jpg</DESTINATIONPATH>
                                                            </FILE>", ALCommon.TrimAndReplaceSpecialChars(assetFilePath)
                                                        , OutputFolderPath, assetFileIdstr);

                            sb_GetFileCollectionXML.AppendFormat(@"<FILE>                                                                                
                                                                <SOURCEPATH>{0}</SOURCEPATH>
                                                                <DESTINATIONPATH>{0}</DESTINATIONPATH>
                                                            </FILE>", ALCommon.TrimAndReplaceSpecialChars(assetFilePath));
                            coll_LowResFiles.Add(ID, assetFilePath);

                            sb_Output.AppendFormat(@"<tag id='{0}' type='{1}' value='{2}' FilePath='{3}\{4}.jpg'/>",
                                                        navigator.GetAttribute("id", ""),
                                                        navigator.GetAttribute("type", ""),
                                                        navigator.GetAttribute("value", ""), OutputFolderPath, assetFileIdstr);
                            
                        }
                    }                
                }
                else
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_LOWRESGENERATIONFAILED", GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
	        }
            return null;
        }

        /// <summary>
        /// Renders an uploaded file to a 72 DPI JPEG with no crop and names it after ID. The output
        /// tag is found by tagID rather than by value, and the FILECOLLECTION opening tags are
        /// added here if they are still missing.
        /// </summary>
        internal string generateLowResForExternalFiles(string str_InputHighFilePath, string FilePresentOn,
                                       XPathNavigator xpNav_HighResDetailsRoot, string tagID, string OutputFolderPath,
                                       ref StringBuilder sb_FileCollectionXML, ref StringBuilder sb_GetFileCollectionXML,
                                       ref StringBuilder sb_Output, Hashtable coll_LowResFiles, bool IsMediaServerActived, String ID)
        {
            int dpi = 72;
            string assetFilePath = null;
            // Set just before the render because DynamicRendering consumes and clears it.
            ProcessingConditions = "<USE_FALTTEN_ATTRIBUTE>FALSE</USE_FALTTEN_ATTRIBUTE>";
            ErrorXML = DynamicRendering(str_InputHighFilePath, 0, 0,dpi, "JPG", false, null, out assetFilePath);


            if (string.IsNullOrEmpty(ErrorXML))
            {
                // Upload tags are matched on id because their value holds a file path, not an
                // object ID.
                XPathNavigator navigator = xpNav_HighResDetailsRoot.SelectSingleNode("tags/tag[@id='" + tagID + "']");
                if (navigator != null)
                {
                    if (sb_GetFileCollectionXML.ToString().IndexOf("<FILECOLLECTION>") == -1)
                        sb_GetFileCollectionXML.Append("<FILECOLLECTION>");
                    if (sb_FileCollectionXML.ToString().IndexOf("<FILECOLLECTION>") == -1)
                        sb_FileCollectionXML.Append("<FILECOLLECTION>");

                    // The save entry copies the rendered JPEG to "<OutputFolderPath>\<ID>.jpg".
                    // The fetch entry names the same rendered path as source and destination for
                    // pulling it from a media server.
                    sb_FileCollectionXML.AppendFormat(@"<FILE>
                                                            <NAME>{2}.jpg</NAME>
                                                            <PATH>{0}</PATH>
                                                            <DESTINATIONPATH>{1}\\{2}.jpg</DESTINATIONPATH>
                                                        </FILE>", ALCommon.TrimAndReplaceSpecialChars(assetFilePath), OutputFolderPath, ID);


                    sb_GetFileCollectionXML.AppendFormat(@"<FILE>                                                                                
                                                            <SOURCEPATH>{0}</SOURCEPATH>
                                                            <DESTINATIONPATH>{0}</DESTINATIONPATH>
                                                        </FILE>", ALCommon.TrimAndReplaceSpecialChars(assetFilePath));
                    // A repeated ID, such as two uploads with the same ArtworkID and ObjectID,
                    // makes Hashtable.Add throw.
                    coll_LowResFiles.Add(ID, assetFilePath);

                    // The tag's value, an upload path, is passed through
                    // TrimAndReplaceSpecialChars before it goes into the output attribute.
                    sb_Output.AppendFormat(@"<tag id='{0}' type='{1}' value='{2}' FilePath='{3}\{4}.jpg'/>",
                            navigator.GetAttribute("id", ""),
                            navigator.GetAttribute("type", ""),
                            ALSpecialCharHandling.TrimAndReplaceSpecialChars(navigator.GetAttribute("value", "")), OutputFolderPath, ID);
                }
            }
            else
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_LOWRESGENERATIONFAILED", GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
	        return null;
        }

        /*****Checking for solution installed**********/

        public bool IsMediaServerAndSolutionTogether()
        {
            // True only when both registry values under the product key read exactly "1". Any
            // other value, including a missing one, gives false.
            bool isMediaServerAndSolutionHosttedOnSameMachine = false;
            string solutionInstalled = null;
            string strMediaServerEnabled = null;

            strMediaServerEnabled = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "MediaServer Installed");
            solutionInstalled = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "SolutionsInstalled");
            // When both hold, GenerateLowResolutionFiles skips fetching rendered files from the
            // media server before saving them.
            if (strMediaServerEnabled == "1" && solutionInstalled == "1")
                isMediaServerAndSolutionHosttedOnSameMachine = true;
            return isMediaServerAndSolutionHosttedOnSameMachine;
        }

        #endregion
    }
}
