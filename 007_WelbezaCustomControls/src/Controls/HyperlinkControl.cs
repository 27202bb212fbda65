using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A text link. With DoEventHandling it posts back and raises Click with itself as sender (an
    /// href put in Attributes, e.g. a script that adds the selection, replaces the plain postback);
    /// without it the text is written as plain text.
    /// </summary>
    public class HyperlinkControl : LinkButton
    {
        /// <summary>When true the link posts back and raises Click.</summary>
        public bool DoEventHandling
        {
            get { return ViewState["DoEventHandling"] != null && (bool)ViewState["DoEventHandling"]; }
            set { ViewState["DoEventHandling"] = value; }
        }

        /// <summary>Writes the link, or only its text when DoEventHandling is off.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (DoEventHandling && Attributes["href"] != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, Attributes["href"]);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(Text);
                writer.RenderEndTag();
            }
            else if (DoEventHandling)
            {
                base.Render(writer);
            }
            else
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(Text);
                writer.RenderEndTag();
            }
        }
    }
}
