// Stand-in for the object manager (Welbeza.Framework.OMInterface): a relation written on the contained entity
// (a relationship whose container is another type, or
// <REL TYPE="RELATION" PARENTID="TRUE">containerID</REL> on a type related to itself) is stored
// as the container's link to the entity.
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        /// <summary>
        /// Whether the relation element names the entity's container rather than an entity it contains: the entity is the
        /// relationship's contained type, or (a type related to itself) PARENTID is TRUE.
        /// </summary>
        private static bool IsParentSide(RelationshipType obj_Rel, XmlElement xe_Stored, XmlElement xe_Relation)
        {
            string str_Type = xe_Stored.LocalName.ToUpper();
            if (obj_Rel.Container == str_Type && obj_Rel.Contains == str_Type) return xe_Relation.GetAttribute("PARENTID").ToUpper() == "TRUE";
            return obj_Rel.Container != str_Type && obj_Rel.Contains == str_Type;
        }

        /// <summary>Adds (or, with DISASSOCIATE="TRUE", drops) the container's link to the entity; null or the error.</summary>
        private string LinkFromParent(EntityStore obj_Store, RelationshipType obj_Rel, XmlElement xe_Stored, XmlElement xe_Input, XmlElement xe_Relation, string str_ParentID)
        {
            string str_Pk = Relationships.PrimaryKey(xe_Stored.LocalName);
            string str_ID = Text(xe_Stored, str_Pk);
            if (str_ID.Length == 0) str_ID = Text(xe_Input, str_Pk);
            XmlElement xe_Parent = obj_Store.Find(obj_Rel.Container, str_ParentID);
            if (xe_Parent == null)
            {
                lst_PendingLinks.Add(new string[] { obj_Rel.Container, str_ParentID, obj_Rel.Name, str_ID });
                return null;
            }
            XmlNode xn_Existing = xe_Parent.SelectSingleNode(obj_Rel.Name + "[normalize-space(.)='" + str_ID + "']");
            if (xe_Relation.GetAttribute("DISASSOCIATE").ToUpper() == "TRUE")
            {
                if (xn_Existing != null) xe_Parent.RemoveChild(xn_Existing);
            }
            else if (xn_Existing == null)
            {
                XmlElement xe_Link = obj_Store.Doc.CreateElement(obj_Rel.Name);
                xe_Link.SetAttribute("TYPE", "RELATION");
                xe_Link.InnerText = str_ID;
                xe_Parent.AppendChild(xe_Link);
            }
            return null;
        }
    }
}
