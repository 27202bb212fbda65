using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Xml;

namespace Welbeza
{
    /// <summary>The string, user-name and service helpers the facades call.</summary>
    public partial class ALCommon
    {
        #region Strings
        /// <summary>Puts a text after the first occurrence of a tag and returns the new string; unchanged where the tag is absent.</summary>
        public static string InsertAfter(ref string str_Xml, string str_Tag, ref string str_Insert)
        {
            int int_Pos = str_Xml == null ? -1 : str_Xml.IndexOf(str_Tag, StringComparison.Ordinal);
            return int_Pos < 0 ? str_Xml : str_Xml.Insert(int_Pos + str_Tag.Length, str_Insert ?? string.Empty);
        }

        /// <summary>A value made fit for a file name: trimmed, with the characters NTFS refuses replaced by '_'.</summary>
        public static string TrimAndReplaceSpecialCharactersForNTFSFileName(string str_Value)
        {
            if (str_Value == null) return null;
            StringBuilder sb_Name = new StringBuilder(str_Value.Trim());
            foreach (char chr_Bad in "\\/:*?\"<>|") sb_Name.Replace(chr_Bad, '_');
            return sb_Name.ToString();
        }
        #endregion

        #region User names
        /// <summary>
        /// A user's name in a format of tokens {FN} {MN} {LN} {LGN} {EMAILID}, filled from the user's XML
        /// (FIRSTNAME, MIDDLEINITIAL, LASTNAME, LOGINNAME, EMAILID); runs of blanks left by empty parts are closed.
        /// </summary>
        public static string FormatUserName(string str_UserXml, string str_TenantName, string str_Language, string str_Format)
        {
            if (string.IsNullOrEmpty(str_Format)) return FormatUserName(str_UserXml, str_TenantName, str_Language);
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.LoadXml(str_UserXml);
            string str_Name = str_Format.Replace("{FN}", UserField(obj_Doc, "FIRSTNAME")).Replace("{MN}", UserField(obj_Doc, "MIDDLEINITIAL"))
                .Replace("{LN}", UserField(obj_Doc, "LASTNAME")).Replace("{LGN}", UserField(obj_Doc, "LOGINNAME")).Replace("{EMAILID}", UserField(obj_Doc, "EMAILID"));
            while (str_Name.Contains("  ")) str_Name = str_Name.Replace("  ", " ");
            return str_Name.Trim();
        }

        /// <summary>A user's name and e-mail address in a format such as "{FN} {MN} {LN} &lt;{EMAILID}&gt;".</summary>
        public static string FormatUserNameForEmail(string str_UserXml, string str_TenantName, string str_Language, string str_Format)
        {
            return FormatUserName(str_UserXml, str_TenantName, str_Language, str_Format);
        }

        private static string UserField(XmlDocument obj_Doc, string str_Field)
        {
            XmlNode xn_Field = obj_Doc.SelectSingleNode("descendant-or-self::*[" + str_Field + "][1]/" + str_Field);
            return xn_Field == null ? string.Empty : xn_Field.InnerText.Trim();
        }
        #endregion

        #region Services
        /// <summary>
        /// Whether a service of this machine runs: asked of the service control manager on Windows; elsewhere a
        /// running process whose program (or, under mono, whose assembly) is the service's: Name or Name.exe.
        /// </summary>
        public static bool IsServiceRunning(string str_ServiceName)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                try
                {
                    using (ServiceController obj_Service = new ServiceController(str_ServiceName))
                    {
                        return obj_Service.Status == ServiceControllerStatus.Running;
                    }
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
            if (!Directory.Exists("/proc")) return false;
            foreach (string str_Process in Directory.GetDirectories("/proc"))
            {
                try
                {
                    string[] arr_Args = File.ReadAllText(str_Process + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    string str_Program = arr_Args.Length == 0 ? string.Empty : arr_Args[0];
                    // Under a mono launcher (mono, mono-service) the program is its first argument that is no option.
                    bool bln_Mono = Path.GetFileName(str_Program).StartsWith("mono", StringComparison.OrdinalIgnoreCase);
                    for (int i = 1; bln_Mono && i < arr_Args.Length; i++)
                    {
                        if (!arr_Args[i].StartsWith("-")) { str_Program = arr_Args[i]; break; }
                    }
                    if (string.Compare(Path.GetFileNameWithoutExtension(str_Program), str_ServiceName, true) == 0
                        && str_Process != "/proc/self" && Path.GetFileName(str_Process) != Process.GetCurrentProcess().Id.ToString())
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        #endregion
    }
}
