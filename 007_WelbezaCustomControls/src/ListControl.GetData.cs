namespace Welbeza.CustomControls
{
    #region "References"

    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Xml.XPath;
    using System.Text;
    using System.IO;
    using System.Globalization;
    using System.Collections.Generic;

    using Welbeza;
    using Welbeza.Solutions;

    #endregion

    /// <summary>
    /// Shows the List Control Markup
    /// </summary>
    public partial class ListControl: SquareBlankSection 
    {
        /// <summary>
        /// Appends one group's rows, with Order values StartPosition through EndPosition inclusive,
        /// to ItemContainer. HeaderInfo supplies one entry per data column in display order, and
        /// its objFormat settings get default values written back during formatting, so later rows
        /// and later calls see them. SelectionType "CheckBox" or "RadioButton" adds a leading
        /// selection cell. ControlCount and RowNumber are passed by ref and each grow by one for
        /// every shown row, so a caller that renders several groups in turn gets continuous row
        /// numbers and control slots. A Row with Order StartPosition must exist under the group
        /// path.
        /// </summary>
        private void GetData(ref List<Header> HeaderInfo, 
                             XPathNavigator nav, 
                             int StartPosition, 
                             int EndPosition, 
                             string DataHeight, 
                             string SelectionType,
                             int GroupLevel,
                             ref int ControlCount,
                             ref int RowNumber)

        {
            
            // CultureInformation must be a valid culture name, because the CultureInfo constructor
            // throws otherwise. Despite the variable name, this culture goes to every numeric,
            // float, currency and date formatting call below, not only the decimal ones.
            CultureInfo objCultureForDecimal = new CultureInfo(this.CultureInformation);
            StringWriter sWriter = null;
            // Holds the keys ("ClientID_ColumnName") of suggestion-box cache blocks already
            // written during this call. A shared per-column cache block is therefore emitted once
            // per group, even though the column appears in every row.
            List<string> objListHTML = new List<string>();
            // Holds whichever editable control is about to receive validation script;
            // SetValidationJavaScript takes it by ref, so each control is first copied into this
            // local variable.
            WebControl editBox;
            // Buttons used only by the TREEVIEW case; they are rendered straight to markup through
            // a StringWriter and are never added to ItemContainer.
            ALButton objMsBtn = null;
            ALButton objRemoveBtn = null;
            ALButton objRemoveAllBtn = null;
            // Width and height shared by the IMAGE, IMAGEURL and DIGITALASSET cases. Each of those
            // cases reassigns both before use, from the cell's attribute or from the header's
            // CtrlHeight and CtrlWidth.
            int intHeight = 0;
            int intWidth = 0;
            // Target-object key parsed for each DIGITALASSET cell; 0 means no usable key and leads
            // to the asset button being disabled.
            ulong TargetObjectID = 0;
            // Parsed cell amount used only to decide negative highlighting in the NUMBER, FLOAT
            // and CURRENCY cases. It is reassigned only when a cell holds a value, so an empty
            // cell is tested against the last value parsed earlier in this call, or 0 if nothing
            // has been parsed yet.
            decimal decimalValue = 0;
            // Selection mode of the TREEVIEW header being rendered; it decides whether the Remove
            // All link is added next to the Remove link.
            string strSelectionMode = null;
            // Group value with spaces turned into underscores. "NONE" in any case marks ungrouped
            // rows and changes how selection names and drag-and-drop row IDs are built.
            string strGroupValue = "";
            // Despite its name, this holds the PERCENTDONE bar's CSS class, not a row class.
            string strCssDataRow = null;
            string strGroupDisabled = null;
            string strCssColumnData = null;
            // URL of the digital asset thumbnail handler. It is built the first time a
            // DIGITALASSET cell has no image path, and that cell also emits a hidden input holding
            // it; once set, the null check keeps later cells in this call from emitting the input
            // again.
            string DigitalAssetHandlerURL = null;
            string strDigitalAssetID = null;
            string strGroupMsg = null;
            // Scratch string: it first holds the dotted-window row ID passed to List_mouseover,
            // and later the View or Manage Assets popup URL.
            string strALLinkPopUpWindow = null;
            string strRowID = null;

            // The single markup buffer for the whole call. Every writer below appends to it and
            // empties it with Remove(0, Length) right after flushing its content into a
            // LiteralControl.
            StringBuilder sbHTML = new StringBuilder();
            // Created per row to hold that row's XPath, then cleared and reused as scratch text
            // for the image tooltip handlers.
            StringBuilder objIDGroup = null;
            // Path prefix to rows inside nested groups; it is built once and reused for every row
            // lookup.
            StringBuilder objAllColIDGroup = new StringBuilder();
            // Becomes "TRUE" when the row's selection checkbox must be disabled; it is reset to
            // null at the start of each row.
            string strInfo = null;

            // Repeats "Group/" once per nesting level. GroupLevel 2 gives "Group/Group/", so rows
            // are found at Group/Group/Row [@Order='n'] below nav; GroupLevel 0 leaves the prefix
            // empty, so rows sit directly under nav.
            for (int i = 0; i < GroupLevel ; i++)
            { 
                objAllColIDGroup.Append("Group/"); 
            }

            // Finds the first row of the range. XPath returns the first match in document order
            // across every group on this path, so Order values are expected to be unique within
            // the document. A null result makes the MoveToParent call below throw.
            XPathNavigator tmpinfo = nav.SelectSingleNode(objAllColIDGroup.ToString() + "Row [@Order='" + StartPosition + "']");
            // Climbs GroupLevel steps from the row. With GroupLevel 1 it lands on the row's Group,
            // and with 2 on the outer Group. With 0 it stays on the row itself, whose attributes
            // are then read as the group settings.
            for (int i = 0; i < GroupLevel; i++)
            { 
                tmpinfo.MoveToParent(); 
            }

            // GetAttribute returns an empty string, not null, when the attribute is absent, so the
            // ToUpper calls made on these values later do not fail for ungrouped data.
            strGroupValue = tmpinfo.GetAttribute("Value", "").Replace(' ', '_');
            // Text written into the placeholder row that replaces each row whose DisplayStatus is
            // NO. The group node is passed along with the names of the ID and text attributes.
            strGroupMsg = Welbeza.Localization.GetString("ALResource", TenantName, "GroupErrorMessageID", "GroupErrorMessage", (string)null, tmpinfo);
            // When this is "TRUE" in any case, every row's selection checkbox in the range is
            // disabled, whatever the row's own IsDisabled says.
            strGroupDisabled = tmpinfo.GetAttribute("IsDisabled", "");

            // Group-level CSS overrides for that placeholder row. They are stored in instance
            // fields, so an override set by one group stays in force for later groups that set
            // none.
            if (tmpinfo.GetAttribute("cssGroupErrorMessageRow", "") != "")
            {
                cssGroupErrorMessageRow = tmpinfo.GetAttribute("cssGroupErrorMessageRow", "");
            }
            if (tmpinfo.GetAttribute("cssGroupErrorMessageText", "") != "")
            {
                cssGroupErrorMessageText = tmpinfo.GetAttribute("cssGroupErrorMessageText", "");
            }

            // Control-wide selection event name and script. They are used for checkbox rows that
            // do not carry their own SelectionEvent and SelectionJavascript pair. Either may be
            // null, and each use checks for that first.
            string strEventHandlingType = (string)this.ViewState["SelectionEvent"];
            string strEventHandler = (string)this.ViewState["SelectionJavascript"];
            tmpinfo = null;

            string strImageName = null;
            string strTooltipText = "";
            // Counts every Order position in the range, including positions whose row is missing
            // or hidden, and drives the alternating row class. Example: Orders 1 to 4 with Order 2
            // hidden give counters 0, 2 and 3 to the shown rows, so they get the first, first and
            // second classes.
            int iRowCntr = 0;
            // StartPosition is a by-value parameter that serves as the loop variable. It advances
            // once per position whether or not a row was found there.
            while (StartPosition <= EndPosition)
            {
                objIDGroup = new StringBuilder();
                strInfo = null;
                // Concatenation turns the StringBuilder prefix into text, giving for example
                // "Group/Row [@Order='7']" when GroupLevel is 1.
                objIDGroup.Append(objAllColIDGroup + "Row [@Order='" + StartPosition + "']");
                XPathNavigator iterator = nav.SelectSingleNode(objIDGroup.ToString());

                string strRowStatus = "";
                // strInfo is set from the group flag before the row is examined, so the row's own
                // IsDisabled value cannot later undo a group-wide disable.
                if (strGroupDisabled.ToUpper() == "TRUE")
                { 
                    strInfo = "TRUE"; 
                }

                // When no row has this Order, nothing is written for the position, and RowNumber
                // and ControlCount stay unchanged.
                if (iterator != null)
                {

                    // A row whose DisplayStatus is NO in any case is replaced by the group message
                    // row. Rows without the attribute are shown.
                    if (iterator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                    {
                        // Cleared for every shown row, so a deleted state from the previous row
                        // cannot mark this row's cells.
                        IsRowDeleted = false;
                        //Set Row Color based on the Alternate Row css given
                        if (EnableDragDrop == false && EnableDoubleClickDragDrop == false)
                        {
                            // With highlighting on, the class follows the row's StatusValue only
                            // when the row also has a non-empty IsChanged attribute. Alternation
                            // is not applied on this path, so every unchanged row uses the first
                            // alternate class.
                            if (ShowHighLightedFields.ToUpper() == "TRUE")
                            {
                                if (!string.IsNullOrEmpty(iterator.GetAttribute("IsChanged", "")))
                                {
                                    // These flags are read by the cell renderers that follow.
                                    // IsNew stops individual cells from being marked as changed,
                                    // and IsRowDeleted forces the HighlightTextDeleted class on
                                    // the text-style cells.
                                    if (iterator.GetAttribute("StatusValue", "").ToUpper() == "CHANGED")
                                    {
                                        IsNew = false;
                                        IsRowDeleted = false;
                                        sbHTML.Append("<tr class=\"HighlightTextChanged\" ");
                                    }
                                    else if (iterator.GetAttribute("StatusValue", "").ToUpper() == "NEW")
                                    {
                                        IsNew = true;
                                        IsRowDeleted = false;
                                        sbHTML.Append("<tr class=\"HighlightTextNew\" ");
                                    }
                                    else if (iterator.GetAttribute("StatusValue", "").ToUpper() == "DELETED")
                                    {
                                        IsNew = false;
                                        IsRowDeleted = true;
                                        sbHTML.Append("<tr class=\"HighlightTextDeleted\" ");
                                    }
                                    else
                                    {
                                        // An unknown StatusValue falls back to the first alternate
                                        // class and also clears IsChanged.
                                        IsNew = false;
                                        IsChanged = false;
                                        IsRowDeleted = false;
                                        sbHTML.Append("<tr class=\"" + this.cssDataRowAlternateFirst + "\" ");
                                    }
                                }
                                else
                                {
                                    // A row with no IsChanged attribute is treated as unchanged.
                                    IsChanged = false;
                                    IsNew = false;
                                    IsRowDeleted = false;
                                    sbHTML.Append("<tr class=\"" + this.cssDataRowAlternateFirst + "\" ");
                                }
                            }
                            else if (iRowCntr % 2 == 0)
                            {
                                sbHTML.Append("<tr class=\"" + this.cssDataRowAlternateFirst + "\" ");
                            }
                            else if (this.cssDataRowAlternateSecond == string.Empty)
                            {
                                sbHTML.Append("<tr class=\"" + this.cssDataRowAlternateFirst + "\" ");
                            }
                            else
                            {
                                sbHTML.Append("<tr class=\"" + this.cssDataRowAlternateSecond + "\" ");
                            }

                            // Popup mode adds a hover handler that shows the action panel for this
                            // row, identified by the control's ID, its ClientID and RowNumber.
                            if (this.InBuiltActions == InBuiltActionMode.Popup)
                            {
                                sbHTML.Append(" onmouseover=\"ShowActionDiv(this,'");
                                sbHTML.Append(this.ID);
                                sbHTML.Append("','");
                                sbHTML.Append(this.ClientID);
                                sbHTML.Append("','");
                                sbHTML.Append(RowNumber);
                                sbHTML.Append("', event)\" ");
                            }
                        }
                        else
                        {
                            strRowID = null;
                            // Row ID layout: "Drag:AL:Drop:AL:Row:AL:", then ClientID (plus "_"
                            // and the group value when grouped), then ":AL:", the Order, ":AL:"
                            // and RowNumber. Example: ClientID "ctl1", group "NONE", Order 5 and
                            // RowNumber 3 give "Drag:AL:Drop:AL:Row:AL:ctl1:AL:5:AL:3".
                            if (strGroupValue.ToUpper() == "NONE")
                            {
                                strRowID = "Drag:AL:Drop:AL:Row:AL:" + this.ClientID + ":AL:" + StartPosition + ":AL:" + RowNumber ;
                            }
                            else
                            {
                                strRowID = "Drag:AL:Drop:AL:Row:AL:" + this.ClientID + "_" + strGroupValue + ":AL:" + StartPosition + ":AL:" + RowNumber ;
                            }
                            // ID passed as the last argument of List_mouseover; it is the same for
                            // every row of this control.
                            strALLinkPopUpWindow = this.ClientID + "_List_dottedWindowTR_Row";
                            if (iRowCntr % 2 == 0)
                            {
                                // Booleans concatenate as "True" or "False". Only even rows pass
                                // the real EnableDoubleClickDragDrop value to List_mouseover; odd
                                // rows always pass False.
                                sbHTML.Append("<tr id=\"" + strRowID + "" + "\" onmouseover=\"List_mouseover(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + this.EnableDoubleClickDragDrop + "','" + strALLinkPopUpWindow + "')\"    onmouseout=\"List_mouseout(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + false + "')\"  ");
                                // mouseup passes the hidden drag-and-drop button's UniqueID, which
                                // is its postback name, while the other handlers pass its
                                // ClientID.
                                sbHTML.Append(" onmouseup=\"List_mouseup(event,'" + strRowID + "','" + HiddenDragDropBtn.UniqueID + "','" + false + "')\" ");

                                sbHTML.Append(" class=\"" + this.cssDataRowAlternateFirst + "\" ");                                    
                            }
                            else
                            {
                                // Odd rows use the second alternate class when it is set. Apart
                                // from the class, their handlers are the same in both branches.
                                if (this.cssDataRowAlternateSecond == string.Empty)
                                {
                                    sbHTML.Append("<tr id=\"" + strRowID + "" + "\" onmouseover=\"List_mouseover(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + false + "','" + strALLinkPopUpWindow + "')\"    onmouseout=\"List_mouseout(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + false + "')\" ");
                                    sbHTML.Append(" class=\"" + this.cssDataRowAlternateFirst + "\" ");
                                }
                                else
                                {
                                    sbHTML.Append("<tr id=\"" + strRowID + "" + "\"  onmouseover=\"List_mouseover(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + false + "','" + strALLinkPopUpWindow + "')\"    onmouseout=\"List_mouseout(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + false + "')\" ");
                                    sbHTML.Append(" class=\"" + this.cssDataRowAlternateSecond + "\" ");
                                }
                                sbHTML.Append(" onmouseup=\"List_mouseup(event,'" + strRowID + "','" + HiddenDragDropBtn.UniqueID + "','" + false + "')\" ");                                    
                            }                                                         
                            
                        }
                        // Closes the opening tr tag started by whichever branch ran above.
                        sbHTML.Append(">");

                        // Drag-and-drop rows get an extra leading cell that holds the move handle.
                        if (EnableDragDrop || EnableDoubleClickDragDrop)   
                        {
                            string strColumnValue = "";
                            // The default drag column is looked up once and stored in
                            // MovingColumnName, so later rows and later calls reuse it.
                            if (string.IsNullOrEmpty(MovingColumnName))
                            {
                                MovingColumnName = GetDefaultColumnToShowOnDragDrop();                                    
                            }

                            if (!string.IsNullOrEmpty(MovingColumnName))
                            {
                                // The chosen column's value is the text shown while dragging. If
                                // the row lacks that column, an empty string is used.
                                XPathNavigator DragColumn = iterator.SelectSingleNode("Column[@Name='" + MovingColumnName + "']");
                                if (DragColumn != null)
                                {
                                    strColumnValue = DragColumn.Value;
                                    string colDispTextID = "";
                                    // A DisplayTextID attribute replaces the raw value with
                                    // localized text.
                                    if (DragColumn.GetAttribute("DisplayTextID", "") != string.Empty)
                                    {
                                        colDispTextID = DragColumn.GetAttribute("DisplayTextID", "");
                                        if (colDispTextID != "") { strColumnValue = Welbeza.Localization.GetString("ALResource", TenantName, colDispTextID); }
                                    }
                                }
                            }

                            sbHTML.Append("<td align=\"center\" valign=\"middle\">");
                            // The handle div's ID carries RowNumber, for example "Div_MoveRows_3",
                            // and its title is localized.
                            sbHTML.AppendFormat("<div id='Div_MoveRows_{0}' style=\"width:10px; height:13px;\" class=\"MoveRows\" title=\"{1}\"", RowNumber, Welbeza.Localization.GetString("ALResource", TenantName, "Move_Shared"));
                            // The drag text is encoded for a JavaScript string literal before it
                            // is placed in the mousedown call, so quotes in the value cannot end
                            // the argument early.
                            sbHTML.Append(" onmousedown=\"List_mousedown(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + false + "', '" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(strColumnValue) + "')\"  onmouseup=\"List_mouseup(event,'" + strRowID + "','" + HiddenDragDropBtn.UniqueID + "','" + false + "')\" onmouseover=\"List_mouseover(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + false + "')\"    onmouseout=\"List_mouseout(event,'" + strRowID + "','" + HiddenDragDropBtn.ClientID + "','" + false + "')\" ");                                                                
                            sbHTML.Append(" />");
                            sbHTML.Append("</td>");
                        
                        }

                        // Unless the group already forced "TRUE", the row's own IsDisabled value,
                        // uppercased, decides whether the checkbox is disabled.
                        if (strInfo == null || strInfo.ToUpper() != "TRUE")
                        { 
                            strInfo = iterator.GetAttribute("IsDisabled", "").ToUpper(); 
                        }

                        // Only "CheckBox" and "RadioButton" add a cell. The match is
                        // case-sensitive, and any other value, including null, adds nothing.
                        switch (SelectionType)
                        {
                            case "CheckBox":
                                // RowSelectionValign must be present in ViewState here, because
                                // calling ToLower on a null value throws.
                                sbHTML.AppendFormat("<td align=\"center\" valign=\"{0}\" style=\"white-space:nowrap;\">", ((string)this.ViewState["RowSelectionValign"]).ToLower());
                                sbHTML.Append("<input type=\"checkbox\" name=\"");
                                // All checkboxes in a group share one name, so the values of the
                                // checked boxes post back together under it. Example:
                                // SelectionName "Sel", ID "List1" and groupCount 2 give
                                // "Sel_List1_2_"; ungrouped rows leave out the count.
                                if (strGroupValue.ToUpper() == "NONE")
                                {
                                    sbHTML.Append(this.SelectionName + "_" + this.ID + "_");
                                }
                                else
                                {
                                    sbHTML.Append(this.SelectionName + "_" + this.ID + "_" + groupCount + "_");
                                }
                               
                                sbHTML.Append("\" value=\"");
                                // The value is HTML-attribute encoded, so quotes or ampersands in
                                // SelectionValue cannot break the tag.
                                sbHTML.Append(HttpUtility.HtmlAttributeEncode(iterator.GetAttribute("SelectionValue", "")));
                                if (strInfo == "TRUE")
                                { sbHTML.Append("\" disabled=\"disabled\""); }
                                else
                                { sbHTML.Append("\""); }


                                // A row's own event and script pair takes priority over the
                                // control-wide pair from ViewState. Both parts of a pair must be
                                // non-empty for that pair to be used.
                                if (!string.IsNullOrEmpty(iterator.GetAttribute("SelectionEvent", "")) && !string.IsNullOrEmpty(iterator.GetAttribute("SelectionJavascript", "")))
                                {
                                    sbHTML.Append(" " + iterator.GetAttribute("SelectionEvent", "") + "=\"" + iterator.GetAttribute("SelectionJavascript", "") + "\"");
                                }
                                else if (!string.IsNullOrEmpty(strEventHandlingType) && !string.IsNullOrEmpty(strEventHandler))
                                {
                                    sbHTML.Append(" " + strEventHandlingType + "=\"" + strEventHandler + "\"");
                                }

                                // Row-level checkbox script. When present, it replaces
                                // OnChkBxSelect_List in the onclick built below.
                                string jsNCV = iterator.GetAttribute("OnChkBxSelect", "");

                                // Across-page selection takes the checked state from
                                // SelectedRecordIDs instead of from the row's Selected attribute.
                                if (AcrossPageSelection == true)
                                {
                                    // Wrapping both sides in commas matches whole IDs only. With
                                    // "12,5", value "5" matches ",5," but value "1" does not.
                                    if (!string.IsNullOrEmpty(SelectedRecordIDs) && ("," + SelectedRecordIDs + ",").Contains("," + iterator.GetAttribute("SelectionValue", "") + ","))
                                    {
                                        sbHTML.Append(" checked=\"checked\" ");
                                        // Records each pre-checked value in a comma-separated
                                        // list, adding a comma only before the second and later
                                        // entries.
                                        if (String.IsNullOrEmpty(sbPreSelectedRecordIDs.ToString()))
                                        {
                                            sbPreSelectedRecordIDs.Append(iterator.GetAttribute("SelectionValue", ""));
                                        }
                                        else
                                        {
                                            sbPreSelectedRecordIDs.AppendFormat(",{0}", iterator.GetAttribute("SelectionValue", ""));
                                        }
                                    }
                                    // onclick always starts with UpdateSelectedRows, then adds the
                                    // row script, or failing that the list script, with
                                    // $CONTROLID$ replaced by the quoted ID. Example:
                                    // "Do($CONTROLID$)" with ID "List1" becomes "Do('List1')".
                                    if (string.IsNullOrEmpty(OnChkBxSelect_List) && string.IsNullOrEmpty(jsNCV))
                                    {
                                        sbHTML.Append(" onclick=\"javascript:UpdateSelectedRows(this,'" + this.ID + "');\" ");
                                    }
                                    else if (string.IsNullOrEmpty(jsNCV))
                                    {
                                            sbHTML.Append(" onclick=\"javascript:UpdateSelectedRows(this,'" + this.ID + "');" + OnChkBxSelect_List.Replace("$CONTROLID$", "'" + this.ID + "'") + "\" ");
                                    }
                                    else
                                    {
                                        sbHTML.Append(" onclick=\"javascript:UpdateSelectedRows(this,'" + this.ID + "');" + jsNCV.Replace("$CONTROLID$", "'" + this.ID + "'") + "\" ");
                                    }

                                }
                                else
                                {
                                    // Without across-page selection, the row's Selected attribute
                                    // decides, with "TRUE" in any case meaning checked.
                                    if (iterator.GetAttribute("Selected", "").ToUpper() == "TRUE")
                                    { sbHTML.Append(" checked=\"checked\" "); }
                                }

                                sbHTML.Append("/>");
                                sbHTML.Append("</td>");

                                break;
                            case "RadioButton":
                                sbHTML.AppendFormat("<td align=\"center\" valign=\"{0}\" style=\"white-space:nowrap;\">", ((string)this.ViewState["RowSelectionValign"]).ToLower());
                                sbHTML.Append("<input type=\"radio\" name=\"");
                                // With UseProvidedSelectionNameOnly, every radio uses
                                // SelectionName exactly, so radios across groups form one browser
                                // group. Otherwise names follow the checkbox pattern and each
                                // group gets its own set.
                                if (UseProvidedSelectionNameOnly == true) 
                                { 
                                    sbHTML.Append(this.SelectionName); 
                                }
                                else
                                {
                                    if (strGroupValue.ToUpper() == "NONE")
                                    {
                                        sbHTML.Append(this.SelectionName + "_" + this.ID + "_");
                                    }
                                    else
                                    {
                                        sbHTML.Append(this.SelectionName + "_" + this.ID + "_" + groupCount + "_");
                                    }

                                }                                   
                                sbHTML.Append("\" value=\"");
                                // In Editable mode the radio posts the row's Order instead of its
                                // SelectionValue.
                                if (this.InBuiltActions == InBuiltActionMode.Editable)
                                {
                                    sbHTML.Append(HttpUtility.HtmlAttributeEncode(iterator.GetAttribute("Order", "")));
                                }
                                else
                                {
                                    sbHTML.Append(HttpUtility.HtmlAttributeEncode(iterator.GetAttribute("SelectionValue", "")));
                                }
                                // Radio disabling reads only the row's IsDisabled. The group flag
                                // held in strInfo is not applied to radios.
                                if (iterator.GetAttribute("IsDisabled", "").ToUpper() == "TRUE")
                                { sbHTML.Append("\" disabled=\"disabled\""); }
                                else
                                { sbHTML.Append("\""); }
                                if (iterator.GetAttribute("Selected", "").ToUpper() == "TRUE")
                                { sbHTML.Append(" checked=\"checked\" />"); }
                                else
                                { sbHTML.Append("/>"); }
                                sbHTML.Append("</td>");
                                break;
                        }

                        // Flushes the row start and the selection cell before the column loop
                        // begins adding controls.
                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                        sbHTML.Remove(0, sbHTML.Length);

                        XPathNavigator column = null;
                        XPathNavigator itemnav = null;
                        string rowState = null;
                        bool IsShowSelValue = true;
                        // Per-row counts of each control kind used so far. Each count is the first
                        // index into its control list, and ControlCount is the second. The second
                        // EDITBOX cell of the fourth shown row uses EditBoxList[1][3], so the
                        // lists must be sized for the most such cells in a row and for every shown
                        // row.
                        int TotalEditBoxes = 0;
                        int TotalTextAreas = 0;
                        int TotalCheckBoxes = 0;
                        int TotalRadioButtons = 0;
                        int TotalJCalendars = 0;
                        int TotalDropDowns = 0;
                        int TotalButtons = 0;
                        int TotalFileUploads = 0;

                        // One cell is written per header entry, in header order, whether or not
                        // the row has a matching column.
                        for (int RowCol = 0; RowCol < HeaderInfo.Count; RowCol++)
                        {
                            // A header ShowSelectedValuePath of "true" in any case shows
                            // named-hierarchy values by path. Otherwise values are mapped through
                            // the header's dicNHKeyValue.
                            if (!string.IsNullOrEmpty(HeaderInfo[RowCol].ShowSelectedValuePath) && HeaderInfo[RowCol].ShowSelectedValuePath.Equals("true", StringComparison.CurrentCultureIgnoreCase) == true)
                                {
                                    IsShowSelValue = true;
                                }
                                else
                                {
                                    IsShowSelValue = false;
                                }

                            // rowState holds this row's value of the TargetObjectPrimaryKey
                            // column, or an empty string when the row lacks it, and is passed to
                            // DisplayMoreChangesImage. It stays null when no key name is set, and
                            // it is recomputed for every header although it depends only on the
                            // row.
                            if (!string.IsNullOrEmpty(TargetObjectPrimaryKey))
                            {
                                if (iterator.SelectSingleNode("Column [@Name='" + TargetObjectPrimaryKey + "']") != null)
                                {
                                    rowState = iterator.SelectSingleNode("Column [@Name='" + TargetObjectPrimaryKey + "']").Value;
                                }
                                else
                                {
                                    rowState = "";
                                }
                            }
                            bool replaceCarriage;
                                
                                // Only the HTML case reads this flag. The other text renderers
                                // turn newlines into <br/> without asking.
                                if (!string.IsNullOrEmpty(HeaderInfo[RowCol].ReplaceNewLineWithBR) && HeaderInfo[RowCol].ReplaceNewLineWithBR.Equals("true", StringComparison.CurrentCultureIgnoreCase) == true)
                                {
                                    replaceCarriage = true;
                                }
                                else {
                                    replaceCarriage = false;
                                }

                                // A header with no matching column in the row gets an empty cell
                                // of the header's width.
                                column = iterator.SelectSingleNode("Column [@Name='" + HeaderInfo[RowCol].ColumnName + "']");
                            if (column != null)
                            {
                                // Cell alignment comes from the column's Align and Valign
                                // attributes when present, and otherwise from the header's
                                // RowAlign and RowValign. Both are lowercased.
                                sbHTML.Append("<td style=\"width:" + HeaderInfo[RowCol].ColumnWidth + ";\"");
                                if (column.GetAttribute("Align", "") != "")
                                {
                                    sbHTML.Append(" align=\"");
                                    sbHTML.Append(column.GetAttribute("Align", "").ToLower());
                                    sbHTML.Append("\"");
                                }
                                else
                                {
                                    sbHTML.Append(" align=\"");
                                    sbHTML.Append(HeaderInfo[RowCol].RowAlign.ToLower());
                                    sbHTML.Append("\"");
                                }

                                if (column.GetAttribute("Valign", "") != "")
                                {
                                    sbHTML.Append(" valign=\"");
                                    sbHTML.Append(column.GetAttribute("Valign", "").ToLower());
                                    sbHTML.Append("\"");
                                }
                                else
                                {
                                    sbHTML.Append(" valign=\"");
                                    sbHTML.Append(HeaderInfo[RowCol].RowValign.ToLower());
                                    sbHTML.Append("\"");
                                }
                                sbHTML.Append(">");

                                // Flushes the opening td so that any control added by the case
                                // below lands inside this cell.
                                ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                sbHTML.Remove(0, sbHTML.Length);

                                strImageName = null;
                                strTooltipText = "";

                                // The cell's UIType attribute overrides the header's. Uppercasing
                                // lets the switch match any casing.
                                if (column.GetAttribute("UIType", "") == "")
                                {
                                    strImageName = HeaderInfo[RowCol].UIType;
                                }
                                else
                                {
                                    strImageName = column.GetAttribute("UIType", "");                                                                                
                                }
    
                                strImageName = strImageName.ToUpper();

                                // In ReadOnly mode or for a read-only header, editable UI types
                                // are shown as display types chosen by the header's validation
                                // data type, compared without case: FLOAT stays FLOAT, INTEGER
                                // becomes NUMBER, DATETIME becomes ALDATE and anything else
                                // becomes TEXT. Example: an EDITBOX column typed INTEGER renders
                                // through the NUMBER case.
                                if (InBuiltActions == InBuiltActionMode.ReadOnly || HeaderInfo[RowCol].IsReadOnly == true)
                                {
                                    if (strImageName.ToUpper() == "EDITBOX" || strImageName.ToUpper() == "TEXTAREA" || strImageName.ToUpper() == "JCALENDAR" || strImageName.ToUpper() == "DROPDOWNLIST" || strImageName.ToUpper() == "TREEVIEW")
                                    {
                                        if (string.Compare(HeaderInfo[RowCol].Validation.DataType.ToString(), "FLOAT", true) == 0)
                                            strImageName = "FLOAT";
                                        else if (string.Compare(HeaderInfo[RowCol].Validation.DataType.ToString(), "INTEGER", true) == 0)
                                            strImageName = "NUMBER";
                                        else if (string.Compare(HeaderInfo[RowCol].Validation.DataType.ToString(), "DATETIME", true) == 0)
                                            strImageName = "ALDATE";                                            
                                        else
                                            strImageName = "TEXT";
                                    }
                                }

                                switch (strImageName)
                                {
                                    // IMAGE sizes the image from the cell's ControlHeight and
                                    // ControlWidth, falling back to the header's CtrlHeight and
                                    // CtrlWidth when an attribute is missing or is not an integer.
                                    case "IMAGE":

                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlHeight", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlHeight", ""), out intHeight))
                                            {
                                                intHeight = HeaderInfo[RowCol].CtrlHeight;
                                            }
                                        }
                                        else
                                        {
                                            intHeight = HeaderInfo[RowCol].CtrlHeight;
                                        }

                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlWidth", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlWidth", ""), out intWidth))
                                            {
                                                intWidth = HeaderInfo[RowCol].CtrlWidth;
                                            }
                                        }
                                        else
                                        {
                                            intWidth = HeaderInfo[RowCol].CtrlWidth;
                                        }

                                        // The cell value is resolved to an image URL using the
                                        // tenant and theme names.
                                        string strImage = Helper.GetImagePath(column.Value, TenantName, ThemeName);

                                        // A size style is written only when both dimensions are
                                        // non-zero; height 40 with width 0 gives an unsized image.
                                        if (intHeight != 0 && intWidth != 0)
                                        {
                                            sbHTML.AppendFormat("<img style=\"border:0; height:{0}px; width:{1}px;\" ", intHeight, intWidth);
                                        }
                                        else
                                        {
                                            sbHTML.Append("<img style=\"border:0;\" ");
                                        }

                                        // ViewLargeThumb "YES" in any case adds hover handlers
                                        // that show the image in a tooltip. The img ID is the
                                        // ClientID plus the row's Order.
                                        if (string.Compare(HeaderInfo[RowCol].ViewLargeThumb, "YES", true) == 0)
                                        {
                                            sbHTML.AppendFormat(" id='{0}_{1}' ", this.ClientID, StartPosition);
                                            if (objIDGroup == null)
                                            {
                                                objIDGroup = new StringBuilder();
                                            }
                                            else
                                            {
                                                objIDGroup.Remove(0, objIDGroup.Length);
                                            }

                                            // The path is encoded for JavaScript here and decoded
                                            // in the browser by DecodeSpecialCharactersForJS
                                            // before ShowImgTT_ListControl receives it.
                                            objIDGroup.AppendFormat("javascript:Tip(ShowImgTT_ListControl(DecodeSpecialCharactersForJS('" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(strImage) + "')))");
                                            sbHTML.AppendFormat(" onmouseover=\"{0}\"", objIDGroup);
                                            // objIDGroup is emptied between the two handlers, so
                                            // each attribute gets only its own script.
                                            objIDGroup.Remove(0, objIDGroup.Length);
                                            objIDGroup.AppendFormat("javascript:UnTip();");
                                            sbHTML.AppendFormat(" onmouseout=\"{0}\"", objIDGroup);
                                        }
                                        
                                        sbHTML.Append(" alt=\"\" src=\"");
                                        sbHTML.Append(strImage);
                                        sbHTML.Append("\"/>");

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;

                                    // PERCENTDONE draws a bar whose fill width in pixels equals
                                    // the cell value inside a 100-pixel bordered frame, followed
                                    // by the value as a percentage label.
                                    case "PERCENTDONE":
                                        // set the percent done bar styles.
                                        strCssDataRow = column.GetAttribute("PercentDoneClass", "");
                                        
                                        // Cells without a PercentDoneClass attribute use the
                                        // PercentDoneBarActive style for the fill.
                                        if (strCssDataRow == null || strCssDataRow == "") { strCssDataRow = "PercentDoneBarActive"; }

                                        sbHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\">");
                                        sbHTML.Append("<tr><td>");
                                        sbHTML.Append("<table width=\"100\" style=\"height:10px;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\" class=\"PercentDoneBorder\">");
                                        // A value of 45 gives a 45-pixel fill in the 100-pixel
                                        // frame. The value is written without a range check, so a
                                        // value outside 0 to 100 changes the fill width to match.
                                        sbHTML.AppendFormat("<tr><td><table border=\"0\" style=\"height:10px; width:{0}px;\" cellpadding=\"0\" cellspacing=\"0\">", column.Value);
                                        // The value must be an integer string, because
                                        // Convert.ToInt32 throws otherwise. Zero writes the fill
                                        // cell without its spacer image.
                                        if (Convert.ToInt32(column.Value) != 0)
                                        {
                                            sbHTML.AppendFormat("<tr><td align=\"center\" style=\"height:10px;\" class=\"{0}\"><img src=\"/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif\" style=\"width: 0px; height: 0px;\" alt=\"\" /></td></tr>", strCssDataRow);
                                        }
                                        else
                                        {
                                            sbHTML.AppendFormat("<tr><td align=\"center\" class=\"{0}\"></td></tr>", strCssDataRow);
                                        }                                            
                                        sbHTML.Append("</table></td></tr></table>");
                                        sbHTML.Append("</td><td>");
                                        sbHTML.Append("<img src=\"/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif\" style=\"width: 4px; height: 1px;\" alt=\"\" />");
                                        // The label class is the cell's cssColumnData, else the
                                        // header's, else the control's cssColumnDataText.
                                        if(column.GetAttribute("cssColumnData", "") == "" || string.IsNullOrEmpty(column.GetAttribute("cssColumnData", "")))
                                        {
                                            if (HeaderInfo[RowCol].cssColumnData == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].cssColumnData))
                                            {
                                                sbHTML.Append("<span class=\"" + this.cssColumnDataText + "\">");
                                            }
                                            else
                                            {
                                                sbHTML.Append("<span class=\"" + HeaderInfo[RowCol].cssColumnData + "\">");
                                            }
                                        }
                                        else
                                        {
                                            sbHTML.Append("<span class=\"" + column.GetAttribute("cssColumnData", "") + "\">");
                                        }
                                        // Writes the label as, for example, "(45%)" and closes the
                                        // outer table.
                                        sbHTML.AppendFormat("({0}%)</span></td></tr></table>", column.Value);

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;

                                    // MOREINFO writes the cell value as raw markup into a hidden,
                                    // absolutely positioned div and shows an info icon that
                                    // reveals it.
                                    case "MOREINFO":

                                        // The div ID joins ClientID, the row's Order and the
                                        // header index, for example "Div_MoreInfo_ctl1_5_2", so
                                        // each cell's popup is distinct.
                                        sbHTML.Append("<div id=\"Div_MoreInfo_" + this.ClientID + "_" + StartPosition + "_" + RowCol + "\"  style=\"position: absolute; display: none; overflow: hidden;\">");
                                        sbHTML.Append(column.Value);
                                        sbHTML.Append("</div>");
                                        sbHTML.Append("<a href=\"javascript:DoNothing();\" ");
                                        sbHTML.Append(" >");

                                        sbHTML.Append("<img style=\"border:0;\" ");
                                        sbHTML.Append(" alt=\"\" src=\"");
                                        sbHTML.Append("/" + TenantName + "/App_Themes/" + ThemeName + "/images/ico_moreinfo.gif\" ");
                                        // A header EventType of MOUSEOVER in any case shows the
                                        // popup on hover and hides it on mouseout. Any other value
                                        // shows it on click and adds no hide handler.
                                        if (HeaderInfo[RowCol].EventType.ToUpper() == "MOUSEOVER")
                                        {
                                            sbHTML.Append("onmouseover=\"javascript:ShowPopup(event,'Div_MoreInfo_" + this.ClientID + "_" + StartPosition + "_" + RowCol + "','MouseOver');\"");
                                            sbHTML.Append("onmouseout=\"javascript:HidePopup('Div_MoreInfo_" + this.ClientID + "_" + StartPosition + "_" + RowCol + "');\"");
                                        }
                                        else
                                        {
                                            sbHTML.Append("onclick=\"javascript:ShowPopup(event,'Div_MoreInfo_" + this.ClientID + "_" + StartPosition + "_" + RowCol + "','OnClick');\"");
                                        }

                                        sbHTML.Append(" />");
                                        sbHTML.Append("</a>");

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);

                                        break;

                                    // IMAGEURL sizes the image as IMAGE does and wraps it in a
                                    // link built from the cell's Url, with $ALTENANTNAME$ replaced
                                    // by the tenant name.
                                    case "IMAGEURL":

                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlHeight", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlHeight", ""), out intHeight))
                                            {
                                                intHeight = HeaderInfo[RowCol].CtrlHeight;
                                            }
                                        }
                                        else
                                        {
                                            intHeight = HeaderInfo[RowCol].CtrlHeight;
                                        }
                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlWidth", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlWidth", ""), out intWidth))
                                            {
                                                intWidth = HeaderInfo[RowCol].CtrlWidth;
                                            }
                                        }
                                        else
                                        {
                                            intWidth = HeaderInfo[RowCol].CtrlWidth;
                                        }

                                        // strImage was declared in the IMAGE section. All switch
                                        // sections share one scope, so it is assigned here rather
                                        // than declared again.
                                        strImage = Helper.GetImagePath(column.Value,TenantName,ThemeName);

                                        sbHTML.Append("<a href=\"");
                                        sbHTML.Append(column.GetAttribute("Url", "").Replace("$ALTENANTNAME$", TenantName));
                                        sbHTML.Append("\" ");
                                        sbHTML.Append("target=\"");

                                        // The link target comes from the cell's Target attribute,
                                        // else from the header's Target.
                                        if (column.GetAttribute("Target", "") != "")
                                        {
                                            sbHTML.Append(column.GetAttribute("Target", ""));
                                        }
                                        else
                                        {
                                            sbHTML.Append(HeaderInfo[RowCol].Target);
                                        }
                                        sbHTML.Append("\">");

                                        if (intHeight != 0 && intWidth != 0)
                                        {
                                            sbHTML.AppendFormat("<img style=\"border:0; height:{0}px; width:{1}px;\" ", intHeight, intWidth);
                                        }
                                        else
                                        {
                                            sbHTML.Append("<img style=\"border:0;\" ");
                                        }

                                        if (string.Compare(HeaderInfo[RowCol].ViewLargeThumb, "YES", true) == 0)
                                        {
                                            sbHTML.AppendFormat(" id='{0}_{1}' ", this.ClientID, StartPosition);
                                            if (objIDGroup == null)
                                            {
                                                objIDGroup = new StringBuilder();
                                            }
                                            else
                                            {
                                                objIDGroup.Remove(0, objIDGroup.Length);
                                            }

                                            objIDGroup.AppendFormat("javascript:Tip(ShowImgTT_ListControl(DecodeSpecialCharactersForJS('" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(strImage) + "')))");
                                            sbHTML.AppendFormat(" onmouseover=\"{0}\"", objIDGroup.ToString());

                                            objIDGroup.Remove(0, objIDGroup.Length);
                                            objIDGroup.AppendFormat("javascript:UnTip();");
                                            sbHTML.AppendFormat(" onmouseout=\"{0}\"", objIDGroup.ToString());
                                        }
                                        
                                        
                                        strTooltipText = "";
                                        string strTooltipID = "";
                                        // A TooltipID is looked up as localized text for the image
                                        // title. Without one, the title is written empty.
                                        if (column.GetAttribute("TooltipID", "") != "")
                                        {
                                            strTooltipID = column.GetAttribute("TooltipID", "");
                                            strTooltipText = Welbeza.Localization.GetString("ALResource", TenantName, strTooltipID);
                                        }
                                        
                                        sbHTML.Append(" alt=\"\" src=\"");
                                        sbHTML.Append(strImage);
                                        sbHTML.Append("\"");
                                        sbHTML.AppendFormat(" title=\"{0}\"/>",strTooltipText);
                                        sbHTML.Append("</a>");

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;
                                    // DIGITALASSET writes a nested table: the asset thumbnail with
                                    // a hover preview, a thin spacer row, and then a View Assets
                                    // or Manage Assets button.
                                    case "DIGITALASSET":
                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlHeight", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlHeight", ""), out intHeight))
                                            {
                                                intHeight = HeaderInfo[RowCol].CtrlHeight;
                                            }
                                        }
                                        else
                                        {
                                            intHeight = HeaderInfo[RowCol].CtrlHeight;
                                        }

                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlWidth", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlWidth", ""), out intWidth))
                                            {
                                                intWidth = HeaderInfo[RowCol].CtrlWidth;
                                            }
                                        }
                                        else
                                        {
                                            intWidth = HeaderInfo[RowCol].CtrlWidth;
                                        }

                                        // AssetExpired is stored in the row-level strRowStatus. A
                                        // value set by one asset cell therefore stays for later
                                        // asset cells in the same row that lack the attribute.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("AssetExpired", "")))
                                        {
                                            strRowStatus = column.GetAttribute("AssetExpired", "");
                                        }


                                        strImage = Helper.GetImagePath(column.Value, TenantName, ThemeName);

                                        // The outer table tag is flushed at once so the rows below
                                        // are added after it, in order.
                                        sbHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" width=\"100%\">");
                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);

                                        // The asset ID comes from the row's DIGITALASSETID column
                                        // when present, else from the cell's DigitalAssetID
                                        // attribute.
                                        itemnav = iterator.SelectSingleNode("Column [@Name='DIGITALASSETID']");
                                        if (itemnav != null)
                                        {
                                            strDigitalAssetID = itemnav.Value;
                                        }
                                        else
                                        {
                                            strDigitalAssetID = column.GetAttribute("DigitalAssetID", "");
                                        }

                                        // Without an asset ID the thumbnail div is skipped, and
                                        // the first row of the nested table stays empty.
                                        if (!string.IsNullOrEmpty(strDigitalAssetID))
                                        {

                                            sbHTML.Append("<div id='Div_" + strDigitalAssetID + "' style='position:relative;display:block; height:" + intHeight + "'>");

                                            // When the cell has no image path, a hidden input with
                                            // the asset ID is written and a spacer image is shown
                                            // in place of the thumbnail.
                                            if (string.IsNullOrEmpty(strImage))
                                            {
                                                // Only the first thumbnail-less asset in this call
                                                // writes the handler URL input, because the URL
                                                // stays set afterwards.
                                                if (DigitalAssetHandlerURL == null)
                                                {
                                                    DigitalAssetHandlerURL = ALSolutionCommonObj.EncodeURLForResponseRedirects("/" + TenantName + "/Common/Aspx/GetDigitalAsset.ashx?" + QueryStringParams + "&Renditiontype=THUMBNAIL");
                                                    sbHTML.Append("<input runat='server' type='hidden' id='DigitalAssetHandler_" + this.ClientID + "' value='" + DigitalAssetHandlerURL + "' style=\"visibility:hidden;\"/>");
                                                }
                                                sbHTML.Append("<input runat='server' type='hidden' name='ImageObj' id='Image_" + strDigitalAssetID + "' value='" + strDigitalAssetID + "'/>");
                                                strImage = "/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif";
                                            }

                                            if (intHeight != 0 && intWidth != 0)
                                            {
                                                sbHTML.AppendFormat("<img style=\"border:0; height:{0}px; width:{1}px; z-index:0;\" ", intHeight, intWidth);
                                            }
                                            else
                                            {
                                                sbHTML.Append("<img style=\"border:0;\" ");
                                            }

                                            // The img ID is ClientID plus the row's Order. The
                                            // preview call receives the tenant, the asset ID, the
                                            // query string parameters, the control ID and the
                                            // theme, with a 300 by 300 preview size.
                                            sbHTML.AppendFormat(" id='{0}_{1}' ", this.ClientID, StartPosition);
                                            if (objIDGroup == null)
                                            {
                                                objIDGroup = new StringBuilder();
                                            }
                                            else
                                            {
                                                objIDGroup.Remove(0, objIDGroup.Length);
                                            }

                                            objIDGroup.AppendFormat("ShowDigitalAssetPreview(event,'/{0}/Common/ASPX/AssetRenditionDownload.aspx?','&OutPutType=HTML&AssetRendition=Preview&DigitalAssetID={1}&{2}','{3}', '300', '300', '{4}', '{5}');", TenantName, strDigitalAssetID, QueryStringParams, this.ID, TenantName, ThemeName);
                                            sbHTML.AppendFormat(" onmouseover=\"{0}\"", objIDGroup);
                                            sbHTML.Append(" alt=\"\" src=\"" + strImage + "\" />");
                                            // An AssetExpired value of exactly "1" overlays the
                                            // localized expiry label on the thumbnail.
                                            if (!string.IsNullOrEmpty(strRowStatus) && strRowStatus == "1")
                                            {
                                                sbHTML.Append("<div class='THBOver_Small' id='DivFloat_" + strDigitalAssetID + "' style='position:absolute; width:72px; height:20px; left:20%; top:25%; '> <div class='assetExp List'>" + Welbeza.Localization.GetString("ALResource", TenantName, "THB_AssetExpired") + "</div></div>");
                                            }
                                            sbHTML.Append("</div>");

                                        }
                                        // Added as its own literal before the buffer is flushed,
                                        // so the thumbnail markup waiting in the buffer lands
                                        // inside this row's cell.
                                        ItemContainer.Controls.Add(new LiteralControl("<tr><td align=\"center\">"));
                                        sbHTML.Append("</td></tr><tr><td style='height:3px;'></td></tr>");
                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);

                                        sbHTML.Append("<tr><td align=\"center\" valign=\"middle\">");
                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);

                                        // ALButtonType "ALButton" in any case gives a large
                                        // button, and any other non-empty value a link button.
                                        // Without the attribute the header's ButtonType is used.
                                        // The same choice is stored in ButtonValueList at matching
                                        // indexes.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("ALButtonType", "")))
                                        {
                                            if (string.Compare(column.GetAttribute("ALButtonType", ""), "ALButton", true) == 0)
                                            {
                                                ALButtonList[TotalButtons][ControlCount].UIType = ALButton.ALButtonType.LargeButton;
                                                ButtonValueList[TotalButtons][ControlCount].ButtonType = ALButton.ALButtonType.LargeButton;
                                            }
                                            else
                                            {
                                                ALButtonList[TotalButtons][ControlCount].UIType = ALButton.ALButtonType.LinkButton;
                                                ButtonValueList[TotalButtons][ControlCount].ButtonType = ALButton.ALButtonType.LinkButton;
                                            }
                                        }
                                        else
                                        {
                                            ALButtonList[TotalButtons][ControlCount].UIType = HeaderInfo[RowCol].ButtonType;
                                            ButtonValueList[TotalButtons][ControlCount].ButtonType = HeaderInfo[RowCol].ButtonType;
                                        }

                                        // Read-only cells get the View Assets label; editable
                                        // cells get Manage Assets.
                                        if (InBuiltActions == InBuiltActionMode.ReadOnly || HeaderInfo[RowCol].IsReadOnly == true)
                                        {
                                            ((LinkButton)ALButtonList[TotalButtons][ControlCount]).Text = Welbeza.Localization.GetString("ALResource", TenantName, "ViewAssets_Shared");
                                            ButtonValueList[TotalButtons][ControlCount].ButtonTextValue = Welbeza.Localization.GetString("ALResource", TenantName, "ViewAssets_Shared");
                                        }
                                        else
                                        {
                                            ((LinkButton)ALButtonList[TotalButtons][ControlCount]).Text = Welbeza.Localization.GetString("ALResource", TenantName, "ManageAssets_Shared");
                                            ButtonValueList[TotalButtons][ControlCount].ButtonTextValue = Welbeza.Localization.GetString("ALResource", TenantName, "ManageAssets_Shared");
                                        }

                                        // column now points at the row's target-object key column,
                                        // named by ViewState TargetObjectPKey, and no longer at
                                        // the asset cell; later code in this case uses HeaderInfo
                                        // for the column name.
                                        column = iterator.SelectSingleNode("Column [@Name='" + (string)this.ViewState["TargetObjectPKey"] + "']");
                                        // The button is disabled when the key column is missing,
                                        // empty, or does not parse to a non-zero unsigned 64-bit
                                        // number.
                                        if (column != null && string.IsNullOrEmpty(column.Value))
                                        {
                                            ((WebControl)ALButtonList[TotalButtons][ControlCount]).Enabled = false;
                                        }
                                        else if (column != null)
                                        {
                                            
                                            TargetObjectID = 0;

                                            // Example: "1234" gives an enabled button, while "-5"
                                            // fails UInt64.TryParse, leaves 0 and disables it. Any
                                            // exception from the checks also leaves 0.
                                            try
                                            {
                                                if (!string.IsNullOrEmpty(column.InnerXml) && Welbeza.ALCommon.IsValidNumber(column.InnerXml))
                                                {
                                                    if (!UInt64.TryParse(column.InnerXml, out TargetObjectID))
                                                    {
                                                        TargetObjectID = 0;
                                                    }                                                        
                                                }
                                                else
                                                {
                                                    TargetObjectID = 0;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                TargetObjectID = 0;
                                            }

                                            // A valid key builds the popup URL from the key field
                                            // name, the key value as FacetID, the header's
                                            // relationship name and default facet, and the target
                                            // object name.
                                            if (TargetObjectID != 0)
                                            {
                                                if (InBuiltActions == InBuiltActionMode.ReadOnly || HeaderInfo[RowCol].IsReadOnly == true)
                                                {
                                                    strALLinkPopUpWindow = ViewAssetUrl + "&FieldName=" + this.ViewState["TargetObjectPKey"] + "&FacetID=" + column.Value + "&RelationshipName=" + HeaderInfo[RowCol].RelationshipNameWithAsset + "&FacetName=" + this.ViewState["TargetObjectName"] + "&DefaultFacetForAsset=" + HeaderInfo[RowCol].DefaultFacetForAsset;
                                                    ViewAssetsPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(strALLinkPopUpWindow);
                                                    // Both popups open at 810 by 500, and the button's
                                                    // href runs the popup's show script.
                                                    ViewAssetsPopupWindow.PopupWidth = 810;
                                                    ViewAssetsPopupWindow.PopupHeight = 500;
                                                    ((WebControl)ALButtonList[TotalButtons][ControlCount]).Attributes.Add("href", "javascript:" + ViewAssetsPopupWindow.ShowPopupWindowJavascript);
                                                }
                                                else
                                                {
                                                    // The manage URL also carries SectionIDForAsset and
                                                    // the form name held in ViewState.
                                                    strALLinkPopUpWindow = ManageAssetUrl + "&FieldName=" + this.ViewState["TargetObjectPKey"] + "&FacetID=" + column.Value + "&RelationshipName=" + HeaderInfo[RowCol].RelationshipNameWithAsset + "&FacetName=" + this.ViewState["TargetObjectName"] + "&DefaultFacetForAsset=" + HeaderInfo[RowCol].DefaultFacetForAsset + "&SectionID=" + SectionIDForAsset + "&FormName=" + this.ViewState["FormName"];
                                                    ManageAssetsPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(strALLinkPopUpWindow);
                                                    ManageAssetsPopupWindow.PopupWidth = 810;
                                                    ManageAssetsPopupWindow.PopupHeight = 500;
                                                    ((WebControl)ALButtonList[TotalButtons][ControlCount]).Attributes.Add("href", "javascript:" + ManageAssetsPopupWindow.ShowPopupWindowJavascript);
                                                }
                                            }
                                            else
                                            {
                                                ((WebControl)ALButtonList[TotalButtons][ControlCount]).Enabled = false;
                                            }
                                        }
                                        else
                                        {
                                            ((WebControl)ALButtonList[TotalButtons][ControlCount]).Enabled = false;
                                        }

                                        // The value entry records the header's column name, tying
                                        // the button to its column.
                                        ButtonValueList[TotalButtons][ControlCount].ButtonColumnName = HeaderInfo[RowCol].ColumnName;

                                        ItemContainer.Controls.Add(ALButtonList[TotalButtons][ControlCount]);
                                        // TotalButtons is shared by DIGITALASSET cells, ALBUTTON
                                        // cells and RADIOBUTTON cells that show a button, so all
                                        // three take consecutive ALButtonList slots within a row.
                                        TotalButtons = TotalButtons + 1;

                                        sbHTML.Append("</td></tr></table>");
                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);

                                        break;

                                    // TEXT shows the cell value in a span. The value is translated
                                    // through DisplayTextID or a named hierarchy when one is set,
                                    // and a change marker follows when highlighting applies.
                                    case "TEXT":
                                        string strTextTooltip;

                                        strTextTooltip = "";
                                        // The span title comes only from the cell's TooltipText
                                        // attribute; it is written as given.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("TooltipText", "")))
                                        {
                                            strTextTooltip = column.GetAttribute("TooltipText", "");
                                        }

                                        strCssColumnData = null;
                                        // The span class is the cell's cssColumnData, else the
                                        // header's, else cssColumnDataText. A deleted row
                                        // overrides it with HighlightTextDeleted below.
                                        if (column.GetAttribute("cssColumnData", "") == "" || string.IsNullOrEmpty(column.GetAttribute("cssColumnData", "")))
                                        {
                                            if (HeaderInfo[RowCol].cssColumnData == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].cssColumnData))
                                            {
                                                strCssColumnData = this.cssColumnDataText;
                                            }
                                            else
                                            {
                                                strCssColumnData = HeaderInfo[RowCol].cssColumnData;
                                            }
                                        }
                                        else
                                        {
                                            strCssColumnData = column.GetAttribute("cssColumnData", "");
                                        }


                                        // A cell is marked changed only when highlighting is on,
                                        // its IsChanged is TRUE, its StatusValue is CHANGED (both
                                        // in any case), and the row is not new.
                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (!string.IsNullOrEmpty(column.GetAttribute("IsChanged", "")) && column.GetAttribute("IsChanged", "").ToUpper() == "TRUE" && IsNew == false && column.GetAttribute("StatusValue", "").ToUpper() == "CHANGED")
                                            {
                                                IsChanged = true;
                                            }
                                        }

                                        if (IsRowDeleted == true)
                                        {
                                            sbHTML.Append("<span class=\"HighlightTextDeleted\" title=\"" + strTextTooltip + "\">");
                                        }
                                        else
                                        {
                                            sbHTML.Append("<span class=\"" + strCssColumnData + "\" title=\"" + strTextTooltip + "\">");
                                        }                                            

                                        string strText = column.Value;

                                        // A DisplayTextID replaces the value with localized text,
                                        // passing PlaceHoldersForLocalization to the lookup.
                                        if (column.GetAttribute("DisplayTextID", "") != string.Empty)
                                        {
                                            string colDispTextID = column.GetAttribute("DisplayTextID", "");
                                            if (colDispTextID != "") { strText = Welbeza.Localization.GetString("ALResource", TenantName, colDispTextID, this.PlaceHoldersForLocalization); }                                            
                                        }

                                        else if (!string.IsNullOrEmpty(HeaderInfo[RowCol].NamedHierarchyID))
                                        {
                                            // With a named hierarchy, the stored value is a list
                                            // of keys or paths that is turned into readable text
                                            // part by part.
                                            string[] arrMVText;
                                            // The header's UIType picks the separator. A TREEVIEW
                                            // column shown read-only as TEXT splits on "$AL$", the
                                            // same separator the TREEVIEW case uses, while other
                                            // columns split on commas. Empty parts are dropped.
                                            if (HeaderInfo[RowCol].UIType.ToUpper() == "TREEVIEW")
                                            {
                                                arrMVText = strText.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);                                                                                                
                                            }
                                            else
                                            {
                                                arrMVText = strText.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                            }
                                            
                                            string strMVPath = "";
                                            string strMVPathTxt = "";
                                            string strMVPathTxtFinal = "";

                                            // Each part is trimmed, decoded and mapped to display
                                            // text, then joined with ", ". Example: "A,B" whose
                                            // keys map to "Alpha" and "Beta" becomes "Alpha,
                                            // Beta"; an unmapped key keeps its original part.
                                            foreach (string strValue in arrMVText)
                                            {
                                                strMVPath = strValue.Trim();
                                                Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(ref strMVPath);

                                                // Parts are shown by path when ShowSelectedValuePath
                                                // is true, else looked up in dicNHKeyValue.
                                                if (IsShowSelValue)
                                                {
                                                    strMVPathTxt = Welbeza.ALCommon.GetLocalizedNHValueByPath(TenantName, strMVPath, HeaderInfo[RowCol].dicNHKeyValue);
                                                }
                                                else
                                                {
                                                    if (HeaderInfo[RowCol].dicNHKeyValue.ContainsKey(strMVPath))
                                                    {
                                                        strMVPathTxt = Welbeza.Localization.GetString("ALResource", TenantName, HeaderInfo[RowCol].dicNHKeyValue[strMVPath]);
                                                    }
                                                    else
                                                    {
                                                        strMVPathTxt = strValue;
                                                    }
                                                }

                                                if (string.IsNullOrEmpty(strMVPathTxtFinal))
                                                {
                                                    strMVPathTxtFinal = strMVPathTxt;
                                                }
                                                else
                                                {
                                                    strMVPathTxtFinal = strMVPathTxtFinal + ", " + strMVPathTxt;
                                                }
                                            }
                                            strText = strMVPathTxtFinal;
                                        }

                                        // Headers with HtmlDecoding decode entities so markup in
                                        // the value renders. Other values pass through
                                        // TrimAndReplaceSpecialChars.
                                        if (HeaderInfo[RowCol].HtmlDecoding)
                                        {
                                            strText = Page.Server.HtmlDecode(strText);
                                        }
                                        else
                                        {
                                            strText = Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strText);
                                        }

                                        // Newlines become <br/> after the decode or replacement
                                        // step, so the inserted tags are not altered by it.
                                        strText = strText.Replace("\n", "<br/>");
                                        
                                        sbHTML.Append(strText);

                                        sbHTML.Append("</span>");
                                        // The marker is placed after the span, and IsChanged is
                                        // cleared so it does not carry into the next cell.
                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (IsRowDeleted == false)
                                            {
                                                if (IsChanged == true)
                                                {
                                                    sbHTML.Append(DisplayMoreChangesImage(column, rowState));
                                                    IsChanged = false;
                                                }
                                            }
                                        }

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;

                                    // NUMBER shows the value in a span, formatted when the header
                                    // asks for it, and can highlight negative values.
                                    case "NUMBER":

                                        strCssColumnData = this.cssColumnDataText;
                                        if (!string.IsNullOrEmpty(column.Value))
                                        {
                                            // Convert.ToDecimal parses with the current thread's
                                            // culture and throws on non-numeric text, so a
                                            // non-empty value must be numeric in that culture.
                                            decimalValue = Convert.ToDecimal(column.Value);
                                        }

                                        // A negative value with IsShowNegativeHighlighted uses
                                        // cssHighlightedData, or TextWarning when that is empty,
                                        // but only when the cell sets no cssColumnData of its own.
                                        if (column.GetAttribute("cssColumnData", "") == "" || string.IsNullOrEmpty(column.GetAttribute("cssColumnData", "")))
                                        {
                                            if (HeaderInfo[RowCol].IsShowNegativeHighlighted && decimalValue < 0)
                                            {
                                                if (!string.IsNullOrEmpty(HeaderInfo[RowCol].cssHighlightedData))
                                                {
                                                    strCssColumnData = HeaderInfo[RowCol].cssHighlightedData;
                                                }
                                                else
                                                {
                                                    strCssColumnData = "TextWarning";
                                                }
                                            }
                                            else if (HeaderInfo[RowCol].cssColumnData == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].cssColumnData))
                                            {
                                                strCssColumnData = this.cssColumnDataText;
                                            }
                                            else
                                            {
                                                strCssColumnData = HeaderInfo[RowCol].cssColumnData;
                                            }
                                        }
                                        else
                                        {
                                            strCssColumnData = column.GetAttribute("cssColumnData", "");
                                        }


                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (!string.IsNullOrEmpty(column.GetAttribute("IsChanged", "")) && column.GetAttribute("IsChanged", "").ToUpper() == "TRUE" && IsNew == false && column.GetAttribute("StatusValue", "").ToUpper() == "CHANGED")
                                            {
                                                IsChanged = true;
                                            }
                                        }

                                        if (IsRowDeleted == true)
                                        {
                                            sbHTML.Append("<span class=\"HighlightTextDeleted\">");
                                        }
                                        else
                                        {
                                            sbHTML.Append("<span class=\"" + strCssColumnData + "\">");
                                        }
                                       
                                        // An empty ColumnFormattingRequired or exactly "No" writes
                                        // the raw value. Any other value, such as "Yes", formats
                                        // it.
                                        if (string.IsNullOrEmpty(HeaderInfo[RowCol].ColumnFormattingRequired) || HeaderInfo[RowCol].ColumnFormattingRequired == "No")
                                        {
                                            sbHTML.Append(column.Value);
                                        }
                                        else
                                        {
                                            string strColDecimalDigits;
                                            // A cell's NumberDecimalDigits is written into the
                                            // shared header format and stays for later cells that
                                            // lack the attribute. With no setting anywhere, the
                                            // default is "3".
                                            if (string.IsNullOrEmpty(column.GetAttribute("NumberDecimalDigits", "")))
                                            {
                                                if (HeaderInfo[RowCol].objFormat.ColumnNumberDecimalDigits == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnNumberDecimalDigits))
                                                {
                                                    strColDecimalDigits = "3";
                                                    HeaderInfo[RowCol].objFormat.ColumnNumberDecimalDigits = strColDecimalDigits;
                                                }
                                            }
                                            else
                                            {
                                                strColDecimalDigits = column.GetAttribute("NumberDecimalDigits", "").ToString();
                                                HeaderInfo[RowCol].objFormat.ColumnNumberDecimalDigits = strColDecimalDigits;
                                            }

                                            // Missing separators default to "." for decimals and
                                            // "," for digit groups, and these defaults are saved
                                            // on the header format.
                                            if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnNumberDecimalSeparator))
                                            {
                                                string strColDecimalSeparator = ".";
                                                HeaderInfo[RowCol].objFormat.ColumnNumberDecimalSeparator = strColDecimalSeparator;
                                            }

                                            if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnNumberGroupSeparator))
                                            {
                                                string strColGroupSeparator = ",";
                                                HeaderInfo[RowCol].objFormat.ColumnNumberGroupSeparator = strColGroupSeparator;
                                            }

                                            string strColumnValue = column.Value.ToString();
                                            // The header's format object formats the value with
                                            // the control's culture from CultureInformation.
                                            string strformattedValue = HeaderInfo[RowCol].objFormat.FormatNumericField(strColumnValue, objCultureForDecimal);
                                            sbHTML.Append(strformattedValue);

                                        }

                                        sbHTML.Append("</span>");
                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (IsRowDeleted == false)
                                            {
                                                if (IsChanged == true)
                                                {
                                                    sbHTML.Append(DisplayMoreChangesImage(column, rowState));
                                                    IsChanged = false;
                                                }
                                            }
                                        }

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;

                                    // FLOAT follows the NUMBER rules but reads and writes the
                                    // header's float format settings and calls FormatFloatField.
                                    case "FLOAT":

                                        strCssColumnData = this.cssColumnDataText;
                                        if (!string.IsNullOrEmpty(column.Value))
                                        {
                                            // The same culture-dependent parse as NUMBER; an empty
                                            // value leaves decimalValue as an earlier cell set it.
                                            decimalValue = Convert.ToDecimal(column.Value);
                                        }

                                        if (column.GetAttribute("cssColumnData", "") == "" || string.IsNullOrEmpty(column.GetAttribute("cssColumnData", "")))
                                        {
                                            // Negative highlighting works as in NUMBER and also
                                            // gives way to a cell-level cssColumnData.
                                            if (HeaderInfo[RowCol].IsShowNegativeHighlighted && decimalValue < 0)
                                            {
                                                if (!string.IsNullOrEmpty(HeaderInfo[RowCol].cssHighlightedData))
                                                {
                                                    strCssColumnData = HeaderInfo[RowCol].cssHighlightedData;
                                                }
                                                else
                                                {
                                                    strCssColumnData = "TextWarning";
                                                }
                                            }
                                            else if (HeaderInfo[RowCol].cssColumnData == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].cssColumnData))
                                            {
                                                strCssColumnData = this.cssColumnDataText;
                                            }
                                            else
                                            {
                                                strCssColumnData = HeaderInfo[RowCol].cssColumnData;
                                            }
                                        }
                                        else
                                        {
                                            strCssColumnData = column.GetAttribute("cssColumnData", "");
                                        }


                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {

                                            if (!string.IsNullOrEmpty(column.GetAttribute("IsChanged", "")) && column.GetAttribute("IsChanged", "").ToUpper() == "TRUE" && IsNew == false && column.GetAttribute("StatusValue", "").ToUpper() == "CHANGED")
                                            {
                                                IsChanged = true;
                                            }
                                        }

                                        if (IsRowDeleted == true)
                                        {
                                            sbHTML.Append("<span class=\"HighlightTextDeleted\">");
                                        }
                                        else
                                        {
                                            sbHTML.Append("<span class=\"" + strCssColumnData + "\">");
                                        }

                                        if (string.IsNullOrEmpty(HeaderInfo[RowCol].ColumnFormattingRequired) || HeaderInfo[RowCol].ColumnFormattingRequired == "No")
                                        {
                                            sbHTML.Append(column.Value);
                                        }
                                        else
                                        {
                                            string strColDecimalDigits;
                                            // Float digits default to "3", and a cell's
                                            // NumberDecimalDigits overrides the header's float
                                            // setting for later cells as well.
                                            if (string.IsNullOrEmpty(column.GetAttribute("NumberDecimalDigits", "")))
                                            {
                                                if (HeaderInfo[RowCol].objFormat.ColumnFloatDecimalDigits == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnFloatDecimalDigits))
                                                {
                                                    strColDecimalDigits = "3";
                                                    HeaderInfo[RowCol].objFormat.ColumnFloatDecimalDigits = strColDecimalDigits;
                                                }
                                            }
                                            else
                                            {
                                                strColDecimalDigits = column.GetAttribute("NumberDecimalDigits", "").ToString();
                                                HeaderInfo[RowCol].objFormat.ColumnFloatDecimalDigits = strColDecimalDigits;
                                            }

                                            // Float separators default to "." and "," and are
                                            // saved on the header format.
                                            if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnFloatDecimalSeparator))
                                            {
                                                string strColDecimalSeparator = ".";
                                                HeaderInfo[RowCol].objFormat.ColumnFloatDecimalSeparator = strColDecimalSeparator;
                                            }

                                            if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnFloatGroupSeparator))
                                            {
                                                string strColGroupSeparator = ",";
                                                HeaderInfo[RowCol].objFormat.ColumnFloatGroupSeparator = strColGroupSeparator;
                                            }

                                            string strColumnValue = column.Value.ToString();
                                            // FormatFloatField receives the raw text and the
                                            // control's culture.
                                            string strformattedValue = HeaderInfo[RowCol].objFormat.FormatFloatField(strColumnValue, objCultureForDecimal);
                                            sbHTML.Append(strformattedValue);
                                        }

                                        sbHTML.Append("</span>");
                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (IsRowDeleted == false)
                                            {
                                                if (IsChanged == true)
                                                {
                                                    sbHTML.Append(DisplayMoreChangesImage(column, rowState));
                                                    IsChanged = false;
                                                }
                                            }
                                        }

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;

                                    // CURRENCY reads the cell's AMOUNT and CURRENCY child elements
                                    // rather than its whole text.
                                    case "CURRENCY":

                                        strCssColumnData = this.cssColumnDataText;
                                        XPathNavigator objXPN = column.SelectSingleNode("AMOUNT");
                                        if (objXPN != null && !string.IsNullOrEmpty(objXPN.Value))
                                        {
                                            // AMOUNT must parse with the current culture when
                                            // present. A missing or empty AMOUNT leaves
                                            // decimalValue as it was.
                                            decimalValue = Convert.ToDecimal(objXPN.Value);
                                        }

                                        if (column.GetAttribute("cssColumnData", "") == "" || string.IsNullOrEmpty(column.GetAttribute("cssColumnData", "")))
                                        {
                                            if (HeaderInfo[RowCol].IsShowNegativeHighlighted && decimalValue < 0)
                                            {
                                                if (!string.IsNullOrEmpty(HeaderInfo[RowCol].cssHighlightedData))
                                                {
                                                    strCssColumnData = HeaderInfo[RowCol].cssHighlightedData;
                                                }
                                                else
                                                {
                                                    strCssColumnData = "TextWarning";
                                                }
                                            }
                                            else if (HeaderInfo[RowCol].cssColumnData == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].cssColumnData))
                                            {
                                                strCssColumnData = this.cssColumnDataText;
                                            }
                                            else
                                            {
                                                strCssColumnData = HeaderInfo[RowCol].cssColumnData;
                                            }
                                        }
                                        else
                                        {
                                            strCssColumnData = column.GetAttribute("cssColumnData", "");
                                        }


                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (!string.IsNullOrEmpty(column.GetAttribute("IsChanged", "")) && column.GetAttribute("IsChanged", "").ToUpper() == "TRUE" && IsNew == false && column.GetAttribute("StatusValue", "").ToUpper() == "CHANGED")
                                            {
                                                IsChanged = true;
                                            }
                                        }

                                        if (IsRowDeleted == true)
                                        {
                                            sbHTML.Append("<span class=\"HighlightTextDeleted\">");
                                        }
                                        else
                                        {
                                            sbHTML.Append("<span class=\"" + strCssColumnData + "\">");
                                        }                                            

                                        if (string.IsNullOrEmpty(HeaderInfo[RowCol].ColumnFormattingRequired) || HeaderInfo[RowCol].ColumnFormattingRequired == "No")
                                        {
                                            // Unformatted output depends on which children exist.
                                            // Both give "EUR 12.5", neither gives "0", and
                                            // CURRENCY alone gives "EUR 0" unless its text is NULL
                                            // in any case, which gives "0". AMOUNT alone gives the
                                            // amount.
                                            if (HeaderInfo[RowCol].ShowCurrency)
                                            {
                                                if (column.SelectSingleNode("CURRENCY") != null && column.SelectSingleNode("AMOUNT") != null)
                                                {
                                                    sbHTML.Append(column.SelectSingleNode("CURRENCY").Value + " " + column.SelectSingleNode("AMOUNT").Value);
                                                }
                                                else if (column.SelectSingleNode("CURRENCY") == null && column.SelectSingleNode("AMOUNT") == null)
                                                {
                                                    sbHTML.Append("0");
                                                }
                                                else if (column.SelectSingleNode("CURRENCY") != null && column.SelectSingleNode("AMOUNT") == null)
                                                {
                                                    if (column.SelectSingleNode("CURRENCY").Value.ToUpper() != "NULL")
                                                    {
                                                        sbHTML.Append(column.SelectSingleNode("CURRENCY").Value + " 0" );
                                                    }
                                                    else
                                                    {
                                                        sbHTML.Append("0");
                                                    }
                                                }
                                                else if (column.SelectSingleNode("CURRENCY") == null && column.SelectSingleNode("AMOUNT") != null)
                                                {
                                                    sbHTML.Append(column.SelectSingleNode("AMOUNT").Value);
                                                }

                                            }
                                            else
                                            {
                                                // Without ShowCurrency only the amount is written,
                                                // or "0" when AMOUNT is missing.
                                                if (column.SelectSingleNode("AMOUNT") != null)
                                                {
                                                    sbHTML.Append(column.SelectSingleNode("AMOUNT").Value);
                                                }
                                                else
                                                {
                                                    sbHTML.Append("0");
                                                }
                                            }

                                        }
                                        else
                                        {
                                            string strColDecimalDigits;
                                            // Formatted currency uses "3" digits by default, and a
                                            // cell's NumberDecimalDigits is stored on the header's
                                            // currency settings.
                                            if (string.IsNullOrEmpty(column.GetAttribute("NumberDecimalDigits", "")))
                                            {
                                                if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalDigits))
                                                {
                                                    strColDecimalDigits = "3";
                                                    HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalDigits = strColDecimalDigits;
                                                }
                                            }
                                            else
                                            {
                                                strColDecimalDigits = column.GetAttribute("NumberDecimalDigits", "").ToString();
                                                HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalDigits = strColDecimalDigits;
                                            }

                                            // Currency separators default to "." and "," and are
                                            // saved on the header format.
                                            if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalSeparator))
                                            {
                                                string strColCDecimalSeparator = ".";
                                                HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalSeparator = strColCDecimalSeparator;
                                            }

                                            if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnCurrencyGroupSeparator))
                                            {
                                                string strColCGroupSeparator = ",";
                                                HeaderInfo[RowCol].objFormat.ColumnCurrencyGroupSeparator = strColCGroupSeparator;
                                            }

                                            // A missing AMOUNT is formatted as "0".
                                            string strCurrencyValue = "0";
                                            if (column.SelectSingleNode("AMOUNT") != null)
                                            {
                                                strCurrencyValue = column.SelectSingleNode("AMOUNT").Value;
                                            }

                                            string strCurrFormattedValue = HeaderInfo[RowCol].objFormat.FormatCurrencyField(strCurrencyValue, objCultureForDecimal);

                                            // With ShowCurrency, the currency code and a space go
                                            // before the formatted amount, unless CURRENCY is
                                            // missing or its text is NULL.
                                            if (HeaderInfo[RowCol].ShowCurrency)
                                            {
                                                if (column.SelectSingleNode("CURRENCY") != null)
                                                {
                                                    if (column.SelectSingleNode("CURRENCY").Value.ToUpper() != "NULL")
                                                    {
                                                        sbHTML.Append(column.SelectSingleNode("CURRENCY").Value + " " + strCurrFormattedValue);
                                                    }
                                                    else
                                                    {
                                                        sbHTML.Append(strCurrFormattedValue);
                                                    }
                                                }
                                                else
                                                {
                                                    sbHTML.Append(strCurrFormattedValue);
                                                }
                                            }
                                            else
                                            {
                                                sbHTML.Append(strCurrFormattedValue);
                                            }
                                        }

                                        sbHTML.Append("</span>");
                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (IsRowDeleted == false)
                                            {
                                                if (IsChanged == true)
                                                {
                                                    sbHTML.Append(DisplayMoreChangesImage(column, rowState));
                                                    IsChanged = false;
                                                }
                                            }
                                        }
                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;

                                    // ALDATE always passes the value through the header's date
                                    // formatter, even when column formatting is not requested.
                                    case "ALDATE":
                                            
                                        strCssColumnData = null;
                                       
                                        if (column.GetAttribute("cssColumnData", "") == "" || string.IsNullOrEmpty(column.GetAttribute("cssColumnData", "")))
                                        {
                                            if (HeaderInfo[RowCol].cssColumnData == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].cssColumnData))
                                            {
                                                strCssColumnData = this.cssColumnDataText;
                                            }
                                            else
                                            {
                                                strCssColumnData = HeaderInfo[RowCol].cssColumnData;
                                            }
                                        }
                                        else
                                        {
                                            strCssColumnData = column.GetAttribute("cssColumnData", "");
                                        }


                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (!string.IsNullOrEmpty(column.GetAttribute("IsChanged", "")) && column.GetAttribute("IsChanged", "").ToUpper() == "TRUE" && IsNew == false && column.GetAttribute("StatusValue", "").ToUpper() == "CHANGED")
                                            {
                                                IsChanged = true;
                                            }
                                        }

                                        if (IsRowDeleted == true)
                                        {
                                            sbHTML.Append("<span class=\"HighlightTextDeleted\">");
                                        }
                                        else
                                        {
                                            sbHTML.Append("<span class=\"" + strCssColumnData + "\">");
                                        }

                                        if (string.IsNullOrEmpty(HeaderInfo[RowCol].ColumnFormattingRequired) || HeaderInfo[RowCol].ColumnFormattingRequired == "No")
                                        {
                                            // Unformatted path: FormatDateField uses whatever date
                                            // format the header already holds.
                                            string strDisplayValue = HeaderInfo[RowCol].objFormat.FormatDateField(column.Value, objCultureForDecimal);
                                            sbHTML.Append(strDisplayValue);
                                        }
                                        else
                                        {
                                            string strColumnValue;
                                            string strDisplayValue;

                                            // The default date format is "dd MMMM yyyy" and the
                                            // default date-time format is "dd MMMM yyyy hh:mm tt",
                                            // a 12-hour clock with an AM/PM designator. Cell
                                            // attributes override both and stay on the header.
                                            if (string.IsNullOrEmpty(column.GetAttribute("DateFieldFormat", "")))
                                            {
                                                if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnDateFieldFormat))
                                                {
                                                    string strColDateFormat = "dd MMMM yyyy";
                                                    HeaderInfo[RowCol].objFormat.ColumnDateFieldFormat = strColDateFormat;
                                                }
                                            }
                                            else
                                            {
                                                string strColDateFormat = column.GetAttribute("DateFieldFormat", "").ToString();
                                                HeaderInfo[RowCol].objFormat.ColumnDateFieldFormat = strColDateFormat;
                                            }

                                            if (string.IsNullOrEmpty(column.GetAttribute("DateTimeFieldFormat", "")))
                                            {
                                                if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnDateTimeFieldFormat))
                                                {
                                                    string strColDateTimeFormat = "dd MMMM yyyy hh:mm tt";
                                                    HeaderInfo[RowCol].objFormat.ColumnDateTimeFieldFormat = strColDateTimeFormat;
                                                }
                                            }
                                            else
                                            {
                                                string strColDateTimeFormat = column.GetAttribute("DateTimeFieldFormat", "").ToString();
                                                HeaderInfo[RowCol].objFormat.ColumnDateTimeFieldFormat = strColDateTimeFormat;
                                            }

                                            strColumnValue = column.Value.ToString();
                                            strDisplayValue = null;

                                            // A TimeFormattingRequired that is empty or NO in any
                                            // case shows the date only; any other value shows date
                                            // and time.
                                            if (string.IsNullOrEmpty(HeaderInfo[RowCol].TimeFormattingRequired) || HeaderInfo[RowCol].TimeFormattingRequired.ToUpper() == "NO")
                                            {
                                                strDisplayValue = HeaderInfo[RowCol].objFormat.FormatDateField(strColumnValue, objCultureForDecimal);
                                            }
                                            else
                                            {
                                                strDisplayValue = HeaderInfo[RowCol].objFormat.FormatDateTimeField(strColumnValue, objCultureForDecimal);
                                            }

                                            sbHTML.Append(strDisplayValue);
                                        }

                                        sbHTML.Append("</span>");
                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (IsRowDeleted == false)
                                            {
                                                if (IsChanged == true)
                                                {
                                                    sbHTML.Append(DisplayMoreChangesImage(column, rowState));
                                                    IsChanged = false;
                                                }
                                            }
                                        }
                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;

                                    // TEXTURL writes a link to the cell's Url, with $ALTENANTNAME$
                                    // replaced, and places the CSS class on the anchor itself.
                                    case "TEXTURL":

                                        sbHTML.Append("<a href=\"");
                                        sbHTML.Append(column.GetAttribute("Url", "").Replace("$ALTENANTNAME$", TenantName));
                                        sbHTML.Append("\" ");
                                        sbHTML.Append("target=\"");

                                        // The target comes from the cell's Target attribute, else
                                        // from the header's.
                                        if (column.GetAttribute("Target", "") != "")
                                        {
                                            sbHTML.Append(column.GetAttribute("Target", ""));
                                        }
                                        else
                                        {
                                            sbHTML.Append(HeaderInfo[RowCol].Target);
                                        }

                                        sbHTML.Append("\"");

                                        strCssColumnData = null;
                                        // The class defaults to cssColumnDataTextURL here, not
                                        // cssColumnDataText as in TEXT.
                                        if (column.GetAttribute("cssColumnData", "") == "" || string.IsNullOrEmpty(column.GetAttribute("cssColumnData", "")))
                                        {
                                            if (HeaderInfo[RowCol].cssColumnData == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].cssColumnData))
                                            {
                                                strCssColumnData = this.cssColumnDataTextURL;
                                            }
                                            else
                                            {
                                                strCssColumnData = HeaderInfo[RowCol].cssColumnData;
                                            }
                                        }
                                        else
                                        {
                                            strCssColumnData = column.GetAttribute("cssColumnData", "");
                                        }
                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (!string.IsNullOrEmpty(column.GetAttribute("IsChanged", "")) && column.GetAttribute("IsChanged", "").ToUpper() == "TRUE" && IsNew == false && column.GetAttribute("StatusValue", "").ToUpper() == "CHANGED")
                                            {
                                                IsChanged = true;
                                            }
                                        }
                                        
                                        if (IsRowDeleted == true)
                                        {
                                            sbHTML.Append(" class=\"HighlightTextDeleted\"");
                                        }
                                        else
                                        {
                                            sbHTML.Append(" class=\"" + strCssColumnData + "\"");
                                        }
                                        
                                        sbHTML.Append(">");

                                        string strTextToDisplay = string.Empty;

                                        // A DisplayTextID gives localized link text; without one
                                        // the cell value is used.
                                        if (string.IsNullOrEmpty(column.GetAttribute("DisplayTextID", "")))
                                        {
                                            strTextToDisplay = column.Value;
                                        }
                                        else
                                        {
                                            string strDispTextID = column.GetAttribute("DisplayTextID", "");
                                            if (strDispTextID != string.Empty)
                                            {
                                                strTextToDisplay = Welbeza.Localization.GetString("ALResource",TenantName,strDispTextID);
                                            }
                                            else
                                            {
                                                strTextToDisplay = column.Value;
                                            }
                                            
                                        }
                                        // The link text always goes through
                                        // TrimAndReplaceSpecialChars; there is no HtmlDecoding
                                        // option in this case.
                                        strTextToDisplay = Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strTextToDisplay);

                                        strTextToDisplay = strTextToDisplay.Replace("\n", "<br/>");
                                        
                                        sbHTML.Append(strTextToDisplay);
                                        sbHTML.Append("</a>");

                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (IsRowDeleted == false)
                                            {
                                                if (IsChanged == true)
                                                {
                                                    sbHTML.Append(DisplayMoreChangesImage(column, rowState));
                                                    IsChanged = false;
                                                }
                                            }
                                        }
                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;

                                    // EDITBOX fills the next pre-built text box in this row's slot
                                    // with the cell value and adds it to the cell.
                                    case "EDITBOX":

                                        bool isEBdisabled = false;

                                        // The cell's IsDisabled is parsed with bool.TryParse,
                                        // which accepts "true" or "false" in any case. Other text
                                        // such as "yes" counts as enabled, and a missing attribute
                                        // falls back to the header's IsDisabled.
                                        if (string.IsNullOrEmpty(column.GetAttribute("IsDisabled", "")))
                                        {
                                            isEBdisabled = HeaderInfo[RowCol].IsDisabled;
                                        }
                                        else
                                        {
                                            if (!bool.TryParse(column.GetAttribute("IsDisabled", ""), out isEBdisabled))
                                            {
                                                isEBdisabled = false;
                                            }
                                        }

                                        int boxWidth = 0;
                                        // Width in characters: the cell's ControlWidth, 20 when
                                        // that is not an integer, and the header's CtrlWidth when
                                        // the attribute is absent.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlWidth", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlWidth", ""), out boxWidth))
                                            {
                                                boxWidth = 20;
                                            }
                                        }
                                        else
                                        {
                                            boxWidth = HeaderInfo[RowCol].CtrlWidth;
                                        }

                                        string strEBCssClass = "";
                                        // The CSS class is the cell's ControlCssClass, else the
                                        // header's CtrlCssClass, else DefaultCss.
                                        if (column.GetAttribute("ControlCssClass", "") != "")
                                        {
                                            strEBCssClass = column.GetAttribute("ControlCssClass", "");
                                        }
                                        else if (HeaderInfo[RowCol].CtrlCssClass != "")
                                        {
                                            strEBCssClass = HeaderInfo[RowCol].CtrlCssClass;
                                        }
                                        else
                                        {
                                            strEBCssClass = this.DefaultCss;
                                        }

                                        // InnerXml keeps entity-encoded text, so it is
                                        // HTML-decoded before being placed in the box.
                                        string strEBText = column.InnerXml;

                                        // Unformatted boxes show the decoded text. The same text,
                                        // width, class and column name are recorded in
                                        // EditBoxValueList at the matching indexes.
                                        if (string.IsNullOrEmpty(HeaderInfo[RowCol].ColumnFormattingRequired) || HeaderInfo[RowCol].ColumnFormattingRequired == "No")
                                        {
                                            EditBoxList[TotalEditBoxes][ControlCount].Text = Page.Server.HtmlDecode(strEBText);
                                            EditBoxValueList[TotalEditBoxes][ControlCount].AddXMLEditBoxInfo(Page.Server.HtmlDecode(strEBText), boxWidth, strEBCssClass, HeaderInfo[RowCol].ColumnName);
                                        }
                                        else
                                        {
                                            string strEBType = null;
                                            string strEBColDecimalDigits = null;
                                            string strEBColDecimalSeparator = null;
                                            string strEBValueDisplayed = null;

                                            // Formatted boxes pick a formatter by the header's
                                            // validation data type. An empty type counts as Text
                                            // and reaches the default branch.
                                            strEBType = HeaderInfo[RowCol].Validation.DataType.ToString();
                                            if (string.IsNullOrEmpty(strEBType))
                                            {
                                                strEBType = "Text";
                                            }

                                            switch (strEBType.ToUpper())
                                            {
                                                case "NUMBER":
                                                case "INTEGER":

                                                    // Number digits default to "3", and a cell's
                                                    // NumberDecimalDigits is saved on the header for
                                                    // later cells.
                                                    if (string.IsNullOrEmpty(column.GetAttribute("NumberDecimalDigits", "")))
                                                    {
                                                        if (HeaderInfo[RowCol].objFormat.ColumnNumberDecimalDigits == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnNumberDecimalDigits))
                                                        {
                                                            strEBColDecimalDigits = "3";
                                                            HeaderInfo[RowCol].objFormat.ColumnNumberDecimalDigits = strEBColDecimalDigits;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        strEBColDecimalDigits = column.GetAttribute("NumberDecimalDigits", "").ToString();
                                                        HeaderInfo[RowCol].objFormat.ColumnNumberDecimalDigits = strEBColDecimalDigits;
                                                    }

                                                    if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnNumberDecimalSeparator))
                                                    {
                                                        strEBColDecimalSeparator = ".";
                                                        HeaderInfo[RowCol].objFormat.ColumnNumberDecimalSeparator = strEBColDecimalSeparator;
                                                    }

                                                    // Setting the group separator to empty on the shared
                                                    // header format also leaves it empty for later uses
                                                    // of this header's number format.
                                                    HeaderInfo[RowCol].objFormat.ColumnNumberGroupSeparator = ""; // No group separators required in edit control
                                                    strEBValueDisplayed = column.Value.ToString();
                                                    // The formatted value becomes both the box text and
                                                    // the recorded value, so both start from the same
                                                    // string.
                                                    string strEditBoxFormattedValue = HeaderInfo[RowCol].objFormat.FormatNumericField(strEBValueDisplayed, objCultureForDecimal);
                                                    EditBoxList[TotalEditBoxes][ControlCount].Text = strEditBoxFormattedValue;
                                                    EditBoxValueList[TotalEditBoxes][ControlCount].AddXMLEditBoxInfo(strEditBoxFormattedValue, boxWidth, strEBCssClass, HeaderInfo[RowCol].ColumnName);

                                                    break;
                                                // FLOAT edit boxes follow the same steps using the
                                                // header's float settings and FormatFloatField.
                                                case "FLOAT":
                                                    if (string.IsNullOrEmpty(column.GetAttribute("NumberDecimalDigits", "")))
                                                    {
                                                        if (HeaderInfo[RowCol].objFormat.ColumnFloatDecimalDigits == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnFloatDecimalDigits))
                                                        {
                                                            strEBColDecimalDigits = "3";
                                                            HeaderInfo[RowCol].objFormat.ColumnFloatDecimalDigits = strEBColDecimalDigits;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        strEBColDecimalDigits = column.GetAttribute("NumberDecimalDigits", "").ToString();
                                                        HeaderInfo[RowCol].objFormat.ColumnFloatDecimalDigits = strEBColDecimalDigits;
                                                    }

                                                    if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnFloatDecimalSeparator))
                                                    {
                                                        strEBColDecimalSeparator = ".";
                                                        HeaderInfo[RowCol].objFormat.ColumnFloatDecimalSeparator = strEBColDecimalSeparator;
                                                    }

                                                    HeaderInfo[RowCol].objFormat.ColumnFloatGroupSeparator = ""; // No group separators required in edit control
                                                    strEBValueDisplayed = column.Value.ToString();
                                                    string strEdtBoxFormattedValue = HeaderInfo[RowCol].objFormat.FormatFloatField(strEBValueDisplayed, objCultureForDecimal);
                                                    EditBoxList[TotalEditBoxes][ControlCount].Text = strEdtBoxFormattedValue;
                                                    EditBoxValueList[TotalEditBoxes][ControlCount].AddXMLEditBoxInfo(strEdtBoxFormattedValue, boxWidth, strEBCssClass, HeaderInfo[RowCol].ColumnName);
                                                    break;

                                                // CURRENCY edit boxes format the cell's whole text
                                                // value, not an AMOUNT child as the CURRENCY display
                                                // case does.
                                                case "CURRENCY":
                                                    if (string.IsNullOrEmpty(column.GetAttribute("NumberDecimalDigits", "")))
                                                    {
                                                        if (HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalDigits == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalDigits))
                                                        {
                                                            strEBColDecimalDigits = "3";
                                                            HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalDigits = strEBColDecimalDigits;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        strEBColDecimalDigits = column.GetAttribute("NumberDecimalDigits", "").ToString();
                                                        HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalDigits = strEBColDecimalDigits;
                                                    }

                                                    if (string.IsNullOrEmpty(HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalSeparator))
                                                    {
                                                        strEBColDecimalSeparator = ".";
                                                        HeaderInfo[RowCol].objFormat.ColumnCurrencyDecimalSeparator = strEBColDecimalSeparator;
                                                    }

                                                    HeaderInfo[RowCol].objFormat.ColumnCurrencyGroupSeparator = ""; // No group separators required in edit control
                                                    strEBValueDisplayed = column.Value.ToString();
                                                    string strEBCurrFormattedValue = HeaderInfo[RowCol].objFormat.FormatCurrencyField(strEBValueDisplayed, objCultureForDecimal);
                                                    EditBoxList[TotalEditBoxes][ControlCount].Text = strEBCurrFormattedValue;
                                                    EditBoxValueList[TotalEditBoxes][ControlCount].AddXMLEditBoxInfo(strEBCurrFormattedValue, boxWidth, strEBCssClass, HeaderInfo[RowCol].ColumnName);
                                                    break;

                                                // Any other data type shows the decoded inner XML,
                                                // as in the unformatted path.
                                                default:
                                                    EditBoxList[TotalEditBoxes][ControlCount].Text = Page.Server.HtmlDecode(strEBText);
                                                    EditBoxValueList[TotalEditBoxes][ControlCount].AddXMLEditBoxInfo(Page.Server.HtmlDecode(strEBText), boxWidth, strEBCssClass, HeaderInfo[RowCol].ColumnName);
                                                    break;
                                            }

                                        }



                                        // TextBox.Columns sets the visible width in characters.
                                        EditBoxList[TotalEditBoxes][ControlCount].Columns = boxWidth;

                                        // This only ever disables the box; Enabled is never set
                                        // back to true here.
                                        if (isEBdisabled)
                                        {
                                            EditBoxList[TotalEditBoxes][ControlCount].Enabled = false;
                                        }

                                        if (strEBCssClass != "")
                                        {
                                            EditBoxList[TotalEditBoxes][ControlCount].CssClass = strEBCssClass;
                                        }

                                        // The header's event attribute is added only when both the
                                        // event type and the handler are non-empty.
                                        if (HeaderInfo[RowCol].EventType != "" && HeaderInfo[RowCol].EventHandler != "")
                                        {
                                            EditBoxList[TotalEditBoxes][ControlCount].Attributes.Add(HeaderInfo[RowCol].EventType, HeaderInfo[RowCol].EventHandler);
                                        }

                                        editBox = EditBoxList[TotalEditBoxes][ControlCount];
                                        // Validation script is attached before the control joins
                                        // the container.
                                        SetValidationJavaScript(ref editBox, HeaderInfo[RowCol]);
                                        ItemContainer.Controls.Add(EditBoxList[TotalEditBoxes][ControlCount]);
                                        // The next EDITBOX cell in this row uses the next slot.
                                        TotalEditBoxes = TotalEditBoxes + 1;

                                        break;

                                    // TEXTAREA follows the EDITBOX pattern and also sets rows.
                                    case "TEXTAREA":
                                        bool isTAdisabled = false;
                                        if (string.IsNullOrEmpty(column.GetAttribute("IsDisabled", "")))
                                        {
                                            isTAdisabled = HeaderInfo[RowCol].IsDisabled;
                                        }
                                        else
                                        {
                                            if (!bool.TryParse(column.GetAttribute("IsDisabled", ""), out isTAdisabled))
                                            {
                                                isTAdisabled = false;
                                            }
                                        }

                                        // Rows come from the cell's ControlHeight, 3 when that is
                                        // not an integer, and the header's CtrlHeight when absent.
                                        int boxHeight = 0;
                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlHeight", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlHeight", ""), out boxHeight))
                                            {
                                                boxHeight = 3;
                                            }
                                        }
                                        else
                                        {
                                            boxHeight = HeaderInfo[RowCol].CtrlHeight;
                                        }

                                        // Columns come from the cell's ControlWidth, 22 when that
                                        // is not an integer, and the header's CtrlWidth when
                                        // absent.
                                        boxWidth = 0;
                                        if (!string.IsNullOrEmpty(column.GetAttribute("ControlWidth", "")))
                                        {
                                            if (!int.TryParse(column.GetAttribute("ControlWidth", ""), out boxWidth))
                                            {
                                                boxWidth = 22;
                                            }
                                        }
                                        else
                                        {
                                            boxWidth = HeaderInfo[RowCol].CtrlWidth;
                                        }

                                        string strTACssClass = "";
                                        if (column.GetAttribute("ControlCssClass", "") != "")
                                        {
                                            strTACssClass = column.GetAttribute("ControlCssClass", "");
                                        }
                                        else if (HeaderInfo[RowCol].CtrlCssClass != "")
                                        {
                                            strTACssClass = HeaderInfo[RowCol].CtrlCssClass;
                                        }
                                        else
                                        {
                                            strTACssClass = this.DefaultCss;
                                        }

                                       
                                        // The decoded inner XML feeds both the recorded value and
                                        // the visible text, so the two match.
                                        string strTextAreaText = column.InnerXml;
                                        TextAreaValueList[TotalTextAreas][ControlCount].AddXMLTextAreaInfo(Page.Server.HtmlDecode(strTextAreaText), boxHeight, boxWidth, strTACssClass, HeaderInfo[RowCol].ColumnName);
                                        TextAreaList[TotalTextAreas][ControlCount].Text = Page.Server.HtmlDecode(strTextAreaText);
                                        TextAreaList[TotalTextAreas][ControlCount].Rows = boxHeight;
                                        TextAreaList[TotalTextAreas][ControlCount].Columns = boxWidth;

                                        if (isTAdisabled)
                                        {
                                            TextAreaList[TotalTextAreas][ControlCount].Enabled = false;
                                        }

                                        if (strTACssClass != "")
                                        {
                                            TextAreaList[TotalTextAreas][ControlCount].CssClass = strTACssClass;
                                        }

                                        if (HeaderInfo[RowCol].EventType != "" && HeaderInfo[RowCol].EventHandler != "")
                                        {
                                            TextAreaList[TotalTextAreas][ControlCount].Attributes.Add(HeaderInfo[RowCol].EventType, HeaderInfo[RowCol].EventHandler);
                                        }

                                        editBox = TextAreaList[TotalTextAreas][ControlCount];
                                        SetValidationJavaScript(ref editBox, HeaderInfo[RowCol]);

                                        ItemContainer.Controls.Add(TextAreaList[TotalTextAreas][ControlCount]);
                                        TotalTextAreas = TotalTextAreas + 1;

                                        break;

                                    // CHECKBOX takes its disabled state as EDITBOX does, but its
                                    // class comes from the cell or the header only, with no
                                    // DefaultCss fallback.
                                    case "CHECKBOX":
                                        bool isChkdisabled = false;
                                        if (string.IsNullOrEmpty(column.GetAttribute("IsDisabled", "")))
                                        {
                                            isChkdisabled = HeaderInfo[RowCol].IsDisabled;
                                        }
                                        else
                                        {
                                            if (!bool.TryParse(column.GetAttribute("IsDisabled", ""), out isChkdisabled))
                                            {
                                                isChkdisabled = false;
                                            }
                                        }

                                        string strCKCssClass = "";
                                        if (column.GetAttribute("ControlCssClass", "") != "")
                                        {
                                            strCKCssClass = column.GetAttribute("ControlCssClass", "");
                                        }
                                        else
                                        {
                                            strCKCssClass = HeaderInfo[RowCol].CtrlCssClass;
                                        }

                                        bool blnChecked = false;
                                        // Selected must parse as a boolean to check the box; any
                                        // other text leaves it unchecked.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("Selected", "")))
                                        {
                                            if (!bool.TryParse(column.GetAttribute("Selected", ""), out blnChecked))
                                            {
                                                blnChecked = false;
                                            }
                                        }

                                        if (isChkdisabled)
                                        {
                                            CheckBoxList[TotalCheckBoxes][ControlCount].Enabled = false;
                                        }

                                        // The recorded value and the visible Checked state come
                                        // from the same parsed flag.
                                        CheckBoxValueList[TotalCheckBoxes][ControlCount].AddXMLCheckBoxInfo(blnChecked, strCKCssClass, HeaderInfo[RowCol].ColumnName);
                                        CheckBoxList[TotalCheckBoxes][ControlCount].Checked = blnChecked;

                                        if (strCKCssClass != "")
                                        {
                                            CheckBoxList[TotalCheckBoxes][ControlCount].CssClass = strCKCssClass;
                                        }

                                        if (HeaderInfo[RowCol].EventType != "" && HeaderInfo[RowCol].EventHandler != "")
                                        {
                                            CheckBoxList[TotalCheckBoxes][ControlCount].Attributes.Add(HeaderInfo[RowCol].EventType, HeaderInfo[RowCol].EventHandler);
                                        }

                                        editBox = CheckBoxList[TotalCheckBoxes][ControlCount];
                                        SetValidationJavaScript(ref editBox, HeaderInfo[RowCol]);
                                        ItemContainer.Controls.Add(CheckBoxList[TotalCheckBoxes][ControlCount]);
                                        TotalCheckBoxes = TotalCheckBoxes + 1;

                                        break;

                                    // RADIOBUTTON adds one radio per cell and can add a button
                                    // beside it.
                                    case "RADIOBUTTON":
                                        bool isRadiodisabled = false;
                                        if (string.IsNullOrEmpty(column.GetAttribute("IsDisabled", "")))
                                        {
                                            isRadiodisabled = HeaderInfo[RowCol].IsDisabled;
                                        }
                                        else
                                        {
                                            if (!bool.TryParse(column.GetAttribute("IsDisabled", ""), out isRadiodisabled))
                                            {
                                                isRadiodisabled = false;
                                            }
                                        }

                                        string strRDcssClass = "";
                                        if (column.GetAttribute("ControlCssClass", "") != "")
                                        {
                                            strRDcssClass = column.GetAttribute("ControlCssClass", "");
                                        }
                                        else
                                        {
                                            strRDcssClass = HeaderInfo[RowCol].CtrlCssClass;
                                        }

                                        if (isRadiodisabled)
                                        {
                                            RadioButtonList[TotalRadioButtons][ControlCount].Enabled = false;
                                        }

                                        // The value list always records the radio as unchecked,
                                        // whatever checked state is set below.
                                        RadioButtonValueList[TotalRadioButtons][ControlCount].AddXMLRadioInfo(false, strRDcssClass, HeaderInfo[RowCol].ColumnName);

                                        blnChecked = false;
                                        if (!string.IsNullOrEmpty(column.GetAttribute("Selected", "")))
                                        {
                                            if (!bool.TryParse(column.GetAttribute("Selected", ""), out blnChecked))
                                            {
                                                blnChecked = false;
                                            }
                                        }

                                        // Checked is touched only when the header's ShowChecked is
                                        // on or the cell's Selected is true, and then Selected is
                                        // parsed again. ShowChecked with no Selected gives
                                        // checked, and ShowChecked with Selected "false" gives
                                        // unchecked. When neither applies, Checked is left as it
                                        // was.
                                        if (HeaderInfo[RowCol].ShowChecked || blnChecked)
                                        {
                                            blnChecked = true;
                                            if (!string.IsNullOrEmpty(column.GetAttribute("Selected", "")))
                                            {
                                                if (!bool.TryParse(column.GetAttribute("Selected", ""), out blnChecked))
                                                {
                                                    blnChecked = false;
                                                }
                                            }

                                            RadioButtonList[TotalRadioButtons][ControlCount].Checked = blnChecked;
                                        }
                                        if (strRDcssClass != "")
                                        {
                                            RadioButtonList[TotalRadioButtons][ControlCount].CssClass = strRDcssClass;
                                        }

                                        // GroupName is the row's Order, so radio cells in one row
                                        // form a single group; Order 7 gives group "7".
                                        RadioButtonList[TotalRadioButtons][ControlCount].GroupName = StartPosition.ToString();

                                        if (HeaderInfo[RowCol].EventType != "" && HeaderInfo[RowCol].EventHandler != "")
                                        {
                                            RadioButtonList[TotalRadioButtons][ControlCount].Attributes.Add(HeaderInfo[RowCol].EventType, HeaderInfo[RowCol].EventHandler);
                                        }

                                        editBox = RadioButtonList[TotalRadioButtons][ControlCount];
                                        SetValidationJavaScript(ref editBox, HeaderInfo[RowCol]);

                                        // ShowButton wraps the radio and a button in a two-cell
                                        // table, and the radio is added after the table opening is
                                        // flushed.
                                        if (HeaderInfo[RowCol].ShowButton)
                                        {
                                            sbHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\"><tr>");
                                            sbHTML.Append("<td valign=\"bottom\" align=\"left\">");
                                            ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                            sbHTML.Remove(0, sbHTML.Length);
                                            ItemContainer.Controls.Add(RadioButtonList[TotalRadioButtons][ControlCount]);
                                            // "</td><td>" waits in the buffer and is flushed just
                                            // before the button is added.
                                            sbHTML.Append("</td><td>");
                                        }
                                        else
                                        {
                                            ItemContainer.Controls.Add(RadioButtonList[TotalRadioButtons][ControlCount]);
                                        }

                                        if (HeaderInfo[RowCol].ShowButton)
                                        {
                                            // The button type follows the same ALButtonType rule
                                            // as in DIGITALASSET.
                                            if (!string.IsNullOrEmpty(column.GetAttribute("ALButtonType", "")))
                                            {
                                                if (string.Compare(column.GetAttribute("ALButtonType", ""), "ALButton", true) == 0)
                                                {
                                                    ALButtonList[TotalButtons][ControlCount].UIType = ALButton.ALButtonType.LargeButton;
                                                    ButtonValueList[TotalButtons][ControlCount].ButtonType = ALButton.ALButtonType.LargeButton;
                                                }
                                                else
                                                {
                                                    ALButtonList[TotalButtons][ControlCount].UIType = ALButton.ALButtonType.LinkButton;
                                                    ButtonValueList[TotalButtons][ControlCount].ButtonType = ALButton.ALButtonType.LinkButton;
                                                }
                                            }
                                            else
                                            {
                                                ALButtonList[TotalButtons][ControlCount].UIType = HeaderInfo[RowCol].ButtonType;
                                                ButtonValueList[TotalButtons][ControlCount].ButtonType = HeaderInfo[RowCol].ButtonType;
                                            }

                                            // The header's ALButtonText is used when the cell has
                                            // neither ALButtonTextID nor ALButtonText. Otherwise
                                            // the text is resolved from the cell's attributes.
                                            if (string.IsNullOrEmpty(column.GetAttribute("ALButtonTextID", "")) && string.IsNullOrEmpty(column.GetAttribute("ALButtonText", "")))
                                            {
                                                ((LinkButton)ALButtonList[TotalButtons][ControlCount]).Text = HeaderInfo[RowCol].ALButtonText;
                                                ButtonValueList[TotalButtons][ControlCount].ButtonTextValue = HeaderInfo[RowCol].ALButtonText;
                                            }
                                            else
                                            {
                                                ((LinkButton)ALButtonList[TotalButtons][ControlCount]).Text = Welbeza.Localization.GetString("ALResource", TenantName, "ALButtonTextID", "ALButtonText", (string)null, column);
                                                ButtonValueList[TotalButtons][ControlCount].ButtonTextValue = Welbeza.Localization.GetString("ALResource", TenantName, "ALButtonTextID", "ALButtonText", (string)null, column);
                                            }
                                            ButtonValueList[TotalButtons][ControlCount].ButtonColumnName = HeaderInfo[RowCol].ColumnName;
                                            
                                            // The Url supports $ALTENANTNAME$ and $ALROWNUMBER$
                                            // placeholders. Example:
                                            // "/$ALTENANTNAME$/Edit.aspx?r=$ALROWNUMBER$" with
                                            // tenant "t1" and RowNumber 4 becomes
                                            // "/t1/Edit.aspx?r=4".
                                            if (!string.IsNullOrEmpty(column.GetAttribute("Url", "")))
                                            {
                                                string ALBURLString;
                                                ALBURLString = column.GetAttribute("Url", "");
                                                ALBURLString = ALBURLString.Replace("$ALTENANTNAME$", TenantName);
                                                ALBURLString = ALBURLString.Replace("$ALROWNUMBER$", RowNumber.ToString());
                                                ((WebControl)ALButtonList[TotalButtons][ControlCount]).Attributes.Add("href", ALBURLString);
                                                ButtonValueList[TotalButtons][ControlCount].ButtonUrl = ALBURLString;
                                            }
                                             
                                            ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                            sbHTML.Remove(0, sbHTML.Length);
                                            ItemContainer.Controls.Add(ALButtonList[TotalButtons][ControlCount]);
                                            TotalButtons = TotalButtons + 1;

                                            sbHTML.Append("</td></tr></table>");
                                            ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                            sbHTML.Remove(0, sbHTML.Length);

                                       }
                                        // The radio counter advances whether or not a button was
                                        // shown, while TotalButtons advances only with a button.
                                        TotalRadioButtons = TotalRadioButtons + 1;

                                        break;

                                    // JCALENDAR shows a formatted date and keeps a hidden "day
                                    // month-name year" text built with English month names.
                                    case "JCALENDAR":

                                        string strJCText = "";
                                        string strJCActual = "";

                                        string[] arrMonth = new string[]{"January",
                                            "February",
                                            "March",
                                            "April",
                                            "May",
                                            "June",
                                            "July",
                                            "August",
                                            "September",
                                            "October",
                                            "November",
                                            "December"};

                                        // When the value or any of Day, Month or Year is missing,
                                        // the header's JCalendarDate and its Day, Month and Year
                                        // are used.
                                        if (column.Value == "" || column.GetAttribute("Day", "") == "" || column.GetAttribute("Month", "") == "" || column.GetAttribute("Year", "") == "")
                                        {
                                            strJCText = HeaderInfo[RowCol].JCalendarDate;
                                            try
                                            {
                                                strJCText = HeaderInfo[RowCol].objFormat.FormatDateField(strJCText, objCultureForDecimal);
                                                int monthValue;
                                                // The header's Month must be an integer. Non-integer
                                                // text blanks both texts, and a number outside 1 to
                                                // 12 throws on the array index and is caught, which
                                                // also blanks both. Formatter exceptions are caught
                                                // the same way.
                                                bool ableToParse = int.TryParse(HeaderInfo[RowCol].Month, out monthValue);
                                                if (!ableToParse)
                                                {
                                                    strJCText = "";
                                                    strJCActual = "";
                                                }
                                                else
                                                {
                                                    strJCActual = HeaderInfo[RowCol].Day + " " + arrMonth[monthValue - 1] + " " + HeaderInfo[RowCol].Year;
                                                }
                                            }
                                            catch
                                            {
                                                strJCText = "";
                                                strJCActual = "";
                                            }
                                        }
                                        else
                                        {
                                            strJCText = column.Value;
                                            strJCText = HeaderInfo[RowCol].objFormat.FormatDateField(strJCText, objCultureForDecimal);
                                            // A cell Month of "3" gives "March" in the hidden
                                            // text. This path has no catch, so a non-numeric or
                                            // out-of-range Month throws.
                                            strJCActual = column.GetAttribute("Day", "") + " " + arrMonth[Convert.ToInt32(column.GetAttribute("Month", "")) - 1] + " " + column.GetAttribute("Year", "") ;
                                        }

                                        JCalValueList[TotalJCalendars][ControlCount].AddXMLJCalInfo(strJCText, strJCActual, HeaderInfo[RowCol].ColumnName);
                                        JCalList[TotalJCalendars][ControlCount].Text = strJCText;

                                        isChkdisabled = false;
                                        // Convert.ToBoolean throws on text other than true or
                                        // false, and that case is treated as enabled.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("IsDisabled", "")))
                                        {
                                            try
                                            {
                                                isChkdisabled = Convert.ToBoolean(column.GetAttribute("IsDisabled", ""));
                                            }
                                            catch (Exception)
                                            {
                                                isChkdisabled = false;
                                            }
                                        }
                                        else
                                        {
                                            isChkdisabled = HeaderInfo[RowCol].IsDisabled;
                                        }

                                        if (isChkdisabled)
                                        {
                                            // A disabled calendar gets the READONLY display type
                                            // rather than Enabled set to false.
                                            JCalList[TotalJCalendars][ControlCount].DisplayType = "READONLY";
                                        }

                                        JCalList[TotalJCalendars][ControlCount].HiddenText = strJCActual;
                                        // DateFormat is set only when ColumnFormattingRequired is
                                        // YES in any case. This ToUpper call needs the header
                                        // value to be non-null.
                                        if (HeaderInfo[RowCol].ColumnFormattingRequired.ToUpper() == "YES")
                                        {
                                            JCalList[TotalJCalendars][ControlCount].DateFormat = HeaderInfo[RowCol].objFormat.ColumnDateFieldFormat;
                                        }

                                        ItemContainer.Controls.Add(JCalList[TotalJCalendars][ControlCount]);
                                        TotalJCalendars = TotalJCalendars + 1;

                                        break;

                                    // DROPDOWNLIST fills the next pre-built list in this row's
                                    // slot with items and records them for the value list.
                                    case "DROPDOWNLIST":

                                        string strDDCssClass = "";
                                        List<DropDownListItem> dropDownItems = new List<DropDownListItem>();

                                        // Items come from the cell's Item children when any exist,
                                        // else from the header's ListItems.
                                        XPathNodeIterator itNavDD = column.SelectChildren("Item", "");
                                        int indexDD = itNavDD.Count;
                                        if (indexDD > 0)
                                        {
                                            string strValue = "";
                                            // The iterator is moved onto the first item before the
                                            // loop and advanced at the end of each pass, for Count
                                            // passes in total.
                                            itNavDD.MoveNext();
                                            for (int i = 0; i < indexDD; i++)
                                            {
                                                ListItem List = new ListItem();

                                                strValue = itNavDD.Current.GetAttribute("Text", "");

                                                // With a named hierarchy, item text is mapped as in
                                                // TEXT: by path, through dicNHKeyValue, or left as
                                                // stored.
                                                if (!string.IsNullOrEmpty(HeaderInfo[RowCol].NamedHierarchyID))
                                                {
                                                    if (IsShowSelValue)
                                                    {
                                                        List.Text = Welbeza.ALCommon.GetLocalizedNHValueByPath(TenantName, strValue, HeaderInfo[RowCol].dicNHKeyValue);
                                                    }
                                                    else
                                                    {
                                                        if (HeaderInfo[RowCol].dicNHKeyValue.ContainsKey(strValue))
                                                        {
                                                            List.Text = Welbeza.Localization.GetString("ALResource", TenantName, HeaderInfo[RowCol].dicNHKeyValue[strValue]);
                                                        }
                                                        else
                                                        {
                                                            List.Text = strValue;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    List.Text = strValue;
                                                }
                                                List.Value = itNavDD.Current.GetAttribute("Value", "");

                                                // An item is selected when its Selected attribute is
                                                // TRUE in any case.
                                                if (itNavDD.Current.GetAttribute("Selected", "").ToUpper() == "TRUE")
                                                { List.Selected = true; }
                                                else
                                                { List.Selected = false; }

                                                // dropDownItems mirrors each item's text, value and
                                                // selection for DDLValueList.
                                                dropDownItems.Add(new DropDownListItem(List.Text, List.Value, List.Selected));
                                                DDLList[TotalDropDowns][ControlCount].Items.Add(List);
                                                itNavDD.MoveNext();
                                            }
                                        }
                                        else
                                        {
                                            string strSelectedText = "";
                                            string strSelectedValue = "";

                                            strSelectedText = column.GetAttribute("SelectedText", "");
                                            strSelectedValue = column.GetAttribute("SelectedValue", "");

                                            string strItemPath = "";

                                            for (int i = 0; i < HeaderInfo[RowCol].ListItems.Count; i++)
                                            {
                                                ListItem List = new ListItem();
                                                strItemPath = HeaderInfo[RowCol].ListItems[i].ItemText;

                                                if (!string.IsNullOrEmpty(HeaderInfo[RowCol].NamedHierarchyID))
                                                {
                                                    if (IsShowSelValue)
                                                    {
                                                        List.Text = Welbeza.ALCommon.GetLocalizedNHValueByPath(TenantName, strItemPath, HeaderInfo[RowCol].dicNHKeyValue);
                                                    }
                                                    else
                                                    {
                                                        if (HeaderInfo[RowCol].dicNHKeyValue.ContainsKey(strItemPath))
                                                        {
                                                            List.Text = Welbeza.Localization.GetString("ALResource", TenantName, HeaderInfo[RowCol].dicNHKeyValue[strItemPath]);
                                                        }
                                                        else
                                                        {
                                                            List.Text = strItemPath;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    List.Text = strItemPath;
                                                }
                
                                                List.Value = HeaderInfo[RowCol].ListItems[i].ItemValue;

                                                // When both SelectedText and SelectedValue are set,
                                                // an item is selected exactly when its value equals
                                                // SelectedValue; the text comparison does not change
                                                // the result. Example: SelectedValue "2" selects the
                                                // item whose Value is "2". Otherwise each header
                                                // item keeps its own Selected default.
                                                if (strSelectedText != "" && strSelectedValue != "")
                                                {
                                                    if (strSelectedText == List.Text && strSelectedValue == List.Value)
                                                    {
                                                        List.Selected = true;
                                                    }
                                                    else if (strSelectedValue == List.Value)
                                                    {
                                                        List.Selected = true;
                                                    }
                                                    else
                                                    {
                                                        List.Selected = false;
                                                    }

                                                }
                                                else
                                                { List.Selected = HeaderInfo[RowCol].ListItems[i].Selected; }

                                                dropDownItems.Add(new DropDownListItem(List.Text, List.Value, List.Selected));
                                                DDLList[TotalDropDowns][ControlCount].Items.Add(List);
                                            }
                                        }
                                        // The class is the cell's ControlCssClass, else the
                                        // header's CtrlCssClass, else DefaultCss.
                                        if (column.GetAttribute("ControlCssClass", "") != "")
                                        {
                                            strDDCssClass = column.GetAttribute("ControlCssClass", "");
                                        }
                                        else if (HeaderInfo[RowCol].CtrlCssClass != "")
                                        {
                                            strDDCssClass = HeaderInfo[RowCol].CtrlCssClass;
                                        }
                                        else
                                        {
                                            strDDCssClass = this.DefaultCss;
                                        }

                                        // The disabled state is parsed as in EDITBOX, with
                                        // unparsable text counting as enabled.
                                        isChkdisabled = false;
                                        if (!string.IsNullOrEmpty(column.GetAttribute("IsDisabled", "")))
                                        {
                                            if (!bool.TryParse(column.GetAttribute("IsDisabled", ""), out isChkdisabled))
                                            {
                                                isChkdisabled = false;
                                            }
                                        }
                                        else
                                        {
                                            isChkdisabled = HeaderInfo[RowCol].IsDisabled;
                                        }

                                        if (isChkdisabled)
                                        {
                                            DDLList[TotalDropDowns][ControlCount].Enabled = false;
                                        }

                                        DDLValueList[TotalDropDowns][ControlCount].AddXMLDDLInfo(dropDownItems, strDDCssClass, HeaderInfo[RowCol].ColumnName);

                                        if (strDDCssClass != "")
                                        {
                                            DDLList[TotalDropDowns][ControlCount].CssClass = strDDCssClass;
                                        }

                                        if (HeaderInfo[RowCol].EventType != "" && HeaderInfo[RowCol].EventHandler != "")
                                        {
                                            DDLList[TotalDropDowns][ControlCount].Attributes.Add(HeaderInfo[RowCol].EventType, HeaderInfo[RowCol].EventHandler);
                                        }
                                        
                                        editBox = DDLList[TotalDropDowns][ControlCount];
                                        SetValidationJavaScript(ref editBox, HeaderInfo[RowCol]);
                                        ItemContainer.Controls.Add(DDLList[TotalDropDowns][ControlCount]);
                                        TotalDropDowns = TotalDropDowns + 1;
                                      
                                        break;

                                    // HTML writes the cell's inner XML as markup with no span or
                                    // class around it.
                                    case "HTML":
                                        string strHTMLTooltip;
                                        string strHTMLInfo;

                                        strHTMLTooltip = null;
                                        // A DisplayTextID whose localized text is non-empty
                                        // replaces the whole cell content.
                                        if (column.GetAttribute("DisplayTextID", "") != string.Empty)
                                        {
                                            string htmlDispTextID = column.GetAttribute("DisplayTextID", "");
                                            if (htmlDispTextID != "") { strHTMLTooltip = Welbeza.Localization.GetString("ALResource", TenantName, htmlDispTextID); }
                                        }

                                        // Headers with HtmlDecoding decode entities first.
                                        // Newlines become <br/> only when the header's
                                        // ReplaceNewLineWithBR is "true" in any case.
                                        if (HeaderInfo[RowCol].HtmlDecoding)
                                        {
                                            strHTMLInfo = column.InnerXml;
                                            strHTMLInfo = Page.Server.HtmlDecode(strHTMLInfo);

                                            if (replaceCarriage == true)
                                            {
                                                strHTMLInfo = strHTMLInfo.Replace("\n", "<br/>");
                                            }
                                            if (!string.IsNullOrEmpty(strHTMLTooltip))
                                            {
                                                sbHTML.Append(strHTMLTooltip);
                                            }
                                            else
                                            {
                                                sbHTML.Append(strHTMLInfo);
                                            }
                                        }
                                        else
                                        {
                                            strHTMLInfo = column.InnerXml;

                                            if (replaceCarriage == true)
                                            {
                                                strHTMLInfo = strHTMLInfo.Replace("\n", "<br/>");
                                            }
                                            if (!string.IsNullOrEmpty(strHTMLTooltip))
                                            {
                                                sbHTML.Append(strHTMLTooltip);
                                            }
                                            else
                                            {
                                                sbHTML.Append(strHTMLInfo);
                                            }
                                        }

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);
                                        break;
                                    // XHTML passes the cell's OuterXml, including the Column
                                    // element itself, to GenreateCustomHTML.
                                    case "XHTML":
                                        string strHTML = column.OuterXml;
                                        // The result stays in the buffer and is flushed together
                                        // with the closing td after the switch.
                                        sbHTML.Append(this.GenreateCustomHTML(ref strHTML, StartPosition, RowCol));
                                        break;

                                    // SUGGESTIONBOX writes a shared cache block when needed and
                                    // then the suggestion box for this cell.
                                    case "SUGGESTIONBOX":

                                        string suggestionControl = null;
                                        string suggestedvalue = null;
                                        string suggestedtext = null;
                                        bool ReadOnlytext = false;

                                        // A cell with both Url and PrimaryKey writes a cache block
                                        // keyed by ClientID and PrimaryKey every time. A cell with
                                        // Url but no PrimaryKey writes its column's block once per
                                        // call. A cell without Url also writes once per column,
                                        // using the header's SuggestionHandlerURL.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("Url", "")))
                                        {
                                            if (!string.IsNullOrEmpty(column.GetAttribute("PrimaryKey", "")))
                                            {
                                                suggestionControl = Welbeza.Solutions.ALSuggestionBox.WriteCacheHTML(this.ClientID + "_" + column.GetAttribute("PrimaryKey", ""), column.GetAttribute("Url", ""), HeaderInfo[RowCol].SuggestionAlertMessageID, Page);
                                            }
                                            else if (!objListHTML.Contains(this.ClientID + "_" + HeaderInfo[RowCol].ColumnName))
                                            {
                                                suggestionControl = Welbeza.Solutions.ALSuggestionBox.WriteCacheHTML(this.ClientID + "_" + HeaderInfo[RowCol].ColumnName, column.GetAttribute("Url", ""), HeaderInfo[RowCol].SuggestionAlertMessageID, Page);
                                                objListHTML.Add(this.ClientID + "_" + HeaderInfo[RowCol].ColumnName);
                                            }
                                        }
                                        else if (!objListHTML.Contains(this.ClientID + "_" + HeaderInfo[RowCol].ColumnName))
                                        {
                                            suggestionControl = Welbeza.Solutions.ALSuggestionBox.WriteCacheHTML(this.ClientID + "_" + HeaderInfo[RowCol].ColumnName, HeaderInfo[RowCol].SuggestionHandlerURL, HeaderInfo[RowCol].SuggestionAlertMessageID, Page);
                                            objListHTML.Add(this.ClientID + "_" + HeaderInfo[RowCol].ColumnName);
                                        }

                                        // suggestionControl is still null when the column's block
                                        // was already written in this call.
                                        ItemContainer.Controls.Add(new LiteralControl(suggestionControl));
                                        sbHTML.Remove(0, sbHTML.Length);
                    
                                        // The client script block is registered for every
                                        // suggestion cell with this control's ClientID.
                                        Welbeza.Solutions.ALSuggestionBox.RegisterClientScriptBlock(this.ClientID, Page, TenantName);

                                        // bool.Parse throws on text other than true or false, so
                                        // IsReadOnly must be a boolean when present; otherwise the
                                        // header's IsReadOnly is used.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("IsReadOnly", "")))
                                        {
                                            ReadOnlytext = bool.Parse(column.GetAttribute("IsReadOnly", ""));
                                        }
                                        else
                                        {
                                            ReadOnlytext = HeaderInfo[RowCol].IsReadOnly;
                                        }

                                        // With no Item child the box starts with value "0" and
                                        // empty text. With an Item, both Item/Value and
                                        // Item/DisplayValue must exist.
                                        if (column.SelectSingleNode("Item") == null)
                                        {
                                            suggestedvalue = "0";
                                            suggestedtext = "";
                                        }
                                        else
                                        {
                                            suggestedvalue = column.SelectSingleNode("Item/Value").Value;
                                            suggestedtext = column.SelectSingleNode("Item/DisplayValue").Value;
                                        }

                                        // When IsSourceUpdated is set, the XML value and text fill
                                        // the box. Otherwise both are read back by box ID,
                                        // ClientID_Order_RowCol (for example "ctl1_5_2"), through
                                        // Selectedvalue and Selectedtext, and the XML values go
                                        // unused.
                                        if (IsSourceUpdated)
                                        {
                                            if (!string.IsNullOrEmpty(column.GetAttribute("PrimaryKey", "")))
                                            {
                                                suggestionControl = Welbeza.Solutions.ALSuggestionBox.WriteHTML(this.ClientID + "_" + StartPosition.ToString() + "_" + RowCol.ToString(), this.ClientID + "_" + column.GetAttribute("PrimaryKey", ""), suggestedvalue, suggestedtext, HeaderInfo[RowCol].CtrlWidth, ReadOnlytext, HeaderInfo[RowCol].IsUniqueSuggestion, HeaderInfo[RowCol].CtrlCssClass, TenantName, ThemeName, HeaderInfo[RowCol].ShowSuggestionSearchIcon, ALSuggestionBox.Mode.Edit);
                                            }
                                            else
                                            {
                                                suggestionControl = Welbeza.Solutions.ALSuggestionBox.WriteHTML(this.ClientID + "_" + StartPosition.ToString() + "_" + RowCol.ToString(), this.ClientID + "_" + HeaderInfo[RowCol].ColumnName, suggestedvalue, suggestedtext, HeaderInfo[RowCol].CtrlWidth, ReadOnlytext, HeaderInfo[RowCol].IsUniqueSuggestion, HeaderInfo[RowCol].CtrlCssClass, TenantName, ThemeName, HeaderInfo[RowCol].ShowSuggestionSearchIcon, ALSuggestionBox.Mode.Edit);
                                            }
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(column.GetAttribute("PrimaryKey", "")))
                                            {
                                                string strPKValue = ALSuggestionBox.Selectedvalue(this.ClientID + "_" + StartPosition.ToString() + "_" + RowCol.ToString(), Page);
                                                suggestionControl = Welbeza.Solutions.ALSuggestionBox.WriteHTML(this.ClientID + "_" + StartPosition.ToString() + "_" + RowCol.ToString(), this.ClientID + "_" + column.GetAttribute("PrimaryKey", ""), strPKValue, ALSuggestionBox.Selectedtext(this.ClientID + "_" + StartPosition.ToString() + "_" + RowCol.ToString(), Page), HeaderInfo[RowCol].CtrlWidth, ReadOnlytext, HeaderInfo[RowCol].IsUniqueSuggestion, HeaderInfo[RowCol].CtrlCssClass, TenantName, ThemeName, HeaderInfo[RowCol].ShowSuggestionSearchIcon, ALSuggestionBox.Mode.Edit);
                                            }
                                            else
                                            {
                                                suggestionControl = Welbeza.Solutions.ALSuggestionBox.WriteHTML(this.ClientID + "_" + StartPosition.ToString() + "_" + RowCol.ToString(), this.ClientID + "_" + HeaderInfo[RowCol].ColumnName, ALSuggestionBox.Selectedvalue(this.ClientID + "_" + StartPosition.ToString() + "_" + RowCol.ToString(), Page), ALSuggestionBox.Selectedtext(this.ClientID + "_" + StartPosition.ToString() + "_" + RowCol.ToString(), Page), HeaderInfo[RowCol].CtrlWidth, ReadOnlytext, HeaderInfo[RowCol].IsUniqueSuggestion, HeaderInfo[RowCol].CtrlCssClass, TenantName, ThemeName, HeaderInfo[RowCol].ShowSuggestionSearchIcon, ALSuggestionBox.Mode.Edit);
                                            }
                                        }

                                        ItemContainer.Controls.Add(new LiteralControl(suggestionControl));
                                        sbHTML.Remove(0, sbHTML.Length);

                                        break;

                                    // ALBUTTON configures the next button slot with the same type,
                                    // text and Url rules as a radio button's button, then adds it.
                                    case "ALBUTTON":

                                        if (!string.IsNullOrEmpty(column.GetAttribute("ALButtonType", "")))
                                        {
                                            if (string.Compare(column.GetAttribute("ALButtonType", ""), "ALButton", true) == 0)
                                            {
                                                ALButtonList[TotalButtons][ControlCount].UIType = ALButton.ALButtonType.LargeButton;
                                                ButtonValueList[TotalButtons][ControlCount].ButtonType = ALButton.ALButtonType.LargeButton;
                                            }
                                            else
                                            {
                                                ALButtonList[TotalButtons][ControlCount].UIType = ALButton.ALButtonType.LinkButton;
                                                ButtonValueList[TotalButtons][ControlCount].ButtonType = ALButton.ALButtonType.LinkButton;
                                            }
                                        }
                                        else
                                        {
                                            ALButtonList[TotalButtons][ControlCount].UIType = HeaderInfo[RowCol].ButtonType;
                                            ButtonValueList[TotalButtons][ControlCount].ButtonType = HeaderInfo[RowCol].ButtonType;
                                        }

                                        if (string.IsNullOrEmpty(column.GetAttribute("ALButtonTextID", "")) && string.IsNullOrEmpty(column.GetAttribute("ALButtonText", "")))
                                        {
                                            ((LinkButton)ALButtonList[TotalButtons][ControlCount]).Text = HeaderInfo[RowCol].ALButtonText;
                                            ButtonValueList[TotalButtons][ControlCount].ButtonTextValue = HeaderInfo[RowCol].ALButtonText;
                                        }
                                        else
                                        {
                                            ((LinkButton)ALButtonList[TotalButtons][ControlCount]).Text = Welbeza.Localization.GetString("ALResource", TenantName, "ALButtonTextID", "ALButtonText", (string)null, column);
                                            ButtonValueList[TotalButtons][ControlCount].ButtonTextValue = Welbeza.Localization.GetString("ALResource", TenantName, "ALButtonTextID", "ALButtonText", (string)null, column);
                                        }
                                        ButtonValueList[TotalButtons][ControlCount].ButtonColumnName = HeaderInfo[RowCol].ColumnName;

                                        if (!string.IsNullOrEmpty(column.GetAttribute("Url", "")))
                                        {
                                            string ALBURLString;
                                            ALBURLString = column.GetAttribute("Url", "");
                                            ALBURLString = ALBURLString.Replace("$ALTENANTNAME$", TenantName);
                                            ALBURLString = ALBURLString.Replace("$ALROWNUMBER$", RowNumber.ToString());
                                            ((WebControl)ALButtonList[TotalButtons][ControlCount]).Attributes.Add("href", ALBURLString);
                                            ButtonValueList[TotalButtons][ControlCount].ButtonUrl = ALBURLString;
                                        }

                                        ItemContainer.Controls.Add(ALButtonList[TotalButtons][ControlCount]);
                                        TotalButtons = TotalButtons + 1;

                                        break;

                                    // TREEVIEW shows the selected values as a checkbox list, with
                                    // links that open a tree picker and remove values.
                                    case "TREEVIEW":

                                            sbHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" width=\"100%\"><tr>");
                                            sbHTML.Append("<td>");
                                            // The div ID is the control ID, "_LIST_TV_Div_", the
                                            // column Name with spaces replaced by underscores, and
                                            // RowNumber. The same ID goes to Tree.aspx as
                                            // HTMLContainer.
                                            sbHTML.Append("<div id=\"" + this.ID  + "_LIST_TV_Div_" + column.GetAttribute("Name", "").Replace(" ", "_") + "_" + RowNumber + "\" class=\"Text\">");

                                            string TreeStr = column.Value;
                                            // Stored values are separated by "$AL$"; empty entries
                                            // are dropped.
                                            string[] TreeList = TreeStr.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);
                                            string[] TreeSelectionValueList;

                                            TreeSelectionValueList = TreeList;

                                            string strHiddenValue = "";

                                            // __EVENTTARGET names the control that caused the
                                            // postback. When it matches this row and column's
                                            // remove link, HandleMSDelete runs, but only if the
                                            // Source file named in ViewState exists.
                                            string postbackControl = Page.Request.Params.Get("__EVENTTARGET");
                                            if (postbackControl != null && postbackControl.Contains("List_MSDelete_Button_" + this.ClientID + "_" + RowNumber + "_" + RowCol))
                                            {
                                                if (File.Exists((string)this.ViewState["Source"]))
                                                {
                                                    // objListItems is not rebuilt in this branch, so the
                                                    // markup below uses whatever the field holds after
                                                    // HandleMSDelete.
                                                    HandleMSDelete(RowNumber, column.GetAttribute("Name", ""), IsShowSelValue, HeaderInfo[RowCol]);
                                                }
                                            }
                                            else
                                            {
                                                //create the ListItem array
                                                objListItems = new ListItem[TreeSelectionValueList.Length];

                                                // objListItems, an instance field, gets one slot per
                                                // stored value, and each slot is filled from the
                                                // matching value.
                                                for (int t = 0; t < TreeSelectionValueList.Length; t++)
                                                {
                                                    if (!string.IsNullOrEmpty(TreeSelectionValueList[t]))
                                                    {
                                                        string strMultiSelectValueText = "";
                                                        // With a named hierarchy, the display text is looked
                                                        // up by path or through dicNHKeyValue. An unmapped
                                                        // key leaves the text empty.
                                                        if (!string.IsNullOrEmpty(HeaderInfo[RowCol].NamedHierarchyID))
                                                        {
                                                            if (IsShowSelValue)
                                                            {
                                                                strMultiSelectValueText = Welbeza.ALCommon.GetLocalizedNHValueByPath(TenantName, TreeSelectionValueList[t].Trim(), HeaderInfo[RowCol].dicNHKeyValue);
                                                            }
                                                            else
                                                            {
                                                                if (HeaderInfo[RowCol].dicNHKeyValue.ContainsKey(TreeSelectionValueList[t].Trim()))
                                                                {
                                                                    strMultiSelectValueText = Welbeza.Localization.GetString("ALResource", TenantName, HeaderInfo[RowCol].dicNHKeyValue[TreeSelectionValueList[t].Trim()]);
                                                                }
                                                            }
                                                        }

                                                        // A mapped text becomes the item text with the
                                                        // stored value as item value. Otherwise a
                                                        // single-argument ListItem is created from the
                                                        // stored value.
                                                        if (!string.IsNullOrEmpty(strMultiSelectValueText))
                                                        {
                                                            objListItems[t] = new ListItem(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strMultiSelectValueText), Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(TreeSelectionValueList[t].Trim()));
                                                        }
                                                        else
                                                        {
                                                            objListItems[t] = new ListItem(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(TreeSelectionValueList[t].Trim()));
                                                        }
                                                    }
                                                }
                                            }
                                            

                                            // The checkbox list ID is CheckBoxList_FieldName_, the
                                            // control ID, RowNumber and the header index;
                                            // Tree.aspx and the remove links refer to it by that
                                            // ID.
                                            sbHTML.Append(MultiSelectCommon.PrepareCheckBoxListHTML(objListItems, "CheckBoxList_FieldName_" + this.ID + "_" + RowNumber + "_" + RowCol, "", true));

                                            strHiddenValue = MultiSelectCommon.PrepareHiddenFieldValue(objListItems, TenantName);

                                            sbHTML.Append("</div>");
                                            // The hidden input's ID and name are
                                            // ClientID_ID_TV_RowCol_RowNumber, and it holds the
                                            // value built from the list items.
                                            sbHTML.Append("<input type=\"hidden\" id=\"" + this.ClientID + "_" + this.ID + "_TV_" + RowCol + "_" + RowNumber.ToString() + "\" name=\"" + this.ClientID + "_" + this.ID + "_TV_" + RowCol + "_" + RowNumber.ToString() + "\" value=\"" + strHiddenValue + "\" /> ");
                                            sbHTML.Append("</td></tr><tr>");

                                            sbHTML.Append("<td><table cellspacing=\"0\" cellpadding=\"0\" border=\"0\"><tr><td valign=\"middle\">");
                                            string strMultiSelectHref = null;

                                            // The Tree.aspx URL carries the ViewState Source path,
                                            // the column name, the row's Order, the remove panel
                                            // ID, the checkbox list ID and the hidden input ID,
                                            // along with hierarchy and selection settings.
                                            strMultiSelectHref = "/" + TenantName + "/Common/Aspx/Tree.aspx?" + QueryStringParams + "&ShowSelectedValuePath=" + HeaderInfo[RowCol].ShowSelectedValuePath.ToString() + "&HTMLContainer=" + this.ID + "_LIST_TV_Div_" + column.GetAttribute("Name", "").Replace(' ','_') + "_" + RowNumber + "&SelectedValueDisplayLayout=SingleRow&NamedHierarchyID=" + HeaderInfo[RowCol].NamedHierarchyID + "&SelectionMode=" + HeaderInfo[RowCol].SelectionMode + "&ListControlXML=" + (string)this.ViewState["Source"] + "&ListColumn=" + column.GetAttribute("Name", "") + "&RowNumber=" + StartPosition + "&RemovePanelID=Div_List_MSRemovePanel_" + RowNumber + "_" + RowCol + "&DisplayBorder=TRUE&CheckBoxListID=CheckBoxList_FieldName_" + this.ID + "_" + RowNumber + "_" + RowCol + "&Hiddenip=" + this.ClientID + "_" + this.ID + "_TV_" + RowCol + "_" + RowNumber.ToString() + "&CustomTreeXML=" + HeaderInfo[RowCol].TreeXML + "&WebServiceConfigId=" + HeaderInfo[RowCol].WebServiceConfigId;
                                            strMultiSelectHref = this.ALSolutionCommonObj.EncodeURLForResponseRedirects(strMultiSelectHref);
                                            strSelectionMode = HeaderInfo[RowCol].SelectionMode;
                                            sWriter = new StringWriter();
                                            // The select button is rendered to text through a
                                            // StringWriter and appended to the buffer, not added
                                            // as a control.
                                            objMsBtn = new ALButton();
                                            objMsBtn.Text = Welbeza.Localization.GetString("ALResource", TenantName, "MultiSelectValues_Shared");
                                            objMsBtn.UIType = ALButton.ALButtonType.LinkButton;
                                            objMsBtn.ID = "List_MS_Button_" + this.ClientID + "_" + RowNumber;
                                            objMsBtn.ButtonToolTip = Welbeza.Localization.GetString("ALResource", TenantName, "CC_FormControl_ClickToSelValues");
                                            objMsBtn.SmallButtonBackgroundCss = "SectionButton";
                                            objMsBtn.Attributes.Add("href", "javascript:HandleListMultiSelect('" + strMultiSelectHref + "');");
                                            objMsBtn.RenderControl(new HtmlTextWriter(sWriter));
                                            sbHTML.Append(sWriter.ToString());
                                            sbHTML.Append("</td><td style=\"width:1%;\"></td><td valign=\"middle\">");

                                            // The remove panel is hidden when there are no items
                                            // and shown otherwise.
                                            if (objListItems == null || objListItems.Length == 0)
                                            {
                                                sbHTML.Append("<div id =\"Div_List_MSRemovePanel_" + RowNumber + "_" + RowCol + "\" style=\"display:none\">");
                                            }
                                            else
                                            {
                                                sbHTML.Append("<div id =\"Div_List_MSRemovePanel_" + RowNumber + "_" + RowCol + "\" style=\"display:block\">");
                                            }

                                            sbHTML.Append("<table>");
                                            sbHTML.Append("<tr>");
                                            sbHTML.Append("<td>");
                                            sWriter = new StringWriter();
                                            objRemoveBtn = new ALButton();
                                            objRemoveBtn = new ALButton();
                                            // This ID is the one the __EVENTTARGET check above
                                            // looks for.
                                            objRemoveBtn.ID = "List_MSDelete_Button_" + this.ClientID + "_" + RowNumber + "_" + RowCol;
                                            objRemoveBtn.Text = Welbeza.Localization.GetString("ALResource", TenantName, "RemoveMultiSelectValues_Shared");
                                            objRemoveBtn.UIType = ALButton.ALButtonType.LinkButton;
                                            objRemoveBtn.ButtonToolTip = Welbeza.Localization.GetString("ALResource", TenantName, "ClickToRemoveSelValues_Shared");
                                            objRemoveBtn.SmallButtonBackgroundCss = "SectionButton";
                                            objRemoveBtn.Attributes.Add("href", "javascript:RemoveSelectedMultiSelectValues('CheckBoxList_FieldName_" + this.ID + "_" + RowNumber + "_" + RowCol + "','Div_List_MSRemovePanel_" + RowNumber + "_" + RowCol + "','" + column.GetAttribute("Name", "") + "','" + objRemoveBtn.UniqueID + "','','SELECTEDVAL');");
                                            
                                            objRemoveBtn.RenderControl(new HtmlTextWriter(sWriter));
                                            sbHTML.Append(sWriter.ToString());

                                            // SelectionMode must be non-null here. The Remove All
                                            // link is added unless the mode is SINGLESELECT in any
                                            // case.
                                            if (!strSelectionMode.ToUpper().Equals("SINGLESELECT"))
                                            {
                                                sbHTML.Append("</td><td>");
                                                sWriter = new StringWriter();
                                                objRemoveAllBtn = new ALButton();
                                                objRemoveAllBtn.ID = "List_MSDeleteAll_Button_" + this.ClientID + "_" + RowNumber + "_" + RowCol;
                                                objRemoveAllBtn.Text = Welbeza.Localization.GetString("ALResource", TenantName, "RemoveAllMultiSelectValues_Shared");
                                                objRemoveAllBtn.UIType = ALButton.ALButtonType.LinkButton;
                                                objRemoveAllBtn.ButtonToolTip = Welbeza.Localization.GetString("ALResource", TenantName, "ClickToRemoveAllValues_Shared");
                                                objRemoveAllBtn.SmallButtonBackgroundCss = "SectionButton";
                                                // The Remove All script also receives the
                                                // single-remove button's UniqueID.
                                                objRemoveAllBtn.Attributes.Add("href", "javascript:RemoveAllMultiSelectValues('CheckBoxList_FieldName_" + this.ID + "_" + RowNumber + "_" + RowCol + "','Div_List_MSRemovePanel_" + RowNumber + "_" + RowCol + "','" + column.GetAttribute("Name", "") + "','" + objRemoveBtn.UniqueID + "','','SELECTEDVAL');");
                                                objRemoveAllBtn.RenderControl(new HtmlTextWriter(sWriter));
                                                sbHTML.Append(sWriter.ToString());
                                            }

                                            // Closes the remove panel table, the panel, the button
                                            // row table and the outer table.
                                            sbHTML.Append("</td>");
                                            sbHTML.Append("</tr>");
                                            sbHTML.Append("</table>");
                                            sbHTML.Append("</div>");
                                            sbHTML.Append("</td>");
                                            sbHTML.Append("</tr>");
                                            sbHTML.Append("</table>");
                                            sbHTML.Append("</td>");
                                            sbHTML.Append("</tr>");
                                            sbHTML.Append("</table>");

                                            ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                            sbHTML.Remove(0, sbHTML.Length);

                                    break;

                                // FILEUPLOAD configures the next upload component in this row's
                                // slot from the cell's file XML.
                                case "FILEUPLOAD":
                                        string Ftype = "EDIT";
                                        string Fmode = "";
                                        string FDLURL = null;
                                        string FDLTarget = null;
                                        Ftype = "EDIT";
                                        // The display type starts as EDIT. A cell IsDisabled of
                                        // true gives DISABLED and unparsable text keeps EDIT;
                                        // without the attribute the header's IsDisabled decides.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("IsDisabled", "")))
                                        {
                                            bool isFUdisabled = false;
                                            if (!bool.TryParse(column.GetAttribute("IsDisabled", ""), out isFUdisabled))
                                            {
                                                Ftype = "EDIT";
                                            }

                                            if (isFUdisabled)
                                            {
                                                Ftype = "DISABLED";
                                            }
                                        }
                                        else
                                        {
                                            if (HeaderInfo[RowCol].IsDisabled)
                                                Ftype = "DISABLED";
                                        }

                                        // IsReadOnly is checked afterwards. True gives READONLY
                                        // even over DISABLED, and unparsable text resets the type
                                        // to EDIT even if DISABLED was chosen.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("IsReadOnly", "")))
                                        {
                                            bool isFUreadonly = false;
                                            if (!bool.TryParse(column.GetAttribute("IsReadOnly", ""), out isFUreadonly))
                                            {
                                                Ftype = "EDIT";
                                            }

                                            if (isFUreadonly)
                                            {
                                                Ftype = "READONLY";
                                            }
                                        }
                                        else
                                        {
                                            if (HeaderInfo[RowCol].IsReadOnly)
                                                Ftype = "READONLY";
                                        }

                                        string strFileUploadXML = column.InnerXml;

                                        // The mode is Create when the XML has no
                                        // FILESYSTEM/FILE/NAME and Update when it does.
                                        if (column.SelectSingleNode("FILESYSTEM/FILE/NAME") == null)
                                            Fmode = "Create";
                                        else
                                            Fmode = "Update";

                                        if (column.GetAttribute("FileDownLoadURL", "") != "")
                                            FDLURL = column.GetAttribute("FileDownLoadURL", "");

                                        if (column.GetAttribute("Target", "") != "")
                                            FDLTarget = column.GetAttribute("Target", "");

                                            // The component receives the session, tenant, user,
                                            // language and theme, the column name, the raw XML,
                                            // the mode and the display type, and accepts every
                                            // file type.
                                            FUComponent[TotalFileUploads][ControlCount].AjaxRef = this.AjaxRef;
                                            FUComponent[TotalFileUploads][ControlCount].TenantName = this.TenantName;
                                            FUComponent[TotalFileUploads][ControlCount].UserID = this.UserID;
                                            FUComponent[TotalFileUploads][ControlCount].SessionID = this.SessionID;
                                            FUComponent[TotalFileUploads][ControlCount].Language = this.Language;
                                            FUComponent[TotalFileUploads][ControlCount].FieldName = HeaderInfo[RowCol].ColumnName;
                                            FUComponent[TotalFileUploads][ControlCount].Text = Welbeza.Localization.GetString("ALResource", TenantName, "Upload_Shared");
                                            FUComponent[TotalFileUploads][ControlCount].ThemeName = ((Page)this.Page).Theme;
                                            FUComponent[TotalFileUploads][ControlCount].Mode = Fmode;
                                            FUComponent[TotalFileUploads][ControlCount].InputXML = strFileUploadXML;
                                            FUComponent[TotalFileUploads][ControlCount].DisplayType = Ftype;
                                            FUComponent[TotalFileUploads][ControlCount].FileTypeDescription = "All";
                                            FUComponent[TotalFileUploads][ControlCount].FileTypes = "*.*";

                                            if (!string.IsNullOrEmpty(FDLURL))
                                            { FUComponent[TotalFileUploads][ControlCount].FileDownLoadURL = FDLURL; }

                                            if (!string.IsNullOrEmpty(FDLTarget))
                                            { FUComponent[TotalFileUploads][ControlCount].DownLoadURL_Target = FDLTarget; }

                                        
                                        // Sorting or iterating sets Reset on the component.
                                        if (this.SortEvent == true || this.IteratorEvent == true) { FUComponent[TotalFileUploads][ControlCount].Reset = true; }

                                        editBox = FUComponent[TotalFileUploads][ControlCount];
                                        SetValidationJavaScript(ref editBox, HeaderInfo[RowCol]);
                                        ItemContainer.Controls.Add(FUComponent[TotalFileUploads][ControlCount]);

                                            // FUList records the cell's XML and column name at the
                                            // matching indexes.
                                            FUList[TotalFileUploads][ControlCount].AddXMLFileUploadInfo(strFileUploadXML, HeaderInfo[RowCol].ColumnName);
                                        TotalFileUploads = TotalFileUploads + 1;
                                        break;

                                    // Any other UI type shows the cell as text in a span.
                                    default:
                                        string strColumnCss = null;
                                        if (column.GetAttribute("cssColumnData", "") == "" || string.IsNullOrEmpty(column.GetAttribute("cssColumnData", "")))
                                        {
                                            if (HeaderInfo[RowCol].cssColumnData == "" || string.IsNullOrEmpty(HeaderInfo[RowCol].cssColumnData))
                                            {
                                                strColumnCss = this.cssColumnDataText;
                                            }
                                            else
                                            {
                                                strColumnCss = HeaderInfo[RowCol].cssColumnData;
                                            }
                                        }
                                        else
                                        {
                                            strColumnCss = column.GetAttribute("cssColumnData", "");
                                        }

                                        // Here the changed flag does not depend on
                                        // ShowHighLightedFields; it is cleared below only when
                                        // highlighting is on.
                                        if (!string.IsNullOrEmpty(column.GetAttribute("IsChanged", "")) && column.GetAttribute("IsChanged", "").ToUpper() == "TRUE" && IsNew == false && column.GetAttribute("StatusValue", "").ToUpper() == "CHANGED")
                                        {
                                            IsChanged = true;
                                        }
                                        
                                        if (IsRowDeleted == true)
                                        {
                                            sbHTML.Append("<span class=\"HighlightTextDeleted\">");
                                        }
                                        else
                                        {
                                            sbHTML.Append("<span class=\"" + strColumnCss + "\">");
                                        }

                                        // With HtmlDecoding, the decoded value is shown with
                                        // newlines turned into <br/>, and DisplayTextID and named
                                        // hierarchies are not applied.
                                        if (HeaderInfo[RowCol].HtmlDecoding)
                                        {
                                            string strColDisplayValue = column.Value;
                                            strColDisplayValue = Page.Server.HtmlDecode(strColDisplayValue);

                                            strColDisplayValue = strColDisplayValue.Replace("\n", "<br/>");

                                            sbHTML.Append(strColDisplayValue);
                                        }
                                        else
                                        {
                                            string strColDisplayValue = Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(column.Value);

                                            strColDisplayValue = strColDisplayValue.Replace("\n", "<br/>");

                                            // Without decoding, a DisplayTextID replaces the
                                            // already processed value with localized text.
                                            if (!string.IsNullOrEmpty(column.GetAttribute("DisplayTextID", "")))
                                            {
                                                string strColDispTxtID = column.GetAttribute("DisplayTextID", "");

                                                if (strColDispTxtID != "") { strColDisplayValue = Welbeza.Localization.GetString("ALResource", TenantName, strColDispTxtID); }
                                            }

                                            else if (!string.IsNullOrEmpty(HeaderInfo[RowCol].NamedHierarchyID))
                                            {
                                                // Named-hierarchy values here are always split on
                                                // commas, then mapped and joined as in TEXT.
                                                string[] arrMVText = strColDisplayValue.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                                string strMVPath = "";
                                                string strMVPathTxt = "";
                                                string strMVPathTxtFinal = "";

                                                foreach (string strValue in arrMVText)
                                                {
                                                    strMVPathTxt = "";
                                                    strMVPath = strValue.Trim();
                                                    Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(ref strMVPath);
                                                    if (IsShowSelValue)
                                                    {
                                                        strMVPathTxt = Welbeza.ALCommon.GetLocalizedNHValueByPath(TenantName, strMVPath, HeaderInfo[RowCol].dicNHKeyValue);
                                                    }
                                                    else
                                                    {
                                                        if (HeaderInfo[RowCol].dicNHKeyValue.ContainsKey(strMVPath))
                                                        {
                                                            strMVPathTxt = Welbeza.Localization.GetString("ALResource", TenantName, HeaderInfo[RowCol].dicNHKeyValue[strMVPath]);
                                                        }
                                                        else
                                                        {
                                                            strMVPathTxt = strValue;
                                                        }
                                                    }

                                                    if (string.IsNullOrEmpty(strMVPathTxtFinal))
                                                    {
                                                        strMVPathTxtFinal = strMVPathTxt;
                                                    }
                                                    else
                                                    {
                                                        strMVPathTxtFinal = strMVPathTxtFinal + ", " + strMVPathTxt;
                                                    }
                                                }
                                                strColDisplayValue = strMVPathTxtFinal;
                                            }
                                            sbHTML.Append(strColDisplayValue);
                                        }

                                        sbHTML.Append("</span>");
                                        if (ShowHighLightedFields.ToUpper() == "TRUE")
                                        {
                                            if (IsRowDeleted == false)
                                            {
                                                if (IsChanged == true)
                                                {
                                                    sbHTML.Append(DisplayMoreChangesImage(column, rowState));
                                                    IsChanged = false;
                                                }
                                            }
                                        }

                                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                        sbHTML.Remove(0, sbHTML.Length);

                                        break;
                                }

                                // Closes the cell. This flush also writes out any XHTML markup
                                // still waiting in the buffer.
                                sbHTML.Append("</td>");
                                ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                sbHTML.Remove(0, sbHTML.Length);
                                // column is cleared before the next header's lookup.
                                column = null;
                            }
                            else
                            {
                                // A missing column still gets an empty cell, so every row keeps
                                // one cell per header.
                                sbHTML.Append("<td style=\"width:" + HeaderInfo[RowCol].ColumnWidth + ";\"></td>");
                                ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                                sbHTML.Remove(0, sbHTML.Length);
                            }
                        }

                        // Closes the row. ControlCount and RowNumber grow only for shown rows,
                        // keeping control slots and row numbers continuous across group calls.
                        sbHTML.Append("</tr>");
                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                        sbHTML.Remove(0, sbHTML.Length);
                        ControlCount = ControlCount + 1;
                        RowNumber = RowNumber + 1;
                    }
                    else
                    {
                        // Placeholder row for a hidden row, using the group's message and CSS
                        // classes.
                        sbHTML.Append("<tr class=\"" + cssGroupErrorMessageRow + "\" >");
                        sbHTML.Append("<td align=\"center\" valign=\"middle\">");
                        sbHTML.Append("<img src=\"/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif\" style=\"width: 12px; height: 1px;\" alt=\"\" />");
                        sbHTML.Append("</td>");
                        // The message spans one column per header entry, after a narrow spacer
                        // cell.
                        sbHTML.Append("<td colspan=\"" + HeaderInfo.Count + "\">");
                        sbHTML.Append("<img src=\"/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif\" style=\"width: 4px; height: 1px;\" alt=\"\" />");
                        sbHTML.Append("<span class=\"" + cssGroupErrorMessageText + "\">");
                        sbHTML.Append(strGroupMsg);
                        sbHTML.Append("</span>");
                        sbHTML.Append("</td></tr>");
                        ItemContainer.Controls.Add(new LiteralControl(sbHTML.ToString()));
                        sbHTML.Remove(0, sbHTML.Length);
                    }
                }

                // Both counters advance for every Order position, whether the row was shown,
                // hidden or missing.
                StartPosition = StartPosition + 1;
                iRowCntr = iRowCntr + 1;

            }

            // groupCount grows once per call, so checkbox and radio names differ from one group to
            // the next.
            groupCount = groupCount + 1;
        }
    }
}
