// Stand-in for the object manager's type catalogue: entity types, primary keys and relationships, read from the
// relationship list <install>Configuration\XML\OMRelationships.xml.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Welbeza.Framework
{
    /// <summary>One relationship: its name, container type, contained type and kind (ENTITY or FACET).</summary>
    internal class RelationshipType
    {
        internal string Name;
        internal string Container;
        internal string Contains;
        internal bool IsFacet;
        /// <summary>A relation of a type to itself that forms a tree (Hierarchy="TRUE": a folder's subfolders).</summary>
        internal bool IsHierarchy;
        /// <summary>The relationship's IsSeries attribute as listed ("True": a facet holding many records), else empty.</summary>
        internal string IsSeries;
    }

    /// <summary>
    /// The relationship list: &lt;OBJECTMODEL&gt;&lt;TYPE Name PrimaryKey [ObjectType="FACET"]/&gt;...
    /// &lt;RELATIONSHIP Name Container Contains/&gt;...&lt;/OBJECTMODEL&gt;. A type not listed has the primary key TYPE+"ID".
    /// </summary>
    internal static class Relationships
    {
        private static XmlDocument obj_Doc;
        private static string str_LoadedFrom;

        private static XmlDocument Doc()
        {
            string str_Path = ALCommon.GetConfigurationXMLPath() + "OMRelationships.xml";
            if (obj_Doc == null || str_LoadedFrom != str_Path)
            {
                XmlDocument obj_New = new XmlDocument();
                obj_New.Load(str_Path);
                obj_Doc = obj_New;
                str_LoadedFrom = str_Path;
            }
            return obj_Doc;
        }

        internal static string PrimaryKey(string str_Type)
        {
            XmlElement xe_Type = (XmlElement)Doc().DocumentElement.SelectSingleNode("TYPE[@Name='" + str_Type.ToUpper() + "']");
            return xe_Type != null && xe_Type.HasAttribute("PrimaryKey") ? xe_Type.GetAttribute("PrimaryKey") : str_Type.ToUpper() + "ID";
        }

        internal static bool IsFacetType(string str_Type)
        {
            XmlElement xe_Type = (XmlElement)Doc().DocumentElement.SelectSingleNode("TYPE[@Name='" + str_Type.ToUpper() + "']");
            return xe_Type != null && xe_Type.GetAttribute("ObjectType") == "FACET";
        }

        /// <summary>The FIELD elements (Name, DataType, NamedHierarchyID) listed for a type.</summary>
        internal static XmlNodeList Fields(string str_Type)
        {
            return Doc().DocumentElement.SelectNodes("TYPE[@Name='" + str_Type.ToUpper() + "']/FIELD");
        }

        internal static RelationshipType Get(string str_Name)
        {
            XmlElement xe_Rel = (XmlElement)Doc().DocumentElement.SelectSingleNode("RELATIONSHIP[@Name='" + str_Name.ToUpper() + "']");
            return xe_Rel == null ? null : Make(xe_Rel);
        }

        /// <summary>The relationships whose container is the type.</summary>
        internal static List<RelationshipType> Of(string str_Container)
        {
            return WithEnd("Container", str_Container);
        }

        /// <summary>The relationships that contain the type.</summary>
        internal static List<RelationshipType> To(string str_Contains)
        {
            return WithEnd("Contains", str_Contains);
        }

        /// <summary>The relationships whose Container or Contains (str_End) is the type.</summary>
        private static List<RelationshipType> WithEnd(string str_End, string str_Type)
        {
            List<RelationshipType> lst_Rels = new List<RelationshipType>();
            foreach (XmlElement xe_Rel in Doc().DocumentElement.SelectNodes("RELATIONSHIP[@" + str_End + "='" + str_Type.ToUpper() + "']"))
            {
                lst_Rels.Add(Make(xe_Rel));
            }
            return lst_Rels;
        }

        private static RelationshipType Make(XmlElement xe_Rel)
        {
            RelationshipType obj_Rel = new RelationshipType();
            obj_Rel.Name = xe_Rel.GetAttribute("Name");
            obj_Rel.Container = xe_Rel.GetAttribute("Container");
            obj_Rel.Contains = xe_Rel.GetAttribute("Contains");
            obj_Rel.IsFacet = IsFacetType(obj_Rel.Contains);
            obj_Rel.IsHierarchy = xe_Rel.GetAttribute("Hierarchy").ToUpper() == "TRUE";
            obj_Rel.IsSeries = xe_Rel.GetAttribute("IsSeries");
            return obj_Rel;
        }
    }
}
