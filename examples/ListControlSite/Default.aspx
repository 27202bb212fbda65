<%@ Page Language="C#" %>
<%@ Register Assembly="Welbeza.CustomControls" Namespace="Welbeza.CustomControls" TagPrefix="Welbeza" %>
<script runat="server">
    // Hosts one ListControl on SampleList.xml (passed as XML text) and reports its events.
    protected void Page_Load(object sender, EventArgs e)
    {
        List1.SessionID = Session.SessionID;
        if (!IsPostBack)
        {
            List1.InputType = Welbeza.CustomControls.ListControl.SourceType.InnerXML;
            List1.Source = System.IO.File.ReadAllText(Server.MapPath("~/SampleList.xml"));
        }
    }

    protected override void OnPreRenderComplete(EventArgs e)
    {
        // The list's field checks run in the browser before the XML is shown.
        ShowXml.OnClientClick = "if (!" + List1.ValidationJavaScriptFunction + ") return false;";
        base.OnPreRenderComplete(e);
    }

    protected void List1_Next(object sender, EventArgs e) { EventLog.Text += "Next;"; }
    protected void List1_Previous(object sender, EventArgs e) { EventLog.Text += "Previous;"; }
    protected void List1_Sort(object sender, EventArgs e) { EventLog.Text += "Sort;"; }

    protected void List1_DeleteRows(object sender, string str_RecordIDs)
    {
        EventLog.Text += "DeleteRows:" + str_RecordIDs + ";";
    }

    protected void ShowXml_Click(object sender, EventArgs e)
    {
        SourceXml.Text = Server.HtmlEncode(List1.Source);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>ListControl example</title></head>
<body>
<form id="form1" runat="server">
    <Welbeza:ListControl ID="List1" runat="server" TenantName="Acme" ThemeName="Default" AcrossPageSelection="true" InBuiltActions="Editable"
        OnNext="List1_Next" OnPrevious="List1_Previous" OnSort="List1_Sort" OnonDeleteRowsClick="List1_DeleteRows" />
    <asp:Button ID="ShowXml" runat="server" Text="Show XML" OnClick="ShowXml_Click" />
    <p>Events: <asp:Label ID="EventLog" runat="server" EnableViewState="false" /></p>
    <pre id="SourceXml"><asp:Literal ID="SourceXml" runat="server" EnableViewState="false" /></pre>
</form>
</body>
</html>
