// Stand-in for the platform's change-management store: each change is recorded as a CHANGELOG entity in the
// tenant's entity store.
using System;
using Welbeza.Framework;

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
            Operation obj_Operation = new Operation("ENTITY", "CREATEDATA");
            obj_Operation.AddParameter("INPUTXML", "<CHANGELOG><SOLUTIONNAME>" + ALCommon.TrimAndReplaceSpecialChars(SolutionName) + "</SOLUTIONNAME><CHANGEDBY>"
                + ALCommon.TrimAndReplaceSpecialChars(ChangedBy) + "</CHANGEDBY><CHANGEDON>" + ALCommon.DateTimeToXml(ChangedOn) + "</CHANGEDON><CHANGEXML>"
                + (ChangeXmlForm == "INNERXML" ? ChangeXml : ALCommon.TrimAndReplaceSpecialChars(ChangeXml)) + "</CHANGEXML></CHANGELOG>");
            OperationQueue obj_Queue = new OperationQueue(true);
            obj_Queue.AddOperation(obj_Operation);
            string str_Queue = obj_Queue.Xml;
            return new OMInterface(Convert.ToUInt64("0" + UserID), Language, TenantName).Execute(ref str_Queue);
        }
    }
}
