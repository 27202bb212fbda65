/*
 * Rebuilds the list control's child tree on each run and works out which list event the current
 * request carries. It clears the containers, adds hidden postback buttons wired to drag-drop,
 * paging, asset and record handlers, and adds preview markup and popup windows chosen by the
 * InBuiltActions mode. On a postback it reads __EVENTTARGET and __EVENTARGUMENT to act on the
 * event: it removes and renumbers rows in the source XML on delete, flags a source change on add
 * or import, parses drag-drop moves, moves CurrentPage for the paging buttons, or falls back to
 * sorting or CheckForSourceChange. The result is kept in the ViewState keys ToDisable,
 * SourceChange, PrevStartPosition and PrevEndPosition and in a local event name, which are all
 * handed to ListRender. Sort hyperlinks are rebuilt only on postbacks that did not change the
 * source, and the shared client script include is registered last.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Xsl;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Welbeza.Solutions;

namespace Welbeza.CustomControls
{
    #region[...List Control Class declaration...]

    /// <summary>
    /// ListControl class
    /// </summary>
    public partial class ListControl : CustomControls.SquareBlankSection
    {
        #region[...CreateChildControls...]

        /// <summary>
        /// CreateChildControls() method in ListControl
        /// </summary>
        protected override void CreateChildControls()
        {
            // Event name handed to ListRender at the end; it stays empty unless a branch below
            // sets it to "DragDrop", "Next", "Last", "First", "Previous" or "Sort".
            string strEvent = "";

            // Every collection is emptied first so that each run starts from an empty tree and no
            // control is added twice when the tree is built again.
            Controls.Clear();
            StartTagContainer.Controls.Clear();
            HeaderContainer.Controls.Clear();
            ItemContainer.Controls.Clear();
            FooterContainer.Controls.Clear();
            EndTagContainer.Controls.Clear();

            // Per-request flags are reset here; ImportEvent becomes true only in the import
            // branch, and DragDropEvent becomes "Row" or "Column" only in the drag-drop branch.
            this.ImportEvent = false;
            DragDropEvent = "";

            // m_Source and m_Destination stay 0 unless the drag-drop branch parses new positions
            // from the event argument.
            m_UIType = "";
            m_Destination = 0;
            m_Source = 0;


            // New iterator placeholders are made on every run; they get their IDs near the end of
            // this method, after the event has been decoded.
            m_upperIterators = new Control();
            m_bottomIterators = new Control();

            #region[...Common Hidden controls between Display and input XML...]

            // Opens a hidden div whose id embeds ClientID, so each list instance gets its own; the
            // "</div>" literal added after the mode-specific hidden buttons closes it.
            Controls.Add(new LiteralControl("<div id='Div_Hidden_" + this.ClientID + "' style='visibility: hidden; display:none;'>"));

            // Its ID is built from ClientID, and the drag-drop branch below finds this button by
            // checking __EVENTTARGET for "HiddenButton_" + ClientID + "_Drag_Drop_Div".
            HiddenDragDropBtn = new ALButton();
            HiddenDragDropBtn.ID = "HiddenButton_" + this.ClientID + "_Drag_Drop_Div";
            HiddenDragDropBtn.Click += new EventHandler(List_DragDrop);
            base.Controls.Add(HiddenDragDropBtn);

            // The four paging buttons use this.ID rather than ClientID, because the paging branch
            // splits the target on '$' and compares its last segment with ID + "_List_Upper…";
            // e.g. target "ctl00$List1$List1_List_UpperFirst" gives the segments "List1" and
            // "List1_List_UpperFirst".
            Hidden_FirstBtn = new ALButton();
            Hidden_FirstBtn.ID = this.ID + "_List_UpperFirst";
            Hidden_FirstBtn.Click += new EventHandler(FirstIterator_Click);
            base.Controls.Add(Hidden_FirstBtn);

            Hidden_PreviousBtn = new ALButton();
            Hidden_PreviousBtn.ID = this.ID + "_List_UpperPrevious";
            Hidden_PreviousBtn.Click += new EventHandler(PreviousIterator_Click);
            base.Controls.Add(Hidden_PreviousBtn);

            Hidden_NextBtn = new ALButton();
            Hidden_NextBtn.ID = this.ID + "_List_UpperNext";
            Hidden_NextBtn.Click += new EventHandler(NextIterator_Click);
            base.Controls.Add(Hidden_NextBtn);

            Hidden_LastBtn = new ALButton();
            Hidden_LastBtn.ID = this.ID + "_List_UpperLast";
            Hidden_LastBtn.Click += new EventHandler(LastIterator_Click);
            base.Controls.Add(Hidden_LastBtn);

            // This button is added in every InBuiltActions mode, unlike the record buttons below.
            HiddenManageAssetDoneButton = new ALButton();
            HiddenManageAssetDoneButton.ID = "HiddenButton_" + this.ClientID + "_ManageAssetDoneButton";
            HiddenManageAssetDoneButton.Click += new System.EventHandler(ListControl_ManageAssetDoneButtonClick);
            base.Controls.Add(HiddenManageAssetDoneButton);

            #endregion

            #region[...Hidden controls for Popup or Editable mode...] 

            // Popup and Editable both get add, delete, import and export buttons, but only
            // Editable wires server Click handlers for add and import; in Popup mode those
            // postbacks are seen only through the target checks further down.
            if ((this.InBuiltActions == InBuiltActionMode.Popup) || (this.InBuiltActions == InBuiltActionMode.Editable))
            {
                // Instantiate hidden controls for Add, Delete, Import and Export
                HiddenAddRecordBtn = new ALButton();
                // The "_AddSeriesRecord" suffix is what the postback branch matches with Contains
                // to flag a source change.
                HiddenAddRecordBtn.ID = "HiddenButton_" + this.ClientID + "_AddSeriesRecord";

                // In Editable mode handle the _AddSeriesRecord event
                if (this.InBuiltActions == InBuiltActionMode.Editable)
                {
                    HiddenAddRecordBtn.Click += new System.EventHandler(HiddenAddRecordDone_Click);
                }

                base.Controls.Add(HiddenAddRecordBtn);

                // No Click handler is attached; deletion is carried out below by matching
                // "_DeleteRecord" in __EVENTTARGET and reading the row orders from
                // __EVENTARGUMENT.
                HiddenDeleteRecordBtn = new ALButton();
                HiddenDeleteRecordBtn.ID = "HiddenButton_" + this.ClientID + "_DeleteRecord";
                base.Controls.Add(HiddenDeleteRecordBtn);

                HiddenImportRecordBtn = new ALButton();
                // The "_ImportSeriesRecord" suffix is matched below to set ImportEvent and
                // SourceChange, in whichever mode the postback arrives.
                HiddenImportRecordBtn.ID = "HiddenButton_" + this.ClientID + "_ImportSeriesRecord";

                // In Editable mode handle the _ImportSeriesRecord event
                if (this.InBuiltActions == InBuiltActionMode.Editable)
                {
                    HiddenImportRecordBtn.Click += new System.EventHandler(HiddenImportRecordBtn_Click);
                }

                base.Controls.Add(HiddenImportRecordBtn);

                HiddenExportRecordBtn = new ALButton();
                HiddenExportRecordBtn.ID = "HiddenButton_" + this.ClientID + "_ExportSeriesRecord";
                base.Controls.Add(HiddenExportRecordBtn);
            }
            else if (this.InBuiltActions == InBuiltActionMode.ReadOnly)
            {
                // ReadOnly gets only the export button and the edit-done button, and only the
                // edit-done button has a server handler; in any other mode none of these record
                // buttons is created.
                HiddenExportRecordBtn = new ALButton();
                HiddenExportRecordBtn.ID = "HiddenButton_" + this.ClientID + "_ExportSeriesRecord";
                base.Controls.Add(HiddenExportRecordBtn);

                HiddenEditRecordsBtn = new ALButton();
                HiddenEditRecordsBtn.ID = "HiddenButton_" + this.ClientID + "_EditDoneSeriesRecords";
                HiddenEditRecordsBtn.Click += new System.EventHandler(HiddenEditRecordsBtn_Click);
                base.Controls.Add(HiddenEditRecordsBtn);
            }
            #endregion

            // A fresh ALSolutionCommon instance is created on every run and stored in the field,
            // replacing any earlier one.
            ALSolutionCommonObj = new ALSolutionCommon();

            Controls.Add(new LiteralControl("</div>"));

            StringBuilder strbuild = new StringBuilder(25);

            // Hover preview box: an outer div, hidden at first, whose onmouseout calls HidePreview
            // with this.ID, around an inner box styled with PopupBodyBK; both ids embed this.ID.
            strbuild.Append("<div id='Div_ViewPreviewMouseOver_" + this.ID + "' style='display: none; z-index:1' onmouseout='HidePreview(\"" + this.ID + "\")'>");
            strbuild.Append("<div id='Div_ViewPreviewInnerBox_" + this.ID + "' class='PopupBodyBK'>");
            strbuild.Append("</div></div>");

            this.Controls.Add(new LiteralControl(strbuild.ToString()));
            #region [...Popup or Editable...]
            // Only Popup mode emits the inline action strip, a hidden absolutely positioned table
            // whose Edit and Delete links call HandleInBuiltEditClick and HandleInBuiltDeleteClick
            // with this.ID.
            if (this.InBuiltActions == InBuiltActionMode.Popup)
            {
                StringBuilder strTemp = new StringBuilder(20);

                // Only {0} appears in the format string, so the div id becomes
                // "Div_InbuiltActions_" followed by this.ID.
                strTemp.AppendFormat("<div id='Div_InbuiltActions_{0}' style='position: absolute; visibility: hidden; display: none; width:50px; height:20px;'>" +
                "<table style=\"width: 100%;\" cellpadding=\"0\" cellspacing=\"0\" onmouseover=\"ClearTimeoutHandle();\" onmouseout=\"HideActionDiv();\" >" +
                "<tr style=\"width: 100%;\">", this.ID, this.ID, this.ID);

                strTemp.AppendFormat("<td>");
                strTemp.Append("<img src=\"");
                // Theme image paths follow "/" + TenantName + "/App_Themes/" + ThemeName +
                // "/images/…"; e.g. tenant "T1" with theme "Blue" gives
                // "/T1/App_Themes/Blue/images/BoxInlineCorLeft.gif".
                strTemp.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/BoxInlineCorLeft.gif");
                strTemp.Append("\" style=\"border: 0px;\" alt=\"\" title=\"LeftCorner\" onmouseover=\"ClearTimeoutHandle();\"/>");
                strTemp.AppendFormat("</td>");

                strTemp.AppendFormat("<td style=\"width: 100%; white-space:nowrap;\" class=\"BoxInLineBk\">");
                strTemp.Append("<img src=\"");
                strTemp.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/spacer.gif");
                strTemp.Append("\" style=\"width:2px; height:1px;\" alt=\"\" onmouseover=\"ClearTimeoutHandle();\"/>");

                // The link runs client script through a javascript: href, passing this.ID as a
                // quoted string argument.
                strTemp.Append("<a href=\"javascript:HandleInBuiltEditClick('" + this.ID + "');");
                strTemp.Append("\" >");
                strTemp.Append("<img src=\"");
                strTemp.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/ico_edit.gif");
                strTemp.Append("\" style=\"border: 0px;\" alt=\"Edit\" onmouseover=\"ClearTimeoutHandle();\"/>");
                strTemp.Append("</a>");

                // Spacer images only add horizontal gaps (2px, 3px, 2px) between the corner pieces
                // and the icons.
                strTemp.Append("<img src=\"");
                strTemp.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/spacer.gif");
                strTemp.Append("\" style=\"width:3px; height:1px;\" alt=\"\" onmouseover=\"ClearTimeoutHandle();\"/>");

                strTemp.Append("<a href=\"javascript:HandleInBuiltDeleteClick('" + this.ID + "');");
                strTemp.Append("\" >");
                strTemp.Append("<img src=\"");
                strTemp.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/ico_Delete_Small.gif");
                strTemp.Append("\" style=\"border: 0px;\" alt=\"Delete\" onmouseover=\"ClearTimeoutHandle();\"/>");
                strTemp.Append("</a>");

                strTemp.Append("<img src=\"");
                strTemp.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/spacer.gif");
                strTemp.Append("\" style=\"width:2px; height:1px;\" alt=\"\" onmouseover=\"ClearTimeoutHandle();\"/>");
                strTemp.AppendFormat("</td>");

                strTemp.AppendFormat("<td>");
                strTemp.Append("<img src=\"");
                strTemp.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/BoxInlineCorRight.gif");
                strTemp.Append("\" style=\"border: 0px;\" alt=\"\" title=\"RightCorner\" onmouseover=\"ClearTimeoutHandle();\"/>");
                strTemp.AppendFormat("</td>");

                strTemp.Append("</tr></table></div>");

                // The finished strip is added as one literal, so its markup renders exactly as
                // built here.
                this.Controls.Add(new LiteralControl(strTemp.ToString()));
                strTemp.Remove(0, strTemp.Length);
            }
            #endregion

            //Code Added for Thumbnail
            //PopUp to Show Image
            ThumbnailPopupWindow = new ALPopupControl();
            // The thumbnail popup is created in every mode with a transparent layout; it holds an
            // img with no src whose id is ClientID + "_ThumbnailImg".
            ThumbnailPopupWindow.ID = this.ID + "_ThumbnailPopupWindow";
            ThumbnailPopupWindow.TenantName = this.TenantName;
            ThumbnailPopupWindow.DisplayLayout = eDisplayLayout.Transperant;
            ThumbnailPopupWindow.Controls.Add(new LiteralControl("<img id=\"" + this.ClientID + "_ThumbnailImg\"/>"));
            this.Controls.Add(ThumbnailPopupWindow);
            
            //End of the code Added for Thumbnail

            #region [...Instantiate(Popup window dialog) hidden controls for Add, Manage and View Assets and Edit...]
            if (this.InBuiltActions == InBuiltActionMode.Popup)
            {
                //Instantiate(Popup window dialog) hidden controls for Add, Manage and View Assets
                InBuiltAddPopupWindow = new ALPopupControl();
                // In Popup mode the add and edit windows take their size from PopupWidth and
                // PopupHeight, while the import, export, manage and view windows use fixed sizes.
                InBuiltAddPopupWindow.ID = this.ID + "_InBuiltAddPopupWindow";
                InBuiltAddPopupWindow.TenantName = this.TenantName;
                InBuiltAddPopupWindow.ShowDimmer = true;
                InBuiltAddPopupWindow.CaptionText = this.AddPopupTitle;
                InBuiltAddPopupWindow.PopupWidth = this.PopupWidth;
                InBuiltAddPopupWindow.PopupHeight = this.PopupHeight;
                InBuiltAddPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                // The dimmer iframe literal is added just before the first dimmed popup window,
                // and each mode branch adds it once.
                this.Controls.Add(new LiteralControl("<iframe id='Dimmerframe' class='dimmer' style='position: absolute; display: none;'></iframe>"));
                this.Controls.Add(InBuiltAddPopupWindow);
            
                //---------Code added for edit popup window-----
                InBuiltEditPopupWindow = new ALPopupControl();
                InBuiltEditPopupWindow.ID = this.ID + "_InBuiltEditPopupWindow";
                InBuiltEditPopupWindow.TenantName = this.TenantName;
                InBuiltEditPopupWindow.ShowDimmer = true;
                InBuiltEditPopupWindow.CaptionText = this.EditPopupTitle;
                InBuiltEditPopupWindow.PopupWidth = this.PopupWidth;
                InBuiltEditPopupWindow.PopupHeight = this.PopupHeight;
                InBuiltEditPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                this.Controls.Add(InBuiltEditPopupWindow);
                //---------Code Added for edit popup window-----

                InBuiltImportPopupWindow = new ALPopupControl();
                InBuiltImportPopupWindow.ID = this.ID + "_InBuiltImportPopupWindow";
                InBuiltImportPopupWindow.TenantName = this.TenantName;
                InBuiltImportPopupWindow.ShowDimmer = true;
                // Import and export captions come from Localization.GetString for the tenant,
                // while the manage and view asset captions are literal English text.
                InBuiltImportPopupWindow.CaptionText = Localization.GetString("ALResource", this.TenantName, "ImportRecords_Shared");
                InBuiltImportPopupWindow.PopupWidth = 700;
                InBuiltImportPopupWindow.PopupHeight = 250;
                // The import window shows no close icon; the add, edit and export windows keep the
                // default.
                InBuiltImportPopupWindow.ShowCloseIcon = false;
                InBuiltImportPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                this.Controls.Add(InBuiltImportPopupWindow);

                InBuiltExportPopupWindow = new ALPopupControl();
                InBuiltExportPopupWindow.ID = this.ID + "_InBuiltExportPopupWindow";
                InBuiltExportPopupWindow.TenantName = this.TenantName;
                InBuiltExportPopupWindow.ShowDimmer = true;
                InBuiltExportPopupWindow.CaptionText = Localization.GetString("ALResource", this.TenantName, "ExportRecords_Shared");
                InBuiltExportPopupWindow.PopupWidth = 500;
                InBuiltExportPopupWindow.PopupHeight = 150;
                InBuiltExportPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                // The export window's NavigateURL is only "#".
                InBuiltExportPopupWindow.NavigateURL = "#";
                this.Controls.Add(InBuiltExportPopupWindow);

                ManageAssetsPopupWindow = new ALPopupControl();
                ManageAssetsPopupWindow.ID = this.ID + "_ManageAssetsPopupWindow";
                ManageAssetsPopupWindow.TenantName = this.TenantName;
                ManageAssetsPopupWindow.ShowDimmer = true;
                ManageAssetsPopupWindow.CaptionText = "Manage Assets";
                ManageAssetsPopupWindow.PopupWidth = 510;
                ManageAssetsPopupWindow.PopupHeight = 150;
                ManageAssetsPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                this.Controls.Add(ManageAssetsPopupWindow);

                ViewAssetsPopupWindow = new ALPopupControl();
                ViewAssetsPopupWindow.ID = this.ID + "_ViewAssetsPopupWindow";
                ViewAssetsPopupWindow.TenantName = this.TenantName;
                ViewAssetsPopupWindow.ShowDimmer = true;
                ViewAssetsPopupWindow.CaptionText = "View Assets";
                ViewAssetsPopupWindow.PopupWidth = 510;
                ViewAssetsPopupWindow.PopupHeight = 150;
                ViewAssetsPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                this.Controls.Add(ViewAssetsPopupWindow);
            }
            else if (this.InBuiltActions == InBuiltActionMode.Editable)
            {
                // Editable mode builds the same windows as Popup except that there is no edit
                // window, and Manage Assets is larger here (810×500 against 510×150).
                InBuiltAddPopupWindow = new ALPopupControl();
                InBuiltAddPopupWindow.ID = this.ID + "_InBuiltAddPopupWindow";
                InBuiltAddPopupWindow.TenantName = this.TenantName;
                InBuiltAddPopupWindow.ShowDimmer = true;
                InBuiltAddPopupWindow.CaptionText = this.AddPopupTitle;
                InBuiltAddPopupWindow.PopupWidth = this.PopupWidth;
                InBuiltAddPopupWindow.PopupHeight = this.PopupHeight;
                InBuiltAddPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                this.Controls.Add(new LiteralControl("<iframe id='Dimmerframe' class='dimmer' style='position: absolute; display: none;'></iframe>"));
                this.Controls.Add(InBuiltAddPopupWindow);

                InBuiltImportPopupWindow = new ALPopupControl();
                InBuiltImportPopupWindow.ID = this.ID + "_InBuiltImportPopupWindow";
                InBuiltImportPopupWindow.TenantName = this.TenantName;
                InBuiltImportPopupWindow.ShowDimmer = true;
                InBuiltImportPopupWindow.CaptionText = Localization.GetString("ALResource", this.TenantName, "ImportRecords_Shared");
                InBuiltImportPopupWindow.PopupWidth = 700;
                InBuiltImportPopupWindow.PopupHeight = 250;
                InBuiltImportPopupWindow.ShowCloseIcon = false;
                InBuiltImportPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                this.Controls.Add(InBuiltImportPopupWindow);

                InBuiltExportPopupWindow = new ALPopupControl();
                InBuiltExportPopupWindow.ID = this.ID + "_InBuiltExportPopupWindow";
                InBuiltExportPopupWindow.TenantName = this.TenantName;
                InBuiltExportPopupWindow.ShowDimmer = true;
                InBuiltExportPopupWindow.CaptionText = Localization.GetString("ALResource", this.TenantName, "ExportRecords_Shared");
                InBuiltExportPopupWindow.PopupWidth = 500;
                InBuiltExportPopupWindow.PopupHeight = 150;
                InBuiltExportPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                InBuiltExportPopupWindow.NavigateURL = "#";
                this.Controls.Add(InBuiltExportPopupWindow);

                ManageAssetsPopupWindow = new ALPopupControl();
                ManageAssetsPopupWindow.ID = this.ID + "_ManageAssetsPopupWindow";
                ManageAssetsPopupWindow.TenantName = this.TenantName;
                ManageAssetsPopupWindow.ShowDimmer = true;
                ManageAssetsPopupWindow.CaptionText = "Manage Assets";
                ManageAssetsPopupWindow.PopupWidth = 810;
                ManageAssetsPopupWindow.PopupHeight = 500;
                ManageAssetsPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                this.Controls.Add(ManageAssetsPopupWindow);

                ViewAssetsPopupWindow = new ALPopupControl();
                ViewAssetsPopupWindow.ID = this.ID + "_ViewAssetsPopupWindow";
                ViewAssetsPopupWindow.TenantName = this.TenantName;
                ViewAssetsPopupWindow.ShowDimmer = true;
                ViewAssetsPopupWindow.CaptionText = "View Assets";
                ViewAssetsPopupWindow.PopupWidth = 510;
                ViewAssetsPopupWindow.PopupHeight = 150;
                ViewAssetsPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                this.Controls.Add(ViewAssetsPopupWindow);
            }
            else if (this.InBuiltActions == InBuiltActionMode.ReadOnly)
            {
                {
                    // ReadOnly builds only the export and view-assets windows, matching the export
                    // button created for this mode above.
                    InBuiltExportPopupWindow = new ALPopupControl();
                    InBuiltExportPopupWindow.ID = this.ID + "_InBuiltExportPopupWindow";
                    InBuiltExportPopupWindow.TenantName = this.TenantName;
                    InBuiltExportPopupWindow.ShowDimmer = true;
                    InBuiltExportPopupWindow.CaptionText = Localization.GetString("ALResource", this.TenantName, "ExportRecords_Shared");
                    InBuiltExportPopupWindow.PopupWidth = 500;
                    InBuiltExportPopupWindow.PopupHeight = 150;
                    InBuiltExportPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                    InBuiltExportPopupWindow.NavigateURL = "#";
                    // The dimmer iframe is added here too, so read-only lists get the same dimmer
                    // element as the other modes.
                    this.Controls.Add(new LiteralControl("<iframe id='Dimmerframe' class='dimmer' style='position: absolute; display: none;'></iframe>"));

                    this.Controls.Add(InBuiltExportPopupWindow);
                    ViewAssetsPopupWindow = new ALPopupControl();
                    ViewAssetsPopupWindow.ID = this.ID + "_ViewAssetsPopupWindow";
                    ViewAssetsPopupWindow.TenantName = this.TenantName;
                    ViewAssetsPopupWindow.ShowDimmer = true;
                    ViewAssetsPopupWindow.CaptionText = "View Assets";
                    ViewAssetsPopupWindow.PopupWidth = 510;
                    ViewAssetsPopupWindow.PopupHeight = 150;
                    ViewAssetsPopupWindow.DisplayLayout = eDisplayLayout.Normal;
                    this.Controls.Add(ViewAssetsPopupWindow);
                }
            }
            #endregion

            // Postbacks are decoded straight from the request form fields that ASP.NET sets for
            // __doPostBack, so the event is known while the child tree is being built.
            if (Page.IsPostBack == true)
            {
                //Handle Delete Click
                string target;
                string EventArgument;
                target = Page.Request.Params.Get("__EVENTTARGET");
                EventArgument = Page.Request.Params.Get("__EVENTARGUMENT");

                if (target != null)
                {

                    // Delete: the argument holds ';'-separated Order values of the rows to remove,
                    // e.g. "2;5"; Contains matching also accepts longer targets that embed this
                    // suffix.
                    if (target.Contains(this.ClientID + "_DeleteRecord"))//event occurred for _DeleteRecord
                    {
                        string[] strArray = EventArgument.Split(';');
                        if (strArray.Length > 0)
                        {
                            XmlDocument xmlSource = new XmlDocument();
                            // InputType 0 means ViewState["Source"] is a file path whose
                            // "\$ALTENANTNAME$\" segment is swapped for the tenant, e.g.
                            // "Data\$ALTENANTNAME$\list.xml" with tenant "T1" becomes
                            // "Data\T1\list.xml"; otherwise Source holds the XML text itself.
                            if (((int)InputType) == 0)
                            {
                                xmlSource.Load(((string)ViewState["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + this.TenantName + @"\"));
                            }
                            else
                            {
                                xmlSource.LoadXml((string)ViewState["Source"]);
                            }

                            // The source must have a List root with Data/Group beneath it; rows
                            // are Row elements with an Order attribute and Column children keyed
                            // by a Name attribute.
                            XmlNode objRootNode = xmlSource.SelectSingleNode("List");
                            XmlNode objTargetDataNode = objRootNode.SelectSingleNode("Data/Group");
                            XmlNode objTargetRow = null;

                            // The root's TARGETOBJECTPRIMARYKEY attribute names the column whose
                            // value identifies a stored record.
                            string objTargetObjectPrimarykey = ((XmlElement)objRootNode).GetAttribute("TARGETOBJECTPRIMARYKEY");
                            string deletedrecords = null;

                            for (int i = 0; i < strArray.Length; i++)
                            {
                                // Each requested order is looked up separately, and orders with no
                                // matching row are skipped.
                                objTargetRow = FindRowByOrder(objTargetDataNode, strArray[i]);

                                if (objTargetRow != null)
                                {
                                    // Only rows with a non-empty key value are recorded; e.g. with
                                    // DeletedRecords "" and key "17" it becomes "17", and a second
                                    // key "23" makes it "17;23". Rows without a key value are
                                    // removed without any record.
                                    if (objTargetRow.SelectSingleNode("Column [@Name='" + objTargetObjectPrimarykey + "']") != null && objTargetRow.SelectSingleNode("Column [@Name='" + objTargetObjectPrimarykey + "']").InnerText != String.Empty)
                                    {
                                        deletedrecords = ((XmlElement)objRootNode).GetAttribute("DeletedRecords");
                                        if (deletedrecords != String.Empty)
                                        {
                                            deletedrecords = deletedrecords + ";" + objTargetRow.SelectSingleNode("Column [@Name='" + objTargetObjectPrimarykey + "']").InnerText;
                                            ((XmlElement)objRootNode).SetAttribute("DeletedRecords", deletedrecords);
                                        }
                                        else
                                        {
                                            deletedrecords = objTargetRow.SelectSingleNode("Column [@Name='" + objTargetObjectPrimarykey + "']").InnerText;
                                            ((XmlElement)objRootNode).SetAttribute("DeletedRecords", deletedrecords);
                                        }
                                    }
                                    // The row is removed whether or not its key was recorded.
                                    objTargetDataNode.RemoveChild(objTargetRow);
                                }
                            }

                            // Renumbering walks the old order values 1..NumberOfRows, so the root
                            // must carry a numeric NumberOfRows; e.g. 5 rows with orders 2 and 4
                            // deleted leave 1, 3 and 5, which become 1, 2 and 3, and both counts
                            // become 3.
                            int NumberOfRows = Convert.ToInt32(((XmlElement)objRootNode).GetAttribute("NumberOfRows"));
                            int j = 0;
                            XmlNode objTemp = null;

                            for (int i = 1; i <= NumberOfRows; i++)
                            {
                                // Since j never exceeds i, a row renumbered to j cannot be matched
                                // again by a later lookup for a higher i.
                                objTemp = objTargetDataNode.SelectSingleNode("Row [@Order='" + i + "']");
                                if (objTemp != null)
                                {
                                    j++;
                                    if (j != i)
                                        ((XmlElement)objTemp).SetAttribute("Order", j.ToString());
                                }
                            }
                            ((XmlElement)objRootNode).SetAttribute("NumberOfRows", j.ToString());
                            ((XmlElement)objTargetDataNode).SetAttribute("EndRow", j.ToString());

                            ((XmlElement)objRootNode).SetAttribute("SortColumn", "");
                            ((XmlElement)objRootNode).SetAttribute("SortDataType", "");
                            ((XmlElement)objRootNode).SetAttribute("SortOrder", "");

                            // With the sort attributes cleared, the edited XML goes back to where
                            // it came from: the resolved file for InputType 0, or both Source and
                            // OldSource in ViewState for string input.
                            if (((int)InputType) == 0)
                            {
                                xmlSource.Save(((string)ViewState["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + this.TenantName + @"\"));
                            }
                            else
                            {
                                ViewState["Source"] = xmlSource.InnerXml;
                                ViewState["OldSource"] = xmlSource.InnerXml;
                            }
                            // SourceChange = true makes the check after the sort links force a
                            // "First" event, so the list redraws from page one.
                            ViewState["SourceChange"] = true;
                        }
                    }
                    else if (target.Contains(this.ClientID + "_AddSeriesRecord"))
                    {
                        // Add only flags a source change in Popup and Editable modes; the rows
                        // themselves are not touched in this method.
                        if ((this.InBuiltActions == InBuiltActionMode.Popup) || (this.InBuiltActions == InBuiltActionMode.Editable))
                        {
                            ViewState["SourceChange"] = true;
                        }
                    }
                    else if (target.Contains(this.ClientID + "_ImportSeriesRecord"))
                    {
                        // Import sets ImportEvent and SourceChange whatever the InBuiltActions
                        // mode is.
                        ImportEvent = true;

                        ViewState["SourceChange"] = true;
                    }
                    //Code Added for Drag and Drop
                    else if (target.Contains("HiddenButton_" + this.ClientID + "_Drag_Drop_Div"))
                    {
                        // The argument has the form
                        // "source$destination$type$sourceOrder$destinationOrder", optionally
                        // followed by "$AL_LISTCHKBX_SELECTIONS$" and the checkbox selections.
                        if (EventArgument != null)
                        {
                            string strListCheckboxSelections = null;
                            string[] arrEventArgumentSplit = null;
                            if (EventArgument.Contains("$AL_LISTCHKBX_SELECTIONS$"))
                            {

                                // E.g. "3$1$Row$3$1$AL_LISTCHKBX_SELECTIONS$x" splits into
                                // "3$1$Row$3$1" and "x"; the first part is split again on '$', and
                                // only the second piece is kept as the selections.
                                arrEventArgumentSplit = EventArgument.Split(new string[] { "$AL_LISTCHKBX_SELECTIONS$" }, System.StringSplitOptions.None);
                                arrEventArgumentSplit = arrEventArgumentSplit[0].Split('$'); ;
                                strListCheckboxSelections = EventArgument.Split(new string[] { "$AL_LISTCHKBX_SELECTIONS$" }, System.StringSplitOptions.None)[1];
                            }
                            else
                            {
                                arrEventArgumentSplit = EventArgument.Split('$'); ;
                            }

                            // Fields 0 and 1 are the dragged positions, and field 2 is the kind of
                            // drag, compared in upper case.
                            m_Source = Convert.ToInt32(arrEventArgumentSplit[0]);
                            m_Destination = Convert.ToInt32(arrEventArgumentSplit[1]);
                            // Only "ROW", in any letter case, takes the row path; any other kind
                            // is treated as a column move.
                            if (arrEventArgumentSplit[2].ToUpper() == "ROW")
                            {
                                m_EventOccurred = true;
                                m_SourceOrder = Convert.ToInt32(arrEventArgumentSplit[3]);
                                m_DestinationOrder = Convert.ToInt32(arrEventArgumentSplit[4]);
                                m_DragDropType = arrEventArgumentSplit[2].ToUpper();
                                // When HandleDragDrop is set, UpdateSourceXML applies the move
                                // using the raw, not upper-cased, type string; unlike the column
                                // branch, this path does not set SourceChange itself.
                                if (HandleDragDrop)
                                {
                                    UpdateSourceXML(Convert.ToInt32(arrEventArgumentSplit[3]), Convert.ToInt32(arrEventArgumentSplit[4]), arrEventArgumentSplit[2], strListCheckboxSelections);

                                    DragDropEvent = "Row";
                                    strEvent = "DragDrop";
                                }
                                else
                                {
                                    CheckForSourceChange();
                                }
                            }
                            else
                            {
                                m_EventOccurred = true;
                                // HeaderInfo must already be in ViewState from an earlier render,
                                // because column positions are turned into ColumnOrder values
                                // through it.
                                List<Header> arrHeaderInfo = (List<Header>)ViewState["HeaderInfo"];
                                int intSourceIndex;
                                int intDestinationIndex;

                                // The empty loops leave each index at m_Source - 1 or
                                // m_Destination - 1, or at 0 when the value is 1 or less; e.g.
                                // m_Source 3 gives index 2 and m_Source 0 gives index 0.
                                for (intSourceIndex = 0; intSourceIndex < m_Source - 1; intSourceIndex++)
                                { }
                                for (intDestinationIndex = 0; intDestinationIndex < m_Destination - 1; intDestinationIndex++)
                                { }
                                m_SourceOrder = Convert.ToInt32(arrHeaderInfo[intSourceIndex].ColumnOrder);
                                m_DestinationOrder = Convert.ToInt32(arrHeaderInfo[intDestinationIndex].ColumnOrder);
                                m_DragDropType = arrEventArgumentSplit[2].ToUpper();
                                if (HandleDragDrop)
                                {
                                    // A handled column move sets SourceChange, but strEvent stays
                                    // "DragDrop", so the forced "First" reset below is skipped.
                                    UpdateSourceXML(Convert.ToInt32(arrHeaderInfo[intSourceIndex].ColumnOrder), Convert.ToInt32(arrHeaderInfo[intDestinationIndex].ColumnOrder), arrEventArgumentSplit[2], strListCheckboxSelections);
                                    DragDropEvent = "Column";
                                    strEvent = "DragDrop";
                                    ViewState["SourceChange"] = true;
                                }
                                else
                                {
                                    CheckForSourceChange();
                                }
                            }
                        }
                    }
                    //Code Added for Drag and Drop ends here
                    else
                    {
                        // The target is split on '$' so that the second-to-last segment can be
                        // compared with this.ID and the last with this.ID plus a paging suffix; a
                        // target with no '$' has upper bound 0 and drops to the sort or source
                        // checks.
                        string[] arrTarget = target.Split('$');
                        int intUpperEnd = 0;
                        intUpperEnd = arrTarget.GetUpperBound(0);
                        if (intUpperEnd >= 1 && this.ID == arrTarget[intUpperEnd - 1])
                        {
                            if (arrTarget[intUpperEnd] == arrTarget[intUpperEnd - 1] + "_List_UpperNext")
                            {
                                // Total pages is the ceiling of NumberOfRows / PageSize, both
                                // stored in ViewState as strings; e.g. 45 rows with page size 10
                                // gives 45 % 10 = 5, so 4 + 1 = 5 pages, and reaching page 5
                                // disables Next and Last.
                                CurrentPage = CurrentPage + 1;
                                m_EventOccurred = true;
                                int iTotalPages;

                                if (Convert.ToInt32((string)ViewState["NumberOfRows"]) % Convert.ToInt32((string)ViewState["PageSize"]) == 0)
                                    iTotalPages = Convert.ToInt32((string)ViewState["NumberOfRows"]) / Convert.ToInt32((string)ViewState["PageSize"]);
                                else
                                    iTotalPages = (Convert.ToInt32((string)ViewState["NumberOfRows"]) / Convert.ToInt32((string)ViewState["PageSize"])) + 1;

                                if (iTotalPages == CurrentPage)
                                {
                                    ViewState["ToDisable"] = "NextLast";
                                    ViewState["SourceChange"] = false;
                                }
                                else
                                {
                                    ViewState["ToDisable"] = "None";
                                    ViewState["SourceChange"] = false;
                                }

                                // The current window bounds are copied to the Prev keys before
                                // rendering; StartPosition and EndPosition must be boxed ints left
                                // by an earlier render.
                                ViewState["PrevStartPosition"] = (int)ViewState["StartPosition"];
                                ViewState["PrevEndPosition"] = (int)ViewState["EndPosition"];
                                strEvent = "Next";
                                IteratorEvent = true;
                            }
                            else if (arrTarget[intUpperEnd] == arrTarget[intUpperEnd - 1] + "_List_UpperLast")
                            {
                                m_EventOccurred = true;
                                // The last page is counted from NumberOfRows minus TempRows; e.g.
                                // 45 rows, 5 TempRows and page size 10 give 40 / 10 = 4 with no
                                // remainder, so CurrentPage becomes 4.
                                if ((Convert.ToInt32((string)ViewState["NumberOfRows"]) - (int)ViewState["TempRows"]) % Convert.ToInt32((string)ViewState["PageSize"]) == 0)
                                    CurrentPage = (Convert.ToInt32((string)ViewState["NumberOfRows"]) - (int)ViewState["TempRows"]) / Convert.ToInt32((string)ViewState["PageSize"]);
                                else
                                    CurrentPage = ((Convert.ToInt32((string)ViewState["NumberOfRows"]) - (int)ViewState["TempRows"]) / Convert.ToInt32((string)ViewState["PageSize"])) + 1;

                                ViewState["ToDisable"] = "NextLast";
                                ViewState["SourceChange"] = false;
                                ViewState["PrevStartPosition"] = (int)ViewState["StartPosition"];
                                ViewState["PrevEndPosition"] = (int)ViewState["EndPosition"];
                                strEvent = "Last";
                                IteratorEvent = true;
                            }
                            else if (arrTarget[intUpperEnd] == arrTarget[intUpperEnd - 1] + "_List_UpperFirst")
                            {
                                // First always goes to page 1 and disables First and Previous.
                                m_EventOccurred = true;
                                CurrentPage = 1;
                                ViewState["ToDisable"] = "FirstPrevious";
                                ViewState["SourceChange"] = false;
                                ViewState["PrevStartPosition"] = (int)ViewState["StartPosition"];
                                ViewState["PrevEndPosition"] = (int)ViewState["EndPosition"];
                                strEvent = "First";
                                IteratorEvent = true;
                            }
                            else if (arrTarget[intUpperEnd] == arrTarget[intUpperEnd - 1] + "_List_UpperPrevious")
                            {
                                // Previous lowers the page by one and disables First and Previous
                                // only when the new page is 1.
                                m_EventOccurred = true;
                                CurrentPage = CurrentPage - 1;
                                if (CurrentPage == 1)
                                {
                                    ViewState["ToDisable"] = "FirstPrevious";
                                    ViewState["SourceChange"] = false;
                                }
                                else
                                {
                                    ViewState["ToDisable"] = "None";
                                    ViewState["SourceChange"] = false;
                                }
                                ViewState["PrevStartPosition"] = (int)ViewState["StartPosition"];
                                ViewState["PrevEndPosition"] = (int)ViewState["EndPosition"];
                                strEvent = "Previous";
                                IteratorEvent = true;
                            }
                            else if (SortEvent == true)
                            {
                                // A sort returns to page 1 with ToDisable "Check"; this same block
                                // is used whether the target is this control, another control, or
                                // missing.
                                m_EventOccurred = true;
                                CurrentPage = 1;
                                ViewState["ToDisable"] = "Check";
                                ViewState["SourceChange"] = false;
                                ViewState["PrevStartPosition"] = (int)ViewState["StartPosition"];
                                ViewState["PrevEndPosition"] = (int)ViewState["EndPosition"];
                                strEvent = "Sort";
                            }
                            else
                            {
                                // A postback to this control that matches no paging button and is
                                // not a sort is left to CheckForSourceChange.
                                CheckForSourceChange();
                            }
                        }
                        else if (SortEvent == true)
                        {
                            m_EventOccurred = true;
                            CurrentPage = 1;
                            ViewState["ToDisable"] = "Check";
                            ViewState["SourceChange"] = false;
                            ViewState["PrevStartPosition"] = (int)ViewState["StartPosition"];
                            ViewState["PrevEndPosition"] = (int)ViewState["EndPosition"];
                            strEvent = "Sort";
                        }
                        else
                        {
                            CheckForSourceChange();
                        }
                    }
                }
                else if (SortEvent == true)
                {
                    m_EventOccurred = true;
                    CurrentPage = 1;
                    ViewState["ToDisable"] = "Check";
                    ViewState["SourceChange"] = false;
                    ViewState["PrevStartPosition"] = (int)ViewState["StartPosition"];
                    ViewState["PrevEndPosition"] = (int)ViewState["EndPosition"];
                    strEvent = "Sort";
                }
                else
                {
                    // When there is no event target and no sort, CheckForSourceChange decides what
                    // happens.
                    CheckForSourceChange();
                }
            }
            else
            {
                // On the first request the list renders its first page, with ToDisable "Check" and
                // no source change.
                ViewState["ToDisable"] = "Check";
                ViewState["SourceChange"] = false;
                strEvent = "First";
                IteratorEvent = true;
            }

            // A timestamp is taken only for file input with a non-empty, non-null Source, using
            // the same tenant-resolved path as load and save.
            if ((string)ViewState["Source"] != String.Empty && ((int)InputType) == 0 && ((string)ViewState["Source"] != null))
            {
                ViewState["XMLLastWriteTime"] = File.GetLastWriteTime(((string)ViewState["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + this.TenantName + @"\"));
            }

            // The iterator placeholders get their IDs here, from this.ID, before ListRender uses
            // them.
            m_upperIterators.ID = this.ID + "_m_upperIterators";
            m_bottomIterators.ID = this.ID + "_m_bottomIterators";

            // SelectedRowCountAcrossPageCtrl is not created in this method; only its ID is set
            // here.
            SelectedRowCountAcrossPageCtrl.ID = this.ID + "SelectedRowCountAcrossPageCtrl";

            // OldSource and OldInputType are taken after event handling, so a string-input delete
            // has already stored its edited XML.
            ViewState["OldSource"] = (string)ViewState["Source"];
            ViewState["OldInputType"] = InputType;

            // Sort links are rebuilt only on a postback that left the source unchanged and when
            // DisplayHeader is not "No" in any letter case; after a source change, and on first
            // load, they are not built here.
            if (Page.IsPostBack == true && ((bool)ViewState["SourceChange"]) == false && (string.Compare((string)ViewState["DisplayHeader"], "No", true) != 0))
            {
                object objTemp = ViewState["Grouping"];
                // A missing Grouping entry skips the sort links just as true does.
                if (objTemp != null && ((bool)ViewState["Grouping"]) == false)
                {
                    List<Header> arrHeaderInfo = (List<Header>)ViewState["HeaderInfo"];
                    int intHeaderCount = 0;
                    for (int intIndex = 0; intIndex < arrHeaderInfo.Count; intIndex++)
                    {
                        if (arrHeaderInfo[intIndex].ColumnApplySort)
                            intHeaderCount++;
                    }
                    // The array holds only sortable columns; e.g. headers A (sortable), B (not)
                    // and C (sortable) give length 2, with A at 0 and C at 1.
                    ColumnList = new HyperlinkControl[intHeaderCount];
                    for (int intIndex = 0, intTempIndex = 0; intIndex < arrHeaderInfo.Count; intIndex++)
                    {
                        if (arrHeaderInfo[intIndex].ColumnApplySort)
                        {
                            ColumnList[intTempIndex] = new HyperlinkControl();
                            ColumnList[intTempIndex].ID = this.ID + "_Sort_" + arrHeaderInfo[intIndex].ColumnName;
                            // The link shows the header's ColumnValue and uses the column's own
                            // cssColumnHeader when it is set, otherwise cssColumnHeadingSort.
                            ColumnList[intTempIndex].Text = arrHeaderInfo[intIndex].ColumnValue;

                            // Checks if the column have css information given
                            if (arrHeaderInfo[intIndex].cssColumnHeader == "" || String.IsNullOrEmpty(arrHeaderInfo[intIndex].cssColumnHeader))
                                ColumnList[intTempIndex].CssClass = cssColumnHeadingSort;
                            else
                                ColumnList[intTempIndex].CssClass = arrHeaderInfo[intIndex].cssColumnHeader;

                            // CommandName carries the column name, so the shared Sort_Click
                            // handler can tell which column was clicked.
                            ColumnList[intTempIndex].DoEventHandling = true;
                            ColumnList[intTempIndex].CommandName = arrHeaderInfo[intIndex].ColumnName;
                            ColumnList[intTempIndex].Click += new System.EventHandler(Sort_Click);
                            intTempIndex++;

                        }
                    }
                }
            }

            // Any source change other than a drag-drop forces a "First" iterator event, so a
            // delete, add, import or row drag that sets SourceChange takes the list back to page
            // one.
            if (strEvent != "DragDrop" && ((bool)ViewState["SourceChange"]) == true)
            {
                strEvent = "First";
                IteratorEvent = true;
            }

            // With iterators turned off, "All" replaces whatever ToDisable value the event
            // handling chose.
            if (this.EnableIterators == false)
                this.ViewState["ToDisable"] = "All";

            // ListRender gets the final ToDisable string, the SourceChange flag and the event
            // name, so both ViewState keys must hold those types by now.
            ListRender((string)ViewState["ToDisable"], (bool)ViewState["SourceChange"], strEvent);
           
            // The base class builds its own children only after ListRender has filled this
            // control's containers.
            base.CreateChildControls();

            // Register the base common client script file only once
            if (this.Page != null &&
                this.Page.ClientScript.IsClientScriptBlockRegistered("AL_CustomControls_Common") == false &&
                !String.IsNullOrEmpty(this.TenantName))
            {
                // The script URL is built from the tenant and passed through AppendLastModifiedOn;
                // the include is skipped when TenantName is empty, and ASP.NET registers a given
                // include key only once per page.
                this.Page.ClientScript.RegisterClientScriptInclude("AL_CustomControls_Common", ALSolutionCommon.AppendLastModifiedOn("/" + this.TenantName + "/Common/JS/CustomControls_Common.js"));
            }
        }

        /// <summary>
        /// Returns the first Row element under the given node whose Order attribute equals the given value
        /// </summary>
        private static XmlNode FindRowByOrder(XmlNode dataNode, string order)
        {
            // Only direct Row children are searched, and Order is compared as an exact string, so
            // "02" does not match "2"; rows without an Order attribute are skipped, the first
            // match is returned, and null means no row matched.
            foreach (XmlNode row in dataNode.SelectNodes("Row"))
            {
                XmlElement rowElement = row as XmlElement;
                if (rowElement != null && rowElement.HasAttribute("Order") && rowElement.GetAttribute("Order") == order)
                    return row;
            }
            return null;
        }

        #endregion

    }

    #endregion
}
