/*
 * Writes the values shown in the list's input controls back into the list's source XML, and
 * rewrites Order attributes when a row or header column is moved. The source is either a file path
 * (with the tenant placeholder segment replaced) or XML text kept in ViewState["Source"]; each
 * method loads it, edits it and saves it back the same way. The editor overload walks one page of
 * Row elements and matches each processed row to a slot in the per-type control and value lists by
 * a running visible-row counter, so those lists must line up with the rows that lack a
 * DisplayStatus attribute. The move overload also re-marks selected rows from a "$"-separated ID
 * string.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welbeza.CustomControls;
using Welbeza.CustomControls.HelperClasses;
using System.Xml;
using System.Globalization;
using System.Resources;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI.HtmlControls;
using Welbeza;
using System.Web.Security;
using MenuFunctions;
using MenuActionParameters;
using System.Text;
using System.Security.Cryptography;
using Welbeza.Solutions;
using ALAjaxPage;

namespace Welbeza.CustomControls
{
    public partial class ListControl : SquareBlankSection
    {
        /// <summary>
        /// Copies control values into the Row/Column nodes for the rows with Order from start to
        /// end position. The From argument selects the behaviour. "Source" and "Sort" write back
        /// the current range and leave the controls alone. Any other value writes back the range
        /// saved under the Prev keys, and then refills each control from the value lists at the
        /// same slot. Nothing is loaded or saved when the header has no column of a handled type.
        /// </summary>
        private void UpdateSourceXML(String From)
        {
            // GroupLevel is kept as a string. Convert.ToInt32 turns a missing (null) entry into 0,
            // which gives the path "List/Data/". A level of 2 gives "List/Data/Group/Group/".
            int GrpLevel = Convert.ToInt32((String)ViewState["GroupLevel"]);

            String sColumnPath = "List/Data/";
            for (int i = 0; i < GrpLevel; i++)
                sColumnPath += "Group/";

            int iStartPosition = 0;
            int iEndPosition = 0;
            // The direct casts of ViewState entries to int throw if the chosen key was never
            // stored. Both range ends are inclusive, so a range of 0 to 9 visits ten Order values.
            if (From != "Source" && From != "Sort")
            {
                iStartPosition = (int)ViewState["PrevStartPosition"];
            }
            else
            {
                iStartPosition = (int)ViewState["StartPosition"];
            }
            if (From != "Source" && From != "Sort")
            {
                iEndPosition = (int)ViewState["PrevEndPosition"];
            }
            else
            {
                iEndPosition = (int)ViewState["EndPosition"];
            }

            // Counts of header columns per UI type. Each count is the number of leading entries
            // read from that type's control and value lists, so each list must hold at least that
            // many column entries.
            int iEBCnt = 0;
            int iTACnt = 0;
            int iCBCnt = 0;
            int iJCalCnt = 0;
            int iDDLCnt = 0;
            int iButtonCnt = 0;
            int iSBCnt = 0;
            int iRBCnt = 0;
            int XHTMLCnt = 0;
            int FUCnt = 0;

            // The edit box, text area, check box, calendar, drop-down, suggestion box and radio
            // counts skip read-only columns. Buttons, XHtml and FileUpload columns are counted
            // even when read-only.
            List<Header> objHeaderInfo = (List<Header>)ViewState["HeaderInfo"];
            for (int iLoop = 0; iLoop < objHeaderInfo.Count; iLoop++)
            {
                if (string.Compare(objHeaderInfo[iLoop].UIType, "EditBox", true) == 0 && !objHeaderInfo[iLoop].IsReadOnly)
                    iEBCnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "TextArea", true) == 0 && !objHeaderInfo[iLoop].IsReadOnly)
                    iTACnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "CheckBox", true) == 0 && !objHeaderInfo[iLoop].IsReadOnly)
                    iCBCnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "JCalendar", true) == 0 && !objHeaderInfo[iLoop].IsReadOnly)
                    iJCalCnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "DropDownList", true) == 0 && !objHeaderInfo[iLoop].IsReadOnly)
                    iDDLCnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "ALButton", true) == 0 )
                    iButtonCnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "SuggestionBox", true) == 0 && !objHeaderInfo[iLoop].IsReadOnly)
                    iSBCnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "RadioButton", true) == 0 && !objHeaderInfo[iLoop].IsReadOnly)
                    iRBCnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "RadioButton", true) == 0)
                {
                    // A RadioButton column with ShowButton set also takes a button slot, as does
                    // every DigitalAsset column. One radio column with a button therefore adds 1
                    // to both iRBCnt and iButtonCnt. The ToString comparison is case-insensitive,
                    // so it works whether ShowButton is a bool or a string.
                    if (string.Compare(objHeaderInfo[iLoop].ShowButton.ToString(), "True", true) == 0)
                        iButtonCnt++;
                }
                if (string.Compare(objHeaderInfo[iLoop].UIType, "DigitalAsset", true) == 0)
                    iButtonCnt++;
                if (string.Compare(objHeaderInfo[iLoop].UIType, "XHtml", true) == 0)
                    XHTMLCnt++;
                if (String.Compare(objHeaderInfo[iLoop].UIType, "FileUpload", true) == 0)
                    FUCnt++;
            }

            if (iEBCnt > 0 || iTACnt > 0 || iCBCnt > 0 || iJCalCnt > 0 || iDDLCnt > 0 || iButtonCnt > 0
                || iSBCnt > 0 || iRBCnt > 0 || XHTMLCnt > 0 || FUCnt > 0)
            {
                // The control lists are filled when the child controls are built, so they must
                // exist before they are indexed below.
                if (!ChildControlsCreated)
                    EnsureChildControls();

                XmlDocument objXmlDoc = new XmlDocument();
                XmlNode objXNodeHeaderRow = null;


                String expnDataType = null;

                XmlNode objXNodeDataRow = null;

                XmlNode objXNodeHeaderCol = null;

                CultureInfo enUS = null;

                object val = null;


                // For a path source, the "\$ALTENANTNAME$\" segment is replaced with the current
                // tenant folder. With TenantName "T1", "...\$ALTENANTNAME$\list.xml" loads
                // "...\T1\list.xml". Any other input type treats the ViewState value as the XML
                // text itself.
                if ((int)InputType == (int)SourceType.XMLPath)
                {
                    objXmlDoc.Load(((String)ViewState["Source"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"));
                }
                else
                {
                    objXmlDoc.LoadXml((String)ViewState["Source"]);
                }

                // Slot index into the per-row control lists. It counts only rows that were found
                // and are not hidden, so it can lag behind i.
                int visiblerows = 0;
                for (int i = iStartPosition; i <= iEndPosition; i++)
                {
                    StringBuilder strColumnPath = new StringBuilder();
                    // With GrpLevel 1 and i = 3, this selects "List/Data/Group/Row [@Order='3']".
                    // A missing Order value is skipped without taking a slot.
                    strColumnPath.Append(sColumnPath + "Row [@Order='" + i + "']");

                    objXNodeDataRow = objXmlDoc.SelectSingleNode(strColumnPath.ToString());


                    // The header is looked up again on every row. It is the same node each time
                    // and may be null, in which case no data type is found.
                    objXNodeHeaderRow = objXmlDoc.SelectSingleNode("List/Header");

                    if (objXNodeDataRow != null)
                    {
                        XmlAttribute xAttribute = objXNodeDataRow.Attributes["DisplayStatus"];
                        // Any DisplayStatus attribute, whatever its value, makes the row skipped
                        // entirely. No XML is updated and no control slot is used.
                        if (xAttribute == null)
                        {
                            for (int l = 0; l < iEBCnt; l++)
                            {
                                // The column name comes from slot 0 of the value list, because
                                // every row of one edit-box column shares the name. A row without
                                // that Column node still gets its control refilled below.
                                XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + EditBoxValueList[l][0].EBColumnName + "']");

                                if (objXNodeCol != null)
                                {
                                    if (objXNodeHeaderRow != null)
                                    {
                                        objXNodeHeaderCol = objXNodeHeaderRow.SelectSingleNode("Column[@Name='" + EditBoxValueList[l][0].EBColumnName + "']");

                                        if (objXNodeHeaderCol != null)
                                        {
                                            if (objXNodeHeaderCol.Attributes["DataType"] != null)
                                                expnDataType = objXNodeHeaderCol.Attributes["DataType"].Value;
                                        }
                                    }

                                    // Columns without a header DataType are stored as plain text.
                                    if (!string.IsNullOrEmpty(expnDataType))
                                    {
                                        Formats objFormatsInput = null;
                                        // The number format is taken from the header entry with
                                        // the same column name. A CURRENCY or FLOAT column with
                                        // non-blank input needs such an entry, because its
                                        // separators are read from it.
                                        for (int i1 = 0; i1 < objHeaderInfo.Count; i1++)
                                        {
                                            if (EditBoxValueList[l][0].EBColumnName == objHeaderInfo[i1].ColumnName)
                                            {
                                                objFormatsInput = objHeaderInfo[i1].objFormat;
                                                break;
                                            }
                                        }

                                        // A new culture is built for each column, so separators
                                        // set for one column do not carry over into the next one's
                                        // parsing.
                                        enUS = new CultureInfo(ALCommon.GetCurrentCulture());

                                        switch (expnDataType.ToUpper())
                                        {
                                            // The text is parsed with the column's own separators.
                                            // With decimal "," and group ".", the text "1.234,50"
                                            // becomes 1234.50, which is written back through
                                            // decimal's ToString. Blank or all-space input clears
                                            // the node. Text that does not parse throws
                                            // FormatException.
                                            case "CURRENCY":
                                                if (!string.IsNullOrEmpty(EditBoxList[l][visiblerows].Text.Trim()))
                                                {
                                                    enUS.NumberFormat.NumberDecimalDigits = int.Parse(objFormatsInput.ColumnCurrencyDecimalDigits);
                                                    enUS.NumberFormat.NumberDecimalSeparator = objFormatsInput.ColumnCurrencyDecimalSeparator;
                                                    enUS.NumberFormat.NumberGroupSeparator = objFormatsInput.ColumnCurrencyGroupSeparator;
                                                    val = Convert.ChangeType(EditBoxList[l][visiblerows].Text, typeof(decimal), enUS);
                                                    objXNodeCol.InnerXml = val.ToString();
                                                }
                                                else
                                                {
                                                    objXNodeCol.InnerXml = "";
                                                }
                                                break;
                                            // FLOAT uses its own set of separator settings but is
                                            // parsed to decimal in the same way as CURRENCY.
                                            case "FLOAT":
                                                if (!string.IsNullOrEmpty(EditBoxList[l][visiblerows].Text.Trim()))
                                                {
                                                    enUS.NumberFormat.NumberDecimalDigits = int.Parse(objFormatsInput.ColumnFloatDecimalDigits);
                                                    enUS.NumberFormat.NumberDecimalSeparator = objFormatsInput.ColumnFloatDecimalSeparator;
                                                    enUS.NumberFormat.NumberGroupSeparator = objFormatsInput.ColumnFloatGroupSeparator;
                                                    val = Convert.ChangeType(EditBoxList[l][visiblerows].Text, typeof(decimal), enUS);
                                                    objXNodeCol.InnerXml = val.ToString();
                                                }
                                                else
                                                {
                                                    objXNodeCol.InnerXml = "";
                                                }
                                                break;
                                            // INTEGER parses to Int64 with the unmodified current
                                            // culture. Convert's integer parsing does not accept
                                            // group separators, so "1,000" throws FormatException
                                            // while "1000" is stored as 1000.
                                            case "INTEGER":
                                                if (!string.IsNullOrEmpty(EditBoxList[l][visiblerows].Text.Trim()))
                                                {
                                                    val = Convert.ChangeType(EditBoxList[l][visiblerows].Text, typeof(Int64), enUS);
                                                    objXNodeCol.InnerXml = val.ToString();
                                                }
                                                else
                                                {
                                                    objXNodeCol.InnerXml = "";
                                                }
                                                break;
                                            default:
                                                // Trimmed text goes through
                                                // ALSolutionCommon.TrimAndReplaceSpecialChars before
                                                // it is set as InnerXml.
                                                objXNodeCol.InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(EditBoxList[l][visiblerows].Text.Trim());
                                                break;
                                        }
                                        // Reset so the next edit box does not inherit this
                                        // column's type when its header has no DataType.
                                        expnDataType = null;
                                    }
                                    else
                                        objXNodeCol.InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(EditBoxList[l][visiblerows].Text.Trim());
                                }
                                // The control at this slot is refilled from the value list so it
                                // shows the stored value for the same slot. An empty stored CSS
                                // class leaves the control's current class unchanged.
                                if (From != "Source" && From != "Sort")
                                {
                                    EditBoxList[l][visiblerows].Text = EditBoxValueList[l][visiblerows].EBTextValue;
                                    EditBoxList[l][visiblerows].Columns = EditBoxValueList[l][visiblerows].EBWidth;
                                    if (EditBoxValueList[l][visiblerows].EBCssClass != "")
                                        EditBoxList[l][visiblerows].CssClass = EditBoxValueList[l][visiblerows].EBCssClass;
                                }
                            }

                            // Text areas store the trimmed, processed text with no data-type
                            // handling. Paging also restores rows, columns and CSS class.
                            for (int l = 0; l < iTACnt; l++)
                            {
                                XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + TextAreaValueList[l][0].TAColumnName + "']");

                                if (objXNodeCol != null)
                                {
                                    objXNodeCol.InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(TextAreaList[l][visiblerows].Text.Trim());
                                }
                                if (From != "Source" && From != "Sort")
                                {
                                    TextAreaList[l][visiblerows].Text = TextAreaValueList[l][visiblerows].TATextValue;
                                    TextAreaList[l][visiblerows].Rows = TextAreaValueList[l][visiblerows].TAHeight;
                                    TextAreaList[l][visiblerows].Columns = TextAreaValueList[l][visiblerows].TAWidth;
                                    if (TextAreaValueList[l][visiblerows].TACssClass != "")
                                        TextAreaList[l][visiblerows].CssClass = TextAreaValueList[l][visiblerows].TACssClass;
                                }
                            }


                            // The check state is written as the Selected attribute. bool.ToString
                            // gives "True" or "False".
                            for (int l = 0; l < iCBCnt; l++)
                            {
                                XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + CheckBoxValueList[l][0].CBColumnName + "']");

                                if (objXNodeCol != null)
                                {
                                    ((XmlElement)objXNodeCol).SetAttribute("Selected", (CheckBoxList[l][visiblerows].Checked).ToString());
                                }
                                if (From != "Source" && From != "Sort")
                                {
                                    CheckBoxList[l][visiblerows].Checked = CheckBoxValueList[l][visiblerows].CBSelected;
                                    if (CheckBoxValueList[l][visiblerows].CBCssClass != "")
                                        CheckBoxList[l][visiblerows].CssClass = CheckBoxValueList[l][visiblerows].CBCssClass;
                                }
                            }


                            // Each radio column is handled on its own, the same way as check
                            // boxes. Nothing here clears other radio columns in the row.
                            for (int l = 0; l < iRBCnt; l++)
                            {
                                XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + RadioButtonValueList[l][0].RBColumnName + "']");

                                if (objXNodeCol != null)
                                {
                                    ((XmlElement)objXNodeCol).SetAttribute("Selected",(RadioButtonList[l][visiblerows].Checked).ToString());
                                }
                                if (From != "Source" && From != "Sort")
                                {
                                    RadioButtonList[l][visiblerows].Checked = RadioButtonValueList[l][visiblerows].RBSelected;
                                    if (RadioButtonValueList[l][visiblerows].RBCssClass != "")
                                        RadioButtonList[l][visiblerows].CssClass = RadioButtonValueList[l][visiblerows].RBCssClass;

                                }
                            }

                            // Calendar columns store the hidden date text plus a fixed time, and
                            // split the same text into Day/Month/Year attributes.
                            for (int l = 0; l < iJCalCnt; l++)
                            {
                                XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + JCalValueList[l][0].JCColumnName + "']");

                                if (objXNodeCol != null)
                                {
                                    // The time parts are always 0, so a non-empty date is stored
                                    // with the suffix " 0:0:0", and the Hour/Minute/Second
                                    // attributes are "0".
                                    int hour = 0;
                                    int minute = 0;
                                    int second = 0;

                                    // The visible Text only decides whether the time suffix is
                                    // added. The node's text itself always comes from HiddenText.
                                    if (!string.IsNullOrEmpty(JCalList[l][visiblerows].Text))
                                    {
                                        objXNodeCol.InnerText = JCalList[l][visiblerows].HiddenText + " " + hour + ":" + minute + ":" + second;
                                    }
                                    else
                                    {
                                        objXNodeCol.InnerText = JCalList[l][visiblerows].HiddenText;
                                    }

                                    // A hidden text made of day, month name and year separated by
                                    // spaces yields three parts. For example, a middle part of
                                    // "Mar" becomes Month "03" through GetMonth. With fewer than
                                    // three parts, such as an empty string, all six attributes are
                                    // cleared to "".
                                    string[] strDateTime = JCalList[l][visiblerows].HiddenText.Split(' ');

                                    if (strDateTime.Length >= 3)
                                    {
                                        ((XmlElement)objXNodeCol).SetAttribute("Day", strDateTime[0]);
                                        ((XmlElement)objXNodeCol).SetAttribute("Month", GetMonth(strDateTime[1]));
                                        ((XmlElement)objXNodeCol).SetAttribute("Year", strDateTime[2]);
                                        ((XmlElement)objXNodeCol).SetAttribute("Hour", hour.ToString());
                                        ((XmlElement)objXNodeCol).SetAttribute("Minute", minute.ToString());
                                        ((XmlElement)objXNodeCol).SetAttribute("Second", second.ToString());
                                    }
                                    else
                                    {
                                        ((XmlElement)objXNodeCol).SetAttribute("Day", "");
                                        ((XmlElement)objXNodeCol).SetAttribute("Month", "");
                                        ((XmlElement)objXNodeCol).SetAttribute("Year", "");
                                        ((XmlElement)objXNodeCol).SetAttribute("Hour", "");
                                        ((XmlElement)objXNodeCol).SetAttribute("Minute", "");
                                        ((XmlElement)objXNodeCol).SetAttribute("Second", "");
                                    }

                                    // Unlike the other types, a calendar control is refilled only
                                    // when its Column node was found.
                                    if (From != "Source" && From != "Sort")
                                    {
                                        JCalList[l][visiblerows].Text = JCalValueList[l][visiblerows].JCTextValue;
                                        JCalList[l][visiblerows].HiddenText = JCalValueList[l][visiblerows].JCHiddenTextValue;
                                    }
                                }
                            }


                            // The drop-down's SelectedItem must be non-null, so every drop-down
                            // needs at least one item.
                            for (int l = 0; l < iDDLCnt; l++)
                            {
                                XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + DDLValueList[l][0].DDLColumnName + "']");

                                if (objXNodeCol != null)
                                {
                                    ((XmlElement)objXNodeCol).SetAttribute("SelectedText", DDLList[l][visiblerows].SelectedItem.Text);
                                    ((XmlElement)objXNodeCol).SetAttribute("SelectedValue", DDLList[l][visiblerows].SelectedValue);

                                    // Item children, when present, must each carry Value and Text
                                    // attributes. An item is marked "true" only when both its
                                    // Value and its Text match the current selection.
                                    XmlNodeList objXNLDDLItem = objXNodeCol.SelectNodes("Item");

                                    // When there are no Item children, the column's text becomes
                                    // the selected value instead.
                                    if (objXNLDDLItem.Count > 0)
                                    {
                                        foreach (XmlNode objXNItem in objXNLDDLItem)
                                        {
                                            XmlAttribute elSelected = objXmlDoc.CreateAttribute("Selected");

                                            if (objXNItem.Attributes["Value"].Value == DDLList[l][visiblerows].SelectedValue
                                                && objXNItem.Attributes["Text"].Value == DDLList[l][visiblerows].SelectedItem.Text)
                                            {
                                                elSelected.Value = "true";
                                            }
                                            else
                                            {
                                                elSelected.Value = "false";
                                            }

                                            objXNodeCol.Attributes.Append(elSelected);

                                            objXNItem.Attributes.Append(elSelected);
                                        }
                                    }
                                    else
                                    {
                                        ((XmlElement)objXNodeCol).InnerText = DDLList[l][visiblerows].SelectedValue;
                                    }
                                }
                                // The drop-down's items are rebuilt from the stored item list,
                                // including each item's Selected flag. The CSS class is always
                                // assigned, even when it is empty.
                                if (From != "Source" && From != "Sort")
                                {
                                    List<DropDownListItem> ItemList =
                                     new List<DropDownListItem>();

                                    ItemList = DDLValueList[l][visiblerows].DDLItems;
                                    DDLList[l][visiblerows].Items.Clear();

                                    for (int i1 = 0; i1 < ItemList.Count; i1++)
                                    {
                                        System.Web.UI.WebControls.ListItem modDDLListItem = new System.Web.UI.WebControls.ListItem();
                                        modDDLListItem.Text = ItemList[i1].ItemText;
                                        modDDLListItem.Value = ItemList[i1].ItemValue;
                                        modDDLListItem.Selected = ItemList[i1].Selected;
                                        DDLList[l][visiblerows].Items.Add(modDDLListItem);
                                    }
                                    DDLList[l][visiblerows].CssClass = DDLValueList[l][visiblerows].DDLCssClass;
                                }
                            }

                            // Buttons carry no data, so they are never written to the XML. They
                            // are only refilled on paging, which requires each control to be a
                            // LinkButton. The href is removed first and added again only for a
                            // non-empty stored URL, so a row without a URL loses any link left
                            // from the previous page.
                            for (int l = 0; l < iButtonCnt; l++)
                            {
                                if (From != "Source" && From != "Sort")
                                {
                                    ((LinkButton)ALButtonList[l][visiblerows]).Text = ButtonValueList[l][visiblerows].ButtonTextValue;
                                    ALButtonList[l][visiblerows].UIType = ButtonValueList[l][visiblerows].ButtonType;
                                    ((WebControl)ALButtonList[l][visiblerows]).Attributes.Remove("href");
                                    if (!String.IsNullOrEmpty(ButtonValueList[l][visiblerows].ButtonUrl))
                                    {
                                        ((WebControl)ALButtonList[l][visiblerows]).Attributes.Add("href", ButtonValueList[l][visiblerows].ButtonUrl);
                                    }
                                }
                            }

                            // Here the column name is read from the current slot rather than slot
                            // 0. The file's whole content is set as InnerXml, so it must be a
                            // well-formed XML fragment, or XmlException is thrown.
                            for (int l = 0; l < FUCnt; l++)
                            {
                                XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + FUList[l][visiblerows].FUColumnName + "']");

                                if (objXNodeCol != null)
                                {
                                    if (File.Exists(FUComponent[l][visiblerows].SourceXMLPath))
                                        objXNodeCol.InnerXml = File.ReadAllText(FUComponent[l][visiblerows].SourceXMLPath);
                                }
                                // On paging, the same file content is also copied into the
                                // control's FUValue. When the file does not exist, FUValue keeps
                                // its old value.
                                if (From != "Source" && From != "Sort")
                                {
                                    if (File.Exists(FUComponent[l][visiblerows].SourceXMLPath))
                                        FUList[l][visiblerows].FUValue = File.ReadAllText(FUComponent[l][visiblerows].SourceXMLPath);
                                }
                            }

                            // Suggestion boxes are read back by a key made of ClientID, the row's
                            // Order value i and the header index l, not the slot. For ClientID
                            // "lst", Order 4 and header 2, the key is "lst_4_2".
                            for (int l = 0; l < objHeaderInfo.Count; l++)
                            {
                                if (string.Compare(objHeaderInfo[l].UIType, "SuggestionBox", true) == 0 && !objHeaderInfo[l].IsReadOnly)
                                {
                                    XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + objHeaderInfo[l].ColumnName + "']");
                                    if (objXNodeCol == null)
                                        continue;
                                    // A suggestion box column without an Item child gets one with
                                    // Value "0" and an empty DisplayValue, so the Item/Value and
                                    // Item/DisplayValue lookups below always find a node. A row
                                    // without the Column node is skipped.
                                    if (objXNodeCol.SelectSingleNode("Item") == null)
                                    {
                                        XmlNode objXItem = objXNodeCol.OwnerDocument.CreateElement("Item");
                                        XmlNode objXValue = objXNodeCol.OwnerDocument.CreateElement("Value");
                                        XmlNode objXDisplayValue = objXNodeCol.OwnerDocument.CreateElement("DisplayValue");
                                        objXValue.InnerText = "0";
                                        objXItem.AppendChild(objXValue);
                                        objXItem.AppendChild(objXDisplayValue);
                                        objXNodeCol.AppendChild(objXItem);
                                    }

                                    string StrHiddenFieldSelectedValue = objXNodeCol.SelectSingleNode("Item/Value").InnerText;
                                    // The XML is changed only when the posted value differs from
                                    // the stored Item/Value and IsSourceUpdated is not true.
                                    if (StrHiddenFieldSelectedValue != ALSuggestionBox.Selectedvalue(ClientID + "_" + i + "_" + l, Page) && IsSourceUpdated != true)
                                    {
                                        // A stored value of "0" marks an empty or newly created
                                        // Item, so it is not kept. Otherwise the old value and
                                        // text go into a single PreviousItem, which is created
                                        // once and then overwritten, so only the latest earlier
                                        // choice is kept.
                                        if (objXNodeCol.SelectSingleNode("Item/Value").InnerText != "0")
                                        {
                                            XmlNode objXPrevItem = objXNodeCol.SelectSingleNode("PreviousItem");
                                            if (objXPrevItem == null)
                                            {
                                                objXPrevItem = objXNodeCol.OwnerDocument.CreateElement("PreviousItem");
                                                XmlNode objXPrevValue = objXNodeCol.OwnerDocument.CreateElement("Value");
                                                XmlNode objXPrevDisplayValue = objXNodeCol.OwnerDocument.CreateElement("DisplayValue");
                                                objXPrevValue.InnerText = objXNodeCol.SelectSingleNode("Item/Value").InnerText;
                                                objXPrevDisplayValue.InnerText = objXNodeCol.SelectSingleNode("Item/DisplayValue").InnerText;
                                                objXPrevItem.AppendChild(objXPrevValue);
                                                objXPrevItem.AppendChild(objXPrevDisplayValue);
                                                objXNodeCol.AppendChild(objXPrevItem);
                                            }
                                            else
                                            {
                                                objXPrevItem.SelectSingleNode("Value").InnerText = objXNodeCol.SelectSingleNode("Item/Value").InnerText;
                                                objXPrevItem.SelectSingleNode("DisplayValue").InnerText = objXNodeCol.SelectSingleNode("Item/DisplayValue").InnerText;
                                            }

                                        }
                                        // The new value and display text are written from the same
                                        // key that was just compared.
                                        objXNodeCol.SelectSingleNode("Item/Value").InnerText = ALSuggestionBox.Selectedvalue(ClientID + "_" + i + "_" + l, Page);
                                        objXNodeCol.SelectSingleNode("Item/DisplayValue").InnerText = ALSuggestionBox.Selectedtext(ClientID + "_" + i + "_" + l, Page);
                                    }

                                }
                            }

                            // XHtml columns are handed to UpdateCustomXHTML with the row Order and
                            // header index, and it may change the node through the ref argument.
                            for (int l = 0; l < objHeaderInfo.Count; l++)
                            {
                                if (string.Compare(objHeaderInfo[l].UIType, "XHtml", true) == 0)
                                {
                                    XmlNode objXNodeCol = objXNodeDataRow.SelectSingleNode("Column [@Name='" + objHeaderInfo[l].ColumnName + "']");
                                    if (objXNodeCol != null)
                                    {
                                        UpdateCustomXHTML(ref objXNodeCol, i, l);
                                    }
                                }
                            }

                            // The slot advances only for rows that were processed, which keeps the
                            // control lists matched to rows that are both found and shown.
                            visiblerows++;
                        }

                    }
                }

                // A path source is saved back to the file. Otherwise both Source and OldSource get
                // the same updated text, so the two entries agree after every write-back.
                if ((int)InputType == (int)SourceType.XMLPath)
                {
                    objXmlDoc.Save(((String)ViewState["Source"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"));
                }
                else
                {

                    ViewState["Source"] = objXmlDoc.InnerXml;
                    ViewState["OldSource"] = objXmlDoc.InnerXml;
                }
            }
        }

        /// <summary>
        /// Maps a full or three-letter month name, in any letter case, to a two-digit month.
        /// Anything else, such as "Sept", gives "0". A null argument throws on ToUpper.
        /// </summary>
        private String GetMonth(String Month)
        {
            switch (Month.ToUpper())
            {
                case "JANUARY":
                case "JAN":
                    {
                        return "01";
                    }
                case "FEBRUARY":
                case "FEB":
                    {
                        return "02";
                    }
                case "MARCH":
                case "MAR":
                    {
                        return "03";
                    }
                case "APRIL":
                case "APR":
                    {
                        return "04";
                    }
                case "MAY":
                    {
                        return "05";
                    }
                case "JUNE":
                case "JUN":
                    {
                        return "06";
                    }
                case "JULY":
                case "JUL":
                    {
                        return "07";
                    }
                case "AUGUST":
                case "AUG":
                    {
                        return "08";
                    }
                case "SEPTEMBER":
                case "SEP":
                    {
                        return "09";
                    }
                case "OCTOBER":
                case "OCT":
                    {
                        return "10";
                    }
                case "NOVEMBER":
                case "NOV":
                    {
                        return "11";
                    }
                case "DECEMBER":
                case "DEC":
                    {
                        return "12";
                    }
                default:
                    {
                        return "0";
                    }
            }
        }
        /// <summary>
        /// Moves the row or header column at Order SourceRow to Order DestRow by renumbering Order
        /// attributes; no nodes are moved in the tree. It then optionally re-marks selected rows
        /// and saves. Order values must be unique, since every lookup takes the first match.
        /// m_UIType is set from the moved node's UIType attribute.
        /// </summary>
        private void UpdateSourceXML(int SourceRow, int DestRow, String For, String SelectedData)
        {
            String sPath = "List/";

            XmlNodeList objXmlNodeList = null;

            String Selected = null;

            int GrpLevel;
            // "ROW" in any case targets data rows under the group path. Any other value targets
            // Column nodes under List/Header.
            if (For.ToUpper() == "ROW")
            {
                GrpLevel = Convert.ToInt32((String)ViewState["GroupLevel"]);
                sPath += "Data/";
                for (int i = 0; i < GrpLevel; i++)
                {
                    sPath += "Group/";
                }
            }
            else
            {
                sPath += "Header/";
            }

            StringBuilder strColumnPath = new StringBuilder();

            XmlDocument objXmlDoc = new XmlDocument();


            if ((int)InputType == (int)SourceType.XMLPath)
            {
                objXmlDoc.Load(((String)ViewState["Source"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"));
            }
            else
            {
                objXmlDoc.LoadXml((String)ViewState["Source"]);
            }

            // A manual move in a dynamic list clears the three sort attributes to empty strings,
            // so no sort order is stored after the move.
            XmlElement listElement = (XmlElement)objXmlDoc.SelectSingleNode("List");
            if (IsDynamicList && listElement != null)
            {
                listElement.SetAttribute("SortColumn", "");
                listElement.SetAttribute("SortDataType", "");
                listElement.SetAttribute("SortOrder", "");
            }
            // Neighbours swap Order values directly. With 3 and 4, the node at 3 becomes 4 and the
            // node at 4 becomes 3. Nothing changes unless both nodes are found.
            if (DestRow - SourceRow == 1 || SourceRow - DestRow == 1)
            {
                //Handle Simple 2 rows case swap
                if (For.ToUpper() == "ROW")
                    strColumnPath.Append(sPath + "Row [@Order='" + SourceRow + "']");
                else
                    strColumnPath.Append(sPath + "Column [@Order='" + SourceRow + "']");

                XmlNode objNodeSource = objXmlDoc.SelectSingleNode(strColumnPath.ToString());
                if (objNodeSource != null)
                {
                    strColumnPath.Remove(0, strColumnPath.Length);

                    // GetAttribute returns "" when UIType is absent, so m_UIType becomes empty
                    // rather than null.
                    m_UIType = ((XmlElement)objNodeSource).GetAttribute("UIType").ToUpper();
                    if (For.ToUpper() == "ROW")
                        strColumnPath.Append(sPath + "Row [@Order='" + DestRow + "']");
                    else
                        strColumnPath.Append(sPath + "Column [@Order='" + DestRow + "']");

                    XmlNode objNodeDest = objXmlDoc.SelectSingleNode(strColumnPath.ToString());
                    if (objNodeDest != null)
                    {
                        ((XmlElement)objNodeSource).SetAttribute("Order", DestRow.ToString());
                        ((XmlElement)objNodeDest).SetAttribute("Order", SourceRow.ToString());
                    }
                }
            }
            else if (SourceRow < DestRow)
            {
                //Hanlde Sorce row is lesser than destination row


                for (int i = SourceRow; i < DestRow; i++)
                {
                    // The first pass parks the source node at Order -1, so it is not found again
                    // while its neighbours shift down.
                    if (i == SourceRow)
                    {
                        if (For.ToUpper() == "ROW")
                            strColumnPath.Append(sPath + "Row [@Order='" + i + "']");
                        else
                            strColumnPath.Append(sPath + "Column [@Order='" + i + "']");

                        //Select the source Row element and record it temporarily
                        XmlNode objNodeSource = objXmlDoc.SelectSingleNode(strColumnPath.ToString());
                        if (objNodeSource != null)
                        {
                            m_UIType = ((XmlElement)objNodeSource).GetAttribute("UIType").ToUpper();

                            // Order -1 is a temporary marker. No node may already have Order -1,
                            // or the final lookup may renumber the wrong node.
                            int tempRow = -1;
                            ((XmlElement)objNodeSource).SetAttribute("Order", tempRow.ToString());
                        }

                        strColumnPath.Remove(0, strColumnPath.Length);
                    }
                    // Each node at i + 1 moves down to i. This runs even when the source node was
                    // not found. For example, with a missing source 2 and a destination of 5,
                    // nodes 3 to 5 become 2 to 4 and Order 5 is left empty.
                    if (For.ToUpper() == "ROW")
                        strColumnPath.Append(sPath + "Row [@Order='" + (i + 1) + "']");
                    else
                        strColumnPath.Append(sPath + "Column [@Order='" + (i + 1) + "']");

                    XmlNode objNodeDest = objXmlDoc.SelectSingleNode(strColumnPath.ToString());
                    if (objNodeDest != null)
                    {
                        ((XmlElement)objNodeDest).SetAttribute("Order", i.ToString());
                    }

                    strColumnPath.Remove(0, strColumnPath.Length);
                }
                // For a source of 2 and a destination of 5, the passes give 2→-1, 3→2, 4→3 and
                // 5→4. The parked node then becomes 5.
                if (For.ToUpper() == "ROW")
                    strColumnPath.Append(sPath + "Row [@Order='-1']");
                else
                    strColumnPath.Append(sPath + "Column [@Order='-1']");

                XmlNode objSourceNode = objXmlDoc.SelectSingleNode(strColumnPath.ToString());
                if (objSourceNode != null)
                {
                    ((XmlElement)objSourceNode).SetAttribute("Order", DestRow.ToString());
                }
            }
            else
            {
                //Hanlde Sorce row is Greater than destination row

                for (int i = SourceRow; i > DestRow; i--)
                {
                    // This branch also receives SourceRow equal to DestRow. The loop then does not
                    // run, and only a node already at -1 would be renumbered.
                    if (i == SourceRow)
                    {
                        if (For.ToUpper() == "ROW")
                            strColumnPath.Append(sPath + "Row [@Order='" + i + "']");
                        else
                            strColumnPath.Append(sPath + "Column [@Order='" + i + "']");

                        //Select the source Row element and record it temporarily
                        XmlNode objNodeSource = objXmlDoc.SelectSingleNode(strColumnPath.ToString());
                        if (objNodeSource != null)
                        {
                            m_UIType = ((XmlElement)objNodeSource).GetAttribute("UIType").ToUpper();

                            int tempRow = -1;
                            ((XmlElement)objNodeSource).SetAttribute("Order", tempRow.ToString());
                        }

                        strColumnPath.Remove(0, strColumnPath.Length);
                    }
                    // Each node at i - 1 moves up to i, filling the gap the source left above it.
                    if (For.ToUpper() == "ROW")
                        strColumnPath.Append(sPath + "Row [@Order='" + (i - 1) + "']");
                    else
                        strColumnPath.Append(sPath + "Column [@Order='" + (i - 1) + "']");

                    XmlNode objNodeDest = objXmlDoc.SelectSingleNode(strColumnPath.ToString());
                    if (objNodeDest != null)
                    {
                        ((XmlElement)objNodeDest).SetAttribute("Order", i.ToString());
                    }

                    strColumnPath.Remove(0, strColumnPath.Length);
                }
                // For a source of 5 and a destination of 2, the passes give 5→-1, 4→5, 3→4 and
                // 2→3. The parked node then becomes 2.
                if (For.ToUpper() == "ROW")
                    strColumnPath.Append(sPath + "Row [@Order='-1']");
                else
                    strColumnPath.Append(sPath + "Column [@Order='-1']");

                XmlNode objSourceNode = objXmlDoc.SelectSingleNode(strColumnPath.ToString());
                if (objSourceNode != null)
                {
                    ((XmlElement)objSourceNode).SetAttribute("Order", DestRow.ToString());
                }
            }
            // Every row is re-marked: it is selected when its SelectionValue equals one of the
            // "$"-separated IDs in SelectedData. Every row must carry
            // a SelectionValue attribute.
            if (!string.IsNullOrEmpty(SelectedData))
            {
                // Rows are selected under sPath, so for a column move this looks for Row elements
                // under List/Header.
                objXmlNodeList = objXmlDoc.SelectNodes(sPath + "Row");
                foreach (XmlNode objChildData in objXmlNodeList)
                {
                    Selected = objChildData.Attributes["SelectionValue", ""].Value;

                    // With "12$15", rows whose SelectionValue is "12" or "15" get Selected "true".
                    // Empty pieces from doubled or trailing "$" are dropped.
                    if (Array.IndexOf(SelectedData.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries), Selected) >= 0)
                    {
                        ((XmlElement)objChildData).SetAttribute("Selected", "true");
                    }
                    else
                    {
                        ((XmlElement)objChildData).SetAttribute("Selected", "false");
                    }
                }

                // The raw string is converted without dropping empty pieces, so "12$15$" becomes
                // "12,15,".
                SelectedRecordIDs = SelectedData.Replace("$", ",");
            }

            // Saved the same way it was loaded. A ViewState source refreshes both Source and
            // OldSource.
            if ((int)InputType == (int)SourceType.XMLPath)
            {
                objXmlDoc.Save(((String)ViewState["Source"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"));
            }
            else
            {

                ViewState["Source"] = objXmlDoc.InnerXml;
                ViewState["OldSource"] = objXmlDoc.InnerXml;
            }

            // Bounds are recalculated only for "COLUMN" in any case, after the save. Other non-ROW
            // values use the header path but skip this step.
            if (For.ToUpper() == "COLUMN")
                CalculateBounds();
        }

    }
}
