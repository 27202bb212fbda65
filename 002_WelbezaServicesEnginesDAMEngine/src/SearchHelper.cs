// The search builder of the DAM engine's classes. It builds the object manager's <SEARCH> document from
// Init/AddFilter/AddFields calls and hands it to OMInterface.GetHierarchialData.
using System;
using System.Collections.Generic;
using System.Text;
using Welbeza.Framework;

namespace Welbeza
{
    /// <summary>
    /// Builds a &lt;SEARCH&gt; on one target entity. A path names the target ("SECTION") or a chain of relationships from it
    /// ("SECTION.SECTION_OWNER", "SECTION.SECTION_SUBSECTION"); fields and filters on a relationship path go into that
    /// RELATIONSHIP, and a filter one relationship away also selects the target rows that have a matching related entity.
    /// </summary>
    public class SearchHelper
    {
        #region Fields
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;
        private string str_Target;
        private string str_TargetType;
        private Node obj_Root;
        private int int_FilterID;

        public bool SearchAllFacets = false;
        public bool GetAllFacets = false;
        public bool AuthorizationRequired = true;
        public string SortColumnName = null;
        public string SortOrder = null;
        public int MaxResultSize = 0;
        #endregion

        /// <summary>One level of the search: the target entity or a relationship under it.</summary>
        private class Node
        {
            internal string Name;
            internal bool BottomUp;
            internal bool AllFields;
            internal StringBuilder Select = new StringBuilder();
            internal StringBuilder Filters = new StringBuilder();
            internal List<Node> Children = new List<Node>();
        }

        public SearchHelper(ulong UserID, string Language, string TenantName)
        {
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        #region Building
        /// <summary>Starts a search on a target entity ("SECTION") of an object type ("ENTITY").</summary>
        public void Init(string TargetObject, string TargetObjectType)
        {
            str_Target = TargetObject;
            str_TargetType = TargetObjectType;
            obj_Root = new Node();
            obj_Root.Name = TargetObject;
            int_FilterID = 0;
        }

        /// <summary>Adds a filter on a field at a path.</summary>
        public void AddFilter(string FieldName, string Operator, string Value, bool IsCaseSensitive, string Path)
        {
            string[] arr_Path = Path.Split('.');
            NodeAt(Path, true).Filters.Append(FilterXml(FieldName, Operator, Value, IsCaseSensitive, null));
            if (arr_Path.Length == 2)
            {
                obj_Root.Filters.Append(FilterXml(FieldName, Operator, Value, IsCaseSensitive, arr_Path[1]));
            }
        }

        /// <summary>Asks for a field at a path.</summary>
        public void AddFields(string FieldName, string Path)
        {
            AddSelect(NodeAt(Path, true), FieldName);
        }

        /// <summary>Asks for a field (all fields where it is null) of an object type at a path.</summary>
        public void AddFields(string ObjectType, string FieldName, string Path)
        {
            Node obj_Node = NodeAt(Path, true);
            if (FieldName == null) obj_Node.AllFields = true;
            else AddSelect(obj_Node, FieldName);
        }

        /// <summary>
        /// Asks for a field at a path; where the last relationship of the path relates an entity to its own type, false as
        /// the second flag reads it upward, to the container.
        /// </summary>
        public void AddFields(string FieldName, string Path, bool IsDistinct, bool IsTopDown)
        {
            Node obj_Node = NodeAt(Path, true);
            if (!IsTopDown && obj_Node != obj_Root) obj_Node.BottomUp = true;
            AddSelect(obj_Node, FieldName);
        }

        /// <summary>Asks for a file field at a path.</summary>
        public void AddFields(string ObjectType, string FieldName, string Path, bool IsFileField, bool IsDistinct, bool IsTopDown)
        {
            AddFields(ObjectType, FieldName, Path, IsFileField, IsDistinct, IsTopDown, OMFileTransferMode.None);
        }

        /// <summary>Asks for a file field at a path, handed back in the transfer mode given.</summary>
        public void AddFields(string ObjectType, string FieldName, string Path, bool IsFileField, bool IsDistinct, bool IsTopDown, OMFileTransferMode TransferMode)
        {
            AddSelect(NodeAt(Path, true), FieldName);
        }

        private void AddSelect(Node obj_Node, string str_Field)
        {
            obj_Node.Select.AppendFormat("<EXPRESSION><FIELDNAME>{0}</FIELDNAME><ALIAS>{0}</ALIAS></EXPRESSION>", str_Field);
        }

        private string FilterXml(string str_Field, string str_Operator, string str_Value, bool bln_Case, string str_Relationship)
        {
            int_FilterID++;
            StringBuilder sb_Filter = new StringBuilder();
            sb_Filter.AppendFormat("<FILTER><FILTERID>{0}</FILTERID>", int_FilterID);
            if (str_Relationship != null) sb_Filter.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", str_Relationship);
            sb_Filter.AppendFormat("<EXPRESSION>{0}</EXPRESSION><OPERATOR>{1}</OPERATOR>", str_Field, str_Operator);
            sb_Filter.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE><ISCASESENSITIVE>{1}</ISCASESENSITIVE></FILTER>",
                ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Value), bln_Case ? "TRUE" : "FALSE");
            return sb_Filter.ToString();
        }

