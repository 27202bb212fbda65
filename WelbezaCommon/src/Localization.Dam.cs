using System.Globalization;
using System.Xml;

namespace Welbeza
{
    /// <summary>The member of Localization that the DAM engine uses.</summary>
    public partial class Localization
    {
        /// <summary>
        /// The culture name of a language for a tenant: the tenant setting LANGUAGES/LANGUAGE[@Name=language]/@Culture where the tenant
        /// configuration has it, else the culture whose English name is the language ("English" gives "en"), else the invariant culture ("").
        /// </summary>
        public static string GetCultureName(string str_Language, string str_TenantName)
        {
            try
            {
                XmlDocument obj_Doc = new XmlDocument();
                obj_Doc.Load(ALCommon.GetTenantXMLPath(str_TenantName));
                XmlElement xe_Language = (XmlElement)obj_Doc.SelectSingleNode("//LANGUAGES/LANGUAGE[@Name=" + ALXmlUtil.GetXpathValueString(str_Language) + "]");
                if (xe_Language != null && xe_Language.HasAttribute("Culture")) return xe_Language.GetAttribute("Culture");
            }
            catch (System.Exception)
            {
            }
            foreach (CultureInfo obj_Culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                if (string.Compare(obj_Culture.EnglishName, str_Language, true) == 0) return obj_Culture.Name;
            }
            return CultureInfo.InvariantCulture.Name;
        }
    }
}
