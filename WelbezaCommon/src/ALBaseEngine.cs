using System;
using System.Text;

namespace Welbeza
{
    /// <summary>
    /// The base of every engine: the caller's session, user, language, tenant and solution.
    /// </summary>
    public class ALBaseEngine
    {
        #region Fields
        protected ulong _SessionID;
        protected ulong _UserID;
        protected string _Language;
        protected string tenantName;
        protected string _SolutionName;
        #endregion

        #region Constructors
        /// <summary>Leaves the session fields zeroed or null; the caller sets them.</summary>
        public ALBaseEngine()
        {
        }

        /// <summary>An engine for a user, language and tenant, with no session.</summary>
        public ALBaseEngine(ulong UserID, string Language, string TenantName)
        {
            _UserID = UserID;
            _Language = Language;
            tenantName = TenantName;
        }

        /// <summary>An engine for a session, user, language and tenant.</summary>
        public ALBaseEngine(ulong SessionID, ulong UserID, string Language, string TenantName)
            : this(UserID, Language, TenantName)
        {
            _SessionID = SessionID;
        }
        #endregion

        #region Properties
        public ulong SessionID { get { return _SessionID; } set { _SessionID = value; } }
        public ulong UserID { get { return _UserID; } set { _UserID = value; } }
        public string Language { get { return _Language; } set { _Language = value; } }
        public string TenantName { get { return tenantName; } set { tenantName = value; } }
        public string SolutionName { get { return _SolutionName; } set { _SolutionName = value; } }
        #endregion

        #region Methods
        /// <summary>The current date and time as the DAY..SECOND fragment the object manager takes for a date field.</summary>
        public static string GetCurrentDate()
        {
            return ALCommon.DateTimeToXml(DateTime.Now);
        }
        #endregion
    }
}
