/*
 * Provides shared helpers for the DAM engine. Data methods build an OperationQueue of Operation
 * entries and serialize it. They hand it to a new OMInterface for the current user, language and
 * tenant, and return null on success or error XML on failure. Other helpers edit XmlNode and
 * XmlDocument trees in place, read tenant settings (some cached per tenant through CacheManager),
 * and build JOBERROR records, stored through LogError(ref string) or through one queue that
 * batch-updates and creates. Each call that uses QMQueueObj, OperObj, OMIObj, OperationXML or
 * ErrorXML overwrites them, and a single ALEngineError collects errors for all instance methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Reflection;
using Welbeza.Framework;
using Welbeza;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.UGMEngine;
//using Welbeza.Services.Engines.SearchEngine;
//using Welbeza.AccessManagement.Common;
//using Welbeza.Services.Engines.BatchProcessEngine;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welbeza.Services.Engines.SubscriptionEngine;
using Welbeza.Services.Engines.MessageBoardEngine;
using BINHEXTRACTLib;
using MEDIAPROCESSORWRAPPERLib;
using Welbeza.Services.Engines.InfrastructureEngine;
//using Welbeza.Services.PluginManager;
using Welbeza.Services.Engines.DAMEngine;
using System.Runtime.CompilerServices;


namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Derives from ALBaseEngine. Instance methods pass its UserID, Language, TenantName and
    /// SessionID members on to OMInterface, ALCommon, search, group and media-server helpers. The
    /// static members need only a tenant name or the XML they are given.
    /// </summary>
    public class CommonFunctions:ALBaseEngine
    {
        const UInt64 SystemUserID = 111111122211111;
        /// <summary>
        /// Login pair used by ImpersonateUser: both values go through ALCommon.Encrypt before
        /// SystemConnect, and the token that call returns is kept in ImpersonationToken.
        /// </summary>
        const string SystemUserName = "<SYSTEM_USER_NAME>";
        const string SystemUserPwd = "<SYSTEM_USER_PASSWORD>";

        /// <summary>
        /// Returned by GetCallerIdentity and sent as the caller identity in the impersonation
        /// request.
        /// </summary>
        const string str_CallerIdentity = "DAMENGINE";

        #region Variables Declaration

        /// <summary>
        /// Working objects for the operation-queue methods. Each such method replaces them, so
        /// after a call they describe only that call's queue, operation and interface. Two calls
        /// running at once on one instance would overwrite each other's values.
        /// </summary>
        OperationQueue QMQueueObj = null;
        Operation OperObj = null;
        Welbeza.Framework.OMInterface OMIObj = null;

        /// <summary>
        /// OperationXML is passed by ref into OMInterface.Execute in LogError and read again
        /// afterwards for the ERRORID. ErrorXML holds the last string returned by the framework;
        /// null means the call succeeded.
        /// </summary>
        String ErrorXML = null;
        String OperationXML = null;

        /// <summary>
        /// Created by the first FormExtraInformationNode call and reused by every later call on the
        /// same instance.
        /// </summary>
        XmlDocument ExtraInformationDoc = null;

        /// <summary>
        /// EXTRAINFORMATION element with OBJECTID, NAME and INFORMATION children. It is public so
        /// callers can read or insert it after FormExtraInformationNode fills it, and it stays null
        /// until the first such call.
        /// </summary>
        public XmlNode ExtraInformationNode = null;

        /// <summary>
        /// One error collector for every instance method. Nothing in this class clears it, so
        /// entries appended by an earlier call are still there when a later call returns its
        /// ErrorCollectionXML.
        /// </summary>
        ALEngineError ALEngineErrorObj = null;

        /// <summary>
        /// Token set by SystemConnect inside ImpersonateUser and passed straight to the
        /// impersonation request.
        /// </summary>
        private string ImpersonationToken = null;

        #endregion

        #region Constructor(s)

        public CommonFunctions(UInt64 UserID, String Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            // Only the shared error collector is built here; the queue, operation and interface
            // objects are created on demand by each method.
            ALEngineErrorObj = new ALEngineError();
        }

        #endregion   

        /// <summary>
        /// Returns the inner XML of the INPUTXML parameter in an operation queue XML. Only the name
        /// CREATEDATA selects a node. For any other APIName, or when that PARAM is absent,
        /// OperationNode stays null and the InnerXml access throws; malformed XML throws too. The
        /// catch then returns exception XML instead. Example: a PARAM Name='INPUTXML' holding
        /// &lt;A/&gt; with APIName CREATEDATA returns "&lt;A/&gt;".
        /// </summary>
        public static string processReturnXML(string OperationXML, string APIName)
        {
            XmlDocument OperationDoc = null;
            XmlNode OperationNode = null;
            try
            {
                OperationDoc = new XmlDocument();
                OperationDoc.LoadXml(OperationXML);
                switch(APIName)
                {
                    case "CREATEDATA":
                        OperationNode = OperationDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']");
                        break;

                }
                return OperationNode.InnerXml;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }






        /// <summary>
        /// Reads one relationship definition by name through a RELATION/READRELATIONSHIPBYNAME
        /// operation. On success it returns null and RelationshipXML holds the fetched XML. When
        /// the framework returns an error string, the method returns the PrepareErrorXML wrapping
        /// instead. Exceptions are rethrown, not converted to XML.
        /// </summary>
        public string getRelationshipByName(string RelName, out string RelationshipXML)
        {
            string FetchedRelationshipXML = null;
            string ExceptionXML = null;
            try
            {
                QMQueueObj = new OperationQueue(false);
                // Cleared before the call, so the out parameter is null on every path that returns
                // error XML.
                RelationshipXML = null;
                OperObj = new Operation("RELATION", "READRELATIONSHIPBYNAME");
                OperObj.AddParameter("RELATIONSHIPNAME", RelName);
                QMQueueObj.AddOperation(OperObj);

                OperationXML = QMQueueObj.Xml;
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.GetTypeData(OperationXML, ref FetchedRelationshipXML);
                if (ErrorXML != null)
                {
                    ExceptionXML = ALEngineError.PrepareErrorXML(ErrorXML);
                    return ExceptionXML;
                }
                RelationshipXML = FetchedRelationshipXML;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Fills the shared EXTRAINFORMATION element. A null argument keeps that child's earlier
        /// text, so values persist across calls on one instance: ("7", "A", null) followed by
        /// (null, null, "x") leaves OBJECTID 7, NAME A and INFORMATION x. It returns null on
        /// success, and any exception propagates.
        /// </summary>
        public string FormExtraInformationNode(string ObjectID, string Name, string ExtraInformation)
        {
            try
            {
                // The element is created with its owner document but never appended to it, so it
                // is reachable only through the ExtraInformationNode field.
                if (ExtraInformationDoc == null)
                {
                    ExtraInformationDoc = new XmlDocument();
                    ExtraInformationNode = ExtraInformationDoc.CreateElement("EXTRAINFORMATION");
                    ExtraInformationNode.AppendChild(ExtraInformationDoc.CreateElement("OBJECTID"));
                    ExtraInformationNode.AppendChild(ExtraInformationDoc.CreateElement("NAME"));
                    ExtraInformationNode.AppendChild(ExtraInformationDoc.CreateElement("INFORMATION"));
                }
                if (ObjectID != null)
                {
                    ExtraInformationNode.SelectSingleNode("OBJECTID").InnerText = ObjectID;
                }
                if (Name != null)
                {
                    ExtraInformationNode.SelectSingleNode("NAME").InnerText = Name;
                }
                if (ExtraInformation != null)
                {
                    ExtraInformationNode.SelectSingleNode("INFORMATION").InnerText = ExtraInformation;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stores an error record by sending InputErrorXML as the INPUTXML of an ENTITY/CREATEDATA
        /// operation. On success it returns null and rewrites InputErrorXML so it carries the new
        /// ERRORID. On a framework error or an exception it appends
        /// DAMENGINE_COMMONFUNCTIONS_ERRORLOGGINGFAILED to the shared collector, returns the
        /// collector's XML, and leaves InputErrorXML unchanged.
        /// </summary>
        public string LogError(ref string InputErrorXML )
        {
            String ExceptionXML = null;
            String LogErrorOperationXML = null;
            try
            {
                QMQueueObj = new OperationQueue(false);
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", InputErrorXML );
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // OperationXML is passed by ref, and the ERRORID below is read from it as it
                // stands after Execute returns.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null) //Exception has occured
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_ERRORLOGGINGFAILED",
                        this.GetType().ToString(), "CommonFunctionsObj.LogError", null,
                        ErrorXML);
                    ExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ExceptionXML; 
                }
                // The value ALCommon.GetInnerValue gives for the ERRORID markers is rewrapped as a
                // single ERRORID element.
                LogErrorOperationXML = String.Format("<ERRORID>{0}</ERRORID>",
                     Welbeza.ALCommon.GetInnerValue(ref OperationXML, "<ERRORID>", "</ERRORID>"));
                // LastIndexOf("<") finds the start of the root's closing tag, so the element
                // becomes the root's last child. Example: "<JOBERROR>...</JOBERROR>" with error ID
                // 42 becomes "<JOBERROR>...<ERRORID>42</ERRORID></JOBERROR>". Input with no "<"
                // makes LastIndexOf return -1, Insert throws, and the catch reports logging as
                // failed.
                InputErrorXML = InputErrorXML.Insert(InputErrorXML.LastIndexOf("<"), LogErrorOperationXML);
                return null  ;
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_ERRORLOGGINGFAILED",
                   this.GetType().ToString(), "CommonFunctionsObj.LogError", ex,
                   null);
                ExceptionXML = ALEngineErrorObj.ErrorCollectionXML; 
                return ExceptionXML; 
            }
        }

        /// <summary>
        /// Lists the Name attribute of every Welbeza/TenantList/Tenant element in Welbeza.xml under
        /// the configuration path. Any failure is swallowed, such as a missing file or a Tenant
        /// without Name (GetNamedItem returns null and .Value throws). The names gathered up to
        /// that point are returned, so callers may get an empty or partial collection instead of an
        /// error.
        /// </summary>
        public static StringCollection GetAllTenants()
        {
            StringBuilder FilePath =null; 
            XmlDocument XmlDoc = null;
            StringCollection TenantCollection = null;
            try
            {
                FilePath = new StringBuilder();
                XmlDoc = new XmlDocument();
                TenantCollection = new StringCollection();

                // The file name is appended by plain formatting, so the configuration path must
                // already end with a separator.
                FilePath.AppendFormat("{0}Welbeza.xml",ALCommon.GetConfigurationXMLPath());
                XmlDoc.Load(FilePath.ToString());

                foreach (XmlNode Node in XmlDoc.SelectNodes("Welbeza/TenantList/Tenant"))
                {
                    TenantCollection.Add(Node.Attributes.GetNamedItem("Name").Value);
                }
                return TenantCollection;
            }
            catch (Exception)
            {
                return TenantCollection;
            }
        }


        /// <summary>
        /// Returns the DateNode which contains Day, Month,Year,Hour, Minute, Second
        /// </summary>
        public static string GetCurrentDateNode()
        {
            // Only the six children are returned, without the CURRENTDATE wrapper, and numbers are
            // not zero-padded: day 5, month 3, hour 9, minute 7 and second 3 appear as
            // <DAY>5</DAY>, <MONTH>3</MONTH>, <HOUR>9</HOUR>, <MINUTE>7</MINUTE> and
            // <SECOND>3</SECOND>. HOUR is local time on the 24-hour clock.
            XmlDocument TempDoc = null;
            XmlNode DateChildNode = null;
            XmlNode DateNode = null;
            try
            {
                TempDoc = new XmlDocument();
                DateNode = TempDoc.CreateElement("CURRENTDATE");

                DateChildNode = TempDoc.CreateElement("DAY");
                DateChildNode.InnerText = DateTime.Now.Day.ToString();
                DateNode.AppendChild(DateChildNode);

                DateChildNode = TempDoc.CreateElement("MONTH");
                DateChildNode.InnerText = DateTime.Now.Month.ToString();
                DateNode.AppendChild(DateChildNode);

                DateChildNode = TempDoc.CreateElement("YEAR");
                DateChildNode.InnerText = DateTime.Now.Year.ToString();
                DateNode.AppendChild(DateChildNode);

                DateChildNode = TempDoc.CreateElement("HOUR");
                DateChildNode.InnerText = DateTime.Now.Hour.ToString();
                DateNode.AppendChild(DateChildNode);

                DateChildNode = TempDoc.CreateElement("MINUTE");
                DateChildNode.InnerText = DateTime.Now.Minute.ToString();
                DateNode.AppendChild(DateChildNode);

                DateChildNode = TempDoc.CreateElement("SECOND");
                DateChildNode.InnerText = DateTime.Now.Second.ToString();
                DateNode.AppendChild(DateChildNode);

                return DateNode.InnerXml;
                
            }
            catch (Exception )
            {
                throw ;
            }
        }

        /// <summary>
        /// Return a specific tenant's setting
        /// </summary>
        public string GetTenantSetting(string TenantName, string SettingName, ref string SettingValue)
        {
            // The tenant comes from the TenantName parameter, which hides the instance's own
            // tenant, so any tenant can be queried. SettingValue receives ALCommon's out value,
            // and ALCommon's result string is returned unchanged.
            ALCommon ALCommonObj = null;
            try
            {
                ALCommonObj = new ALCommon();
                return ALCommonObj.GetTenantSetting(TenantName, SettingName, out SettingValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region  Subscription Events

        /// <summary>
        /// Builds an EVENTLOGCOLLECTION from a comma-separated list of event names and the IDs in
        /// InputXml. It logs that collection through SubscriptionEngine.Event only when the
        /// tenant's ENABLESUBSCRIPTION setting is YES. Names are matched case-insensitively but not
        /// trimmed, and unknown names are skipped: "createDigitalAsset,,FOO" yields one
        /// CREATEDIGITALASSET entry. Every exception is swallowed. The returned ErrorXML field is
        /// the null set at entry, since nothing in the method assigns it again.
        /// </summary>
        public string LogEvent(string tEventList, string InputXml)
        {
            XPathDocument Doc = null;
            XPathNavigator ParentNode = null;
            string tAssetID = null;
            StringBuilder XmlData = null;
            string tEventXml = null;
            string[] EventList = null;
            string[] Delimiters = new string[] { "," };
            
            string FolderID = null;
            string SubscriptionEnabled = null;

            ErrorXML = null;

            ALCommon ALCommonObj =null; 
            

            
            try
            {
                SubscriptionEngine.Event EventObj = new SubscriptionEngine.Event(UserID, Language, TenantName);
                EventList = tEventList.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries);
        
                Doc = new XPathDocument(new StringReader(InputXml));
                ParentNode = Doc.CreateNavigator();

                XmlData = new StringBuilder();
                XmlData.Append("<EVENTLOGCOLLECTION>");

                //CreateDigitalAsset
                foreach (String EventName in EventList)
                {
                    switch (EventName.ToUpper())
                    {
                        case "CREATEDIGITALASSET":
                            // A missing INPUTXML/DIGITALASSETID node makes SelectSingleNode return
                            // null and .Value throw, which silently ends the whole method. An
                            // empty ID only skips this entry.
                            tAssetID = ParentNode.SelectSingleNode("INPUTXML/DIGITALASSETID").Value;
                            if (!string.IsNullOrEmpty(tAssetID))
                            { 
                            XmlData.Append("<EVENTLOG><EVENT><EVENTID></EVENTID><NAME>CREATEDIGITALASSET</NAME></EVENT>" +
                                "<ENTITYSTATEXML><STATEXML><SUBSCRIPTION>");
                            // For this event the asset itself is the subscribed entity, and the
                            // STATE element is always empty.
                            XmlData.AppendFormat("<SUBSCRIBEDENTITY><ENTITYID>{0}</ENTITYID></SUBSCRIBEDENTITY>", tAssetID);
                                       
                            XmlData.AppendFormat("</SUBSCRIPTION><STATE/></STATEXML></ENTITYSTATEXML></EVENTLOG>");
                            }
                            break;
                        case "CREATEDIGITALASSETINSECTION":
                            tAssetID = ParentNode.SelectSingleNode("INPUTXML/DIGITALASSETID").Value;
                            // Here the section is the subscribed entity and the asset is the
                            // target, and both IDs must be non-empty. With SECTIONID 10 and
                            // DIGITALASSETID 20, the entry holds SUBSCRIBEDENTITY 10 and
                            // TARGETENTITY 20.
                            FolderID = ParentNode.SelectSingleNode("INPUTXML/SECTIONID").Value;

                            if (!string.IsNullOrEmpty(FolderID) && !string.IsNullOrEmpty(tAssetID ))
                            {                               
                                XmlData.Append("<EVENTLOG><EVENT><EVENTID></EVENTID><NAME>CREATEDIGITALASSETINSECTION</NAME></EVENT>" +
                                    "<ENTITYSTATEXML><STATEXML><SUBSCRIPTION>");
                                XmlData.AppendFormat("<SUBSCRIBEDENTITY><ENTITYID>{0}</ENTITYID></SUBSCRIBEDENTITY>", FolderID);
                                XmlData.AppendFormat("<TARGETENTITY><ENTITYID>{0}</ENTITYID></TARGETENTITY>", tAssetID);

                                XmlData.AppendFormat("</SUBSCRIPTION><STATE/></STATEXML></ENTITYSTATEXML></EVENTLOG>");
                            }

                            break;                           
                    }
                }

                XmlData.Append("</EVENTLOGCOLLECTION>");
                tEventXml = XmlData.ToString();

                // The setting is read after the XML is built, so the collection is assembled even
                // when subscription is off. Trim and ToUpper make " yes" and "YES" equally enable
                // logging.
                ALCommonObj = new ALCommon(TenantName, UserID.ToString(), SessionID.ToString(), Language);
                ALCommonObj.GetTenantSetting(TenantName, "SUBSCRIPTIONSETTINGS/ENABLESUBSCRIPTION", out SubscriptionEnabled);
                if (!string.IsNullOrEmpty(SubscriptionEnabled))
                {
                    if (string.Compare(SubscriptionEnabled.Trim().ToUpper(), "YES") == 0)
                    {
                        EventObj.LogEvent(ref tEventXml);
                    }
                }

            }
            catch (Exception)
            {
            }

            return ErrorXML;

        }


        #endregion

        #region General Utility Methods

        /// <summary>
        /// Wrapper for ALCommon.ConvertSeparatorToDelimiterSeparator 
        /// </summary>
        /// <param name="EntityXMLDoc"></param>
        /// <param name="EntityName"></param>
        /// <returns></returns>
        public string ConvertStringtoMultiSelectDelimeter(XmlDocument EntityXMLDoc, string EntityName)
        {
            TMEngine TMEngineObj = null;
            String FacetRelationshipXml = null;
            String FacetXml = null;
            String FacetXmlToGet = null;
            String FacetNameString = null;
            string ErrorXML = null;
            ALEngineError ALEngineObj = null;
            XPathDocument FacetRelationshipXMLDoc = null;
            XmlNode FacetNode = null;
            XPathDocument FacetXMLDoc = null;
            XPathNavigator ParentNode = null;
            XPathNavigator ChildNode = null;
            XPathNavigator FieldNode = null;
            XPathNavigator RelationshipNameNode = null;
            XPathNodeIterator FacetIterator = null;
            String FacetName = null;
            String[] DelimeterArray = null;
            String ConvertedString = null;
            string RMString = null;
            StringBuilder ErrMsg = null;
            StringBuilder StgTemp =null; 
            ALCommon ALCommonObj = null ;
            String tMultiSelectSeparator = null;
            try
            {
                // Works in three stages. First it finds every element in EntityXMLDoc carrying
                // TYPE='RELATION'. Then it fetches the entity's associated object types once.
                // Finally, for each relation element, it looks up the facet type that relation
                // contains and rewrites that facet's TREEVIEW field values with
                // ConvertSeparatorToDelimiterSeparator. Values are edited in EntityXMLDoc itself.
                // The return is the local collector's XML, which holds only entries appended in
                // this method.
                TMEngineObj = new TMEngine(UserID, Language, TenantName);
                ALEngineObj = new ALEngineError();
                ErrMsg = new StringBuilder();
                StgTemp = new StringBuilder();
                ALCommonObj = new ALCommon();
                // The tenant's multi-select separator, used below to recognise values that are
                // already converted.
                tMultiSelectSeparator = ALCommonObj.MultiSelectSeparator(TenantName);

                XmlNodeList FacetNodes = EntityXMLDoc.SelectNodes("//*[@TYPE='RELATION']");
                // The associated-types lookup runs only when relation elements exist. Otherwise
                // ChildNode stays null, which is harmless because the loop below then has nothing
                // to visit.
                if (FacetNodes.Count > 0)
                {
                    ErrorXML = TMEngineObj.GetAssociatedObjectTypes("ENTITY", EntityName, ref FacetRelationshipXml);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ErrMsg.Remove(0, ErrMsg.Length);
                        ErrMsg.AppendFormat("DAMENGINE_{0}_ASSOCIATEDOBJECTTYPESREADFAILED", EntityName);
                        ALEngineObj.AppendError(ErrMsg.ToString(), this.GetType().ToString(),
                            "ConvertStringtoMultiSelectDelimeter", null, ErrorXML);
                        RMString = ALEngineObj.ErrorCollectionXML;
                        return RMString;
                    }

                    FacetRelationshipXMLDoc = new XPathDocument(new StringReader(FacetRelationshipXml));
                    ChildNode = FacetRelationshipXMLDoc.CreateNavigator();
                }

                foreach (XmlNode FacetNodeFromXML in FacetNodes)
                {
                    FacetName = FacetNodeFromXML.Name;

                    ErrMsg.Remove(0, ErrMsg.Length);
                    // ErrMsg is reused as the XPath buffer: a relation element named REL1 gives
                    // //FACETCOLLECTION/RELATIONSHIPTYPE/RELATIONSHIPNAME[text()='REL1']. Relation
                    // elements whose name matches no RELATIONSHIPTYPE are left untouched.
                    ErrMsg.AppendFormat("//FACETCOLLECTION/RELATIONSHIPTYPE/RELATIONSHIPNAME[text()='{0}']", FacetName);
                    RelationshipNameNode = ChildNode.SelectSingleNode(ErrMsg.ToString());
                    if (RelationshipNameNode != null)
                    {
                        // Moving up to RELATIONSHIPTYPE makes CONTAINSTYPEID and CONTAINSTYPENAME
                        // reachable as children.
                        RelationshipNameNode.MoveToParent();
                        FacetXmlToGet = RelationshipNameNode.SelectSingleNode("CONTAINSTYPEID").InnerXml;
                        FacetNameString = RelationshipNameNode.SelectSingleNode("CONTAINSTYPENAME").InnerXml;

                        ErrorXML = TMEngineObj.GetTypeInfo("FACET", FacetXmlToGet, ref FacetXml);
                        // A facet whose type info cannot be read is skipped without adding an
                        // error entry, so its fields keep their raw values.
                        if (!string.IsNullOrEmpty(ErrorXML)) 
                            continue;                        
                        FacetXMLDoc = new XPathDocument(new StringReader(FacetXml));

                        ParentNode = FacetXMLDoc.CreateNavigator();
                        
                        // now check if there is any TREEVIEW field
                        FacetIterator = ParentNode.Select("//FIELD/FIELDUITYPE[text()='TREEVIEW']");
                        while (FacetIterator.MoveNext())
                        {
                            FieldNode = FacetIterator.Current;
                            FieldNode.MoveToParent();

                            ErrMsg.Remove(0, ErrMsg.Length);
                            // The path is relation, facet, field anywhere in the document, for
                            // example //REL1/FACET1/FIELD1. SelectSingleNode takes only the first
                            // match, so when the same path occurs several times, only the first
                            // value is converted.
                            ErrMsg.AppendFormat("//{0}/{1}/{2}", FacetName, FacetNameString, FieldNode.SelectSingleNode("FIELDNAME").InnerXml);
                            FacetNode = EntityXMLDoc.SelectSingleNode(ErrMsg.ToString());
                            if (FacetNode != null && !string.IsNullOrEmpty(FacetNode.InnerText ))
                            {
                                // Values that start or end with the separator count as already
                                // converted and are left alone; with separator "|", "a|b" is
                                // converted but "|a|b|" is not. The rest are converted with "$AL$"
                                // as the delimiter. A failed conversion empties the value rather
                                // than keeping the raw text.
                                if (!FacetNode.InnerText.StartsWith(tMultiSelectSeparator) && !FacetNode.InnerText.EndsWith(tMultiSelectSeparator))
                                {
                                    ErrorXML = ALCommonObj.ConvertSeparatorToDelimiterSeparator(FacetNode.InnerText, "$AL$", out ConvertedString, out DelimeterArray, false, TenantName);
                                    if (string.IsNullOrEmpty(ErrorXML))
                                        FacetNode.InnerText = ConvertedString;
                                    else
                                        FacetNode.InnerText = "" ;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure records a MULTISELECTCONVERSIONDFAILED entry for the entity and
                // traces the exception XML for the tenant. It then returns the collector's XML,
                // not the traced text.
                ErrMsg.Remove(0, ErrMsg.Length);
                ErrMsg.AppendFormat("DAMENGINE_{0}_MULTISELECTCONVERSIONDFAILED", EntityName);
                ALEngineObj.AppendError(ErrMsg.ToString(),
                  this.GetType().ToString(), "ConvertStringtoMultiSelectDelimeter", ex,
                  null);
                RMString = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, RMString);
                RMString = ALEngineObj.ErrorCollectionXML;
                return RMString ;
            }
            return ALEngineObj.ErrorCollectionXML;
        }

        /// <summary>
        /// This method checks the values of ONMEDIASERVER attribute in both the FileNode and VaultNode. If they are same no operation will be done.
        /// If they are different then based on the Values the file has to be pushed or pulled from Media Server.
        /// </summary>
        public string UpdateFileNode(ref XmlNode FileNode, XmlNode VaultNode)
        {
            string ExceptionXML = null;
            XmlNode TempNode = null;
            bool OnMediaServer = false;
            bool UseMediaServer = false;
            MediaServerOperations MediaServerOperationsObj = null;
            try
            {
                // There are four cases by where ONMEDIASERVER is present. Both present and equal
                // does nothing. Both present but different pushes when the vault flag is true and
                // pulls otherwise. Only the vault has it: the file is pushed when that flag is
                // true, and the vault's text is copied onto the file. Only the file has it: a true
                // flag pulls the file, then the flag is removed. With neither present, null is
                // returned and nothing changes. bool.Parse accepts true or false in any letter
                // case and throws on other text, which the catch reports.
                MediaServerOperationsObj = new MediaServerOperations(UserID, Language, TenantName);
                if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && VaultNode.SelectSingleNode("ONMEDIASERVER") != null)
                {
                    OnMediaServer = bool.Parse(FileNode.SelectSingleNode("ONMEDIASERVER").InnerText);
                    UseMediaServer = bool.Parse(VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText);
                    if (OnMediaServer == UseMediaServer)
                        return null;
                    else
                    {
                        if (UseMediaServer)
                            ExceptionXML = MediaServerOperationsObj.PushFileToMediaServer(ref FileNode);
                        else
                            ExceptionXML = MediaServerOperationsObj.PullFileFromMediaServer(ref FileNode);

                        if (ExceptionXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_UPDATEFILENODEFAILED", this.GetType().ToString(),
                                "UpdateFileNode", null, ExceptionXML);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                }
                else if (FileNode.SelectSingleNode("ONMEDIASERVER") == null && VaultNode.SelectSingleNode("ONMEDIASERVER") != null)
                {
                    UseMediaServer = bool.Parse(VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText);
                    if (UseMediaServer)
                        ExceptionXML = MediaServerOperationsObj.PushFileToMediaServer(ref FileNode);
                    TempNode = FileNode.OwnerDocument.CreateElement("ONMEDIASERVER");
                    TempNode.InnerText = VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText;
                    FileNode.AppendChild(TempNode);
                }
                else if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && VaultNode.SelectSingleNode("ONMEDIASERVER") == null)
                {
                    OnMediaServer = bool.Parse(FileNode.SelectSingleNode("ONMEDIASERVER").InnerText);
                    if (OnMediaServer)
                        ExceptionXML = MediaServerOperationsObj.PullFileFromMediaServer(ref FileNode);
                    TempNode = FileNode.SelectSingleNode("ONMEDIASERVER");
                    // The flag is removed even when the pull returned error XML; that XML becomes
                    // the final return value.
                    TempNode.ParentNode.RemoveChild(TempNode);
                }
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_UPDATEFILENODEFAILED", this.GetType().ToString(),
                  "UpdateFileNode", ex, null);
                ExceptionXML = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, ExceptionXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            return ExceptionXML;
        }

        /// <summary>
        /// This function is used to move a file to media server only if it is not already moved to media server.
        /// </summary>
        public string CopyFileToMediaServer(ref XmlNode FileNode)
        {
            string ExceptionXML = null;
            MediaServerOperations MediaServerOperationsObj = null;
            try
            {
                // The push is skipped when the file already carries ONMEDIASERVER true; a missing
                // or false flag means push. Success returns null. A push error is wrapped under
                // MOVEFILETOMEDIASERVERFAILED, with MoveFileToMediaServer as the method name.
                MediaServerOperationsObj = new MediaServerOperations(UserID, Language, TenantName);
                if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && bool.Parse(FileNode.SelectSingleNode("ONMEDIASERVER").InnerText))
                    return null;

                ExceptionXML = MediaServerOperationsObj.PushFileToMediaServer(ref FileNode);
                if (ExceptionXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_MOVEFILETOMEDIASERVERFAILED",
                        this.GetType().ToString(), "MoveFileToMediaServer", null, ExceptionXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_MOVEFILETOMEDIASERVERFAILED", this.GetType().ToString(),
                  "MoveFileToMediaServer", ex, null);
                ExceptionXML = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, ExceptionXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            return null;
        }

        /// <summary>
        /// This method will check whether to use the Media Server or not. This will also add proper nodes
        /// ONMEDIASERVER node because it is required in the further processing.
        /// </summary>
        public bool CheckforUsingMediaServer(XmlNode VaultNode, ref XmlNode FileNode)
        {
            XmlNode TempNode = null;
            DirectoryOperations DirOperObj = null;
            DirectoryOperations MediaDirOperObj = null;
            MediaServerOperations MediaServerOperationsObj = null;
            // An ONMEDIASERVER flag already on the file is returned as is. Without it, the vault
            // flag decides. When it is true, the media-server directory (DirectoryOperations with
            // true) is checked and the file is pushed if its PATH is absent. Otherwise the local
            // directory is checked and the file is pulled if absent. If the file already exists
            // there, the flag is written as TRUE or FALSE. The return follows the vault flag, not
            // the push or pull result. Parse and lookup exceptions reach the caller.
            if (FileNode.SelectSingleNode("ONMEDIASERVER") != null)
                return bool.Parse(FileNode.SelectSingleNode("ONMEDIASERVER").InnerText);
            else
            {
                MediaServerOperationsObj = new MediaServerOperations(UserID, Language, TenantName);
                if (VaultNode.SelectSingleNode("ONMEDIASERVER") != null && bool.Parse(VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText))
                {
                    MediaDirOperObj = new DirectoryOperations(UserID, Language, TenantName, true);
                    if (!MediaDirOperObj.IsFileExists(FileNode.SelectSingleNode("PATH").InnerText))
                    {
                        MediaServerOperationsObj.PushFileToMediaServer(ref FileNode);
                    }
                    else
                    {
                        if (FileNode.SelectSingleNode("ONMEDIASERVER") != null)
                            FileNode.SelectSingleNode("ONMEDIASERVER").InnerText = "TRUE";
                        else
                        {
                            TempNode = FileNode.OwnerDocument.CreateElement("ONMEDIASERVER");
                            TempNode.InnerText = "TRUE";
                            FileNode.AppendChild(TempNode);
                        }
                    }
                    return true;
                }
                else
                {
                    DirOperObj = new DirectoryOperations(UserID, Language, TenantName, false);
                    if (!DirOperObj.IsFileExists(FileNode.SelectSingleNode("PATH").InnerText))
                    {
                        MediaServerOperationsObj.PullFileFromMediaServer(ref FileNode);
                    }
                    else
                    {
                        if (FileNode.SelectSingleNode("ONMEDIASERVER") != null)
                            FileNode.SelectSingleNode("ONMEDIASERVER").InnerText = "FALSE";
                        else
                        {
                            TempNode = FileNode.OwnerDocument.CreateElement("ONMEDIASERVER");
                            TempNode.InnerText = "FALSE";
                            FileNode.AppendChild(TempNode);
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// This method will impersonate the user to the current thread and sets his token in the Services static variable so that
        /// the infra engine calls will succeed
        /// </summary>
        internal bool ImpersonateUser(string UserLoginName, ref UInt64 NewSessionID, ref UInt64 ImpersonatedUserID)
        {
            InfrastructureEngineClass InfraEngineObj = null;
            String tEncryptedLogin = null;
            String tEncryptedPwd = null;
            String ErrorXML = null;
            string UserInfoXml = null;
            XmlDocument ResultDoc = null;
            try
            {
                // Connects as the system user with the encrypted login pair, then asks the
                // infrastructure engine to impersonate UserLoginName in this tenant. The request
                // carries the local machine IP, INTERNAL and the DAMENGINE caller identity.
                // Success needs a null error from ImpersonateUser plus a USER/USERID element in
                // the returned user XML, which fills ImpersonatedUserID. Every other outcome,
                // including any exception, returns false. Only the ImpersonateUser error string is
                // tested, because the SystemConnect one is replaced before any check.
                InfraEngineObj = new InfrastructureEngineClass(0, 0, null, null);

                tEncryptedLogin = ALCommon.Encrypt(SystemUserName);
                tEncryptedPwd = ALCommon.Encrypt(SystemUserPwd);

                ErrorXML = InfraEngineObj.SystemConnect(tEncryptedLogin, tEncryptedPwd, ref ImpersonationToken);
                ErrorXML = InfraEngineObj.ImpersonateUser(UserLoginName, TenantName, ImpersonationToken,
                    ALCommon.GetLocalMachineIPAddress(), "INTERNAL", GetCallerIdentity(), ref NewSessionID, ref UserInfoXml);
                if (ErrorXML == null)
                {
                    ResultDoc = new XmlDocument();
                    ResultDoc.LoadXml(UserInfoXml);
                    if (ResultDoc.SelectSingleNode("USER/USERID") != null)
                    {
                        // Convert.ToUInt64 throws on non-numeric text, and the catch turns that
                        // into false.
                        ImpersonatedUserID = Convert.ToUInt64(ResultDoc.SelectSingleNode("USER/USERID").InnerText);
                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    return false;
                }
                return true;
            } 
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// This method will returns appropriate enum value for the vault type like as System, User and Unverified 
        /// </summary>
        internal string GetVaultTypeEnum(string VaultType)
        {           
            // The comparison ignores case: "system" and "SYSTEM" both give "1". Every other value,
            // null included, gives "0".
            if (string.Compare(VaultType,"SYSTEM",true ) ==0)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// This method will check whether the user belongs to the ADMIN group that takes the SYSTEM ADMIN group
        /// or login belongs to the ADMIN or its associated hierarchial group
        /// </summary>
        /// <param name="IsAdminDirectlyOrIndirectly">returns true(if the current user is admin)|false(if user is neither admin nor belongs to ADMINISTRATOR group)</param>
        /// <returns>error xml if any is returned else returns null</returns>
        internal string CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref bool IsAdminDirectlyOrIndirectly)
        {
            GroupEngine GroupEngineObj = null;
            Welbeza.Services.Engines.UGMEngine.UserGroup UserGroupObj = null;
            bool IsAdmin = false;

            string HierarchyXML = null;
            XPathDocument XPathDoc = null ;
            XPathNavigator XPathNav = null ;
            string ResultXML = null;
            string AdminGroupID  = null;
            StringBuilder XPathString = null;
            string SearchXML = null;
            StringBuilder SearchBuilder = null;
            try
            {
                // The direct admin check comes first, and only a non-admin triggers the two
                // lookups below. An error from IsUserAdmin is returned as is, with
                // IsAdminDirectlyOrIndirectly left unchanged.
                UserGroupObj = new Welbeza.Services.Engines.UGMEngine.UserGroup(UserID, Language, TenantName);
                if ((ResultXML = UserGroupObj.IsUserAdmin(UserID, ref IsAdmin)) != null)
                    return ResultXML;

                if (!IsAdmin)
                {
                    GroupEngineObj = new GroupEngine(UserID, Language, TenantName);
                    SearchBuilder = new StringBuilder(200);

                    // Searches the GROUP entity for GROUPNAME equal to ADMINISTRATORS, ignoring
                    // case, and returns only GROUPID. The session values are embedded as
                    // SESSIONINFO attributes.
                    SearchBuilder.AppendFormat(@"<SEARCH>
	                                                    <TARGETOBJECT>GROUP</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                                    <TARGETENTITY>
                                                            <FILTERLIST>
	                                                            <FILTER>
		                                                            <EXPRESSION>GROUPNAME</EXPRESSION>
		                                                            <OPERATOR>EQUALTO</OPERATOR>
		                                                            <EXPRESSIONVALUE>ADMINISTRATORS</EXPRESSIONVALUE>
		                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                            </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>GROUPID</FIELDNAME>
				                                                    <ALIAS>GROUPID</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
                                                        </TARGETENTITY>
                                                    </SEARCH>", UserID, TenantName, Language);

                    OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                    ResultXML = OMIObj.GetHierarchialData(SearchBuilder.ToString(), ref SearchXML);
                    if (ResultXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_FAILED_TO_RETRIEVE_ADMINISTRATOR_GROUP", this.GetType().ToString(),
                           "CheckWhetherUserIsAdminOrBelongsToAdministratorGroup", null, ResultXML);
                        ResultXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ResultXML;
                    }

                    XPathDoc = new XPathDocument(new StringReader(SearchXML));
                    XPathNav = XPathDoc.CreateNavigator();

                    // Takes the first matching group. If the search found none, SelectSingleNode
                    // returns null, .Value throws, and the catch returns exception XML.
                    AdminGroupID = XPathNav.SelectSingleNode("GROUPCOLLECTION/GROUP/GROUPID").Value;
                    // An error from GetHierarchyForUser is returned as is. An empty hierarchy
                    // means the user is not an admin.
                    if ((ResultXML = GroupEngineObj.GetHierarchyForUser(UserID.ToString(), ref HierarchyXML)) == null)
                    {

                        if (!string.IsNullOrEmpty(HierarchyXML))
                        {
                            XPathDoc = new XPathDocument(new StringReader(HierarchyXML));

                            XPathString = new StringBuilder(50);

                            XPathNav = XPathDoc.CreateNavigator();
                            // The user counts as an admin through hierarchy when any group in it
                            // has the admin group's ID: an admin group ID of 5 gives
                            // GROUPCOLLECTION/GROUP[GROUPID=5].
                            XPathString.AppendFormat("GROUPCOLLECTION/GROUP[GROUPID={0}]", AdminGroupID);
                            if (XPathNav.SelectSingleNode(XPathString.ToString()) != null)
                                IsAdminDirectlyOrIndirectly = true;
                            else
                                IsAdminDirectlyOrIndirectly = false;
                        }
                        else
                        {
                            IsAdminDirectlyOrIndirectly = false;
                        }
                    }
                    else
                    {
                        return ResultXML;
                    }
                }
                else
                {
                    IsAdminDirectlyOrIndirectly = true;
                }

                return null;
            }
            catch (Exception ex)
            {
                ResultXML = ALEngineError.PrepareExceptionXML(ex);
                return ResultXML;
            }
        }

        /// <summary>
        /// Inserts EntityXMLToInsert as the first child of the first ENTITYCOLLECTION:
        /// "&lt;ENTITYCOLLECTION&gt;&lt;A/&gt;&lt;/ENTITYCOLLECTION&gt;" plus "&lt;B/&gt;" becomes
        /// "&lt;ENTITYCOLLECTION&gt;&lt;B/&gt;&lt;A/&gt;&lt;/ENTITYCOLLECTION&gt;". A null or empty
        /// BatchUpdateXML is replaced by a new collection holding only the entity. A non-empty
        /// string without the exact text "&lt;ENTITYCOLLECTION&gt;", for example one whose tag has
        /// attributes, is left unchanged.
        /// </summary>
        internal static void AddEntityNodeToBatchUpdateInputXML(ref string BatchUpdateXML, string EntityXMLToInsert)
        {
            string Needle = null;
            StringBuilder StrBuilder = null;

            StrBuilder = new StringBuilder(1000);
            Needle = "<ENTITYCOLLECTION>";
            if (BatchUpdateXML != null && BatchUpdateXML.IndexOf(Needle) != -1)
                BatchUpdateXML = BatchUpdateXML.Insert(BatchUpdateXML.IndexOf(Needle) + Needle.Length, EntityXMLToInsert);
            else
            {
                if (string.IsNullOrEmpty (BatchUpdateXML ))
                {
                    StrBuilder.Append("<ENTITYCOLLECTION>");
                    StrBuilder.Append(EntityXMLToInsert); 
                    StrBuilder.Append("</ENTITYCOLLECTION>");
                    BatchUpdateXML = StrBuilder.ToString();
                }
            }
        }
        /// <summary>
        /// Compares the date in the YEAR, MONTH and DAY children with today's local date, ignoring
        /// time. An expiry equal to today is not over; the day before today is. Text that fails to
        /// parse becomes 0, and DateTime rejects a 0 year, month or day with
        /// ArgumentOutOfRangeException. It does the same for an impossible date such as day 31 of
        /// month 2. A missing child throws NullReferenceException.
        /// </summary>
        public static bool IsExpiryDateOver(XmlNode ExpiryDateNode)
        {
            DateTime DummyDateTime ;
            int Year = 0;
            int Month = 0;
            int Day = 0;
            int.TryParse(ExpiryDateNode.SelectSingleNode("YEAR").InnerText, out  Year);
            int.TryParse(ExpiryDateNode.SelectSingleNode("MONTH").InnerText, out  Month);
            int.TryParse(ExpiryDateNode.SelectSingleNode("DAY").InnerText, out  Day);
            DummyDateTime = new DateTime(Year, Month, Day);
            if (DummyDateTime.CompareTo(System.DateTime.Today) < 0)
                return true;
            else
                return false ;
        }

        /// <summary>
        /// Same rule as the XmlNode overload, reading the values through an XPathNavigator.
        /// </summary>
        public static bool IsExpiryDateOver(XPathNavigator ExpiryDateNode)
        {
            DateTime DummyDateTime;
            int Year = 0;
            int Month = 0;
            int Day = 0;
            int.TryParse(ExpiryDateNode.SelectSingleNode("YEAR").Value, out  Year);
            int.TryParse(ExpiryDateNode.SelectSingleNode("MONTH").Value, out  Month);
            int.TryParse(ExpiryDateNode.SelectSingleNode("DAY").Value, out  Day);
            DummyDateTime = new DateTime(Year, Month, Day);
            if (DummyDateTime.CompareTo(System.DateTime.Today) < 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True only when AUDITSSETTINGS/AUDITSENABLED reads TRUE in any letter case. A missing or
        /// different value means false. The setting is read on every call, without caching.
        /// </summary>
        public bool IsAuditsEnabled()
        {
            bool IsAuditsEnabled = false;
            string tAuditsSetting = null;
            ALCommon ALCommonObj =null; 

            ALCommonObj = new ALCommon(TenantName, UserID.ToString(), SessionID.ToString(), Language);
            ALCommonObj.GetTenantSetting(TenantName, "AUDITSSETTINGS/AUDITSENABLED", out tAuditsSetting);
            
            if (!string.IsNullOrEmpty(tAuditsSetting) && tAuditsSetting.ToUpper() == "TRUE")
                IsAuditsEnabled = true;

            return IsAuditsEnabled;
        }

        /// <summary>
        /// This method will read the Faceto only hierarchi of the relationship that has to passed as a input
        /// </summary>
        internal string GetAssociatedFacetTypeHierarchy(string ObjectName, string ObjectType, ref string AssociatedFacetTypeRelshipXML)
        {
            string FetchedFacetTypeRelshipXML = null;
            try
            {
                // Requests the type hierarchy of ObjectName down to facet level. The ref argument
                // goes straight to GetTypeData and is not cleared on error, so only the return
                // value signals failure. That value is the PrepareErrorXML wrapping on error and
                // null otherwise. Exceptions are rethrown.
                QMQueueObj = new OperationQueue(false);
                OperObj = new Operation("RELATION", "READTYPEHIERARCHY");
                OperObj.AddParameter("TYPENAME", ObjectName);
                OperObj.AddParameter("OBJECTTYPE", ObjectType);
                OperObj.AddParameter ("HIERARCHYLEVEL","FACET" );
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.GetTypeData(OperationXML, ref AssociatedFacetTypeRelshipXML);
                if (ErrorXML != null)
                {
                    FetchedFacetTypeRelshipXML = ALEngineError.PrepareErrorXML(ErrorXML);
                    return FetchedFacetTypeRelshipXML;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;

        }

        /// <summary>
        /// Under every FILESYSTEM descendant of ObjectNode, removes the FILEID child of each FILE
        /// at any depth. It also removes the BINDERID child of each BINDER that is a direct child.
        /// With nested FILESYSTEM elements a FILE is visited more than once, which is harmless
        /// because the second visit finds no FILEID. Only the first FILEID or BINDERID child of a
        /// node is removed.
        /// </summary>
        internal static void RemoveFileandBinderIDNodes(XmlNode ObjectNode)
        {
            XmlNodeList FileSystemNodeList = null;
            XmlNodeList FileNodeList = null;
            XmlNode TempNode = null ;
            XmlNodeList BinderNodeList =null ;

            try
            {
                FileSystemNodeList = ObjectNode.SelectNodes("descendant::FILESYSTEM");
                foreach (XmlNode FileSystemNode in FileSystemNodeList)
                {
                    FileNodeList = FileSystemNode.SelectNodes("descendant::FILE");
                    foreach (XmlNode FileNode in FileNodeList)
                    {
                        TempNode = FileNode.SelectSingleNode("FILEID");
                        if (TempNode!=null)
                            FileNode.RemoveChild(TempNode);
                    }
                    BinderNodeList = FileSystemNode.SelectNodes("BINDER");
                    foreach (XmlNode BinderNode in BinderNodeList)
                    {
                        TempNode = BinderNode.SelectSingleNode("BINDERID");
                        if (TempNode != null)
                            BinderNode.RemoveChild(TempNode);
                    }                
                }

            }
            catch (Exception Exp)
            {
                throw Exp;
            }
        }


        /// <summary>
        /// This function removes the primary key nodes each time in case of versioning,
        /// as from UI the primary key nodes are getting added
        /// </summary>
        internal static void RemovePrimaryKeyNodes( string PrimaryKeyName, string RelationshipName,
            XmlDocument ObjectCollectionXMLDoc)
        {
            StringBuilder tXpath = null;
            XmlNodeList tRelationshipNodeList = null;
            XmlNodeList tPrimaryKeyNodeList = null;
            try
            {
                // Every element named RelationshipName anywhere in the document is marked
                // TYPE='RELATION', and each PrimaryKeyName grandchild under it is removed. With
                // REL1 and KEYID, <REL1><ITEM><KEYID>9</KEYID><N/></ITEM></REL1> becomes <REL1
                // TYPE="RELATION"><ITEM><N/></ITEM></REL1>. The capacity of 15 is only an initial
                // size.
                tXpath = new StringBuilder(15);
                //Fetch all relationship nodes
                tXpath.AppendFormat("//{0}", RelationshipName);
                tRelationshipNodeList = ObjectCollectionXMLDoc.SelectNodes(tXpath.ToString());
                foreach (XmlNode tRelationShipNode in tRelationshipNodeList)
                {
                    ((XmlElement)tRelationShipNode).SetAttribute("TYPE", "RELATION");
                    tXpath.Remove(0, tXpath.Length);
                    tXpath.AppendFormat("*/{0}", PrimaryKeyName);
                    tPrimaryKeyNodeList = tRelationShipNode.SelectNodes(tXpath.ToString()); //Fetch all primary key ndoes
                    //Remove all the primary key exists in digital asset 
                    foreach (XmlNode tPrimaryKeyNode in tPrimaryKeyNodeList)
                    {
                        tPrimaryKeyNode.ParentNode.RemoveChild(tPrimaryKeyNode);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads MARKEDASDELETED. A missing node or "0" adds nothing; "1" adds
        /// DAMENGINE_DIGITALASSETMARKEDASDELETED; "2" adds
        /// DAMENGINE_DIGITALASSETMARKEDFORPERMANANTDELETE. Any other value appends an entry with a
        /// null code. The result comes from the caller's ALEngineError, which hides the field, so
        /// entries appended to it earlier also appear.
        /// </summary>
        internal string CheckIfAssetDeleted(XmlNode DigitalAssetNode, string MethodeName, ALEngineError ALEngineErrorObj)
        {
            XmlNode MarkedAsDeletedNode = null;
            string ErrorCode = null;

            MarkedAsDeletedNode = DigitalAssetNode.SelectSingleNode("MARKEDASDELETED");
            if (MarkedAsDeletedNode != null && MarkedAsDeletedNode.InnerText != "0")
            {
                if (MarkedAsDeletedNode.InnerText == "1")
                    ErrorCode = "DAMENGINE_DIGITALASSETMARKEDASDELETED";
                else if (MarkedAsDeletedNode.InnerText == "2")
                    ErrorCode = "DAMENGINE_DIGITALASSETMARKEDFORPERMANANTDELETE";

                ALEngineErrorObj.AppendError(ErrorCode, this.GetType().ToString(), MethodeName, null, null);
            }

            return ALEngineErrorObj.ErrorCollectionXML;
        }
        /// <summary>
        /// Finds the RECYCLEBIN entity named RECYCLEBIN, with authorization turned off in the
        /// search, and returns its RECYCLEBINID through the ref argument. A search error or no
        /// match appends an entry to the shared collector and returns its XML, leaving RecycleBinID
        /// as passed in. Success returns null. Exceptions reach the caller.
        /// </summary>
        public string GetRecycleBinID(ref string RecycleBinID)
        {
            StringBuilder SearchBuilder = null;
            XPathDocument SearchXMLDoc = null;
            String RecycleBinSearchXML = null;
            XPathNavigator RecBinNavigator = null;
            ErrorXML = null;

            OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);     //Application Object Model
            SearchBuilder = new StringBuilder(500);

            //Build SearchXML

            SearchBuilder.Remove(0, SearchBuilder.Length);
            SearchBuilder.AppendFormat(@"<SEARCH>
                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>NAME</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>RECYCLEBIN</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                      
                                                    </FILTER>
                                                </FILTERLIST>	                                                        
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>
		                                                <ALIAS>RECYCLEBINID</ALIAS>
	                                                </EXPRESSION>
	                                                <EXPRESSION>
		                                                <FIELDNAME>NAME</FIELDNAME>
		                                                <ALIAS>NAME</ALIAS>
	                                                </EXPRESSION>			                                                
                                                </SELECTLIST>
                                            </TARGETENTITY>
                                        </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString());

            // The result arrives as RECYCLEBINCOLLECTION/RECYCLEBIN elements, and only the first
            // RECYCLEBINID is used.
            ErrorXML = OMIObj.GetHierarchialData(SearchBuilder.ToString(), ref RecycleBinSearchXML);
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_RECYCLEBINREADFAILED", this.GetType().ToString(),
                    "GetRecycleBinID", null, ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            else
            {
                SearchXMLDoc = new XPathDocument(new StringReader(RecycleBinSearchXML));
                RecBinNavigator = SearchXMLDoc.CreateNavigator();
                if (RecBinNavigator.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID") != null)
                {
                    RecycleBinID = RecBinNavigator.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID").Value;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_RECYCLEBINNOTFOUND", this.GetType().ToString(),
                        "GetRecycleBinID", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }

            return null;
        }

        /// <summary>
        /// This method returns the data to update about the used disk space of a vault based
        /// on the type of the operation 
        /// </summary>
        public string GetTotalUsedDiskSpaceXml(string VaultID, ulong FileSize,
            string Operation, ref string VaultXML)
        {         
            StringBuilder StgBldr= new StringBuilder(100);

                string DataToSet = null;
            try
            {
                // The element holds an expression text, not a computed number. VaultID 7, FileSize
                // 2048 and ADD give <VAULT
                // MODIFIED='TRUE'><VAULTID>7</VAULTID><TOTALUSEDSPACE>TOTALUSEDSPACE+2048</TOTALUSEDSPACE></VAULT>.
                // DELETE gives TOTALUSEDSPACE-2048. Operation is case-sensitive, and any other
                // value leaves TOTALUSEDSPACE empty.
                switch (Operation)
                {
                    case "ADD":
                        DataToSet = "TOTALUSEDSPACE+" + FileSize.ToString();
                        break;
                    case "DELETE":
                        DataToSet = "TOTALUSEDSPACE-" + FileSize.ToString();
                        break;
                }

                StgBldr.Append("<VAULT MODIFIED='TRUE'>");
                StgBldr.AppendFormat("<VAULTID>{0}</VAULTID>", VaultID);
                StgBldr.AppendFormat("<TOTALUSEDSPACE>{0}</TOTALUSEDSPACE>", DataToSet);
                StgBldr.Append("</VAULT>");

                VaultXML = StgBldr.ToString();
            }
            catch (Exception Exp)
            {
                VaultXML = null ;
                // On failure VaultXML is cleared and the plain exception message is returned, not
                // error XML.
                return Exp.Message;
            }

            return null;
        }

        /// <summary>
        /// Builds a JOBERROR record with APPLICATIONNAME and ERRORTYPE. It adds an ERRORMESSAGE
        /// holding an ERROR with ERRORCODE, MESSAGE, and optional ERRORDETAILS and ADDITIONALINFO.
        /// A relation element named RelationshipName carries JobID. The record is stored through
        /// LogError(ref string), and that call's result is returned. The ERRORID that call inserts
        /// lands only in the local string.
        /// </summary>
        internal  string LogError(String ErrorCode, string JobID, string ApplicationName, string  ErrorMessage, 
            string InnerError, StringDictionary strdict_AdditionalInfo,
            ErrorType ErrorTypeValue, string RelationshipName)
        {
            XmlDocument JobLogsDoc = new XmlDocument();
            string XmlStr = null ;

            XmlNode LogNode = null;
            XmlNode ChildNode = null;
            XmlNode ErrorChildNode = null;
            string ResultXML = null;
            XmlDocument tErrDoc = null;
            XmlNode ExceptionNode = null;
            XmlNode MessageNode = null;

            XmlNode AdditionalInfoNode = null;
            XmlNode sub_grandChildNode = null;
            XmlNode ErrorCodeNode = null;

            JobLogsDoc = new XmlDocument();

            // InnerError must be well-formed XML with one root, or LoadXml throws out of this
            // method. A root other than ERRORCOLLECTION is wrapped, so <ERROR>x</ERROR> becomes
            // <ERRORCOLLECTION><ERROR>x</ERROR></ERRORCOLLECTION> and ERRORDETAILS always holds a
            // collection.
            if (InnerError != null)
            {
                tErrDoc = new XmlDocument();
                tErrDoc.LoadXml(InnerError);
                if (tErrDoc.SelectSingleNode("ERRORCOLLECTION") == null)
                {
                    ExceptionNode = tErrDoc.CreateElement("ERRORCOLLECTION");
                    ExceptionNode.InnerXml = InnerError;
                    InnerError = ExceptionNode.OuterXml;
                }
            }

            LogNode = JobLogsDoc.CreateElement("JOBERROR");

            ChildNode = JobLogsDoc.CreateElement("APPLICATIONNAME");
            ChildNode.InnerText = ApplicationName;
            LogNode.AppendChild(ChildNode);

            ChildNode = JobLogsDoc.CreateElement("ERRORTYPE");
            // Every ErrorType other than Error is recorded as EXCEPTION.
            if (ErrorTypeValue == ErrorType.Error)
                ChildNode.InnerText = "ERROR";
            else
                ChildNode.InnerText = "EXCEPTION";
            LogNode.AppendChild(ChildNode);

            ChildNode = JobLogsDoc.CreateElement("ERRORMESSAGE");

            ErrorChildNode = JobLogsDoc.CreateElement("ERROR");

            MessageNode = JobLogsDoc.CreateElement("MESSAGE");

            ErrorCodeNode = JobLogsDoc.CreateElement("ERRORCODE");
            // A null or empty code still leaves an empty ERRORCODE element in the record.
            if (!string.IsNullOrEmpty(ErrorCode))
            {
                ErrorCodeNode.InnerText = ErrorCode;
            }

            ErrorChildNode.AppendChild(ErrorCodeNode);

            MessageNode.InnerText = ErrorMessage; 
            ErrorChildNode.AppendChild(MessageNode);
            
            
            if (InnerError != null)
            {
                sub_grandChildNode = JobLogsDoc.CreateElement("ERRORDETAILS");
                sub_grandChildNode.InnerXml = InnerError;
                ErrorChildNode.AppendChild(sub_grandChildNode);
            }

            if (strdict_AdditionalInfo != null)
            {
                AdditionalInfoNode = JobLogsDoc.CreateElement("ADDITIONALINFO");
                IEnumerator enumerator = strdict_AdditionalInfo.GetEnumerator();
                // StringDictionary stores keys in lower case, so ToUpper yields an upper-case
                // element name: key "FileName" becomes FILENAME. A key that is not a valid XML
                // name makes CreateElement throw. Values go in as InnerXml after
                // ALCommon.TrimAndReplaceSpecialChars, so after that call they must parse as XML
                // content. A null value leaves an empty element.
                foreach (DictionaryEntry AdditionalInfoEntry in strdict_AdditionalInfo)
                {
                    sub_grandChildNode = JobLogsDoc.CreateElement(AdditionalInfoEntry.Key.ToString().ToUpper());
                    if (AdditionalInfoEntry.Value != null)
                    {
                        sub_grandChildNode.InnerXml =  ALCommon.TrimAndReplaceSpecialChars(AdditionalInfoEntry.Value.ToString());
                    }
                    AdditionalInfoNode.AppendChild(sub_grandChildNode);
                }
                ErrorChildNode.AppendChild(AdditionalInfoNode);
            }

            ChildNode.AppendChild(ErrorChildNode);
            LogNode.AppendChild(ChildNode);

            // TYPE='RELATION' and PARENTID='TRUE' mark this element as the link to the parent
            // whose ID is its text.
            ChildNode = JobLogsDoc.CreateElement(RelationshipName);
            ((XmlElement)ChildNode).SetAttribute("TYPE", "RELATION");
            ((XmlElement)ChildNode).SetAttribute("PARENTID", "TRUE");
            ChildNode.InnerText = JobID;
            LogNode.AppendChild(ChildNode);

            JobLogsDoc.AppendChild(LogNode);

            XmlStr = JobLogsDoc.InnerXml;
            ResultXML = LogError(ref XmlStr);

            return ResultXML;
        }
        public static bool IsXMPSupportRequired(string TenantName)
        {
            string Result = null;
            XPathDocument ConfigurationDoc = null;
            XPathNavigator ParentNode = null;
            string CacheKey = null;

            #region CacheSetup
            // The result is cached per tenant under "<tenant>_XMPSUPPORTREQUIRED", passing the
            // tenant XML path to CacheManager. A cached value is returned without rereading the
            // setting. Only YES in any letter case gives true; a missing, empty or different value
            // caches and returns false.
            CacheKey = TenantName + "_XMPSUPPORTREQUIRED";
            if (CacheManager.IsCached(CacheKey))
            {
                return (bool)(CacheManager.GetCacheItem(CacheKey));
            }
            #endregion

            ALCommon ALCommonObj = null;
            String XmpSupport = null;
            ALCommonObj = new ALCommon();
            ALCommonObj.GetTenantSetting(TenantName, "CONFIGURATION/DAMSETTINGS/XMPSUPPORTREQUIRED", out XmpSupport);

            if (!string.IsNullOrEmpty(XmpSupport))           
            {
                if (XmpSupport.ToUpper() == "YES")
                {
                    CacheManager.AddCacheItem(CacheKey, true, ALCommon.GetTenantXMLPath(TenantName));

                    return true;
                }
                else
                {
                    CacheManager.AddCacheItem(CacheKey, false, ALCommon.GetTenantXMLPath(TenantName));

                    return false;
                }
            }
            else
            {
                CacheManager.AddCacheItem(CacheKey, false, ALCommon.GetTenantXMLPath(TenantName));
                return false;
            }
        }

        public static bool IsChangeManagementTrackingRequired(string TenantName)
        {
            string Result = null;
            XPathDocument ConfigurationDoc = null;
            XPathNavigator ParentNode = null;
            string CacheKey = null;

            #region CacheSetup
            // Same pattern with key "<tenant>_ENABLECHANGEMANAGEMENT" and setting
            // CONFIGURATION/DAMSETTINGS/ENABLECHANGEMANAGEMENT. YES in any letter case gives true
            // and anything else false, and either result is cached against the tenant XML path.
            CacheKey = TenantName + "_ENABLECHANGEMANAGEMENT";
            if (CacheManager.IsCached(CacheKey))
            {
                return (bool)(CacheManager.GetCacheItem(CacheKey));
            }
            #endregion

            ALCommon ALCommonObj = null;
            String EnableChangeManagement = null;
            ALCommonObj = new ALCommon();
            ALCommonObj.GetTenantSetting(TenantName,
                "CONFIGURATION/DAMSETTINGS/ENABLECHANGEMANAGEMENT", out EnableChangeManagement);

                if(!string.IsNullOrEmpty(EnableChangeManagement))
                {   
                    if (EnableChangeManagement.ToUpper() == "YES")
                    {
                        CacheManager.AddCacheItem(CacheKey, true, ALCommon.GetTenantXMLPath(TenantName));
                        return true;
                    }
                    else
                    {
                        CacheManager.AddCacheItem(CacheKey, false, ALCommon.GetTenantXMLPath(TenantName));
                        return false;
                    }
                }
                else
                {
                    CacheManager.AddCacheItem(CacheKey, false, ALCommon.GetTenantXMLPath(TenantName));
                    return false;
                }
            }

        public static StringCollection GetRelationshipNamesWhichContainOnlyXMPData(string TenantName)
        {
            XmlDocument ConfigurationDoc = null;
            XmlNodeList FacetNodes = null;
            string CacheKey = null;
            string FilePath = null;
            StringCollection SC = null;
            XmlNode TempNode = null;

            #region CacheSetup
            // Reads MetadataFacetMapping.xml from the tenant configuration folder. It collects,
            // without duplicates, the RelationshipName attribute of each DAM XMPToFacet Facet
            // marked ContainsOnlyXMPData='TRUE', a case-sensitive match. Facets without the
            // attribute are skipped. The collection is cached against that file path. A missing or
            // malformed file throws to the caller, and nothing is cached.
            CacheKey = TenantName + "_DA_FACET_RELATIONSHIP_NAMES_CONTAINING_ONLY_XMP_DATA";
            if (CacheManager.IsCached(CacheKey))
            {
                return (StringCollection)(CacheManager.GetCacheItem(CacheKey));
            }
            #endregion
            SC = new StringCollection();

            ConfigurationDoc = new XmlDocument();
                      
            FilePath = ALCommon.GetTenantConfigurationPath(TenantName)
                + @"\MetadataFacetMapping.xml";
            ConfigurationDoc.Load(FilePath);

            FacetNodes = ConfigurationDoc.DocumentElement.SelectNodes("Solution[@Name='DAM']/XMPToFacet/Facet[@ContainsOnlyXMPData='TRUE']");
            foreach (XmlNode FacetNode in FacetNodes)
            {
                TempNode = FacetNode.Attributes.GetNamedItem("RelationshipName");
                if (TempNode != null)
                {
                    if (!SC.Contains(TempNode.InnerText))
                        SC.Add(TempNode.InnerText);                        
                }
            }
            CacheManager.AddCacheItem(CacheKey, SC, FilePath);
            return SC;
        }
        public string GetXMPProcessor(string FilePath, ref string XMPProcessor)
        {
            XPathNavigator XPathNav = null;
            XPathDocument FileFormatCollectionXMLDoc = null;
            BinHeXtractWrapperClass BinHexTractObject = null;
            bool IsBinhex =false;
            string Type = null;
            string Creator= null;
            string Extension= null;
            string BlockBeginning = null;
            string BlockEnd = null;
            StringBuilder StrBuilder = null;


            // Finds the metadata processor for a file. BinHex files are matched on Mac creator and
            // type, other files on the text after the last dot, and both comparisons lower-case
            // the stored values with XPath translate. When a match has a non-empty
            // METADATAPROCESSOR, XMPProcessor is set; otherwise it keeps its passed value. Every
            // path except a failed file-format read returns null, including a path with no dot.
            StrBuilder = new StringBuilder(30);

            

            //Fetch File Format Details from Database
            ErrorXML = GetFileFormatCollectionXML(ref FileFormatCollectionXMLDoc);
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_FILEFORMATREADFAILED",
                    this.GetType().ToString(), "GetXMPProcessor", null, ErrorXML);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML; ;
                return ErrorXML;
            }
            //Check for Bin hexed or not.
            BinHexTractObject = new BinHeXtractWrapperClass();
            BinHexTractObject.GetMacTypeAndCreator(FilePath);
            // The COM wrapper's IsBinHex value is converted to bool, and Type and Creator are read
            // only for BinHex files.
            IsBinhex = Convert.ToBoolean(BinHexTractObject.IsBinHex);
            if (IsBinhex)
            {
                Type = BinHexTractObject.Type.Trim();
                Creator = BinHexTractObject.Creator.Trim();
            }
            else
            {
                // Extension is the text after the last dot of the whole path: "photo.JPG" gives
                // "JPG", which is lower-cased to "jpg" below.
                if (FilePath.Contains("."))
                    Extension = FilePath.Remove(0, FilePath.LastIndexOf('.') + 1);
                else
                    return null;
            }


            BlockBeginning = "translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";
            BlockEnd = "FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";
            if (!IsBinhex)
            {
                // Produces FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(),
                // ...)='jpg']]. This selects the first FILEFORMAT with a FILEEXTENSION equal to
                // jpg once its letters A to Z are lowered.
                StrBuilder.AppendFormat("{0}'{1}']]", BlockEnd, Extension.ToLower());
                XPathNav = FileFormatCollectionXMLDoc.CreateNavigator();                
                XPathNav = XPathNav.SelectSingleNode(StrBuilder.ToString());
                if (XPathNav != null)
                {
                    XPathNav = XPathNav.SelectSingleNode("METADATAPROCESSOR");
                    if (XPathNav != null && !string.IsNullOrEmpty(XPathNav.Value))
                    {
                        XMPProcessor = XPathNav.Value;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                StrBuilder.Remove(0, StrBuilder.Length);
                // MACCREATOR and MACTYPE must both match, each lowered by translate and compared
                // with the trimmed, lowered values from the wrapper.
                StrBuilder.AppendFormat("FILEFORMATCOLLECTION/FILEFORMAT[MACCREATOR[{0}'{1}'] and MACTYPE[{0}'{2}']]",
                    BlockBeginning, Creator.ToLower(), Type.ToLower());
                XPathNav = FileFormatCollectionXMLDoc.CreateNavigator();
                XPathNav = XPathNav.SelectSingleNode(StrBuilder.ToString());
                if (XPathNav != null)
                {
                    XPathNav = XPathNav.SelectSingleNode("METADATAPROCESSOR");
                    if (XPathNav != null && !string.IsNullOrEmpty(XPathNav.Value))
                    {
                        XMPProcessor = XPathNav.Value;
                    }
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
        internal string GetFileFormatCollectionXML(ref XPathDocument FileFormatCollectionXMLDoc)
        {
            SearchHelper SearchHelperObj = null;
            string CacheKey = null;
            StringBuilder StrBuilder = null;
            string FileFormatXML = null;
            StrBuilder = new StringBuilder(30);

            // Returns the tenant's FILEFORMAT search result as an XPathDocument, cached under
            // "<tenant>_FILEFORMATCOLLECTIONXMLDOC". It is added without the path argument the
            // other cached items here pass. The search sorts by FILEFORMATID ascending and selects
            // the ID, Mac creator and type, extension, metadata processor and format name. A
            // search error returns the shared collector's XML and leaves the ref document as
            // passed.
            CacheKey = TenantName + "_FILEFORMATCOLLECTIONXMLDOC";
            if (CacheManager.IsCached(CacheKey))
            {
                FileFormatCollectionXMLDoc = (XPathDocument)CacheManager.GetCacheItem(CacheKey);
            }
            else
            {
                SearchHelperObj = new SearchHelper(UserID, Language, TenantName);
                SearchHelperObj.Init("FILEFORMAT", "ENTITY");
                SearchHelperObj.SearchAllFacets = false;
                SearchHelperObj.SortColumnName = "FILEFORMATID";
                SearchHelperObj.SortOrder = "ASC";
                SearchHelperObj.AddFields("FILEFORMATID", "FILEFORMAT");
                SearchHelperObj.AddFields("MACCREATOR", "FILEFORMAT");
                SearchHelperObj.AddFields("MACTYPE", "FILEFORMAT");
                SearchHelperObj.AddFields("FILEEXTENSION", "FILEFORMAT");
                SearchHelperObj.AddFields("METADATAPROCESSOR", "FILEFORMAT");
                SearchHelperObj.AddFields("FILEFORMAT", "FILEFORMAT");
                
                FileFormatXML = null;
                ErrorXML = SearchHelperObj.DoSearch(ref FileFormatXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_COMMONFUNCTIONS_FILEFORMATREADFAILED",
                    this.GetType().ToString(), "GetFileFormatCollectionXML", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;                    ;
                    return ErrorXML;
                }
                
                FileFormatCollectionXMLDoc = new XPathDocument(new StringReader(FileFormatXML));
                CacheManager.AddCacheItem(CacheKey, FileFormatCollectionXMLDoc);
            }
            return null ;
        }
        internal string LogErrorForJobDetails(String ErrorCode, string JobdetailsIDs, string ErrorMessage,
            string InnerError, StringDictionary strdict_AdditionalInfo, ErrorType ErrorTypeValue)
        {
            XmlDocument JobLogsDoc = new XmlDocument();
            string XmlStr = null;

            XmlNode LogNode = null;
            XmlNode ChildNode = null;
            XmlNode ErrorChildNode = null;
            string ResultXML = null;
            XmlDocument tErrDoc = null;
            XmlNode ExceptionNode = null;
            XmlNode MessageNode = null;

            XmlNode AdditionalInfoNode = null;
            XmlNode sub_grandChildNode = null;
            XmlNode ErrorCodeNode = null;

            string[] JobDetailsIDList;
            OperationQueue OperationObj = null;
            Operation OperObj = null;

            Welbeza.Framework.OMInterface OMIObj=null ; 
            StringBuilder InputXMLForUpdate = null;

            string[] strarr_delimeter = { "," };
            string[] DefaultDemimeter = { "" };
            // Queues two operations in one OperationQueue and runs them with a single Execute. The
            // first is a BATCHUPDATE setting STATUS to Error on each JOBDETAILS row whose ID is in
            // JobdetailsIDs. The second is a CREATEDATA of one JOBERROR record, with
            // APPLICATIONNAME Cataloger and one JOBDETAILS_JOBERROR relation per ID. The record is
            // built as in the other LogError overloads, but no ERRORID is read back. Execute's
            // error string is returned, null on success; exceptions are not caught.
            OperationObj = new OperationQueue(true);
            JobLogsDoc = new XmlDocument();

            if (InnerError != null)
            {
                tErrDoc = new XmlDocument();
                tErrDoc.LoadXml(InnerError);
                if (tErrDoc.SelectSingleNode("ERRORCOLLECTION") == null)
                {
                    ExceptionNode = tErrDoc.CreateElement("ERRORCOLLECTION");
                    ExceptionNode.InnerXml = InnerError;
                    InnerError = ExceptionNode.OuterXml;
                }
            }

            #region JobError
            LogNode = JobLogsDoc.CreateElement("JOBERROR");
            ChildNode = JobLogsDoc.CreateElement("APPLICATIONNAME");
            ChildNode.InnerText = "Cataloger";
            LogNode.AppendChild(ChildNode);

            ChildNode = JobLogsDoc.CreateElement("ERRORTYPE");
            if (ErrorTypeValue == ErrorType.Error)
                ChildNode.InnerText = "ERROR";
            else
                ChildNode.InnerText = "EXCEPTION";
            LogNode.AppendChild(ChildNode);

            ChildNode = JobLogsDoc.CreateElement("ERRORMESSAGE");

            ErrorChildNode = JobLogsDoc.CreateElement("ERROR");

            MessageNode = JobLogsDoc.CreateElement("MESSAGE");

            ErrorCodeNode = JobLogsDoc.CreateElement("ERRORCODE");
            if (!string.IsNullOrEmpty(ErrorCode))
            {
                ErrorCodeNode.InnerText = ErrorCode;
            }

            ErrorChildNode.AppendChild(ErrorCodeNode);

            MessageNode.InnerText = ErrorMessage;
            ErrorChildNode.AppendChild(MessageNode);


            if (InnerError != null)
            {
                sub_grandChildNode = JobLogsDoc.CreateElement("ERRORDETAILS");
                sub_grandChildNode.InnerXml = InnerError;
                ErrorChildNode.AppendChild(sub_grandChildNode);
            }

            if (strdict_AdditionalInfo != null)
            {
                AdditionalInfoNode = JobLogsDoc.CreateElement("ADDITIONALINFO");
                IEnumerator enumerator = strdict_AdditionalInfo.GetEnumerator();
                foreach (DictionaryEntry AdditionalInfoEntry in strdict_AdditionalInfo)
                {
                    sub_grandChildNode = JobLogsDoc.CreateElement(AdditionalInfoEntry.Key.ToString().ToUpper());
                    if (AdditionalInfoEntry.Value != null)
                    {
                        sub_grandChildNode.InnerXml = ALCommon.TrimAndReplaceSpecialChars(AdditionalInfoEntry.Value.ToString());
                    }
                    AdditionalInfoNode.AppendChild(sub_grandChildNode);
                }
                ErrorChildNode.AppendChild(AdditionalInfoNode);
            }
            #endregion

            ChildNode.AppendChild(ErrorChildNode);
            LogNode.AppendChild(ChildNode);

            #region Update Job Details

            // IDs "11,12" split into "11" and "12", giving two relation elements; a single ID "11"
            // fills a one-slot array. The filter uses the raw string, so "11,12" becomes IN
            // (11,12). Empty entries such as in "11,,12" are dropped from the relation list but
            // stay in the filter text.
            if (JobdetailsIDs.Contains(","))
            {
                JobDetailsIDList = JobdetailsIDs.Split(strarr_delimeter, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                JobDetailsIDList = DefaultDemimeter;
                JobDetailsIDList[0] = JobdetailsIDs;
            }
            InputXMLForUpdate = new StringBuilder(100);
             InputXMLForUpdate.Append("<ENTITYCOLLECTION>");
            InputXMLForUpdate.Append("<JOBDETAILS AuthorizationRequired='FALSE'>");
            InputXMLForUpdate.AppendFormat(@"<FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>JOBDETAILSID</EXPRESSION>
							                            <OPERATOR>IN</OPERATOR>
							                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
						                            </FILTER>
					                            </FILTERLIST>
					                            <STATUS>Error</STATUS>
                                                ",JobdetailsIDs);


            InputXMLForUpdate.Append("</JOBDETAILS>");
             InputXMLForUpdate.Append("</ENTITYCOLLECTION>");
            
            
                OperObj = new Operation("ENTITY", "BATCHUPDATE");
                OperObj.AddParameter("INPUTXML", InputXMLForUpdate.ToString());
                OperationObj.AddOperation(OperObj);          
         

            #endregion 

            ChildNode = JobLogsDoc.CreateElement("JOBDETAILS_JOBERROR");
            ((XmlElement)ChildNode).SetAttribute("TYPE", "RELATION");
            ((XmlElement)ChildNode).SetAttribute("PARENTID", "TRUE");
            // The element is reused as a template: each pass sets its text and appends a deep
            // clone, so LogNode gets one separate relation per ID.
            for (int i=0;i<JobDetailsIDList.Length;i++)
            {
                ChildNode.InnerText = JobDetailsIDList[i];
                LogNode.AppendChild(ChildNode.CloneNode (true));
            }
            JobLogsDoc.AppendChild(LogNode);
            XmlStr = JobLogsDoc.InnerXml;

            OperObj = new Operation("ENTITY", "CREATEDATA");
            OperObj.AddParameter("INPUTXML",XmlStr );
            OperationObj.AddOperation(OperObj);         
            
            OperationXML = OperationObj.Xml;
            OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
            ResultXML = OMIObj.Execute(ref OperationXML);

           
            return ResultXML;
        }

        internal string UpdateJobDetailsStatus(string JobdetailsIDs, string Status)
        {
            OperationQueue OperationObj = null;
            Operation OperObj = null;
            Welbeza.Framework.OMInterface OMIObj = null;
            StringBuilder InputXMLForUpdate = null;

            // Uses the same BATCHUPDATE filter as LogErrorForJobDetails with the caller's Status:
            // IDs "11,12" and status Done set STATUS to Done on rows 11 and 12. Both values are
            // placed into the XML text as given. Execute's error string is returned, null on
            // success, and the queue XML and error stay in the shared fields.
            OperationObj = new OperationQueue(true);

            InputXMLForUpdate = new StringBuilder(100);

            InputXMLForUpdate.Append("<ENTITYCOLLECTION>");
            InputXMLForUpdate.Append("<JOBDETAILS AuthorizationRequired='FALSE'>");
            InputXMLForUpdate.AppendFormat(@"<FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>JOBDETAILSID</EXPRESSION>
							                            <OPERATOR>IN</OPERATOR>
							                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
						                            </FILTER>
					                            </FILTERLIST>
					                            <STATUS>{1}</STATUS>
                                                ", JobdetailsIDs, Status);


            InputXMLForUpdate.Append("</JOBDETAILS>");
            InputXMLForUpdate.Append("</ENTITYCOLLECTION>");


            OperObj = new Operation("ENTITY", "BATCHUPDATE");
            OperObj.AddParameter("INPUTXML", InputXMLForUpdate.ToString());
            OperationObj.AddOperation(OperObj);

            OperationXML = OperationObj.Xml;
            OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
            ErrorXML = OMIObj.Execute(ref OperationXML);
            return ErrorXML;
        }

        /// <summary>
        /// Builds the same JOBERROR shape with APPLICATIONNAME Cataloger and a CATALOGJOB_JOBERROR
        /// relation holding CatalogJobID. It stores the record through a new CommonFunctions for
        /// the same user, language and tenant. Because that instance is separate, a logging failure
        /// is appended to its collector, not this one's. The ERRORID is written only into the local
        /// string.
        /// </summary>
        internal string LogError(String ErrorCode, string CatalogJobID, string ErrorMessage,
            string InnerError, StringDictionary strdict_AdditionalInfo, ErrorType ErrorTypeValue)
        {
            XmlDocument JobLogsDoc = null;
            string ResultXML = null;
            string XmlStr = null;

            XmlNode LogNode = null;
            XmlNode ChildNode = null;
            XmlNode ErrorChildNode = null;
            XmlDocument tErrDoc = null;
            XmlNode ExceptionNode = null;
            XmlNode MessageNode = null;

            XmlNode AdditionalInfoNode = null;
            XmlNode sub_grandChildNode = null;
            XmlNode ErrorCodeNode = null;
            CommonFunctions CommonFunctionObj = null;

            JobLogsDoc = new XmlDocument();
            CommonFunctionObj = new CommonFunctions(UserID, Language, TenantName);     
            if (InnerError != null)
            {
                tErrDoc = new XmlDocument();
                tErrDoc.LoadXml(InnerError);
                if (tErrDoc.SelectSingleNode("ERRORCOLLECTION") == null)
                {
                    ExceptionNode = tErrDoc.CreateElement("ERRORCOLLECTION");
                    ExceptionNode.InnerXml = InnerError;
                    InnerError = ExceptionNode.OuterXml;
                }
            }

            LogNode = JobLogsDoc.CreateElement("JOBERROR");

            ChildNode = JobLogsDoc.CreateElement("APPLICATIONNAME");
            ChildNode.InnerText = "Cataloger";
            LogNode.AppendChild(ChildNode);

            ChildNode = JobLogsDoc.CreateElement("ERRORTYPE");
            if (ErrorTypeValue == ErrorType.Error)
                ChildNode.InnerText = "ERROR";
            else
                ChildNode.InnerText = "EXCEPTION";
            LogNode.AppendChild(ChildNode);

            ChildNode = JobLogsDoc.CreateElement("ERRORMESSAGE");

            ErrorChildNode = JobLogsDoc.CreateElement("ERROR");

            MessageNode = JobLogsDoc.CreateElement("MESSAGE");

            ErrorCodeNode = JobLogsDoc.CreateElement("ERRORCODE");
            if (!string.IsNullOrEmpty(ErrorCode))
            {
                ErrorCodeNode.InnerText = ErrorCode;
            }

            ErrorChildNode.AppendChild(ErrorCodeNode);

            MessageNode.InnerText = ErrorMessage;
            ErrorChildNode.AppendChild(MessageNode);


            if (InnerError != null)
            {
                sub_grandChildNode = JobLogsDoc.CreateElement("ERRORDETAILS");
                sub_grandChildNode.InnerXml = InnerError;
                ErrorChildNode.AppendChild(sub_grandChildNode);
            }

            if (strdict_AdditionalInfo != null)
            {
                AdditionalInfoNode = JobLogsDoc.CreateElement("ADDITIONALINFO");
                IEnumerator enumerator = strdict_AdditionalInfo.GetEnumerator();
                foreach (DictionaryEntry AdditionalInfoEntry in strdict_AdditionalInfo)
                {
                    sub_grandChildNode = JobLogsDoc.CreateElement(AdditionalInfoEntry.Key.ToString().ToUpper());
                    if (AdditionalInfoEntry.Value != null)
                    {
                        sub_grandChildNode.InnerXml = ALCommon.TrimAndReplaceSpecialChars(AdditionalInfoEntry.Value.ToString());
                    }
                    AdditionalInfoNode.AppendChild(sub_grandChildNode);
                }
                ErrorChildNode.AppendChild(AdditionalInfoNode);
            }

            ChildNode.AppendChild(ErrorChildNode);
            LogNode.AppendChild(ChildNode);

            ChildNode = JobLogsDoc.CreateElement("CATALOGJOB_JOBERROR");
            ((XmlElement)ChildNode).SetAttribute("TYPE", "RELATION");
            ((XmlElement)ChildNode).SetAttribute("PARENTID", "TRUE");
            ChildNode.InnerText = CatalogJobID;
            LogNode.AppendChild(ChildNode);

            JobLogsDoc.AppendChild(LogNode);

            XmlStr = JobLogsDoc.InnerXml;
            ResultXML = CommonFunctionObj.LogError(ref XmlStr);

            return ResultXML;
        }
        /// <summary>
        /// This method will read the facetname and facetID with their Primary key fieldnames into the FacetTypeXMLDoc
        /// </summary>
        internal string ReadAsset_FacetTypeHierarchy(out XPathDocument FacetTypeXMLDoc)
        {
            // Reads the DIGITALASSET entity hierarchy down to facet level and loads it into an
            // XPathDocument. A framework error is returned as the raw error string, without
            // PrepareErrorXML, and leaves FacetTypeXMLDoc null. Success returns null.
            string FacetNameXML = null;
            FacetTypeXMLDoc = null;

            //Form the operation queue
            QMQueueObj = new OperationQueue(false);
            OperObj = new Operation("RELATION", "READTYPEHIERARCHY");
            OperObj.AddParameter("TYPENAME", "DIGITALASSET") ;
            OperObj.AddParameter("OBJECTTYPE", "ENTITY");
            OperObj.AddParameter("HIERARCHYLEVEL","FACET") ;
            QMQueueObj.AddOperation(OperObj);
            OperationXML = QMQueueObj.Xml;

            OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
            ErrorXML = OMIObj.GetTypeData(OperationXML, ref FacetNameXML);
            if (ErrorXML != null)
                return ErrorXML;

            FacetTypeXMLDoc = new XPathDocument(new StringReader(FacetNameXML));
            return null;
        }
        /// <summary>
        /// This method will add the primary key fieldname and the track changes to the each relationship name
        /// in the given InputXMLDocument
        /// </summary>
        internal string SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(XPathNodeIterator DigitalAssetFacetTypeRelNodes,
            XmlDocument InputXMLDocument, string DA_FacetRelXPath)
        {
            XPathNavigator TempNav = null;
            XmlNodeList FacetNodeList = null;
            XmlNodeList RelationshipNodeList = null ;
            XmlNode NewNode = null;
            ulong UniqueID = 0;
            string RelationshipName = null;
            string SubPath = null;
            while (DigitalAssetFacetTypeRelNodes.MoveNext())
            {
                RelationshipName = DigitalAssetFacetTypeRelNodes.Current.GetAttribute("RelationshipName", "");
                TempNav = DigitalAssetFacetTypeRelNodes.Current.SelectSingleNode("PRIMARYKEY");
                SubPath = DA_FacetRelXPath + "*/" + RelationshipName;

                // The child-type recursion runs once per matching element, and each run searches
                // the whole document by path, so deeper nodes can be visited several times.
                // Setting TrackChanges again and adding only missing keys make that repetition
                // harmless. With no matching elements, the child types are not visited at all.
                FacetNodeList = InputXMLDocument.SelectNodes(SubPath);
                foreach (XmlNode FacetNode in FacetNodeList)
                {
                    ((XmlElement)FacetNode).SetAttribute("TrackChanges", "TRUE");
                    RelationshipNodeList = FacetNode.SelectNodes(DigitalAssetFacetTypeRelNodes.Current.SelectSingleNode("TYPENAME").Value);
                    foreach (XmlNode RelationshipNode in RelationshipNodeList)
                    {
                        //Add Primary Key if not exits.
                        if (RelationshipNode.SelectSingleNode(TempNav.Value) == null)
                        {
                            // Each added key gets a freshly read ID; existing keys are kept, so
                            // repeated visits to a node add nothing.
                            Welbeza.UniqueID.Read(ref UniqueID);
                            NewNode = InputXMLDocument.CreateElement(TempNav.Value);
                            NewNode.InnerText = UniqueID.ToString();
                            RelationshipNode.AppendChild(NewNode);
                        }
                    }

                    //Add track cahnges on sub relationship if exists for each relationship node
                    SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(DigitalAssetFacetTypeRelNodes.Current.Select("RELATEDFACETTYPECOLLECTION/TYPE"),
                        InputXMLDocument, SubPath + "/");
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Gives the DAMENGINE constant that ImpersonateUser sends as its caller identity.
        /// </summary>
        public static string GetCallerIdentity()
        {
            return str_CallerIdentity;
        }
        /// <summary>
        /// Reads, through RELATION/READASSOCIATEDENTITYTYPEEX, the entity types associated with
        /// DIGITALASSET for the fixed ENTITYTYPEID passed below, and loads the result into an
        /// XPathDocument. As in ReadAsset_FacetTypeHierarchy, an error is returned raw and leaves
        /// the out document null. Success returns null.
        /// </summary>
        internal string ReadAssociated_EntityTypeForAsset(out XPathDocument EntityTypeXMLDoc)
        {
            string EntityTypeXML= null;
            EntityTypeXMLDoc = null;

            //Form the operation queue
            QMQueueObj = new OperationQueue(false);
            OperObj = new Operation("RELATION", "READASSOCIATEDENTITYTYPEEX");
            OperObj.AddParameter("TYPENAME", "DIGITALASSET");
            OperObj.AddParameter("OBJECTTYPE", "ENTITY");
            OperObj.AddParameter("ENTITYTYPEID", "206546627613614");
            QMQueueObj.AddOperation(OperObj);
            OperationXML = QMQueueObj.Xml;

            OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
            ErrorXML = OMIObj.GetTypeData(OperationXML, ref EntityTypeXML);
            if (ErrorXML != null)
                return ErrorXML;

            EntityTypeXMLDoc = new XPathDocument(new StringReader(EntityTypeXML));
            return null;
        }
        
    }
}
