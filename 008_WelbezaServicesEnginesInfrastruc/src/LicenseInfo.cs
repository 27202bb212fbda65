/*
 * Reads license details for requested product numbers from a native library and turns them into
 * alerts. GetProductLicenseInfo reads the license file location from the configuration XML file.
 * It calls verify_setinit2 once per requested product and writes one ProductLicense element per
 * product into a response document. RaiseLicenseRelatedAlerts always asks for products 804 and
 * 959, then reads that response back. For each product it works out which period it is in, writes
 * an event log entry, and may send an e-mail notification. The SENT attribute on the
 * EXPIRATIONALERT node is kept in the same configuration file, so that file is both read and
 * rewritten during a run.
 */
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Linq;
using Welbeza;
using Welbeza.Common;
using Welbeza.Framework;
using Welbeza.Framework.Datastate;
using Welbeza.Service;
using Welbeza.LibraryObjects;
using Welbeza.Implementors;
using Welbeza.Security;
using Welbeza.Services.Common;
using Welbeza.TMSEngine;
using Welbeza.Framework.Search;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.InfrastructureEngine
{
    /// <summary>
    /// An engine built on ALBaseEngine, which supplies the UserID, Language and TenantName that
    /// these methods use for notifications and error reports.
    /// </summary>
    public class LicenseInfo : ALBaseEngine
    {
        /// <summary>
        /// Collects error entries while a call runs; its ErrorCollectionXML is what
        /// RaiseLicenseRelatedAlerts returns.
        /// </summary>
        private ALEngineError ALEngineErrorObj;
        /// <summary>
        /// Filled in by verify_setinit2 through a ref argument. The struct is laid out sequentially
        /// as three 32-bit integers, each a day count that GetProductLicenseInfo adds to a fixed
        /// base date.
        /// </summary>
        public struct setinitInfo_t
        {
            [MarshalAs(UnmanagedType.I4)]
            public int expdate;		/* date file expires           */
            [MarshalAs(UnmanagedType.I4)]
            public int graceperiod;	/* grace period                */
            [MarshalAs(UnmanagedType.I4)]
            public int warningperiod;	/* date warning message appears */
        };

        /// <summary>
        /// A native cdecl entry point with ANSI string marshaling. GetProductLicenseInfo treats a
        /// return of 0 as success and copies any other value into the ReturnCode element unchanged.
        /// The siteName buffer and siteNum are written by the callee.
        /// </summary>
        [DllImportAttribute("expsetin.dll", EntryPoint = "verify_setinit2", CharSet = CharSet.Ansi, CallingConvention
     = CallingConvention.Cdecl)]
        public static extern int verify_setinit2(String license,
            int productId, ref setinitInfo_t infoStruct,
            StringBuilder siteName,
            ref long siteNum);

        /// <summary>
        /// The SessionID argument is accepted but only UserID, Language and TenantName go to the
        /// base constructor.
        /// </summary>
        public LicenseInfo(ulong SessionID, ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
        }

        /// <summary>
        /// Validates the licence file for each requested product through 'expsetin.dll'.
        /// </summary>
        /// <param name="ProductInfoXML"></param>
        /// <returns></returns>
        public string GetProductLicenseInfo(string ProductInfoXML, out string LicenseInfoXML)
        {
            XPathDocument oXPathDoc = null;
            XPathNavigator oXPathNav = null;
            XPathNodeIterator oXPathNodeIteratorProductInfo = null;

            int intProductNumber = 0;
            int intRetVal = 0;
            StringBuilder stbrSitFilePath = null;
            string strFileContent = null;
            string strSidFileLocation = null;

            try
            {
                // Starts zeroed and is reused across loop iterations, so each native call
                // overwrites all three fields it fills.
                setinitInfo_t info = default(setinitInfo_t);
                // A caller-allocated buffer with capacity 100 that the native call can write the
                // site name into.
                StringBuilder stName = new StringBuilder(100);
                long siteNum = 0;
                // The native day counts are offsets from this base date, which has no time part.
                DateTime dtOrgDate = new DateTime(1960, 1, 1);
                DateTime dtExpDate = DateTime.Now;
                string strExpired = "";
                StringBuilder stbrProductLicenseXML = null;
                string strProduct = null;

                TimeSpan tsinfo = default(TimeSpan);
                int nWarningPeriod = 0;
                int nGrPeriod = 0;
                DateTime dtToday;

                // Today at midnight, so subtracting it from the midnight-based expiry date gives
                // whole days with no time-of-day remainder.
                dtToday = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                //Get the sid file location
                stbrSitFilePath = new StringBuilder();
                // The configuration file name is appended directly to the value of
                // GetConfigurationXMLPath, so that path must already end with a separator.
                stbrSitFilePath.AppendFormat("{0}Welbeza.xml", ALCommon.GetConfigurationXMLPath());
                strFileContent = System.IO.File.ReadAllText(stbrSitFilePath.ToString());
                // The location is taken from the raw file text by tag pair rather than by parsing
                // the XML. It is passed to the native call as its first argument.
                strSidFileLocation = ALCommon.GetInnerValue(ref strFileContent, "<SIDFILELOCATION>", "</SIDFILELOCATION>");

                // The request must be well-formed XML with a ProductLicenseRequest root; anything
                // else throws and is reported through the catch block.
                oXPathDoc = new XPathDocument(new StringReader(ProductInfoXML));
                oXPathNav = oXPathDoc.CreateNavigator();

                // Each ProductNumber child of the root is one product to check. A request with
                // none yields an empty ProductLicenseResponse.
                oXPathNodeIteratorProductInfo = oXPathNav.Select("ProductLicenseRequest/ProductNumber");
                stbrProductLicenseXML = new StringBuilder();

                //Begin new structure
                stbrProductLicenseXML.Append("<ProductLicenseResponse>");

                while (oXPathNodeIteratorProductInfo.MoveNext())
                {
                    // Non-numeric text or a value out of Int32 range throws here and ends the
                    // whole call through the catch block.
                    intProductNumber = Convert.ToInt32(oXPathNodeIteratorProductInfo.Current.Value);

                    // Only 804 and 959 have a ProductName mapping; any other number leaves
                    // strProduct with its existing value.
                    switch (intProductNumber)
                    {
                        case 804: strProduct = "MOMFDN";
                            break;
                        case 959: strProduct = "MOMSDM";
                            break;
	                }

                    // One native check per product, using the same license file location each
                    // time.
                    intRetVal = verify_setinit2(strSidFileLocation, intProductNumber, ref info, stName, ref siteNum);
                    if (intRetVal == 0)
                    {
                        // The expiry written out includes both extra periods. For example, with
                        // expdate 100, graceperiod 10 and warningperiod 5, the date is the base
                        // date plus 115 days.
                        dtExpDate = dtOrgDate.AddDays(info.expdate + info.graceperiod + info.warningperiod);
                        nGrPeriod = info.graceperiod;
                        nWarningPeriod = info.warningperiod;
                        // DaysTilExpiration is this span's Days value. It is negative once the
                        // full expiry date, including both periods, has passed.
                        tsinfo = dtExpDate - dtToday;
                        // Licensed is "true" while whole days remain, including day 0, and "false"
                        // once the expiry date is in the past.
                        if (tsinfo.Days < 0)
                        {
                            strExpired = "false";
                        }
                        else
                        {
                            strExpired = "true";
                        }
                    }
                    else
                    {
                        // On a failed check the product is reported unlicensed with today as its
                        // expiry and zero periods. The native return code is still written to
                        // ReturnCode.
                        strExpired = "false";
                        dtExpDate = dtToday;
                        nGrPeriod = 0;
                        nWarningPeriod = 0;
                    }

                    //Begin new structure
                    stbrProductLicenseXML.AppendFormat("<ProductLicense>\r\n" +
                                                    "                                                    <ProductNum>{0}</ProductNum>\r\n" +
                                                    "                                                    <ProductName>{1}</ProductName>\r\n" +
                                                    "                                                    <Licensed>{2}</Licensed>\r\n" +
                                                    "                                                    <DaysTilExpiration>{3}</DaysTilExpiration>\r\n" +
                                                    "                                                    <GracePeriod>{5}</GracePeriod>\r\n" +
                                                    "                                                    <WarningPeriod>{6}</WarningPeriod>\r\n" +
                                                    "                                                    <ReturnCode>{4}</ReturnCode>\r\n" +
                                                    "                                                    <EXPIRYDATE>{7}</EXPIRYDATE>\r\n" +
                                                    "                                                    <TODAYDATE>{8}</TODAYDATE>\r\n" +
                                                    "                                                </ProductLicense>", intProductNumber.ToString(), strProduct,
                        strExpired, tsinfo.Days, intRetVal.ToString(), nGrPeriod, nWarningPeriod,
                        ALCommon.DateTimeToXml(dtExpDate), ALCommon.DateTimeToXml(DateTime.Now));
                }
                //Begin new structure
                stbrProductLicenseXML.Append("</ProductLicenseResponse>");

                // The response holds one ProductLicense per requested number, in request order. In
                // the format string, ReturnCode uses placeholder 4 and DaysTilExpiration uses 3,
                // so the element order differs from the argument order. On success the method
                // returns null and the caller reads this out value.
                LicenseInfoXML = stbrProductLicenseXML.ToString();
            }
            catch (Exception e)
            {
                // On any exception the out value is null and the return value carries the error
                // XML, so callers must check the return value first.
                LicenseInfoXML = null;
                ExceptionTracing.TraceLog("Begin Exception in GetProductLicenseInfo", "InfrastructureEngine", TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(e.Message, "InfrastructureEngine", TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in GetProductLicenseInfo", "InfrastructureEngine", TenantName, DateTime.Now);
                // The exception is both traced to the log and returned as error XML built from it.
                string strError = ALEngineError.PrepareExceptionXML(e);
                return strError;
            }
            // A null return marks success; the result is only in LicenseInfoXML.
            return null;
        }


        /// <summary>
        /// Writes event log entries and sends e-mail alerts for products whose licence is about to expire or has expired.
        /// </summary>
        /// <returns></returns>
        public string RaiseLicenseRelatedAlerts()
        {
            XPathDocument oXPathDoc = null;
            XPathNavigator oXPathNav = null;
            XPathNodeIterator oXPathNodeIteratorProductInfo = null;
            XPathNavigator oXPathNavLicenseInfo = null;
            string strLicenseInfoXML = null;
            ALCommon oALCommon = new ALCommon();
            string strToAddressList = null;
            string[] arrToAddressList = null;
            string strProductInfoXML = null;
            int intDaysTilExpiration = 0;
            string strError = null;
            string strRetCode = null;

            XmlDocument xmlDoc = null;
            XmlNode xmlNodeCredentials = null;
            XmlNode adminCredentialsNode = null;
            int intRemainingDays = 0;
            int intGracePeriod = 0;
            int intWarnPeriod = 0;
            NotificationHelper oNotificationHelper = null;
            EmailChannel oEmailChannel = null;
            Welbeza.Services.Engines.NotificationEngine.NotificationEngine objNotificationEngine = null;
            string strOutput = null;
            string stampedNotificationXML = null;
            bool blnAddRecipient = false;
            // Used below to filter the comma-separated recipient list before any address reaches
            // the e-mail channel.
            EmailValidation objEmailValidation = new EmailValidation();

            // A fresh collector per call, so errors from an earlier call on this instance are not
            // returned again.
            ALEngineErrorObj = new ALEngineError();

            try
            {
                //Load the configuration xml file.
                string strXMLFile = ALCommon.GetConfigurationXMLPath() + "Welbeza.xml";
                xmlDoc = new XmlDocument();
                // Loaded as a writable XmlDocument because the SENT attribute is changed and the
                // whole file is saved back to the same path.
                xmlDoc.Load(strXMLFile);

                //Get the list of 'To' addresses.
                xmlNodeCredentials = xmlDoc.SelectSingleNode("Welbeza/SETINITDETAILS/EXPIRATIONALERT");
                // Without an EXPIRATIONALERT node nothing is checked, and the method returns null.
                if (xmlNodeCredentials != null)
                {
                    // A missing ALERTRECIPIENTS node leaves the list null, which later skips
                    // e-mail sending but not event logging.
                    adminCredentialsNode = xmlNodeCredentials.SelectSingleNode("ALERTRECIPIENTS");
                    if (adminCredentialsNode != null)
                    {
                        strToAddressList = adminCredentialsNode.InnerText;
                    }
                    strProductInfoXML = "<ProductLicenseRequest><ProductNumber>804</ProductNumber><ProductNumber>959</ProductNumber></ProductLicenseRequest>";
                    // A non-empty result here is error XML from GetProductLicenseInfo. It is
                    // returned as-is and no alerts are raised.
                    strError = GetProductLicenseInfo(strProductInfoXML, out strLicenseInfoXML);
                    if (!string.IsNullOrEmpty(strError))
                    {
                        return strError;
                    }

                    oXPathDoc = new XPathDocument(new StringReader(strLicenseInfoXML));
                    oXPathNav = oXPathDoc.CreateNavigator();

                    oXPathNodeIteratorProductInfo = oXPathNav.Select("ProductLicenseResponse/ProductLicense");

                    while (oXPathNodeIteratorProductInfo.MoveNext())
                    {
                        oXPathNavLicenseInfo = oXPathNodeIteratorProductInfo.Current;

                        // Only products whose native check returned 0 are considered; failed
                        // checks produce no alert and no SENT change.
                        if (oXPathNavLicenseInfo.SelectSingleNode("ReturnCode").Value == "0")
                        {
                            // Convert.ToInt16 throws for values outside Int16 range, and that
                            // exception is caught by the outer handler.
                            intDaysTilExpiration = Convert.ToInt16(oXPathNavLicenseInfo.SelectSingleNode("DaysTilExpiration").Value);
                            intGracePeriod = Convert.ToInt16(oXPathNavLicenseInfo.SelectSingleNode("GracePeriod").Value);
                            intWarnPeriod = Convert.ToInt16(oXPathNavLicenseInfo.SelectSingleNode("WarningPeriod").Value);

                            // DaysTilExpiration counts to the date that includes both periods, so
                            // subtracting them gives days left until the base expiry. For example,
                            // with 5 days to full expiry, grace 30 and warning 15, the result is
                            // -40.
                            intRemainingDays = intDaysTilExpiration - intGracePeriod - intWarnPeriod;

                            // A positive value means the base expiry date has not passed yet. That
                            // case only resets SENT to FALSE.
                            if (intRemainingDays <= 0)
                            {
                                // This is true while no more than graceperiod days have passed
                                // since the base expiry. With grace 30 and remaining -20, -20 + 30
                                // = 10 is at least 0, so the product is in the grace period.
                                if ((intRemainingDays + intGracePeriod) >= 0)
                                {
                                    // The grace period logs an Information entry only. No
                                    // notification is sent, and SENT is reset so that a later
                                    // expiry e-mail can go out.
                                    AddEventViewerLogs("GRACE", "This product is currently operating in the grace period.");

                                    ((System.Xml.XmlElement)xmlNodeCredentials).SetAttribute("SENT", "FALSE");
                                    xmlDoc.Save(strXMLFile);
                                }
                                else
                                {
                                    // Past the grace period, a notification helper and a
                                    // low-priority e-mail channel are prepared whether or not an
                                    // e-mail is sent.
                                    oNotificationHelper = new NotificationHelper(UserID, Language, TenantName);
                                    oEmailChannel = new EmailChannel(PriorityType.Low, false);

                                    // Past grace but with full expiry not yet reached is the
                                    // warning period. For example, with grace 30 and warning 15,
                                    // 40 days past base expiry gives -40 + 45 = 5 days, so it logs
                                    // WARN. At 50 days the value is -5, so it logs EXPIRED.
                                    if (intDaysTilExpiration >= 0)
                                    {
                                        AddEventViewerLogs("WARN", "This product is about to expire in " + intDaysTilExpiration.ToString() + " days.");
                                        // The warning and expired cases pass different codes to
                                        // Init; the rest of the notification is built the same
                                        // way.
                                        oNotificationHelper.Init("6312", UserID.ToString());
                                    }
                                    else
                                    {
                                        AddEventViewerLogs("EXPIRED", "This product has expired.");
                                        oNotificationHelper.Init("6313", UserID.ToString());
                                    }

                                    // E-mail is sent only when SENT exists and is exactly FALSE
                                    // and there are recipients. A missing SENT attribute therefore
                                    // blocks the first e-mail.
                                    if (xmlNodeCredentials.Attributes["SENT"] != null &&
                                        xmlNodeCredentials.Attributes["SENT"].Value == "FALSE" &&
                                        !string.IsNullOrEmpty(strToAddressList))
                                    {
                                        // Empty entries such as those from ",," or a trailing
                                        // comma are dropped; spaces around addresses are not
                                        // trimmed.
                                        arrToAddressList = strToAddressList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (arrToAddressList.Length > 0)
                                        {
                                            //Validate EmailID
                                            blnAddRecipient = false;
                                            // Each invalid address is logged as an Error entry and
                                            // skipped; valid ones are added as TO recipients.
                                            foreach (string strToAddress in arrToAddressList)
                                            {
                                                if (objEmailValidation.IsValidEmail(strToAddress) == true)
                                                {
                                                    blnAddRecipient = true;
                                                    oEmailChannel.AddRecipient("TO", strToAddress);
                                                }
                                                else
                                                {
                                                    AddEventViewerLogs("ERROR", "The following invalid email id was found in ALERTRECIPIENTS node in Welbeza.xml :- " + strToAddress);
                                                }
                                            }
                                            // With no valid address, no notification is built or
                                            // stamped, and strOutput keeps its earlier value.
                                            if (blnAddRecipient)
                                            {
                                                oNotificationHelper.AddChannel(oEmailChannel);
                                                // The whole ProductLicense element from the response
                                                // is used as both the message and the subject
                                                // content.
                                                oNotificationHelper.AddMessage("<MESSAGE>" + oXPathNavLicenseInfo.OuterXml + "</MESSAGE>");
                                                oNotificationHelper.AddSubject("<SUBJECT>" + oXPathNavLicenseInfo.OuterXml + "</SUBJECT>");

                                                // A failure here is recorded. StampNotification
                                                // still runs afterwards and its result replaces
                                                // strOutput.
                                                strOutput = oNotificationHelper.GetNotificationXML(ref stampedNotificationXML);
                                                if (!string.IsNullOrEmpty(strOutput))
                                                {
                                                    ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_GET_NOTIFICATIONXML_FAILED", this.GetType().ToString(), "RaiseLicenseRelatedAlerts", null, strOutput);
                                                }

                                                objNotificationEngine = new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                                                strOutput = objNotificationEngine.StampNotification(stampedNotificationXML);
                                            }
                                        }
                                    }

                                    // strOutput holds the result of the last StampNotification
                                    // call made in this method. When it is empty, SENT is written
                                    // for this product.
                                    if (!string.IsNullOrEmpty(strOutput))
                                    {
                                        ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_STAMP_NOTIFICATION_FAILED", this.GetType().ToString(), "RaiseLicenseRelatedAlerts", null, strOutput);
                                    }
                                    else
                                    {
                                        // After an expired notice SENT becomes TRUE, so it is not
                                        // sent again until an earlier branch resets it. In the
                                        // warning case it stays FALSE, so the warning can repeat
                                        // on each run.
                                        if (intDaysTilExpiration < 0)
                                        {
                                            ((System.Xml.XmlElement)xmlNodeCredentials).SetAttribute("SENT", "TRUE");
                                            xmlDoc.Save(strXMLFile);
                                        }
                                        else
                                        {
                                            ((System.Xml.XmlElement)xmlNodeCredentials).SetAttribute("SENT", "FALSE");
                                            xmlDoc.Save(strXMLFile);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ((System.Xml.XmlElement)xmlNodeCredentials).SetAttribute("SENT", "FALSE");
                                // Before the base expiry date, SENT is reset so that later alerts
                                // are allowed again.
                                xmlDoc.Save(strXMLFile);
                            }

                            // Updated after each product with a 0 return code, so the value
                            // returned holds every error collected in this call. It is null only
                            // if none of those products was reached.
                            strRetCode = ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception, including a failed file save or a number conversion error, is
                // added to the same collection and returned.
                ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_RAISELICENSERELATEDALERTS", this.GetType().ToString(), "RaiseLicenseRelatedAlerts", err, null);
                strRetCode = ALEngineErrorObj.ErrorCollectionXML;
            }
            // Null means no alert configuration was found or no product had a successful check;
            // otherwise this is the collected error XML.
            return strRetCode;
        }

        /// <summary>
        /// Writes to a fixed Windows event log and source. GRACE maps to Information, WARN to
        /// Warning, and EXPIRED and ERROR to Error; any other period writes nothing.
        /// </summary>
        private void AddEventViewerLogs(string str_CurrentPeriod, string str_Message)
        {
            EventLog eventLog1 = null;
            
            // The log and source names are fixed here, so every entry from this class goes to the
            // same place.
            eventLog1 = new System.Diagnostics.EventLog("GARRETRA MOM");
            eventLog1.Source = "GARRETRA MOM License Information";

            StringBuilder strbEventLog = new StringBuilder();
            // The case labels match exactly and are case-sensitive.
            switch (str_CurrentPeriod)
            {
                case "GRACE":
                    eventLog1.WriteEntry(str_Message, EventLogEntryType.Information);
                    break;
                case "WARN":
                    eventLog1.WriteEntry(str_Message, EventLogEntryType.Warning);
                    break;
                case "EXPIRED":
                case "ERROR":
                    eventLog1.WriteEntry(str_Message, EventLogEntryType.Error);
                    break;
            }
        }
    }
}
