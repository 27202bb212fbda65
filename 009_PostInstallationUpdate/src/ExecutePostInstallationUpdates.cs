/*
 * Rewrites installed configuration files after an update so that placeholder tokens and host names
 * match the deployment recorded in the registry and the migration configuration. The constructor
 * loads the installed version into fields and into shared static properties. ExcuteUpdates then
 * either hands off to ExecutePostInstallationUpdatesForRelease or runs the per-component update
 * methods in a fixed order. Most of those methods follow one pattern: read component flags ("1"
 * means installed), read machine entries, load a file as text, replace tokens and write it back.
 * Failures inside one file are logged and skipped, while an exception escaping ExcuteUpdates
 * aborts the installer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Net;
using Welbeza;
using System.EnterpriseServices.Internal;
using PostInstallationUpdate;

namespace PostInstallationUpdate
{
    /// <summary>
    /// Keeps the installed version and the component flags as string fields that every method
    /// shares. Several methods overwrite the same flag fields from the registry, so a flag's value
    /// depends on which method ran last. Callers construct the class, which loads the version, and
    /// then call ExcuteUpdates once; the private methods rely on the version fields being set by
    /// the constructor.
    /// </summary>
    class ExecutePostInstallationUpdates
    {
        #region Global Variables

        /// <summary>
        /// Component flags are compared with "1" for installed and, in a few checks, with "0". They
        /// start null, so every check fails until CheckForInstalledComponents or a direct registry
        /// read fills them. CheckForInstalledComponents fills most of them from one hashtable,
        /// while other methods read single flags straight from the registry into these same fields.
        /// </summary>
        private string IsBussinessEventsServerInstalled;
        private string IsCatalogerInstalled;
        /// <summary>
        /// Set by CheckForInstalledComponents and also by the registry reads in
        /// UpdateMediaRequestRouterXML and UpdateWelbezaQueueMgrConfigXML; whichever ran last
        /// decides the value seen later.
        /// </summary>
        private string IsFLVGeneratorInstalled;
        private string IsImageProcessorMediaPRocessorInstalled;
        private string IsIndesignMediaProcessorInstalled;
        /// <summary>
        /// Written from the registry in UpdateAL_MSMQManagerServiceConfigFiles, which runs before
        /// CheckForInstalledComponents, so the later web.config pass sees the hashtable value
        /// instead.
        /// </summary>
        private string IsMediaServerInstalled;
        /// <summary>
        /// Set only by direct registry reads, in UpdateMediaRequestRouterXML and
        /// UpdateSolutionAndWebServiceWebConfigFile, each of which overwrites the value left by the
        /// other.
        /// </summary>
        private string IsMediaStreamingInstalled;
        private string IsMSOfficeProcessorInstalled;
        /// <summary>
        /// Written by CheckForInstalledComponents, CreateRegistryKeyForExternalAccess and
        /// CopyFilesOnSharedDrive; the Solutions blocks of the web.config pass read whichever value
        /// was written last.
        /// </summary>
        private string IsSolutionInstalled;
        /// <summary>
        /// Written by UpdateAL_ALBackOfficeServiceConfigFiles, CheckForInstalledComponents and
        /// CopyFilesOnSharedDrive; each write replaces the previous value, and the checks against
        /// "0" and "1" in the web.config pass use the latest one.
        /// </summary>
        private string IsWebServiceInstalled;
        /// <summary>
        /// Version parts are kept as strings and compared as exact text, for example MajorNumber
        /// "6", MinorNumber "0_R13" and UpdateNumber "7"; a value such as "07" would match none of
        /// the version branches. They also make up the backup file list name in
        /// CopyFilesOnSharedDrive.
        /// </summary>
        private string MajorNumber; //Major version of MigrationUtility
        private string MinorNumber; //Minor version of MigrationUtility
        private string UpdateNumber;//Update version of MigrationUtility

        #endregion
        #region Constructor

        /// <summary>
        /// Fills the three version fields through ref parameters, then copies them to
        /// MigrationCommon's static properties so code reading those properties sees the same
        /// version. Any exception, including a failed version read, reaches the caller, so no
        /// instance exists and ExcuteUpdates can never run with unset version fields.
        /// </summary>
        public ExecutePostInstallationUpdates()
        {
            try
            {
                // The version is read before anything else because every branch in ExcuteUpdates
                // and the backup list name depend on these three values.
                MigrationCommonWS.MigrationCommon.getInstallationVersion(ref MajorNumber, ref MinorNumber, ref UpdateNumber);
                MigrationCommonWS.MigrationCommon.MajorNumber = MajorNumber;
                MigrationCommonWS.MigrationCommon.MinorNumber = MinorNumber;
                MigrationCommonWS.MigrationCommon.UpdateNumber = UpdateNumber;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region ExcuteUpdates

        /// <summary>
        /// This function will be  used to execute updates for all releases.
        /// </summary>
        public void ExcuteUpdates()
        {
            // Drives the whole update. For UpdateNumber "0", or for major 6 with minor "0_R14", it
            // only creates the external-access registry keys and delegates to
            // ExecutePostInstallationUpdatesForRelease. Otherwise it installs the OpenXml
            // assembly, runs the per-component updates in sequence and, for a load-balanced
            // layout, copies configuration files to the shared base path. Example: version 6 /
            // 0_R11 / 2 runs both 0_R11 U2 blocks plus all unconditional updates, while 6 / 0_R12
            // / 1 runs only the unconditional ones.
            XPathNavigator xpCurrentNode = null;
            string strInstallationDir = null;
            string strBasePath = null;
            bool IsInstallationLoadBalanced = false;
            // The update methods wrap their file work in their own try blocks, so one failing file
            // is logged and the next update still runs. Exceptions thrown outside those blocks,
            // such as the registry reads at the top of UpdateMediaRequestRouterXML or in
            // CreateRegistryKeyForExternalAccess, reach the catch below and abort the installer.
            try
            {
                //Write messages to Log File
                MigrationCommonWS.MigrationCommon.WriteToGlobalLog("**************************Execute Post Installation Updates*****************************");
                MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Execution of Updates started.");
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Execution of Updates started.");

                // Compared as text, so only the exact string "0" takes the else branch; a null
                // UpdateNumber also enters this branch.
                if (UpdateNumber != "0")
                {
                    // Both paths are fetched once here and compared further down to decide whether
                    // the layout is load balanced.
                    strInstallationDir = MigrationCommonWS.MigrationCommon.GetInstallationDir();
                    strBasePath = MigrationCommonWS.MigrationCommon.GetBasePath();

                    //Install Document Format Open XML DLL to the destination machine to GAC
                    InstallDLLToGAC("DocumentFormat.OpenXml.dll");
                                       

                    // An R14 install takes the same route as update "0": registry keys first, then
                    // the release-specific updater, and none of the per-component edits below run
                    // for it.
                    if (MajorNumber == "6" && MinorNumber == "0_R14")
                    {
                        CreateRegistryKeyForExternalAccess();
                        ExecutePostInstallationUpdatesForRelease release = null;
                        release = new ExecutePostInstallationUpdatesForRelease();
                        release.ExecuteUpdatesForRelease();
                    }                 

                    else
                    {
                        //Update Cataloger and file watcher configuration files from 6.0 R11 SP2 onwards
                        if (MajorNumber == "6" && MinorNumber == "0_R11" && UpdateNumber == "2")
                        {
                            // Both the Cataloger/FileWatcher edit and the Dashboard edit run only
                            // for exactly 6 / 0_R11 / 2; any other 0_R11 update number skips them.
                            UpdateCatalogerAndFileWatcherConfigFiles();
                            UpdateDashboardConfigFile();
                        }

                        //Update Cataloger Configuration files
                        if (MajorNumber == "6" && MinorNumber == "0_R13" && UpdateNumber == "7")
                        {
                            // Only 6 / 0_R13 / 7 rewrites Cataloger.exe.Config through this
                            // method; the MSMQ manager update below applies the same version test
                            // to fill its own same-network flags.
                            UpdateCatalogerConfigFiles();
                        }

                        //Update ALMSMQManagerService config files
                        UpdateAL_MSMQManagerServiceConfigFiles();

                        //Update ALNTFSMonitoring service config files
                        UpdateALNTFSMonitoringServiceConfigFile();

                        //Update ALBackOffice service config files
                        UpdateAL_ALBackOfficeServiceConfigFiles();

                        //Update Solutions and WebServices' web.config
                        UpdateSolutionAndWebServiceWebConfigFile();

                        //Update MediaRequestRouter.xml
                        UpdateMediaRequestRouterXML();

                        // The queue manager file is edited in place on the shared base path, so
                        // this step does not depend on the shared-drive copy that follows.
                        if (MajorNumber == "6" && MinorNumber == "0_R11" && UpdateNumber == "2")
                        {
                            //Update Queue Manager config files for 6.0_R11_U2 onwards
                            UpdateWelbezaQueueMgrConfigXML();
                        }
                        
                        //If Installation is Load balanced, copy files on shared drive
                        if (strInstallationDir == strBasePath)
                        {
                            // Identical installation directory and base path mean a single-machine
                            // layout. Any difference, including one only in letter case because ==
                            // is case-sensitive, is treated as load balanced.
                            IsInstallationLoadBalanced = false;
                        }
                        else
                        {
                            IsInstallationLoadBalanced = true;
                        }

                        // The copy runs after all edits above, so files under Configuration\XML
                        // that it copies are taken in their edited form.
                        if (IsInstallationLoadBalanced)
                        {
                            CopyFilesOnSharedDrive(xpCurrentNode);
                        }
                        else
                        {
                            MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Files were not copied to Shared Drive as installation is not load balanced");
                        }
                    }
                }
                else
                {
                    // Same handoff as the R14 branch: for update "0" none of the per-component
                    // edits in this class run.
                    CreateRegistryKeyForExternalAccess();
                    ExecutePostInstallationUpdatesForRelease release = null;
                    release = new ExecutePostInstallationUpdatesForRelease();
                    release.ExecuteUpdatesForRelease();
                }
                MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Execution of Updates completed.");
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Execution of Updates completed.");
            }
            catch (Exception ex)
            {
                // The global log records the abort, the error XML is written through
                // WriteErrorToNTFS, and AbortInstaller receives the exception message.
                MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Exception occurred while Executing Updates.Hence, aborting installer.");
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                MigrationCommonWS.MigrationCommon.AbortInstaller(ex.Message);
            }
        }

        #endregion

        #region CopyFilesOnSharedDrive

        /// <summary>
        /// CopyFilesOnSharedDrive
        /// </summary>
        /// <param name="xpCurrentNode"></param>
        private void CopyFilesOnSharedDrive(XPathNavigator xpCurrentNode)
        {
            // Copies configuration files from the installation directory to the shared base path.
            // It reads the backup list for the current version, keeps only entries directly inside
            // Configuration\XML and saves any existing target as .bak before overwriting. Then,
            // only when Solutions or Web Services are installed, it copies three groups of
            // migration XML files from MigrationBinaries. Each copy or group has its own catch, so
            // one failure is logged and the rest continue.
            string strSrcPath = null;
            string strDestPath = null;
            string strBackupFileListPath = null;
            string strBackupFileListContents = null;
            FileInfo fQueueManager = null;
            StreamReader objStreamReader = null;
            XPathNodeIterator nodesToBeCopied = null;
            XmlDocument xmlAdapterFile = null;
            string fileNameToCopy = null;
            try
            {
                // These reads overwrite the shared class fields, and the component check after the
                // loop uses them.
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref IsSolutionInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref IsWebServiceInstalled);

                // The list name is built from the version fields: 6, 0_R13 and 7 give
                // ALBackupFileList_6_0_R13_U7.xml in the installation directory. A missing list
                // throws here, lands in the outer catch, and then nothing at all is copied.
                strBackupFileListPath = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "ALBackupFileList_" + MajorNumber + "_" + MinorNumber + "_U" + UpdateNumber + ".xml";
                objStreamReader = new StreamReader(strBackupFileListPath);
                strBackupFileListContents = objStreamReader.ReadToEnd();
                objStreamReader.Close();

                // The file text is wrapped in a FileList root so that several top-level File
                // elements parse as one document and match the FileList/File path selected below.
                strBackupFileListContents = "<FileList>" + strBackupFileListContents + "</FileList>";

                xmlAdapterFile = new XmlDocument();
                xmlAdapterFile.LoadXml(strBackupFileListContents);
                // Each selected File element is handled in document order; an empty list simply
                // skips the loop.
                nodesToBeCopied = xmlAdapterFile.CreateNavigator().Select("FileList/File");

                while (nodesToBeCopied.MoveNext())
                {
                    // Each File element's text value is taken as the full source path of one file.
                    fileNameToCopy = nodesToBeCopied.Current.Value;
                    fQueueManager = new FileInfo(fileNameToCopy);
                    // DirectoryName carries no trailing separator, so the test below matches only
                    // files directly inside <install>\Configuration\XML; entries in subfolders or
                    // other folders are skipped without any log line.
                    strSrcPath = fileNameToCopy;                  

                    //Copy only Configuration XMLs.This condition is provided for future use and for safety reasons.
                    if (fQueueManager.DirectoryName == MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Configuration\\XML")
                    {
                        try
                        {
                            // The target swaps the installation-directory text for the base path:
                            // <install>\Configuration\XML\a.xml becomes
                            // <base>\Configuration\XML\a.xml. Replace changes every occurrence of
                            // that text in the path, not only the leading one.
                            strDestPath = strSrcPath.Replace(MigrationCommonWS.MigrationCommon.GetInstallationDir(), MigrationCommonWS.MigrationCommon.GetBasePath());
                            // An existing target is first copied to the same name plus .bak,
                            // replacing any earlier .bak, so only the most recent previous version
                            // is kept.
                            if (File.Exists(strDestPath))
                            {
                                File.Copy(strDestPath, strDestPath + ".bak", true);
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Backup of file " + strDestPath + " is taken at same location with .bak extension");
                            }

                            // Overwriting is allowed. No directory is created in this loop, so a
                            // missing target folder makes the copy throw, which the catch below
                            // logs before moving to the next entry.
                            File.Copy(strSrcPath, strDestPath, true);

                            fQueueManager = new FileInfo(strDestPath);
                            // File.Copy carries the source attributes over, so the read-only flag
                            // is cleared on the copy to let later edits write to it.
                            fQueueManager.IsReadOnly = false;

                            MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "File " + strSrcPath + " copied at " + strDestPath);
                        }
                        catch (Exception ex)
                        {
                            // Per-file catch: the failure is logged in three places and the loop
                            // continues with the next listed file.
                            MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Exception occurred while copying File " + strSrcPath + " to destination path " + strDestPath);
                            MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                            MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while copying File " + strSrcPath + " to destination path " + strDestPath);
                        }
                    }
                }

                //Copy other Files

               

                if (IsSolutionInstalled == "1" || IsWebServiceInstalled == "1")
                {
                    //NTFS restoration Configuration files
                    try
                    {
                        // Each group matches a file-name pattern in <install>\MigrationBinaries\
                        // and mirrors the files under the base path, creating the target folder
                        // when needed. If MigrationBinaries does not exist, GetFiles throws and
                        // the group is skipped through its catch; a failure on one file also stops
                        // the rest of that group, but not the other groups.
                        string[] filePaths = Directory.GetFiles(MigrationCommonWS.MigrationCommon.GetInstallationDir() + "MigrationBinaries\\", "NTFSRestorationConfiguration_*.xml");
                        foreach (string filePath in filePaths)
                        {
                            strSrcPath = filePath;
                            strDestPath = strSrcPath.Replace(MigrationCommonWS.MigrationCommon.GetInstallationDir(), MigrationCommonWS.MigrationCommon.GetBasePath());
                            fQueueManager = new FileInfo(strDestPath);
                            // The target folder is created on demand, because unlike
                            // Configuration\XML the MigrationBinaries folder under the base path
                            // may not exist.
                            if (!Directory.Exists(fQueueManager.DirectoryName))
                            {
                                Directory.CreateDirectory(fQueueManager.DirectoryName);
                            }
                            File.Copy(strSrcPath, strDestPath, true);
                            // The FileInfo was made for the target path before the copy, so
                            // clearing read-only here applies to the file just written.
                            fQueueManager.IsReadOnly = false;
                            MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "File " + strSrcPath + " copied to " + strDestPath);
                        }

                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Exception occurred while copying File " + strSrcPath + " to destination path " + strDestPath);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while copying File " + strSrcPath + " to destination path " + strDestPath);
                    }

                    //Metadata Migration utility Exe and Config files
                    try
                    {
                        // Same copy pattern, with folder creation and read-only clearing, for the
                        // XMLMigrationUtility_From_*.xml files.
                        string[] filePaths = Directory.GetFiles(MigrationCommonWS.MigrationCommon.GetInstallationDir() + "MigrationBinaries\\", "XMLMigrationUtility_From_*.xml");
                        foreach (string filePath in filePaths)
                        {
                            strSrcPath = filePath;
                            strDestPath = strSrcPath.Replace(MigrationCommonWS.MigrationCommon.GetInstallationDir(), MigrationCommonWS.MigrationCommon.GetBasePath());
                            fQueueManager = new FileInfo(strDestPath);
                            if (!Directory.Exists(fQueueManager.DirectoryName))
                            {
                                Directory.CreateDirectory(fQueueManager.DirectoryName);
                            }
                            File.Copy(strSrcPath, strDestPath, true);
                            fQueueManager.IsReadOnly = false;
                            MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "File " + strSrcPath + " copied to " + strDestPath);
                        }

                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Exception occurred while copying File " + strSrcPath + " to destination path " + strDestPath);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while copying File " + strSrcPath + " to destination path " + strDestPath);
                    }


                    try
                    {
                        // Same copy pattern for the MigrationSolutionListConfiguration_From_*.xml
                        // files; this group also has its own catch.
                        string[] filePaths = Directory.GetFiles(MigrationCommonWS.MigrationCommon.GetInstallationDir() + "MigrationBinaries\\", "MigrationSolutionListConfiguration_From_*.xml");
                        foreach (string filePath in filePaths)
                        {
                            strSrcPath = filePath;
                            strDestPath = strSrcPath.Replace(MigrationCommonWS.MigrationCommon.GetInstallationDir(), MigrationCommonWS.MigrationCommon.GetBasePath());
                            fQueueManager = new FileInfo(strDestPath);
                            if (!Directory.Exists(fQueueManager.DirectoryName))
                            {
                                Directory.CreateDirectory(fQueueManager.DirectoryName);
                            }
                            File.Copy(strSrcPath, strDestPath, true);
                            fQueueManager.IsReadOnly = false;
                            MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "File " + strSrcPath + " copied to " + strDestPath);
                        }

                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Exception occurred while copying File " + strSrcPath + " to destination path " + strDestPath);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while copying File " + strSrcPath + " to destination path " + strDestPath);
                    }
                }
                else
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Files were not copied to shared drive as components Welbeza Solutions and/or Welbeza Web Services are not installed on the machine.");
                }
            }
            catch (Exception ex)
            {
                // Reached when the backup list cannot be read or parsed. The failure is logged but
                // not rethrown, so ExcuteUpdates goes on and reports completion.
                MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Exception occurred while Executing method \"" + MethodInfo.GetCurrentMethod().Name + "\". Exception -> " + ex.Message);
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while executing method \"" + MethodInfo.GetCurrentMethod().Name + "\". Exception ->" + ex.Message);
            }
        }
        #endregion
        #region UpdateCatalogerAndFileWatcherConfigFiles

        /// <summary>
        /// This Method updates the FileWatcher.exe.config and Cataloger.exe.config.
        /// </summary>
        private void UpdateCatalogerAndFileWatcherConfigFiles()
        {
            // Rewrites FileWatcher.exe.Config and Cataloger.exe.Config in <install>\Binaries, but
            // only when the Cataloger flag is "1". Both files get the same web-service host,
            // Cataloger address and protocol token; Cataloger.exe.Config also gets an upload
            // assembly path, a deployment mode and three same-network flags. The two files have
            // separate catches, so a failure in FileWatcher's edit does not block Cataloger's.
            StreamReader server = null;
            StreamWriter writer = null;
            IPAddress[] Addrs = null;
            string architecturePackageFileLocation = null;
            string strConfigFileText = null;
            string strHostName = null;
            string strCatalogerMachineIP = null;
            string strExtractAssemblyName = null;
            string strConfigFileName = null;
            string strIsImageProcessorMediaProcessorInstalled = null;
            string strIsMSOfficeProcessorMediaProcessorInstalled = null;
            string sWebServiceMachine = null;
            string strSolutionInstalled = null;
            string strIsCatalogerInstalled = null;
            string strIsWebServiceInstalled = null;
            IPAddress address = null;

            try
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") started.");

                // Read into a local rather than the class field, so this method leaves the shared
                // flags unchanged.
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("CatalogerInstalled", ref strIsCatalogerInstalled);

                if (strIsCatalogerInstalled == "1")
                {
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref strIsWebServiceInstalled);
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref strSolutionInstalled);
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("ImageProcessor MediaProcessor Installed", ref strIsImageProcessorMediaProcessorInstalled);
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MSOfficeProcessor MediaProcessor Installed", ref strIsMSOfficeProcessorMediaProcessorInstalled);
                    // The installation directory is the root for the Binaries paths below; names
                    // are appended to it directly, so it is expected to end with a separator.
                    architecturePackageFileLocation = MigrationCommonWS.MigrationCommon.GetInstallationDir();
                    strCatalogerMachineIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Cataloger");

                    // When the installation directory and base path differ, the load-balanced case
                    // in ExcuteUpdates, the WebServiceVirtualIP entry is used; otherwise the
                    // WebServices entry.
                    if (!architecturePackageFileLocation.Equals(MigrationCommonWS.MigrationCommon.GetBasePath()))
                    {
                        sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
                    }
                    else
                    {
                        sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
                    }

                    // Without a configured Cataloger address, the local host name is resolved
                    // through DNS and the result of GetHostIPInIPv4Format for those addresses is
                    // used as the Cataloger address.
                    if (string.IsNullOrEmpty(strCatalogerMachineIP))
                    {
                        strHostName = Dns.GetHostName();
                        Addrs = Dns.GetHostAddresses(strHostName);
                        strExtractAssemblyName = MigrationCommonWS.MigrationCommon.GetHostIPInIPv4Format(Addrs);
                        strCatalogerMachineIP = strExtractAssemblyName;
                    }

                    //Update FileWatcher.exe.Config file
                    try
                    {
                        strConfigFileName = architecturePackageFileLocation + "Binaries\\FileWatcher.exe.Config";
                        server = new StreamReader(strConfigFileName);
                        strConfigFileText = server.ReadToEnd();
                        server.Close();

                        // Replace is ordinal and case-sensitive: "localhost" is rewritten wherever
                        // it appears in the text, while "LocalHost" would stay. A null host value
                        // removes the word entirely, since Replace treats a null replacement as
                        // empty.
                        strConfigFileText = strConfigFileText.Replace("localhost", sWebServiceMachine);
                        strConfigFileText = strConfigFileText.Replace("$AL$CatalogerMachineIP$AL$", strCatalogerMachineIP);

                        // The protocol token follows the address form: a dotted IP literal parses
                        // and yields TCP, while a machine name, empty text or null fails TryParse
                        // and yields OS.
                        if (!IPAddress.TryParse(strCatalogerMachineIP, out address))
                        {
                            strConfigFileText = strConfigFileText.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "TCP");
                        }

                        // The whole rewritten text replaces the file; when no token was present,
                        // the same content is written back.
                        writer = new StreamWriter(strConfigFileName);
                        writer.Write(strConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strConfigFileName);


                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating FileWatcher.exe.config.Exception -> " + ex.Message);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    }

                    //Update Cataloger.exe.Config file
                    try
                    {
                        strConfigFileName = architecturePackageFileLocation + "Binaries\\Cataloger.exe.Config";
                        server = new StreamReader(strConfigFileName);
                        strConfigFileText = server.ReadToEnd();
                        server.Close();
                        strConfigFileText = strConfigFileText.Replace("localhost", sWebServiceMachine);
                        // The upload assembly path is absolute, built from the installation
                        // directory, for example <install>\Binaries\ALCommonExtension.dll.
                        strConfigFileText = strConfigFileText.Replace("$AL$UPLOADASSEMBLYNAME$AL$", architecturePackageFileLocation + "Binaries\\ALCommonExtension.dll");


                        // SINGLE only when Solutions, Cataloger and Web Services are all "1" on
                        // this machine; any other mix gives MULTI. The Cataloger part always holds
                        // here, because the whole block requires it.
                        if (strSolutionInstalled == "1" && strIsCatalogerInstalled == "1" && strIsWebServiceInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }

                        // With Web Services on this machine the flag is TRUE; otherwise the value
                        // of the ISMEDIAPROCESSORONSAMENETWORK key is looked up through
                        // getValueFromBackupFile for this same file.
                        if (strIsWebServiceInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strConfigFileName, "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value"));
                        }

                        // TRUE when Web Services or the ImageProcessor is installed here;
                        // otherwise the IMAGEPROCESSOR_ISONSAMENETWORK value is looked up the same
                        // way and inserted as returned.
                        if (strIsWebServiceInstalled == "1" || strIsImageProcessorMediaProcessorInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strConfigFileName, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                        }

                        // TRUE when Web Services or the MSOffice processor is installed here;
                        // otherwise the MSOFFICEPROCESSOR_ISONSAMENETWORK value is looked up and
                        // inserted.
                        if (strIsWebServiceInstalled == "1" || strIsMSOfficeProcessorMediaProcessorInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strConfigFileName, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                        }

                        // The Cataloger address and its protocol token are filled after the flags,
                        // with the same TCP/OS rule as in FileWatcher.exe.Config.
                        strConfigFileText = strConfigFileText.Replace("$AL$CatalogerMachineIP$AL$", strCatalogerMachineIP);

                        if (!IPAddress.TryParse(strCatalogerMachineIP, out address))
                        {
                            strConfigFileText = strConfigFileText.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "TCP");
                        }

                        writer = new StreamWriter(strConfigFileName);
                        writer.Write(strConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strConfigFileName);
                    }
                    catch (Exception ex)
                    {
                        // Logged only; the method still writes its completion line afterwards.
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating Cataloger.exe.config.Exception -> " + ex.Message);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    }
                }
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") completed.");
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-file blocks, such as registry, configuration or
                // DNS lookups; nothing is rethrown to ExcuteUpdates.
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating Cataloger and FileWatcher config files.Exception -> " + ex.Message);
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
            }
        }
        #endregion

        #region UpdateCatalogerConfigFiles

        /// <summary>
        /// This Method updates the Cataloger.exe.config.
        /// </summary>
        private void UpdateCatalogerConfigFiles()
        {
            // Rewrites only Cataloger.exe.Config with the same token rules as
            // UpdateCatalogerAndFileWatcherConfigFiles, plus an FLV generator same-network flag.
            // ExcuteUpdates calls it only for 6 / 0_R13 / 7, and nothing happens unless the
            // Cataloger flag is "1".
            StreamReader server = null;
            StreamWriter writer = null;
            IPAddress[] Addrs = null;
            string architecturePackageFileLocation = null;
            string strConfigFileText = null;
            string strHostName = null;
            string strCatalogerMachineIP = null;
            string strExtractAssemblyName = null;
            string strConfigFileName = null;
            string strIsImageProcessorMediaProcessorInstalled = null;
            string strIsMSOfficeProcessorMediaProcessorInstalled = null;
            string sWebServiceMachine = null;
            string strSolutionInstalled = null;
            string strIsCatalogerInstalled = null;
            string strIsWebServiceInstalled = null;
            string strIsFLVGeneratorInstalled = null;
            IPAddress address = null;

            try
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") started.");

                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("CatalogerInstalled", ref strIsCatalogerInstalled);

                if (strIsCatalogerInstalled == "1")
                {
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref strIsWebServiceInstalled);
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref strSolutionInstalled);
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("ImageProcessor MediaProcessor Installed", ref strIsImageProcessorMediaProcessorInstalled);
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MSOfficeProcessor MediaProcessor Installed", ref strIsMSOfficeProcessorMediaProcessorInstalled);
                    // The FLV generator flag is read only in this variant, because only this
                    // variant fills the FLV same-network token.
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("FLVGenerator MediaProcessor Installed", ref strIsFLVGeneratorInstalled);
                    architecturePackageFileLocation = MigrationCommonWS.MigrationCommon.GetInstallationDir();
                    strCatalogerMachineIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Cataloger");

                    // Same virtual-IP choice as in the combined Cataloger/FileWatcher method.
                    if (!architecturePackageFileLocation.Equals(MigrationCommonWS.MigrationCommon.GetBasePath()))
                    {
                        sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
                    }
                    else
                    {
                        sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
                    }

                    // Same DNS fallback for an unset Cataloger address.
                    if (string.IsNullOrEmpty(strCatalogerMachineIP))
                    {
                        strHostName = Dns.GetHostName();
                        Addrs = Dns.GetHostAddresses(strHostName);
                        strExtractAssemblyName = MigrationCommonWS.MigrationCommon.GetHostIPInIPv4Format(Addrs);
                        strCatalogerMachineIP = strExtractAssemblyName;
                    }


                    //Update Cataloger.exe.Config file
                    try
                    {
                        strConfigFileName = architecturePackageFileLocation + "Binaries\\Cataloger.exe.Config";
                        server = new StreamReader(strConfigFileName);
                        strConfigFileText = server.ReadToEnd();
                        server.Close();
                        // "localhost" becomes the web-service host before any token is filled, as
                        // in the combined method.
                        strConfigFileText = strConfigFileText.Replace("localhost", sWebServiceMachine);
                        strConfigFileText = strConfigFileText.Replace("$AL$UPLOADASSEMBLYNAME$AL$", architecturePackageFileLocation + "Binaries\\ALCommonExtension.dll");


                        // SINGLE only with Solutions, Cataloger and Web Services all "1";
                        // otherwise MULTI.
                        if (strSolutionInstalled == "1" && strIsCatalogerInstalled == "1" && strIsWebServiceInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }

                        if (strIsWebServiceInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strConfigFileName, "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value"));
                        }

                        if (strIsWebServiceInstalled == "1" || strIsImageProcessorMediaProcessorInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strConfigFileName, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                        }

                        if (strIsWebServiceInstalled == "1" || strIsMSOfficeProcessorMediaProcessorInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strConfigFileName, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                        }

                        strConfigFileText = strConfigFileText.Replace("$AL$CatalogerMachineIP$AL$", strCatalogerMachineIP);

                        if (!IPAddress.TryParse(strCatalogerMachineIP, out address))
                        {
                            strConfigFileText = strConfigFileText.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            strConfigFileText = strConfigFileText.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "TCP");
                        }

                        // TRUE when the FLV generator is installed here. Otherwise the looked-up
                        // value is used when non-empty, and TRUE is the default for a null or
                        // empty lookup. Example: a lookup of "FALSE" writes FALSE, while a lookup
                        // of "" writes TRUE.
                        if (strIsFLVGeneratorInstalled == "1")
                        {
                            strConfigFileText = strConfigFileText.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            string isFLVGeneratorOnSameNetwork = MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strConfigFileName, "configuration/appSettings/add [@key='FLVGENERATOR_ISONSAMENETWORK']", "value");

                            if (!string.IsNullOrEmpty(isFLVGeneratorOnSameNetwork))
                            {
                                strConfigFileText = strConfigFileText.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", isFLVGeneratorOnSameNetwork);
                            }
                            else
                            {
                                strConfigFileText = strConfigFileText.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                            }
                        }

                        // The full text is written back in one step after all replacements.
                        writer = new StreamWriter(strConfigFileName);
                        writer.Write(strConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strConfigFileName);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating Cataloger.exe.config.Exception -> " + ex.Message);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    }
                }
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") completed.");
            }
            catch (Exception ex)
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating Cataloger and FileWatcher config files.Exception -> " + ex.Message);
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
            }
        }
        #endregion


        #region UpdateDashboardConfigFile
        /// <summary>
        /// This Method updates MaxSearchResultAllowed
        /// </summary>
        private void UpdateDashboardConfigFile()
        {
            // Sets MaxSearchResultAllowed to 5000 in DashboardService.exe.Config when Web Services
            // are installed. Unlike the text-replacement methods it edits the XML through
            // XmlDocument and saves only when the key exists, so a missing file or key leaves
            // everything untouched. ExcuteUpdates calls it only for 6 / 0_R11 / 2.
            XmlDocument xmlDoc = null;
            XmlNode configNode = null;
            string isWebInstalled = null;
            string strConfigFileName = null;
            try
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") started.");
                
                //Get installation path and dashboard installed
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref isWebInstalled);

                //If dashboard is installed.
                if (isWebInstalled == "1")
                {
                    //Update Dashboard exe config file
                    try
                    {
                        strConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\DashboardService.exe.Config";
                        if (File.Exists(strConfigFileName))
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.Load(strConfigFileName);
                            // The key attribute is matched exactly, so an add element whose key
                            // differs in letter case is not found and nothing is saved.
                            configNode = xmlDoc.SelectSingleNode("configuration/appSettings/add[@key='MaxSearchResultAllowed']");
                            if (configNode != null)
                            {
                                ((XmlElement)configNode).SetAttribute("value", "5000");
                                // Saving through XmlDocument rewrites the whole file from the
                                // parsed tree, not only the changed attribute.
                                xmlDoc.Save(strConfigFileName);
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strConfigFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating Dashboard exe config file. Exception -> " + ex.Message);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    }
                }
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") completed.");
            }
            catch (Exception ex)
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating Dashboard exe config file. Exception->" + ex.Message);
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
            }
        }
        #endregion

        #region UpdateALNTFSMonitoringServiceConfigFile
        /// <summary>
        /// This Method updates the ALNTFSMonitoringService.exe.config.
        /// </summary>
        private void UpdateALNTFSMonitoringServiceConfigFile()
        {
            // Fills the web-service host and installation-path tokens of
            // ALNTFSMonitoringService.exe.config, but only when Solutions are installed and the
            // file exists. A missing file is skipped quietly, apart from the start and end log
            // lines.
            string strInstalledSolution = null;
            string strConfigFileName = null;
            string strInstallationPath = null;
            string strWebServicesMachineIP = null;
            StreamReader objStreamReader = null;
            StreamWriter objStreamWriter = null;
            string strConfigFileText = null;
            try
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") started.");
                
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref strInstalledSolution);
                if (strInstalledSolution == "1")
                {

                    strConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\ALNTFSMonitoringService.exe.config";

                    if (File.Exists(strConfigFileName))
                    {
                        strInstallationPath = MigrationCommonWS.MigrationCommon.GetInstallationDir();
                        // Load-balanced layouts use the WebServiceVirtualIP entry, single-machine
                        // layouts the WebServices entry.
                        if (!strInstallationPath.Equals(MigrationCommonWS.MigrationCommon.GetBasePath()))
                        {
                            strWebServicesMachineIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
                        }
                        else
                        {
                            strWebServicesMachineIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
                        }

                        objStreamReader = new StreamReader(strConfigFileName);
                        strConfigFileText = objStreamReader.ReadToEnd();
                        objStreamReader.Close();
                        
                        strConfigFileText = strConfigFileText.Replace("localhost", strWebServicesMachineIP);
                        // The installation path keeps its trailing separator here, unlike the
                        // $INSTALLATIONDIR$ replacements elsewhere that strip it.
                        strConfigFileText = strConfigFileText.Replace("$AL$ALINSTALLATIONPATH$AL$", strInstallationPath);

                        objStreamWriter = new StreamWriter(strConfigFileName);
                        objStreamWriter.Write(strConfigFileText);
                        objStreamWriter.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strConfigFileName);
                    }
                }
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") completed.");
            }
            catch (Exception ex)
            {
                // The file name in the message is null when the failure happened before the path
                // was set, for example in the registry read.
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating " + strConfigFileName + ". Exception -> " + ex.Message);
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
            }
        }
        #endregion

        #region UpdateAL_MSMQManagerServiceConfigFiles
        /// <summary>
        ///This Method updates the AL_MSMQManagerService.exe.config.
        /// </summary>
        private void UpdateAL_MSMQManagerServiceConfigFiles()
        {
            // Rewrites AL_MSMQManagerService.exe.config when at least one of eight components is
            // installed. It derives a deployment mode, a shared-drive root, a business-events host
            // with protocol and, for 6 / 0_R13 / 7 with a Cataloger, same-network flags taken from
            // Cataloger.exe.Config. IsMediaServerInstalled is written into the class field here,
            // while the other flags stay local.
            StreamReader server = null;
            StreamWriter writer = null;
            string strArchitecturePackageFileLocation = null;
            string strSolutionInstalled = null;
            string strCatalogerInstalled = null;
            string strWebServiceInstalled = null;
            string strIsImageProcessorMediaPRocessorInstalled = null;
            string strIsMSOfficeProcessorMediaProcessorInstalled = null;
            string strIsIndesignMediaProcessorInstalled = null;
            string strIsFLVGeneratorInstalled = null;
            string sWebServiceMachine = null;
            string sSolutionMachine = null;
            string sMSOfficeProcessorMachine = null;
            string sMediaServerMachine = null;
            string deploymentMode = null;
            string ConfigFileText = null;
            string strConfigFileName = null;
            string strSharedRootPath = null;
            string strCatalogerBinaryLocation = null;
            IPAddress address = null;
            try
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") started.");

                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref strSolutionInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("CatalogerInstalled", ref strCatalogerInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref strWebServiceInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("ImageProcessor MediaProcessor Installed", ref strIsImageProcessorMediaPRocessorInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MSOfficeProcessor MediaProcessor Installed", ref strIsMSOfficeProcessorMediaProcessorInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("InDesign MediaProcessor Installed", ref strIsIndesignMediaProcessorInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("FLVGenerator MediaProcessor Installed", ref strIsFLVGeneratorInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MediaServer Installed", ref IsMediaServerInstalled);

                sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
                // Equal paths, the single-machine case, take the WebServices entry; otherwise
                // WebServiceVirtualIP is used.
                if (MigrationCommonWS.MigrationCommon.GetInstallationDir().Equals(MigrationCommonWS.MigrationCommon.GetBasePath()))
                {
                    sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
                }
                else
                {
                    sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
                }


                sSolutionMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions");
                sMSOfficeProcessorMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor");
                sMediaServerMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaServer");




                // Unlike the Cataloger files, this mode needs only Solutions and Web Services:
                // both "1" gives SINGLE, anything else MULTI.
                if (strSolutionInstalled == "1" && strWebServiceInstalled == "1")
                {
                    deploymentMode = "SINGLE";
                }
                else
                {
                    deploymentMode = "MULTI";
                }

                strArchitecturePackageFileLocation = MigrationCommonWS.MigrationCommon.GetInstallationDir();

                // If none of the eight flags is "1", the file is not touched, though the
                // completion line is still logged.
                if (strWebServiceInstalled == "1" || strIsIndesignMediaProcessorInstalled == "1" || strIsMSOfficeProcessorMediaProcessorInstalled == "1" || strIsFLVGeneratorInstalled == "1" || strCatalogerInstalled == "1" || strSolutionInstalled == "1" || strIsImageProcessorMediaPRocessorInstalled == "1" || IsMediaServerInstalled == "1")
                {

                    //Update AL_MSMQManagerService.exe.Config file
                    try
                    {
                        strConfigFileName = strArchitecturePackageFileLocation + "Binaries\\AL_MSMQManagerService.exe.config";
                        server = new StreamReader(strConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();
                        // "localhost" becomes the web-service host first; afterwards the
                        // template's "localporthost" markers become "localhost". Because
                        // "localporthost" does not contain the text "localhost", the first pass
                        // leaves those markers alone, and swapping the two lines would send them
                        // to the web-service host too.
                        ConfigFileText = ConfigFileText.Replace("localhost", sWebServiceMachine);
                        ConfigFileText = ConfigFileText.Replace("$AL$UPLOADASSEMBLYNAME$AL$", strArchitecturePackageFileLocation + "Binaries\\ALCommonExtension.dll");
                        ConfigFileText = ConfigFileText.Replace("$AL$DEPLOYMENTMODE$AL$", deploymentMode);
                        ConfigFileText = ConfigFileText.Replace("$AL$ALINSTALLATIONPATH$AL$", strArchitecturePackageFileLocation);
                        ConfigFileText = ConfigFileText.Replace("$AL$MEDIASERVERIP$AL$", sMediaServerMachine);
                        ConfigFileText = ConfigFileText.Replace("localporthost", "localhost");

                        strSharedRootPath = MigrationCommonWS.MigrationCommon.GetBasePath();
                        // The comparison ignores case, so paths differing only in letter case
                        // count as the same and the token is emptied; ExcuteUpdates' load-balance
                        // test is case-sensitive instead.
                        if (string.Compare(strArchitecturePackageFileLocation, strSharedRootPath, true) == 0)
                        {
                            ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", "");
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", strSharedRootPath);
                        }

                        // Business-events host priority: the Solutions machine if Solutions are
                        // installed, else the web-service host if Web Services are, else "." with
                        // TCP. Example: Web Services only, with the host given as a machine name,
                        // writes that name with OS.
                        if (strSolutionInstalled == "1")
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP$", sSolutionMachine);
                            if (!IPAddress.TryParse(sSolutionMachine, out address))
                            {
                                ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        else if (strWebServiceInstalled == "1")
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP$", sWebServiceMachine);
                            if (!IPAddress.TryParse(sWebServiceMachine, out address))
                            {
                                ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        else
                        {
                            // In this last case "." is written and the protocol is set to TCP
                            // without a TryParse check.
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP$", ".");
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                        }

                        ConfigFileText = ConfigFileText.Replace("$AL$MSOfficeProcessorIP$AL$", sMSOfficeProcessorMachine);

                        // This version-specific block fills the same-network tokens from the
                        // Cataloger.exe.Config beside this service; for other versions, or without
                        // a Cataloger, those tokens stay in the file as written.
                        if (MajorNumber == "6" && MinorNumber == "0_R13" && UpdateNumber == "7" && strCatalogerInstalled == "1")
                        {
                            strCatalogerBinaryLocation = strArchitecturePackageFileLocation + "Binaries\\Cataloger.exe.Config";

                            if (strWebServiceInstalled == "1")
                            {
                                ConfigFileText = ConfigFileText.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                // getValueFromBackupFile receives the Cataloger file path, not
                                // this service's file, so the flags written here come from the
                                // Cataloger's keys.
                                ConfigFileText = ConfigFileText.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strCatalogerBinaryLocation, "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value"));
                            }

                            if (strWebServiceInstalled == "1" || strIsImageProcessorMediaPRocessorInstalled == "1")
                            {
                                ConfigFileText = ConfigFileText.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                ConfigFileText = ConfigFileText.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strCatalogerBinaryLocation, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                            }

                            if (strWebServiceInstalled == "1" || strIsMSOfficeProcessorMediaProcessorInstalled == "1")
                            {
                                ConfigFileText = ConfigFileText.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                ConfigFileText = ConfigFileText.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strCatalogerBinaryLocation, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                            }


                            // Same FLV rule as in UpdateCatalogerConfigFiles: TRUE when installed
                            // here, else the non-empty looked-up value, else TRUE.
                            if (strIsFLVGeneratorInstalled == "1")
                            {
                                ConfigFileText = ConfigFileText.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                string isFLVGeneratorOnSameNetwork = MigrationCommonWS.MigrationCommon.getValueFromBackupFile(strCatalogerBinaryLocation, "configuration/appSettings/add [@key='FLVGENERATOR_ISONSAMENETWORK']", "value");

                                if (!string.IsNullOrEmpty(isFLVGeneratorOnSameNetwork))
                                {
                                    ConfigFileText = ConfigFileText.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", isFLVGeneratorOnSameNetwork);
                                }
                                else
                                {
                                    ConfigFileText = ConfigFileText.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                                }
                            }
                        }
                        // Written even when the version block was skipped, so the other token
                        // replacements are always saved.
                        writer = new StreamWriter(strConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strConfigFileName);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating AL_MSMQManagerService.exe.config. Exception -> " + ex.Message);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    }
                }

                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") completed.");
            }
            catch (Exception ex)
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating AL_MSMQManagerService.exe.config file. Exception -> " + ex.Message);
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
            }
        }
        #endregion

        #region UpdateAL_ALBackOfficeServiceConfigFiles

        /// <summary>
        /// This method updates the ALBackOffice.exe.config file.
        /// </summary>
       

        private void UpdateAL_ALBackOfficeServiceConfigFiles()
        {
            // Fills three tokens in ALBackOfficeService.exe.config when the Web Services flag is
            // "1": the web-service host in place of "localhost", the web-services shared-drive
            // root and the installation path. It also writes the Web Services flag into the class
            // field IsWebServiceInstalled.
            StreamReader server = null;
            StreamWriter writer = null;
            string strArchitecturePackageFileLocation = null;
            string strSolutionInstalled = null;
            string strCatalogerInstalled = null;
            string strWebServiceInstalled = null;
            string strIsImageProcessorMediaPRocessorInstalled = null;
            string strIsMSOfficeProcessorMediaProcessorInstalled = null;
            string strIsIndesignMediaProcessorInstalled = null;
            string strIsFLVGeneratorInstalled = null;
            string sWebServiceMachine = null;
            string sSolutionMachine = null;
            string sMSOfficeProcessorMachine = null;
            string sMediaServerMachine = null;
            string ConfigFileText = null;
            string strConfigFileName = null;
            string strSharedRootPath = null;
            try
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") started.");

                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref strSolutionInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("CatalogerInstalled", ref strCatalogerInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref strWebServiceInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("ImageProcessor MediaProcessor Installed", ref strIsImageProcessorMediaPRocessorInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MSOfficeProcessor MediaProcessor Installed", ref strIsMSOfficeProcessorMediaProcessorInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("InDesign MediaProcessor Installed", ref strIsIndesignMediaProcessorInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("FLVGenerator MediaProcessor Installed", ref strIsFLVGeneratorInstalled);

                // Starts with the WebServices entry and switches to WebServiceVirtualIP only when
                // the installation directory and base path differ.
                sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
                if (!MigrationCommonWS.MigrationCommon.GetInstallationDir().Equals(MigrationCommonWS.MigrationCommon.GetBasePath()))
                {
                    sWebServiceMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
                }

                sSolutionMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions");
                sMSOfficeProcessorMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor");
                sMediaServerMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaServer");



                // This read sets the class field, and the check below uses the field, not the
                // local read earlier in this method.
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref IsWebServiceInstalled);

                // A missing SharedDriveRoot_WebServices entry becomes "", so the $SHAREDRIVEROOT$
                // token is removed rather than left in the file.
                if (MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_WebServices") != null)
                {
                    strSharedRootPath = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_WebServices");
                }
                else
                {
                    strSharedRootPath = "";
                }

                strArchitecturePackageFileLocation = MigrationCommonWS.MigrationCommon.GetInstallationDir();
                if (IsWebServiceInstalled == "1")
                {
                    //Update ALBackOfficeService.exe.Config file
                    try
                    {

                        strConfigFileName = strArchitecturePackageFileLocation + "Binaries\\ALBackOfficeService.exe.config";
                        server = new StreamReader(strConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();
                        ConfigFileText = ConfigFileText.Replace("localhost", sWebServiceMachine);

                        // The shared root is inserted after "localhost" is replaced, so a root
                        // path that contains "localhost" is not changed.
                        ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", strSharedRootPath);

                        ConfigFileText = ConfigFileText.Replace("$AL$ALINSTALLATIONPATH$AL$", strArchitecturePackageFileLocation);

                        writer = new StreamWriter(strConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strConfigFileName);
                        Console.WriteLine("Updated file " + strConfigFileName);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + strConfigFileName);
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + strConfigFileName);
                    }
                }
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodInfo.GetCurrentMethod().Name + ") completed.");
            }
            catch (Exception ex)
            {
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating AL_MSMQManagerService.exe.config file. Exception -> " + ex.Message);
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
            }
        }
        #endregion

        #region UpdateMediaRequestRouterXML

        /// <summary>
        /// UpdateMediaRequestRouterXML
        /// </summary>
        private void UpdateMediaRequestRouterXML()
        {
            // Fills MediaRequestRouter.xml in <install>\Configuration\XML by one of three routes
            // chosen from the installed components. With Solutions or Web Services it sets queue
            // paths, adds two solution sections when absent and fills every host and protocol
            // token. With a Cataloger and a Web Services flag of exactly "0" it fills the same
            // tokens but may switch queue paths to HTTP. With only a Media Server it restores
            // sections from the backup file.
            string strIsCatalogerInstalled = null;
            string strIsWebServiceInstalled = null;
            string strIsImageProcessorMediaPRocessorInstalled = null;
            string strIsMSOfficeProcessorInstalled = null;
            string strIsMediaServerInstalled = null;
            string strIsSolutionInstalled = null;
            string strWSMachineIP = null;
            string strSolutionMachineIP = null;
            string strLocalMachineIP = null;
            string strMSOfficeProcessorQPath = null;
            string strMediaGeneratorQPath = null;
            string strInstallationDir = null;
            string strMediaRequestRouterXMLPath = null;
            string strMediaServerIP = null;
            string strFLVGeneratorMachine = null;
            string strInDesignMachine = null;
            string strSecondaryCatalogerIP = null;
            string strPrimaryCatalogerIP = null;
            string sMediaStreamingMachine = null;
            string strValue = null;
            IPAddress address = null;
            StreamReader objStreamReader = null;
            StreamWriter objStreamWriter = null;
            string webConfigFilePath = null;
            XmlDocument xmlNewMediaConfigDoc = null;

            // These registry reads sit outside any try, so a failure here propagates to
            // ExcuteUpdates and aborts the installer. Three of them write class fields, the rest
            // locals.
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref strIsWebServiceInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("CatalogerInstalled", ref strIsCatalogerInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("ImageProcessor MediaProcessor Installed", ref strIsImageProcessorMediaPRocessorInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MSOfficeProcessor MediaProcessor Installed", ref strIsMSOfficeProcessorInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MediaServer Installed", ref strIsMediaServerInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref strIsSolutionInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MediaStreamingInstalled", ref IsMediaStreamingInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("InDesign MediaProcessor Installed", ref IsIndesignMediaProcessorInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("FLVGenerator MediaProcessor Installed", ref IsFLVGeneratorInstalled);

            // All machine entries are read up front; entries for absent components can come back
            // empty or null, and later replacements then write empty text.
            strSolutionMachineIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions");
            strInDesignMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/InDesign");
            strFLVGeneratorMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator");
            strMediaGeneratorQPath = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator");
            strWSMachineIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
            strMSOfficeProcessorQPath = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor");
            strPrimaryCatalogerIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Cataloger");
            strSecondaryCatalogerIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SecondaryCataloger");
            strMediaServerIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaServer");
            sMediaStreamingMachine = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaStreaming");

            // strLocalMachineIP names this machine's queue host. The checks run in a fixed order
            // and each match overwrites the earlier one, so the last installed component wins:
            // Solutions, Web Services, Cataloger, Media Streaming, InDesign, FLV generator, Media
            // Server, ImageProcessor, MSOffice processor. Example: Web Services plus
            // ImageProcessor yields the MediaGenerator entry; with nothing installed it stays
            // null.
            if (strIsSolutionInstalled == "1")
            {
                strLocalMachineIP = strSolutionMachineIP;
            }

            if (strIsWebServiceInstalled == "1")
            {
                strLocalMachineIP = strWSMachineIP;
            }

            if (strIsCatalogerInstalled == "1")
            {
                // A Cataloger takes the primary or secondary Cataloger entry from the
                // IsPrimaryCataloger registry value; anything other than "1", including null,
                // selects the secondary.
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("IsPrimaryCataloger", ref strValue);
                if (strValue == "1")
                {
                    strLocalMachineIP = strPrimaryCatalogerIP;
                }
                else
                {
                    strLocalMachineIP = strSecondaryCatalogerIP;
                }
            }

            if (IsMediaStreamingInstalled == "1")
            {
                strLocalMachineIP = sMediaStreamingMachine;
            }

            if (IsIndesignMediaProcessorInstalled == "1")
            {
                strLocalMachineIP = strInDesignMachine;
            }

            if (IsFLVGeneratorInstalled == "1")
            {
                strLocalMachineIP = strFLVGeneratorMachine;
            }

            if (strIsMediaServerInstalled == "1")
            {
                strLocalMachineIP = strMediaServerIP;
            }

            if (strIsImageProcessorMediaPRocessorInstalled == "1")
            {
                strLocalMachineIP = strMediaGeneratorQPath;
            }

            if (strIsMSOfficeProcessorInstalled == "1")
            {
                strLocalMachineIP = strMSOfficeProcessorQPath;
            }

            

            strInstallationDir = MigrationCommonWS.MigrationCommon.GetInstallationDir();

            // First route: entered when Solutions or Web Services are installed, regardless of the
            // Cataloger and Media Server flags.
            if (strIsSolutionInstalled == "1" || strIsWebServiceInstalled == "1")
            {
                try
                {
                    strMediaRequestRouterXMLPath = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Configuration\\XML\\MediaRequestRouter.xml";

                    xmlNewMediaConfigDoc = new XmlDocument();
                    xmlNewMediaConfigDoc.Load(strMediaRequestRouterXMLPath);
                    // UNDELIVEREDQPATH is set outright through the DOM, with OS for a host name
                    // and TCP for an IP literal. Example: host name H gives
                    // FormatName:DIRECT=OS:H\Private$\UndeliveredQ. A null strLocalMachineIP fails
                    // TryParse and leaves the host part empty. If the element is missing,
                    // SelectSingleNode returns null and the resulting exception skips the whole
                    // file update.
                    if (!IPAddress.TryParse(strLocalMachineIP, out address))
                    {
                        xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=OS:" + strLocalMachineIP + "\\Private$\\UndeliveredQ";
                    }
                    else
                    {
                        xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=TCP:" + strLocalMachineIP + "\\Private$\\UndeliveredQ";
                    }

                    // Only the $LOCALMACHINEIP$ token inside MEDIAOUTPUTQPATH is replaced here;
                    // the rest of its text is kept.
                    strValue = xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH").InnerText;
                    strValue = strValue.Replace("$LOCALMACHINEIP$", strLocalMachineIP);
                    xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH").InnerText = strValue;

                    //Add New MediaProcessor section for Secondary Cataloger.This is necessary to support Update Release Feature for events
                    //being handled by secondary cataloger and media processors.
                    if (xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS/MEDIAPROCESSOR[@SOLUTIONNAME='CAMPAIGNMANAGER']") == null)
                    {
                        // A MEDIAPROCESSOR element with SOLUTIONNAME CAMPAIGNMANAGER is appended
                        // only when none exists, so running the update again does not duplicate
                        // it.
                        StringBuilder sbMediaProcessor = new StringBuilder(1024);
                        XmlNode xEle = xmlNewMediaConfigDoc.CreateElement("MEDIAPROCESSOR");
                        ((XmlElement)xEle).SetAttribute("SOLUTIONNAME", "CAMPAIGNMANAGER");
                        // The fragment keeps $SOLUTIONMACHINEIP_PROTOCOL$ and $SOLUTIONMACHINEIP$
                        // as tokens; they are filled by the text pass after the document is saved.
                        sbMediaProcessor.Append(@"<ROUTEMESSAGETIMEOUT>720</ROUTEMESSAGETIMEOUT>
                                                                <APPLICATION TYPE=""GenericEvent"">
	                                                                <MEDIAPROCESSORQPATH>FormatName:DIRECT=$SOLUTIONMACHINEIP_PROTOCOL$:$SOLUTIONMACHINEIP$\Private$\EVENTQ</MEDIAPROCESSORQPATH>
                                                                </APPLICATION>");

                        // Setting InnerXml parses the fragment into child elements of the new
                        // MEDIAPROCESSOR; malformed text would throw and skip the whole file
                        // update.
                        xEle.InnerXml = sbMediaProcessor.ToString();
                        xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS").AppendChild(xEle);
                    }

                    // Same append-if-absent rule for the TIMESHEETS section, with an identical
                    // body.
                    if (xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS/MEDIAPROCESSOR[@SOLUTIONNAME='TIMESHEETS']") == null)
                    {
                        StringBuilder sbMediaProcessor = new StringBuilder(1024);
                        XmlNode xEle = xmlNewMediaConfigDoc.CreateElement("MEDIAPROCESSOR");
                        ((XmlElement)xEle).SetAttribute("SOLUTIONNAME", "TIMESHEETS");
                        sbMediaProcessor.Append(@"<ROUTEMESSAGETIMEOUT>720</ROUTEMESSAGETIMEOUT>
                                                                <APPLICATION TYPE=""GenericEvent"">
	                                                                <MEDIAPROCESSORQPATH>FormatName:DIRECT=$SOLUTIONMACHINEIP_PROTOCOL$:$SOLUTIONMACHINEIP$\Private$\EVENTQ</MEDIAPROCESSORQPATH>
                                                                </APPLICATION>");

                        xEle.InnerXml = sbMediaProcessor.ToString();
                        xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS").AppendChild(xEle);
                    }

                    // The DOM edits are saved first and the file reread as text, so the string
                    // replacements below also reach the tokens inside the sections just added.
                    xmlNewMediaConfigDoc.Save(strMediaRequestRouterXMLPath);

                    objStreamReader = new StreamReader(strMediaRequestRouterXMLPath);
                    strValue = objStreamReader.ReadToEnd();
                    objStreamReader.Close();

                    // Replacing $WSMACHINEIP$ cannot touch $WSMACHINEIP_PROTOCOL$, because in the
                    // latter the name is followed by _ rather than $; so filling host tokens
                    // before protocol tokens is order-independent.
                    strValue = strValue.Replace("$WSMACHINEIP$", strWSMachineIP);
                    strValue = strValue.Replace("$LOCALMACHINEIP$", strLocalMachineIP);

                    // Protocol tokens follow the address form of their host: IP literal gives TCP,
                    // machine name or null gives OS.
                    if (!IPAddress.TryParse(strWSMachineIP, out address))
                    {
                        strValue = strValue.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        strValue = strValue.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                    }

                    if (!IPAddress.TryParse(strLocalMachineIP, out address))
                    {
                        strValue = strValue.Replace("$LOCALMACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        strValue = strValue.Replace("$LOCALMACHINEIP_PROTOCOL$", "TCP");
                    }

                    // InDesign and FLV generator hosts are filled, each with its own protocol
                    // token decided by the same TryParse rule.
                    strValue = strValue.Replace("$WS_INDESIGN_MACHINEIP$", strInDesignMachine);
                    strValue = strValue.Replace("$WS_FLVGENERATOR_MACHINEIP$", strFLVGeneratorMachine);
                    if (!IPAddress.TryParse(strInDesignMachine, out address))
                    {
                        strValue = strValue.Replace("$MP_INDESIGN_MACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        strValue = strValue.Replace("$MP_INDESIGN_MACHINEIP_PROTOCOL$", "TCP");
                    }
                    if (!IPAddress.TryParse(strFLVGeneratorMachine, out address))
                    {
                        strValue = strValue.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        strValue = strValue.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "TCP");
                    }
                    // The installation directory ends with a separator, so dropping its last
                    // character gives the folder path without the trailing separator. For example,
                    // a directory ending in "Welbeza\" becomes one ending in "Welbeza". The
                    // template then adds its own separator after $INSTALLATIONDIR$. An empty
                    // directory string would make Substring throw, and that failure lands in the
                    // catch below.
                    strValue = strValue.Replace("$INSTALLATIONDIR$", strInstallationDir.Substring(0, strInstallationDir.Length - 1));
                    // The Solutions entry is read again here rather than reused from
                    // strSolutionMachineIP; both come from the same configuration path, and this
                    // fills the tokens in the CAMPAIGNMANAGER and TIMESHEETS sections added above.
                    strValue = strValue.Replace("$SOLUTIONMACHINEIP$", MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions"));

                    if (!IPAddress.TryParse(MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions"), out address))
                    {
                        strValue = strValue.Replace("$SOLUTIONMACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        strValue = strValue.Replace("$SOLUTIONMACHINEIP_PROTOCOL$", "TCP");
                    }

                    // The MediaGenerator and MSOffice processor entries become queue path
                    // prefixes: a host name H gives OS:H\Private$\, an IP literal gives TCP: plus
                    // the same suffix.
                    if (!IPAddress.TryParse(strMediaGeneratorQPath, out address))
                    {
                        strValue = strValue.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + strMediaGeneratorQPath + "\\Private$\\");
                    }
                    else
                    {

                        strValue = strValue.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + strMediaGeneratorQPath + "\\Private$\\");

                    }

                    if (!IPAddress.TryParse(strMSOfficeProcessorQPath, out address))
                    {
                        strValue = strValue.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + strMSOfficeProcessorQPath + "\\Private$\\");
                    }
                    else
                    {
                        strValue = strValue.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + strMSOfficeProcessorQPath + "\\Private$\\");
                    }

                    // The file is overwritten with the final text; any token not covered above
                    // remains literally in it.
                    objStreamWriter = new StreamWriter(strMediaRequestRouterXMLPath);
                    objStreamWriter.Write(strValue);
                    objStreamWriter.Close();

                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strMediaRequestRouterXMLPath);
                    Console.WriteLine("Updated file " + strMediaRequestRouterXMLPath);
                }
                catch (Exception ex)
                {
                    // strMediaRequestRouterXMLPath is set first in the try, so the message names
                    // the file even when loading fails.
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + strMediaRequestRouterXMLPath);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + strMediaRequestRouterXMLPath);
                }
            }

            // Second route needs the Web Services flag to be the exact text "0", so a null flag
            // skips it. With Solutions also installed, the first route has already rewritten the
            // file, and this pass then finds most tokens already filled.
            if (strIsCatalogerInstalled == "1" && strIsWebServiceInstalled == "0")
            {
                try
                {
                    string isImageProcessorMediaProcessorOnSameNetwork = null;
                    strMediaRequestRouterXMLPath = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Configuration\\XML\\MediaRequestRouter.xml";

                    xmlNewMediaConfigDoc = new XmlDocument();
                    xmlNewMediaConfigDoc.Load(strMediaRequestRouterXMLPath);
                    // Same UNDELIVEREDQPATH rule as the first route; the document is saved and
                    // reread as text before the replacements.
                    if (!IPAddress.TryParse(strLocalMachineIP, out address))
                    {
                        xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=OS:" + strLocalMachineIP + "\\Private$\\UndeliveredQ";
                    }
                    else
                    {
                        xmlNewMediaConfigDoc.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=TCP:" + strLocalMachineIP + "\\Private$\\UndeliveredQ";
                    }
                    xmlNewMediaConfigDoc.Save(strMediaRequestRouterXMLPath);

                    objStreamReader = new StreamReader(strMediaRequestRouterXMLPath);
                    strValue = objStreamReader.ReadToEnd();
                    objStreamReader.Close();

                    // ISMEDIAPROCESSORONSAMENETWORK lookup: when a Cataloger.exe.Config exists in
                    // the backup folder, getValueFromBackupFile is used with the installed path;
                    // otherwise the installed file is read directly and a missing key gives "". If
                    // neither file exists the value stays null.
                    if (File.Exists(MigrationCommonWS.MigrationCommon.CreateBackupFolderPath() + "\\Binaries\\Cataloger.exe.Config"))
                    {
                        isImageProcessorMediaProcessorOnSameNetwork = MigrationCommonWS.MigrationCommon.getValueFromBackupFile((MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\Cataloger.exe.Config"), "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value");
                    }
                    else
                    {
                        webConfigFilePath = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\Cataloger.exe.Config";
                        if (File.Exists(webConfigFilePath))
                        {
                            XPathNavigator xpWebConfigMediaNavigator = new XPathDocument(webConfigFilePath).CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']");
                            if (xpWebConfigMediaNavigator != null)
                            {
                                isImageProcessorMediaProcessorOnSameNetwork = xpWebConfigMediaNavigator.GetAttribute("value", "");
                            }
                            else
                                isImageProcessorMediaProcessorOnSameNetwork = "";
                        }
                    }

                    // With the ImageProcessor on this machine, the MediaGenerator queue points at
                    // the local host, OS or TCP by address form.
                    if (strIsImageProcessorMediaPRocessorInstalled == "1")   // MediaGenerator and Cataloger are installed togather.
                    {
                        if (!IPAddress.TryParse(strLocalMachineIP, out address))
                        {
                            strValue = strValue.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + strLocalMachineIP + "\\Private$\\");
                        }
                        else
                        {
                            strValue = strValue.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + strLocalMachineIP + "\\Private$\\");
                        }
                    }
                    else
                    {
                        //check weather web 's imageprocessor on cataloger ip's exe 
                        //if yes  then same format as it was if cataloger's imageprocessor was on same m/c else HTTP
                        string isWebImageProcessorOnCatalogerSameNetWork = null;
                        if (File.Exists(MigrationCommonWS.MigrationCommon.CreateBackupFolderPath() + "\\Binaries\\Cataloger.exe.Config"))
                        {
                            isWebImageProcessorOnCatalogerSameNetWork = MigrationCommonWS.MigrationCommon.getValueFromBackupFile((MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\Cataloger.exe.Config"), "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value");
                        }
                        else
                        {
                            webConfigFilePath = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\Cataloger.exe.Config";
                            if (File.Exists(webConfigFilePath))
                            {
                                XPathNavigator xpWebConfigMediaNavigator = new XPathDocument(webConfigFilePath).CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']");
                                if (xpWebConfigMediaNavigator != null)
                                {
                                    isWebImageProcessorOnCatalogerSameNetWork = xpWebConfigMediaNavigator.GetAttribute("value", "");
                                }
                                else
                                    isWebImageProcessorOnCatalogerSameNetWork = "";
                            }
                        }
                        // ToUpper makes the test case-insensitive, so "True" and "TRUE" both keep
                        // the direct path.
                        if (!string.IsNullOrEmpty(isWebImageProcessorOnCatalogerSameNetWork) && isWebImageProcessorOnCatalogerSameNetWork.ToUpper() == "TRUE")       // If value is TRUE
                        {
                            if (!IPAddress.TryParse(strMediaGeneratorQPath, out address))
                            {
                                strValue = strValue.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + strMediaGeneratorQPath + "\\Private$\\");
                            }
                            else
                            {
                                strValue = strValue.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + strMediaGeneratorQPath + "\\Private$\\");
                            }
                        }
                        else
                        {
                            strValue = strValue.Replace("$MP_MEDIAGENERATOR_QPATH$", "HTTP://" + strMediaGeneratorQPath + "/msmq/Private$/");
                        }
                    }

                    // FLV host and protocol are filled directly in this route, with no
                    // same-network check.
                    strValue = strValue.Replace("$WS_FLVGENERATOR_MACHINEIP$", strFLVGeneratorMachine);
                    if (!IPAddress.TryParse(strFLVGeneratorMachine, out address))
                    {
                        strValue = strValue.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        strValue = strValue.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "TCP");
                    }

                    // With the MSOffice processor on this machine its queue points at the local
                    // host; otherwise the Cataloger's MSOFFICEPROCESSOR_ISONSAMENETWORK value
                    // picks direct OS/TCP or HTTP, as for the MediaGenerator.
                    if (strIsMSOfficeProcessorInstalled == "1")      //MSOffice Processor and Cataloger are installed togather..
                    {
                        if (!IPAddress.TryParse(strLocalMachineIP, out address))
                        {
                            strValue = strValue.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + strLocalMachineIP + "\\Private$\\");
                        }
                        else
                        {
                            strValue = strValue.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + strLocalMachineIP + "\\Private$\\");
                        }
                    }
                    else
                    {
                        //check weather web 's msofficeprocessor on cataloger ip's exe
                        //if yes  then same format as it was if cataloger's msofficeprocessor was on same m/c else HTTP
                        string isWebMSOfficeProcessorOnCatalogerSameNetWork = null;
                        // Same backup-or-installed lookup as above, for the MSOffice key.
                        if (File.Exists(MigrationCommonWS.MigrationCommon.CreateBackupFolderPath() + "\\Binaries\\Cataloger.exe.Config"))
                        {
                            isWebMSOfficeProcessorOnCatalogerSameNetWork = MigrationCommonWS.MigrationCommon.getValueFromBackupFile((MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\Cataloger.exe.Config"), "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value");
                        }
                        else
                        {
                            webConfigFilePath = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\Cataloger.exe.Config";
                            if (File.Exists(webConfigFilePath))
                            {
                                XPathNavigator xpWebConfigMediaNavigator = new XPathDocument(webConfigFilePath).CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']");
                                if (xpWebConfigMediaNavigator != null)
                                {
                                    isWebMSOfficeProcessorOnCatalogerSameNetWork = xpWebConfigMediaNavigator.GetAttribute("value", "");
                                }
                                else
                                    isWebMSOfficeProcessorOnCatalogerSameNetWork = "";
                            }
                        }
                        if (!string.IsNullOrEmpty(isWebMSOfficeProcessorOnCatalogerSameNetWork) && isWebMSOfficeProcessorOnCatalogerSameNetWork.ToUpper() == "TRUE")       // If value is TRUE
                        {
                            if (!IPAddress.TryParse(strMSOfficeProcessorQPath, out address))
                            {
                                strValue = strValue.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + strMSOfficeProcessorQPath + "\\Private$\\");
                            }
                            else
                            {
                                strValue = strValue.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + strMSOfficeProcessorQPath + "\\Private$\\");
                            }
                        }
                        else
                        {
                            strValue = strValue.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "HTTP://" + strMSOfficeProcessorQPath + "/msmq/Private$/");
                        }
                    }

                    // The ISMEDIAPROCESSORONSAMENETWORK value is looked up again with the same
                    // rules; it decides how web-service and local queue references are written.
                    if (File.Exists(MigrationCommonWS.MigrationCommon.CreateBackupFolderPath() + "\\Binaries\\Cataloger.exe.Config"))
                    {
                        isImageProcessorMediaProcessorOnSameNetwork = MigrationCommonWS.MigrationCommon.getValueFromBackupFile((MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\Cataloger.exe.Config"), "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value");
                    }
                    else
                    {
                        webConfigFilePath = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\Cataloger.exe.Config";
                        if (File.Exists(webConfigFilePath))
                        {
                            XPathNavigator xpWebConfigMediaNavigator = new XPathDocument(webConfigFilePath).CreateNavigator().SelectSingleNode("configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']");
                            if (xpWebConfigMediaNavigator != null)
                            {
                                isImageProcessorMediaProcessorOnSameNetwork = xpWebConfigMediaNavigator.GetAttribute("value", "");
                            }
                            else
                                isImageProcessorMediaProcessorOnSameNetwork = "";
                        }
                    }
                    // TRUE keeps direct format names and only fills the two protocol tokens by
                    // address form.
                    if (!string.IsNullOrEmpty(isImageProcessorMediaProcessorOnSameNetwork) && isImageProcessorMediaProcessorOnSameNetwork.ToUpper() == "TRUE")
                    {


                        if (!IPAddress.TryParse(strWSMachineIP, out address))
                        {
                            strValue = strValue.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            strValue = strValue.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                        }

                        if (!IPAddress.TryParse(strLocalMachineIP, out address))
                        {
                            strValue = strValue.Replace("$LOCALMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            strValue = strValue.Replace("$LOCALMACHINEIP_PROTOCOL$", "TCP");
                        }
                    }
                    else
                    {
                        strValue = strValue.Replace("$WSMACHINEIP$\\Private$\\", "//" + strMediaGeneratorQPath + "/msmq/Private$/");
                        strValue = strValue.Replace("$WSMACHINEIP_PROTOCOL$", "HTTP");
                        strValue = strValue.Replace("$LOCALMACHINEIP$\\Private$\\", "//" + strLocalMachineIP + "/msmq/Private$/");
                        strValue = strValue.Replace("$LOCALMACHINEIP_PROTOCOL$", "HTTP");
                    }
                    // The trailing separator is dropped as in the first route.
                    strValue = strValue.Replace("$INSTALLATIONDIR$", strInstallationDir.Substring(0, strInstallationDir.Length - 1));

                    // Bare tokens left after the HTTP rewrite, such as ones not followed by
                    // \Private$\, get the plain host values.
                    strValue = strValue.Replace("$WSMACHINEIP$", strWSMachineIP);
                    strValue = strValue.Replace("$LOCALMACHINEIP$", strLocalMachineIP);

                    objStreamWriter = new StreamWriter(strMediaRequestRouterXMLPath);
                    objStreamWriter.Write(strValue);
                    objStreamWriter.Close();

                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strMediaRequestRouterXMLPath);
                    Console.WriteLine("Updated file " + strMediaRequestRouterXMLPath);
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + strMediaRequestRouterXMLPath);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + strMediaRequestRouterXMLPath);
                }
            }

            // Third route needs both the Web Services and Cataloger flags to be exactly "0"; it
            // restores sections from the backup copy instead of filling tokens. The path in its
            // log message is set only if the first route ran, so it can be null.
            if (strIsMediaServerInstalled == "1" && strIsWebServiceInstalled == "0" && strIsCatalogerInstalled == "0")
            {
                try
                {
                    processMediaRequestRouterXMLForMediaServer();
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + strMediaRequestRouterXMLPath);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + strMediaRequestRouterXMLPath);
                }
            }
        }

        /// <summary>
        /// processMediaRequestRouterXMLForMediaServer
        /// </summary>

        private void processMediaRequestRouterXMLForMediaServer()
        {
            // Restores a Media Server's MediaRequestRouter.xml from its backup: the two queue path
            // values are copied when both documents have them, and each MEDIAPROCESSOR body in the
            // backup replaces the body of the same-named section in the new file. Sections
            // existing only in the new file stay as they are; sections only in the backup are not
            // added. Any exception goes back to UpdateMediaRequestRouterXML, which logs it.
            XmlDocument xmlOldMediaConfigDoc = null;
            XmlDocument xmlNewMediaConfigDoc = null;
            XPathNavigator xpMediaProcessorsOldConfigNav = null;
            XPathNavigator xpMediaProcessorsNewConfigNav = null;
            XPathNodeIterator xpMediaProcessorNavigator = null;
            XPathNavigator xpSolutionQueue = null;
            string oldConfigFilePath = null;
            string newConfigFilePath = null;
            string sharedRootPath = null;
            string sharedDriveRootValue = null;
            string webConfigFilePath = null;
            string valSolutionName = null;

            try
            {
                sharedRootPath = MigrationCommonWS.MigrationCommon.GetInstallationDir();
                webConfigFilePath = sharedRootPath + "ALMediaServices\\Web.Config";

                sharedDriveRootValue = MigrationCommonWS.MigrationCommon.getValueFromBackupFile(webConfigFilePath, "configuration/appSettings/add [@key='SHAREDDRIVEROOT']", "value");
                if (!string.IsNullOrEmpty(sharedDriveRootValue))
                {
                    sharedRootPath = sharedDriveRootValue;
                }

                // The backup path adds an explicit separator after CreateBackupFolderPath, while
                // the new path relies on the installation directory ending with one.
                oldConfigFilePath = MigrationCommonWS.MigrationCommon.CreateBackupFolderPath() + "\\Configuration\\XML\\MediaRequestRouter.xml";
                newConfigFilePath = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Configuration\\XML\\MediaRequestRouter.xml";

                xmlOldMediaConfigDoc = new XmlDocument();
                xmlNewMediaConfigDoc = new XmlDocument();

                // Loading either file throws when it is missing, so in that case nothing is saved.
                xmlOldMediaConfigDoc.Load(oldConfigFilePath);
                xmlNewMediaConfigDoc.Load(newConfigFilePath);

                xpMediaProcessorsOldConfigNav = xmlOldMediaConfigDoc.CreateNavigator();
                xpMediaProcessorsNewConfigNav = xmlNewMediaConfigDoc.CreateNavigator();

                // Each value is copied only when the element exists in both files; otherwise the
                // new file keeps its own.
                if (xpMediaProcessorsOldConfigNav.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH") != null && xpMediaProcessorsNewConfigNav.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH") != null)
                {
                    xpMediaProcessorsNewConfigNav.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").SetValue(xpMediaProcessorsOldConfigNav.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").Value);
                }

                if (xpMediaProcessorsOldConfigNav.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH") != null && xpMediaProcessorsNewConfigNav.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH") != null)
                {
                    xpMediaProcessorsNewConfigNav.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH").SetValue(xpMediaProcessorsOldConfigNav.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH").Value);
                }

                // Sections are matched by exact SOLUTIONNAME text; a backup section without the
                // attribute gives "" and matches only a new section whose attribute is empty.
                xpMediaProcessorNavigator = xpMediaProcessorsOldConfigNav.Select("MEDIAPROCESSORS/MEDIAPROCESSOR");
                while (xpMediaProcessorNavigator.MoveNext())
                {
                    valSolutionName = xpMediaProcessorNavigator.Current.GetAttribute("SOLUTIONNAME", "");
                    xpSolutionQueue = xpMediaProcessorsNewConfigNav.SelectSingleNode("MEDIAPROCESSORS/MEDIAPROCESSOR [@SOLUTIONNAME='" + valSolutionName + "']");
                    if (xpSolutionQueue != null)
                    {
                        // The whole child markup is replaced, so the new section's body gives way
                        // to the backup's, while the element and its attributes stay from the new
                        // file.
                        xpSolutionQueue.InnerXml = xpMediaProcessorNavigator.Current.InnerXml;
                    }

                }
                // Saved once after all sections are processed, so a failure partway leaves the
                // file on disk unchanged.
                xmlNewMediaConfigDoc.Save(newConfigFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        #region UpdateWelbezaQueueMgrConfigXML

        /// <summary>
        ///  UpdateWelbezaQueueMgrConfigXML
        /// </summary>
        private void UpdateWelbezaQueueMgrConfigXML()
        {
            // Fills the install-directory and web-service tokens of the queue manager config file,
            // reading and writing it on the shared base path rather than the installation
            // directory. It runs when any of five components is installed, and writes the InDesign
            // and FLV flags into class fields.
            string strIsSolutionsInstalled = null;
            string strIsWebServicesInstalled = null;
            string strIsCatalogerInstalled = null;
            string strWSMachineIP = null;
            string strDestPath = null;
            string strInstallationDir = null;
            StreamReader objStreamReader = null;
            StreamWriter objStreamWriter = null;
            string strWelbezaQueueMgrConfigXMLSetDefaultsText = null;
            IPAddress address = null;

            // These reads are outside the try, so a registry failure propagates to ExcuteUpdates
            // and aborts the installer.
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref strIsSolutionsInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref strIsWebServicesInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("CatalogerInstalled", ref strIsCatalogerInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("InDesign MediaProcessor Installed", ref IsIndesignMediaProcessorInstalled);
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("FLVGenerator MediaProcessor Installed", ref IsFLVGeneratorInstalled);
            strWSMachineIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");

            if (strIsWebServicesInstalled == "1" || IsIndesignMediaProcessorInstalled == "1" || IsFLVGeneratorInstalled == "1" || strIsCatalogerInstalled == "1" || strIsSolutionsInstalled == "1")
            {
                try
                {
                    strInstallationDir = MigrationCommonWS.MigrationCommon.GetInstallationDir();
                    // The file lives under the base path, so in a load-balanced layout the shared
                    // copy is edited directly.
                    strDestPath = MigrationCommonWS.MigrationCommon.GetBasePath() + "Configuration\\XML\\Welbeza Queue Manager Config.xml";

                    objStreamReader = new StreamReader(strDestPath);
                    strWelbezaQueueMgrConfigXMLSetDefaultsText = objStreamReader.ReadToEnd();
                    objStreamReader.Close();

                    // Same trailing-separator trim as for MediaRequestRouter.xml.
                    strWelbezaQueueMgrConfigXMLSetDefaultsText = strWelbezaQueueMgrConfigXMLSetDefaultsText.Replace("$INSTALLATIONDIR$", strInstallationDir.Substring(0, strInstallationDir.Length - 1));
                    strWelbezaQueueMgrConfigXMLSetDefaultsText = strWelbezaQueueMgrConfigXMLSetDefaultsText.Replace("$WSMACHINEIP$", strWSMachineIP);

                    // Protocol token by address form: IP literal gives TCP, machine name or null
                    // gives OS.
                    if (!IPAddress.TryParse(strWSMachineIP, out address))
                    {
                        strWelbezaQueueMgrConfigXMLSetDefaultsText = strWelbezaQueueMgrConfigXMLSetDefaultsText.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        strWelbezaQueueMgrConfigXMLSetDefaultsText = strWelbezaQueueMgrConfigXMLSetDefaultsText.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                    }


                    objStreamWriter = new StreamWriter(strDestPath);
                    objStreamWriter.Write(strWelbezaQueueMgrConfigXMLSetDefaultsText);
                    objStreamWriter.Close();

                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + strDestPath);
                    Console.WriteLine("Updated file " + strDestPath);
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + strDestPath);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + strDestPath);
                }
            }
        }
        #endregion
        #region UpdateSolutionAndWebServiceWebConfigFile

        /// <summary>
        /// This Method updates the Solutions and WebServices' web.config.
        /// </summary>
        private void UpdateSolutionAndWebServiceWebConfigFile()
        {
            StreamReader server = null;
            StreamWriter writer = null;
            string ConfigFileName = null;
            string ArchitecturePackageFileLocation = null;
            string sBusinessEventsServer = null;
            string sCataloger = null;
            string sFLVGenerator = null;
            string sMediaGenerator = null;
            string sInDesign = null;
            string sMediaServer = null;
            string sMediaStreaming = null;
            string sMSOfficeProcessor = null;
            string sSolutions = null;
            string sWebServiceMachine = null;
            string sWebServiceVirtualIP = null;
            string sShareRootSolutions = null;
            string sShareRootWebServices = null;
            string sAspNetStateServiceIP = null;
            string ConfigFileText = null;
            IPAddress address = null;
            string sSolutionVirtualIP = null;
            string sCommunicationProtocol = null;

            // This fills the class-level Is... fields used by the checks below.
            // IsMediaStreamingInstalled is not in the component list, so it is read from the
            // registry here.
            CheckForInstalledComponents();
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MediaStreamingInstalled", ref IsMediaStreamingInstalled);

            ArchitecturePackageFileLocation = MigrationCommonWS.MigrationCommon.GetInstallationDir();

            // Missing shared-root entries become "", so $SHAREDRIVEROOT$ is removed rather than
            // left in place.
            if (MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_Solutions") != null)
            {
                sShareRootSolutions = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_Solutions");
            }
            else
            {
                sShareRootSolutions = "";
            }

            if (MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_WebServices") != null)
            {
                sShareRootWebServices = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_WebServices");
            }
            else
            {
                sShareRootWebServices = "";
            }

            // All deployment entries are read once; each file pass below uses the ones it needs.
            sBusinessEventsServer = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/BusinessEventsServer");
            sCataloger = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Cataloger");
            sFLVGenerator = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator");
            sMediaGenerator = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator");
            sInDesign = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/InDesign");
            sMediaServer = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaServer");
            sMediaStreaming = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaStreaming");
            sMSOfficeProcessor = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor");
            sSolutions = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions");

            // Same virtual-IP choice as elsewhere; the chosen host also serves as the ASP.NET
            // state service host.
            if (!MigrationCommonWS.MigrationCommon.GetInstallationDir().Equals(MigrationCommonWS.MigrationCommon.GetBasePath()))
            {
                sWebServiceVirtualIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
            }
            else
            {
                sWebServiceVirtualIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
            }
            // Copied so the state service host follows the web-service choice above.
            sAspNetStateServiceIP = sWebServiceVirtualIP;

            sSolutionVirtualIP = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SolutionVirtualIP");
            sCommunicationProtocol = MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/CommunicationProtocol");


            //Update ClientTemplate's web.config file
            if (IsSolutionInstalled == "1")
            {
                try
                {
                    // ClientTemplate is rewritten only when IsFileDroppedByInstaller reports true
                    // for it; otherwise the file is left as it is.
                    ConfigFileName = ArchitecturePackageFileLocation + "ClientTemplate\\Web.Config";

                    if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(ConfigFileName))
                    {
                        server = new StreamReader(ConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();
                        // Business-events host and its protocol token by address form: IP literal
                        // gives TCP, machine name or null gives OS.
                        ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP$", sBusinessEventsServer);

                        if (!IPAddress.TryParse(sBusinessEventsServer, out address))
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                        }

                        ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", sShareRootSolutions);
                        ConfigFileText = ConfigFileText.Replace("$AL$MEDIASERVERIP$AL$", sMediaServer);

                        // With a shared root, ASP.NET state is served from the web-service
                        // machine; a non-shared setup uses 127.0.0.1.
                        if (!string.IsNullOrEmpty(sShareRootSolutions))
                        {
                            ConfigFileText = ConfigFileText.Replace("$ASPNETSTATESERVICEIP$", sAspNetStateServiceIP);
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$ASPNETSTATESERVICEIP$", "127.0.0.1");
                        }

                        // $SHAREDRIVEHTTPPATH$ becomes ALDATA with a Solutions shared root and is
                        // emptied without one.
                        if (!string.IsNullOrEmpty(sShareRootSolutions))
                        {
                            ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEHTTPPATH$", "ALDATA");
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEHTTPPATH$", "");
                        }




                        writer = new StreamWriter(ConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + ConfigFileName);
                        Console.WriteLine("Updated file " + ConfigFileName);

                    }
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + ConfigFileName);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + ConfigFileName);
                }
                //Update ALServices' web.config
                try
                {
                    // First pass over ALServices\Web.Config when Solutions are installed; it fills
                    // the business-events, shared-root and media-server tokens.
                    ConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "ALServices\\Web.Config";
                    if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(ConfigFileName))
                    {
                        server = new StreamReader(ConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();
                        ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP$", sBusinessEventsServer);
                        if (!IPAddress.TryParse(sBusinessEventsServer, out address))
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                        }
                        ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", sShareRootSolutions);
                        ConfigFileText = ConfigFileText.Replace("$AL$MEDIASERVERIP$AL$", sMediaServer);
                        // With the Web Services flag exactly "0" the session-validation token is
                        // removed here; with any other value it stays for a later pass over the
                        // same file.
                        if (IsWebServiceInstalled == "0")
                        {
                            ConfigFileText = ConfigFileText.Replace("$AL$SESSIONVALIDATION$AL$", "");
                        }

                        writer = new StreamWriter(ConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + ConfigFileName);
                        Console.WriteLine("Updated file " + ConfigFileName);
                    }
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + ConfigFileName);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + ConfigFileName);
                }

                //Update Integration Services' web.config
                try
                {
                    // $WSMACHINEIP$ gets the virtual or direct web-service host chosen above.
                    ConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "ALIntegrationServices\\Web.Config";
                    if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(ConfigFileName))
                    {
                        server = new StreamReader(ConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();
                        ConfigFileText = ConfigFileText.Replace("$WSMACHINEIP$", sWebServiceVirtualIP);

                        //Assembly name for upload file optimization of SOAP.
                        ConfigFileText = ConfigFileText.Replace("$AL$UPLOADASSEMBLYNAME$AL$", MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\ALCommonExtension.dll");

                        writer = new StreamWriter(ConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + ConfigFileName);
                        Console.WriteLine("Updated file " + ConfigFileName);
                    }
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + ConfigFileName);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + ConfigFileName);
                }
            }
            //Update ALServices' web.config in case of Web Service installed on same network
            if (IsWebServiceInstalled == "1")
            {
                try
                {
                    // Runs after the Solutions pass on the same file, so only tokens still present
                    // are filled here.
                    ConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "ALServices\\Web.Config";

                    if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(ConfigFileName))
                    {
                        server = new StreamReader(ConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();
                        ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP$", sBusinessEventsServer);
                        if (!IPAddress.TryParse(sBusinessEventsServer, out address))
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                        }
                        // The same-network flags are set to TRUE outright, since Web Services are
                        // on this machine.
                        ConfigFileText = ConfigFileText.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        ConfigFileText = ConfigFileText.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", sShareRootWebServices);
                        ConfigFileText = ConfigFileText.Replace("$AL$SOLUTIONMACHINEIP$AL$", sSolutions);
                        ConfigFileText = ConfigFileText.Replace("$AL$MSOfficeProcessorIP$AL$", sMSOfficeProcessor);

                        writer = new StreamWriter(ConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + ConfigFileName);
                        Console.WriteLine("Updated file " + ConfigFileName);
                    }
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + ConfigFileName);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + ConfigFileName);
                }
            }


            //Update ALServices' web.config in case of Cataloger Installed
            if (IsCatalogerInstalled == "1")
            {
                try
                {
                    // Removes any $SHAREDRIVEROOT$ still present; with no earlier pass the root
                    // becomes empty for a Cataloger.
                    ConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "ALServices\\Web.Config";

                    if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(ConfigFileName))
                    {
                        server = new StreamReader(ConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();
                        ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", "");
                        writer = new StreamWriter(ConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + ConfigFileName);
                        Console.WriteLine("Updated file " + ConfigFileName);
                    }
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + ConfigFileName);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + ConfigFileName);
                }
            }

            // Shared pass for Web Services, Cataloger or Media Server: fills the installation
            // path, a fixed default path and timeout, the upload assembly path and the deployment
            // mode.
            if (IsWebServiceInstalled == "1" || IsCatalogerInstalled == "1" || IsMediaServerInstalled == "1")
            {
                try
                {
                    ConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "ALServices\\Web.Config";

                    if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(ConfigFileName))
                    {
                        server = new StreamReader(ConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();

                        ConfigFileText = ConfigFileText.Replace("$AL$ALINSTALLATIONPATH$AL$", MigrationCommonWS.MigrationCommon.GetInstallationDir());
                        ConfigFileText = ConfigFileText.Replace("$AL$DEFAULTPATH$AL$", "C:\\Temp");

                        ConfigFileText = ConfigFileText.Replace("$AL$MEDIAPROCESSINGTIMEOUT$AL$", "3600000");
                        //Assembly name for upload file optimization of SOAP.
                        ConfigFileText = ConfigFileText.Replace("$AL$UPLOADASSEMBLYNAME$AL$", MigrationCommonWS.MigrationCommon.GetInstallationDir() + "Binaries\\ALCommonExtension.dll");

                        // SINGLE needs Solutions, Cataloger and Web Services all "1" in the class
                        // fields; otherwise MULTI.
                        if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            ConfigFileText = ConfigFileText.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }

                        ConfigFileText = ConfigFileText.Replace("$AL$MEDIASERVERIP$AL$", sMediaServer);

                        // With Web Services the token becomes an httpModules element registering
                        // SessionValidation; otherwise it is replaced with a single space.
                        if (IsWebServiceInstalled == "1")
                        {
                            ConfigFileText = ConfigFileText.Replace("$AL$SESSIONVALIDATION$AL$", "<httpModules><add name=\"SessionValidation\" type=\"SessionValidation.SessionValidation, SessionValidation\" /></httpModules>");
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$AL$SESSIONVALIDATION$AL$", " ");
                        }

                        writer = new StreamWriter(ConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + ConfigFileName);
                        Console.WriteLine("Updated file " + ConfigFileName);
                    }
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + ConfigFileName);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + ConfigFileName);
                }
            }

            //Update Alservices' web.config if Business Event Server
            if (IsBussinessEventsServerInstalled == "1")
            {
                try
                {
                    // This pass depends on IsBussinessEventsServerInstalled, which only
                    // CheckForInstalledComponents sets. Here $INSTALLATIONDIR$ keeps the trailing
                    // separator, unlike in MediaRequestRouter.xml.
                    ConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "ALServices\\Web.Config";

                    if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(ConfigFileName))
                    {
                        server = new StreamReader(ConfigFileName);
                        ConfigFileText = server.ReadToEnd();
                        server.Close();
                        // Tokens already filled by earlier passes are absent, so only the ones
                        // still present change.
                        ConfigFileText = ConfigFileText.Replace("$INSTALLATIONDIR$", MigrationCommonWS.MigrationCommon.GetInstallationDir());
                        ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", sShareRootSolutions);
                        ConfigFileText = ConfigFileText.Replace("$AL$SESSIONVALIDATION$AL$", "<httpModules><add name=\"SessionValidation\" type=\"SessionValidation.SessionValidation, SessionValidation\" /></httpModules>");

                        //Should be this.This will be used in configuring ASPNEt State Service
                        ConfigFileText = ConfigFileText.Replace("$AL$ALINSTALLATIONPATH$AL$", MigrationCommonWS.MigrationCommon.GetInstallationDir());

                        ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP$", sBusinessEventsServer);

                        if (!IPAddress.TryParse(sBusinessEventsServer, out address))
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            ConfigFileText = ConfigFileText.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                        }

                        writer = new StreamWriter(ConfigFileName);
                        writer.Write(ConfigFileText);
                        writer.Close();
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + ConfigFileName);
                        Console.WriteLine("Updated file " + ConfigFileName);
                    }
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + ConfigFileName);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + ConfigFileName);
                }
            }

            if (IsMediaStreamingInstalled == "1")
            {
                try
                {
                    ConfigFileName = MigrationCommonWS.MigrationCommon.GetInstallationDir() + "ALServices\\Web.Config";

                    // Unlike the other passes this one does not call IsFileDroppedByInstaller, so
                    // a missing file throws and is logged by the catch.
                    server = new StreamReader(ConfigFileName);
                    ConfigFileText = server.ReadToEnd();
                    server.Close();
                    ConfigFileText = ConfigFileText.Replace("$SHAREDRIVEROOT$", "");
                    writer = new StreamWriter(ConfigFileName);
                    writer.Write(ConfigFileText);
                    writer.Close();
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + ConfigFileName);
                    Console.WriteLine("Updated file " + ConfigFileName);
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + ConfigFileName);
                    MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + ConfigFileName);
                }
            }
        }
        #endregion

        #region AddImpersonationTag
        /// <summary>
        /// This method adds the Impersonation tag in Solutions's and WebServices's web.config
        /// </summary>
        private void AddImpersonationTag()
        {
            // For each installed component's web.config, ensures configuration/system.web exists
            // and, when it has no identity child, prepends the identity element built by
            // getIdentityTag, then saves through XmlDocument. An existing identity element is left
            // untouched and only logged. Each file has its own catch; a file without a
            // configuration root throws when the new system.web node is appended and is logged
            // there.
            string strIsSolutionInstalled = null;
            string strIsWebServicesInstalled = null;
            string strIsCatalogerInstalled = null;
            string strIsMediaServerInstalled = null;
            string strInstallationDir = null;
            string strBasePath = null;
            string strConfigFileName = null;
            string strConfigFileText = null;
            string strIdentityTag = null;
            XmlDocument xmlConfigFileName = null;
            XPathNavigator xpCurrentTag = null;
            XmlNode newTag = null;
            string strIdentityTagText = null;
            string strIsMediaStreamingInstalled = null;

            try
            {
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref strIsSolutionInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref strIsWebServicesInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("CatalogerInstalled", ref strIsCatalogerInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MediaServer Installed", ref strIsMediaServerInstalled);
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("MediaStreamingInstalled", ref strIsMediaStreamingInstalled);

                strInstallationDir = MigrationCommonWS.MigrationCommon.GetInstallationDir();
                strBasePath = MigrationCommonWS.MigrationCommon.GetBasePath();
                MigrationCommonWS.MigrationCommon.IsInstalledOSWin2008();

                if (strIsWebServicesInstalled == "1")
                {
                    //Update Web Service's WEB.Config
                    try
                    {
                        strConfigFileName = strInstallationDir + "ALServices\\Web.Config";
                        if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(strConfigFileName))
                        {
                            xmlConfigFileName = new XmlDocument();
                            xmlConfigFileName.Load(strConfigFileName);

                            // The identity tag is built before checking whether it is needed, so
                            // the password lookup and any missing-password log happen even when
                            // identity already exists.
                            xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");

                            strIdentityTag = getIdentityTag(strConfigFileName, out strIdentityTagText);

                            if (xpCurrentTag == null)
                            {
                                // A missing system.web is created and reselected through a fresh
                                // navigator so the insertion below targets the new node.
                                newTag = xmlConfigFileName.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlConfigFileName.SelectSingleNode("configuration").AppendChild(newTag);
                                xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            if (xpCurrentTag.SelectSingleNode("identity") == null)
                            {
                                // The identity markup is placed before the existing children by
                                // rewriting system.web's inner XML; only a direct identity child
                                // is detected, not one elsewhere in the file.
                                strConfigFileText = xpCurrentTag.InnerXml;
                                strConfigFileText = strIdentityTag + strConfigFileText;
                                xpCurrentTag.InnerXml = strConfigFileText;
                                xmlConfigFileName.Save(strConfigFileName);
                                // The log uses the tag from the out parameter, whose password is
                                // encrypted, not the plain tag written to the file.
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" added in " + strConfigFileName);
                            }
                            else
                            {
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                                Console.WriteLine("Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }

                if (strIsSolutionInstalled == "1")
                {
                    //Update ClientTemplate's Web.Config
                    try
                    {
                        // Same insertion for ClientTemplate\Web.Config, gated by
                        // IsFileDroppedByInstaller.
                        strConfigFileName = strInstallationDir + "ClientTemplate\\Web.Config";
                        if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(strConfigFileName))
                        {
                            xmlConfigFileName = new XmlDocument();
                            xmlConfigFileName.Load(strConfigFileName);

                            xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");

                            strIdentityTag = getIdentityTag(strConfigFileName, out strIdentityTagText);

                            if (xpCurrentTag == null)
                            {
                                newTag = xmlConfigFileName.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlConfigFileName.SelectSingleNode("configuration").AppendChild(newTag);
                                xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            if (xpCurrentTag.SelectSingleNode("identity") == null)
                            {
                                strConfigFileText = xpCurrentTag.InnerXml;
                                strConfigFileText = strIdentityTag + strConfigFileText;
                                xpCurrentTag.InnerXml = strConfigFileText;
                                xmlConfigFileName.Save(strConfigFileName);
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" added in " + strConfigFileName);
                            }
                            else
                            {
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                                Console.WriteLine("Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }

                    //Update Integration Service's Web.Config
                    try
                    {
                        // Same insertion for ALIntegrationServices\Web.Config.
                        strConfigFileName = strInstallationDir + "ALIntegrationServices\\Web.Config";
                        if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(strConfigFileName))
                        {
                            xmlConfigFileName = new XmlDocument();
                            xmlConfigFileName.Load(strConfigFileName);

                            xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");

                            strIdentityTag = getIdentityTag(strConfigFileName, out strIdentityTagText);

                            if (xpCurrentTag == null)
                            {
                                newTag = xmlConfigFileName.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlConfigFileName.SelectSingleNode("configuration").AppendChild(newTag);
                                xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            if (xpCurrentTag.SelectSingleNode("identity") == null)
                            {
                                strConfigFileText = xpCurrentTag.InnerXml;
                                strConfigFileText = strIdentityTag + strConfigFileText;
                                xpCurrentTag.InnerXml = strConfigFileText;
                                xmlConfigFileName.Save(strConfigFileName);
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" added in " + strConfigFileName);
                            }
                            else
                            {
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                                Console.WriteLine("Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }
                if (strIsCatalogerInstalled == "1")
                {
                    //Update Cataloger web.config
                    try
                    {
                        // Same insertion for ADCataloger\Web.Config when a Cataloger is installed.
                        strConfigFileName = strInstallationDir + "ADCataloger\\Web.Config";
                        if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(strConfigFileName))
                        {
                            xmlConfigFileName = new XmlDocument();
                            xmlConfigFileName.Load(strConfigFileName);

                            xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");

                            strIdentityTag = getIdentityTag(strConfigFileName, out strIdentityTagText);

                            if (xpCurrentTag == null)
                            {
                                newTag = xmlConfigFileName.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlConfigFileName.SelectSingleNode("configuration").AppendChild(newTag);
                                xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            if (xpCurrentTag.SelectSingleNode("identity") == null)
                            {
                                strConfigFileText = xpCurrentTag.InnerXml;
                                strConfigFileText = strIdentityTag + strConfigFileText;
                                xpCurrentTag.InnerXml = strConfigFileText;
                                xmlConfigFileName.Save(strConfigFileName);
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" added in " + strConfigFileName);
                            }
                            else
                            {
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                                Console.WriteLine("Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }

                //Update ALMediaServer web.config if Media Server installed on remote machine.
                if(strIsMediaServerInstalled == "1")
                {
                    try
                    {
                        // Same insertion for ALMediaServices\Web.Config when a Media Server is
                        // installed.
                        strConfigFileName = strInstallationDir + "ALMediaServices\\Web.Config";
                        if (MigrationCommonWS.MigrationCommon.IsFileDroppedByInstaller(strConfigFileName))
                        {
                            xmlConfigFileName = new XmlDocument();
                            xmlConfigFileName.Load(strConfigFileName);
                            //The system.web tag is looked up directly under configuration.
                            xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");

                            strIdentityTag = getIdentityTag(strConfigFileName, out strIdentityTagText);

                            if (xpCurrentTag == null)
                            {
                                newTag = xmlConfigFileName.CreateNode(XmlNodeType.Element, "system.web", "");
                                xmlConfigFileName.SelectSingleNode("configuration").AppendChild(newTag);
                                xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");
                            }

                            if (xpCurrentTag.SelectSingleNode("identity") == null)
                            {
                                strConfigFileText = xpCurrentTag.InnerXml;
                                strConfigFileText = strIdentityTag + strConfigFileText;
                                xpCurrentTag.InnerXml = strConfigFileText;
                                xmlConfigFileName.Save(strConfigFileName);
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" added in " + strConfigFileName);
                            }
                            else
                            {
                                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                                Console.WriteLine("Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }

                //Update web.config of MediaStreaming
                if (strIsMediaStreamingInstalled == "1")
                {
                    try
                    {
                        // Media Streaming edits ALServices\Web.Config without the
                        // IsFileDroppedByInstaller check, so a missing file throws and is logged
                        // by the catch.
                        strConfigFileName = strInstallationDir + "ALServices\\Web.Config";

                        xmlConfigFileName = new XmlDocument();
                        xmlConfigFileName.Load(strConfigFileName);

                        xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");

                        strIdentityTag = getIdentityTag(strConfigFileName, out strIdentityTagText);

                        if (xpCurrentTag == null)
                        {
                            newTag = xmlConfigFileName.CreateNode(XmlNodeType.Element, "system.web", "");
                            xmlConfigFileName.SelectSingleNode("configuration").AppendChild(newTag);
                            xpCurrentTag = xmlConfigFileName.CreateNavigator().SelectSingleNode("configuration/system.web");
                        }

                        if (xpCurrentTag.SelectSingleNode("identity") == null)
                        {
                            strConfigFileText = xpCurrentTag.InnerXml;
                            strConfigFileText = strIdentityTag + strConfigFileText;
                            xpCurrentTag.InnerXml = strConfigFileText;
                            xmlConfigFileName.Save(strConfigFileName);
                            MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" added in " + strConfigFileName);
                        }
                        else
                        {
                            MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                            Console.WriteLine("Impersonation tag \"" + strIdentityTagText + "\" already present in " + strConfigFileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                        MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
            }
        }

        /// <summary>
        /// getIdentityTag
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="EncryptedTag"></param>
        /// <returns></returns>
        private string getIdentityTag(string FilePath, out string EncryptedTag)
        {
            // Returns the identity element written to the file, with the password as plain text,
            // and sets EncryptedTag to the same element with the password passed through
            // ALCommon.Encrypt, which callers use only in log messages. The password comes first
            // from the impersonating identity element of the backup copy, then from the
            // ALUserPassword configuration entry after ALCommon.Decrypt. If both are empty, an
            // error asking for manual entry is recorded and a tag with an empty password is still
            // returned.
            string sPassword = null;
            string sWarning = null;
            EncryptedTag = null;

            // Only an identity element with impersonate='true' counts; its password attribute is
            // the first source.
            sPassword = MigrationCommonWS.MigrationCommon.getValueFromBackupFile(FilePath, "configuration/system.web/identity [@impersonate='true']", "password");

            if (string.IsNullOrEmpty(sPassword))
            {
                if (MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/ALUserPassword") != null)
                {
                    // The configured password is decrypted before use; an empty decrypted value
                    // still counts as missing in the check below.
                    sPassword = ALCommon.Decrypt(MigrationCommonWS.MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/ALUserPassword"));
                }
            }

            if (string.IsNullOrEmpty(sPassword))
            {
                // The message points at the backup copy by swapping the installation-directory
                // text for the backup folder path plus a separator.
                sWarning = FilePath.Replace(MigrationCommonWS.MigrationCommon.GetInstallationDir(), MigrationCommonWS.MigrationCommon.CreateBackupFolderPath() + "\\");

                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(null, "Identity tag not present in backup file " + sWarning + ". Please manually add the password for \"ALUser\" in the file " + FilePath, MethodInfo.GetCurrentMethod().Name));
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Identity tag not present in backup file " + sWarning + "Please manually add the password for \"ALUser\" in the file " + FilePath);
            }
            EncryptedTag = "<identity impersonate=\"true\" userName=\"ALUser\" password=\"" + ALCommon.Encrypt(sPassword) + "\"/>";
            // The same markup as EncryptedTag but with the password as read, which is the form
            // inserted into web.config.
            return "<identity impersonate=\"true\" userName=\"ALUser\" password=\"" + sPassword + "\"/>";

        }

        #endregion

        #region CheckForInstalledComponents
        /// <summary>
        /// CheckForInstalledComponents
        /// </summary>
        private void CheckForInstalledComponents()
        {
            // Copies component flags from the hashtable returned by GetComponentsInstalled into
            // the class fields, using a fixed list of nine keys. A key missing from the hashtable
            // yields null from the indexer, ToString then throws, and the catch aborts the
            // installer, so every listed key must be present.
            Hashtable htInstalledComponentsList = null;
            string[] strComponentList = null;

            try
            {
                htInstalledComponentsList = MigrationCommonWS.MigrationCommon.GetComponentsInstalled();
                // The list is split on ';' with empty entries dropped; spaces inside names are
                // part of the keys, so "MediaServer Installed" and "CatalogerInstalled" are looked
                // up exactly as written.
                strComponentList = "BusinessEventsServer Installed;CatalogerInstalled;FLVGenerator MediaProcessor Installed;ImageProcessor MediaProcessor Installed;InDesign MediaProcessor Installed;MediaServer Installed;MSOfficeProcessor MediaProcessor Installed;SolutionsInstalled;WebServicesInstalled".Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);


                // Each name picks its field through the switch, and the stored value is kept as
                // its ToString text, which the "1" and "0" checks elsewhere compare against.
                for (int i = 0; i < strComponentList.Length; i++)
                {
                    switch (strComponentList[i])
                    {
                        case "BusinessEventsServer Installed":
                            // The class field name differs from the key, but the key text is what
                            // selects it.
                            IsBussinessEventsServerInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "CatalogerInstalled":
                            IsCatalogerInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "FLVGenerator MediaProcessor Installed":
                            IsFLVGeneratorInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "ImageProcessor MediaProcessor Installed":
                            IsImageProcessorMediaPRocessorInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "InDesign MediaProcessor Installed":
                            IsIndesignMediaProcessorInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "MediaServer Installed":
                            IsMediaServerInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "MediaStreamingInstalled":
                            IsMediaStreamingInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "MSOfficeProcessor MediaProcessor Installed":
                            IsMSOfficeProcessorInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "SolutionsInstalled":
                            IsSolutionInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        case "WebServicesInstalled":
                            IsWebServiceInstalled = htInstalledComponentsList[strComponentList[i]].ToString();
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                MigrationCommonWS.MigrationCommon.WriteToGlobalLog("Exception occurred while Executing " + MethodInfo.GetCurrentMethod().Name + ".Hence, aborting installer. \n Exception: " + ex.Message);
                MigrationCommonWS.MigrationCommon.WriteErrorToNTFS(MigrationCommonWS.MigrationCommon.PrepareErrorXML(ex, null, MethodInfo.GetCurrentMethod().Name));
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                MigrationCommonWS.MigrationCommon.AbortInstaller(ex.Message);
            }
        }
        #endregion

        #region CreateRegistryKeyForExternalAccess

        ///<summary>
        ///CreateRegistryKeyForExternalAccess
        ///For 6.0_R14 onwards, this function shall be used to create a registry key by Update Manager ,
        ///which can be used by product Updates.
        ///Keys are currently created for  solutions alone.As these two keys are used by Cataloger to create Business Event MSMQ,it is sufficient to create
        ///them for solutions.ASSUMPTION is that if someone is using product updates for R15 or above,he will be using solutions.
        ///As R14 product update does not use this function ,for R14 registry values would have been hard coded in ALCommon class.
        ///</summary>
        /// <returns></returns>
        private void CreateRegistryKeyForExternalAccess()
        {
            string registryValue = null;
            MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref IsSolutionInstalled);
            if (IsSolutionInstalled == "1")
            {
                // The secondary Cataloger address is preferred; a null or empty value falls back
                // to the primary one.
                MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("SecondaryCatalogerMachineIP", ref registryValue);
                if (string.IsNullOrEmpty(registryValue))
                {
                    MigrationCommonWS.MigrationCommon.ReadWelbezaRegistry("CatalogerMachineIP", ref registryValue);
                }
                // If both addresses are empty, the key is still created with that empty or null
                // value.
                MigrationCommonWS.MigrationCommon.CreateRegistryKey("CatalogerMachineIP_For_ExternalAccess", registryValue);
                MigrationCommonWS.MigrationCommon.CreateRegistryKey("CommunicationProtocol_For_ExternalAccess", "HTTP://");
            }
        }
        #endregion

        #region InstallDLLToGAC

        /// <summary>
        /// This functio shall be  generic function to install dll to GAC(Global Assembly Cache)
        /// </summary>
        /// <param name="DLLName"></param>
        private void InstallDLLToGAC(string DLLName)
        {
            // Installs the named assembly into the GAC through
            // System.EnterpriseServices.Internal.Publish.GacInstall, taking it from a SASMOMTools
            // folder beside the installation directory. A missing file or failed install is only
            // logged, so the update continues either way.
            string strDestinationDir = null;
            string strSrcDir = null;

            strDestinationDir = MigrationCommonWS.MigrationCommon.GetInstallationDir();
            // "..\" climbs one level from the installation directory, so <install>\..\SASMOMTools
            // names a sibling folder; the path is not normalised before use.
            strSrcDir = strDestinationDir + "..\\SASMOMTools"; //Source path

            if (File.Exists(strSrcDir + "\\" + DLLName))
            {
                try
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "DLL " + DLLName + " installation to GAC Started.");
                    Publish Publish = new Publish();
                    // GacInstall takes the full path of the assembly file.
                    Publish.GacInstall(strSrcDir + "\\" + DLLName);
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "DLL " + DLLName + " installation to GAC Successful.");
                }
                catch (System.Security.SecurityException se)
                {
                    // Security failures log the demanded action and assembly details from
                    // SecurityException for diagnosis.
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to install Dll " + DLLName + " to GAC. Action: " + se.Action
                            + " Data: " + se.Data + " Failed Assembly Info: " + se.FailedAssemblyInfo + " GrantedSet: " + se.GrantedSet);
                }
                catch (Exception ex)
                {
                    MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to install Dll " + DLLName + " to GAC. Please refer troubleshooting section of installation guide to install it manually." + "Message: " + ex.Message + " Source: " + ex.Source.ToString());
                }
            }
            else
            {
                // Only logged; the update goes on without the assembly in the GAC.
                MigrationCommonWS.MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Severe Error. Installer is probably corrupt and Installation will be unusable. Unable to find DLL " + DLLName + " at the following location: " + strSrcDir + "\\" + DLLName);
            }

        }
        #endregion
    }
}
