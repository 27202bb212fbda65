// Stand-in for the platform's object manager (Welbeza.Framework.OMInterface): runs operation queues and searches
// against the tenant's entity store (EntityStore) and the relationship list (Relationships).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

// The other stand-ins read XML with OMInterface.Text.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Welbeza.FacadeStubs")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TMSFacade")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Welbeza.OfficeProcessor")]

namespace Welbeza.Framework
{
    /// <summary>The object manager: Execute, GetHierarchialData and GetTypeData; each returns null or error XML.</summary>
    public partial class OMInterface
    {
        #region Fields
        private string str_TenantName;
        #endregion

        public OMInterface(ulong UserID, string Language, string TenantName)
        {
            str_TenantName = TenantName;
        }

        #region Execute
        /// <summary>
        /// Runs the operations of a queue (&lt;INPUTXML&gt;&lt;OPERATION&gt;...) in order, all or none, and rewrites the queue
        /// with what was stored: each PARAM INPUTXML then holds the stored entity, its new keys included.
        /// </summary>
        public string Execute(ref string OperationQueueXml)
        {
            lock (EntityStore.obj_Lock)
            {
                EntityStore obj_Store = EntityStore.Get(TenantOf(OperationQueueXml));
                try
                {
                    XmlDocument obj_Queue = new XmlDocument();
                    obj_Queue.LoadXml(OperationQueueXml);
                    lst_ParentLinks.Clear();
                    foreach (XmlElement xe_Operation in obj_Queue.SelectNodes("INPUTXML/OPERATION"))
                    {
                        string str_Error = RunOperation(obj_Store, xe_Operation);
                        if (str_Error != null)
                        {
                            obj_Store.Reload();
                            return ALEngineError.PrepareErrorXML(str_Error);
                        }
                    }
                    string str_LinkError = StoreParentLinks(obj_Store);
                    if (str_LinkError != null)
                    {
                        obj_Store.Reload();
                        return ALEngineError.PrepareErrorXML(str_LinkError);
                    }
                    obj_Store.Save();
                    OperationQueueXml = obj_Queue.OuterXml;
                    return null;
                }
                catch (Exception ex)
                {
                    obj_Store.Reload();
                    return "<ERRORCOLLECTION>" + ALEngineError.PrepareExceptionXML(ex) + "</ERRORCOLLECTION>";
                }
            }
        }

        private string RunOperation(EntityStore obj_Store, XmlElement xe_Operation)
        {
            string str_Object = Text(xe_Operation, "OBJECTNAME").ToUpper();
            string str_Method = Text(xe_Operation, "METHOD").ToUpper();
            XmlElement xe_Input = (XmlElement)xe_Operation.SelectSingleNode("PARAM[@Name='INPUTXML']");
            if (str_Object == "RELATION") return RunRelation(obj_Store, xe_Operation);
            if (str_Object == "FACET" && str_Method == "DELETE")
            {
                return DeleteFacet(obj_Store, Text(xe_Operation, "PARAM[@Name='FACETTYPENAME']"), Text(xe_Operation, "PARAM[@Name='FACETID']"));
            }
            if (str_Object == "AUTHORIZATION") return RunAuthorization(obj_Store, str_Method, xe_Operation);
            switch (str_Method)
            {
                case "CREATEDATA":
                    foreach (XmlElement xe_Entity in Children(xe_Input))
                    {
                        string str_Error = Create(obj_Store, xe_Entity);
                        if (str_Error != null) return str_Error;
                    }
                    return null;
                case "UPDATEDATA":
                case "UPDATE":
                    foreach (XmlElement xe_Entity in Children(xe_Input))
                    {
                        string str_Error = Update(obj_Store, xe_Entity);
                        if (str_Error != null) return str_Error;
                    }
                    return null;
                case "DELETE":
                    return Delete(obj_Store, Text(xe_Operation, "PARAM[@Name='ENTITYTYPENAME']"), Text(xe_Operation, "PARAM[@Name='ENTITYID']"));
                case "BATCHUPDATE":
                    return BatchUpdate(obj_Store, xe_Input);
            }
            return "The object manager does not run " + str_Object + " " + str_Method + ".";
        }

