namespace Welbeza.CustomControls
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.ComponentModel;
    using System.Xml;   
    using System.IO;
    using Welbeza.CustomControls;
    using System.Web.UI.WebControls.Expressions;
    using System.Collections.Generic;
    using System.Xml.XPath;
    using Welbeza.AccessToSolution.Utility;

    /// <summary>
    /// <para>This is one of the most important and powerful controls of UI Framework in WelbeZa2.5 application. List control enables users to display and manage a variety of data in a tabular format. The basic list control includes various features such as sorting data, pagination (moving from one page of user data to next), allowing selection of multiple rows across pages and processing of user actions. </para>
    /// <para> You can enable Add, Delete and Copy functionalities of a list by using action bar control. When you click the add, copy and delete buttons in a list control, the respective user-action events get raised (AddRows, CopyRows and DeleteRows). If no row is selected on copy, delete button click, these events do not get raised and a message is displayed.</para> 
    /// <para>The list control does not provide add, delete and copy functionalities by default. This can be done through programing. You can tap the above mentioned events to specify your own implementation if you want Add, Delete and Copy functionalities.</para>
    /// <para>Similarly, you can code desired logic on the list control events such as Sort, Next, Last, Previous, First and MorePage. Following are a list of list control events.</para>
    /// <para> <ul>Public events <il> 1. First 2. Previous 3. Next 4. Last 5. Sort 6. Add 7. Copy 8. Delete </il></ul></para>
    /// <para>The following are a few features of list control.</para>
    /// <para><ul>Features: <il> 1. Flexible and customizable UI design </il><il> 2. Header Logo support (image implemented at row level or column level) </il><il>3. Rich data type support (link, Integer, DateTime, Currency, Float) </il><il>4. Inbuilt sorting controls</il><il>5. Cross page multiple selection </il> <il> 6. Two or more paginations (one default and other optional)</il><il>7. Filtering Actions (implicit support through Filtering action bar) </il><il> 8. One Hoop programing model for add, delete, list item selection and sorting</il> <il> 9. Click of Add button, invokes ADD event. </il> <il>10. Click of Delete button, invokes Delete event.</il><il> 11. Click of Copy button, invokes Copy event.</il></ul></para>
    /// </summary>
#if false // repeat: the class attributes are built from ListControl.cs
    [ToolboxData("<{0}:ListControl runat=server></{0}:ListControl>")]
    [DefaultProperty("Source")]
