<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register Assembly="Welbeza.CustomControls" Namespace="Welbeza.CustomControls" TagPrefix="Welbeza" %>
<%@ Import Namespace="Welbeza.Solutions.Facade.CommonFacade" %>
<script runat="server">
    // A form page: FormFacade gives the input XML of the form FormName (Project) for the Form control, new or with the data
    // of the stored entity ProjectID; Save turns the posted values into the entity's data XML.
    private FormFacade Facade()
    {
        FormFacade obj_Facade = new FormFacade(Request.QueryString["SessionID"] ?? "1", Request.QueryString["UserID"] ?? "102",
            Request.QueryString["TenantName"] ?? "Acme", Request.QueryString["Language"] ?? "English");
        obj_Facade.FormName = Request.QueryString["FormName"] ?? "Project";
        obj_Facade.ConfigurationXMLType = "XMLPath";
        return obj_Facade;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (IsPostBack) return;
        string str_Mode = "CREATE", str_Data = null, str_Input;
        string str_ProjectID = Request.QueryString["ProjectID"];
        if (!string.IsNullOrEmpty(str_ProjectID))
        {
            string str_Search = "<SEARCH><TARGETOBJECT>PROJECT</TARGETOBJECT><SEARCHALLFACETS>TRUE</SEARCHALLFACETS><TARGETENTITY><FILTERLIST><FILTER>"
                + "<FIELDNAME>PROJECTID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>" + Server.HtmlEncode(str_ProjectID) + "</FIELDVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>";
            Message.Text = new SearchConfiguration("1", "102", "Acme", "English").GetHierarchialData(str_Search, ref str_Data);
            str_Mode = "EDIT";
        }
        System.Collections.Generic.List<ObjectInfo> lst_Objects;
        Message.Text += Facade().GetFormInputXML(str_Mode, str_Data, out str_Input, out lst_Objects);
        ProjectForm.InputXML = str_Input;
        ViewState["Mode"] = str_Mode;
    }

    protected void Save_Click(object sender, EventArgs e)
    {
        string str_Data;
        Message.Text = Facade().GetFormDataXML((string)ViewState["Mode"], "DATAFIELD", ProjectForm, null, out str_Data);
        DataXml.Text = Server.HtmlEncode(str_Data);
    }
</script>
<asp:Content ContentPlaceHolderID="Welbeza_LeftBarContentPlaceHolder" runat="server">
    <Welbeza:TaskPane ID="Tasks" runat="server" TaskPaneName="Projects" SelectedSectionName="New project" />
    <Welbeza:Search ID="Find" runat="server" SearchPaneName="Find" SelectedSectionName="Find a project" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Welbeza_MainContentPlaceHolder" runat="server">
    <Welbeza:Form ID="ProjectForm" runat="server" />
    <asp:Button ID="Save" runat="server" Text="Save" OnClick="Save_Click" />
    <p><asp:Label ID="Message" runat="server" EnableViewState="false" /></p>
    <pre id="DataXml"><asp:Literal ID="DataXml" runat="server" EnableViewState="false" /></pre>
</asp:Content>
