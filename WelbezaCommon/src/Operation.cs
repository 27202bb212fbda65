using System;
using System.Collections.Generic;
using System.Text;

namespace Welbeza
{
    /// <summary>
    /// One object-manager operation:
    /// &lt;OPERATION [attributes]&gt;&lt;OBJECTNAME/&gt;&lt;METHOD/&gt;&lt;PARAM Name="..."&gt;markup&lt;/PARAM&gt;...&lt;/OPERATION&gt;.
    /// Parameter values are put in as markup, not escaped.
    /// </summary>
    public class Operation
    {
        #region Fields
        private string str_ObjectName;
        private string str_Method;
        private StringBuilder sb_Attributes = new StringBuilder();
        private StringBuilder sb_Params = new StringBuilder();
        #endregion

        #region Constructors
        public Operation(string ObjectName, string Method)
        {
            str_ObjectName = ObjectName;
            str_Method = Method;
        }

        /// <summary>An operation whose PARAMs are kept in the order given; the flag is carried as attribute AllowMultiple.</summary>
        public Operation(string ObjectName, string Method, bool AllowMultiple)
            : this(ObjectName, Method)
        {
            AddAttribute("AllowMultiple", AllowMultiple ? "TRUE" : "FALSE");
        }
        #endregion

        #region Methods
        public void AddParameter(string Name, string Value)
        {
            sb_Params.AppendFormat("<PARAM Name=\"{0}\">{1}</PARAM>", Name, Value);
        }

        public void AddAttribute(string Name, string Value)
        {
            sb_Attributes.AppendFormat(" {0}=\"{1}\"", Name, ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(Value));
        }

        /// <summary>The operation's XML.</summary>
        public string Xml
        {
            get
            {
                return "<OPERATION" + sb_Attributes.ToString() + "><OBJECTNAME>" + str_ObjectName + "</OBJECTNAME><METHOD>" + str_Method
                    + "</METHOD>" + sb_Params.ToString() + "</OPERATION>";
            }
        }
        #endregion
    }

    /// <summary>
    /// A batch of operations for OMInterface.Execute:
    /// &lt;INPUTXML TransactionRequired="TRUE|FALSE"&gt;&lt;OPERATION/&gt;...&lt;/INPUTXML&gt;.
    /// </summary>
    public class OperationQueue
    {
        #region Fields
        private bool bln_Transactional;
        private List<Operation> lst_Operations = new List<Operation>();
        #endregion

        public OperationQueue(bool TransactionRequired)
        {
            bln_Transactional = TransactionRequired;
        }

        /// <summary>Adds an operation; a null one is skipped.</summary>
        public void AddOperation(Operation OperationObj)
        {
            if (OperationObj != null) lst_Operations.Add(OperationObj);
        }

        /// <summary>The batch's XML; an empty queue gives an INPUTXML with no OPERATION.</summary>
        public string Xml
        {
            get
            {
                StringBuilder sb_Xml = new StringBuilder(200);
                sb_Xml.AppendFormat("<INPUTXML TransactionRequired=\"{0}\">", bln_Transactional ? "TRUE" : "FALSE");
                foreach (Operation obj_Operation in lst_Operations) sb_Xml.Append(obj_Operation.Xml);
                sb_Xml.Append("</INPUTXML>");
                return sb_Xml.ToString();
            }
        }
    }
}