#endif
    public partial class ListControl : SquareBlankSection
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public ListControl()
        {
        }
        #endregion Constructor

        #region Declare Enum
        /// <summary>
        /// This enum defines different In-built action modes available to a list 
        /// </summary>
        public enum InBuiltActionMode : int
        {
            Inline,
            Editable,
            Popup,
            ReadOnly,
            None
        };
        /// <summary>
        /// This enum defines the different sources to obtain list data
        /// </summary>
        public enum SourceType
        {
            /// <summary>
            /// The explicit values 0 and 1 keep the meaning of stored or configured numbers stable
            /// if members are reordered.
            /// </summary>
            XMLPath = 0, InnerXML = 1
        };
        #endregion Declare Enum
        #region Declare Fields
        /// <summary>
        /// This member stores the default CSS class of the list header
        /// </summary>
        private string DefaultCss = "FormInputArea";

        /// <summary>
        /// This member stores the control on which selected row count for Across Page is set
        /// </summary>
        private Control SelectedRowCountAcrossPageCtrl = new Control();

        /// <summary>
        /// This member stores if fields which are made to appear out of place are highlighted or not.
        /// </summary>
        private string ShowHighLightedFields = "false";

        /// <summary>
        /// This member stores the image file name used to mark changes in a list for alerting the user 
        /// </summary>
        private string ChangeImageName = "MoreChanges.gif";
        #endregion Declare Fields

        #region Event declaration

        /// <summary>
        /// Each event key is a unique object instance used to look up a handler in the event list,
        /// so every key must stay distinct.
        /// </summary>
        private static readonly object EventFirst = new object();

        private static readonly object EventPrevious = new object();

        private static readonly object EventNext = new object();

        private static readonly object EventLast = new object();

        private static readonly object EventSort = new object();

        private static readonly object EventRowDragDrop = new object();

        private static readonly object EventColumnDragDrop = new object();

        private static readonly object EventActionBarSelectionChanged = new object();

        private static readonly object EventActionBarClick = new object();

        private static readonly object EventRadioButtonCheckedChanged = new object();

        /// <summary>
        /// This event is used to deal rows events added at run time. It has two parameters namely sender and XML document.
        /// </summary>        
        /// <param name="sender">Sender of this event</param>
        /// <param name="AddedRecordsXMLDocObj">XML document containing all the record IDs which were added</param>
        public delegate void AddRowsEventHandler(object sender, XmlDocument AddedRecordsXMLDocObj);

        /// <summary>
        /// This event is used to deal rows events copied when user clicks on Copy button. This event has two parameters namely sender 
        /// and RecordIDList.
        /// </summary>        
        /// <param name="sender">Sender of this event</param>
        /// <param name="RecordIDList">Comma seperated string containing all the record IDs which were copied</param>
        public delegate void CopyRowsEventHandler(object sender, string RecordIDList);
        /// <summary>
        /// This event is used to deal with rows events deleted when user clicks on Delete button. This event has two parameters namely
        /// sender and RecordIDList.
        /// </summary>        
        /// <param name="sender">Sender of this event</param>
        /// <param name="RecordIDList">Comma seperated string containing all the record IDs which are to be deleted</param>
        public delegate void DeleteRowsEventHandler(object sender, string RecordIDList);
        /// <summary>
        /// This event is used to deal with column sorting of a list control.
        /// </summary>        
        /// <param name="sender">Sender of this event</param>
        /// <param name="SortColumnName">Column Name based to which sorting has to be performed</param>
        /// <param name="SortDataType">Datatype of the column for which sorting is performed</param>
        /// <param name="SortOrder">Sorting order ascending of descending</param>
        public delegate void SortColumnEventHandler(object sender, string SortColumnName, string SortDataType, string SortOrder);
        /// <summary>
        /// This event is used to deal with assets event when user updates a list control, which inturn updates existing assets. This
        /// event has three parameters when the list control is in editable mode and the user clicks on the Update button.
        /// </summary>        
        /// <param name="sender">Sender of this event</param>
        /// <param name="SearchResultXmlDocPath">Path of the search document which preserves search scheme status</param>
        /// <param name="OperationXmlDocPath">Path of the XML file which holds the workflow structure</param>
        public delegate void UpdateSourceDocEventHandler(object sender, string SearchResultXmlDocPath, string OperationXmlDocPath);

        /// <summary>
        /// This event is used to deal with assets event when user updates a list control, which inturn updates existing assets. This
        /// event has four parameters when the list control is in inline mode and the user clicks on the Update button.
        /// </summary>        
        /// <param name="sender">Sender of this event</param>
        /// <param name="PrimaryKey">Primary key of the record which needs to be updated</param>
        /// <param name="RelationShipName">Relation ship of Asset viz., Asset, AMC, Warranty, etc.,</param>
        /// <param name="AssetXml">Data in the form of XML which needs to be updated</param>
        public delegate void UpdateAssetEventHandler(object sender, string PrimaryKey, string RelationShipName, string AssetXml);
        #endregion Event declaration

#if false // repeat: these properties are built from ListControl.cs and ListControl.Handlers.cs (ViewState-backed)
        /// <summary>
        /// When true, rows selected on one page stay selected after paging. This flag is written
        /// into the selection script.
        /// </summary>
        public bool AcrossPageSelection
        {
            get;
            set;
        }

        /// <summary>
        /// Decides whether Source is read as a file path (XMLPath) or as raw XML text (InnerXML).
        /// </summary>
        public SourceType InputType
        {
            get;
            set;
        }

        public string Source
        {
            get;
            set;
        }

        public string SelectionName
        {
            get;
            set;
        }

        /// <summary>
        /// This property has a getter only and nothing in this class assigns it. SetListAttributes
        /// stores the row count in ViewState instead.
        /// </summary>
        public ulong NumberOfRows { get; }
