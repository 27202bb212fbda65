/*
 * Builds and refreshes the XML that describes a form's fields and their current values.
 * GetUpdatedFormXml loads the form configuration, either from a file path or from inline XML, and
 * parses the form input XML into a DOM. It then fills that DOM from one of two sources:
 * UpdateFrmInputXmlFromOMXml reads an object-model XML, while UpdateFrmInputXmlFromDataStructure
 * reads the parameter dictionary. The result is written back through the ref FormInputXml string.
 * Helpers write per-field temp files under the session's temp path, append working-week
 * information, and register rule definitions. NumberOfWeekDays and WeekEndDays are cached on the
 * instance between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Resources;
using System.Web;

using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.ALWebServiceInterface;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public partial class FormFacade : BaseFacade
    {
        #region FILESYSTEM
        /// <summary>
        /// Creates Input Xml for UploadComponent.
        /// </summary>
        private void CreateFSRelatedXMLs(string Mode, string Name, XPathNavigator xpField, ref StringBuilder sbFormInputXML)
        {
            // Appends a BinderXML attribute, which names this field's binder file, to
            // sbFormInputXML. Only in CREATE mode does it also write that file; other modes just
            // point at a file left by an earlier CREATE. The attribute carries a leading and a
            // trailing space because the caller is still building an open element tag.
            string strTempPath = null;
            string strBinderXML = null;
            FileStream fs = null;
            StreamWriter sw = null;
            StringBuilder sbBinderXML = null;
            XPathNavigator xpTargetPathList = null;
            XPathNavigator xpFileLabelList = null;
            // Any exception raised inside is caught and discarded, so the caller gets no signal,
            // and an attribute already appended stays in the builder.
            try
            {
                // The temp path is per session. If it is null or empty, or Name is empty, nothing
                // is appended and no file is written.
                strTempPath = ALSolutionCommon.GetTempPath(this.SessionID.ToString());
                if (strTempPath != null && strTempPath != "" && Name != null && Name != "")
                {
                    // A binder file per session, widget (or form) and field, e.g.
                    // "<temp>OrderForm_Files_BinderXML.xml" for form OrderForm and field Files.
                    strBinderXML = strTempPath + (string.IsNullOrEmpty(UniqueID) ? FormName : UniqueID) + "_" + Name + "_BinderXML.xml";
                    // The attribute is added in every mode, not only CREATE, so the rendered
                    // upload component always knows where its binder file lives.
                    sbFormInputXML.Append(" BinderXML=\"" + strBinderXML + "\" ");
                    if (Mode == "CREATE")
                    {
                        // FileMode.Create truncates an existing file of the same name, so a new
                        // CREATE starts the widget's binder for this field empty.
                        fs = new FileStream(strBinderXML, FileMode.Create);
                        sw = new StreamWriter(fs);
                        sbBinderXML = new StringBuilder();
                        sbBinderXML.Append("<UploadComponent FileCount=\"");
                        // FileCount is copied as is from the config field. GetAttribute returns an
                        // empty string when the attribute is absent, which yields FileCount="".
                        sbBinderXML.Append(xpField.GetAttribute("FileCount", ""));
                        sbBinderXML.Append("\" >");
                        sbBinderXML.Append("<ValueList>");
                        // The empty FILESYSTEM/BINDER pair inside ValueList is the slot in the
                        // binder document where uploaded file entries belong.
                        sbBinderXML.Append("<FILESYSTEM>");
                        sbBinderXML.Append("<BINDER>");
                        sbBinderXML.Append("</BINDER>");
                        sbBinderXML.Append("</FILESYSTEM>");
                        sbBinderXML.Append("</ValueList>");
                        // TargetPathList and FileLabelList are copied only when the config field
                        // has them. The wrapper element is written again and the child markup is
                        // taken verbatim from InnerXml.
                        xpTargetPathList = xpField.SelectSingleNode("TargetPathList");
                        if (xpTargetPathList != null)
                        {
                            sbBinderXML.Append("<TargetPathList>");
                            sbBinderXML.Append(xpTargetPathList.InnerXml);
                            sbBinderXML.Append("</TargetPathList>");
                        }
                        xpFileLabelList = xpField.SelectSingleNode("FileLabelList");
                        if (xpFileLabelList != null)
                        {
                            sbBinderXML.Append("<FileLabelList>");
                            sbBinderXML.Append(xpFileLabelList.InnerXml);
                            sbBinderXML.Append("</FileLabelList>");
                        }
                        sbBinderXML.Append("</UploadComponent>");
                        // The writer is closed before the stream so its buffered text is flushed
                        // into the file.
                        sw.Write(sbBinderXML.ToString());
                        sw.Close();
                        fs.Close();
                        xpFileLabelList = null;
                        xpTargetPathList = null;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region UTIL METHODS
        /// <summary>
        /// Case-insensitive test: "FileBinder" and "binder" give true, while "FILEBROWSER" gives
        /// false. Null or empty input returns false before ToUpper is reached.
        /// </summary>
        private bool IsUiTypeBinderOrFileBinder(string str_UiType)
        {
            if (string.IsNullOrEmpty(str_UiType))
            {
                return false;
            }
            str_UiType = str_UiType.ToUpper();
            if (str_UiType.CompareTo("BINDER") == 0 || str_UiType.CompareTo("FILEBINDER") == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends an AdditionalInformation element holding NumberOfWeekDays, WeekEndDays and
        /// HolidayList. The first two are computed once and cached on the instance, so later calls
        /// reuse them.
        /// </summary>
        private void AppendAdditionalInformationNode(ref StringBuilder sb_FormInputXml)
        {
            InfrastructureFacadeClass obj_InfraFacadeObj;
            string str_NumberOfWeekDaysTemp = null;
            // The WORKINGDAYS tenant setting is fetched only while NumberOfWeekDays is still
            // empty. The value comes back through the ref argument.
            if (string.IsNullOrEmpty(this.NumberOfWeekDays))
            {
                obj_InfraFacadeObj = new InfrastructureFacadeClass(
                    this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                obj_InfraFacadeObj.GetTenantSetting("WORKINGDAYS", ref str_NumberOfWeekDaysTemp);
                this.NumberOfWeekDays = str_NumberOfWeekDaysTemp;
            }
            if (string.IsNullOrEmpty(this.WeekEndDays))
            {
                // Maps working days to weekend names: "5" gives "Saturday,Sunday", "6" gives
                // "Sunday", and "7" gives an empty string. Any other value leaves WeekEndDays
                // unset, so the element is written empty. Because "7" stores an empty string,
                // IsNullOrEmpty sees it as unset and this switch runs again on each call, with the
                // same outcome.
                switch (this.NumberOfWeekDays.ToString())
                {
                    case "5":
                        this.WeekEndDays = "Saturday,Sunday";
                        break;
                    case "6":
                        this.WeekEndDays = "Sunday";
                        break;
                    case "7":
                        this.WeekEndDays = "";
                        break;
                    default:
                        break;
                }
            }
            sb_FormInputXml.Append("<AdditionalInformation>");
            // The values are inserted by AppendFormat with no XML escaping, so they must already
            // be valid element text. A null HolidayList produces an empty HolidayList element.
            sb_FormInputXml.AppendFormat(
                "<NumberOfWeekDays>{0}</NumberOfWeekDays>", this.NumberOfWeekDays);
            sb_FormInputXml.AppendFormat(
                "<WeekEndDays>{0}</WeekEndDays>", this.WeekEndDays);
            sb_FormInputXml.AppendFormat(
                "<HolidayList>{0}</HolidayList>", this.HolidayList);
            sb_FormInputXml.Append("</AdditionalInformation>");
        }
        #endregion

        #region RULES LOGIC
        /// <summary>
        /// Both the type and the value are upper-cased before storing, e.g. ("required", "true") is
        /// added as ("REQUIRED", "TRUE"). If either argument is null or empty, nothing is added.
        /// </summary>
        public void AddRuleDefination(string RuleType, string RuleValue)
        {
            if (!string.IsNullOrEmpty(RuleType) && !string.IsNullOrEmpty(RuleValue))
            {
                this.RuleListObj.RuleDefinationObj.Add(RuleType.ToUpper(), RuleValue.ToUpper());
            }
        }
        #endregion

        #region FORM INPUT XML
        /// <summary>
        /// This API provide updated forminput xml based on configuration xml
        /// </summary>
        /// <param name="dct_WSParamList">Dictionary having parameter name as a key and value as WebServiceParamList</param>
        public void GetUpdatedFormXml(ref Dictionary<string, WebServiceParamList> dct_WSParamList,
            ref string UpdatedOMXml, ref string FormInputXml, ref string ConfigXml,
            bool ContainsComplexParameters, bool ContainsXMLDataType, string CurrentFilterValue)
        {
            // Loads the configuration, parses FormInputXml, and hands both to one of two update
            // methods. Those methods rewrite FormInputXml through the shared ref argument.
            XmlDocument xDoc_FormIpXml = null;
            XPathDocument xpDocConfig = null;
            XPathNavigator xpNav_ConfigDoc = null;
            string strConfigPath = null;
            string strWidgetName = null;
            StringReader strRdr = null;
            // With XMLPATH, ConfigurationXML holds a file path. When it is null, the path is
            // resolved from tenant, solution and WidgetName plus the name
            // "<FormName>_FormConfiguration", e.g. "Order_FormConfiguration" for form Order.
            if (string.Compare(this.ConfigurationXMLType.ToUpper(), "XMLPATH") == 0) //if configuration XMLType is "XMLPATH" then in ConfigurationXML we will get path of configuration file
            {
                if (this.ConfigurationXML == null)//if configuration XML is null then the form configuration path of the tenant, solution and widget is used
                {
                    strWidgetName = this.FormName + "_FormConfiguration";
                    strConfigPath = ALSolutionCommon.GetFormConfigurationXMLPath(this.TenantName, this.SolutionName, WidgetName, strWidgetName);
                }
                else//we wil recieve configuration path in ConfigurationXML
                {
                    strConfigPath = this.ConfigurationXML;
                }
                xpDocConfig = new XPathDocument((strConfigPath));
            }
            else if (string.Compare(this.ConfigurationXMLType.ToUpper(), "INNERXML") == 0) //if configuration XMLType is "INNERXML" then in ConfigurationXML we will get XML that is to be used
            {
                // With INNERXML, ConfigurationXML is the configuration document itself, read
                // through a StringReader.
                strRdr = new StringReader(this.ConfigurationXML);
                xpDocConfig = new XPathDocument(strRdr);
            }
            // ConfigurationXMLType must be XMLPATH or INNERXML (in any case). No other value is
            // handled before this navigator is created from xpDocConfig.
            xpNav_ConfigDoc = xpDocConfig.CreateNavigator();
            xDoc_FormIpXml = new XmlDocument();
            // FormInputXml is parsed once into a DOM. Whichever update path runs edits this DOM
            // and serializes it back into FormInputXml.
            xDoc_FormIpXml.LoadXml(FormInputXml);
            // Complex parameters or XML-typed data take their values from the object-model XML in
            // UpdatedOMXml. Otherwise values come from the parameter dictionary.
            if (ContainsComplexParameters == true || ContainsXMLDataType == true)
            {
                this.UpdateFrmInputXmlFromOMXml(ref UpdatedOMXml, ref FormInputXml, ref xDoc_FormIpXml, ref xpNav_ConfigDoc, CurrentFilterValue);
            }
            else
            {
                this.UpdateFrmInputXmlFromDataStructure(ref dct_WSParamList, ref FormInputXml, ref xDoc_FormIpXml, ref xpNav_ConfigDoc, CurrentFilterValue);
            }
        }

        /// <summary>
        /// For each field in the form input, finds the matching config field by Name and locates
        /// the source node in OMXml. The node is found through the target object name and the
        /// field's relationship. Its content is then written into the field in a layout that
        /// depends on the UI type. Some types write a temp file or call a helper instead. The whole
        /// DOM is serialized back into FormInputXML at the end.
        /// </summary>
        private void UpdateFrmInputXmlFromOMXml(ref string OMXml, ref string FormInputXML,
            ref XmlDocument xDoc_FormIpXml, ref XPathNavigator xpNav_ConfigDoc, string CurrentFilterValue)
        {
            string strDefaultValue = null;
            string strRelationshipName = null;
            string strFieldName = null;
            string strName = null;
            string strUiType = null;
            string strTargetEntityName = null;
            string strObjectTypeName = null;

            string strDay = null;
            string strMonth = null;
            string strYear = null;
            string strHour = null;
            string strMinute = null;
            string strSecond = null;
            string strCurrency = null;
            string strAmount = null;

            string str_TempPath = null;
            string str_UniqueWIdgetName = null;
            string strFilterFieldName = null;
            string strIsNamedHierarchy = null;

            string[] arr_selectedvalues = null;


            XPathNavigator xpResultNav = null;
            XPathNavigator xpFormConfigDocNav = null;

            XPathNavigator xpTempNav = null;
            XPathNavigator xpFilterFieldNav = null;

            XmlElement xeValueList = null;
            XmlElement xeValue = null;
            XmlElement xeSubField = null;
            XmlElement xeSubFieldValue = null;

            XmlNode xeItem = null;

            StringBuilder sbMultiSelectValueList = null;
            string strMultiSelectInput = null;
            XmlNodeList NodeList;

            // The config's Form element may be at the root or under FormConfiguration. If neither
            // exists, no field is touched and the input is only re-serialized.
            xpResultNav = xpNav_ConfigDoc.SelectSingleNode("Form");
            if (null == xpResultNav)
            {
                xpResultNav = xpNav_ConfigDoc.SelectSingleNode("FormConfiguration/Form");
            }
            if (xpResultNav != null)
            {
                XPathDocument xpResultDoc = new XPathDocument(new StringReader(OMXml));
                XPathNavigator xpResultDocNav = xpResultDoc.CreateNavigator();

                // TARGETOBJECTNAME is the root element name that every object-model lookup below
                // starts from.
                strTargetEntityName = xpResultNav.GetAttribute("TARGETOBJECTNAME", "");
                // With a filter value, only Field elements whose FilterValue attribute equals it
                // are updated. The config's FilterField supplies the child element used to choose
                // one related object among many. GetXpathValueString turns the value into an XPath
                // literal.
                if (!string.IsNullOrEmpty(CurrentFilterValue))
                {
                    xpFilterFieldNav = xpResultNav.SelectSingleNode("FilterField");
                    if (null != xpFilterFieldNav)
                    {
                        strFilterFieldName = xpFilterFieldNav.GetAttribute("FIELDNAME", "");
                    }
                    NodeList = xDoc_FormIpXml.SelectNodes("FieldList/Field [@FilterValue=" + ALXmlUtil.GetXpathValueString(CurrentFilterValue) + "]");
                }
                else
                {
                    NodeList = xDoc_FormIpXml.SelectNodes("FieldList/Field");
                }

                foreach (XmlNode field in NodeList)
                {
                    // Each processed Field must carry FIELDNAME, Name and RELATIONSHIPNAME
                    // attributes, which may be empty, because their values are read directly.
                    strFieldName = field.Attributes.GetNamedItem("FIELDNAME").Value;
                    strName = field.Attributes.GetNamedItem("Name").Value;
                    strRelationshipName = field.Attributes.GetNamedItem("RELATIONSHIPNAME").Value;

                    // The config field is matched by Name under Section/Column/Field. The code
                    // expects a match for every processed input field.
                    xpFormConfigDocNav = xpResultNav.SelectSingleNode("Section/Column/Field[@Name='" + strName + "']");
                    strUiType = xpFormConfigDocNav.GetAttribute("UIType", "").ToUpper();
                    strIsNamedHierarchy = xpFormConfigDocNav.GetAttribute("ISNAMEDHIERARCHY", "").ToString();

                    strObjectTypeName = xpFormConfigDocNav.GetAttribute("OBJECTTYPENAME", "").ToUpper();
                    // Both are reset for each field so that a value found for one field cannot be
                    // written into the next.
                    strDefaultValue = "";
                    xpTempNav = null;

                    // An empty FIELDNAME marks a sample field, which is read from
                    // <target>/SAMPLEFIELDS/<Name>. Binder and file-browser types skip the lookup,
                    // so xpTempNav stays null and those fields are left as they are.
                    if (!string.IsNullOrEmpty(strFieldName))
                    {
                        switch (strUiType.ToUpper())
                        {
                            case "FILEBINDER":
                            case "BINDER":
                            case "FILEBROWSER":
                                break;
                            case "LISTCONTROL":
                            case "SUBFORM":
                                xpFormConfigDocNav.GetAttribute("OBJECTTYPENAME", "");
                                // List controls and subforms take the whole relationship node,
                                // e.g. "ORDER//LINES", rather than a single value.
                                xpTempNav = xpResultDocNav.SelectSingleNode(strTargetEntityName + "//" + strRelationshipName);
                                break;
                            default:
                                // Example with target ORDER: a plain field AMOUNT resolves to
                                // "ORDER//AMOUNT". Relationship LINES, object type LINEITEM and
                                // field QTY resolve to "ORDER//LINES//LINEITEM//QTY".
                                // SelectSingleNode returns the first match in document order.
                                if (string.IsNullOrEmpty(strRelationshipName))//Simple Field Not Complex.
                                {
                                    xpTempNav = xpResultDocNav.SelectSingleNode(strTargetEntityName + "//" + strFieldName);
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(strFilterFieldName))
                                    {
                                        xpTempNav = xpResultDocNav.SelectSingleNode(strTargetEntityName + "//" + strRelationshipName + "//" + strObjectTypeName + "//" + strFieldName);
                                    }
                                    else
                                    {
                                        XPathNavigator xpRelationshipResultNav = null;
                                        // With filter field CODE and filter value A1 this selects
                                        // "ORDER//LINES//LINEITEM[CODE/text()='A1']" and then
                                        // reads its QTY child. If no object matches, xpTempNav
                                        // stays null and the field keeps its value.
                                        xpRelationshipResultNav = xpResultDocNav.SelectSingleNode(strTargetEntityName + "//" + strRelationshipName + "//" + strObjectTypeName + "[" + strFilterFieldName + "/text()=" + ALXmlUtil.GetXpathValueString(CurrentFilterValue) + "]");
                                        if (null != xpRelationshipResultNav)
                                        {
                                            xpTempNav = xpRelationshipResultNav.SelectSingleNode(strFieldName);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Sample fields live in a SAMPLEFIELDS block directly under the target
                        // element and are keyed by the field's Name, not its FIELDNAME.
                        xpTempNav = xpResultDocNav.SelectSingleNode(strTargetEntityName + "/SAMPLEFIELDS/" + strName);
                    }

                    // When no source node was found, the field is left unchanged.
                    if (xpTempNav != null)
                    {
                        // strUiType is already upper-case. UI types not listed here leave the
                        // field unchanged.
                        switch (strUiType)
                        {
                            case "EDITBOX":
                            case "TEXTAREA":
                            case "RICHTEXTEDITOR":
                            case "DROPDOWNLIST":
                                // InnerXml is copied as markup, so any child elements of the
                                // source node carry over into Value. A missing Value element is
                                // created first.
                                strDefaultValue = xpTempNav.InnerXml;
                                xeValue = (XmlElement)field.SelectSingleNode("Value");
                                if (xeValue == null)
                                {
                                    xeValue = xDoc_FormIpXml.CreateElement("Value");
                                    field.AppendChild(xeValue);
                                }
                                if (strDefaultValue != null)
                                {
                                    xeValue.InnerXml = strDefaultValue;
                                }
                                break;
                            // The value goes into ValueList/Value, and each of the missing levels
                            // is created. Every Item is then marked Selected="Yes" or "No" by an
                            // exact string match between its Value and the new value.
                            case "RADIOBUTTON":
                                strDefaultValue = xpTempNav.InnerXml;
                                xeValue = (XmlElement)field.SelectSingleNode("ValueList/Value");
                                if (xeValue == null)
                                {
                                    xeValueList = (XmlElement)field.SelectSingleNode("ValueList");
                                    if (null == xeValueList)
                                    {
                                        xeValueList = xDoc_FormIpXml.CreateElement("ValueList");
                                        field.AppendChild(xeValueList);
                                    }
                                    xeValue = xDoc_FormIpXml.CreateElement("Value");
                                    xeValueList.AppendChild(xeValue);
                                }
                                if (strDefaultValue != null)
                                {
                                    xeValue.InnerXml = strDefaultValue;
                                    foreach (XmlNode xmlitem in field.SelectNodes("Item"))
                                    {
                                        if (xmlitem.SelectSingleNode("Value").InnerXml == strDefaultValue)
                                        {
                                            ((XmlElement)xmlitem).SetAttribute("Selected", "Yes");
                                        }
                                        else
                                        {
                                            ((XmlElement)xmlitem).SetAttribute("Selected", "No");
                                        }
                                    }
                                }
                                break;
                            case "CHECKBOX":
                                arr_selectedvalues = null;
                                // The source text is split on cStr_MultiselectDelimiter. For
                                // example, "A", delimiter, "B" gives two selected values, A and B.
                                ConvertDelimiterSeparatorToSeparator(
                                    xpTempNav.InnerXml, cStr_MultiselectDelimiter,
                                    out strMultiSelectInput, out arr_selectedvalues, true);
                                if (arr_selectedvalues != null)
                                {
                                    xeValueList = (XmlElement)field.SelectSingleNode("ValueList");
                                    if (null == xeValueList)
                                    {
                                        xeValueList = xDoc_FormIpXml.CreateElement("ValueList");
                                        field.AppendChild(xeValueList);
                                    }
                                    else
                                    {
                                        // An existing ValueList is emptied so that selections from
                                        // the input do not survive alongside the new ones.
                                        xeValueList.InnerXml = "";
                                    }
                                    // All Items are first reset to "No". The loop below then sets
                                    // "Yes" only on Items whose Value text matches a selected
                                    // entry.
                                    foreach (XmlNode xmlitem in field.SelectNodes("Item"))
                                    {
                                        ((XmlElement)xmlitem).SetAttribute("Selected", "No");
                                    }
                                    for (int i = 0; i < arr_selectedvalues.Length; ++i)
                                    {
                                        xeValue = xDoc_FormIpXml.CreateElement("Value");
                                        xeValue.InnerXml = arr_selectedvalues[i].ToString();
                                        xeValueList.AppendChild(xeValue);
                                        xeItem = field.SelectSingleNode("Item[Value/text() =" + ALXmlUtil.GetXpathValueString(arr_selectedvalues[i].ToString()) + "]");
                                        if (null != xeItem)
                                        {
                                            ((XmlElement)xeItem).SetAttribute("Selected", "Yes");
                                        }
                                    }
                                }
                                break;
                            case "CALENDAR":
                                // continue skips only this field, leaving its Value and date
                                // attributes as they were when the object model holds no DAY.
                                if (xpTempNav.SelectSingleNode("DAY") == null) continue;//continue loop if date is not selected or default date as set null in object model
                                strDay = xpTempNav.SelectSingleNode("DAY").InnerXml;
                                strMonth = null; strYear = null; strHour = null; strMinute = null; strSecond = null;
                                if (xpTempNav.SelectSingleNode("MONTH") != null)//validate if month is not null
                                {
                                    strMonth = xpTempNav.SelectSingleNode("MONTH").InnerXml;
                                }
                                if (xpTempNav.SelectSingleNode("YEAR") != null)//validate if year is not null
                                {
                                    strYear = xpTempNav.SelectSingleNode("YEAR").InnerXml;
                                }
                                if (xpTempNav.SelectSingleNode("HOUR") != null)
                                {
                                    strHour = xpTempNav.SelectSingleNode("HOUR").InnerXml;
                                }
                                if (xpTempNav.SelectSingleNode("MINUTE") != null)
                                {
                                    strMinute = xpTempNav.SelectSingleNode("MINUTE").InnerXml;
                                }
                                if (xpTempNav.SelectSingleNode("SECOND") != null)
                                {
                                    strSecond = xpTempNav.SelectSingleNode("SECOND").InnerXml;
                                }
                                // GetFormattedDate builds the date part, and the time follows as
                                // hour:minute:second with missing parts left blank. For example,
                                // hour 9, minute 5 and no second gives "<date> 9:5:".
                                strDefaultValue = GetFormattedDate(strDay, strMonth, strYear);
                                strDefaultValue = strDefaultValue + " " + strHour + ":" + strMinute + ":" + strSecond;
                                ((XmlElement)field).SetAttribute("Day", strDay);
                                ((XmlElement)field).SetAttribute("Month", strMonth);
                                ((XmlElement)field).SetAttribute("Year", strYear);
                                ((XmlElement)field).SetAttribute("Hour", strHour);
                                ((XmlElement)field).SetAttribute("Minute", strMinute);
                                ((XmlElement)field).SetAttribute("Second", strSecond);
                                xeValue = (XmlElement)field.SelectSingleNode("Value");
                                if (xeValue == null)
                                {
                                    xeValue = xDoc_FormIpXml.CreateElement("Value");
                                    field.AppendChild(xeValue);
                                }
                                if (strDefaultValue != null)
                                {
                                    xeValue.InnerXml = strDefaultValue;
                                }
                                break;
                            case "TIMEPICKER":
                                // Time-picker values are copied as is into Value, the same way as
                                // edit boxes.
                                strDefaultValue = xpTempNav.InnerXml;
                                xeValue = (XmlElement)field.SelectSingleNode("Value");
                                if (xeValue == null)
                                {
                                    xeValue = xDoc_FormIpXml.CreateElement("Value");
                                    field.AppendChild(xeValue);
                                }
                                if (strDefaultValue != null)
                                {
                                    xeValue.InnerXml = strDefaultValue;
                                }
                                break;
                            // The stored value is currency, delimiter, amount, e.g. USD and 10
                            // give "USD<delim>10". When AMOUNT is absent, strDefaultValue keeps
                            // its reset "" and Value is emptied.
                            case "CURRENCY":
                                if (xpTempNav.SelectSingleNode("AMOUNT") != null)
                                {
                                    strAmount = xpTempNav.SelectSingleNode("AMOUNT").InnerXml;
                                    if (xpTempNav.SelectSingleNode("CURRENCY") != null)
                                    {
                                        strCurrency = xpTempNav.SelectSingleNode("CURRENCY").InnerXml;
                                    }
                                    strDefaultValue = strCurrency + cStr_MultiselectDelimiter + strAmount;
                                }
                                xeValue = (XmlElement)field.SelectSingleNode("Value");
                                if (xeValue == null)
                                {
                                    xeValue = xDoc_FormIpXml.CreateElement("Value");
                                    field.AppendChild(xeValue);
                                }
                                if (strDefaultValue != null)
                                {
                                    xeValue.InnerXml = strDefaultValue;
                                }
                                break;
                            // The value belongs in Value/Input/TextValue. Existing levels are
                            // reused, and only the missing ones are created.
                            case "SELECTEDITOPTION":
                                strDefaultValue = xpTempNav.InnerXml;
                                xeValue = (XmlElement)field.SelectSingleNode("Value");
                                if (xeValue == null)
                                {
                                    xeValue = xDoc_FormIpXml.CreateElement("Value");
                                    field.AppendChild(xeValue);
                                    xeSubField = xDoc_FormIpXml.CreateElement("Input");
                                    xeValue.AppendChild(xeSubField);
                                    xeSubFieldValue = xDoc_FormIpXml.CreateElement("TextValue");
                                    xeSubField.AppendChild(xeSubFieldValue);
                                }
                                else
                                {
                                    xeSubField = (XmlElement)xeValue.SelectSingleNode("Input");
                                    if (xeSubField == null)
                                    {
                                        xeSubField = xDoc_FormIpXml.CreateElement("Input");
                                        xeValue.AppendChild(xeSubField);
                                        xeSubFieldValue = xDoc_FormIpXml.CreateElement("TextValue");
                                        xeSubField.AppendChild(xeSubFieldValue);
                                    }
                                    else
                                    {
                                        xeSubFieldValue = (XmlElement)xeSubField.SelectSingleNode("TextValue");
                                        if (null == xeSubFieldValue)
                                        {
                                            xeSubFieldValue = xDoc_FormIpXml.CreateElement("TextValue");
                                            xeSubField.AppendChild(xeSubFieldValue);
                                        }
                                    }
                                }
                                if (strDefaultValue != null)
                                {
                                    xeSubFieldValue.InnerXml = strDefaultValue;
                                }
                                break;
                            case "LISTCONTROL":
                                // The whole list-control node is passed with the config to
                                // UpdateFacetSeriesXMLStructures. This branch does not change the
                                // field node itself.
                                strDefaultValue = xpTempNav.OuterXml;
                                UpdateFacetSeriesXMLStructures(strName, ref strDefaultValue, ref xpNav_ConfigDoc);
                                break;
                            case "MULTISELECT":
                                // Only named-hierarchy multiselects (ISNAMEDHIERARCHY equal to
                                // "true" in any case) are handled. Their values go to a temp file,
                                // not into the form input XML.
                                if (strIsNamedHierarchy.ToUpper() == "TRUE")
                                {
                                    arr_selectedvalues = null;
                                    ConvertDelimiterSeparatorToSeparator(
                                        xpTempNav.InnerXml, cStr_MultiselectDelimiter,
                                        out strMultiSelectInput, out arr_selectedvalues, true);
                                    sbMultiSelectValueList = new StringBuilder();
                                    if (arr_selectedvalues != null)
                                    {
                                        sbMultiSelectValueList.Append("<ValueList>");
                                        for (int i = 0; i < arr_selectedvalues.Length; ++i)
                                        {
                                            // Empty entries are skipped. Double quotes are written
                                            // as &quot; because each value is placed inside
                                            // attribute values.
                                            if (arr_selectedvalues[i] != string.Empty)
                                            {
                                                sbMultiSelectValueList.Append("<Value ID=\"\" Text=\"" + arr_selectedvalues[i].Replace("\"", "&quot;") + "\" Data=\"" + arr_selectedvalues[i].Replace("\"", "&quot;") + "\"/>");
                                            }
                                        }
                                        sbMultiSelectValueList.Append("</ValueList>");

                                        // The file is "<temp><UniqueID or
                                        // FormName>_<Name>_SelectedValueList.xml".
                                        // File.WriteAllText overwrites an earlier file of that
                                        // name. It is not written when the temp path or the Name
                                        // is empty.
                                        str_TempPath = ALSolutionCommon.GetTempPath(this.SessionID.ToString());

                                        if (!string.IsNullOrEmpty(str_TempPath) && !string.IsNullOrEmpty(strName))
                                        {
                                            if (!string.IsNullOrEmpty(this.UniqueID))
                                            {
                                                str_UniqueWIdgetName = str_TempPath + this.UniqueID + "_" + strName + "_SelectedValueList";
                                            }
                                            else
                                            {
                                                str_UniqueWIdgetName = str_TempPath + this.FormName + "_" + strName + "_SelectedValueList";
                                            }
                                            str_UniqueWIdgetName = str_UniqueWIdgetName + ".xml";
                                            File.WriteAllText(str_UniqueWIdgetName, sbMultiSelectValueList.ToString());
                                        }
                                    }
                                }
                                break;
                            case "SUBFORM":
                                //logic for subform goes here.
                                string str_Result = field.InnerXml;

                                //update subfrom input
                                UpdateSubformXMLStructures(xpFormConfigDocNav.GetAttribute("SubFormName", ""), ref str_Result, ref OMXml);
                                // An empty result keeps the subform's existing inner XML.
                                if (!string.IsNullOrEmpty(str_Result))
                                {
                                    field.InnerXml = str_Result;
                                }
                                break;
                            default:
                                break;
                        }//end of switch-case
                    }//end of if(xpTempNav != null)
                }//end of foreach loop of field nodelist.
            }//end of if(xpResultNav != null)
            // The DOM is serialized back in every case, even when no Form element was found and no
            // field changed.
            FormInputXML = xDoc_FormIpXml.OuterXml;
        }
        #endregion
    }
}
