using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Welbeza;

namespace MigrationCommonWS
{
    /// <summary>
    /// Shared helpers of the post-installation update: logs and error XML, the migration
    /// configuration, the install, base and backup paths, the backup lookups, the installed
    /// version and components, and the product's registry key (HKLM\SOFTWARE\WELBEZA).
    /// </summary>
    public static class MigrationCommon
    {
        #region Constants
        /// <summary>Registry value holding the shared base path of a load balanced install; absent means the install root.</summary>
        private const string BASE_PATH_VALUE = "BasePath";
        /// <summary>The migration configuration, relative to the install root.</summary>
        private const string MIGRATION_CONFIGURATION_FILE = @"MigrationBinaries\MigrationConfiguration.xml";
        /// <summary>The backup of the previous install, relative to the install root.</summary>
        private const string BACKUP_FOLDER = "Backup";
        /// <summary>The log folder, relative to the install root.</summary>
        private const string LOG_FOLDER = @"Logs\";
        private const string GLOBAL_LOG_NAME = "0_GlobalLog";
        private const string ERROR_FILE_NAME = "PostInstallationUpdateErrors.xml";
        private const string UPDATE_LOG_NAME = "1_PostInstallationUpdateLog";
        #endregion

        #region Version
        /// <summary>Major version of the installed release, e.g. "6".</summary>
        public static string MajorNumber;
        /// <summary>Minor version of the installed release, e.g. "0_R14".</summary>
        public static string MinorNumber;
        /// <summary>Update number of the installed release; "0" is a base release.</summary>
        public static string UpdateNumber;

        /// <summary>Reads the installed version (registry values MajorNumber, MinorNumber, UpdateNumber); throws when one is absent.</summary>
        public static void getInstallationVersion(ref string str_Major, ref string str_Minor, ref string str_Update)
        {
            str_Major = ReadRequiredValue("MajorNumber");
            str_Minor = ReadRequiredValue("MinorNumber");
            str_Update = ReadRequiredValue("UpdateNumber");
        }

        private static string ReadRequiredValue(string str_ValueName)
        {
            string str_Value = null;
            ReadWelbezaRegistry(str_ValueName, ref str_Value);
            if (string.IsNullOrEmpty(str_Value))
            {
                throw new InvalidOperationException("The registry value HKLM\\" + ALCommon.REGISTRY_KEY + "\\" + str_ValueName + " is not set.");
            }
            return str_Value;
        }
        #endregion

        #region Logs and errors
        /// <summary>Appends a time-stamped line to &lt;install&gt;Logs\&lt;logName&gt;.log.</summary>
        public static void WriteLog(string str_LogName, string str_Message)
        {
            File.AppendAllText(GetLogFolder() + str_LogName + ".log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + str_Message + Environment.NewLine);
        }

        /// <summary>Appends a line to the global installer log.</summary>
        public static void WriteToGlobalLog(string str_Message)
        {
            WriteLog(GLOBAL_LOG_NAME, str_Message);
        }

        /// <summary>Builds the error XML of an exception or a message raised in a method.</summary>
        public static string PrepareErrorXML(Exception obj_Exception, string str_Message, string str_MethodName)
        {
            StringBuilder sb_Error = new StringBuilder();
            sb_Error.Append("<Error>");
            sb_Error.Append("<Time>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</Time>");
            sb_Error.Append("<Method>" + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_MethodName ?? "") + "</Method>");
            sb_Error.Append("<Message>" + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(obj_Exception != null ? obj_Exception.Message : (str_Message ?? "")) + "</Message>");
            if (obj_Exception != null)
            {
                sb_Error.Append("<StackTrace>" + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(obj_Exception.StackTrace ?? "") + "</StackTrace>");
            }
            sb_Error.Append("</Error>");
            return sb_Error.ToString();
        }

