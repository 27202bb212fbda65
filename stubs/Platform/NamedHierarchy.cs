// Stand-in for the platform's named-hierarchy store (NHEngine) and the TMS web-service proxy (ALTMSWS) that reads it.
// A named hierarchy is a NAMEDHIERARCHY entity of the tenant's entity store (NAMEDHIERARCHYID, NAME) with its values as
// facet rows NAMEDHIERARCHY_VALUE/NAMEDHIERARCHYVALUE{NAMEDHIERARCHYVALUEID, NAME}.
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.TMSEngine
{
    /// <summary>Reads named hierarchies; each method returns null or error XML.</summary>
    public class NHEngine
    {
        private string str_TenantName;

        public NHEngine(ulong UserID, string Language, string TenantName)
        {
            str_TenantName = TenantName;
        }

        /// <summary>The values of a named hierarchy found by name or id: ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE{NAMEDHIERARCHYVALUEID, NAME}.</summary>
        public string GetNamedHierarchyValues(string NamedHierarchy, bool Translated, bool ByName, ref string OutputXml)
        {
            return Read(str_TenantName, NamedHierarchy, ref OutputXml);
        }

        public string GetNamedHierarchyValues(string NamedHierarchy, bool Translated, ref string OutputXml)
        {
            return Read(str_TenantName, NamedHierarchy, ref OutputXml);
        }

        internal static string Read(string str_Tenant, string str_NamedHierarchy, ref string str_Output)
        {
            lock (EntityStore.obj_Lock)
            {
                foreach (XmlElement xe_Hierarchy in EntityStore.Get(str_Tenant).Instances("NAMEDHIERARCHY"))
                {
                    if (OMInterface.Text(xe_Hierarchy, "NAMEDHIERARCHYID") != str_NamedHierarchy && OMInterface.Text(xe_Hierarchy, "NAME") != str_NamedHierarchy) continue;
                    StringBuilder sb_Out = new StringBuilder("<ROOT><NAMEDHIERARCHYVALUECOLLECTION>");
                    foreach (XmlElement xe_Value in xe_Hierarchy.SelectNodes("NAMEDHIERARCHY_VALUE/NAMEDHIERARCHYVALUE")) sb_Out.Append(xe_Value.OuterXml);
                    str_Output = sb_Out.Append("</NAMEDHIERARCHYVALUECOLLECTION></ROOT>").ToString();
                    return null;
                }
            }
            return ALEngineError.PrepareErrorXML("No named hierarchy " + str_NamedHierarchy + " is stored.");
        }
    }
}

namespace Welbeza.WebServices.ALTMSWS
{
    /// <summary>The SOAP header of the TMS web service.</summary>
    public class ALServiceHeader
    {
        public ulong UserID;
        public ulong SessionID;
        public string Language;
        public string TenantName;
    }

    /// <summary>The TMS web service's proxy; it reads the named-hierarchy store of the header's tenant in process.</summary>
    public class ALTMSWS
    {
        public string Url;
        public int Timeout = 100000;
        public ALServiceHeader ALServiceHeaderValue;

        public string getNamedHierarchyValues(string NamedHierarchyID, bool Translated, ref string OutputXml)
        {
            return Welbeza.Services.Engines.TMSEngine.NHEngine.Read(ALServiceHeaderValue.TenantName, NamedHierarchyID, ref OutputXml);
        }
    }
}
