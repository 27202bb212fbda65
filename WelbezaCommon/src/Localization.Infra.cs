using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

namespace Welbeza
{
    /// <summary>
    /// Resource strings of a tenant, read from &lt;install&gt;&lt;tenant&gt;\Configuration\XML\Resources\&lt;resource&gt;.xml
    /// (&lt;RESOURCES&gt;&lt;STRING Key&gt;text&lt;/STRING&gt;...), with {PLACEHOLDER} substitution, and the culture of a language.
    /// </summary>
    public partial class Localization
    {
        /// <summary>The text of a resource key; the key itself where the resource or the key is absent.</summary>
        public static string GetStringByPath(string ResourceName, string TenantName, string Language, string ResourceKey)
        {
            string str_Path = ALCommon.GetTenantConfigurationPath(TenantName) + "\\Resources\\" + ResourceName + ".xml";
            if (!File.Exists(str_Path)) return ResourceKey;
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.Load(str_Path);
            XmlNode xn_String = obj_Doc.SelectSingleNode("RESOURCES/STRING[@Key='" + ResourceKey + "']");
            return xn_String == null ? ResourceKey : xn_String.InnerText;
        }

        /// <summary>The text of a resource key with each {NAME} replaced by its value.</summary>
        public static string GetStringByPath(string ResourceName, string TenantName, string Language, string ResourceKey, StringDictionary PlaceHolders)
        {
            string str_Text = GetStringByPath(ResourceName, TenantName, Language, ResourceKey);
            if (PlaceHolders != null)
            {
                foreach (string str_Key in PlaceHolders.Keys) str_Text = str_Text.Replace("{" + str_Key.ToUpper() + "}", PlaceHolders[str_Key]);
            }
            return str_Text;
        }

        /// <summary>Sets the current thread's culture for a language name (English, French, ... or a culture name); unknown names keep the culture.</summary>
        public static void SetCultureForPage(string Language, string TenantName)
        {
            if (string.IsNullOrEmpty(Language)) return;
            foreach (CultureInfo obj_Culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures))
            {
                if (string.Equals(obj_Culture.EnglishName, Language, System.StringComparison.OrdinalIgnoreCase)
                    || string.Equals(obj_Culture.Name, Language, System.StringComparison.OrdinalIgnoreCase))
                {
                    Thread.CurrentThread.CurrentUICulture = obj_Culture;
                    return;
                }
            }
        }
    }
}
