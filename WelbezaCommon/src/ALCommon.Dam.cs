using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Welbeza
{
    /// <summary>The members of ALCommon that the DAM engine uses.</summary>
    public partial class ALCommon
    {
        #region Machine
        /// <summary>The first IPv4 address of this machine; the loopback address where it has none.</summary>
        public static string GetLocalMachineIPAddress()
        {
            try
            {
                foreach (IPAddress obj_Address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (obj_Address.AddressFamily == AddressFamily.InterNetwork) return obj_Address.ToString();
                }
            }
            catch (SocketException)
            {
            }
            return IPAddress.Loopback.ToString();
        }

        /// <summary>Whether the media server is installed on this machine: registry value "MediaServer Installed" is 1, TRUE or YES.</summary>
        public static bool IsMediaServerActivated(string str_TenantName)
        {
            string str_Value = ReadRegistryValue(REGISTRY_KEY, "MediaServer Installed");
            return str_Value != null && (str_Value.Trim() == "1" || string.Compare(str_Value.Trim(), "TRUE", true) == 0 || string.Compare(str_Value.Trim(), "YES", true) == 0);
        }
        #endregion

        #region Paths and names
        /// <summary>A solution's configuration XML of a tenant: &lt;tenant configuration&gt;\&lt;solution&gt;\&lt;name&gt;.xml.</summary>
        public static string GetSolutionConfigurationXMLPath(string str_TenantName, string str_SolutionName, string str_ConfigurationName)
        {
            return GetTenantConfigurationPath(str_TenantName) + "\\" + str_SolutionName + "\\" + str_ConfigurationName + ".xml";
        }

        /// <summary>
        /// The name a downloaded rendition gets: the asset's name, numbered "_n" where n assets of that name are downloaded
        /// together (n above 1), with the extension of the rendition's file (of the asset's name where the file has none, as
        /// where a format such as JPEG is given).
        /// </summary>
        public static string GetDigitalAssetDownloadFileName(string str_AssetName, string str_FileName, int int_Count, string str_RenditionType, string str_TenantName)
        {
            string str_Base = Path.GetFileNameWithoutExtension(str_AssetName ?? string.Empty);
            if (str_Base.Length == 0) str_Base = Path.GetFileNameWithoutExtension(str_FileName ?? string.Empty);
            string str_Extension = Path.GetExtension(str_FileName ?? string.Empty);
            if (str_Extension.Length == 0) str_Extension = Path.GetExtension(str_AssetName ?? string.Empty);
            return str_Base + (int_Count > 1 ? "_" + int_Count : string.Empty) + str_Extension;
        }
        #endregion

        #region Multi-select values
        /// <summary>The tenant's separator of multi-select values (setting MULTISELECTSEPARATOR; "," where it is not set).</summary>
        public string MultiSelectSeparator(string str_TenantName)
        {
            string str_Separator;
            if (GetTenantSetting(str_TenantName, "MULTISELECTSEPARATOR", out str_Separator) != null || string.IsNullOrEmpty(str_Separator)) str_Separator = ",";
            return str_Separator;
        }

        /// <summary>
        /// Rewrites a value whose items are split by the tenant's separator as items enclosed by a delimiter
        /// ("A,B" with "$AL$" gives "$AL$A$AL$B$AL$"); null, or error XML. Empty items are dropped unless KeepEmpty.
        /// </summary>
        public string ConvertSeparatorToDelimiterSeparator(string str_Value, string str_Delimiter, out string str_Converted, out string[] arr_Items, bool bln_KeepEmpty, string str_TenantName)
        {
            str_Converted = null;
            arr_Items = null;
            try
            {
                arr_Items = (str_Value ?? string.Empty).Split(new string[] { MultiSelectSeparator(str_TenantName) },
                    bln_KeepEmpty ? StringSplitOptions.None : StringSplitOptions.RemoveEmptyEntries);
                StringBuilder sb_Converted = new StringBuilder(str_Delimiter);
                foreach (string str_Item in arr_Items) sb_Converted.Append(str_Item.Trim()).Append(str_Delimiter);
                str_Converted = sb_Converted.ToString();
                return null;
            }
            catch (Exception ex)
            {
                return "<ERRORCOLLECTION>" + ALEngineError.PrepareExceptionXML(ex) + "</ERRORCOLLECTION>";
            }
        }
        #endregion
    }
}