#endif
     
        public string GetCompulsarySelectionJavascript(string ControlID, string ConfirmMsg)
        {
            // Builds the client-side click handler for a button that acts only when a row is
            // selected. The arguments are the across-page flag written as lowercase true or false,
            // the target control ID, the selection prefix made from SelectionName, "_", this
            // control's ID and a trailing "_", the list ID, and the confirmation message. For
            // example, with SelectionName "Sel" and ID "List1" the prefix is "Sel_List1_". Only the
            // confirmation message is escaped, so a quote in any other argument ends the script string early.
            if(!string.IsNullOrEmpty(ControlID) && !string.IsNullOrEmpty(ConfirmMsg))
            {
                // The bool is lowered because ToString gives "True" or "False", and only the
                // lowercase form is a script literal.
                return "javascript:HandleCompulsarySelectionButton(" + AcrossPageSelection.ToString().ToLower() + ", '" + ControlID + "','" + SelectionName + "_" + this.ID + "_','" + this.ID + "', '" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(ConfirmMsg) + "');";
            }
            else if (!string.IsNullOrEmpty(ControlID) && string.IsNullOrEmpty(ConfirmMsg))
            {
                // A missing confirmation message is passed as an empty script string rather than
                // left out, so the handler always gets five arguments.
                return "javascript:HandleCompulsarySelectionButton(" + AcrossPageSelection.ToString().ToLower() + ", '" + ControlID + "','" + SelectionName + "_" + this.ID + "_','" + this.ID + "', '');";
            }
            else if (string.IsNullOrEmpty(ControlID) && !string.IsNullOrEmpty(ConfirmMsg))
            {
                // When no control ID is given, the literal "$CONTROLID$" is written in its place.
                // Any code that consumes this script must replace that token before it runs.
                return "javascript:HandleCompulsarySelectionButton(" + AcrossPageSelection.ToString().ToLower() + ", '$CONTROLID$','" + SelectionName + "_" + this.ID + "_','" + this.ID + "', '" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(ConfirmMsg) + "');";
            }
            else if (string.IsNullOrEmpty(ControlID) && string.IsNullOrEmpty(ConfirmMsg))
            {
                return "javascript:HandleCompulsarySelectionButton(" + AcrossPageSelection.ToString().ToLower() + ", '$CONTROLID$','" + SelectionName + "_" + this.ID + "_','" + this.ID + "', '');";
            }

            // The four branches above cover every combination of empty and non-empty arguments, so
            // this return is never reached.
            return null;
        }

        #region Private Methods

        private void SetListAttributes()
        {
            // Reads the source back from ViewState instead of from the Source property. Nothing is
            // parsed when that entry is missing or empty.
            if (!string.IsNullOrEmpty((String)this.ViewState["Source"]))
            {
                XPathDocument doc;
                XmlReaderSettings ReaderSettings = new XmlReaderSettings();
                // DTDs are prohibited and no resolver is set, so the XML cannot pull in external
                // entities or files while it is read.
                ReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                ReaderSettings.XmlResolver = null;

                if (InputType == SourceType.XMLPath)
                {
                    // Replace the tenant placeholder in the path for multitenancy
                    using (XmlReader SourceReader = XmlReader.Create(((String)this.ViewState["Source"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"), ReaderSettings))
                    {
                        doc = new XPathDocument(SourceReader);
                    }
                }
                else
                {
                    // With InnerXML input, the source string is the XML content itself rather than
                    // a path.
                    StringReader XmlStringReaderObj;
                    XmlStringReaderObj = new StringReader(((String)this.ViewState["Source"]));
                    using (XmlReader SourceReader = XmlReader.Create(XmlStringReaderObj, ReaderSettings))
                    {
                        doc = new XPathDocument(SourceReader);
                    }
                }
                XPathNavigator Nav = doc.CreateNavigator();
                // Only a top-level element named exactly "List" is looked at. Any other root is
                // ignored and leaves NumberOfRows unset.
                XPathNavigator ListNode = Nav.SelectSingleNode("List");

                if (ListNode != null && ListNode.HasAttributes)
                {
                    // The value is stored as a string. It becomes an empty string when the List
                    // element has attributes but none named NumberOfRows.
                    this.ViewState["NumberOfRows"] = ListNode.GetAttribute("NumberOfRows", string.Empty);                    
                }
            }
        }
        
        /// <summary>
        /// Figure out a text type column name which can be used to display as preview of row on drag - drop
        /// </summary>
        /// <returns>Returns name of the column which can be used to display as preview of row on drag – drop</returns>
        private string GetDefaultColumnToShowOnDragDrop()
        {
            string ColumnToUseForDragDrop = null;
            int i = 0;
            // Relies on ViewState["HeaderInfo"] holding a List<Header>. If it holds any other
            // type, this cast throws.
            List<Header> Headers = (List<Header>)ViewState["HeaderInfo"];

            if (Headers != null)
            {
                for (i = 0; i < Headers.Count; i++)
                {
                    // The match ignores case, and the first header whose UIType is TEXT or TEXTURL
                    // wins.
                    if ((string.Compare(Headers[i].UIType, "TEXT", true) == 0) || (string.Compare(Headers[i].UIType, "TEXTURL", true) == 0))
                    {
                        ColumnToUseForDragDrop = Headers[i].ColumnName;
                        break;
                    }
                }
            }

            // Returns null when no header list exists or no column has a text type.
            return ColumnToUseForDragDrop;
        }

        #endregion Private Methods
    }
}
