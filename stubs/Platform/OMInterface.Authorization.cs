// Stand-in for the platform's object manager (Welbeza.Framework.OMInterface), continued: AUTHORIZATION CREATE / REVOKE
// (access lists kept as AUTHORIZATION records of the tenant's entity store, which searches with AUTHORIZATIONREQUIRED TRUE
// heed), and what a delete takes along (the access list, and the entities below it in a hierarchy: a folder's subfolders).
using System;
using System.Collections.Generic;
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        /// <summary>
        /// AUTHORIZATION: CREATE (&lt;AUTHORIZATION&gt;&lt;OBJECTINSTANCE&gt;...) and REVOKE (&lt;REVOKELIST&gt;&lt;OBJECT&gt;&lt;ID/&gt;&lt;ACCESSOR&gt;&lt;ID/&gt;...: the
        /// entries of the accessors named, or the whole access list of an OBJECT that names none); null or the error text.
        /// </summary>
        private string RunAuthorization(EntityStore obj_Store, string str_Method, XmlElement xe_Operation)
        {
            XmlNode xn_Input = xe_Operation.SelectSingleNode("PARAM[@Name='INPUTXML']");
            if (str_Method == "CREATE") return CreateAuthorization(obj_Store, xn_Input);
            if (str_Method == "REVOKE")
            {
                foreach (XmlNode xn_Object in xn_Input.SelectNodes(".//OBJECT"))
                {
                    XmlNodeList xnl_Accessors = xn_Object.SelectNodes("ACCESSOR/ID");
                    foreach (XmlElement xe_Acl in AclsOf(obj_Store, Text(xn_Object, "ID")))
                    {
                        if (xnl_Accessors.Count == 0) xe_Acl.ParentNode.RemoveChild(xe_Acl);
                        foreach (XmlNode xn_Accessor in xnl_Accessors)
                        {
                            XmlNode xn_Entry;
                            while ((xn_Entry = xe_Acl.SelectSingleNode("ACCESSCONTROLLIST/ACCESSCONTROLENTRY[normalize-space(ACCESSORID)='" + xn_Accessor.InnerText.Trim() + "']")) != null)
                            {
                                xn_Entry.ParentNode.RemoveChild(xn_Entry);
                            }
                        }
                    }
                }
                return null;
            }
            return "The object manager does not run AUTHORIZATION " + str_Method + ".";
        }

        /// <summary>
        /// After an entity is deleted: its access list goes, and so do the entities it contains through a hierarchy (a relation
        /// of its type to itself listed Hierarchy="TRUE": a folder's subfolders), each in the same way.
        /// </summary>
        private string DeleteContained(EntityStore obj_Store, string str_Type, XmlElement xe_Deleted)
        {
            foreach (XmlElement xe_Acl in AclsOf(obj_Store, Text(xe_Deleted, Relationships.PrimaryKey(str_Type)))) xe_Acl.ParentNode.RemoveChild(xe_Acl);
            foreach (RelationshipType obj_Rel in Relationships.Of(str_Type))
            {
                if (!obj_Rel.IsHierarchy) continue;
                foreach (XmlNode xn_Link in xe_Deleted.SelectNodes(obj_Rel.Name))
                {
                    if (obj_Store.Find(str_Type, xn_Link.InnerText) == null) continue;
                    string str_Error = Delete(obj_Store, str_Type, xn_Link.InnerText.Trim());
                    if (str_Error != null) return str_Error;
                }
            }
            return null;
        }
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
