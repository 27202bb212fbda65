// What the platform stand-ins share: running a search or a queue of operations, or creating one entity, in the
// tenant's entity store through the object manager stand-in (OMInterface), as a user of a tenant.
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.PlatformStandIn
{
    /// <summary>What the platform stand-ins share: running a search or a queue of operations as a user of a tenant.</summary>
    internal static class Store
    {
        /// <summary>Runs a search on a type with field filters (field, operator, value[, relationship]); null or error XML.</summary>
        internal static string Search(ulong ulng_UserID, string str_Language, string str_Tenant, string str_Type, string str_Filters, string str_Relationships, ref string str_Result)
        {
            StringBuilder sb_Search = new StringBuilder();
            sb_Search.AppendFormat("<SEARCH><SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}'/>", ALCommon.TrimAndReplaceSpecialChars(str_Tenant),
                ALCommon.TrimAndReplaceSpecialChars(str_Language), ulng_UserID);
            sb_Search.AppendFormat("<TARGETOBJECT>{0}</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>", str_Type);
            sb_Search.Append("<TARGETENTITY>");
            if (!string.IsNullOrEmpty(str_Filters)) sb_Search.Append("<FILTERLIST>").Append(str_Filters).Append("</FILTERLIST>");
            sb_Search.Append(str_Relationships);
            sb_Search.Append("</TARGETENTITY></SEARCH>");
            return new OMInterface(ulng_UserID, str_Language, str_Tenant).GetHierarchialData(sb_Search.ToString(), ref str_Result);
        }

        /// <summary>One FILTER of a search.</summary>
        internal static string Filter(string str_Field, string str_Operator, string str_Value, string str_Relationship)
        {
            return "<FILTER>" + (str_Relationship == null ? "" : "<RELATIONSHIPNAME>" + str_Relationship + "</RELATIONSHIPNAME>")
                + "<EXPRESSION>" + str_Field + "</EXPRESSION><OPERATOR>" + str_Operator + "</OPERATOR><EXPRESSIONVALUE>"
                + ALCommon.TrimAndReplaceSpecialChars(str_Value) + "</EXPRESSIONVALUE><ISCASESENSITIVE>FALSE</ISCASESENSITIVE></FILTER>";
        }

        /// <summary>Runs a queue; null or error XML. The queue comes back as the object manager rewrote it.</summary>
        internal static string Execute(ulong ulng_UserID, string str_Language, string str_Tenant, OperationQueue obj_Queue, ref string str_QueueXml)
        {
            str_QueueXml = obj_Queue.Xml;
            return new OMInterface(ulng_UserID, str_Language, str_Tenant).Execute(ref str_QueueXml);
        }

        /// <summary>Creates one entity from its XML; null or error XML, and the stored entity (its new key included).</summary>
        internal static string Create(ulong ulng_UserID, string str_Language, string str_Tenant, string str_EntityXml, ref string str_Stored)
        {
            OperationQueue obj_Queue = new OperationQueue(true);
            Operation obj_Operation = new Operation("ENTITY", "CREATEDATA");
            obj_Operation.AddParameter("INPUTXML", str_EntityXml);
            obj_Queue.AddOperation(obj_Operation);
            string str_QueueXml = null;
            string str_Error = Execute(ulng_UserID, str_Language, str_Tenant, obj_Queue, ref str_QueueXml);
            if (str_Error != null) return str_Error;
            XmlDocument xDoc_Queue = new XmlDocument();
            xDoc_Queue.LoadXml(str_QueueXml);
            XmlNode xn_Input = xDoc_Queue.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']");
            str_Stored = xn_Input == null ? str_EntityXml : xn_Input.InnerXml;
            return null;
        }
    }
}
