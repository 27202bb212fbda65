/*
 * Builds the XML fragments a form needs. AddFields reads each field's value from a form control
 * and writes it as an element named after the field, splitting calendar and currency values into
 * child elements. AddItems, AddItemsWithSelectedValues and PrapareFilterList load a named
 * hierarchy's child values through an NHFacade created by reflection, turn them into Item or
 * Filter markup, and mark the selected entries. AddStaticCBItems does the same marking for items
 * already in the field definition. CreateObjectInfoList and its two recursive helpers walk related
 * entity and facet definitions against a target-object XML collection to gather primary keys,
 * which GetObjectInfo later looks up. The code shares the m_InstallationDir cache, the
 * DefaultFilterValue member and the m_AssociatedObject list, which CreateObjectInfoList empties
 * before the helpers fill it.
 */
using System;
namespace Welbeza.Solutions.Facade.CommonFacade
{
    using System.Web.Services.Protocols;
    using Welbeza.WSObjects;
    using System.IO;
    using System.Xml;
    using System.Xml.XPath;
    using System.Text;
    using System.Collections.Generic;
    using Welbeza;

    public partial class FormFacade : BaseFacade
    {
        /// <summary>
        /// Maps an upper-case data type name to a comparison operator. Numeric and boolean types
        /// give EQUALTO and the four text-like types give LIKE. Both "DESCIMAL" and "DECIMAL" are
        /// matched. Any other value gives the empty string, including a lower-case name or null,
        /// because the switch has no default branch.
        /// </summary>
        private string getoperator(string DataType)
        {
            string strOperator = "";
            switch (DataType)
            {
                case "INTEGER":
                case "BOOLEAN":
                case "DESCIMAL":
                case "DECIMAL":
                case "FLOAT":
                    strOperator = "EQUALTO";
                    break;
                case "TEXT":
                case "TEXTAREA":
                case "EDITBOX":
                case "STRING":
                    strOperator = "LIKE";
                    break;
            }
            return strOperator;
        }

