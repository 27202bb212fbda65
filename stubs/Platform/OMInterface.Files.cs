// Stand-in for the object manager (Welbeza.Framework.OMInterface): an entity's file fields, written as
// <FILESYSTEM><FILE><FIELDNAME/><PATH/><NAME/>...</FILE></FILESYSTEM>, are kept with the entity, one FILE per field name;
// a search that selects the field gives it back as FILESYSTEM/FILE.
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        /// <summary>Stores each FILE of the input under the entity's FILESYSTEM, replacing the FILE of the same field name.</summary>
        private static void StoreFiles(EntityStore obj_Store, XmlElement xe_Stored, XmlElement xe_FileSystem)
        {
            XmlNode xn_Files = xe_Stored.SelectSingleNode("FILESYSTEM");
            if (xn_Files == null) xn_Files = xe_Stored.AppendChild(obj_Store.Doc.CreateElement("FILESYSTEM"));
            foreach (XmlElement xe_File in xe_FileSystem.SelectNodes("FILE"))
            {
                XmlNode xn_Old = xn_Files.SelectSingleNode("FILE[FIELDNAME='" + Text(xe_File, "FIELDNAME") + "']");
                if (xn_Old != null) xn_Files.RemoveChild(xn_Old);
                xn_Files.AppendChild(obj_Store.Doc.ImportNode(xe_File, true));
            }
        }
    }
}
