/*
 * Creates, updates and aborts sandbox entity records by wrapping sandbox XML in an OperationQueue
 * operation and running it through OMInterface.Execute. Each public method returns null on success
 * and error-collection XML on failure. CreateSandbox assembles a new SANDBOX document with
 * timestamps from CreateDate, a Draft status, the creator, relationship children and an unlocked
 * flag. After a successful create, it writes the stored XML back to the caller through its ref
 * parameter. UpdateSandbox refreshes LASTUPDATEDON and, unless the request is itself a LOCK
 * operation, first runs CheckForSandBoxLock, which searches for a matching locked sandbox.
 * AbortSandbox refreshes LASTUPDATEDON and sets the status to Aborted.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Framework.Search;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.InfrastructureEngine
{
    /// <summary>
    /// Shares ALBaseEngine's session fields: UserID, Language, TenantName and SessionID are used in
    /// searches, logs and OMInterface calls.
    /// </summary>
    public class SandboxEngine : ALBaseEngine
    {

        /// <summary>
        /// Error entries build up on this instance across calls, because only the constructors
        /// create it.
        /// </summary>
        private ALEngineError ALEngineErrorObj;

        #region Methods

        /// <summary>
        /// The parameterless constructor leaves the session fields at zero or null, so calls made
        /// through it run with UserID 0 and no tenant.
        /// </summary>
        public SandboxEngine()
            : base()
        {
            UserID = 0;
            Language = null;
            TenantName = null;
            SessionID = 0;
            ALEngineErrorObj = new ALEngineError();
        }

        /// <summary>
        /// Passes all four session values to the base and creates an empty error collector.
        /// </summary>
        public SandboxEngine(ulong SessionID, ulong UserID, string Language, string TenantName)
            : base(SessionID, UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
        }

        /// <summary>
        /// SandboxXML is both input and output. On entry it is the sandbox body, and after a
        /// successful create it holds the stored SANDBOX XML read back from the executed queue.
        /// AdditionalInformationXML may be null or empty.
        /// </summary>
        public string CreateSandbox(string SandboxType, ref string SandboxXML, string AdditionalInformationXML, string RelationshipXML)
        {
            OperationQueue oOperQueue = null;
            Operation oOper = null;
            Welbeza.Framework.OMInterface omObj = null;
            string strSandboxXML = null;
            string strRetXML = null;
            string strOutput = null;
            XPathDocument xpathSandboxXML = null;
            XPathDocument xpathRelationshipXML = null;
            XPathNavigator xpathRelationshipNav = null;
            XPathNavigator xpathRelationshipChildNav = null;
            StringBuilder strbSandBoxInputXml = null;
            string strDate = null;

            try
            {
                ALCommon.WriteLog(TenantName, "StrategicPlanner", "Sandbox.cs", SessionID.ToString(), "Engine CreateSandbox Starts");

                // Parsing the body first means that malformed SandboxXML throws before anything is
                // built, and the error is reported as a create exception.
                xpathSandboxXML = new XPathDocument(new StringReader(SandboxXML));
                XPathNavigator xpathSandboxNav = xpathSandboxXML.CreateNavigator();
                // RelationshipXML must also be well-formed; a null value throws here.
                xpathRelationshipXML = new XPathDocument(new StringReader(RelationshipXML));
                xpathRelationshipNav = xpathRelationshipXML.CreateNavigator();
                // Only a RELATIONSHIPXML root is used. With a different root this is null and no
                // relationship children are added.
                xpathRelationshipChildNav = xpathRelationshipNav.SelectSingleNode("RELATIONSHIPXML");
                strbSandBoxInputXml = new StringBuilder(50);
                // One timestamp is used for both CREATIONTIME and LASTUPDATEDON, so a new sandbox
                // starts with the two equal.
                strDate = CreateDate();
                // Throws for a malformed fragment before it is inserted, and that exception is
                // reported as INFRASTRUCTUREENGINE_SANDBOX_CREATE_EXCEPTION.
                EnsureWellFormedFragment(AdditionalInformationXML);

                strbSandBoxInputXml.Append("<SANDBOX>");
                // Only SandboxType is escaped. SandboxXML and the additional information go in as
                // raw markup, which is why both are checked for well-formedness above.
                strbSandBoxInputXml.AppendFormat("<CREATIONTIME>{0}</CREATIONTIME>\r\n" +
                                             "                                             <LASTUPDATEDON>{1}</LASTUPDATEDON>\r\n" +
                                             "                                             <STATUS>Draft</STATUS>\r\n" +
                                             "                                             <SANDBOXTYPE>{2}</SANDBOXTYPE>\r\n" +
                                             "                                             <SANDBOX_XML>{3}</SANDBOX_XML>\r\n" +
                                             "                                             <ADDITIONALINFORMATION>{4}</ADDITIONALINFORMATION>", strDate, strDate, System.Security.SecurityElement.Escape(SandboxType), SandboxXML, AdditionalInformationXML);
                // The creator is stored as a relation to the current UserID.
                strbSandBoxInputXml.Append("<SANDBOX_CREATOR TYPE='RELATION'>" + UserID + "</SANDBOX_CREATOR>");
                if (xpathRelationshipChildNav != null)
                {
                    // The inner XML of the relationship root is inserted as-is, so each of its
                    // child elements becomes a direct child of SANDBOX.
                    strbSandBoxInputXml.Append(xpathRelationshipChildNav.InnerXml);
                }
                // New sandboxes always start unlocked; CheckForSandBoxLock later looks for the
                // value 1 in this field.
                strbSandBoxInputXml.Append("<ISSANDBOXLOCKED>0</ISSANDBOXLOCKED>");

                strbSandBoxInputXml.Append("</SANDBOX>");
                // The caller's ref value is overwritten with the full SANDBOX document before
                // execution, so even a failed create leaves it in this built form.
                SandboxXML = strbSandBoxInputXml.ToString();

                // A single CREATEDATA operation on the ENTITY target carries the SANDBOX document
                // as its INPUTXML parameter.
                oOperQueue = new OperationQueue(true);
                oOper = new Operation("ENTITY", "CREATEDATA");
                oOper.AddParameter("INPUTXML", SandboxXML);
                oOperQueue.AddOperation(oOper);

                strSandboxXML = oOperQueue.Xml;

                omObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // A non-null return is an error, and strSandboxXML is read again as the queue
                // document afterwards.
                strOutput = omObj.Execute(ref strSandboxXML);

                // The failure text is wrapped by PrepareErrorXML and added to the collection, and
                // the whole collection is returned.
                if (strOutput != null)
                {
                    strRetXML = ALEngineError.PrepareErrorXML(strOutput);
                    ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_SANDBOX_CREATE_FAILED", this.GetType().ToString(), "CreateSandbox", null, strRetXML);
                    strRetXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strRetXML;
                }

                // After a successful execute, the queue XML is parsed to take back the INPUTXML
                // parameter's content.
                XPathDocument outputDoc = new XPathDocument(new StringReader(strSandboxXML));
                XPathNavigator outputDocNavigator = outputDoc.CreateNavigator();

                // If the queue has no PARAM element, SandboxXML keeps the built document from
                // above.
                if (outputDocNavigator.SelectSingleNode("INPUTXML/OPERATION/PARAM") != null)
                {
                    SandboxXML = outputDocNavigator.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']").InnerXml;
                }

                ALCommon.WriteLog(TenantName, "StrategicPlanner", "Sandbox.cs", SessionID.ToString(), "Engine CreateSandbox Ends");
            }
            catch (Exception err)
            {
                // Exceptions from parsing, fragment checking or execution all end here and return
                // the error collection XML.
                ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_SANDBOX_CREATE_EXCEPTION", this.GetType().ToString(), "CreateSandbox", err, strRetXML);
                strRetXML = ALEngineErrorObj.ErrorCollectionXML;
                return strRetXML;
            }
            // Null signals success; the result is in the ref SandboxXML.
            return null;
        }

        /// <summary>
        /// Expects SandboxXML to have a SANDBOX root. It stamps LASTUPDATEDON, sets STATUS to
        /// Aborted, and saves the result with UPDATEDATA. No lock check is made, unlike
        /// UpdateSandbox.
        /// </summary>
        public string AbortSandbox(string SandboxXML)
        {
            OperationQueue oOperQueue = null;
            Operation oOper = null;
            Welbeza.Framework.OMInterface omObj = null;
            string strOutput = null;
            string strRetXml = null;
            XmlDocument xmlDocSandbox = null;
            XmlElement elementLastUpdatedOn = null;
            XmlElement xmlEltStatus = null;
            string strStatus = null;
            string strError = null;

            try
            {
                ALCommon.WriteLog(TenantName, "StrategicPlanner", "Sandbox.cs", SessionID.ToString(), "Engine AbortSandbox Starts");

                xmlDocSandbox = new XmlDocument();
                // Malformed or null input throws here and is returned as an abort exception.
                xmlDocSandbox.Load(new StringReader(SandboxXML));

                // The path is relative to the document, so the element is found only under a
                // SANDBOX root.
                elementLastUpdatedOn = (XmlElement)xmlDocSandbox.SelectSingleNode("SANDBOX/LASTUPDATEDON");
                if (elementLastUpdatedOn == null)
                {
                    // A missing timestamp is created and appended as the last child of the root.
                    // CreateDate's markup is set as InnerXml, so it becomes DAY through SECOND
                    // child elements.
                    elementLastUpdatedOn = xmlDocSandbox.CreateElement("LASTUPDATEDON");
                    elementLastUpdatedOn.InnerXml = CreateDate();
                    xmlDocSandbox.DocumentElement.AppendChild(elementLastUpdatedOn);
                }
                else
                {
                    // Replacing InnerXml drops any earlier DAY through SECOND children and writes
                    // the current ones.
                    elementLastUpdatedOn.InnerXml = CreateDate(); 
                }

                // A missing STATUS element is created already holding Aborted.
                xmlEltStatus = (XmlElement)xmlDocSandbox.SelectSingleNode("SANDBOX/STATUS");
                if (xmlEltStatus == null)
                {
                    xmlEltStatus = xmlDocSandbox.CreateElement("STATUS");
                    xmlEltStatus.InnerXml = "Aborted";
                    xmlDocSandbox.DocumentElement.AppendChild(xmlEltStatus);
                }
                else
                {
                    strStatus = xmlEltStatus.InnerXml;
                    if (strStatus != null)
                    {
                        // The compare is case-insensitive, so "aborted" or "ABORTED" is left as
                        // written and any other status becomes Aborted.
                        if (!strStatus.ToUpper().Equals("ABORTED"))
                        {
                            xmlEltStatus.InnerXml = "Aborted";
                        }
                    }
                }

                // The edited document is serialized again so the update sends the new timestamp
                // and status.
                SandboxXML = xmlDocSandbox.InnerXml;

                oOperQueue = new OperationQueue(true);
                // The whole sandbox document is sent as an ENTITY UPDATEDATA operation, in the
                // same shape as CreateSandbox's create.
                oOper = new Operation("ENTITY", "UPDATEDATA");
                oOper.AddParameter("INPUTXML", SandboxXML);
                oOperQueue.AddOperation(oOper);

                strOutput = oOperQueue.Xml;

                omObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // A non-null return is an error; on success the method returns null.
                strRetXml = omObj.Execute(ref strOutput);

                if (strRetXml != null)
                {
                    strError = ALEngineError.PrepareErrorXML(strRetXml);
                    ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_SANDBOX_ABORT_FAILED", this.GetType().ToString(), "AbortSandbox", null, strError);
                    strError = ALEngineErrorObj.ErrorCollectionXML;
                    return strError;
                }

                ALCommon.WriteLog(TenantName, "StrategicPlanner", "Sandbox.cs", SessionID.ToString(), "Engine AbortSandbox Ends");
            }
            catch (Exception e)
            {
                // strError is still null unless an execute failure was already being handled, so
                // normally only the exception details are recorded.
                ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_SANDBOX_ABORT_EXCEPTION", this.GetType().ToString(), "AbortSandbox", e, strError);
                strError = ALEngineErrorObj.ErrorCollectionXML;
                return strError;
            }
            // Null indicates the abort was saved.
            return null;
        }

        /// <summary>
        /// Refreshes LASTUPDATEDON and saves the whole SANDBOX document. Unless the request carries
        /// a LOCK operation, it first requires CheckForSandBoxLock to find the sandbox locked.
        /// </summary>
        public string UpdateSandbox(string SandboxXML)
        {
            OperationQueue oOperQueue = null;
            Operation oOper = null;
            Welbeza.Framework.OMInterface omObj = null;
            string strOutput = null;
            string strError = null;
            XmlDocument xmlDocSandbox = null;
            XmlElement elementLastUpdatedOn = null;
            string strErrorInXml = null;
            string strSandboxID = null;
            XmlElement elementSandboxLogInfo = null;

            try
            {
                ALCommon.WriteLog(TenantName, "StrategicPlanner", "Sandbox.cs", SessionID.ToString(), "Engine UpdateSandbox Starts");

                xmlDocSandbox = new XmlDocument();
                xmlDocSandbox.Load(new StringReader(SandboxXML));

                // This path is relative to the root element, and only the first OPERATION found is
                // checked.
                elementSandboxLogInfo = (XmlElement)xmlDocSandbox.DocumentElement.SelectSingleNode("SANDBOX_SANDBOXLOGINFO/SANDBOXLOGINFO/OPERATION");
                // Timestamp handling is the same as in AbortSandbox: a missing element is created
                // and appended, and an existing one is replaced.
                elementLastUpdatedOn = (XmlElement)xmlDocSandbox.SelectSingleNode("SANDBOX/LASTUPDATEDON");
                if (elementLastUpdatedOn == null)
                {
                    elementLastUpdatedOn = xmlDocSandbox.CreateElement("LASTUPDATEDON");
                    elementLastUpdatedOn.InnerXml = CreateDate();
                    xmlDocSandbox.DocumentElement.AppendChild(elementLastUpdatedOn);
                }
                else
                {
                    elementLastUpdatedOn.InnerXml = CreateDate();
                }

                // Serialized after the timestamp change, so both the SANDBOXID lookup and the
                // update work on the refreshed text.
                SandboxXML = xmlDocSandbox.InnerXml;

                //'IF OPERATION IS MISSING OR ITS VALUE IS NOT LOCK, CHECK FOR THE SANDBOX LOCK
                if ((elementSandboxLogInfo == null) || !(elementSandboxLogInfo.InnerText.ToUpper().Equals("LOCK")))
                {
                    //'GET THE SANDBOXID FROM XMLDOCUMENT
                    strSandboxID = ALCommon.GetInnerValue(ref SandboxXML, "<SANDBOXID>", "</SANDBOXID>");
                    // SANDBOXID is taken from the serialized text by tag pair, so the first
                    // SANDBOXID element anywhere in the document is used. A non-empty result is
                    // error XML and stops the update.
                    strErrorInXml = CheckForSandBoxLock(strSandboxID);

                    // For any operation other than LOCK, an update goes ahead only when the search
                    // finds a matching locked sandbox. A LOCK operation skips this check.
                    if (!string.IsNullOrEmpty(strErrorInXml))
                    {
                        return strErrorInXml;
                    }
                }

                // The update is sent as a single ENTITY UPDATEDATA operation carrying the full
                // document.
                oOperQueue = new OperationQueue(true);
                oOper = new Operation("ENTITY", "UPDATEDATA");
                oOper.AddParameter("INPUTXML", SandboxXML);
                oOperQueue.AddOperation(oOper);

                strOutput = oOperQueue.Xml;

                omObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // A non-null return is the OMInterface error, which is wrapped and returned as the
                // collection XML.
                strErrorInXml = omObj.Execute(ref strOutput);

                if (strErrorInXml != null)
                {
                    strError = ALEngineError.PrepareErrorXML(strErrorInXml);
                    ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_SANDBOX_UPDATE_FAILED", this.GetType().ToString(), "UpdateSandbox", null, strError);
                    strError = ALEngineErrorObj.ErrorCollectionXML;
                    return strError;
                }

                ALCommon.WriteLog(TenantName, "StrategicPlanner", "Sandbox.cs", SessionID.ToString(), "Engine UpdateSandbox Ends");
            }
            catch (Exception e)
            {
                // Parse errors, a missing SANDBOXID or search exceptions all end up here.
                ALEngineErrorObj.AppendError("INFRASTRUCTUREENGINE_SANDBOX_UPDATE_EXCEPTION", this.GetType().ToString(), "UpdateSandbox", e, strError);
                strError = ALEngineErrorObj.ErrorCollectionXML;
                return strError;
            }
            return null;
        }

        /// <summary>
        /// Throws XmlException if the text is not well-formed XML. Null or empty input is accepted
        /// without checking.
        /// </summary>
        private static void EnsureWellFormedFragment(string xmlFragment)
        {
            if (string.IsNullOrEmpty(xmlFragment))
            {
                return;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            // Fragment conformance allows several top-level elements and text, such as "<A/><B/>",
            // which a full document check would reject.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            // Any DOCTYPE in the fragment makes the reader throw instead of processing it.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlFragment), settings))
            {
                // The loop only reads through to the end, so that any well-formedness error is
                // raised as an exception.
                while (reader.Read())
                {
                }
            }
        }

        /// <summary>
        /// Builds six sibling elements from the local clock, not a single date string. Values are
        /// unpadded, so 3:05 am gives HOUR 3 and MINUTE 5. The result is markup meant to be set as
        /// InnerXml or placed inside a parent element.
        /// </summary>
        private string CreateDate()
        {
            StringBuilder strbDate = null;

            strbDate = new StringBuilder(40);
            // DateTime.Now is read separately for each part.
            strbDate.AppendFormat("<DAY>{0}</DAY>\r\n" +
                                    "                                       <MONTH>{1}</MONTH>\r\n" +
                                    "                                       <YEAR>{2}</YEAR>\r\n" +
                                    "                                       <HOUR>{3}</HOUR>\r\n" +
                                    "                                       <MINUTE>{4}</MINUTE>\r\n" +
                                    "                                       <SECOND>{5}</SECOND>",
                                   DateTime.Now.Day,
                                   DateTime.Now.Month,
                                   DateTime.Now.Year,
                                   DateTime.Now.Hour,
                                   DateTime.Now.Minute,
                                   DateTime.Now.Second);
            
            return strbDate.ToString();
        }

        /// <summary>
        /// Returns null or empty when a matching sandbox is found. Otherwise it returns the search
        /// error, or error-collection XML when the search succeeds but matches nothing.
        /// </summary>
        private string CheckForSandBoxLock(string SandboxID)
        {
            StringBuilder strBuilder = null;
            WelbezaSearch asSearch = null;
            string strOut = null;
            string strSandboxSearchXML = null;
            XPathDocument xpathDocSandbox = null;
            XPathNavigator xpathNavSandbox = null;

            strBuilder = new StringBuilder(500);
            // The session values are inserted without escaping; only SandboxID is escaped in the
            // filters below.
            strBuilder.AppendFormat("<SEARCH>\r\n" +
                                    "                                                <TARGETOBJECT>SANDBOX</TARGETOBJECT>\r\n" +
                                    "                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                    "                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
                                    "                                                <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>\r\n" +
                                    "                                                <TARGETENTITY>", UserID, TenantName, Language);

            // The filter depends on IsUserAdmin. When it returns false, the sandbox must be
            // related through SANDBOX_LOCKEDBY to this UserID. When it returns true, the sandbox
            // only needs ISSANDBOXLOCKED equal to 1, whoever holds the lock.
            if (!InfrastructureEngine.IsUserAdmin(UserID.ToString()))
            {
                // Both filters are listed together in the filter list, and the SANDBOXID match is
                // case-insensitive.
                strBuilder.AppendFormat("<FILTERLIST>\r\n" +
                                        "                                                        <FILTER>\r\n" +
                                            "                                                            <EXPRESSION>SANDBOXID</EXPRESSION>\r\n" +
                                            "                                                            <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                            "                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n" +
                                            "                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                        "                                                        </FILTER>\r\n" +
                                         "                                                         <FILTER>\r\n" +
                                            "                                                            <EXPRESSION>USERID</EXPRESSION>\r\n" +
                                            "                                                            <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                            "                                                            <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>\r\n" +
                                            "                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                            "                                                            <RELATIONSHIPNAME>SANDBOX_LOCKEDBY</RELATIONSHIPNAME>\r\n" +
                                        "                                                        </FILTER>\r\n" +
                                    "                                                    </FILTERLIST>", System.Security.SecurityElement.Escape(SandboxID), UserID);
            }
            else
            {
                // The lock flag must equal 1, matching the 0 that CreateSandbox writes for a new,
                // unlocked sandbox.
                strBuilder.AppendFormat("<FILTERLIST>\r\n" +
                                        "                                                <FILTER>\r\n" +
                                            "                                                    <EXPRESSION>SANDBOXID</EXPRESSION>\r\n" +
                                            "                                                    <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                            "                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n" +
                                            "                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                        "                                                </FILTER>\r\n" +
                                         "                                                 <FILTER>\r\n" +
                                            "                                                    <EXPRESSION>ISSANDBOXLOCKED</EXPRESSION>\r\n" +
                                            "                                                    <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                            "                                                    <EXPRESSIONVALUE>1</EXPRESSIONVALUE>\r\n" +
                                            "                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                   \r\n" +
                                        "                                                </FILTER>\r\n" +
                                    "                                            </FILTERLIST>", System.Security.SecurityElement.Escape(SandboxID));
            }

            // Only SANDBOXID is selected, since the check only needs to know whether any row
            // matches.
            strBuilder.Append("     <SELECTLIST>\r\n");
            strBuilder.Append("                                                    <EXPRESSION>\r\n");
            strBuilder.Append("                                                        <FIELDNAME>SANDBOXID</FIELDNAME>\r\n");
            strBuilder.Append("                                                        <ALIAS>SANDBOXID</ALIAS>\r\n");
            strBuilder.Append("                                                    </EXPRESSION>    \r\n");
            strBuilder.Append("                                                </SELECTLIST>      \r\n");
            strBuilder.Append("                                            </TARGETENTITY>                                              \r\n");
            strBuilder.Append("                                        </SEARCH>");

            asSearch = new WelbezaSearch(UserID, Language, TenantName);
            // An empty return means success, and the results are placed in strSandboxSearchXML.
            strOut = asSearch.GetHierarchialData(strBuilder.ToString(), ref strSandboxSearchXML);

            // A failed search returns its error text directly without adding it to the collection.
            if (string.IsNullOrEmpty(strOut))
            {
                xpathDocSandbox = new XPathDocument(new StringReader(strSandboxSearchXML));
                xpathNavSandbox = xpathDocSandbox.CreateNavigator();
                // The results are expected under a SANDBOXCOLLECTION root; at least one SANDBOX
                // child means the lock condition is met.
                xpathNavSandbox = xpathNavSandbox.SelectSingleNode("SANDBOXCOLLECTION/SANDBOX");

                // With no match, an entry is added to the shared collector and the whole
                // collection is returned. That makes UpdateSandbox stop before saving.
                if (xpathNavSandbox == null)
                {
                    ALEngineErrorObj.AppendError("ASSOCIATION_DELETION_FAILED", this.GetType().ToString(), "EditBottomUpForPlan", null, strOut);
                    strOut = ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            // Null or empty here lets UpdateSandbox go ahead with the save.
            return strOut;
        }

        #endregion Methods
    }
}
