// Stand-in for the object manager (Welbeza.Framework.OMInterface): a field written as an expression on its own stored
// value (<TOTALUSEDSPACE>TOTALUSEDSPACE+2048</TOTALUSEDSPACE>, or -n) is stored as the value it computes.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace Welbeza.Framework
{
    public partial class OMInterface
    {
        /// <summary>The markup to store for a field: the input's, or the number an expression FIELD+n / FIELD-n on the stored value gives.</summary>
        private static string FieldValue(XmlNode xn_Stored, XmlElement xe_Input)
        {
            Match obj_Match = Regex.Match(xe_Input.InnerXml.Trim(), "^" + Regex.Escape(xe_Input.LocalName) + "\\s*([+-])\\s*(\\d+)$", RegexOptions.IgnoreCase);
            if (!obj_Match.Success) return xe_Input.InnerXml;
            decimal dec_Stored;
            decimal.TryParse(xn_Stored.InnerText.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out dec_Stored);
            decimal dec_By = decimal.Parse(obj_Match.Groups[2].Value, CultureInfo.InvariantCulture);
            return (obj_Match.Groups[1].Value == "+" ? dec_Stored + dec_By : dec_Stored - dec_By).ToString(CultureInfo.InvariantCulture);
        }
    }
}
