/*
 * Reorders and restores the state of the list control's child controls. These are edit boxes, text
 * areas, check boxes, radio buttons, JCal controls, drop-down lists and upload components, each
 * held in jagged arrays indexed by group and then by column, with a parallel value-list array used
 * for saved copies. StateManagement with counts moves one column from 1-based position m_Source to
 * m_Destination in every group by rotating the columns between them, saving each control's
 * properties into the value list just before they are overwritten. StateManagementForImport writes
 * every value-list entry back into its control, so the value lists must be filled first.
 * RemoveExtraControls takes controls beyond the column count stored in ViewState out of the
 * Controls collection. CalculateBounds turns header positions into ranks among headers of one UI
 * type, and the parameterless StateManagement uses those ranks to rotate whole edit box groups
 * along the first index.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Xml.XPath;
using Welbeza.AppLibrary;
using Welbeza.ApplicationFramework;
using Welbeza.CustomControls;

namespace Welbeza.CustomControls
{
    public partial class ListControl : SquareBlankSection
    {
        /// <summary>
        /// Moves the column at 1-based position m_Source to 1-based position m_Destination in every
        /// group of every control type; the count arguments say how many groups of each type to
        /// process. Each group's control and value-list arrays must reach index max(m_Source,
        /// m_Destination) - 1. The rotation works column by column: the value list keeps a column's
        /// content just before it is overwritten, so the next step can still read it, and the moved
        /// column is placed last.
        /// </summary>
        private void StateManagement(int EditBoxCount, int TextAreaCount, int CheckBoxCount, int JCalCount,
                                    int DDLCount, int RadioButtonCount, int FUCount)
        {
            // Source right of destination: the columns from the destination up to just before the
            // source shift one place right. For m_Source = 4 and m_Destination = 2, the columns
            // [a, b, c, d] become [a, d, b, c]. Equal positions fall to the else branch.
            if (m_Source > m_Destination)
            {
                for (int EditBoxIterator = 0; EditBoxIterator < EditBoxCount; EditBoxIterator++)
                {
                    // The 0-based indices m_Destination to m_Source - 1 are exactly the columns
                    // that take their left neighbour's content; the last of them is the source
                    // column, which is saved here before anything replaces it.
                    for (int ColumnIterator = m_Destination; ColumnIterator < m_Source; ColumnIterator++)
                    {
                        // Saving before the overwrite lets the next iteration read this column's
                        // old content from the value list, because by then the control itself
                        // already holds the neighbour's values.
                        EditBoxValueList[EditBoxIterator][ColumnIterator].EBTextValue = EditBoxList[EditBoxIterator][ColumnIterator].Text;
                        EditBoxValueList[EditBoxIterator][ColumnIterator].EBWidth = EditBoxList[EditBoxIterator][ColumnIterator].Columns;
                        EditBoxValueList[EditBoxIterator][ColumnIterator].EBCssClass = EditBoxList[EditBoxIterator][ColumnIterator].CssClass;
                        // On the first iteration the left neighbour is the destination slot, index
                        // m_Destination - 1, which has not been touched yet, so its live control
                        // is read. On later iterations the neighbour has already been overwritten,
                        // so its saved copy must be used instead.
                        if (ColumnIterator == m_Destination)
                        {
                            EditBoxList[EditBoxIterator][ColumnIterator].Text = EditBoxList[EditBoxIterator][ColumnIterator - 1].Text;
                            EditBoxList[EditBoxIterator][ColumnIterator].Columns = EditBoxList[EditBoxIterator][ColumnIterator - 1].Columns;
                            EditBoxList[EditBoxIterator][ColumnIterator].CssClass = EditBoxList[EditBoxIterator][ColumnIterator - 1].CssClass;
                        }
                        else
                        {
                            EditBoxList[EditBoxIterator][ColumnIterator].Text = EditBoxValueList[EditBoxIterator][ColumnIterator - 1].EBTextValue;
                            EditBoxList[EditBoxIterator][ColumnIterator].Columns = EditBoxValueList[EditBoxIterator][ColumnIterator - 1].EBWidth;
                            EditBoxList[EditBoxIterator][ColumnIterator].CssClass = EditBoxValueList[EditBoxIterator][ColumnIterator - 1].EBCssClass;
                        }
                    }

                    // The saved copy at m_Source - 1 was taken on the last loop iteration, so the
                    // source column's original text, width and CSS class end up in the destination
                    // slot. Tracing 4 to 2: index 2 takes b, index 3 takes the saved c, then index
                    // 1 takes the saved d.
                    EditBoxList[EditBoxIterator][m_Destination - 1].Text = EditBoxValueList[EditBoxIterator][m_Source - 1].EBTextValue;
                    EditBoxList[EditBoxIterator][m_Destination - 1].Columns = EditBoxValueList[EditBoxIterator][m_Source - 1].EBWidth;
                    EditBoxList[EditBoxIterator][m_Destination - 1].CssClass = EditBoxValueList[EditBoxIterator][m_Source - 1].EBCssClass;
                }

                // Text areas follow the same rotation, carrying Rows and Columns as saved height
                // and width along with text and CSS class.
                for (int TextAreaIterator = 0; TextAreaIterator < TextAreaCount; TextAreaIterator++)
                {
                    for (int ColumnIterator = m_Destination; ColumnIterator < m_Source; ColumnIterator++)
                    {
                        TextAreaValueList[TextAreaIterator][ColumnIterator].TATextValue = TextAreaList[TextAreaIterator][ColumnIterator].Text;
                        TextAreaValueList[TextAreaIterator][ColumnIterator].TAHeight = TextAreaList[TextAreaIterator][ColumnIterator].Rows;
                        TextAreaValueList[TextAreaIterator][ColumnIterator].TAWidth = TextAreaList[TextAreaIterator][ColumnIterator].Columns;
                        TextAreaValueList[TextAreaIterator][ColumnIterator].TACssClass = TextAreaList[TextAreaIterator][ColumnIterator].CssClass;
                        if (ColumnIterator == m_Destination)
                        {
                            TextAreaList[TextAreaIterator][ColumnIterator].Text = TextAreaList[TextAreaIterator][ColumnIterator - 1].Text;
                            TextAreaList[TextAreaIterator][ColumnIterator].Rows = TextAreaList[TextAreaIterator][ColumnIterator - 1].Rows;
                            TextAreaList[TextAreaIterator][ColumnIterator].Columns = TextAreaList[TextAreaIterator][ColumnIterator - 1].Columns;
                            TextAreaList[TextAreaIterator][ColumnIterator].CssClass = TextAreaList[TextAreaIterator][ColumnIterator - 1].CssClass;
                        }
                        else
                        {
                            TextAreaList[TextAreaIterator][ColumnIterator].Text = TextAreaValueList[TextAreaIterator][ColumnIterator - 1].TATextValue;
                            TextAreaList[TextAreaIterator][ColumnIterator].Rows = TextAreaValueList[TextAreaIterator][ColumnIterator - 1].TAHeight;
                            TextAreaList[TextAreaIterator][ColumnIterator].Columns = TextAreaValueList[TextAreaIterator][ColumnIterator - 1].TAWidth;
                            TextAreaList[TextAreaIterator][ColumnIterator].CssClass = TextAreaValueList[TextAreaIterator][ColumnIterator - 1].TACssClass;
                        }
                    }
                    TextAreaList[TextAreaIterator][m_Destination - 1].Text = TextAreaValueList[TextAreaIterator][m_Source - 1].TATextValue;
                    TextAreaList[TextAreaIterator][m_Destination - 1].Rows = TextAreaValueList[TextAreaIterator][m_Source - 1].TAHeight;
                    TextAreaList[TextAreaIterator][m_Destination - 1].Columns = TextAreaValueList[TextAreaIterator][m_Source - 1].TAWidth;
                    TextAreaList[TextAreaIterator][m_Destination - 1].CssClass = TextAreaValueList[TextAreaIterator][m_Source - 1].TACssClass;
                }

                // Check boxes rotate only their checked state and CSS class.
                for (int CheckBoxIterator = 0; CheckBoxIterator < CheckBoxCount; CheckBoxIterator++)
                {
                    for (int ColumnIterator = m_Destination; ColumnIterator < m_Source; ColumnIterator++)
                    {
                        CheckBoxValueList[CheckBoxIterator][ColumnIterator].CBSelected = CheckBoxList[CheckBoxIterator][ColumnIterator].Checked;
                        CheckBoxValueList[CheckBoxIterator][ColumnIterator].CBCssClass = CheckBoxList[CheckBoxIterator][ColumnIterator].CssClass;
                        if (ColumnIterator == m_Destination)
                        {
                            CheckBoxList[CheckBoxIterator][ColumnIterator].Checked = CheckBoxList[CheckBoxIterator][ColumnIterator - 1].Checked;
                            CheckBoxList[CheckBoxIterator][ColumnIterator].CssClass = CheckBoxList[CheckBoxIterator][ColumnIterator - 1].CssClass;
                        }
                        else
                        {
                            CheckBoxList[CheckBoxIterator][ColumnIterator].Checked = CheckBoxValueList[CheckBoxIterator][ColumnIterator - 1].CBSelected;
                            CheckBoxList[CheckBoxIterator][ColumnIterator].CssClass = CheckBoxValueList[CheckBoxIterator][ColumnIterator - 1].CBCssClass;
                        }
                    }
                    CheckBoxList[CheckBoxIterator][m_Destination - 1].Checked = CheckBoxValueList[CheckBoxIterator][m_Source - 1].CBSelected;
                    CheckBoxList[CheckBoxIterator][m_Destination - 1].CssClass = CheckBoxValueList[CheckBoxIterator][m_Source - 1].CBCssClass;
                }

                // Radio buttons rotate their checked state and CSS class in the same way as check
                // boxes.
                for (int RadioButtonIterator = 0; RadioButtonIterator < RadioButtonCount; RadioButtonIterator++)
                {
                    for (int ColumnIterator = m_Destination; ColumnIterator < m_Source; ColumnIterator++)
                    {
                        RadioButtonValueList[RadioButtonIterator][ColumnIterator].RBSelected = RadioButtonList[RadioButtonIterator][ColumnIterator].Checked;
                        RadioButtonValueList[RadioButtonIterator][ColumnIterator].RBCssClass = RadioButtonList[RadioButtonIterator][ColumnIterator].CssClass;
                        if (ColumnIterator == m_Destination)
                        {
                            RadioButtonList[RadioButtonIterator][ColumnIterator].Checked = RadioButtonList[RadioButtonIterator][ColumnIterator - 1].Checked;
                            RadioButtonList[RadioButtonIterator][ColumnIterator].CssClass = RadioButtonList[RadioButtonIterator][ColumnIterator - 1].CssClass;
                        }
                        else
                        {
                            RadioButtonList[RadioButtonIterator][ColumnIterator].Checked = RadioButtonValueList[RadioButtonIterator][ColumnIterator - 1].RBSelected;
                            RadioButtonList[RadioButtonIterator][ColumnIterator].CssClass = RadioButtonValueList[RadioButtonIterator][ColumnIterator - 1].RBCssClass;
                        }
                    }
                    RadioButtonList[RadioButtonIterator][m_Destination - 1].Checked = RadioButtonValueList[RadioButtonIterator][m_Source - 1].RBSelected;
                    RadioButtonList[RadioButtonIterator][m_Destination - 1].CssClass = RadioButtonValueList[RadioButtonIterator][m_Source - 1].RBCssClass;
                }

                // JCal controls move visible and hidden text together, so the pair stays
                // consistent within each column.
                for (int JCalIterator = 0; JCalIterator < JCalCount; JCalIterator++)
                {
                    for (int ColumnIterator = m_Destination; ColumnIterator < m_Source; ColumnIterator++)
                    {
                        JCalValueList[JCalIterator][ColumnIterator].JCTextValue = JCalList[JCalIterator][ColumnIterator].Text;
                        JCalValueList[JCalIterator][ColumnIterator].JCHiddenTextValue = JCalList[JCalIterator][ColumnIterator].HiddenText;
                        if (ColumnIterator == m_Destination)
                        {
                            JCalList[JCalIterator][ColumnIterator].Text = JCalList[JCalIterator][ColumnIterator - 1].Text;
                            JCalList[JCalIterator][ColumnIterator].HiddenText = JCalList[JCalIterator][ColumnIterator - 1].HiddenText;
                        }
                        else
                        {
                            JCalList[JCalIterator][ColumnIterator].Text = JCalValueList[JCalIterator][ColumnIterator - 1].JCTextValue;
                            JCalList[JCalIterator][ColumnIterator].HiddenText = JCalValueList[JCalIterator][ColumnIterator - 1].JCHiddenTextValue;
                        }
                    }
                    JCalList[JCalIterator][m_Destination - 1].Text = JCalValueList[JCalIterator][m_Source - 1].JCTextValue;
                    JCalList[JCalIterator][m_Destination - 1].HiddenText = JCalValueList[JCalIterator][m_Source - 1].JCHiddenTextValue;
                }

                // Drop-down lists are cleared and refilled, so their items are saved as
                // DropDownListItem entries holding text, value and selected flag, rather than as
                // the ListItem objects themselves.
                for (int DDLidx = 0; DDLidx < DDLCount; DDLidx++)
                {
                    for (int ColumnIterator = m_Destination; ColumnIterator < m_Source; ColumnIterator++)
                    {
                        // A fresh list per column gives each value-list entry its own item list
                        // instead of one shared list.
                        List<DropDownListItem> lstDDLItems = new List<DropDownListItem>();
                        DDLValueList[DDLidx][ColumnIterator].DDLCssClass = DDLList[DDLidx][ColumnIterator].CssClass;
                        foreach (System.Web.UI.WebControls.ListItem item in DDLList[DDLidx][ColumnIterator].Items)
                        {
                            lstDDLItems.Add(new DropDownListItem(item.Text, item.Value, item.Selected));
                        }
                        DDLValueList[DDLidx][ColumnIterator].DDLItems = lstDDLItems;
                        // Clearing comes after the snapshot so the saved list is complete, and
                        // before the refill so the column does not end up with its old items plus
                        // the new ones.
                        DDLList[DDLidx][ColumnIterator].Items.Clear();
                        if (ColumnIterator == m_Destination)
                        {
                            // The neighbour here is the untouched destination slot, so its
                            // ListItem objects are added directly rather than copied. That slot is
                            // cleared and rebuilt from the source snapshot after the loop.
                            foreach (System.Web.UI.WebControls.ListItem item in DDLList[DDLidx][ColumnIterator - 1].Items)
                            {
                                DDLList[DDLidx][ColumnIterator].Items.Add(item);
                            }
                            DDLList[DDLidx][ColumnIterator].CssClass = DDLList[DDLidx][ColumnIterator - 1].CssClass;
                        }
                        else
                        {
                            // The new list is replaced at once by the neighbour's saved list, and
                            // fresh ListItem objects are built from its entries.
                            List<DropDownListItem> lstDDLItemsPrevious = new List<DropDownListItem>();
                            lstDDLItemsPrevious = DDLValueList[DDLidx][ColumnIterator - 1].DDLItems;
                            DDLList[DDLidx][ColumnIterator].CssClass = DDLValueList[DDLidx][ColumnIterator - 1].DDLCssClass;
                            for (int ItemIterator = 0; ItemIterator < lstDDLItemsPrevious.Count; ItemIterator++)
                            {
                                System.Web.UI.WebControls.ListItem objListItem = new System.Web.UI.WebControls.ListItem();
                                objListItem.Text = lstDDLItemsPrevious[ItemIterator].ItemText;
                                objListItem.Value = lstDDLItemsPrevious[ItemIterator].ItemValue;
                                objListItem.Selected = lstDDLItemsPrevious[ItemIterator].Selected;
                                DDLList[DDLidx][ColumnIterator].Items.Add(objListItem);
                            }
                        }
                    }
                    // The destination slot still holds its own items, so it is cleared before
                    // being rebuilt from the snapshot taken of the source column on the last loop
                    // iteration.
                    List<DropDownListItem> lstDDLItemsNew = new List<DropDownListItem>();
                    lstDDLItemsNew = DDLValueList[DDLidx][m_Source - 1].DDLItems;
                    DDLList[DDLidx][m_Destination - 1].CssClass = DDLValueList[DDLidx][m_Source - 1].DDLCssClass;
                    DDLList[DDLidx][m_Destination - 1].Items.Clear(); 
                    for (int ItemIterator = 0; ItemIterator < lstDDLItemsNew.Count; ItemIterator++)
                    {
                        System.Web.UI.WebControls.ListItem objListItem = new System.Web.UI.WebControls.ListItem();
                        objListItem.Text = lstDDLItemsNew[ItemIterator].ItemText;
                        objListItem.Value = lstDDLItemsNew[ItemIterator].ItemValue;
                        objListItem.Selected = lstDDLItemsNew[ItemIterator].Selected;
                        DDLList[DDLidx][m_Destination - 1].Items.Add(objListItem);
                    }
                }
                // For upload components the saved content is not taken from a control property.
                // Each column's content is read from the file at its SourceXMLPath into FUList,
                // and InputXML is the value that gets moved.
                for (int FUidx = 0; FUidx < FUCount; FUidx++)
                {
                    for (int ColumnIterator = m_Destination; ColumnIterator < m_Source; ColumnIterator++)
                    {
                        // When no file exists at the path, FUValue keeps whatever it held before,
                        // and that earlier value is the one moved.
                        if (File.Exists(FUComponent[FUidx][ColumnIterator].SourceXMLPath))
                        {
                            // ReadAllText reads the whole file; if the read throws, the method
                            // stops partway, with the control types handled earlier already moved.
                            FUList[FUidx][ColumnIterator].FUValue = File.ReadAllText(FUComponent[FUidx][ColumnIterator].SourceXMLPath); 
                        }
                        // As with the other types, the first iteration reads the untouched
                        // destination slot's InputXML directly, and later iterations read the
                        // FUValue loaded on the previous iteration.
                        if (ColumnIterator == m_Destination)
                        {
                            FUComponent[FUidx][ColumnIterator].InputXML = FUComponent[FUidx][ColumnIterator - 1].InputXML;
                        }
                        else
                        {
                            FUComponent[FUidx][ColumnIterator].InputXML = FUList[FUidx][ColumnIterator - 1].FUValue;
                        }
                    }
                    // The destination slot receives the source column's FUValue, which was loaded
                    // from disk on the last loop iteration when its file existed.
                    FUComponent[FUidx][m_Destination - 1].InputXML = FUList[FUidx][m_Source - 1].FUValue;
                }
            }
            else
            {
                // Source left of or equal to destination: the columns after the source up to the
                // destination shift one place left. For m_Source = 2 and m_Destination = 4, the
                // columns [a, b, c, d] become [a, c, d, b].
                for (int EditBoxIterator = 0; EditBoxIterator < EditBoxCount; EditBoxIterator++)
                {
                    // Each step saves index c - 1 and then fills it from index c. The first step
                    // saves the source column, index m_Source - 1, which is the only saved copy
                    // read after the loop. Index c has not been touched yet when it is read, so it
                    // needs no saved copy.
                    for (int ColumnIterator = m_Source; ColumnIterator < m_Destination; ColumnIterator++)
                    {
                        //shift one column to left
                        EditBoxValueList[EditBoxIterator][ColumnIterator - 1].EBTextValue = EditBoxList[EditBoxIterator][ColumnIterator - 1].Text;
                        EditBoxValueList[EditBoxIterator][ColumnIterator - 1].EBWidth = EditBoxList[EditBoxIterator][ColumnIterator - 1].Columns;
                        EditBoxValueList[EditBoxIterator][ColumnIterator - 1].EBCssClass = EditBoxList[EditBoxIterator][ColumnIterator - 1].CssClass;
                        EditBoxList[EditBoxIterator][ColumnIterator - 1].Text = EditBoxList[EditBoxIterator][ColumnIterator].Text;
                        EditBoxList[EditBoxIterator][ColumnIterator - 1].Columns = EditBoxList[EditBoxIterator][ColumnIterator].Columns;
                        EditBoxList[EditBoxIterator][ColumnIterator - 1].CssClass = EditBoxList[EditBoxIterator][ColumnIterator].CssClass;
                    }
                    // display it on destin edit textbox
                    EditBoxList[EditBoxIterator][m_Destination - 1].Text = EditBoxValueList[EditBoxIterator][m_Source - 1].EBTextValue;
                    EditBoxList[EditBoxIterator][m_Destination - 1].Columns = EditBoxValueList[EditBoxIterator][m_Source - 1].EBWidth;
                    EditBoxList[EditBoxIterator][m_Destination - 1].CssClass = EditBoxValueList[EditBoxIterator][m_Source - 1].EBCssClass;
                }

                // Text areas shift left in the same way, carrying height, width, text and CSS
                // class.
                for (int TextAreaIterator = 0; TextAreaIterator < TextAreaCount; TextAreaIterator++)
                {
                    for (int ColumnIterator = m_Source; ColumnIterator < m_Destination; ColumnIterator++)
                    {
                        TextAreaValueList[TextAreaIterator][ColumnIterator - 1].TATextValue = TextAreaList[TextAreaIterator][ColumnIterator - 1].Text;
                        TextAreaValueList[TextAreaIterator][ColumnIterator - 1].TAHeight = TextAreaList[TextAreaIterator][ColumnIterator - 1].Rows;
                        TextAreaValueList[TextAreaIterator][ColumnIterator - 1].TAWidth = TextAreaList[TextAreaIterator][ColumnIterator - 1].Columns;
                        TextAreaValueList[TextAreaIterator][ColumnIterator - 1].TACssClass = TextAreaList[TextAreaIterator][ColumnIterator - 1].CssClass;
                        TextAreaList[TextAreaIterator][ColumnIterator - 1].Text = TextAreaList[TextAreaIterator][ColumnIterator].Text;
                        TextAreaList[TextAreaIterator][ColumnIterator - 1].Rows = TextAreaList[TextAreaIterator][ColumnIterator].Rows;
                        TextAreaList[TextAreaIterator][ColumnIterator - 1].Columns = TextAreaList[TextAreaIterator][ColumnIterator].Columns;
                        TextAreaList[TextAreaIterator][ColumnIterator - 1].CssClass = TextAreaList[TextAreaIterator][ColumnIterator].CssClass;
                    }
                    TextAreaList[TextAreaIterator][m_Destination - 1].Text = TextAreaValueList[TextAreaIterator][m_Source - 1].TATextValue;
                    TextAreaList[TextAreaIterator][m_Destination - 1].Rows = TextAreaValueList[TextAreaIterator][m_Source - 1].TAHeight;
                    TextAreaList[TextAreaIterator][m_Destination - 1].Columns = TextAreaValueList[TextAreaIterator][m_Source - 1].TAWidth;
                    TextAreaList[TextAreaIterator][m_Destination - 1].CssClass = TextAreaValueList[TextAreaIterator][m_Source - 1].TACssClass;
                }

                // Check boxes shift their checked state and CSS class.
                for (int CheckBoxIterator = 0; CheckBoxIterator < CheckBoxCount; CheckBoxIterator++)
                {
                    for (int ColumnIterator = m_Source; ColumnIterator < m_Destination; ColumnIterator++)
                    {
                        CheckBoxValueList[CheckBoxIterator][ColumnIterator - 1].CBSelected = CheckBoxList[CheckBoxIterator][ColumnIterator - 1].Checked;
                        CheckBoxValueList[CheckBoxIterator][ColumnIterator - 1].CBCssClass = CheckBoxList[CheckBoxIterator][ColumnIterator - 1].CssClass;
                        CheckBoxList[CheckBoxIterator][ColumnIterator - 1].Checked = CheckBoxList[CheckBoxIterator][ColumnIterator].Checked;
                        CheckBoxList[CheckBoxIterator][ColumnIterator - 1].CssClass = CheckBoxList[CheckBoxIterator][ColumnIterator].CssClass;
                    }
                    CheckBoxList[CheckBoxIterator][m_Destination - 1].Checked = CheckBoxValueList[CheckBoxIterator][m_Source - 1].CBSelected;
                    CheckBoxList[CheckBoxIterator][m_Destination - 1].CssClass = CheckBoxValueList[CheckBoxIterator][m_Source - 1].CBCssClass;
                }

                // Radio buttons shift their checked state and CSS class.
                for (int RadioButtonIterator = 0; RadioButtonIterator < RadioButtonCount; RadioButtonIterator++)
                {
                    for (int ColumnIterator = m_Source; ColumnIterator < m_Destination; ColumnIterator++)
                    {
                        RadioButtonValueList[RadioButtonIterator][ColumnIterator - 1].RBSelected = RadioButtonList[RadioButtonIterator][ColumnIterator - 1].Checked;
                        RadioButtonValueList[RadioButtonIterator][ColumnIterator - 1].RBCssClass = RadioButtonList[RadioButtonIterator][ColumnIterator - 1].CssClass;
                        RadioButtonList[RadioButtonIterator][ColumnIterator - 1].Checked = RadioButtonList[RadioButtonIterator][ColumnIterator].Checked;
                        RadioButtonList[RadioButtonIterator][ColumnIterator - 1].CssClass = RadioButtonList[RadioButtonIterator][ColumnIterator].CssClass;
                    }
                    RadioButtonList[RadioButtonIterator][m_Destination - 1].Checked = RadioButtonValueList[RadioButtonIterator][m_Source - 1].RBSelected;
                    RadioButtonList[RadioButtonIterator][m_Destination - 1].CssClass = RadioButtonValueList[RadioButtonIterator][m_Source - 1].RBCssClass;
                }

                // JCal controls shift visible and hidden text together.
                for (int JCalIterator = 0; JCalIterator < JCalCount; JCalIterator++)
                {
                    for (int ColumnIterator = m_Source; ColumnIterator < m_Destination; ColumnIterator++)
                    {
                        JCalValueList[JCalIterator][ColumnIterator - 1].JCTextValue = JCalList[JCalIterator][ColumnIterator - 1].Text;
                        JCalValueList[JCalIterator][ColumnIterator - 1].JCHiddenTextValue = JCalList[JCalIterator][ColumnIterator - 1].HiddenText;
                        JCalList[JCalIterator][ColumnIterator - 1].Text = JCalList[JCalIterator][ColumnIterator].Text;
                        JCalList[JCalIterator][ColumnIterator - 1].HiddenText = JCalList[JCalIterator][ColumnIterator].HiddenText;
                    }
                    JCalList[JCalIterator][m_Destination - 1].Text = JCalValueList[JCalIterator][m_Source - 1].JCTextValue;
                    JCalList[JCalIterator][m_Destination - 1].HiddenText = JCalValueList[JCalIterator][m_Source - 1].JCHiddenTextValue;
                }

                // Index c - 1 is saved and cleared, then takes the ListItem objects of index c
                // directly. Index c is itself saved and cleared on the next step, or after the
                // loop for the last index, so each set of items ends up in only one list.
                for (int DDLidx = 0; DDLidx < DDLCount; DDLidx++)
                {
                    for (int ColumnIterator = m_Source; ColumnIterator < m_Destination; ColumnIterator++)
                    {
                        DDLValueList[DDLidx][ColumnIterator - 1].DDLCssClass = DDLList[DDLidx][ColumnIterator - 1].CssClass;
                        List<DropDownListItem> lstDDLItems = new List<DropDownListItem>();
                        foreach (System.Web.UI.WebControls.ListItem item in DDLList[DDLidx][ColumnIterator - 1].Items)
                        {
                            lstDDLItems.Add(new DropDownListItem(item.Text, item.Value, item.Selected));
                        }
                        DDLValueList[DDLidx][ColumnIterator - 1].DDLItems = lstDDLItems;
                        DDLList[DDLidx][ColumnIterator - 1].Items.Clear();
                        foreach (System.Web.UI.WebControls.ListItem item in DDLList[DDLidx][ColumnIterator].Items)
                        {
                            DDLList[DDLidx][ColumnIterator - 1].Items.Add(item);
                        }
                        DDLList[DDLidx][ColumnIterator - 1].CssClass = DDLList[DDLidx][ColumnIterator].CssClass;
                    }
                    // The destination slot is cleared and rebuilt, with new ListItem objects, from
                    // the source column's snapshot taken on the first loop iteration.
                    List<DropDownListItem> lstDDLItemsNew = new List<DropDownListItem>();
                    lstDDLItemsNew = DDLValueList[DDLidx][m_Source - 1].DDLItems;
                    DDLList[DDLidx][m_Destination - 1].CssClass = DDLValueList[DDLidx][m_Source - 1].DDLCssClass;
                    DDLList[DDLidx][m_Destination - 1].Items.Clear();
                    for (int ItemIterator = 0; ItemIterator < lstDDLItemsNew.Count; ItemIterator++)
                    {
                        System.Web.UI.WebControls.ListItem objListItem = new System.Web.UI.WebControls.ListItem();
                        objListItem.Text = lstDDLItemsNew[ItemIterator].ItemText;
                        objListItem.Value = lstDDLItemsNew[ItemIterator].ItemValue;
                        objListItem.Selected = lstDDLItemsNew[ItemIterator].Selected;
                        DDLList[DDLidx][m_Destination - 1].Items.Add(objListItem);
                    }
                }
                // Each step loads index c - 1 from its file when the file exists, then gives it
                // the FUValue of index c as FUList holds it at that point. The file for index c is
                // read on the next step.
                for (int FUidx = 0; FUidx < FUCount; FUidx++)
                {
                    for (int ColumnIterator = m_Source; ColumnIterator < m_Destination; ColumnIterator++)
                    {
                        if (File.Exists(FUComponent[FUidx][ColumnIterator - 1].SourceXMLPath))
                        {
                            FUList[FUidx][ColumnIterator - 1].FUValue = File.ReadAllText(FUComponent[FUidx][ColumnIterator - 1].SourceXMLPath);
                        }
                        FUComponent[FUidx][ColumnIterator - 1].InputXML = FUList[FUidx][ColumnIterator].FUValue;
                    }
                    // The destination slot takes the source column's FUValue, loaded on the first
                    // loop iteration when its file existed.
                    FUComponent[FUidx][m_Destination - 1].InputXML = FUList[FUidx][m_Source - 1].FUValue;
                }
            }
        }

        /// <summary>
        /// Writes every saved value back into its control, for every column of each group, without
        /// moving anything. Column counts come from each group's control array, so each value-list
        /// array must be at least that long and filled beforehand. The count arguments only limit
        /// how many groups of each type are processed.
        /// </summary>
        private void StateManagementForImport(int EditBoxCount, int TextAreaCount, int CheckBoxCount, int JCalCount,
                                         int DDLCount, int RadioButtonCount, int FUCount)
        {
            for (int EditBoxIterator = 0; EditBoxIterator < EditBoxCount; EditBoxIterator++)
            {
                for (int ColumnIterator = 0; ColumnIterator < EditBoxList[EditBoxIterator].Length; ColumnIterator++)
                {
                    // Restoring runs over the full array length, so columns beyond the count held
                    // in ViewState are restored as well.
                    EditBoxList[EditBoxIterator][ColumnIterator].Text = EditBoxValueList[EditBoxIterator][ColumnIterator].EBTextValue;
                    EditBoxList[EditBoxIterator][ColumnIterator].Columns = EditBoxValueList[EditBoxIterator][ColumnIterator].EBWidth;
                    EditBoxList[EditBoxIterator][ColumnIterator].CssClass = EditBoxValueList[EditBoxIterator][ColumnIterator].EBCssClass;
                }
            }

            for (int TextAreaIterator = 0; TextAreaIterator < TextAreaCount; TextAreaIterator++)
            {
                for (int ColumnIterator = 0; ColumnIterator < TextAreaList[TextAreaIterator].Length; ColumnIterator++)
                {
                    TextAreaList[TextAreaIterator][ColumnIterator].Text = TextAreaValueList[TextAreaIterator][ColumnIterator].TATextValue;
                    TextAreaList[TextAreaIterator][ColumnIterator].Rows = TextAreaValueList[TextAreaIterator][ColumnIterator].TAHeight;
                    TextAreaList[TextAreaIterator][ColumnIterator].Columns = TextAreaValueList[TextAreaIterator][ColumnIterator].TAWidth;
                    TextAreaList[TextAreaIterator][ColumnIterator].CssClass = TextAreaValueList[TextAreaIterator][ColumnIterator].TACssClass;
                }
            }

            for (int CheckBoxIterator = 0; CheckBoxIterator < CheckBoxCount; CheckBoxIterator++)
            {
                for (int ColumnIterator = 0; ColumnIterator < CheckBoxList[CheckBoxIterator].Length; ColumnIterator++)
                {
                    CheckBoxList[CheckBoxIterator][ColumnIterator].Checked = CheckBoxValueList[CheckBoxIterator][ColumnIterator].CBSelected;
                    CheckBoxList[CheckBoxIterator][ColumnIterator].CssClass = CheckBoxValueList[CheckBoxIterator][ColumnIterator].CBCssClass;
                }
            }

            for (int RadioButtonIterator = 0; RadioButtonIterator < RadioButtonCount; RadioButtonIterator++)
            {
                for (int ColumnIterator = 0; ColumnIterator < RadioButtonList[RadioButtonIterator].Length; ColumnIterator++)
                {
                    RadioButtonList[RadioButtonIterator][ColumnIterator].Checked = RadioButtonValueList[RadioButtonIterator][ColumnIterator].RBSelected;
                    RadioButtonList[RadioButtonIterator][ColumnIterator].CssClass = RadioButtonValueList[RadioButtonIterator][ColumnIterator].RBCssClass;
                }
            }

            for (int JCalIterator = 0; JCalIterator < JCalCount; JCalIterator++)
            {
                for (int ColumnIterator = 0; ColumnIterator < JCalList[JCalIterator].Length; ColumnIterator++)
                {
                    JCalList[JCalIterator][ColumnIterator].Text = JCalValueList[JCalIterator][ColumnIterator].JCTextValue;
                    JCalList[JCalIterator][ColumnIterator].HiddenText = JCalValueList[JCalIterator][ColumnIterator].JCHiddenTextValue;
                }
            }
                
            // Drop-down lists are cleared and rebuilt with new ListItem objects from the saved
            // text, value and selected flag. The empty list created first is replaced at once by
            // the saved list.
            for (int DDLidx = 0; DDLidx < DDLCount; DDLidx++)
            {
                for (int ColumnIterator = 0; ColumnIterator < DDLList[DDLidx].Length; ColumnIterator++)
                {
                    List<DropDownListItem> lstDDLItems = new List<DropDownListItem>() ;

                    DDLList[DDLidx][ColumnIterator].CssClass = DDLValueList[DDLidx][ColumnIterator].DDLCssClass;
                    DDLList[DDLidx][ColumnIterator].Items.Clear();
                    lstDDLItems = DDLValueList[DDLidx][ColumnIterator].DDLItems;

                    for (int ItemIterator = 0; ItemIterator < lstDDLItems.Count; ItemIterator++)
                    {
                        System.Web.UI.WebControls.ListItem objListItem = new System.Web.UI.WebControls.ListItem();
                        objListItem.Text = lstDDLItems[ItemIterator].ItemText;
                        objListItem.Value = lstDDLItems[ItemIterator].ItemValue;
                        objListItem.Selected = lstDDLItems[ItemIterator].Selected;
                        DDLList[DDLidx][ColumnIterator].Items.Add(objListItem);
                    }
                }
            }
            // Each upload component takes the saved content held in the matching FUValue.
            for (int FUidx = 0; FUidx < FUCount; FUidx++)
            {
                // FUList must have at least as many entries per group as FUComponent, because the
                // loop is bounded by the component array.
                for (int ColumnIterator = 0; ColumnIterator < FUComponent[FUidx].Length; ColumnIterator++)
                {
                    FUComponent[FUidx][ColumnIterator].InputXML = FUList[FUidx][ColumnIterator].FUValue;
                }
            }
        }

        /// <summary>
        /// Removes from this control's Controls collection every control whose column index is at
        /// or beyond the count TTo - TFrom + 1 read from ViewState; the arrays still hold those
        /// controls. For IteratorsFrom = 1 and IteratorsTo = 3, indices 0 to 2 stay and index 3
        /// onward are removed. Both ViewState entries must hold ints, since the casts unbox them.
        /// </summary>
        private void RemoveExtraControls(int EditBoxCount, int TextAreaCount, int CheckBoxCount, int JCalCount,
                                        int DDLCount, int ALButtonCount, int RadioButtonCount, int FUCount)
        {
            int TFrom = (int)ViewState["IteratorsFrom"];
            int TTo = (int)ViewState["IteratorsTo"];
            for (int EditBoxIterator = 0; EditBoxIterator < EditBoxCount; EditBoxIterator++)
            {
                int ColumnCount = 0;
                ColumnCount = EditBoxList[EditBoxIterator].Length;
                // When a group has no more columns than the count, nothing is removed from it.
                if ((TTo - TFrom + 1) < ColumnCount)
                {
                    for (int ColumnIterator = (TTo - TFrom + 1); ColumnIterator < ColumnCount; ColumnIterator++)
                    {
                        Controls.Remove(EditBoxList[EditBoxIterator][ColumnIterator]);
                    }
                }
            }

            for (int TextAreaIterator = 0; TextAreaIterator < TextAreaCount; TextAreaIterator++)
            {
                int ColumnCount = 0;
                ColumnCount = TextAreaList[TextAreaIterator].Length;
                if ((TTo - TFrom + 1) < ColumnCount)
                {
                    for (int ColumnIterator = (TTo - TFrom + 1); ColumnIterator < ColumnCount; ColumnIterator++)
                    {
                        Controls.Remove(TextAreaList[TextAreaIterator][ColumnIterator]);
                    }
                }
            }

            for (int CheckBoxIterator = 0; CheckBoxIterator < CheckBoxCount; CheckBoxIterator++)
            {
                int ColumnCount = 0;
                ColumnCount = CheckBoxList[CheckBoxIterator].Length;
                if ((TTo - TFrom + 1) < ColumnCount)
                {
                    for (int ColumnIterator = (TTo - TFrom + 1); ColumnIterator < ColumnCount; ColumnIterator++)
                    {
                        Controls.Remove(CheckBoxList[CheckBoxIterator][ColumnIterator]);
                    }
                }
            }

            for (int RadioButtonIterator = 0; RadioButtonIterator < RadioButtonCount; RadioButtonIterator++)
            {
                int ColumnCount = 0;
                ColumnCount = RadioButtonList[RadioButtonIterator].Length;
                if ((TTo - TFrom + 1) < ColumnCount)
                {
                    for (int ColumnIterator = (TTo - TFrom + 1); ColumnIterator < ColumnCount; ColumnIterator++)
                    {
                        Controls.Remove(RadioButtonList[RadioButtonIterator][ColumnIterator]);
                    }
                }
            }

            for (int JCalIterator = 0; JCalIterator < JCalCount; JCalIterator++)
            {
                int ColumnCount = 0;
                ColumnCount = JCalList[JCalIterator].Length;
                if ((TTo - TFrom + 1) < ColumnCount)
                {
                    for (int ColumnIterator = (TTo - TFrom + 1); ColumnIterator < ColumnCount; ColumnIterator++)
                    {
                        Controls.Remove(JCalList[JCalIterator][ColumnIterator]);
                    }
                }
            }

            for (int DDLIterator = 0; DDLIterator < DDLCount; DDLIterator++)
            {
                int ColumnCount = 0;
                ColumnCount = DDLList[DDLIterator].Length;
                if ((TTo - TFrom + 1) < ColumnCount)
                {
                    for (int ColumnIterator = (TTo - TFrom + 1); ColumnIterator < ColumnCount; ColumnIterator++)
                    {
                        Controls.Remove(DDLList[DDLIterator][ColumnIterator]);
                    }
                }
            }

            // Among the methods here, the ALButton groups appear only in this one; they are
            // trimmed by the same count.
            for (int ALButtonIterator = 0; ALButtonIterator < ALButtonCount; ALButtonIterator++)
            {
                int ColumnCount = 0;
                ColumnCount = ALButtonList[ALButtonIterator].Length;
                if ((TTo - TFrom + 1) < ColumnCount)
                {
                    for (int ColumnIterator = (TTo - TFrom + 1); ColumnIterator < ColumnCount; ColumnIterator++)
                    {
                        Controls.Remove(ALButtonList[ALButtonIterator][ColumnIterator]);
                    }
                }
            }

            // Upload component groups are trimmed over the length of their FUComponent arrays.
            for (int FUIterator = 0; FUIterator < FUCount; FUIterator++)
            {
                int ColumnCount = 0;
                ColumnCount = FUComponent[FUIterator].Length;
                if ((TTo - TFrom + 1) < ColumnCount)
                {
                    for (int ColumnIterator = (TTo - TFrom + 1); ColumnIterator < ColumnCount; ColumnIterator++)
                    {
                        Controls.Remove(FUComponent[FUIterator][ColumnIterator]);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a whole edit box group (the first index) from rank m_LowerBound - 1 to rank
        /// m_UpperBound across ColumnCount columns, using the bounds set by CalculateBounds. Only
        /// m_UIType "EDITBOX" has any effect; for other types every control is left unchanged.
        /// </summary>
        private void StateManagement()
        {
            int ColumnCount = 0;
            // This is the same count that RemoveExtraControls uses, so only the columns still
            // shown are moved. Both ViewState entries must hold ints.
            ColumnCount = (int)ViewState["IteratorsTo"] - (int)ViewState["IteratorsFrom"] + 1;

            // An upper bound below the lower bound means the group moves to an earlier rank, and
            // the groups between shift one rank later. With bounds 0 and 3, groups [A, B, C]
            // become [C, A, B].
            if (m_UpperBound < m_LowerBound)
            {
                if (m_UIType == "EDITBOX")
                {
                    // i runs from m_UpperBound to m_LowerBound - 2, and each step fills group i +
                    // 1 after saving it, so the next step can still read its old values.
                    for (int ColumnIterator1 = m_UpperBound; ColumnIterator1 < m_LowerBound - 1; ColumnIterator1++)
                    {
                        for (int ColumnIterator = 0; ColumnIterator < ColumnCount; ColumnIterator++)
                        {
                            EditBoxValueList[ColumnIterator1 + 1][ColumnIterator].EBTextValue = EditBoxList[ColumnIterator1 + 1][ColumnIterator].Text;
                            EditBoxValueList[ColumnIterator1 + 1][ColumnIterator].EBWidth = EditBoxList[ColumnIterator1 + 1][ColumnIterator].Columns;
                            EditBoxValueList[ColumnIterator1 + 1][ColumnIterator].EBCssClass = EditBoxList[ColumnIterator1 + 1][ColumnIterator].CssClass;
                            // The first step reads group m_UpperBound live, because nothing has
                            // overwritten it yet. Later steps read the saved copy of the group
                            // that was overwritten on the step before.
                            if (ColumnIterator1 == m_UpperBound)
                            {
                                EditBoxList[ColumnIterator1 + 1][ColumnIterator].Text = EditBoxList[ColumnIterator1][ColumnIterator].Text;
                                EditBoxList[ColumnIterator1 + 1][ColumnIterator].Columns = EditBoxList[ColumnIterator1][ColumnIterator].Columns;
                                EditBoxList[ColumnIterator1 + 1][ColumnIterator].CssClass = EditBoxList[ColumnIterator1][ColumnIterator].CssClass;
                            }
                            else
                            {
                                EditBoxList[ColumnIterator1 + 1][ColumnIterator].Text = EditBoxValueList[ColumnIterator1][ColumnIterator].EBTextValue;
                                EditBoxList[ColumnIterator1 + 1][ColumnIterator].Columns = EditBoxValueList[ColumnIterator1][ColumnIterator].EBWidth;
                                EditBoxList[ColumnIterator1 + 1][ColumnIterator].CssClass = EditBoxValueList[ColumnIterator1][ColumnIterator].EBCssClass;
                            }
                        }
                    }
                    // Group m_LowerBound - 1 was saved on the final loop step, so the moved
                    // group's original values go into the target rank. Tracing bounds 0 and 3:
                    // group 1 takes A, group 2 takes the saved B, then group 0 takes the saved C.
                    for (int x = 0; x < ColumnCount; x++)
                    {
                        EditBoxList[m_UpperBound][x].Text = EditBoxValueList[m_LowerBound - 1][x].EBTextValue;
                        EditBoxList[m_UpperBound][x].Columns = EditBoxValueList[m_LowerBound - 1][x].EBWidth;
                        EditBoxList[m_UpperBound][x].CssClass = EditBoxValueList[m_LowerBound - 1][x].EBCssClass;
                    }
                    return;
                }
            }
            else 
            {
                // Otherwise the group moves to a later rank, and the groups between shift one rank
                // earlier, walking downward. With lower bound 1 and upper bound 2, groups [A, B,
                // C] become [B, C, A].
                if (m_UIType == "EDITBOX")
                {
                    // i runs from m_UpperBound down to m_LowerBound, and each step saves group i -
                    // 1 before filling it.
                    for (int ColumnIterator1 = m_UpperBound; ColumnIterator1 > m_LowerBound - 1; ColumnIterator1--)
                    {
                        for (int ColumnIterator = 0; ColumnIterator < ColumnCount; ColumnIterator++)
                        {
                            EditBoxValueList[ColumnIterator1 - 1][ColumnIterator].EBTextValue = EditBoxList[ColumnIterator1 - 1][ColumnIterator].Text;
                            EditBoxValueList[ColumnIterator1 - 1][ColumnIterator].EBWidth = EditBoxList[ColumnIterator1 - 1][ColumnIterator].Columns;
                            EditBoxValueList[ColumnIterator1 - 1][ColumnIterator].EBCssClass = EditBoxList[ColumnIterator1 - 1][ColumnIterator].CssClass;
                            // The first step reads group m_UpperBound live; later steps read the
                            // saved copy of group i, which was saved on the previous step just
                            // before it was filled.
                            if (ColumnIterator1 == m_UpperBound)
                            {
                                EditBoxList[ColumnIterator1 - 1][ColumnIterator].Text = EditBoxList[ColumnIterator1][ColumnIterator].Text;
                                EditBoxList[ColumnIterator1 - 1][ColumnIterator].Columns = EditBoxList[ColumnIterator1][ColumnIterator].Columns;
                                EditBoxList[ColumnIterator1 - 1][ColumnIterator].CssClass = EditBoxList[ColumnIterator1][ColumnIterator].CssClass;
                            }
                            else
                            {
                                EditBoxList[ColumnIterator1 - 1][ColumnIterator].Text = EditBoxValueList[ColumnIterator1][ColumnIterator].EBTextValue;
                                EditBoxList[ColumnIterator1 - 1][ColumnIterator].Columns = EditBoxValueList[ColumnIterator1][ColumnIterator].EBWidth;
                                EditBoxList[ColumnIterator1 - 1][ColumnIterator].CssClass = EditBoxValueList[ColumnIterator1][ColumnIterator].EBCssClass;
                            }
                        }
                    }
                    // Group m_LowerBound - 1 was saved on the last loop step. Tracing lower bound
                    // 1 and upper bound 2: group 1 takes C, group 0 takes the saved B, then group
                    // 2 takes the saved A.
                    for (int x = 0; x < ColumnCount; x++)
                    {
                        EditBoxList[m_UpperBound][x].Text = EditBoxValueList[m_LowerBound - 1][x].EBTextValue;
                        EditBoxList[m_UpperBound][x].Columns = EditBoxValueList[m_LowerBound - 1][x].EBWidth;
                        EditBoxList[m_UpperBound][x].CssClass = EditBoxValueList[m_LowerBound - 1][x].EBCssClass;
                    }
                }
             }
        }
        
        /// <summary>
        /// For the five UI types listed, counts the headers of type m_UIType whose 1-based position
        /// lies between m_Source and m_Destination inclusive. When more than one is found, it adds
        /// ranks to m_LowerBound and m_UpperBound. These fields are incremented rather than
        /// assigned, so their starting values carry into the result. Starting from zero with
        /// headers [EDITBOX, TEXTAREA, EDITBOX, EDITBOX], source 4 and destination 1, the count is
        /// 3, m_LowerBound becomes 3 and m_UpperBound stays 0. ViewState "HeaderInfo" must hold a
        /// List&lt;Header&gt;.
        /// </summary>
        private void CalculateBounds()
        {
            if (m_UIType == "EDITBOX" || m_UIType == "TEXTAREA" || m_UIType == "DROPDOWNLIST" || m_UIType == "CHECKBOX" || m_UIType == "RADIOBUTTON")
            {
                List<Header> HeaderList = (List<Header>)ViewState["HeaderInfo"];
                for (int Idx = 0; Idx < HeaderList.Count; Idx++)
                {
                    // The UI type comparison here ignores case.
                    if (String.Compare(HeaderList[Idx].UIType, m_UIType, true) == 0)
                    {
                        // The range is inclusive whichever way the move goes. Equal positions take
                        // the else branch and count only that one header when it matches.
                        if (m_Source < m_Destination)
                        {
                            if ((Idx + 1 >= m_Source) && (Idx + 1 <= m_Destination))
                            {
                                m_ColumnCount++;
                            }
                        }

                        else
                        {
                            if ((Idx + 1 <= m_Source) && (Idx + 1 >= m_Destination))
                            {
                                m_ColumnCount++;
                            }

                        }

                    }
                }

                // With one matching header or none in the range, the bounds are left as they were.
                if (m_ColumnCount > 1)
                {
                    for (int Idx = 0; Idx < HeaderList.Count; Idx++)
                    {
                        // m_LowerBound gains one for each same-type header at or before the
                        // source, and m_UpperBound one for each strictly before the destination.
                        // The upper-cased comparison matches because the guard above admits only
                        // upper-case values of m_UIType.
                        if (((Idx + 1) <= m_Source) && (HeaderList[Idx].UIType.ToUpper() == m_UIType))
                        {
                            m_LowerBound++;
                        }
                        if (((Idx + 1) < m_Destination) && (HeaderList[Idx].UIType.ToUpper() == m_UIType))
                        {
                            m_UpperBound++;
                        }
                    }
                }
            }
        }



    }
}
