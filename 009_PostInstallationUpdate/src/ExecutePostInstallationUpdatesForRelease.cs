/*
 * Rewrites an installed release's configuration files so that their placeholder tokens hold this
 * deployment's machine addresses, paths and settings. ExecuteUpdatesForRelease first loads the
 * installed-component flags, then reads shared-drive roots and machine addresses from the
 * migration configuration and picks one local address. It then walks a fixed sequence of
 * component-gated blocks; most read a file as text, replace tokens and write it back, and a few
 * edit nodes through XmlDocument. Values that cannot be derived are restored from the previous
 * installation's backup through MigrationCommon helpers. A failure in one file is logged and the
 * run continues, while a failure outside those per-file guards aborts the installer.
 */
using System;
using System.IO;
using System.Net;
using Welbeza;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Reflection;
using MigrationCommonWS;

namespace PostInstallationUpdate
{
    /// <summary>
    /// Holds the installed-component flags for one run and carries out every post-installation
    /// rewrite. Callers construct it, which publishes the release version, and then call
    /// ExecuteUpdatesForRelease, which loads the flags itself before doing anything else. Several
    /// files are visited by more than one component block. Because String.Replace removes a token
    /// once it fills it, the first block that reaches a token decides its value, and later blocks
    /// change only tokens that are still present. AddImpersonationTag is a separate pass that reads
    /// its own flags from the registry instead of from these fields.
    /// </summary>
    class ExecutePostInstallationUpdatesForRelease
    {
        /// <summary>
        /// Version parts of the installed release. The constructor fills them through ref
        /// parameters and then copies them onto the static MigrationCommon fields, so shared helper
        /// code sees the same three values without a reference to this object.
        /// </summary>
        private string MajorNumber;
        private string MinorNumber;
        private string UpdateNumber;

        /// <summary>
        /// Component flags stored as strings. The code compares them with "1" for installed and, in
        /// some places, with "0" explicitly. They stay null until CheckForInstalledComponents runs,
        /// so a check made before then never matches. Where a block tests "1" and "0" in separate
        /// branches, a value that is neither takes no branch and leaves that token for a later
        /// pass.
        /// </summary>
        private string IsMSOfficeProcessorInstalled;
        private string IsIndesignMediaProcessorInstalled;
        private string IsFLVGeneratorInstalled;
        private string IsSolutionInstalled;
        private string IsBussinessEventsServerInstalled;
        private string IsWebServiceInstalled;
        private string IsCatalogerInstalled;
        private string IsMediaServerInstalled;
        private string IsImageProcessorMediaPRocessorInstalled;


        /// <summary>
        /// Constructor to initialise variable/Global objects required by class
        /// </summary>
        public ExecutePostInstallationUpdatesForRelease()
        {
            // The helper fills the three parts through ref parameters, and the next steps publish
            // them on MigrationCommon. The version is therefore known before any update step runs.
            MigrationCommon.getInstallationVersion(ref MajorNumber, ref MinorNumber, ref UpdateNumber);
            MigrationCommon.MajorNumber = MajorNumber;
            MigrationCommon.MinorNumber = MinorNumber;
            MigrationCommon.UpdateNumber = UpdateNumber;
        }

