/*
 * Wraps the shared engine base with session, user, language and tenant values, keeps one error
 * object per instance, pulls a readable message out of error XML, and checks a user ID string
 * against one fixed value.
 */
#region Directives

using System;
using System.IO;
using System.Xml.XPath;
using Welbeza.Services.Common.ALCommon;
using Welbeza.Services.Common.ALCommonExtension;
using Welbeza.Services.Common.ObjectManagerInterface;
using Welbeza.Services.Common.SessionManagerInterface;
using Welbeza.Services.Engines.EngineCommon;




#endregion

namespace Welbeza.Services.Engines.InfrastructureEngine
{
    public class InfrastructureEngine : ALBaseEngine
    {
        public ALEngineError ALEngineErrorObj;
        public InfrastructureEngine()
        {
            // Sets the inherited session fields to empty values here rather than passing them to
            // the base constructor.
            UserID = 0;
            Language = null;
            TenantName = null;
            SessionID = 0;
            ALEngineErrorObj = new ALEngineError();
        }

        public InfrastructureEngine(UInt64 SessionID, UInt64 UserID, string Language, string TenantName): base(SessionID, UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
        }

        public string GetErrorMessage(string ErrorXml)
        {                     
            XPathDocument ErrorOriginalDoc = null;
            XPathNavigator ErrorOriginalNav = null;
           
            try
            {
                ErrorOriginalDoc = new XPathDocument(new StringReader(ErrorXml));
                ErrorOriginalNav = ErrorOriginalDoc.CreateNavigator();

                // Takes the first MESSAGE under any ERROR element, e.g. <ERROR><MESSAGE>Disk
                // full</MESSAGE></ERROR> gives Disk full; well-formed XML without that path
                // returns the input unchanged.
                if (ErrorOriginalNav.SelectSingleNode("//ERROR/MESSAGE") != null)                
                   return ErrorOriginalNav.SelectSingleNode("//ERROR/MESSAGE").Value;
                                    
            }
            catch (Exception ex)
            {
               // Malformed or null input lands here, so the caller gets the exception text instead
               // of an exception.
               return ex.Message;
            }

            return ErrorXml;
        }

        public static bool IsUserAdmin(String UserID)
        {
            // Exact, case-sensitive string match; a null UserID throws.
            if (UserID.Equals("102")) 
                return true;
            return false;
        }
        
    }
}
