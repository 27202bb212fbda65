// Stand-in for the media server's SOAP web service ALMediaOperation (the proxy class the MOM
// diagnostic utilities 005 and 006 call). It does the file work itself on this machine's folders
// and answers in the XML its callers parse; Url and Timeout are kept but not used.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza.WebServices.ALMediaOperationWS
{
    /// <summary>Media server file operations, done on local folders.</summary>
    public class ALMediaOperation
    {
        /// <summary>The service address (no network call is made).</summary>
        public string Url { get; set; }

        /// <summary>The call timeout in milliseconds.</summary>
        public int Timeout { get; set; }

        /// <summary>Whether a folder exists.</summary>
        public bool IsFolderExists(string str_FolderPath)
        {
            return Directory.Exists(str_FolderPath);
        }

        /// <summary>
        /// Lists the files of the given folders as FILES/FILE{FILEID,PATH,FILESIZE}, FILEID being the
        /// stored file name and PATH the folder as given. Returns null on success, else the error text.
        /// </summary>
        public string RetrieveAllFilesEx(string[] arr_Paths, ref string str_ResultXml)
        {
            try
            {
                StringBuilder obj_Sb = new StringBuilder("<FILES>");
                foreach (string str_Path in arr_Paths)
                {
                    foreach (FileInfo obj_File in new DirectoryInfo(str_Path).GetFiles())
                    {
                        obj_Sb.AppendFormat("<FILE><FILEID>{0}</FILEID><PATH>{1}</PATH><FILESIZE>{2}</FILESIZE></FILE>",
                            Escape(obj_File.Name), Escape(str_Path), obj_File.Length);
                    }
                }
                obj_Sb.Append("</FILES>");
                str_ResultXml = obj_Sb.ToString();
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes each FILES/FILE (PATH + FILEID) and echoes the list with STATUS 1 for a deleted
        /// file, or STATUS 0 and ERRORTEXT. Returns null on success, else the error text.
        /// </summary>
        public string DeleteFileEx(string str_FileListXml, ref string str_ProcessedXml)
        {
            try
            {
                XmlDocument xml_Files = new XmlDocument();
                xml_Files.LoadXml(str_FileListXml);
                foreach (XmlNode xn_File in xml_Files.SelectNodes("FILES/FILE"))
                {
                    string str_File = Path.Combine(xn_File.SelectSingleNode("PATH").InnerText, xn_File.SelectSingleNode("FILEID").InnerText);
                    XmlNode xn_Status = xn_File.SelectSingleNode("STATUS");
                    try
                    {
                        if (!File.Exists(str_File))
                        {
                            throw new FileNotFoundException("File not found: " + str_File);
                        }
                        File.Delete(str_File);
                        xn_Status.InnerText = "1";
                    }
                    catch (Exception ex)
                    {
                        xn_Status.InnerText = "0";
                        xn_File.AppendChild(xml_Files.CreateElement("ERRORTEXT")).InnerText = ex.Message;
                    }
                }
                str_ProcessedXml = xml_Files.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static string Escape(string str_Value)
        {
            return System.Security.SecurityElement.Escape(str_Value);
        }
    }
}
