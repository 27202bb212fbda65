/*
 * Builds the column metadata and the client-side validation wiring for a list control that is
 * configured by an XML column definition. GetHeaderInfo walks each displayed Column element,
 * resolves defaults for sizes, flags, alignment and localized text, calls
 * PrepareColumnValidationObj to attach a Validations object built from the column's data type and
 * its first Validation child, then applies optional number and date formats and sorts the list.
 * SetValidationJavaScript later reads a Header to attach client event handlers to a rendered
 * control. PrepareJavascriptFunction reads the header list back from ViewState and uses
 * PrepareValidationElementArray to emit one ValidateListFields call. DisplayMoreChangesImage
 * builds a change-history icon tag for a subgrid cell.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welbeza.Solutions;

[assembly:System.Web.UI.TagPrefix("Welbeza.CustomControls", "Welbeza")]

namespace Welbeza.CustomControls
{
    #region Constructor
    /// <summary>
    /// List control displays a list based on properties set in List .xml
    /// </summary>
    public partial class ListControl : SquareBlankSection
    {
        #region DisplayMoreChangesImage
        /// <summary>
        /// Display More changes Link as Image in the respective column of the subgrid
        /// using Change Management Details.
        /// </summary>
        /// <param name="xpnavColumn">Gets the respective column in the subgrid displaying values</param>
        /// <param name="PrimaryKeyValue">Gets the Primary Key Value of the grid row displaying in subgrid</param>
        /// <returns>Image Tag</returns>
        private string DisplayMoreChangesImage(XPathNavigator xpnavColumn, string PrimaryKeyValue)
        {
            // The tag is emitted only when IsChanged is set; otherwise the method returns null, so
            // callers must handle a null result rather than an empty string.
            if (IsChanged)
            {
                // The image path is built from TenantName, the current theme and ChangeImageName.
                // The click handler passes four properties of the ChangeManagementJSParam stored
                // in JSParamObject under the column's Name attribute, then the row's primary key,
                // each as a single-quoted JavaScript argument to GetChangeFieldDetails.
                return "<img src=\"/" + TenantName + "/App_Themes/" + this.ThemeName + "/images/" + ChangeImageName + "\" width=\"15px\" height=\"12px\" alt=\"\" style=\"border:0;padding-top:6px;cursor:pointer;cursor:hand;\" title=\"" +
                        Localization.GetString("ALResource", TenantName, "ChangeManagement_PreviousChange") + "\" onclick=\"javascript:GetChangeFieldDetails(event,'" +
                            ((ChangeManagementJSParam)JSParamObject[xpnavColumn.GetAttribute("Name", "")]).FieldNameInSchema + "','" +
                            ((ChangeManagementJSParam)JSParamObject[xpnavColumn.GetAttribute("Name", "")]).ObjectType + "','" +
                            ((ChangeManagementJSParam)JSParamObject[xpnavColumn.GetAttribute("Name", "")]).ObjectTypeName + "','" +
                            ((ChangeManagementJSParam)JSParamObject[xpnavColumn.GetAttribute("Name", "")]).RelationshipName + "','" +
                            PrimaryKeyValue + "');\" />";
            }
            // Null tells the caller that no change icon applies to this cell.
            return null;
        }
        #endregion

        #region GetHeaderInfo
        /// <summary>
        /// To Prepare Header details list from List.xml
        /// This list Contains all the attribute details with respect to each Column
        /// </summary>
        /// <param name="nav">Reference to the actual xml as XPath navigator</param>
        /// <param name="HeaderInfo">Is of type Header ie stores all Column info present in the List XML</param>
        private void GetHeaderInfo(XPathNavigator nav, ref List<Header> HeaderInfo)
        {
            // Position of the most recently added Header in HeaderInfo. It is used to post-edit
            // that entry with format settings, so it matches the list index only while the list
            // arrives empty and only displayed columns are counted.
            int HeaderIndex = 0;
            // RowAlign, RowValign and Target are declared outside the loop but reassigned for
            // every displayed column, so no value leaks from one column to the next.
            string RowAlign = null;
            string RowValign = null;
            string Target = null;
            string SortExpression = null;
            // A personalization file path takes precedence; only when it is null or empty is the
            // tenant's configured Formats XML path used. The same path is handed to every Header
            // and gates the formatting step below.
            string FormatFileLocation = PersonalizationFilePath;
            // Only direct Column children of the supplied node are visited, in document order; the
            // final Sort reorders them.
            XPathNodeIterator HeaderItr = nav.SelectChildren("Column", "");
            string MetadataHiddenText = null;
            string ALButtonText = null;
            if (string.IsNullOrEmpty(FormatFileLocation))
            {
                FormatFileLocation = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "", "", "Formats");
            }
            while (HeaderItr.MoveNext())
            {
                // A fresh item list per column, so DropDownList columns never share option lists.
                List<DropDownListItem> Items = new List<DropDownListItem>();

                #region Prepare Header Info
                // A Column element with no attributes at all is skipped, and HeaderIndex does not
                // advance for it.
                if (HeaderItr.Current.HasAttributes)
                {
                    //DisplayState is read from List.xml. If the value is null or empty or is equal to Yes
                    //then the Header is displayed in the List else if the value is No then the Column is
                    //not displayed in List.
                    if (HeaderItr.Current.GetAttribute("DisplayState", "") == "" || string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("DisplayState", "")) ||
                        string.Compare(HeaderItr.Current.GetAttribute("DisplayState", ""), "Yes", true) == 0)
                    {
                        // Control size defaults depend on UIType, compared case-insensitively:
                        // EditBox gets 15 high by 50 wide, Image and ImageURL get 0 by 0, and
                        // every other type gets 40 by 80.
                        int ControlHeight = 0;
                        int ControlWidth = 0;

                        bool HtmlDecode = false;
                        bool IsDisabled = false;

                        if (string.Compare(HeaderItr.Current.GetAttribute("UIType", ""), "EditBox", true) == 0)
                        {
                            ControlHeight = 15;
                            ControlWidth = 50;
                        }
                        else if (string.Compare(HeaderItr.Current.GetAttribute("UIType", ""), "Image", true) != 0 && string.Compare(HeaderItr.Current.GetAttribute("UIType", ""), "ImageURL", true) != 0)
                        {
                            ControlHeight = 40;
                            ControlWidth = 80;
                        }
                        else
                        {
                            ControlHeight = 0;
                            ControlWidth = 0;
                        }

                        // An explicit ControlWidth overrides the default. TryParse writes 0 on
                        // failure, so the fallback restores 50 for EditBox and 80 for any other
                        // UIType, including Image columns whose default was 0. For example,
                        // ControlWidth="wide" on an ImageURL column ends as 80.
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("ControlWidth", "")))
                        {
                            if (!Int32.TryParse(HeaderItr.Current.GetAttribute("ControlWidth", ""), out ControlWidth))
                            {
                                if (string.Compare(HeaderItr.Current.GetAttribute("UIType", ""), "EditBox", true) == 0)
                                {
                                    ControlWidth = 50;
                                }
                                else
                                {
                                    ControlWidth = 80;
                                }
                            }
                        }

                        // ControlHeight follows the same rule as width: a parsable value wins, and
                        // an unparsable one becomes 15 for EditBox or 40 for any other UIType.
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("ControlHeight", "")))
                        {
                            if (!Int32.TryParse(HeaderItr.Current.GetAttribute("ControlHeight", ""), out ControlHeight))
                            {
                                if (string.Compare(HeaderItr.Current.GetAttribute("UIType", ""), "EditBox", true) == 0)
                                {
                                    ControlHeight = 15;
                                }
                                else
                                {
                                    ControlHeight = 40;
                                }
                            }
                        }
                        // Boolean.TryParse accepts only "True" or "False" in any case. Any other
                        // text, such as "Yes", leaves IsDisabled false.
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("IsDisabled", "")))
                        {
                            if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("IsDisabled", ""), out IsDisabled))
                            {
                                IsDisabled = false;
                            }

                        }
                        // HTMLDecoding follows the same rule: absent or unparsable means no
                        // decoding.
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("HTMLDecoding", "")))
                        {
                            if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("HTMLDecoding", ""), out HtmlDecode))
                            {
                                HtmlDecode = false;
                            }
                        }

                        // The date parts stay empty strings unless the column is a JCalendar, so
                        // Header always receives non-null values for them.
                        string Day = "";
                        string Month = "";
                        string Year = "";
                        string JCalendarDisplayDate = "";
                        if (string.Compare(HeaderItr.Current.GetAttribute("UIType", ""), "JCalendar", true) == 0)
                        {
                            Day = HeaderItr.Current.GetAttribute("Day", "");
                            Month = HeaderItr.Current.GetAttribute("Month", "");
                            Year = HeaderItr.Current.GetAttribute("Year", "");
                            JCalendarDisplayDate = HeaderItr.Current.GetAttribute("JCalendarDisplayDate", "");
                        }

                        // Items are read only for a DropDownList column that has child elements.
                        // Non-Item children are skipped but still advance the iterator.
                        if (string.Compare(HeaderItr.Current.GetAttribute("UIType", ""), "DropDownList", true) == 0 && HeaderItr.Current.HasChildren)
                        {
                            XPathNodeIterator itr = HeaderItr.Current.SelectChildren(XPathNodeType.Element);
                            // Count is taken before the first MoveNext and the loop runs exactly
                            // that many times, each pass reading the current node and then
                            // advancing once.
                            int itCount = itr.Count;
                            itr.MoveNext();
                            for (int i = 0; i < itCount; i++)
                            {
                                if (itr.Current.Name == "Item")
                                {
                                    bool Selected;
                                    // Selected is true only for the text TRUE in any case; a
                                    // missing attribute reads as empty and gives false.
                                    if (itr.Current.GetAttribute("Selected", "").ToUpper() == "TRUE")
                                    {
                                        Selected = true;
                                    }
                                    else
                                    {
                                        Selected = false;
                                    }
                                    // A DisplayTextID makes the option text a localized resource
                                    // lookup. Without one, the literal Text attribute is used. In
                                    // both cases Value is taken as written.
                                    if (!string.IsNullOrEmpty(itr.Current.GetAttribute("DisplayTextID", "")))
                                    {
                                        Items.Add(new DropDownListItem(Localization.GetString("ALResource", TenantName, itr.Current.GetAttribute("DisplayTextID", "")), itr.Current.GetAttribute
                                            ("Value", ""), Selected));
                                    }
                                    else
                                    {
                                        Items.Add(new DropDownListItem(itr.Current.GetAttribute("Text", ""), itr.Current.GetAttribute("Value", ""), Selected));
                                    }
                                }
                                itr.MoveNext();
                            }
                        }
                        // ShowCurrency defaults to true, and an unparsable value also gives true.
                        bool ShowCurrency = true;
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("ShowCurrency", "")))
                        {
                            if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("ShowCurrency", ""), out ShowCurrency))
                            {
                                ShowCurrency = true;
                            }
                        }
                        // ShowButton is false when the attribute is absent, but an unparsable
                        // value sets it to true. ShowChecked below behaves the same way.
                        bool ShowButton = false;
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("ShowButton", "")))
                        {
                            if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("ShowButton", ""), out ShowButton))
                            {
                                ShowButton = true;
                            }
                        }
                        bool ShowChecked = false;
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("ShowChecked", "")))
                        {
                            if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("ShowChecked", ""), out ShowChecked))
                            {
                                ShowChecked = true;
                            }
                        }
                        // Negative-value highlighting is on unless the attribute parses to false.
                        bool IsShowNegativeHighlighted = true;
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("IsShowNegativeHighlighted", "")))
                        {
                            if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("IsShowNegativeHighlighted", ""), out IsShowNegativeHighlighted))
                            {
                                IsShowNegativeHighlighted = true;
                            }
                        }

                        // A control-level ReadOnly action mode forces every column read-only and
                        // ignores the column's own IsReadOnly attribute. Read-only columns are
                        // later skipped by both validation paths.
                        bool IsReadOnly = false;

                        if (InBuiltActions != ListControl.InBuiltActionMode.ReadOnly)
                        {
                            if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("IsReadOnly", "")))
                            {
                                if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("IsReadOnly", ""), out IsReadOnly))
                                {
                                    IsReadOnly = false;
                                }
                            }
                        }
                        else
                        {
                            IsReadOnly = true;
                        }

                        bool IsUniqueSuggestion = false;
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("IsUniqueSuggestion", "")))
                        {
                            if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("IsUniqueSuggestion", ""), out IsUniqueSuggestion))
                            {
                                IsUniqueSuggestion = false;
                            }
                        }

                        bool ShowSuggestionSearchIcon = false;
                        if (!string.IsNullOrEmpty(HeaderItr.Current.GetAttribute("ShowSuggestionSearchIcon", "")))
                        {
                            if (!Boolean.TryParse(HeaderItr.Current.GetAttribute("ShowSuggestionSearchIcon", ""), out ShowSuggestionSearchIcon))
                            {
                                ShowSuggestionSearchIcon = false;
                            }
                        }


                        // GetAttribute returns an empty string for a missing attribute, so the
                        // IsNullOrEmpty checks below detect absence.
                        RowAlign = HeaderItr.Current.GetAttribute("RowAlign", "");
                        RowValign = HeaderItr.Current.GetAttribute("RowValign", "");
                        Target = HeaderItr.Current.GetAttribute("Target", "");
                        // Alignments are lower-cased for output, with defaults of left and middle.
                        // Target keeps its original case and defaults to _self.
                        if (string.IsNullOrEmpty(RowAlign))
                        {
                            RowAlign = "left";
                        }
                        else
                        {
                            RowAlign = HeaderItr.Current.GetAttribute("RowAlign", "").ToLower();
                        }

                        if (string.IsNullOrEmpty(RowValign))
                        {
                            RowValign = "middle";
                        }
                        else
                        {
                            RowValign = HeaderItr.Current.GetAttribute("RowValign", "").ToLower();
                        }
                        if (string.IsNullOrEmpty(Target))
                        {
                            Target = "_self";
                        }
                        else
                        {
                            Target = HeaderItr.Current.GetAttribute("Target", "");
                        }

                        // The button style defaults to a link button. Only the values ALButton and
                        // ALImageButton, compared case-insensitively, change it.
                        ALButton.ALButtonType ALButtonType = ALButton.ALButtonType.ALLinkButton;

                        if (string.Compare(HeaderItr.Current.GetAttribute("ALButtonType", ""), "ALButton", true) == 0)
                        {
                            ALButtonType = ALButton.ALButtonType.ALButton;
                        }
                        else if (string.Compare(HeaderItr.Current.GetAttribute("ALButtonType", ""), "ALImageButton", true) == 0)
                        {
                            ALButtonType = ALButton.ALButtonType.ALImageButton;
                        }



                        // Header text and button text are resolved through the Localization helper
                        // from this column node. Only the header text lookup also receives the
                        // control's PlaceHoldersForLocalization.
                        MetadataHiddenText = Localization.GetStringEx("ALResource", TenantName, "DisplayTextID", "DisplayValue", null, HeaderItr.Current, this.PlaceHoldersForLocalization);

                        ALButtonText = Localization.GetString("ALResource", TenantName, "ALButtonTextID", "ALButtonText", null, HeaderItr.Current);

                        // An absent SortExpression stays an empty string, never null.
                        SortExpression = HeaderItr.Current.GetAttribute("SortExpression", "");
                        if (string.IsNullOrEmpty(SortExpression))
                        {
                            SortExpression = "";
                        }
                        // The newline flag is passed on as text rather than parsed, defaulting to
                        // "True" when the attribute is empty or missing.
                        string ReplaceNewlinewithBR = "True";
                        if (HeaderItr.Current.GetAttribute("ReplaceNewlinewithBR", "") != "")
                        {
                            ReplaceNewlinewithBR = HeaderItr.Current.GetAttribute("ReplaceNewlinewithBR", "");
                        }
                        else
                        {
                            ReplaceNewlinewithBR = "True";
                        }
                        // The validation object must be built before the Header, because it is a
                        // constructor argument.
                        Validations Validation = PrepareColumnValidationObj(HeaderItr.Current);
                        // Order goes through Convert.ToInt32, so an empty or non-numeric Order
                        // attribute throws FormatException and aborts the whole header build.
                        // Align and Valign are lower-cased, while all other attributes pass
                        // through as read.
                        HeaderInfo.Add(new Header(HeaderItr.Current.GetAttribute("Name", ""),
                            MetadataHiddenText,
                            Convert.ToInt32(HeaderItr.Current.GetAttribute("Order", "")),
                            HeaderItr.Current.GetAttribute("Width", ""),
                            HeaderItr.Current.GetAttribute("Align", "").ToLower(),
                            HeaderItr.Current.GetAttribute("Valign", "").ToLower(),
                            HeaderItr.Current.GetAttribute("SortDataType", ""),
                            HeaderItr.Current.GetAttribute("ApplySort", ""),
                            RowAlign, RowValign,
                            HeaderItr.Current.GetAttribute("UIType", ""),
                            Target,
                            HeaderItr.Current.GetAttribute("cssColumnHeader", ""),
                            HeaderItr.Current.GetAttribute("cssColumnData", ""),
                            ControlHeight,
                            ControlWidth, HeaderItr.Current.GetAttribute("ControlCssClass", ""), Day, Month, Year,
                            JCalendarDisplayDate,
                            HeaderItr.Current.GetAttribute("EventType", ""), FormatFileLocation,
                            Items,
                            HeaderItr.Current.GetAttribute("EventHandler", ""),
                            HtmlDecode,
                            ShowCurrency,
                            ShowButton,
                            ShowChecked,
                            IsDisabled,
                            ALButtonText,
                            ALButtonType,
                            HeaderItr.Current.GetAttribute("ViewLargeThumbnailOnMouseOver", ""),
                            IsShowNegativeHighlighted,
                            HeaderItr.Current.GetAttribute("cssHighlightedData", ""),
                            HeaderItr.Current.GetAttribute("NAMEDHIERARCHYID", ""),
                            IsReadOnly, HeaderItr.Current.GetAttribute("SuggestionHandlerURL", ""),
                            HeaderItr.Current.GetAttribute("SuggestionAlertMessageID", ""),
                            IsUniqueSuggestion, ShowSuggestionSearchIcon, SortExpression,
                            HeaderItr.Current.GetAttribute("RelationshipNameWithAsset", ""),
                            HeaderItr.Current.GetAttribute("DefaultFacetForAsset", ""),
                            Validation,
                            HeaderItr.Current.GetAttribute("TreeXML", ""),
                            HeaderItr.Current.GetAttribute("WEBSERVICECONFIGID", ""),
                            HeaderItr.Current.GetAttribute("SELECTIONMODE", ""), HeaderItr.Current.GetAttribute("SHOWSELECTEDVALUEPATH", ""),
                            ReplaceNewlinewithBR));
                        
                        string NumberDecimalDigits = "";
                        string ZDateFieldFormat = "";
                        string DateTimeFieldFormat = "";
                        
                        // Column-specific formats are written onto the Header just added at
                        // HeaderIndex, and only when a format file location is known.
                        if (FormatFileLocation != "")
                        {
                            string strColumnFormattingRequired;
                            string strTimeFormattingRequired;
                            // The raw attribute text is stored on the Header, and it is an empty
                            // string when the attribute is missing.
                            if (HeaderItr.Current.GetAttribute("FormattingRequired", "") != null)
                            {
                                strColumnFormattingRequired = HeaderItr.Current.GetAttribute("FormattingRequired", "");
                            }
                            else
                            {
                                strColumnFormattingRequired = "No";
                            }
                            HeaderInfo[HeaderIndex].ColumnFormattingRequired = strColumnFormattingRequired;
                            
                            if (HeaderItr.Current.GetAttribute("TimeFormattingRequired", "") != null)
                            {
                                strTimeFormattingRequired = HeaderItr.Current.GetAttribute("TimeFormattingRequired", "");
                            }
                            else
                            {
                                strTimeFormattingRequired = "No";
                            }
                            HeaderInfo[HeaderIndex].TimeFormattingRequired = strTimeFormattingRequired;


                            // Number and date overrides apply only when FormattingRequired is YES
                            // in any case; other values leave the Header's format defaults
                            // untouched.
                            if (strColumnFormattingRequired.ToUpper().ToString() == "YES")
                            {
                                if (HeaderItr.Current.GetAttribute("NumberDecimalDigits", "") != "")
                                {
                                    NumberDecimalDigits = HeaderItr.Current.GetAttribute("NumberDecimalDigits", "");
                                    // The UIType check here is case-sensitive, so only the exact
                                    // text CURRENCY routes the digits to the currency format. Any
                                    // other casing falls through to the DataType switch.
                                    if (HeaderItr.Current.GetAttribute("UIType", "") == "CURRENCY")
                                    {
                                        HeaderInfo[HeaderIndex].objFormat.ColumnCurrencyDecimalDigits = NumberDecimalDigits;
                                    }
                                    else
                                    {
                                        // The DataType switch picks which decimal-digit setting
                                        // receives the value. FLOAT and CURRENCY have their own
                                        // settings, and NUMBER, INTEGER and any unrecognized or
                                        // empty type all set the number digits.
                                        switch (HeaderItr.Current.GetAttribute("DataType", "").ToUpper())
                                        {
                                            case "FLOAT":
                                                HeaderInfo[HeaderIndex].objFormat.ColumnFloatDecimalDigits = NumberDecimalDigits;
                                                break;
                                            case "CURRENCY":
                                                HeaderInfo[HeaderIndex].objFormat.ColumnCurrencyDecimalDigits = NumberDecimalDigits;
                                                break;
                                            case "NUMBER":
                                            case "INTEGER":
                                            default:
                                                HeaderInfo[HeaderIndex].objFormat.ColumnNumberDecimalDigits = NumberDecimalDigits;
                                                break;
                                        }
                                    }

                                }
                                // Date and date-time formats are independent: each is applied only
                                // when its own attribute is non-empty.
                                if (HeaderItr.Current.GetAttribute("DateFieldFormat", "") != "")
                                {
                                    ZDateFieldFormat = HeaderItr.Current.GetAttribute("DateFieldFormat", "");
                                    HeaderInfo[HeaderIndex].objFormat.ColumnDateFieldFormat = ZDateFieldFormat;
                                }
                                if (HeaderItr.Current.GetAttribute("DateTimeFieldFormat", "") != "")
                                {
                                    DateTimeFieldFormat = HeaderItr.Current.GetAttribute("DateTimeFieldFormat", "");
                                    HeaderInfo[HeaderIndex].objFormat.ColumnDateTimeFieldFormat = DateTimeFieldFormat;
                                }
                            }
                        }
                        // Advanced only for columns that were displayed and added, keeping
                        // HeaderIndex aligned with the entries appended in this call.
                        HeaderIndex++;
                    }
                }
                #endregion  
            }
            // The list is reordered with Header's own comparison only after all columns are added,
            // so HeaderIndex-based edits above must happen before this point.
            HeaderInfo.Sort();
        }
        #endregion

        #region PrepareColumnValidationObj
        /// <summary>
        /// Prepares list of Validations for each column.
        /// Key is Validation Name and Value is function may be return type of string or Boolean.
        /// Example:
        /// an IsMandatory key may contain the function ALCM_IsMandatory_Column0_0() 
        /// with return type Boolean   
        /// </summary>
        /// <param name="ColumnNavigator"></param>
        /// <returns></returns>
        private Validations PrepareColumnValidationObj(XPathNavigator ColumnNavigator)
        {
            XPathNavigator ValidationsNavigator = null;
            string FormatFileLocation = null;
            string ColumnNumberDecimalSeparator = null;
            string ColumnNavigatorSeparator = null;
            string ColuMNDataType = null;
            string ColumnNumberDecimalDigits = null;
            Welbeza.CustomControls.HelperClasses.Formats objFormats = null;

            
            // The format file is resolved the same way as in GetHeaderInfo, and a new Formats
            // object is loaded from it for every column.
            FormatFileLocation = PersonalizationFilePath;
            
            if (string.IsNullOrEmpty(FormatFileLocation))
            {
                FormatFileLocation = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "", "", "Formats");
            }

            objFormats = new Welbeza.CustomControls.HelperClasses.Formats(FormatFileLocation);

            // A missing DataType is treated as String only for choosing separators. String and any
            // unrecognized type match no case, so the separator and digit values stay null.
            ColuMNDataType = ColumnNavigator.GetAttribute("DataType", "");
            if (string.IsNullOrEmpty(ColuMNDataType))
            {
                ColuMNDataType = "String";
            }

            // Each numeric family takes its group separator, decimal separator and decimal digits
            // from its own section of the format file. For example, a FLOAT column receives the
            // float separators and float digit count.
            switch (ColuMNDataType.ToUpper())
            {
                case "INTEGER":
                case "NUMBER":
                    ColumnNavigatorSeparator = objFormats.ColumnNumberGroupSeparator;
                    ColumnNumberDecimalSeparator = objFormats.ColumnNumberDecimalSeparator;
                    ColumnNumberDecimalDigits = objFormats.ColumnNumberDecimalDigits;
                    break;
                case "FLOAT":
                    ColumnNavigatorSeparator = objFormats.ColumnFloatGroupSeparator;
                    ColumnNumberDecimalSeparator = objFormats.ColumnFloatDecimalSeparator;
                    ColumnNumberDecimalDigits = objFormats.ColumnFloatDecimalDigits;
                    break;
                case "CURRENCY":
                    ColumnNavigatorSeparator = objFormats.ColumnCurrencyGroupSeparator;
                    ColumnNumberDecimalSeparator = objFormats.ColumnCurrencyDecimalSeparator;
                    ColumnNumberDecimalDigits = objFormats.ColumnCurrencyDecimalDigits;
                    break;
            }
            // Only the first Validation element under Validations is used; any further ones are
            // ignored.
            ValidationsNavigator = ColumnNavigator.SelectSingleNode("Validations/Validation");

            if (ValidationsNavigator != null)
            {
                // The raw DataType attribute is passed here, not the String default chosen above,
                // so Validations receives an empty string when the attribute is absent.
                return new Validations(ColumnNavigator.GetAttribute("DataType", ""),
                                         ValidationsNavigator.GetAttribute("Type", ""),
                                         ColumnNavigator.GetAttribute("UIType", ""),
                                         ColumnNavigator.GetAttribute("IsMandatory", ""),
                                         ValidationsNavigator.GetAttribute("MaxLength", ""),
                                         ValidationsNavigator.GetAttribute("MinValue", ""),
                                         ValidationsNavigator.GetAttribute("MaxValue", ""),
                                         ColumnNavigator.GetAttribute("NotRequiredValue", ""),
                                         ValidationsNavigator.GetAttribute("Message", ""),
                                         ColumnNumberDecimalSeparator,
                                         ColumnNavigatorSeparator,
                                         ColumnNumberDecimalDigits,
                                         ColumnNavigator.GetAttribute("IsValidationRequired", ""),
                                         ColumnNavigator.GetAttribute("AllowNegative", ""));
            }
            else
            {
                // Without a Validation element, the type, length, range and message slots are
                // passed as empty strings. Mandatory, not-required-value, separator and negative
                // settings still come from the column.
                return new Validations(ColumnNavigator.GetAttribute("DataType", ""),
                                         "",
                                         ColumnNavigator.GetAttribute("UIType", ""),
                                         ColumnNavigator.GetAttribute("IsMandatory", ""),
                                         "",
                                         "",
                                         "",
                                         ColumnNavigator.GetAttribute("NotRequiredValue", ""),
                                         "",
                                         ColumnNumberDecimalSeparator,
                                         ColumnNavigatorSeparator,
                                         ColumnNumberDecimalDigits,
                                         ColumnNavigator.GetAttribute("IsValidationRequired", ""),
                                         ColumnNavigator.GetAttribute("AllowNegative", ""));
            }
        }
        #endregion

        #region SetValidationJavaScript
        /// <summary>
        /// Set the Validation scripts with respective controls
        /// </summary>
        /// <param name="ControlObj">Control to set the validation</param>
        /// <param name="ColumnHeaderInfo">Column Header</param>
        private void SetValidationJavaScript(ref WebControl ControlObj, Header ColumnHeaderInfo)
        {
            // Read-only columns get no client handlers at all, which matches
            // PrepareJavascriptFunction skipping them.
            if (ColumnHeaderInfo.IsReadOnly) //No validation is required for read only controls
            {
                return;
            }

            // The rule validation is wired only when both its event name and its function text are
            // present.
            if (!string.IsNullOrEmpty(ColumnHeaderInfo.Validation.ValidateOn) && !string.IsNullOrEmpty(ColumnHeaderInfo.Validation.ValidtionFunction))
            {
                // When the column's own EventType is the same event the validation uses, compared
                // case-insensitively, any existing attribute for it is removed and a single
                // List_EventHandler call runs the validation and passes the column's EventHandler
                // name. This prevents two separate handlers on one event.
                if (ColumnHeaderInfo.EventType != "" && ColumnHeaderInfo.EventHandler != "" && ColumnHeaderInfo.EventType.ToUpper() == ColumnHeaderInfo.Validation.ValidateOn.ToUpper())
                {
                    if (ControlObj.Attributes[ColumnHeaderInfo.EventType] != null)
                    {
                        ControlObj.Attributes.Remove(ColumnHeaderInfo.EventType);
                    }

                    // Single quotes in the function and handler text are backslash-escaped because
                    // they end up inside JavaScript string literals within the attribute value.
                    ControlObj.Attributes.Add(ColumnHeaderInfo.EventType, "List_EventHandler(this," + ColumnHeaderInfo.Validation.ValidtionFunction.Replace("'", "\\'") + ",'" + ColumnHeaderInfo.EventHandler.Replace("'", "\\'") + "',event)");

                }
                else
                {
                    // Otherwise the validation gets its own handler on its event, with an empty
                    // handler name.
                    ControlObj.Attributes.Add(ColumnHeaderInfo.Validation.ValidateOn, "List_EventHandler(this," + ColumnHeaderInfo.Validation.ValidtionFunction.Replace("'", "\\'") + ",'',event)");
                }
            }
            // The data-type validation follows the same combining rule as the rule validation
            // above, using its own event and function.
            if (!string.IsNullOrEmpty(ColumnHeaderInfo.Validation.DatatypeValidateOn) && !string.IsNullOrEmpty(ColumnHeaderInfo.Validation.DatatypeValidtionFunction))
            {
                if (ColumnHeaderInfo.EventType != "" && ColumnHeaderInfo.EventHandler != "" && ColumnHeaderInfo.EventType.ToUpper() == ColumnHeaderInfo.Validation.DatatypeValidateOn.ToUpper())
                {
                    if (ControlObj.Attributes[ColumnHeaderInfo.EventType] != null)
                    {
                        ControlObj.Attributes.Remove(ColumnHeaderInfo.EventType);
                    }
                    
                    ControlObj.Attributes.Add(ColumnHeaderInfo.EventType, "List_EventHandler(this," + ColumnHeaderInfo.Validation.DatatypeValidtionFunction.Replace("'", "\\'") + ",'" + ColumnHeaderInfo.EventHandler.Replace("'", "\\'") + "',event)");

                }
                else
                {
                    ControlObj.Attributes.Add(ColumnHeaderInfo.Validation.DatatypeValidateOn, "List_EventHandler(this," + ColumnHeaderInfo.Validation.DatatypeValidtionFunction.Replace("'", "\\'") + ",'',event)");
                }
                // Float columns also get a blur check. The data-type function text is reused with
                // List_Validate_Float( swapped for List_ValidateFloatOnBlur(. For example, a
                // function text of List_Validate_Float(x) yields
                // List_EventHandler(this,List_ValidateFloatOnBlur(x),'',event).
                if (ColumnHeaderInfo.Validation.DataType == DataTypes.Float)
                {
                    // If onblur already holds script, the new call is appended after it rather
                    // than replacing it, so earlier blur handlers still run.
                    if (string.IsNullOrEmpty(ControlObj.Attributes["onblur"]))
                    {
                        ControlObj.Attributes.Add("onblur", "List_EventHandler(this," + (ColumnHeaderInfo.Validation.DatatypeValidtionFunction.Replace("'", "\\'") + ",'',event)").Replace("List_Validate_Float(", "List_ValidateFloatOnBlur("));
                    }
                    else
                    {
                        ControlObj.Attributes.Add("onblur", ControlObj.Attributes["onblur"] + "List_EventHandler(this," + (ColumnHeaderInfo.Validation.DatatypeValidtionFunction.Replace("'", "\\'") + ",'',event)").Replace("List_Validate_Float(", "List_ValidateFloatOnBlur("));
                    }
                }
                // Currency columns get the same blur treatment, with List_Validate_Currency(
                // swapped for List_ValidateCurrencyOnBlur(.
                if (ColumnHeaderInfo.Validation.DataType == DataTypes.Currency)
                {
                    if (string.IsNullOrEmpty(ControlObj.Attributes["onblur"]))
                    {
                        ControlObj.Attributes.Add("onblur", "List_EventHandler(this," + (ColumnHeaderInfo.Validation.DatatypeValidtionFunction.Replace("'", "\\'") + ",'',event)").Replace("List_Validate_Currency(", "List_ValidateCurrencyOnBlur("));
                    }
                    else
                    {
                        ControlObj.Attributes.Add("onblur", ControlObj.Attributes["onblur"] + "List_EventHandler(this," + (ColumnHeaderInfo.Validation.DatatypeValidtionFunction.Replace("'", "\\'") + ",'',event)").Replace("List_Validate_Currency(", "List_ValidateCurrencyOnBlur("));
                    }
                }
            }
        }
        #endregion
        #region PrepareJavascriptFunction
        /// <summary>
        /// Prepares Javascript function to validate List controls.
        /// In the Javascript function all controls are passed as separate arrays.
        /// </summary>
        /// <returns>returns string which contains all the controls to be validated for Datatype,Mandatory </returns>
        public string PrepareJavascriptFunction()
        {
            // Three comma-separated lists are built in parallel: per-control ID and flag pairs,
            // mandatory-check functions, and data-type or validation functions. They are all
            // passed to one ValidateListFields call.
            StringBuilder ColAndTypeArray = null;
            StringBuilder ZFunctionsstring = null;
            StringBuilder IsMandatoyFunction = null;
            // Separate counters per UI type number the controls in column order. For example, the
            // second EditBox column gets the ID suffix _EB_2_$ROWID$, while TreeView uses the
            // column's position in the whole header list instead.
            int EdboxCount = 0;
            int TextAreaCount = 0;
            int JCalCount = 0;
            int DDLCount = 0;
            string Elementscolandtype_Col = null;
            string FunctionsForColumn = null;
            string IsMandatoryFunction = null;
            // The header list is read back from ViewState, so it must have been stored there
            // before this runs; a missing entry makes the Count access below throw.
            List<Header> HeaderInfo = (List<Header>)ViewState["HeaderInfo"];
            ColAndTypeArray = new StringBuilder(1024);
            IsMandatoyFunction = new StringBuilder(1024);
            ZFunctionsstring = new StringBuilder(1024);
            string PageSizeValue = (string)ViewState["PageSize"];

            for (int count = 0; count < HeaderInfo.Count; count++)
            {
                // Read-only columns are skipped and do not advance any counter, so suffix numbers
                // count only editable columns of each type.
                if (!HeaderInfo[count].IsReadOnly)
                {
                    // The outputs are reset for each column, so a UIType outside the switch
                    // contributes nothing instead of repeating the previous column's values.
                    Elementscolandtype_Col = IsMandatoryFunction = FunctionsForColumn = null;
                    switch (HeaderInfo[count].UIType.ToUpper())
                    {
                        case "EDITBOX":
                            EdboxCount++;
                            PrepareValidationElementArray("_EB_" + EdboxCount.ToString() + "_$ROWID$", HeaderInfo[count], out Elementscolandtype_Col, out IsMandatoryFunction, out FunctionsForColumn);
                            break;
                        case "TEXTAREA":
                            TextAreaCount++;
                            PrepareValidationElementArray("_TA_" + TextAreaCount.ToString() + "_$ROWID$", HeaderInfo[count], out Elementscolandtype_Col, out IsMandatoryFunction, out FunctionsForColumn);
                            break;
                        case "JCALENDAR":
                            JCalCount++;
                            PrepareValidationElementArray("_JCAL_" + JCalCount.ToString() + "_$ROWID$", HeaderInfo[count], out Elementscolandtype_Col, out IsMandatoryFunction, out FunctionsForColumn);
                            break;
                        case "DROPDOWNLIST":
                            DDLCount++;
                            PrepareValidationElementArray("_DDL_" + DDLCount.ToString() + "_$ROWID$", HeaderInfo[count], out Elementscolandtype_Col, out IsMandatoryFunction, out FunctionsForColumn);
                            break;
                        case "TREEVIEW":
                            PrepareValidationElementArray("_TV_" + count.ToString() + "_$ROWID$", HeaderInfo[count], out Elementscolandtype_Col, out IsMandatoryFunction, out FunctionsForColumn);
                            break;
                    }

                    // Each non-empty piece is joined with a comma and a space. A column that
                    // qualifies always yields non-empty text for all three outputs, even when a
                    // function is an empty JavaScript string, so the three arrays stay aligned
                    // index by index.
                    if (!string.IsNullOrEmpty(Elementscolandtype_Col))
                    {
                        if (ColAndTypeArray.Length > 0)
                        {
                            ColAndTypeArray.Append(", " + Elementscolandtype_Col);
                        }
                        else
                        {
                            ColAndTypeArray.Append(Elementscolandtype_Col);
                        }
                    }
                    if (!string.IsNullOrEmpty(FunctionsForColumn))
                    {
                        if (ZFunctionsstring.Length > 0)
                        {
                            ZFunctionsstring.Append(", " + FunctionsForColumn);
                        }
                        else
                        {
                            ZFunctionsstring.Append(FunctionsForColumn);
                        }
                    }
                    if (!string.IsNullOrEmpty(IsMandatoryFunction))
                    {
                        if (IsMandatoyFunction.Length > 0)
                        {
                            IsMandatoyFunction.Append(", " + IsMandatoryFunction);
                        }
                        else
                        {
                            IsMandatoyFunction.Append(IsMandatoryFunction);
                        }
                    }
                }
            }
            // An absent PageSize is normalized to "0", but the returned call is built without it.
            if (string.IsNullOrEmpty(PageSizeValue))
            {
                PageSizeValue = "0";
            }
            
            // The first argument joins ClientID and ID with an underscore. A result looks like
            // ValidateListFields('X_Y',new Array ( new Array ('_EB_1_$ROWID$','110')), new Array (
            // ''), new Array ( 'f()')), where X and Y are those two values and f() is the column's
            // function text.
            return "ValidateListFields('" + this.ClientID + "_" + this.ID + "',new Array (" + ColAndTypeArray.ToString() + "), new Array (" + IsMandatoyFunction.ToString() + "), new Array (" + ZFunctionsstring.ToString() + "))";
        }
        #endregion
        #region PrepareValidationElementArray
        /// <summary>
        /// Assigns reference variables with function calls based on validations and Data types.
        /// </summary>
        /// <param name="ControlPostfixID">Control name along with post id</param>
        /// <param name="HeaderInfo">Is of type Header ie stores all Column info present in the List XML</param>
        /// <param name="ValidationDetail">2D Array of ControlID, mandatory and datatype and validation function validation</param>
        /// <param name="IsMandatoryfunction">Function call string for Mandatory checking</param>
        /// <param name="ValidationFunction">Function call string for Datatype and validation checking</param>
        private void PrepareValidationElementArray(string ControlPostfixID, Header HeaderInfo, out string ValidationDetail, out string IsMandatoryfunction, out string ValidationFunction)
        {
            string sValidateEachControl = null;

            // Read-only headers yield three empty strings, the same as a column with nothing to
            // validate.
            if (!HeaderInfo.IsReadOnly)
            {
                // A column qualifies if it is mandatory, or has a combined data-type and
                // validation function, or has a mandatory-check function.
                if (HeaderInfo.Validation.IsMandatory || !string.IsNullOrEmpty(HeaderInfo.Validation.DatatypeAndValidtionFunction) || !string.IsNullOrEmpty(HeaderInfo.Validation.IsMandatoryFunction))
                {
                    // The flag string has three digits: mandatory, combined function present and
                    // mandatory function present. For example, a mandatory column with a data-type
                    // function but no mandatory function gives 110.
                    sValidateEachControl = HeaderInfo.Validation.IsMandatory ? "1" : "0";
                    sValidateEachControl = sValidateEachControl + (string.IsNullOrEmpty(HeaderInfo.Validation.DatatypeAndValidtionFunction) ? "0" : "1");
                    sValidateEachControl = sValidateEachControl + (string.IsNullOrEmpty(HeaderInfo.Validation.IsMandatoryFunction) ? "0" : "1");
                    // The control ID and flags form a two-element JavaScript array literal, and
                    // the leading space becomes part of the joined list.
                    ValidationDetail = " new Array ('" + ControlPostfixID + "','" + sValidateEachControl + "')";
                    // Both function strings are single-quoted JavaScript literals with inner
                    // quotes escaped. An empty function becomes '', which keeps this entry's
                    // position in the parallel arrays.
                    ValidationFunction = " '" + HeaderInfo.Validation.DatatypeAndValidtionFunction.Replace("'", "\\'") + "'";
                    IsMandatoryfunction = " '" + HeaderInfo.Validation.IsMandatoryFunction.Replace("'", "\\'") + "'";
                }
                else
                {
                    // Empty outputs tell PrepareJavascriptFunction to add nothing for this column.
                    ValidationDetail = "";
                    ValidationFunction = "";
                    IsMandatoryfunction = "";
                }
            }
            else
            {
                ValidationDetail = "";
                ValidationFunction = "";
                IsMandatoryfunction = "";
            }
        }
        #endregion
    }
    #endregion
}
