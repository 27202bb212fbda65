// Stand-in for the platform engines that only the DAM engine (part 002) calls: the user/group engine (UserGroup,
// GroupEngine), audits, event messages, subscription events, the message board and the common cart engine. Each one
// reads and writes the tenant's entity store through the object manager stand-in (OMInterface).
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.UGMEngine
{
    using Welbeza.PlatformStandIn;

    /// <summary>The user engine: whether a user is the tenant's built-in administrator (the user who signs in as Admin).</summary>
    public class UserGroup
    {
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;

        public UserGroup(ulong UserID, string Language, string TenantName)
        {
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        /// <summary>Sets IsAdmin for a user; null, or error XML (IsAdmin false) where the user is not stored.</summary>
        public string IsUserAdmin(ulong UserID, ref bool IsAdmin)
        {
            IsAdmin = false;
            string str_Result = null;
            string str_Error = Store.Search(ulng_UserID, str_Language, str_TenantName, "USER", Store.Filter("USERID", "EQUALTO", UserID.ToString(), null), "", ref str_Result);
            if (str_Error != null) return str_Error;
            XmlDocument xDoc_Users = new XmlDocument();
            xDoc_Users.LoadXml(str_Result);
            XmlNode xn_Login = xDoc_Users.SelectSingleNode("USERCOLLECTION/USER/LOGINNAME");
            if (xn_Login == null) return ALEngineError.PrepareErrorXML("The user " + UserID + " does not exist.");
            IsAdmin = string.Compare(xn_Login.InnerText.Trim(), "Admin", true) == 0;
            return null;
        }
    }

    /// <summary>The group engine: the groups a user belongs to, directly (GROUP_USER) or through parent groups (GROUP_SUBGROUP).</summary>
    public class GroupEngine
    {
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;

        public GroupEngine(ulong UserID, string Language, string TenantName)
        {
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        /// <summary>GROUPCOLLECTION/GROUP{GROUPID, GROUPNAME} for every group of the user and every group above those.</summary>
        public string GetHierarchyForUser(string UserID, ref string GroupCollectionXML)
        {
            Dictionary<string, string> dic_Groups = new Dictionary<string, string>();
            Queue<string> que_Filters = new Queue<string>();
            que_Filters.Enqueue(Store.Filter("USERID", "EQUALTO", UserID, "GROUP_USER"));
            while (que_Filters.Count > 0)
            {
                string str_Result = null;
                string str_Error = Store.Search(ulng_UserID, str_Language, str_TenantName, "GROUP", que_Filters.Dequeue(), "", ref str_Result);
                if (str_Error != null) return str_Error;
                XmlDocument xDoc_Groups = new XmlDocument();
                xDoc_Groups.LoadXml(str_Result);
                foreach (XmlNode xn_Group in xDoc_Groups.SelectNodes("GROUPCOLLECTION/GROUP"))
                {
                    string str_ID = xn_Group.SelectSingleNode("GROUPID").InnerText.Trim();
                    if (dic_Groups.ContainsKey(str_ID)) continue;
                    XmlNode xn_Name = xn_Group.SelectSingleNode("GROUPNAME");
                    dic_Groups[str_ID] = xn_Name == null ? string.Empty : xn_Name.InnerText;
                    que_Filters.Enqueue(Store.Filter("GROUPID", "EQUALTO", str_ID, "GROUP_SUBGROUP"));
                }
            }
            StringBuilder sb_Out = new StringBuilder("<GROUPCOLLECTION>");
            foreach (KeyValuePair<string, string> kvp_Group in dic_Groups)
            {
                sb_Out.AppendFormat("<GROUP><GROUPID>{0}</GROUPID><GROUPNAME>{1}</GROUPNAME></GROUP>", kvp_Group.Key, ALCommon.TrimAndReplaceSpecialChars(kvp_Group.Value));
            }
            GroupCollectionXML = sb_Out.Append("</GROUPCOLLECTION>").ToString();
            return null;
        }
    }
}

namespace Welbeza.Services.Engines.AuditsEngine
{
    using Welbeza.PlatformStandIn;

    /// <summary>The audit engine: each audit log entry is stored as an AUDITLOG entity with its category and action.</summary>
    public class Audits
    {
        private ulong ulng_UserID;
        private ulong ulng_SessionID;
        private string str_Language;
        private string str_TenantName;

        public Audits(ulong UserID, ulong SessionID, string Language, string TenantName)
        {
            ulng_UserID = UserID;
            ulng_SessionID = SessionID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        /// <summary>Stores one &lt;AUDITLOG&gt;; null or error XML. The ref comes back as stored.</summary>
        public string StampAudit(ref string AuditXML, bool IsTransactional, string Category, string Action)
        {
            XmlDocument xDoc_Audit = new XmlDocument();
            xDoc_Audit.LoadXml(AuditXML);
            Stamp(xDoc_Audit.DocumentElement, Category, Action);
            string str_Stored = null;
            string str_Error = Store.Create(ulng_UserID, str_Language, str_TenantName, xDoc_Audit.DocumentElement.OuterXml, ref str_Stored);
            if (str_Error == null) AuditXML = str_Stored;
            return str_Error;
        }

        /// <summary>Stores each AUDITLOG of an &lt;AUDITLOGCOLLECTION&gt;, completed with the fields of its CONFIGURATION; null or error XML.</summary>
        public string StampAuditEx(ref string AuditCollectionXML, bool IsTransactional, string Category, string Action)
        {
            XmlDocument xDoc_Audits = new XmlDocument();
            xDoc_Audits.LoadXml(AuditCollectionXML);
            XmlNode xn_Configuration = xDoc_Audits.DocumentElement.SelectSingleNode("CONFIGURATION");
            OperationQueue obj_Queue = new OperationQueue(IsTransactional);
            foreach (XmlElement xe_Audit in xDoc_Audits.DocumentElement.SelectNodes("*[starts-with(local-name(), 'AUDITLOG')]"))
            {
                XmlElement xe_Entry = xDoc_Audits.CreateElement("AUDITLOG");
                if (xn_Configuration != null)
                {
                    foreach (XmlNode xn_Field in xn_Configuration.ChildNodes) xe_Entry.AppendChild(xn_Field.CloneNode(true));
                }
                foreach (XmlNode xn_Field in xe_Audit.ChildNodes)
                {
                    XmlNode xn_Same = xe_Entry.SelectSingleNode(xn_Field.Name);
                    if (xn_Same != null) xe_Entry.RemoveChild(xn_Same);
                    xe_Entry.AppendChild(xn_Field.CloneNode(true));
                }
                Stamp(xe_Entry, Category, Action);
                Operation obj_Operation = new Operation("ENTITY", "CREATEDATA");
                obj_Operation.AddParameter("INPUTXML", xe_Entry.OuterXml);
                obj_Queue.AddOperation(obj_Operation);
            }
            string str_QueueXml = null;
            return Store.Execute(ulng_UserID, str_Language, str_TenantName, obj_Queue, ref str_QueueXml);
        }

        private void Stamp(XmlElement xe_Audit, string str_Category, string str_Action)
        {
            SetField(xe_Audit, "CATEGORY", str_Category);
            SetField(xe_Audit, "ACTION", str_Action);
            if (xe_Audit.SelectSingleNode("SESSIONID") == null) SetField(xe_Audit, "SESSIONID", ulng_SessionID.ToString());
            XmlElement xe_On = xe_Audit.OwnerDocument.CreateElement("LOGGEDON");
            xe_On.InnerXml = ALBaseEngine.GetCurrentDate();
            xe_Audit.AppendChild(xe_On);
        }

        private static void SetField(XmlElement xe_Parent, string str_Name, string str_Value)
        {
            XmlElement xe_Field = xe_Parent.OwnerDocument.CreateElement(str_Name);
            xe_Field.InnerText = str_Value ?? string.Empty;
            xe_Parent.AppendChild(xe_Field);
        }
    }
}

namespace Welbeza
{
    using Welbeza.PlatformStandIn;

    /// <summary>The real-time event engine: each event is stored as an EVENTMESSAGE entity (application, event, event and parameter XML, time).</summary>
    public class EventMessageEngine
    {
        private ulong ulng_SessionID;
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;

        public EventMessageEngine(ulong SessionID, ulong UserID, string Language, string TenantName)
        {
            ulng_SessionID = SessionID;
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        /// <summary>Stores an event; null or error XML, and the stored event.</summary>
        public string StampEvent(string ApplicationName, string EventName, string EventXml, string ParameterXml, out string OutputXml)
        {
            OutputXml = null;
            StringBuilder sb_Event = new StringBuilder();
            sb_Event.Append("<EVENTMESSAGE>");
            sb_Event.AppendFormat("<APPLICATIONNAME>{0}</APPLICATIONNAME><EVENTNAME>{1}</EVENTNAME>", ALCommon.TrimAndReplaceSpecialChars(ApplicationName), ALCommon.TrimAndReplaceSpecialChars(EventName));
            sb_Event.AppendFormat("<EVENTXML>{0}</EVENTXML><PARAMETERXML>{1}</PARAMETERXML>", ALCommon.TrimAndReplaceSpecialChars(EventXml), ALCommon.TrimAndReplaceSpecialChars(ParameterXml));
            sb_Event.AppendFormat("<SESSIONID>{0}</SESSIONID><USERID>{1}</USERID><STAMPEDON>{2}</STAMPEDON>", ulng_SessionID, ulng_UserID, ALBaseEngine.GetCurrentDate());
            sb_Event.Append("</EVENTMESSAGE>");
            return Store.Create(ulng_UserID, str_Language, str_TenantName, sb_Event.ToString(), ref OutputXml);
        }
    }
}

namespace Welbeza.Services.Engines.SubscriptionEngine
{
    using Welbeza.PlatformStandIn;

    /// <summary>The subscription engine's event log: each EVENTLOG of an EVENTLOGCOLLECTION is stored.</summary>
    public class Event
    {
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;

        public Event(ulong UserID, string Language, string TenantName)
        {
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        /// <summary>Stores the events; null or error XML.</summary>
        public string LogEvent(ref string EventLogCollectionXml)
        {
            XmlDocument xDoc_Events = new XmlDocument();
            xDoc_Events.LoadXml(EventLogCollectionXml);
            OperationQueue obj_Queue = new OperationQueue(true);
            foreach (XmlNode xn_Event in xDoc_Events.SelectNodes("EVENTLOGCOLLECTION/EVENTLOG"))
            {
                Operation obj_Operation = new Operation("ENTITY", "CREATEDATA");
                obj_Operation.AddParameter("INPUTXML", xn_Event.OuterXml);
                obj_Queue.AddOperation(obj_Operation);
            }
            string str_QueueXml = null;
            return Store.Execute(ulng_UserID, str_Language, str_TenantName, obj_Queue, ref str_QueueXml);
        }
    }
}

namespace Welbeza.Services.Engines.MessageBoardEngine
{
    using Welbeza.PlatformStandIn;

    /// <summary>The message board: topics are stored as TOPIC entities at once.</summary>
    public class MessageBoard
    {
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;

        public MessageBoard(ulong UserID, string Language, string TenantName)
        {
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        /// <summary>Stores a &lt;TOPIC&gt;; null or error XML. The ref comes back as stored, with its TOPICID.</summary>
        public string CreateTopic(ref string TopicXml)
        {
            string str_Stored = null;
            string str_Error = Store.Create(ulng_UserID, str_Language, str_TenantName, TopicXml, ref str_Stored);
            if (str_Error == null) TopicXml = str_Stored;
            return str_Error;
        }
    }
}

namespace Welbeza.Services.Engines
{
    using Welbeza.PlatformStandIn;

    /// <summary>
    /// The common cart engine: the user's CART (related to the user through USER_CART) holds digital assets (CART_DIGITALASSET),
    /// collections (CART_COLLECTIONS) and sections (CART_SECTIONS).
    /// </summary>
    public class Cart
    {
        private static readonly string[] arr_CartRelationships = { "CART_DIGITALASSET", "CART_COLLECTIONS", "CART_SECTIONS" };
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;

        public Cart(ulong UserID, string Language, string TenantName)
        {
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        /// <summary>
        /// The user's cart: CARTCOLLECTION/CART{CARTID, REL/ENTITY{fields}} for each relationship the template
        /// (&lt;CARTCONTENTS&gt;&lt;REL&gt;&lt;ENTITY&gt;&lt;FIELD/&gt;...) names, with the fields it names; null when the user has no cart.
        /// </summary>
        public string PasteFromCart(string CartContentsXml, ref string CartXml)
        {
            XmlDocument xDoc_Template = new XmlDocument();
            xDoc_Template.LoadXml(CartContentsXml);
            StringBuilder sb_Relationships = new StringBuilder();
            foreach (XmlNode xn_Rel in xDoc_Template.DocumentElement.ChildNodes)
            {
                if (xn_Rel.NodeType != XmlNodeType.Element) continue;
                sb_Relationships.AppendFormat("<RELATIONSHIP NAME='{0}'>", xn_Rel.Name);
                XmlNode xn_Entity = xn_Rel.FirstChild;
                if (xn_Entity != null && xn_Entity.HasChildNodes)
                {
                    sb_Relationships.Append("<SELECTLIST>");
                    foreach (XmlNode xn_Field in xn_Entity.ChildNodes)
                    {
                        sb_Relationships.AppendFormat("<EXPRESSION><FIELDNAME>{0}</FIELDNAME></EXPRESSION>", xn_Field.Name);
                    }
                    sb_Relationships.Append("</SELECTLIST>");
                }
                sb_Relationships.Append("</RELATIONSHIP>");
            }
            string str_Result = null;
            string str_Error = Store.Search(ulng_UserID, str_Language, str_TenantName, "CART",
                Store.Filter("USERID", "EQUALTO", ulng_UserID.ToString(), "USER_CART"), sb_Relationships.ToString(), ref str_Result);
            if (str_Error != null) return str_Error;
            XmlDocument xDoc_Cart = new XmlDocument();
            xDoc_Cart.LoadXml(str_Result);
            CartXml = xDoc_Cart.SelectSingleNode("CARTCOLLECTION/CART") == null ? null : str_Result;
            return null;
        }

        /// <summary>
        /// Takes out of the user's cart the assets, collections and sections listed
        /// (&lt;CARTCONTENT&gt;&lt;CART_DIGITALASSET&gt;&lt;DIGITALASSET&gt;&lt;DIGITALASSETID/&gt;..., likewise CART_COLLECTIONS, CART_SECTIONS); null or error XML.
        /// </summary>
        public string ClearFromCart(string CartContentXml)
        {
            string str_Result = null;
            string str_Error = Store.Search(ulng_UserID, str_Language, str_TenantName, "CART",
                Store.Filter("USERID", "EQUALTO", ulng_UserID.ToString(), "USER_CART"), "", ref str_Result);
            if (str_Error != null) return str_Error;
            XmlDocument xDoc_Cart = new XmlDocument();
            xDoc_Cart.LoadXml(str_Result);
            XmlNode xn_CartID = xDoc_Cart.SelectSingleNode("CARTCOLLECTION/CART/CARTID");
            if (xn_CartID == null) return ALEngineError.PrepareErrorXML("The user " + ulng_UserID + " has no cart.");

            XmlDocument xDoc_Content = new XmlDocument();
            xDoc_Content.LoadXml(CartContentXml);
            OperationQueue obj_Queue = new OperationQueue(true);
            foreach (string str_Rel in arr_CartRelationships)
            {
                foreach (XmlNode xn_ID in xDoc_Content.DocumentElement.SelectNodes(str_Rel + "/*/*[substring(local-name(), string-length(local-name()) - 1) = 'ID']"))
                {
                    Operation obj_Operation = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    obj_Operation.AddParameter("CONTAINERID", xn_CartID.InnerText.Trim());
                    obj_Operation.AddParameter("CONTAINSID", ALCommon.TrimAndReplaceSpecialChars(xn_ID.InnerText));
                    obj_Operation.AddParameter("RELATIONSHIPNAME", str_Rel);
                    obj_Queue.AddOperation(obj_Operation);
                }
            }
            string str_QueueXml = null;
            return Store.Execute(ulng_UserID, str_Language, str_TenantName, obj_Queue, ref str_QueueXml);
        }
    }
}
