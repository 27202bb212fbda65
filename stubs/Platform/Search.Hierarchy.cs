// Stand-in for the platform's search over the object store (see Search.cs): filter combination (FILTERCOMBINATION, or
// else filters on one field OR-ed and on different fields AND-ed), AUTHORIZATIONREQUIRED against the kept access lists,
// SORTLIST and MAXRESULTSIZE (Search.Sort.cs), and hierarchies (a type related to itself, Hierarchy="TRUE": top-down nested, or HIERARCHY='BOTTOMUP').
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Welbeza.Framework
{
    internal static partial class OMSearch
    {
        [ThreadStatic]
        private static int int_Depth;

        /// <summary>The instances of the target that pass the filters and the authorization, sorted and cut to MAXRESULTSIZE.</summary>
        private static List<XmlElement> Selected(EntityStore obj_Store, string str_Type, XmlElement xe_Search, XmlElement xe_Target)
        {
            List<XmlElement> lst_Selected = new List<XmlElement>();
            bool bln_Authorize = string.Compare(OMInterface.Text(xe_Search, "AUTHORIZATIONREQUIRED"), "TRUE", true) == 0;
            XmlElement xe_Session = (XmlElement)xe_Search.SelectSingleNode("SESSIONINFO");
            string str_UserID = xe_Session == null ? string.Empty : xe_Session.GetAttribute("UserID").Trim();
            foreach (XmlElement xe_Instance in obj_Store.Instances(str_Type))
            {
                if (!Matches(obj_Store, str_Type, xe_Instance, xe_Target == null ? null : xe_Target.SelectNodes("FILTERLIST/FILTER"))) continue;
                if (bln_Authorize && !OMInterface.IsAuthorized(obj_Store, str_Type, xe_Instance, str_UserID)) continue;
                lst_Selected.Add(xe_Instance);
            }
            return SortAndLimit(xe_Search, lst_Selected);
        }

        private static bool IsBottomUp(XmlElement xe_Relationship)
        {
            return string.Compare(xe_Relationship.GetAttribute("HIERARCHY"), "BOTTOMUP", true) == 0;
        }

        /// <summary>
        /// Under an instance reached through a hierarchy (a relationship of its type to itself listed Hierarchy="TRUE"), read
        /// top-down: the next level of that relationship, projected as the relationship asks, nested down to the leaves.
        /// </summary>
        private static string SubHierarchy(EntityStore obj_Store, string str_Type, XmlElement xe_Instance, XmlElement xe_Relationship)
        {
            string str_Rel = (xe_Relationship.GetAttribute("NAME") + xe_Relationship.GetAttribute("Name")).ToUpper();
            RelationshipType obj_Rel = Relationships.Get(str_Rel);
            if (obj_Rel == null || !obj_Rel.IsHierarchy || obj_Rel.Container != str_Type || IsBottomUp(xe_Relationship)) return string.Empty;
            foreach (XmlElement xe_Nested in xe_Relationship.SelectNodes("RELATIONSHIP"))
            {
                if (string.Compare(xe_Nested.GetAttribute("NAME") + xe_Nested.GetAttribute("Name"), str_Rel, true) == 0) return string.Empty;
            }
            if (int_Depth >= 100) return string.Empty;      // a tree is not that deep; stops a cycle in bad data
            StringBuilder sb_Out = new StringBuilder("<" + obj_Rel.Name + ">");
            string str_Other;
            int_Depth++;
            try
            {
                foreach (XmlElement xe_Related in Related(obj_Store, str_Type, xe_Instance, obj_Rel, out str_Other))
                {
                    if (!Matches(obj_Store, str_Other, xe_Related, xe_Relationship.SelectNodes("FILTERLIST/FILTER"))) continue;
                    sb_Out.Append(Project(obj_Store, str_Other, xe_Related, xe_Relationship, false));
                }
            }
            finally
            {
                int_Depth--;
            }
            return sb_Out.Append("</" + obj_Rel.Name + ">").ToString();
        }

        /// <summary>
        /// The filters of a FILTERLIST combined: by its FILTERCOMBINATION ("((1) OR (2)) AND (3)", numbers are FILTERIDs) where
        /// given; else EQUALTO/STARTSWITH/LIKE/IN filters on the same field (and relationship) OR-ed, and the groups and every
        /// other filter AND-ed.
        /// </summary>
        /// <summary>The operators whose filters on one field are alternatives (OR-ed); filters with any other operator must each hold.</summary>
        private static readonly string[] arr_OrOperators = { "EQUALTO", "STARTSWITH", "LIKE", "IN" };

        private static bool Combine(EntityStore obj_Store, string str_Type, XmlElement xe_Instance, XmlNodeList xnl_Filters)
        {
            XmlNode xn_Combination = xnl_Filters[0].ParentNode.SelectSingleNode("FILTERCOMBINATION");
            if (xn_Combination != null && xn_Combination.InnerText.Trim().Length > 0)
            {
                Dictionary<string, bool> dic_Values = new Dictionary<string, bool>();
                foreach (XmlElement xe_Filter in xnl_Filters)
                {
                    dic_Values[OMInterface.Text(xe_Filter, "FILTERID")] = FilterHolds(obj_Store, str_Type, xe_Instance, xe_Filter);
                }
                int int_Position = 0;
                return Expression(Tokens(xn_Combination.InnerText), ref int_Position, dic_Values);
            }
            Dictionary<string, bool> dic_Groups = new Dictionary<string, bool>();
            foreach (XmlElement xe_Filter in xnl_Filters)
            {
                bool bln_Holds = FilterHolds(obj_Store, str_Type, xe_Instance, xe_Filter);
                if (Array.IndexOf(arr_OrOperators, OMInterface.Text(xe_Filter, "OPERATOR").ToUpper()) < 0)
                {
                    if (!bln_Holds) return false;
                    continue;
                }
                string str_Key = (OMInterface.Text(xe_Filter, "RELATIONSHIPNAME") + "|" + OMInterface.Text(xe_Filter, "EXPRESSION") + OMInterface.Text(xe_Filter, "FIELDNAME")).ToUpper();
                bool bln_Group;
                dic_Groups[str_Key] = (dic_Groups.TryGetValue(str_Key, out bln_Group) && bln_Group) || bln_Holds;
            }
            foreach (bool bln_Group in dic_Groups.Values)
            {
                if (!bln_Group) return false;
            }
            return true;
        }

        private static List<string> Tokens(string str_Text)
        {
            List<string> lst_Tokens = new List<string>();
            StringBuilder sb_Word = new StringBuilder();
            foreach (char chr_Char in str_Text + " ")
            {
                if (char.IsLetterOrDigit(chr_Char)) { sb_Word.Append(chr_Char); continue; }
                if (sb_Word.Length > 0) { lst_Tokens.Add(sb_Word.ToString().ToUpper()); sb_Word.Length = 0; }
                if (chr_Char == '(' || chr_Char == ')') lst_Tokens.Add(chr_Char.ToString());
            }
            return lst_Tokens;
        }

        /// <summary>expression := term (OR term)*; term := factor (AND factor)*; factor := NOT factor | ( expression ) | filter id.</summary>
        private static bool Expression(List<string> lst_Tokens, ref int int_Position, Dictionary<string, bool> dic_Values)
        {
            bool bln_Value = Term(lst_Tokens, ref int_Position, dic_Values);
            while (int_Position < lst_Tokens.Count && lst_Tokens[int_Position] == "OR")
            {
                int_Position++;
                bln_Value = Term(lst_Tokens, ref int_Position, dic_Values) | bln_Value;
            }
            return bln_Value;
        }

        private static bool Term(List<string> lst_Tokens, ref int int_Position, Dictionary<string, bool> dic_Values)
        {
            bool bln_Value = Factor(lst_Tokens, ref int_Position, dic_Values);
            while (int_Position < lst_Tokens.Count && lst_Tokens[int_Position] == "AND")
            {
                int_Position++;
                bln_Value = Factor(lst_Tokens, ref int_Position, dic_Values) & bln_Value;
            }
            return bln_Value;
        }

        private static bool Factor(List<string> lst_Tokens, ref int int_Position, Dictionary<string, bool> dic_Values)
        {
            if (int_Position >= lst_Tokens.Count) throw new ArgumentException("The filter combination ends too early.");
            string str_Token = lst_Tokens[int_Position++];
            if (str_Token == "NOT") return !Factor(lst_Tokens, ref int_Position, dic_Values);
            if (str_Token == "(")
            {
                bool bln_Value = Expression(lst_Tokens, ref int_Position, dic_Values);
                if (int_Position < lst_Tokens.Count && lst_Tokens[int_Position] == ")") int_Position++;
                return bln_Value;
            }
            bool bln_Filter;
            if (!dic_Values.TryGetValue(str_Token, out bln_Filter)) throw new ArgumentException("The filter combination names no filter " + str_Token + ".");
            return bln_Filter;
        }
    }
}
