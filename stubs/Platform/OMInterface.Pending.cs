// Stand-in for the object manager (Welbeza.Framework.OMInterface): a relation written on the contained entity whose
// container is written later in the same queue (a vault's root section before the vault) waits for it: the container's
// link is stored once every operation of the queue has run.
using System.Collections.Generic;
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        /// <summary>Container links that wait for their container: container type, container id, relationship, contained id.</summary>
        private List<string[]> lst_PendingLinks = new List<string[]>();

        /// <summary>Whether the link to be added waits for a container not stored yet (it is then kept for LinkPending).</summary>
        private bool WaitsForContainer(EntityStore obj_Store, RelationshipType obj_Rel, string str_ContainerID, string str_ContainsID, XmlElement xe_Relation)
        {
            if (xe_Relation.GetAttribute("DISASSOCIATE").ToUpper() == "TRUE" || obj_Store.Find(obj_Rel.Container, str_ContainerID) != null) return false;
            lst_PendingLinks.Add(new string[] { obj_Rel.Container, str_ContainerID, obj_Rel.Name, str_ContainsID });
            return true;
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
    }
}
