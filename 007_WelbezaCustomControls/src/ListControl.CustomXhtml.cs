/*
 * Renders and reads back per-row custom XHTML cells for the list control, rewrites one list column
 * from a postback argument, and builds the hidden inputs and popup URLs for the built-in actions.
 * GenreateCustomHTML takes a cell's XHTML fragment whose root element holds the saved values as
 * attributes keyed by each child's id, and renames every child to id_column_row before filling in
 * those values. UpdateCustomXHTML reads the request under the same suffixed names and, through
 * SetUIElementValue, writes the posted values back onto both the child elements and the root
 * attributes, so the two sides must build the suffix identically. HandleMSDelete parses
 * __EVENTARGUMENT into list items and stores their joined values in the matching Column node of
 * the XML file whose path is held in ViewState["Source"]. PrepareHiddenInputForFacetSeries and
 * GetAllowNoSelectionJavascript produce the markup and client-side calls that the action buttons
 * rely on.
 */
using System;
using System.Text;
using System.Data;
using System.Xml;
using System.Web;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welbeza.Solutions; 

/// <summary>
/// This control implements functionality to Read/Edit multple values of a field group. The control also handles UI elements for Insert/ Import/ Delete/
/// Export of records. The populated records are shown as selection list and delete modal defulat element Delete Selected.
/// Page level declarative specification:
/// </summary>
namespace Welbeza.CustomControls
{
    /// <summary>
    /// This list control implementation works on the postback behaviour of the CompleteScroll mechanism. There could be multiple 
    /// types of complete scroll mechanisms used - Elementwise vs DatagroupWise
    /// In both types of scrolls - there could be postback due to total number of records are modified or a delete or import happens

    /// In case of elementwise postback the control would render the list that is there
    /// In case of datagrpwise postback - the control would render the list and then applies pagination

    /// HiddenAddRecordBtn, HiddenDeleteRecordBtn, HiddenImportRecordBtn, HiddenExportRecordBtn are hidden buttons which are clicked as part of the inserting, deleting, importing and exporting UI element items
    /// The URL's for these elements are also handled
    /// For Import and export - inputs to these elements are done through iframes which should also be handled
    /// </summary>
    public partial class ListControl : SquareBlankSection
    {
        #region Private Functions

