// Stand-in members of the platform's object manager (Welbeza.Framework.OMInterface) for RELATION operations: the
// relationship read by name (GetTypeData READRELATIONSHIPBYNAME) and the links ASSOCIATEINSTANCE / REMOVEASSOCIATIONS
// write, kept as <REL TYPE="RELATION">id</REL> in the container entity as CREATEDATA keeps them; PARENTID relations, file
// fields (FILESYSTEM/FILE) and fields written as an expression on their own value (TOTALUSEDSPACE+n).
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        /// <summary>
        /// &lt;RELATIONSHIPTYPE&gt;&lt;CONTAINERTYPEID/&gt;&lt;CONTAINSTYPEID/&gt;&lt;RELATIONSHIPTYPEID/&gt;&lt;RELATIONSHIPTYPE/&gt;: the
        /// type ids are the type names and the relationship's id and type are its name.
        /// </summary>
        internal static string RelationshipByName(string str_Name)
        {
            RelationshipType obj_Rel = Relationships.Get(str_Name);
            if (obj_Rel == null) return null;
            return "<RELATIONSHIPTYPE><CONTAINERTYPEID>" + obj_Rel.Container + "</CONTAINERTYPEID><CONTAINSTYPEID>" + obj_Rel.Contains
                + "</CONTAINSTYPEID><RELATIONSHIPTYPEID>" + obj_Rel.Name + "</RELATIONSHIPTYPEID><RELATIONSHIPTYPE>" + obj_Rel.Name
                + "</RELATIONSHIPTYPE></RELATIONSHIPTYPE>";
        }

        /// <summary>
        /// RELATION ASSOCIATEINSTANCE (INPUTXML &lt;ASSEMBLY&gt; with RELATIONSHIPTYPEID, CONTAINERID, CONTAINSID) links the two
        /// instances; REMOVEASSOCIATIONS (CONTAINERID, CONTAINSID, RELATIONSHIPNAME) drops the link.
        /// </summary>
        private string RunRelation(EntityStore obj_Store, XmlElement xe_Operation)
        {
            string str_Method = Text(xe_Operation, "METHOD").ToUpper();
            XmlNode xn_Params = xe_Operation;
            string str_Rel = Text(xn_Params, "PARAM[@Name='RELATIONSHIPNAME']");
            if (str_Method == "ASSOCIATEINSTANCE")
            {
                xn_Params = xe_Operation.SelectSingleNode("PARAM[@Name='INPUTXML']/ASSEMBLY");
                str_Rel = Text(xn_Params, "RELATIONSHIPTYPEID");
                if (str_Rel.Length == 0) str_Rel = Text(xn_Params, "RELATIONSHIPTYPE");
            }
            else if (str_Method != "REMOVEASSOCIATIONS")
            {
                return "The object manager does not run RELATION " + str_Method + ".";
            }
            string str_ContainerID = Text(xn_Params, str_Method == "ASSOCIATEINSTANCE" ? "CONTAINERID" : "PARAM[@Name='CONTAINERID']");
            string str_ContainsID = Text(xn_Params, str_Method == "ASSOCIATEINSTANCE" ? "CONTAINSID" : "PARAM[@Name='CONTAINSID']");
            RelationshipType obj_Rel = Relationships.Get(str_Rel);
            if (obj_Rel == null) return "The relationship " + str_Rel + " is not in the relationship list.";
            XmlElement xe_Container = obj_Store.Find(obj_Rel.Container, str_ContainerID);
            if (xe_Container == null) return "No " + obj_Rel.Container + " with key '" + str_ContainerID + "' is stored.";
            if (str_Method == "ASSOCIATEINSTANCE" && obj_Store.Find(obj_Rel.Contains, str_ContainsID) == null)
            {
                return "No " + obj_Rel.Contains + " with key '" + str_ContainsID + "' is stored.";
            }
            XmlElement xe_Link = obj_Store.Doc.CreateElement(obj_Rel.Name);
            xe_Link.SetAttribute("TYPE", "RELATION");
            xe_Link.InnerText = str_ContainsID;
            if (str_Method == "REMOVEASSOCIATIONS") xe_Link.SetAttribute("DISASSOCIATE", "TRUE");
            XmlElement xe_Change = obj_Store.Doc.CreateElement(obj_Rel.Container);
            xe_Change.AppendChild(xe_Link);
            return Apply(obj_Store, xe_Container, xe_Change);
        }
    
        /// <summary>A relation given with PARENTID="TRUE" in the contained entity: the container links to it.</summary>
        private string LinkToParent(EntityStore obj_Store, XmlElement xe_Stored, RelationshipType obj_Rel, string str_ParentID)
        {
            XmlElement xe_Parent = obj_Store.Find(obj_Rel.Container, str_ParentID);
            if (xe_Parent == null) return "No " + obj_Rel.Container + " with key '" + str_ParentID + "' is stored.";
            XmlElement xe_Change = obj_Store.Doc.CreateElement(obj_Rel.Container);
            XmlElement xe_Link = (XmlElement)xe_Change.AppendChild(obj_Store.Doc.CreateElement(obj_Rel.Name));
            xe_Link.SetAttribute("TYPE", "RELATION");
            xe_Link.InnerText = Text(xe_Stored, Relationships.PrimaryKey(xe_Stored.LocalName));
            return Apply(obj_Store, xe_Parent, xe_Change);
        }
    
        /// <summary>
        /// The files of file fields (&lt;FILESYSTEM&gt;&lt;FILE&gt;&lt;FIELDNAME/&gt;&lt;PATH/&gt;&lt;NAME/&gt;...) are kept as given, one FILE a
        /// field, each with a FILEID; a search that selects the field gives &lt;FILESYSTEM&gt;&lt;FILE&gt;.
        /// </summary>
        private void ApplyFiles(EntityStore obj_Store, XmlElement xe_Stored, XmlElement xe_Files)
        {
            XmlNode xn_Stored = xe_Stored.SelectSingleNode("FILESYSTEM");
            if (xn_Stored == null) xn_Stored = xe_Stored.AppendChild(obj_Store.Doc.CreateElement("FILESYSTEM"));
            foreach (XmlElement xe_File in xe_Files.SelectNodes(".//FILE"))
            {
                if (xe_File.HasAttribute("MountPoint"))
                {
                    // A file given with the vault's mount point is stored there under its NAME.
                    string str_Target = xe_File.GetAttribute("MountPoint") + "\\" + Text(xe_File, "NAME");
                    string str_Local = str_Target.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(str_Local));
                    System.IO.File.Move(Text(xe_File, "PATH").Replace('\\', System.IO.Path.DirectorySeparatorChar), str_Local);
                    xe_File.SelectSingleNode("PATH").InnerText = str_Target;
                    xe_File.RemoveAttribute("MountPoint");
                }
                if (xe_File.SelectSingleNode("FILEID") == null) xe_File.AppendChild(xe_File.OwnerDocument.CreateElement("FILEID")).InnerText = NewKey();
                XmlNode xn_Old = xn_Stored.SelectSingleNode("FILE[FIELDNAME='" + Text(xe_File, "FIELDNAME") + "']");
                XmlNode xn_New = obj_Store.Doc.ImportNode(xe_File, true);
                if (xn_Old != null) xn_Stored.ReplaceChild(xn_New, xn_Old);
                else xn_Stored.AppendChild(xn_New);
            }
        }
    
        /// <summary>A field's new content: "FIELD+n" or "FIELD-n" on the field's own name changes its stored number by n.</summary>
        private static string Evaluated(string str_Field, string str_Stored, string str_Given)
        {
            System.Text.RegularExpressions.Match obj_Match = System.Text.RegularExpressions.Regex.Match(str_Given.Trim(), "^" + str_Field + "\\s*([+-])\\s*(\\d+)$");
            if (!obj_Match.Success) return str_Given;
            long lng_Stored;
            long.TryParse(str_Stored.Trim(), out lng_Stored);
            long lng_By = long.Parse(obj_Match.Groups[2].Value);
            return (obj_Match.Groups[1].Value == "+" ? lng_Stored + lng_By : lng_Stored - lng_By).ToString();
        }
    }
}
