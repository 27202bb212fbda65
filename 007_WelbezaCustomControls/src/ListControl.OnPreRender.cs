/*
 * Prepares the list control just before it renders. It points each column header link at a
 * client-side postback script. When rows exist, it counts the writable input columns of each UI
 * type from the header list in view state, and uses those counts to trim surplus controls and to
 * carry input state through import and drag-drop. It then points the action bar links at scripts
 * or popups chosen by the in-built action mode, and registers the tooltip script. Base pre-render
 * runs last, after every attribute has been set.
 */
namespace Welbeza.CustomControls
{
#region Using Directives
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.ComponentModel;
using Welbeza.Solutions;
using Welbeza.CommonTypes;
using Welbeza.DAO.Query;
using Welbeza.Solutions.SolutionsBase.QueryManager;
using Welbeza.Solutions.Crypter;
using XmlPopulater;
#endregion
    public partial class ListControl : SquareBlankSection
    {
        /// <summary>
        /// Runs once per request in the pre-render phase, so the state-management and action-bar
        /// changes act on the control tree exactly as it will be rendered.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            #region Update Column events.
            if (ColumnList != null)
            {
                for (int icount = 0; icount < ColumnList.Length; icount++)
                {
                    // Each header link posts back through ListIteratorPostBack with the column's
                    // UniqueID, a fixed '0' and a selection prefix. For example, SelectionName
                    // "Sel" and ID "List1" give the prefix "Sel_List1_" and a last argument of
                    // "List1".
                    ColumnList[icount].Attributes.Add("href", "javascript:ListIteratorPostBack('" + ColumnList[icount].UniqueID +
                        "','0','" + SelectionName + "_" + this.ID + "_','" + this.ID + "');");
                }
            }
            #endregion

