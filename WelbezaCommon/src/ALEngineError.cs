/*
 * Builds the XML error collection that engine calls return. Each AppendError overload forwards to
 * one private Append, which writes an ERROR element into a shared StringBuilder;
 * ErrorCollectionXML wraps what has accumulated, in append order. PrepareErrorXML turns a plain
 * message or error XML returned by a callee into the same collection shape. It relies on
 * IsXmlFragment to choose between embedding a string as markup and escaping it as text.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza
{
    /// <summary>
    /// Collects the errors of an engine call as
    /// &lt;ERRORCOLLECTION&gt;&lt;ERROR&gt;&lt;ERRORCODE/&gt;&lt;MESSAGE/&gt;&lt;CLASSNAME/&gt;&lt;METHODNAME/&gt;[&lt;EXTRAINFORMATION/&gt;][&lt;ADDITIONALINFO/&gt;][&lt;INNERERROR/&gt;]&lt;/ERROR&gt;...;
    /// ErrorCollectionXML is null while nothing was appended.
    /// </summary>
    public class ALEngineError
    {
        #region Fields
        /// <summary>
        /// Holds only ERROR elements with no wrapper, so an empty builder means nothing was
        /// appended and appends can simply be concatenated.
        /// </summary>
        private StringBuilder sb_Errors = new StringBuilder();
        #endregion

        #region Properties
        /// <summary>The collected errors, or null when nothing was appended.</summary>
        public string ErrorCollectionXML
        {
            // The wrapper is added on each read, so reading the property between appends is
            // harmless and later appends still appear.
            get { return sb_Errors.Length == 0 ? null : "<ERRORCOLLECTION>" + sb_Errors.ToString() + "</ERRORCOLLECTION>"; }
        }
        #endregion

        #region AppendError
        public void AppendError(string ErrorCode, string ClassName, string MethodName)
        {
            Append(ErrorCode, ClassName, MethodName, null, null, null, null);
        }

        public void AppendError(string ErrorCode, string ClassName, string MethodName, Exception ExceptionObj)
        {
            Append(ErrorCode, ClassName, MethodName, null, null, ExceptionObj, null);
        }

        public void AppendError(string ErrorCode, string ClassName, string MethodName, Exception ExceptionObj, string InnerErrorXml)
        {
            Append(ErrorCode, ClassName, MethodName, null, null, ExceptionObj, InnerErrorXml);
        }

        public void AppendError(string ErrorCode, string ClassName, string MethodName, XmlNode ExtraInformation,
            StringDictionary AdditionalInfo = null, Exception ExceptionObj = null, string InnerErrorXml = null)
        {
            Append(ErrorCode, ClassName, MethodName, ExtraInformation, AdditionalInfo, ExceptionObj, InnerErrorXml);
        }

        public void AppendError(string ErrorCode, string ClassName, string MethodName, XmlNode ExtraInformation, Exception ExceptionObj, string InnerErrorXml)
        {
            Append(ErrorCode, ClassName, MethodName, ExtraInformation, null, ExceptionObj, InnerErrorXml);
        }

        /// <summary>
        /// InnerErrorXml is only read here; a caller's variable is never reassigned.
        /// </summary>
        public void AppendError(string ErrorCode, string ClassName, string MethodName, XmlNode ExtraInformation,
            StringDictionary AdditionalInfo, Exception ExceptionObj, ref string InnerErrorXml)
        {
            Append(ErrorCode, ClassName, MethodName, ExtraInformation, AdditionalInfo, ExceptionObj, InnerErrorXml);
        }

        private void Append(string str_Code, string str_Class, string str_Method, XmlNode xn_Extra,
            StringDictionary strdict_Info, Exception obj_Exception, string str_Inner)
        {
            // An exception's message wins; otherwise the message is taken from the inner XML, and
            // when neither gives one the error code is reused as MESSAGE.
            string str_Message = obj_Exception != null ? obj_Exception.Message : GetFirstMessage(str_Inner);
            sb_Errors.Append("<ERROR>");
            sb_Errors.AppendFormat("<ERRORCODE>{0}</ERRORCODE>", Escape(str_Code));
            sb_Errors.AppendFormat("<MESSAGE>{0}</MESSAGE>", Escape(str_Message ?? str_Code));
            sb_Errors.AppendFormat("<CLASSNAME>{0}</CLASSNAME><METHODNAME>{1}</METHODNAME>", Escape(str_Class), Escape(str_Method));
            // The node's OuterXml is inserted unescaped, as markup, between METHODNAME and any
            // ADDITIONALINFO.
            if (xn_Extra != null) sb_Errors.Append(xn_Extra.OuterXml);
            if (strdict_Info != null && strdict_Info.Count > 0)
            {
                sb_Errors.Append("<ADDITIONALINFO>");
                foreach (string str_Key in strdict_Info.Keys)
                {
                    // Keys are upper-cased, so a key "user" becomes <INFO Name="USER">, and both
                    // name and value are escaped.
                    sb_Errors.AppendFormat("<INFO Name=\"{0}\">{1}</INFO>", Escape(str_Key.ToUpper()), Escape(strdict_Info[str_Key]));
                }
                sb_Errors.Append("</ADDITIONALINFO>");
            }
            // INNERERROR appears only when there is an exception or a non-empty inner string, and
            // then holds the exception's ERROR first and the inner content after it.
            if (obj_Exception != null || !string.IsNullOrEmpty(str_Inner))
            {
                sb_Errors.Append("<INNERERROR>");
                if (obj_Exception != null) sb_Errors.Append(PrepareExceptionXML(obj_Exception));
                // Well-formed input is embedded as markup; anything that fails to parse, such as
                // "a < b", is escaped to "a &lt; b" so the output stays well-formed.
                if (!string.IsNullOrEmpty(str_Inner)) sb_Errors.Append(IsXmlFragment(str_Inner) ? str_Inner : Escape(str_Inner));
                sb_Errors.Append("</INNERERROR>");
            }
            sb_Errors.Append("</ERROR>");
        }
        #endregion

        #region Static builders
        /// <summary>One &lt;ERROR&gt; document for an exception: ERRORCODE EXCEPTION, EXCEPTIONTYPE (the type name upper-cased), MESSAGE, STACKTRACE.</summary>
        public static string PrepareExceptionXML(Exception ExceptionObj)
        {
            StringBuilder sb_Xml = new StringBuilder(200);
            sb_Xml.Append("<ERROR><ERRORCODE>EXCEPTION</ERRORCODE>");
            // A null ExceptionObj throws a NullReferenceException here.
            sb_Xml.AppendFormat("<EXCEPTIONTYPE>{0}</EXCEPTIONTYPE>", ExceptionObj.GetType().Name.ToUpper());
            sb_Xml.AppendFormat("<MESSAGE>{0}</MESSAGE>", Escape(ExceptionObj.Message));
            // StackTrace is null for an exception that was never thrown; Escape turns it into an
            // empty element.
            sb_Xml.AppendFormat("<STACKTRACE>{0}</STACKTRACE>", Escape(ExceptionObj.StackTrace));
            sb_Xml.Append("</ERROR>");
            return sb_Xml.ToString();
        }

        /// <summary>An error collection for a message, or for error XML a callee returned (kept as it is when it is one already).</summary>
        public static string PrepareErrorXML(string ErrorMessageOrXml)
        {
            if (ErrorMessageOrXml == null) ErrorMessageOrXml = string.Empty;
            string str_Trimmed = ErrorMessageOrXml.Trim();
            // A collection passes through trimmed and unchanged, and a bare ERROR element is only
            // wrapped, so callee errors are not nested twice.
            if (str_Trimmed.StartsWith("<ERRORCOLLECTION") && IsXmlFragment(str_Trimmed)) return str_Trimmed;
            if (str_Trimmed.StartsWith("<ERROR>") && IsXmlFragment(str_Trimmed)) return "<ERRORCOLLECTION>" + str_Trimmed + "</ERRORCOLLECTION>";
            ALEngineError obj_Error = new ALEngineError();
            // Other well-formed markup, such as "<X>boom</X>", becomes an INNERERROR under code
            // ERROR. Anything else, including an empty or null input, becomes a single MESSAGE
            // holding the escaped untrimmed text.
            if (str_Trimmed.StartsWith("<") && IsXmlFragment(str_Trimmed))
                obj_Error.Append("ERROR", null, null, null, null, null, str_Trimmed);
            else
                obj_Error.sb_Errors.AppendFormat("<ERROR><ERRORCODE>ERROR</ERRORCODE><MESSAGE>{0}</MESSAGE></ERROR>", Escape(ErrorMessageOrXml));
            return obj_Error.ErrorCollectionXML;
        }
        #endregion

        #region Helpers
        private static string Escape(string str_Value)
        {
            // Null becomes empty, because the encoder returns null and empty input unchanged.
            return ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Value ?? string.Empty);
        }

        private static bool IsXmlFragment(string str_Xml)
        {
            try
            {
                XmlReaderSettings obj_Settings = new XmlReaderSettings();
                // Fragment conformance accepts several top-level elements and bare text, so plain
                // text without markup characters also counts as well-formed.
                obj_Settings.ConformanceLevel = ConformanceLevel.Fragment;
                // A DOCTYPE makes the reader throw an XmlException, so such input is treated as
                // not well-formed.
                obj_Settings.DtdProcessing = DtdProcessing.Prohibit;
                using (XmlReader obj_Reader = XmlReader.Create(new StringReader(str_Xml), obj_Settings))
                {
                    while (obj_Reader.Read()) { }
                }
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        private static string GetFirstMessage(string str_Xml)
        {
            if (string.IsNullOrEmpty(str_Xml)) return null;
            // Text that does not parse is itself the message.
            if (!IsXmlFragment(str_Xml)) return str_Xml;
            XmlDocument obj_Doc = new XmlDocument();
            // The <R> wrapper lets a fragment with several roots load as one document.
            obj_Doc.LoadXml("<R>" + str_Xml + "</R>");
            // With no child element the input was plain text, and that text is the message.
            if (obj_Doc.DocumentElement.SelectSingleNode("*") == null) return obj_Doc.DocumentElement.InnerText;
            // The first ERROR/MESSAGE in document order wins, at any depth; without one the result
            // is null and Append falls back to the error code.
            XmlNode xn_Message = obj_Doc.SelectSingleNode("//ERROR/MESSAGE");
            return xn_Message == null ? null : xn_Message.InnerText;
        }
        #endregion
    }
}
