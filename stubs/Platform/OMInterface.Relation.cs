// Stand-in for the platform's object manager (Welbeza.Framework.OMInterface), its relation and authorization part:
// RELATION ASSOCIATEINSTANCE / REMOVEASSOCIATIONS / DISASSOCIATEINSTANCE(EX), READRELATIONSHIPBYNAME, and AUTHORIZATION
// CREATE / REVOKE (access lists kept as AUTHORIZATION records of the tenant's entity store).
using System;
using System.Collections.Generic;
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        #region Relations
        /// <summary>
        /// RELATION: ASSOCIATEINSTANCE (&lt;ASSEMBLY&gt; CONTAINERID, CONTAINSID, RELATIONSHIPTYPEID or RELATIONSHIPNAME),
        /// REMOVEASSOCIATIONS and DISASSOCIATEINSTANCE[EX] (CONTAINERID, CONTAINSID, RELATIONSHIPNAME; no CONTAINSID: every link
        /// of the container). AUTHORIZATION: CREATE (&lt;AUTHORIZATION&gt;&lt;OBJECTINSTANCE&gt;...) and REVOKE (&lt;REVOKELIST&gt;&lt;OBJECT&gt;&lt;ID&gt;).
        /// </summary>
        private string RunRelationOperation(EntityStore obj_Store, string str_Object, string str_Method, XmlElement xe_Operation)
        {
            XmlNode xn_Input = xe_Operation.SelectSingleNode("PARAM[@Name='INPUTXML']");
            if (str_Object == "AUTHORIZATION")
            {
                if (str_Method == "CREATE") return CreateAuthorization(obj_Store, xn_Input);
                if (str_Method == "REVOKE")
                {
                    foreach (XmlNode xn_ID in xn_Input.SelectNodes(".//OBJECT/ID"))
                    {
                        foreach (XmlElement xe_Acl in AclsOf(obj_Store, xn_ID.InnerText.Trim())) xe_Acl.ParentNode.RemoveChild(xe_Acl);
                    }
                    return null;
                }
            }
            else if (str_Method == "ASSOCIATEINSTANCE")
            {
                foreach (XmlElement xe_Assembly in xn_Input.SelectNodes(".//ASSEMBLY"))
                {
                    string str_Rel = Text(xe_Assembly, "RELATIONSHIPNAME");
                    if (str_Rel.Length == 0) str_Rel = Text(xe_Assembly, "RELATIONSHIPTYPEID");
                    RelationshipType obj_Rel = Relationships.Get(str_Rel);
                    if (obj_Rel == null) return "The relationship " + str_Rel + " is not in the relationship list.";
                    string str_Error = Link(obj_Store, obj_Rel, Text(xe_Assembly, "CONTAINERID"), Text(xe_Assembly, "CONTAINSID"), true);
                    if (str_Error != null) return str_Error;
                }
                return null;
            }
            else if (str_Method == "REMOVEASSOCIATIONS" || str_Method.StartsWith("DISASSOCIATEINSTANCE"))
            {
                string str_Rel = Text(xe_Operation, "PARAM[@Name='RELATIONSHIPNAME']");
                RelationshipType obj_Rel = Relationships.Get(str_Rel);
                if (obj_Rel == null) return "The relationship " + str_Rel + " is not in the relationship list.";
                return Link(obj_Store, obj_Rel, Text(xe_Operation, "PARAM[@Name='CONTAINERID']"), Text(xe_Operation, "PARAM[@Name='CONTAINSID']"), false);
            }
            return "The object manager does not run " + str_Object + " " + str_Method + ".";
        }

        /// <summary>Adds (or removes) the link of a relationship, kept on the container; removing with no contained id drops all.</summary>
        private string Link(EntityStore obj_Store, RelationshipType obj_Rel, string str_ContainerID, string str_ContainsID, bool bln_Add)
        {
            if (str_ContainerID.Trim() == "0") return null;     // id 0 names no entity: a folder with no parent
            XmlElement xe_Container = obj_Store.Find(obj_Rel.Container, str_ContainerID);
            if (xe_Container == null)
            {
                return bln_Add ? "No " + obj_Rel.Container + " with key '" + str_ContainerID + "' is stored." : null;
            }
            string str_XPath = obj_Rel.Name + (str_ContainsID.Trim().Length == 0 ? "" : "[normalize-space(.)='" + str_ContainsID.Trim() + "']");
            XmlNodeList xnl_Links = xe_Container.SelectNodes(str_XPath);
            if (!bln_Add)
            {
                foreach (XmlNode xn_Link in xnl_Links) xe_Container.RemoveChild(xn_Link);
            }
            else if (xnl_Links.Count == 0)
            {
                XmlElement xe_Link = obj_Store.Doc.CreateElement(obj_Rel.Name);
                xe_Link.SetAttribute("TYPE", "RELATION");
                xe_Link.InnerText = str_ContainsID.Trim();
                xe_Container.AppendChild(xe_Link);
            }
            return null;
        }

        /// <summary>
        /// Whether a relation written on an entity is kept on the other end: where the entity is the relationship's contained
        /// type, or (an entity related to its own type) where PARENTID="TRUE" names the container.
        /// </summary>
        private static bool LinkOnOther(RelationshipType obj_Rel, XmlElement xe_Stored, XmlElement xe_Relation)
        {
            string str_Type = xe_Stored.LocalName.ToUpper();
            if (obj_Rel.Container == obj_Rel.Contains) return obj_Rel.Container == str_Type && xe_Relation.GetAttribute("PARENTID").ToUpper() == "TRUE";
            return obj_Rel.Contains == str_Type;
        }

        private static string KeyOf(XmlElement xe_Stored, XmlElement xe_Input)
        {
            string str_Pk = Relationships.PrimaryKey(xe_Stored.LocalName);
            string str_ID = Text(xe_Stored, str_Pk);
            return str_ID.Length > 0 ? str_ID : Text(xe_Input, str_Pk);
        }

        /// <summary>RELATIONSHIPTYPE{RELATIONSHIPTYPEID, RELATIONSHIPNAME, CONTAINERTYPEID, CONTAINSTYPEID, RELATIONSHIPTYPE}; the ids are the names.</summary>
        private string ReadRelationshipByName(string str_Name, ref string OutputXml)
        {
            RelationshipType obj_Rel = Relationships.Get(str_Name);
            if (obj_Rel == null) return ALEngineError.PrepareErrorXML("The relationship " + str_Name + " is not in the relationship list.");
            OutputXml = string.Format("<RELATIONSHIPTYPE><RELATIONSHIPTYPEID>{0}</RELATIONSHIPTYPEID><RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>"
                + "<CONTAINERTYPEID>{1}</CONTAINERTYPEID><CONTAINSTYPEID>{2}</CONTAINSTYPEID><RELATIONSHIPTYPE>{3}</RELATIONSHIPTYPE></RELATIONSHIPTYPE>",
                obj_Rel.Name, obj_Rel.Container, obj_Rel.Contains, obj_Rel.IsFacet ? "FACET" : "ENTITY");
            return null;
        }

        /// <summary>
        /// After an entity is deleted: its access list goes, and so do the entities it contains through a relation of its type to
        /// itself (a folder's subfolders), each in the same way.
        /// </summary>
        private string DeleteContained(EntityStore obj_Store, string str_Type, XmlElement xe_Deleted)
        {
            foreach (XmlElement xe_Acl in AclsOf(obj_Store, KeyOf(xe_Deleted, xe_Deleted))) xe_Acl.ParentNode.RemoveChild(xe_Acl);
            foreach (RelationshipType obj_Rel in Relationships.Of(str_Type))
            {
                if (obj_Rel.Contains != str_Type) continue;
                foreach (XmlNode xn_Link in xe_Deleted.SelectNodes(obj_Rel.Name))
                {
                    if (obj_Store.Find(str_Type, xn_Link.InnerText) == null) continue;
                    string str_Error = Delete(obj_Store, str_Type, xn_Link.InnerText.Trim());
                    if (str_Error != null) return str_Error;
                }
            }
            return null;
        }
        #endregion

        #region Authorization
        /// <summary>Stores each OBJECTINSTANCE's access list as an AUTHORIZATION record (OBJECTID, OBJECTTYPE, OBJECTTYPENAME, ACCESSCONTROLLIST), entries added to any kept.</summary>
        private string CreateAuthorization(EntityStore obj_Store, XmlNode xn_Input)
        {
            foreach (XmlElement xe_Instance in xn_Input.SelectNodes(".//OBJECTINSTANCE"))
            {
                string str_ID = Text(xe_Instance, "OBJECTID");
                XmlElement xe_Acl = null;
                foreach (XmlElement xe_Kept in AclsOf(obj_Store, str_ID)) xe_Acl = xe_Kept;
                if (xe_Acl == null)
                {
                    xe_Acl = obj_Store.Doc.CreateElement("AUTHORIZATION");
                    foreach (string str_Field in new string[] { "OBJECTID", "OBJECTTYPE", "OBJECTTYPENAME" })
                    {
                        xe_Acl.AppendChild(obj_Store.Doc.CreateElement(str_Field)).InnerText = Text(xe_Instance, str_Field);
                    }
                    xe_Acl.AppendChild(obj_Store.Doc.CreateElement("ACCESSCONTROLLIST"));
                    obj_Store.Doc.DocumentElement.AppendChild(xe_Acl);
                }
                XmlNode xn_List = xe_Acl.SelectSingleNode("ACCESSCONTROLLIST");
                foreach (XmlNode xn_Entry in xe_Instance.SelectNodes("ACCESSCONTROLLIST/ACCESSCONTROLENTRY"))
                {
                    xn_List.AppendChild(obj_Store.Doc.ImportNode(xn_Entry, true));
                }
            }
            return null;
        }

        private static List<XmlElement> AclsOf(EntityStore obj_Store, string str_ObjectID)
        {
            List<XmlElement> lst_Acls = new List<XmlElement>();
            foreach (XmlNode xn_Acl in obj_Store.Doc.DocumentElement.SelectNodes("AUTHORIZATION[normalize-space(OBJECTID)='" + str_ObjectID.Trim() + "']"))
            {
                lst_Acls.Add((XmlElement)xn_Acl);
            }
            return lst_Acls;
        }

        /// <summary>
        /// Whether a user may see an instance in a search that requires authorization: yes where no access list is kept for it,
        /// else where an entry other than NOACCESS names the user, one of the user's groups (GROUP_USER, up GROUP_SUBGROUP) or EVERYONE.
        /// </summary>
        internal static bool IsAuthorized(EntityStore obj_Store, string str_Type, XmlElement xe_Instance, string str_UserID)
        {
            string str_ID = Text(xe_Instance, Relationships.PrimaryKey(str_Type));
            List<XmlElement> lst_Acls = AclsOf(obj_Store, str_ID);
            if (lst_Acls.Count == 0) return true;
            List<string> lst_Groups = null;
            foreach (XmlElement xe_Acl in lst_Acls)
            {
                if (string.Compare(Text(xe_Acl, "OBJECTTYPENAME"), str_Type, true) != 0) continue;
                foreach (XmlNode xn_Entry in xe_Acl.SelectNodes("ACCESSCONTROLLIST/ACCESSCONTROLENTRY"))
                {
                    if (Text(xn_Entry, "PRIVILEGENAME").ToUpper() == "NOACCESS") continue;
                    string str_Accessor = Text(xn_Entry, "ACCESSORTYPE").ToUpper();
                    string str_AccessorID = Text(xn_Entry, "ACCESSORID");
                    if (str_Accessor == "EVERYONE" || (str_Accessor == "USER" && str_AccessorID == str_UserID)) return true;
                    if (str_Accessor != "GROUP") continue;
                    if (lst_Groups == null) lst_Groups = GroupsOf(obj_Store, str_UserID);
                    if (lst_Groups.Contains(str_AccessorID)) return true;
                }
            }
            return false;
        }

        private static List<string> GroupsOf(EntityStore obj_Store, string str_UserID)
        {
            List<string> lst_Groups = new List<string>();
            foreach (XmlElement xe_Group in obj_Store.Instances("GROUP"))
            {
                if (xe_Group.SelectSingleNode("GROUP_USER[normalize-space(.)='" + str_UserID + "']") != null) lst_Groups.Add(Text(xe_Group, "GROUPID"));
            }
            for (int int_Index = 0; int_Index < lst_Groups.Count; int_Index++)
            {
                foreach (XmlElement xe_Group in obj_Store.Instances("GROUP"))
                {
                    string str_ID = Text(xe_Group, "GROUPID");
                    if (!lst_Groups.Contains(str_ID) && xe_Group.SelectSingleNode("GROUP_SUBGROUP[normalize-space(.)='" + lst_Groups[int_Index] + "']") != null) lst_Groups.Add(str_ID);
                }
            }
            return lst_Groups;
        }
        #endregion
    }
}