        /// <summary>The node of a path, made where it is missing.</summary>
        private Node NodeAt(string str_Path, bool bln_Create)
        {
            string[] arr_Path = str_Path.Split('.');
            if (string.Compare(arr_Path[0], str_Target, true) != 0)
            {
                throw new ArgumentException("The path " + str_Path + " does not start at the search's target " + str_Target + ".");
            }
            Node obj_Node = obj_Root;
            for (int int_Index = 1; int_Index < arr_Path.Length; int_Index++)
            {
                Node obj_Child = obj_Node.Children.Find(delegate(Node n) { return string.Compare(n.Name, arr_Path[int_Index], true) == 0; });
                if (obj_Child == null)
                {
                    obj_Child = new Node();
                    obj_Child.Name = arr_Path[int_Index];
                    obj_Node.Children.Add(obj_Child);
                }
                obj_Node = obj_Child;
            }
            return obj_Node;
        }
        #endregion

        #region Xml and search
        /// <summary>The &lt;SEARCH&gt; document built so far.</summary>
        public string SearchXml
        {
            get
            {
                StringBuilder sb_Search = new StringBuilder();
                sb_Search.Append("<SEARCH>");
                sb_Search.AppendFormat("<SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}'/>",
                    ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_TenantName), ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Language), ulng_UserID);
                sb_Search.AppendFormat("<TARGETOBJECT>{0}</TARGETOBJECT><TARGETOBJECTTYPE>{1}</TARGETOBJECTTYPE>", str_Target, str_TargetType);
                sb_Search.AppendFormat("<SEARCHALLFACETS>{0}</SEARCHALLFACETS>", SearchAllFacets || GetAllFacets ? "TRUE" : "FALSE");
                sb_Search.AppendFormat("<AUTHORIZATIONREQUIRED>{0}</AUTHORIZATIONREQUIRED>", AuthorizationRequired ? "TRUE" : "FALSE");
                if (MaxResultSize > 0) sb_Search.AppendFormat("<MAXRESULTSIZE>{0}</MAXRESULTSIZE>", MaxResultSize);
                if (!string.IsNullOrEmpty(SortColumnName))
                {
                    sb_Search.AppendFormat("<SORTLIST><SORTEXPRESSION><FIELDNAME>{0}</FIELDNAME><SORTORDER>{1}</SORTORDER></SORTEXPRESSION></SORTLIST>",
                        SortColumnName, string.IsNullOrEmpty(SortOrder) ? "ASC" : SortOrder);
                }
                sb_Search.Append("<TARGETENTITY>");
                AppendBody(sb_Search, obj_Root);
                sb_Search.Append("</TARGETENTITY></SEARCH>");
                return sb_Search.ToString();
            }
        }

        private void AppendBody(StringBuilder sb_Search, Node obj_Node)
        {
            if (obj_Node.Select.Length > 0 && !obj_Node.AllFields) sb_Search.Append("<SELECTLIST>").Append(obj_Node.Select.ToString()).Append("</SELECTLIST>");
            if (obj_Node.Filters.Length > 0) sb_Search.Append("<FILTERLIST>").Append(obj_Node.Filters.ToString()).Append("</FILTERLIST>");
            foreach (Node obj_Child in obj_Node.Children)
            {
                sb_Search.AppendFormat("<RELATIONSHIP NAME='{0}'{1}>", obj_Child.Name, obj_Child.BottomUp ? " HIERARCHY='BOTTOMUP'" : "");
                AppendBody(sb_Search, obj_Child);
                sb_Search.Append("</RELATIONSHIP>");
            }
        }

        /// <summary>Runs the search; null and the &lt;TARGETCOLLECTION&gt; result, or error XML.</summary>
        public string DoSearch(ref string SearchResultXml)
        {
            return new OMInterface(ulng_UserID, str_Language, str_TenantName).GetHierarchialData(SearchXml, ref SearchResultXml);
        }
        #endregion
    }
}