        /// <summary>Stores a new entity: its key from the input or UniqueID, relations and facet rows (each facet row keyed anew).</summary>
        private string Create(EntityStore obj_Store, XmlElement xe_Input)
        {
            string str_Type = xe_Input.LocalName.ToUpper();
            string str_Pk = Relationships.PrimaryKey(str_Type);
            XmlElement xe_Pk = (XmlElement)xe_Input.SelectSingleNode(str_Pk);
            if (xe_Pk == null)
            {
                xe_Pk = xe_Input.OwnerDocument.CreateElement(str_Pk);
            }
            xe_Input.PrependChild(xe_Pk);
            if (xe_Pk.InnerText.Trim().Length == 0) xe_Pk.InnerText = NewKey();
            else if (obj_Store.Find(str_Type, xe_Pk.InnerText) != null)
            {
                return "A " + str_Type + " with " + str_Pk + " " + xe_Pk.InnerText + " exists already.";
            }
            XmlElement xe_New = obj_Store.Doc.CreateElement(str_Type);
            string str_Error = Apply(obj_Store, xe_New, xe_Input);
            if (str_Error != null) return str_Error;
            ApplyDefaults(xe_New);
            obj_Store.Doc.DocumentElement.AppendChild(xe_New);
            return null;
        }

        /// <summary>Changes a stored entity found by its key: fields replaced, relations added or dropped, facet rows changed or added.</summary>
        private string Update(EntityStore obj_Store, XmlElement xe_Input)
        {
            string str_Type = xe_Input.LocalName.ToUpper();
            string str_ID = Text(xe_Input, Relationships.PrimaryKey(str_Type));
            XmlElement xe_Stored = str_ID.Length == 0 ? null : obj_Store.Find(str_Type, str_ID);
            if (xe_Stored == null) return "No " + str_Type + " with key '" + str_ID + "' is stored.";
            return Apply(obj_Store, xe_Stored, xe_Input);
        }

        private string Apply(EntityStore obj_Store, XmlElement xe_Stored, XmlElement xe_Input)
        {
            foreach (XmlElement xe_Child in Children(xe_Input))
            {
                string str_Name = xe_Child.LocalName.ToUpper();
                RelationshipType obj_Rel = Relationships.Get(str_Name);
                if (obj_Rel != null && obj_Rel.IsFacet)
                {
                    string str_Error = ApplyFacetRows(obj_Store, xe_Stored, xe_Child, obj_Rel);
                    if (str_Error != null) return str_Error;
                }
                else if (obj_Rel != null || xe_Child.GetAttribute("TYPE").ToUpper() == "RELATION")
                {
                    if (obj_Rel == null) return "The relationship " + str_Name + " is not in the relationship list.";
                    if (xe_Child.SelectSingleNode("*") != null)
                    {
                        string str_Error = UpdateNested(obj_Store, xe_Child);
                        if (str_Error != null) return str_Error;
                        continue;
                    }
                    string str_Target = xe_Child.InnerText.Trim();
                    if (str_Target.Length == 0) continue;
                    if (NoteParentLink(xe_Stored, xe_Child, obj_Rel, str_Target)) continue;
                    XmlNode xn_Existing = xe_Stored.SelectSingleNode(str_Name + "[normalize-space(.)='" + str_Target + "']");
                    if (xe_Child.GetAttribute("DISASSOCIATE").ToUpper() == "TRUE")
                    {
                        if (xn_Existing != null) xe_Stored.RemoveChild(xn_Existing);
                    }
                    else if (xn_Existing == null)
                    {
                        XmlElement xe_Link = obj_Store.Doc.CreateElement(str_Name);
                        xe_Link.SetAttribute("TYPE", "RELATION");
                        xe_Link.InnerText = str_Target;
                        xe_Stored.AppendChild(xe_Link);
                    }
                }
                else if (str_Name == "FILESYSTEM")
                {
                    string str_Error = StoreFiles(obj_Store, xe_Stored, xe_Child);
                    if (str_Error != null) return str_Error;
                }
                else
                {
                    XmlNode xn_Field = xe_Stored.SelectSingleNode(str_Name);
                    if (xn_Field == null) xn_Field = xe_Stored.AppendChild(obj_Store.Doc.CreateElement(str_Name));
                    xn_Field.InnerXml = FieldValue(xn_Field, xe_Child);
                }
            }
            return null;
        }

