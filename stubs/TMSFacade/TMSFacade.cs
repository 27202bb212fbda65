// Stand-in for the TMS solution's facades (Welbeza.Solutions.Facade.TMSFacade, assembly TMSFacade): hand each call to
// the platform's type manager (TMEngine) and named-hierarchy store (NHEngine) in this process.
using System.Text;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Services.Engines.TMSEngine;

namespace Welbeza.Solutions.Facade.TMSFacade
{
    /// <summary>Named hierarchies for the forms; each method returns null or error XML.</summary>
    public class NHFacade
    {
        private ulong ulng_UserID;
        private string str_TenantName;
        private string str_Language;

        public NHFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            ulong.TryParse(UserID, out ulng_UserID);
            str_TenantName = TenantName;
            str_Language = CurrentLanguage;
        }

        /// <summary>
        /// The values of a named hierarchy as ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE{NAME, DISPLAYTEXTID,
        /// NAMEDHIERARCHYID, PARENTID}; a value without a parent gets PARENTID 0. Obsolete values are left out unless asked for.
        /// </summary>
        public string GetChildvalues(string NamedHierarchyID, bool GetObsoleteValues, ref string OutputXml)
        {
            string str_Values = null;
            string str_Error = new NHEngine(ulng_UserID, str_Language, str_TenantName).GetNamedHierarchyValues(NamedHierarchyID, false, true, ref str_Values);
            if (!string.IsNullOrEmpty(str_Error)) return str_Error;
            XmlDocument xd_Values = new XmlDocument();
            xd_Values.LoadXml(str_Values);
            StringBuilder sb_Out = new StringBuilder("<ROOT><NAMEDHIERARCHYVALUECOLLECTION>");
            foreach (XmlElement xe_Value in xd_Values.SelectNodes("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE"))
            {
                if (!GetObsoleteValues && OMInterface.Text(xe_Value, "ISOBSOLETE") == "1") continue;
                string str_Parent = OMInterface.Text(xe_Value, "PARENTID");
                sb_Out.AppendFormat("<NAMEDHIERARCHYVALUE><NAMEDHIERARCHYID>{0}</NAMEDHIERARCHYID><NAME>{1}</NAME><DISPLAYTEXTID>{2}</DISPLAYTEXTID><PARENTID>{3}</PARENTID></NAMEDHIERARCHYVALUE>",
                    OMInterface.Text(xe_Value, "NAMEDHIERARCHYVALUEID"), ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(OMInterface.Text(xe_Value, "NAME")),
                    ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(OMInterface.Text(xe_Value, "DISPLAYTEXTID")), str_Parent.Length == 0 ? "0" : str_Parent);
            }
            OutputXml = sb_Out.Append("</NAMEDHIERARCHYVALUECOLLECTION></ROOT>").ToString();
            return null;
        }

    }

    /// <summary>Type schemas for the facades; each method returns null or error XML.</summary>
    public class TMFacade
    {
        private ulong ulng_UserID;
        private string str_TenantName;
        private string str_Language;

        public TMFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            ulong.TryParse(UserID, out ulng_UserID);
            str_TenantName = TenantName;
            str_Language = CurrentLanguage;
        }

        /// <summary>The schemas of the types related to a type: TYPEINFOCOLLECTION/TYPE[@RelationshipName]{TYPENAME, PRIMARYKEY, ...}.</summary>
        public string GetAssociatedSchemaByName(string ObjectType, string TypeName, string Kind, string Direction, ref string OutputXml)
        {
            return new TMEngine(ulng_UserID, str_Language, str_TenantName).GetAssociatedSchemaByName(ObjectType, TypeName, Kind, Direction, ref OutputXml);
        }
    }
}
