using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>The search pane of the left bar: shows the visible search sections of its pane as links.</summary>
    [ToolboxData("<{0}:Search runat=server></{0}:Search>")]
    public class Search : WebControl
    {
        /// <summary>The name of the pane in the task-pane configuration.</summary>
        public string SearchPaneName { get; set; }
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
            PaneRenderer.Render(writer, InputXML, InputXMLType, "ALSearchPane");
        }
    }
}
