<%@ Page Language="C#" MasterPageFile="~/Site.master" %>
<%@ Register Assembly="Welbeza.CustomControls" Namespace="Welbeza.CustomControls" TagPrefix="Welbeza" %>
<%@ Import Namespace="Welbeza.Solutions.Facade.DAMFacade" %>
<script runat="server">
    // A check-in page: DAM_CheckIn makes a job of the uploaded file (the Original rendition) for the section with the
    // path given, and moves it to the cataloger; the page also tells whether the cataloger service runs.
    private DAM_CheckIn Facade()
    {
        return new DAM_CheckIn(Request.QueryString["SessionID"] ?? "1", Request.QueryString["UserID"] ?? "102",
            Request.QueryString["TenantName"] ?? "Acme", Request.QueryString["Language"] ?? "English");
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        CatalogerState.Text = Facade().IsServiceRunning("Cataloger") ? "running" : "not running";
    }

    protected void CheckIn_Click(object sender, EventArgs e)
    {
        if (!Upload.HasFile) { Message.Text = "Choose a file."; return; }
        DAM_CheckIn obj_CheckIn = Facade();
        string str_Saved = System.IO.Path.GetTempFileName();
        Upload.SaveAs(str_Saved);
        string str_Files = "<UploadedFiles><File RenditionType=\"Original\" NTFSFolder=\"Originals\" SavedFilePath=\"" + Server.HtmlEncode(str_Saved) + "\">"
            + Server.HtmlEncode(System.IO.Path.GetFileName(Upload.FileName)) + "</File></UploadedFiles>";
        string str_JobPath = null, str_Folders = null;
        Message.Text = obj_CheckIn.PrepareJob("", new System.Xml.XPath.XPathDocument(new System.IO.StringReader(str_Files)).CreateNavigator(),
            ref str_JobPath, ref str_Folders, null, null, true, SectionPath.Text);
        if (string.IsNullOrEmpty(Message.Text)) Message.Text = obj_CheckIn.MoveJob(str_JobPath, ref str_Folders) ?? "Job " + System.IO.Path.GetFileName(str_JobPath.Replace('\\', '/')) + " handed to the cataloger.";
        Message.Text = Server.HtmlEncode(Message.Text);
    }
</script>
<asp:Content ContentPlaceHolderID="Welbeza_LeftBarContentPlaceHolder" runat="server">
    <Welbeza:TaskPane ID="Tasks" runat="server" TaskPaneName="Projects" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Welbeza_MainContentPlaceHolder" runat="server">
    <p>Cataloger: <asp:Label ID="CatalogerState" runat="server" /></p>
    <p>Section path: <asp:TextBox ID="SectionPath" runat="server" Text="/Marketing" /></p>
    <p><asp:FileUpload ID="Upload" runat="server" /> <asp:Button ID="CheckIn" runat="server" Text="Check in" OnClick="CheckIn_Click" /></p>
    <p><asp:Label ID="Message" runat="server" EnableViewState="false" /></p>
</asp:Content>
