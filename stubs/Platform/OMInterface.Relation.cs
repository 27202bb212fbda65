// Stand-in for the platform's object manager (Welbeza.Framework.OMInterface), continued: RELATION operations
// (ASSOCIATEINSTANCE, REMOVEASSOCIATIONS, DISASSOCIATEINSTANCEEX, DISASSOCIATEALLINSTANCESEX), the relationship reads of
// GetTypeData (READRELATIONSHIPBYNAME, READASSOCIATEDENTITYTYPEEX), relations given from the contained end (PARENTID),
// field values given as "FIELD+n"/"FIELD-n", and FILESYSTEM file fields (a FILE with a MountPoint is moved under it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        /// <summary>A relation written on the contained entity, stored on its container once the queue has run.</summary>
        private class ParentLink
        {
            internal XmlElement Child;
            internal RelationshipType Rel;
            internal string ContainerID;
            internal bool Disassociate;
        }

        private List<ParentLink> lst_ParentLinks = new List<ParentLink>();

        #region Relations
        /// <summary>Runs one RELATION operation; null or the error text.</summary>
        private string RunRelation(EntityStore obj_Store, XmlElement xe_Operation)
        {
            string str_Method = Text(xe_Operation, "METHOD").ToUpper();
            switch (str_Method)
            {
                case "ASSOCIATEINSTANCE":
                    XmlDocument xDoc_Assembly = new XmlDocument();
                    xDoc_Assembly.LoadXml("<ROOT>" + xe_Operation.SelectSingleNode("PARAM[@Name='INPUTXML']").InnerXml + "</ROOT>");
                    foreach (XmlElement xe_Assembly in xDoc_Assembly.SelectNodes("//ASSEMBLY"))
                    {
                        string str_Error = Link(obj_Store, Text(xe_Assembly, "RELATIONSHIPTYPEID"), Text(xe_Assembly, "CONTAINERID"), Text(xe_Assembly, "CONTAINSID"), false);
                        if (str_Error != null) return str_Error;
                    }
                    return null;
                case "REMOVEASSOCIATIONS":
                case "DISASSOCIATEINSTANCEEX":
                    foreach (string str_ContainsID in Text(xe_Operation, "PARAM[@Name='CONTAINSID']").Split(','))
                    {
                        string str_Error = Link(obj_Store, Text(xe_Operation, "PARAM[@Name='RELATIONSHIPNAME']"), Text(xe_Operation, "PARAM[@Name='CONTAINERID']"), str_ContainsID.Trim(), true);
                        if (str_Error != null) return str_Error;
                    }
                    return null;
                case "DISASSOCIATEALLINSTANCESEX":
                    RelationshipType obj_Rel = Relationships.Get(Text(xe_Operation, "PARAM[@Name='RELATIONSHIPNAME']"));
                    if (obj_Rel == null) return "The relationship " + Text(xe_Operation, "PARAM[@Name='RELATIONSHIPNAME']") + " is not in the relationship list.";
                    string str_ObjectID = Text(xe_Operation, "PARAM[@Name='OBJECTID']");
                    List<XmlNode> lst_Links = new List<XmlNode>();
                    if (Text(xe_Operation, "PARAM[@Name='ISCONTAINER']").ToUpper() == "TRUE")
                    {
                        XmlElement xe_Container = obj_Store.Find(obj_Rel.Container, str_ObjectID);
                        if (xe_Container != null) foreach (XmlNode xn_Link in xe_Container.SelectNodes(obj_Rel.Name)) lst_Links.Add(xn_Link);
                    }
                    if (Text(xe_Operation, "PARAM[@Name='ISCONTAINS']").ToUpper() == "TRUE")
                    {
                        foreach (XmlNode xn_Link in obj_Store.Doc.DocumentElement.SelectNodes(obj_Rel.Container + "/" + obj_Rel.Name + "[normalize-space(.)='" + str_ObjectID + "']")) lst_Links.Add(xn_Link);
                    }
                    foreach (XmlNode xn_Link in lst_Links) xn_Link.ParentNode.RemoveChild(xn_Link);
                    return null;
            }
            return "The object manager does not run RELATION " + str_Method + ".";
        }

        /// <summary>Adds (or drops) the relation of a container to a contained entity; both must be stored.</summary>
        private static string Link(EntityStore obj_Store, string str_RelName, string str_ContainerID, string str_ContainsID, bool bln_Remove)
        {
            RelationshipType obj_Rel = Relationships.Get(str_RelName);
            if (obj_Rel == null) return "The relationship " + str_RelName + " is not in the relationship list.";
            XmlElement xe_Container = obj_Store.Find(obj_Rel.Container, str_ContainerID);
            if (xe_Container == null) return "No " + obj_Rel.Container + " with key '" + str_ContainerID + "' is stored.";
            XmlNode xn_Existing = xe_Container.SelectSingleNode(obj_Rel.Name + "[normalize-space(.)='" + str_ContainsID.Trim() + "']");
            if (bln_Remove)
            {
                if (xn_Existing != null) xe_Container.RemoveChild(xn_Existing);
                return null;
            }
            if (obj_Store.Find(obj_Rel.Contains, str_ContainsID) == null) return "No " + obj_Rel.Contains + " with key '" + str_ContainsID + "' is stored.";
            if (xn_Existing == null)
            {
                XmlElement xe_Link = obj_Store.Doc.CreateElement(obj_Rel.Name);
                xe_Link.SetAttribute("TYPE", "RELATION");
                xe_Link.InnerText = str_ContainsID.Trim();
                xe_Container.AppendChild(xe_Link);
            }
            return null;
        }

        /// <summary>
        /// True where a relation element names the container of the entity it is written on: PARENTID="TRUE", or the
        /// relationship contains the entity's type and is not held by it. The link is then noted and stored on the container.
        /// </summary>
        private bool NoteParentLink(XmlElement xe_Stored, XmlElement xe_Child, RelationshipType obj_Rel, string str_Target)
        {
            string str_Type = xe_Stored.LocalName.ToUpper();
            if (xe_Child.GetAttribute("PARENTID").ToUpper() != "TRUE" && !(obj_Rel.Container != str_Type && obj_Rel.Contains == str_Type)) return false;
            ParentLink obj_Link = new ParentLink();
            obj_Link.Child = xe_Stored;
            obj_Link.Rel = obj_Rel;
            obj_Link.ContainerID = str_Target;
            obj_Link.Disassociate = xe_Child.GetAttribute("DISASSOCIATE").ToUpper() == "TRUE";
            lst_ParentLinks.Add(obj_Link);
            return true;
        }

        /// <summary>
        /// Stores the noted links on their containers, which the queue may have created after the contained entity. A link to a
        /// container not stored yet waits on the contained entity (PARENTID="TRUE") and is stored once the container is.
        /// </summary>
        private string StoreParentLinks(EntityStore obj_Store)
        {
            List<XmlElement> lst_Waiting = new List<XmlElement>();
            foreach (XmlElement xe_Waiting in obj_Store.Doc.DocumentElement.SelectNodes("*/*[@PARENTID='TRUE']")) lst_Waiting.Add(xe_Waiting);
            foreach (XmlElement xe_Waiting in lst_Waiting)
            {
                XmlElement xe_Child = (XmlElement)xe_Waiting.ParentNode;
                RelationshipType obj_Rel = Relationships.Get(xe_Waiting.LocalName);
                if (obj_Rel == null || obj_Store.Find(obj_Rel.Container, xe_Waiting.InnerText) == null) continue;
                xe_Child.RemoveChild(xe_Waiting);
                Link(obj_Store, obj_Rel.Name, xe_Waiting.InnerText.Trim(), Text(xe_Child, Relationships.PrimaryKey(xe_Child.LocalName)), false);
            }
            foreach (ParentLink obj_Link in lst_ParentLinks)
            {
                if (!obj_Link.Disassociate && obj_Store.Find(obj_Link.Rel.Container, obj_Link.ContainerID) == null)
                {
                    XmlElement xe_Wait = obj_Store.Doc.CreateElement(obj_Link.Rel.Name);
                    xe_Wait.SetAttribute("TYPE", "RELATION");
                    xe_Wait.SetAttribute("PARENTID", "TRUE");
                    xe_Wait.InnerText = obj_Link.ContainerID;
                    obj_Link.Child.AppendChild(xe_Wait);
                    continue;
                }
                string str_Error = Link(obj_Store, obj_Link.Rel.Name, obj_Link.ContainerID,
                    Text(obj_Link.Child, Relationships.PrimaryKey(obj_Link.Child.LocalName)), obj_Link.Disassociate);
                if (str_Error != null) return str_Error;
            }
            lst_ParentLinks.Clear();
            return null;
        }

        /// <summary>READRELATIONSHIPBYNAME and READASSOCIATEDENTITYTYPEEX; type and relationship ids are their names here.</summary>
        private string RelationTypeData(XmlElement xe_Operation, ref string OutputXml)
        {
            string str_Method = Text(xe_Operation, "METHOD").ToUpper();
            if (str_Method == "READRELATIONSHIPBYNAME")
            {
                RelationshipType obj_Rel = Relationships.Get(Text(xe_Operation, "PARAM[@Name='RELATIONSHIPNAME']"));
                if (obj_Rel == null) return ALEngineError.PrepareErrorXML("The relationship " + Text(xe_Operation, "PARAM[@Name='RELATIONSHIPNAME']") + " is not in the relationship list.");
                OutputXml = string.Format("<RELATIONSHIPTYPE><RELATIONSHIPNAME>{0}</RELATIONSHIPNAME><CONTAINERTYPEID>{1}</CONTAINERTYPEID><CONTAINSTYPEID>{2}</CONTAINSTYPEID>"
                    + "<RELATIONSHIPTYPEID>{0}</RELATIONSHIPTYPEID><RELATIONSHIPTYPE>{3}</RELATIONSHIPTYPE></RELATIONSHIPTYPE>",
                    obj_Rel.Name, obj_Rel.Container, obj_Rel.Contains, obj_Rel.IsFacet ? "FACET" : "ENTITY");
                return null;
            }
            if (str_Method == "READASSOCIATEDENTITYTYPEEX")
            {
                StringBuilder sb_Out = new StringBuilder("<RELATIONSHIPTYPECOLLECTION>");
                foreach (RelationshipType obj_Rel in Relationships.Of(Text(xe_Operation, "PARAM[@Name='TYPENAME']").ToUpper()))
                {
                    if (!obj_Rel.IsFacet) sb_Out.AppendFormat("<RELATIONSHIPTYPE><RELATIONSHIPNAME>{0}</RELATIONSHIPNAME><CONTAINSTYPENAME>{1}</CONTAINSTYPENAME></RELATIONSHIPTYPE>", obj_Rel.Name, obj_Rel.Contains);
                }
                OutputXml = sb_Out.Append("</RELATIONSHIPTYPECOLLECTION>").ToString();
                return null;
            }
            return ALEngineError.PrepareErrorXML("The object manager does not read type data by " + Text(xe_Operation, "METHOD") + ".");
        }
        #endregion

        #region Field values and files
        /// <summary>A relation element that holds related entities (as a search gives them back): each one stored is updated.</summary>
        private string UpdateNested(EntityStore obj_Store, XmlElement xe_Relation)
        {
            foreach (XmlElement xe_Related in Children(xe_Relation))
            {
                if (obj_Store.Find(xe_Related.LocalName, Text(xe_Related, Relationships.PrimaryKey(xe_Related.LocalName))) == null) continue;
                string str_Error = Update(obj_Store, xe_Related);
                if (str_Error != null) return str_Error;
            }
            return null;
        }

        /// <summary>Gives a new entity the fields its type lists with a Default value where the input has none.</summary>
        private static void ApplyDefaults(XmlElement xe_New)
        {
            foreach (XmlElement xe_Field in Relationships.Fields(xe_New.LocalName))
            {
                if (!xe_Field.HasAttribute("Default") || xe_New.SelectSingleNode(xe_Field.GetAttribute("Name")) != null) continue;
                xe_New.AppendChild(xe_New.OwnerDocument.CreateElement(xe_Field.GetAttribute("Name"))).InnerText = xe_Field.GetAttribute("Default");
            }
        }

        /// <summary>A field's new content: "FIELD+n" or "FIELD-n" (the field's own name) changes the stored number by n.</summary>
        private static string FieldValue(XmlNode xn_Stored, XmlElement xe_Input)
        {
            Match obj_Match = Regex.Match(xe_Input.InnerXml, @"^\s*" + Regex.Escape(xe_Input.LocalName) + @"\s*([+-])\s*(\d+)\s*$", RegexOptions.IgnoreCase);
            if (!obj_Match.Success) return xe_Input.InnerXml;
            long lng_Old = 0;
            long.TryParse(xn_Stored.InnerText.Trim(), out lng_Old);
            long lng_By = long.Parse(obj_Match.Groups[2].Value);
            return (obj_Match.Groups[1].Value == "+" ? lng_Old + lng_By : lng_Old - lng_By).ToString();
        }

        /// <summary>
        /// Stores the FILE/BINDER fields of a FILESYSTEM element, one per FIELDNAME. A FILE with a MountPoint attribute has its
        /// file moved from PATH to MountPoint\NAME (a relative mount point is under the install root) and PATH set to it.
        /// </summary>
        private static string StoreFiles(EntityStore obj_Store, XmlElement xe_Stored, XmlElement xe_Input)
        {
            XmlElement xe_Files = (XmlElement)xe_Stored.SelectSingleNode("FILESYSTEM");
            if (xe_Files == null) xe_Files = (XmlElement)xe_Stored.AppendChild(obj_Store.Doc.CreateElement("FILESYSTEM"));
            foreach (XmlElement xe_File in Children(xe_Input))
            {
                XmlElement xe_New = (XmlElement)obj_Store.Doc.ImportNode(xe_File, true);
                string str_MountPoint = xe_New.GetAttribute("MountPoint");
                xe_New.RemoveAttribute("MountPoint");
                XmlNode xn_Path = xe_New.SelectSingleNode("PATH");
                if (str_MountPoint.Length > 0 && xn_Path != null)
                {
                    if (!Path.IsPathRooted(str_MountPoint.Replace('\\', '/'))) str_MountPoint = ALCommon.GetInstallationDir() + str_MountPoint;
                    string str_Target = str_MountPoint.TrimEnd('\\', '/') + "\\" + Text(xe_New, "NAME");
                    string str_Source = xn_Path.InnerText.Trim();
                    try
                    {
                        if (string.Compare(Path.GetFullPath(str_Source), Path.GetFullPath(str_Target)) != 0)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(str_Target.Replace('\\', '/')));
                            File.Move(str_Source, str_Target);
                        }
                    }
                    catch (Exception ex)
                    {
                        return "The file " + str_Source + " could not be moved to " + str_Target + ": " + ex.Message;
                    }
                    xn_Path.InnerText = str_Target;
                }
                if (xe_New.SelectSingleNode("FILEID") == null) xe_New.AppendChild(obj_Store.Doc.CreateElement("FILEID")).InnerText = NewKey();
                XmlNode xn_Old = xe_Files.SelectSingleNode("*[FIELDNAME='" + Text(xe_New, "FIELDNAME") + "']");
                if (xn_Old != null) xe_Files.ReplaceChild(xe_New, xn_Old);
                else xe_Files.AppendChild(xe_New);
            }
            return null;
        }
        #endregion
    }
}