        private string ApplyFacetRows(EntityStore obj_Store, XmlElement xe_Stored, XmlElement xe_Rel, RelationshipType obj_Rel)
        {
            XmlElement xe_StoredRel = (XmlElement)xe_Stored.SelectSingleNode(obj_Rel.Name);
            if (xe_StoredRel == null) xe_StoredRel = (XmlElement)xe_Stored.AppendChild(obj_Store.Doc.CreateElement(obj_Rel.Name));
            string str_FacetPk = Relationships.PrimaryKey(obj_Rel.Contains);
            foreach (XmlElement xe_Row in Children(xe_Rel))
            {
                string str_RowID = Text(xe_Row, str_FacetPk);
                XmlElement xe_StoredRow = null;
                if (str_RowID.Length > 0)
                {
                    xe_StoredRow = (XmlElement)xe_StoredRel.SelectSingleNode(xe_Row.LocalName.ToUpper() + "[" + str_FacetPk + "='" + str_RowID + "']");
                    if (xe_StoredRow == null && xe_Row.GetAttribute("MODIFIED").ToUpper() == "TRUE")
                    {
                        return "No " + xe_Row.LocalName + " row with key '" + str_RowID + "' is stored.";
                    }
                }
                if (xe_StoredRow == null)
                {
                    xe_StoredRow = (XmlElement)xe_StoredRel.AppendChild(obj_Store.Doc.CreateElement(xe_Row.LocalName.ToUpper()));
                    XmlElement xe_Key = obj_Store.Doc.CreateElement(str_FacetPk);
                    xe_Key.InnerText = str_RowID.Length > 0 ? str_RowID : NewKey();
                    xe_StoredRow.AppendChild(xe_Key);
                    XmlNode xn_InKey = xe_Row.SelectSingleNode(str_FacetPk);
                    if (xn_InKey == null) xn_InKey = xe_Row.PrependChild(xe_Row.OwnerDocument.CreateElement(str_FacetPk));
                    xn_InKey.InnerText = xe_Key.InnerText;
                }
                foreach (XmlElement xe_Field in Children(xe_Row))
                {
                    if (xe_Field.LocalName.ToUpper() == str_FacetPk) continue;
                    XmlNode xn_Field = xe_StoredRow.SelectSingleNode(xe_Field.LocalName.ToUpper());
                    if (xn_Field == null) xn_Field = xe_StoredRow.AppendChild(obj_Store.Doc.CreateElement(xe_Field.LocalName.ToUpper()));
                    xn_Field.InnerXml = xe_Field.InnerXml;
                }
            }
            return null;
        }

        /// <summary>Removes an entity and every relation that points at it.</summary>
        private string Delete(EntityStore obj_Store, string str_Type, string str_ID)
        {
            XmlElement xe_Stored = obj_Store.Find(str_Type, str_ID);
            if (xe_Stored == null) return "No " + str_Type + " with key '" + str_ID + "' is stored.";
            xe_Stored.ParentNode.RemoveChild(xe_Stored);
            foreach (RelationshipType obj_Rel in Relationships.To(str_Type))
            {
                foreach (XmlNode xn_Link in obj_Store.Doc.DocumentElement.SelectNodes(obj_Rel.Container + "/" + obj_Rel.Name + "[normalize-space(.)='" + str_ID.Trim() + "']"))
                {
                    xn_Link.ParentNode.RemoveChild(xn_Link);
                }
            }
            return DeleteContained(obj_Store, str_Type, xe_Stored);
        }

        private string DeleteFacet(EntityStore obj_Store, string str_FacetType, string str_ID)
        {
            string str_Pk = Relationships.PrimaryKey(str_FacetType);
            XmlNode xn_Row = obj_Store.Doc.DocumentElement.SelectSingleNode("*/*/" + str_FacetType.ToUpper() + "[normalize-space(" + str_Pk + ")='" + str_ID.Trim() + "']");
            if (xn_Row == null) return "No " + str_FacetType + " row with key '" + str_ID + "' is stored.";
            xn_Row.ParentNode.RemoveChild(xn_Row);
            return null;
        }

        /// <summary>BATCHUPDATE: &lt;ENTITYCOLLECTION&gt;&lt;TYPE&gt;&lt;FILTERLIST/&gt;&lt;FIELD&gt;value&lt;/FIELD&gt;...&lt;/TYPE&gt;: sets the fields on every instance the filters select.</summary>
        private string BatchUpdate(EntityStore obj_Store, XmlElement xe_Input)
        {
            foreach (XmlElement xe_Set in xe_Input.SelectNodes("*/*"))
            {
                string str_Type = xe_Set.LocalName.ToUpper();
                List<XmlElement> lst_Match = new List<XmlElement>();
                foreach (XmlElement xe_Instance in obj_Store.Instances(str_Type))
                {
                    if (OMSearch.Matches(obj_Store, str_Type, xe_Instance, xe_Set.SelectNodes("FILTERLIST/FILTER"))) lst_Match.Add(xe_Instance);
                }
                XmlElement xe_Fields = xe_Set.OwnerDocument.CreateElement(str_Type);
                foreach (XmlElement xe_Field in Children(xe_Set))
                {
                    if (xe_Field.LocalName != "FILTERLIST") xe_Fields.AppendChild(xe_Field.CloneNode(true));
                }
                foreach (XmlElement xe_Instance in lst_Match)
                {
                    string str_Error = Apply(obj_Store, xe_Instance, xe_Fields);
                    if (str_Error != null) return str_Error;
                }
            }
            return null;
        }
        #endregion

