using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welbeza.Solutions.Pages;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A file field of a list cell. It shows the file named in InputXML (FILESYSTEM/FILE/NAME) and,
    /// in EDIT mode, a file input. A file posted with it is saved in the session's temp folder and
    /// the new FILESYSTEM XML is written to SourceXMLPath.
    /// </summary>
    public class FileUploadComponent : WebControl
    {
        #region Properties
        /// <summary>The FILESYSTEM XML of the current file.</summary>
        public string InputXML
        {
            get { return (string)ViewState["InputXML"] ?? string.Empty; }
            set { ViewState["InputXML"] = value; }
        }
        /// <summary>The page's Ajax data, passed on unchanged.</summary>
        public AjaxData AjaxRef { get; set; }
        public string TenantName { get; set; }
        public string UserID { get; set; }
        public string SessionID { get; set; }
        public string Language { get; set; }
        /// <summary>The name of the column the file belongs to.</summary>
        public string FieldName { get; set; }
        /// <summary>The caption of the upload field.</summary>
        public string Text { get; set; }
        public string ThemeName { get; set; }
        /// <summary>"Create" when no file is set yet, "Update" otherwise.</summary>
        public string Mode { get; set; }
        /// <summary>"EDIT", "DISABLED" or "READONLY".</summary>
        public string DisplayType { get; set; }
        public string FileTypeDescription { get; set; }
        /// <summary>The accepted file patterns, e.g. "*.*".</summary>
        public string FileTypes { get; set; }
        /// <summary>The URL the file name links to.</summary>
        public string FileDownLoadURL { get; set; }
        /// <summary>The target window of the download link.</summary>
        public string DownLoadURL_Target { get; set; }
        /// <summary>When true a file posted earlier is forgotten.</summary>
        public bool Reset { get; set; }

        /// <summary>The XML file written for a newly posted file; empty when none was posted.</summary>
        public string SourceXMLPath
        {
            get
            {
                if (Reset) return string.Empty;
                EnsureUpload();
                return (string)ViewState["SourceXMLPath"] ?? string.Empty;
            }
        }
        #endregion

        #region Upload
        private void EnsureUpload()
        {
            HttpContext obj_Context = HttpContext.Current;
            if (obj_Context == null || obj_Context.Request.Files.Count == 0) return;
            HttpPostedFile obj_File = obj_Context.Request.Files[UniqueID];
            if (obj_File == null || obj_File.ContentLength == 0 || ViewState["SavedFor"] as string == UniqueID + obj_File.FileName) return;
            string str_Dir = Path.Combine(Path.GetTempPath(), "WelbezaUploads", string.IsNullOrEmpty(SessionID) ? "NoSession" : SessionID);
            Directory.CreateDirectory(str_Dir);
            string str_Name = Path.GetFileName(obj_File.FileName);
            string str_Path = Path.Combine(str_Dir, Guid.NewGuid().ToString("N") + "_" + str_Name);
            obj_File.SaveAs(str_Path);
            StringBuilder obj_Xml = new StringBuilder();
            obj_Xml.Append("<FILESYSTEM><FILE><NAME>").Append(ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Name)).Append("</NAME>");
            obj_Xml.Append("<PATH>").Append(ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Path)).Append("</PATH></FILE></FILESYSTEM>");
            string str_XmlPath = str_Path + ".xml";
            File.WriteAllText(str_XmlPath, obj_Xml.ToString());
            ViewState["SourceXMLPath"] = str_XmlPath;
            ViewState["SavedFor"] = UniqueID + obj_File.FileName;
        }
        #endregion

        #region Rendering
        /// <summary>Writes the file name and, in EDIT mode, the file input.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            string str_Name = string.Empty;
            try
            {
                System.Xml.XmlDocument obj_Doc = new System.Xml.XmlDocument();
                obj_Doc.LoadXml("<R>" + InputXML + "</R>");
                System.Xml.XmlNode xn_Name = obj_Doc.SelectSingleNode("R/FILESYSTEM/FILE/NAME");
                if (xn_Name != null) str_Name = xn_Name.InnerText;
            }
            catch (System.Xml.XmlException) { }
            writer.Write("<span id=\"" + ClientID + "\">");
            if (str_Name.Length > 0)
            {
                if (!string.IsNullOrEmpty(FileDownLoadURL))
                    writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(FileDownLoadURL) + "\" target=\"" + HttpUtility.HtmlAttributeEncode(DownLoadURL_Target ?? "_blank") + "\">" + HttpUtility.HtmlEncode(str_Name) + "</a> ");
                else
                    writer.Write(HttpUtility.HtmlEncode(str_Name) + " ");
            }
            if (string.Compare(DisplayType, "READONLY", true) != 0)
            {
                writer.Write("<input type=\"file\" name=\"" + UniqueID + "\" title=\"" + HttpUtility.HtmlAttributeEncode(Text ?? "") + "\"" +
                    (string.Compare(DisplayType, "DISABLED", true) == 0 ? " disabled=\"disabled\"" : "") + " />");
            }
            writer.Write("</span>");
        }
        #endregion
    }
}
