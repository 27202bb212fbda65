/*
 * Holds string constants for UI control kinds, form modes, user-defined data types and entity
 * kinds, grouped by region; most values equal their names, so code can compare raw text against
 * one shared spelling.
 */
namespace Welbeza.Solutions.Common
{
    /// <summary>The names of UI types, form modes, data types and entities the solution code switches on.</summary>
    public class ALConstantsALL
    {
        #region UI types
        /// <summary>
        /// Each UI type value is the same text as its constant's name.
        /// </summary>
        public const string LISTCONTROL = "LISTCONTROL";
        public const string CALENDAR = "CALENDAR";
        public const string RANGECALENDAR = "RANGECALENDAR";
        public const string CURRENCY = "CURRENCY";
        public const string TIMEPICKER = "TIMEPICKER";
        public const string MULTISELECT = "MULTISELECT";
        public const string BINDER = "BINDER";
        public const string FILEBINDER = "FILEBINDER";
        public const string FILEBROWSER = "FILEBROWSER";
        public const string RADIOBUTTON = "RADIOBUTTON";
        public const string CHECKBOX = "CHECKBOX";
        public const string USERNAMESUGGESTIONBOX = "USERNAMESUGGESTIONBOX";
        public const string MULTIENTITYSUGGESTIONBOX = "MULTIENTITYSUGGESTIONBOX";
        public const string SELECTEDITOPTION = "SELECTEDITOPTION";
        #endregion

        #region Form modes
        /// <summary>
        /// The form-mode values drop the FORM_MODE_ prefix, so the text is "CREATE" or "EDIT", not
        /// the constant's name.
        /// </summary>
        public const string FORM_MODE_CREATE = "CREATE";
        public const string FORM_MODE_EDIT = "EDIT";
        #endregion

        #region Values, data types and entities
        /// <summary>
        /// TRUE is upper case, so an ordinal comparison with it does not match "true" or "True".
        /// </summary>
        public const string TRUE = "TRUE";
        /// <summary>
        /// The UD_TYPE_ values drop their prefix too: UD_TYPE_INTEGER holds "INTEGER".
        /// </summary>
        public const string UD_TYPE_STRING = "STRING";
        public const string UD_TYPE_TEXT = "TEXT";
        public const string UD_TYPE_INTEGER = "INTEGER";
        public const string UD_TYPE_FLOAT = "FLOAT";
        public const string UD_TYPE_DATETIME = "DATETIME";
        public const string USER = "USER";
        public const string GROUP = "GROUP";
        #endregion
    }
}
