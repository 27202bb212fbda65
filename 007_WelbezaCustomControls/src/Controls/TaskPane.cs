using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The task pane of the left bar: shows the visible sections of its pane (the TaskPanes XML that
    /// LeftPaneFacade gives) as links, the selected one marked.
    /// </summary>
    [ToolboxData("<{0}:TaskPane runat=server></{0}:TaskPane>")]
    public class TaskPane : WebControl
    {
        /// <summary>The name of the pane in the task-pane configuration.</summary>
        public string TaskPaneName { get; set; }
        /// <summary>The name of the section of the current page.</summary>
        public string SelectedSectionName { get; set; }
        /// <summary>The tenant of the pages the links go to.</summary>
        public string TenantName { get; set; }
        /// <summary>How InputXML is given: "InnerXML" (the XML itself) or "XMLPath" (the path of its file).</summary>
        public string InputXMLType { get; set; }
        /// <summary>The TaskPanes XML, or the path of its file.</summary>
        public string InputXML { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            PaneRenderer.Render(writer, InputXML, InputXMLType, "ALTaskPane");
        }
    }

    /// <summary>Writes the visible sections of a TaskPanes XML as lists of links.</summary>
    internal static class PaneRenderer
    {
        internal static void Render(HtmlTextWriter writer, string str_InputXML, string str_InputXMLType, string str_CssClass)
        {
            if (string.IsNullOrEmpty(str_InputXML)) return;
            XmlDocument xd_Panes = new XmlDocument();
            if (string.Compare(str_InputXMLType, "XMLPath", true) == 0) xd_Panes.Load(str_InputXML);
            else xd_Panes.LoadXml(str_InputXML);
            foreach (XmlElement xe_Pane in xd_Panes.SelectNodes("TaskPanes/TaskPane[@Visible='True']"))
            {
                writer.Write("<div class=\"" + str_CssClass + "\"><div class=\"" + str_CssClass + "Title\">");
                writer.WriteEncodedText(xe_Pane.GetAttribute("TaskPaneName"));
                writer.Write("</div><ul>");
                foreach (XmlElement xe_Section in xe_Pane.SelectNodes("TaskPaneDetails/Section"))
                {
                    if (string.Compare(xe_Section.GetAttribute("Visible"), "FALSE", true) == 0) continue;
                    bool bln_Selected = string.Compare(xe_Section.GetAttribute("Selected"), "TRUE", true) == 0;
                    writer.Write(bln_Selected ? "<li class=\"Selected\">" : "<li>");
                    writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(xe_Section.GetAttribute("URL")) + "\">");
                    writer.WriteEncodedText(xe_Section.GetAttribute("SectionName"));
                    writer.Write("</a></li>");
                }
                writer.Write("</ul></div>");
            }
        }
    }
}
