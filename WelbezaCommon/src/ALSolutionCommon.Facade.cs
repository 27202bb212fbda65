using System;
using System.IO;

namespace Welbeza.Solutions
{
    /// <summary>The path, escaping and error helpers the solution facades call.</summary>
    public partial class ALSolutionCommon
    {
        #region Paths
        /// <summary>The installation root, ending with a separator.</summary>
        public static string GetInstallationDir()
        {
            return ALCommon.GetInstallationDir();
        }

        /// <summary>The download folder of a tenant, &lt;install&gt;&lt;tenant&gt;\Download\, ending with a separator; created if absent.</summary>
        public static string GetDownloadFilePath(string str_TenantName)
        {
            string str_Path = ALCommon.GetTenantPath(str_TenantName) + "\\Download\\";
            Directory.CreateDirectory(str_Path);
            return str_Path;
        }

        /// <summary>The download folder of a session, &lt;install&gt;&lt;tenant&gt;\Download\&lt;session&gt;\, ending with a separator; created if absent.</summary>
        public static string GetDownloadFilePath(string str_TenantName, string str_SessionID)
        {
            string str_Path = GetDownloadFilePath(str_TenantName) + str_SessionID + "\\";
            Directory.CreateDirectory(str_Path);
            return str_Path;
        }

        /// <summary>
        /// The configuration file of a form: &lt;tenant configuration&gt;\FormConfiguration\&lt;name&gt;.xml, in the
        /// subfolders of the solution and the widget where they are given.
        /// </summary>
        public static string GetFormConfigurationXMLPath(string str_TenantName, string str_SolutionName, string str_WidgetName, string str_Name)
        {
            string str_Path = ALCommon.GetTenantConfigurationPath(str_TenantName) + "\\FormConfiguration\\";
            if (!string.IsNullOrEmpty(str_SolutionName)) str_Path += str_SolutionName + "\\";
            if (!string.IsNullOrEmpty(str_WidgetName)) str_Path += str_WidgetName + "\\";
            return str_Path + str_Name + ".xml";
        }
        #endregion

        #region Strings
        /// <summary>XML-escapes a value in place.</summary>
        public static void EncodeSpecialCharacters(ref string str_Value)
        {
            str_Value = ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Value);
        }

        /// <summary>Turns the XML escapes of a value back into characters, in place.</summary>
        public static void DecodeSpecialCharacters(ref string str_Value)
        {
            str_Value = ALSpecialCharHandling.DecodeSpecialCharacters(str_Value);
        }
        #endregion

        #region Errors
        /// <summary>Error-collection XML for a message (error XML passes through).</summary>
        public static string PrepareErrorXML(string str_Message)
        {
            return ALEngineError.PrepareErrorXML(str_Message);
        }

        /// <summary>Error-collection XML with an error code and a message.</summary>
        public static string PrepareErrorXML(string str_ErrorCode, string str_Message)
        {
            return "<ERRORCOLLECTION><ERROR><ERRORCODE>" + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_ErrorCode)
                + "</ERRORCODE><MESSAGE>" + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Message) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
        }
        #endregion
    }
}
