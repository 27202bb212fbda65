// Stand-in for the platform's file services that the DAM engine (part 002) calls: the directory engine
// (DirectoryOperations), the media server file transfer (MediaServerOperations), the MTOM file-transfer web-service
// client (FileTransferInfrastructure), the I/O logging proxy (IOProxy) and the registry reader (RegistrySettings).
// Media server and solution share this machine's disk here, so each does its file work on this machine's folders.
using System;
using System.IO;
using System.Xml;
using Welbeza.Diagnostic;

namespace Welbeza.PlatformStandIn
{
    internal static class LocalFiles
    {
        /// <summary>A path as written by the callers (with '\') as this machine takes it.</summary>
        internal static string Local(string str_Path)
        {
            return str_Path == null ? null : str_Path.Replace('\\', Path.DirectorySeparatorChar);
        }

        internal static string Error(string str_Code, string str_Method, Exception ex)
        {
            ALEngineError obj_Error = new ALEngineError();
            obj_Error.AppendError(str_Code, "Welbeza.Services.Engines.DirectoryEngine.DirectoryOperations", str_Method, ex);
            return obj_Error.ErrorCollectionXML;
        }
    }
}

namespace Welbeza.Services.Engines.DirectoryEngine
{
    using Welbeza.PlatformStandIn;

    /// <summary>The directory engine: folders and files on this machine (the media server's disk is this machine's too).</summary>
    public class DirectoryOperations
    {
        public DirectoryOperations(ulong UserID, string Language, string TenantName, bool UsingMediaServer)
        {
        }

        public bool IsFileExists(string FilePath)
        {
            return File.Exists(LocalFiles.Local(FilePath));
        }

        public bool IsFolderExists(string FolderPath)
        {
            return Directory.Exists(LocalFiles.Local(FolderPath));
        }

        /// <summary>Creates a folder and the folders above it; null or error XML.</summary>
        public string CreateFolder(string FolderPath)
        {
            try
            {
                Directory.CreateDirectory(LocalFiles.Local(FolderPath));
                return null;
            }
            catch (Exception ex)
            {
                return LocalFiles.Error("DIRECTORYENGINE_CREATEFOLDERFAILED", "CreateFolder", ex);
            }
        }

        /// <summary>Moves a file, making the target folder where it is missing; null or error XML.</summary>
        public string MoveFile(string SourcePath, string TargetPath)
        {
            try
            {
                string str_Target = LocalFiles.Local(TargetPath);
                string str_Folder = Path.GetDirectoryName(str_Target);
                if (!string.IsNullOrEmpty(str_Folder)) Directory.CreateDirectory(str_Folder);
                File.Move(LocalFiles.Local(SourcePath), str_Target);
                return null;
            }
            catch (Exception ex)
            {
                return LocalFiles.Error("DIRECTORYENGINE_MOVEFILEFAILED", "MoveFile", ex);
            }
        }

        /// <summary>A file's size in bytes; null or error XML.</summary>
        public string GetFileSize(string FilePath, ref ulong FileSize)
        {
            try
            {
                FileSize = (ulong)new FileInfo(LocalFiles.Local(FilePath)).Length;
                return null;
            }
            catch (Exception ex)
            {
                return LocalFiles.Error("DIRECTORYENGINE_GETFILESIZEFAILED", "GetFileSize", ex);
            }
        }

        /// <summary>The size in bytes of all files in a folder and its subfolders; null or error XML.</summary>
        public string GetFolderSize(string FolderPath, ref ulong FolderSize)
        {
            try
            {
                ulong ulng_Size = 0;
                foreach (string str_File in Directory.GetFiles(LocalFiles.Local(FolderPath), "*", SearchOption.AllDirectories))
                {
                    ulng_Size += (ulong)new FileInfo(str_File).Length;
                }
                FolderSize = ulng_Size;
                return null;
            }
            catch (Exception ex)
            {
                return LocalFiles.Error("DIRECTORYENGINE_GETFOLDERSIZEFAILED", "GetFolderSize", ex);
            }
        }
    }
}

namespace Welbeza
{
    using Welbeza.PlatformStandIn;

    /// <summary>
    /// The media server's file transfer for a FILE node (PATH, ONMEDIASERVER). The media server's store is a folder of this
    /// machine, the area MEDIASERVER of the media request router: a push copies the file to &lt;store&gt;\&lt;tenant&gt;\ and points
    /// PATH at the copy (the file stays where it was); a pull checks that the file is there. Both record where it now is.
    /// </summary>
    public class MediaServerOperations
    {
        private string str_TenantName;

        public MediaServerOperations(ulong UserID, string Language, string TenantName)
        {
            str_TenantName = TenantName;
        }

        /// <summary>Puts a copy of the file of a FILE node on the media server's store; null or error XML.</summary>
        public string PushFileToMediaServer(ref XmlNode FileNode)
        {
            string str_Store = null;
            string str_NetworkPath = null;
            string str_Error = new MediaRequestRouter(str_TenantName, null, null, null, "DAM").GetNetworkPath("MEDIASERVER", ref str_Store, ref str_NetworkPath);
            return str_Error ?? Place(FileNode, "TRUE", "PushFileToMediaServer", str_Store + "\\" + str_TenantName);
        }

