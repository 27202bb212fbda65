/* ******************************<StartDesc>***************************
Description : Form Facade consists of methods to Get Data, handle Validations and returns data as per call.
******************************<StopDesc>****************************/

using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Configuration;

using Welbeza.CommonException;
using Welbeza.ALWebServiceInterface;
using Welbeza.TraceHandler;
using Welbeza.WebServiceReferences;
using Welbeza.ErrorHandler;
using Welbeza.ApplicationConfig;
using Welbeza.ResourceHandler;
using Welbeza.Solutions;
using Welbeza.CustomControls;


namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// value Object: ObjectInfo to hold Object details like Object Type, Object Name, RelationShipName , PrimaryKeyName and PrimaryKeyValue.Used in Form Where primary key of  RelatedFacet is required
    /// which depends on PrimaryKeyName and PrimaryKeyValue.
    /// <remarks></remarks>
    /// </summary>
    [Serializable()]
    public class ObjectInfo
    {

        /// <summary>
        /// These five fields back the five properties one to one and are set only through the
        /// property setters or the five-argument constructor; nothing here checks them, so any of
        /// them may be null.
        /// </summary>
        private string m_ObjectType;
        private string m_ObjectName;
        private string m_RelationShipName;
        private string m_PrimaryKeyName;
        private string m_PrimaryKeyValue;

        /// <summary>
        /// Gets and sets ObjectType
        /// </summary>
        /// <value>
        /// Object Type
        /// </value>
        public string ObjectType
        {
            get
            {
                return m_ObjectType;
            }
            set
            {
                m_ObjectType = value;
            }
        }
        /// <summary>
        /// Gets and sets ObjectName
        /// </summary>
        /// <value>
        /// ObjectName
        /// </value>
        public string ObjectName
        {
            get
            {
                return m_ObjectName;
            }
            set
            {
                m_ObjectName = value;
            }
        }
        /// <summary>
        /// Gets and sets RelationShipName
        /// </summary>
        /// <value>
        /// RelationShipName
        /// </value>
        public string RelationShipName
        {
            get
            {
                return m_RelationShipName;
            }
            set
            {
                m_RelationShipName = value;
            }
        }
        /// <summary>
        /// Gets and sets PrimaryKeyName 
        /// </summary>
        /// <value>
        /// PrimaryKeyName
        /// </value>
        public string PrimaryKeyName
        {
            get
            {
                return m_PrimaryKeyName;
            }
            set
            {
                m_PrimaryKeyName = value;
            }
        }
        /// <summary>
        /// Gets and sets PrimaryKeyValue
        /// </summary>
        /// <value>
        /// PrimaryKeyValue
        /// </value>
        public string PrimaryKeyValue
        {
            get
            {
                return m_PrimaryKeyValue;
            }
            set
            {
                m_PrimaryKeyValue = value;
            }
        }
        /// <summary>
        /// Constructor default
        /// </summary>
        public ObjectInfo()
        {
            //NoImplementation
        }

        /// <summary>
        /// Constructor with all members are convey.
        /// </summary>
        /// <param name="ObjType">
        /// ObjectType
        /// </param>
        /// <param name="ObjName">
        /// ObjectName
        /// </param>
        /// <param name="RelName">
        /// RelationShipName
        /// </param>
        /// <param name="PKeyName">
        /// PrimaryKeyName
        /// </param>
        /// <param name="PKeyValue">
        /// PrimaryKeyValue
        /// </param>
        public ObjectInfo(string ObjType, string ObjName, string RelName, string PKeyName, string PKeyValue)
        {
            // The arguments are stored in the same order as the properties: object type, object
            // name, relationship name, primary key name and primary key value.
            m_ObjectType = ObjType;
            m_ObjectName = ObjName;
            m_RelationShipName = RelName;
            m_PrimaryKeyName = PKeyName;
            m_PrimaryKeyValue = PKeyValue;

        }

    }

    /// <summary>
    /// The responsibility of this class is to  create the required inputs for search and process the output that is returned by that  
    /// search and passes as required XML to Display form on the user Interface.
    /// <remarks></remarks>
    /// </summary>

    public partial class FormFacade : BaseFacade
    {
        /// <summary>
        /// Updates FormInput XML with values from DataStructure
        /// </summary>
        /// <param name="dct_WSParamList">The parameter List collected from DataStructure of form</param>
        /// <param name="FormInputXml">Input XML for OM</param>
        /// <param name="xDoc_FormIpXml">Input XML as XMlDocument</param>
        /// <param name="xpNav_ConfigDoc">Form Configuration XPNav object</param>
        /// <param name="CurrentFilterValue">The CurrentFilterValue</param>
        /// <remarks>
        /// <exception cref="ApplicationException"></exception>
        private void UpdateFrmInputXmlFromDataStructure(ref Dictionary<string, WebServiceParamList> dct_WSParamList, ref string FormInputXml, ref XmlDocument xDoc_FormIpXml, ref XPathNavigator xpNav_ConfigDoc, string CurrentFilterValue)
        {
            // For each entry in dct_WSParamList, this finds the matching Field in the form input
            // document and reads that field's UIType from the form configuration. It then writes
            // the parameter value into the layout that UI type uses: a single Value, a ValueList
            // with Item Selected flags, Day/Month/Year attributes, or Value/Input/TextValue. The
            // document is edited in place and serialised into FormInputXml only at the end.
            string strFieldUIType = null;
            // This one-element separator array holds the constant multiselect delimiter. Only the
            // CURRENCY branch splits with it.
            string[] strFieldValueList = { cStr_MultiselectDelimiter };
            string[] strFieldValueTemp = null;
            XmlNode xNode_CurrentField = null;
            XmlNode xNode_SelectedItem = null;
            XmlElement xElem_Value = null;
            XmlElement xElem_ValueList = null;
            string strFieldValue = null;
            XPathNavigator xpNav_FormNav = null;
            XPathNavigator xpNav_CurrentField = null;
            string strFieldValueDay = null;
            string strFieldValueMonth = null;
            string strFieldValueYear = null;
            string strFieldValueForeignKey = null;
            string strFieldValueText = null;
            string strSeconds = null;
            string[] aFieldValue = null;
            string[] aFieldTimeValue = null;
            XmlElement xNode_input = null;
            XmlElement xNode_TextValue = null;
            string strMultiSelectDelimiter = null;
            string strSeparator = null;
            ALCommon objALCommon = null;
            string strFieldValueHour = null;
            string strFieldValueMin = null;
            WebServiceParamList objWSParamList = null;

            // The configuration may have Form as its root or under a FormConfiguration root.
            // Trying both lets either shape work, and the later field lookup is relative to this
            // Form node.
            xpNav_FormNav = xpNav_ConfigDoc.SelectSingleNode("Form");
            if (xpNav_FormNav == null)
            {
                xpNav_FormNav = xpNav_ConfigDoc.SelectSingleNode("FormConfiguration/Form");
            }

            objALCommon = new ALCommon();
            // The tenant's multiselect separator is used when it has one, otherwise the constant.
            // Only the CHECKBOX branch reads this value; CURRENCY splits and joins with the
            // constant whatever the tenant setting is.
            strMultiSelectDelimiter = objALCommon.MultiSelectSeparator(base.TenantName);
            if (string.IsNullOrEmpty(strMultiSelectDelimiter))
            {
                strMultiSelectDelimiter = cStr_MultiselectDelimiter;
            }
            foreach (string strFieldKey in dct_WSParamList.Keys)
            {
                objWSParamList = null;
                objWSParamList = dct_WSParamList[strFieldKey];
                // The value is reset to an empty string for every parameter. A branch that never
                // assigns it still writes "" and so clears an existing Value, for example CURRENCY
                // with a value that is not two pieces, or TIMEPICKER with an empty value.
                strFieldValue = "";

                // With no filter value, the first Field of that name is taken. With one, only a
                // Field whose FilterValue attribute equals it matches, so the same field name can
                // appear once per filter and each filter's copy is filled separately.
                if (string.IsNullOrEmpty(CurrentFilterValue))
                    xNode_CurrentField = xDoc_FormIpXml.SelectSingleNode("FieldList/Field[@Name='" + objWSParamList.ParameterFormFieldName + "']");
                else
                    xNode_CurrentField = xDoc_FormIpXml.SelectSingleNode("FieldList/Field[@Name='" + objWSParamList.ParameterFormFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString(CurrentFilterValue) + "]");
                // A parameter with no matching Field is passed over.
                if (xNode_CurrentField == null)
                {
                    continue;
                }
                // The configuration field is found by name alone; the filter value plays no part
                // here, so every filtered copy of a field gets the same UIType.
                xpNav_CurrentField = xpNav_FormNav.SelectSingleNode("Section/Column/Field[@Name='" + objWSParamList.ParameterFormFieldName + "']");
                // GetAttribute returns an empty string when UIType is absent. That case falls back
                // to EDITBOX, so unconfigured fields are written as a plain single Value.
                strFieldUIType = xpNav_CurrentField.GetAttribute("UIType", "").ToUpper();
                if (string.IsNullOrEmpty(strFieldUIType))
                {
                    strFieldUIType = "EDITBOX";
                }

                switch (strFieldUIType.ToUpper())
                {
                    case "EDITBOX":
                    case "TEXTAREA":
                    case "RICHTEXTEDITOR":
                    case "DROPDOWNLIST":
                        // These four UI types share one Value element. The value is encoded first
                        // because InnerXml parses its input as markup. A null parameter value
                        // leaves any existing Value untouched, while an empty one clears it.
                        strFieldValue = objWSParamList.ParameterValue;
                        ALSpecialCharHandling.EncodeSpecialCharacters(ref strFieldValue);
                        xElem_Value = (XmlElement)xNode_CurrentField.SelectSingleNode("Value");

                        if (xElem_Value == null)
                        {
                            xElem_Value = xDoc_FormIpXml.CreateElement("Value");
                            xNode_CurrentField.AppendChild(xElem_Value);
                        }
                        if (strFieldValue != null)
                        {
                            xElem_Value.InnerXml = strFieldValue;
                        }
                        break;
                    case "CHECKBOX":
                        // A value containing the tenant separator is treated as a multi-select
                        // list, and its pieces come from ConvertDelimiterSeparatorToSeparator.
                        // Otherwise it is split on commas, so "A,B" gives the two values A and B
                        // and a value with no comma gives one.
                        if (objWSParamList.ParameterValue.Contains(strMultiSelectDelimiter))//MultiSelectCheckbox
                        {
                            base.ConvertDelimiterSeparatorToSeparator(objWSParamList.ParameterValue, strMultiSelectDelimiter, out strSeparator, out strFieldValueTemp, true);
                        }
                        else//Single Select Checkbox
                        {
                            strFieldValueTemp = objWSParamList.ParameterValue.Split(',');
                        }
                        if (strFieldValueTemp != null && strFieldValueTemp.Length > 0)
                        {
                            xElem_ValueList = (XmlElement)xNode_CurrentField.SelectSingleNode("ValueList");

                            if (xElem_ValueList == null)
                            {
                                xElem_ValueList = xDoc_FormIpXml.CreateElement("ValueList");
                                xNode_CurrentField.AppendChild(xElem_ValueList);
                            }
                            else
                            {
                                // An existing ValueList is emptied, and below every Item is set to
                                // Selected="No", so values and selections from earlier content do
                                // not survive. The field ends up holding exactly the current
                                // pieces.
                                xElem_ValueList.InnerXml = "";
                            }
                            foreach (XmlNode xNode_Item in xNode_CurrentField.SelectNodes("Item"))
                            {
                                ((XmlElement)xNode_Item).SetAttribute("Selected", "No");
                            }
                            for (int iCurrentIndex = 0; iCurrentIndex < strFieldValueTemp.Length; iCurrentIndex++)
                            {
                                xElem_Value = xDoc_FormIpXml.CreateElement("Value");
                                // Each piece is encoded before going into InnerXml, as the other
                                // UI types' values are.
                                xElem_Value.InnerXml = ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(strFieldValueTemp[iCurrentIndex].ToString());
                                xElem_ValueList.AppendChild(xElem_Value);
                                // Each stored Value is encoded, but the Item lookup compares the
                                // raw piece with the Item's Value text. An Item is marked Yes only
                                // when its text equals the piece; pieces with no matching Item are
                                // still stored in ValueList.
                                xNode_SelectedItem = xNode_CurrentField.SelectSingleNode("Item[Value/text() =" + ALXmlUtil.GetXpathValueString(strFieldValueTemp[iCurrentIndex].ToString()) + "]");
                                if (xNode_SelectedItem != null)
                                {
                                    ((XmlElement)xNode_SelectedItem).SetAttribute("Selected", "Yes");
                                }
                            }
                        }
                        break;

                    case "RADIOBUTTON":
                        strFieldValue = objWSParamList.ParameterValue;
                        ALSpecialCharHandling.EncodeSpecialCharacters(ref strFieldValue);
                        // A radio button keeps one value at ValueList/Value, and the first one
                        // found is reused. When none exists, ValueList is created only if missing
                        // and then selected again, so the new Value goes under whichever ValueList
                        // is now present.
                        xElem_Value = (XmlElement)xNode_CurrentField.SelectSingleNode("ValueList/Value");
                        if (xElem_Value == null)
                        {
                            if (xNode_CurrentField.SelectSingleNode("ValueList") == null)
                            {
                                xElem_ValueList = xDoc_FormIpXml.CreateElement("ValueList");
                                xNode_CurrentField.AppendChild(xElem_ValueList);
                            }
                            xElem_ValueList = (XmlElement)xNode_CurrentField.SelectSingleNode("ValueList");
                            xElem_Value = xDoc_FormIpXml.CreateElement("Value");
                            xElem_ValueList.AppendChild(xElem_Value);
                        }
                        if (strFieldValue != null)
                        {
                            xElem_Value.InnerXml = strFieldValue;
                            // Each Item's Value InnerXml is compared with the encoded value, so
                            // the comparison is between encoded forms. Exactly the matching Items
                            // become Yes and every other Item becomes No.
                            foreach (XmlNode xNode_Item in xNode_CurrentField.SelectNodes("Item"))
                            {
                                if (xNode_Item.SelectSingleNode("Value").InnerXml.Equals(strFieldValue))
                                {
                                    ((XmlElement)xNode_Item).SetAttribute("Selected", "Yes");
                                }
                                else
                                {
                                    ((XmlElement)xNode_Item).SetAttribute("Selected", "No");
                                }
                            }
                        }
                        break;

                    case "CALENDAR":
                        if (string.IsNullOrEmpty(objWSParamList.ParameterValue))
                        {
                            break;
                        }
                        // The calendar value is read as a date part and an optional time part
                        // separated by a space, for example "12/31/2020 10:05:00". The parts are
                        // cleared first, so none is kept from an earlier calendar field.
                        strFieldValueDay = strFieldValueMonth = strFieldValueYear = strFieldValueHour = strFieldValueMin = strSeconds = null;
                        // Tracing "12/31/2020 10:05:00": the date piece splits into month 12, day
                        // 31 and year 2020, and the time piece into hour 10, minute 05 and second
                        // 00. The stored value is GetFormattedDate("31","12","2020") followed by "
                        // 10:05:00". The time is appended only when the formatted date is
                        // non-empty and both hour and minute are present.
                        strFieldValueTemp = objWSParamList.ParameterValue.Split(' ');
                        if (strFieldValueTemp.Length > 0)
                        {
                            aFieldValue = strFieldValueTemp[0].ToString().Split('/');
                            if (aFieldValue.Length == 3)
                            {
                                strFieldValueDay = aFieldValue[1];
                                strFieldValueMonth = aFieldValue[0];
                                strFieldValueYear = aFieldValue[2];
                            }
                            if (strFieldValueTemp.Length > 1 && strFieldValueTemp[1] != null)
                            {
                                aFieldTimeValue = strFieldValueTemp[1].ToString().Split(':');
                                if (aFieldTimeValue.Length == 3)
                                {
                                    strFieldValueHour = aFieldTimeValue[0];
                                    strFieldValueMin = aFieldTimeValue[1];
                                    strSeconds = aFieldTimeValue[2];
                                }
                            }
                            // The Day/Month/Year/Hour/Minute/Second attributes are written only
                            // when all three date parts were found. A date without exactly two '/'
                            // characters, such as "2020-12-31", leaves the value "" and so clears
                            // the field's Value element.
                            if (!string.IsNullOrEmpty(strFieldValueDay) && !string.IsNullOrEmpty(strFieldValueMonth) && !string.IsNullOrEmpty(strFieldValueYear))
                            {
                                strFieldValue = this.GetFormattedDate(strFieldValueDay, strFieldValueMonth, strFieldValueYear);
                                if (!string.IsNullOrEmpty(strFieldValue) && !string.IsNullOrEmpty(strFieldValueHour) && !string.IsNullOrEmpty(strFieldValueMin))
                                {
                                    strFieldValue = strFieldValue + " " + strFieldValueHour + ":" + strFieldValueMin + ":" + strSeconds;
                                }
                                ((XmlElement)xNode_CurrentField).SetAttribute("Day", strFieldValueDay);
                                ((XmlElement)xNode_CurrentField).SetAttribute("Month", strFieldValueMonth);
                                ((XmlElement)xNode_CurrentField).SetAttribute("Year", strFieldValueYear);
                                ((XmlElement)xNode_CurrentField).SetAttribute("Hour", strFieldValueHour);
                                ((XmlElement)xNode_CurrentField).SetAttribute("Minute", strFieldValueMin);
                                ((XmlElement)xNode_CurrentField).SetAttribute("Second", strSeconds);
                            }
                            xElem_Value = (XmlElement)xNode_CurrentField.SelectSingleNode("Value");

                            if (xElem_Value == null)
                            {
                                xElem_Value = xDoc_FormIpXml.CreateElement("Value");
                                xNode_CurrentField.AppendChild(xElem_Value);
                            }
                            if (strFieldValue != null)
                            {
                                xElem_Value.InnerXml = strFieldValue;
                            }
                        }
                        break;

                    case "CURRENCY":
                        if (!string.IsNullOrEmpty(objWSParamList.ParameterValue))
                        {
                            // The value must split into exactly two pieces: the first is kept as
                            // the foreign-key part and the second as the text, and they are
                            // rejoined with the constant delimiter. For example, "K1 25" gives
                            // "K1", the delimiter, then "25". A text part that contains a space
                            // gives more than two pieces, so the value stays "".
                            if (objWSParamList.ParameterValue.Contains(cStr_MultiselectDelimiter))
                            {
                                strFieldValueTemp = objWSParamList.ParameterValue.Split(strFieldValueList, StringSplitOptions.None);
                            }
                            else
                            {
                                strFieldValueTemp = objWSParamList.ParameterValue.Split(' ');
                            }
                            if (strFieldValueTemp.Length == 2)
                            {
                                strFieldValueText = strFieldValueTemp[1].ToString();
                                strFieldValueForeignKey = strFieldValueTemp[0].ToString();
                                strFieldValue = strFieldValueForeignKey + cStr_MultiselectDelimiter + strFieldValueText;
                                ALSpecialCharHandling.EncodeSpecialCharacters(ref strFieldValue);
                            }
                        }

                        xElem_Value = (XmlElement)xNode_CurrentField.SelectSingleNode("Value");

                        if (xElem_Value == null)
                        {
                            xElem_Value = xDoc_FormIpXml.CreateElement("Value");
                            xNode_CurrentField.AppendChild(xElem_Value);
                        }
                        if (strFieldValue != null)
                        {
                            xElem_Value.InnerXml = strFieldValue;
                        }
                        break;

                    case "TIMEPICKER":
                        if (!string.IsNullOrEmpty(objWSParamList.ParameterValue))
                        {
                            // The time value goes into InnerXml without encoding, so it must
                            // already be valid XML content; InnerXml throws XmlException on
                            // malformed markup.
                            strFieldValue = objWSParamList.ParameterValue;
                        }

                        xElem_Value = (XmlElement)xNode_CurrentField.SelectSingleNode("Value");

                        if (xElem_Value == null)
                        {
                            xElem_Value = xDoc_FormIpXml.CreateElement("Value");
                            xNode_CurrentField.AppendChild(xElem_Value);
                        }
                        if (strFieldValue != null)
                        {
                            xElem_Value.InnerXml = strFieldValue;
                        }
                        break;
                    case "SELECTEDITOPTION":
                        // Value, Input and TextValue are each created when missing, at whatever
                        // level the chain first breaks. The encoded value is written only into
                        // TextValue, so other children of Value or Input are left as they are.
                        strFieldValue = objWSParamList.ParameterValue;
                        ALSpecialCharHandling.EncodeSpecialCharacters(ref strFieldValue);
                        xElem_Value = (XmlElement)xNode_CurrentField.SelectSingleNode("Value");
                        if (xElem_Value == null)
                        {
                            xElem_Value = xDoc_FormIpXml.CreateElement("Value");
                            xNode_CurrentField.AppendChild(xElem_Value);
                            xNode_input = xDoc_FormIpXml.CreateElement("Input");
                            xElem_Value.AppendChild(xNode_input);
                            xNode_TextValue = xDoc_FormIpXml.CreateElement("TextValue");
                            xNode_input.AppendChild(xNode_TextValue);
                        }
                        else
                        {

                            xNode_input = (XmlElement)xElem_Value.SelectSingleNode("Input");
                            if (xNode_input == null)
                            {
                                xNode_input = xDoc_FormIpXml.CreateElement("Input");
                                xElem_Value.AppendChild(xNode_input);
                                xNode_TextValue = xDoc_FormIpXml.CreateElement("TextValue");
                                xNode_input.AppendChild(xNode_TextValue);

                            }
                            else
                            {
                                xNode_TextValue = (XmlElement)xNode_input.SelectSingleNode("TextValue");
                                if (xNode_TextValue == null)
                                {
                                    xNode_TextValue = xDoc_FormIpXml.CreateElement("TextValue");
                                    xNode_input.AppendChild(xNode_TextValue);
                                }
                            }
                        }
                        if (strFieldValue != null)
                        {
                            xNode_TextValue.InnerXml = strFieldValue;
                        }

                        break;

                    default:
                        break;
                }
            }
            // FormInputXml is rebuilt from the edited document once, after every parameter is
            // processed, so the string and the document passed by reference agree when the method
            // returns.
            FormInputXml = xDoc_FormIpXml.OuterXml;
        }
        
        /// <summary>
        /// Updates Facets and SeriesXMLStructures 
        /// </summary>
        /// <param name="FieldName">The FieldName</param>
        /// <param name="OperationXML">OperationXML as String</param>
        /// <param name="xpNav_ConfigDoc">Form Configuration XPNav object</param>
        /// <remarks>
        /// <exception cref="ApplicationException"></exception>
        private void UpdateFacetSeriesXMLStructures(string FieldName, ref string OperationXML, ref XPathNavigator xpNav_ConfigDoc)
        {
            // This keeps a per-field series file in the session's temp folder in step with an
            // operation XML. Records without a primary key become Create with a new GUID key, and
            // records whose key is already in the series become Update and are merged. Series
            // records that the operation XML does not mention become Delete. The Create, Update
            // and Delete list is written to a separate file, and the series is rewritten without
            // the deleted records.
            XPathNavigator xpNav_CurrentField = null;
            string FieldObjectTypeName = null;
            string FieldObjectPrimaryKeyName = null;
            XmlDocument xDoc_OpXML = null;
            XmlNode xNode_CurrentRecord = null;
            XmlElement xElem_SearchCollection = null;
            XmlNode xNode_SeriesExistRecord = null;
            System.Text.StringBuilder sbOperation = null;
            string strRecordPKey = null;
            XmlElement xElem_Node = null;
            string strSeriesXMLFilepath = null;
            string strSeriesOperationXMLFilepath = null;
            string strUploadPath = null;
            XmlDocument xDoc_Series = null;
            bool IsSeriesExists = false;

            // The file names combine the temp path, then UniqueID (or FormName when UniqueID is
            // empty), then the field name. Different forms or instances in one session therefore
            // keep separate series files for the same field.
            strUploadPath = Welbeza.Solutions.ALSolutionCommon.GetTempPath(this.SessionID);
            if (!string.IsNullOrEmpty(UniqueID))
            {
                strSeriesXMLFilepath = strUploadPath + UniqueID + "_" + FieldName + "_Series.xml";
                strSeriesOperationXMLFilepath = strUploadPath + UniqueID + "_" + FieldName + "_SeriesOperationXML.xml";
            }
            else
            {
                strSeriesXMLFilepath = strUploadPath + FormName + "_" + FieldName + "_Series.xml";
                strSeriesOperationXMLFilepath = strUploadPath + FormName + "_" + FieldName + "_SeriesOperationXML.xml";
            }
            // Nothing happens unless the series file already exists. The operation file is then
            // neither written nor refreshed.
            if (File.Exists(strSeriesXMLFilepath))
            {
                xpNav_ConfigDoc.SelectSingleNode("Form").GetAttribute("TARGETOBJECTNAME", "");
                xpNav_CurrentField = xpNav_ConfigDoc.SelectSingleNode("Form/Section/Column/Field[@Name='" + FieldName + "']");
                FieldObjectTypeName = xpNav_CurrentField.GetAttribute("OBJECTTYPENAME", "");
                // The primary key element name comes from the field's
                // Configuration/DisplayLayout/List settings. The object type name, read from the
                // field just above, gives both the record element name and the collection name,
                // which is that name plus "COLLECTION".
                FieldObjectPrimaryKeyName = xpNav_CurrentField.SelectSingleNode("Configuration/DisplayLayout/List").GetAttribute("TARGETOBJECTPRIMARYKEY", "");
                xDoc_OpXML = new XmlDocument();
                xDoc_Series = new XmlDocument();
                xDoc_Series.Load(strSeriesXMLFilepath);
                xDoc_OpXML.LoadXml(OperationXML);
                xElem_SearchCollection = (XmlElement)xDoc_Series.SelectSingleNode("SEARCHOUTPUTXML/" + FieldObjectTypeName + "COLLECTION");
                if (xElem_SearchCollection != null)
                {
                    // Every existing record starts as Visited="False". Records that the operation
                    // XML matches are flipped to True below, and those left False are the ones
                    // reported as deleted.
                    foreach (XmlNode xNode_Record in xElem_SearchCollection.SelectNodes(FieldObjectTypeName))
                    {
                        ((XmlElement)xNode_Record).SetAttribute("Visited", "False");
                    }
                }
                else
                {
                    // When the series has no collection for this type, a new one is built here and
                    // attached to the SEARCHOUTPUTXML root only after the loop. Queries against it
                    // still work while it is detached.
                    xElem_SearchCollection = xDoc_Series.CreateElement(FieldObjectTypeName + "COLLECTION");
                    IsSeriesExists = true;
                }

                foreach (XmlNode xNode_Record in xDoc_OpXML.SelectNodes("//" + FieldObjectTypeName))
                {
                    // A record with no primary key element, or an empty one, is treated as new. It
                    // is copied into the series as Create and marked visited so that it is not
                    // reported as deleted.
                    if (xNode_Record.SelectSingleNode(FieldObjectPrimaryKeyName) == null || string.IsNullOrEmpty(xNode_Record.SelectSingleNode(FieldObjectPrimaryKeyName).InnerText))
                    {
                        xElem_Node = xDoc_Series.CreateElement(FieldObjectTypeName);
                        xElem_Node.SetAttribute("Operation", "Create");
                        xElem_Node.SetAttribute("Visited", "True");
                        xElem_Node.InnerXml = xNode_Record.InnerXml;
                        if (xElem_Node.SelectSingleNode(FieldObjectPrimaryKeyName) == null)
                        {
                            xNode_CurrentRecord = xDoc_Series.CreateElement(FieldObjectPrimaryKeyName);
                            // The new record gets a fresh GUID as its key, replacing any empty key
                            // element that was copied in. A later run will then see it as an
                            // existing record.
                            xNode_CurrentRecord.InnerText = System.Guid.NewGuid().ToString();
                            xElem_Node.AppendChild(xNode_CurrentRecord);
                        }
                        else
                        {
                            xNode_CurrentRecord = (XmlElement)xElem_Node.SelectSingleNode(FieldObjectPrimaryKeyName);
                            xNode_CurrentRecord.InnerText = System.Guid.NewGuid().ToString();
                        }

                        xElem_SearchCollection.AppendChild(xElem_Node);
                    }
                    else
                    {
                        strRecordPKey = xNode_Record.SelectSingleNode(FieldObjectPrimaryKeyName).InnerText;
                        // A keyed record is looked up by exact key text in the series. A record
                        // whose key is not already in the series is skipped, so it produces
                        // neither a Create nor an Update.
                        xNode_SeriesExistRecord = xElem_SearchCollection.SelectSingleNode(FieldObjectTypeName + "/" + FieldObjectPrimaryKeyName + "[text() = '" + strRecordPKey + "']");
                        if (xNode_SeriesExistRecord != null)
                        {
                            xElem_Node = (XmlElement)xNode_SeriesExistRecord.ParentNode;
                            xElem_Node.SetAttribute("Operation", "Update");
                            xElem_Node.SetAttribute("Visited", "True");
                            // The operation record's elements and missing attributes are merged
                            // into the existing series record rather than replacing it, so
                            // elements found only in the series record are kept.
                            mergeOMXML(xElem_Node.CreateNavigator(), xNode_Record.OuterXml);
                        }
                    }
                }
                if (IsSeriesExists)
                {
                    xDoc_Series.SelectSingleNode("SEARCHOUTPUTXML").AppendChild(xElem_SearchCollection);
                }

                sbOperation = new System.Text.StringBuilder();
                // Example: the series holds keys 1 and 2, and the operation XML has key 1 plus a
                // keyless record. The result is key 1 as Update, a new GUID record as Create and
                // key 2 as Delete, in that order, because visited records are emitted first.
                sbOperation.Append("<OPERATION>");
                foreach (XmlNode xNode_Record in xElem_SearchCollection.SelectNodes(FieldObjectTypeName + "[@Visited='True']"))
                {
                    ((XmlElement)xNode_Record).RemoveAttribute("Visited");
                    // Visited is removed before OuterXml is taken, so the operation file carries
                    // only the Operation attribute.
                    sbOperation.Append(xNode_Record.OuterXml);
                }
                foreach (XmlNode xNode_Record in xElem_SearchCollection.SelectNodes(FieldObjectTypeName + "[@Visited='False']"))
                {
                    ((XmlElement)xNode_Record).RemoveAttribute("Visited");
                    ((XmlElement)xNode_Record).SetAttribute("Operation", "Delete");
                    sbOperation.Append(xNode_Record.OuterXml);
                    ((XmlElement)xNode_Record).SetAttribute("Visited", "False");
                }
                sbOperation.Append("</OPERATION>");

                File.WriteAllText(strSeriesOperationXMLFilepath, sbOperation.ToString());

                // After the deleted records are removed, the Visited and Operation attributes are
                // stripped, so the saved series holds plain records with no per-run markers.
                foreach (XmlNode xNode_Record in xElem_SearchCollection.SelectNodes(FieldObjectTypeName + "[@Visited='False']"))
                {
                    xNode_Record.ParentNode.RemoveChild(xNode_Record);
                }
                foreach (XmlNode xNode_Record in xElem_SearchCollection.SelectNodes(FieldObjectTypeName + "[(@Visited)]"))
                {
                    ((XmlElement)xNode_Record).RemoveAttribute("Visited");
                }
                foreach (XmlNode xNode_Operation in xElem_SearchCollection.SelectNodes(FieldObjectTypeName + "[(@Operation)]"))
                {
                    ((XmlElement)xNode_Operation).RemoveAttribute("Operation");
                }
                // Only this one collection is written back, under a new SEARCHOUTPUTXML root;
                // other children of the loaded root are not carried over.
                File.WriteAllText(strSeriesXMLFilepath, "<SEARCHOUTPUTXML>" + xElem_SearchCollection.OuterXml + "</SEARCHOUTPUTXML>");
            }
        }
        /// <summary>
        /// Updates SubformXML Structure 
        /// </summary>
        /// <param name="SubFormName">The Name of the Subform</param>
        /// <param name="strSubFormInputXML">inputXML of Subform ref str</param>
        /// <param name="OMXml">OMXML</param>
        /// <remarks>
        /// <exception cref="ApplicationException"></exception>
        private void UpdateSubformXMLStructures(string SubFormName, ref string strSubFormInputXML, ref string OMXml)
        {
            // This picks the sub-form's configuration and loads the sub-form input XML into a
            // document. It then runs UpdateFrmInputXmlFromOMXml once per Filter under
            // FieldList/FilterList, passing that filter's Value, the shared document and both XML
            // strings by reference. With no FilterList the inputs are left as they are.
            string strFormConfigFileName = null;
            string strFormConfigFilePath = null;
            XPathDocument xPathDocument = null;
            XPathNavigator xPathNav_FormConfigurationNav = null;
            XmlDocument xDoc_FormIpXml = null;

            // With the configuration type XMLPATH, an explicit ConfigurationXML path takes
            // priority over the path built from the subform name.
            if (ConfigurationXMLType.ToUpper() == "XMLPATH")
            {
                // When no explicit path is set, the configuration file name is built as the
                // sub-form name plus "_FormConfiguration" and resolved through tenant, solution
                // and widget.
                if (ConfigurationXML == null)
                {
                    strFormConfigFileName = SubFormName + "_" + "FormConfiguration";
                    strFormConfigFilePath = Welbeza.Solutions.ALSolutionCommon.GetFormConfigurationXMLPath(base.TenantName, base.SolutionName, WidgetName, strFormConfigFileName);
                }
                else
                {
                    strFormConfigFilePath = ConfigurationXML;
                }

                //Load XPath of FormConfig
                xPathDocument = new XPathDocument(strFormConfigFilePath);
            }
            else
            {
                // ConfigurationXML holds the configuration itself. As in GetFormInputXML, the
                // sub-form's is the Form inside its SUBFORM field, else its own file.
                xPathNav_FormConfigurationNav = new XPathDocument(new StringReader(ConfigurationXML)).CreateNavigator().SelectSingleNode("//Field[@SubFormName=" + ALXmlUtil.GetXpathValueString(SubFormName) + "]/Form");
                xPathDocument = xPathNav_FormConfigurationNav != null ? new XPathDocument(new StringReader(xPathNav_FormConfigurationNav.OuterXml))
                    : new XPathDocument(Welbeza.Solutions.ALSolutionCommon.GetFormConfigurationXMLPath(base.TenantName, base.SolutionName, WidgetName, SubFormName + "_" + "FormConfiguration"));
            }
            // Both branches end with an XPathDocument whose navigator starts at the document root,
            // and that navigator is handed to every filter call.
            xPathNav_FormConfigurationNav = xPathDocument.CreateNavigator();

            xDoc_FormIpXml = new XmlDocument();
            // strSubFormInputXML must be well-formed XML with a FieldList root for the filter
            // lookup below; LoadXml throws XmlException otherwise.
            xDoc_FormIpXml.LoadXml(strSubFormInputXML);

            XmlNode xNode_FilterList = xDoc_FormIpXml.SelectSingleNode("FieldList/FilterList");
            XmlNodeList xNodeList_Filter = null;
            string strCurrentFilterValue = null;

            if (xNode_FilterList != null)
            {
                xNodeList_Filter = xNode_FilterList.SelectNodes("Filter");

                foreach (XmlNode xNode_EachFilter in xNodeList_Filter)
                {
                    strCurrentFilterValue = ((XmlElement)xNode_EachFilter).GetAttribute("Value");
                    // The same document and strings pass through every iteration, so each filter's
                    // call sees what the earlier filters wrote. The Filter is marked Visited="YES"
                    // only after its call returns.
                    UpdateFrmInputXmlFromOMXml(ref OMXml, ref strSubFormInputXML, ref xDoc_FormIpXml, ref xPathNav_FormConfigurationNav, strCurrentFilterValue);
                    ((XmlElement)xNode_EachFilter).SetAttribute("Visited", "YES");
                }
            }
        }
        /// <summary>
        /// Merge UpdateDataXML with Original OM XML
        /// </summary>
        /// <param name="xNode_Om">OM navigator</param>
        /// <param name="UpdatedDataXML">OM pocessed XML</param>
        private void mergeOMXML(XPathNavigator xNode_Om, string UpdatedDataXML)
        {
            // This merges UpdatedDataXML into the element under xNode_Om recursively. For each
            // child element it either recurses when the child has element children, adds the child
            // when it is missing, or replaces the child's content. Attributes are added only when
            // missing, so existing attribute values are never overwritten.
            XPathDocument oDoc_UpdatedDataXML = null;
            XPathNavigator oNav_UpdatedDataXML = null;
            XPathNavigator oNav_CurUpdatedDataXML = null;

            oDoc_UpdatedDataXML = new XPathDocument(new StringReader(UpdatedDataXML));
            oNav_UpdatedDataXML = oDoc_UpdatedDataXML.CreateNavigator();
            // Moving to the first child positions the navigator on the root element of
            // UpdatedDataXML. The loop below then walks that element's children, which the
            // caller's target already stands for.
            oNav_UpdatedDataXML.MoveToFirstChild();

            foreach (XPathNavigator xNode_ChildAsPerUpdatedDataXML in oNav_UpdatedDataXML.SelectChildren(XPathNodeType.Element))
            {
                // A child with element children is merged level by level. An empty element of the
                // same name is created in the target when needed, and the recursion receives that
                // child's OuterXml and so starts again from its root.
                if (xNode_ChildAsPerUpdatedDataXML.SelectChildren(XPathNodeType.Element).Count > 0)
                {
                    if (xNode_Om.SelectSingleNode(xNode_ChildAsPerUpdatedDataXML.Name) == null)
                    {
                        xNode_Om.AppendChildElement("", xNode_ChildAsPerUpdatedDataXML.Name, "", "");
                    }
                    // SelectSingleNode by name takes the first child of that name, so repeated
                    // same-named siblings in the update all merge into the target's first such
                    // child.
                    mergeOMXML(xNode_Om.SelectSingleNode(xNode_ChildAsPerUpdatedDataXML.Name), xNode_ChildAsPerUpdatedDataXML.OuterXml);
                }
                else if (xNode_Om.SelectSingleNode(xNode_ChildAsPerUpdatedDataXML.Name) == null)
                {
                    // A missing leaf is appended with the update's text value; an existing leaf
                    // below has its InnerXml replaced, so any markup inside it is copied as well.
                    xNode_Om.AppendChildElement("", xNode_ChildAsPerUpdatedDataXML.Name, "", xNode_ChildAsPerUpdatedDataXML.Value);
                }
                else
                {
                    xNode_Om.SelectSingleNode(xNode_ChildAsPerUpdatedDataXML.Name).InnerXml = xNode_ChildAsPerUpdatedDataXML.InnerXml;
                }
                if (xNode_ChildAsPerUpdatedDataXML.HasAttributes)
                {
                    oNav_CurUpdatedDataXML = xNode_Om.SelectSingleNode(xNode_ChildAsPerUpdatedDataXML.Name);
                    xNode_ChildAsPerUpdatedDataXML.MoveToFirstAttribute();
                    do
                    {
                        // MoveToAttribute moves the target navigator only when the attribute
                        // exists. In that case MoveToParent returns it to the element for the next
                        // attribute; on a miss it stays on the element and the attribute is
                        // created there.
                        if (!oNav_CurUpdatedDataXML.MoveToAttribute(xNode_ChildAsPerUpdatedDataXML.Name, ""))
                        {
                            oNav_CurUpdatedDataXML.CreateAttribute("", xNode_ChildAsPerUpdatedDataXML.Name, "", xNode_ChildAsPerUpdatedDataXML.Value);
                        }
                        else
                        {
                            oNav_CurUpdatedDataXML.MoveToParent();
                        }
                    } while (xNode_ChildAsPerUpdatedDataXML.MoveToNextAttribute());

                }
            }

        }
        /// <summary>
        /// Description: Prepares List of Valid RelatedFacets and RelatedEntities depends upon FormName
        /// </summary>
        /// <remarks>
        /// This method Returns List of Valid RelatedFacets and RelatedEntities depends FormName passed.
        /// </remarks>
        /// <param name="RelatedFacetList">List of Valid RelatedFacets as string</param>
        /// <param name="RelatedEntityList">List of Valid RelatedEntities as string</param>
        /// <returns>ErrorMessage null for success</returns>
        /// <exception cref="ApplicationException">Any Error Occurs while Getting RelatedObjectList</exception>
        public string GetRelatedObjectList(out string RelatedFacetList, out string RelatedEntityList)
        {
            // This builds a ';'-separated list of the RELATIONSHIPNAME values of the related
            // facets that the form actually uses. It returns an error message when FormName is
            // empty or the configuration file is missing, and null on success.
            string strWidgetName = null;
            string strFormConfigFilePath = null;
            StringBuilder sbRelatedFacet = null;
            string strFacetNodeTypeName = null;
            XPathNodeIterator xPathNavNodeIter = null;
            XPathNavigator xPathFromNav = null;

            RelatedFacetList = string.Empty;
            RelatedEntityList = string.Empty;

            sbRelatedFacet = new StringBuilder(10);
            if (string.IsNullOrEmpty(FormName))
            {
                // If form name is not specified then return.
                return "Form Name is Empty";
            }
            // The configuration file name is the form name plus "_FormConfiguration", resolved
            // through tenant, solution and widget like the other configuration lookups.
            strWidgetName = (FormName + "_" + "FormConfiguration");
            strFormConfigFilePath = Welbeza.Solutions.ALSolutionCommon.GetFormConfigurationXMLPath(base.TenantName, base.SolutionName, WidgetName, strWidgetName);

            if (File.Exists(strFormConfigFilePath))
            {
                XPathDocument xPathDoc_FormConfiguration = new XPathDocument(strFormConfigFilePath);
                xPathFromNav = xPathDoc_FormConfiguration.CreateNavigator();

                // Get Valid Related Facets
                XPathNodeIterator xPathNavNodeIterRelFacet = xPathFromNav.Select("Form/RELATEDFACETS/FACET");
                while (xPathNavNodeIterRelFacet.MoveNext())
                {
                    strFacetNodeTypeName = xPathNavNodeIterRelFacet.Current.GetAttribute("TYPENAME", "");
                    // A facet counts only when some field in Form/Section/Column has an
                    // OBJECTTYPENAME equal to the facet's TYPENAME. For example, facets of types A
                    // and B with relationships RA and RB, and only a field for A, give "RA".
                    xPathNavNodeIter = xPathFromNav.Select("Form/Section/Column/Field[@OBJECTTYPENAME='" + strFacetNodeTypeName + "']");
                    if (xPathNavNodeIter.Count > 0)
                    {
                        sbRelatedFacet.Append(xPathNavNodeIterRelFacet.Current.GetAttribute("RELATIONSHIPNAME", "") + ";");
                    }
                }
                // Every match appends a trailing ';', so with two matches "RA;RB;" becomes
                // "RA;RB".
                if (sbRelatedFacet.Length > 1)
                {
                    //Remove Last separator
                    sbRelatedFacet.Remove(sbRelatedFacet.Length - 1, 1);
                }
                RelatedFacetList = sbRelatedFacet.ToString();
            }
            else
            {
                return "Form Config XML not Found: " + strFormConfigFilePath;
            }
            // Only RelatedFacetList is filled in here; RelatedEntityList keeps the empty string
            // set at the start.
            return null;
        }

        /// <summary>
        /// Returns Only Changed Form Data including additions and deletions
        /// </summary>
        /// <param name="Mode">Mode</param>
        /// <param name="FieldType">FieldType "Field" will return "Field/Value" node and "Agg" will return "Field/ValueList/Value[n]" node</param>
        /// <param name="PreviousDataXML">Previous Form Data</param>
        /// <param name="FormCtrl">Form</param>
        /// <param name="ObjInfoList">List of Objects</param>
        /// <param name="FormOutputXML">Form Data as XML</param>
        /// <returns>ErrorMessage</returns>
        public string GetOnlyChangedFormDataXML(string Mode, string FieldType, string PreviousDataXML, Welbeza.CustomControls.Form FormCtrl, List<ObjectInfo> ObjInfoList, out string FormOutputXML)
        {
            // This gathers form data through GetFormDataXML with GetOnlyChangedFieldValues set and
            // the previous data loaded into shared navigator fields. It then drops the output when
            // IsAnyFieldValueChanged is still false after the call.
            string strErrorMessage = null;

            FormOutputXML = null;

            // The flag is set and left set; this method never turns it back off.
            GetOnlyChangedFieldValues = true;

            if (!string.IsNullOrEmpty(PreviousDataXML))
            {
                xpPrevoiusDataDoc = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(PreviousDataXML));
                xpPreviousDataNav = xpPrevoiusDataDoc.CreateNavigator();
                // The navigator is positioned on the root element of the previous data, which is
                // the base for the relative paths built in CheckForFieldValueChanged. When
                // PreviousDataXML is empty, both navigator fields keep whatever they held before.
                xpPreviousDataNav = xpPreviousDataNav.SelectSingleNode("*");
            }
            strErrorMessage = GetFormDataXML(Mode, FieldType, FormCtrl, ObjInfoList, out FormOutputXML);

            // With no detected change, FormOutputXML becomes null but the error message from
            // GetFormDataXML is still returned, so callers must check both.
            if(IsAnyFieldValueChanged == false)
            {
                FormOutputXML = null;
            }
            return strErrorMessage;
        }
        /// <summary>
        /// Checks for the change in the field value corresponding to the previous value.
        /// </summary>
        /// <param name="RelationshipName">Relationship Name</param>
        /// <param name="ObjectName">Object Name</param>
        /// <param name="FieldName">Field Name</param>
        /// <param name="UIType">UIType</param>
        /// <param name="CurrentFieldValue">Current Value</param>
        /// <param name="DataType">DataType</param>
        private void CheckForFieldValueChanged(string RelationshipName, string ObjectName, string FieldName, string UIType, string CurrentFieldValue, string DataType)
        {
            // This compares one current field value with the same field in the previous data held
            // in xpPreviousDataNav, and sets IsAnyFieldValueChanged when they differ. The
            // comparison depends on UIType and DataType.
            string[] strValues = null;
            string[] xValues = null;
            string[] strDateTimeValues = null;
            string[] xDateTimeValues = null;
            string[] separator = new string[1];
            System.Xml.XPath.XPathNavigator xpPreviousFieldValNav = null;
            float previousVal = 0.0f;
            float currentVal = 0.0f;
            ALCommon objALCommon=null;

            objALCommon = new ALCommon();
            // Once any field is known to have changed, later calls do nothing, so the flag only
            // goes from false to true here.
            if (IsAnyFieldValueChanged == false)
            {
                // Multi-select values are split on the tenant's separator. Unlike the
                // input-building method, there is no fallback to the constant when the tenant has
                // none.
                separator[0] = objALCommon.MultiSelectSeparator(base.TenantName);
                //Getting Previous FieldValue Navigator
                if (string.IsNullOrEmpty(RelationshipName))
                {
                    xpPreviousFieldValNav = xpPreviousDataNav.SelectSingleNode(ObjectName + "/" + FieldName);
                }
                else
                {
                    xpPreviousFieldValNav = xpPreviousDataNav.SelectSingleNode("*/" + RelationshipName + "/" + ObjectName + "/" + FieldName);
                }
                    
                //Getting Current FieldValue

                switch (UIType)
                {
                    case "CALENDAR":
                        if (string.IsNullOrEmpty(CurrentFieldValue))
                        {
                            return;
                        }
                        //Date/Month/Year $AL$ HH:MM:SS
                        strDateTimeValues = CurrentFieldValue.Split('$');
                        // The current calendar value is split on '$', and the second and third
                        // pieces are taken as the date and the time. Values with fewer pieces, or
                        // with either of those pieces empty, are not compared.
                        if (strDateTimeValues == null || strDateTimeValues.Length < 3 || (strDateTimeValues[1] == null) || (strDateTimeValues[1] == "") || (strDateTimeValues[2] == null) || (strDateTimeValues[2] == ""))
                        {
                            return;
                        }
                        // Tracing "x$31/12/2020$10:05:00": the date parts are 31, 12 and 2020,
                        // compared with the previous DAY, MONTH and YEAR, and the time parts are
                        // 10, 05 and 00, compared with HOUR, MINUTE and SECOND. Comparison is by
                        // exact text, so "5" and "05" differ.
                        strValues = strDateTimeValues[1].Split('/');//Date/Month/Year
                        xDateTimeValues = strDateTimeValues[2].Split(':');//HH:MM:SS
                        if (strValues == null || (strValues.Length < 3) || (xDateTimeValues == null || xDateTimeValues.Length < 3))
                        {
                            return;
                        }
                        // A date with no previous value counts as a change.
                        if (xpPreviousFieldValNav == null)
                        {
                            IsAnyFieldValueChanged = true;
                            return;
                        }
                        //Comparing Date Parts Elements
                        if (xpPreviousFieldValNav.SelectSingleNode("DAY") == null || (xpPreviousFieldValNav.SelectSingleNode("DAY") != null && xpPreviousFieldValNav.SelectSingleNode("DAY").Value != strValues[0]))
                        {
                            IsAnyFieldValueChanged = true;
                        }
                        if (xpPreviousFieldValNav.SelectSingleNode("MONTH") == null || (xpPreviousFieldValNav.SelectSingleNode("MONTH") != null && xpPreviousFieldValNav.SelectSingleNode("MONTH").Value != strValues[1]))
                        {
                            IsAnyFieldValueChanged = true;
                        }
                        if (xpPreviousFieldValNav.SelectSingleNode("YEAR") == null || (xpPreviousFieldValNav.SelectSingleNode("YEAR") != null && xpPreviousFieldValNav.SelectSingleNode("YEAR").Value != strValues[2]))
                        {
                            IsAnyFieldValueChanged = true;
                        }
                        //Comparing Time Parts Elements
                        if (xpPreviousFieldValNav.SelectSingleNode("HOUR") == null || (xpPreviousFieldValNav.SelectSingleNode("HOUR") != null && xpPreviousFieldValNav.SelectSingleNode("HOUR").Value != xDateTimeValues[0]))
                        {
                            IsAnyFieldValueChanged = true;
                        }
                        if (xpPreviousFieldValNav.SelectSingleNode("MINUTE") == null || (xpPreviousFieldValNav.SelectSingleNode("MINUTE") != null && xpPreviousFieldValNav.SelectSingleNode("MINUTE").Value != xDateTimeValues[1]))
                        {
                            IsAnyFieldValueChanged = true;
                        }
                        if (xpPreviousFieldValNav.SelectSingleNode("SECOND") == null || (xpPreviousFieldValNav.SelectSingleNode("SECOND") != null && xpPreviousFieldValNav.SelectSingleNode("SECOND").Value != xDateTimeValues[2]))
                        {
                            IsAnyFieldValueChanged = true;
                            // Each missing or different part sets the flag, but only the SECOND
                            // check returns at once; the others fall through, which makes no
                            // difference since the flag is already set.
                            return;
                        }
                        break;
                    // These UI types are never compared, so a change made only in such a field
                    // leaves the flag false.
                    case "RANGECALENDAR":
                    case "CURRENCY":
                    case "TIMEPICKER":
                    case "BINDER":
                    case "FILEBINDER":
                    case "USERNAMESUGGESTIONBOX":
                    case "MULTIENTITYSUGGESTIONBOX":
                    case "FILEBROWSER":
                        break;
                    case "MULTISELECT":
                    case "CHECKBOX":
                        // With no previous value, any non-empty current value is a change. When
                        // both are empty, the checks below find nothing and the method returns.
                        if (xpPreviousFieldValNav == null || string.IsNullOrEmpty(xpPreviousFieldValNav.Value))
                        {
                            if (!string.IsNullOrEmpty(CurrentFieldValue))
                            {
                                IsAnyFieldValueChanged = true;
                                return;
                            }
                        }
                        if (!string.IsNullOrEmpty(CurrentFieldValue))
                        {
                            strValues = CurrentFieldValue.Split(separator, StringSplitOptions.RemoveEmptyEntries);//Multisplit values
                        }
                        if (xpPreviousFieldValNav != null && !string.IsNullOrEmpty(xpPreviousFieldValNav.Value))
                        {
                            xValues = xpPreviousFieldValNav.Value.Split(separator, StringSplitOptions.RemoveEmptyEntries);//Multisplit values
                        }
                        // A list on one side only is a change; when neither side has a list, there
                        // is nothing to compare.
                        if ((strValues == null && xValues != null && xValues.Length > 0) || (strValues != null && strValues.Length > 0 && xValues == null))
                        {
                            IsAnyFieldValueChanged = true;
                            return;
                        }
                        if (strValues == null || xValues == null)
                        {
                            return;
                        }

                        // Different counts already mean a change. Equal counts also keep the index
                        // in the final loop inside both arrays.
                        if (strValues.Length != xValues.Length)
                        {
                            IsAnyFieldValueChanged = true;
                            return;
                        }
                        // The nested loops blank out matched pairs, so order does not matter but
                        // repeats do. [A,B] against [B,A] blanks everything and shows no change,
                        // while [A,A] against [A,B] leaves A and B unmatched and counts as a
                        // change.
                        for (int counter = 0; counter < strValues.Length; counter++)
                        {
                            for (int nonRepeat = 0; nonRepeat < xValues.Length; nonRepeat++)
                            {
                                if (strValues[counter] == xValues[nonRepeat])
                                {
                                    strValues[counter] = "";
                                    xValues[nonRepeat] = "";
                                    break;
                                }
                            }
                        }
                        for (int counter = 0; counter < strValues.Length; counter++)
                        {
                            if (!string.IsNullOrEmpty(strValues[counter]) || !string.IsNullOrEmpty(xValues[counter]))
                            {
                                IsAnyFieldValueChanged = true;
                                return;
                            }
                        }
                        break;
                    default:
                        // Numeric data types are compared as floats, with a missing or empty side
                        // treated as 0. "5.0" against "5" is therefore no change, and an empty
                        // value against "0" is no change either.
                        if (string.Compare(DataType, "FLOAT", true) == 0 || string.Compare(DataType, "NUMERIC", true) == 0 || string.Compare(DataType, "INTEGER", true) == 0)
                        {
                            if (xpPreviousFieldValNav!=null && !string.IsNullOrEmpty(xpPreviousFieldValNav.Value))
                            {
                                // float.Parse throws FormatException on text that is not a number,
                                // so a numeric field with non-numeric stored or current text ends
                                // the call with an exception.
                                previousVal = float.Parse(xpPreviousFieldValNav.Value);
                            }
                            if (!string.IsNullOrEmpty(CurrentFieldValue))
                            {
                                currentVal = float.Parse(CurrentFieldValue);
                            }
                            if (previousVal != currentVal)
                            {
                                IsAnyFieldValueChanged = true;
                                return;
                            }
                        }
                        else if ((xpPreviousFieldValNav == null && !string.IsNullOrEmpty(CurrentFieldValue)) || (xpPreviousFieldValNav != null && CurrentFieldValue != xpPreviousFieldValNav.Value))
                        {
                            // Other values compare as exact, case-sensitive strings. No previous
                            // node with an empty current value counts as unchanged.
                            IsAnyFieldValueChanged = true;
                        }
                        break;
                }
            }
        }

    }

    /// <summary>
    /// This Class Handles Business Rule Display Logic
    /// </summary>
    public class RuleList
    {
        #region Public Member Variables

        /// <summary>
        /// xpFormNav must be positioned on the Form node, since rule lookup selects Section
        /// elements relative to it. When it is null, validation always returns "TRUE".
        /// </summary>
        public XPathNavigator xpFormNav;
        /// <summary>
        /// This maps rule types to values. Lookups upper-case the rule type, so keys must be stored
        /// in upper case to be found, while values are compared case-insensitively.
        /// </summary>
        public Hashtable RuleDefinationObj;

        #endregion

        #region Constructors

        public RuleList()
        {
            // The table starts empty, so until callers fill it, no rule can match and every
            // section validates as "TRUE".
            RuleDefinationObj = new Hashtable();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method is used to check the Rule and Display Mode from Form config.Document as per Section Order
        /// </summary>
        /// <param name="SectionOrder">Section Order (may be comma seperated)</param>
        /// <returns>Return True/False</returns>
        public string ValidateRuleDefination(string SectionOrder)
        {
            // The section is hidden when one of its rules has a TYPE found in RuleDefinationObj
            // whose value equals the rule text and has DISPLAYMODE HIDDEN. Otherwise it is shown,
            // and the result is returned as the string "TRUE" or "FALSE".
            XPathNodeIterator xpNodeIter = null;
            bool RetValue = true;
            string strXpathRuleType = null;
            string strXpathRuleValue = null;
            string strXpathAttrValue = null;

            if (xpFormNav != null && !String.IsNullOrEmpty(SectionOrder))
            {
                // SectionOrder is compared with the Order attribute as one whole string, so a
                // comma-separated argument matches only a section whose Order holds that exact
                // text.
                xpNodeIter = xpFormNav.Select("Section[@Order='" + SectionOrder + "']/RULEBASEDDISPLAY/RULE"); //This will get all Rules based upon current section order
                while (xpNodeIter.MoveNext())
                {
                    strXpathRuleType = xpNodeIter.Current.GetAttribute("TYPE", ""); //RuleName
                    strXpathAttrValue = xpNodeIter.Current.GetAttribute("DISPLAYMODE", ""); //DisplayMode
                    strXpathRuleValue = xpNodeIter.Current.Value; //RuleValue

                    //Validation
                    if (RuleDefinationObj.ContainsKey(strXpathRuleType.ToUpper()) == true)
                    {
                        // Example: the table holds "ROLE" mapped to "Admin", and a rule has
                        // TYPE="role", DISPLAYMODE="Hidden" and text "admin". Both comparisons
                        // ignore case, so the loop stops and the result is "FALSE".
                        if (String.Compare((string)RuleDefinationObj[strXpathRuleType.ToUpper()], strXpathRuleValue, true) == 0 && String.Compare(strXpathAttrValue, "HIDDEN", true) == 0)
                        {
                            RetValue = false; //Value Found and Display Mode is Hidden
                            break;
                        }
                    }
                }
            }
            // The boolean is turned into upper-case text, giving "TRUE" or "FALSE" rather than
            // .NET's "True" or "False".
            return RetValue.ToString().ToUpper();
        }
        #endregion
    }
}
