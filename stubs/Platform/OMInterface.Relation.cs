// Stand-in for the object manager (Welbeza.Framework.OMInterface): RELATION operations (ASSOCIATEINSTANCE of an
// <ASSEMBLY>, REMOVEASSOCIATIONS and DISASSOCIATEINSTANCEEX by container, contained and relationship), AUTHORIZATION
// operations (CREATE and REVOKE of access-control entries, kept on the object as <ACCESSCONTROLLIST>), and the
// relationship read READRELATIONSHIPBYNAME (a type's id is its name here).
using System.Collections.Generic;
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        /// <summary>Container links whose container is written later in the same queue: container type, container id, relationship, contained id.</summary>
        private List<string[]> lst_PendingLinks = new List<string[]>();

        /// <summary>Runs a RELATION or AUTHORIZATION operation; null or the error.</summary>
        private string RunLinkOperation(EntityStore obj_Store, string str_Object, string str_Method, XmlElement xe_Operation, XmlElement xe_Input)
        {
            if (str_Object == "RELATION" && str_Method == "ASSOCIATEINSTANCE")
            {
                foreach (XmlElement xe_Assembly in xe_Input.SelectNodes("descendant-or-self::ASSEMBLY"))
                {
                    string str_Error = Link(obj_Store, Text(xe_Assembly, "RELATIONSHIPTYPEID"), Text(xe_Assembly, "CONTAINERID"), Text(xe_Assembly, "CONTAINSID"), true);
                    if (str_Error != null) return str_Error;
                }
                return null;
            }
            if (str_Object == "RELATION" && (str_Method == "REMOVEASSOCIATIONS" || str_Method == "DISASSOCIATEINSTANCEEX"))
            {
                return Link(obj_Store, Text(xe_Operation, "PARAM[@Name='RELATIONSHIPNAME']"), Text(xe_Operation, "PARAM[@Name='CONTAINERID']"),
                    Text(xe_Operation, "PARAM[@Name='CONTAINSID']"), false);
            }
            if (str_Object == "AUTHORIZATION" && str_Method == "CREATE")
            {
                foreach (XmlElement xe_Object in xe_Input.SelectNodes("AUTHORIZATION/OBJECTINSTANCE"))
                {
                    XmlElement xe_Stored = obj_Store.Find(Text(xe_Object, "OBJECTTYPENAME"), Text(xe_Object, "OBJECTID"));
                    if (xe_Stored == null) return "No " + Text(xe_Object, "OBJECTTYPENAME") + " with key '" + Text(xe_Object, "OBJECTID") + "' is stored.";
                    XmlNode xn_List = xe_Stored.SelectSingleNode("ACCESSCONTROLLIST");
                    if (xn_List == null) xn_List = xe_Stored.AppendChild(obj_Store.Doc.CreateElement("ACCESSCONTROLLIST"));
                    foreach (XmlElement xe_Entry in xe_Object.SelectNodes("ACCESSCONTROLLIST/ACCESSCONTROLENTRY"))
                    {
                        xn_List.AppendChild(obj_Store.Doc.ImportNode(xe_Entry, true));
                    }
                }
                return null;
            }
            if (str_Object == "AUTHORIZATION" && str_Method == "REVOKE")
            {
                foreach (XmlElement xe_Object in xe_Input.SelectNodes("REVOKELIST/OBJECT"))
                {
                    string str_ID = Text(xe_Object, "ID");
                    XmlNodeList xnl_Accessors = xe_Object.SelectNodes("ACCESSOR/ID");
                    foreach (XmlNode xn_List in obj_Store.Doc.DocumentElement.SelectNodes("*[ACCESSCONTROLLIST][*[1][normalize-space(.)='" + str_ID + "']]/ACCESSCONTROLLIST"))
                    {
                        foreach (XmlNode xn_Entry in xn_List.SelectNodes("ACCESSCONTROLENTRY"))
                        {
                            bool bln_Revoke = xnl_Accessors.Count == 0;
                            foreach (XmlNode xn_Accessor in xnl_Accessors) bln_Revoke |= Text(xn_Entry, "ACCESSORID") == xn_Accessor.InnerText.Trim();
                            if (bln_Revoke) xn_List.RemoveChild(xn_Entry);
                        }
                    }
                }
                return null;
            }
            return "The object manager does not run " + str_Object + " " + str_Method + ".";
        }

        /// <summary>Adds or drops a container's link to a contained entity (all its links of the relationship where no contained id is given).</summary>
        private string Link(EntityStore obj_Store, string str_Relationship, string str_ContainerID, string str_ContainsID, bool bln_Add)
        {
            RelationshipType obj_Rel = Relationships.Get(str_Relationship);
            if (obj_Rel == null) return "The relationship " + str_Relationship + " is not in the relationship list.";
            XmlElement xe_Container = obj_Store.Find(obj_Rel.Container, str_ContainerID);
            if (xe_Container == null) return "No " + obj_Rel.Container + " with key '" + str_ContainerID + "' is stored.";
            if (bln_Add && obj_Store.Find(obj_Rel.Contains, str_ContainsID) == null) return "No " + obj_Rel.Contains + " with key '" + str_ContainsID + "' is stored.";
            string str_XPath = obj_Rel.Name + (str_ContainsID.Length == 0 ? "" : "[normalize-space(.)='" + str_ContainsID + "']");
            XmlNode xn_Existing = xe_Container.SelectSingleNode(str_XPath);
            if (bln_Add && xn_Existing == null)
            {
                XmlElement xe_Link = obj_Store.Doc.CreateElement(obj_Rel.Name);
                xe_Link.SetAttribute("TYPE", "RELATION");
                xe_Link.InnerText = str_ContainsID;
                xe_Container.AppendChild(xe_Link);
            }
            if (!bln_Add)
            {
                foreach (XmlNode xn_Link in xe_Container.SelectNodes(str_XPath)) xe_Container.RemoveChild(xn_Link);
            }
            return null;
        }

        /// <summary>Stores the container links that waited for their container; null or the error.</summary>
        private string LinkPending(EntityStore obj_Store)
        {
            foreach (string[] arr_Link in lst_PendingLinks)
            {
                XmlElement xe_Parent = obj_Store.Find(arr_Link[0], arr_Link[1]);
                if (xe_Parent == null) return "No " + arr_Link[0] + " with key '" + arr_Link[1] + "' is stored.";
                if (xe_Parent.SelectSingleNode(arr_Link[2] + "[normalize-space(.)='" + arr_Link[3] + "']") != null) continue;
                XmlElement xe_Link = obj_Store.Doc.CreateElement(arr_Link[2]);
                xe_Link.SetAttribute("TYPE", "RELATION");
                xe_Link.InnerText = arr_Link[3];
                xe_Parent.AppendChild(xe_Link);
            }
            lst_PendingLinks.Clear();
            return null;
        }

        /// <summary>RELATIONSHIPTYPE{CONTAINERTYPEID, CONTAINSTYPEID, RELATIONSHIPTYPEID, RELATIONSHIPTYPE} of a relationship by its name.</summary>
        private static string RelationshipByName(string str_Name)
        {
            RelationshipType obj_Rel = Relationships.Get(str_Name);
            if (obj_Rel == null) return null;
            return "<RELATIONSHIPTYPE><CONTAINERTYPEID>" + obj_Rel.Container + "</CONTAINERTYPEID><CONTAINSTYPEID>" + obj_Rel.Contains
                + "</CONTAINSTYPEID><RELATIONSHIPTYPEID>" + obj_Rel.Name + "</RELATIONSHIPTYPEID><RELATIONSHIPTYPE>" + obj_Rel.Name
                + "</RELATIONSHIPTYPE></RELATIONSHIPTYPE>";
        }
    }
}