        #region Search and types
        /// <summary>Runs a &lt;SEARCH&gt; against the store; the result is &lt;TARGETCOLLECTION&gt;&lt;TARGET&gt;...</summary>
        public string GetHierarchialData(string SearchXml, ref string OutputXml)
        {
            try
            {
                lock (EntityStore.obj_Lock)
                {
                    OutputXml = OMSearch.Run(EntityStore.Get(TenantOf(SearchXml)), SearchXml);
                }
                return null;
            }
            catch (Exception ex)
            {
                return "<ERRORCOLLECTION>" + ALEngineError.PrepareExceptionXML(ex) + "</ERRORCOLLECTION>";
            }
        }

        /// <summary>
        /// RELATION READTYPEHIERARCHY: &lt;TYPE&gt;&lt;TYPENAME/&gt;&lt;PRIMARYKEY/&gt;&lt;RELATEDFACETTYPECOLLECTION&gt;&lt;TYPE RelationshipName [IsSeries]&gt;...
        /// &lt;RELATEDENTITYTYPECOLLECTION&gt;&lt;TYPE RelationshipName&gt;&lt;TYPENAME/&gt;&lt;PRIMARYKEY/&gt;...
        /// </summary>
        public string GetTypeData(string OperationQueueXml, ref string OutputXml)
        {
            try
            {
                XmlDocument obj_Queue = new XmlDocument();
                obj_Queue.LoadXml(OperationQueueXml);
                XmlElement xe_Operation = (XmlElement)obj_Queue.SelectSingleNode("INPUTXML/OPERATION");
                if (Text(xe_Operation, "METHOD").ToUpper() != "READTYPEHIERARCHY")
                {
                    return RelationTypeData(xe_Operation, ref OutputXml);
                }
                OutputXml = TypeHierarchy(Text(xe_Operation, "PARAM[@Name='TYPENAME']").ToUpper(), "");
                return null;
            }
            catch (Exception ex)
            {
                return "<ERRORCOLLECTION>" + ALEngineError.PrepareExceptionXML(ex) + "</ERRORCOLLECTION>";
            }
        }

        internal static string TypeHierarchy(string str_Type, string str_Attributes)
        {
            StringBuilder sb_Facets = new StringBuilder();
            StringBuilder sb_Entities = new StringBuilder();
            foreach (RelationshipType obj_Rel in Relationships.Of(str_Type))
            {
                if (obj_Rel.IsFacet) sb_Facets.Append(TypeHierarchy(obj_Rel.Contains, " RelationshipName=\"" + obj_Rel.Name + "\""
                    + (obj_Rel.IsSeries.Length > 0 ? " IsSeries=\"" + obj_Rel.IsSeries + "\"" : "")));
                else sb_Entities.AppendFormat("<TYPE RelationshipName=\"{0}\"><TYPENAME>{1}</TYPENAME><PRIMARYKEY>{2}</PRIMARYKEY></TYPE>",
                    obj_Rel.Name, obj_Rel.Contains, Relationships.PrimaryKey(obj_Rel.Contains));
            }
            return "<TYPE" + str_Attributes + "><TYPENAME>" + str_Type + "</TYPENAME><PRIMARYKEY>" + Relationships.PrimaryKey(str_Type) + "</PRIMARYKEY>"
                + "<RELATEDFACETTYPECOLLECTION>" + sb_Facets + "</RELATEDFACETTYPECOLLECTION><RELATEDENTITYTYPECOLLECTION>" + sb_Entities
                + "</RELATEDENTITYTYPECOLLECTION></TYPE>";
        }
        #endregion

        #region Helpers
        private string TenantOf(string str_Xml)
        {
            if (!string.IsNullOrEmpty(str_TenantName)) return str_TenantName;
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.LoadXml(str_Xml);
            XmlElement xe_Session = (XmlElement)obj_Doc.SelectSingleNode("//SESSIONINFO");
            if (xe_Session == null || xe_Session.GetAttribute("TenantName").Length == 0) throw new ArgumentException("No tenant is given.");
            return xe_Session.GetAttribute("TenantName");
        }

        internal static string NewKey()
        {
            ulong ulng_ID = 0;
            UniqueID.Read(ref ulng_ID);
            return ulng_ID.ToString();
        }

        internal static string Text(XmlNode xn_Parent, string str_XPath)
        {
            XmlNode xn_Node = xn_Parent == null ? null : xn_Parent.SelectSingleNode(str_XPath);
            return xn_Node == null ? string.Empty : xn_Node.InnerText.Trim();
        }

        internal static List<XmlElement> Children(XmlNode xn_Parent)
        {
            List<XmlElement> lst_Children = new List<XmlElement>();
            if (xn_Parent == null) return lst_Children;
            foreach (XmlNode xn_Child in xn_Parent.ChildNodes)
            {
                if (xn_Child is XmlElement) lst_Children.Add((XmlElement)xn_Child);
            }
            return lst_Children;
        }
        #endregion
    }
}
