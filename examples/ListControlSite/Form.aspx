<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register Assembly="Welbeza.CustomControls" Namespace="Welbeza.CustomControls" TagPrefix="Welbeza" %>
<%@ Import Namespace="Welbeza.Solutions.Facade.CommonFacade" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Text" %>
<%@ Import Namespace="System.Xml" %>
<script runat="server">
    // A form page: FormFacade gives the input XML of the form FormName (Project) for the Form control, new or with the data
    // of the stored entity ProjectID (the form's rules take its STATUS); Save turns the posted values into the entity's data
    // XML with the keys of the object list kept across the post-back. With Mode=SEARCH the form is empty and Find searches
    // for what was filled in, listing the projects found.
    private FormFacade Facade()
    {
        FormFacade obj_Facade = new FormFacade(Request.QueryString["SessionID"] ?? "1", Request.QueryString["UserID"] ?? "102",
            Request.QueryString["TenantName"] ?? "Acme", Request.QueryString["Language"] ?? "English");
        obj_Facade.FormName = Request.QueryString["FormName"] ?? "Project";
        obj_Facade.ConfigurationXMLType = "XMLPath";
        return obj_Facade;
    }

    private SearchConfiguration Search()
    {
        return new SearchConfiguration(Request.QueryString["SessionID"] ?? "1", Request.QueryString["UserID"] ?? "102",
            Request.QueryString["TenantName"] ?? "Acme", Request.QueryString["Language"] ?? "English");
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        bool bln_Search = string.Compare(Request.QueryString["Mode"], "SEARCH", true) == 0;
        Save.Visible = !bln_Search;
        FindButton.Visible = bln_Search;
        if (IsPostBack) return;
        string str_Mode = "CREATE", str_Data = null, str_Input;
        string str_ProjectID = Request.QueryString["ProjectID"];
        FormFacade obj_Facade = Facade();
        if (bln_Search)
        {
            str_Mode = "SEARCH";
            obj_Facade.ShowConfiguredFields = true;
        }
        else if (!string.IsNullOrEmpty(str_ProjectID))
        {
            string str_Search = "<SEARCH><TARGETOBJECT>PROJECT</TARGETOBJECT><SEARCHALLFACETS>TRUE</SEARCHALLFACETS><TARGETENTITY><FILTERLIST><FILTER>"
                + "<FIELDNAME>PROJECTID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>" + Server.HtmlEncode(str_ProjectID) + "</FIELDVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>";
            Message.Text = Search().GetHierarchialData(str_Search, ref str_Data);
            str_Mode = "EDIT";
            XmlDocument xd_Data = new XmlDocument();
            xd_Data.LoadXml(str_Data);
            XmlNode xn_Status = xd_Data.SelectSingleNode("PROJECTCOLLECTION/PROJECT/STATUS");
            if (xn_Status != null) obj_Facade.AddRuleDefination("STATUS", xn_Status.InnerText);
        }
        List<ObjectInfo> lst_Objects;
        Message.Text += obj_Facade.GetFormInputXML(str_Mode, str_Data, out str_Input, out lst_Objects);
        ProjectForm.InputXML = str_Input;
        ViewState["Mode"] = str_Mode;
        ViewState["Objects"] = lst_Objects;
    }

    protected void Save_Click(object sender, EventArgs e)
    {
        string str_Data;
        Message.Text = Facade().GetFormDataXML((string)ViewState["Mode"], "DATAFIELD", ProjectForm, (List<ObjectInfo>)ViewState["Objects"], out str_Data);
        DataXml.Text = Server.HtmlEncode(str_Data);
    }

    protected void Find_Click(object sender, EventArgs e)
    {
        string str_Output, str_Search, str_Combination, str_Found = null, str_Projects = null;
        int int_Filters;
        Message.Text = Facade().GetNSearchInputXML("SEARCH", "DATAFIELD", ProjectForm, null, out str_Output, out str_Search, out str_Combination, out int_Filters)
            + Search().GetHierarchialData(str_Search, ref str_Found);
        XmlDocument xd_Found = new XmlDocument();
        xd_Found.LoadXml(str_Found);
        List<string> lst_IDs = new List<string>();
        foreach (XmlNode xn_ID in xd_Found.SelectNodes("PROJECTCOLLECTION/PROJECT/PROJECTID")) lst_IDs.Add(xn_ID.InnerText);
        if (lst_IDs.Count == 0) { Found.Text = "No project found."; return; }
        // The search gives the keys; the projects' names come with a search for those keys.
        Message.Text += Search().GetHierarchialData("<SEARCH><TARGETOBJECT>PROJECT</TARGETOBJECT><TARGETENTITY><FILTERLIST><FILTER><FIELDNAME>PROJECTID</FIELDNAME>"
            + "<OPERATOR>IN</OPERATOR><FIELDVALUE>(" + string.Join(",", lst_IDs.ToArray()) + ")</FIELDVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>", ref str_Projects);
        xd_Found.LoadXml(str_Projects);
        StringBuilder sb_Found = new StringBuilder("<ul>");
        foreach (XmlNode xn_Project in xd_Found.SelectNodes("PROJECTCOLLECTION/PROJECT"))
        {
            sb_Found.Append("<li><a href=\"Form.aspx?ProjectID=" + Server.UrlEncode(xn_Project.SelectSingleNode("PROJECTID").InnerText) + "\">"
                + Server.HtmlEncode(xn_Project.SelectSingleNode("NAME") == null ? string.Empty : xn_Project.SelectSingleNode("NAME").InnerText) + "</a></li>");
        }
        Found.Text = sb_Found.Append("</ul>").ToString();
    }
</script>
<asp:Content ContentPlaceHolderID="Welbeza_LeftBarContentPlaceHolder" runat="server">
    <Welbeza:TaskPane ID="Tasks" runat="server" TaskPaneName="Projects" SelectedSectionName="New project" />
    <Welbeza:Search ID="Find" runat="server" SearchPaneName="Find" SelectedSectionName="Find a project" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Welbeza_MainContentPlaceHolder" runat="server">
    <Welbeza:Form ID="ProjectForm" runat="server" />
    <asp:Button ID="Save" runat="server" Text="Save" OnClick="Save_Click" />
    <asp:Button ID="FindButton" runat="server" Text="Find" OnClick="Find_Click" />
    <p><asp:Label ID="Message" runat="server" EnableViewState="false" /></p>
    <pre id="DataXml"><asp:Literal ID="DataXml" runat="server" EnableViewState="false" /></pre>
    <asp:Literal ID="Found" runat="server" EnableViewState="false" />
</asp:Content>
