// Stand-in for the file-transfer service between the web server and the web-service and cataloger machines
// (Welbeza.Solutions.Facade.CommonFacade.FileTransfer): here all of them are this machine, so a transfer is a copy or
// a move between its folders.
using System;
using System.IO;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>Copies and moves files; each method returns null or error XML.</summary>
    public class FileTransfer
    {
        /// <summary>The folder GetFile puts a FILESYSTEM's file in.</summary>
        public string GetFilePath;
        /// <summary>The name GetFile gives a FILESYSTEM's file there.</summary>
        public string DownloadFileName;
        /// <summary>Whether the file is on the media server (here: this machine as well).</summary>
        public bool UseMediaServer;

        public FileTransfer(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
        }

        /// <summary>
        /// A &lt;FILECOLLECTION&gt;&lt;FILE&gt;&lt;PATH/&gt;&lt;NAME/&gt;&lt;DESTINATIONPATH/&gt;: copies each file to DESTINATIONPATH.
        /// A &lt;FILESYSTEM&gt;&lt;FILE|BINDER&gt;&lt;PATH/&gt;&lt;NAME/&gt;: copies the file to GetFilePath + DownloadFileName.
        /// A file is PATH where that is the file itself, else PATH\NAME.
        /// </summary>
        public string GetFile(ref string FileXML)
        {
            try
            {
                XmlDocument xd_Files = new XmlDocument();
                xd_Files.LoadXml(FileXML);
                if (xd_Files.DocumentElement.Name == "FILECOLLECTION")
                {
                    foreach (XmlElement xe_File in xd_Files.SelectNodes("FILECOLLECTION/FILE"))
                    {
                        File.Copy(Source(xe_File), OMInterface.Text(xe_File, "DESTINATIONPATH"), true);
                    }
                    return null;
                }
                XmlNode xn_File = xd_Files.SelectSingleNode("//FILESYSTEM/*[1]");
                Directory.CreateDirectory(GetFilePath);
                File.Copy(Source(xn_File), Join(GetFilePath, DownloadFileName), true);
                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }

        /// <summary>Keeps the files of a &lt;FILECOLLECTION&gt; where they are: web server and web-service machine are one here.</summary>
        public string SaveFile(ref string FileCollectionXML)
        {
            return null;
        }

        /// <summary>
        /// Moves a job (&lt;FOLDERCOLLECTION&gt;&lt;FOLDER Name=job&gt;...&lt;FILE&gt;path&lt;/FILE&gt;) to &lt;MountPoint&gt;\&lt;UserName&gt;\&lt;job&gt;\, each
        /// file keeping its place under the job folder, and removes the emptied job folder. A relative mount point is under the install root.
        /// </summary>
        public string MoveJob(ref string FolderXML, string MountPoint, string UserName)
        {
            try
            {
                XmlDocument xd_Folders = new XmlDocument();
                xd_Folders.LoadXml(FolderXML);
                foreach (XmlElement xe_Folder in xd_Folders.SelectNodes("FOLDERCOLLECTION/FOLDER"))
                {
                    string str_Job = xe_Folder.GetAttribute("Name");
                    string str_Mount = Path.IsPathRooted(MountPoint) ? MountPoint : ALCommon.GetInstallationDir() + MountPoint;
                    string str_Target = Join(Join(str_Mount, UserName), str_Job);
                    string str_Source = null;
                    foreach (XmlNode xn_File in xe_Folder.SelectNodes(".//FILE"))
                    {
                        string str_File = xn_File.InnerText;
                        int int_Job = str_File.LastIndexOf("\\" + str_Job + "\\", StringComparison.Ordinal);
                        if (int_Job < 0) return ALEngineError.PrepareErrorXML("The file " + str_File + " is not in the job folder " + str_Job + ".");
                        str_Source = str_File.Substring(0, int_Job + str_Job.Length + 1);
                        string str_To = Join(str_Target, str_File.Substring(int_Job + str_Job.Length + 2));
                        Directory.CreateDirectory(Path.GetDirectoryName(str_To.Replace('\\', Path.DirectorySeparatorChar)));
                        File.Move(str_File, str_To);
                    }
                    if (str_Source != null && Directory.Exists(str_Source)) Directory.Delete(str_Source, true);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }

        /// <summary>The file a FILE names: its PATH where that is the file itself, else PATH\NAME.</summary>
        internal static string Source(XmlNode xn_File)
        {
            string str_Path = OMInterface.Text(xn_File, "PATH");
            return File.Exists(str_Path) ? str_Path : Join(str_Path, OMInterface.Text(xn_File, "NAME"));
        }

        private static string Join(string str_Folder, string str_Name)
        {
            return str_Folder.EndsWith("\\") || str_Folder.EndsWith("/") ? str_Folder + str_Name : str_Folder + "\\" + str_Name;
        }

    }

    /// <summary>
    /// Stand-in for the file solution's facade: tells where a stored file is. The answer keeps the FILESYSTEM given,
    /// with each file's OBJECTID (its FILEID where none is given) and ONMEDIASERVER false.
    /// </summary>
    public class FileFacade
    {
        public FileFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
        }

        public string GetFile(ref string FileSystemXML)
        {
            try
            {
                XmlDocument xd_Files = new XmlDocument();
                xd_Files.LoadXml(FileSystemXML);
                foreach (XmlElement xe_File in xd_Files.SelectNodes("//FILESYSTEM/*"))
                {
                    if (xe_File.SelectSingleNode("OBJECTID") == null)
                    {
                        XmlNode xn_ID = xe_File.SelectSingleNode("FILEID");
                        xe_File.AppendChild(xd_Files.CreateElement("OBJECTID")).InnerText = xn_ID == null ? ((XmlElement)xe_File.ParentNode).GetAttribute("ObjectID") : xn_ID.InnerText;
                    }
                    if (xe_File.SelectSingleNode("ONMEDIASERVER") == null) xe_File.AppendChild(xd_Files.CreateElement("ONMEDIASERVER")).InnerText = "false";
                    if (!File.Exists(FileTransfer.Source(xe_File)))
                    {
                        return ALEngineError.PrepareErrorXML("The file " + xe_File.SelectSingleNode("NAME").InnerText + " is not stored.");
                    }
                }
                FileSystemXML = xd_Files.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }
    }
}
