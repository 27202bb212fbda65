using System;
using System.Web;
using System.Web.UI;

namespace Welbeza.CustomControls
{
    /// <summary>How a popup window is drawn.</summary>
    public enum eDisplayLayout
    {
        Normal,
        Transperant
    }

    /// <summary>
    /// A popup window over the page: a hidden div holding an iframe that loads NavigateURL.
    /// ShowPopupWindowJavascript opens it and ClosePopupJavascript closes it.
    /// </summary>
    public class ALPopupControl : Control, INamingContainer
    {
        #region Properties
        /// <summary>The tenant the popup belongs to.</summary>
        public string TenantName { get; set; }
        /// <summary>How the window is drawn.</summary>
        public eDisplayLayout DisplayLayout { get; set; }
        /// <summary>When true the page behind is dimmed while the window is open.</summary>
        public bool ShowDimmer { get; set; }
        /// <summary>The caption of the window.</summary>
        public string CaptionText { get; set; }
        /// <summary>The width of the window in pixels.</summary>
        public int PopupWidth { get; set; } = 500;
        /// <summary>The height of the window in pixels.</summary>
        public int PopupHeight { get; set; } = 300;
        /// <summary>When true the caption carries a close link.</summary>
        public bool ShowCloseIcon { get; set; } = true;
        /// <summary>The page the window loads when it opens.</summary>
        public string NavigateURL { get; set; }

        /// <summary>Script that opens the window on NavigateURL.</summary>
        public string ShowPopupWindowJavascript
        {
            get
            {
                return "ALPopup_Show('" + ClientID + "', '" + HttpUtility.JavaScriptStringEncode(NavigateURL ?? "") + "', " + PopupWidth + ", " + PopupHeight + ", " + ShowDimmer.ToString().ToLower() + ");";
            }
        }

        /// <summary>Script that closes the window.</summary>
        public string ClosePopupJavascript
        {
            get { return "ALPopup_Close('" + ClientID + "');"; }
        }
        #endregion

        #region Rendering
        /// <summary>Writes the hidden window; it is shown by ShowPopupWindowJavascript.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\" class=\"ALPopup" + DisplayLayout + "\" style=\"display:none;position:absolute;z-index:1000;\">");
            if (DisplayLayout == eDisplayLayout.Normal)
            {
                writer.Write("<div class=\"ALPopupCaption\">" + HttpUtility.HtmlEncode(CaptionText ?? ""));
                if (ShowCloseIcon)
                {
                    writer.Write(" <a href=\"javascript:" + ClosePopupJavascript + "\">X</a>");
                }
                writer.Write("</div>");
            }
            writer.Write("<iframe id=\"" + ClientID + "_Frame\" frameborder=\"0\" style=\"width:100%;height:100%;\"></iframe>");
            RenderChildren(writer);
            writer.Write("</div>");
        }
        #endregion
    }
}