        /// <summary>Appends an error XML to &lt;install&gt;Logs\PostInstallationUpdateErrors.xml.</summary>
        public static void WriteErrorToNTFS(string str_ErrorXml)
        {
            File.AppendAllText(GetLogFolder() + ERROR_FILE_NAME, str_ErrorXml + Environment.NewLine);
        }

        /// <summary>Logs the reason and ends the process with exit code 1; it does not return.</summary>
        public static void AbortInstaller(string str_Message)
        {
            WriteLog(UPDATE_LOG_NAME, "Installer aborted. " + str_Message);
            WriteToGlobalLog("Installer aborted. " + str_Message);
            Console.WriteLine("Installer aborted. " + str_Message);
            Environment.Exit(1);
        }

        private static string GetLogFolder()
        {
            string str_Folder;
            try
            {
                str_Folder = GetInstallationDir() + LOG_FOLDER;
            }
            catch (InvalidOperationException)
            {
                // No install root yet: the logs go to the temp folder.
                str_Folder = Path.GetTempPath();
            }
            Directory.CreateDirectory(str_Folder);
            return str_Folder;
        }
        #endregion

        #region Migration configuration
        /// <summary>Text of the node an XPath selects in &lt;install&gt;MigrationBinaries\MigrationConfiguration.xml; null where absent.</summary>
        public static string ReadMigrationConfiguration(string str_XPath)
        {
            XmlDocument xml_Config = new XmlDocument { XmlResolver = null };
            xml_Config.Load(GetInstallationDir() + MIGRATION_CONFIGURATION_FILE);
            XmlNode xn_Node = xml_Config.SelectSingleNode(str_XPath);
            return xn_Node == null ? null : xn_Node.InnerText;
        }
        #endregion

