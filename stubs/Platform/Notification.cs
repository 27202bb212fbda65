// Stand-in for the platform's notification builders and notification engine: a stamped notification is recorded as a
// NOTIFICATION entity in the tenant's entity store (its XML, type, recipients); nothing is sent.
using System;
using System.Collections.Generic;
using System.Text;

namespace Welbeza
{
    /// <summary>E-mail priority.</summary>
    public enum PriorityType
    {
        NORMAL,
        Low,
        HIGH
    }

    /// <summary>The e-mail channel of a notification: priority, read receipt and recipients.</summary>
    public class EmailChannel
    {
        private PriorityType enm_Priority;
        private bool bln_ReadReceipt;
        private StringBuilder sb_Recipients = new StringBuilder();

        public EmailChannel(PriorityType Priority, bool ReadReceipt)
        {
            enm_Priority = Priority;
            bln_ReadReceipt = ReadReceipt;
        }

        /// <summary>A recipient by e-mail address.</summary>
        public void AddRecipient(string RecipientType, string EmailAddress)
        {
            sb_Recipients.AppendFormat("<RECIPIENT Type=\"{0}\"><EMAILID>{1}</EMAILID></RECIPIENT>", RecipientType, ALCommon.TrimAndReplaceSpecialChars(EmailAddress));
        }

        /// <summary>A recipient by user or group id.</summary>
        public void AddRecipient(string RecipientType, string RecipientID, bool IsGroup)
        {
            sb_Recipients.AppendFormat("<RECIPIENT Type=\"{0}\"><{1}>{2}</{1}></RECIPIENT>", RecipientType, IsGroup ? "GROUPID" : "USERID", ALCommon.TrimAndReplaceSpecialChars(RecipientID));
        }

        /// <summary>A recipient by e-mail address with a display name and a reply address.</summary>
        public void AddRecipient(string RecipientType, string EmailAddress, string DisplayName, string ReplyTo)
        {
            AddRecipient(RecipientType, EmailAddress);
        }

        internal string Xml
        {
            get
            {
                return "<CHANNEL Type=\"EMAIL\" Priority=\"" + enm_Priority + "\" ReadReceipt=\"" + bln_ReadReceipt.ToString().ToUpper() + "\">"
                    + sb_Recipients + "</CHANNEL>";
            }
        }
    }

    /// <summary>Builds the XML of a notification for the notification engine.</summary>
    public class NotificationHelper
    {
        private string str_TypeID;
        private string str_SenderID;
        private List<EmailChannel> lst_Channels = new List<EmailChannel>();
        private string str_Message;
        private string str_Subject;
        private StringBuilder sb_Links = new StringBuilder();

        public NotificationHelper(ulong UserID, string Language, string TenantName)
        {
            str_SenderID = UserID.ToString();
        }

        public void Init(string NotificationTypeID, string SenderID)
        {
            str_TypeID = NotificationTypeID;
            if (!string.IsNullOrEmpty(SenderID)) str_SenderID = SenderID;
        }

        public void AddChannel(EmailChannel Channel) { lst_Channels.Add(Channel); }
        public void AddMessage(string MessageXml) { str_Message = MessageXml; }
        public void AddSubject(string SubjectXml) { str_Subject = SubjectXml; }

        public void AddLink(string LinkName, string LinkUrl)
        {
            sb_Links.AppendFormat("<LINK Name=\"{0}\">{1}</LINK>", ALCommon.TrimAndReplaceSpecialChars(LinkName), ALCommon.TrimAndReplaceSpecialChars(LinkUrl));
        }

        /// <summary>The notification's XML; an error where the type or a recipient is missing.</summary>
        public string GetNotificationXML(ref string NotificationXml)
        {
            if (string.IsNullOrEmpty(str_TypeID) || lst_Channels.Count == 0)
            {
                return ALEngineError.PrepareErrorXML("A notification needs a type and a channel.");
            }
            StringBuilder sb_Xml = new StringBuilder();
            sb_Xml.AppendFormat("<NOTIFICATION TypeID=\"{0}\" SenderID=\"{1}\"><CHANNELCOLLECTION>", str_TypeID, str_SenderID);
            foreach (EmailChannel obj_Channel in lst_Channels) sb_Xml.Append(obj_Channel.Xml);
            sb_Xml.Append("</CHANNELCOLLECTION>");
            sb_Xml.Append(Markup(str_Subject, "SUBJECT")).Append(Markup(str_Message, "MESSAGE"));
            sb_Xml.Append("<LINKCOLLECTION>").Append(sb_Links).Append("</LINKCOLLECTION></NOTIFICATION>");
            NotificationXml = sb_Xml.ToString();
            return null;
        }

        private static string Markup(string str_Value, string str_Element)
        {
            if (string.IsNullOrEmpty(str_Value)) return "<" + str_Element + "/>";
            return str_Value.TrimStart().StartsWith("<") ? str_Value : "<" + str_Element + ">" + ALCommon.TrimAndReplaceSpecialChars(str_Value) + "</" + str_Element + ">";
        }
    }
}

namespace Welbeza.Services.Engines.NotificationEngine
{
    using Welbeza.PlatformStandIn;

    /// <summary>The notification engine: records each stamped notification as a NOTIFICATION entity.</summary>
    public class NotificationEngine
    {
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;

        public NotificationEngine(ulong UserID, string Language, string TenantName)
        {
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        /// <summary>Records a notification; returns null or error XML.</summary>
        public string StampNotification(string NotificationXml)
        {
            string str_Stored = null;
            return Store.Create(ulng_UserID, str_Language, str_TenantName, "<NOTIFICATION><STAMPEDON>" + DateTime.Now.ToString("s") + "</STAMPEDON><STATUS>Recorded</STATUS><NOTIFICATIONXML>"
                + NotificationXml + "</NOTIFICATIONXML></NOTIFICATION>", ref str_Stored);
        }
    }
}
