// Stand-in for the platform's search over the object store, the dialect that OMInterface.GetHierarchialData and
// WelbezaSearch take: <SEARCH><TARGETOBJECT/><SEARCHALLFACETS/><TARGETENTITY><SELECTLIST/><FILTERLIST/><RELATIONSHIP NAME/>...
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Welbeza.Framework
{
    /// <summary>
    /// Answers a search from the stored entities: &lt;TARGETCOLLECTION&gt;&lt;TARGET&gt; with the primary key and the selected fields
    /// (all fields with no SELECTLIST; a selected file field as FILESYSTEM/FILE), each RELATIONSHIP asked for as &lt;REL&gt;&lt;TYPE&gt;...&lt;/TYPE&gt;&lt;/REL&gt; (either direction),
    /// and every facet with SEARCHALLFACETS TRUE. Filters (EQUALTO, NOTEQUALTO, IN, LIKE, STARTSWITH) are all to hold;
    /// a filter with RELATIONSHIPNAME holds where a related entity matches it.
    /// </summary>
    internal static class OMSearch
    {
        internal static string Run(EntityStore obj_Store, string str_SearchXml)
        {
            XmlDocument obj_Search = new XmlDocument();
            obj_Search.LoadXml(str_SearchXml);
            XmlElement xe_Search = (XmlElement)obj_Search.SelectSingleNode("//SEARCH");
            string str_Type = OMInterface.Text(xe_Search, "TARGETOBJECT").ToUpper();
            bool bln_AllFacets = string.Compare(OMInterface.Text(xe_Search, "SEARCHALLFACETS"), "TRUE", true) == 0;
            XmlElement xe_Target = (XmlElement)xe_Search.SelectSingleNode("TARGETENTITY");
            StringBuilder sb_Out = new StringBuilder();
            sb_Out.Append("<" + str_Type + "COLLECTION>");
            foreach (XmlElement xe_Instance in obj_Store.Instances(str_Type))
            {
                if (!Matches(obj_Store, str_Type, xe_Instance, xe_Target == null ? null : xe_Target.SelectNodes("FILTERLIST/FILTER"))) continue;
                sb_Out.Append(Project(obj_Store, str_Type, xe_Instance, xe_Target, bln_AllFacets));
            }
            sb_Out.Append("</" + str_Type + "COLLECTION>");
            return sb_Out.ToString();
        }

        private static string Project(EntityStore obj_Store, string str_Type, XmlElement xe_Instance, XmlElement xe_Target, bool bln_AllFacets)
        {
            StringBuilder sb_Out = new StringBuilder();
            string str_Pk = Relationships.PrimaryKey(str_Type);
            sb_Out.Append("<" + str_Type + ">");
            sb_Out.AppendFormat("<{0}>{1}</{0}>", str_Pk, Value(xe_Instance, str_Pk));
            XmlNodeList xnl_Select = xe_Target == null ? null : xe_Target.SelectNodes("SELECTLIST/EXPRESSION");
            if (xnl_Select != null && xnl_Select.Count > 0)
            {
                StringBuilder sb_Files = new StringBuilder();
                foreach (XmlElement xe_Expression in xnl_Select)
                {
                    string str_Field = OMInterface.Text(xe_Expression, "FIELDNAME").ToUpper();
                    string str_Alias = OMInterface.Text(xe_Expression, "ALIAS");
                    if (str_Alias.Length == 0) str_Alias = str_Field;
                    if (str_Alias == str_Pk) continue;
                    XmlNode xn_File = xe_Instance.SelectSingleNode("FILESYSTEM/*[FIELDNAME='" + str_Field + "']");
                    if (xn_File != null) sb_Files.Append(xn_File.OuterXml);
                    else sb_Out.AppendFormat("<{0}>{1}</{0}>", str_Alias, Value(xe_Instance, str_Field));
                }
                if (sb_Files.Length > 0) sb_Out.Append("<FILESYSTEM>").Append(sb_Files.ToString()).Append("</FILESYSTEM>");
            }
            else
            {
                foreach (XmlElement xe_Field in OMInterface.Children(xe_Instance))
                {
                    if (xe_Field.LocalName == str_Pk || Relationships.Get(xe_Field.LocalName) != null) continue;
                    sb_Out.Append(xe_Field.OuterXml);
                }
            }
            if (bln_AllFacets)
            {
                foreach (RelationshipType obj_Rel in Relationships.Of(str_Type))
                {
                    XmlNode xn_Rows = obj_Rel.IsFacet ? xe_Instance.SelectSingleNode(obj_Rel.Name) : null;
                    if (xn_Rows != null) sb_Out.Append("<" + obj_Rel.Name + ">" + xn_Rows.InnerXml + "</" + obj_Rel.Name + ">");
                }
            }
            if (xe_Target != null)
            {
                foreach (XmlElement xe_Relationship in xe_Target.SelectNodes("RELATIONSHIP"))
                {
                    string str_Rel = (xe_Relationship.GetAttribute("NAME") + xe_Relationship.GetAttribute("Name")).ToUpper();
                    RelationshipType obj_Rel = Relationships.Get(str_Rel);
                    if (obj_Rel == null) throw new ArgumentException("The relationship " + str_Rel + " is not in the relationship list.");
                    if (obj_Rel.IsFacet)
                    {
                        if (bln_AllFacets) continue;
                        XmlNode xn_Rows = xe_Instance.SelectSingleNode(obj_Rel.Name);
                        sb_Out.Append("<" + obj_Rel.Name + ">" + (xn_Rows == null ? "" : xn_Rows.InnerXml) + "</" + obj_Rel.Name + ">");
                        continue;
                    }
                    string str_Other;
                    List<XmlElement> lst_Related = Related(obj_Store, str_Type, xe_Instance, obj_Rel, out str_Other);
                    sb_Out.Append("<" + obj_Rel.Name + ">");
                    foreach (XmlElement xe_Related in lst_Related)
                    {
                        if (!Matches(obj_Store, str_Other, xe_Related, xe_Relationship.SelectNodes("FILTERLIST/FILTER"))) continue;
                        sb_Out.Append(Project(obj_Store, str_Other, xe_Related, xe_Relationship, false));
                    }
                    sb_Out.Append("</" + obj_Rel.Name + ">");
                }
            }
            sb_Out.Append("</" + str_Type + ">");
            return sb_Out.ToString();
        }

        /// <summary>The entities related to an instance through a relationship, from either end (a facet relationship: the instance's rows).</summary>
        private static List<XmlElement> Related(EntityStore obj_Store, string str_Type, XmlElement xe_Instance, RelationshipType obj_Rel, out string str_Other)
        {
            List<XmlElement> lst_Related = new List<XmlElement>();
            if (obj_Rel.IsFacet && obj_Rel.Container == str_Type)
            {
                str_Other = obj_Rel.Contains;
                foreach (XmlNode xn_Row in xe_Instance.SelectNodes(obj_Rel.Name + "/*")) lst_Related.Add((XmlElement)xn_Row);
            }
            else if (obj_Rel.Container == str_Type)
            {
                str_Other = obj_Rel.Contains;
                foreach (XmlNode xn_Link in xe_Instance.SelectNodes(obj_Rel.Name))
                {
                    XmlElement xe_Related = obj_Store.Find(str_Other, xn_Link.InnerText);
                    if (xe_Related != null) lst_Related.Add(xe_Related);
                }
            }
            else
            {
                str_Other = obj_Rel.Container;
                string str_ID = xe_Instance.SelectSingleNode(Relationships.PrimaryKey(str_Type)).InnerText.Trim();
                foreach (XmlElement xe_Container in obj_Store.Instances(str_Other))
                {
                    if (xe_Container.SelectSingleNode(obj_Rel.Name + "[normalize-space(.)='" + str_ID + "']") != null) lst_Related.Add(xe_Container);
                }
            }
            return lst_Related;
        }

        internal static bool Matches(EntityStore obj_Store, string str_Type, XmlElement xe_Instance, XmlNodeList xnl_Filters)
        {
            if (xnl_Filters == null) return true;
            foreach (XmlElement xe_Filter in xnl_Filters)
            {
                string str_Rel = OMInterface.Text(xe_Filter, "RELATIONSHIPNAME").ToUpper();
                if (str_Rel.Length == 0)
                {
                    if (!Holds(xe_Instance, xe_Filter)) return false;
                    continue;
                }
                RelationshipType obj_Rel = Relationships.Get(str_Rel);
                if (obj_Rel == null) throw new ArgumentException("The relationship " + str_Rel + " is not in the relationship list.");
                bool bln_Any = false;
                string str_Other;
                foreach (XmlElement xe_Related in Related(obj_Store, str_Type, xe_Instance, obj_Rel, out str_Other))
                {
                    if (Holds(xe_Related, xe_Filter)) { bln_Any = true; break; }
                }
                if (!bln_Any) return false;
            }
            return true;
        }

        private static bool Holds(XmlElement xe_Instance, XmlElement xe_Filter)
        {
            string str_Field = (OMInterface.Text(xe_Filter, "EXPRESSION") + OMInterface.Text(xe_Filter, "FIELDNAME")).ToUpper();
            string str_Operator = OMInterface.Text(xe_Filter, "OPERATOR").ToUpper();
            string str_Wanted = OMInterface.Text(xe_Filter, "EXPRESSIONVALUE") + OMInterface.Text(xe_Filter, "FIELDVALUE");
            bool bln_Case = string.Compare(OMInterface.Text(xe_Filter, "ISCASESENSITIVE"), "TRUE", true) == 0;
            StringComparison enm_Compare = bln_Case ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            XmlNode xn_Field = xe_Instance.SelectSingleNode(str_Field);
            string str_Value = xn_Field == null ? string.Empty : xn_Field.InnerText.Trim();
            switch (str_Operator)
            {
                case "EQUALTO": return string.Equals(str_Value, str_Wanted, enm_Compare);
                case "NOTEQUALTO": return !string.Equals(str_Value, str_Wanted, enm_Compare);
                case "STARTSWITH": return str_Value.StartsWith(str_Wanted, enm_Compare);
                case "LIKE": return str_Value.IndexOf(str_Wanted.Trim('%', '*'), enm_Compare) >= 0;
                case "IN":
                    foreach (string str_Item in str_Wanted.Trim().TrimStart('(').TrimEnd(')').Split(','))
                    {
                        if (string.Equals(str_Value, str_Item.Trim().Trim('\''), enm_Compare)) return true;
                    }
                    return false;
            }
            throw new ArgumentException("The search does not take the operator " + str_Operator + ".");
        }

        /// <summary>A stored field's content: the text, or the markup of a date fragment.</summary>
        private static string Value(XmlElement xe_Instance, string str_Field)
        {
            XmlNode xn_Field = xe_Instance.SelectSingleNode(str_Field);
            if (xn_Field == null) return string.Empty;
            return xn_Field.SelectSingleNode("*") != null ? xn_Field.InnerXml : ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(xn_Field.InnerText);
        }
    }
}