            #region Remove unwanted controls
            // These counters start at zero for every request. If "NumberOfRows" is missing from
            // view state, Convert.ToInt32(null) yields 0, so the whole trimming block is skipped
            // and HeaderList is never read.
            int Count = 0;
            int CountOfTextArea = 0;
            int CountOfCheckBox = 0;
            int CountOfJCalendar = 0;
            int CountOfDropDownList = 0;
            int CountOfButton = 0;
            int CountOfRadioButton = 0;
            int CountOfFileUpload=0;
            //If Rows are available.
            if (Convert.ToInt32(ViewState["NumberOfRows"]) > 0)
            {
                //Get Header information.
                List<Header> HeaderList = (List<Header>)this.ViewState["HeaderInfo"];
                //Checking for the availability of EditBox.
                for (int hCount = 0; hCount < HeaderList.Count; hCount++)
                {
                    // Most input types are counted only when the column is not read-only.
                    // ALButton, DigitalAsset and FileUpload columns are counted whatever their
                    // IsReadOnly flag says.
                    if (string.Compare(HeaderList[hCount].UIType, "EditBox", true) == 0 && !HeaderList[hCount].IsReadOnly)
                        Count++;
                    //Checking for the availability of TextArea.
                    if (string.Compare(HeaderList[hCount].UIType, "TextArea", true) == 0 && !HeaderList[hCount].IsReadOnly)
                        CountOfTextArea++;
                    //Checking for the availability of CheckBox.
                    if (string.Compare(HeaderList[hCount].UIType, "CheckBox", true) == 0 && !HeaderList[hCount].IsReadOnly)
                        CountOfCheckBox++;
                    //Checking for the availability of JCalendar.
                    if (string.Compare(HeaderList[hCount].UIType, "JCalendar", true) == 0 && !HeaderList[hCount].IsReadOnly)
                        CountOfJCalendar++;
                    //Checking for the availability of DropDownList.
                    if (string.Compare(HeaderList[hCount].UIType, "DropDownList", true) == 0 && !HeaderList[hCount].IsReadOnly)
                        CountOfDropDownList++;
                    //Checking for the availability of ALButton.
                    if (string.Compare(HeaderList[hCount].UIType, "ALButton", true) == 0)
                        CountOfButton++;
                    //Checking for the availability of RadioButton.
                    if (string.Compare(HeaderList[hCount].UIType, "RadioButton", true) == 0 && !(HeaderList[hCount].IsReadOnly))
                        CountOfRadioButton++;

                    // A RadioButton column can raise two counters. It adds to CountOfRadioButton
                    // when it is writable, and to CountOfButton when ShowButton is set, whether or
                    // not it is read-only.
                    if (string.Compare(HeaderList[hCount].UIType, "RadioButton", true) == 0)
                    {
                        Boolean showButton = HeaderList[hCount].ShowButton;
                        // Comparing the bool's text with "True", ignoring case, holds exactly when
                        // showButton is true.
                        if (string.Compare(showButton.ToString(), "True", true) == 0)
                            CountOfButton++;
                    }

                    //Checking for the availability of Image.
                    if (string.Compare(HeaderList[hCount].UIType, "DigitalAsset", true) == 0)
                        CountOfButton++;
                    //Checking for the availability of FileUpload.
                    if (string.Compare(HeaderList[hCount].UIType, "FileUpload", true) == 0)
                        CountOfFileUpload++;
                }
                // CountOfButton pools ALButton columns, RadioButton columns with ShowButton, and
                // DigitalAsset columns. For example, headers EditBox (writable), EditBox
                // (read-only), ALButton and DigitalAsset give Count = 1 and CountOfButton = 2.
                RemoveExtraControls(Count, CountOfTextArea, CountOfCheckBox, CountOfJCalendar, CountOfDropDownList, CountOfButton, CountOfRadioButton,CountOfFileUpload);

                #region HandleHandoff in Import Event.

                if (ImportEvent)
                {
                    // Import handling gets every count except CountOfButton, so button-like
                    // columns have no part in it.
                    StateManagementForImport(Count, CountOfTextArea, CountOfCheckBox, CountOfJCalendar, CountOfDropDownList, CountOfRadioButton,CountOfFileUpload);
                }
                #endregion

                #region State Management for DragDrop
                //Index change event.
                if (DragDropEvent == "Row")
                {
                    // Row drag-drop state is restored only when at least one writable input column
                    // exists. FileUpload is not part of this test, so a list whose only inputs are
                    // file uploads does not trigger it, although its count is still passed in.
                    if (Count > 0 || CountOfTextArea > 0 || CountOfCheckBox > 0 || CountOfJCalendar > 0 || CountOfDropDownList > 0 || CountOfRadioButton > 0)
                    {
                        StateManagement(Count, CountOfTextArea, CountOfCheckBox, CountOfJCalendar, CountOfDropDownList, CountOfRadioButton,CountOfFileUpload);
                    }
                }
                else if (DragDropEvent == "Column")
                {
                    // The parameterless overload handles column reordering, and it runs only when
                    // there is more than one column.
                    if (m_ColumnCount > 1)
                    {
                        StateManagement();
                    }
                }
                #endregion
            }
            #endregion


            #region InBuiltActions

