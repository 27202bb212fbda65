using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The form control: shows the fields of a form's input XML (the FieldList that FormFacade.GetFormInputXML gives)
    /// and gives back their values, the posted ones on a postback, for FormFacade to turn into data XML.
    /// </summary>
    [ToolboxData("<{0}:Form runat=server></{0}:Form>")]
    public class Form : WebControl, INamingContainer
    {
        #region Types
        /// <summary>How InputXML is given: the path of a file (XML) or the XML itself (InnerXML).</summary>
        public enum InputType { XML, InnerXML }

        /// <summary>The state of one section of the form, with its conditional fields.</summary>
        public class SectionInfo
        {
            public string SectionMode { get; set; }
            public string SectionHiddenDueTo { get; set; }
            public List<ConditionalField> ConditionalFieldInfo { get; set; }
        }

        /// <summary>A field whose display depends on a condition: its mode and the reason it is hidden.</summary>
        public class ConditionalField
        {
            public string FieldName { get; set; }
            public string FieldMode { get; set; }
            public string HiddenDueTo { get; set; }
        }
        #endregion

        #region Fields
        private const string cStr_FieldPrefix = "F_";
        private XmlDocument xd_Input;
        private Dictionary<string, Form> dic_SubForms = new Dictionary<string, Form>();
        #endregion

        #region Properties
        /// <summary>The form's input XML, or the path of its file.</summary>
        public string InputXML
        {
            get { return (string)ViewState["InputXML"]; }
            set { ViewState["InputXML"] = value; xd_Input = null; }
        }

        /// <summary>How InputXML is given.</summary>
        public InputType InputXMLType
        {
            get { object obj_Type = ViewState["InputXMLType"]; return obj_Type == null ? InputType.InnerXML : (InputType)obj_Type; }
            set { ViewState["InputXMLType"] = value; xd_Input = null; }
        }

        /// <summary>The sections of the form with conditional fields, indexed by section order - 1; null where the form has none.</summary>
        public List<SectionInfo> ListOfSections { get; set; }
        #endregion

        #region Values
        /// <summary>
        /// The value of a field as FormFacade reads it: the posted value on a postback, else the value of the input XML.
        /// Calendars give "$d/m/y$h:m:s", lists the selected values separated by commas.
        /// </summary>
        public string GetValues(string FieldName, bool AllValues, string FieldMode)
        {
            return ValueOf(FieldName, null);
        }

        /// <summary>The value of a field in the row of a filter value.</summary>
        public string GetValues(string FieldName, string FilterValue)
        {
            return ValueOf(FieldName, FilterValue);
        }

        /// <summary>The files of a binder field; BinderOperation comes back UPDATE where the field had files, else CREATE.</summary>
        public string GetBinderValues(string FieldName, ref string BinderOperation, string FieldMode, bool AllValues)
        {
            return BinderValue(FieldName, null, ref BinderOperation);
        }

        /// <summary>The files of a binder field in the row of a filter value.</summary>
        public string GetBinderValues(string FieldName, bool AllValues, string FilterValue, ref string BinderOperation)
        {
            return BinderValue(FieldName, FilterValue, ref BinderOperation);
        }

        /// <summary>A number as the field keeps it: in the invariant culture.</summary>
        public string GetFormattedValue(string FieldName, string Value)
        {
            decimal dec_Value;
            if (decimal.TryParse(Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out dec_Value))
            {
                return dec_Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return Value;
        }

        /// <summary>The rows of the form's filter list: all of them, or only the selected one.</summary>
        public void GetFilterValues(bool AllValues, out List<FilterInfo> FilterValues)
        {
            FilterValues = new List<FilterInfo>();
            XmlDocument xd_Form = Input();
            if (xd_Form == null) return;
            foreach (XmlElement xe_Filter in xd_Form.SelectNodes("FieldList/FilterList/Filter"))
            {
                if (!AllValues && string.Compare(xe_Filter.GetAttribute("Selected"), "TRUE", true) != 0) continue;
                FilterInfo obj_Filter = new FilterInfo();
                obj_Filter.FilterValue = xe_Filter.GetAttribute("Value");
                obj_Filter.PrimaryKey = xe_Filter.GetAttribute("PrimaryKey");
                FilterValues.Add(obj_Filter);
            }
        }

        /// <summary>The form control of a sub-form field (the FieldList inside the field); null where the field has none.</summary>
        public Form GetSubFormControl(string FieldName)
        {
            Form obj_SubForm;
            if (dic_SubForms.TryGetValue(FieldName, out obj_SubForm)) return obj_SubForm;
            XmlElement xe_Field = Field(FieldName, null);
            XmlNode xn_SubForm = xe_Field == null ? null : xe_Field.SelectSingleNode(".//FieldList");
            if (xn_SubForm == null) return null;
            obj_SubForm = new Form();
            obj_SubForm.ID = cStr_FieldPrefix + FieldName;
            obj_SubForm.InputXML = xn_SubForm.OuterXml;
            Controls.Add(obj_SubForm);
            dic_SubForms[FieldName] = obj_SubForm;
            return obj_SubForm;
        }

        /// <summary>The values deleted from a list field on the page, separated by ';'.</summary>
        public string GetDeletedValuesOfList(string FieldName)
        {
            return Posted(FieldName + "_Deleted") ?? string.Empty;
        }
        #endregion

        #region Reading
        private XmlDocument Input()
        {
            if (xd_Input == null && !string.IsNullOrEmpty(InputXML))
            {
                xd_Input = new XmlDocument();
                if (InputXMLType == InputType.XML) xd_Input.Load(InputXML);
                else xd_Input.LoadXml(InputXML);
            }
            return xd_Input;
        }

        private XmlElement Field(string str_Name, string str_FilterValue)
        {
            XmlDocument xd_Form = Input();
            if (xd_Form == null) return null;
            XmlElement xe_Found = null;
            foreach (XmlElement xe_Field in xd_Form.SelectNodes("FieldList/Field"))
            {
                if (xe_Field.GetAttribute("Name") != str_Name) continue;
                if (string.IsNullOrEmpty(str_FilterValue) || xe_Field.GetAttribute("FilterValue") == str_FilterValue) return xe_Field;
                if (xe_Found == null) xe_Found = xe_Field;
            }
            return xe_Found;
        }

        private string Posted(string str_Name)
        {
            HttpContext obj_Context = HttpContext.Current;
            if (obj_Context == null || Page == null || !Page.IsPostBack) return null;
            return obj_Context.Request.Form[UniqueID + IdSeparator + cStr_FieldPrefix + str_Name];
        }

        private string ValueOf(string str_Name, string str_FilterValue)
        {
            string str_Posted = Posted(str_FilterValue == null ? str_Name : str_Name + "_" + str_FilterValue);
            if (str_Posted != null) return str_Posted;
            XmlElement xe_Field = Field(str_Name, str_FilterValue);
            if (xe_Field == null) return null;
            string str_UIType = xe_Field.GetAttribute("UIType").ToUpper();
            if (str_UIType == "CALENDAR")
            {
                if (xe_Field.GetAttribute("Year").Length == 0) return string.Empty;
                return "$" + xe_Field.GetAttribute("Day") + "/" + xe_Field.GetAttribute("Month") + "/" + xe_Field.GetAttribute("Year") + "$"
                    + Zero(xe_Field.GetAttribute("Hour")) + ":" + Zero(xe_Field.GetAttribute("Minute")) + ":" + Zero(xe_Field.GetAttribute("Second"));
            }
            List<string> lst_Values = new List<string>();
            foreach (XmlNode xn_Value in xe_Field.SelectNodes("ValueList/Value"))
            {
                XmlAttribute xa_Data = xn_Value.Attributes["Data"];
                lst_Values.Add(xa_Data != null ? xa_Data.Value : xn_Value.InnerText);
            }
            foreach (XmlNode xn_Item in xe_Field.SelectNodes("Item[@Selected='Yes' or @Selected='True' or @Selected='true']/Value"))
            {
                lst_Values.Add(xn_Item.InnerText);
            }
            if (lst_Values.Count > 0) return string.Join(",", lst_Values.ToArray());
            XmlNode xn_Single = xe_Field.SelectSingleNode("Value");
            return xn_Single == null ? string.Empty : xn_Single.InnerText;
        }

        private static string Zero(string str_Part)
        {
            return string.IsNullOrEmpty(str_Part) ? "0" : str_Part;
        }

        private string BinderValue(string str_Name, string str_FilterValue, ref string str_BinderOperation)
        {
            XmlElement xe_Field = Field(str_Name, str_FilterValue);
            string str_Files = Posted(str_Name);
            if (str_Files == null)
            {
                XmlNode xn_Files = xe_Field == null ? null : xe_Field.SelectSingleNode("FILESYSTEM");
                str_Files = xn_Files == null ? string.Empty : xn_Files.InnerXml;
            }
            str_BinderOperation = xe_Field != null && xe_Field.SelectSingleNode("FILESYSTEM/*") != null ? "UPDATE" : "CREATE";
            return str_Files;
        }
        #endregion

        #region Rendering
        /// <summary>Writes the fields as a table of labels and inputs (read-only text where the form is READONLY).</summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            XmlDocument xd_Form = Input();
            if (xd_Form == null) return;
            bool bln_ReadOnly = string.Compare(((XmlElement)xd_Form.SelectSingleNode("FieldList")).GetAttribute("DisplayMode"), "READONLY", true) == 0;
            writer.Write("<table class=\"ALForm\">");
            foreach (XmlElement xe_Field in xd_Form.SelectNodes("FieldList/Field"))
            {
                string str_Name = xe_Field.GetAttribute("Name");
                if (string.Compare(xe_Field.GetAttribute("FieldVisible"), "FALSE", true) == 0 || str_Name.Length == 0) continue;
                string str_Label = xe_Field.GetAttribute("Label");
                string str_Input = UniqueID + IdSeparator + cStr_FieldPrefix + str_Name;
                string str_Value = ValueOf(str_Name, null) ?? string.Empty;
                writer.Write("<tr><td><label for=\"" + HttpUtility.HtmlAttributeEncode(str_Input) + "\">");
                writer.WriteEncodedText(str_Label.Length > 0 ? str_Label : str_Name);
                writer.Write("</label></td><td>");
                XmlNodeList xnl_Items = xe_Field.SelectNodes("Item");
                if (bln_ReadOnly)
                {
                    writer.WriteEncodedText(str_Value);
                }
                else if (xnl_Items.Count > 0)
                {
                    writer.Write("<select name=\"" + HttpUtility.HtmlAttributeEncode(str_Input) + "\">");
                    // A list with no value yet offers no value, so that nothing is picked unasked (a search form filters on nothing).
                    if (str_Value.Length == 0) writer.Write("<option value=\"\"></option>");
                    foreach (XmlElement xe_Item in xnl_Items)
                    {
                        XmlNode xn_Value = xe_Item.SelectSingleNode("Value");
                        XmlNode xn_Display = xe_Item.SelectSingleNode("DisplayValue");
                        string str_ItemValue = xn_Value == null ? string.Empty : xn_Value.InnerText;
                        writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(str_ItemValue) + "\""
                            + (("," + str_Value + ",").Contains("," + str_ItemValue + ",") ? " selected=\"selected\"" : string.Empty) + ">");
                        writer.WriteEncodedText(xn_Display == null ? str_ItemValue : xn_Display.InnerText);
                        writer.Write("</option>");
                    }
                    writer.Write("</select>");
                }
                else
                {
                    writer.Write("<input type=\"text\" name=\"" + HttpUtility.HtmlAttributeEncode(str_Input) + "\" value=\""
                        + HttpUtility.HtmlAttributeEncode(str_Value) + "\" />");
                }
                writer.Write("</td></tr>");
            }
            writer.Write("</table>");
        }
        #endregion
    }
}
