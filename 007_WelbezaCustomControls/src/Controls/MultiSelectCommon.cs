/*
 * Builds the two client-side forms of a multi-select cell from one ListItem array: an HTML table
 * of check boxes and a single string of value/text pairs for a hidden field. Both methods treat a
 * null array as empty and skip null items, so they describe the same items in the same order.
 */
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>The markup and hidden value of a multi-select (tree view) cell.</summary>
    public class MultiSelectCommon
    {
        /// <summary>A table of check boxes, one per item, named and numbered after str_Id.</summary>
        public static string PrepareCheckBoxListHTML(ListItem[] arr_Items, string str_Id, string str_CssClass, bool bln_Checked)
        {
            StringBuilder obj_Html = new StringBuilder();
            obj_Html.Append("<table id=\"" + str_Id + "\" class=\"" + str_CssClass + "\" cellpadding=\"0\" cellspacing=\"0\">");
            // A null array yields just the empty table; a null entry is skipped but still uses up
            // its index, so items [a, null, c] get ids X_0 and X_2.
            for (int int_Index = 0; arr_Items != null && int_Index < arr_Items.Length; int_Index++)
            {
                if (arr_Items[int_Index] == null) continue;
                // Every box shares str_Id as its name, so the posted field lists the values of all
                // checked boxes, and bln_Checked checks every box or none.
                obj_Html.Append("<tr><td><input type=\"checkbox\" id=\"" + str_Id + "_" + int_Index + "\" name=\"" + str_Id + "\" value=\"" +
                    HttpUtility.HtmlAttributeEncode(arr_Items[int_Index].Value) + "\"" + (bln_Checked ? " checked=\"checked\"" : "") + " />");
                obj_Html.Append("<label for=\"" + str_Id + "_" + int_Index + "\">" + arr_Items[int_Index].Text + "</label></td></tr>");
            }
            obj_Html.Append("</table>");
            return obj_Html.ToString();
        }

        /// <summary>The items as value$COLON$text pairs joined with $AL$.</summary>
        public static string PrepareHiddenFieldValue(ListItem[] arr_Items, string str_TenantName)
        {
            StringBuilder obj_Value = new StringBuilder();
            for (int int_Index = 0; arr_Items != null && int_Index < arr_Items.Length; int_Index++)
            {
                if (arr_Items[int_Index] == null) continue;
                // The separator goes only between items: (1,"A"),(2,"B") give
                // "1$COLON$A$AL$2$COLON$B" before encoding.
                if (obj_Value.Length > 0) obj_Value.Append("$AL$");
                obj_Value.Append(arr_Items[int_Index].Value).Append("$COLON$").Append(arr_Items[int_Index].Text);
            }
            // The whole string is attribute-encoded here, so it can go straight into a value
            // attribute.
            return HttpUtility.HtmlAttributeEncode(obj_Value.ToString());
        }
    }
}
