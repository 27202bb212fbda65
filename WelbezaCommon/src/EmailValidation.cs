/*
 * Checks an e-mail address's form: one @, no whitespace, and a dot with text on both sides
 * somewhere after the @.
 */
using System.Text.RegularExpressions;

namespace Welbeza
{
    /// <summary>Checks the form of an e-mail address.</summary>
    public class EmailValidation
    {
        private static readonly Regex obj_EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public bool IsValidEmail(string str_Email)
        {
            return !string.IsNullOrEmpty(str_Email) && obj_EmailRegex.IsMatch(str_Email.Trim());
        }
    }
}
