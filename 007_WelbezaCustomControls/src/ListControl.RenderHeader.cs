/*
 * Builds the header part of the list's HTML table as LiteralControls and sort hyperlinks added to
 * ItemContainer. RenderHeader finds the row whose Order equals StartPosition in an XML group tree
 * and walks the groups above it. It writes one indented caption row per group level and returns
 * Grouping and EndRow through its ref parameters. It then writes the column header row, with
 * optional selection and drag cells. When the page is first loaded or the source has changed, it
 * also rebuilds the shared ColumnList of sort links. CheckForSourceChange compares the input type,
 * the source string and, for XML files, the file's last write time with values kept in ViewState,
 * and stores the result in ViewState["SourceChange"] and ViewState["ToDisable"].
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using System.Data.SqlClient;
using Welbeza.ALControl;
using Welbeza.CustomControls;
namespace Welbeza.CustomControls
{
    public partial class ListControl : SquareBlankSection
    {
        /// <summary>
        /// Renders the header.
        /// </summary>
        /// <param name="HeaderInfo">The header info.</param>
        /// <param name="Grouping">if set to <c>true</c> [grouping].</param>
        /// <param name="SourceChange">if set to <c>true</c> [source change].</param>
        /// <param name="nav">The nav.</param>
        /// <param name="StartPosition">The start position.</param>
        /// <param name="GroupLevel">The group level.</param>
        /// <param name="EndRow">The end row.</param>
        private void RenderHeader(ref List<Header> HeaderInfo, ref bool Grouping, bool SourceChange,
                                  XPathNavigator nav, int StartPosition, int GroupLevel, ref int EndRow)
        {
            // One builder is reused for every fragment. After each flush into ItemContainer it is
            // cleared with Remove(0, Length), so text is never emitted twice.
            StringBuilder strGridData = new StringBuilder();
            // strGroupValue ends up holding the last group value that is not "None", with spaces
            // turned into underscores. strIsDisabled holds the IsDisabled attribute of the last
            // group level read. The select-all checkbox and the drag ids later in the method use
            // both.
            string strGroupValue = "", strIsDisabled = "";
            
            //Group Text
            if (nav != null && StartPosition != -1)
            {
                StringBuilder path = new StringBuilder();
                string strValue = "", strUrl = "", strTarget = "";

                // One "Group/" step is added per nesting level, so the row is searched for at
                // exactly GroupLevel depth below nav.
                for (int i = 0; i < GroupLevel; i++)
                {
                    path.Append("Group/");
                }
                // For example, GroupLevel 2 and StartPosition 5 give the path "Group/Group/Row
                // [@Order='5']". A GroupLevel of 0 searches for the row directly under nav.
                path.Append("Row [@Order='" + StartPosition + "']");
                // If no row matches, navGroup is null and no group caption rows are written. The
                // column header below still runs.
                XPathNavigator navGroup = nav.SelectSingleNode(path.ToString());
                if (navGroup != null)
                {

                    // Climbing GroupLevel parents from the row reaches the outermost Group
                    // element. The loop below then renders captions from the outside in.
                    for (int i = 0; i < GroupLevel; i++)
                        navGroup.MoveToParent();

                    // Iteration i handles nesting level i, where 0 is the outermost level. The
                    // navigator moves one level down at the end of each pass.
                    for (int i = 0; i < GroupLevel; i++)
                    {
                        strValue = navGroup.GetAttribute("Value", "");
                        strTarget = navGroup.GetAttribute("Target", "");
                        strIsDisabled = navGroup.GetAttribute("IsDisabled", "");
                        // Any occurrence of $ALTENANTNAME$ in the group URL is replaced with the
                        // current tenant name before it is encoded into the link.
                        strUrl = (navGroup.GetAttribute("Url", "")).Replace("$ALTENANTNAME$", base.TenantName);

                        if (i == 0)
                        {
                            // EndRow comes only from the outermost group, which is the one read
                            // when i is 0. GetAttribute returns an empty string when the attribute
                            // is missing, and Convert.ToInt32 throws a FormatException on an empty
                            // string. So that group needs a numeric EndRow.
                            EndRow = Convert.ToInt32(navGroup.GetAttribute("EndRow", ""));
                        }

                        // A value of "None", in any letter case, means no caption row is written
                        // for this level. The navigator still moves down to the next level.
                        if (String.Compare(strValue, "None", true) != 0)
                        {
                            Grouping = true;
                            // Any level with a real value switches the caller's Grouping flag on.
                            // Later, this makes column headers plain text instead of sort links.
                            strGroupValue = strValue.Replace(' ', '_');

                            // The group element's own cssGroupRow class wins over the control's
                            // default cssGroupRow. Only the value from XML is
                            // HTML-attribute-encoded.
                            if (navGroup.GetAttribute("cssGroupRow", "") == "" || String.IsNullOrEmpty(navGroup.GetAttribute("cssGroupRow", "")))
                            {
                                strGridData.Append("<tr class=\"" + cssGroupRow + "\" >");
                            }
                            else
                            {
                                strGridData.Append("<tr class=\"" + HttpUtility.HtmlAttributeEncode(navGroup.GetAttribute("cssGroupRow", "")) + "\" >");
                            }
                            // The cast and ToUpper call assume ViewState["SelectionType"] has
                            // already been set. A missing value throws a NullReferenceException
                            // here.
                            if (((string)ViewState["SelectionType"]).ToUpper() != "NONE")
                            {
                                // With SelectAll "No" and checkbox selection, each caption row
                                // gets a 12px spacer cell, so its text lines up past the selection
                                // column.
                                if (String.Compare((string)ViewState["SelectAll"], "No", true) == 0)
                                {
                                    if ((String.Compare((string)ViewState["SelectionType"], "CheckBox", true) == 0) ||
                                        (String.Compare((string)ViewState["SelectionType"], "CheckBox", true) == 0))
                                    {
                                        strGridData.Append("<td align=\"center\" valign=\"middle\">");
                                        strGridData.Append("<img src=\"");
                                        strGridData.Append("/" + TenantName + "/App_Themes/" + base.ThemeName +
                                                           "/images/spacer.gif");
                                        strGridData.Append("\" style=\"width:12px; height:1px;\" alt=\"\" />");
                                        strGridData.Append("</td>");
                                    }
                                }
                                else
                                {
                                    // When SelectAll is enabled, only the outermost caption row
                                    // gets the nowrap spacer cell.
                                    if (i == 0)
                                    {
                                        strGridData.Append("<td align=\"center\" valign=\"middle\" style=\"white-space:nowrap;\">");
                                        strGridData.Append("<img src=\"");
                                        strGridData.Append("/" + TenantName + "/App_Themes/" + base.ThemeName +
                                                           "/images/spacer.gif");
                                        strGridData.Append("\" style=\"width:12px; height:1px;\" alt=\"\" />");
                                        strGridData.Append("</td>");
                                    }
                                }
                            }
                            // The caption cell spans every header column, so the text can run
                            // across the whole table width.
                            strGridData.Append("<td colspan=\"" + HeaderInfo.Count + "\">");
                            strGridData.Append("<img src=\"");
                            strGridData.Append("/" + TenantName + "/App_Themes/" + base.ThemeName +
                                               "/images/spacer.gif");
                            strGridData.Append("\" style=\"width:4px; height:1px;\"   alt=\"\" />");

                            // Indentation grows with depth: level i gets i extra 40px spacers
                            // after the base 4px one. For example, level 2 is indented by 4 + 80 =
                            // 84px of spacer images.
                            for (int k = 0; k < i; k++)
                            {
                                strGridData.Append("<img src=\"");
                                strGridData.Append("/" + TenantName + "/App_Themes/" + base.ThemeName +
                                                   "/images/spacer.gif");
                                strGridData.Append("\" style=\"width:40px; height:1px;\"   alt=\"\" />");
                            }

                            // Without a URL the caption is a plain span. With a URL it is wrapped
                            // in a link that uses the encoded URL and Target attribute.
                            if (strUrl == "")
                            {
                                if (navGroup.GetAttribute("cssGroupText", "") == "" ||
                                    String.IsNullOrEmpty(navGroup.GetAttribute("cssGroupText", "")))
                                {
                                    strGridData.Append("<span class=\"" + cssGroupText + "\">");
                                }
                                else
                                {
                                    strGridData.Append("<span class=\"" + HttpUtility.HtmlAttributeEncode(navGroup.GetAttribute("cssGroupText", "")) +
                                                       "\">");
                                }
                                strGridData.Append(ALCommon.TrimAndReplaceSpecialChars(strValue));
                                strGridData.Append("</span>");
                            }
                            else
                            {
                                strGridData.Append("<a href=\"");
                                strGridData.Append(HttpUtility.HtmlAttributeEncode(strUrl));
                                strGridData.Append("\" ");
                                strGridData.Append("target=\"");
                                strGridData.Append(HttpUtility.HtmlAttributeEncode(strTarget));
                                strGridData.Append("\">");
                                if (navGroup.GetAttribute("cssGroupTextURL", "") == "" ||
                                    String.IsNullOrEmpty(navGroup.GetAttribute("cssGroupTextURL", "")))
                                {
                                    strGridData.Append("<span class=\"" + cssGroupTextURL + "\">");
                                }
                                else
                                {
                                    strGridData.Append("<span class=\"" + HttpUtility.HtmlAttributeEncode(navGroup.GetAttribute("cssGroupTextURL", "")) +
                                                       "\">");
                                }
                                strGridData.Append(ALCommon.TrimAndReplaceSpecialChars(strValue));
                                strGridData.Append("</span>");
                                strGridData.Append("</a>");
                            }
                            strGridData.Append("</td>");
                            strGridData.Append("</tr>");

                            // Each caption row is flushed as its own LiteralControl, so caption
                            // rows come before the header row in ItemContainer.
                            ItemContainer.Controls.Add(new LiteralControl(strGridData.ToString()));
                            strGridData.Remove(0, strGridData.Length);

                        }
                        // MoveToChild(Element) moves to the first child element of the current
                        // group, which is the node read on the next pass.
                        navGroup.MoveToChild(XPathNodeType.Element);
                    }

                }
            }

            // The header row is skipped only when DisplayHeader is "No", in any case. A missing
            // value compares as different, so the header is shown.
            if (String.Compare((string)ViewState["DisplayHeader"], "No", true) != 0)
            {
                strGridData.Append("<tr class=\"" + cssHeaderRow + "\"");
                strGridData.Append(">");
                // Check for Postback is added to populate ColumnList
                if ((Page != null && !Page.IsPostBack) || (SourceChange))
                {
                    // ColumnList gets one slot per sortable column. For example, five headers with
                    // two marked ColumnApplySort give an array of length 2, which the k index
                    // fills in order below.
                    if (!Grouping)
                    {
                        int NoOfCols = 0;
                        for (int i = 0; i < HeaderInfo.Count; i++)
                        {
                            if (HeaderInfo[i].ColumnApplySort)
                            {
                                NoOfCols++;
                            }
                        }
                        // This happens only on the first load or after a source change. On other
                        // postbacks the existing ColumnList is reused, so it must already hold the
                        // links.
                        ColumnList = new HyperlinkControl[NoOfCols];
                    }
                }
                // This spacer cell is a placeholder over the row-drag column when either drag-drop
                // mode is on.
                if (EnableDragDrop || EnableDoubleClickDragDrop)
                {
                    strGridData.Append("<td align=\"center\" valign=\"middle\">");
                    strGridData.Append("<img src=\"");
                    strGridData.Append("/" + TenantName + "/App_Themes/" + base.ThemeName + "/images/spacer.gif");
                    strGridData.Append("\" style=\"width:12px; height:1px;cursor: hand;\" alt=\"\" />");
                    strGridData.Append("</td>");
                }
                // Unlike the switch below, this test ignores letter case. A SelectionType that is
                // neither exactly "CheckBox" nor exactly "RadioButton" gets no selection cell when
                // SelectAll is on.
                if (((string)ViewState["SelectionType"]).ToUpper() != "NONE")
                {
                    // With SelectAll "No" there is no select-all control, only a 12px spacer that
                    // keeps the column aligned with the body rows.
                    if (String.Compare((string)ViewState["SelectAll"], "No", true) == 0)
                    {
                        strGridData.Append("<td align=\"center\" valign=\"middle\">");
                        strGridData.Append("<img src=\"");
                        strGridData.Append("/" + TenantName + "/App_Themes/" + base.ThemeName + "/images/spacer.gif");
                        strGridData.Append("\" style=\"width:12px; height:1px;\" alt=\"\" />");
                        strGridData.Append("</td>");
                    }
                    else
                    {
                        // The match is case-sensitive, so only the exact spellings "CheckBox" and
                        // "RadioButton" produce a cell.
                        switch ((string)ViewState["SelectionType"])
                        {
                            case "CheckBox":
                                strGridData.Append("<td align=\"center\" valign=\"middle\" style=\"white-space:nowrap;\">");
                                strGridData.Append("<input type=\"checkbox\" name=\"");
                                // The checkbox name combines the control ID, so several lists on
                                // one page get distinct select-all names.
                                strGridData.Append("CB_SelectAll_" + ID + "_");
                                strGridData.Append(
                                    "\" value=\"SelectAll\" onclick=\"javascript:ListSelectAll(this,");

                                strGridData.Append("'");
                                // The prefix passed to ListSelectAll names the row checkboxes it
                                // acts on. When grouping, the current groupCount is added, so only
                                // that group's rows are targeted. For example, SelectionName
                                // "Sel", ID "L1" and groupCount 3 give "Sel_L1_3_".
                                if (!Grouping)
                                {
                                    strGridData.Append((string)ViewState["SelectionName"] + "_" + ID + "_");
                                }
                                else
                                {
                                    if (strGroupValue.ToUpper() != "NONE")
                                    {
                                        strGridData.Append((string)ViewState["SelectionName"] + "_" + ID + "_" +
                                                           groupCount + "_");
                                    }
                                    else
                                    {
                                        strGridData.Append((string)ViewState["SelectionName"] + "_" + ID + "_");
                                    }
                                }
                                // With AcrossPageSelection on, the control ID is passed as the
                                // third argument. Otherwise an empty string is passed.
                                strGridData.Append(AcrossPageSelection ? "','" + ID + "')\"" : "','')\"");
                                // The disabled state comes from the IsDisabled attribute of the
                                // last group level read. It is compared as "TRUE" in any case, and
                                // it stays empty when there are no groups.
                                if (strIsDisabled.ToUpper() == "TRUE")
                                {
                                    strGridData.Append("disabled=\"disabled\" />");
                                }
                                else
                                {
                                    strGridData.Append("/>");
                                }
                                strGridData.Append("</td>");
                                break;
                            // Radio selection has no select-all, so only a spacer cell is emitted
                            // to keep alignment.
                            case "RadioButton":
                                strGridData.Append("<td align=\"center\" valign=\"middle\">");
                                strGridData.Append("<img src=\"");
                                strGridData.Append("/" + TenantName + "/App_Themes/" + base.ThemeName +
                                                   "/images/spacer.gif");
                                strGridData.Append("\" style=\"width:12px; height:1px;\" alt=\"\" />");
                                strGridData.Append("</td>");
                                break;
                        }
                    }
                }
                // The row start and the leading cells are flushed before the column loop, because
                // sort links must be inserted as real controls between literal fragments.
                ItemContainer.Controls.Add(new LiteralControl(strGridData.ToString()));
                strGridData.Remove(0, strGridData.Length);

                // i walks every header while k walks only the sortable ones. k therefore indexes
                // ColumnList, which has just one slot per sortable column.
                for (int i = 0, k = 0; i < HeaderInfo.Count; i++)
                {
                    string strDragDropId;
                    // The id has the form
                    // Drag:AL:Drop:AL:Col:AL:{ClientID}[_{groupCount}]:AL:{i+1}. For example,
                    // ClientID "List1", groupCount 2 and the third column give
                    // Drag:AL:Drop:AL:Col:AL:List1_2:AL:3.
                    if (strGroupValue.ToUpper() == "NONE")
                    {
                        strDragDropId = "Drag:AL:Drop:AL:Col:AL:" + ClientID + ":AL:" + (i + 1);
                    }
                    else
                    {
                        strDragDropId = "Drag:AL:Drop:AL:Col:AL:" + ClientID + "_" + groupCount + ":AL:" + (i + 1);
                    }
                    // ColumnWidth is written as given, so it must carry its own unit, such as
                    // "120px" or "20%".
                    strGridData.Append("<td style=\"width:");
                    strGridData.Append(HeaderInfo[i].ColumnWidth);
                    strGridData.Append(";\"");
                    if (HeaderInfo[i].ColumnAlign != "")
                    {
                        strGridData.Append(" align=\"" + HeaderInfo[i].ColumnAlign + "\"");
                    }
                    if (HeaderInfo[i].ColumnValign != "")
                    {
                        strGridData.Append(" valign=\"" + HeaderInfo[i].ColumnValign.ToLower() + "\"");
                    }

                    // Column drag handlers are attached only when group XML was given,
                    // StartPosition is set and EnableColumnDragDrop is on. Otherwise the cell just
                    // gets its plain opening tag.
                    if ((nav != null) && (StartPosition != -1) && EnableColumnDragDrop)
                    {
                        // Concatenating the bool false writes the text "False" into each handler
                        // call. mouseup receives HiddenDragDropBtn.UniqueID, while the other
                        // handlers receive its ClientID.
                        strGridData.Append(" id=\"" + strDragDropId + "\""
                                           + " onmousedown=\"List_mousedown(event,'" + strDragDropId + "','" + HiddenDragDropBtn.ClientID + "','" + false + "','')\"" +
                                                     "  onmouseup=\"List_mouseup(event,'" + strDragDropId +"','" + HiddenDragDropBtn.UniqueID + "','" + false +"')\""+
                                                     "  onmouseover=\"List_mouseover(event,'" + strDragDropId +"','" + HiddenDragDropBtn.ClientID + "','" + false + "','')\""+
                                                     "    onmouseout=\"List_mouseout(event,'" + strDragDropId +"','" + HiddenDragDropBtn.ClientID + "','" + false + "')\""
                                                     + " >");
                    }
                    else
                    {
                        strGridData.Append(">");
                    }
                    // The opening td tag is flushed now so that a sort hyperlink control can be
                    // added right after it.
                    ItemContainer.Controls.Add(new LiteralControl(strGridData.ToString()));
                    strGridData.Remove(0, strGridData.Length);
                    // The asterisk marker is written only for mandatory columns that are not
                    // read-only.
                    if ((HeaderInfo[i].Validation.IsMandatory) && (!HeaderInfo[i].IsReadOnly))
                    {
                        strGridData.Append("<span class=\"Mandatory\">");
                        strGridData.Append("*");
                        strGridData.Append("</span>");
                        strGridData.Append("<img src=\"");
                        strGridData.Append("/" + TenantName + "/App_Themes/" + base.ThemeName + "/images/spacer.gif");
                        strGridData.Append("\" style=\"width:1px; height:1px;\" alt=\"\" />");
                    }
                    // Sort links are built only when the headers are not grouped and the page is
                    // on first load or a source change. Each link is wired to Sort_Click, with the
                    // column name as CommandName.
                    if (!Grouping)
                    {
                        // Check for Postback is added to populate ColumnList
                        if ((Page != null && !Page.IsPostBack) || (SourceChange))
                        {
                            if (HeaderInfo[i].ColumnApplySort)
                            {
                                ColumnList[k] = new HyperlinkControl();
                                // The ID is derived from the control ID and the column name, so it
                                // stays stable between postbacks. For example, "L1" and "Price"
                                // give "L1_Sort_Price".
                                ColumnList[k].ID = ID + "_Sort_" + HeaderInfo[i].ColumnName;
                                ColumnList[k].Text = HeaderInfo[i].ColumnValue;
                                if (HeaderInfo[i].cssColumnHeader == "" ||
                                    String.IsNullOrEmpty(HeaderInfo[i].cssColumnHeader))
                                {
                                    ColumnList[k].CssClass = cssColumnHeadingSort;
                                }
                                else
                                {
                                    ColumnList[k].CssClass = HeaderInfo[i].cssColumnHeader;
                                }
                                ColumnList[k].CommandName = HeaderInfo[i].ColumnName;
                                ColumnList[k].DoEventHandling = true;
                                ColumnList[k].Click +=
                                    new EventHandler(Sort_Click);
                            }
                        }
                    }
                    // Under grouping, even sortable columns fall through to the plain span, and k
                    // does not advance.
                    if (HeaderInfo[i].ColumnApplySort && !Grouping)
                    {
                        ItemContainer.Controls.Add(ColumnList[k]);
                        k++;
                    }
                    else
                    {
                        // A column's own cssColumnHeader replaces the default
                        // cssColumnHeadingNoSort class.
                        if (HeaderInfo[i].cssColumnHeader == "" || String.IsNullOrEmpty(HeaderInfo[i].cssColumnHeader))
                        {
                            strGridData.Append("<span class=\"" + cssColumnHeadingNoSort + "\">");
                        }
                        else
                        {
                            strGridData.Append("<span class=\"" + HeaderInfo[i].cssColumnHeader + "\">");
                        }
                        strGridData.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(HeaderInfo[i].ColumnValue));
                        strGridData.Append("</span>");
                    }
                    // The closing td and any mandatory marker stay in the builder. They are
                    // flushed with the next column's opening tag, or with the row's closing tag
                    // after the loop.
                    strGridData.Append("</td>");
                }

                // The final flush writes the last column's closing tag and the end of the row.
                strGridData.Append("</tr>");
                ItemContainer.Controls.Add(new LiteralControl(strGridData.ToString()));
                strGridData.Remove(0, strGridData.Length);

            }
        }
        /// <summary>
        /// Checks for source change.
        /// </summary>
        private void CheckForSourceChange() {
            try
            {
                // When IsSourceModified is true, nothing in ViewState is updated and the previous
                // SourceChange value stays.
                if (!IsSourceModified) 
                {
                    // When no old input type has been stored yet, the source is treated as
                    // changed. This branch does not store OldInputType or OldSource.
                    if (ViewState["OldInputType"] == null)
                    {
                        ViewState["ToDisable"] = "Check";
                        ViewState["SourceChange"] = true;
                    }
                    else if ((SourceType)ViewState["OldInputType"] != InputType)
                    {
                        // A change of input type resets paging to the first page and stores the
                        // new type and source for the next comparison.
                        CurrentPage = 1;
                        ViewState["ToDisable"] = "Check";
                        ViewState["SourceChange"] = true;
                        ViewState["OldInputType"] = InputType;
                        ViewState["OldSource"] = (string)ViewState["Source"];
                        if (InputType == SourceType.XMLPath)
                        {
                            // The backslash-delimited $ALTENANTNAME$ segment in the stored path is
                            // replaced with the tenant name before the file's timestamp is read.
                            // The path is recorded for the later file-change check.
                            ViewState["XMLLastWriteTime"] = File.GetLastWriteTime(((string)ViewState["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
                        }
                    }
                    else if (String.Compare((string)ViewState["Source"], (string)ViewState["OldSource"], true) != 0)
                    {
                        // The same source text in different letter case counts as unchanged,
                        // because the comparison ignores case.
                        CurrentPage = 1;
                        ViewState["ToDisable"] = "Check";
                        ViewState["SourceChange"] = true;
                        ViewState["OldInputType"] = InputType;
                        ViewState["OldSource"] = (string)ViewState["Source"];
                        if (InputType == SourceType.XMLPath)
                        {
                            ViewState["XMLLastWriteTime"] = File.GetLastWriteTime(((string)ViewState["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
                        }
                    }
                    else if (InputType == SourceType.XMLPath)
                    {
                        // Unboxing assumes that an earlier branch stored XMLLastWriteTime. If it
                        // is missing, the cast throws and the catch below marks the source as
                        // changed.
                        DateTime dtOld = (DateTime)ViewState["XMLLastWriteTime"];
                        DateTime dtNew =
                            File.GetLastWriteTime(((string)ViewState["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
                        // An unchanged timestamp means the same XML file is unchanged, so
                        // SourceChange is cleared. A newer write resets to page 1 and stores the
                        // new time.
                        if (dtOld == dtNew)
                        {
                            ViewState["SourceChange"] = false;
                        }
                        else
                        {
                            CurrentPage = 1;
                            ViewState["ToDisable"] = "Check";
                            ViewState["SourceChange"] = true;
                            ViewState["XMLLastWriteTime"] = File.GetLastWriteTime(((string)ViewState["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
                        }
                    }
                    else
                    {
                        // Non-file sources with the same type and source text are treated as
                        // unchanged.
                        ViewState["SourceChange"] = false;
                    }
                }
             }
             catch (Exception)
             {
                // Any failure, such as an unreadable path or missing stored state, is treated as a
                // source change. In this case CurrentPage is left as it was.
                ViewState["ToDisable"] = "Check";
                ViewState["SourceChange"] = true;
            }
        }
    }
}
