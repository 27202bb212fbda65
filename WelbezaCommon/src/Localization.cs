using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.XPath;

namespace Welbeza
{
    /// <summary>
    /// Localized texts of a tenant. A resource set (ALResource, ALErrorResource, ...) is a .resx
    /// file in &lt;install&gt;&lt;tenant&gt;\Resources\: &lt;set&gt;.&lt;culture&gt;.resx is tried first, then
    /// &lt;set&gt;.resx. Placeholders in a text are written $NAME$ and filled from a StringDictionary.
    /// </summary>
    public partial class Localization
    {
        private static readonly Dictionary<string, KeyValuePair<DateTime, Dictionary<string, string>>> dic_Cache =
            new Dictionary<string, KeyValuePair<DateTime, Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);

        #region GetString
        /// <summary>The text of a resource key; the key itself when the key is absent.</summary>
        public static string GetString(string str_ResourceSet, string str_TenantName, string str_Key)
        {
            return GetString(str_ResourceSet, str_TenantName, str_Key, (string)null);
        }

        /// <summary>The text of a resource key; str_Default (or the key, when that is null) when the key is absent.</summary>
        public static string GetString(string str_ResourceSet, string str_TenantName, string str_Key, string str_Default)
        {
            string str_Value = Lookup(str_ResourceSet, str_TenantName, str_Key);
            return str_Value ?? str_Default ?? str_Key;
        }

        /// <summary>The text of a resource key with its $NAME$ placeholders filled.</summary>
        public static string GetString(string str_ResourceSet, string str_TenantName, string str_Key, StringDictionary obj_PlaceHolders)
        {
            return ReplacePlaceHolders(GetString(str_ResourceSet, str_TenantName, str_Key, (string)null), obj_PlaceHolders);
        }

        /// <summary>
        /// The text named by an element: the resource whose key is in its str_IdAttribute; where that is
        /// absent, the text of its str_TextAttribute; where that is absent too, str_Default.
        /// </summary>
        public static string GetString(string str_ResourceSet, string str_TenantName, string str_IdAttribute, string str_TextAttribute, string str_Default, XPathNavigator obj_Node)
        {
            if (obj_Node == null) return str_Default;
            string str_Text = obj_Node.GetAttribute(str_TextAttribute, string.Empty);
            string str_Id = obj_Node.GetAttribute(str_IdAttribute, string.Empty);
            if (!string.IsNullOrEmpty(str_Id))
            {
                string str_Value = Lookup(str_ResourceSet, str_TenantName, str_Id);
                if (str_Value != null) return str_Value;
            }
            return string.IsNullOrEmpty(str_Text) ? str_Default : str_Text;
        }

        /// <summary>GetString of an element, with the $NAME$ placeholders filled.</summary>
        public static string GetStringEx(string str_ResourceSet, string str_TenantName, string str_IdAttribute, string str_TextAttribute, string str_Default, XPathNavigator obj_Node, StringDictionary obj_PlaceHolders)
        {
            return ReplacePlaceHolders(GetString(str_ResourceSet, str_TenantName, str_IdAttribute, str_TextAttribute, str_Default, obj_Node), obj_PlaceHolders);
        }
        #endregion

        #region Helpers
        private static string ReplacePlaceHolders(string str_Text, StringDictionary obj_PlaceHolders)
        {
            if (string.IsNullOrEmpty(str_Text) || obj_PlaceHolders == null) return str_Text;
            foreach (string str_Name in obj_PlaceHolders.Keys)
            {
                str_Text = str_Text.Replace("$" + str_Name.ToUpper() + "$", obj_PlaceHolders[str_Name]);
            }
            return str_Text;
        }

        private static string Lookup(string str_ResourceSet, string str_TenantName, string str_Key)
        {
            if (string.IsNullOrEmpty(str_Key)) return null;
            string str_Folder;
            try
            {
                str_Folder = ALCommon.GetInstallationDir() + str_TenantName + "\\Resources\\";
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            string str_Culture = Thread.CurrentThread.CurrentUICulture.Name;
            foreach (string str_File in new string[] { str_ResourceSet + "." + str_Culture + ".resx", str_ResourceSet + ".resx" })
            {
                if (str_Culture.Length == 0 && str_File.StartsWith(str_ResourceSet + "..")) continue;
                Dictionary<string, string> dic_Texts = Load(str_Folder + str_File);
                string str_Value;
                if (dic_Texts != null && dic_Texts.TryGetValue(str_Key, out str_Value)) return str_Value;
            }
            return null;
        }

        private static Dictionary<string, string> Load(string str_Path)
        {
            if (!File.Exists(str_Path)) return null;
            DateTime dt_Written = File.GetLastWriteTimeUtc(str_Path);
            lock (dic_Cache)
            {
                KeyValuePair<DateTime, Dictionary<string, string>> obj_Entry;
                if (dic_Cache.TryGetValue(str_Path, out obj_Entry) && obj_Entry.Key == dt_Written) return obj_Entry.Value;
                Dictionary<string, string> dic_Texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                XmlDocument obj_Doc = new XmlDocument();
                obj_Doc.Load(str_Path);
                foreach (XmlElement xe_Data in obj_Doc.SelectNodes("root/data[@name]"))
                {
                    XmlNode xn_Value = xe_Data.SelectSingleNode("value");
                    dic_Texts[xe_Data.GetAttribute("name")] = xn_Value == null ? string.Empty : xn_Value.InnerText;
                }
                dic_Cache[str_Path] = new KeyValuePair<DateTime, Dictionary<string, string>>(dt_Written, dic_Texts);
                return dic_Texts;
            }
        }
        #endregion
    }
}
