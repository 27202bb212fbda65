#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

#endregion

namespace Welbeza.CustomControls
{
    public partial class ListControl : SquareBlankSection
    {
#if false // repeat: SourceType is built from ListControl.Declarations.cs
        public enum SourceType
        {
            XMLPath,
            XMLString
        }
#endif

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public string XSLTPath
        {
            get
            {
                object path = ViewState ["XSLTPath"];
                if (path != null)
                {
                    return (string) path;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState ["XSLTPath"] = value.Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\");
            }
        }

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public bool EnableDragDrop
        {
            get
            {
                if (ViewState ["EnableDragDrop"] != null)
                {
                    return Convert.ToBoolean(ViewState ["EnableDragDrop"]);
                }
                return false;
            }
            set
            {
                ViewState ["EnableDragDrop"] = value;
            }
        }

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public bool EnableColumnDragDrop
        {
            get
            {
                if (ViewState ["EnableColumnDragDrop"] != null)
                {
                    return Convert.ToBoolean(ViewState ["EnableColumnDragDrop"]);
                }
                return false;
            }
            set
            {
                ViewState ["EnableColumnDragDrop"] = value;
            }
        }

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public bool EnableDoubleClickDragDrop
        {
            get
            {
                if (ViewState ["EnableDoubleClickDragDrop"] != null)
                {
                    return Convert.ToBoolean(ViewState ["EnableDoubleClickDragDrop"]);
                }
                return false;
            }
            set
            {
                ViewState ["EnableDoubleClickDragDrop"] = value;
            }
        }

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public bool EventOccurred
        {
            get
            {
                return m_EventOccurred;
            }
            set
            {
                m_EventOccurred = value;
            }
        }

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public SourceType ActionBarXMLType
        {
            get
            {
                object type = ViewState ["ActionBarXMLType"];
                if (type != null)
                {
                    return (SourceType) type;
                }
                else
                {
                    return SourceType.XMLPath;
                }
            }
            set
            {
                if ((value < SourceType.XMLPath) || (value > SourceType.InnerXML))
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                ViewState ["ActionBarXMLType"] = value;
            }
        }

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public string ActionBarXML
        {
            get
            {
                object path = ViewState ["ActionBarXML"];
                if (path != null)
                {
                    return (string) ViewState ["ActionBarXML"];
                }
                return string.Empty;
            }
            set
            {
                ViewState ["ActionBarXML"] = value;
            }
        }

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public bool HandleDragDrop
        {
            get
            {
                if (ViewState ["HandleDragDrop"] != null)
                {
                    return Convert.ToBoolean(ViewState ["HandleDragDrop"]);
                }
                return true;
            }
            set
            {
                ViewState ["HandleDragDrop"] = value;
            }
        }

        public string LoadDigitalAssetJavaScriptfunction
        {
            get
            {
                return ("List_LoadDigitalAsset('" + ClientID + "')");
            }
        }

        public int SourceOrder
        {
            get
            {
                return m_SourceOrder;
            }
        }

        public int DestinationOrder
        {
            get
            {
                return (m_DestinationOrder);
            }
        }

        public string DragDropType
        {
            get
            {
                return (m_DragDropType);
            }
        }

        [Bindable (true), Category ("Appearance"), DefaultValue (""), Localizable (true)]
        public string SelectionName
        {
            get
            {
                object path = ViewState ["SelectionName"];
                if (path != null)
                {
                    return (string) ViewState ["SelectionName"];
                }
                return string.Empty;
            }
            set
            {
                ViewState ["SelectionName"] = value;
            }
        }

        public bool UseProvidedSelectionNameOnly
        {
            get
            {
                object value = ViewState ["UseProvidedSelectionNameOnly"];
                return value != null && Convert.ToBoolean(value);
            }
            set
            {
                ViewState ["UseProvidedSelectionNameOnly"] = value;
            }
        }

        public ulong NumberOfRows
        {
            get {
                try
                {
                    object numberOfRows = ViewState ["NumberOfRows"];
                    if (numberOfRows != null)
                    {
                        ulong rows = 0;
                        if (!ulong.TryParse(numberOfRows.ToString(), out rows)) {
                            return 0;
                        }
                        return rows;
                    }
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public bool IsDynamicList
        {
            get
            {
                object value = ViewState ["IsDynamicList"];
                return value != null && Convert.ToBoolean(value);
            }
            set
            {
                ViewState ["IsDynamicList"] = value;
            }
        }

        public bool UsedWithinListComponent {
            get {
                if (ViewState["UsedWithinListComponent"] != null)
                {
                    return Convert.ToBoolean(ViewState["UsedWithinListComponent"]);
                }
                return false;
            }
            set {
                ViewState ["UsedWithinListComponent"] = value; 
            }
        }

        public string MovingColumnName
        {
            get
            {
                object path = ViewState ["MovingColumnName"];
                if (path != null)
                {
                    return (string) ViewState ["MovingColumnName"];
                }
                return string.Empty;
            }
            set
            {
                ViewState ["MovingColumnName"] = value;
            }
        }

        protected Control UpperIterators
        {
            get
            {
                return (m_upperIterators);
            }
        }

        protected Control BottomIterators
        {
            get
            {
                return (m_bottomIterators);
            }
        }

        protected int IteratorsFrom
        {
            get
            {
                if (ViewState ["IteratorsFrom"] != null)
                {
                    return Convert.ToInt32(ViewState ["IteratorsFrom"]);
                }
                return 0;
            }
        }

        protected int IteratorsTo
        {
            get
            {
                if (ViewState ["IteratorsTo"] != null)
                {
                    return Convert.ToInt32(ViewState ["IteratorsTo"]);
                }
                return 0;
            }
        }

        public string UpdatedSource
        {
            set
            {
                ViewState ["Source"] = value;
                SetListAttributes();
            }
        }

        public string ValidationJavaScriptFunction
        {
            get
            {
                return PrepareJavascriptFunction();
            }
        }

        #region Event Handler Signatures

#if false // repeat: the event delegates are built from ListControl.Declarations.cs
        public delegate void AddRowsEventHandler(object sender);

        public delegate void CopyRowsEventHandler(object sender, string sSelectedRecordsID);

        public delegate void DeleteRowsEventHandler(object sender, string sSelectedRecordsID);

        public delegate void UpdateSourceDocEventHandler(object sender, string sDocumentID, string sUpdatedFilePath);

        public delegate void UpdateAssetEventHandler(object sender, string sDocumentID, string sViewPermission, string sUpdatedFilePath);

        public delegate void SortColumnEventHandler(object sender, string p_columnName, string p_dataType,
                                                          string p_sortOrder);
#endif

        #endregion

        #region Event Handlers

        public event AddRowsEventHandler onAddRowsClick
        {
            add { AddRowsClickHandlers += value; }
            remove { AddRowsClickHandlers -= value; }
        }

        public event CopyRowsEventHandler onCopyRowsClick
        {
            add { CopyRowsClickHandlers += value; }
            remove { CopyRowsClickHandlers -= value; }
        }

        public event DeleteRowsEventHandler onDeleteRowsClick
        {
            add { DeleteRowsClickHandlers += value; }
            remove { DeleteRowsClickHandlers -= value; }
        }

        public event UpdateSourceDocEventHandler onImportFromXlsDone
        {
            add { ImportFromXlsDoneHandlers += value; }
            remove { ImportFromXlsDoneHandlers -= value; }
        }

        public event UpdateSourceDocEventHandler onEditDone
        {
            add { EditDoneHandlers += value; }
            remove { EditDoneHandlers -= value; }
        }

        public event UpdateAssetEventHandler onManageAssetDone
        {
            add { ManageAssetDoneHandlers += value; }
            remove { ManageAssetDoneHandlers -= value; }
        }

        public event SortColumnEventHandler onSortColumnClick
        {
            add { SortColumnClickHandlers += value; }
            remove { SortColumnClickHandlers -= value; }
        }

        #endregion



        #region  DragDrop events

        [Category ("Action"), Description ("Raised when the user does row dragdrop")]
        public event EventHandler RowDragDrop
        {
            add
            {
                Events.AddHandler (EventRowDragDrop, value);
            }
            remove
            {
                Events.RemoveHandler (EventRowDragDrop, value);
            }
        }

        [Category ("Action"), Description ("Raised when the user does column dragdrop")]
        public event EventHandler ColumnDragDrop
        {
            add
            {
                Events.AddHandler (EventColumnDragDrop, value);
            }
            remove
            {
                Events.RemoveHandler (EventColumnDragDrop, value);
            }
        }


        private void List_DragDrop (object sender, EventArgs e)
        {
            if (DragDropType.ToUpper() == "ROW")
            {
                OnRowDragDrop (EventArgs.Empty);
            }
            else if (DragDropType.ToUpper() == "COLUMN")
            {
                OnColumnDragDrop (EventArgs.Empty);
            }
        }

        protected virtual void OnRowDragDrop (EventArgs e)
        {
            var handler = (EventHandler) Events [EventRowDragDrop];
            if (handler != null)
            {
                handler (this, e);
            }
        }

        protected virtual void OnColumnDragDrop (EventArgs e)
        {
            var handler = (EventHandler) Events [EventColumnDragDrop];
            if (handler != null)
            {
                handler (this, e);
            }
        }

        #endregion

        #region Iterator Events

        #region First Events

        private void FirstIterator_Click (object sender, EventArgs e)
        {
            if (AcrossPageSelection)
            {
                string selectedValues = Page.Request ["__EVENTARGUMENT"];

                var selectedValuesInfo = selectedValues.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);

                if (selectedValuesInfo.Length > 1)
                    SelectedRecordIDs = selectedValuesInfo[1];
                else
                    SelectedRecordIDs = null;
            }
            UpdateSourceXML ("First");
            IteratorEvent = true;
            if (InputType == SourceType.XMLPath)
            {
                ViewState["XMLLastWriteTime"]= File.GetLastWriteTime((string) ViewState["Source"]);
            }
            OnFirst (EventArgs.Empty);
        }

        protected virtual void OnFirst (EventArgs e)
        {
            var handler = (EventHandler) Events [EventFirst];
            if (handler != null)
            {
                handler (this, e);
            }
        }

        [Category ("Action"), Description ("Raised when the user clicks the First button")]
        public event EventHandler First
        {
            add
            {
                Events.AddHandler (EventFirst, value);
            }
            remove
            {
                Events.RemoveHandler (EventFirst, value);
            }
        }

        #endregion

        #region Previous Events

        private void PreviousIterator_Click (object sender, EventArgs e)
        {
            if (AcrossPageSelection)
            {
                string selectedValues = Page.Request ["__EVENTARGUMENT"];

                var selectedValuesInfo = selectedValues.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);

                if (selectedValuesInfo.Length > 1)
                    SelectedRecordIDs = selectedValuesInfo[1];
                else
                    SelectedRecordIDs = null;
            }

            UpdateSourceXML ("Previous");
            IteratorEvent = true;
            if (InputType == SourceType.XMLPath)
            {
                    ViewState["XMLLastWriteTime"]= File.GetLastWriteTime((string) ViewState["Source"]);
            }
            OnPrevious (EventArgs.Empty);
        }

        protected virtual void OnPrevious (EventArgs e)
        {
            var handler = (EventHandler) Events [EventPrevious];
            if (handler != null)
            {
                handler (this, e);
            }
        }

        [Category ("Action"), Description ("Raised when the user clicks the First button")]
        public event EventHandler Previous
        {
            add
            {
                Events.AddHandler (EventPrevious, value);
            }
            remove
            {
                Events.RemoveHandler (EventPrevious, value);
            }
        }

        #endregion

        #region Next Events

        private void NextIterator_Click (object sender, EventArgs e)
        {
            if (AcrossPageSelection)
            {
                string selectedValues = Page.Request ["__EVENTARGUMENT"];

                var selectedValuesInfo = selectedValues.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);

                if (selectedValuesInfo.Length > 1)
                    SelectedRecordIDs = selectedValuesInfo[1];
                else
                    SelectedRecordIDs = null;
            }

            UpdateSourceXML ("Next");
            IteratorEvent = true;
            if (InputType == SourceType.XMLPath)
            {
                    ViewState["XMLLastWriteTime"]= File.GetLastWriteTime((string) ViewState["Source"]);
            }
            OnNext (EventArgs.Empty);
        }

        protected virtual void OnNext (EventArgs e)
        {
            var handler = (EventHandler) Events [EventNext];
            if (handler != null)
            {
                handler (this, e);
            }
        }

        [Category ("Action"), Description ("Raised when the user clicks the First button")]
        public event EventHandler Next
        {
            add
            {
                Events.AddHandler (EventNext, value);
            }
            remove
            {
                Events.RemoveHandler (EventNext, value);
            }
        }

        #endregion

        #region Last Events

        private void LastIterator_Click (object sender, EventArgs e)
        {
            if (AcrossPageSelection)
            {
                string selectedValues = Page.Request ["__EVENTARGUMENT"];

                var selectedValuesInfo = selectedValues.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);

                if (selectedValuesInfo.Length > 1)
                 SelectedRecordIDs = selectedValuesInfo[1];
                else
                    SelectedRecordIDs = null;
            }

            UpdateSourceXML ("Last");
            IteratorEvent = true;
            if (InputType == SourceType.XMLPath)
            {
               
                ViewState ["XMLLastWriteTime"] = File.GetLastWriteTime((string) ViewState["Source"]);                               
            }
            OnLast (EventArgs.Empty);
        }

