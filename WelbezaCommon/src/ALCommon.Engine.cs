using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza
{
    /// <summary>
    /// Tenant settings, machine settings, dates and the engine log, as the engines call them.
    /// </summary>
    public partial class ALCommon
    {
        #region Constructors
        public ALCommon()
        {
        }

        /// <summary>A helper for a caller's tenant, user, session and language; the members called take the values they need as arguments.</summary>
        public ALCommon(string TenantName, string UserID, string SessionID, string Language)
        {
        }
        #endregion

        #region Tenant settings
        /// <summary>
        /// Reads a setting from the tenant configuration XML. The key is a bare element name (LOGINFAILURECOUNT)
        /// or a path (CONFIGURATION/FILESYSTEM/MOUNTPOINT, */CATALOGER/MOUNTPOINT), found at any depth.
        /// Returns null and the setting's text, or error XML and null where the file or the setting is absent.
        /// </summary>
        public string GetTenantSetting(string TenantName, string SettingKey, out string SettingValue)
        {
            SettingValue = null;
            try
            {
                XmlDocument obj_Doc = new XmlDocument();
                obj_Doc.Load(GetTenantXMLPath(TenantName));
                XmlNode xn_Setting = obj_Doc.SelectSingleNode("//" + SettingKey.Trim('/'));
                if (xn_Setting == null)
                {
                    return ALEngineError.PrepareErrorXML("The tenant setting " + SettingKey + " is not set for tenant " + TenantName + ".");
                }
                SettingValue = xn_Setting.InnerText;
                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }
        #endregion

        #region Machine settings and paths
        /// <summary>The temporary folder, &lt;install&gt;Temp\, ending with a separator.</summary>
        public static string GetTempPath()
        {
            return GetInstallationDir() + "Temp\\";
        }

        /// <summary>The protocol of the product's own links, registry value "Communication Protocol" (default http://).</summary>
        public static string GetCommunicationProtocol()
        {
            string str_Value = ReadRegistryValue(REGISTRY_KEY, "Communication Protocol");
            return string.IsNullOrEmpty(str_Value) ? "http://" : str_Value;
        }

        /// <summary>The host (and port) of the product's own links, registry value "Server Address" (default 127.0.0.1).</summary>
        public static string GetInternetAddress()
        {
            string str_Value = ReadRegistryValue(REGISTRY_KEY, "Server Address");
            return string.IsNullOrEmpty(str_Value) ? "127.0.0.1" : str_Value;
        }

        /// <summary>The address of one of the product's web services: &lt;protocol&gt;&lt;address&gt;/ALServices/&lt;name&gt;.asmx.</summary>
        public static string GetWebServiceURL(string WebServiceName)
        {
            return GetCommunicationProtocol() + GetInternetAddress() + "/ALServices/" + WebServiceName + ".asmx";
        }
        #endregion

        #region Strings, dates and names
        /// <summary>Puts a text before the first occurrence of a tag and returns the new string; unchanged where the tag is absent.</summary>
        public static string InsertBefore(ref string str_Xml, string str_Tag, ref string str_Insert)
        {
            int int_Pos = str_Xml == null ? -1 : str_Xml.IndexOf(str_Tag, StringComparison.Ordinal);
            return int_Pos < 0 ? str_Xml : str_Xml.Insert(int_Pos, str_Insert ?? string.Empty);
        }

        /// <summary>A date as the DAY..SECOND fragment the object manager takes for a date field.</summary>
        public static string DateTimeToXml(DateTime dt_Value)
        {
            return "<DAY>" + dt_Value.Day + "</DAY><MONTH>" + dt_Value.Month + "</MONTH><YEAR>" + dt_Value.Year + "</YEAR><HOUR>"
                + dt_Value.Hour + "</HOUR><MINUTE>" + dt_Value.Minute + "</MINUTE><SECOND>" + dt_Value.Second + "</SECOND>";
        }

        /// <summary>A user's display name from the user's XML: first, middle and last name, or the login name where those are empty.</summary>
        public static string FormatUserName(string str_UserXml, string str_TenantName, string str_Language)
        {
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.LoadXml(str_UserXml);
            StringBuilder sb_Name = new StringBuilder();
            foreach (string str_Field in new string[] { "FIRSTNAME", "MIDDLEINITIAL", "LASTNAME" })
            {
                XmlNode xn_Field = obj_Doc.SelectSingleNode("descendant-or-self::USER/" + str_Field);
                if (xn_Field != null && xn_Field.InnerText.Trim().Length > 0) sb_Name.Append(xn_Field.InnerText.Trim()).Append(' ');
            }
            if (sb_Name.Length > 0) return sb_Name.ToString().TrimEnd();
            XmlNode xn_Login = obj_Doc.SelectSingleNode("descendant-or-self::USER/LOGINNAME");
            return xn_Login == null ? string.Empty : xn_Login.InnerText;
        }
        #endregion

        #region Log
        /// <summary>
        /// Appends a line to &lt;install&gt;&lt;tenant&gt;\Logs\&lt;solution&gt;_&lt;module&gt;.log when registry value EnableLog is 1. Never throws.
        /// </summary>
        public static void WriteLog(string TenantName, string SolutionName, string ModuleName, string SessionID, string Message)
        {
            try
            {
                if (ReadRegistryValue(REGISTRY_KEY, "EnableLog") != "1") return;
                string str_Folder = GetInstallationDir() + TenantName + "\\Logs";
                Directory.CreateDirectory(str_Folder);
                File.AppendAllText(str_Folder + "\\" + SolutionName + "_" + ModuleName + ".log",
                    DateTime.Now.ToString("s") + " " + SessionID + " " + Message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
