// Stand-in for the platform's database behind the object manager: one entity store per tenant, kept in one XML file
// (<install><tenant>\Data\EntityStore.xml), loaded on first use (again when another process
// changed the file) and saved after each successful write.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Welbeza.Framework
{
    /// <summary>
    /// A tenant's stored entities: &lt;STORE&gt;&lt;TYPE&gt;&lt;PK&gt;id&lt;/PK&gt;fields, relations &lt;REL TYPE="RELATION"&gt;id&lt;/REL&gt;,
    /// facet rows &lt;REL&gt;&lt;FACETTYPE&gt;..&lt;/FACETTYPE&gt;&lt;/REL&gt;&lt;/TYPE&gt;...&lt;/STORE&gt;.
    /// </summary>
    internal class EntityStore
    {
        private static readonly Dictionary<string, EntityStore> dic_Stores = new Dictionary<string, EntityStore>(StringComparer.OrdinalIgnoreCase);
        internal static readonly object obj_Lock = new object();

        internal XmlDocument Doc;
        private string str_Path;
        private DateTime dt_Loaded;

        /// <summary>The store of a tenant, loaded on first use; an empty store where the file is absent.</summary>
        internal static EntityStore Get(string str_Tenant)
        {
            string str_Path = ALCommon.GetTenantPath(str_Tenant) + "\\Data\\EntityStore.xml";
            lock (obj_Lock)
            {
                EntityStore obj_Store;
                if (!dic_Stores.TryGetValue(str_Path, out obj_Store))
                {
                    obj_Store = new EntityStore();
                    obj_Store.str_Path = str_Path;
                    obj_Store.Reload();
                    dic_Stores[str_Path] = obj_Store;
                }
                else if (File.Exists(str_Path) && File.GetLastWriteTimeUtc(str_Path) != obj_Store.dt_Loaded)
                {
                    obj_Store.Reload();
                }
                return obj_Store;
            }
        }

        /// <summary>Writes the store back to its file.</summary>
        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(str_Path.Replace('\\', Path.DirectorySeparatorChar)));
            Doc.Save(str_Path);
            dt_Loaded = File.GetLastWriteTimeUtc(str_Path);
        }

        /// <summary>Reloads the store from its file, dropping the writes of a failed batch.</summary>
        internal void Reload()
        {
            Doc = new XmlDocument();
            if (File.Exists(str_Path)) Doc.Load(str_Path);
            else Doc.LoadXml("<STORE/>");
            dt_Loaded = File.Exists(str_Path) ? File.GetLastWriteTimeUtc(str_Path) : DateTime.MinValue;
        }

        internal IEnumerable<XmlElement> Instances(string str_Type)
        {
            foreach (XmlNode xn_Node in Doc.DocumentElement.SelectNodes(str_Type.ToUpper()))
            {
                yield return (XmlElement)xn_Node;
            }
        }

        internal XmlElement Find(string str_Type, string str_ID)
        {
            string str_Pk = Relationships.PrimaryKey(str_Type);
            foreach (XmlElement xe_Instance in Instances(str_Type))
            {
                XmlNode xn_Pk = xe_Instance.SelectSingleNode(str_Pk);
                if (xn_Pk != null && xn_Pk.InnerText.Trim() == str_ID.Trim()) return xe_Instance;
            }
            return null;
        }
    }
}