        protected virtual void OnLast (EventArgs e)
        {
            var handler = (EventHandler) Events [EventLast];
            if (handler != null)
            {
                handler (this, e);
            }
        }

        [Category ("Action"), Description ("Raised when the user clicks the First button")]
        public event EventHandler Last
        {
            add
            {
                Events.AddHandler (EventLast, value);
            }
            remove
            {
                Events.RemoveHandler (EventLast, value);
            }
        }

        #endregion

        #endregion

        #region Sorting Event

        private void Sort_Click (object sender, EventArgs e)
        {
            if (AcrossPageSelection)
            {
                string selectedValues = Page.Request ["__EVENTARGUMENT"];

                var selectedValuesInfo = selectedValues.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);

                if (selectedValuesInfo.Length > 1)
                 SelectedRecordIDs = selectedValuesInfo[1];
                else
                    SelectedRecordIDs = null;
            }

            var resultSet = (string) ViewState ["ResultSet"];
            if (string.Compare(resultSet, "Complete", true)==0 || resultSet==null || resultSet=="")
            {
                UpdateSourceXML ("Sort");
                string sortColumn = null;
                string sortOrder = null;
                string strColumnKey = "";
                string columnDataType = "";
                string ascendingOrder = "";
                string createSortAttribute = "";
                string clickedColumnSortIndex = "";
                XPathDocument doc;
                XPathNavigator nav;
                if (InputType == SourceType.XMLPath)
                {
                    doc = new XPathDocument(((string) ViewState ["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
                    nav = doc.CreateNavigator();
                }
                else
                {
                    var sr = new StringReader((string) ViewState ["Source"]);
                    doc = new XPathDocument(sr);
                    nav = doc.CreateNavigator();
                }
                if (IsDynamicList)
                {
                    if (nav.SelectSingleNode("List") != null && nav.SelectSingleNode("List").MoveToAttribute("SortColumn", ""))
                    {
                        createSortAttribute = "FALSE";
                        sortColumn = nav.SelectSingleNode("List").GetAttribute("SortColumn", "");
                        nav.SelectSingleNode("List").GetAttribute("SortDataType", "");
                        sortOrder = nav.SelectSingleNode("List").GetAttribute("SortOrder", "");
                    }   
                    else
                    {
                        createSortAttribute="TRUE";
                    }
                }
                else
                {
                    createSortAttribute = "FALSE";
                }

                List<Header> header = (List<Header>) ViewState ["HeaderInfo"];
                for (int index = 0; index < header.Count; index++)
                {
                    if (IsDynamicList)
                    {

                        if (header [index].ColumnName == ((HyperlinkControl) sender).CommandName)
                        {
                            strColumnKey = header [index].ColumnName;
                            columnDataType = header [index].SortDataType;
                            if (string.IsNullOrEmpty(header[index].SortExpression))
                            {
                                clickedColumnSortIndex = strColumnKey;
                            }
                            else
                            {
                                clickedColumnSortIndex = header[index].SortExpression + "/" + strColumnKey;
                            }

                            if (strColumnKey == sortColumn)
                            {
                                if (string.Compare(sortOrder, "ASCENDING", true) == 0)
                                {
                                    ascendingOrder = "descending";
                                }
                                else
                                {
                                    ascendingOrder = "ascending";
                                }
                            }
                            else
                            {
                                ascendingOrder = "ascending";
                            }

                            break;
                        }
                    }
                    else
                    {
                        if (header [index].ColumnName == ((HyperlinkControl) sender).CommandName)
                        {
                            strColumnKey = header [index].ColumnName;
                            columnDataType = header[index].SortDataType;
                            if (string.IsNullOrEmpty(header[index].SortExpression))
                            {
                                clickedColumnSortIndex = strColumnKey;
                            }
                            else
                            {
                                clickedColumnSortIndex = header[index].SortExpression + "/" + strColumnKey;
                            }
                            ascendingOrder = header[index].ColumnSortOrder;
                            if (header [index].ColumnSortOrder == "ascending")
                            {
                                header [index].ColumnSortOrder = "descending";
                            }
                            else
                            {
                                header [index].ColumnSortOrder = "ascending";
                            }
                        }
                        else
                        {
                            header [index].ColumnSortOrder = "ascending";
                        }
                    }
                }
                if (!IsDynamicList)
                {
                    ViewState ["HeaderInfo"] = header;
                }

                if (SortColumnClickHandlers != null)
                {
                    SortColumnClickHandlers(this, clickedColumnSortIndex, columnDataType, ascendingOrder);
                }
                else
                {
                    var sortInfo = new SortInfo();
                    sortInfo.SortColumn = strColumnKey;
                    sortInfo.SortOrder = ascendingOrder;
                    sortInfo.SortDataType = columnDataType;
                    sortInfo.CreateSortAttribute = createSortAttribute;

                    XsltArgumentList args = new XsltArgumentList();
                    args.AddExtensionObject ("urn:ListControl", sortInfo);
                    args.AddParam ("Language", "", Welbeza.ALCommon.GetCurrentCulture());
                    XslCompiledTransform xslt = null;
                    if(string.IsNullOrEmpty(XSLTPath))
                    {
                        XSLTPath = Welbeza.ALCommon.GetInstallationDir() +
                                      TenantName + @"\XSLT\SortListXML.xslt";
                    }
                    xslt = Welbeza.ALCommon.GetXslCompiledTransformObject(XSLTPath);

                    //basis type of the input to the control, set a XmlWriter 
                    if (InputType == SourceType.XMLPath)
                    {
                        var xw = new XmlTextWriter(((string) ViewState ["Source"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"), Encoding.UTF8);
                        xslt.Transform(nav, args, xw);
                        xw.Close();
                    }
                    else
                    {
                        Stream ostream = new MemoryStream();
                        xslt.Transform(nav, args, ostream);
                        ostream.Position = 0;
                        var sr = new StreamReader(ostream);
                        ViewState["Source"] = sr.ReadToEnd();
                    }
                }

                SortEvent = true;
                ChildControlsCreated = false;
                EnsureChildControls();
            }
            if (GetType().GetMethod("GetUpdatedOperationXmlPath") != null)
            {
                GetType().InvokeMember("GetUpdatedOperationXmlPath", BindingFlags.InvokeMethod, null, this, null);                
            }
            var EventSortMethod = (EventHandler) Events [EventSort];
            if (EventSortMethod != null)
            {
                EventSortMethod(sender, e);
            }
        }

        [Category ("Action"), Description ("Raised when the user clicks the First button")]
        public event EventHandler Sort
        {
            add
            {
                Events.AddHandler (EventSort, value);
            }
            remove
            {
                Events.RemoveHandler (EventSort, value);
            }
        }

        #endregion

        #region ListControl to ActionBar and vice-versa information

        #region Check State Changed

        [Category ("Action"), Description ("")]
        public event EventHandler RadioButtonCheckedChanged
        {
            add
            {
                Events.AddHandler (EventRadioButtonCheckedChanged, value);
            }
            remove
            {
                Events.RemoveHandler (EventRadioButtonCheckedChanged, value);
            }
        }

        [Category ("Action"), Description ("")]
        public event EventHandler ActionBarSelectionChanged
        {
            add
            {
                Events.AddHandler (EventActionBarSelectionChanged, value);
            }
            remove
            {
                Events.RemoveHandler (EventActionBarSelectionChanged, value);
            }
        }

        private void RadioButton_CheckedChanged (object sender, EventArgs e)
        {
            var handler = (EventHandler) Events [EventRadioButtonCheckedChanged];
            if (handler != null)
            {
                handler (sender, e);
            }
        }

        #endregion

        #region Button Click

        [Category ("Action"), Description ("")]
        public event EventHandler ActionBarClick
        {
            add
            {
                Events.AddHandler (EventActionBarClick, value);
            }
            remove
            {
                Events.RemoveHandler (EventActionBarClick, value);
            }
        }

        private void ActionBar_SelectionChanged (object sender, EventArgs e)
        {
            var handler = (EventHandler) Events [EventActionBarSelectionChanged];
            if (handler != null)
            {
                handler (sender, e);
            }
        }

        #endregion

        #endregion

        #region Managing Assets

        private void ListControl_ManageAssetDoneButtonClick(object sender, EventArgs e)
        {
            string xmlString = null;
            string epValue = Page.Request.Params.Get("__EVENTARGUMENT");
            
            if(!string.IsNullOrEmpty(epValue))
            {
                //Note : $AL$  concatenate is required  other wise if some control has  property postback true
                // by mistake this event get fired
                string[] paramsArray = epValue.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);
                //This is to defer from the postback triggered by other controls having same delimiter
                if (paramsArray.Length == 3)
                {
                    paramsArray[2] = Welbeza.ALCommon.Decrypt(paramsArray[2]);
                    if (File.Exists(paramsArray[2]))
                    {
                        xmlString = File.ReadAllText(paramsArray[2]);
                        if (ManageAssetDoneHandlers != null)
                        {
                            ManageAssetDoneHandlers(this, paramsArray[0], paramsArray[1], xmlString);
                        }
                    }
                }
            }
        }

        #endregion
        
        #region Edit Records Events

        private void HiddenEditRecordsBtn_Click(object sender, EventArgs e)
        {
            string[] sParamsArray = null;
            if (EditDoneHandlers != null)
            {
                string sEpValue = Page.Request.Params.Get("__EVENTARGUMENT");
                //Note : $AL$  concatenate is required  other wise if some control has  property postback true
                // by mistake this event get fired

                sParamsArray = sEpValue.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);
   
                if (sParamsArray.Length == 2 && GetType().GetMethod("GetUpdatedOperationXmlPath") != null)
                {
                    var sUpdatedSourceFilePath = (string) GetType().
                                                                InvokeMember("GetUpdatedOperationXmlPath",
                                                                             BindingFlags.InvokeMethod, null, this, null);
                    string sTargetFilePath = Welbeza.ALCommon.Decrypt(sParamsArray[1]);
                    File.Copy(sTargetFilePath, sUpdatedSourceFilePath, true);
                        
                    EditDoneHandlers(this, Welbeza.ALCommon.Decrypt(sParamsArray[0]), sUpdatedSourceFilePath);

                }
            }
        }
        #endregion

    }
}
