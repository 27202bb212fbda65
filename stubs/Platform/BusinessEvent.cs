// Stand-in for the platform's change-management store: each change is recorded as a CHANGELOG entity in the
// tenant's entity store.
using System;
using Welbeza.PlatformStandIn;

namespace Welbeza
{
    /// <summary>Records the changes of tracked entities.</summary>
    public partial class BusinessEvent
    {
        /// <summary>Records a change (its XML, solution, user and time); returns null or error XML.</summary>
        public static string AppendChangeByRelationship(string SessionID, string UserID, string TenantName, string Language, string SolutionName,
            string ObjectType, string ObjectTypeName, string ObjectID, string ChangedBy, DateTime ChangedOn, string ChangeXml,
            string ParentChangeXml, string ChangeXmlForm, string Comments, bool IsRelationshipChange, string AdditionalInfo)
        {
            string str_Stored = null;
            return Store.Create(Convert.ToUInt64("0" + UserID), Language, TenantName, "<CHANGELOG><SOLUTIONNAME>" + ALCommon.TrimAndReplaceSpecialChars(SolutionName) + "</SOLUTIONNAME><CHANGEDBY>"
                + ALCommon.TrimAndReplaceSpecialChars(ChangedBy) + "</CHANGEDBY><CHANGEDON>" + ALCommon.DateTimeToXml(ChangedOn) + "</CHANGEDON><CHANGEXML>"
                + (ChangeXmlForm == "INNERXML" ? ChangeXml : ALCommon.TrimAndReplaceSpecialChars(ChangeXml)) + "</CHANGEXML></CHANGELOG>", ref str_Stored);
        }
    }
}
