/*
 * Deletes files and database rows that earlier diagnostic reports flagged, tenant by tenant, and
 * writes XML reports of what was removed. Main reads the tenant list from Welbeza.xml and calls
 * GenerateReport for each tenant. GenerateReport runs InitializeSetup to load the settings and
 * tenant configuration, then CleanUpServerFiles to work through each listed input report. App
 * server files are removed directly with DeleteFile and DeleteDBEntry, while media server files
 * are sent in batches through DeleteFileOnMediaServer to a web service. The static counters and
 * size dictionaries sum over all of a tenant's reports, so the summary sections can only be
 * written once the last report is done.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using Welbeza.WebServices.ALMediaOperationWS;

namespace MOMDiagnosticUtilityRptProcessor
{
    /// <summary>
    /// Runs once per tenant listed in Welbeza.xml. All working state is static and belongs to the
    /// tenant being processed. CleanupLocalData resets it between tenants.
    /// </summary>
    class MOMDiagnosticUtilityRptProcessor
    {
        #region Private Objects
        /// <summary>
        /// Plain connection string, decrypted from the tenant XML by InitializeSetup; DeleteDBEntry
        /// opens a new connection with it for every row it removes.
        /// </summary>
        private static string str_ConnectionString = string.Empty;
        /// <summary>
        /// Full path of the current tenant's log file, set in Main before any tenant work and
        /// passed to every WriteLog call. CleanupLocalData leaves it unchanged, so the closing log
        /// line for a tenant still lands in that tenant's log.
        /// </summary>
        private static string str_LogFileName = string.Empty;
        /// <summary>
        /// Base path for output reports, without extension; CleanUpServerFiles appends an
        /// underscore, the input index and .xml, so the first output is the base followed by
        /// _0.xml.
        /// </summary>
        private static string str_ReportFileName = string.Empty;
        /// <summary>
        /// Buffer holding the XML of the output report currently being built; it is emptied at the
        /// start of each input report and written to disk at the end of it.
        /// </summary>
        private static StringBuilder str_ReportContentApp = new StringBuilder();
        private static string str_InstallPath = string.Empty;
        /// <summary>
        /// Path of MOMDiagnosticUtilitySettings.xml under the Binaries folder, read by
        /// InitializeSetup and rewritten by CleanUpServerFiles once all of a tenant's reports are
        /// processed.
        /// </summary>
        private static string str_MOMDiagnosticUtilitySettingsXMLPath = string.Empty;
        /// <summary>
        /// Name of the tenant being processed, used to select its TENANT entry in the settings XML
        /// and to resolve its folder and XML paths.
        /// </summary>
        private static string str_Tenant = string.Empty;
        private static string str_TenantFolder = string.Empty;
        private static string str_TenantXMLPath = string.Empty;
        private static string str_MountPointPath = string.Empty;
        /// <summary>
        /// Web service address for media server deletions, read from the settings XML on every
        /// InitializeSetup call and assigned to the proxy in DeleteFileOnMediaServer.
        /// </summary>
        private static string str_MediaServerURL = string.Empty;
        private static double d_MarkAsDeletedFile_App = 0;
        private static double d_MarkAsDeletedFile_Missing_App = 0;
        private static double d_OrphanFiles_App = 0;
        private static double d_MarkAsDeletedFile_Media = 0;
        private static double d_MarkAsDeletedFile_Missing_Media = 0;
        private static double d_OrphanFiles_Media = 0;
        /// <summary>
        /// Per-drive sums of bytes recovered, keyed by the upper-cased drive letter built in
        /// AddFileSizeToDirectory; the App and Media pair hold marked-as-deleted files, the Orphan
        /// pair hold orphan files.
        /// </summary>
        private static Dictionary<string, double?> dict_FileSize_App = new Dictionary<string, double?>();
        private static Dictionary<string, double?> dict_FileSize_Orphan_App = new Dictionary<string, double?>();
        private static Dictionary<string, double?> dict_FileSize_Media = new Dictionary<string, double?>();
        private static Dictionary<string, double?> dict_FileSize_Orphan_Media = new Dictionary<string, double?>();
        /// <summary>
        /// Byte totals over all drives for the same four groups, printed as TOTAL in the
        /// SPACE_RECOVERED summary.
        /// </summary>
        private static double d_MarkAsDeletedFileSize_App = 0;
        private static double d_OrphanFileSize_App = 0;
        private static double d_MarkAsDeletedFileSize_Media = 0;
        private static double d_OrphanFileSize_Media = 0;
        /// <summary>
        /// Input report paths taken from the tenant's CLEANUP_REPORT entry; InitializeSetup adds
        /// only paths that exist on disk, and their order decides the index of each output file.
        /// </summary>
        private static List<string> LogFileNameListToProcess = new List<string>();
        /// <summary>
        /// The counters below are tallied over every input report of the tenant: the plain ones
        /// count FILE entries found in the reports, the _Success and _Failure ones count outcomes
        /// of the deletions, and all are printed in the summary of the last report.
        /// </summary>
        private static double d_FilesMarkedForDeletion_App = 0;
        private static double d_FilesMarkedForDeletion_App_Success = 0;
        private static double d_FilesMarkedForDeletion_App_Failure = 0;
        private static double d_FilesMarkedForDeletion_Missing_App = 0;
        private static double d_FilesMarkedForDeletion_Missing_App_Success = 0;
        private static double d_FilesMarkedForDeletion_Missing_App_Failure = 0;
        private static double d_FilesMarkedAsOrphan_App = 0;
        private static double d_FilesMarkedAsOrphan_App_Success = 0;
        private static double d_FilesMarkedAsOrphan_App_Failure = 0;
        private static double d_FilesMarkedForDeletion_Media = 0;
        private static double d_FilesMarkedForDeletion_Media_Success = 0;
        private static double d_FilesMarkedForDeletion_Media_Failure = 0;
        private static double d_FilesMarkedForDeletion_Missing_Media = 0;
        private static double d_FilesMarkedForDeletion_Missing_Media_Success = 0;
        private static double d_FilesMarkedForDeletion_Missing_Media_Failure = 0;
        private static double d_FilesMarkedAsOrphan_Media = 0;
        private static double d_FilesMarkedAsOrphan_Media_Success = 0;
        private static double d_FilesMarkedAsOrphan_Media_Failure = 0;
        #endregion

        /// <summary>
        /// Entry point: ensures the log folder exists, loads Welbeza.xml from the installation
        /// directory and runs one full cleanup per Tenant element, in document order. Any exception
        /// escaping a tenant is logged to the current log and ends the process, so the remaining
        /// tenants are skipped.
        /// </summary>
        static void Main(string[] args)
        {
            string strXMLPath = string.Empty;
            XmlDocument xmlDoc = null;
            XmlNodeList xmlnodeListTenant = null;
            string strTenantName = null;
            
            try
            {
                #region Generate Report

                #region Generate Report for each tenant
                //Get Installation path
                str_InstallPath = Welbeza.ALCommon.GetInstallationDir();
                strXMLPath = str_InstallPath;

                // The log folder must exist before the first WriteLog call and before
                // CleanUpServerFiles creates report files in it.
                if (!Directory.Exists(str_InstallPath + @"\Logs\MOMDiagnosticUtility"))
                {
                    Directory.CreateDirectory(str_InstallPath + @"\Logs\MOMDiagnosticUtility");
                }

                // A missing or malformed Welbeza.xml throws from Load and ends the run before any
                // tenant is processed.
                strXMLPath = Path.Combine(strXMLPath, @"Configuration\XML\Welbeza.xml");
                xmlDoc = new XmlDocument();
                //Load Welbeza.XML-Similar to config file, lists all products instlled on the server and the tenant info.
                xmlDoc.Load(strXMLPath);
                //Get list of tenants
                xmlnodeListTenant = xmlDoc.SelectNodes(@"Welbeza/TenantList/Tenant");
                // Each tenant gets fresh log and report names built from a timestamp with
                // one-second resolution.
                foreach (XmlNode xmlNodeTenant in xmlnodeListTenant)
                {
                    #region Init vars at tenant level
                    strTenantName = null;
                    // A Tenant element without a Name attribute makes the indexer return null and
                    // the Value access throw, which the outer catch turns into a process exit.
                    strTenantName = xmlNodeTenant.Attributes["Name"].Value;
                    str_Tenant = strTenantName;
                    // Both names share the MDURP_ prefix, the tenant name and a
                    // dd_MM_yyyy_HH_mm_ss timestamp; the log ends in _LOG.txt.
                    str_LogFileName = Path.Combine(str_InstallPath + @"\Logs\MOMDiagnosticUtility", "MDURP_" + str_Tenant + "_" + DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + "_LOG.txt");
                    //naming the report file as LogFileName_Report_n.xml
                    str_ReportFileName = Path.Combine(str_InstallPath + @"\Logs\MOMDiagnosticUtility", "MDURP_" + str_Tenant + "_" + DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + "_Report");
                    #endregion
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Started processing tenant : " + strTenantName, str_LogFileName);

                    //Perform reportgeneration at tenant level
                    GenerateReport();

                    // Must run after GenerateReport and before the next tenant: counters,
                    // dictionaries, the report buffer and the input list are all static and would
                    // otherwise carry into the next tenant's totals and report list.
                    CleanupLocalData();

                    // str_Tenant has just been cleared, which is why the local strTenantName is
                    // used here; str_LogFileName survives the cleanup, so this line still reaches
                    // the tenant's log.
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Finished processing tenant : " + strTenantName, str_LogFileName);
                }
                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // str_LogFileName holds the last tenant's log path here, or is empty if the
                // failure came before the first tenant started, for example when Welbeza.xml could
                // not be loaded.
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in GenerateReport() :" + ex.StackTrace.ToString() + "  " + ex.Message.ToString() + "  " + ex.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                // The process ends with exit code 0 on this path as well.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Generate MOM Setup Diagnostic Report
        /// </summary>
        public static void GenerateReport()
        {
            // Cleanup runs only when setup found at least one existing input report plus the
            // connection string and mount point; on false InitializeSetup has already written its
            // own error and End() lines.
            if (InitializeSetup())
            {
                #region GenerateProcessReport
                // CleanUpServerFiles handles its own exceptions by exiting the process, so
                // reaching the next line means every input report was processed and the settings
                // XML was saved.
                CleanUpServerFiles();
                #endregion

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
            }
        }

        /// <summary>
        /// Initialize report setup
        /// </summary>
        /// bool Returns true if set up was successful
        /// <returns></returns>
        private static bool InitializeSetup()
        {
            // Loads settings in a fixed order: the media server URL and the tenant's report list
            // from MOMDiagnosticUtilitySettings.xml, then the connection string and mount point
            // from the tenant XML. Each missing item logs an error and returns false; a missing
            // file or a missing MEDIASERVERURL node throws instead, and since GenerateReport does
            // not catch, Main's handler ends the process.
            XmlDocument xmlDocMOMDiagnostics = null;
            XmlNode xmlNodeMediaServerURL = null;
            XmlNode xmlNode = null;
            XmlNodeList xmlnodeList = null;

            XmlDocument xmlDocTenant = null;
            XmlNode xmlNodeConnectionString = null;
            XmlNode xmlNodeMountPointPath = null;

            //Get Connection string
            str_MOMDiagnosticUtilitySettingsXMLPath = str_InstallPath + @"\Binaries\MOMDiagnosticUtilitySettings.xml";
            //Load MOMDiagnosticUtilitySettings XML
            xmlDocMOMDiagnostics = new XmlDocument();
            xmlDocMOMDiagnostics.Load(str_MOMDiagnosticUtilitySettingsXMLPath);
            //Get MediaServerURL
            xmlNodeMediaServerURL = xmlDocMOMDiagnostics.SelectSingleNode(@"CONFIGURATION/MEDIASERVERURL");
            // The URL is read before the first log line, so a settings file that cannot be read
            // produces no InitializeSetup() started entry.
            str_MediaServerURL = xmlNodeMediaServerURL.InnerText;

            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "InitializeSetup() started.", str_LogFileName);

            // Selects the TENANT whose TENANTNAME child equals the current tenant; its
            // CLEANUP_REPORT holds one REPORT child per input path, the same shape
            // CleanUpServerFiles writes back at the end of a run.
            xmlNode = xmlDocMOMDiagnostics.SelectSingleNode(@"CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='" + str_Tenant + @"']/CLEANUP_REPORT");

            if (xmlNode != null)
            {
                xmlnodeList = xmlNode.SelectNodes("REPORT");
                // An existing CLEANUP_REPORT with no REPORT children is treated the same as a
                // missing entry.
                if (xmlnodeList.Count == 0)
                {
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Diagnostic report file to process not found in MOMDiagnosticUtilitySettings.xml.", str_LogFileName);
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                    return false;
                }
                // Every listed path must exist: the first missing one aborts setup even if earlier
                // ones were already queued, and CleanupLocalData later clears that partial list.
                foreach (XmlNode xmlNode1 in xmlnodeList)
                {
                    if (System.IO.File.Exists(xmlNode1.InnerText))
                        LogFileNameListToProcess.Add(xmlNode1.InnerText);
                    else
                    {
                        MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Diagnostic report file: \"" + xmlNode1.InnerText + "\" specified in the MOMDiagnosticUtilitySettings.xml is not present on the disk.", str_LogFileName);
                        MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                        return false;
                    }
                }
            }
            else
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Diagnostic report file to process not found in MOMDiagnosticUtilitySettings.xml.", str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                return false;
            }

            //Get Tenant Folder path
            str_TenantFolder = Welbeza.ALCommon.GetTenantPath(str_Tenant);
            //Get Tenant XML path
            str_TenantXMLPath = Welbeza.ALCommon.GetTenantXMLPath(str_Tenant);

            //Load Tenant XML
            xmlDocTenant = new XmlDocument();
            // A missing or malformed tenant XML throws from Load rather than returning false.
            xmlDocTenant.Load(str_TenantXMLPath);
            //Get connection string
            xmlNodeConnectionString = xmlDocTenant.SelectSingleNode(@"CONFIGURATION/DATABASE/CONNECTIONSTRING");
            // Setup for this tenant stops here when the tenant XML has no CONNECTIONSTRING; the
            // URL and report list read above stay in the static fields until CleanupLocalData.
            if (xmlNodeConnectionString == null)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Can't retrieve Connection string from tenant XML.", str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                return false;
            }
            // The stored value is decrypted once here; DeleteDBEntry uses the plain form directly.
            str_ConnectionString = Welbeza.ALCommon.Decrypt(xmlNodeConnectionString.InnerText);

            //Get mountpoint path
            xmlNodeMountPointPath = xmlDocTenant.SelectSingleNode(@"CONFIGURATION/FILESYSTEM/MOUNTPOINT");
            // A tenant XML without MOUNTPOINT also fails setup, even though the connection string
            // was already loaded.
            if (xmlNodeMountPointPath == null)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Can't retrieve file mountpoint from tenant XML.", str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                return false;
            }
            str_MountPointPath = xmlNodeMountPointPath.InnerText;

            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "InitializeSetup() finished.", str_LogFileName);

            return true;
        }

        /// <summary>
        /// Clean up files on server/media server
        /// </summary>
        private static void CleanUpServerFiles()
        {
            #region Local Variables

            //Xpath objects for fast parsing of Report xml
            XPathDocument xpd = null;
            // One iterator per group in the input report: marked-as-deleted files still present on
            // disk (MISSING="0"), marked-as-deleted files already missing (MISSING="1"), and
            // orphan files, each for the app server and for the media server.
            XPathNodeIterator xpn_MarkAsDeletedFiles_App = null;
            XPathNodeIterator xpn_MarkAsDeletedMissingFiles_App = null;
            XPathNodeIterator xpn_OrphanFiles_App = null;
            XPathNodeIterator xpn_MarkAsDeletedFiles_Media = null;
            XPathNodeIterator xpn_MarkAsDeletedMissingFiles_Media = null;
            XPathNodeIterator xpn_OrphanFiles_Media = null;
            XPathNavigator xpnav = null;
            // Collects one REPORT entry per output file; after the loop its content replaces the
            // children of the tenant's CLEANUP_REPORT in the settings XML.
            StringBuilder strbReport = new StringBuilder(20);
            string strFileId = null;
            string strFilePath = null;
            string strFileSize = null;
            string strObjectId = null;
            string strSchemaId = null;
            string strSchemaName = null;
            string strDBStatus = null;
            string strFileSystemStatus = null;
            double dFileSize = 0;
            // Request XML for a media server batch, rebuilt for each batch.
            StringBuilder sb = null;

            // Result fragment returned by DeleteFileOnMediaServer, appended unchanged into the
            // report.
            string strFilesStatus = string.Empty;
            #endregion

            try
            {
                #region Start Cleanup

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "CleanUpServerFiles() started.", str_LogFileName);

                strbReport = new StringBuilder(20);
                // Each input report produces its own output file with the same index; counters and
                // size dictionaries keep growing across iterations, so only the final iteration
                // writes the summary sections.
                for (int i = 0; i < LogFileNameListToProcess.Count; i++)
                {
                    // Clearing the shared buffer per input report keeps each output file holding
                    // only that report's entries plus, for the last one, the summary.
                    str_ReportContentApp.Remove(0, str_ReportContentApp.Length);
                    str_ReportContentApp.Append("<REPORT>");
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Report:" + LogFileNameListToProcess[i] + " processing started.", str_LogFileName);
                    #region Gatherking file counts

                    // Each FILE element is expected to have FILEID, PATH, SIZE and NAME children,
                    // and marked-as-deleted ones also OBJECTID and SCHEMAID. A missing child makes
                    // SelectSingleNode return null and the Value access throw, which ends the
                    // process through the catch at the end of this method.
                    xpd = new XPathDocument(LogFileNameListToProcess[i]);
                    xpnav = xpd.CreateNavigator();
                    xpn_MarkAsDeletedFiles_App = xpnav.Select("REPORT/APP_SERVER_FILES/MARKASDELETEDFILES/FILE[@MISSING=\"0\"]");
                    // Count evaluates the whole selection without moving the iterator, so the
                    // foreach loops below still start from the first match. Example: a report with
                    // 3 present and 2 missing app files adds 3 here and 2 on the next counter.
                    d_FilesMarkedForDeletion_App += xpn_MarkAsDeletedFiles_App.Count;
                    xpn_MarkAsDeletedMissingFiles_App = xpnav.Select("REPORT/APP_SERVER_FILES/MARKASDELETEDFILES/FILE[@MISSING=\"1\"]");
                    d_FilesMarkedForDeletion_Missing_App += xpn_MarkAsDeletedMissingFiles_App.Count;
                    xpn_OrphanFiles_App = xpnav.Select("REPORT/APP_SERVER_FILES/ORPHANFILES/FILE");
                    d_FilesMarkedAsOrphan_App += xpn_OrphanFiles_App.Count;
                    xpn_MarkAsDeletedFiles_Media = xpnav.Select("REPORT/MEDIA_SERVER_FILES/MARKASDELETEDFILES/FILE[@MISSING=\"0\"]");
                    d_FilesMarkedForDeletion_Media += xpn_MarkAsDeletedFiles_Media.Count;
                    xpn_MarkAsDeletedMissingFiles_Media = xpnav.Select("REPORT/MEDIA_SERVER_FILES/MARKASDELETEDFILES/FILE[@MISSING=\"1\"]");
                    d_FilesMarkedForDeletion_Missing_Media += xpn_MarkAsDeletedMissingFiles_Media.Count;
                    xpn_OrphanFiles_Media = xpnav.Select("REPORT/MEDIA_SERVER_FILES/ORPHANFILES/FILE");
                    d_FilesMarkedAsOrphan_Media += xpn_OrphanFiles_Media.Count;
                    #endregion
                    #region App cleanup

                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "CleanUpServerFiles(): started App Server cleanup.", str_LogFileName);
                    // Each output report mirrors the input layout under new element names:
                    // APP_SERVER_CLEANUP then MEDIA_SERVER_CLEANUP, each holding
                    // MARKASDELETEDFILES and ORPHANFILES.
                    str_ReportContentApp.Append("<APP_SERVER_CLEANUP>");
                    str_ReportContentApp.Append("<MARKASDELETEDFILES>");
                    // Present app files are removed in two steps: first the file at PATH with
                    // FILEID as the file name, then its database row. The row is deleted only when
                    // the file delete returned no message, so a failed file delete leaves the row
                    // in place.
                    foreach (XPathNavigator xpnav_FileDetails in xpn_MarkAsDeletedFiles_App)
                    {
                        strFileId = xpnav_FileDetails.SelectSingleNode("FILEID").Value;
                        strFilePath = xpnav_FileDetails.SelectSingleNode("PATH").Value;
                        strFileSize = xpnav_FileDetails.SelectSingleNode("SIZE").Value;
                        strObjectId = xpnav_FileDetails.SelectSingleNode("OBJECTID").Value;
                        strSchemaId = xpnav_FileDetails.SelectSingleNode("SCHEMAID").Value;
                        strSchemaName = xpnav_FileDetails.SelectSingleNode("NAME").Value;
                        dFileSize = 0;
                        // An unparsable SIZE counts as 0 bytes toward the totals, but the original
                        // text is still written into the report.
                        if (!double.TryParse(strFileSize, out dFileSize))
                        {
                            dFileSize = 0;
                        }

                        strDBStatus = null;
                        strFileSystemStatus = null;
                        // Example: PATH D:\Store\A and FILEID 1234 give D:\Store\A\1234 as the
                        // file to delete.
                        strFileSystemStatus = DeleteFile(Path.Combine(strFilePath, strFileId));                        
                        if (string.IsNullOrEmpty(strFileSystemStatus))
                        {
                            strDBStatus = DeleteDBEntry(strFileId);
                        }

                        // Success requires both statuses to be null or empty; only then do the
                        // success counter, the byte total and the per-drive total grow.
                        if (string.IsNullOrEmpty(strFileSystemStatus) && string.IsNullOrEmpty(strDBStatus))
                        {
                            d_FilesMarkedForDeletion_App_Success++;
                            d_MarkAsDeletedFileSize_App += dFileSize;
                            AddFileSizeToDirectory(dict_FileSize_App, strFilePath, dFileSize);
                            // Successful entries carry no ERROR element; FILEID, PATH and NAME go
                            // through EncodeSpecialCharactersWOTrim, while SIZE, OBJECTID and
                            // SCHEMAID are inserted as read.
                            str_ReportContentApp.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><OBJECTID>{3}</OBJECTID><SCHEMAID>{4}</SCHEMAID><NAME>{5}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                        }
                        else
                        {
                            d_FilesMarkedForDeletion_App_Failure++;
                            // The file-system message takes precedence; when it is empty the
                            // failure came from DeleteDBEntry, since the database step only runs
                            // after a successful file delete.
                            if (!string.IsNullOrEmpty(strFileSystemStatus))
                            {
                                str_ReportContentApp.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><ERROR>{3}</ERROR><OBJECTID>{4}</OBJECTID><SCHEMAID>{5}</SCHEMAID><NAME>{6}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileSystemStatus), strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                            }
                            else
                            {
                                str_ReportContentApp.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><ERROR>{3}</ERROR><OBJECTID>{4}</OBJECTID><SCHEMAID>{5}</SCHEMAID><NAME>{6}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strDBStatus), strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                            }
                        }
                    }

                    // Files already missing from disk only need their database row removed;
                    // nothing is touched on the file system and no size is added to the recovered
                    // totals.
                    foreach (XPathNavigator xpnav_FileDetails in xpn_MarkAsDeletedMissingFiles_App)
                    {
                        strFileId = xpnav_FileDetails.SelectSingleNode("FILEID").Value;
                        strFilePath = xpnav_FileDetails.SelectSingleNode("PATH").Value;
                        strFileSize = xpnav_FileDetails.SelectSingleNode("SIZE").Value;
                        strObjectId = xpnav_FileDetails.SelectSingleNode("OBJECTID").Value;
                        strSchemaId = xpnav_FileDetails.SelectSingleNode("SCHEMAID").Value;
                        strSchemaName = xpnav_FileDetails.SelectSingleNode("NAME").Value;
                        dFileSize = 0;
                        if (!double.TryParse(strFileSize, out dFileSize))
                        {
                            dFileSize = 0;
                        }

                        strDBStatus = null;
                        strDBStatus = DeleteDBEntry(strFileId);
                        if (string.IsNullOrEmpty(strDBStatus))
                        {
                            d_FilesMarkedForDeletion_Missing_App_Success++;
                            // Successful missing-file entries keep the MISSING="1" attribute so
                            // they can be told apart from present files inside the same
                            // MARKASDELETEDFILES element.
                            str_ReportContentApp.AppendFormat("<FILE MISSING=\"1\"><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><OBJECTID>{3}</OBJECTID><SCHEMAID>{4}</SCHEMAID><NAME>{5}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                        }
                        else
                        {
                            d_FilesMarkedForDeletion_Missing_App_Failure++;
                            str_ReportContentApp.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><ERROR>{3}</ERROR><OBJECTID>{4}</OBJECTID><SCHEMAID>{5}</SCHEMAID><NAME>{6}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strDBStatus), strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                        }
                    }
                    // When the input has neither kind of marked-as-deleted entry, the element
                    // holds the literal text No Data instead of FILE children.
                    if (xpn_MarkAsDeletedFiles_App.Count == 0 && xpn_MarkAsDeletedMissingFiles_App.Count == 0)
                        str_ReportContentApp.Append("No Data");
                    str_ReportContentApp.Append("</MARKASDELETEDFILES>");

                    str_ReportContentApp.Append("<ORPHANFILES>");
                    // Orphan entries only get a file delete, with no DeleteDBEntry call; OBJECTID
                    // and SCHEMAID are neither read nor reported for them.
                    foreach (XPathNavigator xpnav_FileDetails in xpn_OrphanFiles_App)
                    {
                        strFileId = xpnav_FileDetails.SelectSingleNode("FILEID").Value;
                        strFilePath = xpnav_FileDetails.SelectSingleNode("PATH").Value;
                        strFileSize = xpnav_FileDetails.SelectSingleNode("SIZE").Value;
                        strSchemaName = xpnav_FileDetails.SelectSingleNode("NAME").Value;
                        dFileSize = 0;
                        if (!double.TryParse(strFileSize, out dFileSize))
                        {
                            dFileSize = 0;
                        }

                        strFileSystemStatus = null;
                        strFileSystemStatus = DeleteFile(Path.Combine(strFilePath, strFileId));
                        if (string.IsNullOrEmpty(strFileSystemStatus))
                        {
                            // Only successful orphan deletions add to the recovered size and the
                            // per-drive orphan totals.
                            d_FilesMarkedAsOrphan_App_Success++;
                            d_OrphanFileSize_App += dFileSize;
                            AddFileSizeToDirectory(dict_FileSize_Orphan_App, strFilePath, dFileSize);
                            str_ReportContentApp.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><NAME>{3}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                        }
                        else
                        {
                            d_FilesMarkedAsOrphan_App_Failure++;
                            str_ReportContentApp.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><ERROR>{3}</ERROR><NAME>{4}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileSystemStatus), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                        }
                    }
                    if (xpn_OrphanFiles_App.Count == 0)
                        str_ReportContentApp.Append("No Data");
                    str_ReportContentApp.Append("</ORPHANFILES>");
                    str_ReportContentApp.Append("</APP_SERVER_CLEANUP>");
                    #endregion
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "CleanUpServerFiles(): finished App Server cleanup.", str_LogFileName);

                    #region Media Server cleanup
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "CleanUpServerFiles(): started Media Server cleanup.", str_LogFileName);
                    str_ReportContentApp.Append("<MEDIA_SERVER_CLEANUP>");

                    #region Mark as deleted
                    str_ReportContentApp.Append("<MARKASDELETEDFILES>");
                    // Present media files marked as deleted are gathered into one FILES document
                    // and sent to the media server in a single call; success and failure counting
                    // for them happens inside DeleteFileOnMediaServer, not here.
                    if (d_FilesMarkedForDeletion_Media > 0)
                    {
                        sb = new StringBuilder();
                        sb.Append("<FILES>");
                        foreach (XPathNavigator xpnav_FileDetails in xpn_MarkAsDeletedFiles_Media)
                        {
                            strFileId = xpnav_FileDetails.SelectSingleNode("FILEID").Value;
                            strFilePath = xpnav_FileDetails.SelectSingleNode("PATH").Value;
                            strFileSize = xpnav_FileDetails.SelectSingleNode("SIZE").Value;
                            strObjectId = xpnav_FileDetails.SelectSingleNode("OBJECTID").Value;
                            strSchemaId = xpnav_FileDetails.SelectSingleNode("SCHEMAID").Value;
                            strSchemaName = xpnav_FileDetails.SelectSingleNode("NAME").Value;
                            // STATUS starts at 0 in the request; DeleteFileOnMediaServer reads the
                            // STATUS of each FILE in the returned list and treats 1 as deleted.
                            sb.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><STATUS>0</STATUS><OBJECTID>{3}</OBJECTID><SCHEMAID>{4}</SCHEMAID><NAME>{5}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                        }
                        sb.Append("</FILES>");

                        strFilesStatus = string.Empty;
                        // true tells DeleteFileOnMediaServer to also delete the database row of
                        // each file the server reports as deleted; the returned fragment of FILE
                        // elements goes straight into the report.
                        DeleteFileOnMediaServer(sb.ToString(), true, out strFilesStatus);
                        str_ReportContentApp.Append(strFilesStatus);
                    }

                    // Missing media files are handled locally like the app server ones: only
                    // DeleteDBEntry runs, with no web service call.
                    if (d_FilesMarkedForDeletion_Missing_Media > 0)
                    {
                        foreach (XPathNavigator xpnav_FileDetails in xpn_MarkAsDeletedMissingFiles_Media)
                        {
                            strFileId = xpnav_FileDetails.SelectSingleNode("FILEID").Value;
                            strFilePath = xpnav_FileDetails.SelectSingleNode("PATH").Value;
                            strFileSize = xpnav_FileDetails.SelectSingleNode("SIZE").Value;
                            strObjectId = xpnav_FileDetails.SelectSingleNode("OBJECTID").Value;
                            strSchemaId = xpnav_FileDetails.SelectSingleNode("SCHEMAID").Value;
                            strSchemaName = xpnav_FileDetails.SelectSingleNode("NAME").Value;
                            strDBStatus = null;

                            strDBStatus = DeleteDBEntry(strFileId);
                            if (string.IsNullOrEmpty(strDBStatus))
                            {
                                d_FilesMarkedForDeletion_Missing_Media_Success++;
                                // Successful missing media entries are written with STATUS 0 and
                                // MISSING="1", in the same shape as the request entries.
                                str_ReportContentApp.AppendFormat("<FILE MISSING=\"1\"><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><STATUS>0</STATUS><OBJECTID>{3}</OBJECTID><SCHEMAID>{4}</SCHEMAID><NAME>{5}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                            }
                            else
                            {
                                d_FilesMarkedForDeletion_Missing_Media_Failure++;
                                str_ReportContentApp.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><ERROR>{3}</ERROR><OBJECTID>{4}</OBJECTID><SCHEMAID>{5}</SCHEMAID><NAME>{6}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strDBStatus), strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                            }
                        }
                    }
                    if (d_FilesMarkedForDeletion_Media == 0 && d_FilesMarkedForDeletion_Missing_Media == 0)
                        str_ReportContentApp.Append("No Data");
                    str_ReportContentApp.Append("</MARKASDELETEDFILES>");
                    #endregion

                    #region Orphan
                    str_ReportContentApp.Append("<ORPHANFILES>");
                    // Orphan media files go to the server in a second batch; false means no
                    // database rows are touched for them.
                    if (d_FilesMarkedAsOrphan_Media > 0)
                    {
                        sb = new StringBuilder();
                        sb.Append("<FILES>");
                        foreach (XPathNavigator xpnav_FileDetails in xpn_OrphanFiles_Media)
                        {
                            strFileId = xpnav_FileDetails.SelectSingleNode("FILEID").Value;
                            strFilePath = xpnav_FileDetails.SelectSingleNode("PATH").Value;
                            strFileSize = xpnav_FileDetails.SelectSingleNode("SIZE").Value;
                            strSchemaName = xpnav_FileDetails.SelectSingleNode("NAME").Value;
                            sb.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><STATUS>0</STATUS><NAME>{3}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                        }
                        sb.Append("</FILES>");

                        strFilesStatus = string.Empty;
                        DeleteFileOnMediaServer(sb.ToString(), false, out strFilesStatus);
                        str_ReportContentApp.Append(strFilesStatus);
                    }
                    if (d_FilesMarkedAsOrphan_Media == 0)
                        str_ReportContentApp.Append("No Data");
                    str_ReportContentApp.Append("</ORPHANFILES>");
                    #endregion
                    str_ReportContentApp.Append("</MEDIA_SERVER_CLEANUP>");
                    #endregion
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "CleanUpServerFiles(): finished Media Server cleanup.", str_LogFileName);

                    #region Report Summary
                    // Only the last input report receives SPACE_RECOVERED, FILE_COUNTS and
                    // FILE_COUNTS_PROCESSED, because the counters and dictionaries sum over all
                    // reports. Example: with three input reports these sections appear only in the
                    // file ending _2.xml.
                    if (i == LogFileNameListToProcess.Count - 1)
                    {
                        #region Space recovered details
                        str_ReportContentApp.AppendFormat("<SPACE_RECOVERED>");

                        #region App Server Space recovered details
                        str_ReportContentApp.Append("<APP_SERVER>");
                        // Each DRIVE element gives one drive letter and its summed size as
                        // formatted by ConvertToUserFriendlySize; the cast to double holds because
                        // AddFileSizeToDirectory only stores non-null values.
                        if (dict_FileSize_App.Count > 0)
                        {
                            str_ReportContentApp.Append("<MARKASDELETED>");
                            foreach (KeyValuePair<string, double?> kvp in dict_FileSize_App)
                            {
                                str_ReportContentApp.AppendFormat("<DRIVE NAME=\"{0}\" SIZE=\"{1}\" />", kvp.Key, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize((double)kvp.Value, 1));
                            }
                            // TOTAL comes from the running byte sum, which equals the sum of the
                            // DRIVE values only when every successful path had a drive letter;
                            // sizes of paths skipped by AddFileSizeToDirectory are in TOTAL but in
                            // no DRIVE.
                            str_ReportContentApp.AppendFormat("<TOTAL>{0}</TOTAL>", MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(d_MarkAsDeletedFileSize_App, 1));
                            str_ReportContentApp.Append("</MARKASDELETED>");
                        }
                        if (dict_FileSize_Orphan_App.Count > 0)
                        {
                            str_ReportContentApp.Append("<ORPHAN>");
                            foreach (KeyValuePair<string, double?> kvp in dict_FileSize_Orphan_App)
                            {
                                str_ReportContentApp.AppendFormat("<DRIVE NAME=\"{0}\" SIZE=\"{1}\" />", kvp.Key, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize((double)kvp.Value, 1));
                            }
                            str_ReportContentApp.AppendFormat("<TOTAL>{0}</TOTAL>", MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(d_OrphanFileSize_App, 1));
                            str_ReportContentApp.Append("</ORPHAN>");
                        }
                        // No Data appears when neither app dictionary received any successful
                        // deletion addressed by drive letter; paths starting with a backslash or
                        // // never enter the dictionaries.
                        if (dict_FileSize_App.Count == 0 && dict_FileSize_Orphan_App.Count == 0)
                            str_ReportContentApp.Append("No Data");
                        str_ReportContentApp.Append("</APP_SERVER>");
                        #endregion

                        #region Media Server Space recovered details
                        str_ReportContentApp.Append("<MEDIA_SERVER>");
                        if (dict_FileSize_Media.Count > 0)
                        {
                            str_ReportContentApp.Append("<MARKASDELETED>");
                            foreach (KeyValuePair<string, double?> kvp in dict_FileSize_Media)
                            {
                                str_ReportContentApp.AppendFormat("<DRIVE NAME=\"{0}\" SIZE=\"{1}\" />", kvp.Key, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize((double)kvp.Value, 1));
                            }
                            str_ReportContentApp.AppendFormat("<TOTAL>{0}</TOTAL>", MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(d_MarkAsDeletedFileSize_Media, 1));
                            str_ReportContentApp.Append("</MARKASDELETED>");
                        }
                        if (dict_FileSize_Orphan_Media.Count > 0)
                        {
                            str_ReportContentApp.Append("<ORPHAN>");
                            foreach (KeyValuePair<string, double?> kvp in dict_FileSize_Orphan_Media)
                            {
                                str_ReportContentApp.AppendFormat("<DRIVE NAME=\"{0}\" SIZE=\"{1}\" />", kvp.Key, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize((double)kvp.Value, 1));
                            }
                            str_ReportContentApp.AppendFormat("<TOTAL>{0}</TOTAL>", MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(d_OrphanFileSize_Media, 1));
                            str_ReportContentApp.Append("</ORPHAN>");
                        }
                        if (dict_FileSize_Media.Count == 0 && dict_FileSize_Orphan_Media.Count == 0)
                            str_ReportContentApp.Append("No Data");
                        str_ReportContentApp.Append("</MEDIA_SERVER>");
                        #endregion
                        str_ReportContentApp.AppendFormat("</SPACE_RECOVERED>");
                        #endregion

                        #region File counts
                        // FILE_COUNTS reports how many entries the input reports listed in each
                        // group, whatever the outcome of their deletion.
                        str_ReportContentApp.Append("<FILE_COUNTS>");

                        #region App Server counts
                        str_ReportContentApp.Append("<APP_SERVER>");
                        // The counters are doubles formatted with the default format, so a whole
                        // number such as 5 prints as 5 without decimals.
                        str_ReportContentApp.AppendFormat("<MARKASDELETED>{0}</MARKASDELETED>", d_FilesMarkedForDeletion_App);
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_MISSING>{0}</MARKASDELETED_MISSING>", d_FilesMarkedForDeletion_Missing_App);
                        str_ReportContentApp.AppendFormat("<ORPHAN>{0}</ORPHAN>", d_FilesMarkedAsOrphan_App);
                        str_ReportContentApp.Append("</APP_SERVER>");
                        #endregion

                        #region Media Server counts
                        str_ReportContentApp.Append("<MEDIA_SERVER>");
                        str_ReportContentApp.AppendFormat("<MARKASDELETED>{0}</MARKASDELETED>", d_FilesMarkedForDeletion_Media);
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_MISSING>{0}</MARKASDELETED_MISSING>", d_FilesMarkedForDeletion_Missing_Media);
                        str_ReportContentApp.AppendFormat("<ORPHAN>{0}</ORPHAN>", d_FilesMarkedAsOrphan_Media);
                        str_ReportContentApp.Append("</MEDIA_SERVER>");
                        #endregion

                        str_ReportContentApp.Append("</FILE_COUNTS>");
                        #endregion

                        #region File Count processed
                        // FILE_COUNTS_PROCESSED splits the listed entries into successes and
                        // failures per group and server.
                        str_ReportContentApp.Append("<FILE_COUNTS_PROCESSED>");

                        #region App Server processed counts
                        str_ReportContentApp.Append("<APP_SERVER>");
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_SUCCESS>{0}</MARKASDELETED_SUCCESS>", d_FilesMarkedForDeletion_App_Success);
                        str_ReportContentApp.AppendFormat("<ORPHAN_SUCCESS>{0}</ORPHAN_SUCCESS>", d_FilesMarkedAsOrphan_App_Success);
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_MISSING_SUCCESS>{0}</MARKASDELETED_MISSING_SUCCESS>", d_FilesMarkedForDeletion_Missing_App_Success);
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_FAILED>{0}</MARKASDELETED_FAILED>", d_FilesMarkedForDeletion_App_Failure);
                        str_ReportContentApp.AppendFormat("<ORPHAN_FAILED>{0}</ORPHAN_FAILED>", d_FilesMarkedAsOrphan_App_Failure);
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_MISSING_FAILED>{0}</MARKASDELETED_MISSING_FAILED>", d_FilesMarkedForDeletion_Missing_App_Failure);
                        str_ReportContentApp.Append("</APP_SERVER>");
                        #endregion

                        #region Media Server processed counts
                        str_ReportContentApp.Append("<MEDIA_SERVER>");
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_SUCCESS>{0}</MARKASDELETED_SUCCESS>", d_FilesMarkedForDeletion_Media_Success);
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_MISSING_SUCCESS>{0}</MARKASDELETED_MISSING_SUCCESS>", d_FilesMarkedForDeletion_Missing_Media_Success);
                        str_ReportContentApp.AppendFormat("<ORPHAN_SUCCESS>{0}</ORPHAN_SUCCESS>", d_FilesMarkedAsOrphan_Media_Success);
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_FAILED>{0}</MARKASDELETED_FAILED>", d_FilesMarkedForDeletion_Media_Failure);
                        str_ReportContentApp.AppendFormat("<ORPHAN_FAILED>{0}</ORPHAN_FAILED>", d_FilesMarkedAsOrphan_Media_Failure);
                        str_ReportContentApp.AppendFormat("<MARKASDELETED_MISSING_FAILED>{0}</MARKASDELETED_MISSING_FAILED>", d_FilesMarkedForDeletion_Missing_Media_Failure);
                        str_ReportContentApp.Append("</MEDIA_SERVER>");
                        #endregion

                        str_ReportContentApp.Append("</FILE_COUNTS_PROCESSED>");
                        #endregion
                    }
                    #endregion
                    #region Save Processed Report
                    str_ReportContentApp.Append("</REPORT>");

                    // The report string is written as UTF-8 bytes without a byte-order mark.
                    byte[] bytReport = System.Text.Encoding.UTF8.GetBytes(str_ReportContentApp.ToString());
                    {
                        // FileMode.CreateNew throws if a file of that name already exists; that
                        // exception reaches the catch at the end of this method and ends the
                        // process.
                        FileStream fsWrite = new FileStream(str_ReportFileName + "_" + i.ToString() + ".xml", FileMode.CreateNew);
                        fsWrite.Write(bytReport, 0, bytReport.Length);
                        fsWrite.Close();
                        // The ORDER attribute keeps the input index i, so each output file can be
                        // matched to the input report it came from.
                        strbReport.AppendFormat("<REPORT ORDER='{0}'>{1}</REPORT>", i, str_ReportFileName + "_" + i.ToString() + ".xml");
                    }
                    #endregion
                }

                // After all reports are done, the settings XML is loaded again and updated:
                // CLEANUP_LOGFILE receives the log path and CLEANUP_REPORT's children are replaced
                // by the REPORT entries for the files just written, so a later InitializeSetup for
                // this tenant reads the output files instead of the original inputs.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(str_MOMDiagnosticUtilitySettingsXMLPath);
                XmlNode xmlNode = null;
                //Save Log file name
                xmlNode = xmlDoc.SelectSingleNode(@"CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='" + str_Tenant + @"']/CLEANUP_LOGFILE");
                // If the tenant entry has no CLEANUP_LOGFILE element, xmlNode is null, the
                // assignment throws and the catch ends the process before anything is saved.
                xmlNode.InnerText = str_LogFileName;
                //Save Report file name
                xmlNode = xmlDoc.SelectSingleNode(@"CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='" + str_Tenant + @"']/CLEANUP_REPORT");
                xmlNode.InnerXml = strbReport.ToString();

                // Saving is the last step, so the settings file still lists the original inputs if
                // anything above failed.
                xmlDoc.Save(str_MOMDiagnosticUtilitySettingsXMLPath);

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "CleanUpServerFiles() finished.", str_LogFileName);
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure while processing reports stops the whole run, not just this tenant;
                // files and rows already deleted stay deleted, and output files already written
                // stay on disk.
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured at CleanUpServerFiles():" + ex.StackTrace.ToString() + "  " + ex.Message.ToString() + "  " + ex.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Deletes file from App Server
        /// </summary>
        /// <param name="strFilePath"></param>
        private static string DeleteFile(string strFilePath)
        {
            // Returns null when the file was deleted, the text FILE NOT FOUND when nothing exists
            // at the path, or the exception message when deletion failed; callers treat any
            // non-empty result as a failure and write it into the report's ERROR element.
            string strReturnMessage = null;

            try
            {
                // File.Exists returns false for directories and for paths the process cannot
                // access, so those also come back as FILE NOT FOUND.
                if (File.Exists(strFilePath))
                {
                    File.Delete(strFilePath);
                }
                else//file not found, it is already not present on disk.
                {
                    return "FILE NOT FOUND";
                }
            }
            catch (Exception ex)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured at DeleteFile():" + ex.StackTrace.ToString() + "  " + ex.Message.ToString() + "  " + ex.Source, str_LogFileName);
                return ex.Message;
            }
            return strReturnMessage;
        }

        /// <summary>
        /// Deletes record from DB
        /// </summary>
        /// <param name="strFileId"></param>
        private static string DeleteDBEntry(string strFileId)
        {
            // Deletes the ALFS_FILE row for the id only when its MARKASDELETED column is '1'.
            // Returns null when the statement ran and the exception message otherwise; the number
            // of affected rows is not read, so an id with no matching row also returns null.
            string strReturnMessage = null;
            string strQuery = null;
            SqlCommand cmd = null;
            try
            {
                // A new connection is opened and disposed on every call, which means once per file
                // processed.
                using (SqlConnection con = new SqlConnection(str_ConnectionString))
                {
                    con.Open();
                    strQuery = "DELETE FROM ALFS_FILE WHERE FILEID = @FileId AND MARKASDELETED = '1'";
                    cmd = new SqlCommand(strQuery, con);
                    // The id is passed as a parameter; a null id is sent as DBNull, which with
                    // default SQL Server settings matches no row because comparisons with NULL are
                    // not true.
                    cmd.Parameters.AddWithValue("@FileId", (object)strFileId ?? DBNull.Value);
                    cmd.ExecuteNonQuery();

                    con.Close();
                }
            }
            catch (Exception ex)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Exception occured at DeleteDBEntry():" + ex.StackTrace.ToString() + "  " + ex.Message.ToString() + "  " + ex.Source, str_LogFileName);
                return ex.Message;
            }
            return strReturnMessage;
        }

        /// <summary>
        /// Deletes file from Media Server
        /// </summary>
        /// <param name="strFileList"></param>
        /// <param name="bIsMarkAsDeleted"></param>
        /// <param name="strFileListProcessed"></param>
        private static void DeleteFileOnMediaServer(string strFileList, bool bIsMarkAsDeleted, out string strFileListProcessed)
        {
            // The out value starts null and, when no exception occurs, ends as the fragment of
            // FILE elements built below; if DeleteFileEx returns a message, the fragment stays
            // empty and only the log records the error.
            strFileListProcessed = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                string strFileId = null;
                string strFilePath = null;
                string strFileSize = null;
                string strFileStatus = null;
                string strSchemaName = null;
                double dFileSize = 0;

                string strDBStatus = null;
                string strObjectId = null;
                string strSchemaId = null;
                string strMessage = string.Empty;

                ALMediaOperation objALMediaOperation = new ALMediaOperation();
                // The proxy address is str_MediaServerURL, loaded for the current tenant by
                // InitializeSetup.
                objALMediaOperation.Url = str_MediaServerURL;
                objALMediaOperation.Timeout = 3600000; //one hour timeout
                string message = null;
                // The ref result is read as a FILES document whose FILE elements carry FILEID,
                // PATH, SIZE, STATUS and NAME; a non-empty return value is treated as a failure of
                // the whole call, and none of the batch is counted.
                message = objALMediaOperation.DeleteFileEx(strFileList, ref strFileListProcessed);

                if (string.IsNullOrEmpty(message))
                {
                    if (!string.IsNullOrEmpty(strFileListProcessed))
                    {
                        XPathDocument xpd = new XPathDocument(new StringReader(strFileListProcessed));
                        XPathNavigator xpnav = xpd.CreateNavigator();
                        XPathNodeIterator xpn_FileList = xpnav.Select("FILES/FILE");

                        foreach (XPathNavigator xpnav_FileDetails in xpn_FileList)
                        {
                            strFileId = xpnav_FileDetails.SelectSingleNode("FILEID").Value;
                            strFilePath = xpnav_FileDetails.SelectSingleNode("PATH").Value;
                            strFileSize = xpnav_FileDetails.SelectSingleNode("SIZE").Value;
                            strFileStatus = xpnav_FileDetails.SelectSingleNode("STATUS").Value;
                            strSchemaName = xpnav_FileDetails.SelectSingleNode("NAME").Value;

                            // As in CleanUpServerFiles, an unparsable SIZE counts as 0 bytes while
                            // the original text goes into the report.
                            dFileSize = 0;
                            if (!double.TryParse(strFileSize, out dFileSize))
                            {
                                dFileSize = 0;
                            }

                            // STATUS 1 is treated as deleted on the server; any other value counts
                            // as a failure for the group selected by bIsMarkAsDeleted.
                            if (strFileStatus == "1")
                            {
                                // For marked-as-deleted files the database row is removed only
                                // after the server confirmed the file delete; if DeleteDBEntry
                                // then fails, the file counts as a failure even though it is gone
                                // from the server.
                                if (bIsMarkAsDeleted)
                                {
                                    strObjectId = xpnav_FileDetails.SelectSingleNode("OBJECTID").Value;
                                    strSchemaId = xpnav_FileDetails.SelectSingleNode("SCHEMAID").Value;

                                    strDBStatus = DeleteDBEntry(strFileId);
                                    if (string.IsNullOrEmpty(strDBStatus))
                                    {
                                        d_FilesMarkedForDeletion_Media_Success++;
                                        d_MarkAsDeletedFileSize_Media += dFileSize;
                                        AddFileSizeToDirectory(dict_FileSize_Media, strFilePath, dFileSize);
                                        sb.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><OBJECTID>{3}</OBJECTID><SCHEMAID>{4}</SCHEMAID><NAME>{5}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                                    }
                                    else
                                    {
                                        d_FilesMarkedForDeletion_Media_Failure++;
                                        sb.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><ERROR>{3}</ERROR><OBJECTID>{4}</OBJECTID><SCHEMAID>{5}</SCHEMAID><NAME>{6}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strDBStatus), strObjectId, strSchemaId, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                                    }
                                }
                                else
                                {
                                    // Orphan successes need no database step and go straight to
                                    // the counters and the per-drive sizes.
                                    d_FilesMarkedAsOrphan_Media_Success++;
                                    d_OrphanFileSize_Media += dFileSize;
                                    AddFileSizeToDirectory(dict_FileSize_Orphan_Media, strFilePath, dFileSize);
                                    sb.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><NAME>{3}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                                }
                            }
                            else
                            {
                                if (bIsMarkAsDeleted)
                                {
                                    d_FilesMarkedForDeletion_Media_Failure++;
                                }
                                else
                                {
                                    d_FilesMarkedAsOrphan_Media_Failure++;
                                }
                                strMessage = string.Empty;
                                // ERRORTEXT is optional; when absent the ERROR element is left
                                // empty. InnerXml returns the text still escaped, so it is
                                // inserted without another encoding pass.
                                if (xpnav_FileDetails.SelectSingleNode("ERRORTEXT") != null)
                                {
                                    strMessage = xpnav_FileDetails.SelectSingleNode("ERRORTEXT").InnerXml;
                                }
                                sb.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><ERROR>{3}</ERROR><NAME>{4}</NAME></FILE>", Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFileId), Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFilePath), strFileSize, strMessage, Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strSchemaName));
                            }
                        }
                    }
                }
                else
                {
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Error Returned by ALMediaOperation.DeleteFileEx() : " + message, str_LogFileName);
                }

                // Replaces the service's raw result with the rebuilt fragment, which the caller
                // appends to the report.
                strFileListProcessed = sb.ToString();
            }
            catch (Exception ex)
            {
                // Exceptions here are logged but not rethrown, so CleanUpServerFiles carries on
                // with the next section of the report.
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured at DeleteFileOnMediaServer():" + ex.StackTrace.ToString() + "  " + ex.Message.ToString() + "  " + ex.Source, str_LogFileName);
            }
        }

        /// <summary>
        /// Add file size to directory
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="strPath"></param>
        /// <param name="dSize"></param>
        private static void AddFileSizeToDirectory(Dictionary<string, double?> dir, string strPath, double dSize)
        {
            // Adds dSize to the entry for the path's drive letter, creating it on first use; paths
            // starting with a backslash or with // are skipped. Example: D:\Store\A with 2048
            // bytes, then d:\Other with 1024, leave one key D holding 3072.
            try
            {
                if (!strPath.StartsWith(@"\") && !strPath.StartsWith(@"//"))
                {
                    // A path without a colon makes IndexOf return -1 and Substring throw; the
                    // catch only logs, so that size is simply not added. A path starting with a
                    // colon gives an empty name and is skipped as well.
                    string strDriveName = strPath.Substring(0, strPath.IndexOf(":"));
                    if (!string.IsNullOrEmpty(strDriveName))
                    {
                        strDriveName = strDriveName.ToUpper();
                        if (dir.ContainsKey(strDriveName))
                        {
                            dir[strDriveName] = dir[strDriveName] + dSize;
                        }
                        else
                        {
                            dir.Add(strDriveName, dSize);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Exception occured at AddFileSizeToDirectory():" + ex.StackTrace.ToString() + "  " + ex.Message.ToString() + "  " + ex.Source, str_LogFileName);
            }
        }

        private static void CleanupLocalData()
        {
            // Resets every per-tenant field and creates new buffers and dictionaries;
            // str_InstallPath must survive because Main sets it only once before the tenant loop,
            // and str_LogFileName is set again by Main for each tenant.
            str_ConnectionString = string.Empty;
            str_ReportFileName = string.Empty;
            str_ReportContentApp = new StringBuilder();
            str_Tenant = string.Empty;
            str_TenantFolder = string.Empty;
            str_TenantXMLPath = string.Empty;
            str_MountPointPath = string.Empty;
            str_MediaServerURL = string.Empty;
            d_MarkAsDeletedFile_App = 0;
            d_MarkAsDeletedFile_Missing_App = 0;
            d_OrphanFiles_App = 0;
            d_MarkAsDeletedFile_Media = 0;
            d_MarkAsDeletedFile_Missing_Media = 0;
            d_OrphanFiles_Media = 0;
            dict_FileSize_App = new Dictionary<string, double?>();
            dict_FileSize_Orphan_App = new Dictionary<string, double?>();
            dict_FileSize_Media = new Dictionary<string, double?>();
            dict_FileSize_Orphan_Media = new Dictionary<string, double?>();
            d_MarkAsDeletedFileSize_App = 0;
            d_OrphanFileSize_App = 0;
            d_MarkAsDeletedFileSize_Media = 0;
            d_OrphanFileSize_Media = 0;
            // The input list is cleared in place rather than replaced, so the same list object
            // serves every tenant.
            LogFileNameListToProcess.Clear();
            d_FilesMarkedForDeletion_App = 0;
            d_FilesMarkedForDeletion_App_Success = 0;
            d_FilesMarkedForDeletion_App_Failure = 0;
            d_FilesMarkedForDeletion_Missing_App = 0;
            d_FilesMarkedAsOrphan_App = 0;
            d_FilesMarkedAsOrphan_App_Success = 0;
            d_FilesMarkedAsOrphan_App_Failure = 0;
            d_FilesMarkedForDeletion_Media = 0;
            d_FilesMarkedForDeletion_Media_Success = 0;
            d_FilesMarkedForDeletion_Media_Failure = 0;
            d_FilesMarkedForDeletion_Missing_Media = 0;
            d_FilesMarkedAsOrphan_Media = 0;
            d_FilesMarkedAsOrphan_Media_Success = 0;
            d_FilesMarkedAsOrphan_Media_Failure = 0;
            d_FilesMarkedForDeletion_Missing_App_Success = 0;
            d_FilesMarkedForDeletion_Missing_App_Failure = 0;
            d_FilesMarkedForDeletion_Missing_Media_Success = 0;
            d_FilesMarkedForDeletion_Missing_Media_Failure = 0;
        }
    }
}
