using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The library's button: a LinkButton that posts back, styled by its UIType. An href put in
    /// Attributes (a script or a URL) replaces the postback link.
    /// </summary>
    public class ALButton : LinkButton
    {
        /// <summary>The looks of an ALButton.</summary>
        public enum ALButtonType
        {
            Normal,
            LinkButton,
            LargeButton,
            ALLinkButton,
            ALButton,
            ALImageButton
        }

        /// <summary>The look of the button; Normal when unset.</summary>
        public ALButtonType UIType
        {
            get { return ViewState["UIType"] == null ? ALButtonType.Normal : (ALButtonType)ViewState["UIType"]; }
            set { ViewState["UIType"] = value; }
        }

        /// <summary>The tenant whose theme the button uses.</summary>
        public string TenantName
        {
            get { return (string)ViewState["TenantName"] ?? string.Empty; }
            set { ViewState["TenantName"] = value; }
        }

        /// <summary>The tooltip of the button.</summary>
        public string ButtonToolTip
        {
            get { return ToolTip; }
            set { ToolTip = value; }
        }

        /// <summary>The css class of a small button's background; used when CssClass is empty.</summary>
        public string SmallButtonBackgroundCss
        {
            get { return (string)ViewState["SmallButtonBackgroundCss"] ?? string.Empty; }
            set { ViewState["SmallButtonBackgroundCss"] = value; }
        }

        /// <summary>Renders the css class from UIType when none is set.</summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(CssClass))
            {
                CssClass = !string.IsNullOrEmpty(SmallButtonBackgroundCss) ? SmallButtonBackgroundCss : "AL" + UIType.ToString();
            }
            base.AddAttributesToRender(writer);
        }

        /// <summary>Writes a plain link when Attributes holds an href.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (Attributes["href"] == null)
            {
                base.Render(writer);
                return;
            }
            if (string.IsNullOrEmpty(CssClass))
            {
                CssClass = !string.IsNullOrEmpty(SmallButtonBackgroundCss) ? SmallButtonBackgroundCss : "AL" + UIType.ToString();
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, Attributes["href"]);
            if (!string.IsNullOrEmpty(ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText(Text);
            writer.RenderEndTag();
        }
    }
}