            // Popup mode opens add, import and export in popup windows. Add uses the configurable
            // PopupWidth and PopupHeight, while import is fixed at 700 by 250 and export at 500 by
            // 150.
            if (InBuiltActions == InBuiltActionMode.Popup)
            {
                if (ActionBarCtrl != null)
                {
                    // Each popup URL passes through EncodeURLForResponseRedirects before it is
                    // handed to the popup window.
                    InBuiltAddPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(AddRecordUrl);
                    InBuiltAddPopupWindow.PopupWidth = PopupWidth;
                    InBuiltAddPopupWindow.PopupHeight = PopupHeight;
                    // Every popup link first calls HideInBuiltActionDiv, then appends the popup's
                    // own show script.
                    ActionBarCtrl.AddAttributes("AddSeriesRecord", "href", "javascript:HideInBuiltActionDiv(); " + InBuiltAddPopupWindow.ShowPopupWindowJavascript);

                    InBuiltImportPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(ImportRecordUrl);
                    InBuiltImportPopupWindow.PopupWidth = 700;
                    InBuiltImportPopupWindow.PopupHeight = 250;
                    InBuiltImportPopupWindow.ShowCloseIcon = false;
                    ActionBarCtrl.AddAttributes("ImportSeriesRecord", "href", "javascript:HideInBuiltActionDiv(); " + InBuiltImportPopupWindow.ShowPopupWindowJavascript);

                    InBuiltExportPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(ExportRecordUrl);
                    InBuiltExportPopupWindow.PopupWidth = 500;
                    InBuiltExportPopupWindow.PopupHeight = 150;
                    ActionBarCtrl.AddAttributes("ExportSeriesRecord", "href", "javascript:HideInBuiltActionDiv(); " + InBuiltExportPopupWindow.ShowPopupWindowJavascript);
                }
            }
            else if (InBuiltActions == InBuiltActionMode.Editable)
            {
                if (ActionBarCtrl != null)
                {
                    ActionBarCtrl.AddAttributes("DeleteSeriesRecord", "href", DeleteRecordUrl);
                    // In editable mode, add works on the client rather than in a popup.
                    // HandleInBuiltAddClick gets this control's ID, the action bar's ClientID and
                    // NoOfRowsCtrlOrder.
                    ActionBarCtrl.AddAttributes("AddSeriesRecord", "href", "javascript:HandleInBuiltAddClick('" + this.ID + "', '" + ActionBarCtrl.ClientID + "','" + NoOfRowsCtrlOrder + "');");

                    ActionBarCtrl.AddAttributes("CopySeriesRecord", "href", CopyRecordUrl);

                    InBuiltImportPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(ImportRecordUrl);
                    InBuiltImportPopupWindow.PopupWidth = 700;
                    InBuiltImportPopupWindow.PopupHeight = 250;
                    InBuiltImportPopupWindow.ShowCloseIcon = false;
                    // Editable and read-only modes both point export at ExportRecordJSUrl, not at
                    // the export popup that popup mode uses.
                    ActionBarCtrl.AddAttributes("ExportSeriesRecord", "href", ExportRecordJSUrl);
                }
            }
            else if (InBuiltActions == InBuiltActionMode.ReadOnly)
            {
                if (ActionBarCtrl != null)
                {
                    ActionBarCtrl.AddAttributes("ExportSeriesRecord", "href", ExportRecordJSUrl);
                }
            }

            //Download on their own
            if (InBuiltActions == InBuiltActionMode.ReadOnly || InBuiltActions == InBuiltActionMode.Editable)
            {
                if (ActionBarCtrl != null)
                {
                    // AcrossPageSelection is lowercased so the script receives the JavaScript
                    // literal true or false. '$CONTROLID$' is passed through as literal text, and
                    // the selection prefix is built the same way as for the column links.
                    ActionBarCtrl.AddAttributes("BatchDownloadDigitalAssets", "href", "javascript:HandleAllowNoSelectionButton(" +
                          AcrossPageSelection.ToString().ToLower() + ", '$CONTROLID$','"
                          + SelectionName + "_" + this.ID + "_','" + this.ID + "', 'Cnfm_CC_FormCntrl_InBuiltBatchDownload');");
                }
            }

            #endregion

            // The include is registered under a single key, so several ListControl instances on
            // one page add the tooltip script only once.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("ALTooltipClientScript"))
            {
                Page.ClientScript.RegisterClientScriptInclude("ALTooltipClientScript",
                        ALSolutionCommon.AppendLastModifiedOn("/SASMOMJS/ALTooltip.js"));
            }
            
            // Base pre-render is called after all attributes are in place, so whatever it does
            // sees the final control state.
            base.OnPreRender(e);
        }
    }
}
