using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A bar of action buttons built from an ActionControlList XML: each visible ActionControl
    /// becomes a button (UIType ALSmallButton) or a drop-down list (UIType Listbox), grouped by
    /// Alignment and ordered by Order. A button click raises Click with the button as sender,
    /// whose ToString() is the action's Name; a list change raises SelectionChanged.
    /// </summary>
    public class ActionBar : WebControl, INamingContainer
    {
        /// <summary>Whether InputXML holds the XML itself or a path to it.</summary>
        public enum XMLType
        {
            XML,
            XMLPath
        }

        /// <summary>A button of the bar; its ToString() is the action name.</summary>
        public class ActionButton : ALButton
        {
            /// <summary>The Name of the ActionControl.</summary>
            public string ActionName { get; set; }
            /// <summary>The action name.</summary>
            public override string ToString()
            {
                return ActionName;
            }
        }

        #region Properties
        public string TenantName { get; set; }
        /// <summary>Whether InputXML is the XML or a path.</summary>
        public XMLType InputXMLType { get; set; }
        /// <summary>The ActionControlList XML (or its path).</summary>
        public string InputXML
        {
            get { return (string)ViewState["InputXML"] ?? string.Empty; }
            set { ViewState["InputXML"] = value; ChildControlsCreated = false; }
        }
        /// <summary>Values for the placeholders of localized texts.</summary>
        public StringDictionary PlaceHoldersForLocalization { get; set; }
        #endregion

        #region Events
        /// <summary>Raised when a button is clicked.</summary>
        public event EventHandler Click;
        /// <summary>Raised when a list's selection changes.</summary>
        public event EventHandler SelectionChanged;
        #endregion

        private readonly Dictionary<string, Dictionary<string, string>> dic_Attributes = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets an attribute of the control of an action.</summary>
        public void AddAttributes(string str_ActionName, string str_Attribute, string str_Value)
        {
            Dictionary<string, string> dic_Action;
            if (!dic_Attributes.TryGetValue(str_ActionName, out dic_Action))
            {
                dic_Action = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                dic_Attributes[str_ActionName] = dic_Action;
            }
            dic_Action[str_Attribute] = str_Value;
        }

        /// <summary>Builds the buttons and lists from the XML.</summary>
        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (string.IsNullOrEmpty(InputXML)) return;
            XmlDocument obj_Doc = new XmlDocument();
            if (InputXMLType == XMLType.XMLPath) obj_Doc.Load(InputXML);
            else obj_Doc.LoadXml(InputXML);
            string[] arr_Alignments = { "left", "center", "right" };
            Controls.Add(new LiteralControl("<table class=\"ActionBar\" style=\"width:100%;\"><tr>"));
            foreach (string str_Align in arr_Alignments)
            {
                Controls.Add(new LiteralControl("<td style=\"text-align:" + str_Align + ";\">"));
                List<XmlElement> lst_Actions = new List<XmlElement>();
                foreach (XmlElement xe_Action in obj_Doc.SelectNodes("ActionControlList/ActionControl"))
                {
                    string str_ActionAlign = xe_Action.GetAttribute("Alignment").ToLower();
                    if (str_ActionAlign != "center" && str_ActionAlign != "right") str_ActionAlign = "left";
                    if (str_ActionAlign != str_Align) continue;
                    if (xe_Action.HasAttribute("Visible") && string.Compare(xe_Action.GetAttribute("Visible"), "true", true) != 0) continue;
                    lst_Actions.Add(xe_Action);
                }
                lst_Actions.Sort((a, b) => ToOrder(a).CompareTo(ToOrder(b)));
                foreach (XmlElement xe_Action in lst_Actions)
                {
                    string str_Name = xe_Action.GetAttribute("Name");
                    if (string.Compare(xe_Action.GetAttribute("UIType"), "Listbox", true) == 0)
                    {
                        DropDownList obj_List = new DropDownList();
                        obj_List.ID = str_Name;
                        obj_List.AutoPostBack = true;
                        foreach (XmlElement xe_Item in xe_Action.SelectNodes("Item"))
                        {
                            ListItem obj_Item = new ListItem(xe_Item.GetAttribute("Text"), xe_Item.GetAttribute("Value"));
                            obj_Item.Selected = string.Compare(xe_Item.GetAttribute("Selected"), "true", true) == 0;
                            obj_List.Items.Add(obj_Item);
                        }
                        obj_List.SelectedIndexChanged += delegate(object sender, EventArgs e) { if (SelectionChanged != null) SelectionChanged(sender, e); };
                        Controls.Add(obj_List);
                    }
                    else
                    {
                        ActionButton obj_Button = new ActionButton();
                        obj_Button.ID = str_Name;
                        obj_Button.ActionName = str_Name;
                        obj_Button.CssClass = "ALSmallButton";
                        obj_Button.TenantName = TenantName;
                        obj_Button.Text = GetText(xe_Action, "DisplayTextID", "DisplayText");
                        obj_Button.ToolTip = GetText(xe_Action, "TooltipID", "Tooltip");
                        obj_Button.CausesValidation = string.Compare(xe_Action.GetAttribute("CausesValidation"), "true", true) == 0;
                        obj_Button.CommandArgument = xe_Action.GetAttribute("EventArgument");
                        obj_Button.Click += delegate(object sender, EventArgs e) { if (Click != null) Click(sender, e); };
                        Controls.Add(obj_Button);
                    }
                    Controls.Add(new LiteralControl(" "));
                }
                Controls.Add(new LiteralControl("</td>"));
            }
            Controls.Add(new LiteralControl("</tr></table>"));
        }

        /// <summary>Puts the attributes given by AddAttributes on the controls; $CONTROLID$ in a value becomes the control's UniqueID.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            foreach (KeyValuePair<string, Dictionary<string, string>> obj_Pair in dic_Attributes)
            {
                WebControl obj_Control = FindControl(obj_Pair.Key) as WebControl;
                if (obj_Control == null) continue;
                foreach (KeyValuePair<string, string> obj_Attr in obj_Pair.Value)
                {
                    obj_Control.Attributes[obj_Attr.Key] = (obj_Attr.Value ?? "").Replace("$CONTROLID$", obj_Control.UniqueID);
                }
            }
        }

        /// <summary>Writes only the children, without a wrapping tag.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            RenderChildren(writer);
        }

        private static double ToOrder(XmlElement xe_Action)
        {
            double dbl_Order;
            return double.TryParse(xe_Action.GetAttribute("Order"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dbl_Order) ? dbl_Order : 0;
        }

        private string GetText(XmlElement xe_Action, string str_IdAttr, string str_TextName)
        {
            string str_Id = xe_Action.GetAttribute(str_IdAttr);
            string str_Default = xe_Action.HasAttribute(str_TextName) ? xe_Action.GetAttribute(str_TextName) : (xe_Action[str_TextName] != null ? xe_Action[str_TextName].InnerText : xe_Action.GetAttribute("Name"));
            return string.IsNullOrEmpty(str_Id) ? str_Default : Localization.GetString("ALResource", TenantName, str_Id, str_Default);
        }
    }
}
