/*
 * Builds XML descriptions of a configured form for the UI and for search. It loads the form
 * configuration either from a file path or from inline XML, then finds the Form element whose Name
 * matches FormName. From there it produces one of three results: a FieldList merged with the
 * record data (GetFormInputXML), SEARCH and field-collection XML produced by an XSLT
 * (GetSearchAndFieldCollectionXML, GetHierarchicalSearchXML), or the whole form's data gathered by
 * two GetFormDataXML passes (GetEntireFormDataXml). The instance holds state that the methods
 * share: the configuration settings, RuleListObj, whose xpFormNav must point at the current form
 * before rules are evaluated, and a cached relationship list. GetFormInputXML and the two search
 * builders return null on success and an error message on failure, with their out values set to
 * null.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web.Services.Protocols;
using System.Web.Configuration;

using Welbeza;
using Welbeza.Data;
using Welbeza.CustomControls;
using Welbeza.ControlCommon.ControlFacade;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public partial class FormFacade:BaseFacade
    {
        /// <summary>
        /// Default separator for multiselect values. GetFormInputXML copies it into a one-element
        /// array and overwrites that element whenever a field has a SEPERATOR attribute. The array
        /// is not reset between fields, so a later field without SEPERATOR receives the last
        /// separator that was set.
        /// </summary>
        const string cStr_MultiselectDelimiter = "$AL$";
        
        /// <summary>
        /// Compared with the Name attribute of the Form elements in the configuration XML.
        /// </summary>
        string m_FormName;
        /// <summary>
        /// When true, fields are emitted without the CheckForValidField test. In CREATE mode with
        /// no DataXML, no data is synthesised from the field collection.
        /// </summary>
        bool m_ShowConfiguredFields = false;
        /// <summary>
        /// Defaults to true. When false, the SEARCH XML built by the search methods carries
        /// AUTHORIZATIONREQUIRED set to FALSE.
        /// </summary>
        bool m_AuthorizationRequired = true;
        string m_ConfigurationXMLType;
        string m_ConfigurationXML;
        /// <summary>
        /// The parameterless constructor leaves this null, so each Get method below resolves it on
        /// first use.
        /// </summary>
        string m_InstallationDir;
        /// <summary>
        /// Matched in PrepareActualRelationShipNameList as ";name;", so each name, including the
        /// first, must have a semicolon on each side.
        /// </summary>
        string m_RelationShipNameList;
        bool m_ReturnOnlyRelatedInfo;
        bool m_CreateObjectInfoList;
        string m_UniqueID;
        /// <summary>
        /// Static, so one value is shared by every FormFacade instance in the process.
        /// </summary>
        public static string SelectedNHValue;
        int FilterID = 1;
        bool m_SortFacetSeriesData = true;
        string str_RelationShipName;
        List<ObjectInfo> m_AssociatedObject;
        /// <summary>
        /// Built by PrepareActualRelationShipNameList and then reused by both search methods. It is
        /// rebuilt only while it is null or empty, so later changes to RelationShipNameList on the
        /// same instance do not reach it.
        /// </summary>
        string ActualRelationShipNameList;
        bool m_ConfigurationMode;

        /// <summary>
        /// Holds FILTER fragments that FacetSeriesFilterXML wraps. It may be null, so every member
        /// that touches it checks for null first.
        /// </summary>
        System.Text.StringBuilder sbFacetSeriesFilterXML;
        bool getNSearchXML = false;
        System.Text.StringBuilder sbNSearchInputXML;

        System.Text.StringBuilder FilterCombination;

        string m_NumberOfWeekDays;
        string m_WeekEndDays;
        string m_HolidayList;

        /// <summary>
        /// Created by the parameterised constructors. It is handed to the XSLT as an extension
        /// object and asked per section whether that section is visible.
        /// </summary>
        RuleList RuleListObj;

        public bool SaveFileToWebServiceMachine = true;
        /// <summary>
        /// Set to true by GetEntireFormDataXml before it calls GetFormDataXML. It is not reset
        /// afterwards, so it stays true for later calls on this instance.
        /// </summary>
        bool GetAllValues;
        /// <summary>
        /// Filter value for GetFormDataXML, taken from GetEntireFormDataXml's CurrentFilterValue.
        /// It is null when the shorter overload is used.
        /// </summary>
        string GetValuesForFilter;
        string m_WidgetName;
        /// <summary>
        /// GetEntireFormDataXml looks for the closing tag of this name when it splices the
        /// sample-field XML into the data XML.
        /// </summary>
        string TargetEntityName;
        bool m_GetObsoleteValues;

        bool GetOnlyChangedFieldValues;
        bool IsAnyFieldValueChanged;
        /// <summary>
        /// Starts true. GetFormInputXML sets it to false when it synthesises DataXML itself, and
        /// nothing shown sets it back. After that, filtered lookups on this instance take the
        /// unfiltered path.
        /// </summary>
        bool IsOrignalDataXML = true;
        XPathDocument xpPrevoiusDataDoc;
        XPathNavigator xpPreviousDataNav;

        /// <summary>
        /// These three are set by GetFormInputXML from the form's FilterField element, when it has
        /// one.
        /// </summary>
        string FilterName;
        string DefaultFilterValue;
        bool IsFilterBasedForm;
        Welbeza.WebServices.ALTMSWS.ALServiceHeader ServiceHeader;
        Welbeza.WebServices.ALTMSWS.ALTMSWS ALTMS;

        #region Properties

        /// <summary>
        /// Setting a new form name clears the accumulated facet-series filters, so filters built
        /// for one form do not carry over to the next.
        /// </summary>
        public string FormName
        {
            get
            {
                return m_FormName;
            }
            set
            {
                m_FormName = value;
                if (sbFacetSeriesFilterXML != null)
                {
                    sbFacetSeriesFilterXML.Remove(0, sbFacetSeriesFilterXML.Length);
                }
            }
        }

        public bool ConfigurationMode
        {
            get
            {
                return m_ConfigurationMode;
            }
            set
            {
                m_ConfigurationMode = value;
            }
        }

        public bool ShowConfiguredFields
        {
            get
            {
                return m_ShowConfiguredFields;
            }
            set
            {
                m_ShowConfiguredFields = value;
            }
        }

        /// <summary>
        /// Compared case-insensitively. With any value other than the two listed, no configuration
        /// document is loaded, and the Get methods end in their catch block and return that
        /// exception's message.
        /// </summary>
        public string ConfigurationXMLType
        {
            get
            {
                return m_ConfigurationXMLType;
            }
            set
            {
                //Possible values are
                //XMLPath - The form configuration exists as a physical file and needs to be read off the disk
                //InnerXML - The form configuration is passed to GetFormInputXML as an object
                m_ConfigurationXMLType = value;
            }
        }

        /// <summary>
        /// In XMLPath mode a null value means the path is derived from FormName; otherwise it is
        /// the path itself. In InnerXML mode it is the configuration text. Setting it also clears
        /// the facet-series filters.
        /// </summary>
        public string ConfigurationXML
        {
            get
            {
                return m_ConfigurationXML;
            }
            set
            {
                m_ConfigurationXML = value;
                if (sbFacetSeriesFilterXML != null)
                {
                    sbFacetSeriesFilterXML.Remove(0, sbFacetSeriesFilterXML.Length);
                }
            }
        }

        public string RelationShipNameList
        {
            get
            {
                return m_RelationShipNameList;
            }
            set
            {
                m_RelationShipNameList = value;
            }
        }

        public bool ReturnOnlyRelatedInfo
        {
            get
            {
                return m_ReturnOnlyRelatedInfo;
            }
            set
            {
                m_ReturnOnlyRelatedInfo = value;
            }
        }

        public bool AuthorizationRequired
        {
            get
            {
                return m_AuthorizationRequired;
            }
            set
            {
                m_AuthorizationRequired = value;
            }
        }

        public string UniqueID
        {
            get
            {
                return m_UniqueID;
            }
            set
            {
                m_UniqueID = value;
            }
        }

        /// <summary>
        /// Returns an empty string when no filter fragments exist. Otherwise the fragments follow
        /// two fixed filters that keep only rows whose MARKEDASDELETED and ASSETEXPIRED equal 0.
        /// For a single fragment F, the result is FACETSERIESFILTERXML &gt; FILTERLIST holding the
        /// deleted filter, the expired filter and then F. A fresh string is built on every read.
        /// </summary>
        public string FacetSeriesFilterXML
        {
            get
            {
                if ((sbFacetSeriesFilterXML != null && !String.IsNullOrEmpty(sbFacetSeriesFilterXML.ToString())))
                {
                    System.Text.StringBuilder sbTemp = new System.Text.StringBuilder(20);
                    sbTemp.Append("<FACETSERIESFILTERXML><FILTERLIST>");

                    sbTemp.Append(@"<FILTER>
							            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
							            <OPERATOR>EQUALTO</OPERATOR>
							            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
							            <ISCASESENSITIVE>False</ISCASESENSITIVE>
						            </FILTER>
						            <FILTER>
							            <EXPRESSION>ASSETEXPIRED</EXPRESSION>
							            <OPERATOR>EQUALTO</OPERATOR>
							            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
							            <ISCASESENSITIVE>False</ISCASESENSITIVE>
						            </FILTER>");
                    
                    sbTemp.Append(sbFacetSeriesFilterXML);
                    sbTemp.Append("</FILTERLIST></FACETSERIESFILTERXML>");
                    return sbTemp.ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Write-only. When true, GetFormInputXML builds ObjInfoList in every mode instead of only
        /// in EDIT.
        /// </summary>
        public bool PrepareObjectInfoList
        {
            set
            {
                m_CreateObjectInfoList = value;//Constructor default = false;
            }
        }

        public string NumberOfWeekDays
        {
            get
            {
                return m_NumberOfWeekDays;
            }

            set
            {
                m_NumberOfWeekDays = value;
            }
        }

        public string WeekEndDays
        {
            get
            {
                return m_WeekEndDays;
            }

            set
            {
                m_WeekEndDays = value;
            }
        }

        public string WidgetName
        {
            get
            {
                return m_WidgetName;
            }

            set
            {
                m_WidgetName = value;
            }
        }

        public string HolidayList
        {
            get
            {
                return m_HolidayList;
            }

            set
            {
                m_HolidayList = value;
            }
        }

        /// <summary>
        /// Returns the field itself, so callers share the same list rather than a copy.
        /// </summary>
        public List<ObjectInfo> AssociatedObjectInfoList
        {
            get
            {
                return m_AssociatedObject;
            }
        }

        public bool SortFacetSeriesData
        {
            get
            {
                return m_SortFacetSeriesData;
            }
            set
            {
                m_SortFacetSeriesData = value;
            }
        }

        public bool GetObsoleteValues
        {
            get
            {
                return m_GetObsoleteValues;
            }
            set
            {
                m_GetObsoleteValues = value;
            }
        }

        #endregion

        /// <summary>
        /// Resolves the installation folder and defaults to reading
        /// "&lt;FormName&gt;_FormConfiguration" from disk, with an empty relationship list and a
        /// fresh RuleList.
        /// </summary>
        public FormFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            m_InstallationDir = Welbeza.Solutions.ALSolutionCommon.GetInstallationDir();
            ConfigurationXMLType = "XMLPath";
            // Passing through the property setter is harmless here, because sbFacetSeriesFilterXML
            // is still null.
            ConfigurationXML = null;
            RelationShipNameList = "";
            ReturnOnlyRelatedInfo = false;
            m_SortFacetSeriesData = true;
            RuleListObj = new RuleList();
        }

        /// <summary>
        /// Same defaults as the four-argument constructor; SolutionName and ThemeName go to the
        /// base class, and SolutionName later helps locate the configuration file.
        /// </summary>
        public FormFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string ThemeName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, ThemeName)
        {
            m_InstallationDir = Welbeza.Solutions.ALSolutionCommon.GetInstallationDir();
            ConfigurationXMLType = "XMLPath";
            ConfigurationXML = null;
            RelationShipNameList = "";
            ReturnOnlyRelatedInfo = false;
            m_SortFacetSeriesData = true;
            RuleListObj = new RuleList();
        }

        /// <summary>
        /// Leaves ConfigurationXMLType and RuleListObj null. Both are dereferenced by the Get
        /// methods below, and only ConfigurationXMLType can be set from outside.
        /// </summary>
        public FormFacade()
        {
        }

        /// <summary>
        /// Produces a FieldList element with FormName, DisplayMode and TargetObjectID attributes.
        /// It holds an optional FilterList, one AddField entry per configured field per filter
        /// value, and an additional-information node. DisplayMode is READONLY only for Mode
        /// READONLY; every other mode gives EDIT. On success it returns null. On a missing
        /// FormName, a missing Mode, an unknown form or any exception, it returns a message and
        /// sets FormInputXML to null.
        /// </summary>
        public string GetFormInputXML(string Mode, string DataXML, out string FormInputXML, out List<ObjectInfo> ObjInfoList)
        {
            // A one-element array so AddField receives the separator in the form it takes. Element
            // [0] can be replaced per field further down.
            string[] MultiselectSeperator = new string[] { cStr_MultiselectDelimiter };
            String ConfigurationXMLPath = null;
            StringBuilder FormInputXMLBuilder = null;
            XPathDocument xpConfigurationDoc = null;
            XPathNavigator xpConfigurationNavigator = null;
            XPathNavigator xpFormNav = null;
            XPathNodeIterator xpSectionNavigator = null;

            string TargetObjName = null;
            string TargetObjType = null;

            string FieldLabel;
            string FieldName;
            string FieldRelationshipName;
            string FieldObjectType;
            string FieldObjectTypeName;
            string FieldUIType;
            string FieldContentType;
            string FieldVisible;

            XPathDocument xpCurDataDoc = null;
            XPathNavigator xpCurDataNav = null;
            XPathNavigator xpDataCollectionNav = null;
            string strError = null;
            string strPrevDataXml = null;
            string PrimaryKeyField = null;
            string strDefaultValue = null;

            XPathNavigator xpRelatedEntityFormNav;

            string PrimaryKeyValue = null;

            XPathNavigator xpTempNav = null;
            XPathNavigator xpSectionNav = null;
            XPathNavigator xpFilterNav = null;
            string Seperator;
            List<string[]> xpFilterValuesList = null;
            int FilterListCount;
            XPathDocument xpPrevDataDoc;
            XPathNavigator xpPrevDataNav;

            try
            {
                // Assigned first so that every early return has already set this out parameter.
                ObjInfoList = null;

                if (FormName == null || FormName == "")
                {
                    strError = "FormName is not specified";
                    FormInputXML = null;
                    return strError;
                }
                // Mode is upper-cased once here, so all later comparisons with CREATE, EDIT and
                // READONLY ignore the caller's casing.
                if (Mode != null && Mode != "")
                {
                    Mode = Mode.ToUpper();
                }
                else
                {
                    strError = "Mode is not specified";
                    FormInputXML = null;
                    return strError;
                }

                if (m_InstallationDir == null)
                {
                    m_InstallationDir = Welbeza.Solutions.ALSolutionCommon.GetInstallationDir();
                }
                if (ConfigurationXMLType.ToUpper() == "XMLPATH")
                {
                    if (ConfigurationXML == null)
                    {
                        string FormConfigurationXMLName = FormName + "_FormConfiguration";
                        // With no explicit path, the file name comes from the form name. For
                        // example, form X is looked up as "X_FormConfiguration" under the tenant,
                        // solution and widget.
                        ConfigurationXMLPath = Welbeza.Solutions.ALSolutionCommon.GetFormConfigurationXMLPath(TenantName, SolutionName, WidgetName, FormConfigurationXMLName);
                    }
                    else
                    {
                        ConfigurationXMLPath = ConfigurationXML;
                    }

                    xpConfigurationDoc = new XPathDocument(ConfigurationXMLPath);
                }
                else if (ConfigurationXMLType.ToUpper() == "INNERXML")
                {
                    StringReader srConfigurationXML = new StringReader(ConfigurationXML);
                    xpConfigurationDoc = new XPathDocument(srConfigurationXML);
                }

                xpConfigurationNavigator = xpConfigurationDoc.CreateNavigator();
                // FormName is placed between single quotes in the XPath. A name that itself
                // contains a single quote therefore yields an invalid expression, whose message is
                // returned from the catch block.
                xpFormNav = xpConfigurationNavigator.SelectSingleNode("Form [@Name='" + FormName + "']");

                // Both nodes are passed unchanged to every AddField call below, and both are null
                // when the form is not found.
                XPathNavigator xpTempRelEntityFormNav = xpFormNav != null ? xpFormNav.SelectSingleNode("RELATEDENTITIES") : null;
                XPathNavigator xpTempRelFacetNav = xpFormNav != null ? xpFormNav.SelectSingleNode("RELATEDFACETS") : null;

                FormInputXMLBuilder = new StringBuilder();

                if (xpFormNav != null)
                {
                    FormInputXMLBuilder.Append("<FieldList FormName=\"" + FormName + "\"");
                    if (Mode == "READONLY")
                    {
                        FormInputXMLBuilder.Append(" DisplayMode=\"READONLY\"");
                    }
                    else
                    {
                        FormInputXMLBuilder.Append(" DisplayMode=\"EDIT\"");
                    }
                    // These three attributes describe the record being edited. The record element
                    // is TargetObjName inside "<TargetObjName>COLLECTION".
                    TargetObjType = xpFormNav.GetAttribute("TARGETOBJECTTYPE", "");
                    TargetObjName = xpFormNav.GetAttribute("TARGETOBJECTNAME", "");
                    // PrimaryKeyField is reused per field further down. This form-level value only
                    // serves to read PrimaryKeyValue from the data.
                    PrimaryKeyField = xpFormNav.GetAttribute("TARGETOBJECTPRIMARYKEY", "");

                    // A FilterField element makes the whole field pass repeat once per filter
                    // value, as the do-while below shows.
                    if (xpFormNav.SelectSingleNode("FilterField") != null)
                    {
                        IsFilterBasedForm = true;
                        xpFilterNav = xpFormNav.SelectSingleNode("FilterField");
                    }
                    else
                    {
                        IsFilterBasedForm = false;
                    }

                    if (DataXML == null || DataXML == "")
                    {
                        // With no data, CREATE builds a blank record from the field collection so
                        // that fields still have data nodes to bind to. ShowConfiguredFields turns
                        // this off.
                        if (Mode == "CREATE" && !ShowConfiguredFields)
                        {
                                DataXML = ConvertFieldCollectionToDataXML(xpFormNav);
                                IsOrignalDataXML = false;
                        }
                    }
                    if (DataXML != null && DataXML != "")
                    {
                        xpCurDataDoc = new XPathDocument(new StringReader(DataXML));
                        xpCurDataNav = xpCurDataDoc.CreateNavigator();
                        // For TargetObjName T the collection node is TCOLLECTION. If DataXML has
                        // no such node, the navigator is null and fields are added without data.
                        xpDataCollectionNav = xpCurDataNav.SelectSingleNode(TargetObjName + "COLLECTION");

                        // ObjInfoList stays null unless PrepareObjectInfoList was set or the mode
                        // is EDIT, and the collection node exists.
                        if (m_CreateObjectInfoList || Mode == "EDIT")
                        {
                            if (xpDataCollectionNav != null)
                            {
                                ObjInfoList = CreateObjectInfoList(xpFormNav, xpDataCollectionNav);
                            }
                        }
                        if (xpCurDataNav != null)
                        {
                            // Reads the key from the first record. For example, T with key K reads
                            // TCOLLECTION/T/K. If the node is missing, TargetObjectID is written
                            // as an empty string.
                            if (xpCurDataNav.SelectSingleNode(TargetObjName + "COLLECTION/" + TargetObjName + "/" + PrimaryKeyField) != null)
                            {
                                PrimaryKeyValue = xpCurDataNav.SelectSingleNode(TargetObjName + "COLLECTION/" + TargetObjName + "/" + PrimaryKeyField).Value;
                            }
                        }
                    }


                    FormInputXMLBuilder.Append(" TargetObjectID=\"" + PrimaryKeyValue + "\">");
                    if (IsFilterBasedForm)
                    {
                        // PrapareFilterList writes the filter entries, returns one string array
                        // per filter value and may move xpDataCollectionNav. Element [1] of each
                        // array is the value compared with FilterName below, and elements [0] and
                        // [1] are both passed to AddField.
                        FormInputXMLBuilder.AppendFormat("<FilterList Label='{0}' DisplayTextID='{1}'>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpFilterNav.GetAttribute("Label", "")), xpFilterNav.GetAttribute("DisplayTextID", ""));
                        FilterName = xpFilterNav.GetAttribute("FIELDNAME", "");
                        DefaultFilterValue = xpFilterNav.GetAttribute("DefaultFilterValue", "");
                        PrapareFilterList(TargetObjName, xpFilterNav, ref xpDataCollectionNav, ref FormInputXMLBuilder, out xpFilterValuesList);
                        FormInputXMLBuilder.Append("</FilterList>");

                    }
                    // The loop runs the field pass once per filter value, using FilterListCount as
                    // the index. For three filter values it runs with counts 0, 1 and 2, and each
                    // field is emitted three times. When xpFilterValuesList is null, the loop runs
                    // once.
                    FilterListCount = 0;
                    xpTempNav = null;
                    // Must be set before ValidateRuleDefination is called inside the loop, since
                    // the rules are read from this form.
                    RuleListObj.xpFormNav = xpFormNav;
                    do
                    {
                        // The field iterator is selected again on each pass, because the previous
                        // pass has used it up.
                        xpSectionNavigator = xpFormNav.Select("Section/Column/Field");
                        while (xpSectionNavigator.MoveNext())
                        {
                            Seperator = "";

                            FieldLabel = xpSectionNavigator.Current.GetAttribute("Name", "");
                            FieldName = xpSectionNavigator.Current.GetAttribute("FIELDNAME", "");
                            FieldObjectType = xpSectionNavigator.Current.GetAttribute("OBJECTTYPE", "");
                            FieldObjectTypeName = xpSectionNavigator.Current.GetAttribute("OBJECTTYPENAME", "");
                            FieldRelationshipName = xpSectionNavigator.Current.GetAttribute("RELATIONSHIPNAME", "");
                            FieldUIType = xpSectionNavigator.Current.GetAttribute("UIType", "").ToUpper();
                            FieldContentType = xpSectionNavigator.Current.GetAttribute("FIELDCONTENTTYPE", "").ToUpper();
                            FieldVisible = xpSectionNavigator.Current.GetAttribute("FieldVisible", "").ToUpper();
                            // A field of a section that the rules (AddRuleDefination) hide is not visible.
                            xpSectionNav = xpSectionNavigator.Current.Clone();
                            xpSectionNav.MoveToParent();
                            xpSectionNav.MoveToParent();
                            if (RuleListObj.ValidateRuleDefination(xpSectionNav.GetAttribute("Order", "")) == "FALSE")
                            {
                                FieldVisible = "FALSE";
                            }

                            // Outside CREATE, strDefaultValue is never assigned and stays null for
                            // every field.
                            if (String.Equals(Mode.ToUpper(), "CREATE"))
                            {
                                strDefaultValue = xpSectionNavigator.Current.GetAttribute("DefaultValue", "");
                            }

                            PrimaryKeyField = xpSectionNavigator.Current.GetAttribute("PrimaryKeyField", "").ToUpper();
                            // Seperator is reset to an empty string for each field. It carries the
                            // field's Instruction element as raw XML into AddField.
                            if (xpSectionNavigator.Current.SelectSingleNode("Instruction") != null)
                            {
                                Seperator = Seperator + xpSectionNavigator.Current.SelectSingleNode("Instruction").OuterXml;
                            }
                            if (xpSectionNavigator.Current.GetAttribute("SEPERATOR", "") != "")
                            {
                                MultiselectSeperator[0] = xpSectionNavigator.Current.GetAttribute("SEPERATOR", "");
                            }

                            // The filtered path applies only when at least one filter value
                            // exists. A filter-based form with an empty list falls through to the
                            // unfiltered path for a single pass.
                            if (IsFilterBasedForm && xpFilterValuesList.Count > 0)
                            {
                                xpTempNav = null;
                                if (xpDataCollectionNav != null)
                                {
                                    if (IsOrignalDataXML)
                                    {
                                        // Picks the related object whose FilterName child text
                                        // equals the current filter value. With T, relationship R,
                                        // type O and filter field C, the path is T/R/O[C/text() =
                                        // value], where the value is built by GetXpathValueString.
                                        xpTempNav = xpDataCollectionNav.SelectSingleNode(TargetObjName + "/" + FieldRelationshipName + "/" + FieldObjectTypeName + " [" + FilterName + "/text() = " + ALXmlUtil.GetXpathValueString(xpFilterValuesList[FilterListCount][1]) + "]");
                                    }
                                    else
                                    {
                                        // Synthesised data has no per-filter values, so the first
                                        // related object is taken.
                                        xpTempNav = xpDataCollectionNav.SelectSingleNode(TargetObjName + "/" + FieldRelationshipName + "/" + FieldObjectTypeName);
                                    }
                                }
                                // When real data has no object for this filter value, a blank
                                // template from the field collection is used instead. The template
                                // is built once per call and cached in strPrevDataXml, but parsed
                                // again for every field that needs it.
                                if (xpTempNav == null && IsOrignalDataXML)
                                {
                                    if (string.IsNullOrEmpty(strPrevDataXml))
                                    {
                                        strPrevDataXml = ConvertFieldCollectionToDataXML(xpFormNav);
                                    }
                                    xpPrevDataDoc = null;
                                    xpPrevDataDoc = new XPathDocument(new StringReader(strPrevDataXml));
                                    xpPrevDataNav = xpPrevDataDoc.CreateNavigator();

                                    xpTempNav = xpPrevDataNav.SelectSingleNode(TargetObjName + "COLLECTION/" + TargetObjName + "/" + FieldRelationshipName + "/" + FieldObjectTypeName);
                                }

                                // The single related node is wrapped in a minimal collection,
                                // TCOLLECTION/T/R/node, so AddField and CheckForValidField see the
                                // same shape as full record data.
                                if (xpTempNav != null)
                                {
                                    StringBuilder sbXml;
                                    XPathDocument dc;
                                    XPathNavigator nvNode;

                                    sbXml = null;
                                    dc = null;
                                    nvNode = null;

                                    sbXml = new StringBuilder(20);
                                    sbXml.Remove(0, sbXml.Length);
                                    sbXml.AppendFormat("<{0}COLLECTION><{0}><{1}>{2}</{1}></{0}></{0}COLLECTION>", TargetObjName, FieldRelationshipName, xpTempNav.OuterXml);

                                    dc = new XPathDocument(new StringReader(sbXml.ToString()));
                                    xpRelatedEntityFormNav = dc.CreateNavigator();


                                    xpRelatedEntityFormNav = xpRelatedEntityFormNav.SelectSingleNode(TargetObjName + "COLLECTION");

                                    // ShowConfiguredFields skips validation. In ConfigurationMode,
                                    // only LISTCONTROL fields are emitted on this filtered path.
                                    if (ShowConfiguredFields)
                                    {
                                        if (!ConfigurationMode || FieldUIType.ToUpper() == "LISTCONTROL")
                                        {
                                            AddField(Mode, FieldLabel, FieldName, FieldUIType, TargetObjType, TargetObjName, FieldObjectType, FieldObjectTypeName, FieldRelationshipName, FieldVisible, Seperator, MultiselectSeperator, ref FormInputXMLBuilder,
                            ref xpSectionNavigator, ref xpRelatedEntityFormNav, PrimaryKeyField, strDefaultValue, xpTempRelEntityFormNav, xpTempRelFacetNav,
                            xpFilterValuesList[FilterListCount][0], xpFilterValuesList[FilterListCount][1]);
                                        }
                                    }

                                    else if (CheckForValidField(Mode, FieldUIType, ref xpFormNav, ref xpRelatedEntityFormNav, TargetObjType, TargetObjName, FieldContentType, FieldName, FieldObjectType, FieldObjectTypeName, FieldRelationshipName))
                                    {
                                        if (!ConfigurationMode || FieldUIType.ToUpper() == "LISTCONTROL")
                                        {
                                            AddField(Mode, FieldLabel, FieldName, FieldUIType, TargetObjType, TargetObjName, FieldObjectType, FieldObjectTypeName, FieldRelationshipName, FieldVisible, Seperator, MultiselectSeperator, ref FormInputXMLBuilder,
                                ref xpSectionNavigator, ref xpRelatedEntityFormNav, PrimaryKeyField, strDefaultValue, xpTempRelEntityFormNav, xpTempRelFacetNav,
                                xpFilterValuesList[FilterListCount][0], xpFilterValuesList[FilterListCount][1]);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (ShowConfiguredFields)
                                {
                                    // On the unfiltered path with ShowConfiguredFields,
                                    // ConfigurationMode also lets SUBFORM fields through. The
                                    // validated branch below allows only LISTCONTROL.
                                    if (!ConfigurationMode || FieldUIType.ToUpper() == "LISTCONTROL" || FieldUIType.ToUpper() == "SUBFORM")
                                    {
                                        AddField(Mode, FieldLabel, FieldName, FieldUIType, TargetObjType, TargetObjName, FieldObjectType, FieldObjectTypeName, FieldRelationshipName, FieldVisible, Seperator, MultiselectSeperator, ref FormInputXMLBuilder,
                            ref xpSectionNavigator, ref xpDataCollectionNav, PrimaryKeyField, strDefaultValue, xpTempRelEntityFormNav, xpTempRelFacetNav, null, null);
                                    }
                                }
                                else if (CheckForValidField(Mode, FieldUIType, ref xpFormNav, ref xpDataCollectionNav, TargetObjType, TargetObjName, FieldContentType, FieldName, FieldObjectType, FieldObjectTypeName, FieldRelationshipName))
                                {
                                    if (!ConfigurationMode || FieldUIType.ToUpper() == "LISTCONTROL")
                                    {
                                        AddField(Mode, FieldLabel, FieldName, FieldUIType, TargetObjType, TargetObjName, FieldObjectType, FieldObjectTypeName, FieldRelationshipName, FieldVisible, Seperator, MultiselectSeperator, ref FormInputXMLBuilder,
                                ref xpSectionNavigator, ref xpDataCollectionNav, PrimaryKeyField, strDefaultValue, xpTempRelEntityFormNav, xpTempRelFacetNav, null, null);
                                    }
                                }
                            }
                        }
                        // The counter is advanced after each pass. The loop ends when there is no
                        // filter list or every filter value has been used.
                        FilterListCount++;

                        if (xpFilterValuesList == null)
                        {
                            break;
                        }
                        else if (FilterListCount >= xpFilterValuesList.Count)
                        {
                            break;
                        }

                    } while (true);
                }
                else
                {
                    xpConfigurationNavigator = null;
                    xpConfigurationDoc = null;

                    strError = "FormName does not exist";
                    FormInputXML = null;
                    return strError;
                }

                xpDataCollectionNav = null;
                xpCurDataNav = null;
                xpCurDataDoc = null;
                xpSectionNavigator = null;
                xpFormNav = null;
                xpConfigurationNavigator = null;
                xpConfigurationDoc = null;

                // Added after all fields, so the additional-information node is the last child of
                // FieldList.
                AppendAdditionalInformationNode(ref FormInputXMLBuilder);

                FormInputXMLBuilder.Append("</FieldList>");
                FormInputXML = FormInputXMLBuilder.ToString();
                return strError;
            }
            catch (Exception e)
            {
                xpDataCollectionNav = null;
                xpCurDataNav = null;
                xpCurDataDoc = null;
                xpSectionNavigator = null;
                xpFormNav = null;
                xpConfigurationNavigator = null;
                xpConfigurationDoc = null;

                strError = e.Message;
                FormInputXML = null;
                ObjInfoList = null;
                return strError;
            }
        }

        /// <summary>
        /// Extends RelationShipNameList with nested facets. For each FACET under
        /// RELATEDFACETS/FACET/RELATEDFACETS, if its enclosing FACET's RELATIONSHIPNAME is in the
        /// list as ";name;", the nested RELATIONSHIPNAME plus ";" is appended. For example, ";A;"
        /// with facet A containing facet B becomes ";A;B;". A name already in the list can be
        /// appended a second time.
        /// </summary>
        private void PrepareActualRelationShipNameList(XPathNavigator xpFormNav)
        {
            ActualRelationShipNameList = RelationShipNameList;
            if (xpFormNav != null)
            {
                XPathNavigator xpRelatedFacetNav = null;
                string str_RelationShipName;
                string str_SourceRelationShipName;
                XPathNodeIterator xpRelatedFacetNodeIterator = xpFormNav.Select("RELATEDFACETS/FACET/RELATEDFACETS/FACET");
                while (xpRelatedFacetNodeIterator.MoveNext())
                {
                    xpRelatedFacetNav = xpRelatedFacetNodeIterator.Current.Clone();
                    str_RelationShipName = xpRelatedFacetNav.GetAttribute("RELATIONSHIPNAME", "");
                    // Climbs from the nested FACET through RELATEDFACETS to its enclosing FACET.
                    // If the first move fails, the attribute is read from the nested facet itself.
                    if (xpRelatedFacetNav.MoveToParent())
                    {
                        xpRelatedFacetNav.MoveToParent();
                    }
                    if (xpRelatedFacetNav != null)
                    {
                        str_SourceRelationShipName = xpRelatedFacetNav.GetAttribute("RELATIONSHIPNAME", "");
                        if (!String.IsNullOrEmpty(str_SourceRelationShipName) && RelationShipNameList.Contains(";" + str_SourceRelationShipName + ";"))
                        {
                            ActualRelationShipNameList = ActualRelationShipNameList + str_RelationShipName + ";";
                        }
                    }
                }
                xpRelatedFacetNav = null;
                xpRelatedFacetNodeIterator = null;
            }
        }

        /// <summary>
        /// Passes an empty Mode, so the XSLT receives an empty MODE parameter.
        /// </summary>
        public string GetSearchAndFieldCollectionXML(out string SearchXML, out string FieldCollectionXML)
        {
            return GetSearchAndFieldCollectionXML(String.Empty, out SearchXML, out FieldCollectionXML);
        }

        /// <summary>
        /// Builds two separate outputs for a search. SearchXML is a SEARCH element naming the
        /// target object and type. FieldCollectionXML is the result of running
        /// FormToFieldCollection.xslt over the Form element. It returns null on success or an error
        /// message, with both outputs set to null on failure.
        /// </summary>
        public string GetSearchAndFieldCollectionXML(string Mode, out string SearchXML, out string FieldCollectionXML)
        {
            String ConfigurationXMLPath = null;
            StringBuilder sbSearchXml = null;
            StringBuilder sbFieldCollectionXml = null;
            XPathDocument xpConfigurationDoc = null;
            XPathNavigator xpConfigurationNavigator = null;
            XPathNavigator xpFormNav = null;
            XPathNodeIterator xpSectionNavigator = null;
            string strTargetObjName = null;
            string strTargetObjType = null;
            XslCompiledTransform xslMsgMapping = null;
            StreamReader myReader = null;
            Stream myStream = null;
            XsltArgumentList myArg = null;
            System.IO.StringReader srConfigurationXML = null;
            String FormConfigurationXMLName = null;
            string strError = null;

            string tmpConfigurationXslPath = null;
            try
            {
                if (FormName == null || FormName == "")
                {
                    strError = "FormName is not specified";
                    SearchXML = null;
                    FieldCollectionXML = null;
                    return strError;
                }


                if (m_InstallationDir == null)
                {
                    m_InstallationDir = Welbeza.Solutions.ALSolutionCommon.GetInstallationDir();
                }


                // The path is a plain concatenation, so m_InstallationDir must end with a path
                // separator. For example, "D:\\App\\" with tenant T1 gives
                // "D:\\App\\T1\\XSLT\\FormBuilder\\FormToFieldCollection.xslt".
                tmpConfigurationXslPath = m_InstallationDir + TenantName + "\\XSLT\\FormBuilder\\FormToFieldCollection.xslt";

                if (ConfigurationXMLType.ToUpper() == "XMLPATH")
                {
                    if (ConfigurationXML == null)
                    {
                        FormConfigurationXMLName = FormName + "_FormConfiguration";
                        ConfigurationXMLPath = Welbeza.Solutions.ALSolutionCommon.GetFormConfigurationXMLPath(TenantName, SolutionName, WidgetName, FormConfigurationXMLName);
                    }
                    else
                    {
                        ConfigurationXMLPath = ConfigurationXML;
                    }

                    xpConfigurationDoc = new XPathDocument(ConfigurationXMLPath);
                }
                else if (ConfigurationXMLType.ToUpper() == "INNERXML")
                {
                    srConfigurationXML = new System.IO.StringReader(ConfigurationXML);
                    xpConfigurationDoc = new XPathDocument(srConfigurationXML);
                }

                xpConfigurationNavigator = xpConfigurationDoc.CreateNavigator();
                xpFormNav = xpConfigurationNavigator.SelectSingleNode("Form [@Name='" + FormName + "']");

                //Copy from definitions (field collection from Configured XML)
                sbSearchXml = new StringBuilder();
                sbFieldCollectionXml = new StringBuilder();
                if (xpFormNav != null)
                {
                    strTargetObjType = xpFormNav.GetAttribute("TARGETOBJECTTYPE", "");
                    strTargetObjName = xpFormNav.GetAttribute("TARGETOBJECTNAME", "");

                    // SEARCH is written only when both target attributes are non-empty; otherwise
                    // SearchXML is returned as an empty string without an error.
                    if ((strTargetObjType != null) && (strTargetObjType != "") && (strTargetObjName != null) && (strTargetObjName != ""))
                    {
                        sbSearchXml.Append("<SEARCH><TARGETOBJECT>");
                        sbSearchXml.Append(strTargetObjName);
                        sbSearchXml.Append("</TARGETOBJECT><TARGETOBJECTTYPE>");
                        sbSearchXml.Append(strTargetObjType);
                        sbSearchXml.Append("</TARGETOBJECTTYPE>");
                        if (!AuthorizationRequired)
                        {
                            sbSearchXml.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                        }
                        sbSearchXml.Append("</SEARCH>");
                    }

                    xpSectionNavigator = xpFormNav.Select("Section/Column/Field");

                    // The transform runs only when the form has at least one field. Otherwise
                    // FieldCollectionXML is an empty string.
                    if (xpSectionNavigator.Count > 0)
                    {
                        RuleListObj.xpFormNav = xpFormNav;

                        myArg = new XsltArgumentList();
                        // Mode must not be null here; the shorter overload passes an empty string.
                        myArg.AddParam("MODE", "", Mode.ToUpper());

                        if (RelationShipNameList == null || RelationShipNameList == "")
                        {
                            myArg.AddParam("RELATIONSHIPCLAUSE", "", "");
                        }
                        else
                        {
                            // Computed once and cached on the instance. This relies on
                            // RelationShipNameList being non-empty at this point.
                            if (String.IsNullOrEmpty(ActualRelationShipNameList))
                            {
                                PrepareActualRelationShipNameList(xpFormNav);
                            }
                            myArg.AddParam("RELATIONSHIPCLAUSE", "", ActualRelationShipNameList);
                        }
                        // Exposes the rule object to the stylesheet under the urn:FormFacade
                        // namespace. Its xpFormNav was set just above so the rules read this form.
                        myArg.AddExtensionObject("urn:FormFacade", RuleListObj);

                        xslMsgMapping = Welbeza.ALCommon.GetXslCompiledTransformObject(tmpConfigurationXslPath);

                        //create a stream that will recieve the results of the tranformation and make stream
                        myStream = new MemoryStream();
                        //specify the xsl transform, input, arguments and where its going to go
                        xslMsgMapping.Transform(xpFormNav, myArg, myStream);

                        // The stream is rewound before reading, because after the transform its
                        // position is at the end and ReadToEnd would return nothing.
                        myStream.Position = 0;

                        myReader = new StreamReader(myStream);
                        sbFieldCollectionXml.Append(myReader.ReadToEnd());

                        xslMsgMapping = null;
                        
                    }
                }
                else
                {
                    xpConfigurationNavigator = null;
                    xpConfigurationDoc = null;

                    strError = "FormName does not exist";
                    SearchXML = null;
                    FieldCollectionXML = null;
                    return strError;
                }

                SearchXML = sbSearchXml.ToString();
                FieldCollectionXML = sbFieldCollectionXml.ToString();
                return strError;
            }
            catch (Exception e)
            {
                xslMsgMapping = null;
                xpSectionNavigator = null;
                xpFormNav = null;
                xpConfigurationNavigator = null;
                xpConfigurationDoc = null;

                strError = e.Message;
                SearchXML = null;
                FieldCollectionXML = null;
                return strError;
            }            
        }

        /// <summary>
        /// Like GetSearchAndFieldCollectionXML, but it runs FormToFieldCollectionForGH.xslt,
        /// defaults MODE to CREATE, and folds the transform output into the single SearchXML result
        /// instead of returning it separately.
        /// </summary>
        public string GetHierarchicalSearchXML(string Mode,out string SearchXML)
        {
            String ConfigurationXMLPath = null;
            StringBuilder sbSearchXml = null;
            StringBuilder sbHierarchicalSearchFieldCollectionXml = null;
            XPathDocument xpConfigurationDoc = null;
            XPathNavigator xpConfigurationNavigator = null;
            XPathNavigator xpFormNav = null;
            XPathNodeIterator xpSectionNavigator = null;
            string strTargetObjName = null;
            string strTargetObjType = null;
            XslCompiledTransform xslMsgMapping = null;
            StreamReader myReader = null;
            Stream myStream = null;
            XsltArgumentList myArg = null;
            System.IO.StringReader srConfigurationXML = null;
            String FormConfigurationXMLName = null;
            string searchxml = null;
            string strError = null;
            string tmpConfigurationXslPath = null;
            try
            {
                if (FormName == null || FormName == "")
                {
                    strError = "FormName is not specified";
                    SearchXML = null;
                    searchxml = null;
                    return strError;
                }


                if (m_InstallationDir == null)
                {
                    m_InstallationDir = Welbeza.Solutions.ALSolutionCommon.GetInstallationDir();
                }

                // Same concatenation rule as the non-hierarchical search: m_InstallationDir must
                // end with a separator.
                tmpConfigurationXslPath = m_InstallationDir + TenantName + "\\XSLT\\FormBuilder\\FormToFieldCollectionForGH.xslt";

                if (ConfigurationXMLType.ToUpper() == "XMLPATH")
                {
                    if (ConfigurationXML == null)
                    {
                        FormConfigurationXMLName = FormName + "_FormConfiguration";
                        ConfigurationXMLPath = Welbeza.Solutions.ALSolutionCommon.GetFormConfigurationXMLPath(TenantName, SolutionName, WidgetName, FormConfigurationXMLName);
                    }
                    else
                    {
                        ConfigurationXMLPath = ConfigurationXML;
                    }

                    xpConfigurationDoc = new XPathDocument(ConfigurationXMLPath);
                }
                else if (ConfigurationXMLType.ToUpper() == "INNERXML")
                {
                    srConfigurationXML = new System.IO.StringReader(ConfigurationXML);
                    xpConfigurationDoc = new XPathDocument(srConfigurationXML);
                }

                xpConfigurationNavigator = xpConfigurationDoc.CreateNavigator();
                xpFormNav = xpConfigurationNavigator.SelectSingleNode("Form [@Name='" + FormName + "']");

                //Copy from definitions (field collection from Configured XML)
                sbSearchXml = new StringBuilder();
                sbHierarchicalSearchFieldCollectionXml = new StringBuilder();
                if (xpFormNav != null)
                {
                    strTargetObjType = xpFormNav.GetAttribute("TARGETOBJECTTYPE", "");
                    strTargetObjName = xpFormNav.GetAttribute("TARGETOBJECTNAME", "");

                    if ((strTargetObjType != null) && (strTargetObjType != "") && (strTargetObjName != null) && (strTargetObjName != ""))
                    {
                        sbSearchXml.Append("<SEARCH><TARGETOBJECT>");
                        sbSearchXml.Append(strTargetObjName);
                        sbSearchXml.Append("</TARGETOBJECT><TARGETOBJECTTYPE>");
                        sbSearchXml.Append(strTargetObjType);
                        sbSearchXml.Append("</TARGETOBJECTTYPE>");
                        if (!AuthorizationRequired)
                        {
                            sbSearchXml.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                        }
                        sbSearchXml.Append("</SEARCH>");
                    }

                    xpSectionNavigator = xpFormNav.Select("Section/Column/Field");



                    if (xpSectionNavigator.Count > 0)
                    {
                        RuleListObj.xpFormNav = xpFormNav;

                        myArg = new XsltArgumentList();
                        // A null or empty Mode becomes CREATE here, so this method, unlike
                        // GetSearchAndFieldCollectionXML, accepts a null Mode.
                        if (Mode == null || Mode == "")
                        { myArg.AddParam("MODE", "", "CREATE"); }
                        else { myArg.AddParam("MODE", "", Mode.ToUpper()); }

                        if (RelationShipNameList == null || RelationShipNameList == "")
                        {
                            myArg.AddParam("RELATIONSHIPCLAUSE", "", "");
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(ActualRelationShipNameList))
                            {
                                PrepareActualRelationShipNameList(xpFormNav);
                            }
                            myArg.AddParam("RELATIONSHIPCLAUSE", "", ActualRelationShipNameList);
                        }
                        myArg.AddExtensionObject("urn:FormFacade", RuleListObj);

                        xslMsgMapping = Welbeza.ALCommon.GetXslCompiledTransformObject(tmpConfigurationXslPath);

                        //create a stream that will recieve the results of the tranformation and make stream
                        myStream = new MemoryStream();
                        //specify the xsl transform, input, arguments and where its going to go
                        xslMsgMapping.Transform(xpFormNav, myArg, myStream);

                        myStream.Position = 0;

                        myReader = new StreamReader(myStream);
                        sbHierarchicalSearchFieldCollectionXml.Append(myReader.ReadToEnd());

                        xslMsgMapping = null;

                    }
                }
                else
                {
                    xpConfigurationNavigator = null;
                    xpConfigurationDoc = null;

                    strError = "FormName does not exist";
                    SearchXML = null;
                    searchxml = null;
                    return strError;
                }

                SearchXML = sbSearchXml.ToString();
                searchxml = sbHierarchicalSearchFieldCollectionXml.ToString();
                // The transform output is narrowed with GetInnerValue using the FIELDCOLLECTION
                // tags. InsertBefore then combines it with SearchXML at the closing SEARCH tag.
                searchxml = Welbeza.ALCommon.GetInnerValue(ref searchxml, "<FIELDCOLLECTION>", "</FIELDCOLLECTION>");
                SearchXML = Welbeza.ALCommon.InsertBefore(ref SearchXML, "</SEARCH>", ref searchxml);

                return strError;
            }
            catch (Exception e)
            {
                xslMsgMapping = null;
                xpSectionNavigator = null;
                xpFormNav = null;
                xpConfigurationNavigator = null;
                xpConfigurationDoc = null;

                strError = e.Message;
                SearchXML = null;
                searchxml = null;
                return strError;
            }            
        }

        /// <summary>
        /// Calls GetFormDataXML twice, first for DATAFIELD and then for SAMPLEFIELD, sharing one
        /// ObjectInfo list. It places the second result just before the closing TargetEntityName
        /// tag of the first and writes the combined XML to "&lt;FormName&gt;_OMXml.xml" in the
        /// session's temp folder. The strings returned by the two calls are not inspected, and the
        /// file is written even when FormOutputXML is null or empty.
        /// </summary>
        public string GetEntireFormDataXml(string Mode, string CurrentFilterValue, Welbeza.CustomControls.Form FormCtrl, out string FormOutputXML)
        {
            string FormXML = null;
            string ResultFile = null;
            List<ObjectInfo> objList = new List<ObjectInfo>();
            ResultFile = Welbeza.Solutions.ALSolutionCommon.GetTempPath(SessionID) + FormName+"_OMXml.xml";

            // These fields must be set before the two GetFormDataXML calls, which run with them in
            // place.
            GetAllValues = true;
            GetValuesForFilter = CurrentFilterValue;
            GetFormDataXML(Mode, "DATAFIELD", FormCtrl, objList, out FormOutputXML);
            GetFormDataXML(Mode, "SAMPLEFIELD", FormCtrl, objList, out FormXML);

            if (!string.IsNullOrEmpty(FormOutputXML))
            {
                // String.Replace changes every occurrence of the closing tag. For T with sample
                // XML S, "<T>d</T>" becomes "<T>dS</T>". A nested element also named T would
                // receive a copy of S too.
                FormOutputXML = FormOutputXML.Replace("</" + TargetEntityName + ">", FormXML + "</" + TargetEntityName + ">");
            }
            File.WriteAllText(ResultFile, FormOutputXML);
            return FormOutputXML;
        }

        /// <summary>
        /// Uses no filter value, so GetValuesForFilter is set to null.
        /// </summary>
        public string GetEntireFormDataXml(string Mode, Welbeza.CustomControls.Form FormCtrl, out string FormOutputXML)
        {
            return GetEntireFormDataXml(Mode, null, FormCtrl, out FormOutputXML);
        }
    }
}
