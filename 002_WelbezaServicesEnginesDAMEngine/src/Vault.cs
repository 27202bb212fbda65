/*
 * Manages vault records and their mount-point folders for one user, language and tenant, on top of
 * the engine base class. Creating and updating a vault each load the caller's XML and check names
 * and mount points against existing vaults and the disk. They then collect entity operations in an
 * OperationQueue, create the physical folder when one is needed, and run everything in one
 * OMInterface.Execute call. Deleting a vault first runs a hierarchical search and refuses any
 * vault whose root section still holds subsections, assets or collections. The methods share
 * instance fields for the queue, search helper, current operation and error collector, so each
 * public method builds a new queue or search before using it. Errors come back as XML strings, and
 * a null return means success.
 */
#region APPLICATION NAMESPACE USED
using System;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Diagnostic;
#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class contains methods for processing vaults
    /// </summary>
    public class Vault : ALBaseEngine
    {
        /// <summary>
        /// DECLARE LOCAL GLOBAL VARIABLE TO BE USED WITH IN THIS CLASS ONLY
        /// </summary>
        private OperationQueue QMQueueObj = null;
        /// <summary>
        /// Holds the operation most recently built. CreateVault, DeleteVault, UpdateVault and
        /// FormOperationNodesForUpdatingVaultTypeofSection overwrite it just before each
        /// AddOperation, and nothing reads it after it has been queued.
        /// </summary>
        private Operation OperObj = null;
        /// <summary>
        /// Created again in each public method that runs a queue or a hierarchical search, and used
        /// for Execute and GetHierarchialData.
        /// </summary>
        private Welbeza.Framework.OMInterface OMIObj = null;
        /// <summary>
        /// Set by CreateVault, DeleteVault, UpdateVault and CreateFolder on their error paths.
        /// Callers of CreateFolder return CreateFolder's result rather than reading this field.
        /// </summary>
        private string ReturnErrorXML = null;
        /// <summary>
        /// Replaced by a new SearchHelper in every method that searches, so each search starts from
        /// a freshly configured helper.
        /// </summary>
        private SearchHelper SearchObj = null;
        /// <summary>
        /// Created once in the constructor and shared by every method. Each error path appends a
        /// code to this object and then returns ErrorCollectionXML from it.
        /// </summary>
        private ALEngineError ALEngineErrorObj = null;
        /// <summary>
        /// Supplies GetVaultTypeEnum for the ISSYSTEMVAULT value, and the extra-information node
        /// used on one UpdateVault error path.
        /// </summary>
        private CommonFunctions CommonFunctionsObj = null;
        /// <summary>
        /// Replaced with a new dictionary at the start of each UpdateVault call. Only one
        /// UpdateVault error path fills it, with SECTIONNAME.
        /// </summary>
        private System.Collections.Specialized.StringDictionary strdict_AdditionalInfo = null;
        /// <summary>
        /// Tenant-level default read once in the constructor. CheckforUseMediaServer falls back to
        /// it when a vault node has no ONMEDIASERVER element.
        /// </summary>
        private bool isMediaServerActivated = false;

        /// <summary>
        /// Enum defining the types of object types
        /// </summary>
        public enum ObjectType
        {
            /// <summary>
            /// Tells PrepareTotalUsedDiskSpaceXml that EntityID is a section ID, so the vault is
            /// found through the section's SECTION_VAULT relation.
            /// </summary>
            SECTION,
            /// <summary>
            /// Tells PrepareTotalUsedDiskSpaceXml that EntityID is the vault ID itself, so it is
            /// filtered directly on VAULTID.
            /// </summary>
            VAULT
        } // End public enum ObjectType
        
        #region CONSTRUCTOR
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        /// <param name="UserID">UserID</param>
        /// <param name="Language">Language</param>
        /// <param name="TenantName">TenantName</param>
        public Vault(ulong UserID, string Language, string TenantName)	: base(UserID, Language, TenantName)
        {
            // -- Instantiate local objects only
            ALEngineErrorObj = new ALEngineError();
            // Built with the same user, language and tenant as this engine instance.
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            // This instance keeps the media-server setting it reads here for its whole lifetime.
            isMediaServerActivated = ALCommon.IsMediaServerActivated(TenantName);
        }//End Of CONSTRUCTOR
        #endregion

        #region FUNCTIONS
        #region PUBLIC
        #region CREATEVAULT
        /// <summary>
        /// This function creates new vault
        /// </summary>
        /// <param name="VaultXML"></param>
        public string CreateVault(ref string VaultXML)
        {
            // Status holds the error XML from each sub-step. Null means the step succeeded, and
            // any non-null value ends the method.
            string Status = null;
            string XMLToReturn = null;

            XmlDocument VaultXMLDoc = null;
            XmlDocument SectionXMLDoc = null;

            XmlNode VaultNode = null;
            XmlNode SectionNode = null;
            XmlNode NameNode = null;
            XmlNode PathNode = null;
            XmlNode IDNode = null;
            XmlNode VaultIDNode = null;
            XmlNode VaultRootSection = null;
            XmlNode SectionVaultRelation = null;
            XmlNode SectionOwnerRelation = null;

            ulong SectionIDInulong = 0;
            ulong VaultIDInulong = 0;

            string VaultSecurityPolicy = null;
            string SectionXML = null;
            XmlNode DescriptionNode = null;
            string MountPoint = null;

            Section SectionObj = null;
            XmlNode isRootSectionNode = null;
            XmlNode markedAsDeletedNode = null;
            XmlNode IsSysVaultNode = null;
            XmlNode AssetCountNode = null;
            XmlNode sectionCountNode = null;
            //used to normalize the segments of the mount point path
            System.Text.StringBuilder sbPath = null;
            string[] arrPathSegments;
            XmlNode TotalUsedSpace = null;            
            XmlNode OnMediaServer = null;
            string VaultType = null;
            bool VaultCreationSuccess = false;
            bool onMediaServer = true;

            DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;

            try
            {
                VaultXMLDoc = new XmlDocument();
                SectionXMLDoc = new XmlDocument();
                // A fresh queue for this call. The root-section create, its access-rights
                // operations and the vault create are all added here and run together at the end.
                QMQueueObj = new OperationQueue(true);

                // Malformed XML throws here and is reported through the catch block as
                // DAMENGINE_VAULT_VAULTCREATIONFAILED.
                VaultXMLDoc.LoadXml(VaultXML);
                VaultNode = VaultXMLDoc.DocumentElement;


                // Every new vault starts with a TOTALUSEDSPACE of 0. CheckIfDiskSpaceAvailable and
                // PrepareTotalUsedDiskSpaceXml later read and replace this value.
                TotalUsedSpace = VaultXMLDoc.CreateElement("TOTALUSEDSPACE");
                TotalUsedSpace.InnerText = "0";
                VaultNode.AppendChild(TotalUsedSpace);
                
                // MountPoint here holds the vault NAME, not the MOUNTPOINT element. It is used as
                // the duplicate-name key and as both NAME and PATH of the root section; the real
                // mount path is read into strMountPoint further down.
                MountPoint = VaultNode.SelectSingleNode("NAME").InnerText;

                // VAULTTYPE is required. GetVaultTypeEnum converts it into the root section's
                // ISSYSTEMVAULT value.
                VaultType = VaultNode.SelectSingleNode("VAULTTYPE").InnerText;

                // A vault whose name matches the tenant's artwork-producer vault name is kept off
                // the media server. Any other vault uses its own ONMEDIASERVER element or, without
                // one, the tenant default.
                if (isVaultForArtworkProducer(VaultNode))
                    onMediaServer = false;
                else
                     onMediaServer = CheckforUseMediaServer(VaultNode);

                // The directory helper is bound to the storage location chosen above, so the
                // folder-exists check and the folder creation below both look in the same place.
                DirectoryOperationsObj = new DirectoryEngine.DirectoryOperations(this.UserID, this.Language, this.TenantName, onMediaServer);               

                // Added only when the caller did not supply it, written as TRUE or FALSE, which
                // bool.Parse in CheckforUseMediaServer accepts. A caller-supplied value is kept as
                // given, even for the artwork-producer vault.
                if (VaultNode.SelectSingleNode("ONMEDIASERVER") == null)
                {
                    OnMediaServer = VaultXMLDoc.CreateElement("ONMEDIASERVER");
                    OnMediaServer.InnerText = onMediaServer.ToString().ToUpper();
                    VaultNode.AppendChild(OnMediaServer);
                }

                // The ref parameter is updated this early so that a caller who gets an error back
                // still sees the added TOTALUSEDSPACE and ONMEDIASERVER elements. It is
                // overwritten again once VAULTID is added and the security policy and
                // configuration elements are removed.
                VaultXML = VaultNode.OuterXml;
                
                // Name uniqueness is checked before any ID is allocated or anything is queued.
                // VaultAlreadyExists also treats a failed lookup as an existing vault, in which
                // case its read error and this error are both appended.
                if (VaultAlreadyExists(MountPoint))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTWITHTHISNAMEEXISTS", this.GetType().ToString(), "CreateVault");
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                
                // IDNode is reused to hold the MOUNTPOINT element, so that a normalized path can
                // be written back into the vault XML.
                IDNode = VaultNode.SelectSingleNode("MOUNTPOINT");
                string strMountPoint = IDNode.InnerText;



                // Normalization runs only when a space sits directly next to a backslash. Example:
                // D:\Media \ Demo splits into D:, "Media " and " Demo "; each segment is trimmed
                // and the segments are rejoined, giving D:\Media\Demo.
                if (strMountPoint.Contains(" \\") || strMountPoint.Contains("\\ "))
                {
                    sbPath = new System.Text.StringBuilder();
                    arrPathSegments = strMountPoint.Split('\\');
                    for (int i = 0; i < arrPathSegments.Length; i++)
                    {
                        // The last segment gets a backslash only if the original path ended with
                        // one. Split leaves an empty final segment in that case, so D:\A \B\
                        // becomes D:\A\B\ with exactly one trailing backslash.
                        if (i + 1 == arrPathSegments.Length)
                        {
                            if (strMountPoint.EndsWith("\\"))
                                sbPath.AppendFormat("{0}\\", arrPathSegments[i].Trim());
                            else
                                sbPath.AppendFormat("{0}", arrPathSegments[i].Trim());
                        }
                        else
                        {
                            sbPath.AppendFormat("{0}\\", arrPathSegments[i].Trim());

                        }
                    }

                    strMountPoint = sbPath.ToString();
                    // The cleaned path replaces the MOUNTPOINT text, so the vault record stores
                    // the same path that is checked and created on disk.
                    IDNode.InnerText = strMountPoint;
                }
                // Rejects a mount point that lies inside an existing vault's mount point.
                // CheckIfMountPointAlreadyUsed describes how the prefix is matched.
                if (CheckIfMountPointAlreadyUsed(strMountPoint))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_MOUNTPOINTALREADYUSED", this.GetType().ToString(), "CreateVault");
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                // Rejects a mount point whose folder already exists on the storage location chosen
                // above.
                if (DirectoryOperationsObj.IsFolderExists(strMountPoint))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_MOUNTPOINTALREADYEXSISTS", this.GetType().ToString(), "CreateVault");
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                // VAULT_SECURITYPOLICY is required and must be numeric. It is removed from the
                // vault XML and applied to the root section through SetAccessRights instead. A
                // missing element or a non-numeric value throws and ends in the catch block.
                VaultSecurityPolicy = VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY").InnerText;
                VaultNode.RemoveChild(VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY"));

                // A caller-supplied VAULTID is used as is; otherwise a new ID is read and
                // appended. In both cases VaultIDInulong feeds the root section's relations.
                if (VaultNode.SelectSingleNode("VAULTID") == null)
                {
                    UniqueID.Read(ref VaultIDInulong);
                    VaultIDNode = VaultXMLDoc.CreateElement("VAULTID");
                    VaultIDNode.InnerText = VaultIDInulong.ToString();
                    VaultNode.AppendChild(VaultIDNode);
                }
                else
                    VaultIDInulong = Convert.ToUInt64(VaultNode.SelectSingleNode("VAULTID").InnerText);
                
                // Prepare the root-section XML
                SectionNode = SectionXMLDoc.CreateElement("SECTION");

                // The root section always gets a newly read ID, separate from the vault ID.
                IDNode = SectionXMLDoc.CreateElement("SECTIONID");
                UniqueID.Read(ref SectionIDInulong);
                IDNode.InnerText = SectionIDInulong.ToString();
                SectionNode.AppendChild(IDNode);

                NameNode = SectionXMLDoc.CreateElement("NAME");
                NameNode.InnerText = MountPoint;
                SectionNode.AppendChild(NameNode);

                // Element not mandatory, treated so
                if (VaultNode.SelectSingleNode("DESCRIPTION") != null)
                {
                    DescriptionNode = SectionXMLDoc.CreateElement("DESCRIPTION");
                    DescriptionNode.InnerText = VaultNode.SelectSingleNode("DESCRIPTION").InnerText;
                    SectionNode.AppendChild(DescriptionNode);
                }

                // Copy the vault configuration XML (arbitary in nature from client) to section
                if (VaultNode.SelectSingleNode("CONFIGURATIONXML") != null)
                {
                    // ImportNode copies the whole CONFIGURATIONXML subtree into the section
                    // document, because a node cannot be appended to a different XmlDocument. The
                    // subtree is then removed from the vault, so it is stored only on the root
                    // section.
                    SectionNode.AppendChild(SectionXMLDoc.ImportNode(VaultNode.SelectSingleNode("CONFIGURATIONXML"), true));
                    VaultNode.RemoveChild(VaultNode.SelectSingleNode("CONFIGURATIONXML"));
                }


                PathNode = SectionXMLDoc.CreateElement("PATH");
                // The root section's PATH is the vault name. UpdateVault later reads this PATH and
                // passes it to the vault-type batch update.
                PathNode.InnerText = MountPoint; 
                SectionNode.AppendChild(PathNode);

                isRootSectionNode = SectionXMLDoc.CreateElement("ISROOTSECTION");
                // Marks this section as the vault's root. DeleteVault and UpdateVault find it by
                // filtering on the VAULT_ROOTSECTION relation set below.
                isRootSectionNode.InnerText = "1";
                SectionNode.AppendChild(isRootSectionNode);

                // 0 marks a live item. DeleteVault reports children marked 1 as marked for delete
                // and children marked 2 as marked for permanent delete.
                markedAsDeletedNode = SectionXMLDoc.CreateElement("MARKEDASDELETED");
                markedAsDeletedNode.InnerText = "0";
                SectionNode.AppendChild(markedAsDeletedNode);

                IsSysVaultNode = SectionXMLDoc.CreateElement("ISSYSTEMVAULT");
                // CommonFunctions turns the vault type string into the ISSYSTEMVAULT value.
                // UpdateVault writes the same kind of value to sections when the type changes.
                IsSysVaultNode.InnerText = CommonFunctionsObj.GetVaultTypeEnum(VaultType);
                SectionNode.AppendChild(IsSysVaultNode);

                AssetCountNode = SectionXMLDoc.CreateElement("ASSETCOUNTINPATH");
                AssetCountNode.InnerText = "0"; //by default
                SectionNode.AppendChild(AssetCountNode);

                sectionCountNode = SectionXMLDoc.CreateElement("ASSETCOUNTINSECTION");
                sectionCountNode.InnerText = "0";//by default
                SectionNode.AppendChild(sectionCountNode);

                // Relation between section and the vault
                VaultRootSection = SectionXMLDoc.CreateElement("VAULT_ROOTSECTION");
                ((XmlElement)VaultRootSection).SetAttribute("TYPE", "RELATION");
                ((XmlElement)VaultRootSection).SetAttribute("PARENTID", "TRUE");
                // Both relations point at the vault ID with PARENTID set to TRUE. DeleteVault and
                // UpdateVault filter on VAULT_ROOTSECTION to find this section, and follow
                // SECTION_VAULT to read the vault's own fields.
                VaultRootSection.InnerText = VaultIDInulong.ToString();
                SectionNode.AppendChild(VaultRootSection);

                SectionVaultRelation = SectionXMLDoc.CreateElement("SECTION_VAULT");
                ((XmlElement)SectionVaultRelation).SetAttribute("TYPE", "RELATION");
                ((XmlElement)SectionVaultRelation).SetAttribute("PARENTID", "TRUE");
                SectionVaultRelation.InnerText = VaultIDInulong.ToString();
                SectionNode.AppendChild(SectionVaultRelation);

                SectionOwnerRelation = SectionXMLDoc.CreateElement("SECTION_OWNER");
                ((XmlElement)SectionOwnerRelation).SetAttribute("TYPE", "RELATION");
                // The creating user becomes the section owner. UpdateVault refuses to proceed when
                // this owner cannot be found.
                SectionOwnerRelation.InnerText = this.UserID.ToString();
                SectionNode.AppendChild(SectionOwnerRelation);

                // Form the operation to create the root-section
                SectionXML = SectionNode.OuterXml;

                // The root section is queued before the vault itself. The vault create is added
                // only after the folder exists.
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", SectionXML);
                QMQueueObj.AddOperation(OperObj);

                SectionObj = new Section(this.UserID, this.Language, this.TenantName);
                // SetAccessRights receives the queue by reference, so anything it adds runs in the
                // same Execute call. A non-null Status stops the method before the folder or any
                // record is created.
                Status = SectionObj.SetAccessRights(SectionIDInulong, this.UserID.ToString(), Convert.ToUInt64(VaultSecurityPolicy),
                                  DAM_SecurityPolicyLevel.INFRASTRUCTURE, ref QMQueueObj, false);
                if (Status != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_SETTINGSECURITYPOLICYFAILED", this.GetType().ToString(), "CreateVault", null, Status);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                // The folder is created before the queue runs, so a path error stops the method
                // with no database change. CreateFolder already returns a complete error
                // collection, which is passed back unchanged.
                Status = CreateFolder(ref DirectoryOperationsObj, strMountPoint, "CreateVault");
                if (Status != null)
                    return Status;
                VaultCreationSuccess = true;
                // Serialized again so the returned XML includes VAULTID and no longer carries
                // VAULT_SECURITYPOLICY or CONFIGURATIONXML.
                VaultXML = VaultNode.OuterXml;
                // Form the operation to create the vault
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", VaultXML);
                QMQueueObj.AddOperation(OperObj);

                // All queued operations become one XML request for OMInterface.Execute.
                XMLToReturn = QMQueueObj.Xml;


                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // XMLToReturn is passed by ref, but only Status is examined. A non-null Status
                // becomes a DAMENGINE_VAULT_VAULTCREATIONFAILED error.
                Status = OMIObj.Execute(ref XMLToReturn);
                if (Status != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTCREATIONFAILED", this.GetType().ToString(), "CreateVault", null, Status);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
            }
            catch (Exception ObjEx)
            {
                // The exception detail is logged for the tenant, but the caller receives the error
                // collection, not the exception XML.
                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTCREATIONFAILED", this.GetType().ToString(), "CreateVault", ObjEx);
                ReturnErrorXML = ALEngineError.PrepareExceptionXML(ObjEx);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ReturnErrorXML);
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            // Null signals a successful create, and VaultXML then holds the vault XML that was
            // sent for storage.
            return null;
        }
        /// <summary>
        /// This function check whether its the vault is for artwork producer
        /// </summary>
        /// <param name="VaultNode"></param>
        /// <returns></returns>
        private bool isVaultForArtworkProducer(XmlNode VaultNode)
        {
            string VaultName = null;
            ALCommon ObjALCommon = null;
            string artworkproducervaultname = null;

            try
            {
                ObjALCommon = new ALCommon();
                VaultName = VaultNode.SelectSingleNode("NAME").InnerText;
                // Reads the tenant's configured artwork-producer vault name into the out
                // parameter.
                ObjALCommon.GetTenantSetting(TenantName, "CONFIGURATION/ARTWORKPRODUCER/VAULTNAME",out artworkproducervaultname);
                // The comparison ignores case through ToUpper. Example: a setting of Artwork
                // matches a vault named ARTWORK.
                if (artworkproducervaultname.ToUpper() == VaultName.ToUpper())
                    return true;
                else
                    return false;
            }
            catch
            {
                // Any failure gives false, including a missing NAME element or a null setting. The
                // vault then falls through to the normal media-server choice.
                return false;
            }
        }
        #endregion
        #region DELETEVAULT
        /// <summary>
        /// This function deletes a vault
        /// </summary>
        /// <param name="VaultID"></param>
        public string DeleteVault(ulong VaultID)
        {
            string XMLToReturn = null;

            string SearchResult = null;
            XmlDocument VaultCollectionXMLDoc = null;

            XmlNode VaultNode = null;

            XmlNode MountPointNode = null;
            string MountPoint = null;
            StringBuilder sbSearchXML = null;
            string OnMediaServer = null;
            string VaultName = null;
            Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;


            try
            {
                // Created first, because both the hierarchical search and the later Execute go
                // through it.
                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);

                sbSearchXML = new StringBuilder(1000);
                // The search starts at the section whose VAULT_ROOTSECTION relation points at
                // VaultID. It pulls the vault's MOUNTPOINT, ONMEDIASERVER and NAME through
                // SECTION_VAULT, plus the ID and MARKEDASDELETED flag of each subsection, digital
                // asset and collection related to that section. AUTHORIZATIONREQUIRED is set to
                // FALSE in the request.
                sbSearchXML.AppendFormat(
                                    @"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>VAULTID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>VAULT_ROOTSECTION</RELATIONSHIPNAME>
			                                                </FILTER>				                                            
		                                                </FILTERLIST>                                                        
		                                                <RELATIONSHIP NAME='SECTION_VAULT'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>MOUNTPOINT</FIELDNAME>
					                                                <ALIAS>MOUNTPOINT</ALIAS>
				                                                </EXPRESSION>	
                                                                <EXPRESSION>
					                                                <FIELDNAME>ONMEDIASERVER</FIELDNAME>
					                                                <ALIAS>ONMEDIASERVER</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>                                                            
		                                                </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SECTION_SUBSECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>MARKEDASDELETED</FIELDNAME>
					                                                <ALIAS>MARKEDASDELETED</ALIAS>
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
					                                                <FIELDNAME>MARKEDASDELETED</FIELDNAME>
					                                                <ALIAS>MARKEDASDELETED</ALIAS>
				                                                </EXPRESSION>                                                                
			                                                </SELECTLIST>                                                            
		                                                </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SECTION_COLLECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                                <ALIAS>COLLECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>MARKEDASDELETED</FIELDNAME>
					                                                <ALIAS>MARKEDASDELETED</ALIAS>
				                                                </EXPRESSION>                                                                
			                                                </SELECTLIST>                                                            
		                                                </RELATIONSHIP>", TenantName, this.Language, this.UserID.ToString(), SessionID.ToString(), VaultID.ToString());
                // Closes the TARGETENTITY and SEARCH elements opened in the format string.
                sbSearchXML.Append(@"</TARGETENTITY>
                                                    </SEARCH>");

                // The return value is an error string, and the data comes back through
                // SearchResult. A non-null return is converted with PrepareErrorXML and returned
                // directly, without going through the error collector.
                XMLToReturn = OMIObj.GetHierarchialData(sbSearchXML.ToString(), ref SearchResult);
                
                if (XMLToReturn != null)
                {
                    ReturnErrorXML = ALEngineError.PrepareErrorXML(XMLToReturn);
                    Diagnostic.ExceptionTracing.TraceLog("Error in DeleteVault", "DAMEngine", this.TenantName, System.DateTime.Now);
                    return ReturnErrorXML;
                }


                VaultCollectionXMLDoc = new XmlDocument();
                VaultCollectionXMLDoc.LoadXml(SearchResult);
                // If no root section is found, VaultNode is null and the next statement throws.
                // The catch block reports that as DAMENGINE_VAULT_VAULTDELETIONFAILED.
                VaultNode = VaultCollectionXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");

                // Any subsection, asset or collection under the root section blocks deletion,
                // whatever its state. The inner checks only choose which error to report.
                if (VaultNode.SelectSingleNode("SECTION_SUBSECTION/SECTION") != null ||
                    VaultNode.SelectSingleNode("SECTION_DIGITALASSET/DIGITALASSET") != null ||
                     VaultNode.SelectSingleNode("SECTION_COLLECTION/COLLECTION") != null)
                {
                    // The first matching state wins. Live items (0) give VAULTNOTEMPTY; otherwise
                    // items marked 1 give CONTENTSMARKEDFORDELETE; otherwise items marked 2 give
                    // CONTENTSMARKEDFORPERMANANTDELETE. Example: one live asset plus one
                    // subsection marked 1 reports only VAULTNOTEMPTY. Children with any other
                    // value append no error, but the method still returns the collection.
                    if (VaultNode.SelectNodes("SECTION_SUBSECTION/SECTION/MARKEDASDELETED[text()='0']").Count > 0 ||
                        VaultNode.SelectNodes("SECTION_DIGITALASSET/DIGITALASSET/MARKEDASDELETED[text()='0']").Count > 0 ||
                        VaultNode.SelectNodes("SECTION_COLLECTION/COLLECTION/MARKEDASDELETED[text()='0']").Count > 0)

                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTNOTEMPTY", this.GetType().ToString(), "DeleteVault");

                    else if (VaultNode.SelectNodes("SECTION_SUBSECTION/SECTION/MARKEDASDELETED[text()='1']").Count > 0 ||
                        VaultNode.SelectNodes("SECTION_DIGITALASSET/DIGITALASSET/MARKEDASDELETED[text()='1']").Count > 0 ||
                        VaultNode.SelectNodes("SECTION_COLLECTION/COLLECTION/MARKEDASDELETED[text()='1']").Count > 0)

                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_CONTENTSMARKEDFORDELETE", this.GetType().ToString(), "DeleteVault");
                    else if (VaultNode.SelectNodes("SECTION_SUBSECTION/SECTION/MARKEDASDELETED[text()='2']").Count > 0 ||
                        VaultNode.SelectNodes("SECTION_DIGITALASSET/DIGITALASSET/MARKEDASDELETED[text()='2']").Count > 0 ||
                        VaultNode.SelectNodes("SECTION_COLLECTION/COLLECTION/MARKEDASDELETED[text()='2']").Count > 0)

                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_CONTENTSMARKEDFORPERMANANTDELETE", this.GetType().ToString(), "DeleteVault");

                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                // Reads the vault's mount point, media-server flag and name from the SECTION_VAULT
                // branch of the result, when that branch is present.
                MountPointNode = VaultNode.SelectSingleNode("SECTION_VAULT/VAULT");
                if (MountPointNode != null)
                {
                    // The storage location comes from the vault's stored ONMEDIASERVER value,
                    // falling back to the tenant default.
                    DirectoryOperationsObj = new Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations(this.UserID, this.Language, this.TenantName, CheckforUseMediaServer(MountPointNode));
                    MountPoint = MountPointNode.SelectSingleNode("MOUNTPOINT").InnerText;
                    OnMediaServer = MountPointNode.SelectSingleNode("ONMEDIASERVER").InnerText;
                    VaultName = MountPointNode.SelectSingleNode("NAME").InnerText;
                }
                    
                

                // Only one operation is queued: deleting the VAULT entity with this ID.
                QMQueueObj = new OperationQueue(true);

                OperObj = new Operation("ENTITY", "DELETE");
                OperObj.AddParameter("ENTITYID", VaultID.ToString());
                OperObj.AddParameter("ENTITYTYPENAME", "VAULT");
                QMQueueObj.AddOperation(OperObj);
                
                XMLToReturn = QMQueueObj.Xml;

                
                // A non-null result from Execute means the delete failed. That result is passed to
                // AppendError with DAMENGINE_VAULT_VAULTDELETIONFAILED.
                XMLToReturn = OMIObj.Execute(ref XMLToReturn);
                if (XMLToReturn != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTDELETIONFAILED", this.GetType().ToString(), "DeleteVault", null, XMLToReturn);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

            }
            catch (Exception objEx)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTDELETIONFAILED", this.GetType().ToString(), "DeleteVault", objEx);
                ReturnErrorXML = ALEngineError.PrepareExceptionXML(objEx);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ReturnErrorXML);
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnErrorXML;
            }

            // Null means the vault delete ran without error.
            return null;
        } // End DeleteVault	
        #endregion
        #region UPDATEVAULT

        /// <summary>
        /// This function updates the vault.
        /// </summary>
        /// <param name="VaultXML"></param>
        public string UpdateVault(string VaultXML)
        {
            string Status = null;
            string XMLToReturn = null;
            string SearchResult = null;

            XmlDocument InputXMLDoc = null;
            XmlDocument SearchOutputXMLDoc = null;

            XmlNode InputRootNode = null;
            XmlNode RootNode = null;
            
            XmlNode NameNode = null;
            XmlNode DescriptionNode = null;
            XmlNode SecurityPolicyNode = null;

            string MountPoint = null;
            string VaultSecurityPolicy = null;
            string VaultID = null;           

            string RootSectionID = null;
            XmlNode OwnerNode = null;
            Section SectionObj = null;
            XmlNode VaultTypeNode = null;
            string VaultType = null; 
            string CurrentVaultType = null;
            string SectionPath = null;
            
            DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            bool OnMediaServer = false;

            try
            {
                InputXMLDoc = new XmlDocument(); 
                SearchOutputXMLDoc = new XmlDocument();
                // A fresh queue collects, in order: any path updates from a rename, the root
                // section update, access-rights operations, a vault-type batch update and finally
                // the vault update. One Execute call runs them all.
                QMQueueObj = new OperationQueue(true);

                // Additional info object
                strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();

                InputXMLDoc.LoadXml(VaultXML);
                InputRootNode = InputXMLDoc.DocumentElement;
                
                // Get the vaultID
                VaultID = InputRootNode.SelectSingleNode("VAULTID").InnerText;

                // MOUNTPOINT is optional. When present, it must not lie inside any stored mount
                // point, including this vault's own. Example: with C:\Store\Demo stored, moving to
                // C:\Store\Demo\New is rejected.
                if(InputRootNode.SelectSingleNode("MOUNTPOINT")!=null)
                {
                    MountPoint=InputRootNode.SelectSingleNode("MOUNTPOINT").InnerText;
                    
                    if (CheckIfMountPointAlreadyUsed(MountPoint))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_MOUNTPOINTALREADYUSED", this.GetType().ToString(), "UpdateVault");
                        XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                        return XMLToReturn;
                    }
                }

                // VAULTTYPE is optional. When it is absent, no vault-type batch update is queued.
                if (InputRootNode.SelectSingleNode("VAULTTYPE") != null)
                {
                    VaultType = InputRootNode.SelectSingleNode("VAULTTYPE").InnerText;
                }

                // Prepare the search criteria
                // Search the root section of the vault with its owner, vault details, path, name and security policy
                
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                // Sorting by SECTIONID and keeping a single result returns one section linked to
                // the vault through the VAULT_ROOTSECTION filter below.
                SearchObj.MaxResultSize = 1; // Return only root section

                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("VAULTID", "EQUALTO", VaultID, false, "SECTION.VAULT_ROOTSECTION");
                // Besides the section's own fields, the result carries the owner's USERID, the
                // vault's VAULTTYPE and ONMEDIASERVER, and the whole security policy entity. All
                // of these are read back below.
                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");                 
                SearchObj.AddFields("VAULTTYPE", "SECTION.SECTION_VAULT");                
                SearchObj.AddFields("ONMEDIASERVER", "SECTION.SECTION_VAULT");                
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("NAME", "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                SearchResult = null;
                // A non-null return is a search error; the data arrives through SearchResult.
                XMLToReturn = SearchObj.DoSearch(ref SearchResult);

                if (XMLToReturn != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_ROOTSECTIONREADFAILED", this.GetType().ToString(), "UpdateVault", null, XMLToReturn);
                    // PrepareErrorXML's result is overwritten two lines later. The caller receives
                    // the error collection, with the search error passed to AppendError.
                    ReturnErrorXML = ALEngineError.PrepareErrorXML(XMLToReturn);
                    Diagnostic.ExceptionTracing.TraceLog("Error in UpdateVault", "DAMEngine", this.TenantName, System.DateTime.Now);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                
                // Validation of the root section
                SearchOutputXMLDoc = new XmlDocument();
                SearchOutputXMLDoc.LoadXml(SearchResult);

                // The checks below run in order, and each one ends the method: no root section,
                // then no owner, then no security policy, then no create permission for the
                // current user in the root section.
                RootNode = SearchOutputXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (RootNode != null)
                {
                    // Get the root-section ID
                    RootSectionID = RootNode.SelectSingleNode("SECTIONID").InnerText;
                    OwnerNode = RootNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    VaultTypeNode = RootNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTTYPE");
                    CurrentVaultType = VaultTypeNode.InnerText;
                    // SectionPath keeps the PATH read from the database. It is the value later
                    // passed to the vault-type batch update.
                    SectionPath = RootNode.SelectSingleNode("PATH").InnerText;
                    SecurityPolicyNode = RootNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");

                    ((XmlElement)RootNode).SetAttribute("MODIFIED", "TRUE");
                    SectionObj = new Section(this.UserID, this.Language, this.TenantName);

                    if (OwnerNode != null)
                    {
                        if (SecurityPolicyNode != null)
                        {
                            // Check if root-section is accessible for the current user (by checking the create permission)
                            if (!SectionObj.IsAccessAllowed(OwnerNode.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_CREATEACCESSDENIED", this.GetType().ToString(), "UpdateVault");
                                XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                                return XMLToReturn;
                            }
                        }
                        else // Root Node Section's security policy does not exist in the database
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "UpdateVault");
                            XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                            return XMLToReturn;
                        }
                    }
                    else // Root Node Section's Owner Node does not exist in the database
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_ROOTSECTIONOWNERNOTFOUND", this.GetType().ToString(), "UpdateVault");
                        XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                        return XMLToReturn;
                    }
                }
                else // Root Node Section does not exist in the database
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_ROOTSECTIONNOTFOUND", this.GetType().ToString(), "UpdateVault");
                    XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return XMLToReturn;
                }

                // The storage location comes from the vault's stored ONMEDIASERVER value, or the
                // tenant default when it is missing. The folder check and folder creation
                // therefore use the vault's current location.
                OnMediaServer = CheckforUseMediaServer(RootNode.SelectSingleNode("SECTION_VAULT/VAULT"));
                DirectoryOperationsObj = new Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations(this.UserID, this.Language, this.TenantName, CheckforUseMediaServer(RootNode.SelectSingleNode("SECTION_VAULT/VAULT")));
                //To check whether MountPoint already exists.
                if (DirectoryOperationsObj.IsFolderExists(MountPoint))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_MOUNTPOINTALREADYEXSISTS", this.GetType().ToString(), "UpdateVault");
                    XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return XMLToReturn;
                }
               

                // Process the input XML
                if (InputRootNode.SelectSingleNode("NAME") != null)
                {
                    // A rename is detected ignoring case. Example: changing demo to Demo queues no
                    // path updates and leaves NAME unchanged in the payload.
                    if (RootNode.SelectSingleNode("NAME").InnerText.ToUpper() != InputRootNode.SelectSingleNode("NAME").InnerText.ToUpper())
                    {
                        // Path operations for the renamed section tree go into the queue before
                        // the root section update.
                        SectionObj.FormOperationNodesForUpdatingPath(RootNode.SelectSingleNode("SECTIONID").InnerText,
                                  InputRootNode.SelectSingleNode("NAME").InnerText, ref QMQueueObj);
                        if (RootNode.SelectSingleNode("PATH") != null)
                        {
                            // PATH is removed from the payload, so the UPDATEDATA written below
                            // does not carry the old path.
                            RootNode.RemoveChild(RootNode.SelectSingleNode("PATH"));
                        }
                        NameNode = RootNode.SelectSingleNode("NAME");
                        NameNode.InnerText = InputRootNode.SelectSingleNode("NAME").InnerText;
                    }
                }

                // DESCRIPTION is updated in place. If the root section has none, the element is
                // created in the search document so it can be appended to RootNode.
                if (InputRootNode.SelectSingleNode("DESCRIPTION") != null)
                {
                    DescriptionNode = RootNode.SelectSingleNode("DESCRIPTION");
                    if (DescriptionNode != null)
                        DescriptionNode.InnerText = InputRootNode.SelectSingleNode("DESCRIPTION").InnerText;
                    else
                    {
                        DescriptionNode = SearchOutputXMLDoc.CreateElement("DESCRIPTION");
                        DescriptionNode.InnerText = InputRootNode.SelectSingleNode("DESCRIPTION").InnerText;
                        RootNode.AppendChild(DescriptionNode);
                    }
                }

                // The payload is the root section node from the search result, marked MODIFIED and
                // edited above. It is queued ahead of the access-rights and vault operations.
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", RootNode.OuterXml);
                QMQueueObj.AddOperation(OperObj);

                // Form the operation to update the access rights
                if (InputRootNode.SelectSingleNode("VAULT_SECURITYPOLICY[@DISASSOCIATE]") != null)
                {
                    // Only the first policy element flagged DISASSOCIATE is stripped from the
                    // vault payload, and no operation is queued for it.
                    InputRootNode.RemoveChild(InputRootNode.SelectSingleNode("VAULT_SECURITYPOLICY[@DISASSOCIATE]"));
                }

                // A VAULT_SECURITYPOLICY with TYPE RELATION carries a numeric policy ID. It is
                // removed from the vault payload and applied to the root section for its existing
                // owner.
                if (InputRootNode.SelectSingleNode("VAULT_SECURITYPOLICY[@TYPE=\"RELATION\"]") != null)
                {
                    VaultSecurityPolicy = InputRootNode.SelectSingleNode("VAULT_SECURITYPOLICY[@TYPE=\"RELATION\"]").InnerText; 
                    InputRootNode.RemoveChild(InputRootNode.SelectSingleNode("VAULT_SECURITYPOLICY[@TYPE=\"RELATION\"]"));

                    if (OwnerNode != null)
                    {
                        // SetAccessRights adds to the shared queue. A non-null Status is reported
                        // as DAMENGINE_VAULT_COMPLETEACCESSDENIED.
                        Status = SectionObj.SetAccessRights(Convert.ToUInt64(RootSectionID), OwnerNode.InnerText, 
                                    Convert.ToUInt64(VaultSecurityPolicy), DAM_SecurityPolicyLevel.INFRASTRUCTURE, 
                                    ref QMQueueObj, false);
                        if (Status != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_COMPLETEACCESSDENIED", this.GetType().ToString(), "UpdateVault", null, Status);
                            XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                            return XMLToReturn;
                        }
                    }
                    else
                    {
                        CommonFunctionsObj.FormExtraInformationNode(RootSectionID, NameNode.InnerText, "Section owner does not exists");
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", NameNode.InnerText);
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTUPDATIONFAILED", this.GetType().ToString(), "UpdateVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, Status);
                        XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                        return XMLToReturn;
                    }
                }

                // The type batch update is queued only when a new VAULTTYPE is given and differs
                // from the stored one, ignoring case. Example: stored Media and input MEDIA queue
                // nothing.
                if (!string.IsNullOrEmpty(VaultType) && string.Compare(CurrentVaultType, VaultType, true) != 0)
                {
                    FormOperationNodesForUpdatingVaultTypeofSection(SectionPath, VaultType, ref QMQueueObj);
                }

                // The new mount folder is created only when a mount point was supplied. This
                // happens before Execute, so a folder error leaves the database unchanged.
                if (!string.IsNullOrEmpty(MountPoint))
                {
                    Status= CreateFolder(ref DirectoryOperationsObj, MountPoint, "UpdateVault");
                    if (Status != null)
                        return Status;
                }

                // Form the operation to update the vault
                VaultXML = InputRootNode.OuterXml;
                // The vault update goes last. It uses the input XML after the security-policy
                // elements were removed; any NAME, DESCRIPTION, MOUNTPOINT and VAULTTYPE stay as
                // sent.
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", VaultXML);
                QMQueueObj.AddOperation(OperObj);
                              
                XMLToReturn = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // Runs every queued operation in one call. A non-null Status becomes
                // DAMENGINE_VAULT_VAULTUPDATIONFAILED.
                Status = OMIObj.Execute(ref XMLToReturn);
                if (Status != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTUPDATIONFAILED", this.GetType().ToString(), "UpdateVault", null, Status);
                    XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return XMLToReturn;
                }
            }
            catch (Exception objEx)
            {
                // The exception XML is logged for the tenant, and the caller receives the error
                // collection.
                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTUPDATIONFAILED", this.GetType().ToString(), "UpdateVault", objEx);
                XMLToReturn = ALEngineError.PrepareExceptionXML(objEx);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, XMLToReturn);
                XMLToReturn = ALEngineErrorObj.ErrorCollectionXML;
                return XMLToReturn;
            }

            // Null means the update ran without error.
            return null;
        } // End UpdateVault
        #endregion
        
        #region PREPARETOTALUSEDDISKESPACEXML
        /// <summary>
        /// This function add total used space in vault.
        /// </summary>
        /// <param name="EntityID"></param>
        /// <param name="Type"></param>
        /// <param name="VaultXML"></param>
        public string PrepareTotalUsedDiskSpaceXml(ulong EntityID, Vault.ObjectType Type, ref string VaultXML)
        {
            string XMLToReturn = null;
            string exceptionXml = null;
            XmlDocument VaultXMLDoc = null;
            XmlNode VaultNode = null;
            XmlNode TotalUsedSpaceNode = null;
            XmlNode MountPointNode = null;
            string VaultLocation = null;
            Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            ulong Size = 0;
            

            

            try
            {
               
                VaultXMLDoc = new XmlDocument();
                // Finds the single vault that owns EntityID.
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "VAULTID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1; // Return only 1 vault here

                

                SearchObj.Init("VAULT", "ENTITY");
                // SECTION looks the vault up through the section's SECTION_VAULT relation. VAULT
                // filters on the vault ID directly.
                if(Type==ObjectType.SECTION)
                    SearchObj.AddFilter("SECTIONID", "EQUALTO", EntityID.ToString(), false, "VAULT.SECTION_VAULT");
                else
                    SearchObj.AddFilter("VAULTID", "EQUALTO", EntityID.ToString(), false, "VAULT");

                // The mount point locates the folder, ONMEDIASERVER selects the storage, and
                // TOTALUSEDSPACE is the node that gets rewritten.
                SearchObj.AddFields("ENTITY", "MOUNTPOINT", "VAULT");
                SearchObj.AddFields("ENTITY", "TOTALUSEDSPACE", "VAULT");
                SearchObj.AddFields("ENTITY", "ONMEDIASERVER", "VAULT");

                VaultLocation = null;
                // VaultLocation first receives the search XML, and is reused for the mount path
                // after parsing.
                XMLToReturn = SearchObj.DoSearch(ref VaultLocation);

                if (XMLToReturn != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTREADFAILED", this.GetType().ToString(), "PrepareUpdateVaultsTotalUsedDiskSpaceXml", null, XMLToReturn);
                    exceptionXml = ALEngineError.PrepareErrorXML(XMLToReturn);
                    Diagnostic.ExceptionTracing.TraceLog("Error in PrepareUpdateVaultsTotalUsedDiskSpaceXml", "DAMEngine", this.TenantName, System.DateTime.Now);
                    exceptionXml = ALEngineErrorObj.ErrorCollectionXML;
                    return exceptionXml;
                }
               
                VaultXMLDoc = new XmlDocument();
                VaultXMLDoc.LoadXml(VaultLocation);
               
                // If no vault is found, VaultNode is null and setting the attribute throws. The
                // catch block then returns exception XML.
                VaultNode = VaultXMLDoc.SelectSingleNode("VAULTCOLLECTION/VAULT");
                ((XmlElement)VaultNode).SetAttribute("MODIFIED", "TRUE");
                MountPointNode = VaultNode.SelectSingleNode("MOUNTPOINT");
                VaultLocation = MountPointNode.InnerText;
                // TOTALUSEDSPACE must be in the result, or the assignment below throws.
                TotalUsedSpaceNode = VaultNode.SelectSingleNode("TOTALUSEDSPACE");

                
                DirectoryOperationsObj = new DirectoryEngine.DirectoryOperations(this.UserID, this.Language, TenantName, CheckforUseMediaServer(VaultNode));                
                
                // GetFolderSize fills Size by reference with the measured folder size. A non-null
                // return is an error XML, and the vault XML is then left unprepared.
                exceptionXml = DirectoryOperationsObj.GetFolderSize(VaultLocation, ref Size);                
                
                if (exceptionXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTSIZEFAILED", this.GetType().ToString(), "CreateAssetRendition", null, exceptionXml);
                    exceptionXml = ALEngineErrorObj.ErrorCollectionXML;
                    return exceptionXml;
                }

                // The measured size replaces the stored total rather than adding to it.
                TotalUsedSpaceNode.InnerText = Size.ToString();

                // MOUNTPOINT is looked up again and removed, so the prepared XML does not send it
                // back with the size.
                MountPointNode = VaultNode.SelectSingleNode("MOUNTPOINT");
                if (MountPointNode != null)
                    VaultNode.RemoveChild(MountPointNode);

                // The method only prepares the XML and returns it through VaultXML; nothing is
                // queued or executed here.
                VaultXML = VaultNode.OuterXml;
            }
            catch (Exception ex)
            {
                // Unlike the other public methods, this returns the exception XML itself, not the
                // error collection.
                exceptionXml = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, exceptionXml);
                return exceptionXml;
            }

            return null;
        } // End PrepareTotalUsedDiskSpaceXml
        #endregion

        #endregion

        #region STATIC

        #region CheckIfDiskSpaceAvailable

        /// <summary>
        ///   This method is used to find out if the file being attached can fit in the current vault given the size and MAXALLOWEDDISKSPACE and  TOTALUSEDSPACE are set in vaults
        /// </summary>
        /// <param name="FileSize"></param>
        /// <param name="VaultNode"></param>
        /// <returns></returns>
        internal static bool CheckIfDiskSpaceAvailable(UInt64 FileSize,ref System.Xml.XmlNode VaultNode)
        {
            ulong maxDiskSpace = 0;
            ulong totalUsedDiskSpace = 0;

            XmlNode MaxAllowedDiskSpaceNode = null;
            XmlNode TotalUsedDiskSpace = null;
            
            try
            {
                // A missing MAXALLOWEDDISKSPACE leaves the limit at 0, which the check below
                // treats as no limit.
                MaxAllowedDiskSpaceNode = VaultNode.SelectSingleNode("MAXALLOWEDDISKSPACE");
                if (MaxAllowedDiskSpaceNode != null)
                    maxDiskSpace = Convert.ToUInt64(MaxAllowedDiskSpaceNode.InnerText);

                TotalUsedDiskSpace = VaultNode.SelectSingleNode("TOTALUSEDSPACE");
                if (TotalUsedDiskSpace != null)
                    totalUsedDiskSpace = Convert.ToUInt64(TotalUsedDiskSpace.InnerText);

                // Example: limit 1000, used 900 and file 50 give 950, which fits, so
                // TOTALUSEDSPACE becomes 950 and true is returned. A file of 150 gives 1050, which
                // returns false and leaves the node unchanged. With a limit of 0 the total is
                // never updated.
                if (maxDiskSpace != 0)
                {
                    if ((totalUsedDiskSpace + FileSize) > maxDiskSpace)
                    {
                        return false;
                    }
                    else
                    {
                        // The vault node is updated in place, so the caller's XML already holds
                        // the new total when true is returned.
                        TotalUsedDiskSpace.InnerText = Convert.ToString((totalUsedDiskSpace + FileSize));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // A non-numeric limit or total gives false, the same answer as having no space.
                return false;
            }
        }
        #endregion

        #region FormOperationNodesForUpdatingVaultTypeofSection

        /// <summary>
        /// Queues one BATCHUPDATE that sets ISSYSTEMVAULT on sections selected by path. One filter
        /// matches SectionPath exactly, and the other matches paths starting with SectionPath plus
        /// a backslash. Example: for Demo the values are Demo and Demo\, so Demo\Sub is targeted
        /// and Demo2 is not. The QMQueueObj parameter shadows the field of the same name, while
        /// OperObj is the shared field.
        /// </summary>
        internal string FormOperationNodesForUpdatingVaultTypeofSection(string SectionPath, string vaultType, ref OperationQueue QMQueueObj)
        {
            StringBuilder sbPath = null;
            string vaultTypeNode = null;
            StringBuilder sbBatchUpdateXML = null;

            try
            {
                // An empty or null path queues nothing and still returns null.
                if (!string.IsNullOrEmpty(SectionPath))
                {
                    sbBatchUpdateXML = new StringBuilder(200);
                    sbPath = new StringBuilder();
                    sbPath.AppendFormat("{0}\\", SectionPath);
                    // Uses the same GetVaultTypeEnum call that CreateVault uses for the root
                    // section.
                    vaultTypeNode = CommonFunctionsObj.GetVaultTypeEnum(vaultType);
                    sbBatchUpdateXML.Append("<ENTITYCOLLECTION AuthorizationRequired='FALSE'>");

                    // Both path values pass through ALCommon.TrimAndReplaceSpecialChars before
                    // they are placed in the XML. The collection carries AuthorizationRequired set
                    // to FALSE.
                    sbBatchUpdateXML.AppendFormat(
                                                 @"<SECTION>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>PATH</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                            </FILTER>
                                                            <FILTER>
                                                                <EXPRESSION>PATH</EXPRESSION>
                                                                <OPERATOR>STARTSWITH</OPERATOR>
                                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <ISSYSTEMVAULT>{2}</ISSYSTEMVAULT>
                                                    </SECTION>",
                                                                ALCommon.TrimAndReplaceSpecialChars(SectionPath), 
                                                                ALCommon.TrimAndReplaceSpecialChars(sbPath.ToString()), 
                                                                vaultTypeNode.ToString());

                    sbBatchUpdateXML.Append("</ENTITYCOLLECTION>");

                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", sbBatchUpdateXML.ToString());
                    QMQueueObj.AddOperation(OperObj);
                }
                // Returns null whenever nothing is thrown; failures reach the caller only as
                // exceptions.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region LogErrorForDeleteFolder
        /// <summary>
        /// This function will log error when attempting to delete vault folder.
        /// </summary> 
        /// <param name="MethodName"></param>
        /// <param name="VaultID"></param>
        /// <param name="VaultName"></param>
        /// <param name="VaultLocation"></param>
        /// <param name="OnMediaServer"></param>
        /// <param name="ErrorXml"></param>
        private void LogErrorForDeleteFolder(string MethodName, string VaultID, string VaultName, string VaultLocation, string OnMediaServer, string ErrorXml)
        {
            StringBuilder AdditionalInfo = new StringBuilder(200);
            Welbeza.IOProxy.Context ioContext = null;
            string SourcePath = null;
            // SolutionName is set on the instance itself when empty, so the DAM default also
            // applies to later calls on this object.
            if (string.IsNullOrEmpty(this.SolutionName))
                this.SolutionName = "DAM";
            // All values are formatted as given into an ADDITIONALINFO element, together with the
            // managed thread ID of the calling thread.
            AdditionalInfo.AppendFormat(@"<ADDITIONALINFO UserID='{0}' SessionID='{1}' Language='{2}' TenantName='{3}'>
                                        <METHODNAME>{4}</METHODNAME>                                            
                                        <VAULTID>{5}</VAULTID>   
                                        <VAULTNAME>{6}</VAULTNAME>
                                        <VAULTLOCATION>{7}</VAULTLOCATION>
                                        <ONMEDIASERVER>{8}</ONMEDIASERVER>
                                        <ERRORXML>{9}</ERRORXML>
                                        <THREADID>{10}</THREADID>
                                  </ADDITIONALINFO>",
                                                      UserID, SessionID, Language, TenantName,
                                                      MethodName,
                                                      VaultID, VaultName, VaultLocation, OnMediaServer,
                                                      ErrorXml,
                                                      System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());


            // The log message names the folder path and the calling method.
            SourcePath = string.Format("Attempting to delete folder from path: {0} from Method: {1}", VaultLocation, MethodName);

            // The context carries user, session, tenant and solution, plus the ADDITIONALINFO
            // text, into WriteLog.
            ioContext = new Welbeza.IOProxy.Context(UserID, SessionID, TenantName, SolutionName, AdditionalInfo.ToString());
            Welbeza.IOProxy.SASMOMDirectory.WriteLog(SourcePath, ioContext);
            
        }


        #endregion
        #region VaultAlreadyExists
        /// <summary>
        /// This function check that the vault already exists in the database
        /// </summary>
        /// <param name="VaultName"></param>
        /// <returns></returns>
        private bool VaultAlreadyExists(string VaultName)
        {
            string CommonOutputXmlDocument = null;
            string SearchResult = null;
            XmlDocument ObjXmlDocument = null;
            XmlNode Node = null;

            try
            {
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "VAULTID";
                SearchObj.SortOrder = "ASC";
                // One match is enough to decide.
                SearchObj.MaxResultSize = 1; // Return only 1 vault

                SearchObj.Init("VAULT", "ENTITY");

                // Matches vaults whose NAME equals the given name.
                SearchObj.AddFilter("NAME", "EQUALTO", VaultName, false, "VAULT");

                SearchObj.AddFields("VAULTID", "VAULT");

                SearchResult = null;
                CommonOutputXmlDocument = SearchObj.DoSearch(ref SearchResult);

                // A failed search counts as an existing vault: the read error is appended and true
                // is returned, so CreateVault stops.
                if (CommonOutputXmlDocument != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTREADFAILED", this.GetType().ToString(), "VaultAlreadyExists", null, CommonOutputXmlDocument);
                    return true;
                }

                ObjXmlDocument = new XmlDocument();
                ObjXmlDocument.LoadXml(SearchResult);

                Node = ObjXmlDocument.SelectSingleNode("VAULTCOLLECTION/VAULT");
                if (Node != null)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                // Exceptions go to the caller, whose catch block reports them as a creation
                // failure.
                throw ex;
            }
        } //End VaultAlreadyExists
        #endregion

        #region CheckIfMountPointAlreadyUsed
        /// <summary>
        /// 1) Mountpoint : Mountpoint is the logical path where we specify as the base for all vault related files and folders
        /// 2) Consider the following : for Demo vault the mountpoint is c:\WelbeZa\MediaStore\Demo
        /// 3) \Demo\OriginalAssets is for original assets \Previews is for previews and \Renditions is for renditions
        /// 4) The logical path of a section  / collection / asset is also maintained by the application
        ///    For exmple if an asset named "A1" is inside a collection named "C1" which in turn is inside a section named "S1" then
        ///    the logical path would be /S1/C1/A1
        /// 5) A new mountpoint can never lie inside the mountpoint of an existing vault
        /// </summary>
        /// <returns></returns>
        private bool CheckIfMountPointAlreadyUsed(string MountPoint)
        {
            string CommonOutputXmlDocument = null;
            XmlDocument ObjXmlDocument = null;
            string SearchResult = null;
            XmlNodeList MountPointNodes = null;
            StringBuilder sbPath = null;

            try
            {
                sbPath = new StringBuilder();
                    // No MaxResultSize is set here, unlike the other searches in this class. The
                    // loop below compares each MOUNTPOINT the search returns.
                    SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "VAULTID";
                    SearchObj.SortOrder = "ASC";

                    SearchObj.Init("VAULT", "ENTITY");

                    SearchObj.AddFields("VAULTID", "VAULT");
                    SearchObj.AddFields("MOUNTPOINT", "VAULT");
                    
                    SearchResult = null;
                    CommonOutputXmlDocument = SearchObj.DoSearch(ref SearchResult);

                    if (CommonOutputXmlDocument != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTREADFAILED", this.GetType().ToString(), "CheckIfMountPointAlreadyUsed", null, CommonOutputXmlDocument);
                        // A read error is treated as an overlap. DAMENGINE_VAULT_VAULTREADFAILED
                        // is appended and true is returned, so the caller refuses the mount point.
                        return true;
                    }

                    ObjXmlDocument = new XmlDocument();
                    ObjXmlDocument.LoadXml(SearchResult);

                    MountPointNodes = ObjXmlDocument.SelectNodes("VAULTCOLLECTION/VAULT/MOUNTPOINT");

                    // Each stored mount point gets a trailing backslash before the prefix test, so
                    // only folders beneath it match. Example: with C:\Store\Demo stored,
                    // C:\Store\Demo\Sub returns true, while C:\Store\Demo2 and C:\Store\Demo
                    // itself do not match here. An identical path is left to the later
                    // folder-exists check.
                    foreach (XmlNode ChildNode in MountPointNodes)
                    {
                        // The builder is cleared on each pass, so the previous prefix does not
                        // carry over.
                        sbPath.Remove(0, sbPath.Length);
                        sbPath.AppendFormat("{0}\\", ChildNode.InnerText);

                        // The comparison ignores case using the current culture.
                        if (MountPoint.StartsWith(sbPath.ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }

                    // No stored mount point is a prefix of the new one.
                    return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        } //End CheckIfMountPointAlreadyUsed:
        #endregion

        #region CheckforUseMediaServer
        /// <summary>
        /// Returns the node's ONMEDIASERVER value when the node has one, and the tenant default
        /// otherwise. bool.Parse accepts TRUE or FALSE in any casing, as CreateVault writes them,
        /// and throws on anything else. Every caller runs it inside a try block whose catch handles
        /// that exception.
        /// </summary>
        private bool CheckforUseMediaServer(XmlNode VaultNode)
        {
            if (VaultNode.SelectSingleNode("ONMEDIASERVER") == null)
                return isMediaServerActivated;
            else
                return bool.Parse(VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText);
        }
        #endregion

        #region Create Folder
        /// <summary>
        /// Creates the mount-point folder and turns a failure into a vault error code. Only rooted
        /// paths are attempted: C:\Store\Demo or \\server\share\Demo go on to DirectoryOperations,
        /// while Store\Demo gets DAMENGINE_VAULT_CREATEFOLDER without touching the disk. The return
        /// is either null or a complete error collection that callers pass straight back.
        /// </summary>
        private string CreateFolder(ref Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations DirectoryOperationsObj, string FolderPath, string FunctionName)
        {
            string MethodOutPut = null;
            XmlDocument ErrorCheckDoc = null;
            XmlNode ExceptionNode = null;            

            // Path.IsPathRooted also accepts a path that starts with a single backslash and has no
            // drive letter.
            if (System.IO.Path.IsPathRooted(FolderPath))
            {
                MethodOutPut = DirectoryOperationsObj.CreateFolder(FolderPath);
                if (MethodOutPut != null)
                {
                    ErrorCheckDoc = new XmlDocument();
                    ErrorCheckDoc.LoadXml(MethodOutPut);
                    // The exception type is read from the nested inner error of the returned XML.
                    ExceptionNode = ErrorCheckDoc.SelectSingleNode("ERRORCOLLECTION/ERROR/INNERERROR/ERROR/EXCEPTIONTYPE");

                    #region read exception type                   

                    // The switch compares the type name after ToUpper, so any casing matches.
                    // Several types share INVALIDPATHFORMOUNTPOINT, an IOException is reported as
                    // READONLYPATHFORMOUNTPOINT, and any unlisted type falls to UNKNOWNERROR.
                    switch (ExceptionNode.InnerText.ToUpper())
                    {
                        case "PATHTOOLONGEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_TOOLONGPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                        case "DIRECTORYNOTFOUNDEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_INVALIDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                        case "UNAUTHORIZEDACCESSEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_UNAUTHORIZEDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                        case "ARGUMENTNULLEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_EMPTYPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                        case "ARGUMENTEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_INVALIDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                        case "NOTSUPPORTEDEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_INVALIDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                        case "IOEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_READONLYPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                        case "EXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_INVALIDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                        default:
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_UNKNOWNERROR", this.GetType().ToString(), FunctionName, null, MethodOutPut);
                            break;
                    }
                    #endregion

                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

            }
            else
            {
                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_CREATEFOLDER", this.GetType().ToString(), FunctionName);
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnErrorXML;
            }

            return null;
        }
        #endregion

        #endregion

        #endregion
    }//End Of Class
}//End Of Namespace
