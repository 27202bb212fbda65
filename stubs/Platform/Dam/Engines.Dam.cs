// Stand-in members of platform engines that only the DAM engine (part 002) calls: the 12-argument change record of
// BusinessEvent, the media request router's request queue, and the type manager's GetTypeInfo and facet validation.
using System;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using Welbeza.PlatformStandIn;

namespace Welbeza
{
    public partial class BusinessEvent
    {
        /// <summary>Records a change of an entity as the 16-argument form does, with no parent change, comments or extra information.</summary>
        public static string AppendChangeByRelationship(string SessionID, string UserID, string TenantName, string Language, string SolutionName,
            string ObjectType, string ObjectTypeName, string ObjectID, string ChangedBy, DateTime ChangedOn, string ChangeXml, string ParentChangeXml)
        {
            return AppendChangeByRelationship(SessionID, UserID, TenantName, Language, SolutionName, ObjectType, ObjectTypeName, ObjectID, ChangedBy,
                ChangedOn, ChangeXml, ParentChangeXml, null, null, false, null);
        }
    }

    public partial class MediaRequestRouter
    {
        /// <summary>
        /// Queues a request for the media processors: a MEDIAREQUEST entity (SOLUTIONNAME, MODE, PRIORITY, REFERENCE,
        /// REQUESTXML, STATUS Queued, REQUESTEDON) in the tenant's store. Null when it was queued, else error XML.
        /// </summary>
        public string SendRequestToMediaProcessor(string RequestXml, string Mode, string Priority, string Reference)
        {
            StringBuilder sb_Request = new StringBuilder();
            sb_Request.Append("<MEDIAREQUEST>");
            sb_Request.AppendFormat("<SOLUTIONNAME>{0}</SOLUTIONNAME><MODE>{1}</MODE>", ALCommon.TrimAndReplaceSpecialChars(str_SolutionName), ALCommon.TrimAndReplaceSpecialChars(Mode));
            sb_Request.AppendFormat("<PRIORITY>{0}</PRIORITY><REFERENCE>{1}</REFERENCE>", ALCommon.TrimAndReplaceSpecialChars(Priority), ALCommon.TrimAndReplaceSpecialChars(Reference));
            sb_Request.AppendFormat("<REQUESTXML>{0}</REQUESTXML><STATUS>Queued</STATUS>", ALCommon.TrimAndReplaceSpecialChars(RequestXml));
            sb_Request.AppendFormat("<SESSIONID>{0}</SESSIONID><USERID>{1}</USERID><REQUESTEDON>{2}</REQUESTEDON>",
                ALCommon.TrimAndReplaceSpecialChars(str_SessionID), ALCommon.TrimAndReplaceSpecialChars(str_UserID), ALBaseEngine.GetCurrentDate());
            sb_Request.Append("</MEDIAREQUEST>");
            ulong ulng_UserID;
            ulong.TryParse(str_UserID, out ulng_UserID);
            string str_Stored = null;
            string str_Error = Store.Create(ulng_UserID, str_Language, str_TenantName, sb_Request.ToString(), ref str_Stored);
            if (str_Error == null && string.Compare(Mode, "COPY_MOVE", true) == 0) str_Error = HandBackCopyMoveJob(RequestXml);
            return str_Error;
        }
    }
}

namespace Welbeza.Services.Engines.TMSEngine
{
    public partial class TMEngine
    {
        /// <summary>A type's schema by its id; the stand-in's types are known by their names, so the id is the type name.</summary>
        public string GetTypeInfo(string ObjectType, string TypeID, ref string OutputXml)
        {
            OutputXml = TypeInfo(TypeID.ToUpper(), "");
            return null;
        }

        /// <summary>
        /// Checks the facet rows of an entity (&lt;TYPE&gt;&lt;FACETREL&gt;&lt;FACETTYPE&gt;&lt;FIELD/&gt;...) against the fields each facet type declares:
        /// null where all fields are declared (or the type declares none), else
        /// &lt;FACETINFOCOLLECTION&gt;&lt;FACETINFO&gt;&lt;RELATIONSHIPNAME/&gt;&lt;FIELDNAME/&gt;&lt;/FACETINFO&gt;... for the others.
        /// </summary>
        public static string ValidateFacetInformation(string EntityType, ref string EntityXml, ulong UserID, string Language, string TenantName)
        {
            XmlDocument xDoc_Entity = new XmlDocument();
            xDoc_Entity.LoadXml(EntityXml);
            StringBuilder sb_Info = new StringBuilder();
            foreach (XmlNode xn_Rel in xDoc_Entity.DocumentElement.ChildNodes)
            {
                if (xn_Rel.NodeType != XmlNodeType.Element) continue;
                RelationshipType obj_Rel = Relationships.Get(xn_Rel.Name);
                if (obj_Rel == null || !obj_Rel.IsFacet) continue;
                XmlNodeList xnl_Fields = Relationships.Fields(obj_Rel.Contains);
                if (xnl_Fields == null || xnl_Fields.Count == 0) continue;
                string str_PrimaryKey = Relationships.PrimaryKey(obj_Rel.Contains);
                foreach (XmlNode xn_Row in xn_Rel.SelectNodes(obj_Rel.Contains))
                {
                    foreach (XmlNode xn_Field in xn_Row.ChildNodes)
                    {
                        if (xn_Field.NodeType != XmlNodeType.Element || xn_Field.Name == str_PrimaryKey) continue;
                        bool bln_Declared = false;
                        foreach (XmlElement xe_Field in xnl_Fields) bln_Declared |= xe_Field.GetAttribute("Name") == xn_Field.Name;
                        if (!bln_Declared)
                        {
                            sb_Info.AppendFormat("<FACETINFO><RELATIONSHIPNAME>{0}</RELATIONSHIPNAME><FIELDNAME>{1}</FIELDNAME></FACETINFO>", obj_Rel.Name, xn_Field.Name);
                        }
                    }
                }
            }
            return sb_Info.Length == 0 ? null : "<FACETINFOCOLLECTION>" + sb_Info + "</FACETINFOCOLLECTION>";
        }
    }
}
