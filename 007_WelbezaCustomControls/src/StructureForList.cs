/*
 * Holds the settings a list-style control uses to lay out and render its columns. Header describes
 * one column: layout, sorting, input control kind, formatting, suggestion lookup and validation.
 * Header objects sort by ColumnOrder through CompareTo. The full Header constructor copies its
 * arguments, builds a Formats object from a file path and, for a named hierarchy ID, fills a key
 * dictionary using the current HTTP context. DropDownListItem and the XML*Info classes carry the
 * values for single rendered controls. Validations turns data-type and rule settings into
 * JavaScript call strings, built once at the end of each of its constructors.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// Settings for one column of the list. Most members are plain get/set wrappers over m_ fields.
    /// The parameterless constructor leaves every field at its default except SelectionMode
    /// ("MULTISELECT") and ShowSelectedValuePath ("false"), which come from their initializers.
    /// </summary>
    [Serializable]
    class Header : IComparable
    {
        private string m_ColumnName;
        private string m_ColumnValue;

        private string m_SuggestionHandlerURL;
        private string m_SuggestionAlertMessageID;

        private int m_ColumnOrder;
        private string m_ColumnWidth;
        private string m_ColumnAlign;
        private string m_ColumnValign;
        private string m_SortDataType;

        /// <summary>
        /// Sort direction as text. The full constructor starts it at "ascending"; the parameterless
        /// one leaves it null.
        /// </summary>
        private string m_ColumnSortOrder;
        /// <summary>
        /// Stays false unless the full constructor receives "true" in some letter case.
        /// </summary>
        private bool m_ColumnApplySort;

        private string m_RowAlign;
        private string m_RowValign;

        private string m_UIType;
        private string m_Target;

        private string m_cssColumnHeader;
        private string m_cssColumnData;

        private int m_CtrlHeight;
        private int m_CtrlWidth;
        private string m_CtrlCssClass;

        private string m_Day;
        private string m_Month;
        private string m_Year;
        private string m_JCalendarDate;

        private string m_EventType;
        private string m_FormattingRequired;
        private string m_TimeFormattingRequired;

        /// <summary>
        /// Options for a drop-down column. The list passed in is stored by reference, so later
        /// changes to that list show here.
        /// </summary>
        private List<DropDownListItem> m_ListItems;

        /// <summary>
        /// Public field set only by the full constructor, from its path argument; it stays null
        /// after the parameterless constructor.
        /// </summary>
        public HelperClasses.Formats objFormat;

        private string m_EventHandler;
        private bool m_HtmlDecoding;

        private bool m_ShowCurrency;

        private bool m_IsDisabled;

        private string m_ALButtonText;
        private ALButton.ALButtonType m_ButtonType;

        private string m_ViewLargeThumb;

        private bool m_IsShowNegativeHighlighted;
        private string m_cssHighlightedData;

        private string m_NamedHierarchyID;
        private bool m_IsReadOnly;

        private bool m_IsUniqueSuggestion;
        private bool m_ShowSuggestionSearchIcon;

        private string m_SortExpression;

        private string m_DefaultFacetForAsset;
        private string m_RelationshipNameWithAsset;

        private string m_TreeXML;
        
        private string m_WebServiceConfigId;       

        private bool m_ShowButton;

        private bool m_ShowChecked;

        private Validations m_Validation;

        /// <summary>
        /// Filled only when the full constructor gets a non-empty named hierarchy ID; otherwise
        /// null. Read and written through dicNHKeyValue.
        /// </summary>
        private Dictionary<string, string> dicNHKey;

        public string ColumnName { get { return m_ColumnName; } set { m_ColumnName = value; } }
        public string ColumnValue { get { return m_ColumnValue; } set { m_ColumnValue = value; } }

        public string SuggestionHandlerURL { get { return m_SuggestionHandlerURL; } set { m_SuggestionHandlerURL = value; } }
        public string SuggestionAlertMessageID { get { return m_SuggestionAlertMessageID; } set { m_SuggestionAlertMessageID = value; } }

        public bool IsUniqueSuggestion { get { return m_IsUniqueSuggestion; } set { m_IsUniqueSuggestion = value; } }
        public bool ShowSuggestionSearchIcon { get { return m_ShowSuggestionSearchIcon; } set { m_ShowSuggestionSearchIcon = value; } }

        public int ColumnOrder { get { return m_ColumnOrder; } set { m_ColumnOrder = value; } }
        public string ColumnWidth { get { return m_ColumnWidth; } set { m_ColumnWidth = value; } }
        public string ColumnAlign { get { return m_ColumnAlign; } set { m_ColumnAlign = value; } }
        public string ColumnValign { get { return m_ColumnValign; } set { m_ColumnValign = value; } }
        public string SortDataType { get { return m_SortDataType; } set { m_SortDataType = value; } }

        public string ColumnSortOrder { get { return m_ColumnSortOrder; } set { m_ColumnSortOrder = value; } }
        public bool ColumnApplySort { get { return m_ColumnApplySort; } set { m_ColumnApplySort = value; } }

        public string RowAlign { get { return m_RowAlign; } set { m_RowAlign = value; } }
        public string RowValign { get { return m_RowValign; } set { m_RowValign = value; } }

        public string UIType { get { return m_UIType; } set { m_UIType = value; } }
        public string Target { get { return m_Target; } set { m_Target = value; } }

        public string cssColumnHeader { get { return m_cssColumnHeader; } set { m_cssColumnHeader = value; } }
        public string cssColumnData { get { return m_cssColumnData; } set { m_cssColumnData = value; } }

        public int CtrlHeight { get { return m_CtrlHeight; } set { m_CtrlHeight = value; } }
        public int CtrlWidth { get { return m_CtrlWidth; } set { m_CtrlWidth = value; } }
        public string CtrlCssClass { get { return m_CtrlCssClass; } set { m_CtrlCssClass = value; } }

        public string Day { get { return m_Day; } set { m_Day = value; } }
        public string Month { get { return m_Month; } set { m_Month = value; } }
        public string Year { get { return m_Year; } set { m_Year = value; } }
        public string JCalendarDate { get { return m_JCalendarDate; } set { m_JCalendarDate = value; } }

        public string EventType { get { return m_EventType; } set { m_EventType = value; } }
        public string ColumnFormattingRequired { get { return m_FormattingRequired; } set { m_FormattingRequired = value; } }
        public string TimeFormattingRequired { get { return m_TimeFormattingRequired; } set { m_TimeFormattingRequired = value; } }
        /// <summary>
        /// Setting this after construction does not run the hierarchy lookup; dicNHKey is only
        /// filled inside the full constructor.
        /// </summary>
        public string NamedHierarchyID { get { return m_NamedHierarchyID; } set { m_NamedHierarchyID = value; } }
        public bool ShowCurrency { get { return m_ShowCurrency; } set { m_ShowCurrency = value; } }

        public bool ShowButton { get { return m_ShowButton; } set { m_ShowButton = value; } }

        public bool ShowChecked { get { return m_ShowChecked; } set { m_ShowChecked = value; } }

        public bool IsDisabled { get { return m_IsDisabled; } set { m_IsDisabled = value; } }

        public Validations Validation { get { return m_Validation; } set { m_Validation = value; } }

        public string SortExpression { get { return m_SortExpression; } set { m_SortExpression = value; } }

        public string RelationshipNameWithAsset { get { return m_RelationshipNameWithAsset; } set { m_RelationshipNameWithAsset = value; } }
        public string DefaultFacetForAsset { get { return m_DefaultFacetForAsset; } set { m_DefaultFacetForAsset = value; } }

        public List<DropDownListItem> ListItems { get { return m_ListItems; } set { m_ListItems = value; } }

        public string EventHandler { get { return m_EventHandler; } set { m_EventHandler = value; } }
        public bool HtmlDecoding { get { return m_HtmlDecoding; } set { m_HtmlDecoding = value; } }

        public string ALButtonText { get { return m_ALButtonText; } set { m_ALButtonText = value; } }
        public ALButton.ALButtonType ButtonType { get { return m_ButtonType; } set { m_ButtonType = value; } }

        public string ViewLargeThumb { get { return m_ViewLargeThumb; } set { m_ViewLargeThumb = value; } }

        public string cssHighlightedData { get { return m_cssHighlightedData; } set { m_cssHighlightedData = value; } }

        public bool IsShowNegativeHighlighted { get { return m_IsShowNegativeHighlighted; } set { m_IsShowNegativeHighlighted = value; } }

        public bool IsReadOnly { get { return m_IsReadOnly; } set { m_IsReadOnly = value; } }

        public string TreeXML { get { return m_TreeXML; } set { m_TreeXML = value; } }
        public string WebServiceConfigId { get { return m_WebServiceConfigId; } set { m_WebServiceConfigId = value; } }

        /// <summary>
        /// This default survives only the parameterless constructor. The full constructor
        /// overwrites it with its argument, even when that argument is null.
        /// </summary>
        private string m_SelectionMode = "MULTISELECT";
        public string SelectionMode { get { return m_SelectionMode; } set { m_SelectionMode = value; } }

        /// <summary>
        /// Kept as text, not bool. The full constructor also falls back to "false" for a null or
        /// empty argument.
        /// </summary>
        private string m_ShowSelectedValuePath = "false";
        public string ShowSelectedValuePath { get { return m_ShowSelectedValuePath; } set { m_ShowSelectedValuePath = value; } }

        public Dictionary<string, string> dicNHKeyValue { get { return dicNHKey; } set { dicNHKey = value; } }

        private string m_ReplaceNewLineWithBR;
        public string ReplaceNewLineWithBR { get { return m_ReplaceNewLineWithBR; } set { m_ReplaceNewLineWithBR = value; } }

        /// <summary>
        /// Leaves every setting for the caller to fill through properties. No Formats object is
        /// created and no hierarchy lookup is made.
        /// </summary>
        public Header()
        {
        }

        public Header(string ColName, string ColValue, int ColOrder, string ColWidth, string ColAlign, string ColValign, string SortDataType,
                 string ColApplySort, string RAlign, string RValign, string RUIType, string RTarget, string cssColHeader, string cssColData, int CHeight, int CWidth, string CCssClass, string day, string month, string year, string CalDisplayDate, string MoreInfoEvent,
                 string PerFilePath, List<DropDownListItem> Items, string EHandler, bool htmlDecoding, bool ShowCurrency, bool ShowButton, bool ShowChecked, bool IsDisabled, string BtnText, ALButton.ALButtonType BtnType, string ViewLargeThumbnail, bool IsShowNegativeHighlighted,
                 string cssHighlightedData, string NHID, bool IsRO, string SuggestionHandlerURL, string SuggestionAlertMessageID, bool IsUniqueSuggestion, bool ShowSuggestionSearchIcon, string SortExpression,
                 string AssetRelationshipName, string AssetDefaultFacet, Validations Validation, string TreeXml, string WebServiceConfigId, string SelectionMode, string ShowSelectedValuePath, string ReplaceNewLineWithBR)
        {
            m_ColumnName = ColName;
            m_ColumnValue = ColValue;

            m_ColumnOrder = ColOrder;
            m_ColumnWidth = ColWidth;
            m_ColumnAlign = ColAlign;
            m_ColumnValign = ColValign;
            m_SortDataType = SortDataType;

            m_ColumnSortOrder = "ascending";

            // Case-insensitive match, so "TRUE" or "True" sets true. Any other text, including
            // null or "yes", matches neither branch and leaves the field at its default false.
            if (string.Compare(ColApplySort, "true", true) == 0)
                m_ColumnApplySort = true;
            else if (string.Compare(ColApplySort, "false", true) == 0)
                m_ColumnApplySort = false;

            m_RowAlign = RAlign;
            m_RowValign = RValign;
            m_UIType = RUIType;
            m_Target = RTarget;

            m_cssColumnHeader = cssColHeader;
            m_cssColumnData = cssColData;

            m_CtrlHeight = CHeight;
            m_CtrlWidth = CWidth;
            m_CtrlCssClass = CCssClass;

            m_Day = day;
            m_Month = month;
            m_Year = year;
            m_JCalendarDate = CalDisplayDate;

            m_EventType = MoreInfoEvent;
            m_ListItems = Items;

            // Created on every call of this constructor, so each Header carries its own Formats
            // instance.
            objFormat = new HelperClasses.Formats(PerFilePath);

            m_EventHandler = EHandler;
            m_HtmlDecoding = htmlDecoding;
            m_ShowCurrency = ShowCurrency;

            m_ShowButton = ShowButton;
            m_ShowChecked = ShowChecked;

            m_IsDisabled = IsDisabled;

            m_ALButtonText = BtnText;
            m_ButtonType = BtnType;

            m_ViewLargeThumb = ViewLargeThumbnail;

            m_IsShowNegativeHighlighted = IsShowNegativeHighlighted;
            m_cssHighlightedData = cssHighlightedData;

            m_NamedHierarchyID = NHID;
            m_IsReadOnly = IsRO;

            m_SuggestionHandlerURL = SuggestionHandlerURL;
            m_SuggestionAlertMessageID = SuggestionAlertMessageID;

            m_IsUniqueSuggestion = IsUniqueSuggestion;
            m_ShowSuggestionSearchIcon = ShowSuggestionSearchIcon;

            m_SortExpression = SortExpression;

            m_RelationshipNameWithAsset = AssetRelationshipName;
            m_DefaultFacetForAsset = AssetDefaultFacet;

            m_Validation = Validation;

            m_TreeXML = TreeXml;
            m_WebServiceConfigId = WebServiceConfigId;
            m_SelectionMode = SelectionMode;
            // A null or empty value becomes "false", so ShowSelectedValuePath is never empty right
            // after this constructor.
            if (String.IsNullOrEmpty(ShowSelectedValuePath))
            {
                ShowSelectedValuePath = "false";
            }
            m_ShowSelectedValuePath = ShowSelectedValuePath;
            m_ReplaceNewLineWithBR = ReplaceNewLineWithBR;

            // The lookup runs only for a non-empty NHID. Otherwise dicNHKey stays null, so readers
            // of dicNHKeyValue must allow for null.
            if (String.IsNullOrEmpty(NHID) == false)
            {
                Welbeza.Solutions.ALSolutionCommon objALSUC = null;
                Welbeza.Solutions.ALParam objALParam = null;
                dicNHKey = new Dictionary<string, string>();

                objALSUC = new Welbeza.Solutions.ALSolutionCommon();
                objALParam = new Welbeza.Solutions.ALParam();
                // The parameter object is filled from the current request's context, so this
                // constructor depends on HttpContext.Current at the moment it runs.
                objALSUC.httpContext = HttpContext.Current;
                objALSUC.InitALParam(ref objALParam);

                // Reads NamedHierarchyID, which returns the NHID stored earlier in this
                // constructor, so that assignment must come first. The new dictionary goes by ref
                // along with session, user, tenant and language from the parameter object, so the
                // call may fill or replace it.
                Welbeza.Solutions.ALSolutionCommon.GetNameHierarchyStatusKey(NamedHierarchyID, ref dicNHKey, objALParam.SessionID, objALParam.UserID, objALParam.TenantName, objALParam.Language);
            }
        }

        #region IComparable Members

        /// <summary>
        /// Orders headers by ColumnOrder alone, so sorting a list of Header puts columns in display
        /// order. For example, orders 3 and 5 give a negative result and 3 sorts first. Equal
        /// orders compare as 0, and their relative place is then up to the sort used.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Header)
            {
                Header temp = (Header)obj;
                return this.m_ColumnOrder.CompareTo(temp.m_ColumnOrder);
            }
            // Any argument that is not a Header throws instead of returning a value. This includes
            // null, because the is test is false for null.
            throw new ArgumentException("Object is not a Header.");
        }

        #endregion
    }

    /// <summary>
    /// One drop-down option: display text, submitted value and whether it starts selected.
    /// </summary>
    [Serializable]
    public class DropDownListItem
    {
        private string m_ItemText;
        private string m_ItemValue;
        private bool m_Selected;

        public string ItemText { get { return m_ItemText; } set { m_ItemText = value; } }
        public string ItemValue { get { return m_ItemValue; } set { m_ItemValue = value; } }
        public bool Selected { get { return m_Selected; } set { m_Selected = value; } }

        public DropDownListItem()
        {
        }

        public DropDownListItem(string strText, string strValue, bool bSelected)
        {
            m_ItemText = strText;
            m_ItemValue = strValue;
            m_Selected = bSelected;
        }
    }

    /// <summary>
    /// Values for one edit box: text, width, CSS class and owning column. The constructor blanks
    /// the text and class and zeros the width, but leaves the column name null.
    /// </summary>
    class XMLEditBoxInfo
    {
        private string m_EBTextValue;
        private int m_EBWidth;
        private string m_EBCssClass;
        private string m_EBColumnName;

        public string EBTextValue { get { return m_EBTextValue; } set { m_EBTextValue = value; } }
        public int EBWidth { get { return m_EBWidth; } set { m_EBWidth = value; } }
        public string EBCssClass { get { return m_EBCssClass; } set { m_EBCssClass = value; } }
        public string EBColumnName { get { return m_EBColumnName; } set { m_EBColumnName = value; } }

        public XMLEditBoxInfo()
        {
            m_EBTextValue = "";
            m_EBWidth = 0;
            m_EBCssClass = "";
        }

        /// <summary>
        /// Despite its name, it replaces every field rather than adding to a collection; each call
        /// overwrites the previous values.
        /// </summary>
        public void AddXMLEditBoxInfo(string Text, int Width, string CssClass, string ColumnName)
        {
            m_EBTextValue = Text;
            m_EBWidth = Width;
            m_EBCssClass = CssClass;
            m_EBColumnName = ColumnName;
        }
    }

    /// <summary>
    /// Values for one text area, following the same pattern as XMLEditBoxInfo with a height added.
    /// The column name starts null.
    /// </summary>
    class XMLTextAreaInfo
    {
        private string m_TATextValue;
        private int m_TAHeight;
        private int m_TAWidth;
        private string m_TACssClass;
        private string m_TAColumnName;

        public string TATextValue { get { return m_TATextValue; } set { m_TATextValue = value; } }
        public int TAHeight { get { return m_TAHeight; } set { m_TAHeight = value; } }
        public int TAWidth { get { return m_TAWidth; } set { m_TAWidth = value; } }
        public string TACssClass { get { return m_TACssClass; } set { m_TACssClass = value; } }
        public string TAColumnName { get { return m_TAColumnName; } set { m_TAColumnName = value; } }

        public XMLTextAreaInfo()
        {
            m_TATextValue = "";
            m_TAHeight = 0;
            m_TAWidth = 0;
            m_TACssClass = "";
        }

        /// <summary>
        /// Overwrites all five fields in one call.
        /// </summary>
        public void AddXMLTextAreaInfo(string Text, int Height, int Width, string CssClass, string ColumnName)
        {
            m_TATextValue = Text;
            m_TAHeight = Height;
            m_TAWidth = Width;
            m_TACssClass = CssClass;
            m_TAColumnName = ColumnName;
        }
    }

    /// <summary>
    /// Selected state, CSS class and column of one check box. All three start as false or empty
    /// text.
    /// </summary>
    class XMLCheckBoxInfo
    {
        private bool m_CBSelected;
        private string m_CBCssClass;
        private string m_CBColumnName;

        public bool CBSelected { get { return m_CBSelected; } set { m_CBSelected = value; } }
        public string CBCssClass { get { return m_CBCssClass; } set { m_CBCssClass = value; } }
        public string CBColumnName { get { return m_CBColumnName; } set { m_CBColumnName = value; } }

        public XMLCheckBoxInfo()
        {
            m_CBSelected = false;
            m_CBCssClass = "";
            m_CBColumnName = "";
        }

        /// <summary>
        /// Overwrites all three fields.
        /// </summary>
        public void AddXMLCheckBoxInfo(bool Selected, string CssClass, string ColumnName)
        {
            m_CBSelected = Selected;
            m_CBCssClass = CssClass;
            m_CBColumnName = ColumnName;
        }
    }

    /// <summary>
    /// Same shape and defaults as XMLCheckBoxInfo, for a radio button.
    /// </summary>
    class XMLRadioInfo
    {
        private bool m_RBSelected;
        private string m_RBCssClass;
        private string m_RBColumnName;

        public bool RBSelected { get { return m_RBSelected; } set { m_RBSelected = value; } }
        public string RBCssClass { get { return m_RBCssClass; } set { m_RBCssClass = value; } }
        public string RBColumnName { get { return m_RBColumnName; } set { m_RBColumnName = value; } }

        public XMLRadioInfo()
        {
            m_RBSelected = false;
            m_RBCssClass = "";
            m_RBColumnName = "";
        }

        public void AddXMLRadioInfo(bool Selected, string CssClass, string ColumnName)
        {
            m_RBSelected = Selected;
            m_RBCssClass = CssClass;
            m_RBColumnName = ColumnName;
        }
    }

    /// <summary>
    /// Values for one calendar input: the shown text, a separate hidden text value and the column
    /// name, all starting as empty strings.
    /// </summary>
    class XMLJCalInfo
    {
        private string m_JCTextValue;
        private string m_JCHiddenTextValue;
        private string m_JCColumnName;

        public string JCTextValue { get { return m_JCTextValue; } set { m_JCTextValue = value; } }
        public string JCHiddenTextValue { get { return m_JCHiddenTextValue; } set { m_JCHiddenTextValue = value; } }
        public string JCColumnName { get { return m_JCColumnName; } set { m_JCColumnName = value; } }

        public XMLJCalInfo()
        {
            m_JCTextValue = "";
            m_JCHiddenTextValue = "";
            m_JCColumnName = "";
        }

        /// <summary>
        /// Overwrites all three fields.
        /// </summary>
        public void AddXMLJCalInfo(string JCText, string JCHiddenText, string JCColName)
        {
            m_JCTextValue = JCText;
            m_JCHiddenTextValue = JCHiddenText;
            m_JCColumnName = JCColName;
        }
    }

    /// <summary>
    /// Holds a drop-down's options with its CSS class and column. The constructor creates an empty
    /// list, so DDLItems is not null until it is replaced.
    /// </summary>
    class XMLDropDownInfo
    {
        private List<DropDownListItem> m_DDLItems;
        private string m_DDLCssClass;
        private string m_DDLColumnName;

        public List<DropDownListItem> DDLItems { get { return m_DDLItems; } set { m_DDLItems = value; } }
        public string DDLCssClass { get { return m_DDLCssClass; } set { m_DDLCssClass = value; } }
        public string DDLColumnName { get { return m_DDLColumnName; } set { m_DDLColumnName = value; } }

        public XMLDropDownInfo()
        {
            m_DDLItems = new List<DropDownListItem>();
            m_DDLCssClass = "";
            m_DDLColumnName = "";
        }

        /// <summary>
        /// Stores the passed list itself rather than copying its items. A null argument therefore
        /// makes DDLItems null.
        /// </summary>
        public void AddXMLDDLInfo(List<DropDownListItem> Items, string CssClass, string DDLColName)
        {
            m_DDLItems = Items;
            m_DDLCssClass = CssClass;
            m_DDLColumnName = DDLColName;
        }
    }

    /// <summary>
    /// Text, type, target URL and column for one button cell. The type starts at
    /// ALButtonType.Normal and the strings start empty.
    /// </summary>
    class XMLALButtonInfo
    {
        private string m_ButtonTextValue;
        private string m_ButtonColumnName;
        private string m_ButtonUrl;

        private ALButton.ALButtonType m_ButtonType;

        public string ButtonTextValue { get { return m_ButtonTextValue; } set { m_ButtonTextValue = value; } }
        public ALButton.ALButtonType ButtonType { get { return m_ButtonType; } set { m_ButtonType = value; } }
        public string ButtonColumnName { get { return m_ButtonColumnName; } set { m_ButtonColumnName = value; } }
        public string ButtonUrl { get { return m_ButtonUrl; } set { m_ButtonUrl = value; } }

        public XMLALButtonInfo()
        {
            m_ButtonTextValue = "";
            m_ButtonType = ALButton.ALButtonType.Normal;
            m_ButtonColumnName = "";
            m_ButtonUrl = "";
        }

        /// <summary>
        /// Arguments arrive as text, type, URL, column, which is not the order of the fields; the
        /// column name comes from the last argument.
        /// </summary>
        public void AddXMLALButtonInfo(string BtnText, ALButton.ALButtonType BtnType, string BtnUrl, string BtnColName)
        {
            m_ButtonTextValue = BtnText;
            m_ButtonType = BtnType;
            m_ButtonColumnName = BtnColName;
            m_ButtonUrl = BtnUrl;
        }
    }

    /// <summary>
    /// Value and column for one file upload control. The value starts empty and the column name
    /// starts null.
    /// </summary>
    class XMLFileUploadInfo
    {
        private string m_FUValue;
        private string m_FUColumnName;

        public string FUValue { get { return m_FUValue; } set { m_FUValue = value; } }
        public string FUColumnName { get { return m_FUColumnName; } set { m_FUColumnName = value; } }

        public XMLFileUploadInfo()
        {
            m_FUValue = "";
        }

        public void AddXMLFileUploadInfo(string Value, string ColumnName)
        {
            m_FUValue = Value;
            m_FUColumnName = ColumnName;
        }
    }

    /// <summary>
    /// Validation settings for one column, plus the JavaScript call strings derived from them.
    /// SetValidationDetails is private and runs only from the constructors, so the derived fields
    /// keep the values from construction time. Changing DataType, Type or the limits afterwards
    /// does not rebuild them.
    /// </summary>
    [Serializable]
    public class Validations
    {
        public DataTypes DataType;
        public ValidationTypes Type;
        public string UIType;
        public bool IsMandatory;
        /// <summary>
        /// Used only by the Maxlength rule.
        /// </summary>
        public long MaxLegth;
        /// <summary>
        /// MinValue and MaxValue are used only by the Range rule, and both go into the script as
        /// bare numbers.
        /// </summary>
        public long MinValue;
        public long MaxValue;
        public string DatatypeValidateOn;
        public string DatatypeValidtionFunction;
        public string ValidateOn;
        public string ValidtionFunction;
        public string IsMandatoryFunction;
        /// <summary>
        /// Text the mandatory check treats as "nothing chosen". It is passed quoted as the last
        /// argument of List_Validate_Mandatory.
        /// </summary>
        public string NotRequiredValue;
        public string Message;
        public string DecimalSeperatorSymbol;
        public string GroupingSeperatorSymbol;
        /// <summary>
        /// Kept as text because it is written straight into the script call.
        /// </summary>
        public string NumberOfDecimalDigits;
        public bool IsValidationRequired;
        public string DatatypeAndValidtionFunction;
        public bool AllowNegative;

        /// <summary>
        /// Typed-argument form: copies values directly and converts only AllowNegative from text.
        /// UIType is stored as given, not upper-cased. It must therefore already be upper case for
        /// the mandatory check in SetValidationDetails to match it.
        /// </summary>
        public Validations(DataTypes DataType,ValidationTypes Type,string UIType,bool IsMandatory,long MaxLegth,
            long MinValue,long MaxValue, string NotRequiredValue, string Message, string DecimalSeperatorSymbol,
            string GroupingSeperatorSymbol, string NumberOfDecimalDigits, bool IsValidationRequired, string AllowNegative)
        {
            this.DataType = DataType;
            this.Type=Type;
            this.UIType=UIType;
            this.IsMandatory=IsMandatory;
            this.MaxLegth=MaxLegth;
            this.MinValue=MinValue;
            this.MaxValue=MaxValue;            
            this.NotRequiredValue=NotRequiredValue;
            this.Message=Message;
            this.DecimalSeperatorSymbol = DecimalSeperatorSymbol;
            this.GroupingSeperatorSymbol = GroupingSeperatorSymbol;
            this.NumberOfDecimalDigits = NumberOfDecimalDigits;
            this.IsValidationRequired = IsValidationRequired;
            // Only "false", in any letter case, turns negatives off; any other text keeps them on.
            // The argument must not be null, since ToUpper is called on it without a default.
            if (AllowNegative.ToUpper() == "FALSE")
                this.AllowNegative = false;
            else
                this.AllowNegative = true;
            // Called last, because it reads every field set above.
            this.SetValidationDetails();
        }

        /// <summary>
        /// Text-argument form. Each null or empty argument first gets a default, then the text is
        /// parsed. An unknown DataType falls back to None. Type, IsMandatory and the three numbers
        /// are parsed strictly and throw on text they cannot read.
        /// </summary>
        public Validations(string DataType, string Type, string UIType, string IsMandatory, string MaxLegth, string MinValue, string MaxValue, string NotRequiredValue, string Message,
            string DecimalSeperatorSymbol, string GroupingSeperatorSymbol, string NumberOfDecimalDigits, string IsValidationRequired, string AllowNegative)
        {
            bool blnValidDataTypeFound = false;
            if (string.IsNullOrEmpty(DataType))
                DataType = "None";
            if (string.IsNullOrEmpty(Type))
                Type = "None";
            if (string.IsNullOrEmpty(IsMandatory))
                IsMandatory = "false";
            if (string.IsNullOrEmpty(MaxLegth))
                MaxLegth = "0";
            if (string.IsNullOrEmpty(MinValue))
                MinValue = "0";
            if (string.IsNullOrEmpty(MaxValue))
                MaxValue = "0";
            if (string.IsNullOrEmpty(DecimalSeperatorSymbol))
                DecimalSeperatorSymbol = ".";
            if (string.IsNullOrEmpty(GroupingSeperatorSymbol))
                GroupingSeperatorSymbol = ",";
            if (string.IsNullOrEmpty(NumberOfDecimalDigits))
                NumberOfDecimalDigits = "2";
            // Validation stays on unless the text is "false" in some letter case. For example
            // "no", "0" or null all become "true", so bool.Parse below always gets a readable
            // value.
            if ((string.IsNullOrEmpty(IsValidationRequired)) || (IsValidationRequired.ToUpper() != "FALSE"))
                IsValidationRequired = "true";
            if (string.IsNullOrEmpty(NotRequiredValue))
                NotRequiredValue = "";
            if (string.IsNullOrEmpty(AllowNegative))
                AllowNegative = "true";

            // Case-insensitive match against the enum's member names. For example, "float" matches
            // Float and is then parsed with ignoreCase. Numeric text such as "2" matches no name,
            // so blnValidDataTypeFound stays false and DataType becomes None instead of throwing.
            foreach (string strDT in Enum.GetNames(typeof(DataTypes))) 
            {
                if (strDT.ToUpper() ==  DataType.ToUpper()) 
                { 
                    this.DataType = (DataTypes)Enum.Parse(typeof(DataTypes),DataType,true);
                    blnValidDataTypeFound = true;
                    break; 
                }
            }
            if (blnValidDataTypeFound == false)
                this.DataType = DataTypes.None;                

            // Unlike DataType, Type is parsed directly, ignoring case. Text that names no
            // ValidationTypes member throws ArgumentException.
            this.Type = (ValidationTypes)Enum.Parse(typeof(ValidationTypes),Type,true);
            // UIType gets no default above, so it must not be null here. Upper-casing it lets the
            // mandatory check compare against upper-case names.
            this.UIType=UIType.ToUpper();
            // bool.Parse accepts "true" or "false" in any case and throws FormatException on other
            // text such as "yes".
            this.IsMandatory=bool.Parse(IsMandatory);
            // Convert.ToInt64 throws on non-numeric text such as "10px". Empty text was already
            // replaced by "0".
            this.MaxLegth = Convert.ToInt64(MaxLegth);
            this.MinValue = Convert.ToInt64(MinValue);
            this.MaxValue = Convert.ToInt64(MaxValue);
            this.NotRequiredValue = NotRequiredValue;
            this.Message = Message;        
            this.GroupingSeperatorSymbol = GroupingSeperatorSymbol;
            this.DecimalSeperatorSymbol = DecimalSeperatorSymbol;
            this.NumberOfDecimalDigits = NumberOfDecimalDigits;
            this.IsValidationRequired = bool.Parse(IsValidationRequired);            
            if (AllowNegative.ToUpper() == "FALSE")
                this.AllowNegative = false;
            else
                this.AllowNegative = true;
            this.SetValidationDetails();
        }

        /// <summary>
        /// Builds the client-side validation strings from the fields. Each script call is wrapped
        /// in double quotes, and the results are written as JavaScript array literals of the form
        /// new Array (...). Data-type checks are tied to keyup, while Maxlength and Range move the
        /// rule check to blur. Every output field starts as empty text, so a column with no checks
        /// gets empty strings rather than null.
        /// </summary>
        private void SetValidationDetails()
        {
            string strValidationArguement = null;
            string strDataTypeArguement = null;
            string strDataTypeAndValidationFunction = null;
            // Written unquoted into the Float call as a JavaScript boolean literal.
            string strAllowNegative = "false";

            DatatypeValidateOn = "onkeyup";
            DatatypeValidtionFunction = "";

            ValidateOn = "onkeyup";
            ValidtionFunction = "";
            IsMandatoryFunction = "";

            DatatypeAndValidtionFunction = "";

            // Data-type checks are built only when validation is required. String gives an empty
            // call, and a type with no case here, such as None, leaves the argument null. In both
            // cases no data-type array is produced.
            if (IsValidationRequired)
            {
                switch (this.DataType)
                {
                    case DataTypes.String:
                        strDataTypeArguement = "";
                        break;

                    case DataTypes.Integer:
                        strDataTypeArguement = "\"List_Validate_Numeric(this, '', ''); \"";
                        break;

                    case DataTypes.Float:
                        // AllowNegative affects only Float; the Currency call takes no such
                        // argument.
                        if (AllowNegative)
                            strAllowNegative = "true";                        
                        // With ".", ",", "2" and negatives allowed, this yields
                        // "List_Validate_Float(this, '', '.', ',', '2', true); " including its
                        // enclosing double quotes.
                        strDataTypeArguement = "\"List_Validate_Float(this, '', '" + DecimalSeperatorSymbol + "', '" + GroupingSeperatorSymbol + "', '" + NumberOfDecimalDigits + "', " + strAllowNegative + "); \"";
                        break;

                    case DataTypes.Currency:
                        strDataTypeArguement = "\"List_Validate_Currency(this, '', '" + DecimalSeperatorSymbol + "', '" + GroupingSeperatorSymbol + "', '" + NumberOfDecimalDigits + "'); \"";
                        break;
                }
            }

            // The rule check is built whether or not IsValidationRequired is set. Any other
            // ValidationTypes value leaves the rule argument null and ValidateOn at onkeyup.
            switch (this.Type)
            {
                case ValidationTypes.Maxlength:
                    ValidateOn = "" +
                        "onblur";
                    // For example, MaxLegth 50 gives "List_Validate_Length(this, '', 50); ".
                    strValidationArguement = "\"List_Validate_Length(this, '', " + this.MaxLegth + "); \"";
                    break;

                case ValidationTypes.Range:
                    ValidateOn = "onblur";
                    // For example, Min 0 and Max 100 give "List_Validate_Range(this, '', '',
                    // 0,100); ".
                    strValidationArguement = "\"List_Validate_Range(this, '', '', " + this.MinValue + "," + this.MaxValue + "); \"";
                    break;                
            }            

                // The combined list starts from the data-type call alone and gains the rule call
                // only when both exist. A rule with no data-type call therefore leaves the
                // combined string empty.
                strDataTypeAndValidationFunction = strDataTypeArguement;
                if ((!string.IsNullOrEmpty(strValidationArguement)) && (!string.IsNullOrEmpty(strDataTypeAndValidationFunction)))
                    strDataTypeAndValidationFunction = strDataTypeAndValidationFunction + "," + strValidationArguement;

                // When both calls would fire on the same event, they move into the rule list
                // together, data-type call first, and the data-type list is cleared. One handler
                // then runs both in order.
                if ((DatatypeValidateOn.Equals(ValidateOn, StringComparison.OrdinalIgnoreCase)) && (!string.IsNullOrEmpty(strDataTypeArguement)) && (!string.IsNullOrEmpty(strValidationArguement)))
                {
                    strValidationArguement = strDataTypeArguement + "," + strValidationArguement;
                    strDataTypeArguement = "";
                }
                               
                // Worked case: Float with the defaults and Range 0 to 100. Blur differs from
                // keyup, so nothing merges. DatatypeValidtionFunction becomes new Array
                // ("List_Validate_Float(...)") and ValidtionFunction becomes new Array
                // ("List_Validate_Range(...)"). DatatypeAndValidtionFunction holds both calls,
                // comma-separated, in one array.
                if (!string.IsNullOrEmpty(strDataTypeArguement))
                    DatatypeValidtionFunction = DatatypeValidtionFunction + "new Array (" + strDataTypeArguement + ")";
                
                if (!string.IsNullOrEmpty(strValidationArguement))
                    ValidtionFunction = ValidtionFunction + "new Array (" + strValidationArguement + ")";

                if (!string.IsNullOrEmpty(strDataTypeAndValidationFunction))
                    DatatypeAndValidtionFunction = DatatypeAndValidtionFunction + "new Array (" + strDataTypeAndValidationFunction + ")";

            // The mandatory check depends only on IsMandatory and UIType, not on
            // IsValidationRequired. It is a plain statement string, not an array.
            if (this.IsMandatory == true)
            {
                // Only these control types (UIType, upper-cased when read) get a mandatory check.
                if (this.UIType == "EDITBOX")
                {
                    IsMandatoryFunction = "List_Validate_Mandatory(this, '', 'EDITBOX', '" + this.NotRequiredValue + "'); ";
                }
                else if (this.UIType == "TEXTAREA")
                {
                    IsMandatoryFunction = "List_Validate_Mandatory(this, '', 'TEXTAREA', '" + this.NotRequiredValue + "'); ";
                }
                else if (this.UIType == "JCALENDAR")
                {
                    // The calendar kind is passed to the script as 'CALENDAR', not 'JCALENDAR'.
                    IsMandatoryFunction = "List_Validate_Mandatory(this, '', 'CALENDAR', '" + this.NotRequiredValue + "'); ";
                }
                else if (this.UIType == "DROPDOWNLIST")
                {
                    IsMandatoryFunction = "List_Validate_Mandatory(this, '', 'DROPDOWNLIST', '" + this.NotRequiredValue + "'); ";
                }
                else if (this.UIType == "TREEVIEW")
                {
                    // A tree view is checked on the client as 'MULTISELECT'. Any UIType not
                    // matched in this chain leaves IsMandatoryFunction empty, so IsMandatory has
                    // no script for it.
                    IsMandatoryFunction = "List_Validate_Mandatory(this, '', 'MULTISELECT', '" + this.NotRequiredValue + "'); ";
                }
            }
        }
    }
}
