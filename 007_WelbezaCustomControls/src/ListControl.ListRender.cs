/*
 * Builds the list control's markup from an XML list definition held in ViewState["Source"], either
 * inline text or a file path, and adds it to ItemContainer as literal HTML plus input controls. On
 * a first load or a source change the list, header and data attributes are copied into ViewState,
 * and later postbacks read them back from there. Each render then picks a range of row Order
 * values for the requested page, saves it as StartPosition and EndPosition for the next request,
 * and draws navigation bars, headings and rows through RenderHeader and GetData. Unused input
 * slots and an optional action bar come last.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using System.Linq;
using Welbeza;
using ALAJAXPage;
using Welbeza.CustomControls.HelperClasses;
using SolutionsCommon;

namespace Welbeza.CustomControls
{
  public partial class ListControl : SquareBlankSection
  {

      /// <summary>
      /// ToDisable names which navigation links start disabled, and "Check" asks the method to work
      /// it out from the page count. SourceChange forces the XML to be reread. From names the
      /// navigation action ("First", "Sort", "Next", "Previous", "Last", "DragDrop" or empty) that
      /// picks the rows shown. The results are the controls added to ItemContainer and
      /// this.Controls and the ViewState entries written along the way.
      /// </summary>
      private void ListRender(string ToDisable, bool SourceChange, String From)
      {
        // Filled from the XML on a first load or source change and otherwise taken from
        // ViewState["HeaderInfo"]. Its order defines the column indexes used below for counting
        // control slots and matching drop-down columns.
        List<Header> aryHeaders = new List<Header>();
        // Reset on every render, so the pre-selected IDs written to a hidden field near the end
        // reflect only this render.
        sbPreSelectedRecordIDs = new StringBuilder(25);


        #region DefaultXML
        // A missing or empty source is replaced by a two-column, one-row sample list so the
        // control still has something to draw. InputType is switched to inline XML because the
        // sample is text, not a path.
        if (((string)ViewState["Source"] == string.Empty) || ((string)ViewState["Source"] == null))
        {
          ViewState["Source"] = "<List Name=\"Name of the list.\" NumberOfRows=\"1\" PageSize=\"1\">" + 
                                  "<Header SelectionType=\"CheckBox\" SelectionName=\"CB_DEFLIST\" SelectAll=\"Yes\" DisplayHeader=\"Yes\">" + 
                                   "<Column Name=\"COLUMN1\" Order=\"1\" Width=\"65%\" Align=\"center\" Valign=\"middle\" DisplayState=\"yes\" "+ 
                                   "ApplySort=\"false\" RowAlign=\"left\" RowValign=\"middle\" UIType=\"Text\" DisplayValue=\"Column1\"/>"+                                   
                                   "<Column Name=\"COLUMN2\" Order=\"2\" Width=\"35%\" Align=\"center\" Valign=\"middle\" DisplayState=\"yes\" "+ 
                                   "ApplySort=\"false\" RowAlign=\"left\" RowValign=\"middle\" UIType=\"Text\" DisplayValue=\"Column2\"/>"+                                   
                                  "</Header>" + 
                                  "<Data GroupLevel=\"1\">" + 
                                    "<Group Value=\"None\" EndRow=\"1\">" + 
                                      "<Row SelectionValue=\"-1\" Order=\"1\"><Column Name=\"COLUMN1\">Data1</Column><Column Name=\"COLUMN2\">Data2</Column></Row>" +
                                    "</Group>" + 
                                  "</Data>" + 
                               "</List>";

          InputType = SourceType.InnerXML;
        }
        #endregion

        #region Create DOM
        XPathDocument xPathDoc;
        // After the default block the stored source is never empty, so this test passes whenever
        // execution reaches it.
        if ((string)ViewState["Source"] != string.Empty)
        {
          // For a path, a $ALTENANTNAME$ folder segment between backslashes is replaced by the
          // tenant name before the file is opened, so one configured path such as
          // ...\$ALTENANTNAME$\list.xml opens ...\T\list.xml for tenant T.
          if (InputType == SourceType.XMLPath)
          {
            // DTDs are processed, but with XmlResolver set to null the reader does not fetch
            // external resources they name.
            using (XmlReader xmlReader = XmlReader.Create(((string)ViewState["Source"]).Replace("\\$ALTENANTNAME$\\", "\\"+ TenantName +"\\"), new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Parse }))
            {
              xPathDoc = new XPathDocument(xmlReader);
            }
          }
          else
          {
            // Inline source: the stored string itself is the XML text.
            StringReader strReader = new StringReader((string)ViewState["Source"]);
            xPathDoc = new XPathDocument(XmlReader.Create(strReader, new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Parse }));
          }

          // One navigator over the whole document serves every XPath query below, each written
          // from the document root (List, List/Header, List/Data, List/AdditionalHeader).
          XPathNavigator xPathNavigator = xPathDoc.CreateNavigator();

          // ShowHighLightedFields is read on every render, not only on first load; only the value
          // "TRUE" in any case switches on the change-management parameter table built further
          // down.
          if (xPathNavigator.SelectSingleNode("List") != null)
          {
            ShowHighLightedFields = xPathNavigator.SelectSingleNode("List").GetAttribute("ShowHighLightedFields", "");
          }

          #region First load / Source Changed
          // List-level attributes are copied into ViewState only on the first GET, on an explicit
          // source change, or when IsSourceModified is set; on other postbacks the values saved by
          // an earlier render are used.
          if ((Page != null && !Page.IsPostBack) || SourceChange || IsSourceModified)
          {
            XPathNodeIterator listInfoIterator = xPathNavigator.Select("List");
            if (listInfoIterator.MoveNext() && listInfoIterator.Current.HasAttributes)
            {
              OnChkBxSelect_List = listInfoIterator.Current.GetAttribute("OnChkBxSelect_List", "");
              // The list name and the error message are resolved through Localization.GetStringEx
              // with the List element and the attribute names that hold their resource IDs, while
              // the remaining attributes are copied as raw strings.
              ViewState["ListName"] = Localization.GetStringEx("ALResource", TenantName, "DisplayTextID", "Name", null, listInfoIterator.Current, PlaceHoldersForLocalization   );
              // NumberOfRows is kept as a string and parsed wherever it is used. It counts every
              // Row Order, hidden ones included, since the visible count later subtracts hidden
              // rows from it.
              ViewState["NumberOfRows"] = listInfoIterator.Current.GetAttribute("NumberOfRows", "");
              ViewState["Summary"] = listInfoIterator.Current.GetAttribute("Summary", "");
              // PageSize falls back to "10" when the attribute is absent or empty. Every later use
              // parses it with Convert.ToInt32, so it has to stay an integer string.
              if (listInfoIterator.Current.GetAttribute("PageSize", "") == "" || listInfoIterator.Current.GetAttribute("PageSize", "") == null)
              {
                ViewState["PageSize"] = "10";
              }
              else
              {
                ViewState["PageSize"] = listInfoIterator.Current.GetAttribute("PageSize", "");
              }
              ViewState["HeaderHeight"] = listInfoIterator.Current.GetAttribute("HeaderHeight", "");
              ViewState["DataHeight"] = listInfoIterator.Current.GetAttribute("DataHeight", "");
              ViewState["ResultSet"] = listInfoIterator.Current.GetAttribute("ResultSet", "");
              ViewState["GridLines"] = listInfoIterator.Current.GetAttribute("GridLines", "");
              ViewState["ErrorMessage"] = Localization.GetStringEx("ALErrorResource", TenantName, "ErrorMessageID", "ErrorMessage", null, listInfoIterator.Current, PlaceHoldersForLocalization);
              // The target key and name are kept in ViewState here, while TargetObjectPrimaryKey
              // further down is read straight from the XML on each render.
              ViewState["TargetObjectPKey"] = listInfoIterator.Current.GetAttribute("TARGETOBJECTPRIMARYKEY", "");
              ViewState["TargetObjectName"] = listInfoIterator.Current.GetAttribute("TARGETOBJECTNAME", "");
              // Each drag-and-drop flag is reset to false before parsing, so a list that omits the
              // attribute, or gives a value bool.TryParse rejects such as "yes", ends up with the
              // feature off; "true" or "True" turn it on.
              EnableDragDrop = false;
              bool blnEnableDragDrop = false;
              if (!string.IsNullOrEmpty(listInfoIterator.Current.GetAttribute("EnableDragDrop", "")))
              {
                if (!bool.TryParse(listInfoIterator.Current.GetAttribute("EnableDragDrop", ""), out blnEnableDragDrop))
                {
                  blnEnableDragDrop = false;
                }
              }

             
              EnableDragDrop = blnEnableDragDrop;

              EnableColumnDragDrop = false;
              bool blnEnableColumnDragDrop = false;
              if (!string.IsNullOrEmpty(listInfoIterator.Current.GetAttribute("EnableColumnDragDrop", "")))
              {
                if (!bool.TryParse(listInfoIterator.Current.GetAttribute("EnableColumnDragDrop", ""), out blnEnableColumnDragDrop))
                {
                  blnEnableColumnDragDrop = false;
                }
              }

              EnableColumnDragDrop = blnEnableColumnDragDrop;

              // The drag-drop error text is looked up from the List element only when a
              // drag-and-drop mode is on.
              if (EnableDragDrop || EnableColumnDragDrop || EnableDoubleClickDragDrop)
              {
                base.DragDropErrorMessage = Localization.GetString("ALResource", TenantName, "DragDropErrorMessageID", "DragDropErrorMessage", null,  listInfoIterator.Current);

              }


              EnableDoubleClickDragDrop = false;
              bool blnEnableDoubleClickDragDrop = false;
              if (!string.IsNullOrEmpty(listInfoIterator.Current.GetAttribute("EnableDoubleClickDragDrop", "")))
              {
                if (!bool.TryParse(listInfoIterator.Current.GetAttribute("EnableDoubleClickDragDrop", ""), out blnEnableDoubleClickDragDrop))
                {
                  blnEnableDoubleClickDragDrop = false;
                }
              }

              EnableDoubleClickDragDrop = blnEnableDoubleClickDragDrop;
              ViewState["FormName"] = listInfoIterator.Current.GetAttribute("FormName", "");         
            }
            listInfoIterator = null;
          }
          #endregion

          // hiddenInputBuilder collects markup that is flushed into ItemContainer as
          // LiteralControls at intervals; after each flush it is emptied with Remove(0, Length) so
          // the same text is not emitted twice.
          StringBuilder hiddenInputBuilder = new StringBuilder();
          // Two hidden fields carry NumberOfRows to the page: the first is named from the control
          // ID alone, the second from ClientID, an underscore and the ID.
          hiddenInputBuilder.AppendFormat("<input type=\"hidden\" name=\"{1}_ListRows\" id=\"{2}_ListRows\" value=\"{0}\" />", (string)ViewState["NumberOfRows"],this.ID,this.ID);

          hiddenInputBuilder.AppendFormat("<input type=\"hidden\" name=\"{1}_ListEndRowCount\" id=\"{1}_ListEndRowCount\" value=\"{0}\" />", (string)ViewState["NumberOfRows"], ClientID + "_" + this.ID);

          // A positive row count takes the full rendering path; zero or less goes to the else
          // branch that shows only the headings and the error message. NumberOfRows must parse as
          // an integer, since Convert.ToInt32 throws on text such as an empty string.
          if (Convert.ToInt32((string)ViewState["NumberOfRows"]) > 0)
          {


            #region Row Check for Iterators
            // Decides which navigation links start disabled. If every row fits on one page, e.g. 8
            // rows with PageSize 10, iterators are switched off for this render and every link is
            // disabled. With "Check", the page count is rows divided by PageSize, plus 1 when a
            // remainder is left: 25 rows at 10 per page give 2 + 1 = 3 pages.
            if (EnableIterators)
            {
              if (Convert.ToInt32((string)ViewState["NumberOfRows"]) <= Convert.ToInt32((string)ViewState["PageSize"]))
              {
                ToDisable = "All";
                EnableIterators = false;
              }
              else
              {
                if (ToDisable == "Check")
                {
                  int totalNumberOfPages = 0;
                  if ((Convert.ToInt32((string)ViewState["NumberOfRows"]) % Convert.ToInt32((string)ViewState["PageSize"])) == 0)
                  {
                    totalNumberOfPages = Convert.ToInt32((string)ViewState["NumberOfRows"]) / Convert.ToInt32((string)ViewState["PageSize"]);
                  }
                  else
                  {
                    totalNumberOfPages = (Convert.ToInt32((string)ViewState["NumberOfRows"]) / Convert.ToInt32((string)ViewState["PageSize"])) + 1;
                  }

                  // Only on the last page, page 3 in the example above, are all four links
                  // disabled; on any other page just First and Previous are.
                  if (totalNumberOfPages == CurrentPage)
                  {
                    ToDisable = "All";
                  }
                  else
                  {
                    ToDisable = "FirstPrevious";
                  }
                }
              }
            }
            else
            {
              // Without iterators there is nothing to navigate, so every link is marked disabled.
              ToDisable = "All";
            }
            // Saved here and overwritten further down when the chosen range reaches either end or
            // holds no visible rows.
            ViewState["ToDisable"] = ToDisable;
            #endregion


            #region Header Info
            // Header attributes are reread only on the first GET or a SourceChange; unlike the
            // List attributes above, IsSourceModified alone does not refresh them.
            if ((Page != null && !Page.IsPostBack) || SourceChange)
            {
              XPathNodeIterator headerIterator = xPathNavigator.Select("List/Header");
              if (headerIterator.MoveNext() && headerIterator.Current.HasChildren)
              {
                // GetHeaderInfo fills aryHeaders from the Header element, and the list is cached
                // in ViewState so ordinary postbacks can rebuild controls without rereading the
                // header.
                GetHeaderInfo(headerIterator.Current, ref aryHeaders);
                ViewState["HeaderInfo"] = aryHeaders;
                ViewState["SelectionType"] = headerIterator.Current.GetAttribute("SelectionType", "");
                // Row selection cells default to vertical alignment "middle" when the header
                // leaves RowSelectionValign empty.
                if (string.IsNullOrEmpty(headerIterator.Current.GetAttribute("RowSelectionValign", "")))
                {
                  ViewState["RowSelectionValign"] = "middle";
                }
                else
                {
                  ViewState["RowSelectionValign"] = headerIterator.Current.GetAttribute("RowSelectionValign", "");
                }
                // A SelectionName already set on the control is kept; only an empty name or the
                // sample default CB_DEFLIST, compared without case, is replaced by the header's
                // SelectionName.
                if (string.IsNullOrEmpty(SelectionName) || String.Compare(SelectionName, "CB_DEFLIST", true) == 0)
                {
                  ViewState["SelectionName"] = headerIterator.Current.GetAttribute("SelectionName", "");
                }
                ViewState["SelectAll"] = headerIterator.Current.GetAttribute("SelectAll", "");
                ViewState["DisplayHeader"] = headerIterator.Current.GetAttribute("DisplayHeader", "");
                ViewState["SelectionEvent"] = headerIterator.Current.GetAttribute("SelectionEvent", "");
                ViewState["SelectionJavascript"] = headerIterator.Current.GetAttribute("SelectionJavascript", "");
              }
              headerIterator = null;
            }
            else
            {
              // Ordinary postbacks depend on an earlier render having stored HeaderInfo; the cast
              // of a missing entry yields null.
              aryHeaders = (List<Header>)ViewState["HeaderInfo"];
            }
            #endregion

            // Called after the row-count fields and before the scroll div and table are opened, so
            // anything it appends to the builder lands between them.
            PrepareHiddenInputForFacetSeries(ref hiddenInputBuilder);

            #region Section Heading Title
            // A heading that still holds either default text, compared upper-cased, is replaced by
            // the list name from ViewState; any other heading set on the control is kept.
            if (SectionHeading.ToUpper() == "SQUARE BLANK SECTION CONTROL")
            {
              SectionHeading = (string)ViewState["ListName"];
            }
            else if (SectionHeading.ToUpper() == "NAME OF THE LIST.")
            {
              SectionHeading = (string)ViewState["ListName"];
            }
            #endregion

            Summary = (string)ViewState["Summary"];

            #region CSS CHECK
            if (cssHeadingTitle == string.Empty || cssHeadingTitle == "" || cssHeadingTitle == null)
            {
              cssHeadingTitle = "TextMainTitle";
            }
            #endregion

            #region Scroll Bar Code
            // The scrollable wrapper takes its size from ScrollWidth and ScrollHeight, and its
            // onscroll handler calls the client function List_LoadDigitalAsset with this ClientID.
            // The div is closed after the outer table near the end.
            if (EnableScrollBar)
            {
              hiddenInputBuilder.Append("<div id=\"ScollableDiv_" + ClientID + "\" style=\" width:" + ScrollWidth + ";height:" + ScrollHeight + "; overflow:auto; \" onscroll=\"List_LoadDigitalAsset('" + ClientID + "')\">");
            }
            #endregion
            // Outer table of width SectionWidth; the navigation bars, the selection counter and
            // the data table each become one of its rows.
            hiddenInputBuilder.Append("<table style=\"width:" + SectionWidth + "; border:0;\" cellpadding=\"0\" cellspacing=\"0\">");

            #region Field Types Count
            // Counts how many column slots of each input type need controls. EditBox, TextArea,
            // CheckBox, JCalendar, DropDownList and RadioButton count only editable columns;
            // ALButton, DigitalAsset and FileUpload count regardless of IsReadOnly. Every UIType
            // test ignores case. Example: columns EditBox (editable), EditBox (read-only),
            // RadioButton (editable, ShowButton) and ALButton give iEBCount 1, iRBtnCount 1 and
            // iBtnCount 2.
            int iEBCount = 0;
            int iTACount = 0;
            int iCBCount = 0;
            int iJCalCount = 0;
            int iDDLCount = 0;
            int iBtnCount = 0;
            int iRBtnCount = 0;
            int iFUCount = 0;
            for (int i = 0; i < aryHeaders.Count; i++)
            {
              if (String.Compare(aryHeaders[i].UIType, "EditBox", true) == 0)
              {
                if (!aryHeaders[i].IsReadOnly)
                  iEBCount = iEBCount + 1;
              }
              if (String.Compare(aryHeaders[i].UIType, "TextArea", true) == 0)
              {
                if (!aryHeaders[i].IsReadOnly)
                  iTACount = iTACount + 1;
              }
              if (String.Compare(aryHeaders[i].UIType, "CheckBox", true) == 0)
              {
                if (!aryHeaders[i].IsReadOnly)
                  iCBCount = iCBCount + 1;
              }
              if (String.Compare(aryHeaders[i].UIType, "JCalendar", true) == 0)
              {
                if (!aryHeaders[i].IsReadOnly)
                  iJCalCount = iJCalCount + 1;
              }
              if (String.Compare(aryHeaders[i].UIType, "DropDownList", true) == 0)
              {
                if (!aryHeaders[i].IsReadOnly)
                  iDDLCount = iDDLCount + 1;
              }
              if (String.Compare(aryHeaders[i].UIType, "ALButton", true) == 0)
              {
                iBtnCount = iBtnCount + 1;
              }
              if (String.Compare(aryHeaders[i].UIType, "RadioButton", true) == 0)
              {
                if (!aryHeaders[i].IsReadOnly)
                  iRBtnCount = iRBtnCount + 1;
              }
              // Separate from the test above: a RadioButton column whose ShowButton is true adds
              // one button slot even when the radio column is read-only; comparing ShowButton's
              // text with "True" amounts to testing the bool.
              if(String.Compare(aryHeaders[i].UIType, "RadioButton", true) == 0)
              {
                bool ShowButton = aryHeaders[i].ShowButton;
                if (String.Compare(ShowButton.ToString(), "True", true) == 0)
                {
                  iBtnCount = iBtnCount + 1;
                }
              }
              if(String.Compare(aryHeaders[i].UIType, "DigitalAsset", true) == 0)
              {
                iBtnCount = iBtnCount + 1;
              }
              if(String.Compare(aryHeaders[i].UIType, "FileUpload", true) == 0)
              {
                iFUCount = iFUCount + 1;
              }
            }
            #endregion

            #region Control Arrays
            // Every array is jagged: the first index is the column slot of that type in header
            // order, the second the row slot. A zero count gives an empty outer array, so the
            // filling loops below do nothing for that type.
            EditBoxList = new TextBox[iEBCount][];
            EditBoxValueList = new XMLEditBoxInfo[iEBCount][];
            TextAreaList = new TextBox[iTACount][];
            TextAreaValueList = new XMLTextAreaInfo[iTACount][];
            CheckBoxList = new CheckBox[iCBCount][];
            CheckBoxValueList = new XMLCheckBoxInfo[iCBCount][];
            JCalList = new JCalendar[iJCalCount][];
            JCalValueList = new XMLJCalInfo[iJCalCount][];
            DDLList = new DropDownList[iDDLCount][];
            DDLValueList = new XMLDropDownInfo[iDDLCount][];
            ALButtonList = new ALButton[iBtnCount][];
            ButtonValueList = new XMLALButtonInfo[iBtnCount][];
            RadioButtonList = new RadioButton[iRBtnCount][];
            RadioButtonValueList = new XMLRadioInfo[iRBtnCount][];
            FUComponent = new FileUploadComponent[iFUCount][];
            FUList = new XMLFileUploadInfo[iFUCount][];

            // With iterators each column slot gets PageSize row slots, one page of rows at a time;
            // without them it gets NumberOfRows slots. IDs are the control ID, a type tag, then
            // column and row numbers counted from 1: the second row of the first edit box column
            // in a list with ID L1 is L1_EB_1_2. The info array at the same indexes gets a fresh
            // info object per control.
            if (EnableIterators)
            {
              for (int i = 0; i < iEBCount; i++)
              {
                EditBoxList[i] = new TextBox[Convert.ToInt32((string)ViewState["PageSize"])];
                EditBoxValueList[i] = new XMLEditBoxInfo[Convert.ToInt32((string)ViewState["PageSize"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["PageSize"]); j++)
                {
                  EditBoxList[i][j] = new TextBox();
                  EditBoxValueList[i][j] = new XMLEditBoxInfo();
                  EditBoxList[i][j].ID = (this).ID + "_EB_" + (i + 1) + "_" + (j + 1);
                }
              }

              for (int i = 0; i < iTACount; i++)
              {
                TextAreaList[i] = new TextBox[Convert.ToInt32((string)ViewState["PageSize"])];
                TextAreaValueList[i] = new XMLTextAreaInfo[Convert.ToInt32((string)ViewState["PageSize"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["PageSize"]); j++)
                {
                  TextAreaList[i][j] = new TextBox();
                  TextAreaValueList[i][j] = new XMLTextAreaInfo();
                  TextAreaList[i][j].ID = (this).ID + "_TA_" + (i + 1) + "_" + (j + 1);
                  // Text areas are TextBoxes switched to multi-line mode.
                  TextAreaList[i][j].TextMode = TextBoxMode.MultiLine;
                }
              }

              for (int i = 0; i < iCBCount; i++)
              {
                CheckBoxList[i] = new CheckBox[Convert.ToInt32((string)ViewState["PageSize"])];
                CheckBoxValueList[i] = new XMLCheckBoxInfo[Convert.ToInt32((string)ViewState["PageSize"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["PageSize"]); j++)
                {
                  CheckBoxList[i][j] = new CheckBox();
                  CheckBoxValueList[i][j] = new XMLCheckBoxInfo();
                  CheckBoxList[i][j].ID = (this).ID + "_CB_" + (i + 1) + "_" + (j + 1);
                }
              }

              for (int i = 0; i < iRBtnCount; i++)
              {
                RadioButtonList[i] = new RadioButton[Convert.ToInt32((string)ViewState["PageSize"])];
                RadioButtonValueList[i] = new XMLRadioInfo[Convert.ToInt32((string)ViewState["PageSize"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["PageSize"]); j++)
                {
                  RadioButtonList[i][j] = new RadioButton();
                  RadioButtonValueList[i][j] = new XMLRadioInfo();
                  RadioButtonList[i][j].ID = (this).ID + "_RBt_" + (i + 1) + "_" + (j + 1);
                }
              }

              for (int i = 0; i < iJCalCount; i++)
              {
                JCalList[i] = new JCalendar[Convert.ToInt32((string)ViewState["PageSize"])];
                JCalValueList[i] = new XMLJCalInfo[Convert.ToInt32((string)ViewState["PageSize"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["PageSize"]); j++)
                {
                  JCalList[i][j] = new JCalendar();
                  JCalValueList[i][j] = new XMLJCalInfo();
                  JCalList[i][j].ID = (this).ID + "_JCAL_" + (i + 1) + "_" + (j + 1);
                  // Calendars and buttons also receive the tenant name.
                  JCalList[i][j].TenantName = TenantName;
                }
              }

              for (int i = 0; i < iDDLCount; i++)
              {
                DDLList[i] = new DropDownList[Convert.ToInt32((string)ViewState["PageSize"])];
                DDLValueList[i] = new XMLDropDownInfo[Convert.ToInt32((string)ViewState["PageSize"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["PageSize"]); j++)
                {
                  DDLList[i][j] = new DropDownList();
                  DDLValueList[i][j] = new XMLDropDownInfo();
                  DDLList[i][j].ID = (this).ID + "_DDL_" + (i + 1) + "_" + (j + 1);
                }
              }

              for (int i = 0; i < iBtnCount; i++)
              {
                ALButtonList[i] = new ALButton[Convert.ToInt32((string)ViewState["PageSize"])];
                ButtonValueList[i] = new XMLALButtonInfo[Convert.ToInt32((string)ViewState["PageSize"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["PageSize"]); j++)
                {
                  ALButtonList[i][j] = new ALButton();
                  ButtonValueList[i][j] = new XMLALButtonInfo();
                  ALButtonList[i][j].ID = (this).ID + "_ALBtn_" + (i + 1) + "_" + (j + 1);
                  ALButtonList[i][j].TenantName = TenantName;
                }
              }

              for (int i = 0; i < iFUCount; i++)
              {
                FUComponent[i] = new FileUploadComponent[Convert.ToInt32((string)ViewState["PageSize"])];
                FUList[i] = new XMLFileUploadInfo[Convert.ToInt32((string)ViewState["PageSize"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["PageSize"]); j++)
                {
                  FUComponent[i][j] = new FileUploadComponent();
                  FUList[i][j] = new XMLFileUploadInfo();
                  FUComponent[i][j].ID = (this).ID + "_FU_" + (i + 1) + "_" + (j + 1);
                }
              }
            }
            else
            {
              // Same allocation as the branch above, sized NumberOfRows so a single render can
              // hold every row of the list.
              for (int i = 0; i < iEBCount; i++)
              {
                EditBoxList[i] = new TextBox[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                EditBoxValueList[i] = new XMLEditBoxInfo[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["NumberOfRows"]); j++)
                {
                  EditBoxList[i][j] = new TextBox();
                  EditBoxValueList[i][j] = new XMLEditBoxInfo();
                  EditBoxList[i][j].ID = (this).ID + "_EB_" + (i + 1) + "_" + (j + 1);
                }
              }
              for (int i = 0; i < iTACount; i++)
              {
                TextAreaList[i] = new TextBox[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                TextAreaValueList[i] = new XMLTextAreaInfo[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["NumberOfRows"]); j++)
                {
                  TextAreaList[i][j] = new TextBox();
                  TextAreaValueList[i][j] = new XMLTextAreaInfo();
                  TextAreaList[i][j].ID = (this).ID + "_TA_" + (i + 1) + "_" + (j + 1);
                  TextAreaList[i][j].TextMode = TextBoxMode.MultiLine;
                }
              }
              for (int i = 0; i < iCBCount; i++)
              {
                CheckBoxList[i] = new CheckBox[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                CheckBoxValueList[i] = new XMLCheckBoxInfo[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["NumberOfRows"]); j++)
                {
                  CheckBoxList[i][j] = new CheckBox();
                  CheckBoxValueList[i][j] = new XMLCheckBoxInfo();
                  CheckBoxList[i][j].ID = (this).ID + "_CB_" + (i + 1) + "_" + (j + 1);
                }
              }
              for (int i = 0; i < iRBtnCount; i++)
              {
                RadioButtonList[i] = new RadioButton[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                RadioButtonValueList[i] = new XMLRadioInfo[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["NumberOfRows"]); j++)
                {
                  RadioButtonList[i][j] = new RadioButton();
                  RadioButtonValueList[i][j] = new XMLRadioInfo();
                  RadioButtonList[i][j].ID = (this).ID + "_RBt_" + (i + 1) + "_" + (j + 1);
                }
              }
              for (int i = 0; i < iJCalCount; i++)
              {
                JCalList[i] = new JCalendar[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                JCalValueList[i] = new XMLJCalInfo[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["NumberOfRows"]); j++)
                {
                  JCalList[i][j] = new JCalendar();
                  JCalValueList[i][j] = new XMLJCalInfo();
                  JCalList[i][j].ID = (this).ID + "_JCAL_" + (i + 1) + "_" + (j + 1);
                  JCalList[i][j].TenantName = TenantName;
                  // In this branch each calendar also gets the column date format from the
                  // tenant's format XML; a new Formats object is built for every slot.
                  JCalList[i][j].DateFormat = (new Welbeza.CustomControls.HelperClasses.Formats(Welbeza.ALCommon.GetFormatXMLPath(TenantName))).ColumnDateFieldFormat;
                }
              }
              for (int i = 0; i < iDDLCount; i++)
              {
                DDLList[i] = new DropDownList[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                DDLValueList[i] = new XMLDropDownInfo[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["NumberOfRows"]); j++)
                {
                  DDLList[i][j] = new DropDownList();
                  DDLValueList[i][j] = new XMLDropDownInfo();
                  DDLList[i][j].ID = (this).ID + "_DDL_" + (i + 1) + "_" + (j + 1);
                }
              }
              for (int i = 0; i < iBtnCount; i++)
              {
                ALButtonList[i] = new ALButton[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                ButtonValueList[i] = new XMLALButtonInfo[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["NumberOfRows"]); j++)
                {
                  ALButtonList[i][j] = new ALButton();
                  ButtonValueList[i][j] = new XMLALButtonInfo();
                  ALButtonList[i][j].ID = (this).ID + "_ALBtn_" + (i + 1) + "_" + (j + 1);
                  ALButtonList[i][j].TenantName = TenantName;
                }
              }
              for (int i = 0; i < iFUCount; i++)
              {
                FUComponent[i] = new FileUploadComponent[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                FUList[i] = new XMLFileUploadInfo[Convert.ToInt32((string)ViewState["NumberOfRows"])];
                for (int j = 0; j < Convert.ToInt32((string)ViewState["NumberOfRows"]); j++)
                {
                  FUComponent[i][j] = new FileUploadComponent();
                  FUList[i][j] = new XMLFileUploadInfo();
                  FUComponent[i][j].ID = (this).ID + "_FU_" + (i + 1) + "_" + (j + 1);
                }
              }
            }
            #endregion

            #region Render Body
            // iFrom and iTo are Row Order values bounding the rows to draw and may include hidden
            // rows; iStartPosition and iEndPosition count visible rows only and feed the position
            // text in the navigation bars.
            int iFrom = 0;
            int iTo = 0;
            int iStartPosition = 0;
            int iEndPosition = 0;

            // Only the first List/Data element is used; every row query below is relative to it.
            XPathNodeIterator dataIterator = xPathNavigator.Select("List/Data");
            int iGroupHeadingChange = 0;
            bool bGrouping = false;
            int iTempRows = 0;
            // Read from the XML on every render, unlike ViewState["TargetObjectPKey"], which is
            // written only on first load or source change.
            TargetObjectPrimaryKey = xPathNavigator.SelectSingleNode("List").GetAttribute("TARGETOBJECTPRIMARYKEY","");
            // With highlighting on, JSParamObject maps each header column Name to a
            // ChangeManagementJSParam holding that column's FIELDNAME and the entity details of
            // the primary-key column. The first pass stops at the column whose Name matches
            // TargetObjectPrimaryKey without case to read OBJECTTYPE, OBJECTTYPENAME and
            // RELATIONSHIPNAME; if no column matches, all three stay null.
            if (ShowHighLightedFields.ToUpper() == "TRUE")
            {
              #region  Create Object for ChangeManagement Javascript 
              XPathNodeIterator bodyIterator1 = xPathNavigator.Select("List/Header/Column");

              String EntityType = null;
              String EntityTypeName = null;
              String Relationship = null;
              JSParamObject = new Hashtable(bodyIterator1.Count);

              #region Get Entity info
              while(bodyIterator1.MoveNext())
              {
                if (!string.IsNullOrEmpty(bodyIterator1.Current.GetAttribute("Name", "")) && !string.IsNullOrEmpty(TargetObjectPrimaryKey) && bodyIterator1.Current.GetAttribute("Name", "").ToUpper() == TargetObjectPrimaryKey.ToUpper())
                {
                    EntityType = bodyIterator1.Current.GetAttribute("OBJECTTYPE", "");
                    EntityTypeName = bodyIterator1.Current.GetAttribute("OBJECTTYPENAME", "");
                    Relationship = bodyIterator1.Current.GetAttribute("RELATIONSHIPNAME", "");

                    break;
                }
              }
                // An XPathNodeIterator only moves forward, so the column set is selected afresh
                // for the second pass.
                bodyIterator1 = xPathNavigator.Select("List/Header/Column");
              #endregion

              while(bodyIterator1.MoveNext())
              {
                // A repeated column Name keeps the first column's entry, since Hashtable.Add
                // throws on a key already present.
                if (!JSParamObject.Contains(bodyIterator1.Current.GetAttribute("Name", "")))
                {
                    ChangeManagementJSParam objCMMParam = new ChangeManagementJSParam(bodyIterator1.Current.GetAttribute("FIELDNAME", ""),EntityType,EntityTypeName,Relationship);
                    JSParamObject.Add(bodyIterator1.Current.GetAttribute("Name", ""), objCMMParam);
                }

              }
              #endregion
            }

                // Without a Data element the range calculation, the upper navigation bar, the
                // selection counter and the data table opening are all skipped.
                if (dataIterator.MoveNext())
            {
              #region Group level
              // GroupLevel is stored once per source and read back on postbacks; it gives the
              // number of nested Group levels between Data and Row.
              if ((Page != null && !Page.IsPostBack) || SourceChange)
              {
                if (dataIterator.Current.HasAttributes)
                {
                  ViewState["GroupLevel"] = dataIterator.Current.GetAttribute("GroupLevel", "");
                }
              }
              #endregion


              // structurePath repeats "Group/" GroupLevel times so row queries reach the Rows:
              // GroupLevel 2 gives "Group/Group/", and a lookup becomes Group/Group/Row
              // [@Order='n'] relative to Data. GroupLevel 0 gives an empty prefix for Rows placed
              // directly under Data.
              StringBuilder structurePath = new StringBuilder();
              for (int i = 0; i < Convert.ToInt32((string)ViewState["GroupLevel"]); i++)
              {
                structurePath.Append("Group/");
              }


              #region IsPostBack
              if (Page.IsPostBack && IsSourceModified)
              {
                // CURRENT keeps the same page number: page 3 at PageSize 10 spans Orders 21 to 30,
                // cut to NumberOfRows. If rows were removed so the page would start past the end,
                // it moves back one page; with 20 rows, page 3 becomes page 2, iFrom 11 and iTo
                // 20. If even that start lies beyond the rows, iFrom is set to the last row.
                if (String.Compare(ShowPage, "CURRENT", true) == 0)
                {
                  int iNumberOfRows = Convert.ToInt32((string)ViewState["NumberOfRows"]);
                  int iPageSize = Convert.ToInt32((string)ViewState["PageSize"]);
                  iFrom = ((CurrentPage * iPageSize) - iPageSize) + 1;
                  iTo = CurrentPage * iPageSize;
                  if (iTo > iNumberOfRows)
                    iTo = iNumberOfRows;
                  if (iFrom > iNumberOfRows)
                  {
                    if (CurrentPage != 1)
                    {
                      CurrentPage = CurrentPage - 1;
                    }
                    iFrom = ((CurrentPage * iPageSize) - iPageSize) + 1;
                    if (iFrom > iNumberOfRows)
                      iFrom = iNumberOfRows;
                  }
                  // The range of the previous render, stored as ints at the end of that render,
                  // becomes the Prev positions before this render overwrites StartPosition and
                  // EndPosition.
                  ViewState["PrevStartPosition"] = (int)ViewState["StartPosition"];
                  ViewState["PrevEndPosition"] = (int)ViewState["EndPosition"];
                }
                else if(String.Compare(ShowPage, "LAST", true) == 0)
                {
                  // LAST repeats the From == "Last" calculation below: count hidden rows, work out
                  // how many visible rows the last page holds, then walk back from the final
                  // Order.
                  XPathNodeIterator emptyIterator = dataIterator.Current.Select(structurePath + "Row [@DisplayStatus='No']");
                  int iOrder = 0;
                  int iHiddenRows = 0;
                  while (emptyIterator.MoveNext())
                  {
                    iOrder = -1;
                    // A hidden row is counted only when its Order attribute parses to a positive
                    // number.
                    iOrder = Convert.ToInt32(emptyIterator.Current.GetAttribute("Order", ""));
                    if (iOrder > 0)
                      iHiddenRows += 1;
                  }
                  
                  int iRealRows = 0;
                  // Visible rows are NumberOfRows minus hidden ones, and the last page holds what
                  // is left after full pages, or a full page when the count divides evenly.
                  iRealRows = Convert.ToInt32((string)ViewState["NumberOfRows"]) - iHiddenRows;
                  int iEmptyRowCount = 0;
                  iEmptyRowCount = iRealRows % Convert.ToInt32((string)ViewState["PageSize"]);
                  if (iEmptyRowCount == 0)
                    iEmptyRowCount = Convert.ToInt32((string)ViewState["PageSize"]);

                  iTo = Convert.ToInt32((string)ViewState["NumberOfRows"]);
                  iFrom = iTo;
                  // This walks back from the highest Order until that many visible rows are
                  // collected, so hidden rows between them fall inside the range. An Order with no
                  // Row is stepped over, and the walk stops at Order 1.
                  for (int i = 0; i < iEmptyRowCount && iFrom >= 1; )
                  {
                    XPathNavigator lastRowNavigator = dataIterator.Current.SelectSingleNode(structurePath + "Row [@Order='" + iFrom + "']");
                    if (lastRowNavigator != null)
                    {
                      if (lastRowNavigator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                      {
                        i++;
                      }
                    }
                    iFrom -= 1;
                  }
                  // The loop leaves iFrom one below the last Order it examined, so adding 1 points
                  // back at the page's first row.
                  iFrom += 1;
                }
              }
              #endregion
              #region !IsPostBack
              else if (((Page != null && !Page.IsPostBack) || From == "First" || From == "Sort") || (SourceChange && From != "DragDrop"))
              {
                // A fresh start (first GET, First, Sort, or a source change not caused by
                // drag-and-drop) begins at Order 1.
                iFrom = 1;

                if (EnableIterators)
                {
                  // Walks forward from iFrom counting only visible rows, meaning DisplayStatus
                  // other than "NO" in any case; a Row without the attribute counts as visible and
                  // an Order with no Row is stepped over. It stops once PageSize are found or
                  // NumberOfRows is passed, one past the last Order examined, hence iTo - 1.
                  iTo = iFrom;
                  int iSlab = 0;
                  while ((iSlab < Convert.ToInt32((string)ViewState["PageSize"])) && (iTo <= Convert.ToInt32((string)ViewState["NumberOfRows"])))
                  {

                    XPathNavigator existsNavigator = dataIterator.Current.SelectSingleNode(structurePath + "Row [@Order='" + iTo + "']");
                    if (existsNavigator != null)
                    {
                      if (existsNavigator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                      {
                        iSlab++;
                      }
                    }
                    iTo++;
                  }
                  iTo = iTo - 1;
                  // Hidden rows following the page are attached to it: the scan finds the next
                  // visible Order and ends the page just before it, or at NumberOfRows if none is
                  // left. Example: Orders 1 to 6, PageSize 2, Order 3 hidden; the walk stops at 2,
                  // the next visible row is 4, so iTo becomes 3.
                  int iFirstEmptyRow = iTo + 1;

                  if (iFirstEmptyRow <= Convert.ToInt32((string)ViewState["NumberOfRows"]))
                  {
                    bool flgFound = false;
                    for (; iFirstEmptyRow <= Convert.ToInt32((string)ViewState["NumberOfRows"]); iFirstEmptyRow++)
                    {
                      XPathNavigator existsNavigator = dataIterator.Current.SelectSingleNode(structurePath + "Row [@Order='" + iFirstEmptyRow + "']");
                      if (existsNavigator != null)
                      {
                        if (existsNavigator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                        {
                          flgFound = true;
                          break;
                        }
                      }
                    }

                    if (flgFound || iFirstEmptyRow > Convert.ToInt32((string)ViewState["NumberOfRows"]))
                      iTo = iFirstEmptyRow - 1;
                  }
                }
                else
                {
                  // Without iterators every Order from 1 to NumberOfRows is in range.
                  iTo = Convert.ToInt32((string)ViewState["NumberOfRows"]);
                }
              }
              #endregion
              #region From = "" || "DragDrop"
              else if (From == "" || From == "DragDrop")
              {
                // An empty From or a drag-drop redraws the Order range of the last render, so
                // StartPosition and EndPosition must already hold ints saved by an earlier render.
                iFrom = (int)ViewState["StartPosition"];
                iTo = (int)ViewState["EndPosition"];
              }
              #endregion
              #region From = "Next"
              else if (From == "Next")
              {
                // Next begins right after the previous page's last Order and applies the same
                // forward walk and trailing-hidden-row rule as the first page.
                iFrom = (int)ViewState["EndPosition"] + 1;
                iTo = iFrom;
                int iSlab = 0;
                while ((iSlab < Convert.ToInt32((string)ViewState["PageSize"])) && (iTo <= Convert.ToInt32((string)ViewState["NumberOfRows"])))
                {
                  XPathNavigator existsNavigator = dataIterator.Current.SelectSingleNode(structurePath + "Row [@Order='" + iTo + "']");
                  if (existsNavigator != null)
                  {
                    if (existsNavigator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                    {
                      iSlab++;
                    }
                  }
                  iTo++;
                }
                iTo = iTo - 1;
                int iFirstEmptyRow = iTo + 1;

                if (iFirstEmptyRow <= Convert.ToInt32((string)ViewState["NumberOfRows"]))
                {
                  bool flgFound = false;
                  for (; iFirstEmptyRow <= Convert.ToInt32((string)ViewState["NumberOfRows"]); iFirstEmptyRow++)
                  {
                    XPathNavigator existsNavigator = dataIterator.Current.SelectSingleNode(structurePath + "Row [@Order='" + iFirstEmptyRow + "']");
                    if (existsNavigator != null)
                    {
                      if (existsNavigator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                      {
                        flgFound = true;
                        break;
                      }
                    }
                  }

                  if (flgFound || iFirstEmptyRow > Convert.ToInt32((string)ViewState["NumberOfRows"]))
                    iTo = iFirstEmptyRow - 1;
                }
              }
              #endregion
              #region From = "Previous"
              else if (From == "Previous")
              {
                // The previous page ends just before the first Order shown before, and the walk
                // moves back until PageSize visible rows are counted. Like the Last walk, it steps
                // over an Order with no Row.
                iTo = (int)ViewState["StartPosition"] - 1;
                iFrom = iTo;
                int iSlab = 0;
                while ((iSlab < Convert.ToInt32((string)ViewState["PageSize"])) && (iFrom >= 1))
                {
                  XPathNavigator existsNavigator = dataIterator.Current.SelectSingleNode(structurePath + "Row [@Order='" + iFrom + "']");
                  if (existsNavigator != null)
                  {
                    if (existsNavigator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                    {
                      iSlab++;
                    }
                  }
                  iFrom--;
                }
                // The walk leaves iFrom one below the last Order it examined, so it is stepped
                // back up.
                iFrom++;

                // If no visible row lies before the new page, iFrom drops to 1 so leading hidden
                // rows belong to the first page. Example: StartPosition 5, PageSize 2, Orders 1
                // and 2 hidden, 3 and 4 visible; the walk gives 3 to 4, the scan from 2 reaches 0,
                // and iFrom becomes 1. When iFrom is already 1 the scan is skipped.
                int iFirstFilledRow = iFrom - 1;
                if (iFirstFilledRow >= 1)
                {
                  for (; iFirstFilledRow >= 1; )
                  {
                    XPathNavigator existsNavigator = dataIterator.Current.SelectSingleNode(structurePath + "Row [@Order='" + iFirstFilledRow + "']");
                    if (existsNavigator != null)
                    {
                      if (existsNavigator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                        break;
                    }
                    iFirstFilledRow--;
                  }
                  if (iFirstFilledRow == 0)
                    iFrom = 1;
                }
              }
              #endregion
              #region  From = "Last"
              else if (From == "Last")
              {
                // Hidden rows are counted as in the LAST case above, through the
                // DisplayStatus='No' match and a positive Order.
                XPathNodeIterator emptyIterator = dataIterator.Current.Select(structurePath + "Row [@DisplayStatus='No']");
                int iOrder = 0;
                int iHiddenRows = 0;
                while (emptyIterator.MoveNext())
                {
                  iOrder = -1;
                  iOrder = Convert.ToInt32(emptyIterator.Current.GetAttribute("Order", ""));
                  if (iOrder > 0)
                    iHiddenRows += 1;
                }
               
                int iRealRows = 0;
                iRealRows = Convert.ToInt32((string)ViewState["NumberOfRows"]) - iHiddenRows;
                int iEmptyRowCount = 0;
                // Example: 25 rows, 3 hidden, PageSize 10 gives 22 visible rows and 22 % 10 = 2,
                // so the last page shows 2 visible rows; with 20 visible rows the remainder is 0
                // and a full page of 10 is shown instead.
                iEmptyRowCount = iRealRows % Convert.ToInt32((string)ViewState["PageSize"]);
                if (iEmptyRowCount == 0)
                  iEmptyRowCount = Convert.ToInt32((string)ViewState["PageSize"]);

                iTo = Convert.ToInt32((string)ViewState["NumberOfRows"]);
                iFrom = iTo;
                // Walks back from the final Order until that many visible rows are counted,
                // stepping over hidden rows and missing Orders and stopping at Order 1. With 25
                // Orders, 24 and 25 hidden and 2 rows wanted: 25 and 24 are skipped, 23 and 22
                // counted, iFrom ends at 21 and the increment after the loop makes it 22.
                for (int i = 0; i < iEmptyRowCount && iFrom >= 1; )
                {
                  XPathNavigator lastRowNavigator = dataIterator.Current.SelectSingleNode(structurePath + "Row [@Order='" + iFrom + "']");
                  if (lastRowNavigator != null)
                  {
                    if (lastRowNavigator.GetAttribute("DisplayStatus", "").ToUpper() != "NO")
                    {
                      i++;
                    }
                  }
                  iFrom -= 1;
                }
                iFrom += 1;
              }

              #endregion
              // iTempRows, the hidden-row count used for the visible positions, is counted the
              // same way but only on a first GET or source change and cached in
              // ViewState["TempRows"]; other postbacks reuse the cached count.
              XPathNodeIterator emptyIterator1 = dataIterator.Current.Select(structurePath + "Row [@DisplayStatus='No']");

              int iOrder1 = 0;
              if (!Page.IsPostBack || SourceChange)
              {
                while (emptyIterator1.MoveNext())
                {
                  iOrder1 = -1;
                  iOrder1 = Convert.ToInt32(emptyIterator1.Current.GetAttribute("Order", ""));
                  if (iOrder1 > 0)
                    iTempRows += 1;
                }
                ViewState["TempRows"] = iTempRows;
              }
              else
              {
                iTempRows = (int)ViewState["TempRows"];
              }

              #region  Set Control Logic
              // Visible-row positions for the position text. No visible rows gives 0 to 0. Page 1
              // runs from 1 to PageSize, or to the visible count when fewer, and without iterators
              // to the visible count. Later pages run from (CurrentPage - 1) * PageSize + 1 to
              // CurrentPage * PageSize cut to the visible count: 22 visible rows on page 3 at 10
              // per page give 21 to 22.
              if ((Convert.ToInt32((string)ViewState["NumberOfRows"]) - iTempRows) == 0)
              {
                iStartPosition = 0;
                iEndPosition = 0;
              }
              else
              {
                if (CurrentPage == 1)
                {
                  iStartPosition = 1;
                  if (EnableIterators)
                  {
                    if ((Convert.ToInt32((string)ViewState["NumberOfRows"]) - iTempRows) >= Convert.ToInt32((string)ViewState["PageSize"]))
                    {
                      iEndPosition = Convert.ToInt32((string)ViewState["PageSize"]);
                    }
                    else
                    {
                      iEndPosition = Convert.ToInt32((string)ViewState["NumberOfRows"]) - iTempRows;
                    }
                  }
                  else
                  {
                    iEndPosition = (Convert.ToInt32((string)ViewState["NumberOfRows"]) - iTempRows);
                  }
                }
                else
                {
                  if (((CurrentPage * Convert.ToInt32((string)ViewState["PageSize"]))) <= Convert.ToInt32((string)ViewState["NumberOfRows"]) - iTempRows)
                  {
                    iEndPosition = CurrentPage * Convert.ToInt32((string)ViewState["PageSize"]);
                  }
                  else
                  {
                    iEndPosition = Convert.ToInt32((string)ViewState["NumberOfRows"]) - iTempRows;
                  }
                  iStartPosition = (CurrentPage * Convert.ToInt32((string)ViewState["PageSize"])) - Convert.ToInt32((string)ViewState["PageSize"]) + 1;
                }
              }
              // IteratorsFrom and IteratorsTo hold the visible positions; StartPosition and
              // EndPosition hold the Order range that Next, Previous, DragDrop and an empty From
              // start from on the next request.
              ViewState["IteratorsFrom"] = iStartPosition;
              ViewState["IteratorsTo"] = iEndPosition;
              ViewState["StartPosition"] = iFrom;
              ViewState["EndPosition"] = iTo;
              // On a first GET the previous range is the same as the current one.
              if (!Page.IsPostBack)
              {
                ViewState["PrevStartPosition"] = iFrom;
                ViewState["PrevEndPosition"] = iTo;
              }

              // These overrides run in order, so the last one that matches wins: reaching the
              // final Order by Next disables Next and Last, reaching Order 1 by Previous disables
              // First and Previous, and a page with no visible rows disables all four.
              if ((From == "Next" && iTo == Convert.ToInt32((string)ViewState["NumberOfRows"])))
              {
                ToDisable = "NextLast";
                ViewState["ToDisable"] = "NextLast";
              }
              if ((From == "Previous" && iFrom == 1))
              {
                ToDisable = "FirstPrevious";
                ViewState["ToDisable"] = "FirstPrevious";
              }
              if (iEndPosition == 0)
              {
                ToDisable = "All";
                ViewState["ToDisable"] = "All";
              }
              #endregion

              
              #region Render Iterator Navigation
              // Upper navigation bar: a right-aligned cell with First, Previous, the localized
              // position text, Next and Last separated by "| ". A disabled link is drawn as a
              // DisabledSmallLink span with the same text.
              if (EnableIterators)
              {
                hiddenInputBuilder.Append("<tr>");
                hiddenInputBuilder.Append("<td class=\"" + cssIteratorsBackground + "\" >");
                hiddenInputBuilder.Append("<table style=\"width:100%; \" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">");
                hiddenInputBuilder.Append("<tr>");
                hiddenInputBuilder.Append("<td>");
                hiddenInputBuilder.Append("<img src=\"" + "/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif");
                hiddenInputBuilder.Append("\" style=\"width:40px; height:1px;\"   alt=\"\" />");
                hiddenInputBuilder.Append("</td>");
                hiddenInputBuilder.Append("<td align=\"right\" class=\"" + cssIterators + "\">");

                // First and Previous are disabled for FirstPrevious and All; Next and Last,
                // further down, for NextLast and All.
                if (ToDisable == "FirstPrevious" || ToDisable == "All")
                {
                  hiddenInputBuilder.AppendFormat("<span class='DisabledSmallLink'>{0}</span>", FirstIteratorText);
                }
                else
                {

                  // With selection across pages the link calls the client function
                  // ListIteratorPostBack with the hidden button's UniqueID, "0", the selection
                  // prefix SelectionName_ID_ and the ID; otherwise it calls __doPostBack with the
                  // hidden button's UniqueID as the event target.
                  if (this.AcrossPageSelection)
                  {
                    hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", FirstIteratorText, "javascript:ListIteratorPostBack('" + Hidden_FirstBtn.UniqueID + "','0','" + this.SelectionName + "_" + this.ID + "_','" + this.ID + "');", cssIterators);
                  }
                  else
                  {
                    hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", FirstIteratorText, "javascript:__doPostBack('" + Hidden_FirstBtn.UniqueID + "','');", cssIterators);
                  }
                }

                hiddenInputBuilder.Append("| ");
                // The builder still holds the row-count fields, scroll div and table opening from
                // above, so they are flushed here together with the First link.
                ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);



                if (ToDisable == "FirstPrevious" || ToDisable == "All")
                {
                  hiddenInputBuilder.AppendFormat("<span class='DisabledSmallLink'>{0}</span>", PreviousIteratorText);
                }
                else
                {

                  if (this.AcrossPageSelection)
                  {
                    hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", PreviousIteratorText, "javascript:ListIteratorPostBack('" + Hidden_PreviousBtn.UniqueID + "','0','" + this.SelectionName + "_" + this.ID + "_','" + this.ID + "');", cssIterators);
                  }
                  else
                  {

                    hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", PreviousIteratorText, "javascript:__doPostBack('" + Hidden_PreviousBtn.UniqueID + "','');", cssIterators);
                  }

                }
                hiddenInputBuilder.Append("| ");

                // The position text comes from the ListControl_Iterators resource, given ITERFROM,
                // ITERTO and NUMBEROFROWS; NUMBEROFROWS is the visible count, NumberOfRows minus
                // hidden rows, e.g. 22 for 25 rows with 3 hidden.
                StringDictionary strValues = new StringDictionary();
                strValues.Add("ITERFROM", iStartPosition.ToString());
                strValues.Add("ITERTO", iEndPosition.ToString());
                strValues.Add("NUMBEROFROWS", (Convert.ToInt32((string)ViewState["NumberOfRows"]) - iTempRows).ToString());
                hiddenInputBuilder.Append(Localization.GetString("ALResource", TenantName, "ListControl_Iterators", strValues));
                hiddenInputBuilder.Append(" | ");
                ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);


                if (ToDisable == "NextLast" || ToDisable == "All")
                {
                  hiddenInputBuilder.AppendFormat("<span class='DisabledSmallLink'>{0}</span>", NextIteratorText);
                }
                else
                {

                  if (this.AcrossPageSelection)
                  {
                    hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", NextIteratorText, "javascript:ListIteratorPostBack('" + Hidden_NextBtn.UniqueID + "','0','" + this.SelectionName + "_" + this.ID + "_','" + this.ID + "');", cssIterators);
                  }
                  else
                  {
                    hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", NextIteratorText, "javascript:__doPostBack('" + Hidden_NextBtn.UniqueID + "','');", cssIterators);
                  }
                }
                
                hiddenInputBuilder.Append("| ");
                ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);


                if (ToDisable == "NextLast" || ToDisable == "All")
                {
                  hiddenInputBuilder.AppendFormat("<span class='DisabledSmallLink'>{0}</span>", LastIteratorText);
                }
                else
                {
                  if (this.AcrossPageSelection)
                  {
                    hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", LastIteratorText, "javascript:ListIteratorPostBack('" + Hidden_LastBtn.UniqueID + "','0','" + this.SelectionName + "_" + this.ID + "_','" + this.ID + "');", cssIterators);
                  }
                  else
                  {
                    hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", LastIteratorText, "javascript:__doPostBack('" + Hidden_LastBtn.UniqueID + "','');", cssIterators);
                  }
                }
                hiddenInputBuilder.Append("<img src=\"" + "/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif");
                hiddenInputBuilder.Append("\" style=\"width:20px; height:1px; \" alt=\"\" />");
                hiddenInputBuilder.Append("</td>");
                hiddenInputBuilder.Append("</tr></table></td></tr>");
                ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);
              }
              else
              {
                // Without iterators the pending markup is flushed alone, so the table opening
                // still reaches ItemContainer before any rows.
                ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);
              }
              #endregion

              #region across page selection display

              // Across-page selection adds a row holding SelectedRowCountAcrossPageCtrl. Its
              // children are built only while it is empty, so a container that already has
              // controls is reused unchanged.
              if (this.AcrossPageSelection)
              {
                ItemContainer.Controls.Add(new LiteralControl("<tr><td style=\"width:100%;\">"));
                if (SelectedRowCountAcrossPageCtrl.Controls.Count == 0)
                {
                  // On postback, SelectedRecordIDs is taken from the posted Hidden_ID_SelRecIDs
                  // field and nothing is added to the container.
                  if (Page.IsPostBack)
                  {
                    this.SelectedRecordIDs = Page.Request["Hidden_" + this.ID + "_SelRecIDs"];
                  }
                  else
                  {
                    // On a first GET the count comes from the request field Hidden_ID_SelRowCount,
                    // or "0" when it is missing or empty. It is HTML-encoded in the visible span
                    // and attribute-encoded in the hidden field, as are the selected record IDs.
                    string strCount = Page.Request["Hidden_" + this.ID + "_SelRowCount"];
                    if (String.IsNullOrEmpty(strCount))
                    {
                      strCount = "0";
                    }
                    SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<span class=\"TextSmall\">&nbsp;" + Localization.GetString("ALResource", TenantName, "NoOfRowsSelected_Shared", "Number of rows selected:") + " </span>"));
                    SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<span id=\"Div_SelectedRowCountAcrossPage_" + this.ID + "\" class=\"TextSmallbold\">"));
                    SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(strCount)));
                    SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("</span>"));

                    SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<input type=\"hidden\" name=\"Hidden_" + this.ID + "_SelRowCount\" id=\"Hidden_" + this.ID + "_SelRowCount\" value=\"" + HttpUtility.HtmlAttributeEncode(strCount) + "\" />"));
                    SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<input type=\"hidden\" name=\"Hidden_" + this.ID + "_SelRecIDs\" id=\"Hidden_" + this.ID + "_SelRecIDs\" value=\"" + HttpUtility.HtmlAttributeEncode(this.SelectedRecordIDs) + "\" />"));
                  }
                }
                ItemContainer.Controls.Add(SelectedRowCountAcrossPageCtrl);
                ItemContainer.Controls.Add(new LiteralControl("</td></tr>"));
                ItemContainer.Controls.Add(new LiteralControl("<tr><td style=\"height:2px; width:100%;\"></td></tr>"));
              }
              #endregion



              // Inside a list component the m_upperIterators control gets its own row here, and
              // m_bottomIterators gets one after the body.
              if (this.UsedWithinListComponent)
              {
                ItemContainer.Controls.Add(new LiteralControl("<tr><td>"));
                ItemContainer.Controls.Add(m_upperIterators);
                ItemContainer.Controls.Add(new LiteralControl("</td></tr>"));
              }

              // The inner data table is opened only when Data has children. GridLines "No" in any
              // case gives cellspacing 0 without the BorderSecond class; any other value, empty
              // included, gives the bordered variant with cellspacing 1. An absolutely positioned
              // div named from HiddenDragDropBtn's ClientID sits before the table.
              if (dataIterator.Current.HasChildren)
              {

                if (string.Compare((string)ViewState["GridLines"], "No", true) == 0)
                {
                  hiddenInputBuilder.Append("<tr><td style=\"width:100%;\" align=\"left\" valign=\"top\"> <div id='" + HiddenDragDropBtn.ClientID + "_Div' style='position:absolute;'>  </div> <table style=\"width:100%; border:0;\" cellspacing=\"0\" cellpadding=\"3\">");
                }
                else
                {
                  hiddenInputBuilder.Append("<tr><td style=\"width:100%;\" align=\"left\" valign=\"top\" class=\"BorderSecond\"> <div id='" + HiddenDragDropBtn.ClientID + "_Div' style='position:absolute;'>       </div> <table style=\"width:100%; border:0;\" cellspacing=\"1\" cellpadding=\"3\">");
                }

                


                ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);


                // Markup from the first AdditionalHeader element is copied in as raw inner XML
                // ahead of the column headings.
                XPathNodeIterator addHeaderIterator = xPathNavigator.Select("List/AdditionalHeader");
                if (addHeaderIterator.MoveNext())
                {
                  ItemContainer.Controls.Add(new LiteralControl(addHeaderIterator.Current.InnerXml));
                }
                // RenderHeader draws the headings for rows starting at iFrom and sets bGrouping
                // and iGroupHeadingChange, which the row loop below uses as the last Order to draw
                // before the next heading.
                RenderHeader(ref aryHeaders, ref bGrouping, SourceChange, dataIterator.Current, iFrom, Convert.ToInt32((string)ViewState["GroupLevel"]), ref iGroupHeadingChange);

                ViewState["Grouping"] = bGrouping;
              }
            }
            // Rows are drawn only when Data has children.
            if (dataIterator.Current.HasChildren)
            {
              // iRowsRendered holds the last Order drawn so far; iTotalColumnCount and
              // iActualStartOrder are passed by reference and carried from one GetData call to the
              // next.
              int iRowsRendered = 0;
              bool flgAllRowsDisplayed = true;
              int startRow = iStartPosition;
              int iTotalColumnCount = 0;
              int iActualStartOrder = 1;
              // Rows are rendered one group at a time. While the next group break falls before the
              // end of the range, rows up to the break are drawn, then the next group heading. The
              // last stretch runs to iTo and closes the table.
              while (flgAllRowsDisplayed)
              {

                if (iRowsRendered < iTo)
                {
                  // Example with iFrom 1, iTo 10 and group breaks after Orders 4 and 12: the first
                  // GetData draws 1 to 4, RenderHeader opens the group starting at 5 and reports
                  // 12; 12 is not below 10, so the last call draws 5 to 10 and closes the table.
                  if (iGroupHeadingChange < iTo)
                  {
                    ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                    // Pending markup is flushed before each GetData call so that anything GetData
                    // adds follows the markup already built.
                    hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);
                    GetData(ref aryHeaders, dataIterator.Current, iFrom, iGroupHeadingChange, (string)ViewState["DataHeight"], (string)ViewState["SelectionType"], Convert.ToInt32((string)ViewState["GroupLevel"]), ref iTotalColumnCount, ref iActualStartOrder);
                    iRowsRendered = iGroupHeadingChange;
                    iFrom = iRowsRendered + 1;
                    RenderHeader(ref aryHeaders, ref bGrouping, SourceChange, dataIterator.Current, iFrom, Convert.ToInt32((string)ViewState["GroupLevel"]), ref iGroupHeadingChange);
                    ViewState["Grouping"] = bGrouping;
                  }
                  else
                  {
                    ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                    hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);
                    GetData(ref aryHeaders, dataIterator.Current, iFrom, iTo, (string)ViewState["DataHeight"], (string)ViewState["SelectionType"], Convert.ToInt32((string)ViewState["GroupLevel"]), ref iTotalColumnCount,ref  iActualStartOrder);
                    iRowsRendered = iTo;
                    // With drag-and-drop on and a non-zero end Order, a hidden drop-target row is
                    // added. It spans the headers plus one column for drag-and-drop and one more
                    // for selection unless SelectionType is NONE, e.g. 5 headers with checkboxes
                    // give colspan 7. Its mouseup calls List_mouseup with the hidden drag-drop
                    // button's UniqueID.
                    if (iRowsRendered != 0)
                    {
                      if (EnableDragDrop || EnableDoubleClickDragDrop)
                      {
                        hiddenInputBuilder.Append("<tr id='" + ClientID + "_List_dottedWindowTR_Row' style=\"display:none;\" class=\"AlternateSecondRowBar\" ");
                        hiddenInputBuilder.Append(" onmouseup=\"List_mouseup(event,'List_dottedWindowTR_Row','" + HiddenDragDropBtn.UniqueID + "','" + false + "');\" >");
                        if (((string)ViewState["SelectionType"]).ToUpper() == "NONE")
                        {
                          hiddenInputBuilder.Append("<td style=\"height:20px;vertical-align:middle;text-align:center\" colspan=\"" + (aryHeaders.Count + 1) + "\" class=\"DragDropDottedDiv\">");
                        }
                        else
                        {
                          hiddenInputBuilder.Append("<td style=\"height:20px;vertical-align:middle;text-align:center\" colspan=\"" + (aryHeaders.Count + 2) + "\" class=\"DragDropDottedDiv\">");
                        }
                        hiddenInputBuilder.Append("<img src=\"" + "/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif\" style=\"width:100%; height: 3px;\" alt=\"\" />");
                        hiddenInputBuilder.Append("&nbsp;</td></tr>");
                        ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                      }
                    }
                    hiddenInputBuilder.Append("</table></td></tr>");
                    ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
                    hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);

                    // Clearing the flag ends the loop once the closing tags are out.
                    flgAllRowsDisplayed = false;
                  }
                }
              }
              iStartPosition = startRow;
            }

            dataIterator = null;

            #region Render Iterator Navigation
            // Lower navigation bar, built like the upper one from the same ToDisable value and
            // positions, so both bars show the same state.
            if (EnableIterators)
            {
              hiddenInputBuilder.Append("<tr>");
              hiddenInputBuilder.Append("<td class=\"" + cssIteratorsBackground + "\" >");
              hiddenInputBuilder.Append("<table style=\"width:100%; \" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">");
              hiddenInputBuilder.Append("<tr>");
              hiddenInputBuilder.Append("<td>");
              hiddenInputBuilder.Append("<img src=\"" + "/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif");
              hiddenInputBuilder.Append("\" style=\"width:40px; height:1px;\"   alt=\"\" />");
              hiddenInputBuilder.Append("</td>");
              hiddenInputBuilder.Append("<td align=\"right\" class=\"" + cssIterators + "\">");

              if (ToDisable == "FirstPrevious" || ToDisable == "All")
              {
                hiddenInputBuilder.AppendFormat("<span class='DisabledSmallLink'>{0}</span>", FirstIteratorText);
              }
              else
              {

                if (this.AcrossPageSelection)
                {
                  hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", FirstIteratorText, "javascript:ListIteratorPostBack('" + Hidden_FirstBtn.UniqueID + "','0','" + this.SelectionName + "_" + this.ID + "_','" + this.ID + "');", cssIterators);
                }
                else
                {
                  hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", FirstIteratorText, "javascript:__doPostBack('" + Hidden_FirstBtn.UniqueID + "','');", cssIterators);
                }
              }

              hiddenInputBuilder.Append("| ");
              ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
              hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);

              if (ToDisable == "FirstPrevious" || ToDisable == "All")
              {
                hiddenInputBuilder.AppendFormat("<span class='DisabledSmallLink'>{0}</span>", PreviousIteratorText);
              }
              else
              {
                if (this.AcrossPageSelection)
                {
                  hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", PreviousIteratorText, "javascript:ListIteratorPostBack('" + Hidden_PreviousBtn.UniqueID + "','0','" + this.SelectionName + "_" + this.ID + "_','" + this.ID + "');", cssIterators);
                }
                else
                {
                  hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", PreviousIteratorText, "javascript:__doPostBack('" + Hidden_PreviousBtn.UniqueID + "','');", cssIterators);
                }
              }

                
              
              hiddenInputBuilder.Append("| ");

              StringDictionary strValues = new StringDictionary();
              strValues.Add("ITERFROM", iStartPosition.ToString());
              strValues.Add("ITERTO", iEndPosition.ToString());
              strValues.Add("NUMBEROFROWS", (Convert.ToInt32((string)ViewState["NumberOfRows"]) - iTempRows).ToString());
              hiddenInputBuilder.Append(Localization.GetString("ALResource", TenantName, "ListControl_Iterators", strValues));
              hiddenInputBuilder.Append(" | ");
              ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
              hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);


              if (ToDisable == "NextLast" || ToDisable == "All")
              {
                hiddenInputBuilder.AppendFormat("<span class='DisabledSmallLink'>{0}</span>", NextIteratorText);
              }
              else
              {

                if (this.AcrossPageSelection)
                {
                  hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", NextIteratorText, "javascript:ListIteratorPostBack('" + Hidden_NextBtn.UniqueID + "','0','" + this.SelectionName + "_" + this.ID + "_','" + this.ID + "');", cssIterators);
                }
                else
                {
                  hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", NextIteratorText, "javascript:__doPostBack('" + Hidden_NextBtn.UniqueID + "','');", cssIterators);
                }
                
              }

              hiddenInputBuilder.Append("| ");
              ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
              hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);


              if (ToDisable == "NextLast" || ToDisable == "All")
              {
                hiddenInputBuilder.AppendFormat("<span class='DisabledSmallLink'>{0}</span>", LastIteratorText);
              }
              else
              {
                if (this.AcrossPageSelection)
                {
                  hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", LastIteratorText, "javascript:ListIteratorPostBack('" + Hidden_LastBtn.UniqueID + "','0','" + this.SelectionName + "_" + this.ID + "_','" + this.ID + "');", cssIterators);
                }
                else
                {
                  hiddenInputBuilder.AppendFormat("<a href=\"{1}\"><span class='{2}'>{0}</span></a>", LastIteratorText, "javascript:__doPostBack('" + Hidden_LastBtn.UniqueID + "','');", cssIterators);
                }
              }
              hiddenInputBuilder.Append("<img src=\"" + "/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif");
              hiddenInputBuilder.Append("\" style=\"width:20px; height:1px; \" alt=\"\" />");
              hiddenInputBuilder.Append("</td>");
              hiddenInputBuilder.Append("</tr></table></td></tr>");
              ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
              hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);
            }
            else
            {
              ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
              hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);
            }

            if (this.UsedWithinListComponent)
            {
              ItemContainer.Controls.Add(new LiteralControl("<tr><td>"));
              ItemContainer.Controls.Add(m_bottomIterators);
              ItemContainer.Controls.Add(new LiteralControl("</td></tr>"));
            }

            #endregion
            // Closes the outer table opened before the field counts, then the scroll div if one
            // was opened.
            hiddenInputBuilder.Append("</table>");


            #region ScrollBar Code
            if (EnableScrollBar)
            {
              hiddenInputBuilder.Append("</div>");
            }
            #endregion
            // The navigator and document are let go before the slot cleanup, which needs only the
            // header list and the control arrays.
            xPathNavigator = null;
            xPathDoc = null;
            ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
            #endregion

            #region  Remove Empty controls
            // Controls in row slots past the rows shown are reset and added to this control's own
            // Controls, not ItemContainer. The slots in use number iEndPosition - iStartPosition +
            // 1: with PageSize 10 showing visible rows 21 to 22, slots 2 to 9 of each column are
            // cleared. With no visible rows both positions are 0, so slot 0 is left and slots from
            // 1 on are cleared.
            for (int i = 0; i < iEBCount; i++)
            {
              int iEmptySlabs = 0;
              iEmptySlabs = EditBoxList[i].Length;
              if ((iEndPosition - iStartPosition) + 1 < iEmptySlabs)
              {
                for (int j = (iEndPosition - iStartPosition) + 1; j < iEmptySlabs; j++)
                {
                  EditBoxList[i][j].Text = "";
                  EditBoxList[i][j].Columns = 20;
                  this.Controls.Add(EditBoxList[i][j]);
                }
              }
            }

            for (int i = 0; i < iTACount; i++)
            {
              int iEmptySlabs = 0;
              iEmptySlabs = TextAreaList[i].Length;
              if ((iEndPosition - iStartPosition) + 1 < iEmptySlabs)
              {
                for (int j = (iEndPosition - iStartPosition) + 1; j < iEmptySlabs; j++)
                {
                  TextAreaList[i][j].Text = "";
                  TextAreaList[i][j].Rows = 3;
                  TextAreaList[i][j].Columns = 22;
                  this.Controls.Add(TextAreaList[i][j]);
                }
              }
            }

            for (int i = 0; i < iCBCount; i++)
            {
              int iEmptySlabs = 0;
              iEmptySlabs = CheckBoxList[i].Length;
              if ((iEndPosition - iStartPosition) + 1 < iEmptySlabs)
              {
                for (int j = (iEndPosition - iStartPosition) + 1; j < iEmptySlabs; j++)
                {
                  // Check boxes and radio buttons are unchecked and lose their CSS class.
                  CheckBoxList[i][j].Checked = false;
                  CheckBoxList[i][j].CssClass = "";
                  this.Controls.Add(CheckBoxList[i][j]);
                }
              }
            }

            for (int i = 0; i < iRBtnCount; i++)
            {
              int iEmptySlabs = 0;
              iEmptySlabs = RadioButtonList[i].Length;
              if ((iEndPosition - iStartPosition) + 1 < iEmptySlabs)
              {
                for (int j = (iEndPosition - iStartPosition) + 1; j < iEmptySlabs; j++)
                {
                  RadioButtonList[i][j].Checked = false;
                  RadioButtonList[i][j].CssClass = "";
                  this.Controls.Add(RadioButtonList[i][j]);
                }
              }
            }

            for (int i = 0; i < iJCalCount; i++)
            {
              int iEmptySlabs = 0;
              iEmptySlabs = JCalList[i].Length;
              if ((iEndPosition - iStartPosition) + 1 < iEmptySlabs)
              {
                for (int j = (iEndPosition - iStartPosition) + 1; j < iEmptySlabs; j++)
                {
                  // Both the shown text and the HiddenText of each calendar are blanked.
                  JCalList[i][j].Text = "";
                  JCalList[i][j].HiddenText = "";
                  this.Controls.Add(JCalList[i][j]);
                }
              }
            }

            for (int i = 0; i < iFUCount; i++)
            {
              int iEmptySlabs = 0;
              iEmptySlabs = FUComponent[i].Length;
              if ((iEndPosition - iStartPosition) + 1 < iEmptySlabs)
              {
                for (int j = (iEndPosition - iStartPosition) + 1; j < iEmptySlabs; j++)
                {
                  // File upload components are reset by clearing their InputXML.
                  FUComponent[i][j].InputXML = "";
                  this.Controls.Add(FUComponent[i][j]);
                }
              }
            }

            // Each unused drop-down gets its column's options. The matching header is found by
            // counting editable DropDownList headers from -1 until the count equals i; headers
            // DropDownList (read-only), EditBox, DropDownList, DropDownList with i = 1 map to
            // header index 3. After a match iVisibleDDLs is no longer -1, so later row slots of
            // the same column reuse it.
            int iColumnNoForDDL = -1;
            int iVisibleDDLs = -1;
            for (int i = 0; i < iDDLCount; i++)
            {
              int iEmptySlabs = 0;
              iEmptySlabs = DDLList[i].Length;
              if ((iEndPosition - iStartPosition) + 1 < iEmptySlabs)
              {
                iColumnNoForDDL = -1;
                iVisibleDDLs = -1;
                for (int j = (iEndPosition - iStartPosition) + 1; j < iEmptySlabs; j++)
                {
                  if (iVisibleDDLs == -1)
                  {
                    for (int col = 0; col < aryHeaders.Count; col++)
                    {
                      if (String.Compare(aryHeaders[col].UIType, "DROPDOWNLIST", true) == 0)
                      {
                        if (!aryHeaders[col].IsReadOnly)
                          iVisibleDDLs = iVisibleDDLs + 1;
                      }
                      if (iVisibleDDLs == i)
                      {
                        iColumnNoForDDL = col;
                        break;
                      }
                    }
                  }
                  if (iColumnNoForDDL != -1)
                  {
                    // Options are copied from the header's ListItems, text and value, when it has
                    // any; each slot gets its own new ListItem objects.
                    if (aryHeaders[iColumnNoForDDL].ListItems != null)
                    {
                      for (int x = 0; x < aryHeaders[iColumnNoForDDL].ListItems.Count; x++)
                      {
                        ListItem temp = new ListItem();
                        temp.Text = aryHeaders[iColumnNoForDDL].ListItems[x].ItemText;
                        temp.Value = aryHeaders[iColumnNoForDDL].ListItems[x].ItemValue;
                        DDLList[i][j].Items.Add(temp);
                      }
                    }
                  }
                  this.Controls.Add(DDLList[i][j]);
                }
              }
            }

            // Button slots have their text cleared through the LinkButton type.
            for (int i = 0; i < iBtnCount; i++)
            {
              int iEmptySlabs = 0;
              iEmptySlabs = ALButtonList[i].Length;
              if ((iEndPosition - iStartPosition) + 1 < iEmptySlabs)
              {
                for (int j = (iEndPosition - iStartPosition) + 1; j < iEmptySlabs; j++)
                {
                  ((LinkButton)ALButtonList[i][j]).Text = "";
                  this.Controls.Add(ALButtonList[i][j]);
                }
              }
            }
            #endregion

            #region Preselected Record IDS Refresh
            // With across-page selection a hidden PreSelRecIDs field is added to the selection
            // container, attribute-encoded, holding the current text of sbPreSelectedRecordIDs,
            // which this method resets at its start.
            if (this.AcrossPageSelection)
            {
              if (sbPreSelectedRecordIDs == null)
              {
                SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<input type=\"hidden\" name=\"Hidden_" + this.ID + "_PreSelRecIDs\" id=\"Hidden_" + this.ID + "_PreSelRecIDs\" value=\"\" />"));
              }
              else
              {
                SelectedRowCountAcrossPageCtrl.Controls.Add(new LiteralControl("<input type=\"hidden\" name=\"Hidden_" + this.ID + "_PreSelRecIDs\" id=\"Hidden_" + this.ID + "_PreSelRecIDs\" value=\"" + HttpUtility.HtmlAttributeEncode(sbPreSelectedRecordIDs.ToString()) + "\" />"));
              }
            }
            #endregion
          }
          else
          {
            
            #region Header Info
            // With no rows the header is still read so the column headings can be drawn above the
            // message; SelectionEvent and SelectionJavascript are not read on this path.
            if ((Page != null && !Page.IsPostBack) || SourceChange)
            {
              XPathNodeIterator headerIterator = xPathNavigator.Select("List/Header");
              if (headerIterator.MoveNext() && headerIterator.Current.HasChildren)
              {
                GetHeaderInfo(headerIterator.Current, ref aryHeaders);
                ViewState["HeaderInfo"] = aryHeaders;
                ViewState["SelectionType"] = headerIterator.Current.GetAttribute("SelectionType", "");
                if (string.IsNullOrEmpty(headerIterator.Current.GetAttribute("RowSelectionValign", "")))
                {
                  ViewState["RowSelectionValign"] = "middle";
                }
                else
                {
                  ViewState["RowSelectionValign"] = headerIterator.Current.GetAttribute("RowSelectionValign", "");
                }
                if (string.IsNullOrEmpty(SelectionName) || String.Compare(SelectionName, "CB_DEFLIST", true) == 0)
                {
                  ViewState["SelectionName"] = headerIterator.Current.GetAttribute("SelectionName", "");
                }

                ViewState["SelectAll"] = headerIterator.Current.GetAttribute("SelectAll", "");
                ViewState["DisplayHeader"] = headerIterator.Current.GetAttribute("DisplayHeader", "");
                
              }
              headerIterator = null;
            }
            else
            {
              aryHeaders = (List<Header>)ViewState["HeaderInfo"];
            }
            #endregion

            #region Section Heading Title
            if (SectionHeading.ToUpper() == "SQUARE BLANK SECTION CONTROL")
            {
              SectionHeading = (string)ViewState["ListName"];
            }
            else if (SectionHeading.ToUpper() == "NAME OF THE LIST.")
            {
              SectionHeading = (string)ViewState["ListName"];
            }
            #endregion

            #region CSS CHECK
            if (cssHeadingTitle == string.Empty || cssHeadingTitle == "" || cssHeadingTitle == null)
            {
              cssHeadingTitle = "TextMainTitle";
            }
            #endregion

            // On this path the facet fields follow the heading and CSS checks, and the scroll div
            // has no onscroll handler.
            PrepareHiddenInputForFacetSeries(ref hiddenInputBuilder);
            #region Scroll Bar Code
            if (EnableScrollBar)
            {
              hiddenInputBuilder.Append("<div id=\"ScollableDiv_" + ClientID + "\" style=\" width:" + ScrollWidth + ";height:" + ScrollHeight + "; overflow:auto; \">");
            }
            #endregion
            hiddenInputBuilder.Append("<table style=\"width:" + SectionWidth + "; border:0;\" cellpadding=\"0\" cellspacing=\"0\">");

            #region HEADER
            int pagingRowCount = 0;
            bool bGrouping = true;
            if (string.Compare((string)ViewState["GridLines"], "No", true) == 0)
            {
              hiddenInputBuilder.Append("<tr><td style=\"width:100%;\" align=\"left\" valign=\"top\"><table style=\"width:100%; border:0;\" cellspacing=\"0\" cellpadding=\"3\">");
            }
            else
            {
              hiddenInputBuilder.Append("<tr><td style=\"width:100%;\" align=\"left\" valign=\"top\" class=\"BorderSecond\"><table style=\"width:100%; border:0;\" cellspacing=\"1\" cellpadding=\"3\">");
            }

            ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
            hiddenInputBuilder.Remove(0, hiddenInputBuilder.Length);


            XPathNodeIterator addHeaderIterator = xPathNavigator.Select("List/AdditionalHeader");
            if (addHeaderIterator.MoveNext())
            {
              ItemContainer.Controls.Add(new LiteralControl(addHeaderIterator.Current.InnerXml));
            }
            
            // RenderHeader is given no data navigator, start Order -1 and group level 1, since
            // there are no rows to group.
            RenderHeader(ref aryHeaders, ref bGrouping, SourceChange, null, -1, 1, ref pagingRowCount);

            // The message row spans every column: the header count, plus one when SelectionType is
            // not NONE and one more when drag-and-drop or double-click drag-drop is on; 4 headers
            // with checkboxes and drag-drop give colspan 6.
            hiddenInputBuilder.Append("<tr class=\"" + cssHeaderRow + "\" >");

            if (((string)ViewState["SelectionType"]).ToUpper() == "NONE")
            {
              if (!EnableDragDrop && !EnableDoubleClickDragDrop)
              {
                hiddenInputBuilder.Append("<td style=\"width:100%;\" colspan=\"" + aryHeaders.Count + "\">");
              }
              else
              {
                hiddenInputBuilder.Append("<td style=\"width:100%;\" colspan=\"" + (aryHeaders.Count + 1) + "\">");
              }
            }
            else
            {
              if (!EnableDragDrop && !EnableDoubleClickDragDrop)
              {
                hiddenInputBuilder.Append("<td style=\"width:100%;\" colspan=\"" + (aryHeaders.Count + 1) + "\">");
              }
              else
              {
                hiddenInputBuilder.Append("<td style=\"width:100%;\" colspan=\"" + (aryHeaders.Count + 2) + "\">");
              }
            }

            hiddenInputBuilder.Append("<img src=\"" + "/" + TenantName + "/App_Themes/" + ThemeName + "/images/spacer.gif");
            hiddenInputBuilder.Append("\" style=\"width:10px; height:1px;\"   alt=\"\" />");
            // The localized error message passes through
            // ALSpecialCharHandling.TrimAndReplaceSpecialChars before it is written into the cell.
            hiddenInputBuilder.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars((string)ViewState["ErrorMessage"]));
            hiddenInputBuilder.Append("</td></tr>");
            hiddenInputBuilder.Append("</table></td></tr>");
            hiddenInputBuilder.Append("</table>");

            if (EnableScrollBar)
            {
              hiddenInputBuilder.Append("</div>");
            }

            ItemContainer.Controls.Add(new LiteralControl(hiddenInputBuilder.ToString()));
            // Grouping is recorded as true for the empty list.
            ViewState["Grouping"] = true;
            xPathNavigator = null;
            xPathDoc = null;
            #endregion
          }

        }
        #endregion
        #region  ActionBar
        // The action bar is built after the list from ViewState["ActionBarXML"], parsed like the
        // source: a path with the tenant placeholder replaced when ActionBarXMLType is XMLPath,
        // otherwise inline text. An empty or null value adds no action bar.
        if ((string)ViewState["ActionBarXML"] != string.Empty && (string)ViewState["ActionBarXML"] != null)
        {
          XPathDocument actionBarDoc = null; 

          if (this.ActionBarXMLType == SourceType.XMLPath)
          {
            using (XmlReader xmlReader = XmlReader.Create(((string)ViewState["ActionBarXML"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"), new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Parse }))
            {
              actionBarDoc = new XPathDocument(xmlReader);
            }
          }
          else
          {
            StringReader strReader = new StringReader((string)ViewState["ActionBarXML"]);
            actionBarDoc = new XPathDocument(XmlReader.Create(strReader, new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Parse }));
          }

          XPathNavigator xPathNavigator = actionBarDoc.CreateNavigator();
          // AddActionBar receives a navigator positioned at the action bar document's root.
          AddActionBar(xPathNavigator);
        }
        #endregion

      }

  }
}
