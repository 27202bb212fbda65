using System.Text;
using System.Web;
using System.Web.UI;

namespace Welbeza.Solutions
{
    /// <summary>
    /// A text box that suggests values from a handler URL. A box writes a visible text field
    /// (&lt;id&gt;_Text) and a hidden value field (&lt;id&gt;_Value); the page reads both back after a postback.
    /// </summary>
    public class ALSuggestionBox
    {
        /// <summary>How a box is shown.</summary>
        public enum Mode
        {
            Edit,
            View
        }

        /// <summary>The hidden field holding a cache's handler URL and alert message, shared by the boxes of a column.</summary>
        public static string WriteCacheHTML(string str_CacheID, string str_HandlerUrl, string str_AlertMessageID, Page obj_Page)
        {
            return "<input type=\"hidden\" id=\"" + str_CacheID + "_Cache\" value=\"" + HttpUtility.HtmlAttributeEncode(str_HandlerUrl ?? "") +
                "\" data-alert=\"" + HttpUtility.HtmlAttributeEncode(str_AlertMessageID ?? "") + "\" />";
        }

        /// <summary>Registers the suggestion script of a control once per page.</summary>
        public static void RegisterClientScriptBlock(string str_ClientID, Page obj_Page, string str_TenantName)
        {
            if (obj_Page != null && !obj_Page.ClientScript.IsClientScriptIncludeRegistered("AL_SuggestionBox"))
                obj_Page.ClientScript.RegisterClientScriptInclude("AL_SuggestionBox", "/" + str_TenantName + "/Common/JS/ALSuggestionBox.js");
        }

        /// <summary>The markup of one box.</summary>
        public static string WriteHTML(string str_ID, string str_CacheID, string str_Value, string str_Text, int int_Width, bool bln_ReadOnly, bool bln_Unique, string str_CssClass, string str_TenantName, string str_ThemeName, bool bln_SearchIcon, Mode en_Mode)
        {
            StringBuilder obj_Html = new StringBuilder();
            obj_Html.Append("<input type=\"text\" id=\"" + str_ID + "_Text\" name=\"" + str_ID + "_Text\" value=\"" + HttpUtility.HtmlAttributeEncode(str_Text ?? "") + "\"");
            if (!string.IsNullOrEmpty(str_CssClass)) obj_Html.Append(" class=\"" + str_CssClass + "\"");
            if (int_Width > 0) obj_Html.Append(" style=\"width:" + int_Width + "px;\"");
            if (bln_ReadOnly || en_Mode != Mode.Edit) obj_Html.Append(" readonly=\"readonly\"");
            else obj_Html.Append(" onkeyup=\"ALSuggestionBox_Suggest('" + str_ID + "', '" + str_CacheID + "', " + bln_Unique.ToString().ToLower() + ")\"");
            obj_Html.Append(" />");
            obj_Html.Append("<input type=\"hidden\" id=\"" + str_ID + "_Value\" name=\"" + str_ID + "_Value\" value=\"" + HttpUtility.HtmlAttributeEncode(str_Value ?? "") + "\" />");
            if (bln_SearchIcon) obj_Html.Append("<img src=\"/" + str_TenantName + "/App_Themes/" + str_ThemeName + "/images/spacer.gif\" alt=\"\" />");
            return obj_Html.ToString();
        }

        /// <summary>The value posted for a box; null when none was posted.</summary>
        public static string Selectedvalue(string str_ID, Page obj_Page)
        {
            return obj_Page == null ? null : obj_Page.Request.Form[str_ID + "_Value"];
        }

        /// <summary>The text posted for a box; null when none was posted.</summary>
        public static string Selectedtext(string str_ID, Page obj_Page)
        {
            return obj_Page == null ? null : obj_Page.Request.Form[str_ID + "_Text"];
        }
    }
}
