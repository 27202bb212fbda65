using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace Welbeza.Solutions
{
    /// <summary>Session, URL and path helpers of the solution pages.</summary>
    public partial class ALSolutionCommon
    {
        /// <summary>The request whose session InitALParam reads.</summary>
        public HttpContext httpContext;

        #region Session
        /// <summary>
        /// Fills the session values from the session of httpContext: the items SessionID, UserID,
        /// TenantName and Language (SessionID falls back to the session's own ID).
        /// </summary>
        public void InitALParam(ref ALParam obj_ALParam)
        {
            if (obj_ALParam == null) obj_ALParam = new ALParam();
            if (httpContext == null || httpContext.Session == null) return;
            obj_ALParam.SessionID = httpContext.Session["SessionID"] as string ?? httpContext.Session.SessionID;
            obj_ALParam.UserID = httpContext.Session["UserID"] as string;
            obj_ALParam.TenantName = httpContext.Session["TenantName"] as string;
            obj_ALParam.Language = httpContext.Session["Language"] as string;
        }
        #endregion

        #region URLs
        /// <summary>A URL with the values of its query string URL-encoded.</summary>
        public string EncodeURLForResponseRedirects(string str_Url)
        {
            if (string.IsNullOrEmpty(str_Url)) return str_Url;
            int int_Query = str_Url.IndexOf('?');
            if (int_Query < 0) return str_Url;
            StringBuilder obj_Url = new StringBuilder(str_Url.Substring(0, int_Query + 1));
            string[] arr_Pairs = str_Url.Substring(int_Query + 1).Split('&');
            for (int int_Index = 0; int_Index < arr_Pairs.Length; int_Index++)
            {
                if (int_Index > 0) obj_Url.Append('&');
                int int_Equals = arr_Pairs[int_Index].IndexOf('=');
                if (int_Equals < 0) { obj_Url.Append(arr_Pairs[int_Index]); continue; }
                obj_Url.Append(arr_Pairs[int_Index].Substring(0, int_Equals + 1));
                obj_Url.Append(HttpUtility.UrlEncode(HttpUtility.UrlDecode(arr_Pairs[int_Index].Substring(int_Equals + 1))));
            }
            return obj_Url.ToString();
        }

        /// <summary>A site URL with ?LastModifiedOn=&lt;ticks&gt; of its file, so browsers reload a changed file; unchanged when the file is not found.</summary>
        public static string AppendLastModifiedOn(string str_Url)
        {
            HttpContext obj_Context = HttpContext.Current;
            if (obj_Context == null || string.IsNullOrEmpty(str_Url)) return str_Url;
            string str_File;
            try
            {
                str_File = obj_Context.Server.MapPath(str_Url);
            }
            catch (HttpException)
            {
                return str_Url;
            }
            if (!File.Exists(str_File)) return str_Url;
            return str_Url + (str_Url.Contains("?") ? "&" : "?") + "LastModifiedOn=" + File.GetLastWriteTimeUtc(str_File).Ticks;
        }
        #endregion

        #region Paths
        /// <summary>The temp folder of a session, &lt;install&gt;Temp\&lt;session&gt;\, created if absent.</summary>
        public static string GetTempPath(string str_SessionID)
        {
            string str_Path = ALCommon.GetTempPath() + str_SessionID + "\\";
            Directory.CreateDirectory(str_Path);
            return str_Path;
        }

        /// <summary>
        /// A configuration XML of a tenant: &lt;install&gt;&lt;tenant&gt;\Configuration\XML\&lt;kind&gt;.xml,
        /// or in the subfolders str_Folder and str_SubFolder of it where they are given.
        /// </summary>
        public static string GetConfigurationXMLPath(string str_TenantName, string str_Folder, string str_SubFolder, string str_Kind)
        {
            string str_Path = ALCommon.GetTenantConfigurationPath(str_TenantName) + "\\";
            if (!string.IsNullOrEmpty(str_Folder)) str_Path += str_Folder + "\\";
            if (!string.IsNullOrEmpty(str_SubFolder)) str_Path += str_SubFolder + "\\";
            return str_Path + str_Kind + ".xml";
        }
        #endregion

        #region Strings
        /// <summary>Trims a value and XML-escapes it.</summary>
        public static string TrimAndReplaceSpecialChars(string str_Value)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_Value);
        }
        #endregion

        #region Named hierarchies
        /// <summary>
        /// Adds the localized values of a named hierarchy's keys to the map. The hierarchies are
        /// held by the platform's back end, which is not part of this repository; without it no
        /// values are added and paths are shown as stored.
        /// </summary>
        public static void GetNameHierarchyStatusKey(string str_NamedHierarchyID, ref Dictionary<string, string> dic_KeyValue, string str_SessionID, string str_UserID, string str_TenantName, string str_Language)
        {
            if (dic_KeyValue == null) dic_KeyValue = new Dictionary<string, string>();
        }
        #endregion
    }
}
