// Stand-in for the platform's type manager: answers from the relationship list (Relationships).
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.TMSEngine
{
    /// <summary>The type manager; each method returns null or error XML.</summary>
    public partial class TMEngine
    {
        public TMEngine(ulong UserID, string Language, string TenantName)
        {
        }

        /// <summary>The types a type relates to: RELATIONSHIPTYPECOLLECTION/ENTITYCOLLECTION|FACETCOLLECTION/RELATIONSHIPTYPE{RELATIONSHIPNAME, CONTAINSTYPENAME}.</summary>
        public string GetAssociatedObjectTypes(string ObjectType, string ObjectTypeName, ref string OutputXml)
        {
            StringBuilder sb_Entities = new StringBuilder();
            StringBuilder sb_Facets = new StringBuilder();
            foreach (RelationshipType obj_Rel in Relationships.Of(ObjectTypeName.ToUpper()))
            {
                (obj_Rel.IsFacet ? sb_Facets : sb_Entities).AppendFormat(
                    "<RELATIONSHIPTYPE><RELATIONSHIPNAME>{0}</RELATIONSHIPNAME><CONTAINERTYPENAME>{1}</CONTAINERTYPENAME><CONTAINSTYPENAME>{2}</CONTAINSTYPENAME></RELATIONSHIPTYPE>",
                    obj_Rel.Name, obj_Rel.Container, obj_Rel.Contains);
            }
            OutputXml = "<RELATIONSHIPTYPECOLLECTION><ENTITYCOLLECTION>" + sb_Entities + "</ENTITYCOLLECTION><FACETCOLLECTION>" + sb_Facets
                + "</FACETCOLLECTION></RELATIONSHIPTYPECOLLECTION>";
            return null;
        }

        /// <summary>A type's schema from the relationship list: TYPE{TYPENAME, OBJECTTYPE, PRIMARYKEY, FIELDCOLLECTION/FIELD{FIELDNAME, DATATYPE, [NAMEDHIERARCHYID]}}.</summary>
        public string GetTypeInfobyName(string ObjectType, string TypeName, ref string OutputXml)
        {
            OutputXml = TypeInfo(TypeName.ToUpper(), "");
            return null;
        }

        /// <summary>The schemas of the types related to a type: TYPEINFOCOLLECTION/TYPE[@RelationshipName]{...}.</summary>
        public string GetAssociatedSchemaByName(string ObjectType, string TypeName, string Kind, string Direction, ref string OutputXml)
        {
            StringBuilder sb_Out = new StringBuilder("<TYPEINFOCOLLECTION>");
            foreach (RelationshipType obj_Rel in Relationships.Of(TypeName.ToUpper()))
            {
                sb_Out.Append(TypeInfo(obj_Rel.Contains, " RelationshipName=\"" + obj_Rel.Name + "\""));
            }
            OutputXml = sb_Out.Append("</TYPEINFOCOLLECTION>").ToString();
            return null;
        }

        private static string TypeInfo(string str_Type, string str_Attributes)
        {
            StringBuilder sb_Out = new StringBuilder();
            sb_Out.AppendFormat("<TYPE{0}><TYPENAME>{1}</TYPENAME><OBJECTTYPE>{2}</OBJECTTYPE><PRIMARYKEY>{3}</PRIMARYKEY><FIELDCOLLECTION>",
                str_Attributes, str_Type, Relationships.IsFacetType(str_Type) ? "FACET" : "ENTITY", Relationships.PrimaryKey(str_Type));
            foreach (XmlElement xe_Field in Relationships.Fields(str_Type))
            {
                sb_Out.AppendFormat("<FIELD><FIELDNAME>{0}</FIELDNAME><DATATYPE>{1}</DATATYPE>{2}</FIELD>", xe_Field.GetAttribute("Name"), xe_Field.GetAttribute("DataType"),
                    xe_Field.HasAttribute("NamedHierarchyID") ? "<NAMEDHIERARCHYID>" + xe_Field.GetAttribute("NamedHierarchyID") + "</NAMEDHIERARCHYID>" : "");
            }
            return sb_Out.Append("</FIELDCOLLECTION></TYPE>").ToString();
        }
    }
}
