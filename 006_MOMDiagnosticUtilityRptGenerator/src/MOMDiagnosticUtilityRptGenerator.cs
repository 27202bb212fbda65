/*
 * For each tenant in the main configuration, compares the file records in the ALFS_FILE table with
 * the files actually present in storage and writes an XML report of the differences. App-server
 * files are listed from local folders and media-server files through the media web service.
 * Missing sizes in the database are filled from those listings. Marked-as-deleted and orphan
 * entries are then written into numbered report parts of at most 10000 records each, followed by
 * count and per-drive space totals. All working state lives in static fields: InitializeSetup must
 * fill the connection string and media URL before the loaders run, the loaders must fill both
 * datasets before size backfill and parsing, and CleanupLocalData resets the state between
 * tenants.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Web.Services;
using Welbeza;
using Welbeza.WebServices.ALMediaOperationWS;
using MOMDiagnosticCommonFunctions;

namespace MOMDiagnosticUtilityRptGenerator
{
    /// <summary>
    /// Console entry class whose static fields hold the state of the one tenant being processed, so
    /// its methods must be called in the order GenerateReport uses.
    /// </summary>
    class MOMDiagnosticUtilityRptGenerator
    {

        /// <summary>
        /// Decrypted connection string taken from the tenant XML; every database query and the size
        /// backfill open their connections with it.
        /// </summary>
        static string str_ConnectionString = string.Empty;
        /// <summary>
        /// Full path of the current tenant's log file; it is set before InitializeSetup, so every
        /// log line for a tenant, including errors from catch blocks, goes to that tenant's file.
        /// </summary>
        static string str_LogFileName = string.Empty;
        /// <summary>
        /// Base path of the report, without extension; each part gets "_" plus its part number and
        /// ".xml" appended.
        /// </summary>
        static string str_ReportFileName = string.Empty;
        /// <summary>
        /// Summary section (file counts and space per drive) that GenerateReportXML appends only to
        /// the final report part.
        /// </summary>
        static System.Text.StringBuilder str_ReportContentApp = new System.Text.StringBuilder();

        static string str_InstallPath = string.Empty;
        /// <summary>
        /// Path of the utility's settings XML, which holds the media server URL and the per-tenant
        /// cleanup entries that point at the log and report parts.
        /// </summary>
        static string str_MOMDiagnosticUtilitySettingsXMLPath = string.Empty;
        /// <summary>
        /// Current tenant name; besides naming files, it is placed inside XPath predicates to find
        /// the tenant's node in the settings XML.
        /// </summary>
        static string str_Tenant = string.Empty;
        static string str_TenantFolder = string.Empty;
        static string str_TenantXMLPath = string.Empty;
        /// <summary>
        /// Mount point read from the tenant XML under FILESYSTEM/MOUNTPOINT; setup fails when that
        /// node is absent.
        /// </summary>
        static string str_MountPointPath = string.Empty;
        /// <summary>
        /// Address given to the media web service proxy; read from MEDIASERVERURL in the settings
        /// XML.
        /// </summary>
        static string str_MediaServerURL = string.Empty;


        /// <summary>
        /// ALFS_FILE rows with ONMEDIASERVER = 'FALSE'; Fill adds them as Tables[0], which the
        /// parsing and backfill code index directly.
        /// </summary>
        static DataSet ds_DBFilesApp = new DataSet();
        /// <summary>
        /// ALFS_FILE rows with ONMEDIASERVER = 'TRUE', used in the same way as the app-server set.
        /// </summary>
        static DataSet ds_DBFilesMedia = new DataSet();

        /// <summary>
        /// Files found on disk under the app-server folders, as a single ALFS_NTFS_FILES table
        /// whose untyped columns hold the values as strings.
        /// </summary>
        static DataSet ds_NTFSFilesApp = new DataSet();
        /// <summary>
        /// Files reported by the media web service, in the same four-column ALFS_NTFS_FILES shape
        /// as the app-server listing.
        /// </summary>
        static DataSet ds_NTFSFilesMedia = new DataSet();

        /// <summary>
        /// Record counters are doubles that only ever grow by 1; they are written straight into the
        /// FILE_COUNTS section.
        /// </summary>
        static double d_MarkAsDeletedFile_App = 0.00;
        static double d_MarkAsDeletedFile_Missing_App = 0.00;
        static double d_OrphanFiles_App = 0.00;

        static double d_MarkAsDeletedFile_Media = 0.00;
        static double d_MarkAsDeletedFile_Missing_Media = 0.00;
        static double d_OrphanFiles_Media = 0.00;

        /// <summary>
        /// Bytes per upper-case drive letter for marked-as-deleted files that were found on disk; a
        /// key such as "C" gets every matching file's size added to it.
        /// </summary>
        static Dictionary<String, double?> dict_FileSize_App = new Dictionary<String, double?>();
        /// <summary>
        /// Per-drive bytes for marked-as-deleted files that were not found on disk, using the size
        /// stored in the database.
        /// </summary>
        static Dictionary<String, double?> dict_FileSize_Missing_App = new Dictionary<String, double?>();
        /// <summary>
        /// Per-drive bytes for files on disk that have no matching database row.
        /// </summary>
        static Dictionary<String, double?> dict_FileSize_Orphan_App = new Dictionary<String, double?>();

        static Dictionary<String, double?> dict_FileSize_Media = new Dictionary<String, double?>();
        static Dictionary<String, double?> dict_FileSize_Missing_Media = new Dictionary<String, double?>();
        static Dictionary<String, double?> dict_FileSize_Orphan_Media = new Dictionary<String, double?>();

        /// <summary>
        /// Grand totals per category; unlike the per-drive dictionaries, these also include files
        /// whose path has no drive letter.
        /// </summary>
        static double d_MarkAsDeletedFileSize_App = 0.00;
        static double d_MarkAsDeletedFileSize_Missing_App = 0.00;
        static double d_OrphanFileSize_App = 0.00;
        static double d_MarkAsDeletedFileSize_Media = 0.00;
        static double d_MarkAsDeletedFileSize_Missing_Media = 0.00;
        static double d_OrphanFileSize_Media = 0.00;

        /// <summary>
        /// Records per report part: the part number is RecCount / 10000, so records 0 to 9999 go to
        /// part 0 and record 10000 starts part 1.
        /// </summary>
        private const int ThresholdLimit = 10000;
        /// <summary>
        /// Running number of records written; it is shared by the app and media passes, so media
        /// records keep counting on from where the app records ended.
        /// </summary>
        static int RecCount = 0;
        /// <summary>
        /// Number of the report part currently being filled; it is used for the file suffix and for
        /// the ORDER attribute in the settings XML.
        /// </summary>
        static int PrevFileNo = 0;
       
        /// <summary>
        /// Command-line arguments are not read; all input comes from configuration files, the
        /// database and storage.
        /// </summary>
        static void Main(string[] args)
        {
            GenerateReport();
        }
        /// <summary>
        /// Processes every tenant listed in Welbeza.xml, one after another, using the static
        /// fields as per-tenant working state.
        /// </summary>
        public static void GenerateReport()
        {
            // Starts as the installation folder and is then joined with the relative path of the
            // main configuration file.
            string xmlPath = null;
            XmlDocument xmlDoc = null;
            XmlNodeList xmlTenantList = null;
            string strTenantName = null;
            try
            {
                // The log folder, the settings file and the main configuration are all located
                // relative to this installation folder.
                str_InstallPath = ALCommon.GetInstallationDir();
                xmlPath = str_InstallPath;

                // The log folder must exist before any log file is written into it.
                if (!Directory.Exists(str_InstallPath + "\\Logs\\MOMDiagnosticUtility"))
                {
                    Directory.CreateDirectory(str_InstallPath + "\\Logs\\MOMDiagnosticUtility");
                }

                xmlPath = System.IO.Path.Combine(xmlPath, @"Configuration\XML\Welbeza.xml");
                xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlPath);
                // Each Tenant node needs a Name attribute; if one is missing, the attribute lookup
                // throws, and the catch below ends the whole run.
                xmlTenantList = xmlDoc.SelectNodes("Welbeza/TenantList/Tenant");
                
                foreach (XmlNode xmlTenant in xmlTenantList)
                {
                    strTenantName = null;
                    strTenantName = xmlTenant.Attributes["Name"].Value;
                    str_Tenant = strTenantName;
                    // The timestamp is taken to the second, so each tenant and each run gets its
                    // own log file name.
                    str_LogFileName = System.IO.Path.Combine(str_InstallPath + "\\Logs\\MOMDiagnosticUtility", "MDURG_" + str_Tenant + "_" + DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + "_LOG.txt");
                    // The same timestamp pattern is used for the report base; the parts are later
                    // opened with FileMode.CreateNew, which throws if such a file already exists.
                    str_ReportFileName = System.IO.Path.Combine(str_InstallPath + "\\Logs\\MOMDiagnosticUtility", "MDURG_" + str_Tenant + "_" + DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + "_Report");

                    // UpdateFileSizeData writes only to the database and leaves the in-memory rows
                    // unchanged. The report therefore takes the size of each file found on disk
                    // from the disk listing rather than from the database row.
                    if (InitializeSetup(strTenantName))
                    {
                        GetAppServerFilesFrom_DB();
                        GetAppServerFilesFrom_NTFS();
                        GetMediaServerFilesFrom_DB();
                        GetMediaServerFilesFrom_NTFS();
                        UpdateFileSizeData(ds_DBFilesApp, ds_NTFSFilesApp);
                        UpdateFileSizeData(ds_DBFilesMedia, ds_NTFSFilesMedia);
                        GenerateReportXML();
                    }

                    // Runs even when setup fails, so the next tenant starts with empty datasets,
                    // counters and totals.
                    CleanupLocalData();

                    // CleanupLocalData does not reset the log path, so this closing line still
                    // goes into the tenant's own log.
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Finished processing tenant : " + strTenantName, str_LogFileName);
                }
            }
            catch (Exception ae)
            {
                // Any exception that escapes a step, such as an unreadable configuration file or a
                // missing XML node, ends the process with exit code 0 and skips all remaining
                // tenants.
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in GenerateReport() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Makes sure the tenant has an entry in the settings XML and reads the media URL, the
        /// connection string and the mount point. It returns false when the tenant XML lacks either
        /// node; load or parse errors propagate to GenerateReport.
        /// </summary>
        private static bool InitializeSetup(string strTenantName)
        {
            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Started processing tenant : " + strTenantName, str_LogFileName);

            str_MOMDiagnosticUtilitySettingsXMLPath = str_InstallPath + "\\Binaries\\MOMDiagnosticUtilitySettings.xml";

            XmlDocument xmlMOMDiagnosticUtilitySettings = new XmlDocument();
            xmlMOMDiagnosticUtilitySettings.Load(str_MOMDiagnosticUtilitySettingsXMLPath);

            // MEDIASERVERURL must be present; if SelectSingleNode returns null, reading InnerText
            // throws.
            XmlNode currNode = xmlMOMDiagnosticUtilitySettings.SelectSingleNode("CONFIGURATION/MEDIASERVERURL");
            str_MediaServerURL = currNode.InnerText;

            // Creates the TENANTLIST container when the settings file has none, so the tenant
            // entry below always has a parent.
            XmlNode xmlTenantList = xmlMOMDiagnosticUtilitySettings.SelectSingleNode("CONFIGURATION/TENANTLIST");
            if (xmlTenantList == null)
            {
                xmlMOMDiagnosticUtilitySettings.DocumentElement.AppendChild(xmlMOMDiagnosticUtilitySettings.CreateElement("TENANTLIST"));
                xmlTenantList = xmlMOMDiagnosticUtilitySettings.SelectSingleNode("CONFIGURATION/TENANTLIST");
            }

            // The tenant entry is found by the text of its TENANTNAME child, matched against the
            // current tenant name.
            XmlNode xmlTenant = xmlMOMDiagnosticUtilitySettings.SelectSingleNode("CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='" + str_Tenant + "']");
            if (xmlTenant == null)
            {
                xmlTenant = xmlMOMDiagnosticUtilitySettings.CreateElement("TENANT");
                // InnerXml parses markup, so the name is escaped first. The two empty cleanup
                // elements are placeholders that GenerateReportXML fills later.
                xmlTenant.InnerXml = "<TENANTNAME>" + System.Security.SecurityElement.Escape(str_Tenant) + "</TENANTNAME><CLEANUP_LOGFILE></CLEANUP_LOGFILE><CLEANUP_REPORT></CLEANUP_REPORT>";
                xmlTenantList.AppendChild(xmlTenant);
            }

            // Saved at once because GenerateReportXML reloads the settings from disk and expects
            // this tenant's CLEANUP_LOGFILE and CLEANUP_REPORT nodes to be there.
            xmlMOMDiagnosticUtilitySettings.Save(str_MOMDiagnosticUtilitySettingsXMLPath);

            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "InitializeSetup() started.", str_LogFileName);

            str_TenantFolder = ALCommon.GetTenantPath(str_Tenant);

            str_TenantXMLPath = ALCommon.GetTenantXMLPath(str_Tenant);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(str_TenantXMLPath);

            XmlNode node_ConnectionString = xmlDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING");
            if (node_ConnectionString == null)
            {                
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Can't retrieve Connection string from tenant XML.", str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);                
                return false;
            }
            // The tenant XML stores the connection string encrypted; ALCommon.Decrypt returns the
            // usable form.
            str_ConnectionString = ALCommon.Decrypt(node_ConnectionString.InnerText);


            XmlNode node_MountPoint = xmlDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/MOUNTPOINT");
            if (node_MountPoint == null)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Can't retrieve file mountpoint from tenant XML.", str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                return false;
            }
            str_MountPointPath = node_MountPoint.InnerText;

            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "InitializeSetup() finished.", str_LogFileName);

            return true;
        }

        /// <summary>
        /// Loads all app-server ALFS_FILE rows into ds_DBFilesApp. Any failure ends the process,
        /// because every later step reads Tables[0] of this dataset.
        /// </summary>
        private static void GetAppServerFilesFrom_DB()
        {
            try
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GetAppServerFilesFrom_DB() started.", str_LogFileName);

                using (SqlConnection con = new SqlConnection(str_ConnectionString))
                {
                    // ONMEDIASERVER is compared with the string 'FALSE'; rows with any other
                    // value, or NULL, appear in neither the app nor the media set.
                    SqlDataAdapter sqlDA = new SqlDataAdapter(new SqlCommand("SELECT * FROM ALFS_FILE WHERE ONMEDIASERVER = 'FALSE'", con));
                    // Fill opens and closes the connection itself. Because CleanupLocalData
                    // supplies a fresh DataSet per tenant, the rows land in Tables[0].
                    sqlDA.Fill(ds_DBFilesApp);
                }

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GetAppServerFilesFrom_DB() finished.", str_LogFileName);
            }
            catch (Exception ae)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in GetAppServerFilesFrom_DB() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Loads the media-server ALFS_FILE rows into ds_DBFilesMedia, with the same
        /// exit-on-failure behaviour as the app-server loader.
        /// </summary>
        private static void GetMediaServerFilesFrom_DB()
        {
            try
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GetMediaServerFilesFrom_DB() started.", str_LogFileName);

                using (SqlConnection con = new SqlConnection(str_ConnectionString))
                {
                    SqlDataAdapter sqlDA = new SqlDataAdapter(new SqlCommand("SELECT * FROM ALFS_FILE WHERE ONMEDIASERVER = 'TRUE'", con));
                    sqlDA.Fill(ds_DBFilesMedia);
                }

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GetMediaServerFilesFrom_DB() finished.", str_LogFileName);
            }
            catch (Exception ae)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in GetMediaServerFilesFrom_DB() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Builds the on-disk listing for the app server by walking every folder recorded in
        /// ALFS_FOLDER with ONMEDIASERVER = 'FALSE' and collecting every file beneath it.
        /// </summary>
        private static void GetAppServerFilesFrom_NTFS()
        {
            try
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GetAppServerFilesFrom_NTFS() started.", str_LogFileName);

                DataSet ds_ALFS_FOLDER = new DataSet();
                using (SqlConnection con = new SqlConnection(str_ConnectionString))
                {
                    SqlDataAdapter sqlDA = new SqlDataAdapter(new SqlCommand("Select * From ALFS_FOLDER Where ONMEDIASERVER = 'FALSE'", con));
                    sqlDA.Fill(ds_ALFS_FOLDER);
                }

                DataTable tb_ALFS_NTFS_FILES = new DataTable("ALFS_NTFS_FILES");
                tb_ALFS_NTFS_FILES.Columns.Add("FILEID");
                tb_ALFS_NTFS_FILES.Columns.Add("PATH");
                tb_ALFS_NTFS_FILES.Columns.Add("FILESIZE");
                tb_ALFS_NTFS_FILES.Columns.Add("NAME");

                if (ds_ALFS_FOLDER.Tables.Count > 0 && ds_ALFS_FOLDER.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds_ALFS_FOLDER.Tables[0].Rows.Count; i++)
                    {
                        // Folders recorded in the database but absent on disk are logged and
                        // skipped, so their files simply do not appear in the listing.
                        if (Directory.Exists(ds_ALFS_FOLDER.Tables[0].Rows[i]["PATH"].ToString()))
                        {
                            DirectoryInfo di = new DirectoryInfo(ds_ALFS_FOLDER.Tables[0].Rows[i]["PATH"].ToString());
                            // AllDirectories includes files in subfolders, and each file's own
                            // containing folder is kept as its PATH.
                            FileInfo[] files = di.GetFiles("*.*", SearchOption.AllDirectories);
                            
                            foreach (FileInfo file in files)
                            {
                                DataRow newRow = tb_ALFS_NTFS_FILES.NewRow();
                                // The disk file name is stored as the FILEID, so a database row
                                // matches a disk file only when the file is named by its id; NAME
                                // holds the same value.
                                newRow[0] = file.Name;
                                newRow[1] = file.DirectoryName;
                                newRow[2] = file.Length;
                                newRow[3] = file.Name;
                                tb_ALFS_NTFS_FILES.Rows.Add(newRow);
                            }
                        }
                        else
                        {
                            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "The directory path '" + ds_ALFS_FOLDER.Tables[0].Rows[i]["PATH"].ToString() + "' found in ALFS_FOLDER table does not exists on NTFS.", str_LogFileName);
                        }
                    }
                }

                // The table is added even when no folders or files were found, so later Select
                // calls on Tables[0] still have a table to query.
                ds_NTFSFilesApp.Tables.Add(tb_ALFS_NTFS_FILES);
                ds_NTFSFilesApp.AcceptChanges();

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GetAppServerFilesFrom_NTFS() finished.", str_LogFileName);
            }
            catch (Exception ae)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in GetAppServerFilesFrom_NTFS() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Builds the media-server listing by asking the media web service for the files in each
        /// relevant folder and loading its XML answer into an ALFS_NTFS_FILES table.
        /// </summary>
        private static void GetMediaServerFilesFrom_NTFS()
        {
            try
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GetMediaServerFilesFrom_NTFS() started.", str_LogFileName);

                DataSet ds_ALFS_FOLDER = new DataSet();
                using (SqlConnection con = new SqlConnection(str_ConnectionString))
                {
                    // Includes folders flagged for the media server, plus app-server folders that
                    // hold at least one file flagged for the media server.
                    SqlDataAdapter sqlDA = new SqlDataAdapter(new SqlCommand("Select * from ALFS_FOLDER Where (ONMEDIASERVER = 'TRUE') OR (ONMEDIASERVER = 'FALSE' AND PATH IN (SELECT DISTINCT(PATH) FROM ALFS_FILE WHERE ONMEDIASERVER = 'TRUE'))", con));
                    sqlDA.Fill(ds_ALFS_FOLDER);
                }

                DataTable tb_ALFS_NTFS_FILES = new DataTable("ALFS_NTFS_FILES");
                tb_ALFS_NTFS_FILES.Columns.Add("FILEID");
                tb_ALFS_NTFS_FILES.Columns.Add("PATH");
                tb_ALFS_NTFS_FILES.Columns.Add("FILESIZE");
                tb_ALFS_NTFS_FILES.Columns.Add("NAME");

                if (ds_ALFS_FOLDER.Tables.Count > 0 && ds_ALFS_FOLDER.Tables[0].Rows.Count > 0)
                {
                    String str_ResultXML = String.Empty;
                    // A one-element array because RetrieveAllFilesEx takes a list of paths; it is
                    // reused for each folder.
                    String[] str_Path = new String[1];
                    String str_ErrRetrieve = null;
                    XmlDocument doc_RetrievedFileList = null;
                    XmlNodeList files = null;

                    // A single proxy is created per call and reused for every folder.
                    ALMediaOperation objALMediaOperation = new ALMediaOperation();
                    objALMediaOperation.Url = str_MediaServerURL;
                    for (int i = 0; i < ds_ALFS_FOLDER.Tables[0].Rows.Count; i++)
                    {
                        str_Path[0] = ds_ALFS_FOLDER.Tables[0].Rows[i]["PATH"].ToString();
                        // Both values are reset for each folder, so a folder missing on the media
                        // server leaves no error text and no result XML, and adds nothing below.
                        str_ErrRetrieve = null; str_ResultXML = String.Empty;

                        // The proxy timeout is in milliseconds, so each service call may take up
                        // to one hour.
                        objALMediaOperation.Timeout = 3600000;
                        if (objALMediaOperation.IsFolderExists(str_Path[0].ToString()))
                        {
                            // An empty or null return value means success; the file list comes
                            // back through the ref string.
                            str_ErrRetrieve = objALMediaOperation.RetrieveAllFilesEx(str_Path, ref str_ResultXML);
                        }
                        else
                        {
                            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "The directory path '" + str_Path[0] + "' found in ALFS_FOLDER table does not exists on NTFS.", str_LogFileName);
                        }

                        if (String.IsNullOrEmpty(str_ErrRetrieve))
                        {
                            if (!String.IsNullOrEmpty(str_ResultXML))
                            {
                                doc_RetrievedFileList = new XmlDocument();
                                doc_RetrievedFileList.LoadXml(str_ResultXML);
                                // Expects FILES/FILE elements with FILEID, PATH and FILESIZE
                                // children. A missing child makes InnerText throw, which ends the
                                // process through the catch below.
                                files = doc_RetrievedFileList.SelectNodes("FILES/FILE");
                                foreach (XmlNode nd_file in files)
                                {
                                    DataRow newRow = tb_ALFS_NTFS_FILES.NewRow();
                                    newRow["FILEID"] = nd_file.SelectSingleNode("FILEID").InnerText;
                                    newRow["PATH"] = nd_file.SelectSingleNode("PATH").InnerText;
                                    newRow["FILESIZE"] = nd_file.SelectSingleNode("FILESIZE").InnerText;
                                    // As in the app-server listing, NAME is given the FILEID
                                    // value.
                                    newRow["NAME"] = nd_file.SelectSingleNode("FILEID").InnerText;
                                    tb_ALFS_NTFS_FILES.Rows.Add(newRow);
                                }
                            }
                        }
                        else
                        {
                            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Error Returned by ALMediaOperation.RetrieveAllFilesEx() for path " + str_Path[0] + ": " + str_ErrRetrieve, str_LogFileName);
                        }
                    }

                }

                // Added even when empty, so Tables[0] always exists for the parsing and backfill
                // steps.
                ds_NTFSFilesMedia.Tables.Add(tb_ALFS_NTFS_FILES);
                ds_NTFSFilesMedia.AcceptChanges();

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GetMediaServerFilesFrom_NTFS() finished.", str_LogFileName);
            }
            catch (Exception ae)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in GetMediaServerFilesFrom_NTFS() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs the parsing for the app server and then for the media server, adds the summary,
        /// writes the last report part and records the log path and the list of parts in the
        /// settings XML.
        /// </summary>
        private static void GenerateReportXML()
        {
            try
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GenerateReportXML() started.", str_LogFileName);

                // Both builders are shared by the two parsing passes: MultipleFileList carries XML
                // not yet written to a part, and sbFileList collects one REPORT entry per written
                // part.
                System.Text.StringBuilder MultipleFileList = new System.Text.StringBuilder(50);
                System.Text.StringBuilder sbFileList = new System.Text.StringBuilder(20);

                // The app pass must run first; the media pass continues in whatever part the app
                // pass left open, and its counters build on the app totals.
                ParsingLogic_NeedOptimization(ds_DBFilesApp, ds_NTFSFilesApp, true, ref MultipleFileList, "APPSERVER", ref sbFileList);
                ParsingLogic_NeedOptimization(ds_DBFilesMedia, ds_NTFSFilesMedia, false, ref MultipleFileList, "MEDIASERVER", ref sbFileList);

                // The counters were filled by the two parsing passes, so this summary must be
                // built after them.
                str_ReportContentApp.Append("<FILE_COUNTS>");

                str_ReportContentApp.Append("<APP_SERVER>");
                str_ReportContentApp.AppendFormat("<MARKASDELETED>{0}</MARKASDELETED>", d_MarkAsDeletedFile_App);
                str_ReportContentApp.AppendFormat("<MARKASDELETED_MISSING>{0}</MARKASDELETED_MISSING>", d_MarkAsDeletedFile_Missing_App);
                str_ReportContentApp.AppendFormat("<ORPHAN>{0}</ORPHAN>", d_OrphanFiles_App);
                str_ReportContentApp.Append("</APP_SERVER>");

                str_ReportContentApp.Append("<MEDIA_SERVER>");
                str_ReportContentApp.AppendFormat("<MARKASDELETED>{0}</MARKASDELETED>", d_MarkAsDeletedFile_Media);
                str_ReportContentApp.AppendFormat("<MARKASDELETED_MISSING>{0}</MARKASDELETED_MISSING>", d_MarkAsDeletedFile_Missing_Media);
                str_ReportContentApp.AppendFormat("<ORPHAN>{0}</ORPHAN>", d_OrphanFiles_Media);
                str_ReportContentApp.Append("</MEDIA_SERVER>");

                str_ReportContentApp.Append("</FILE_COUNTS>");

                // Space is reported per drive for marked-as-deleted files found on disk and for
                // orphans, each followed by its grand total.
                str_ReportContentApp.Append("<SPACE_CONSUMED>");

                // APPSERVER
                str_ReportContentApp.Append("<APP_SERVER>");

                // APPSERVER - MARKASDELETED files
                str_ReportContentApp.Append("<MARKASDELETED>");
                if (dict_FileSize_App.Count > 0)
                {
                    foreach (KeyValuePair<String, double?> dict_Pair in dict_FileSize_App)
                    {
                        // The cast cannot hit null, because AddFileSizeToDirectory only ever
                        // stores or adds real doubles. Sizes are rendered with one decimal place.
                        str_ReportContentApp.AppendFormat("<DRIVE NAME=\"{0}\" SIZE=\"{1}\" />", dict_Pair.Key, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize((Double)dict_Pair.Value, 1));
                    }
                    // The total comes from the per-category sum, not from the drives. For example,
                    // 100 bytes under C: and 50 bytes on a UNC path give DRIVE C = 100 but TOTAL =
                    // 150.
                    str_ReportContentApp.AppendFormat("<TOTAL>{0}</TOTAL>", MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(d_MarkAsDeletedFileSize_App, 1));
                }
                else
                {
                    // An empty category gets the literal text instead of DRIVE elements, and the
                    // same rule applies to the other three blocks.
                    str_ReportContentApp.Append("No Data");
                }
                str_ReportContentApp.Append("</MARKASDELETED>");

                // APPSERVER - ORPHAN files
                str_ReportContentApp.Append("<ORPHAN>");
                if (dict_FileSize_Orphan_App.Count > 0)
                {
                    foreach (KeyValuePair<String, double?> dict_Pair in dict_FileSize_Orphan_App)
                    {
                        str_ReportContentApp.AppendFormat("<DRIVE NAME=\"{0}\" SIZE=\"{1}\" />", dict_Pair.Key, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize((Double)dict_Pair.Value, 1));
                    }
                    str_ReportContentApp.AppendFormat("<TOTAL>{0}</TOTAL>", MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(d_OrphanFileSize_App, 1));
                }
                else
                {
                    str_ReportContentApp.Append("No Data");
                }
                str_ReportContentApp.Append("</ORPHAN>");

                str_ReportContentApp.Append("</APP_SERVER>");

                // MEDIASERVER
                str_ReportContentApp.Append("<MEDIA_SERVER>");

                // MEDIASERVER - MARKASDELETED files
                str_ReportContentApp.Append("<MARKASDELETED>");
                if (dict_FileSize_Media.Count > 0)
                {
                    foreach (KeyValuePair<String, double?> dict_Pair in dict_FileSize_Media)
                    {
                        str_ReportContentApp.AppendFormat("<DRIVE NAME=\"{0}\" SIZE=\"{1}\" />", dict_Pair.Key, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize((Double)dict_Pair.Value, 1));
                    }
                    str_ReportContentApp.AppendFormat("<TOTAL>{0}</TOTAL>", MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(d_MarkAsDeletedFileSize_Media, 1));
                }
                else
                {
                    str_ReportContentApp.Append("No Data");
                }
                str_ReportContentApp.Append("</MARKASDELETED>");

                // MEDIASERVER - ORPHAN files
                str_ReportContentApp.Append("<ORPHAN>");
                if (dict_FileSize_Orphan_Media.Count > 0)
                {
                    foreach (KeyValuePair<String, double?> dict_Pair in dict_FileSize_Orphan_Media)
                    {
                        str_ReportContentApp.AppendFormat("<DRIVE NAME=\"{0}\" SIZE=\"{1}\" />", dict_Pair.Key, MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize((Double)dict_Pair.Value, 1));
                    }
                    str_ReportContentApp.AppendFormat("<TOTAL>{0}</TOTAL>", MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.ConvertToUserFriendlySize(d_OrphanFileSize_Media, 1));
                }
                else
                {
                    str_ReportContentApp.Append("No Data");
                }
                str_ReportContentApp.Append("</ORPHAN>");
                str_ReportContentApp.Append("</MEDIA_SERVER>");

                str_ReportContentApp.Append("</SPACE_CONSUMED>");

                XmlDocument xmlMOMDiagnosticUtilitySettings = new XmlDocument();
                xmlMOMDiagnosticUtilitySettings.Load(str_MOMDiagnosticUtilitySettingsXMLPath);

                // This node exists because InitializeSetup created or found the tenant entry and
                // saved it before this reload.
                XmlNode currNode = xmlMOMDiagnosticUtilitySettings.SelectSingleNode("CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='" + str_Tenant + "']/CLEANUP_LOGFILE");
                currNode.InnerText = str_LogFileName;

                currNode = xmlMOMDiagnosticUtilitySettings.SelectSingleNode("CONFIGURATION/TENANTLIST/TENANT[TENANTNAME='" + str_Tenant + "']/CLEANUP_REPORT");
                // The XML still held after both passes forms the final part, numbered PrevFileNo;
                // it is the only part that also carries the summary.
                if (MultipleFileList.Length > 0)
                {
                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Start writing Report File: " + str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", str_LogFileName);

                    byte[] data = null;
                    FileStream stream = null;
                    data = System.Text.Encoding.UTF8.GetBytes("<REPORT>" + MultipleFileList.ToString() + str_ReportContentApp.ToString() + "</REPORT>");
                    // CreateNew throws if a part with this name already exists, and the catch then
                    // ends the process.
                    stream = new FileStream(str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", FileMode.CreateNew);
                    stream.Write(data, 0, data.Length);
                    stream.Close();

                    MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End writing Report File: " + str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", str_LogFileName);

                    // The final part is listed after any parts the parsing passes already wrote,
                    // so ORDER values run 0, 1, 2 and so on.
                    sbFileList.AppendFormat("<REPORT ORDER='{0}'>{1}</REPORT>", PrevFileNo, str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml");
                }

                // InnerXml replaces any earlier list for this tenant with the REPORT entries of
                // this run.
                currNode.InnerXml = sbFileList.ToString();

                xmlMOMDiagnosticUtilitySettings.Save(str_MOMDiagnosticUtilitySettingsXMLPath);

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "GenerateReportXML() started.", str_LogFileName);
            }
            catch (Exception ae)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in GenerateReportXML() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Adds a size to the bucket of the path's drive letter. UNC paths (leading backslash or
        /// "//") are ignored. For a path like "d:\files", the text before the first colon,
        /// upper-cased, gives key "D".
        /// </summary>
        private static void AddFileSizeToDirectory(Dictionary<String, double?> dir, String strPath, double dSize)
        {
            try
            {
                if (!strPath.StartsWith("\\") && !strPath.StartsWith("//"))
                {
                    // If there is no colon, IndexOf returns -1 and Substring throws. The catch
                    // logs it, and the size is left out of the per-drive figures only.
                    String strDriveLetter = strPath.Substring(0, strPath.IndexOf(":"));
                    // A path that begins with a colon gives an empty letter and is skipped.
                    if (!String.IsNullOrEmpty(strDriveLetter))
                    {
                        strDriveLetter = strDriveLetter.ToUpper();
                        if (dir.ContainsKey(strDriveLetter))
                        {
                            // The first size for a drive creates the key; later sizes are added,
                            // so 100 then 50 on "C" leave 150.
                            dir[strDriveLetter] = dir[strDriveLetter] + dSize;
                        }
                        else
                        {
                            dir.Add(strDriveLetter, dSize);
                        }
                    }
                }
            }
            catch (Exception ae)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in AddFileSizeToDirectory() for each drive :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
            }
        }

        /// <summary>
        /// Adds a size to one of the six per-category totals chosen by FileType; any other value
        /// changes nothing.
        /// </summary>
        private static void AddFileSizeToDirectory(FileType dir, double dSize)
        {
            try
            {
                switch (dir)
                {
                    case FileType.AppServer:
                        d_MarkAsDeletedFileSize_App = d_MarkAsDeletedFileSize_App + dSize;
                        break;
                    case FileType.AppServerMissing:
                        d_MarkAsDeletedFileSize_Missing_App = d_MarkAsDeletedFileSize_Missing_App + dSize;
                        break;
                    case FileType.AppServerOrphan:
                        d_OrphanFileSize_App = d_OrphanFileSize_App + dSize;
                        break;
                    case FileType.MediaServer:
                        d_MarkAsDeletedFileSize_Media = d_MarkAsDeletedFileSize_Media + dSize;
                        break;
                    case FileType.MediaServerMissing:
                        d_MarkAsDeletedFileSize_Missing_Media = d_MarkAsDeletedFileSize_Missing_Media + dSize;
                        break;
                    case FileType.MediaServerOrphan:
                        d_OrphanFileSize_Media = d_OrphanFileSize_Media + dSize;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ae)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in AddFileSizeToDirectory() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
            }
        }

        /// <summary>
        /// Writes the XML rows for one server type: first the database rows marked as deleted, then
        /// the disk files with no database row. Before each record it checks whether RecCount has
        /// crossed into a new part. If so, it closes the open elements, writes the part to disk,
        /// lists it in sbFileList and reopens the same elements in an emptied buffer.
        /// </summary>
        private static void ParsingLogic_NeedOptimization(DataSet ds_DBFiles, DataSet ds_NTFS_Files, bool bIsAppServer, ref System.Text.StringBuilder MultipleFileList, String ServerType, ref System.Text.StringBuilder sbFileList)
        {            
            System.Text.StringBuilder strFileData = new System.Text.StringBuilder(100);
            int nFileNo = 0;
            double dFileSize = 0;
            int nTotalRecordCount = 0;
            DataRow[] searchedDBFile = null;
            try
            {

                if (ServerType.Equals("APPSERVER"))
                {
                    strFileData.Append("<APP_SERVER_FILES>");
                }
                else
                {
                    strFileData.Append("<MEDIA_SERVER_FILES>");
                }

                strFileData.Append("<MARKASDELETEDFILES>");

                // A NULL MARKASDELETED counts as '0', so only rows explicitly set to '1' are
                // listed.
                var RowsToBeDeleted = ds_DBFiles.Tables[0].Select("ISNULL(MARKASDELETED,'0') = '1'");

                foreach (DataRow RowToBeDeleted in RowsToBeDeleted)
                {
                    // Example: with PrevFileNo 0, the record at RecCount 10000 gives part 1, so
                    // part 0 is written with records 0 to 9999 before this record is added.
                    nFileNo = RecCount / ThresholdLimit;
                    if (nFileNo > PrevFileNo)
                    {

                        strFileData.Append("</MARKASDELETEDFILES>");
                        if (ServerType.Equals("APPSERVER"))
                        {
                            strFileData.Append("</APP_SERVER_FILES>");
                        }
                        else
                        {
                            strFileData.Append("</MEDIA_SERVER_FILES>");
                        }
                        // MultipleFileList may already hold the closed fragment of the app pass,
                        // so a part written during the media pass can contain both server
                        // sections.
                        MultipleFileList.Append(strFileData);

                        MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Start writing Report File: " + str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", str_LogFileName);

                        byte[] data = null;
                        FileStream stream = null;
                        // Intermediate parts hold only file rows; the summary goes only into the
                        // final part written by GenerateReportXML.
                        data = System.Text.Encoding.UTF8.GetBytes("<REPORT>" + MultipleFileList.ToString() + "</REPORT>");
                        stream = new FileStream(str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", FileMode.CreateNew);
                        stream.Write(data, 0, data.Length);
                        stream.Close();

                        MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End writing Report File: " + str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", str_LogFileName);

                        sbFileList.AppendFormat("<REPORT ORDER='{0}'>{1}</REPORT>", PrevFileNo, str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml");

                        // Both buffers are emptied and the open elements restarted, so the next
                        // part is again well-formed once it is closed.
                        MultipleFileList.Remove(0, MultipleFileList.Length);
                        strFileData.Remove(0, strFileData.Length);                        
                        if (ServerType.Equals("APPSERVER"))
                        {
                            strFileData.Append("<APP_SERVER_FILES>");
                        }
                        else
                        {
                            strFileData.Append("<MEDIA_SERVER_FILES>");
                        }
                        strFileData.Append("<MARKASDELETEDFILES>");
                        PrevFileNo = nFileNo;
                    }

                    searchedDBFile = null;
                    // The first column of the database row is looked up as FILEID in the disk
                    // listing.
                    searchedDBFile = ds_NTFS_Files.Tables[0].Select("FILEID = '" + RowToBeDeleted[0].ToString() + "'");

                    // When the file is found, MISSING is "0" and the size comes from the disk
                    // listing, as does the path used for the drive bucket.
                    if (searchedDBFile.Length > 0)
                    {
                        strFileData.AppendFormat("<FILE MISSING=\"{5}\"><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><OBJECTID>{3}</OBJECTID><SCHEMAID>{4}</SCHEMAID>",
                                            RowToBeDeleted["FILEID"],
                                            ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(RowToBeDeleted["PATH"].ToString()),                                                         
                                            searchedDBFile[0]["FILESIZE"],
                                            RowToBeDeleted["OBJECTID"],
                                            RowToBeDeleted["SCHEMAID"],                                            
                                            "0");
                        strFileData.AppendFormat("<NAME>{0}</NAME></FILE>", ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(RowToBeDeleted["NAME"].ToString()));
                        

                        if (bIsAppServer)
                        {
                            d_MarkAsDeletedFile_App = d_MarkAsDeletedFile_App + 1;                            
                            AddFileSizeToDirectory(dict_FileSize_App, searchedDBFile[0]["PATH"].ToString(), Convert.ToDouble(searchedDBFile[0]["FILESIZE"]));
                            AddFileSizeToDirectory(FileType.AppServer, Convert.ToDouble(searchedDBFile[0]["FILESIZE"]));
                        }
                        else
                        {
                            d_MarkAsDeletedFile_Media = d_MarkAsDeletedFile_Media + 1;
                            AddFileSizeToDirectory(dict_FileSize_Media, searchedDBFile[0]["PATH"].ToString(), Convert.ToDouble(searchedDBFile[0]["FILESIZE"]));
                            AddFileSizeToDirectory(FileType.MediaServer, Convert.ToDouble(searchedDBFile[0]["FILESIZE"]));
                        }
                    }
                    else
                    {
                        dFileSize = 0.00;
                        // When the file is not on disk, the database size is used. A value that
                        // cannot be parsed counts as 0 in the totals, while the raw value is still
                        // written into SIZE.
                        if (!double.TryParse(RowToBeDeleted["FILESIZE"].ToString(), out dFileSize))
                        {
                            dFileSize = 0.00;
                        }

                        strFileData.AppendFormat("<FILE MISSING=\"{5}\"><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><OBJECTID>{3}</OBJECTID><SCHEMAID>{4}</SCHEMAID>",
                                            RowToBeDeleted["FILEID"],
                                            ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(RowToBeDeleted["PATH"].ToString()),
                                            RowToBeDeleted["FILESIZE"],
                                            RowToBeDeleted["OBJECTID"],
                                            RowToBeDeleted["SCHEMAID"],
                                            "1");
                        strFileData.AppendFormat("<NAME>{0}</NAME></FILE>", ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(RowToBeDeleted["NAME"].ToString()));

                        if (bIsAppServer)
                        {
                            d_MarkAsDeletedFile_Missing_App = d_MarkAsDeletedFile_Missing_App + 1;
                            AddFileSizeToDirectory(dict_FileSize_Missing_App, RowToBeDeleted["PATH"].ToString(), dFileSize);
                            AddFileSizeToDirectory(FileType.AppServerMissing, dFileSize);
                        }
                        else
                        {
                            d_MarkAsDeletedFile_Missing_Media = d_MarkAsDeletedFile_Missing_Media + 1;
                            AddFileSizeToDirectory(dict_FileSize_Missing_Media, RowToBeDeleted["PATH"].ToString(), dFileSize);
                            AddFileSizeToDirectory(FileType.MediaServerMissing, dFileSize);
                        }
                    }
                    
                    // Only written records advance RecCount, which drives the part splitting.
                    RecCount++;
                }

                // An empty MARKASDELETEDFILES element gets the text "No Data" instead of FILE
                // rows.
                if (RowsToBeDeleted.Count() == 0)
                {
                    strFileData.Append("No Data");
                }

                strFileData.Append("</MARKASDELETEDFILES>");

                // Snapshot taken before the orphan loop; if RecCount is unchanged afterwards, no
                // orphan was written.
                nTotalRecordCount = RecCount;

                strFileData.Append("<ORPHANFILES>");

                // The NTFS loaders always add a table, so this guard only protects against a
                // dataset that was never filled.
                if (ds_NTFS_Files.Tables.Count > 0)
                {
                    foreach (DataRow itm_Orphan in ds_NTFS_Files.Tables[0].Rows)
                    {
                        // The split check runs for every disk row, but RecCount grows only when an
                        // orphan is written, so non-orphans never start a new part.
                        nFileNo = RecCount / ThresholdLimit;
                        if (nFileNo > PrevFileNo)
                        {
                            strFileData.Append("</ORPHANFILES>");
                            if (ServerType.Equals("APPSERVER"))
                            {
                                strFileData.Append("</APP_SERVER_FILES>");
                            }
                            else
                            {
                                strFileData.Append("</MEDIA_SERVER_FILES>");
                            }
                            MultipleFileList.Append(strFileData);

                            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "Start writing Report File: " + str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", str_LogFileName);

                            byte[] data = null;
                            FileStream stream = null;
                            data = System.Text.Encoding.UTF8.GetBytes("<REPORT>" + MultipleFileList.ToString() + "</REPORT>");
                            stream = new FileStream(str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", FileMode.CreateNew);
                            stream.Write(data, 0, data.Length);
                            stream.Close();

                            MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End writing Report File: " + str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml", str_LogFileName);

                            sbFileList.AppendFormat("<REPORT ORDER='{0}'>{1}</REPORT>", PrevFileNo, str_ReportFileName + "_" + (PrevFileNo).ToString() + ".xml");

                            MultipleFileList.Remove(0, MultipleFileList.Length);
                            strFileData.Remove(0, strFileData.Length);
                            if (ServerType.Equals("APPSERVER"))
                            {
                                strFileData.Append("<APP_SERVER_FILES>");
                            }
                            else
                            {
                                strFileData.Append("<MEDIA_SERVER_FILES>");
                            }
                            strFileData.Append("<ORPHANFILES>");
                            PrevFileNo = nFileNo;
                        }

                        searchedDBFile = null;
                        long lParse = 0;
                        // A numeric disk FILEID is matched on both FILEID and PATH, with
                        // apostrophes doubled for the filter. Any other name is looked up as
                        // FILEID '0', so a file such as "readme.txt" counts as an orphan unless
                        // some row has FILEID 0.
                        if (long.TryParse(itm_Orphan[0].ToString(), out lParse))
                        {
                            // The PATH must equal the folder path exactly as the disk listing
                            // reports it.
                            searchedDBFile = ds_DBFiles.Tables[0].Select("FILEID = '" + itm_Orphan[0].ToString() + "' and PATH = '" + itm_Orphan[1].ToString().Replace("'","''") + "'");
                        }
                        else
                        {
                            searchedDBFile = ds_DBFiles.Tables[0].Select("FILEID = '0'");
                        }

                        // A disk file with no matching database row is written as an orphan with
                        // FILEMISSING 0.
                        if (searchedDBFile.Length == 0)
                        {
                                strFileData.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><SIZE>{2}</SIZE><FILEMISSING>0</FILEMISSING><NAME>{3}</NAME></FILE>",
                                               ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(itm_Orphan["FILEID"].ToString()),
                                               ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(itm_Orphan["PATH"].ToString()),                                               
                                               itm_Orphan["FILESIZE"],                                               
                                               ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(itm_Orphan["NAME"].ToString()));

                                if (bIsAppServer)
                                {
                                    d_OrphanFiles_App = d_OrphanFiles_App + 1;                                    
                                    AddFileSizeToDirectory(dict_FileSize_Orphan_App, itm_Orphan["PATH"].ToString(), Convert.ToDouble(itm_Orphan["FILESIZE"]));
                                    AddFileSizeToDirectory(FileType.AppServerOrphan, Convert.ToDouble(itm_Orphan["FILESIZE"]));
                                }
                                else
                                {
                                    d_OrphanFiles_Media = d_OrphanFiles_Media + 1;                                    
                                    AddFileSizeToDirectory(dict_FileSize_Orphan_Media, itm_Orphan["PATH"].ToString(), Convert.ToDouble(itm_Orphan["FILESIZE"]));
                                    AddFileSizeToDirectory(FileType.MediaServerOrphan, Convert.ToDouble(itm_Orphan["FILESIZE"]));
                                }

                                RecCount++;
                        }
                    }
                }

                // Equal counts mean no orphan row was written, so the element gets "No Data".
                if (nTotalRecordCount == RecCount)
                {
                    strFileData.Append("No Data");
                }

                strFileData.Append("</ORPHANFILES>");
                if (ServerType.Equals("APPSERVER"))
                {
                    strFileData.Append("</APP_SERVER_FILES>");
                }
                else
                {
                    strFileData.Append("</MEDIA_SERVER_FILES>");
                }
                // The last, unfinished fragment stays in MultipleFileList for the next pass or for
                // GenerateReportXML to write out.
                MultipleFileList.Append(strFileData);

            }
            catch (Exception ae)
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in ParsingLogic_NeedOptimization() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "End()", str_LogFileName);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Finds database rows whose FILESIZE is NULL or 0, looks up the same FILEID in the disk
        /// listing and writes the disk size back to ALFS_FILE with parameterised UPDATE statements
        /// sent in batches.
        /// </summary>
        private static void UpdateFileSizeData(DataSet ds_FilesFromDB, DataSet ds_FilesFromNTFS)
        {
            DataRow[] rows_NullFileSize = null;
            System.Text.StringBuilder str_update = new System.Text.StringBuilder();
            List<SqlParameter> list_UpdateParams = new List<SqlParameter>();
            Int32 nUpdatedRecCount = 0;
            Int32 count = 0;
            DataRow[] matchedRow = null;
            SqlConnection sqlConnec = null;
            SqlCommand sqlComm = null;
            try
            {
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "UpdateFileSizeData() started.", str_LogFileName);

                // Rows with no size or a zero size are both treated as needing a size.
                rows_NullFileSize = ds_FilesFromDB.Tables[0].Select("(FILESIZE IS NULL) OR (FILESIZE = 0)");
                if (rows_NullFileSize != null && rows_NullFileSize.Length > 0)
                {
                    // The connection is opened only when there is something to update; with no
                    // rows, the loop below does not run.
                    sqlConnec = new SqlConnection(str_ConnectionString);
                    sqlConnec.Open();
                }

                foreach (DataRow itm_Row in rows_NullFileSize)
                {
                    count++;
                    nUpdatedRecCount++;
                    matchedRow = null;
                    matchedRow = ds_FilesFromNTFS.Tables[0].Select("FILEID = '" + itm_Row["FILEID"].ToString() + "'");
                    if (matchedRow.Length > 0)
                    {
                        // Each statement uses two parameters, so half the list length gives the
                        // next number. After two queued updates the list holds 4 parameters and
                        // the next pair is @FileSize2/@FileId2.
                        int nParamNo = list_UpdateParams.Count / 2;
                        str_update.AppendFormat("UPDATE [ALFS_FILE] SET [FILESIZE] = @FileSize{0} WHERE [FILEID] = @FileId{0};", nParamNo);
                        // The first matching disk row supplies the size, passed as its string
                        // text.
                        list_UpdateParams.Add(new SqlParameter("@FileSize" + nParamNo.ToString(), (object)matchedRow[0]["FILESIZE"].ToString()));
                        list_UpdateParams.Add(new SqlParameter("@FileId" + nParamNo.ToString(), itm_Row["FILEID"]));
                    }

                    // A batch is sent after every 1000 rows examined, matched or not, and after
                    // the last row. With 2500 rows it is sent at 1000, 2000 and 2500.
                    if (count == 1000 || nUpdatedRecCount >= rows_NullFileSize.Length)
                    {
                        // A batch with no matches sends nothing; the parameter numbering starts
                        // again at 0 after each send because the list is cleared.
                        if (str_update.Length > 0)
                        {
                            sqlComm = new SqlCommand(str_update.ToString());
                            sqlComm.Connection = sqlConnec;
                            sqlComm.Parameters.AddRange(list_UpdateParams.ToArray());
                            // A batch holds at most 1000 statements and 2000 parameters, which
                            // stays within SQL Server's limit of 2100 parameters per request.
                            sqlComm.ExecuteNonQuery();
                            str_update = new System.Text.StringBuilder();
                            list_UpdateParams.Clear();
                        }
                        count = 0;
                    }
                }

                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Information, "UpdateFileSizeData() ended.", str_LogFileName);
            }
            catch (Exception ae)
            {
                // Errors are only logged here, so the report is still generated from the datasets
                // already loaded.
                MOMDiagnosticCommonFunctions.MOMDiagnosticCommonFunctions.WriteLog(MOMDiagnosticCommonFunctions.LogType.Error, "Exception occured in UpdateFileSizeData() :" + ae.StackTrace.ToString() + "  " + ae.Message.ToString() + "  " + ae.Source, str_LogFileName);
            }
            finally
            {
                // The connection is opened only when there were rows, so it is closed only if it
                // exists.
                if (sqlConnec != null)
                {
                    sqlConnec.Close();
                }
            }
        }

        //Clean local data set
        private static void CleanupLocalData()
        {
            str_ConnectionString = string.Empty;
            str_ReportFileName = string.Empty;
            // A new builder, so the next tenant's summary does not include this tenant's content.
            str_ReportContentApp = new System.Text.StringBuilder();
            str_Tenant = string.Empty;
            str_TenantFolder = string.Empty;
            str_TenantXMLPath = string.Empty;
            str_MountPointPath = string.Empty;
            str_MediaServerURL = string.Empty;
            // New datasets ensure the next Fill and table Add create Tables[0] for the new tenant
            // instead of adding a second table.
            ds_DBFilesApp = new DataSet();
            ds_DBFilesMedia = new DataSet();
            ds_NTFSFilesApp = new DataSet();
            ds_NTFSFilesMedia = new DataSet();
            d_MarkAsDeletedFile_App = 0.00;
            d_MarkAsDeletedFile_Missing_App = 0.00;
            d_OrphanFiles_App = 0.00;
            d_MarkAsDeletedFile_Media = 0.00;
            d_MarkAsDeletedFile_Missing_Media = 0.00;
            d_OrphanFiles_Media = 0.00;
            // New dictionaries drop this tenant's drive keys, so drive sizes do not carry over
            // between tenants.
            dict_FileSize_App = new Dictionary<String, double?>();
            dict_FileSize_Missing_App = new Dictionary<String, double?>();
            dict_FileSize_Orphan_App = new Dictionary<String, double?>();
            dict_FileSize_Media = new Dictionary<String, double?>();
            dict_FileSize_Missing_Media = new Dictionary<String, double?>();
            dict_FileSize_Orphan_Media = new Dictionary<String, double?>();
            d_MarkAsDeletedFileSize_App = 0.00;
            d_MarkAsDeletedFileSize_Missing_App = 0.00;
            d_OrphanFileSize_App = 0.00;
            d_MarkAsDeletedFileSize_Media = 0.00;
            d_MarkAsDeletedFileSize_Missing_Media = 0.00;
            d_OrphanFileSize_Media = 0.00;
        }
    }
}
