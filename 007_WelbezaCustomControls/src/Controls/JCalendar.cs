using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A date field: a text box showing the date (Text) and a hidden field holding it as
    /// "day month year" with the English month name (HiddenText). Client script JCalendar_Change
    /// fills the hidden field from the typed date; both values come back on postback.
    /// </summary>
    public class JCalendar : WebControl, IPostBackDataHandler
    {
        /// <summary>The tenant the calendar belongs to.</summary>
        public string TenantName { get; set; }

        /// <summary>The format the shown date is written in.</summary>
        public string DateFormat
        {
            get { return (string)ViewState["DateFormat"] ?? string.Empty; }
            set { ViewState["DateFormat"] = value; }
        }

        /// <summary>The date as shown.</summary>
        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        /// <summary>The date as "day month year", e.g. "5 March 2020".</summary>
        public string HiddenText
        {
            get { return (string)ViewState["HiddenText"] ?? string.Empty; }
            set { ViewState["HiddenText"] = value; }
        }

        /// <summary>"READONLY" shows the date without letting it be changed.</summary>
        public string DisplayType
        {
            get { return (string)ViewState["DisplayType"] ?? string.Empty; }
            set { ViewState["DisplayType"] = value; }
        }

        /// <summary>Asks the page for the posted values.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        /// <summary>Writes the text box and the hidden field.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            bool bln_ReadOnly = string.Compare(DisplayType, "READONLY", true) == 0;
            writer.Write("<input type=\"text\" name=\"" + UniqueID + "\" id=\"" + ClientID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Text) + "\"" +
                (bln_ReadOnly ? " readonly=\"readonly\"" : " onchange=\"JCalendar_Change(this, '" + ClientID + "_Hidden')\"") +
                (string.IsNullOrEmpty(DateFormat) ? "" : " title=\"" + HttpUtility.HtmlAttributeEncode(DateFormat) + "\"") + " />");
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "$Hidden\" id=\"" + ClientID + "_Hidden\" value=\"" + HttpUtility.HtmlAttributeEncode(HiddenText) + "\" />");
        }

        /// <summary>Takes the posted date.</summary>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string str_Text = postCollection[UniqueID];
            string str_Hidden = postCollection[UniqueID + "$Hidden"];
            if (str_Text == null || string.Compare(DisplayType, "READONLY", true) == 0) return false;
            bool bln_Changed = str_Text != Text || (str_Hidden ?? "") != HiddenText;
            Text = str_Text;
            HiddenText = str_Hidden ?? "";
            return bln_Changed;
        }

        /// <summary>No change event is raised.</summary>
        public void RaisePostDataChangedEvent()
        {
        }
    }
}