        /// <summary>
        /// Appends one element per named field from the iterator to sbFormOutputXML, using the
        /// upper-cased field name as the element name. Each field's mode comes from its section's
        /// conditional-field list. Any exception stops the loop and is thrown on to the caller.
        /// </summary>
        private void AddFields(System.Xml.XPath.XPathNodeIterator xpFieldIter, ref System.Text.StringBuilder sbFormOutputXML, Welbeza.CustomControls.Form FormCtrl)
        {
            string strFieldName = null;
            string strFieldXmlValue = null;
            string strUIType = null;
            string[] strCalendarData = null;
            string[] strCalendarDateTimeData = null;
            string[] strCalendarTimeData = null;
            // String.Split only accepts a string delimiter as part of a string array, so the
            // constant is wrapped once here and reused for every currency field.
            string[] multiselectDelimiter = new string[] { cStr_MultiselectDelimiter };
            string[] strCurrencyData = null;
            string DataType = null;
            string strFieldMode = null;
            XPathNavigator xpNav1 = null;
            string strSectionNumber = null;
            string strFilterName = null;
            try
            {
                // strFieldMode is reset for each field, so a field with no match in its
                // section gets no mode.
                while (xpFieldIter.MoveNext())
                {
                    strFieldMode = null;
                    // XPathNavigator.GetAttribute returns an empty string, not null, when the
                    // attribute is missing. That is why the ToUpper calls on the next two lines
                    // are safe for fields that lack UIType or DataType.
                    strFieldName = xpFieldIter.Current.GetAttribute("Name", "");
                    // UIType and DataType are upper-cased once here, so every later comparison
                    // against literals such as "CALENDAR" or "BOOLEAN" ignores case.
                    strUIType = xpFieldIter.Current.GetAttribute("UIType", "").ToUpper();
                    DataType = xpFieldIter.Current.GetAttribute("DataType", "").ToUpper();

                    // A field with no Name attribute is skipped completely. It gets no element, no
                    // value lookup and no mode.
                    if (strFieldName != null && strFieldName != "")
                    {
                        //Get the field mode for the field
                        if (FormCtrl.ListOfSections != null)
                        {
                            // The code works on a clone so that climbing to the section does not
                            // move the iterator's current node, which the next MoveNext and the
                            // attribute reads depend on.
                            xpNav1 = xpFieldIter.Current.Clone();
                            // Two steps up go from the field to its grandparent. In the
                            // Section/Column/Field layout that the object-info methods below also
                            // select, that grandparent is the section. If the first step fails,
                            // the navigator stays on the field and Order is read from the field
                            // instead.
                            if (xpNav1.MoveToParent())
                            {
                                xpNav1.MoveToParent();
                            }

                            // The section Order attribute is 1-based, while ListOfSections is
                            // indexed from 0. Order "3", for example, reads ListOfSections[2]. A
                            // missing or non-numeric Order makes Convert.ToInt32 throw, which ends
                            // the whole field loop.
                            strSectionNumber = xpNav1.GetAttribute("Order", "");
                            // An Order value larger than the number of sections makes the index
                            // out of range and throws, which ends the loop the same way a bad
                            // Order does. If the entry exists but is null, the field falls back to
                            // EDIT mode. If ListOfSections itself is null, the mode stays null.
                            if (FormCtrl.ListOfSections[Convert.ToInt32(strSectionNumber) - 1] != null)
                            {
                                for (int i = 0; i < FormCtrl.ListOfSections[Convert.ToInt32(strSectionNumber) - 1].ConditionalFieldInfo.Count; i++)
                                {
                                    // The first ConditionalFieldInfo whose FieldName matches sets
                                    // the mode. If nothing matches, strFieldMode stays null for
                                    // this field.
                                    if (FormCtrl.ListOfSections[Convert.ToInt32(strSectionNumber) - 1].ConditionalFieldInfo[i].FieldName == strFieldName)
                                    {
                                        strFieldMode = FormCtrl.ListOfSections[Convert.ToInt32(strSectionNumber) - 1].ConditionalFieldInfo[i].FieldMode;
                                        break;
                                    }
                                }
                            }
                            else
                                strFieldMode = "EDIT";
                        }

                        // For binder and file-binder UI types, and for the two suggestion boxes
                        // and the file browser, no wrapping element is written and the value is
                        // appended on its own. The closing-tag test further down repeats these
                        // exact conditions, and the two tests must stay identical or the output
                        // XML becomes unbalanced.
                        if (!(IsUiTypeBinderOrFileBinder(strUIType))
                            && strUIType.ToUpper() != "USERNAMESUGGESTIONBOX"
                            && strUIType.ToUpper() != "MULTIENTITYSUGGESTIONBOX"
                            && strUIType.ToUpper() != "FILEBROWSER")
                            sbFormOutputXML.Append("<" + strFieldName.ToUpper() + ">");

                        // Binder-type fields are read through GetBinderValues and every other
                        // field through GetValues. Both receive the mode found above, which may be
                        // null.
                        if (!(IsUiTypeBinderOrFileBinder(strUIType)))
                            strFieldXmlValue = FormCtrl.GetValues(strFieldName, GetAllValues, strFieldMode);
                        else
                        {
                            // The filter name is passed by ref, so it is cleared before each call.
                            // Otherwise the previous binder field's filter name would be handed to
                            // the next call.
                            strFilterName = "";
                            strFieldXmlValue = FormCtrl.GetBinderValues(strFieldName, ref strFilterName, strFieldMode, GetAllValues);

                        }

                        switch (strUIType.ToUpper())
                        {
                            case "CALENDAR":
                                if (strFieldXmlValue != null && strFieldXmlValue != "")
                                {
                                    // A calendar value is expected as three or more '$'-separated
                                    // parts. Part 1 is a '/'-separated date and part 2 is a
                                    // ':'-separated time, and part 0 is ignored. For example,
                                    // "A$1/2/3$4:5:6" writes DAY 1, MONTH 2, YEAR 3, HOUR 4,
                                    // MINUTE 5 and SECOND 6. If any part is missing or too short,
                                    // nothing is written, and the field element is left empty.
                                    strCalendarDateTimeData = strFieldXmlValue.Split('$');
                                    if (strCalendarDateTimeData != null && strCalendarDateTimeData.Length >= 3
                                        && strCalendarDateTimeData[1] != null && strCalendarDateTimeData[1] != ""
                                        && strCalendarDateTimeData[2] != null && strCalendarDateTimeData[2] != "")
                                    {
                                        strCalendarData = strCalendarDateTimeData[1].Split('/');
                                        strCalendarTimeData = strCalendarDateTimeData[2].Split(':');

                                        if (strCalendarData != null && strCalendarData.Length >= 3 && strCalendarTimeData != null && strCalendarTimeData.Length >= 3)
                                        {
                                            sbFormOutputXML.Append("<DAY>");
                                            sbFormOutputXML.Append(strCalendarData[0]);
                                            sbFormOutputXML.Append("</DAY>");
                                            sbFormOutputXML.Append("<MONTH>");
                                            sbFormOutputXML.Append(strCalendarData[1]);
                                            sbFormOutputXML.Append("</MONTH>");
                                            sbFormOutputXML.Append("<YEAR>");
                                            sbFormOutputXML.Append(strCalendarData[2]);
                                            sbFormOutputXML.Append("</YEAR>");

                                            sbFormOutputXML.Append("<HOUR>");
                                            sbFormOutputXML.Append(strCalendarTimeData[0]);
                                            sbFormOutputXML.Append("</HOUR>");
                                            sbFormOutputXML.Append("<MINUTE>");
                                            sbFormOutputXML.Append(strCalendarTimeData[1]);
                                            sbFormOutputXML.Append("</MINUTE>");
                                            sbFormOutputXML.Append("<SECOND>");
                                            sbFormOutputXML.Append(strCalendarTimeData[2]);
                                            sbFormOutputXML.Append("</SECOND>");
                                        }
                                    }
                                }
                                break;

                            case "CURRENCY":
                                if (strFieldXmlValue != null && strFieldXmlValue != "")
                                {
                                    // A currency value is split on the multiselect delimiter. The
                                    // first part becomes CURRENCY and the second becomes AMOUNT.
                                    // With fewer than two parts nothing is written, and any parts
                                    // after the second are ignored.
                                    strCurrencyData = strFieldXmlValue.Split(multiselectDelimiter, StringSplitOptions.None);
                                    if (strCurrencyData != null && strCurrencyData.Length >= 2)
                                    {
                                        if (strCurrencyData[0] != null)
                                        {
                                            sbFormOutputXML.Append("<CURRENCY>");
                                            sbFormOutputXML.Append(strCurrencyData[0]);
                                            sbFormOutputXML.Append("</CURRENCY>");
                                        }

                                        if (strCurrencyData[1] != null)
                                        {
                                            sbFormOutputXML.Append("<AMOUNT>");
                                            sbFormOutputXML.Append(strCurrencyData[1]);
                                            sbFormOutputXML.Append("</AMOUNT>");
                                        }
                                    }
                                }
                                break;

                            case "TIMEPICKER":
                                if (strFieldXmlValue != null && strFieldXmlValue != "")
                                {
                                    // A time-picker value is appended exactly as returned. Unlike
                                    // the default branch, it does not pass through
                                    // TrimAndReplaceSpecialChars.
                                    sbFormOutputXML.Append(strFieldXmlValue);
                                }
                                break;

                            case "MULTISELECT":
                            case "CHECKBOX":
                                if (strFieldXmlValue != null && strFieldXmlValue != "")
                                {
                                    string[] delimitedValuesArr = null;
                                    // When getNSearchXML is set, the multiselect or checkbox value
                                    // is kept as read, with no delimiter conversion.
                                    if (!this.getNSearchXML)
                                    {
                                        if (DataType.ToUpper()
                                            != "BOOLEAN")
                                        {
                                            // For non-boolean values, the converted text replaces
                                            // strFieldXmlValue through the out parameter. The
                                            // array of separate values is not used by this method.
                                            ConvertSeparatorToDelimiterSeparator(strFieldXmlValue, cStr_MultiselectDelimiter, out strFieldXmlValue, out delimitedValuesArr, false);
                                        }
                                        else
                                        {
                                            if (string.IsNullOrEmpty(strFieldXmlValue))
                                                strFieldXmlValue = "0";
                                        }
                                    }
                                }
                                else
                                {
                                    // An empty boolean checkbox is written as "0", so an unchecked
                                    // box yields 0 and not an empty element. An empty MULTISELECT,
                                    // or a checkbox of another data type, stays empty.
                                    if (DataType.ToUpper() == "BOOLEAN"
                                        && strUIType.ToUpper() == "CHECKBOX")
                                    {
                                        strFieldXmlValue = "0";
                                    }
                                }
                                // The checkbox and multiselect result is always passed through
                                // TrimAndReplaceSpecialChars before it is appended, including the
                                // "0" set above.
                                sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strFieldXmlValue));
                                break;

                            default:
                                // A field whose data type is XML is appended unescaped, because
                                // its value is already markup. Every other value is escaped by
                                // TrimAndReplaceSpecialChars. The comparison ignores case,
                                // although DataType was already upper-cased.
                                if (string.Compare(DataType, "XML", true) == 0)
                                {
                                    sbFormOutputXML.Append(strFieldXmlValue);
                                }
                                else
                                {
                                    sbFormOutputXML.Append(Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strFieldXmlValue));
                                }
                                break;
                        }

                        if (!(IsUiTypeBinderOrFileBinder(strUIType)) 
                            && strUIType.ToUpper() != "USERNAMESUGGESTIONBOX"
                            && strUIType.ToUpper() != "MULTIENTITYSUGGESTIONBOX"
                            && strUIType.ToUpper() != "FILEBROWSER")
                            sbFormOutputXML.Append("</" + strFieldName.ToUpper() + ">");
                    }
                }
            }
            catch (System.Exception)
            {
                // The caller's catch turns this into the returned error text.
                throw;
            }
        }

        /// <summary>
        /// Appends Item markup for the children of a named hierarchy. It fetches the children as
        /// XML through NHFacade, transforms them with a tenant-specific XSLT in FORM mode, and
        /// strips everything before the first Item. When SelectedNHValue is set, it also marks the
        /// matching item. The builder is written only at the very end, so a failure at any earlier
        /// step leaves it unchanged. The catch swallows the exception, which means a caller cannot
        /// tell a failure apart from an empty hierarchy.
        /// </summary>
        private void AddItems(string NamedHierarchyID, ref System.Text.StringBuilder sbFormInputXML)
        {
            string strOutputValue = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            StringReader SR = null;
            Stream xmlStream = null;
            System.Xml.Xsl.XslCompiledTransform xslTrans1 = null;
            StreamReader sr1 = null;
            string strRes1 = null;
            int iPos = 0;
            string xslPath1 = null;
            XPathDocument xpDocNH = null;
            XPathNavigator xpNavNH = null;
            XPathNodeIterator xpIterNH = null;
            try
            {
                strOutputValue = "";

                // An empty or null hierarchy ID appends nothing.
                if (!string.IsNullOrEmpty(NamedHierarchyID))
                {

                    // These four values are passed to the NHFacade constructor in this order.
                    // Activator.CreateInstance throws if no constructor takes them, and the catch
                    // below then absorbs the exception.
                    object[] objNHFac = {
                                            this.SessionID,
                                            this.UserID,
                                            this.TenantName,
                                            this.CurrentLanguage
                    };
                    // The facade assembly is loaded by name at run time, so this class has no
                    // compile-time reference to NHFacade. A missing assembly or type surfaces as
                    // an exception in the catch.
                    System.Reflection.Assembly NHFacade_Assembly = System.Reflection.Assembly.Load("TMSFacade");
                    Type Type_NHFac = NHFacade_Assembly.GetType("Welbeza.Solutions.Facade.TMSFacade.NHFacade");
                    object NHFac1 = Activator.CreateInstance(Type_NHFac, objNHFac);
                    // The method is looked up by its exact signature (string, bool, ref string).
                    // If no such public instance method exists, GetMethod returns null and the
                    // Invoke below throws.
                    System.Reflection.MethodInfo GetChildvalues = Type_NHFac.GetMethod("GetChildvalues", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string), typeof(bool), typeof(string).MakeByRefType() }, null);

                    object[] parm = { NamedHierarchyID, GetObsoleteValues, strOutputValue };
                    GetChildvalues.Invoke(NHFac1, parm);
                    // When a method is invoked through reflection, its ref argument is written
                    // back into the parameter array and not into the local variable. The result
                    // must therefore be read from parm[2]. If the facade leaves it null, ToString
                    // throws and nothing is appended.
                    strOutputValue = parm[2].ToString();

                    if (strOutputValue != null && strOutputValue != "")
                    {
                        // The installation directory is looked up once and kept in the member
                        // field. AddItemsWithSelectedValues shares this same cache.
                        if (m_InstallationDir == null)
                            m_InstallationDir = Welbeza.Solutions.ALSolutionCommon.GetInstallationDir();

                        xslPath1 = m_InstallationDir + TenantName + "\\XSLT\\FormBuilder\\NamedHeirarchyToListItems.xslt";
                            //Get cached XSLT object from cache or create a new XSLTObject and insert it into cache
                        SR = new StringReader(strOutputValue);
                        xpDoc = new XPathDocument(SR);
                        xpNav = xpDoc.CreateNavigator();
                        xmlStream = new MemoryStream();
                        System.Xml.Xsl.XsltArgumentList xsltarglist = new System.Xml.Xsl.XsltArgumentList();
                        xsltarglist.AddParam("MODE", "", (object)"FORM");
                        xslTrans1 = Welbeza.ALCommon.GetXslCompiledTransformObject(xslPath1);
                        xslTrans1.Transform(xpNav, xsltarglist, xmlStream);
                        // The transform leaves the stream positioned at its end, so it is rewound
                        // before reading. Without this step, ReadToEnd would return an empty
                        // string.
                        xmlStream.Position = 0;
                        sr1 = new StreamReader(xmlStream);
                        strRes1 = sr1.ReadToEnd();
                        // Everything before the first "<Item" is discarded. This also finds an
                        // Item start tag that carries attributes, whereas
                        // AddItemsWithSelectedValues searches for "<Item>" exactly. If no item is
                        // found, nothing is appended.
                        iPos = strRes1.IndexOf("<Item", 0);
                        if (iPos != -1)
                        {
                            strRes1 = strRes1.Substring(iPos);
                            if (!string.IsNullOrEmpty(SelectedNHValue))
                            {
                                // The item fragment has no single root, so it is wrapped in
                                // ITEMLIST to parse as one document, and then rebuilt item by
                                // item.
                                strRes1 = "<ITEMLIST>" + strRes1 + "</ITEMLIST>";
                                xpDocNH = new XPathDocument(new StringReader(strRes1));
                                xpNavNH = xpDocNH.CreateNavigator();
                                strRes1 = "";
                                xpIterNH = xpNavNH.Select("ITEMLIST/Item");
                                foreach (XPathNavigator xp_Item in xpIterNH)
                                {
                                    // The match ignores case on both sides, and every matching
                                    // item is marked. Rebuilt items keep only their inner XML plus
                                    // the Selected attribute, so any other attributes on Item are
                                    // dropped. An item without a Value child throws here, and the
                                    // catch then leaves the builder untouched.
                                    if (xp_Item.SelectSingleNode("Value").Value.ToUpper()
                                        == SelectedNHValue.ToUpper())
                                    {
                                        strRes1 += "<Item Selected='Yes'>" + xp_Item.InnerXml + "</Item>";
                                    }
                                    else
                                    {
                                        strRes1 += "<Item>" + xp_Item.InnerXml + "</Item>";
                                    }
                                }
                            }
                            
                            sbFormInputXML.Append(strRes1);
                        }
                        xslTrans1 = null;
                        xpNav = null;
                        xpDoc = null;
                    }
                }
            }
            catch (System.Exception)
            {
                xpNav = null;
                xpDoc = null;
                xslTrans1 = null;
            }
        }

        /// <summary>
        /// Works like AddItems, but marks every item whose Value text equals one of the Value
        /// children of xp_ValueXml. Unless ValueListAlreadyExist is set, it also appends a
        /// ValueList of the matched values after the items. There is no check for an empty
        /// hierarchy ID here, so the facade is always called. Failures are swallowed, and the
        /// builder is written only after every step has succeeded.
        /// </summary>
        private void AddItemsWithSelectedValues(string NamedHierarchyID, System.Xml.XPath.XPathNavigator xp_ValueXml, bool ValueListAlreadyExist, ref System.Text.StringBuilder sbFormInputXML)
        {
            string strOutputValue = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            StringReader SR = null;
            Stream xmlStream = null;
            System.Xml.Xsl.XslCompiledTransform xslTrans1 = null;
            StreamReader sr1 = null;
            string strRes1 = null;
            int iPos = 0;
            string xslPath1 = null;
            System.Xml.XmlDocument xmlDoc1 = null;
            System.Xml.XmlNode xmlNode1 = null;
            System.Xml.XmlElement xmlElem1 = null;
            XPathNodeIterator xpIter2 = null;
            string strXPath2 = null;
            string strNamedHier1 = null;
            string strValueXml = null;
            string strValueList = null;
            try
            {
                strOutputValue = "";
                strValueList = "";

                object[] objNHFac = {
                                            this.SessionID,
                                            this.UserID,
                                            this.TenantName,
                                            this.CurrentLanguage
                    };
                System.Reflection.Assembly NHFacade_Assembly = System.Reflection.Assembly.Load("TMSFacade");
                Type Type_NHFac = NHFacade_Assembly.GetType("Welbeza.Solutions.Facade.TMSFacade.NHFacade");
                object NHFac1 = Activator.CreateInstance(Type_NHFac, objNHFac);
                System.Reflection.MethodInfo GetChildvalues = Type_NHFac.GetMethod("GetChildvalues", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string), typeof(bool), typeof(string).MakeByRefType() }, null);

                object[] parm = { NamedHierarchyID, GetObsoleteValues, strOutputValue };
                GetChildvalues.Invoke(NHFac1, parm);
                strOutputValue = parm[2].ToString();

                if (strOutputValue != null && strOutputValue != "")
                {
                    if (m_InstallationDir == null)
                        m_InstallationDir = Welbeza.Solutions.ALSolutionCommon.GetInstallationDir();

                    xslPath1 = m_InstallationDir + TenantName + "\\XSLT\\FormBuilder\\NamedHeirarchyToListItems.xslt";
                    //Get cached XSLT object from cache or create a new XSLTObject and insert it into cache
                    SR = new StringReader(strOutputValue);
                    xpDoc = new XPathDocument(SR);
                    xpNav = xpDoc.CreateNavigator();
                    xmlStream = new MemoryStream();
                    System.Xml.Xsl.XsltArgumentList xsltarglist = new System.Xml.Xsl.XsltArgumentList();
                    xsltarglist.AddParam("MODE", "", (object)"FORM");
                    xslTrans1 = Welbeza.ALCommon.GetXslCompiledTransformObject(xslPath1);
                    xslTrans1.Transform(xpNav, xsltarglist, xmlStream);
                    xmlStream.Position = 0;
                    sr1 = new StreamReader(xmlStream);
                    strRes1 = sr1.ReadToEnd();
                    // Only the exact start tag "<Item>" is searched for. When it is absent, the
                    // result is cleared, and neither items nor a ValueList are appended.
                    iPos = strRes1.IndexOf("<Item>", 0);
                    if (iPos >= 0)
                    {
                        strRes1 = strRes1.Substring(iPos);
                    }
                    else
                    {
                        strRes1 = "";
                    }

                    if (strRes1 != null && strRes1.Length > 0)
                    {
                        xmlDoc1 = new System.Xml.XmlDocument();
                        // Placing the fragment under an ItemList element through InnerXml lets
                        // several sibling Item elements parse together. A malformed fragment
                        // throws at this point and nothing is appended.
                        xmlNode1 = xmlDoc1.CreateElement("ItemList");
                        xmlDoc1.AppendChild(xmlNode1);
                        xmlNode1.InnerXml = strRes1;
                        // Only the direct Value children of xp_ValueXml are read. Empty values are
                        // skipped.
                        xpIter2 = xp_ValueXml.Select("Value");
                        while (xpIter2.MoveNext())
                        {
                            strValueXml = xpIter2.Current.Value;
                            if (strValueXml != null && strValueXml != "")
                            {
                                // GetXpathValueString turns the raw value into the literal that
                                // follows text()= in the query. This lets values with quotes be
                                // compared without building the XPath by hand.
                                strNamedHier1 = Welbeza.ALXmlUtil.GetXpathValueString(strValueXml);
                                strXPath2 = "Item/Value[text()=" + strNamedHier1 + "]";
                                // The XPath equality is case-sensitive, unlike the ToUpper
                                // comparison in AddItems. SelectSingleNode marks only the first
                                // item with a given value. A selected value that is not in the
                                // hierarchy is neither marked nor added to the ValueList.
                                xmlElem1 = (XmlElement)xmlNode1.SelectSingleNode(strXPath2);
                                if (xmlElem1 != null)
                                {
                                    ((XmlElement)xmlElem1.ParentNode).SetAttribute("Selected", "Yes");
                                    if (!ValueListAlreadyExist)
                                    {
                                        if (strValueList != "")
                                        {
                                            // The ValueList entries use
                                            // ALSolutionCommon.TrimAndReplaceSpecialChars, while
                                            // the other methods here use ALSpecialCharHandling. If
                                            // a value appears twice in xp_ValueXml, it is listed
                                            // twice.
                                            strValueList += "<Value>" + Welbeza.Solutions.ALSolutionCommon.TrimAndReplaceSpecialChars(strValueXml) + "</Value>";
                                        }
                                        else
                                        {
                                            strValueList = "<Value>" + Welbeza.Solutions.ALSolutionCommon.TrimAndReplaceSpecialChars(strValueXml) + "</Value>";
                                        }
                                    }
                                }
                            }
                        }
                        // The ItemList wrapper is dropped again here. Only its children, now
                        // carrying their Selected attributes, are appended.
                        strRes1 = xmlNode1.InnerXml;
                    }
                    if (strRes1 != null && strRes1.Length > 0)
                    {
                        sbFormInputXML.Append(strRes1);
                    }
                    if (!ValueListAlreadyExist && strValueList != "")
                    {
                        sbFormInputXML.Append("<ValueList>" + strValueList + "</ValueList>");
                    }
                    xslTrans1 = null;
                    xpNav = null;
                    xpDoc = null;
                }
            }
            catch (System.Exception)
            {
                xpNav = null;
                xpDoc = null;
                xslTrans1 = null;
            }
        }

        /// <summary>
        /// Builds one Filter element for each hierarchy value whose PARENTID equals the filter
        /// field's NAMEDHIERARCHYID. Each ID and name pair is also collected into FilterValueList,
        /// in document order. The list is created before the try, so the out parameter is always
        /// set, and on failure it holds whatever was added up to that point. Markup appended before
        /// a failure also stays in the builder.
        /// </summary>
        private void PrapareFilterList(string TargetObjectName, System.Xml.XPath.XPathNavigator xpFilterFieldNav, ref System.Xml.XPath.XPathNavigator xpTOCollection, ref System.Text.StringBuilder sbFormInputXML, out List<string[]> FilterValueList)
        {
            string strOutputValue = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;

            XPathNavigator xpSelectedNav = null;
            string strDisplayTextID = null;
            string strFilterNameHID = null;
            string strRelationshipName = null;
            string strObjectTypeName = null;
            string strPrimaryKey = null;
            FilterValueList = new List<string[]>();
            try
            {
                strOutputValue = "";
                strFilterNameHID = xpFilterFieldNav.GetAttribute("NAMEDHIERARCHYID", "");
                strRelationshipName = xpFilterFieldNav.GetAttribute("RELATIONSHIPNAME", "");
                strObjectTypeName = xpFilterFieldNav.GetAttribute("OBJECTTYPENAME", "");
                strPrimaryKey = xpFilterFieldNav.GetAttribute("PRIMARYKEY", "");
                object[] objNHFac = {
                                            this.SessionID,
                                            this.UserID,
                                            this.TenantName,
                                            this.CurrentLanguage
                    };
                System.Reflection.Assembly NHFacade_Assembly = System.Reflection.Assembly.Load("TMSFacade");
                Type Type_NHFac = NHFacade_Assembly.GetType("Welbeza.Solutions.Facade.TMSFacade.NHFacade");
                object NHFac1 = Activator.CreateInstance(Type_NHFac, objNHFac);
                System.Reflection.MethodInfo GetChildvalues = Type_NHFac.GetMethod("GetChildvalues", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string), typeof(bool), typeof(string).MakeByRefType() }, null);

                object[] parm = { strFilterNameHID, GetObsoleteValues, strOutputValue };
                GetChildvalues.Invoke(NHFac1, parm);
                strOutputValue = parm[2].ToString();

                if (strOutputValue != null && strOutputValue != "")
                {
                    XPathNodeIterator NH_Iter = null;
                    string strName1 = null;
                    string strDefaultSelected = "Yes";
                    string[] strParamValue = null;
                    string strNamedHID = null;
                    xpDoc = new XPathDocument(new StringReader(strOutputValue));
                    xpNav = xpDoc.CreateNavigator();
                    // The facade output must contain ROOT/NAMEDHIERARCHYVALUECOLLECTION. If it
                    // does not, no filters are written and the list stays empty.
                    xpNav = xpNav.SelectSingleNode("ROOT/NAMEDHIERARCHYVALUECOLLECTION");
                    if(xpNav!=null)
                    {
                        // These values are reset only once, before the loop. A hierarchy value
                        // that lacks NAME, DISPLAYTEXTID or NAMEDHIERARCHYID therefore reuses the
                        // previous value's entry for that field.
                        strName1 = null;
                        strDisplayTextID = null;

                        NH_Iter = xpNav.Select("NAMEDHIERARCHYVALUE [PARENTID/text()='" + strFilterNameHID + "']");

                        while (NH_Iter.MoveNext())
                        {
                            xpSelectedNav = null;
                            strParamValue = new string[2];
                            // CurrentPosition is 1-based, so this runs only for the first value.
                            // If the DefaultFilterValue member is still empty, the first filter
                            // becomes the default. Because the member keeps its value across
                            // calls, later calls reuse it. A first value with no NAME throws here
                            // and ends the method through the catch.
                            if (string.IsNullOrEmpty(DefaultFilterValue) && NH_Iter.CurrentPosition == 1)
                            {
                                DefaultFilterValue = NH_Iter.Current.SelectSingleNode("NAME").InnerXml;
                            }
                            //Get the name and displaytext id from hiererachy
                            if (NH_Iter.Current.SelectSingleNode("NAME") != null)
                            {
                                strName1 = NH_Iter.Current.SelectSingleNode("NAME").Value;
                            }
                            if (NH_Iter.Current.SelectSingleNode("DISPLAYTEXTID") != null)
                            {
                                strDisplayTextID = NH_Iter.Current.SelectSingleNode("DISPLAYTEXTID").Value;
                            }
                            if (NH_Iter.Current.SelectSingleNode("NAMEDHIERARCHYID") != null)
                            {
                                strNamedHID = NH_Iter.Current.SelectSingleNode("NAMEDHIERARCHYID").Value;
                            }
                            // Only filters whose name exactly equals DefaultFilterValue, including
                            // its case, get Selected='Yes'. Several values with the same name are
                            // all selected.
                            if (DefaultFilterValue == strName1)
                            {
                                strDefaultSelected = "Yes";
                            }
                            else
                            {
                                strDefaultSelected = "No";
                            }

                            strParamValue[0] = strNamedHID;
                            strParamValue[1] = strName1;

                            FilterValueList.Add(strParamValue);

                            // The Filter tag is left open at this point so that a PrimaryKey
                            // attribute can still be added before "/>" closes it. Value is
                            // escaped, but DisplayTextID is written as read.
                            sbFormInputXML.AppendFormat("<Filter Selected='{2}' Value='{0}' DisplayTextID='{1}' ", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strName1), strDisplayTextID, strDefaultSelected);

                            if (xpTOCollection != null)
                            {
                                //Find the primary key value for each filter any related tagging in the filter
                                xpSelectedNav = xpTOCollection.SelectSingleNode(TargetObjectName + "/" + strRelationshipName + "/" + strObjectTypeName + " [" + FilterName + "/text() = " + Welbeza.ALXmlUtil.GetXpathValueString(strName1) + "]");
                            }
                            // There are three outcomes here. With no collection or no matching
                            // object, the PrimaryKey attribute is omitted. A match without a key
                            // child gives PrimaryKey=''. A match with a key child gives that
                            // child's inner XML.
                            if (xpSelectedNav != null)
                            {
                                if (xpSelectedNav.SelectSingleNode(strPrimaryKey) != null)
                                {
                                    sbFormInputXML.AppendFormat(" PrimaryKey='{0}' ", xpSelectedNav.SelectSingleNode(strPrimaryKey).InnerXml);
                                    
                                }
                                else
                                {
                                    sbFormInputXML.Append(" PrimaryKey='' ");
                                }
                            }
                            sbFormInputXML.Append("/>");
                        }// End of while loop
                    }
                }
            }
            catch (System.Exception)
            {
                xpNav = null;
                xpDoc = null;
            }
        }

        /// <summary>
        /// Marks the static Item children of the current Field element against the Value children
        /// of xp_ValueXml, and appends every item. An item whose Value is empty gets no Selected
        /// attribute, a matched item gets Yes, and an unmatched one gets No. Unlike the hierarchy
        /// methods, the ValueList holds each matched item's DisplayValue, not its Value. Nothing
        /// here is caught, so an item without a Value or DisplayValue child throws to the caller.
        /// </summary>
        private void AddStaticCBItems(System.Xml.XPath.XPathNodeIterator xpFieldsIter, System.Xml.XPath.XPathNavigator xp_ValueXml, bool ValueListAlreadyExist, ref System.Text.StringBuilder sbFormInputXML)
        {
            XPathNodeIterator xpIter1 = null;
            XmlNodeList xmlNL1 = null;
            System.Xml.XmlDocument xmlDoc1 = null;

            string strValue1 = null;
            string strXPath1 = null;
            string strValueList = null;

            xmlDoc1 = new System.Xml.XmlDocument();
            // The current field is copied into an XmlDocument because attributes can only be set
            // on an editable DOM, not on the read-only navigator.
            xmlDoc1.LoadXml(xpFieldsIter.Current.OuterXml);
            if (xmlDoc1 != null)
            {
                // Because the path starts at the document root, the iterator's current node must
                // itself be a Field element. Otherwise nothing is selected and nothing is
                // appended.
                xmlNL1 = xmlDoc1.SelectNodes("Field/Item");
            }

            if (xmlNL1 != null && xmlNL1.Count > 0)
            {
                strValueList = "";
                foreach (XmlNode xmlNode1 in xmlNL1)
                {
                    strValue1 = xmlNode1.SelectSingleNode("Value").InnerText;

                    if (strValue1 != null && strValue1 != "")
                    {
                        // Example: with items whose values are A and B, and xp_ValueXml holding
                        // one Value B, item A gets Selected="No" and item B gets Selected="Yes".
                        // Provided B has a DisplayValue and ValueListAlreadyExist is false, the
                        // ValueList then holds B's DisplayValue.
                        strXPath1 = "Value[text()=" + Welbeza.ALXmlUtil.GetXpathValueString(strValue1) + "]";
                        xpIter1 = xp_ValueXml.Select(strXPath1);
                        if (xpIter1 != null && xpIter1.Count > 0)
                        {
                            ((XmlElement)xmlNode1).SetAttribute("Selected", "Yes");

                            strValue1 = xmlNode1.SelectSingleNode("DisplayValue").InnerText;

                            //If the value exist and not belonging to Display value list are added to the list
                            if (strValue1 != null && strValue1 != "" && !ValueListAlreadyExist)
                            {
                                if (strValueList != "")
                                {
                                    strValueList += "<Value>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strValue1) + "</Value>";
                                }
                                else
                                {
                                    strValueList = "<Value>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strValue1) + "</Value>";
                                }
                            }
                        }
                        else
                        {
                            ((XmlElement)xmlNode1).SetAttribute("Selected", "No");
                        }
                    }
                    sbFormInputXML.Append(xmlNode1.OuterXml);

                }
                // The ValueList goes after all the items, and only when at least one matched item
                // had a non-empty DisplayValue.
                if (!ValueListAlreadyExist && strValueList != "")
                {
                    sbFormInputXML.Append("<ValueList>" + strValueList + "</ValueList>");
                }
            }
        }

        /// <summary>
        /// Performs a linear search for the first entry whose type, name and relationship all match
        /// exactly. Both outputs are null when the list is null or no entry matches.
        /// </summary>
        private void GetObjectInfo(string ObjType, string ObjName, string RelName, ref List<ObjectInfo> ObjInfoList, out string PKeyName, out string PKeyValue)
        {

            int i = 0;
            try
            {
                PKeyName = null;
                PKeyValue = null;
                
                if (ObjInfoList != null)
                {
                    for (i = 0; i < ObjInfoList.Count; i++)
                    {
                        if (ObjInfoList[i].ObjectType == ObjType
                            && ObjInfoList[i].ObjectName == ObjName
                            && ObjInfoList[i].RelationShipName == RelName)
                        {
                            PKeyName = ObjInfoList[i].PrimaryKeyName;
                            PKeyValue = ObjInfoList[i].PrimaryKeyValue;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // C# requires out parameters to be assigned on every path. The compiler cannot
                // assume the assignments at the top of the try ran, so the catch sets them again.
                PKeyName = null;
                PKeyValue = null;
            }
        }

        /// <summary>
        /// Collects primary-key information for the form's target object and for every related
        /// entity and facet reachable from the form definition. The shared m_AssociatedObject list
        /// is replaced first, so it holds only the associations found by this call. Returns null,
        /// not an empty list, if anything throws, for example when xpTOCollection is null.
        /// </summary>
        private List<ObjectInfo> CreateObjectInfoList(System.Xml.XPath.XPathNavigator xpFormNav, System.Xml.XPath.XPathNavigator xpTOCollection)
        {
            string strObjectType = null;
            string strObjectName = null;
            string strPrimaryKey = null;
            string strObjInfo = null;

            XPathNavigator xpNav = null;
            List<ObjectInfo> ObjInfoList = null;

            try
            {
                ObjInfoList = new List<ObjectInfo>();
                m_AssociatedObject = new List<ObjectInfo>();
                //Set the Targe Object for the form in the object info list
                strObjectType = xpFormNav.GetAttribute("TARGETOBJECTTYPE", "");
                strObjectName = xpFormNav.GetAttribute("TARGETOBJECTNAME", "");
                strPrimaryKey = xpFormNav.GetAttribute("TARGETOBJECTPRIMARYKEY", "");
                if (strObjectType != null && strObjectType != ""
                    && strObjectName != null && strObjectName != ""
                    && strPrimaryKey != null && strPrimaryKey != "")
                {
                    // The key value is the inner XML of the TargetObjectName/primary-key node in
                    // the collection. The target's own entry has an empty relationship name.
                    xpNav = xpTOCollection.SelectSingleNode(strObjectName + "/" + strPrimaryKey);
                    if (xpNav != null)
                    {
                        strObjInfo = xpNav.InnerXml;
                        if (strObjInfo != null)
                        {
                            ObjInfoList.Add(new ObjectInfo(strObjectType, strObjectName, "", strPrimaryKey, strObjInfo));
                            strObjInfo = null;
                        }
                    }
                }
                // The target's name is passed both as the collection root and as the related
                // object name. With NodePath empty, the first level of relations is resolved
                // directly under the target. The helpers run even when the target attributes are
                // empty, in which case they receive empty names.
                CreateObjectInfoListForEntities(xpFormNav, xpTOCollection, strObjectName, strObjectType, strObjectName, "", ref ObjInfoList);
                CreateObjectInfoListForFacets(xpFormNav, xpTOCollection, strObjectName, strObjectType, strObjectName, "", ref ObjInfoList);
                return ObjInfoList;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the ENTITY definitions that relate to the given object. For each one, it adds an
        /// ObjectInfo for every primary-key node found in the collection, so several related
        /// objects give several entries. It also records the relation in m_AssociatedObject when
        /// fields are bound to that relationship, and then recurses into entities related to that
        /// entity.
        /// </summary>
        private void CreateObjectInfoListForEntities(System.Xml.XPath.XPathNavigator xpFormNav
                                                            , System.Xml.XPath.XPathNavigator xpTOCollection
                                                            , string TargetObjectName
                                                            , string RelatedObjectType
                                                            , string RelatedObjectName
                                                            , string NodePath
                                                            , ref List<ObjectInfo> ObjectInfoList)
        {
            XPathNodeIterator xpIter = null;
            XPathNodeIterator xpIter4Fields = null;
            XPathNodeIterator xpIter1 = null;
            string strTempObjType = null;
            string strObjInfo = null;
            string strPKey = null;
            string strRelName = null;
            xpIter = xpFormNav.Select("RELATEDENTITIES/ENTITY [@RELATEDOBJECTTYPE='" + RelatedObjectType + "' and @RELATEDOBJECTNAME='" + RelatedObjectName + "']");

            while (xpIter.MoveNext())
            {
                strRelName = xpIter.Current.GetAttribute("RELATIONSHIPNAME", "");
                strTempObjType = xpIter.Current.GetAttribute("TYPENAME", "");
                strPKey = xpIter.Current.GetAttribute("PRIMARYKEY", "");
                if (strRelName != null && strRelName != ""
                    && strTempObjType != null && strTempObjType != ""
                    && strPKey != null && strPKey != "")
                {
                    xpIter1 = xpTOCollection.Select(TargetObjectName + NodePath + "/" + strRelName + "/" + strTempObjType + "/" + strPKey);

                    if (xpIter1 != null)
                    {
                        while (xpIter1.MoveNext())
                        {
                            strObjInfo = xpIter1.Current.InnerXml;
                            if (strObjInfo != null)
                            {
                                ObjectInfoList.Add(new ObjectInfo("ENTITY", strTempObjType, strRelName, strPKey, strObjInfo));
                                //Check if some fields are binded to this relationship. If yes add it to association tracking object info list
                                xpIter4Fields = xpFormNav.Select("Section/Column/Field[@RELATIONSHIPNAME='" + strRelName + "']");
                                if (xpIter4Fields != null && xpIter4Fields.Count > 0)
                                {
                                    m_AssociatedObject.Add(new ObjectInfo("ENTITY", strTempObjType, strRelName, strPKey, strObjInfo));
                                }
                                strObjInfo = null;
                            }
                        }
                    }
                }
                // The recursion runs for every matching entity, even one with missing attributes,
                // and uses the entity element itself as the new definition node. It stops when no
                // nested RELATEDENTITIES/ENTITY matches.
                CreateObjectInfoListForEntities(xpIter.Current, xpTOCollection, TargetObjectName, "ENTITY", strTempObjType, NodePath + "/*/*/", ref ObjectInfoList);
            }
        }

        /// <summary>
        /// Mirrors the entity walk for RELATEDFACETS/FACET definitions, and records entries with
        /// the type "FACET". Because the recursion passes "FACET" as the related type and looks
        /// only under RELATEDFACETS, objects nested under a facet are searched for only among
        /// facets, never among entities.
        /// </summary>
        private void CreateObjectInfoListForFacets(System.Xml.XPath.XPathNavigator xpFormNav
                                                            , System.Xml.XPath.XPathNavigator xpTOCollection
                                                            , string TargetObjectName
                                                            , string RelatedObjectType
                                                            , string RelatedObjectName
                                                            , string NodePath
                                                            , ref List<ObjectInfo> ObjectInfoList)
        {
            XPathNodeIterator xpIter = null;
            XPathNodeIterator xpIter1 = null;
            XPathNodeIterator xpIter4Fields = null;
            string strTempObjType = null;
            string strObjInfo = null;
            string strPKey = null;
            string strRelName = null;
            XPathNavigator xpNav = xpFormNav;
            xpIter = xpNav.Select("RELATEDFACETS/FACET [@RELATEDOBJECTTYPE='" + RelatedObjectType + "' and @RELATEDOBJECTNAME='" + RelatedObjectName + "']");
            while (xpIter.MoveNext())
            {
                strRelName = xpIter.Current.GetAttribute("RELATIONSHIPNAME", "");
                strTempObjType = xpIter.Current.GetAttribute("TYPENAME", "");
                strPKey = xpIter.Current.GetAttribute("PRIMARYKEY", "");
                if (strRelName != null && strRelName != ""
                    && strTempObjType != null && strTempObjType != ""
                    && strPKey != null && strPKey != "")
                {
                    xpIter1 = xpTOCollection.Select(TargetObjectName + NodePath + "/" + strRelName + "/" + strTempObjType + "/" + strPKey);
                    if (xpIter1 != null)
                    {
                        while (xpIter1.MoveNext())
                        {
                            strObjInfo = xpIter1.Current.InnerXml;
                            if (strObjInfo != null)
                            {
                                ObjectInfoList.Add(new ObjectInfo("FACET", strTempObjType, strRelName, strPKey, strObjInfo));
                                //Check if some fields are binded to this relationship. If yes add it to association tracking object info list
                                xpIter4Fields = xpFormNav.Select("Section/Column/Field[@RELATIONSHIPNAME='" + strRelName + "']");
                                if (xpIter4Fields != null && xpIter4Fields.Count > 0)
                                {
                                    m_AssociatedObject.Add(new ObjectInfo("FACET", strTempObjType, strRelName, strPKey, strObjInfo));
                                }
                                strObjInfo = null;
                            }
                        }
                    }
                }
                CreateObjectInfoListForFacets(xpIter.Current, xpTOCollection, TargetObjectName, "FACET", strTempObjType, NodePath + "/*/*/", ref ObjectInfoList);
            }
        }
    }
}
