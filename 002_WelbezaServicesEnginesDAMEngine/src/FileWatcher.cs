/*
 * Supplies per-tenant watch folder settings and creates, updates, deletes and associates
 * FILENOTIFICATION entity records. Each write follows one pattern: an Operation goes into an
 * OperationQueue, the queue's XML is run through OMInterface.Execute, and a non-null result
 * becomes an error collection string that the method returns, with null meaning success.
 * GetAllFileWatcherMountPoints loads each tenant's configuration file and merges its CATALOGER and
 * DAMSETTINGS values into one FILEWATCHERCOLLECTION. GetUnProcessedJobs connects as the system
 * user, impersonates Admin in each tenant, cancels and logs jobs that have an empty original path,
 * and returns the remaining jobs tagged with their tenant. The queue, operation, interface and XML
 * fields are scratch state that every call overwrites, and every method reports errors through the
 * one ALEngineErrorObj.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using Welbeza.Framework;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using System.Configuration;
using System.Text;
using Welbeza.Services.Common;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Engine whose public methods return an error collection XML string, or null on success; any
    /// data goes back through out or ref parameters.
    /// </summary>
    public class FileWatcher : ALBaseEngine
    {
        /// <summary>
        /// Reassigned at the start of each operation. No method reads back a value that an earlier
        /// call left in these fields.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        private Operation OperObj = null;
        private OMInterface OMIObj = null;
        private string ErrorXML = null;
        private string OperationXML = null;
        private ALEngineError ALEngineErrorObj = null;
        private CommonFunctions CommonFunctionsObj = null;
        /// <summary>
        /// Created anew for each tenant in GetUnProcessedJobs with that tenant's impersonated user.
        /// </summary>
        private SearchHelper SearchObj = null;

        /// <summary>
        /// Only the error collector and a CommonFunctions bound to the caller's user, language and
        /// tenant are built here; the queue and OMInterface objects are made per call.
        /// </summary>
        public FileWatcher(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
        }


        /// <summary>
        /// Returns null and passes out a FILEWATCHERCOLLECTION string holding one FILEWATCHER for
        /// each tenant that has a CATALOGER section or network folder support. With no tenants at
        /// all, the out value is null. Unlike the other methods, this one rethrows exceptions
        /// instead of turning them into error XML.
        /// </summary>
        public string GetAllFileWatcherMountPoints(out string FileWatcherMountPoints)
        {
            StringBuilder FileWatcherMounPointXMLBuilderObj = null;
            StringBuilder TenantXMLFilePathBuilderObj = null;
            XmlDocument OutPutDoc = null;
            XmlDocument TenantXMLDoc = null;
            XmlNode CatalogerConfigurationNodeObj = null;
            XmlNode XMLNodeObj = null;
            XmlNode NewXMLNodeObj = null;
            XmlNode ChildXMLNodeObj = null;
            StringCollection TenantsCollObj = null;
            XmlNode DamSettingNodeObj = null;

            try
            {
                OutPutDoc = new XmlDocument();
                TenantXMLFilePathBuilderObj = new StringBuilder();
                TenantXMLDoc = new XmlDocument();
                TenantsCollObj = new StringCollection();
                // The out value is set first, so every exit without an exception leaves it
                // assigned.
                FileWatcherMountPoints = null;

                FileWatcherMounPointXMLBuilderObj = new StringBuilder();
                FileWatcherMounPointXMLBuilderObj.AppendFormat("{0}Configuration\\XML\\", ALCommon.GetInstallationDir());


                //Get all the tenants in the system
                TenantsCollObj = CommonFunctions.GetAllTenants();

                // The collection element is created only when there is at least one tenant, which
                // is also the only case in which it is read at the end.
                if (TenantsCollObj.Count > 0)
                    XMLNodeObj = TenantXMLDoc.CreateElement("FILEWATCHERCOLLECTION");

                // One XmlDocument is reloaded for every tenant, and every FILEWATCHER node is
                // created in that document.
                for (int i = 0; i < TenantsCollObj.Count; i++)
                {
                    // Reset on each pass, so a FILEWATCHER built for the previous tenant is never
                    // appended again.
                    NewXMLNodeObj = null;
                    TenantXMLFilePathBuilderObj.Remove(0, TenantXMLFilePathBuilderObj.Length);
                    TenantXMLFilePathBuilderObj.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantsCollObj[i]));
                    // Load replaces the whole document, but elements created from it earlier stay
                    // attached to XMLNodeObj. Those elements were never children of the document,
                    // so each tenant's results survive the next reload.
                    TenantXMLDoc.Load(TenantXMLFilePathBuilderObj.ToString());

                    // A tenant file without CONFIGURATION/CATALOGER gets no cataloger fields, but
                    // it can still produce a FILEWATCHER from DAMSETTINGS below.
                    CatalogerConfigurationNodeObj = TenantXMLDoc.SelectSingleNode("CONFIGURATION/CATALOGER");

                    if (CatalogerConfigurationNodeObj != null)
                    {
                        NewXMLNodeObj = TenantXMLDoc.CreateElement("FILEWATCHER");

                        // TENANTNAME and APPLICATION come first, followed by a copy of each
                        // CATALOGER child in document order.
                        ChildXMLNodeObj = TenantXMLDoc.CreateElement("TENANTNAME");
                        ChildXMLNodeObj.InnerText = TenantsCollObj[i];
                        NewXMLNodeObj.AppendChild(ChildXMLNodeObj);

                        ChildXMLNodeObj = TenantXMLDoc.CreateElement("APPLICATION");
                        ChildXMLNodeObj.InnerText = "CATALOGER";
                        NewXMLNodeObj.AppendChild(ChildXMLNodeObj);

                        foreach (XmlNode catnode in CatalogerConfigurationNodeObj.ChildNodes)
                        {
                            ChildXMLNodeObj = TenantXMLDoc.CreateElement(catnode.Name);

                            // An element with any child, including a lone text node, keeps its
                            // inner markup. For example, <MOUNTPOINT>D:\x</MOUNTPOINT> has one
                            // text child and takes the InnerXml branch, while an empty
                            // <MOUNTPOINT/> takes the other branch and yields an empty element.
                            if (catnode.ChildNodes.Count > 0)
                                ChildXMLNodeObj.InnerXml = catnode.InnerXml;
                            else
                                ChildXMLNodeObj.InnerText = catnode.InnerText;

                            NewXMLNodeObj.AppendChild(ChildXMLNodeObj);
                        }

                        // When CATALOGER has no ENABLEVERSONING element, the output gets one set
                        // to TRUE. An existing value was already copied by the loop above and is
                        // left unchanged.
                        if (CatalogerConfigurationNodeObj.SelectSingleNode("ENABLEVERSONING") == null)
                        {
                            ChildXMLNodeObj = TenantXMLDoc.CreateElement("ENABLEVERSONING");
                            ChildXMLNodeObj.InnerText = "TRUE";
                            NewXMLNodeObj.AppendChild(ChildXMLNodeObj);
                        }
                    }



                    // Getting Network Folder information
                    XmlNode DamSettingNode = TenantXMLDoc.SelectSingleNode("CONFIGURATION/DAMSETTINGS");
                    if (DamSettingNode != null)
                    {

                        // Network folder data is added only when SUPPORTNETWORKFOLDER is exactly
                        // the upper-case text TRUE. A tenant with that flag but no CATALOGER still
                        // gets a FILEWATCHER, just without TENANTNAME or APPLICATION.
                        if (DamSettingNode.SelectSingleNode("SUPPORTNETWORKFOLDER") != null && DamSettingNode.SelectSingleNode("SUPPORTNETWORKFOLDER").InnerText == "TRUE")
                        {
                            if (NewXMLNodeObj == null)
                                NewXMLNodeObj = TenantXMLDoc.CreateElement("FILEWATCHER");
                            ChildXMLNodeObj = TenantXMLDoc.CreateElement(WelbeZaFileWatcherServiceConstants.SUPPORTNETWORKFOLDER);
                            ChildXMLNodeObj.InnerText = DamSettingNode.SelectSingleNode("SUPPORTNETWORKFOLDER").InnerText;
                            NewXMLNodeObj.AppendChild(ChildXMLNodeObj);

                            ChildXMLNodeObj = TenantXMLDoc.CreateElement(WelbeZaFileWatcherServiceConstants.NETWORKFOLDERPATH);
                            // NETWORKFOLDERPATH must be present whenever the flag is TRUE, because
                            // its InnerText is read without a null check.
                            ChildXMLNodeObj.InnerText = DamSettingNode.SelectSingleNode("NETWORKFOLDERPATH").InnerText;
                            NewXMLNodeObj.AppendChild(ChildXMLNodeObj);

                        }
                    }


                    // The XMP setting is added only to a FILEWATCHER node made above; a tenant with
                    // neither CATALOGER nor a network folder has none.
                    if (NewXMLNodeObj != null && DamSettingNode != null && DamSettingNode.SelectSingleNode(WelbeZaFileWatcherServiceConstants.XMPSUPPORTREQUIRED) != null)
                    {
                        // Copies the XMP setting text as it stands under the element name from the
                        // service constants.
                        ChildXMLNodeObj = TenantXMLDoc.CreateElement(WelbeZaFileWatcherServiceConstants.XMPSUPPORTREQUIRED);
                        ChildXMLNodeObj.InnerText = DamSettingNode.SelectSingleNode(WelbeZaFileWatcherServiceConstants.XMPSUPPORTREQUIRED).InnerText;
                        NewXMLNodeObj.AppendChild(ChildXMLNodeObj);
                    }

                    // A tenant with neither section adds nothing to the collection.
                    if (NewXMLNodeObj != null)
                        XMLNodeObj.AppendChild(NewXMLNodeObj);
                }


                // When tenants exist but none is configured, the result is an empty
                // FILEWATCHERCOLLECTION element rather than null.
                if (TenantsCollObj.Count > 0)
                    FileWatcherMountPoints = XMLNodeObj.OuterXml;
                else
                    FileWatcherMountPoints = null;

                // On success the return value is null, and the data travels only in the out
                // parameter.
                return null;
            }
            catch (Exception ExceptionObj)
            {
                throw ExceptionObj;
            }
        }


        /// <summary>
        /// Submits the caller's XML unchanged as a single ENTITY CREATEDATA operation. The ref
        /// parameter is never reassigned here, so it still holds the input afterwards; only
        /// OperationXML is passed by reference to Execute.
        /// </summary>
        public string CreateFileNotification(ref string FileNotificationXML)
        {
            string ErrorCollectionXML = null;

            try
            {
                //Create QMQueue
                QMQueueObj = new OperationQueue(false);
                // Create Operation Object
                OperObj = new Operation("ENTITY", "CREATEDATA");
                // Add Parameters
                OperObj.AddParameter("INPUTXML", FileNotificationXML);
                // Add operation to the queue
                QMQueueObj.AddOperation(OperObj);
                // Get the Queue XML
                OperationXML = QMQueueObj.Xml;



                // Create Master Object
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // Call Execute through Master
                ErrorXML = OMIObj.Execute(ref OperationXML);
                // A non-null Execute result is recorded under the creation-failed prefix together
                // with the Execute error text, and the collected error XML is returned.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_FILENOTIFICATIONCREATIONFAILED,
                        this.GetType().ToString(), "CreateFileNotification", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }
                else
                    return null;
            }
            catch (Exception ExceptionObj)
            {
                // Exceptions are not rethrown; they are recorded under the same prefix and
                // returned as error XML.
                ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_FILENOTIFICATIONCREATIONFAILED,
                    this.GetType().ToString(), "CreateFileNotification", ExceptionObj, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Links a user to a file notification. It builds an ASSEMBLY element from the
        /// USER_FILENOTIFICATION relationship type and runs it as a RELATION ASSOCIATEINSTANCE
        /// operation. The three failure cases each return error XML under their own prefix.
        /// </summary>
        public string AssociateUserWithFileNotification(ulong NewUserID, ulong NotificationID)
        {
            XmlNode XMLNodeObj = null;
            ulong UniqueID = 0;
            XmlDocument OutputDoc = null;
            XmlDocument RelationNodeDoc = null;
            XmlNode RelationTypeNode = null;
            XmlNode AssemblyNode = null;
            XmlNode nd_Container = null;
            XmlNode nd_Contains = null;
            XmlNode nd_RelationID = null;
            XmlNode nd_RelationType = null;
            XmlNode nd_ItemNode = null;
            XmlNode nd_ContainerID = null;
            string relation_Container_Contains = null;
            string ErrorCollectionXML = null;

            try
            {
                // The relationship definition comes back as XML. A read failure is reported under
                // its own prefix, but without the underlying error text.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("USER_FILENOTIFICATION", out relation_Container_Contains);

                if (ErrorXML == null)
                {
                    RelationNodeDoc = new XmlDocument();
                    RelationNodeDoc.LoadXml(relation_Container_Contains);
                    RelationTypeNode = RelationNodeDoc.SelectSingleNode("RELATIONSHIPTYPE");
                    // If the returned XML has no RELATIONSHIPTYPE root, a relation-not-found error
                    // is returned instead.
                    if (RelationTypeNode != null)
                    {
                        AssemblyNode = RelationNodeDoc.CreateElement("ASSEMBLY");

                        nd_ItemNode = RelationNodeDoc.CreateElement("ASSEMBLYID");
                        // A fresh unique ID is read for the new assembly record.
                        Welbeza.UniqueID.Read(ref UniqueID);
                        nd_ItemNode.InnerText = UniqueID.ToString();
                        AssemblyNode.AppendChild(nd_ItemNode);

                        nd_Container = RelationNodeDoc.CreateElement("CONTAINERTYPEID");
                        // The container, contains and relationship IDs and the relationship name
                        // are copied from the definition. If any of these child elements is
                        // missing, the InnerText read throws and the catch below handles it.
                        nd_Container.InnerText = RelationTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        AssemblyNode.AppendChild(nd_Container);

                        nd_Contains = RelationNodeDoc.CreateElement("CONTAINSTYPEID");
                        nd_Contains.InnerText = RelationTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        AssemblyNode.AppendChild(nd_Contains);

                        nd_RelationID = RelationNodeDoc.CreateElement("RELATIONSHIPTYPEID");
                        nd_RelationID.InnerText = RelationTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        AssemblyNode.AppendChild(nd_RelationID);

                        nd_RelationType = RelationNodeDoc.CreateElement("RELATIONSHIPTYPE");
                        nd_RelationType.InnerText = RelationTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        AssemblyNode.AppendChild(nd_RelationType);

                        nd_ItemNode = RelationNodeDoc.CreateElement("TYPE");
                        nd_ItemNode.InnerText = "ENTITY";
                        AssemblyNode.AppendChild(nd_ItemNode);

                        //Container = File Notification ID
                        //Contains = USERID

                        nd_ItemNode = RelationNodeDoc.CreateElement("CONTAINSID");
                        // For example, NewUserID 42 and NotificationID 7 give CONTAINSID 42 and
                        // CONTAINERID 7.
                        nd_ItemNode.InnerText = NewUserID.ToString();
                        AssemblyNode.AppendChild(nd_ItemNode);

                        nd_ContainerID = RelationNodeDoc.CreateElement("CONTAINERID");
                        nd_ContainerID.InnerText = NotificationID.ToString();
                        AssemblyNode.AppendChild(nd_ContainerID);

                        // Create QMQueue
                        QMQueueObj = new OperationQueue(false);
                        // Create Operation object (Create Relationship).
                        OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                        // Add Parameters
                        OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
                        // Add operation to the queue
                        QMQueueObj.AddOperation(OperObj);
                        // Get the Queue XML
                        OperationXML = QMQueueObj.Xml;

                        // Create Master Object
                        OMIObj = new OMInterface(UserID, Language, TenantName);
                        // Call Execute through Master
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONASSOCIATIONFAILED,
                                this.GetType().ToString(), "AssociateUserWithFileNotification", null, ErrorXML);
                            ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONRELATIONNOTFOUND,
                            this.GetType().ToString(), "AssociateUserWithFileNotification", null, null);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONRELATIONREADFAILED,
                             this.GetType().ToString(), "AssociateUserWithFileNotification", null, null);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                // Reached only when the association ran without an error.
                return null;
            }
            catch (Exception ExceptionObj)
            {
                ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONASSOCIATIONFAILED,
                    this.GetType().ToString(), "AssociateUserWithFileNotification", ExceptionObj, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Follows the same pattern as creation, but with an UPDATEDATA operation. The XML is
        /// passed by value, so nothing flows back to the caller except errors.
        /// </summary>
        public string UpdateFileNotification(string FileNotificationXML)
        {
            string ErrorCollectionXML = null;

            try
            {
                //Create QMQueue
                QMQueueObj = new OperationQueue(false);
                // Create Operation Object
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                // Add Parameters
                OperObj.AddParameter("INPUTXML", FileNotificationXML);
                // Add operation to the queue
                QMQueueObj.AddOperation(OperObj);
                // Get the Queue XML
                OperationXML = QMQueueObj.Xml;

                // Create Master Object
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // Call Execute through Master
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_FILENOTIFICATIONUPDATIONFAILED,
                        this.GetType().ToString(), "UpdateFileNotification", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }
                else
                    return null;
            }
            catch (Exception ExceptionObj)
            {
                ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_FILENOTIFICATIONCREATIONFAILED,
                    this.GetType().ToString(), "UpdateFileNotification", ExceptionObj, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Deletes every listed notification with a single Execute call, because all the delete
        /// operations share one queue.
        /// </summary>
        public string DeleteFileNotificationJobs(string FileNotificationJobIDListXML)
        {
            string ErrorCollectionXML = null;
            XPathDocument XPathDocObj = null;
            XPathNavigator xPathNav_OuterNodeObj = null;
            XPathNodeIterator xPathIterObj = null;

            try
            {
                QMQueueObj = new OperationQueue(false);
                XPathDocObj = new XPathDocument(new StringReader(FileNotificationJobIDListXML));
                xPathNav_OuterNodeObj = XPathDocObj.CreateNavigator();

                // Only NOTIFICATIONID elements at this exact path are used; any other shape of
                // input yields no IDs.
                xPathIterObj = xPathNav_OuterNodeObj.Select("FILENOTIFICATIONCOLLECTION/FILENOTIFICATION/NOTIFICATIONID");

                // Each ID becomes its own ENTITY DELETE operation with the entity type name
                // FILENOTIFICATION. For example, three NOTIFICATIONID elements give three
                // operations in the queue.
                foreach (XPathNavigator DelFileNotificationNodeObj in xPathIterObj)
                {
                    OperObj = new Operation("ENTITY", "DELETE");
                    OperObj.AddParameter("ENTITYID", DelFileNotificationNodeObj.Value);
                    OperObj.AddParameter("ENTITYTYPENAME", "FILENOTIFICATION");
                    QMQueueObj.AddOperation(OperObj);
                }

                // Input with no matching IDs still executes the empty queue.
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorCollectionXML = OMIObj.Execute(ref OperationXML);
                if (ErrorCollectionXML != null)
                {
                    ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_FILENOTIFICATIONJOBDELETEFAILED,
                            this.GetType().ToString(), "DeleteFileNotificationJobs", null, ErrorCollectionXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                    return null;

            }
            catch (Exception ExceptionObj)
            {
                ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_FILENOTIFICATIONJOBDELETEFAILED,
                        this.GetType().ToString(), "DeleteFileNotificationJobs", ExceptionObj, null);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Collects pending FILENOTIFICATION jobs across all tenants for the named service. For
        /// each tenant with the relevant path settings, it impersonates Admin, searches, cancels
        /// the orphans and appends the remaining jobs. On success, the combined collection goes to
        /// the out parameter and null is returned. Any failure returns error XML at once, and the
        /// out value is then not the combined collection.
        /// </summary>
        public string GetUnProcessedJobs(string ServiceName, out string FileNotificationCollectionXML)
        {

            string ErrorCollectionXML = null;
            XmlDocument SearchResultNodeObj = null;
            XmlDocument TenantCollectionDocObj = null;
            XmlNode UnProcessedJobsCollectionNodeObj = null;
            XmlNodeList OrphanNodesCollectionObj = null;
            InfrastructureEngineClass IEngineObjSystem = null;
            InfrastructureEngineClass IEngineObj = null;
            string Key = null;
            string Pass = null;
            string AttributeValue = null;
            XmlDocument OutputEncryptedString = null;

            ulong UserToken = 0;
            string OutputXML = null;
            StringCollection TenantsCollObj = null;
            CommonFunctions CommonFunctionsObj = null;
            string FileNotificationID = null;
            String ReturnString = null;

            StringBuilder FilterInnerXML = null;
            StringDictionary JobParameters = null;

            StringBuilder FileNotificationListBuilder = null;
            string RelationID = null;

            StringBuilder FileNotificationJobCreationXMLBuilder = null;
            string mountPointstr = null;
            string NetworkLocation = null;
            string CallerTenantName = TenantName;
            ulong CallerUserID = UserID;

            try
            {

                SearchResultNodeObj = new XmlDocument();
                TenantCollectionDocObj = new XmlDocument();
                OutputEncryptedString = new XmlDocument();
                TenantsCollObj = new StringCollection();
                JobParameters = new StringDictionary();
                FilterInnerXML = new StringBuilder(50);
                FileNotificationListBuilder = new StringBuilder(30);

                // Cleared first, so a failure before any search leaves the out value null.
                FileNotificationCollectionXML = null;

                // System-level engine created with a zero token and user. It is used both for the
                // system connection and for each per-tenant impersonation.
                IEngineObjSystem = new InfrastructureEngineClass(0, 0, null, null);

                // Built once with the caller's tenant and a token that is still zero. It is used
                // only to read per-tenant settings by tenant name.
                ALCommon MyCom = new ALCommon(TenantName, UserID.ToString(), UserToken.ToString(), Language);

                // Both credentials are encrypted before SystemConnect, whose OutputXML is then
                // handed to every ImpersonateUser call below.
                Key = ALCommon.Encrypt("<SYSTEM_CONNECT_KEY>");
                Pass = ALCommon.Encrypt("<SYSTEM_CONNECT_PASSWORD>");

                //Establish a "System User" connection
                ErrorXML = IEngineObjSystem.SystemConnect(Key, Pass, ref OutputXML);
                //Create a collection node "FILENOTIFICATIONCOLLECTION" into which all the valid  "FILENOTIFICATIONS" details will go.
                UnProcessedJobsCollectionNodeObj = TenantCollectionDocObj.CreateElement("FILENOTIFICATIONCOLLECTION");
                //Get all the tenants in the system
                TenantsCollObj = CommonFunctions.GetAllTenants();
                for (int j = 0; j < TenantsCollObj.Count; j++)
                {
                    // Per-tenant values are cleared at the top of each pass, so one tenant's paths
                    // and orphan ID list do not leak into the next.
                    mountPointstr = null;

                    FileNotificationListBuilder.Length = 0;
                    RelationID = null;
                    NetworkLocation = null;
                    // The inherited TenantName and UserID fields are overwritten for each tenant;
                    // the caller's values are put back when the method ends.
                    TenantName = TenantsCollObj[j];

                    // Service names are matched without regard to case through ToUpper. Any name
                    // other than DAMJOBCOPY or FILEWATCHER reads no settings, so that tenant is
                    // searched without a path prefix filter.
                    switch (ServiceName.ToUpper())
                    {
                        case "DAMJOBCOPY":
                            MyCom.GetTenantSetting(TenantName, "CONFIGURATION/CATALOGER/EXTERNALCATALOGERMOUNTPOINT", out NetworkLocation);
                            // Skip this tenant if no network location is configured for job copy
                            if (String.IsNullOrEmpty(NetworkLocation))
                            {
                                continue;
                            }
                            break;
                        case "FILEWATCHER":
                            // A FILEWATCHER tenant is kept if either the cataloger mount point or
                            // the network folder path is set. For example, a tenant with only
                            // NETWORKFOLDERPATH is still searched, with a single prefix filter.
                            MyCom.GetTenantSetting(TenantName, "CONFIGURATION/CATALOGER/MOUNTPOINT", out mountPointstr);
                            MyCom.GetTenantSetting(TenantName, "CONFIGURATION/DAMSETTINGS/NETWORKFOLDERPATH", out NetworkLocation);
                            if (String.IsNullOrEmpty(mountPointstr) && string.IsNullOrEmpty(NetworkLocation))
                            {
                                continue;
                            }
                            break;
                    }



                    // Signs in as Admin of the current tenant. The session token goes into
                    // UserToken, and the returned user XML gives the UserID used by every call
                    // below.
                    ErrorXML = IEngineObjSystem.ImpersonateUser("Admin", TenantName,
                        OutputXML, ALCommon.GetLocalMachineIPAddress(),
                        "INTERNAL", CommonFunctions.GetCallerIdentity(), ref UserToken, ref ReturnString);
                    // Either an error or a null user XML ends the whole method, so the remaining
                    // tenants are not processed.
                    if (ErrorXML == null && ReturnString != null)
                    {
                        OutputEncryptedString.LoadXml(ReturnString);
                        UserID = Convert.ToUInt64(OutputEncryptedString.SelectSingleNode("USER/USERID").InnerText);

                    }
                    else
                    {
                        ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_USERIMPERSONATIONFAILED,
                            this.GetType().ToString(), "GetUnProcessedJobs", null, ErrorXML);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }

                    // The local CommonFunctionsObj, not the field of the same name, is rebuilt
                    // with the impersonated user and is used to log the orphan jobs.
                    CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);


                    // Authorization is switched off for this search, and results are requested
                    // sorted by NOTIFICATIONID ascending.
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    /////////////////// SET SEARCH PARAMETERS ////////////////////
                    SearchObj.SearchAllFacets = false;
                    SearchObj.AuthorizationRequired = false;
                    SearchObj.SortColumnName = "NOTIFICATIONID";
                    SearchObj.SortOrder = "ASC";

                    /////////////////// SET ENTITY TYPE ////////////////////
                    SearchObj.Init("FILENOTIFICATION", "ENTITY");

                    /////////////////// SET FILTER RESTRICTION ////////////////////
                    SearchObj.AddFilter("STATUS", "EQUALTO", "New Job", false, "FILENOTIFICATION");
                    SearchObj.AddFilter("STATUS", "EQUALTO", "Job Arrived", false, "FILENOTIFICATION");
                    SearchObj.AddFilter("ORIGINALPATH", "EQUALTO", "", false, "FILENOTIFICATION");

                    if (ServiceName.ToUpper() == "DAMJOBCOPY")
                    {

                        // A trailing backslash is added so the prefix matches whole folder names
                        // only. For example, \\srv\jobs becomes \\srv\jobs\ and so no longer
                        // matches \\srv\jobs2\a.tif.
                        if (!NetworkLocation.EndsWith("\\")) NetworkLocation = NetworkLocation + "\\";
                        SearchObj.AddFilter("ORIGINALPATH", "STARTSWITH", NetworkLocation, false, "FILENOTIFICATION");

                    }
                    else if (ServiceName.ToUpper() == "FILEWATCHER")
                    {
                        if (!String.IsNullOrEmpty(mountPointstr))
                        {
                            if (!mountPointstr.EndsWith("\\")) mountPointstr = mountPointstr + "\\";
                            // The mount point and the network folder each get their own STARTSWITH
                            // filter when set.
                            SearchObj.AddFilter("ORIGINALPATH", "STARTSWITH", mountPointstr, false, "FILENOTIFICATION");
                        }
                        if (!String.IsNullOrEmpty(NetworkLocation))
                        {
                            if (!NetworkLocation.EndsWith("\\")) NetworkLocation = NetworkLocation + "\\";
                            SearchObj.AddFilter("ORIGINALPATH", "STARTSWITH", NetworkLocation, false, "FILENOTIFICATION");
                        }
                    }

                    /////////////////// SET FIELDS ////////////////////
                    SearchObj.AddFields("NOTIFICATIONID", "FILENOTIFICATION");
                    SearchObj.AddFields("STATUS", "FILENOTIFICATION");
                    SearchObj.AddFields("ORIGINALPATH", "FILENOTIFICATION");
                    SearchObj.AddFields("COMPLETIONDATE", "FILENOTIFICATION");
                    SearchObj.AddFields("JOBNAME", "FILENOTIFICATION");

                    // Search for all the FileNotifications Assets and retrieve relevant Information.
                    FileNotificationCollectionXML = null;
                    // The out parameter briefly holds this tenant's raw search results; the
                    // combined collection is written to it only at the end.
                    ErrorXML = SearchObj.DoSearch(ref FileNotificationCollectionXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_FILEWATCHERJOBREADFAILED,
                            this.GetType().ToString(), "GetUnProcessedJobs", null, ErrorXML);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }

                    //Check for the FileNotitficationCollectionXML for the orphan nodes (i.e., those that don't have the name Path).

                    //Query to check for such orphan File Notifications.
                    SearchResultNodeObj.LoadXml(FileNotificationCollectionXML);
                    // Orphans are results whose ORIGINALPATH is empty text. A result with no
                    // ORIGINALPATH element at all matches neither this query nor the query for
                    // actual jobs below.
                    OrphanNodesCollectionObj = SearchResultNodeObj.SelectNodes("FILENOTIFICATIONCOLLECTION/FILENOTIFICATION[ORIGINALPATH='']");
                    foreach (XmlNode OrphanFileNotificationNodeObj in OrphanNodesCollectionObj)
                    {
                        // Each orphan must have NOTIFICATIONID and JOBNAME elements, because both
                        // InnerText reads are made without a null check.
                        FileNotificationID = OrphanFileNotificationNodeObj.SelectSingleNode("NOTIFICATIONID").InnerText;

                        // The first ID has no leading comma, and every later ID is preceded by
                        // ",", for example "12,15,20".
                        FileNotificationListBuilder.Append(RelationID + FileNotificationID);
                        if (RelationID == null)
                            RelationID = ",";


                        // Notify the cataloger by logging an error message.
                        JobParameters.Clear();
                        //Passing the Jobname as a parameter to hold in the database so that it can get retrieved later easily.
                        JobParameters.Add("JOBNAME", OrphanFileNotificationNodeObj.SelectSingleNode("JOBNAME").InnerText);

                        // The builder is emptied and refilled with the same fixed message. The
                        // message and JOBNAME are passed to LogError with the notification ID and
                        // the FILENOTIFICATION_JOBERROR constant.
                        FilterInnerXML.Remove(0, FilterInnerXML.Length);
                        FilterInnerXML.Append("The service was stopped before the job could be processed. Please catalog the job again.");
                        CommonFunctionsObj.LogError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_SERVICE_STOPPED_BEFORE_JOB_COULD_BE_PROCESSED
                            , FileNotificationID
                            , "FileWatcher"
                            , FilterInnerXML.ToString()
                            , null
                            , JobParameters
                            , Welbeza.ErrorType.Error
                            , WelbeZaNotificationConstants.FILENOTIFICATION_JOBERROR);
                        // Each orphan is removed from the result document after logging, so it is
                        // not merged into the returned collection.
                        OrphanFileNotificationNodeObj.ParentNode.RemoveChild(OrphanFileNotificationNodeObj);

                    }


                    //Mark the Orphan Jobs as Cancelled
                    if (FileNotificationListBuilder.Length > 0)
                    {
                        // A single batch update sets STATUS to Cancelled for every orphan through
                        // an IN filter. For orphans 12, 15 and 20, the expression value is
                        // (12,15,20).
                        FileNotificationJobCreationXMLBuilder = new StringBuilder(50);

                        FileNotificationJobCreationXMLBuilder.Append("<ENTITYCOLLECTION>");
                        FileNotificationJobCreationXMLBuilder.Append("<FILENOTIFICATION>");
                        FileNotificationJobCreationXMLBuilder.Append("<FILTERLIST>");
                        FileNotificationJobCreationXMLBuilder.Append("<FILTER>");
                        FileNotificationJobCreationXMLBuilder.Append("<EXPRESSION>NOTIFICATIONID</EXPRESSION>");
                        FileNotificationJobCreationXMLBuilder.Append("<OPERATOR>IN</OPERATOR>");
                        FileNotificationJobCreationXMLBuilder.Append("<EXPRESSIONVALUE>" + "(" + FileNotificationListBuilder + ")" + "</EXPRESSIONVALUE>");
                        FileNotificationJobCreationXMLBuilder.Append("<ISCASESENSITIVE>false</ISCASESENSITIVE>");
                        FileNotificationJobCreationXMLBuilder.Append("</FILTER>");
                        FileNotificationJobCreationXMLBuilder.Append("</FILTERLIST>");
                        FileNotificationJobCreationXMLBuilder.Append("<STATUS>Cancelled</STATUS>");
                        FileNotificationJobCreationXMLBuilder.Append("</FILENOTIFICATION>");
                        FileNotificationJobCreationXMLBuilder.Append("</ENTITYCOLLECTION>");

                        // The interface is created with the impersonated Admin user, so the update
                        // runs as that tenant's Admin.
                        OMIObj = new OMInterface(UserID, Language, TenantName);
                        // Create QMQueue
                        QMQueueObj = new OperationQueue(true);

                        // Create Operation object (Batch Update).
                        OperObj = new Operation("ENTITY", WelbeZaOperationConstants.BATCHUPDATE, true);
                        // Add Parameters
                        OperObj.AddParameter("INPUTXML", FileNotificationJobCreationXMLBuilder.ToString());
                        // Add operation to the queue
                        QMQueueObj.AddOperation(OperObj);
                        // Get the Queue XML
                        OperationXML = QMQueueObj.Xml;

                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        // A failed cancellation returns right away; by then, the errors for this
                        // tenant's orphans have already been logged.
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_MARKJOBASCANCELLEDFAILED,
                                this.GetType().ToString(), "GetUnProcessedJobs", null, ErrorXML);
                            ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorCollectionXML;
                        }
                    }

                    //Get all the File Notification object which have atlease the original file path (Those File Notifiation nodes which are actual job requests)
                    OrphanNodesCollectionObj = SearchResultNodeObj.SelectNodes("FILENOTIFICATIONCOLLECTION/FILENOTIFICATION[ORIGINALPATH!='']");
                    // Each remaining job gets a TenantName attribute, so entries from different
                    // tenants can be told apart in the merged list.
                    foreach (XmlNode OrphanFileNotificationNodeObj in OrphanNodesCollectionObj)
                    {
                        ((XmlElement)OrphanFileNotificationNodeObj).SetAttribute("TenantName", TenantName);
                    }
                    // Appending through InnerXml reparses everything gathered so far together with
                    // this tenant's remaining search results; it happens only when at least one
                    // job has a non-empty path.
                    if (OrphanNodesCollectionObj.Count > 0)
                        UnProcessedJobsCollectionNodeObj.InnerXml = UnProcessedJobsCollectionNodeObj.InnerXml + SearchResultNodeObj.DocumentElement.InnerXml;

                    // Signout the user session.
                    IEngineObj = new InfrastructureEngineClass(UserToken, UserID, Language, TenantName);
                    // Each tenant's Admin session is signed out before the next tenant, and a
                    // sign-out failure ends the method with an error.
                    ErrorXML = IEngineObj.SignOut(UserToken);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_SIGNOUTFAILED,
                            this.GetType().ToString(), "GetUnProcessedJobs", null, ErrorXML);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }

                }// end of For Loop for Tenants

                //pass this cumulative list of UnProcessed Job collection
                FileNotificationCollectionXML = UnProcessedJobsCollectionNodeObj.OuterXml;
                // With no tenants or no jobs, the out value is an empty FILENOTIFICATIONCOLLECTION
                // element rather than null.
                return null;

            }
            catch (Exception ExceptionObj)
            {
                // An exception clears the out value, so a partial collection is not handed back on
                // this path.
                FileNotificationCollectionXML = null;
                ALEngineErrorObj.AppendError(ALErrorPrefixes.DAMENGINE_FILEWATCHER_EXCEPTION_OCCURED_WHILE_READING_UNPROCESSEDJOBS, this.GetType().ToString(),
                    "GetUnProcessedJobs", ExceptionObj, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
            finally
            {
                // Puts back the caller's tenant and user on every exit, including early returns
                // and exceptions, so later calls on this instance run as the original caller
                // again.
                TenantName = CallerTenantName;
                UserID = CallerUserID;
            }
        }

    }
}