        /// <summary>
        /// Runs the whole update in a fixed order: component flags, shared roots and addresses,
        /// choice of the local address, then per-component file rewrites, the tenant list, SetInit
        /// details, shared-drive copies and e-mail details. Each file rewrite sits in its own try,
        /// so a missing or malformed file only produces log entries. The order matters because a
        /// file visited twice keeps whatever the first visit put in place of a token. Anything
        /// thrown outside the per-file guards reaches the final catch, which aborts the installer.
        /// </summary>
        public void ExecuteUpdatesForRelease()
        {
            // One reader, one writer and one text buffer are shared by every step. Each step
            // closes its reader before it opens a writer on the same path, and closes the writer
            // before the next step opens another file, so no handle is held across steps when a
            // step succeeds.
            StreamReader reader = null;
            StreamWriter writer = null;
            // Receives the parsed value of each IPAddress.TryParse call. Only the boolean result
            // of those calls is used below; the parsed address itself is never read.
            IPAddress IP = null;
            string xmlStr = null;
            string inputFilePath = null;
            string InstallationPath = null;
            string BESMachineIP = null;
            string CatalogerMachineIP_Primary = null;
            string CatalogerMachineIP_Secondary = null;
            string FLVGeneratorMachineIP = null;
            string ImageProcessorMachineIP = null;
            string InDesignMachineIP = null;
            string MediaServerMachineIP = null;
            string MSOfficeProcessorMachineIP = null;
            string SolutionMachineIP = null;
            string WebServiceIP = null;
            string TargetIP = null;
            string SharedRootDriveName_Solutions = null;
            string SharedRootDriveName_WebServices = null;
            string InternetAddress = null;
            string IsPrimaryCataloger = null;
            string SIDFileLocation = null;
            
            // Failures that escape the per-file handlers land in the catch at the end and stop the
            // installer. These include errors while reading settings, building the tenant list,
            // copying to the shared drives, or in the media-server router pass, which rethrows.
            try
            {
                // Must run before anything else, because every block below is chosen by the flags
                // it sets. If a component key is missing, it aborts the installer itself instead
                // of returning partial flags.
                CheckForInstalledComponents();

                //Read SharedRootDriveName_Solutions / SharedRootDriveName_WebServices
                InstallationPath = MigrationCommon.GetInstallationDir();
                // An unset root is stored as an empty string, so later code can test it with
                // string.IsNullOrEmpty and write it into files without inserting the text of a
                // null. With a root of "S:\Share\", files receive that prefix; with none, their
                // share-root tokens become empty.
                if (MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_Solutions") != null)
                {
                    SharedRootDriveName_Solutions = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_Solutions");
                }
                else
                {
                    SharedRootDriveName_Solutions = "";
                }
                if (MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_WebServices") != null)
                {
                    SharedRootDriveName_WebServices = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SharedDriveRoot_WebServices");
                }
                else
                {
                    SharedRootDriveName_WebServices = "";
                }

                //Read all machine IPs
                BESMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/BusinessEventsServer");
                // Each address comes straight from the migration configuration, and a missing
                // entry leaves the variable null. String.Replace with a null replacement removes
                // the token instead of throwing, so a missing address leaves an empty value in the
                // files. IPAddress.TryParse returns false for null, so such a value is also
                // treated as a host name wherever a protocol is chosen.
                CatalogerMachineIP_Primary = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Cataloger");
                CatalogerMachineIP_Secondary = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SecondaryCataloger");
                FLVGeneratorMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator");
                ImageProcessorMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator");
                InDesignMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/InDesign");
                MediaServerMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaServer");
                MSOfficeProcessorMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor");
                SolutionMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/Solutions");
                InternetAddress = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/InternetAccessibleNameforWebserver");
                // When the installation directory differs from the base path, the web-service
                // virtual address replaces the physical web-service machine. Every later
                // "localhost" and most $WSMACHINEIP$ substitutions inherit this choice. The first
                // MediaRequestRouter pass instead reads the WebServices entry again directly.
                if (!MigrationCommon.GetInstallationDir().Equals(MigrationCommon.GetBasePath()))
                {
                    WebServiceIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServiceVirtualIP");
                }
                else
                {
                    WebServiceIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");
                }
                TargetIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SolutionVirtualIP");
                // Read here but used only by the SetInit step near the end, which writes it into
                // SIDFILELOCATION whenever it is non-empty.
                SIDFileLocation = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/SIDFileLocation");
                MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/CommunicationProtocol");

                // Chooses the address written wherever the business events server or the local
                // machine is meant. The checks run in the written order and each match overwrites
                // the previous one, so the last installed component in that order wins. For
                // example, a machine with solution, web service and media server ends with the
                // media-server address. A machine with none of these flags keeps the
                // BusinessEventsServer entry. Later blocks depend on this: a locally installed
                // image processor is addressed through this value, which equals its own address
                // unless the office processor is also local.
                if (IsSolutionInstalled == "1")
                {
                    BESMachineIP = SolutionMachineIP;
                }
                if (IsWebServiceInstalled == "1")
                {
                    BESMachineIP = WebServiceIP;
                }
                if (IsCatalogerInstalled == "1")
                {
                    // The registry value chooses between the two cataloger addresses. Any value
                    // other than "1", including a missing one, selects the secondary cataloger.
                    MigrationCommon.ReadWelbezaRegistry("IsPrimaryCataloger", ref IsPrimaryCataloger);
                    if (IsPrimaryCataloger == "1")
                    {
                        BESMachineIP = CatalogerMachineIP_Primary;
                    }
                    else
                    {
                        BESMachineIP = CatalogerMachineIP_Secondary;
                    }
                }
                if (IsIndesignMediaProcessorInstalled == "1")
                {
                    BESMachineIP = InDesignMachineIP;
                }
                if (IsFLVGeneratorInstalled == "1")
                {
                    BESMachineIP = FLVGeneratorMachineIP;
                }
                if (IsMediaServerInstalled == "1")
                {
                    BESMachineIP = MediaServerMachineIP;
                }
                if (IsImageProcessorMediaPRocessorInstalled == "1")
                {
                    BESMachineIP = ImageProcessorMachineIP;
                }
                if (IsMSOfficeProcessorInstalled == "1")
                {
                    BESMachineIP = MSOfficeProcessorMachineIP;
                }
                // Files owned by the solution tier. Each one is read whole, has its tokens
                // replaced and is written back in place. A file that is missing throws inside its
                // own try and is logged, and the next file is still processed.
                if (IsSolutionInstalled == "1")
                {
                    //Update DAMJobCopy.exe.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        // InstallationPath is expected to end with a separator, because file names
                        // are appended without one. For example, "D:\App\" gives
                        // "D:\App\Binaries\DAMJobCopy.exe.Config".
                        inputFilePath = InstallationPath + @"Binaries\DAMJobCopy.exe.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // String.Replace changes every occurrence, so any text in this file that
                        // contains "localhost", not only service addresses, now carries the
                        // web-service address chosen earlier.
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        // The error is written to the run log, recorded through WriteErrorToNTFS
                        // and echoed to the console, and then the run moves on. A failure before
                        // the writer opens leaves the file exactly as it was on disk.
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ReplicationAgent.exe.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        // Besides the web-service address and extension assembly path, this
                        // service also receives the install directory and a deployment mode.
                        inputFilePath = InstallationPath + @"Binaries\ReplicationAgent.exe.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        xmlStr = xmlStr.Replace("$AL$INSTALLDIR$AL$", InstallationPath);
                        // SINGLE is written only when the solution, the cataloger and the web
                        // service are all on this machine. Any other mix, including a flag that is
                        // still null, gives MULTI.
                        if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update FormatWatcher.exe.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        // Like the replication agent, but the share root is filled as well, and
                        // the install directory is not.
                        inputFilePath = InstallationPath + @"Binaries\FormatWatcher.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update Welbeza.xml and put local machine path --> installation path in ConfigurationXML folder
                    try
                    {
                        // This path uses GetBasePath, while the later Welbeza.xml steps use
                        // GetInstallationDir; the two can differ when a virtual address is
                        // configured.
                        inputFilePath = MigrationCommon.GetBasePath() + @"Configuration\XML\Welbeza.xml";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // With no Solutions share configured, the WEBDAV location is restored from
                        // the previous installation's value of this setting. With a share
                        // configured, the token is not touched in this step.
                        if (string.IsNullOrEmpty(SharedRootDriveName_Solutions))
                        {
                            //WebDav Location
                            xmlStr = xmlStr.Replace("$WEBDAVLOCATION$", MigrationCommon.getValueFromBackupFile(inputFilePath, "Welbeza/Settings/add [@name='WEBDAVLOCATION']", "value"));
                        }

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALWebDAVService.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        inputFilePath = InstallationPath + @"Binaries\ALWebDAVService.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // Only the "localhost" markers in this service's configuration are
                        // rewritten.
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ClientTemplate web.config and put local machine path --> installation path in ClientTemplate folder
                    try
                    {
                        // The client template needs the business events address and protocol, the
                        // share root, the media-server, internet and solution addresses, and the
                        // session-state server.
                        inputFilePath = InstallationPath + @"ClientTemplate\Web.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        if (IsBussinessEventsServerInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                            // A value that parses as an IP address is reached over TCP. Anything
                            // else, including a machine name or a null entry, gets the OS form. So
                            // a dotted IPv4 value yields TCP, while a value such as "mediahost"
                            // yields OS.
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        // Each token is replaced only once per file, so the Solutions root used
                        // here is final for this file.
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        // With a Solutions share, session state points at the web-service address.
                        // Without one, it stays on the loopback address.
                        if (!string.IsNullOrEmpty(SharedRootDriveName_Solutions))
                        {
                            xmlStr = xmlStr.Replace("$ASPNETSTATESERVICEIP$", WebServiceIP);
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$ASPNETSTATESERVICEIP$", "127.0.0.1");
                        }
                        // The HTTP share path becomes the fixed folder name ALDATA only when a
                        // Solutions share exists; otherwise the token is removed.
                        if (!string.IsNullOrEmpty(SharedRootDriveName_Solutions))
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEHTTPPATH$", "ALDATA");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEHTTPPATH$", "");
                        }
                        // InternetAddress comes from InternetAccessibleNameforWebserver and may be
                        // null, in which case the token is simply removed.
                        xmlStr = xmlStr.Replace("$AL$INTERNETADDRESS$AL$", InternetAddress);
                        xmlStr = xmlStr.Replace("$AL$SOLUTIONMACHINEIP$AL$", SolutionMachineIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALServices web.config and put local machine path --> installation path in ALServices folder
                    try
                    {
                        // First of up to five passes over this file. On a machine with both
                        // solution and web service, $SHAREDRIVEROOT$ takes the Solutions root
                        // here. The later web-service pass then finds no such token and cannot
                        // apply its own root.
                        inputFilePath = InstallationPath + @"ALServices\Web.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        if (IsBussinessEventsServerInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        // Only an explicit "0" blanks the session-validation token here. With the
                        // web service installed, the token survives until the later pass that
                        // inserts the httpModules element.
                        if (IsWebServiceInstalled == "0")
                        {
                            xmlStr = xmlStr.Replace("$AL$SESSIONVALIDATION$AL$", "");
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update Tenant Creation.exe.Config and put local machine path --> installation path in Tenant Creation folder
                    try
                    {
                        // The folder name contains a space and is appended as it stands. A null
                        // media-server address removes its token.
                        inputFilePath = InstallationPath + @"Tenant Creation\TenantCreation.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        if (IsBussinessEventsServerInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                        }
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALIntegrationServices web.config and put local machine path --> installation path in ALIntegrationServices folder
                    try
                    {
                        // Unlike the other solution files, SINGLE here needs only the solution and
                        // the web service on this machine; the cataloger flag is not consulted.
                        inputFilePath = InstallationPath + @"ALIntegrationServices\Web.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // This file uses its own web-service token, which receives the address
                        // chosen earlier, possibly the virtual one.
                        xmlStr = xmlStr.Replace("$WSMACHINEIP$", WebServiceIP);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    // Update ALCleanup.exe.config and put local machine path --> installation path in Binaries folder
                    try
                    {
                        // Both branches write the Solutions root, so "0" and "1" behave alike. A
                        // flag with any other value leaves the token for the web-service or
                        // cataloger passes further down.
                        inputFilePath = InstallationPath + @"Binaries\ALCleanup.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        if (IsWebServiceInstalled == "0")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        }
                        else if (IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        }
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALNTFSMonitoringService.exe.config and put local machine path --> installation path in Binaries folder
                    try
                    {
                        // The inner try handles errors in the file itself; the outer try only
                        // guards the two log calls around it. The logged method name is
                        // ExecuteUpdatesForRelease, because GetCurrentMethod reports the enclosing
                        // method.
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodBase.GetCurrentMethod().Name + ") started.");
                        try
                        {
                            inputFilePath = InstallationPath + @"Binaries\ALNTFSMonitoringService.exe.config";
                            // This file is optional. When it is absent, nothing is written,
                            // nothing is logged as updated, and no error is raised.
                            if (File.Exists(inputFilePath))
                            {
                                reader = new StreamReader(inputFilePath);
                                xmlStr = reader.ReadToEnd();
                                reader.Close();
                                xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                                // The install path is written with its trailing separator intact.
                                xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                                writer = new StreamWriter(inputFilePath);
                                writer.Write(xmlStr);
                                writer.Close();
                                MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating ALNTFSMonitoringService exe config file. Exception -> " + ex.Message);
                            MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        }

                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Method (" + MethodBase.GetCurrentMethod().Name + ") completed.");
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Exception occurred while updating ALNTFSMonitoringService exe config file. Exception-> " + ex.Message);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                    }
                }
                // Files owned by the web-service tier. On a machine that also has the solution
                // tier, the ALServices and ALCleanup files were already rewritten above. Tokens
                // filled then are not changed here.
                if (IsWebServiceInstalled == "1")
                {
                    //Update DashboardService.exe.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        inputFilePath = InstallationPath + @"Binaries\DashboardService.exe.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // Inside this block the web-service flag is already "1", so the result
                        // depends only on the solution flag: Single with it, Multi without it.
                        if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$INSTALLATIONMODE$AL$", "Single");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$INSTALLATIONMODE$AL$", "Multi");
                        }
                        xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        // Files in this tier take the WebServices share root rather than the
                        // Solutions root.
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALNotificationService.exe.config and put local machine path --> installation path in Binaries
                    try
                    {
                        // Same token set and mode rule as the dashboard service configuration.
                        inputFilePath = InstallationPath + @"Binaries\ALNotificationService.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$INSTALLATIONMODE$AL$", "Single");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$INSTALLATIONMODE$AL$", "Multi");
                        }
                        xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALBackOfficeService.exe.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        // The "localhost" markers get the web-service address, then the
                        // WebServices root and the install path fill the remaining tokens.
                        inputFilePath = InstallationPath + @"Binaries\ALBackOfficeService.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update AL_DAMBackGroundRequestHandler.exe.config and put local machine path --> installation path in Binaries
                    try
                    {
                        // Only the "localhost" markers in this handler's configuration change.
                        inputFilePath = InstallationPath + @"Binaries\AL_DAMBackGroundRequestHandler.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    // Update ALTextCataloger.exe.config and put local machine path --> installation path in Binaries folder
                    try
                    {
                        // The text cataloger receives the extension assembly path, the install
                        // path, the media-server address and the WebServices root.
                        inputFilePath = InstallationPath + @"Binaries\ALTextCataloger.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALServices web.config and put local machine path --> installation path in ALServices folder
                    try
                    {
                        // Second pass over the ALServices configuration. On a machine with the
                        // solution tier, the business events and share-root tokens were filled by
                        // the first pass. Here only tokens that are still present change, such as
                        // the same-network flags, the solution address and the office-processor
                        // address.
                        inputFilePath = InstallationPath + @"ALServices\Web.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        if (IsBussinessEventsServerInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        // On a web-service machine both media processors are treated as being on
                        // the same network. These flags are therefore fixed to TRUE rather than
                        // read from the backup.
                        xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        xmlStr = xmlStr.Replace("$AL$SOLUTIONMACHINEIP$AL$", SolutionMachineIP);
                        xmlStr = xmlStr.Replace("$AL$MSOfficeProcessorIP$AL$", MSOfficeProcessorMachineIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALCleanup.exe.config and put local machine path --> installation path in Binaries folder
                    try
                    {
                        inputFilePath = InstallationPath + @"Binaries\ALCleanup.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // A solution flag of "0" applies the WebServices root. With the solution
                        // tier present, the earlier solution pass usually consumed the token
                        // already, so the "1" branch then finds nothing to replace.
                        if (IsSolutionInstalled == "0")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        }
                        else if (IsSolutionInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        }
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update SecurityPolicyService.exe.config and put local machine path --> installation path in Binaries folder
                    try
                    {
                        // Security policy service: the "localhost" markers and the WebServices
                        // root.
                        inputFilePath = InstallationPath + @"Binaries\SecurityPolicyService.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        // The share root was stored as an empty string when unset. Either branch
                        // therefore makes the token vanish when no root is configured and writes
                        // the root when one is.
                        if (string.IsNullOrEmpty(SharedRootDriveName_WebServices))
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", "");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALImportInvoiceUtility.exe.config and put local machine path --> installation path in Binaries folder
                    try
                    {
                        // Invoice import utility: the "localhost" markers and the WebServices
                        // root.
                        inputFilePath = InstallationPath + @"Binaries\ALImportInvoiceUtility.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        if (string.IsNullOrEmpty(SharedRootDriveName_WebServices))
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", "");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALReportScheduler.exe.config and put local machine path --> installation path in Binaries folder
                    try
                    {
                        // Report scheduler settings: the media-server and office-processor
                        // addresses, the extension assembly path, the install path and the
                        // WebServices root.
                        inputFilePath = InstallationPath + @"Binaries\ALReportScheduler.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();

                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                        if (string.IsNullOrEmpty(SharedRootDriveName_WebServices))
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", "");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        }
                        xmlStr = xmlStr.Replace("$AL$MSOfficeProcessorIP$AL$", MSOfficeProcessorMachineIP);

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update InDesignCS3_Config.xml and put local machine path --> installation path in ConfigurationXML folder
                    try
                    {
                        // This pass writes the web-service address into $SANSUI_WS_IP$. The later
                        // pass gated by the Indesign processor flag uses the local address
                        // instead, but only if the token is still present. On a machine with both
                        // components, this value wins.
                        inputFilePath = InstallationPath + @"Configuration\XML\InDesignCS3_Config.xml";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("$INSTALLATIONDIR$", InstallationPath);
                        xmlStr = xmlStr.Replace("$SANSUI_WS_IP$", WebServiceIP);
                        if (string.IsNullOrEmpty(SharedRootDriveName_Solutions) && string.IsNullOrEmpty(SharedRootDriveName_WebServices))
                        {
                            // The server path is restored from the previous installation's copy of
                            // this file only when neither share is configured.
                            xmlStr = xmlStr.Replace("$INDESIGNSERVERPATH$", MigrationCommon.getValueFromBackupFile(inputFilePath, "INDESIGNCS3/SERVERCONFIGURATION/SERVERPATH", ""));
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update DamVaultUserAccess.exe.config and put local machine path --> installation path in Binaries folder
                    try
                    {
                        // Vault user access: the "localhost" markers and the WebServices root.
                        inputFilePath = InstallationPath + @"Binaries\DamVaultUserAccess.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        if (string.IsNullOrEmpty(SharedRootDriveName_WebServices))
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", "");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update MOMDiagnosticUtilitySettings.xml and put local machine path --> installation path in Web Services
                    try
                    {
                        // Only the media-server address is substituted in these diagnostic
                        // settings.
                        inputFilePath = InstallationPath + @"Binaries\MOMDiagnosticUtilitySettings.xml";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }
                //Update MediaRequestRouter.xml and put local machine path --> installation path in Configuration\XML folder
                if (IsSolutionInstalled == "1" || IsWebServiceInstalled == "1")
                {
                    // Rewrites MediaRequestRouter.xml on solution or web-service machines. Two
                    // node values are set through the XML DOM and saved, then the file is read
                    // back as text so the remaining tokens can be replaced anywhere in it. If
                    // SelectSingleNode finds no node, it returns null, and setting InnerText then
                    // throws; this block's catch logs the error.
                    try
                    {
                        XmlDocument doc = null;
                        inputFilePath = MigrationCommon.GetInstallationDir() + @"Configuration\XML\MediaRequestRouter.xml";
                        // A null XmlResolver keeps the loader from fetching external resources
                        // referenced by the document.
                        doc = new XmlDocument { XmlResolver = null };
                        doc.Load(inputFilePath);
                        // The undelivered queue path is rebuilt completely. A local address of
                        // "mediahost" gives
                        // "FormatName:DIRECT=OS:mediahost\Private$\UndeliveredQ"; an IP value
                        // gives the TCP form.
                        if (!IPAddress.TryParse(BESMachineIP, out IP))
                        {
                            doc.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=OS:" + BESMachineIP + @"\Private$\UndeliveredQ";
                        }
                        else
                        {
                            doc.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=TCP:" + BESMachineIP + @"\Private$\UndeliveredQ";
                        }
                        // Only the $LOCALMACHINEIP$ token inside the output queue path is filled
                        // here; the rest of that value is kept as shipped.
                        xmlStr = doc.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH").InnerText;
                        xmlStr = xmlStr.Replace("$LOCALMACHINEIP$", BESMachineIP);
                        doc.SelectSingleNode("MEDIAPROCESSORS/MEDIAOUTPUTQPATH").InnerText = xmlStr;
                        // The DOM changes must be saved before the text pass, because the text
                        // pass reads the file back from disk. Without the save, the later write
                        // would drop them.
                        doc.Save(inputFilePath);
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // These tokens use the WebServices entry read directly, not the possibly
                        // virtual WebServiceIP chosen earlier. The protocol below is derived from
                        // the same entry.
                        xmlStr = xmlStr.Replace("$WSMACHINEIP$", MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices"));
                        xmlStr = xmlStr.Replace("$LOCALMACHINEIP$", BESMachineIP);
                        if (!IPAddress.TryParse(MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices"), out IP))
                        {
                            xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                        }
                        if (!IPAddress.TryParse(BESMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$LOCALMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$LOCALMACHINEIP_PROTOCOL$", "TCP");
                        }
                        // Processor and media-server addresses are written as configured. Null
                        // entries remove their tokens, and TryParse then chooses OS for them.
                        xmlStr = xmlStr.Replace("$WS_INDESIGN_MACHINEIP$", InDesignMachineIP);
                        xmlStr = xmlStr.Replace("$WS_FLVGENERATOR_MACHINEIP$", FLVGeneratorMachineIP);
                        xmlStr = xmlStr.Replace("$MEDIASERVERIP$", MediaServerMachineIP);
                        if (!IPAddress.TryParse(MediaServerMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MEDIASERVERIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MEDIASERVERIP_PROTOCOL$", "TCP");
                        }
                        if (!IPAddress.TryParse(InDesignMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_INDESIGN_MACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_INDESIGN_MACHINEIP_PROTOCOL$", "TCP");
                        }
                        if (!IPAddress.TryParse(FLVGeneratorMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "TCP");
                        }
                        // Drops the last character of the install path, which is expected to be
                        // the trailing separator, so "D:\App\" becomes "D:\App". An empty path
                        // would throw here, and the file would keep what the DOM step saved.
                        xmlStr = xmlStr.Replace("$INSTALLATIONDIR$", InstallationPath.Substring(0, InstallationPath.Length - 1));
                        xmlStr = xmlStr.Replace("$SOLUTIONMACHINEIP$", SolutionMachineIP);
                        if (!IPAddress.TryParse(SolutionMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$SOLUTIONMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$SOLUTIONMACHINEIP_PROTOCOL$", "TCP");
                        }
                        // Queue path prefixes for the processors. An IP value gives
                        // "TCP:addr\Private$\" and a host name gives "OS:host\Private$\"; the file
                        // supplies the text around them.
                        if (!IPAddress.TryParse(ImageProcessorMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + ImageProcessorMachineIP + @"\Private$\");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + ImageProcessorMachineIP + @"\Private$\");
                        }
                        if (!IPAddress.TryParse(MSOfficeProcessorMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + MSOfficeProcessorMachineIP + @"\Private$\");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + MSOfficeProcessorMachineIP + @"\Private$\");
                        }
                        if (!IPAddress.TryParse(FLVGeneratorMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "OS:" + FLVGeneratorMachineIP + @"\Private$\");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVGeneratorMachineIP + @"\Private$\");
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }

                //Update PluginService.exe.config and put local machine path --> installation path in Binaries
                if (IsWebServiceInstalled == "1" || IsMediaServerInstalled == "1")
                {
                    // Runs on web-service or media-server machines. A same-network flag is TRUE
                    // when the web service or the matching processor is local. Otherwise the value
                    // from the previous installation's copy of this same file is carried over.
                    try
                    {
                        inputFilePath = InstallationPath + @"Binaries\PluginService.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", MigrationCommon.getValueFromBackupFile(inputFilePath, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                        }
                        if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", MigrationCommon.getValueFromBackupFile(inputFilePath, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                        }

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    // On a media server, the same-network flags for the two processors are derived
                    // from the queue paths in the backup MediaRequestRouter.xml rather than from
                    // each file's own backup.
                    if (IsMediaServerInstalled == "1")
                    {
                        //Code to identify whether MediaProcessors are on Same Network or on UNC accessible
                        string[] MediaProcessors = { "IMAGEPROCESSOR", "MSOFFICEPROCESSOR" };
                        // IsMediaProcessorOnSameNetwork replaces this instance with a new table of
                        // "TRUE"/"FALSE" strings keyed by processor name.
                        Hashtable HTMediaProcessors = new Hashtable();
                        IsMediaProcessorOnSameNetwork(MediaProcessors, ref HTMediaProcessors);

                        //Update AL_MSMQManagerService.exe.config and put local machine path --> installation path in Binaries
                        try
                        {
                            // On a media server, this first pass over the MSMQ manager
                            // configuration fills the same-network flags from the table. The
                            // broader pass further down then only finds the tokens that are still
                            // open.
                            inputFilePath = InstallationPath + @"Binaries\AL_MSMQManagerService.exe.config";
                            reader = new StreamReader(inputFilePath);
                            xmlStr = reader.ReadToEnd();
                            reader.Close();
                            xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                            xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                            if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                // A processor with no entry in the table yields null here. Replace
                                // with null removes the token and leaves the setting empty.
                                xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", (string)HTMediaProcessors["IMAGEPROCESSOR"]);
                            }
                            if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", (string)HTMediaProcessors["MSOFFICEPROCESSOR"]);
                            }

                            writer = new StreamWriter(inputFilePath);
                            writer.Write(xmlStr);
                            writer.Close();
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                            Console.WriteLine("Updated file " + inputFilePath);
                        }
                        catch (Exception ex)
                        {
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                            MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                            Console.WriteLine("\n Unable to update file " + inputFilePath);
                        }

                        //Update ALMediaServices web.config and put local machine path --> installation path in ALMediaServices folder
                        try
                        {
                            inputFilePath = InstallationPath + @"ALMediaServices\Web.Config";
                            reader = new StreamReader(inputFilePath);
                            xmlStr = reader.ReadToEnd();
                            reader.Close();
                            // On a media server without the web service, the "localhost" markers
                            // stay as they are; only with the web service installed do they become
                            // the web-service address.
                            if (IsWebServiceInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                            }
                            xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                            if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", (string)HTMediaProcessors["IMAGEPROCESSOR"]);
                            }
                            if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", (string)HTMediaProcessors["MSOFFICEPROCESSOR"]);
                            }
                            // "localporthost" marks text that must end up as a literal
                            // "localhost". It does not contain "localhost", so the replacement
                            // above skips it. Converting it afterwards keeps those spots pointing
                            // at the local machine. Reversing the two steps would send them to the
                            // web-service address.
                            xmlStr = xmlStr.Replace("localporthost", "localhost");
                            writer = new StreamWriter(inputFilePath);
                            writer.Write(xmlStr);
                            writer.Close();
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                            Console.WriteLine("Updated file " + inputFilePath);
                        }
                        catch (Exception ex)
                        {
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                            MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                            Console.WriteLine("\n Unable to update file " + inputFilePath);
                        }
                    }
                }
                //Update Cataloger.exe.Config and put local machine path --> installation path in Binaries
                if (IsCatalogerInstalled == "1")
                {
                    // The primary-cataloger flag is read again for both cataloger files in this
                    // block. A value other than "1" selects the secondary cataloger address.
                    MigrationCommon.ReadWelbezaRegistry("IsPrimaryCataloger", ref IsPrimaryCataloger);
                    //Update FileWatcher.exe.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        // The file watcher receives the web-service address and the address and
                        // protocol of whichever cataloger this machine is.
                        inputFilePath = InstallationPath + @"Binaries\FileWatcher.exe.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        if (IsPrimaryCataloger == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$CatalogerMachineIP$AL$", CatalogerMachineIP_Primary);
                            // If the primary cataloger is configured by machine name, the name
                            // goes in as it is and the protocol token becomes OS.
                            if (!IPAddress.TryParse(CatalogerMachineIP_Primary, out IP))
                            {
                                xmlStr = xmlStr.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "TCP");
                            }
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$CatalogerMachineIP$AL$", CatalogerMachineIP_Secondary);
                            if (!IPAddress.TryParse(CatalogerMachineIP_Secondary, out IP))
                            {
                                xmlStr = xmlStr.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "TCP");
                            }
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update Cataloger.exe.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        inputFilePath = InstallationPath + @"Binaries\Cataloger.exe.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        // The cataloger flag is necessarily "1" inside this block, so SINGLE
                        // depends on the solution and the web service also being present.
                        if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }

                        // With the web service on this machine, the media processors count as
                        // being on the same network. Otherwise the setting from the previous
                        // installation's copy of this file is restored.
                        if (IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", MigrationCommon.getValueFromBackupFile(inputFilePath, "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value"));
                        }
                        if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", MigrationCommon.getValueFromBackupFile(inputFilePath, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                        }
                        if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", MigrationCommon.getValueFromBackupFile(inputFilePath, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                        }
                        if (IsPrimaryCataloger == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$CatalogerMachineIP$AL$", CatalogerMachineIP_Primary);
                            if (!IPAddress.TryParse(CatalogerMachineIP_Primary, out IP))
                            {
                                xmlStr = xmlStr.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "TCP");
                            }
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$CatalogerMachineIP$AL$", CatalogerMachineIP_Secondary);
                            if (!IPAddress.TryParse(CatalogerMachineIP_Secondary, out IP))
                            {
                                xmlStr = xmlStr.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$CATALOGERMACHINEIP_PROTOCOL$", "TCP");
                            }
                        }
                        // When no FLV generator is local, the previous value is kept. If the
                        // backup has none, TRUE is written so the token is never left unfilled.
                        if (IsFLVGeneratorInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                        }
                        else
                        {
                            string temp = MigrationCommon.getValueFromBackupFile(inputFilePath, "configuration/appSettings/add [@key='FLVGENERATOR_ISONSAMENETWORK']", "value");
                            if (!string.IsNullOrEmpty(temp))
                            {
                                xmlStr = xmlStr.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", temp);
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                            }
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update  ALCleanup.exe.config and put local machine path --> installation path in Binaries
                    try
                    {
                        inputFilePath = InstallationPath + @"Binaries\ALCleanup.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // Only a machine with neither solution nor web service clears the share
                        // root here; on other machines the earlier tier passes already replaced
                        // it.
                        if (IsSolutionInstalled == "0" && IsWebServiceInstalled == "0")
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", "");

                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update  ALServices web.config and put local machine path --> installation path in ALServices folder
                    try
                    {
                        inputFilePath = InstallationPath + @"ALServices\Web.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // Any share-root token still left in the ALServices configuration is
                        // blanked on a cataloger machine. If an earlier pass filled it, nothing
                        // changes.
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", "");
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update CatalogerPlugins.xml and put local machine path --> installation path in Binaries
                    try
                    {
                        inputFilePath = InstallationPath + @"Binaries\CatalogerPlugins.xml";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // Only the installation path is filled in the plug-in list, with its
                        // trailing separator.
                        xmlStr = xmlStr.Replace("$AL$INSTALATIONDIR$AL$", InstallationPath);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }

                //Update ALMediaServices web.config and put local machine path --> installation path in ALMediaServices folder
                if (IsMediaServerInstalled == "1")
                {
                    // Second pass over the ALMediaServices configuration on a media server. It
                    // fills the addresses and share root that the same-network pass above does not
                    // touch.
                    try
                    {
                        inputFilePath = InstallationPath + @"ALMediaServices\Web.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();

                        xmlStr = xmlStr.Replace("$AL$INTERNETADDRESS$AL$", InternetAddress);
                        xmlStr = xmlStr.Replace("$AL$SOLUTIONMACHINEIP$AL$", SolutionMachineIP);
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        xmlStr = xmlStr.Replace("$AL$WEBSERVICEIP$AL$", WebServiceIP);
                        // The share root comes from the previous installation's SHAREDDRIVEROOT
                        // setting, not from the migration configuration.
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", MigrationCommon.getValueFromBackupFile(inputFilePath, "configuration/appSettings/add [@key='SHAREDDRIVEROOT']", "value"));
                        xmlStr = xmlStr.Replace("localporthost", "localhost");

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }

                // Runs on any machine with at least one of the listed components. Only a machine
                // whose sole component is the business events server, or that has none, skips it.
                if (IsWebServiceInstalled == "1" || IsIndesignMediaProcessorInstalled == "1" || IsFLVGeneratorInstalled == "1" || IsCatalogerInstalled == "1" || IsSolutionInstalled == "1" || IsMediaServerInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                {
                    //Update AL_MSMQManagerService.exe.Config and put local machine path --> installation path in Binaries
                    try
                    {
                        inputFilePath = InstallationPath + @"Binaries\AL_MSMQManagerService.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // On a media server an earlier pass has already replaced these markers, so
                        // repeating the replacement finds nothing.
                        xmlStr = xmlStr.Replace("localhost", WebServiceIP);
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }
                        xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        // As in the media-services file, "localporthost" is turned into a literal
                        // "localhost" only after the "localhost" markers have been redirected.
                        xmlStr = xmlStr.Replace("localporthost", "localhost");

                        if (IsBussinessEventsServerInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                            }
                        }
                        // The share root is restored from the previous installation's copy of this
                        // same file.
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", MigrationCommon.getValueFromBackupFile(inputFilePath, "configuration/appSettings/add [@key='SHAREDDRIVEROOT']", "value"));
                        xmlStr = xmlStr.Replace("$AL$MSOfficeProcessorIP$AL$", MSOfficeProcessorMachineIP);
                        // With a cataloger present, the same-network settings are read from the
                        // previous installation's Cataloger.exe.Config, so the cataloger-side
                        // services share one set of values. On a media server, these tokens were
                        // already filled earlier.
                        if (IsCatalogerInstalled == "1")
                        {
                            string sFilePath = InstallationPath + @"Binaries\Cataloger.exe.Config";
                            if (IsWebServiceInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$AL$ISMEDIAPROCESSORONSAMENETWORK$AL$", MigrationCommon.getValueFromBackupFile(sFilePath, "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value"));
                            }
                            if (IsWebServiceInstalled == "1" || IsImageProcessorMediaPRocessorInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$AL$IMAGEPROCESSORONSAMENETWORK$AL$", MigrationCommon.getValueFromBackupFile(sFilePath, "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value"));
                            }
                            if (IsWebServiceInstalled == "1" || IsMSOfficeProcessorInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$AL$MSOFFICEPROCESSORONSAMENETWORK$AL$", MigrationCommon.getValueFromBackupFile(sFilePath, "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value"));
                            }
                            if (IsFLVGeneratorInstalled == "1")
                            {
                                xmlStr = xmlStr.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                            }
                            else
                            {
                                string temp = MigrationCommon.getValueFromBackupFile(sFilePath, "configuration/appSettings/add [@key='FLVGENERATOR_ISONSAMENETWORK']", "value");
                                if (!string.IsNullOrEmpty(temp))
                                {
                                    xmlStr = xmlStr.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", temp);
                                }
                                else
                                {
                                    xmlStr = xmlStr.Replace("$AL$FLVGENERATORONSAMENETWORK$AL$", "TRUE");
                                }
                            }
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }

                // Update MediaRequestRouter.xml and put local machine path --> installation path in Configuration\XML folder
                if (IsCatalogerInstalled == "1" && IsWebServiceInstalled == "0")
                {
                    // MediaRequestRouter.xml for a cataloger machine without the web service. A
                    // processor that is not installed locally is addressed directly (OS/TCP) only
                    // if the previous cataloger configuration says it shares the network.
                    // Otherwise its queue is reached through MSMQ over HTTP.
                    try
                    {
                        string sImageProcessorOnSameNetwork = null;
                        XmlDocument doc = null;

                        inputFilePath = MigrationCommon.GetInstallationDir() + @"Configuration\XML\MediaRequestRouter.xml";
                        doc = new XmlDocument { XmlResolver = null };
                        doc.Load(inputFilePath);
                        if (!IPAddress.TryParse(BESMachineIP, out IP))
                        {
                            doc.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=OS:" + BESMachineIP + @"\Private$\UndeliveredQ";
                        }
                        else
                        {
                            doc.SelectSingleNode("MEDIAPROCESSORS/UNDELIVEREDQPATH").InnerText = "FormatName:DIRECT=TCP:" + BESMachineIP + @"\Private$\UndeliveredQ";
                        }
                        doc.Save(inputFilePath);
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        // A locally installed image processor is addressed through the local
                        // address. The selection step set that address to the image-processor
                        // address, unless the office processor is also installed.
                        if (IsImageProcessorMediaPRocessorInstalled == "1")
                        {
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + BESMachineIP + @"\Private$\");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + BESMachineIP + @"\Private$\");
                            }
                        }
                        else
                        {
                            sImageProcessorOnSameNetwork = null;
                            sImageProcessorOnSameNetwork = MigrationCommon.getValueFromBackupFile(InstallationPath + @"Binaries\Cataloger.exe.Config", "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value");
                            // ToUpper makes the comparison case-insensitive, so "true" and "True"
                            // also select direct addressing. An empty or missing setting selects
                            // HTTP.
                            if (!string.IsNullOrEmpty(sImageProcessorOnSameNetwork) && sImageProcessorOnSameNetwork.ToUpper() == "TRUE")
                            {

                                if (!IPAddress.TryParse(ImageProcessorMachineIP, out IP))
                                {
                                    xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + ImageProcessorMachineIP + @"\Private$\");
                                }
                                else
                                {
                                    xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + ImageProcessorMachineIP + @"\Private$\");
                                }
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "HTTP://" + ImageProcessorMachineIP + @"/msmq/Private$/");
                            }
                        }
                        xmlStr = xmlStr.Replace("$WS_FLVGENERATOR_MACHINEIP$", FLVGeneratorMachineIP);
                        if (!IPAddress.TryParse(FLVGeneratorMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_FLVGENERATOR_MACHINEIP_PROTOCOL$", "TCP");
                        }
                        // A locally installed FLV generator is likewise addressed through the
                        // local address.
                        if (IsFLVGeneratorInstalled == "1")
                        {
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "OS:" + BESMachineIP + @"\Private$\");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + BESMachineIP + @"\Private$\");
                            }
                        }
                        else
                        {
                            sImageProcessorOnSameNetwork = null;
                            sImageProcessorOnSameNetwork = MigrationCommon.getValueFromBackupFile(InstallationPath + @"Binaries\Cataloger.exe.Config", "configuration/appSettings/add [@key='IMAGEPROCESSOR_ISONSAMENETWORK']", "value");
                            // The FLV queue form is decided by the image-processor setting from
                            // the cataloger backup. An empty setting counts as TRUE, so direct
                            // addressing is the default.
                            if (string.IsNullOrEmpty(sImageProcessorOnSameNetwork))
                                sImageProcessorOnSameNetwork = "TRUE";
                            if (!string.IsNullOrEmpty(sImageProcessorOnSameNetwork) && sImageProcessorOnSameNetwork.ToUpper() == "TRUE")
                            {
                                if (!IPAddress.TryParse(FLVGeneratorMachineIP, out IP))
                                {
                                    xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "OS:" + FLVGeneratorMachineIP + @"\Private$\");
                                }
                                else
                                {
                                    xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVGeneratorMachineIP + @"\Private$\");
                                }
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "HTTP://" + FLVGeneratorMachineIP + @"/msmq/Private$/");
                            }
                        }
                        if (IsMSOfficeProcessorInstalled == "1")
                        {
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + BESMachineIP + @"\Private$\");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + BESMachineIP + @"\Private$\");
                            }
                        }
                        else
                        {
                            sImageProcessorOnSameNetwork = null;
                            // The office-processor setting has no default: an empty or missing
                            // value gives the HTTP form.
                            sImageProcessorOnSameNetwork = MigrationCommon.getValueFromBackupFile(InstallationPath + @"Binaries\Cataloger.exe.Config", "configuration/appSettings/add [@key='MSOFFICEPROCESSOR_ISONSAMENETWORK']", "value");
                            if (!string.IsNullOrEmpty(sImageProcessorOnSameNetwork) && sImageProcessorOnSameNetwork.ToUpper() == "TRUE")
                            {
                                if (!IPAddress.TryParse(MSOfficeProcessorMachineIP, out IP))
                                {
                                    xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + MSOfficeProcessorMachineIP + @"\Private$\");
                                }
                                else
                                {
                                    xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + MSOfficeProcessorMachineIP + @"\Private$\");
                                }
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "HTTP://" + MSOfficeProcessorMachineIP + @"/msmq/Private$/");
                            }
                        }
                        // This setting decides how the web-service and local queues are addressed.
                        // When it is TRUE, only the protocol tokens are set here, and the address
                        // tokens are filled at the end.
                        sImageProcessorOnSameNetwork = MigrationCommon.getValueFromBackupFile(InstallationPath + @"Binaries\Cataloger.exe.Config", "configuration/appSettings/add [@key='ISMEDIAPROCESSORONSAMENETWORK']", "value");
                        if (!string.IsNullOrEmpty(sImageProcessorOnSameNetwork) && sImageProcessorOnSameNetwork.ToUpper() == "TRUE")
                        {
                            if (!IPAddress.TryParse(WebServiceIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                            }
                            if (!IPAddress.TryParse(BESMachineIP, out IP))
                            {
                                xmlStr = xmlStr.Replace("$LOCALMACHINEIP_PROTOCOL$", "OS");
                            }
                            else
                            {
                                xmlStr = xmlStr.Replace("$LOCALMACHINEIP_PROTOCOL$", "TCP");
                            }
                        }
                        else
                        {
                            // The combined "$WSMACHINEIP$\Private$\" and
                            // "$LOCALMACHINEIP$\Private$\" tokens must be rewritten before the
                            // plain address replacements at the end; otherwise they would no
                            // longer match. Both become "//addr/msmq/Private$/" on the local
                            // address.
                            xmlStr = xmlStr.Replace("$WSMACHINEIP$\\Private$\\", "//" + BESMachineIP + @"/msmq/Private$/");
                            xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "HTTP");
                            xmlStr = xmlStr.Replace("$LOCALMACHINEIP$\\Private$\\", "//" + BESMachineIP + @"/msmq/Private$/");
                            xmlStr = xmlStr.Replace("$LOCALMACHINEIP_PROTOCOL$", "HTTP");
                        }
                        // Same separator trim as in the other MediaRequestRouter pass. The plain
                        // address tokens still left are then filled.
                        xmlStr = xmlStr.Replace("$INSTALLATIONDIR$", InstallationPath.Substring(0, InstallationPath.Length - 1));
                        xmlStr = xmlStr.Replace("$WSMACHINEIP$", WebServiceIP);
                        xmlStr = xmlStr.Replace("$LOCALMACHINEIP$", BESMachineIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }
                // Update MediaRequestRouter.xml for the media server
                if (IsMediaServerInstalled == "1" && !(IsWebServiceInstalled == "1") && !(IsCatalogerInstalled == "1"))
                {
                    // Only a media server without the web service and without the cataloger gets
                    // this dedicated pass. It rethrows its failures, which then abort the
                    // installer through the outer catch.
                    processMediaRequestRouterXMLForMediaServer(BESMachineIP);
                }
                //Update Welbeza Queue Manager Config.xml and put local machine path --> installation path in ConfigurationXML folder
                if (IsWebServiceInstalled == "1" || IsIndesignMediaProcessorInstalled == "1" || IsFLVGeneratorInstalled == "1" || IsCatalogerInstalled == "1" || IsSolutionInstalled == "1" || IsMediaServerInstalled == "1")
                {
                    try
                    {
                        // The queue manager configuration is taken from the base path. The
                        // web-service address chosen earlier fills its address and protocol
                        // tokens.
                        inputFilePath = MigrationCommon.GetBasePath() + @"Configuration\XML\Welbeza Queue Manager Config.xml";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("$INSTALLATIONDIR$", InstallationPath.Substring(0, InstallationPath.Length - 1));
                        xmlStr = xmlStr.Replace("$WSMACHINEIP$", WebServiceIP);
                        if (!IPAddress.TryParse(WebServiceIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }

                //Update ALServices web.config and put local machine path --> installation path in ALServices folder
                if (IsWebServiceInstalled == "1" || IsCatalogerInstalled == "1" || IsMediaServerInstalled == "1")
                {
                    // Final general pass over the ALServices configuration for web-service,
                    // cataloger or media-server machines. It sets fixed defaults that no earlier
                    // pass writes.
                    try
                    {
                        inputFilePath = InstallationPath + @"ALServices\Web.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                        xmlStr = xmlStr.Replace("$AL$DEFAULTPATH$AL$", "C:\\Temp");
                        xmlStr = xmlStr.Replace("$AL$MEDIAPROCESSINGTIMEOUT$AL$", "3600000");
                        xmlStr = xmlStr.Replace("$AL$UPLOADASSEMBLYNAME$AL$", InstallationPath + @"Binaries\ALCommonExtension.dll");
                        if (IsSolutionInstalled == "1" && IsCatalogerInstalled == "1" && IsWebServiceInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "SINGLE");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$DEPLOYMENTMODE$AL$", "MULTI");
                        }
                        xmlStr = xmlStr.Replace("$AL$MEDIASERVERIP$AL$", MediaServerMachineIP);
                        if (IsWebServiceInstalled == "1")
                        {
                            // With the web service installed, an httpModules element registering
                            // SessionValidation is inserted; otherwise a single space replaces the
                            // token. On a solution machine without the web service, the solution
                            // pass already emptied it.
                            xmlStr = xmlStr.Replace("$AL$SESSIONVALIDATION$AL$", "<httpModules><add name=\"SessionValidation\" type=\"SessionValidation.SessionValidation, SessionValidation\" /></httpModules>");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$AL$SESSIONVALIDATION$AL$", " ");
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }
                // Update InDesignCS3_Config.xml and put local machine path --> installation path in ConfigurationXML folder
                if (IsIndesignMediaProcessorInstalled == "1")
                {
                    try
                    {
                        // Fills the same tokens as the web-service pass, but uses the local
                        // address. On a machine with the web service, that pass already consumed
                        // $SANSUI_WS_IP$, so its value stays.
                        inputFilePath = InstallationPath + @"Configuration\XML\InDesignCS3_Config.xml";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("$INSTALLATIONDIR$", InstallationPath);
                        xmlStr = xmlStr.Replace("$SANSUI_WS_IP$", BESMachineIP);
                        if (string.IsNullOrEmpty(SharedRootDriveName_Solutions) && string.IsNullOrEmpty(SharedRootDriveName_WebServices))
                        {
                            xmlStr = xmlStr.Replace("$INDESIGNSERVERPATH$", MigrationCommon.getValueFromBackupFile(inputFilePath, "INDESIGNCS3/SERVERCONFIGURATION/SERVERPATH", null));
                        }
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }
                //Update BusinessEventsService.exe.config and ALServices web.config for the business events server
                if (IsBussinessEventsServerInstalled == "1")
                {
                    try
                    {
                        // Business events service: the install path with its separator, the
                        // Solutions root, and the web-service address.
                        inputFilePath = InstallationPath + @"Binaries\BusinessEventsService.exe.config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("$INSTALLATIONDIR$", InstallationPath);
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        xmlStr = xmlStr.Replace("$WSMACHINEIP$", WebServiceIP);
                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    //Update ALServices web.config and put local machine path --> installation path in ALServices folder
                    try
                    {
                        // Last ALServices pass. On a business events server, the httpModules
                        // element is inserted if the session token is still present, whatever the
                        // web-service flag says.
                        inputFilePath = InstallationPath + @"ALServices\Web.Config";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();
                        xmlStr = xmlStr.Replace("$INSTALLATIONDIR$", InstallationPath);
                        xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        xmlStr = xmlStr.Replace("$AL$SESSIONVALIDATION$AL$", "<httpModules><add name=\"SessionValidation\" type=\"SessionValidation.SessionValidation, SessionValidation\" /></httpModules>");
                        xmlStr = xmlStr.Replace("$AL$ALINSTALLATIONPATH$AL$", InstallationPath);
                        xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP$", BESMachineIP);
                        if (!IPAddress.TryParse(BESMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "OS");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$BUSINESSEVENTSSERVERIP_PROTOCOL$", "TCP");
                        }

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }
                //Update Welbeza.xml and put local machine path --> installation path in ConfigurationXML folder
                //Update deployment mode in Welbeza.xml
                if ((IsWebServiceInstalled == "1" && IsSolutionInstalled == "1") ||
                    (IsWebServiceInstalled == "1" && IsSolutionInstalled == "0") ||
                    (IsSolutionInstalled == "1"))
                {
                    // Runs when the solution flag is "1", or when the web service is installed and
                    // the solution flag is "0".
                    try
                    {
                        inputFilePath = InstallationPath + @"Configuration\XML\Welbeza.xml";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();

                        // Both shares empty gives "Not LoadBalance", and both set gives
                        // "LoadBalance". With only one share set, the deployment-mode token is not
                        // replaced in this step.
                        if (string.IsNullOrEmpty(SharedRootDriveName_WebServices) && string.IsNullOrEmpty(SharedRootDriveName_Solutions))
                        {
                            xmlStr = xmlStr.Replace("$DEPLOYMENTMODE$", "Not LoadBalance");
                        }
                        else if (!string.IsNullOrEmpty(SharedRootDriveName_WebServices) && !string.IsNullOrEmpty(SharedRootDriveName_Solutions))
                        {
                            xmlStr = xmlStr.Replace("$DEPLOYMENTMODE$", "LoadBalance");
                        }

                        // The share root comes from the tier on this machine: the Solutions root
                        // whenever the solution flag is "1", and the WebServices root when only
                        // the web service is installed.
                        if (IsWebServiceInstalled == "1" && IsSolutionInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        }
                        else if (IsWebServiceInstalled == "0" && IsSolutionInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        }
                        else if (IsWebServiceInstalled == "1" && IsSolutionInstalled == "0")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        }

                        // In this file the session-state address is always the web-service
                        // address, whatever the share setup.
                        xmlStr = xmlStr.Replace("$ASPNETSTATESERVICEIP$", WebServiceIP);

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }
                }

                //Update Welbeza.xml and put local machine path --> installation path in ConfigurationXML folder
                //Restore Tenant list in Welbeza.xml from backup
                if (IsWebServiceInstalled == "1" && IsSolutionInstalled == "1" ||
                   (IsWebServiceInstalled == "1" && IsSolutionInstalled == "0") ||
                    IsSolutionInstalled == "1"
                   )
                {
                    // Second pass over the same file. If the previous pass saved, its share-root
                    // and session tokens are already gone, and only $WEBDAVLOCATION$ may change.
                    // The repeated replacements take effect only when the earlier pass failed
                    // before writing.
                    try
                    {
                        inputFilePath = InstallationPath + @"Configuration\XML\Welbeza.xml";
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();

                        // With neither share configured, any WEBDAV token still present is
                        // emptied.
                        if (string.IsNullOrEmpty(SharedRootDriveName_Solutions) && string.IsNullOrEmpty(SharedRootDriveName_WebServices))
                        {
                            xmlStr = xmlStr.Replace("$WEBDAVLOCATION$", "");
                        }

                        if (IsWebServiceInstalled == "1" && IsSolutionInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        }
                        else if (IsWebServiceInstalled == "0" && IsSolutionInstalled == "1")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_Solutions);
                        }
                        else if (IsWebServiceInstalled == "1" && IsSolutionInstalled == "0")
                        {
                            xmlStr = xmlStr.Replace("$SHAREDRIVEROOT$", SharedRootDriveName_WebServices);
                        }

                        xmlStr = xmlStr.Replace("$ASPNETSTATESERVICEIP$", WebServiceIP);

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update file " + inputFilePath);
                    }

                    // Tenant list is rebuilt from the backup Welbeza.xml, outside any per-file
                    // try: a missing backup aborts the installer.
                    XmlDocument XMLDoc_TenantList = null;
                    XmlDocument xmlDoc = null;
                    XPathNodeIterator ItrTenantList = null;
                    string sTenant = null;
                    // The backup copy is located under the folder returned by
                    // CreateBackupFolderPath.
                    inputFilePath = MigrationCommon.CreateBackupFolderPath() + @"\Configuration\XML\Welbeza.xml";
                    XMLDoc_TenantList = new XmlDocument { XmlResolver = null };
                    XMLDoc_TenantList.Load(inputFilePath);
                    // Every Tenant element under TenantList is visited. Only its Name attribute is
                    // carried over; other attributes are not copied.
                    ItrTenantList = XMLDoc_TenantList.CreateNavigator().Select("Welbeza/TenantList/Tenant");

                    sTenant = null;
                    // Two tenants "A" and "B" produce <Tenant Name="A" /><Tenant Name="B" />.
                    // Starting from null works because concatenating null gives just the other
                    // operand.
                    while (ItrTenantList.MoveNext())
                    {
                        // Names are escaped before being concatenated into markup.
                        sTenant += "<Tenant Name=\"" + System.Security.SecurityElement.Escape(ItrTenantList.Current.GetAttribute("Name", "")) + "\" />";
                    }

                    // If no tenants are found, the installed list is left untouched and the run
                    // only logs that nothing was populated.
                    if (!string.IsNullOrEmpty(sTenant))
                    {
                        xmlDoc = new XmlDocument { XmlResolver = null };
                        xmlDoc.Load(InstallationPath + @"\Configuration\XML\Welbeza.xml");

                        // Setting InnerXml replaces every existing child of TenantList, so the
                        // installed list ends up matching the backup names exactly.
                        xmlDoc.SelectSingleNode("Welbeza/TenantList").InnerXml = sTenant;
                        xmlDoc.Save(InstallationPath + @"\Configuration\XML\Welbeza.xml");

                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Following Tenants are added in Welbeza.xml \n" + sTenant);
                        Console.WriteLine("Following Tenants are added in Welbeza.xml \n" + sTenant);
                    }
                    else
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "No Tenants were created in previous system, hence unable to populate Tenant list.");
                        Console.WriteLine("No Tenants were created in previous system, hence unable to populate Tenant list.");
                    }
                }

                // Web-service machines carry the SETINITDETAILS section forward from the previous
                // installation.
                if (IsWebServiceInstalled == "1")
                {
                    //Update SetInitDetails
                    XmlDocument doc = null;
                    XPathNavigator navigator = null;
                    XmlNode objnode = null;
                    XmlNode fileLocationNode = null;
                    try
                    {
                        inputFilePath = InstallationPath + @"Configuration\XML\Welbeza.xml";
                        // Fetches the whole SETINITDETAILS element from the previous installation
                        // as markup. An empty result means there is nothing to restore.
                        string setInitDetails = MigrationCommon.getOuterXMLFromBackupFile(inputFilePath, "Welbeza/SETINITDETAILS");
                        if (!string.IsNullOrEmpty(setInitDetails))
                        {
                            doc = new XmlDocument { XmlResolver = null };
                            doc.Load(inputFilePath);
                            navigator = doc.CreateNavigator().SelectSingleNode("Welbeza/SETINITDETAILS");
                            if (navigator != null)
                            {
                                // Removing the shipped section first leaves a single
                                // SETINITDETAILS element once the backup copy is appended.
                                navigator.DeleteSelf();
                            }
                            objnode = doc.SelectSingleNode("Welbeza");
                            // Appends the backup markup as the last child of the root element by
                            // rewriting the root's inner XML.
                            objnode.InnerXml = objnode.InnerXml + setInitDetails;

                            // A configured SID file location overrides whatever the restored or
                            // shipped section holds.
                            if (!string.IsNullOrEmpty(SIDFileLocation))
                            {
                                fileLocationNode = doc.SelectSingleNode("Welbeza/SETINITDETAILS/SIDFILELOCATION");
                                fileLocationNode.InnerXml = SIDFileLocation;
                            }

                            doc.Save(inputFilePath);
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "SetInit details are restored from backup and updated in Welbeza.xml.\n");
                            Console.WriteLine("SetInit details are restored from backup and updated in Welbeza.xml\n");
                        }
                        else
                        {
                            doc = new XmlDocument { XmlResolver = null };
                            doc.Load(inputFilePath);
                            if (!string.IsNullOrEmpty(SIDFileLocation))
                            {
                                fileLocationNode = doc.SelectSingleNode("Welbeza/SETINITDETAILS/SIDFILELOCATION");
                                fileLocationNode.InnerXml = SIDFileLocation;
                            }
                            doc.Save(inputFilePath);
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "SetInit details are updated in Welbeza.xml.\n");
                            Console.WriteLine("SetInit details are updated in Welbeza.xml\n");
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update SetInitDetails in file " + inputFilePath);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        Console.WriteLine("\n Unable to update SetInitDetails in file " + inputFilePath);
                    }
                }

                //Create folders on the Solutions shared drive and copy configuration files
                if (!string.IsNullOrEmpty(SharedRootDriveName_Solutions))
                {
                    // With a Solutions share, the share gets the folder layout and copies of the
                    // shared configuration files. Paths are built by plain concatenation, so the
                    // root must end with a separator; "S:\Share\" gives
                    // "S:\Share\Configuration\XML".
                    if (!Directory.Exists(SharedRootDriveName_Solutions + "DashboardImages"))
                    {
                        Directory.CreateDirectory(SharedRootDriveName_Solutions + "DashboardImages");
                    }

                    if (!Directory.Exists(SharedRootDriveName_Solutions + "Configuration"))
                    {
                        Directory.CreateDirectory(SharedRootDriveName_Solutions + "Configuration");
                    }

                    if (!Directory.Exists(SharedRootDriveName_Solutions + @"Configuration\XML"))
                    {
                        Directory.CreateDirectory(SharedRootDriveName_Solutions + @"Configuration\XML");
                    }

                    if (!Directory.Exists(SharedRootDriveName_Solutions + @"Temp"))
                    {
                        Directory.CreateDirectory(SharedRootDriveName_Solutions + @"Temp");
                    }

                    // File.Copy overwrites an existing target; other copy failures abort the
                    // installer through the outer catch.
                    File.Copy(InstallationPath + @"Configuration\XML\Welbeza.xml", SharedRootDriveName_Solutions + @"Configuration\XML\Welbeza.xml", true);
                    // The copies are taken after all edits above, so the share receives the files
                    // with their tokens already filled.
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'Welbeza.xml' to " + SharedRootDriveName_Solutions + @"Configuration\XML\Welbeza.xml");
                    File.Copy(InstallationPath + @"Configuration\XML\ALCleanUp.xml", SharedRootDriveName_Solutions + @"Configuration\XML\ALCleanUp.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'ALCleanUp.xml' to " + SharedRootDriveName_Solutions + @"Configuration\XML\ALCleanUp.xml");
                    File.Copy(InstallationPath + @"Configuration\XML\Welbeza Queue Manager Config.xml", SharedRootDriveName_Solutions + @"Configuration\XML\Welbeza Queue Manager Config.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'Welbeza Queue Manager Config.xml' to " + SharedRootDriveName_Solutions + @"Configuration\XML\Welbeza Queue Manager Config.xml");
                    File.Copy(InstallationPath + @"Configuration\XML\MediaRequestRouter.xml", SharedRootDriveName_Solutions + @"Configuration\XML\MediaRequestRouter.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'MediaRequestRouter.xml' to " + SharedRootDriveName_Solutions + @"Configuration\XML\MediaRequestRouter.xml");
                    File.Copy(InstallationPath + @"Configuration\XML\FrameWork_Tree.xml", SharedRootDriveName_Solutions + @"Configuration\XML\FrameWork_Tree.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'FrameWork_Tree.xml' to " + SharedRootDriveName_Solutions + @"Configuration\XML\FrameWork_Tree.xml");
                }

                //Create folders on the Web Services shared drive and copy configuration files
                if (!string.IsNullOrEmpty(SharedRootDriveName_WebServices))
                {
                    // Same layout and copies for the WebServices share, without the dashboard
                    // folder.
                    if (!Directory.Exists(SharedRootDriveName_WebServices + "Configuration"))
                    {
                        Directory.CreateDirectory(SharedRootDriveName_WebServices + "Configuration");
                    }

                    if (!Directory.Exists(SharedRootDriveName_WebServices + @"Configuration\XML"))
                    {
                        Directory.CreateDirectory(SharedRootDriveName_WebServices + @"Configuration\XML");
                    }

                    if (!Directory.Exists(SharedRootDriveName_WebServices + @"Temp"))
                    {
                        Directory.CreateDirectory(SharedRootDriveName_WebServices + @"Temp");
                    }

                    File.Copy(InstallationPath + @"Configuration\XML\Welbeza.xml", SharedRootDriveName_WebServices + @"Configuration\XML\Welbeza.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'Welbeza.xml' to " + SharedRootDriveName_WebServices + @"Configuration\XML\Welbeza.xml");
                    File.Copy(InstallationPath + @"Configuration\XML\ALCleanUp.xml", SharedRootDriveName_WebServices + @"Configuration\XML\ALCleanUp.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'ALCleanUp.xml' to " + SharedRootDriveName_WebServices + @"Configuration\XML\ALCleanUp.xml");
                    File.Copy(InstallationPath + @"Configuration\XML\Welbeza Queue Manager Config.xml", SharedRootDriveName_WebServices + @"Configuration\XML\Welbeza Queue Manager Config.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'Welbeza Queue Manager Config.xml' to " + SharedRootDriveName_WebServices + @"Configuration\XML\Welbeza Queue Manager Config.xml");
                    File.Copy(InstallationPath + @"Configuration\XML\MediaRequestRouter.xml", SharedRootDriveName_WebServices + @"Configuration\XML\MediaRequestRouter.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'MediaRequestRouter.xml' to " + SharedRootDriveName_WebServices + @"Configuration\XML\MediaRequestRouter.xml");
                    File.Copy(InstallationPath + @"Configuration\XML\FrameWork_Tree.xml", SharedRootDriveName_WebServices + @"Configuration\XML\FrameWork_Tree.xml", true);
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Copied 'FrameWork_Tree.xml' to " + SharedRootDriveName_WebServices + @"Configuration\XML\FrameWork_Tree.xml");
                }

                //Create DashBoardImages folder
                if (string.IsNullOrEmpty(SharedRootDriveName_Solutions))
                {
                    try
                    {
                        // A local dashboard folder is created only on a solution machine without
                        // the web service and without a Solutions share; with a share, the folder
                        // was created on the share.
                        if (IsSolutionInstalled == "1" && IsWebServiceInstalled == "0" && (!Directory.Exists(InstallationPath + "DashboardImages")))
                        {
                            Directory.CreateDirectory(InstallationPath + "DashboardImages");
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Created directory " + "DashboardImages");
                            Console.WriteLine("Created directory " + "DashboardImages");
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to create directory " + "DashboardImages");
                        Console.WriteLine("Unable to create directory " + "DashboardImages");
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                    }
                }

                //Create WEBDAV folder
                if (IsSolutionInstalled == "1")
                {
                    string Path = null;
                    try
                    {
                        // The location is read through getValueFromBackupFile using the installed
                        // settings path.
                        Path = MigrationCommon.getValueFromBackupFile(InstallationPath + "Configuration\\XML\\Welbeza.xml", "Welbeza/Settings/add [@name='WEBDAVLOCATION']", "value");

                        // A value that is still "$WEBDAVLOCATION$" means no real location was
                        // configured, so no folder is created for it.
                        if (!string.IsNullOrEmpty(Path) && Path != "$WEBDAVLOCATION$")
                        {
                            if (!Directory.Exists(Path))
                            {
                                Directory.CreateDirectory(Path);
                                MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Created directory " + Path);
                                Console.WriteLine("Created directory " + Path);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to create directory " + Path);
                        Console.WriteLine("Unable to create directory " + Path);
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                    }
                }

                //Update e-mail user details in the configuration files in ConfigurationXML folder

                string firstName = null;
                string lastName = null;
                string emailAddress = null;
                try
                {
                    // Optional e-mail user details for the notification settings, all taken from
                    // the migration configuration.
                    firstName = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/EmailUserInfo/FirstName");
                    lastName = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/EmailUserInfo/LastName");
                    emailAddress = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/EmailUserInfo/EmailAddress");

                    // Empty values fall back to fixed defaults. Values that were supplied are
                    // passed by reference through TrimAndReplaceSpecialCharacters before use.
                    if (string.IsNullOrEmpty(firstName))
                    {
                        firstName = "System";
                    }
                    else
                    {
                        MigrationCommon.TrimAndReplaceSpecialCharacters(ref firstName);
                    }

                    if (string.IsNullOrEmpty(lastName))
                    {
                        lastName = "Administrator";
                    }
                    else
                    {
                        MigrationCommon.TrimAndReplaceSpecialCharacters(ref lastName);
                    }

                    if (string.IsNullOrEmpty(emailAddress))
                    {
                        emailAddress = "aladmin@mail.example";
                    }
                    else
                    {
                        MigrationCommon.TrimAndReplaceSpecialCharacters(ref emailAddress);
                    }

                    // Welbeza.xml gets only the e-mail address; the two files below also get the
                    // names.
                    if (IsWebServiceInstalled == "1")
                    {
                        // Only an existing file is rewritten; a missing one is skipped without any
                        // log entry.
                        inputFilePath = InstallationPath + @"Configuration\XML\Welbeza.xml";
                        if (File.Exists(inputFilePath))
                        {
                            reader = new StreamReader(inputFilePath);
                            xmlStr = reader.ReadToEnd();
                            reader.Close();

                            xmlStr = xmlStr.Replace("$EMAILADDRESS$", emailAddress);

                            writer = new StreamWriter(inputFilePath);
                            writer.Write(xmlStr);
                            writer.Close();
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                            Console.WriteLine("Updated file " + inputFilePath);
                        }
                    }

                    // The service monitor settings get all three details, whichever components are
                    // installed.
                    inputFilePath = InstallationPath + @"Configuration\XML\ALServiceMonitorConfiguration.xml";
                    if (File.Exists(inputFilePath))
                    {
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();

                        xmlStr = xmlStr.Replace("$FIRSTNAME$", firstName);
                        xmlStr = xmlStr.Replace("$LASTNAME$", lastName);
                        xmlStr = xmlStr.Replace("$EMAILADDRESS$", emailAddress);

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }

                    inputFilePath = InstallationPath + @"Configuration\XML\Welbeza Queue Manager Config.xml";
                    if (File.Exists(inputFilePath))
                    {
                        reader = new StreamReader(inputFilePath);
                        xmlStr = reader.ReadToEnd();
                        reader.Close();

                        xmlStr = xmlStr.Replace("$FIRSTNAME$", firstName);
                        xmlStr = xmlStr.Replace("$LASTNAME$", lastName);
                        xmlStr = xmlStr.Replace("$EMAILADDRESS$", emailAddress);

                        writer = new StreamWriter(inputFilePath);
                        writer.Write(xmlStr);
                        writer.Close();
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                        Console.WriteLine("Updated file " + inputFilePath);
                    }
                }
                catch (Exception ex)
                {
                    // One catch covers all three e-mail files. The logged path is the file being
                    // handled when the error occurred, and the files after it in this step are
                    // skipped.
                    MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                    MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                    Console.WriteLine("\n Unable to update file " + inputFilePath);
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-file guards end here. The message goes to the global log,
                // the error store and the run log, and then the installer is aborted.
                MigrationCommon.WriteToGlobalLog("Exception occurred while Executing " + MethodBase.GetCurrentMethod().Name + ".Hence, aborting installer.");
                MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                MigrationCommon.AbortInstaller(ex.Message);
            }
        }

        /// <summary>
        /// This method is called to check for all the installed Components in previous system.
        /// </summary>
        public void CheckForInstalledComponents()
        {
            Hashtable InstalledComponentsSet = null;
            try
            {
                // GetComponentsInstalled returns a Hashtable keyed by component name; each value
                // is turned into a flag string with ToString.
                InstalledComponentsSet = MigrationCommon.GetComponentsInstalled();
                // The names must match the table keys exactly, spaces included. A missing key
                // makes the indexer return null, ToString then throws, and the catch aborts the
                // installer.
                string[] sComponentName = { "BusinessEventsServer Installed", "CatalogerInstalled", "FLVGenerator MediaProcessor Installed", "ImageProcessor MediaProcessor Installed",
                                           "InDesign MediaProcessor Installed", "MediaServer Installed", "MSOfficeProcessor MediaProcessor Installed", "SolutionsInstalled","WebServicesInstalled" };
                // Each name sets exactly one flag field, so after the loop all nine flags are set
                // or the installer has been aborted.
                for (int icount = 0; icount < sComponentName.Length; icount++)
                {
                    switch (sComponentName[icount])
                    {
                        case "BusinessEventsServer Installed":
                            IsBussinessEventsServerInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                        case "CatalogerInstalled":
                            IsCatalogerInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                        case "FLVGenerator MediaProcessor Installed":
                            IsFLVGeneratorInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                        case "ImageProcessor MediaProcessor Installed":
                            IsImageProcessorMediaPRocessorInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                        case "InDesign MediaProcessor Installed":
                            IsIndesignMediaProcessorInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                        case "MediaServer Installed":
                            IsMediaServerInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                        case "MSOfficeProcessor MediaProcessor Installed":
                            IsMSOfficeProcessorInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                        case "SolutionsInstalled":
                            IsSolutionInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                        case "WebServicesInstalled":
                            IsWebServiceInstalled = InstalledComponentsSet[sComponentName[icount]].ToString();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading flags aborts the installer, since every later step
                // depends on them.
                MigrationCommon.WriteToGlobalLog("Exception occurred while Executing " + MethodBase.GetCurrentMethod().Name + ".Hence, aborting installer. \n Exception: " + ex.Message);
                MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                MigrationCommon.AbortInstaller(ex.Message);
            }
        }

        /// <summary>
        /// Fills MediaRequestRouter.xml on a media server that has neither the web service nor the
        /// cataloger. The address passed in fills the local-queue tokens. Errors are logged and
        /// then rethrown to the caller.
        /// </summary>
        private void processMediaRequestRouterXMLForMediaServer(string LocalMachineIP)
        {
            string inputFilePath = null;
            string InstallationPath = null;
            string webConfigPath = null;
            string MigrationConfiguration_SharedRootDriveName = null;
            string xmlStr = null;
            StreamReader reader = null;
            StreamWriter writer = null;
            string MediaGeneratorMachineIP = null;
            string MediaGeneratorMachineIP_UNCAccessible = null;
            string MSOfficeProcessorMachineIP = null;
            string MSOfficeProcessorMachineIP_UNCAccessible = null;
            string FLVGeneratorProcessorMachineIP = null;
            string FLVGeneratorProcessorMachineIP_UNCAccessible = null;
            string WebServiceIP = null;
            try
            {
                //Read SharedRootDriveName
                InstallationPath = MigrationCommon.GetInstallationDir();
                // The share root comes from the previous installation's media-services
                // configuration. When it is set, the router file on the share is edited instead of
                // the local copy, and $INSTALLATIONDIR$ receives that root.
                webConfigPath = InstallationPath + @"ALMediaServices\Web.Config";
                MigrationConfiguration_SharedRootDriveName = MigrationCommon.getValueFromBackupFile(webConfigPath, "configuration/appSettings/add [@key='SHAREDDRIVEROOT']", "value");
                if (!string.IsNullOrEmpty(MigrationConfiguration_SharedRootDriveName))
                {
                    InstallationPath = MigrationConfiguration_SharedRootDriveName;
                }

                inputFilePath = InstallationPath + @"Configuration\XML\MediaRequestRouter.xml";

                //Read Machine IPs
                MediaGeneratorMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator");
                // Each _UNCAccessible entry is compared with the exact string "TRUE", so any other
                // spelling counts as not reachable.
                MediaGeneratorMachineIP_UNCAccessible = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MediaGenerator_UNCAccessible");
                MSOfficeProcessorMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor");
                MSOfficeProcessorMachineIP_UNCAccessible = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/MSOfficeProcessor_UNCAccessible");
                FLVGeneratorProcessorMachineIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator");
                FLVGeneratorProcessorMachineIP_UNCAccessible = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/FLVGenerator_UNCAccessible");
                WebServiceIP = MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/WebServices");

                reader = new StreamReader(inputFilePath);
                xmlStr = reader.ReadToEnd();
                reader.Close();

                IPAddress IP = null;

                if (IsImageProcessorMediaPRocessorInstalled == "1")
                {
                    if (!IPAddress.TryParse(MediaGeneratorMachineIP, out IP))
                    {
                        xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + MediaGeneratorMachineIP + @"\Private$\");
                    }
                    else
                    {
                        xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + MediaGeneratorMachineIP + @"\Private$\");
                    }
                }
                else
                {
                    if (MediaGeneratorMachineIP_UNCAccessible == "TRUE")
                    {
                        if (!IPAddress.TryParse(MediaGeneratorMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "OS:" + MediaGeneratorMachineIP + @"\Private$\");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "TCP:" + MediaGeneratorMachineIP + @"\Private$\");
                        }
                    }
                    else
                    {
                        xmlStr = xmlStr.Replace("$MP_MEDIAGENERATOR_QPATH$", "HTTP://" + MediaGeneratorMachineIP + @"/msmq/Private$/");
                    }
                }

                if (IsMSOfficeProcessorInstalled == "1")
                {
                    if (!IPAddress.TryParse(MSOfficeProcessorMachineIP, out IP))
                    {
                        xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + MSOfficeProcessorMachineIP + @"\Private$\");
                    }
                    else
                    {
                        xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + MSOfficeProcessorMachineIP + @"\Private$\");
                    }
                }
                else
                {
                    if (MSOfficeProcessorMachineIP_UNCAccessible == "TRUE")
                    {
                        if (!IPAddress.TryParse(MSOfficeProcessorMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "OS:" + MSOfficeProcessorMachineIP + @"\Private$\");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "TCP:" + MSOfficeProcessorMachineIP + @"\Private$\");
                        }
                    }
                    else
                    {
                        xmlStr = xmlStr.Replace("$MP_MSOFFICEPROCESSOR_QPATH$", "HTTP://" + MSOfficeProcessorMachineIP + @"/msmq/Private$/");
                    }
                }

                if (IsFLVGeneratorInstalled == "1")
                {
                    if (!IPAddress.TryParse(FLVGeneratorProcessorMachineIP, out IP))
                    {
                        xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "OS:" + FLVGeneratorProcessorMachineIP + @"\Private$\");
                    }
                    else
                    {
                        xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVGeneratorProcessorMachineIP + @"\Private$\");
                    }
                }
                else
                {
                    if (FLVGeneratorProcessorMachineIP_UNCAccessible == "TRUE")
                    {
                        if (!IPAddress.TryParse(FLVGeneratorProcessorMachineIP, out IP))
                        {
                            xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "OS:" + FLVGeneratorProcessorMachineIP + @"\Private$\");
                        }
                        else
                        {
                            xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "TCP:" + FLVGeneratorProcessorMachineIP + @"\Private$\");
                        }
                    }
                    else
                    {
                        xmlStr = xmlStr.Replace("$MP_FLVGENERATORPROCESSOR_QPATH$", "HTTP://" + FLVGeneratorProcessorMachineIP + @"/msmq/Private$/");
                    }
                }

                // The image processor's reachability alone decides how the web-service and local
                // queues are addressed.
                if (MediaGeneratorMachineIP_UNCAccessible == "TRUE")
                {
                    if (!IPAddress.TryParse(WebServiceIP, out IP))
                    {
                        xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "TCP");
                    }
                    xmlStr = xmlStr.Replace("$LOCALMACHINEIP$", LocalMachineIP);
                    if (!IPAddress.TryParse(LocalMachineIP, out IP))
                    {
                        xmlStr = xmlStr.Replace("$LOCALMACHINEIP_PROTOCOL$", "OS");
                    }
                    else
                    {
                        xmlStr = xmlStr.Replace("$LOCALMACHINEIP_PROTOCOL$", "TCP");
                    }
                }
                else
                {
                    // HTTP form: the combined tokens "$WSMACHINEIP$\Private$\" and
                    // "$LOCALMACHINEIP$\Private$\" become "//addr/msmq/Private$/". They must be
                    // replaced before the plain $WSMACHINEIP$ replacement below.
                    xmlStr = xmlStr.Replace("$WSMACHINEIP_PROTOCOL$", "HTTP");
                    xmlStr = xmlStr.Replace("$WSMACHINEIP$\\Private$\\", "//" + WebServiceIP + @"/msmq/Private$/");
                    xmlStr = xmlStr.Replace("$LOCALMACHINEIP_PROTOCOL$", "HTTP");
                    xmlStr = xmlStr.Replace("$LOCALMACHINEIP$\\Private$\\", "//" + LocalMachineIP + @"/msmq/Private$/");
                }
                // The install path or share root is inserted unchanged, trailing separator
                // included.
                xmlStr = xmlStr.Replace("$INSTALLATIONDIR$", InstallationPath);
                xmlStr = xmlStr.Replace("$WSMACHINEIP$", WebServiceIP);

                writer = new StreamWriter(inputFilePath);
                writer.Write(xmlStr);
                writer.Close();
                MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Updated file " + inputFilePath);
                Console.WriteLine("Updated file " + inputFilePath);
            }
            catch (Exception ex)
            {
                MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Unable to update file " + inputFilePath);
                MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                Console.WriteLine("\n Unable to update file " + inputFilePath);
                // Rethrowing hands the failure to ExecuteUpdatesForRelease, whose outer catch
                // aborts the installer.
                throw ex;
            }
        }

        /// <summary>
        /// Adds an identity impersonation element to the system.web section of each installed web
        /// application's Web.Config when none is present. The flags come from the registry, not
        /// from CheckForInstalledComponents. For each file, a missing system.web is created under
        /// configuration, and then the markup from getIdentityTag is placed ahead of the existing
        /// content. Each file succeeds or fails on its own.
        /// </summary>
        private void AddImpersonationTag()
        {
            string SolutionInstalled = null;
            string WSInstalled = null;
            string CatalogerInstalled = null;
            string MediaServerInstalled = null;
            string InstallationDir = null;
            string basepath = null;
            string sFilePath = null;

            XmlDocument doc = null;
            XPathNavigator navigator = null;
            XmlNode objnode = null;
            string sIdentityElement = null;

            string strIdentityTag = null;
            string strEncryptedIdentityTag = null;

            try
            {
                // Registry values are compared with "1"; a missing value leaves null, and the
                // matching files are skipped.
                MigrationCommon.ReadWelbezaRegistry("SolutionsInstalled", ref SolutionInstalled);
                MigrationCommon.ReadWelbezaRegistry("WebServicesInstalled", ref WSInstalled);
                MigrationCommon.ReadWelbezaRegistry("CatalogerInstalled", ref CatalogerInstalled);
                MigrationCommon.ReadWelbezaRegistry("MediaServer Installed", ref MediaServerInstalled);

                InstallationDir = MigrationCommon.GetInstallationDir();
                basepath = MigrationCommon.GetBasePath();

                MigrationCommon.IsInstalledOSWin2008();

                if (WSInstalled == "1")
                {
                    try
                    {
                        sFilePath = InstallationDir + @"ALServices\Web.Config";
                        doc = new XmlDocument { XmlResolver = null };
                        doc.Load(sFilePath);
                        navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        // The tag is built before checking whether an identity already exists, so
                        // a missing password is logged even for files that already have one.
                        strIdentityTag = getIdentityTag(sFilePath, out strEncryptedIdentityTag);
                        // If system.web is missing, one is appended under configuration so the
                        // identity has a parent. If configuration itself is missing, the append
                        // throws and the catch logs the error.
                        if (navigator == null)
                        {
                            objnode = doc.CreateNode(XmlNodeType.Element, "system.web", "");
                            doc.SelectSingleNode("configuration").AppendChild(objnode);
                            navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        }
                        // An existing identity element is left alone, so running the step again
                        // does not add a second one.
                        if (navigator.SelectSingleNode("identity") == null)
                        {
                            sIdentityElement = navigator.InnerXml;
                            // The identity markup goes before the existing children. The navigator
                            // comes from an XmlDocument, so setting InnerXml edits the document
                            // that is saved next.
                            sIdentityElement = strIdentityTag + sIdentityElement;
                            navigator.InnerXml = sIdentityElement;
                            doc.Save(sFilePath);
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" added in " + sFilePath);
                        }
                        else
                        {
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                            Console.WriteLine("Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }

                if (SolutionInstalled == "1")
                {
                    try
                    {
                        sFilePath = InstallationDir + @"ClientTemplate\Web.Config";
                        doc = new XmlDocument { XmlResolver = null };
                        doc.Load(sFilePath);
                        navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        strIdentityTag = getIdentityTag(sFilePath, out strEncryptedIdentityTag);
                        if (navigator == null)
                        {
                            objnode = doc.CreateNode(XmlNodeType.Element, "system.web", "");
                            doc.SelectSingleNode("configuration").AppendChild(objnode);
                            navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        }
                        if (navigator.SelectSingleNode("identity") == null)
                        {
                            sIdentityElement = navigator.InnerXml;
                            sIdentityElement = strIdentityTag + sIdentityElement;
                            navigator.InnerXml = sIdentityElement;
                            doc.Save(sFilePath);
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" added in " + sFilePath);
                        }
                        else
                        {
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                            Console.WriteLine("Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                    try
                    {
                        sFilePath = InstallationDir + @"ALIntegrationServices\Web.Config";
                        doc = new XmlDocument { XmlResolver = null };
                        doc.Load(sFilePath);
                        navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        strIdentityTag = getIdentityTag(sFilePath, out strEncryptedIdentityTag);
                        if (navigator == null)
                        {
                            objnode = doc.CreateNode(XmlNodeType.Element, "system.web", "");
                            doc.SelectSingleNode("configuration").AppendChild(objnode);
                            navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        }
                        if (navigator.SelectSingleNode("identity") == null)
                        {
                            sIdentityElement = navigator.InnerXml;
                            sIdentityElement = strIdentityTag + sIdentityElement;
                            navigator.InnerXml = sIdentityElement;
                            doc.Save(sFilePath);
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" added in " + sFilePath);
                        }
                        else
                        {
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                            Console.WriteLine("Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }

                if (CatalogerInstalled == "1")
                {
                    try
                    {
                        sFilePath = InstallationDir + @"ADCataloger\Web.Config";
                        doc = new XmlDocument { XmlResolver = null };
                        doc.Load(sFilePath);
                        navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        strIdentityTag = getIdentityTag(sFilePath, out strEncryptedIdentityTag);
                        if (navigator == null)
                        {
                            objnode = doc.CreateNode(XmlNodeType.Element, "system.web", "");
                            doc.SelectSingleNode("configuration").AppendChild(objnode);
                            navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        }
                        if (navigator.SelectSingleNode("identity") == null)
                        {
                            sIdentityElement = navigator.InnerXml;
                            sIdentityElement = strIdentityTag + sIdentityElement;
                            navigator.InnerXml = sIdentityElement;
                            doc.Save(sFilePath);
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" added in " + sFilePath);
                        }
                        else
                        {
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                            Console.WriteLine("Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }

                if (MediaServerInstalled == "1")
                {
                    try
                    {
                        sFilePath = InstallationDir + @"ALMediaServices\Web.Config";
                        doc = new XmlDocument { XmlResolver = null };
                        doc.Load(sFilePath);
                        navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        strIdentityTag = getIdentityTag(sFilePath, out strEncryptedIdentityTag);
                        if (navigator == null)
                        {
                            objnode = doc.CreateNode(XmlNodeType.Element, "system.web", "");
                            doc.SelectSingleNode("configuration").AppendChild(objnode);
                            navigator = doc.CreateNavigator().SelectSingleNode("configuration/system.web");
                        }
                        if (navigator.SelectSingleNode("identity") == null)
                        {
                            sIdentityElement = navigator.InnerXml;
                            sIdentityElement = strIdentityTag + sIdentityElement;
                            navigator.InnerXml = sIdentityElement;
                            doc.Save(sFilePath);
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" added in " + sFilePath);
                        }
                        else
                        {
                            MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                            Console.WriteLine("Impersonation tag \"" + strEncryptedIdentityTag + "\" already present in " + sFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                        MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(ex, null, MethodBase.GetCurrentMethod().Name));
                MigrationCommon.WriteLog("1_PostInstallationUpdateLog", ex.Message);
            }
        }

        /// <summary>
        /// Builds the identity element for the impersonation account. The password comes from the
        /// previous installation's Web.Config, or else from decrypting the ALUserPassword migration
        /// setting. The returned tag holds the plain password for writing into the file.
        /// EncryptedTag holds an encrypted copy, and the callers use that copy in their log
        /// messages.
        /// </summary>
        private string getIdentityTag(string FilePath, out string EncryptedTag)
        {
            string identityPassword = null;
            string FilePath2 = null;
            EncryptedTag = null;

            // Reads the password attribute of an identity element whose impersonate attribute is
            // exactly 'true'.
            identityPassword = MigrationCommon.getValueFromBackupFile(FilePath, "configuration/system.web/identity [@impersonate='true']", "password");

            if (string.IsNullOrEmpty(identityPassword) && MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/ALUserPassword") != null)
            {
                identityPassword = ALCommon.Decrypt(MigrationCommon.ReadMigrationConfiguration("MigrationConfiguration/DeploymentDetails/ALUserPassword"));
            }

            // If neither source supplies a password, the problem is logged with the backup-side
            // path so the password can be supplied by hand. The tag is still built and returned.
            if (string.IsNullOrEmpty(identityPassword))
            {
                // Maps the installed path into the backup folder: "D:\App\ALServices\Web.Config"
                // becomes ALServices\Web.Config under the backup folder.
                FilePath2 = FilePath.Replace(MigrationCommon.GetInstallationDir(), MigrationCommon.CreateBackupFolderPath() + @"\");
                MigrationCommon.WriteErrorToNTFS(MigrationCommon.PrepareErrorXML(null, "Identity tag not present in backup file " + FilePath2 + ". Please manually add the password for \"ALUser\" in the file " + FilePath, MethodBase.GetCurrentMethod().Name));
                MigrationCommon.WriteLog("1_PostInstallationUpdateLog", "Identity tag not present in backup file " + FilePath2 + "Please manually add the password for \"ALUser\" in the file " + FilePath);
            }

            // Both forms use the same account name; only the password text differs.
            EncryptedTag = "<identity impersonate=\"true\" userName=\"ALUser\" password=\"" + ALCommon.Encrypt(identityPassword) + "\"/>";
            return "<identity impersonate=\"true\" userName=\"ALUser\" password=\"" + identityPassword + "\"/>";
        }

        /// <summary>
        /// Decides, for each named processor type, whether the previous installation reached it
        /// directly or over HTTP, by reading its queue path in the backup MediaRequestRouter.xml.
        /// Results are "TRUE" or "FALSE" strings keyed by type. A type without a matching entry
        /// gets no key unless an error occurs.
        /// </summary>
        private void IsMediaProcessorOnSameNetwork(string[] MediaProcessors, ref Hashtable MediaProcessorOnSameNetwork)
        {
            string MediaRequestRouterPath = null;
            XPathDocument docNavigationPath = null;
            XPathNavigator docNavigator = null;
            XPathNavigator CurrentNode = null;
            string MediaProcessorQPath = null;

            try
            {
                // The ref table is replaced rather than cleared, so the caller sees only entries
                // made here.
                MediaProcessorOnSameNetwork = new Hashtable();

                MediaRequestRouterPath = string.Format(@"{0}\Configuration\XML\MediaRequestRouter.xml", MigrationCommon.CreateBackupFolderPath());
                // The reader ignores DTDs and uses no resolver. The XPathDocument is fully loaded
                // before the reader is disposed.
                using (XmlReader routerReader = XmlReader.Create(MediaRequestRouterPath, new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Ignore }))
                {
                    docNavigationPath = new XPathDocument(routerReader);
                }
                docNavigator = docNavigationPath.CreateNavigator();
                foreach (string MediaProcessor in MediaProcessors)
                {
                    // The guard keeps Hashtable.Add from throwing when a type appears twice in the
                    // list.
                    if (!MediaProcessorOnSameNetwork.ContainsKey(MediaProcessor))
                    {
                        // Only APPLICATION elements under the DAM media processor are considered,
                        // and the type name is inserted into the XPath as it stands.
                        CurrentNode = docNavigator.SelectSingleNode("MEDIAPROCESSORS/MEDIAPROCESSOR[@SOLUTIONNAME='DAM']/APPLICATION[@TYPE='" + MediaProcessor + "']");
                        if (CurrentNode != null)
                        {
                            MediaProcessorQPath = CurrentNode.SelectSingleNode("MEDIAPROCESSORQPATH").Value;
                            // Case-sensitive substring tests: a TCP or OS direct format name means
                            // the same network, and an HTTP one means not. Any other path leaves
                            // the type without an entry.
                            if (MediaProcessorQPath.Contains("FormatName:DIRECT=TCP:"))
                            {
                                MediaProcessorOnSameNetwork.Add(MediaProcessor, "TRUE");
                            }
                            else if (MediaProcessorQPath.Contains("FormatName:DIRECT=OS:"))
                            {
                                MediaProcessorOnSameNetwork.Add(MediaProcessor, "TRUE");
                            }
                            else if (MediaProcessorQPath.Contains("FormatName:DIRECT=HTTP:"))
                            {
                                MediaProcessorOnSameNetwork.Add(MediaProcessor, "FALSE");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On any error, every type not yet decided defaults to "TRUE" and decisions
                // already made stay. For example, an image processor found with an HTTP path keeps
                // "FALSE" even if the office-processor lookup then throws.
                foreach (string MediaProcessor in MediaProcessors)
                {
                    if (!MediaProcessorOnSameNetwork.ContainsKey(MediaProcessor))
                    {
                        MediaProcessorOnSameNetwork.Add(MediaProcessor, "TRUE");
                    }
                }
            }
        }
    }
}