        /// <summary>Takes the file of a FILE node from the media server; null or error XML.</summary>
        public string PullFileFromMediaServer(ref XmlNode FileNode)
        {
            return Place(FileNode, "FALSE", "PullFileFromMediaServer", null);
        }

        private static string Place(XmlNode xn_File, string str_OnMediaServer, string str_Method, string str_Folder)
        {
            XmlNode xn_Path = xn_File.SelectSingleNode("PATH");
            if (xn_Path == null || !File.Exists(LocalFiles.Local(xn_Path.InnerText)))
            {
                return LocalFiles.Error("MEDIASERVER_FILENOTFOUND", str_Method, new FileNotFoundException("The file is not there.", xn_Path == null ? null : xn_Path.InnerText));
            }
            if (str_Folder != null)
            {
                try
                {
                    string str_Copy = str_Folder + "\\" + Path.GetFileName(LocalFiles.Local(xn_Path.InnerText));
                    Directory.CreateDirectory(LocalFiles.Local(str_Folder));
                    File.Copy(LocalFiles.Local(xn_Path.InnerText), LocalFiles.Local(str_Copy), true);
                    xn_Path.InnerText = str_Copy;
                }
                catch (Exception ex)
                {
                    return LocalFiles.Error("MEDIASERVER_COPYFILEFAILED", str_Method, ex);
                }
            }
            XmlNode xn_On = xn_File.SelectSingleNode("ONMEDIASERVER");
            if (xn_On == null)
            {
                xn_On = xn_File.OwnerDocument.CreateElement("ONMEDIASERVER");
                xn_File.AppendChild(xn_On);
            }
            xn_On.InnerText = str_OnMediaServer;
            return null;
        }
    }

    /// <summary>
    /// The MTOM file-transfer client: saves and gets the files of a &lt;FILECOLLECTION&gt;&lt;FILE&gt;&lt;NAME/&gt;&lt;PATH|SOURCEPATH/&gt;&lt;DESTINATIONPATH/&gt;...
    /// The service's store is this machine's disk, so a transfer copies the file from its PATH or SOURCEPATH to its DESTINATIONPATH.
    /// </summary>
    public class FileTransferInfrastructure
    {
        public string FileTransferServiceName;
        public string ToUseServiceURL;

        public FileTransferInfrastructure(string SessionID, string UserID, string TenantName, string Language)
        {
        }

        public string SaveFile(ref string FileCollectionXml)
        {
            return Copy(FileCollectionXml, "SaveFile");
        }

        public string GetFile(ref string FileCollectionXml)
        {
            return Copy(FileCollectionXml, "GetFile");
        }

        public bool IsFileExists(string FilePath, string ServiceURL)
        {
            return File.Exists(LocalFiles.Local(FilePath));
        }

        private static string Copy(string str_Files, string str_Method)
        {
            try
            {
                XmlDocument xDoc_Files = new XmlDocument();
                xDoc_Files.LoadXml(str_Files);
                foreach (XmlNode xn_File in xDoc_Files.SelectNodes("FILECOLLECTION/FILE"))
                {
                    XmlNode xn_Source = xn_File.SelectSingleNode("SOURCEPATH") ?? xn_File.SelectSingleNode("PATH");
                    XmlNode xn_Target = xn_File.SelectSingleNode("DESTINATIONPATH");
                    string str_Source = LocalFiles.Local(xn_Source.InnerText.Trim());
                    string str_Target = LocalFiles.Local(xn_Target.InnerText.Trim());
                    if (string.Equals(Path.GetFullPath(str_Source), Path.GetFullPath(str_Target))) continue;
                    string str_Folder = Path.GetDirectoryName(str_Target);
                    if (!string.IsNullOrEmpty(str_Folder)) Directory.CreateDirectory(str_Folder);
                    File.Copy(str_Source, str_Target, true);
                }
                return null;
            }
            catch (Exception ex)
            {
                return LocalFiles.Error("FILETRANSFER_" + str_Method.ToUpper() + "FAILED", str_Method, ex);
            }
        }
    }

    /// <summary>Reads values of the registry under HKEY_LOCAL_MACHINE.</summary>
    public class RegistrySettings
    {
        public static string ReadValue(string KeyPath, string ValueName)
        {
            return ALCommon.ReadRegistryValue(KeyPath, ValueName);
        }
    }
}

namespace Welbeza.IOProxy
{
    /// <summary>Who did an I/O operation: user, session, tenant, solution and further information XML.</summary>
    public class Context
    {
        internal ulong UserID;
        internal ulong SessionID;
        internal string TenantName;
        internal string SolutionName;
        internal string AdditionalInfo;

        public Context(ulong UserID, ulong SessionID, string TenantName, string SolutionName, string AdditionalInfo)
        {
            this.UserID = UserID;
            this.SessionID = SessionID;
            this.TenantName = TenantName;
            this.SolutionName = SolutionName;
            this.AdditionalInfo = AdditionalInfo;
        }
    }

    /// <summary>The I/O log of folder operations: a line in the tenant's trace log.</summary>
    public class SASMOMDirectory
    {
        public static void WriteLog(string Path, Context IOContext)
        {
            ExceptionTracing.TraceLog("I/O on " + Path + " by user " + IOContext.UserID + " (session " + IOContext.SessionID + ", " + IOContext.SolutionName + "): "
                + IOContext.AdditionalInfo, "IOProxy", IOContext.TenantName, DateTime.Now);
        }
    }
}
