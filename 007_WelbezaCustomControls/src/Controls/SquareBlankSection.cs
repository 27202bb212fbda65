using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A titled section box. A derived control fills the five containers (start tag, header,
    /// items, footer, end tag) and calls base.CreateChildControls(), which adds them in that order,
    /// wrapping the items in a table that carries the section heading.
    /// </summary>
    public class SquareBlankSection : WebControl, INamingContainer
    {
        #region Containers
        /// <summary>Content written before the section table.</summary>
        public Control StartTagContainer = new Control();
        /// <summary>Content of the heading row, after the heading text.</summary>
        public Control HeaderContainer = new Control();
        /// <summary>The section body.</summary>
        public Control ItemContainer = new Control();
        /// <summary>Content written in the footer row.</summary>
        public Control FooterContainer = new Control();
        /// <summary>Content written after the section table.</summary>
        public Control EndTagContainer = new Control();
        #endregion

        #region Properties
        /// <summary>The tenant whose scripts, images and configuration the section uses.</summary>
        public string TenantName
        {
            get { return (string)ViewState["TenantName"] ?? string.Empty; }
            set { ViewState["TenantName"] = value; }
        }

        /// <summary>The theme folder under /&lt;tenant&gt;/App_Themes/.</summary>
        public string ThemeName
        {
            get { return (string)ViewState["ThemeName"] ?? string.Empty; }
            set { ViewState["ThemeName"] = value; }
        }

        /// <summary>The heading text of the section.</summary>
        [DefaultValue("Square Blank Section Control")]
        public string SectionHeading
        {
            get { return (string)ViewState["SectionHeading"] ?? "Square Blank Section Control"; }
            set { ViewState["SectionHeading"] = value; }
        }

        /// <summary>The summary of the section table.</summary>
        public string Summary
        {
            get { return (string)ViewState["Summary"] ?? string.Empty; }
            set { ViewState["Summary"] = value; }
        }

        /// <summary>The css class of the heading text.</summary>
        public string cssHeadingTitle
        {
            get { return (string)ViewState["cssHeadingTitle"] ?? string.Empty; }
            set { ViewState["cssHeadingTitle"] = value; }
        }

        /// <summary>When true the body scrolls within ScrollWidth x ScrollHeight.</summary>
        public bool EnableScrollBar
        {
            get { return ViewState["EnableScrollBar"] != null && (bool)ViewState["EnableScrollBar"]; }
            set { ViewState["EnableScrollBar"] = value; }
        }

        /// <summary>The width of the scrolling body (a css length).</summary>
        public string ScrollWidth
        {
            get { return (string)ViewState["ScrollWidth"] ?? "100%"; }
            set { ViewState["ScrollWidth"] = value; }
        }

        /// <summary>The height of the scrolling body (a css length).</summary>
        public string ScrollHeight
        {
            get { return (string)ViewState["ScrollHeight"] ?? "100%"; }
            set { ViewState["ScrollHeight"] = value; }
        }

        /// <summary>The width of the section (a css length).</summary>
        public string SectionWidth
        {
            get { return (string)ViewState["SectionWidth"] ?? "100%"; }
            set { ViewState["SectionWidth"] = value; }
        }

        /// <summary>The message client script shows when a drag-drop is refused.</summary>
        public string DragDropErrorMessage
        {
            get { return (string)ViewState["DragDropErrorMessage"] ?? string.Empty; }
            set { ViewState["DragDropErrorMessage"] = value; }
        }

        /// <summary>Query string parameters appended to the URLs of the host pages.</summary>
        public string QueryStringParams
        {
            get { return (string)ViewState["QueryStringParams"] ?? string.Empty; }
            set { ViewState["QueryStringParams"] = value; }
        }

        /// <summary>Values put into the $NAME$ placeholders of localized texts.</summary>
        public StringDictionary PlaceHoldersForLocalization { get; set; }
        #endregion

        #region Rendering
        /// <summary>Adds the five containers, the body inside a table headed by SectionHeading.</summary>
        protected override void CreateChildControls()
        {
            Controls.Add(StartTagContainer);
            Controls.Add(new LiteralControl("<table class=\"SquareBlankSection\" cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;\"><tr><td class=\"" +
                System.Web.HttpUtility.HtmlAttributeEncode(cssHeadingTitle) + "\">" + System.Web.HttpUtility.HtmlEncode(SectionHeading)));
            Controls.Add(HeaderContainer);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            Controls.Add(ItemContainer);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            Controls.Add(FooterContainer);
            Controls.Add(new LiteralControl("</td></tr></table>"));
            Controls.Add(EndTagContainer);
        }
        #endregion
    }
}