        /// <summary>
        /// Builds the HTML for one cell. For a child with id "Qty" at column 2, row 5, its id and
        /// name become "Qty_2_5", and if the root carries Qty="7" the input gets value="7". The
        /// result is a div with id ClientID_2_5 wrapping only the root's inner XML, so the root
        /// element and its value attributes are not rendered. Null or empty XHTML returns
        /// string.Empty; the ref argument is never reassigned.
        /// </summary>
        private string GenreateCustomHTML(ref string XHTML, Int32 RowNo, Int32 ColumnNo)
        {
            XmlDocument XHTMLDocument = null;
            string XHTMLElementName = null;
            if (!string.IsNullOrEmpty(XHTML))
            {
                XHTMLDocument = new XmlDocument();
                // LoadXml throws if the fragment is not well-formed XML with a single root
                // element.
                XHTMLDocument.LoadXml(XHTML);
                // The XPath selects every element below the root that has an id; the root itself
                // is excluded, so its attributes serve only as the value store.
                foreach (XmlNode XHTMLNode in XHTMLDocument.SelectNodes("descendant::*[@id]"))
                {
                    // The original id is captured before it is overwritten, because the
                    // root-attribute lookups below are keyed by the unsuffixed id.
                    XHTMLElementName = XHTMLNode.Attributes["id"].Value;
                    ((XmlElement)XHTMLNode).SetAttribute("id", XHTMLElementName + "_" + ColumnNo.ToString() + "_" + RowNo.ToString());
                    ((XmlElement)XHTMLNode).SetAttribute("name", XHTMLElementName + "_" + ColumnNo.ToString() + "_" + RowNo.ToString());
                    // Upper-casing lets "select" and "SELECT" match the same case.
                    switch (XHTMLNode.Name.ToUpper())
                    {
                        case "SELECT":
                            // The relative path "option" selects only direct option children of
                            // the select.
                            foreach (XmlNode SelectOptionElement in XHTMLNode.SelectNodes("option"))
                            {
                                // Each option needs a value attribute for this comparison. The
                                // option matching the saved value is marked selected.
                                if (XHTMLDocument.DocumentElement.Attributes[XHTMLElementName] != null 
                                    && XHTMLDocument.DocumentElement.Attributes[XHTMLElementName].Value == SelectOptionElement.Attributes["value"].Value)
                                {
                                    ((XmlElement)SelectOptionElement).SetAttribute("selected","selected");
                                }
                                else
                                {
                                    // Any preset selection on the other options is cleared so that
                                    // only the saved value stays selected. XML attribute names are
                                    // case-sensitive, so only the lowercase "selected" is removed
                                    // here.
                                    if (SelectOptionElement.Attributes["selected"] != null )
                                        SelectOptionElement.Attributes.Remove(SelectOptionElement.Attributes["selected"]);
                                }
                                // InnerText is already XML-unescaped; HtmlDecode removes one
                                // further layer of HTML entities, and serialization re-escapes the
                                // text. For example, stored "R&amp;amp;D" reads as "R&amp;D",
                                // decodes to "R&D" and is written out as "R&amp;D".
                                SelectOptionElement.InnerText=   Page.Server.HtmlDecode(SelectOptionElement.InnerText);
                            }
                            break;
                        default:
                            // Non-select elements are dispatched on their type attribute when they
                            // have one.
                            if (XHTMLNode.Attributes["type"] != null)
                            {
                                switch (XHTMLNode.Attributes["type"].Value.ToUpper())
                                {
                                    case "CHECKBOX":
                                        // A checkbox is checked only when the saved value equals
                                        // "true" in any letter case. Otherwise the template's own
                                        // checked state is left as it is.
                                        if (XHTMLDocument.DocumentElement.Attributes[XHTMLElementName] != null 
                                            &&  XHTMLDocument.DocumentElement.Attributes[XHTMLElementName].Value.ToUpper()=="TRUE")
                                        {
                                            ((XmlElement)XHTMLNode).SetAttribute("checked", "true");
                                        }
                                        break;
                                    default:
                                        // Other typed inputs get the HTML-decoded saved value; XML
                                        // serialization escapes it again when InnerXml is read.
                                        if (XHTMLDocument.DocumentElement.Attributes[XHTMLElementName] != null)
                                        {
                                            ((XmlElement)XHTMLNode).SetAttribute("value", Page.Server.HtmlDecode(XHTMLDocument.DocumentElement.Attributes[XHTMLElementName].Value));
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // Elements without a type, such as a textarea, still receive the
                                // saved value as a value attribute rather than as element text.
                                if (XHTMLDocument.DocumentElement.Attributes[XHTMLElementName] != null)
                                {
                                    ((XmlElement)XHTMLNode).SetAttribute("value", Page.Server.HtmlDecode(XHTMLDocument.DocumentElement.Attributes[XHTMLElementName].Value));
                                }
                            }
                            break;
                    }
                }
                // The wrapper id uses the same _column_row suffix as the children, so each cell is
                // addressable on the client.
                return (@"<div id=""" + this.ClientID + "_" + ColumnNo.ToString() + "_" + RowNo.ToString() + @""">" + XHTMLDocument.DocumentElement.InnerXml + "</div>");
            }
            // Returned for null or empty input.
            return string.Empty;
        }

        /// <summary>
        /// Reads posted values back into a cell. For child id "Qty" at column 2, row 5, it reads
        /// Request["Qty_2_5"], which mirrors the names given by GenreateCustomHTML. The XHTMLColumn
        /// node must be an XmlElement, since it is cast on each pass.
        /// </summary>
        private void UpdateCustomXHTML(ref XmlNode XHTMLColumn, Int32 RowNo, Int32 ColumnNo)
        {
            string XHTMLElementValue = null;
            XmlElement XHTMLColumnElement =null;
            XmlElement XHTMLRequestElement =null;
            
            foreach (XmlNode XHTMLRequestItem in XHTMLColumn.SelectNodes("descendant::*[@id]"))
            {
                // The HttpRequest indexer returns null when the name is absent. SetUIElementValue
                // treats null as no change, except for checkboxes.
                XHTMLElementValue = Page.Request[XHTMLRequestItem.Attributes["id"].Value + "_" + ColumnNo.ToString() + "_" + RowNo.ToString()];
                XHTMLRequestElement = ((XmlElement)XHTMLRequestItem);
                XHTMLColumnElement = (XmlElement)XHTMLColumn;
                // The template element carries its unsuffixed id, which becomes the root attribute
                // name that GenreateCustomHTML reads later.
                SetUIElementValue(ref XHTMLColumnElement, ref XHTMLRequestElement, XHTMLElementValue);
            }
        }

        /// <summary>
        /// Applies one posted value twice: to the element, so it re-renders with that value, and to
        /// the root attribute named by the element's id, which is the store GenreateCustomHTML
        /// reads from.
        /// </summary>
        private void SetUIElementValue(ref XmlElement XHTMLColumn ,ref XmlElement XHTMLElement, string XHTMLElementValue)
        {
            switch (XHTMLElement.Name.ToUpper())
            {
                case "SELECT":
                    // A null value means the field was not posted, so both the selection and the
                    // stored value stay as they are.
                    if (!(XHTMLElementValue == null))
                    {
                        foreach (XmlNode SelectOptionElement in XHTMLElement.SelectNodes("option"))
                        {
                            // The match is exact and case-sensitive against each option's value
                            // attribute.
                            if (XHTMLElementValue == SelectOptionElement.Attributes["value"].Value)
                            {
                                ((XmlElement)SelectOptionElement).SetAttribute("selected", "selected");
                            }
                            else
                            {
                                // Because XML attribute names are case-sensitive, either
                                // "selected" or "Selected" is removed, and only one of the two per
                                // option.
                                if (SelectOptionElement.Attributes["selected"] != null)
                                {
                                    SelectOptionElement.Attributes.Remove(SelectOptionElement.Attributes["selected"]);
                                }
                                else if (SelectOptionElement.Attributes["Selected"] != null)
                                {
                                    SelectOptionElement.Attributes.Remove(SelectOptionElement.Attributes["Selected"]);
                                }
                            }
                        }
                        // The posted value is stored even when no option matched it.
                        XHTMLColumn.SetAttribute(XHTMLElement.Attributes["id"].Value, XHTMLElementValue);
                    }
                    break;
                default:
                    if (XHTMLElement.Attributes["type"] != null)
                    {
                        switch (XHTMLElement.Attributes["type"].Value.ToUpper())
                        {
                            case "CHECKBOX":
                                // Browsers post "on" for a checked box that has no value attribute
                                // and post nothing for an unchecked one. A null value therefore
                                // falls to the False branch.
                                if (XHTMLElementValue != null && (XHTMLElementValue.Equals("true", StringComparison.OrdinalIgnoreCase) || XHTMLElementValue.Equals("on", StringComparison.OrdinalIgnoreCase)))
                                {
                                    XHTMLElement.SetAttribute("checked", "true");
                                    // The stored value is "True" or "False", which
                                    // GenreateCustomHTML compares case-insensitively against
                                    // "TRUE".
                                    XHTMLColumn.SetAttribute(XHTMLElement.Attributes["id"].Value, "True");
                                }
                                else
                                {
                                    if (XHTMLElement.Attributes["checked"] != null)
                                    {
                                        XHTMLElement.RemoveAttribute("checked");
                                    }
                                    XHTMLColumn.SetAttribute(XHTMLElement.Attributes["id"].Value, "False");
                                }
                                break;
                            default:
                                if (!(XHTMLElementValue == null))
                                {
                                     // The element keeps an HTML-encoded value while the root
                                     // attribute keeps the raw posted text. For example, "a<b"
                                     // becomes "a&lt;b" on the element and stays "a<b" on the
                                     // root.
                                     XHTMLElement.SetAttribute("value", this.Page.Server.HtmlEncode(XHTMLElementValue));
                                    XHTMLColumn.SetAttribute(XHTMLElement.Attributes["id"].Value, XHTMLElementValue);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Untyped elements follow the same rule as the default typed case.
                        if (!(XHTMLElementValue == null))
                        {
                            XHTMLElement.SetAttribute("value",this.Page.Server.HtmlEncode( XHTMLElementValue));                           
                            XHTMLColumn.SetAttribute(XHTMLElement.Attributes["id"].Value, XHTMLElementValue);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds one list column from the postback argument. For
        /// "DEL$AL$FIELDNAME$AL$Red$COLON$R$AL$B", the items are "Red$COLON$R" and "B", the values
        /// are "R" and "B", and the column text becomes "R$AL$B" after special-character handling.
        /// objListItems is reset first, so it stays null when no argument was posted.
        /// </summary>
        private void HandleMSDelete(int RowNumber, string ListColumn, bool bool_NamedHierarchyByPath, Header HeaderObj)
        {
            string Action = null;
            string requestParams = null;
            string[] ListControlParams = null;
            string[] splitParams = { "$AL$" };
            string[] splitColumnParams = { "$COLON$" };
            int Count = 0;
            string ItemDisplayname = string.Empty;
            string ItemValue = null;
            StringBuilder updatedColumn = null;
            XmlDocument XMLSourceData = null;
            string[] IndividualCol =null;

            this.objListItems = null;
            XMLSourceData = new XmlDocument();
            // __EVENTARGUMENT is the standard ASP.NET postback argument field.
            requestParams = Page.Request.Params.Get("__EVENTARGUMENT");
            updatedColumn = new StringBuilder(50);

                if (requestParams != null)
                {
                    // The argument must contain "$AL$FIELDNAME$AL$", since Substring fails on an
                    // IndexOf result of -1. The text before that marker is the action.
                    Action = requestParams.Substring(0, requestParams.IndexOf("$AL$FIELDNAME$AL$"));
                    // Replace strips every occurrence of the action plus marker, leaving only the
                    // item list.
                    requestParams = requestParams.Replace(Action + "$AL$FIELDNAME$AL$", "");
                    // RemoveEmptyEntries drops empty segments, for example from a trailing
                    // separator, so the array length equals the number of non-empty items.
                    ListControlParams = requestParams.Split(splitParams, StringSplitOptions.RemoveEmptyEntries);
                    // The source is an XML file path kept in ViewState; the same path is saved
                    // back after the edit.
                    XMLSourceData.Load((string)ViewState["Source"]);
                    // The array is sized to the item count, and Count indexes it in step with the
                    // loop.
                    this.objListItems = new ListItem[ListControlParams.Length];
                    foreach (string ColumnParam in ListControlParams)
                    {
                        IndividualCol = ColumnParam.Split(splitColumnParams, StringSplitOptions.RemoveEmptyEntries);
                        ItemValue = "";

                        // In a "display$COLON$value" item, the part after $COLON$ is the value; an
                        // item without it is used whole.
                        if (IndividualCol.Length > 1)
                        {
                            ItemValue = IndividualCol[1];
                        }
                        else
                        {
                            ItemValue = IndividualCol[0];
                        }
                        // The first value is written without a prefix and later ones with "$AL$",
                        // which produces the separator-joined column text.
                        if (Count == 0)
                            updatedColumn.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ItemValue));
                        else
                            updatedColumn.AppendFormat("$AL${0}", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ItemValue));

                        ItemDisplayname = "";
                        // A display name is looked up only when the header has a named hierarchy,
                        // either by path or by direct key in dicNHKeyValue and then localized. A
                        // missing key leaves the name empty.
                        if (!string.IsNullOrEmpty(HeaderObj.NamedHierarchyID))
                        {
                            if (bool_NamedHierarchyByPath)
                                ItemDisplayname = Welbeza.ALCommon.GetLocalizedNHValueByPath(TenantName, ItemValue, HeaderObj.dicNHKeyValue);
                            else if (HeaderObj.dicNHKeyValue.ContainsKey(ItemValue))
                                ItemDisplayname = Localization.GetString("ALResource", TenantName, HeaderObj.dicNHKeyValue[ItemValue]);
                        }
                        if (!string.IsNullOrEmpty(ItemDisplayname))
                        {
                            // Both the text and the value pass through the same special-character
                            // handling.
                            this.objListItems[Count] = new ListItem(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ItemDisplayname), Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ItemValue));
                        }
                        else
                        {
                            // Without a display name, the ListItem gets only text; ASP.NET returns
                            // the text as its value when no value is set.
                            this.objListItems[Count] = new ListItem(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ItemValue));
                        }

                        Count++;
                    }
                    //Over writing the Column meta data with updated information here
                    XmlNode ColumnNode = null;
                    // This selects the Column children of the Row whose Order equals RowNumber,
                    // and the first one whose Name equals ListColumn is used.
                    foreach (XmlNode ColumnItem in XMLSourceData.SelectNodes("List/Data/Group/Row [@Order='" + RowNumber + "']/Column"))
                    {
                        if (ColumnItem.Attributes["Name"] != null && ColumnItem.Attributes["Name"].Value == ListColumn)
                        {
                            ColumnNode = ColumnItem;
                            break;
                        }
                    }
                    // A matching Column must exist. Setting InnerText replaces all of its children
                    // with the joined value string.
                    ColumnNode.InnerText = updatedColumn.ToString();
                    //Saving the same in XML
                    XMLSourceData.Save((string)ViewState["Source"]);
                }
        }
        #endregion

        #region technical Panel Region
        /// <summary>
        /// Appends hidden inputs to sbItem and sets the action URL properties according to
        /// InBuiltActions. Each hidden input is named "&lt;ID&gt;_XxxBtnID" and holds the UniqueID
        /// of a hidden server button, and the URLs pass that same input id as HiddenButtonID. If
        /// the mode matches none of the three branches, only the SearchResultXmlDocPath step can
        /// run.
        /// </summary>
        private void PrepareHiddenInputForFacetSeries(ref StringBuilder sbItem)
        {
            // In Popup mode, add, import, export, edit and delete are all handled through popup
            // pages or script.
            if (InBuiltActions == InBuiltActionMode.Popup)
            {
                // Format arguments {1} and {2} are both this.ID, so each input's name and id are
                // the same.
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_AddEditBtnID"" id=""{2}_AddEditBtnID"" value=""{0}"" />", HiddenAddRecordBtn.UniqueID, this.ID, this.ID);
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_ImportBtnID"" id=""{2}_ImportBtnID"" value=""{0}"" />", HiddenImportRecordBtn.UniqueID, this.ID, this.ID);
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_ExportBtnID"" id=""{2}_ExportBtnID"" value=""{0}"" />", HiddenExportRecordBtn.UniqueID, this.ID, this.ID);

                //This url would be used for Add... this should also contain the URL of the popup window thats opening as the HiddenAddRecord button
                this.AddRecordUrl = @"/" + TenantName + "/Common/Aspx/AddRecord.aspx?" + QueryStringParams + @"&ListDataXML=" + ViewState["Source"] + "&FormName=" + ViewState["FormName"] + "&HiddenButtonID=" + this.ID + "_AddEditBtnID&PopupWindowID=" + InBuiltAddPopupWindow.ClientID + "&Mode=Create&LastRecordNumber=" + ViewState["NumberOfRows"];
                this.ImportRecordUrl = @"/" + TenantName + "/Common/Aspx/ImportRecords.aspx?" + QueryStringParams + @"&ListDataXML=" + ViewState["Source"] + "&FormName=" + ViewState["FormName"] + "&HiddenButtonID=" + this.ID + "_ImportBtnID&PopupWindowID=" + InBuiltImportPopupWindow.ClientID + "&Mode=Create&LastRecordNumber=" + ViewState["NumberOfRows"] + "&ClosePopupJavascript=" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(InBuiltImportPopupWindow.ClosePopupJavascript);
                this.ExportRecordUrl = @"/" + TenantName + "/Common/Aspx/ExportRecords.aspx?" + QueryStringParams + @"&ListDataXML=" + ViewState["Source"] + "&FormName=" + ViewState["FormName"] + "&HiddenButtonID=" + this.ID + "_ExportBtnID&PopupWindowID=" + InBuiltExportPopupWindow.ClientID + "&Mode=POPUP&LastRecordNumber=" + ViewState["NumberOfRows"] + "&UseAllColumns=" + this.UseAllColumnsForImportExport;
                this.EditRecordUrl = @"/" + TenantName + "/Common/Aspx/AddRecord.aspx?" + QueryStringParams + @"&ListDataXML=" + ViewState["Source"] + "&FormName=" + ViewState["FormName"] + "&Mode=Edit&HiddenButtonID=" + this.ID + "_AddEditBtnID&PopupWindowID=" + InBuiltEditPopupWindow.ClientID;
                // The script contains the literal token $RECNUMBER$, which this method does not
                // substitute.
                this.DeleteRecordUrl = @"HandleInBuiltDelete('POPUP', '" + HiddenDeleteRecordBtn.UniqueID + "','$RECNUMBER$', '');";
                // The URL is encoded by the helper first and the $RECNUMBER$ parameter is appended
                // afterwards, so the token stays literal.
                InBuiltEditPopupWindow.NavigateURL = ALSolutionCommonObj.EncodeURLForResponseRedirects(this.EditRecordUrl) + "&CurrentRecordNumber=$RECNUMBER$";

                InBuiltEditPopupWindow.PopupWidth = this.PopupWidth;
                InBuiltEditPopupWindow.PopupHeight = this.PopupHeight;

                // The hidden input stores the popup's show-window script, not a plain URL.
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_InBuiltEditUrl"" id=""{2}_InBuiltEditUrl"" value=""{0}"" />", InBuiltEditPopupWindow.ShowPopupWindowJavascript, this.ID, this.ID);
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_InBuiltDeleteUrl"" id=""{2}_InBuiltDeleteUrl"" value=""{0}"" />", this.DeleteRecordUrl, this.ID, this.ID);
            }
            else if (InBuiltActions == InBuiltActionMode.Editable)
            {
                // In Editable mode, adding goes through AddRecords.aspx, with the scroll and
                // section sizes and the XML path, instead of the single-record page.
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_AddEditBtnID"" id=""{2}_AddEditBtnID"" value=""{0}"" />", HiddenAddRecordBtn.UniqueID, this.ID, this.ID);
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_ImportBtnID"" id=""{2}_ImportBtnID"" value=""{0}"" />", HiddenImportRecordBtn.UniqueID, this.ID, this.ID);
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_ExportBtnID"" id=""{2}_ExportBtnID"" value=""{0}"" />", HiddenExportRecordBtn.UniqueID, this.ID, this.ID);

                //This url would be used for Add... this should also contain the URL of the popup window thats opening as the HiddenAddRecord button
                this.AddRecordUrl = @"/" + TenantName + "/Common/Aspx/AddRecords.aspx?" + QueryStringParams +"&HiddenButtonID=" + this.ID + "_AddEditBtnID&PopupWindowID=" + InBuiltAddPopupWindow.ClientID +"&ScrollHeight="+ScrollHeight+"&ScrollWidth="+ScrollWidth + "&SectionWidth="+SectionWidth+"&XMLPath="+ViewState["Source"];
                AddRecordUrl = ALSolutionCommonObj.EncodeURLForResponseRedirects(this.AddRecordUrl);
                // The $ALNOOFROWS$ token is appended after encoding so it is not altered.
                AddRecordUrl += "&NumberOfRows=$ALNOOFROWS$";
                
                InBuiltAddPopupWindow.NavigateURL = AddRecordUrl;
                // The add popup size is fixed here rather than taken from PopupWidth and
                // PopupHeight.
                InBuiltAddPopupWindow.PopupWidth = 1200;
                InBuiltAddPopupWindow.PopupHeight = 500;

                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_InBuiltAddUrl"" id=""{2}_InBuiltAddUrl"" value=""{0}"" />", InBuiltAddPopupWindow.ShowPopupWindowJavascript, this.ID, this.ID);

                this.ImportRecordUrl = @"/" + TenantName + "/Common/Aspx/ImportRecords.aspx?" + QueryStringParams + @"&ListDataXML=" + ViewState["Source"] + "&FormName=" + ViewState["FormName"] + "&HiddenButtonID=" + this.ID + "_ImportBtnID&PopupWindowID=" + InBuiltImportPopupWindow.ClientID  + "&Mode=Create&LastRecordNumber=" + ViewState["NumberOfRows"] + "&ClosePopupJavascript=" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(InBuiltImportPopupWindow.ClosePopupJavascript);
                this.ExportRecordUrl = @"/" + TenantName + "/Common/Aspx/ExportRecords.aspx?" + QueryStringParams + @"&ListDataXML=" + ViewState["Source"] + "&FormName=" + ViewState["FormName"] + "&HiddenButtonID=" + this.ID + "_ExportBtnID&PopupWindowID=" + InBuiltExportPopupWindow.ClientID + "&Mode=EDITABLE&LastRecordNumber=" + ViewState["NumberOfRows"] + "&UseAllColumns=" + this.UseAllColumnsForImportExport;
                // Delete and copy call the selection script with the $CONTROLID$ token and the
                // checkbox name prefix "<SelectionName>_<ID>_". Only delete passes the localized
                // confirmation text, escaped for JavaScript.
                this.DeleteRecordUrl = @"javascript:HandleCompulsarySelectionButton(" + this.AcrossPageSelection.ToString().ToLower() + @", '$CONTROLID$','" + this.SelectionName + "_" + this.ID + @"_','" + this.ID + @"', '" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(Localization.GetString("ALResource", TenantName, "Cnfm_DeleteSelectedItems_shared")) + "');";
                this.CopyRecordUrl = @"javascript:HandleCompulsarySelectionButton(" + this.AcrossPageSelection.ToString().ToLower() + @", '$CONTROLID$','" + this.SelectionName + "_" + this.ID + @"_','" + this.ID + @"', '');";

                // Export in this mode goes through the no-selection-required script.
                this.ExportRecordJSUrl = @"javascript:HandleAllowNoSelectionButton(" + this.AcrossPageSelection.ToString().ToLower() + @", '$CONTROLID$','" + this.SelectionName + "_" + this.ID + @"_','" + this.ID + @"', '');";
            }
            else if (InBuiltActions == InBuiltActionMode.ReadOnly)
            {
                // ReadOnly mode emits only the export and edit-records inputs, and edit opens
                // EditRecords.aspx.
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_ExportBtnID"" id=""{2}_ExportBtnID"" value=""{0}"" />", HiddenExportRecordBtn.UniqueID, this.ID, this.ID);
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_EditRecordsBtnID"" id=""{2}_EditRecordsBtnID"" value=""{0}"" />", HiddenEditRecordsBtn.UniqueID, this.ID, this.ID);
                this.ExportRecordUrl = @"/" + TenantName + "/Common/Aspx/ExportRecords.aspx?" + QueryStringParams + @"&ListDataXML=" + ViewState["Source"] + "&FormName=" + ViewState["FormName"] + "&HiddenButtonID=" + this.ID + "_ExportBtnID&PopupWindowID=" + InBuiltExportPopupWindow.ClientID + "&Mode=READONLY&LastRecordNumber=" + ViewState["NumberOfRows"] + "&UseAllColumns=" + this.UseAllColumnsForImportExport;
                this.ExportRecordJSUrl = @"javascript:HandleAllowNoSelectionButton(" + this.AcrossPageSelection.ToString().ToLower() + @", '$CONTROLID$','" + this.SelectionName + "_" + this.ID + @"_','" + this.ID + @"', '');";
                this.EditRecordUrl = @"/" + TenantName + "/Common/Aspx/EditRecords.aspx?" + QueryStringParams + "&HiddenButtonID=" + this.ID + "_EditRecordsBtnID";
            }

            // Reflection finds a public SearchResultXmlDocPath property on the runtime type when
            // one exists. Its value is appended to ImportRecordUrl, which this method does not
            // assign in ReadOnly mode.
            if (this.GetType().GetProperty("SearchResultXmlDocPath") != null)
            {
                string strResultXmlPath = (string)this.GetType().GetProperty("SearchResultXmlDocPath").GetValue(this, null);
                ImportRecordUrl = ImportRecordUrl + "&SearchResultXmlDocPath=" + strResultXmlPath;
            }

            // Popup and Editable modes get both the manage-asset and view-asset URLs.
            if (InBuiltActions == InBuiltActionMode.Popup || InBuiltActions == InBuiltActionMode.Editable)
            {
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_ManageAssetBtnID"" id=""{2}_ManageAssetBtnID"" value=""{0}"" />", HiddenManageAssetDoneButton.UniqueID, this.ID, this.ID);
                this.ManageAssetUrl = @"/" + TenantName + "/Common/Aspx/ManageAssets.aspx?" + QueryStringParams + @"&Mode=Manage&HiddenButtonID=" + this.ID + "_ManageAssetBtnID&PopupWindowID=" + ManageAssetsPopupWindow.ClientID;
                this.ViewAssetUrl = @"/" + TenantName + "/Common/Aspx/ManageAssets.aspx?" + QueryStringParams + @"&Mode=View&HiddenButtonID=" + this.ID + "_ManageAssetBtnID&PopupWindowID=" + ViewAssetsPopupWindow.ClientID;
            }

            // ReadOnly mode gets only the view-asset URL, but it uses the same hidden button
            // input.
            if (InBuiltActions == InBuiltActionMode.ReadOnly)
            {
                sbItem.AppendFormat(@"<input type=""hidden"" name=""{1}_ManageAssetBtnID"" id=""{2}_ManageAssetBtnID"" value=""{0}"" />", HiddenManageAssetDoneButton.UniqueID, this.ID, this.ID);
                this.ViewAssetUrl = @"/" + TenantName + "/Common/Aspx/ManageAssets.aspx?" + QueryStringParams + @"&Mode=View&HiddenButtonID=" + this.ID + "_ManageAssetBtnID&PopupWindowID=" + ViewAssetsPopupWindow.ClientID;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds the HandleAllowNoSelectionButton call. An empty ControlID becomes the literal
        /// $CONTROLID$ token, and an empty ConfirmMsg becomes ''. For example, with
        /// AcrossPageSelection true, "btn1", no message, SelectionName "Sel" and ID "List1", the
        /// result is javascript:HandleAllowNoSelectionButton(true, 'btn1','Sel_List1_','List1',
        /// '');
        /// </summary>
        public string GetAllowNoSelectionJavascript(string ControlID, string ConfirmMsg)
        {
            // The confirmation text is escaped for JavaScript before it is placed inside the
            // single quotes.
            if (!string.IsNullOrEmpty(ControlID) && !string.IsNullOrEmpty(ConfirmMsg))
                return @"javascript:HandleAllowNoSelectionButton(" + this.AcrossPageSelection.ToString().ToLower() + @", '" + ControlID + "','" + this.SelectionName + "_" + this.ID + @"_','" + this.ID + @"', '" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(ConfirmMsg) + "');";
            else if (!string.IsNullOrEmpty(ControlID) && string.IsNullOrEmpty(ConfirmMsg))
                return @"javascript:HandleAllowNoSelectionButton(" + this.AcrossPageSelection.ToString().ToLower() + @", '" + ControlID + "','" + this.SelectionName + "_" + this.ID + @"_','" + this.ID + @"', '');";
            else if (string.IsNullOrEmpty(ControlID) && !string.IsNullOrEmpty(ConfirmMsg))
                return @"javascript:HandleAllowNoSelectionButton(" + this.AcrossPageSelection.ToString().ToLower() + @", '$CONTROLID$','" + this.SelectionName + "_" + this.ID + @"_','" + this.ID + @"', '" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(ConfirmMsg) + "');";
            else if (string.IsNullOrEmpty(ControlID) && string.IsNullOrEmpty(ConfirmMsg))
                return @"javascript:HandleAllowNoSelectionButton(" + this.AcrossPageSelection.ToString().ToLower() + @", '$CONTROLID$','" + this.SelectionName + "_" + this.ID + @"_','" + this.ID + @"', '');";
            else
                return null;
        }
        #endregion
    }
}