        #region Registry
        /// <summary>Reads a value of HKLM\SOFTWARE\WELBEZA; leaves str_Value unchanged where the value is absent.</summary>
        public static void ReadWelbezaRegistry(string str_ValueName, ref string str_Value)
        {
            try
            {
                string str_Read = ALCommon.ReadRegistryValue(ALCommon.REGISTRY_KEY, str_ValueName);
                if (str_Read != null)
                {
                    str_Value = str_Read;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to read registry value " + str_ValueName + ". " + ex.Message);
            }
        }

        /// <summary>Writes a string value under HKLM\SOFTWARE\WELBEZA; a null value is written empty.</summary>
        public static void CreateRegistryKey(string str_ValueName, string str_Value)
        {
            using (RegistryKey obj_Key = Registry.LocalMachine.CreateSubKey(ALCommon.REGISTRY_KEY))
            {
                obj_Key.SetValue(str_ValueName, str_Value ?? "");
            }
        }

        /// <summary>The component flags of HKLM\SOFTWARE\WELBEZA (the values named "...Installed"), by value name.</summary>
        public static Hashtable GetComponentsInstalled()
        {
            Hashtable ht_Components = new Hashtable();
            using (RegistryKey obj_Key = Registry.LocalMachine.OpenSubKey(ALCommon.REGISTRY_KEY))
            {
                if (obj_Key != null)
                {
                    foreach (string str_Name in obj_Key.GetValueNames())
                    {
                        if (str_Name.EndsWith("Installed", StringComparison.Ordinal))
                        {
                            ht_Components[str_Name] = obj_Key.GetValue(str_Name);
                        }
                    }
                }
            }
            return ht_Components;
        }
        #endregion

        #region Paths
        /// <summary>The install root (registry value InstallationDir), ending with a separator.</summary>
        public static string GetInstallationDir()
        {
            return ALCommon.GetInstallationDir();
        }

        /// <summary>The shared base path (registry value BasePath) ending with a separator; the install root when not load balanced.</summary>
        public static string GetBasePath()
        {
            string str_BasePath = null;
            ReadWelbezaRegistry(BASE_PATH_VALUE, ref str_BasePath);
            if (string.IsNullOrEmpty(str_BasePath))
            {
                return GetInstallationDir();
            }
            return str_BasePath.EndsWith("\\") || str_BasePath.EndsWith("/") ? str_BasePath : str_BasePath + "\\";
        }

        /// <summary>The backup of the previous install, &lt;install&gt;Backup, without a trailing separator; created when absent.</summary>
        public static string CreateBackupFolderPath()
        {
            string str_BackupPath = GetInstallationDir() + BACKUP_FOLDER;
            Directory.CreateDirectory(str_BackupPath);
            return str_BackupPath;
        }

        /// <summary>The backup copy of a file under the install root; null where the path is not under it.</summary>
        private static string GetBackupFilePath(string str_LivePath)
        {
            string str_InstallationDir = GetInstallationDir();
            if (str_LivePath == null || !str_LivePath.StartsWith(str_InstallationDir, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return CreateBackupFolderPath() + "\\" + str_LivePath.Substring(str_InstallationDir.Length);
        }
        #endregion

        #region Backup lookups
        /// <summary>
        /// Selects a node in the backup copy of a live file and returns its attribute (element text
        /// when the attribute name is null or empty); null where the file or the node is absent.
        /// </summary>
        public static string getValueFromBackupFile(string str_LivePath, string str_XPath, string str_Attribute)
        {
            XmlNode xn_Node = SelectBackupNode(str_LivePath, str_XPath);
            if (xn_Node == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(str_Attribute))
            {
                return xn_Node.InnerText;
            }
            XmlAttribute xa_Value = xn_Node.Attributes == null ? null : xn_Node.Attributes[str_Attribute];
            return xa_Value == null ? null : xa_Value.Value;
        }

        /// <summary>The outer XML of a node in the backup copy of a live file; null where the file or the node is absent.</summary>
        public static string getOuterXMLFromBackupFile(string str_LivePath, string str_XPath)
        {
            XmlNode xn_Node = SelectBackupNode(str_LivePath, str_XPath);
            return xn_Node == null ? null : xn_Node.OuterXml;
        }

        private static XmlNode SelectBackupNode(string str_LivePath, string str_XPath)
        {
            string str_BackupPath = GetBackupFilePath(str_LivePath);
            if (str_BackupPath == null || !File.Exists(str_BackupPath))
            {
                return null;
            }
            XmlDocument xml_Backup = new XmlDocument { XmlResolver = null };
            xml_Backup.Load(str_BackupPath);
            return xml_Backup.SelectSingleNode(str_XPath);
        }

        /// <summary>
        /// True where the installer laid the file down in this update: it exists and the backup of
        /// the previous install holds no copy of it or a different one.
        /// </summary>
        public static bool IsFileDroppedByInstaller(string str_FilePath)
        {
            if (!File.Exists(str_FilePath))
            {
                return false;
            }
            string str_BackupPath = GetBackupFilePath(str_FilePath);
            if (str_BackupPath == null || !File.Exists(str_BackupPath))
            {
                return true;
            }
            return File.ReadAllText(str_FilePath) != File.ReadAllText(str_BackupPath);
        }
        #endregion

        #region Machine
        /// <summary>True on Windows Server 2008 (NT 6.0) and 2008 R2 (NT 6.1).</summary>
        public static bool IsInstalledOSWin2008()
        {
            OperatingSystem obj_OS = Environment.OSVersion;
            return obj_OS.Platform == PlatformID.Win32NT && obj_OS.Version.Major == 6 && obj_OS.Version.Minor <= 1;
        }

        /// <summary>The first IPv4 address of a list, as text; null where there is none.</summary>
        public static string GetHostIPInIPv4Format(IPAddress[] arr_Addresses)
        {
            foreach (IPAddress obj_Address in arr_Addresses)
            {
                if (obj_Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return obj_Address.ToString();
                }
            }
            return null;
        }

        /// <summary>Trims a value and escapes the XML special characters in it.</summary>
        public static void TrimAndReplaceSpecialCharacters(ref string str_Value)
        {
            str_Value = ALCommon.TrimAndReplaceSpecialChars(str_Value);
        }
        #endregion
    }
}
