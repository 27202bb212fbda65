/*
 * Fronts the session, registration, object-ID numbering and object-model layers for one tenant.
 * Most public methods return null on success or an error XML string. The only instance context is
 * the user id, session id, language and tenant set by a constructor. Each call builds fresh
 * SessionManagerInterfaceClass or OMInterface objects from that context. Object-model work follows
 * one pattern: build a SEARCH XML or an OperationQueue of Operations, hand it to OMInterface, then
 * read the returned XML with XPath. Connect and RegisterUserAndStampNotification send mail through
 * StampNotification. The object-ID series methods share GenerateObjectSeriesNextID and the private
 * create and update helpers.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Welbeza;
using Welbeza.Diagnostic;
using Welbeza.WebServices.ALTMSWS;
using Welbeza.Framework;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.WebServices.WelbezaSearchWS;
using System.Configuration;

namespace Welbeza.Services.Engines.InfrastructureEngine
{
    /// <summary>
    /// Each instance is bound to one UserID, SessionID, Language and TenantName. Nearly every
    /// method passes these four values on to the session, object-model, type and notification
    /// objects it creates. A different tenant or user context therefore needs its own instance,
    /// apart from ImpersonateUser and the static methods, which take their tenant from arguments.
    /// </summary>
    public class InfrastructureEngineClass : InfrastructureEngine
    {
        /// <summary>
        /// Instance-level queue, operation and interface slots. CopyEntityInstance assigns and uses
        /// all three. GetNextID, CreateUpdateEntityInstances and the other entity helpers declare
        /// locals with the same names, which hide these fields, so those methods never read or
        /// change this shared state.
        /// </summary>
        private OperationQueue OMQueueObj = null;
        private Operation OperObj = null;
        private OMInterface OMIObj = null;
        private StringDictionary strdict_AdditionalInfo = new StringDictionary();
        #region Enum

        /// <summary>
        /// The ToString() name of each value is the error code handed to ALEngineError.AppendError,
        /// so renaming a value changes the code callers receive. RegisterUserAndStampNotification
        /// maps session-layer codes onto the first three values. StampNotification reports every
        /// failure with the fourth.
        /// </summary>
        private enum InfrastructureEngineErrorCodes
        {
            UGM_USERREGISTRATIONFAILED_SHARED,
            UGM_LOGINNAMEALREADYINUSE_SHARED,
            UGM_GETUSERDETAILSFAILED_SHARED,
            UGM_STAMPNOTIFICATIONFAILED_SHARED
        }

        #endregion

        #region constructors

        /// <summary>
        /// Empty context: user and session 0, no language and no tenant. Methods that build paths
        /// or objects from TenantName, such as InvalidateOMCache, fail into their catch until a
        /// tenant is known.
        /// </summary>
        public InfrastructureEngineClass()
        {
            this.UserID = 0;
            this.Language = null;
            this.TenantName = null;
            this.SessionID = 0;
        }
        /// <summary>
        /// The four values are stored as given and reused, unchanged, by every later call on this
        /// object. Only Connect, SignOut, ChangePassword and ImpersonateUser override some of them
        /// with their own arguments for a single call.
        /// </summary>
        public InfrastructureEngineClass(ulong SessionID, ulong UserID, string Language, string TenantName)
        {
            this.UserID = UserID;
            this.Language = Language;
            this.TenantName = TenantName;
            this.SessionID = SessionID;
        }

        #endregion




        #region "métodos públicos"
        /// <summary>
        /// Method to connect a user to the tenant
        /// </summary>
        /// <returns>string</returns>

        public string Connect(string LoginName, String UserPassword, string IPAddress, string Mode, string CallerIdentity, ref ulong SessionID, ref string UserInfoXML)
        {
            // Authenticates through the session manager. Only when authentication fails because
            // the account is locked does it go on to read the tenant's lockout settings and the
            // user's record, then send lockout notifications. Either way the authentication error
            // XML is returned, so a locked user still sees the login failure after the mails go
            // out.
            try
            {

                string str_ErrXml = null;
                string str_BusinessEvent = null;
                XmlDocument objXmlDocument_UserDetailsCollection = new XmlDocument();
                XPathDocument objXPathDocUser;
                XPathNavigator objXPathNavigatorUser;

                string sAdminSendEmailFlag = null;
                string sUserSendEmailFlag = null;
                string sAdminEmailAddress = null;
                string sUserEmailId = null;
                string sFirstName = null;
                string sLastName = null;
                string sAutoUnlockHours = null;
                string sLoginFailureCount = null;
                string sRecipientId = null;
                bool bImmediateUnlock = false;
                int iAutoUnlockHours = 0;
                int iLoginFailueCount = 0;

                bool bIsAccountLocked = false;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                // The session manager is built with the caller's incoming SessionID.
                // AuthenticateUser then fills SessionID, UserInfoXML and the lock flag through its
                // ref arguments, so the caller reads the new session from the same variables.
                objSessionInterfaceClass = new SessionManagerInterfaceClass(SessionID, this.UserID, this.Language, this.TenantName);
                str_ErrXml = objSessionInterfaceClass.AuthenticateUser(LoginName, UserPassword, IPAddress, Mode, CallerIdentity,
                                                                       ref SessionID, ref UserInfoXML, ref bIsAccountLocked);

                // A null or empty result means the login succeeded, and all of the lockout
                // handling below is skipped.
                if (!string.IsNullOrEmpty(str_ErrXml)) //error.
                {
                    //if account is locked
                    if (bIsAccountLocked)
                    {
                        ALCommon objALCommon = new ALCommon();

                        // All four tenant settings arrive as strings. LOGINFAILURECOUNT is
                        // forwarded as text into the mail body. The two NOTIFY flags are compared
                        // to "True" ignoring case, so "TRUE" and "true" both enable a mail.
                        objALCommon.GetTenantSetting(this.TenantName, "LOGINFAILURECOUNT", out sLoginFailureCount);
                        objALCommon.GetTenantSetting(this.TenantName, "NOTIFYADMIN", out sAdminSendEmailFlag);
                        objALCommon.GetTenantSetting(this.TenantName, "NOTIFYUSER", out sUserSendEmailFlag);
                        objALCommon.GetTenantSetting(this.TenantName, "AUTOUNLOCKHOURS", out sAutoUnlockHours);

                        // Convert.ToInt32 turns a null setting into 0, which selects the user-only
                        // branch below. A non-numeric setting throws, and the catch then returns
                        // exception XML instead of the login error.
                        iAutoUnlockHours = Convert.ToInt32(sAutoUnlockHours);

                        // Looks up the locked user by login name. An empty result skips all mail
                        // and leaves only the authentication error to be returned.
                        GetUserXml(LoginName, out str_BusinessEvent);

                        if (!string.IsNullOrEmpty(str_BusinessEvent))
                        {
                            objXmlDocument_UserDetailsCollection.LoadXml(str_BusinessEvent);
                            objXPathDocUser = new XPathDocument(new StringReader(str_BusinessEvent));
                            objXPathNavigatorUser = objXPathDocUser.CreateNavigator();
                            // Each of these lookups reads .Value directly. A record without
                            // LOGINFAILURECOUNT, FIRSTNAME or LASTNAME therefore makes
                            // SelectSingleNode return null and the read throw into the catch.
                            iLoginFailueCount = Convert.ToInt32(objXPathNavigatorUser.SelectSingleNode("USERCOLLECTION/USER/LOGINFAILURECOUNT").Value);
                            sFirstName = objXPathNavigatorUser.SelectSingleNode("USERCOLLECTION/USER/FIRSTNAME").Value;
                            sLastName = objXPathNavigatorUser.SelectSingleNode("USERCOLLECTION/USER/LASTNAME").Value;

                            // AUTOUNLOCKHOURS above zero sends an admin mail and a user mail, each
                            // only when its NOTIFY flag is set, both with IMMEDIATEUNLOCK "FALSE".
                            // Exactly zero sends only the user mail, with IMMEDIATEUNLOCK "TRUE".
                            // A negative value sends nothing.
                            if (iAutoUnlockHours > 0)
                            {

                                if (string.Compare(sAdminSendEmailFlag, "True", true) == 0)
                                {
                                    // The admin mail is addressed to the literal recipient id
                                    // "102" with bIsRecipientAdmin true. No unlock hours are
                                    // passed, so its AUTOUNLOCKHOURS element renders empty.
                                    sendMail("102", sAdminEmailAddress, LoginName, sFirstName, sLastName, null, sLoginFailureCount, false, true);
                                }
                                if (string.Compare(sUserSendEmailFlag, "True", true) == 0)
                                {
                                    // The user's own USERID has to be read now. The next lines
                                    // reload the same XmlDocument with the ADMIN record, after
                                    // which this value could no longer be read from it.
                                    sRecipientId = objXmlDocument_UserDetailsCollection.SelectSingleNode("USERCOLLECTION/USER/USERID").InnerText;
                                    // The ADMIN account's EMAILID is fetched for the user's mail.
                                    // If that lookup returns nothing, the address stays null and
                                    // renders as an empty ADMINEMAIL element.
                                    GetUserXml("ADMIN", out str_BusinessEvent);
                                    if (!string.IsNullOrEmpty(str_BusinessEvent))
                                    {
                                        objXmlDocument_UserDetailsCollection.LoadXml(str_BusinessEvent);
                                        sAdminEmailAddress = objXmlDocument_UserDetailsCollection.SelectSingleNode("USERCOLLECTION/USER/EMAILID").InnerText;
                                    }
                                    sendMail(sRecipientId, sAdminEmailAddress, LoginName, sFirstName, sLastName, sAutoUnlockHours, sLoginFailureCount, false, false);
                                }
                            }
                            else if (iAutoUnlockHours == 0 && string.Compare(sUserSendEmailFlag, "True", true) == 0)
                            {
                                sRecipientId = objXmlDocument_UserDetailsCollection.SelectSingleNode("USERCOLLECTION/USER/USERID").InnerText;
                                GetUserXml("ADMIN", out str_BusinessEvent);
                                if (!string.IsNullOrEmpty(str_BusinessEvent))
                                {
                                    objXmlDocument_UserDetailsCollection.LoadXml(str_BusinessEvent);
                                    sAdminEmailAddress = objXmlDocument_UserDetailsCollection.SelectSingleNode("USERCOLLECTION/USER/EMAILID").InnerText;
                                }
                                sendMail(sRecipientId, sAdminEmailAddress, LoginName, sFirstName, sLastName, sAutoUnlockHours, sLoginFailureCount, true, false);
                            }
                        }
                    }

                }

                // null on success. Otherwise this is the session manager's error XML unchanged,
                // whatever mail was or was not sent.
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                // Any exception in the method is logged as three trace lines and returned as
                // exception XML. This includes XML loading, XPath reads and number conversion in
                // the lockout branch.
                ExceptionTracing.TraceLog("Begin Exception in Connect", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in Connect", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }

        }
        /// <summary>
        /// Builds the SUBJECT and MESSAGE XML fragments for the lockout notification and stamps it
        /// for one recipient. It returns nothing, and failures are only logged, so a mail problem
        /// never changes what Connect returns.
        /// </summary>
        private void sendMail(string strRecipientId, string strAdminEmailAddress, string LoginName, string strFirstName, string strLastName, string strAutoUnlockHours, string strLoginFailureCount, bool bImmediateUnlock, bool bIsRecipientAdmin)
        {
            String str_ErrXml = null;
            StringBuilder strSubject = new StringBuilder(50);
            StringBuilder strMessage = new StringBuilder(100);

            // IsUnlock is always "FALSE". Boolean.FalseString.ToUpper() yields that text, matching
            // the upper-case form of the two bool attributes below.
            strSubject.AppendFormat("<SUBJECT IsUnlock=\"{0}\"><LOGINNAME>{1}</LOGINNAME></SUBJECT>", Boolean.FalseString.ToUpper(), LoginName);
            // bool.ToString().ToUpper() gives "TRUE" or "FALSE". The admin call from Connect
            // therefore produces IsAdmin="TRUE" IMMEDIATEUNLOCK="FALSE" IsUnlock="FALSE".
            strMessage.AppendFormat("<MESSAGE IsAdmin=\"{0}\" IMMEDIATEUNLOCK=\"{1}\" IsUnlock=\"{2}\">", bIsRecipientAdmin.ToString().ToUpper(), bImmediateUnlock.ToString().ToUpper(), Boolean.FalseString.ToUpper());
            // AppendFormat renders a null argument as empty text. For example, the admin call
            // passes a null strAutoUnlockHours and so produces
            // <AUTOUNLOCKHOURS></AUTOUNLOCKHOURS>.
            strMessage.AppendFormat(@" <LOGINNAME>{0}</LOGINNAME>
                                    <AUTOUNLOCKHOURS>{1}</AUTOUNLOCKHOURS>
                                    <FAILEDATTEMPTCOUNT>{2}</FAILEDATTEMPTCOUNT>
                                    <ADMINEMAIL>{3}</ADMINEMAIL>
                                    <FIRSTNAME>{4}</FIRSTNAME>
                                    <LASTNAME>{5}</LASTNAME>", LoginName, strAutoUnlockHours, strLoginFailureCount, strAdminEmailAddress, strFirstName, strLastName);
            strMessage.AppendFormat("</MESSAGE>");
            // Notification type "7451" is sent with no link, NORMAL priority, no sender id and no
            // read receipt. The recipient is a single user, not a group.
            str_ErrXml = StampNotification("7451", strMessage.ToString(), strSubject.ToString(), null, null, PriorityType.NORMAL, null, strRecipientId, false, false);
            // StampNotification returns null on success. Any other value is written to the tenant
            // error log and then dropped.
            if (str_ErrXml != null)
            {
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
            }
        }

        /// <summary>Get User Xml</summary>
        /// <param name="strLoginName">a string containing Login Name</param>
        private void GetUserXml(string strLoginName, out string OutputXml)
        {

            // Reads one USER record by login name through OMInterface, with the search's
            // authorization check turned off. The record comes back as USERCOLLECTION/USER XML in
            // OutputXml.
            String str_ErrXml = null;
            // OutputXml starts as null, so callers can test it with IsNullOrEmpty. Errors from the
            // search are logged, never returned.
            OutputXml = null;
            StringBuilder objStrBldr_SearchData = null;
            OMInterface objOMInt_User = null;

            objStrBldr_SearchData = new StringBuilder(200);
            // Both the interface and the SESSIONINFO element use the fixed user id 102 rather than
            // this.UserID. The lookup therefore does not depend on whichever user this engine was
            // built for, which matters in Connect where no session exists yet.
            objOMInt_User = new OMInterface((ulong)102, this.Language, this.TenantName);

            // The login name filter has ISCASESENSITIVE False. "ADMIN", as passed by Connect,
            // therefore matches a stored login of any casing. The tenant and language come from
            // this instance.
            objStrBldr_SearchData.AppendFormat(@"<SEARCH>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <TARGETOBJECT>USER</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='102'/>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>LOGINFAILURECOUNT</FIELDNAME>
                                                    <ALIAS>LOGINFAILURECOUNT</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ACCOUNTLOCKEDDATE</FIELDNAME>
                                                    <ALIAS>ACCOUNTLOCKEDDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>EMAILID</FIELDNAME>
                                                    <ALIAS>EMAILID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>FIRSTNAME</FIELDNAME>
                                                    <ALIAS>FIRSTNAME</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>LASTNAME</FIELDNAME>
                                                    <ALIAS>LASTNAME</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>LOGINNAME</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <FILTERID>1</FILTERID>
                                                </FILTER>
                                            </FILTERLIST>
                                        </TARGETENTITY>
                                    </SEARCH>", this.Language, this.TenantName, strLoginName);
            str_ErrXml = objOMInt_User.GetHierarchialData(objStrBldr_SearchData.ToString(), ref OutputXml);

            // A failed search goes only to the tenant error log. The caller is not told, apart
            // from what OutputXml holds.
            if (str_ErrXml != null)
            {
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
            }
        }

        /// <summary>Get User Xml By User ID</summary>
        /// <param name="USERID">a string containing User ID</param>
        private void GetUserXmlByID(string USERID, out string OutputXml)
        {

            // Same lookup pattern as GetUserXml, including the fixed user id 102, but filtered on
            // USERID and selecting name, login, e-mail and status fields.
            // ProcessChangeXMLForRelationship uses it to build a user's display text.
            String str_ErrXml = null;
            OutputXml = null;
            StringBuilder objStrBldr_SearchData = null;
            OMInterface objOMInt_User = null;

            objStrBldr_SearchData = new StringBuilder(200);
            objOMInt_User = new OMInterface((ulong)102, this.Language, this.TenantName);

            objStrBldr_SearchData.AppendFormat(@"<SEARCH>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <TARGETOBJECT>USER</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='102'/>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>EMAILID</FIELDNAME>
                                                    <ALIAS>EMAILID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>FIRSTNAME</FIELDNAME>
                                                    <ALIAS>FIRSTNAME</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
					                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
					                                <ALIAS>MIDDLEINITIAL</ALIAS>
				                                 </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>LASTNAME</FIELDNAME>
                                                    <ALIAS>LASTNAME</ALIAS>
                                                </EXPRESSION>
                                                 <EXPRESSION>
                                                    <FIELDNAME>LOGINNAME</FIELDNAME>
                                                    <ALIAS>LOGINNAME</ALIAS>
                                                </EXPRESSION>   
                                                <EXPRESSION>
					                                <FIELDNAME>EMAILID</FIELDNAME>
					                                <ALIAS>EMAILID</ALIAS>
				                                </EXPRESSION>
                                                <EXPRESSION>
					                                <FIELDNAME>STATUS</FIELDNAME>
					                                <ALIAS>STATUS</ALIAS>
				                                </EXPRESSION>     
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>USERID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <FILTERID>1</FILTERID>
                                                </FILTER>
                                            </FILTERLIST>
                                        </TARGETENTITY>
                                    </SEARCH>", this.Language, this.TenantName, USERID);
            // Errors are logged and swallowed, as in GetUserXml.
            str_ErrXml = objOMInt_User.GetHierarchialData(objStrBldr_SearchData.ToString(), ref OutputXml);

            if (str_ErrXml != null)
            {
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
            }
        }

        /// <summary>
        /// Method to check whether a user session is valid or not.
        /// SessionsId, UserId, Knowns as tenant, current language are 
        /// taken from constructor of def class
        /// </summary>
        /// <param name="bool IsValid">An boolean variable, IsValid which should have its value as 
        /// true if the session is valid and false if session is invalid</param>
        /// <returns>string </returns>
        public string IsSessionValid(ref bool IsValid)
        {
            // Checks the session stored in this instance, not one passed in, and sets IsValid
            // through the ref argument. ChangePassword shows how to read the result: a null return
            // with IsValid false means an invalid session, while a non-null return means the check
            // itself failed.
            try
            {
                string str_ErrXml = null;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                objSessionInterfaceClass = new SessionManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                str_ErrXml = objSessionInterfaceClass.IsSessionValid(ref IsValid);
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in IsSessionValid", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in IsSessionValid", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>
        /// Method to signout a user
        /// </summary>
        /// <param name="ulong SessionID"></param>
        /// <returns>string</returns>
        public string SignOut(ulong SessionID)
        {
            // The SessionID argument, not this.SessionID, is both given to the session manager and
            // signed out. The user passed along is always this.UserID.
            try
            {
                string str_ErrXml = null;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                objSessionInterfaceClass = new SessionManagerInterfaceClass(SessionID, this.UserID, this.Language, this.TenantName);
                str_ErrXml = objSessionInterfaceClass.SignOut(this.UserID, SessionID);

                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in SignOut", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in SignOut", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>
        /// Passes the registration XML to the session manager unchanged.
        /// RegisterUserAndStampNotification calls this first and maps the ERRORCODE values it
        /// returns onto this class's own codes.
        /// </summary>
        public string RegisterUser(String InputXML)
        {
            try
            {
                string str_ErrXml = null;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                objSessionInterfaceClass = new SessionManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                str_ErrXml = objSessionInterfaceClass.RegisterUser(InputXML);
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in RegisterUser", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in RegisterUser", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }

        }

        /// <summary>
        ///   Method to get the Password for the Email Id
        /// </summary>
        /// <param name="string EmailId"></param>
        /// <param name="string UserPassword"></param>
        /// <returns>string</returns>
        public string GetUserPassword(String EmailID, ref string UserPassword)
        {
            // Delegates the lookup by e-mail id to the session manager, which fills UserPassword
            // through the ref argument. The return value carries only an error.
            try
            {
                string str_ErrXml = null;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                objSessionInterfaceClass = new SessionManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                str_ErrXml = objSessionInterfaceClass.GetUserPassword(EmailID, ref UserPassword);
                return str_ErrXml;
            }
            catch (Exception Ex)
            {

                ExceptionTracing.TraceLog("Begin Exception in GetUserPassword", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in GetUserPassword", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>Method to change the password</summary>
        /// <param name="UserID"></param>
        /// <param name="SessionID"></param>
        /// <param name="OldPassword"></param>
        /// <param name="NewPassword"></param>
        /// <returns></returns>
        public string ChangePassword(ulong UserID, ulong SessionID, String OldPassword, String NewPassword)
        {
            // Validates the given session before changing the password. It uses the UserID and
            // SessionID arguments, not the instance's own, for both the check and the change.
            try
            {
                string str_ErrXml = null;
                bool bIsValid = false;
                string str_Output = null;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                objSessionInterfaceClass = new SessionManagerInterfaceClass(SessionID, UserID, this.Language, this.TenantName);
                str_ErrXml = objSessionInterfaceClass.IsSessionValid(ref bIsValid);

                // A non-null error from the validity check is returned as is, and no change is
                // attempted.
                if (str_ErrXml == null)
                {
                    if (bIsValid)
                    {
                        str_ErrXml = objSessionInterfaceClass.ChangePassword(UserID, OldPassword, NewPassword);
                    }
                    else
                    {
                        ExceptionTracing.TraceLog("Begin Exception in ChangePassword", "TMSEngine", this.TenantName, DateTime.Now);
                        ExceptionTracing.TraceLog("Session Invalid", "InfrastructureEngine", this.TenantName, DateTime.Now);
                        ExceptionTracing.TraceLog("End Exception in ChangePassword", "InfrastructureEngine", this.TenantName, DateTime.Now);
                        // A check that succeeded but reported an invalid session becomes a
                        // "Session Invalid" error XML, and the password is left as it was.
                        return ALEngineError.PrepareErrorXML("Session Invalid");
                    }
                }
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in ChangePassword", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in ChangePassword", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>Method to Get password policies</summary>
        /// <param name="OutputXML"></param>
        /// <returns></returns>
        public string GetPasswordPolicies(ref string OutputXML)
        {
            try
            {
                string str_ErrXml = null;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                // The policies come back through the ref OutputXML. The return value is only the
                // session manager's error, if any.
                objSessionInterfaceClass = new SessionManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                str_ErrXml = objSessionInterfaceClass.GetPasswordPolicies(ref OutputXML);
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in GetPasswordPolicies", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in GetPasswordPolicies", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>
        ///  Impersonate User 
        /// </summary>
        /// <param name="LoginName"></param>
        /// <param name="TenantName"></param>
        /// <param name="ImpersonationToken"></param>
        /// <param name="IPAddress"></param>
        /// <param name="Mode"></param>
        /// <param name="CallerIdentity"></param>
        /// <param name="SessionID"></param>
        /// <param name="UserXML"></param>
        /// <returns>string</returns>

        public string ImpersonateUser(String LoginName, String TenantName, String ImpersonationToken, String IPAddress, String Mode,
                                      String CallerIdentity, ref ulong SessionID, ref String UserXML)
        {
            try
            {
                string str_ErrXml = null;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                // Session id 0 and the TenantName parameter, not this.TenantName, are used. One
                // engine instance can therefore open an impersonated session in any tenant. The
                // new session id and user XML come back by ref.
                objSessionInterfaceClass = new SessionManagerInterfaceClass(0, this.UserID, this.Language, TenantName);
                str_ErrXml = objSessionInterfaceClass.ImpersonateUser(LoginName, TenantName, ImpersonationToken, IPAddress, Mode,
                                                                      CallerIdentity, ref SessionID, ref UserXML);

                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                // The catch logs under the parameter's tenant, matching the tenant the call worked
                // on.
                ExceptionTracing.TraceLog("Begin Exception in ImpersonateUser", "InfrastructureEngine", TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in ImpersonateUser", "InfrastructureEngine", TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>
        /// System Connect 
        /// </summary>
        /// <param name="SystemUserLoginName"></param>
        /// <param name="SystemUserPassword"></param>
        /// <param name="ImpersonationToken"></param>
        ///<returns>string</returns>

        public string SystemConnect(String SystemUserLoginName, String SystemUserPassword, ref String ImpersonationToken)
        {
            try
            {
                string str_ErrXml = null;
                SessionManagerInterfaceClass objSessionInterfaceClass = null;

                // Built with session 0 and user 0, so it runs with no caller session at all. The
                // token is filled by ref for the caller.
                objSessionInterfaceClass = new SessionManagerInterfaceClass(0, 0, this.Language, this.TenantName);
                str_ErrXml = objSessionInterfaceClass.SystemConnect(SystemUserLoginName, SystemUserPassword, ref ImpersonationToken);

                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in SystemConnect", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in SystemConnect", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>
        /// Does not delete any cached data. It overwrites up to four per-tenant marker files in the
        /// installation's OMCACHE folder with the current time, and only files that already exist
        /// are written. Missing marker files are not created.
        /// </summary>
        public string InvalidateOMCache()
        {
            string str_ErrXml;
            string str_OMCacheFolder;

            try
            {

                str_ErrXml = null;
                str_OMCacheFolder = null;
                // lock(this) only serializes calls made on this one engine instance. Separate
                // instances writing the same files are not coordinated by it.
                lock (this)
                {

                    // A missing OMCACHE folder is not an error. Nothing is written and null is
                    // returned.
                    str_OMCacheFolder = Path.Combine(ALCommon.GetInstallationDir(), "OMCACHE");
                    if (Directory.Exists(str_OMCacheFolder) == true)
                    {

                        // File names are upper-cased: tenant "acme" gives
                        // OMCACHE\ACME_ALOM_SCHEMA.txt. The next three use the _ALOM_ENTITYTYPE,
                        // _ALOM_FACETTYPE and _ALOM_RELATIONSHIPTYPES suffixes in the same way.
                        string str_SchemaFile = Path.Combine(str_OMCacheFolder, (this.TenantName.ToUpper()
                                    + "_ALOM_SCHEMA").ToUpper() + ".txt");
                        if (File.Exists(str_SchemaFile))
                        {
                            File.WriteAllText(str_SchemaFile, DateTime.Now.ToString());
                        }


                        str_SchemaFile = Path.Combine(str_OMCacheFolder, (this.TenantName.ToUpper()
                                + "_ALOM_ENTITYTYPE").ToUpper() + ".txt");
                        if (File.Exists(str_SchemaFile))
                        {
                            File.WriteAllText(str_SchemaFile, DateTime.Now.ToString());
                        }


                        str_SchemaFile = Path.Combine(str_OMCacheFolder, (this.TenantName.ToUpper()
                                + "_ALOM_FACETTYPE").ToUpper() + ".txt");
                        if (File.Exists(str_SchemaFile))
                        {
                            File.WriteAllText(str_SchemaFile, DateTime.Now.ToString());
                        }

                        str_SchemaFile = Path.Combine(str_OMCacheFolder, (this.TenantName.ToUpper()
                                + "_ALOM_RELATIONSHIPTYPES").ToUpper() + ".txt");
                        if (File.Exists(str_SchemaFile))
                        {
                            File.WriteAllText(str_SchemaFile, DateTime.Now.ToString());
                        }
                    }
                }

                return str_ErrXml;

            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Invalidation of OM Cache", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("Begin Invalidation of OM Cache", "InfrastructureEngine", this.TenantName, DateTime.Now);
                // Unlike most methods here, a failure returns the bare exception message, not
                // error XML, so a caller cannot parse it as an error collection.
                return Ex.Message;
            }
        }

        /// <summary>Method to get next ID</summary>
        /// <param name="NextID"></param>
        /// <returns></returns>
        public string GetNextID(ref ulong NextID)
        {
            // Returns the counter of the "Default" NEXTID series and stores the counter plus one.
            // When the stored value starts at 41, consecutive successful calls return 41, 42 and
            // 43.
            string str_ErrXml = null;
            // These locals hide the fields of the same names, so this method leaves the instance
            // fields untouched.
            OMInterface OMIObj = null;
            OperationQueue OMQueueObj = null;
            Operation OperObj = null;
            StringBuilder sb_InputXML = null;
            StringBuilder sb_QueryFrame = null;
            string str_OutputXML = null;
            XPathDocument objXPathDocUser = null;
            XPathNavigator objXPathNavigatorUser = null;
            XPathNavigator objNextIDNode = null;
            XPathNavigator objNextIDPK = null;
            ulong ulng_NewID = 0;
            string str_ExternalOutPutXML = null;

            try
            {
                sb_InputXML = new StringBuilder();
                sb_QueryFrame = new StringBuilder();
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                OMQueueObj = new OperationQueue(true);
                // Authorization is off, the series name "Default" is matched ignoring case, and
                // the session info carries this instance's language, tenant and user.
                sb_InputXML.AppendFormat(@"<SEARCH>
                                           <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETOBJECT>NEXTID</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>NEXTID</FIELDNAME>
                                                        <ALIAS>NEXTID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>NEXTIDPK</FIELDNAME>
                                                        <ALIAS>NEXTIDPK</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>OBJECTIDSERIESNAME</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>Default</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <FILTERID>1</FILTERID>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </TARGETENTITY>
                                        </SEARCH>", this.Language, this.TenantName, this.UserID);
                str_ErrXml = OMIObj.GetHierarchialData(sb_InputXML.ToString(), ref str_OutputXML);
                // A failed read returns before NextID is assigned, so the caller's variable keeps
                // its previous value.
                if (str_ErrXml != null)
                {
                    return str_ErrXml;
                }
                objXPathDocUser = new XPathDocument(new StringReader(str_OutputXML));
                objXPathNavigatorUser = objXPathDocUser.CreateNavigator();

                // "//NEXTID/NEXTID" selects the counter element inside the record element that
                // shares its name. If no record exists the node is null, and reading InnerXml
                // throws into the catch.
                objNextIDNode = objXPathNavigatorUser.SelectSingleNode("//NEXTID/NEXTID");
                objNextIDPK = objXPathNavigatorUser.SelectSingleNode("//NEXTID/NEXTIDPK");
                // Convert.ToUInt64 throws on negative or non-numeric text, and the catch turns
                // that into exception XML.
                NextID = Convert.ToUInt64(objNextIDNode.InnerXml);
                ulng_NewID = NextID + 1;
                // The update carries only the new counter and the record's key. For example,
                // stored 41 with key K gives
                // <NEXTID><NEXTID>42</NEXTID><NEXTIDPK>K</NEXTIDPK></NEXTID>.
                sb_QueryFrame.AppendFormat(@"<NEXTID>
                                                <NEXTID>{0}</NEXTID>
                                                <NEXTIDPK>{1}</NEXTIDPK>
                                             </NEXTID>", ulng_NewID.ToString(), objNextIDPK.InnerXml);
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", sb_QueryFrame.ToString());
                OMQueueObj.AddOperation(OperObj);
                str_ExternalOutPutXML = OMQueueObj.Xml;
                str_ErrXml = OMIObj.Execute(ref str_ExternalOutPutXML);

                if (str_ErrXml != null)
                {
                    // When Execute reports an error, NextID is set back to 0 and that error is
                    // returned.
                    NextID = 0;
                }

                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in GetNextID", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in GetNextID", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>Method to Get All Tenants from the configuration file</summary>
        /// <param name="TenantListXml"></param>
        /// <returns></returns>
        public static string GetAllTenants(ref string TenantListXml)
        {
            // Static, so no tenant context is needed. It loads Welbeza.xml from the configuration
            // XML path and hands back the TenantList element's outer XML.
            try
            {
                string str_InstallationDir;
                str_InstallationDir = ALCommon.GetInstallationDir();
                StringBuilder objSB_ConfigFileFullPath = new StringBuilder();
                // The file name is appended directly, so GetConfigurationXMLPath must return a
                // path that already ends in a separator.
                objSB_ConfigFileFullPath.AppendFormat("{0}Welbeza.xml", ALCommon.GetConfigurationXMLPath());

                XmlDocument objXmlDocument_TenantList = new XmlDocument();
                objXmlDocument_TenantList.Load(objSB_ConfigFileFullPath.ToString());

                XmlNode objTenantListNode = objXmlDocument_TenantList.SelectSingleNode("Welbeza/TenantList");

                //If TenantList element is not present, we should return back so that caller will not have nullreference exception
                if (objTenantListNode != null)
                    TenantListXml = objTenantListNode.OuterXml;

                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }

        /// <summary>Method to Return Configuration XML of the Tenant</summary>
        /// <param name="TenantXml"></param>
        /// <returns></returns>
        public static string GetTenantXml(string TenantName, ref string TenantXml)
        {
            // Loads the tenant's own configuration file and returns its root element. XPath names
            // are case-sensitive, so both "Configuration" and "CONFIGURATION" are tried.
            try
            {
                string str_InstallationDir;
                str_InstallationDir = ALCommon.GetInstallationDir();

                StringBuilder objSB_ConfigFileFullPath = new StringBuilder();
                objSB_ConfigFileFullPath.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantName));

                XmlDocument objXmlDocument_TenantConfig = new XmlDocument();
                objXmlDocument_TenantConfig.Load(objSB_ConfigFileFullPath.ToString());

                XmlNode objTenantConfigNode = objXmlDocument_TenantConfig.SelectSingleNode("Configuration");
                if (objTenantConfigNode == null) objTenantConfigNode = objXmlDocument_TenantConfig.SelectSingleNode("CONFIGURATION");
                // With neither root element present, TenantXml is left unchanged and null is
                // returned.
                if (objTenantConfigNode != null)
                    TenantXml = objTenantConfigNode.OuterXml;

                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }

        #region corona

        /// <summary>
        /// Method to set Series Name
        /// </summary>
        /// <param name="ref string InputXML "></param>
        /// <returns></returns>
        public string SetObjectIDSeries(ref string InputXML)
        {
            // Creates or updates object-ID series from a NEXTIDCOLLECTION of NEXTID entries, one
            // entry at a time. The first failing entry stops the loop. Entries already handled
            // stay stored, because each create or update runs in its own queue and Execute call.
            string str_ErrXml = null;
            string str_OutputXML = null;
            string str_ObjectIDSeriesName = null;
            string str_ObjectIDSeriesNameFromDB = null;
            string str_NextIDPK = null;
            string str_NextIDPKFromDB = null;
            XPathDocument objXPathDocObjectIDInputXML = null;
            XPathNavigator objXPathNavigatorInputXML_ROOT = null;
            XPathNavigator objXPathNavigatorInputXML_ObjectIDNode = null;
            XPathNavigator objXPathNavigatorInputXML_SeriesNameNode = null;
            XPathNavigator objXPathNavigatorInputXML_PrimaryKeyValueNode = null;
            XPathNodeIterator objXPathNodeIterator_NextIDObjects = null;
            OMInterface OMIObj = null;
            StringBuilder sb_QueryFrame = null;
            ALEngineError ErrObj = null;
            // Input limits: MAXVALUE may not exceed 1,000,000,000 and MAXNOOFDIGITS may not exceed
            // 10. The digit cap keeps the all-nines upper bound built in
            // GenerateObjectSeriesNextID well inside the Int64 range.
            long lng_MaxValueSupported = 1000000000L;
            int int_MaxNoOfDigits = 10;

            XPathDocument objXPathDocNextIDSearchOutputXML = null;
            XPathNavigator objXPathNavigatorNextIDSearchOutputXML_ROOT = null;

            try
            {
                // The document is parsed once from the original InputXML. Overwriting InputXML
                // inside the loop therefore does not change which entries are visited.
                objXPathDocObjectIDInputXML = new XPathDocument(new StringReader(InputXML));
                sb_QueryFrame = new StringBuilder(100);
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrObj = new ALEngineError();

                objXPathNavigatorInputXML_ROOT = objXPathDocObjectIDInputXML.CreateNavigator();
                if (objXPathNavigatorInputXML_ROOT != null)
                {
                    // Selecting all the Nextid nodes in the InputXML
                    objXPathNodeIterator_NextIDObjects = objXPathNavigatorInputXML_ROOT.Select("NEXTIDCOLLECTION/NEXTID");
                    // An empty collection visits nothing, and the method returns null.
                    foreach (XPathNavigator objXPathNavigatorInputXML_ObjectIDNode_CURRENT in objXPathNodeIterator_NextIDObjects)
                    {
                        // Per-entry values are cleared so one entry's key cannot carry over into
                        // the next.
                        str_ObjectIDSeriesName = null; str_NextIDPK = null; str_NextIDPKFromDB = null;
                        objXPathNavigatorInputXML_SeriesNameNode = objXPathNavigatorInputXML_ObjectIDNode_CURRENT.SelectSingleNode("OBJECTIDSERIESNAME");
                        if (objXPathNavigatorInputXML_SeriesNameNode != null)
                        {
                            str_ObjectIDSeriesName = objXPathNavigatorInputXML_SeriesNameNode.InnerXml.ToString();
                        }

                        // The series-name navigator and str_OutputXML are reused as scratch space
                        // for reading MAXVALUE and MAXNOOFDIGITS.
                        objXPathNavigatorInputXML_SeriesNameNode = objXPathNavigatorInputXML_ObjectIDNode_CURRENT.SelectSingleNode("MAXVALUE");
                        if (objXPathNavigatorInputXML_SeriesNameNode != null)
                        {
                            str_OutputXML = objXPathNavigatorInputXML_SeriesNameNode.InnerXml.ToString();
                            if (!string.IsNullOrEmpty(str_OutputXML))
                            {
                                // For example, MAXVALUE 2000000000 is rejected with
                                // ERR_Common_INFRASTRUCTUREENGINE_MAXVALUE_EXCEED_ERROR.
                                // Non-numeric text throws from Convert.ToInt64 and ends in the
                                // catch.
                                if (Convert.ToInt64(str_OutputXML) > lng_MaxValueSupported)
                                {
                                    ErrObj = new ALEngineError();
                                    ErrObj.AppendError("ERR_Common_INFRASTRUCTUREENGINE_MAXVALUE_EXCEED_ERROR",
                                       this.GetType().ToString(), "SetObjectIDSeries", null, str_ErrXml);
                                    str_ErrXml = ErrObj.ErrorCollectionXML;
                                    return str_ErrXml;
                                }
                            }
                        }

                        objXPathNavigatorInputXML_SeriesNameNode = objXPathNavigatorInputXML_ObjectIDNode_CURRENT.SelectSingleNode("MAXNOOFDIGITS");
                        if (objXPathNavigatorInputXML_SeriesNameNode != null)
                        {
                            str_OutputXML = objXPathNavigatorInputXML_SeriesNameNode.InnerXml.ToString();
                            if (!string.IsNullOrEmpty(str_OutputXML))
                            {
                                // For example, MAXNOOFDIGITS 12 is rejected, while exactly 10
                                // passes, since only values greater than 10 fail.
                                if (Convert.ToInt64(str_OutputXML) > int_MaxNoOfDigits)
                                {
                                    ErrObj = new ALEngineError();
                                    ErrObj.AppendError("ERR_Common_INFRASTRUCTUREENGINE_MAXNOOFDIGITSVALUE_EXCEED_ERROR",
                                       this.GetType().ToString(), "SetObjectIDSeries", null, str_ErrXml);
                                    str_ErrXml = ErrObj.ErrorCollectionXML;
                                    return str_ErrXml;
                                }
                            }
                        }


                        // An entry without a series name fails with ERR_NoObjectIDSeriesName
                        // before any storage call is made for it.
                        if (!string.IsNullOrEmpty(str_ObjectIDSeriesName))
                        {
                            // Checking whether the Nextid exist for the series or not
                            objXPathNavigatorInputXML_PrimaryKeyValueNode = objXPathNavigatorInputXML_ObjectIDNode_CURRENT.SelectSingleNode("NEXTIDPK");
                            if (objXPathNavigatorInputXML_PrimaryKeyValueNode != null)
                            {
                                str_NextIDPK = objXPathNavigatorInputXML_PrimaryKeyValueNode.InnerXml.ToString();
                            }

                            // The builder is reused across entries, so it is emptied before each
                            // search is built.
                            sb_QueryFrame.Remove(0, sb_QueryFrame.Length);
                            // Looks for an existing series with the same name, ignoring case, so
                            // "Orders" and "ORDERS" count as one series.
                            sb_QueryFrame.Append(@"<SEARCH>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETOBJECT>NEXTID</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <SESSIONINFO Language='" + Language + "' TenantName='" + TenantName
                                                     + "' UserID='" + UserID + "' SessionID='" + SessionID + @"'/>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>OBJECTIDSERIESNAME</FIELDNAME>
                                                            <ALIAS>OBJECTIDSERIESNAME</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>OBJECTIDSERIESNAME</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>" + str_ObjectIDSeriesName + @"</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            <FILTERID>1</FILTERID>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </TARGETENTITY>
                                            </SEARCH>");
                            str_ErrXml = OMIObj.GetHierarchialData(sb_QueryFrame.ToString(), ref str_OutputXML);
                            // Only a search that returns no error and some output goes on.
                            // Anything else ends the method through the else branch below.
                            if (string.IsNullOrEmpty(str_ErrXml) && !string.IsNullOrEmpty(str_OutputXML))
                            {
                                objXPathDocNextIDSearchOutputXML = new XPathDocument(new StringReader(str_OutputXML));
                                objXPathNavigatorNextIDSearchOutputXML_ROOT = objXPathDocNextIDSearchOutputXML.CreateNavigator().SelectSingleNode("NEXTIDCOLLECTION/NEXTID");

                                // Name not found and no key given: the entry is created as a new
                                // series.
                                if (objXPathNavigatorNextIDSearchOutputXML_ROOT == null && string.IsNullOrEmpty(str_NextIDPK))
                                {
                                    // InputXML is first overwritten with this entry's XML and then
                                    // with the executed queue XML. After the method, the caller's
                                    // InputXML therefore holds the last processed operation, not
                                    // the original collection.
                                    InputXML = objXPathNavigatorInputXML_ObjectIDNode_CURRENT.OuterXml.ToString();
                                    str_ErrXml = createObjectIDSeries(ref InputXML);
                                    if (string.IsNullOrEmpty(str_ErrXml))
                                    {
                                        continue;
                                    }
                                    str_ErrXml = ALEngineError.PrepareErrorXML(str_ErrXml);
                                    return str_ErrXml;

                                }
                                // The stored key is read from the found record, which must contain
                                // NEXTIDPK or the Value read throws.
                                if (objXPathNavigatorNextIDSearchOutputXML_ROOT != null)
                                {
                                    str_NextIDPKFromDB = objXPathNavigatorNextIDSearchOutputXML_ROOT.SelectSingleNode("NEXTIDPK").InnerXml.ToString();
                                }
                                // Traced update cases. Name not found with key "12" given: stored
                                // key empty, so update. Name found with key "12" and input key
                                // "12": update. Input key "13" instead: duplicate.
                                if (!string.IsNullOrEmpty(str_NextIDPK))
                                {
                                    if (string.IsNullOrEmpty(str_NextIDPKFromDB) || str_NextIDPK.Equals(str_NextIDPKFromDB, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        InputXML = objXPathNavigatorInputXML_ObjectIDNode_CURRENT.OuterXml;
                                        str_ErrXml = updateObjectIDSeries(ref InputXML);
                                        if (string.IsNullOrEmpty(str_ErrXml))
                                        {
                                            continue;
                                        }
                                        str_ErrXml = ALEngineError.PrepareErrorXML(str_ErrXml);
                                        return str_ErrXml;

                                    }
                                }

                                // Every case not handled above ends here, such as a found name
                                // with no key or with a different key. It yields
                                // ERR_DuplicateObjectIDSeries wrapping a "DUPLICATE" error.
                                str_ErrXml = ALEngineError.PrepareErrorXML("DUPLICATE");

                                ErrObj = new ALEngineError();
                                ErrObj.AppendError("ERR_DuplicateObjectIDSeries",
                                   this.GetType().ToString(), "SetObjectIDSeries", null, str_ErrXml);
                                str_ErrXml = ErrObj.ErrorCollectionXML;

                                return str_ErrXml;

                            }
                            else
                            {
                                // A failed or empty search is wrapped with PrepareErrorXML and
                                // stops the loop.
                                return ALEngineError.PrepareErrorXML(str_ErrXml);
                            }
                        }
                        else
                        {
                            str_ErrXml = ALEngineError.PrepareErrorXML("SERIESNAMENULL");
                            ErrObj = new ALEngineError();
                            ErrObj.AppendError("ERR_NoObjectIDSeriesName",
                               this.GetType().ToString(), "SetObjectIDSeries", null, str_ErrXml);
                            str_ErrXml = ErrObj.ErrorCollectionXML;
                            return str_ErrXml;

                        }
                    }
                }
                // After the loop this holds the last create or update result, which is null or
                // empty when every entry went through, or null when there were no entries.
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in SetObjectIDSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in SetObjectIDSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>
        /// Method to Get NextID in Series
        /// </summary>
        /// <param name="ObjectIDSeriesName"></param>
        /// <param name="ObjectIDSeriesNumber"></param>
        /// <returns></returns>
        public string GetNextIDInSeries(string ObjectIDSeriesName, ref string ObjectIDSeriesNumber)
        {
            // Fetches the whole series definition by name. GenerateObjectSeriesNextID then formats
            // the current number and stores the advanced counter. ObjectIDSeriesNumber starts null
            // and stays null when the search fails or finds no series.
            string str_ErrXml = null;
            OMInterface OMIObj = null;
            StringBuilder sb_QueryFrame = null;
            string str_OutputXML = null;
            ObjectIDSeriesNumber = null;
            try
            {
                sb_QueryFrame = new StringBuilder(100);
                OMIObj = new OMInterface(UserID, Language, TenantName);

                // The select list must hold every field GenerateObjectSeriesNextID reads,
                // including INCREAMENTBY spelled as stored. The series name is matched ignoring
                // case.
                sb_QueryFrame.Append(@"<SEARCH>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETOBJECT>NEXTID</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='" + Language + "' TenantName='" + TenantName
                                                 + "' UserID='" + UserID + "' SessionID='" + SessionID + @"'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>OBJECTIDSERIESNAME</FIELDNAME>
                                                        <ALIAS>OBJECTIDSERIESNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>PREFIX</FIELDNAME>
                                                        <ALIAS>PREFIX</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>INITIALVALUE</FIELDNAME>
                                                        <ALIAS>INITIALVALUE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>INCREAMENTBY</FIELDNAME>
                                                        <ALIAS>INCREAMENTBY</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>NEXTID</FIELDNAME>
                                                        <ALIAS>NEXTID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>MAXVALUE</FIELDNAME>
                                                        <ALIAS>MAXVALUE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>MAXNOOFDIGITS</FIELDNAME>
                                                        <ALIAS>MAXNOOFDIGITS</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RESETRULE</FIELDNAME>
                                                        <ALIAS>RESETRULE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DELIMITER</FIELDNAME>
                                                        <ALIAS>DELIMITER</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>OBJECTIDSERIESNAME</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>" + ObjectIDSeriesName + @"</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <FILTERID>1</FILTERID>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </TARGETENTITY>
                                        </SEARCH>");
                str_ErrXml = OMIObj.GetHierarchialData(sb_QueryFrame.ToString(), ref str_OutputXML);
                if (string.IsNullOrEmpty(str_ErrXml))
                {
                    // Any error returned here comes from the range checks or from storing the new
                    // counter. In the storing case ObjectIDSeriesNumber is already filled.
                    str_ErrXml = GenerateObjectSeriesNextID(str_OutputXML, out ObjectIDSeriesNumber);
                }
                else
                {
                    return str_ErrXml;
                }
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in GetNextIDInSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in GetNextIDInSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }
        /// <summary>
        /// Method to Get NextID in Series
        /// </summary>
        /// <param name="ObjectID"></param>
        /// <param name="ObjectIDSeriesNumber"></param>
        /// <returns></returns>
        public string GetNextIDInSeriesByID(string ObjectID, out string ObjectIDSeriesNumber)
        {
            // Same flow as GetNextIDInSeries, but the series record is selected by its NEXTIDPK
            // key instead of its name. Output without a NEXTID record yields SERIESNAMENOTFOUND
            // from GenerateObjectSeriesNextID.
            string str_ErrXml = null;
            OMInterface OMIObj = null;
            StringBuilder sb_QueryFrame = null;
            string str_OutputXML = null;
            ObjectIDSeriesNumber = null;
            try
            {
                sb_QueryFrame = new StringBuilder(100);
                OMIObj = new OMInterface(UserID, Language, TenantName);

                sb_QueryFrame.Append(@"<SEARCH>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETOBJECT>NEXTID</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='" + Language + "' TenantName='" + TenantName
                                                + "' UserID='" + UserID + "' SessionID='" + SessionID + @"'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>OBJECTIDSERIESNAME</FIELDNAME>
                                                        <ALIAS>OBJECTIDSERIESNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>PREFIX</FIELDNAME>
                                                        <ALIAS>PREFIX</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>INITIALVALUE</FIELDNAME>
                                                        <ALIAS>INITIALVALUE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>INCREAMENTBY</FIELDNAME>
                                                        <ALIAS>INCREAMENTBY</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>NEXTID</FIELDNAME>
                                                        <ALIAS>NEXTID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>MAXVALUE</FIELDNAME>
                                                        <ALIAS>MAXVALUE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>MAXNOOFDIGITS</FIELDNAME>
                                                        <ALIAS>MAXNOOFDIGITS</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RESETRULE</FIELDNAME>
                                                        <ALIAS>RESETRULE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DELIMITER</FIELDNAME>
                                                        <ALIAS>DELIMITER</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>NEXTIDPK</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>" + ObjectID + @"</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <FILTERID>1</FILTERID>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </TARGETENTITY>
                                        </SEARCH>");
                str_ErrXml = OMIObj.GetHierarchialData(sb_QueryFrame.ToString(), ref str_OutputXML);
                if (string.IsNullOrEmpty(str_ErrXml))
                {
                    str_ErrXml = GenerateObjectSeriesNextID(str_OutputXML, out ObjectIDSeriesNumber);
                }
                else
                {
                    return str_ErrXml;
                }
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in GetNextIDInSeriesByID", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in GetNextIDInSeriesByID", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        /// <summary>Method to Delete Object ID Series</summary>
        /// <param name="CommaSeparatedObjectSeriesIDs"></param>
        /// <returns></returns>
        public string DeleteObjectIDSeries(string CommaSeparatedObjectSeriesIDs)
        {
            // Deletes NEXTID records by id. All deletes go into one transactional queue sent with
            // a single Execute. Ids are used exactly as split, so "5, 6" sends " 6" with its
            // leading space.
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            OMInterface objOMInterface = null;
            string[] arrstr_ObjectSeriesIDs = null;
            string str_InputXML = null;
            string str_OutputXML = null;

            try
            {
                // A null argument throws here, and the catch returns exception XML.
                arrstr_ObjectSeriesIDs = CommaSeparatedObjectSeriesIDs.Split(',');

                if (arrstr_ObjectSeriesIDs.Length <= 0)
                {
                    return null; // No objects to be deleted, Nothing to do
                }
                // true is the queue's flag, the same argument that CreateUpdateEntityInstances
                // fills from TransactionRequired.
                objOperationQueue = new OperationQueue(true);
                foreach (string str_ObjectSeriesID in arrstr_ObjectSeriesIDs)
                {
                    objOperation = new Operation("ENTITY", "DELETE");
                    objOperation.AddParameter("ENTITYID", str_ObjectSeriesID);
                    objOperation.AddParameter("ENTITYTYPENAME", "NEXTID");
                    objOperationQueue.AddOperation(objOperation);
                }

                str_InputXML = objOperationQueue.Xml;

                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                // Execute's return is the error XML, null when the queue went through. Both
                // branches below return it unchanged.
                str_OutputXML = objOMInterface.Execute(ref str_InputXML);
                if (!string.IsNullOrEmpty(str_OutputXML))
                {
                    return str_OutputXML;
                }
                return str_OutputXML;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in DeleteObjectIDSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in DeleteObjectIDSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }

        #endregion corona
        /// <summary>Method to Register user and stamp notification to administrator. This Will also stamps Nofication to the user if Auto registration is enabled</summary>
        /// <param name="str_InputXml">User registration input</param>
        /// <param name="b_AutoRegistrationEnabled">pass to stamp notification to user. If true stamps notification to user and Administrator both. If false stamps notification to Administrator  only</param>
        /// <returns>Error xml in case of error</returns>
        public string RegisterUserAndStampNotification(string str_InputXml, bool b_AutoRegistrationEnabled)
        {
            // Registers the user first and only then sends mail: a notification to the new user
            // when b_AutoRegistrationEnabled is true, then one to the admin. Once registration has
            // succeeded, a later failure still returns an error while the user stays registered.
            string str_ErrXml = null;
            string str_BusinessEvent = null;
            string str_UserID = null;
            string str_AdminID = null;
            string str_LoginName = null;
            String str_FirstName = null;
            String str_LastName = null;
            string str_ModuleID = null;
            string str_RecordID = null;
            string str_Recipient = null;
            string str_LinkURL = null;
            string str_TenantName = null;
            string str_InputXml_USER = null;
            string str_OutputXml_USER = null;
            string str_ErrorXML_NEXTID = null;
            System.Text.StringBuilder sbMailMessage = null;
            System.Text.StringBuilder sbMailSubject = null;
            System.Text.StringBuilder strRedirectionUrl = null;
            System.Text.StringBuilder strSearchInputXml = null;
            OMInterface objOMInt = null;
            XPathDocument objXPathDocInput = null;
            XPathDocument objXPathDocOutputGetNextID = null;
            XPathDocument objXPathDocOutput = null;
            XPathNavigator objXPathNavigatorOutputGetNextID = null;
            XPathNavigator objXPathNavigatorTarget = null;
            XPathNavigator objXPathNavigatorTargetError = null;
            XPathNavigator objXPathNavigatorOutput = null;
            ulong NextID = 0;
            ALEngineError ErrObj = null;
            string strErrXml = null;
            try
            {
                ErrObj = new ALEngineError();

                #region USERREGISTRATION

                // A registration failure returns at once, before any mail is sent and before the
                // input XML is read.
                str_ErrXml = RegisterUser(str_InputXml);
                if (!string.IsNullOrEmpty(str_ErrXml))
                {
                    objXPathDocOutput = new XPathDocument(new StringReader(str_ErrXml));
                    objXPathNavigatorOutput = objXPathDocOutput.CreateNavigator();

                    // The session layer's error may be rooted at ERRORCOLLECTION or at a bare
                    // ERROR, so both paths are tried.
                    objXPathNavigatorTargetError = objXPathNavigatorOutput.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE");
                    if (objXPathNavigatorTargetError == null)
                    {
                        objXPathNavigatorTargetError = objXPathNavigatorOutput.SelectSingleNode("ERROR/ERRORCODE");
                    }

                    if (objXPathNavigatorTargetError != null)
                    {
                        // Mapping, ignoring case: USER_REGISTRATION_FAILED and any unknown code go
                        // to UGM_USERREGISTRATIONFAILED_SHARED. USER_READ_FAILED goes to
                        // UGM_GETUSERDETAILSFAILED_SHARED. USER_ALREADY_EXISTS goes to
                        // UGM_LOGINNAMEALREADYINUSE_SHARED.
                        switch (objXPathNavigatorTargetError.Value.ToUpper())
                        {
                            case "USER_REGISTRATION_FAILED":
                                str_ErrorXML_NEXTID = InfrastructureEngineErrorCodes.UGM_USERREGISTRATIONFAILED_SHARED.ToString();
                                break;
                            case "USER_READ_FAILED":
                                str_ErrorXML_NEXTID = InfrastructureEngineErrorCodes.UGM_GETUSERDETAILSFAILED_SHARED.ToString();
                                break;
                            case "USER_ALREADY_EXISTS":
                                str_ErrorXML_NEXTID = InfrastructureEngineErrorCodes.UGM_LOGINNAMEALREADYINUSE_SHARED.ToString();
                                break;
                            default:
                                str_ErrorXML_NEXTID = InfrastructureEngineErrorCodes.UGM_USERREGISTRATIONFAILED_SHARED.ToString();
                                break;
                        }
                    }
                    else
                    {
                        // An error with no ERRORCODE at all also maps to the generic registration
                        // failure.
                        str_ErrorXML_NEXTID = InfrastructureEngineErrorCodes.UGM_USERREGISTRATIONFAILED_SHARED.ToString();
                    }

                    // The session manager's original error XML is kept as inner detail of the
                    // mapped error.
                    ErrObj.AppendError(str_ErrorXML_NEXTID, this.GetType().ToString(), "RegisterUserAndStampNotification", null, str_ErrXml);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                    return str_ErrXml;
                }
                #endregion USERREGISTRATION

                #region READING INPUTXML

                // Reading values from the inputxml
                objXPathDocInput = new XPathDocument(new StringReader(str_InputXml));
                // The input is an operation document whose USER element sits at
                // INPUTXML/OPERATION/PARAM/USER. Any other shape leaves the navigator null, and
                // the next line throws into the catch.
                objXPathNavigatorTarget = objXPathDocInput.CreateNavigator().SelectSingleNode(
                                                "INPUTXML/OPERATION/PARAM/USER");
                // USERID is read with Value and LOGINNAME with InnerXml, so a character escaped in
                // the input login name stays escaped here.
                str_UserID = objXPathNavigatorTarget.SelectSingleNode("USERID").Value;
                str_LoginName = objXPathNavigatorTarget.SelectSingleNode("LOGINNAME").InnerXml;

                sbMailSubject = new StringBuilder(200);
                sbMailMessage = new StringBuilder(500);
                strRedirectionUrl = new StringBuilder(500);
                // Example for tenant "acme": communication protocol + internet address +
                // "/acme/Default.aspx?TenantName=acme&Mode=EMAIL".
                strRedirectionUrl.Append(ALCommon.GetCommunicationProtocol());
                strRedirectionUrl.Append(ALCommon.GetInternetAddress());
                strRedirectionUrl.AppendFormat("/{0}/Default.aspx?TenantName={0}&Mode=EMAIL", this.TenantName);
                // This snapshot, without user parameters, is used later to reset the URL before
                // the admin link is built.
                str_LinkURL = strRedirectionUrl.ToString();
                #endregion READING INPUTXML

                #region STAMP NOTIFICATION FOR USER

                if (b_AutoRegistrationEnabled == true)
                {
                    // Preparing Subject for the message
                    sbMailSubject.AppendFormat("<SUBJECT TenantName=\"{0}\">{0}</SUBJECT>", this.TenantName);
                    // The PASSWORD value from the input goes through Encryption.Decrypt and
                    // TrimAndReplaceSpecialChars and is placed in the message's Password
                    // attribute, next to the tenant and login name.
                    sbMailMessage.AppendFormat("<MESSAGE TenantName=\"{0}\" UserName=\"{1}\" Password=\"{2}\"></MESSAGE>", this.TenantName,
                                                str_LoginName, ALCommon.TrimAndReplaceSpecialChars(Encryption.Decrypt(objXPathNavigatorTarget.SelectSingleNode("PASSWORD").Value)));

                    // build the linkurl to include user id and loginname along with tenant name
                    strRedirectionUrl.AppendFormat("&UserID={0}&UserName={1}", str_UserID, str_LoginName);
                    // Uses template "6301" with link name LOGINLINK. StampNotification turns each
                    // & in the URL into %26 before adding the link.
                    str_ErrXml = StampNotification("6301", sbMailMessage.ToString()
                                                                , sbMailSubject.ToString(), "LOGINLINK"
                                                                , strRedirectionUrl.ToString(), PriorityType.NORMAL, null, str_UserID, false, false);
                    // A failed user notification returns here, so the admin is not notified in
                    // that case.
                    if (!string.IsNullOrEmpty(str_ErrXml))
                    {
                        return str_ErrXml;
                    }


                    // restore linkurl to its old state without the user parameters, which should not go to admin.
                    strRedirectionUrl = strRedirectionUrl.Remove(0, strRedirectionUrl.Length);
                    strRedirectionUrl.Append(str_LinkURL);
                }





                #endregion STAMP NOTIFICATION FOR USER

                #region STAMP NOTIFICATION FOR ADMIN

                strSearchInputXml = new StringBuilder(500);
                // Unlike the other searches here, this one carries no SESSIONINFO and no
                // AUTHORIZATIONREQUIRED element. The admin is found by login name "admin",
                // ignoring case, and the interface runs as this.UserID.
                strSearchInputXml.Append(@"<SEARCH>
                                                <TARGETOBJECT>USER</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <TARGETENTITY>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>LOGINNAME</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>admin</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>USERID</FIELDNAME>
                                                            <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>EMAILID</FIELDNAME>
                                                            <ALIAS>EMAILID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </TARGETENTITY>
                                            </SEARCH>");
                objOMInt = new OMInterface(this.UserID, this.Language, this.TenantName);
                // Here the search output lands in strErrXml and any error lands in str_ErrXml.
                str_ErrXml = objOMInt.GetHierarchialData(strSearchInputXml.ToString(), ref strErrXml);
                if (!string.IsNullOrEmpty(str_ErrXml))
                {
                    ErrObj.AppendError(InfrastructureEngineErrorCodes.UGM_GETUSERDETAILSFAILED_SHARED.ToString()
                                       , this.GetType().ToString(), "RegisterUserAndStampNotification", null, str_ErrXml);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                    return str_ErrXml;
                }
                objXPathDocOutput = new XPathDocument(new StringReader(strErrXml));
                // Only the first USER is used. If none comes back, the navigator is null and the
                // lookups throw into the catch.
                objXPathNavigatorOutput = objXPathDocOutput.CreateNavigator().SelectSingleNode("USERCOLLECTION/USER");
                str_Recipient = objXPathNavigatorOutput.SelectSingleNode("EMAILID").Value;
                str_AdminID = objXPathNavigatorOutput.SelectSingleNode("USERID").Value;

                // Remove already appended subject and messages
                if (sbMailSubject.Length > 0)
                {
                    sbMailSubject = sbMailSubject.Remove(0, sbMailSubject.Length);
                }
                if (sbMailMessage.Length > 0)
                {
                    sbMailMessage = sbMailMessage.Remove(0, sbMailMessage.Length);
                }
                // Names come from the original input, not the stored record, and pass through
                // TrimAndReplaceSpecialChars before going into XML attributes.
                str_FirstName = ALCommon.TrimAndReplaceSpecialChars(objXPathNavigatorTarget.SelectSingleNode("FIRSTNAME").Value);
                str_LastName = ALCommon.TrimAndReplaceSpecialChars(objXPathNavigatorTarget.SelectSingleNode("LASTNAME").Value);
                str_LoginName = ALCommon.TrimAndReplaceSpecialChars(objXPathNavigatorTarget.SelectSingleNode("LOGINNAME").Value);

                // Preparing Subject for the message
                sbMailSubject.AppendFormat("<SUBJECT TenantName=\"{0}\" FirstName=\"{1} \" LastName=\"{2}\" LoginName=\"{3}\">{0}</SUBJECT>", this.TenantName, str_FirstName, str_LastName, str_LoginName);


                // Building message body after selecting required data.
                sbMailMessage.AppendFormat(@"<MESSAGE TenantName=""{0}"" FirstName=""{1}"" LastName=""{2}"" LoginName=""{3}"" EmailAddress=""{4}"" 
                                                TelephoneNo=""{5}"" ClientCompanyName=""{6}"" ReferredBy=""{7}"" PurposeOfRegistration=""{8}"" Country=""{9}"">",
                                                this.TenantName, str_FirstName, str_LastName, str_LoginName,
                                                objXPathNavigatorTarget.SelectSingleNode("EMAILID").InnerXml,
                                                ALCommon.TrimAndReplaceSpecialChars(objXPathNavigatorTarget.SelectSingleNode("PHONENUMBER").Value),
                                                ALCommon.TrimAndReplaceSpecialChars(objXPathNavigatorTarget.SelectSingleNode("COMPANY").Value),
                                                ALCommon.TrimAndReplaceSpecialChars(objXPathNavigatorTarget.SelectSingleNode("USER_REGISTRATIONINFORMATION/USERREGISTRATIONINFO/REFERREDBY").Value),
                                                ALCommon.TrimAndReplaceSpecialChars(objXPathNavigatorTarget.SelectSingleNode("USER_REGISTRATIONINFORMATION/USERREGISTRATIONINFO/PURPOSEOFREGISTRATION").Value),
                                                ALCommon.TrimAndReplaceSpecialChars(objXPathNavigatorTarget.SelectSingleNode("COUNTRY").Value));

                sbMailMessage.Append("</MESSAGE>");

                // Example with admin id 7: the base URL gains
                // "&UserID=7&UserName=admin&SolutionPage=Administration/ASPX/DefaultScene_User_Registration.aspx".
                strRedirectionUrl.AppendFormat("&UserID={0}&UserName=admin&SolutionPage=Administration/ASPX/DefaultScene_User_Registration.aspx", str_AdminID);
                // Uses template "6302" with link name USERREGISTRATION, and this result is what
                // the method returns.
                str_ErrXml = StampNotification("6302", sbMailMessage.ToString()
                                                                , sbMailSubject.ToString(), "USERREGISTRATION"
                                                                , strRedirectionUrl.ToString(), PriorityType.NORMAL, null, str_AdminID, false, false);




                #endregion STAMP NOTIFICATION FOR ADMIN

                #region RELEASE MEMORY

                // Clearing and nulling the builders has no effect on the result.
                if (sbMailMessage != null)
                {
                    sbMailMessage = sbMailMessage.Remove(0, sbMailMessage.Length);
                    sbMailMessage = null;
                }
                if (sbMailSubject != null)
                {
                    sbMailSubject = sbMailSubject.Remove(0, sbMailSubject.Length);
                    sbMailSubject = null;
                }
                if (strSearchInputXml != null)
                {
                    strSearchInputXml = strSearchInputXml.Remove(0, strSearchInputXml.Length);
                    strSearchInputXml = null;
                }
                if (strRedirectionUrl != null)
                {
                    strRedirectionUrl = strRedirectionUrl.Remove(0, strRedirectionUrl.Length);
                    strRedirectionUrl = null;
                }
                #endregion RELEASE MEMORY


                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in RegisterUserAndStampNotification", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in RegisterUserAndStampNotification", "InfrastructureEngine", this.TenantName, DateTime.Now);
                // The exception XML built here is immediately replaced. Whatever step failed, the
                // returned error is UGM_USERREGISTRATIONFAILED_SHARED carrying the exception.
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);

                // PrepareExceptionXML only have ERRORCODE and ERRORMESSAGE
                ErrObj.AppendError(InfrastructureEngineErrorCodes.UGM_USERREGISTRATIONFAILED_SHARED.ToString()
                                           , this.GetType().ToString(), "RegisterUserAndStampNotification", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }
        }

        /// <summary>Method to stamp notification through ademail adapter with user defined parameters</summary>
        /// <param name="strNotificationTypeId">Notification id for the notification template message</param>
        /// <param name="strMessage">Message to replace in notificationtemplate</param>
        /// <param name="strSubject">Subject to replace the template subject</param>
        /// <param name="strLinkName">Name for the hyperlink string that will be displayed in email message</param>
        /// <param name="strLinkUrl">URL to launch on click of the hyperlink</param>
        /// <param name="emailPriorityType">EmailPriority</param>
        /// <param name="strSenderId"></param>
        /// <param name="strRecipientId">Recipient instance Id to whom the notification has to be sent</param>
        /// <param name="bReadReceipt">Boolean value to use readreceipt</param>
        /// <param name="bIsGroupRecipient">Boolean value whether strRecipientId is an instance of GROUP</param>
        /// <returns>Error xml in case of error and null in case no errors</returns>
        private string StampNotification(string strNotificationTypeId, string strMessage, string strSubject, string strLinkName,
                                         string strLinkUrl, PriorityType emailPriorityType, string strSenderId, string strRecipientId, bool bReadReceipt, bool bIsGroupRecipient)
        {
            // Assembles a notification through NotificationHelper from a template id, a sender,
            // one e-mail channel, a message, a subject and an optional link. It turns that into
            // notification XML and passes it to the notification engine. A failure in either step
            // is wrapped in UGM_STAMPNOTIFICATIONFAILED_SHARED.
            NotificationHelper objNotificationHelper = null;
            EmailChannel objEmailChannel = null;
            Welbeza.Services.Engines.NotificationEngine.NotificationEngine objNotificationEngine = null;
            string str_ErrXml = null;
            string strUserNotificationXML = null;
            ALEngineError ErrObj = null;
            try
            {
                objNotificationHelper = new NotificationHelper(this.UserID, this.Language, this.TenantName);
                // Priority and read receipt are set on the channel, not on the helper.
                objEmailChannel = new EmailChannel(emailPriorityType, bReadReceipt);
                ErrObj = new ALEngineError();

                // Initializing the notification parameters
                objNotificationHelper.Init(strNotificationTypeId, strSenderId);

                // Preparing the notification content
                objEmailChannel.AddRecipient("TO", strRecipientId, bIsGroupRecipient);
                objNotificationHelper.AddChannel(objEmailChannel);
                objNotificationHelper.AddMessage(strMessage);
                objNotificationHelper.AddSubject(strSubject);
                // A link is added only when both name and URL are non-empty. sendMail passes
                // nulls, so lockout mails carry no link.
                if (!string.IsNullOrEmpty(strLinkName) && !string.IsNullOrEmpty(strLinkUrl))
                {
                    // Example: "...?TenantName=acme&Mode=EMAIL" becomes
                    // "...?TenantName=acme%26Mode=EMAIL" before AddLink.
                    if (strLinkUrl.Contains("&"))
                        strLinkUrl = strLinkUrl.Replace("&", "%26");
                    objNotificationHelper.AddLink(strLinkName, strLinkUrl);
                }
                // The helper's XML comes back through the ref argument. A helper error stops here,
                // before the engine is called.
                str_ErrXml = objNotificationHelper.GetNotificationXML(ref strUserNotificationXML);
                if (!string.IsNullOrEmpty(str_ErrXml))
                {
                    ErrObj.AppendError(InfrastructureEngineErrorCodes.UGM_STAMPNOTIFICATIONFAILED_SHARED.ToString()
                                           , this.GetType().ToString(), "StampNotification", null, str_ErrXml);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                    return str_ErrXml;
                }

                // The engine is built from this instance's user, language and tenant, not from the
                // sender or recipient ids.
                objNotificationEngine = new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(this.UserID, this.Language, this.TenantName);
                str_ErrXml = objNotificationEngine.StampNotification(strUserNotificationXML);

                if (!string.IsNullOrEmpty(str_ErrXml))
                {
                    ErrObj.AppendError(InfrastructureEngineErrorCodes.UGM_STAMPNOTIFICATIONFAILED_SHARED.ToString()
                                           , this.GetType().ToString(), "StampNotification", null, str_ErrXml);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                }
                // null when both steps succeed.
                return str_ErrXml;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in StampNotification", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in StampNotification", "InfrastructureEngine", this.TenantName, DateTime.Now);
                // As in RegisterUserAndStampNotification, the exception XML is replaced by the
                // wrapped error collection.
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);

                // PrepareExceptionXML only have ERRORCODE and ERRORMESSAGE
                ErrObj.AppendError(InfrastructureEngineErrorCodes.UGM_STAMPNOTIFICATIONFAILED_SHARED.ToString()
                                           , this.GetType().ToString(), "StampNotification", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }
        }

        /// <summary>
        /// Turns each child element of the creation document into a CREATEDATA operation and each
        /// child of the update document into an UPDATEDATA operation. Creations are queued before
        /// updates, and everything goes out in one Execute whose transaction flag is
        /// TransactionRequired.
        /// </summary>
        public string CreateUpdateEntityInstances(string EntityCollectionXMLForCreation, string EntityCollectionXMLForUpdation, bool TransactionRequired)
        {
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string sErrorMessage = null;
            OperationQueue OMQueueObj = null;
            Operation OperObj = null;
            OMInterface OMIObj = null;
            string str_ExternalOutPutXML = null;

            XmlDocument tempXMLDoc = null;
            XmlNodeList childNodeCollection = null;

            try
            {
                // One XmlDocument serves both inputs. This works because each creation node is
                // copied out as an OuterXml string before the second LoadXml replaces the content.
                tempXMLDoc = new XmlDocument();
                OMQueueObj = new OperationQueue(TransactionRequired);

                if (!string.IsNullOrEmpty(EntityCollectionXMLForCreation))
                {
                    tempXMLDoc.LoadXml(EntityCollectionXMLForCreation);

                    //Process each child node within ROOT - get all the child nodes
                    childNodeCollection = tempXMLDoc.DocumentElement.SelectNodes("*");

                    foreach (XmlNode currentChildNode in childNodeCollection)
                    {
                        OperObj = new Operation("ENTITY", "CREATEDATA");
                        OperObj.AddParameter("INPUTXML", currentChildNode.OuterXml);  //note - the node representing the entity instance creation , should be prepared separatly                                                                                          
                        OMQueueObj.AddOperation(OperObj);
                    }
                }

                if (!string.IsNullOrEmpty(EntityCollectionXMLForUpdation))
                {
                    tempXMLDoc.LoadXml(EntityCollectionXMLForUpdation);

                    //Process each child node within ROOT - get all the child nodes
                    childNodeCollection = tempXMLDoc.DocumentElement.SelectNodes("*");

                    foreach (XmlNode currentChildNode in childNodeCollection)
                    {
                        OperObj = new Operation("ENTITY", "UPDATEDATA");
                        OperObj.AddParameter("INPUTXML", currentChildNode.OuterXml);  //note - the node representing the entity instance update , should be prepared separatly                                                                                          
                        OMQueueObj.AddOperation(OperObj);
                    }
                }


                str_ExternalOutPutXML = OMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                // With both inputs null or empty, the queue holds no operations and is still
                // executed.
                sErrorMessage = OMIObj.Execute(ref str_ExternalOutPutXML);

                // Any non-null Execute result is wrapped under
                // INFRASTRUCTUREENGINE_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED, including when
                // a creation failed.
                if (sErrorMessage != null)
                {
                    ErrObj = new ALEngineError();
                    ErrObj.AppendError("INFRASTRUCTUREENGINE_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(), "CreateUpdateEntityInstances", null, sErrorMessage);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                    return str_ErrXml;
                }

            }
            catch (Exception Ex)
            {
                // Exceptions are written to the tenant error log and then returned under the same
                // code.
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("INFRASTRUCTUREENGINE_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(), "CreateUpdateEntityInstances", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }


            return null;
        }


        /// <summary>
        /// Method to Batch Update Entity Facets.
        /// </summary>
        /// <param name="BatchUpdateEntityFacetInputXML"></param>
        /// <param name="ObjectType"></param>
        /// <param name="TransactionRequired"></param>
        /// <returns></returns>
        public string BatchUpdateEntityFacetInstances(string BatchUpdateEntityFacetInputXML, string ObjectType, bool TransactionRequired)
        {
            // Sends the caller's prepared batch XML as one BATCHUPDATE operation. ObjectType fills
            // the operation's first argument, where the other helpers pass "ENTITY" or "FACET".
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string sErrorMessage = null;
            OperationQueue OMQueueObj = null;
            Operation OperObj = null;
            OMInterface OMIObj = null;
            string str_ExternalOutPutXML = null;

            try
            {
                OMQueueObj = new OperationQueue(TransactionRequired);
                OperObj = new Operation(ObjectType, "BATCHUPDATE");
                OperObj.AddParameter("INPUTXML", BatchUpdateEntityFacetInputXML);                                                                      //note - the node representing the  batch update , should be prepared separatly                                                                                          
                OMQueueObj.AddOperation(OperObj);
                str_ExternalOutPutXML = OMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                // Errors and exceptions are wrapped as in CreateUpdateEntityInstances.
                sErrorMessage = OMIObj.Execute(ref str_ExternalOutPutXML);

                if (sErrorMessage != null)
                {
                    ErrObj = new ALEngineError();
                    ErrObj.AppendError("INFRASTRUCTUREENGINE_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(), "BatchUpdateEntityFacetInstances", null, sErrorMessage);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                    return str_ErrXml;
                }

            }
            catch (Exception Ex)
            {
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("INFRASTRUCTUREENGINE_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(), "BatchUpdateEntityFacetInstances", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }


            return null;
        }

        /// <summary>
        /// InputXML is in-out. On entry it holds the entity XML; on return it holds the
        /// operation-queue XML as left by Execute.
        /// </summary>
        public string CreateEntityInstance(ref string InputXML)
        {
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string sErrorMessage = null;
            OperationQueue OMQueueObj = null;
            Operation OperObj = null;
            OMInterface OMIObj = null;

            try
            {
                // A non-transactional queue holding just this one operation.
                OMQueueObj = new OperationQueue(false);
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", InputXML);
                OMQueueObj.AddOperation(OperObj);
                InputXML = OMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                sErrorMessage = OMIObj.Execute(ref InputXML);
                if (sErrorMessage != null)
                {
                    ErrObj = new ALEngineError();
                    ErrObj.AppendError("INFRASTRUCTUREENGINE_CREATEENTITYINSTANCE_ENETITYCREATIONFAILED", this.GetType().ToString(), "CreateEntityInstance", null, sErrorMessage);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                    return str_ErrXml;
                }
            }
            catch (Exception Ex)
            {
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("INFRASTRUCTUREENGINE_CREATEENTITYINSTANCE_ENETITYCREATIONFAILED", this.GetType().ToString(), "CreateEntityInstance", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }

            return null;
        }

        /// <summary>
        /// Same in-out contract for InputXML as CreateEntityInstance, with UPDATEDATA in place of
        /// CREATEDATA.
        /// </summary>
        public string UpdateEntityInstance(ref string InputXML)
        {
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string sErrorMessage = null;
            OperationQueue OMQueueObj = null;
            Operation OperObj = null;
            OMInterface OMIObj = null;

            try
            {
                OMQueueObj = new OperationQueue(false);
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", InputXML);
                OMQueueObj.AddOperation(OperObj);
                InputXML = OMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                sErrorMessage = OMIObj.Execute(ref InputXML);
                if (sErrorMessage != null)
                {
                    ErrObj = new ALEngineError();
                    ErrObj.AppendError("INFRASTRUCTUREENGINE_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(), "UpdateEntityInstance", null, sErrorMessage);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                    return str_ErrXml;
                }
            }
            catch (Exception Ex)
            {
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("INFRASTRUCTUREENGINE_UPDATEENTITYINSTANCE_ENETITYUPDATIONFAILED", this.GetType().ToString(), "UpdateEntityInstance", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }
            return null;
        }

        /// <summary>
        /// Deletes one entity instance by id. The type name is sent upper-cased, and a null name
        /// throws into the catch.
        /// </summary>
        public string DeleteEntityInstance(string EntityName, string EntityInstanceID)
        {
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string sErrorMessage = null;
            string str_ExternalOutPutXML = null;
            OperationQueue OMQueueObj = null;
            Operation OperObj = null;
            OMInterface OMIObj = null;

            try
            {
                OMQueueObj = new OperationQueue(false);
                OperObj = new Operation("ENTITY", "DELETE");
                OperObj.AddParameter("ENTITYID", EntityInstanceID);
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                OperObj.AddParameter("ENTITYTYPENAME", EntityName.ToUpper());
                OMQueueObj.AddOperation(OperObj);
                str_ExternalOutPutXML = OMQueueObj.Xml;
                sErrorMessage = OMIObj.Execute(ref str_ExternalOutPutXML);
                if (sErrorMessage != null)
                {
                    ErrObj = new ALEngineError();
                    ErrObj.AppendError("INFRASTRUCTUREENGINE_DELETEENTITYINSTANCE_ENETITYDELETIONFAILED", this.GetType().ToString(), "DeleteEntityInstance", null, sErrorMessage);
                    str_ErrXml = ErrObj.ErrorCollectionXML;
                    return str_ErrXml;
                }
            }
            catch (Exception Ex)
            {
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("INFRASTRUCTUREENGINE_DELETEENTITYINSTANCE_ENETITYDELETIONFAILED", this.GetType().ToString(), "DeleteEntityInstance", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }
            return null;
        }
        /// <summary>
        /// Deletes every FACETCOLLECTION/FACET listed, read from its FacetInstanceID and FacetName
        /// attributes. All deletes go into one non-transactional Execute.
        /// </summary>
        public string DeleteFacetInstances(string FacetCollectionXml)
        {
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string sErrorMessage = null;
            string str_ExternalOutPutXML = null;
            OperationQueue OMQueueObj = null;
            Operation OperObj = null;
            OMInterface OMIObj = null;
            XPathDocument FacetCollectionXPathDoc = null;
            XPathNavigator FacetCollectionXPathNav = null;
            XPathNodeIterator FacetXPathNodeItr = null;
            string str_FacetName = null;
            string str_FacetInstID = null;
            try
            {

                //Parse FacetCollectionXml        
                FacetCollectionXPathDoc = new XPathDocument(new System.IO.StringReader(FacetCollectionXml));
                FacetCollectionXPathNav = FacetCollectionXPathDoc.CreateNavigator();

                FacetXPathNodeItr = FacetCollectionXPathNav.Select("FACETCOLLECTION/FACET");


                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                OMQueueObj = new OperationQueue(false);

                // An empty list returns null without calling Execute. Reading Count works on a
                // clone of the iterator, so the foreach below still starts at the first node.
                if (FacetXPathNodeItr.Count > 0)
                {
                    foreach (XPathNavigator CurrentFacetNode in FacetXPathNodeItr)
                    {
                        // A missing attribute reads as an empty string, and that value is sent as
                        // is.
                        str_FacetInstID = CurrentFacetNode.GetAttribute("FacetInstanceID", "");
                        str_FacetName = CurrentFacetNode.GetAttribute("FacetName", "");

                        OperObj = new Operation("FACET", "DELETE");
                        OperObj.AddParameter("FACETID", str_FacetInstID);
                        OperObj.AddParameter("FACETTYPENAME", str_FacetName.ToUpper());
                        OMQueueObj.AddOperation(OperObj);
                    }

                    str_ExternalOutPutXML = OMQueueObj.Xml;
                    sErrorMessage = OMIObj.Execute(ref str_ExternalOutPutXML);

                    if (sErrorMessage != null)
                    {
                        ErrObj = new ALEngineError();
                        ErrObj.AppendError("INFRASTRUCTUREENGINE_DELETEFACETINSTANCES_FACETDELETIONFAILED", this.GetType().ToString(), "DeleteFacetInstances", null, sErrorMessage);
                        str_ErrXml = ErrObj.ErrorCollectionXML;
                        return str_ErrXml;
                    }
                }
            }
            catch (Exception Ex)
            {
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("INFRASTRUCTUREENGINE_DELETEFACETINSTANCES_FACETDELETIONFAILED", this.GetType().ToString(), "DeleteFacetInstances", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }
            return null;
        }

        /// <summary>
        /// Same as DeleteFacetInstances, but over ENTITYCOLLECTION/ENTITY with EntityInstanceID and
        /// EntityName attributes, and with the
        /// ERR_INFRASTRUCTUREENGINE_DELETEENTITYINSTANCE_ENETITYDELETIONFAILED code.
        /// </summary>
        public string DeleteEntityInstances(string EntityCollectionXml)
        {
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string sErrorMessage = null;
            string str_ExternalOutPutXML = null;
            OperationQueue OMQueueObj = null;
            Operation OperObj = null;
            OMInterface OMIObj = null;
            XPathDocument EntityCollectionXPathDoc = null;
            XPathNavigator EntityCollectionXPathNav = null;
            XPathNodeIterator EntityXPathNodeItr = null;
            string str_EntityName = null;
            string str_EntityInstID = null;
            try
            {

                //Parse EntityCollectionXml        
                EntityCollectionXPathDoc = new XPathDocument(new System.IO.StringReader(EntityCollectionXml));
                EntityCollectionXPathNav = EntityCollectionXPathDoc.CreateNavigator();

                EntityXPathNodeItr = EntityCollectionXPathNav.Select("ENTITYCOLLECTION/ENTITY");


                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                OMQueueObj = new OperationQueue(false);

                if (EntityXPathNodeItr.Count > 0)
                {
                    foreach (XPathNavigator CurrentEntityNode in EntityXPathNodeItr)
                    {
                        str_EntityInstID = CurrentEntityNode.GetAttribute("EntityInstanceID", "");
                        str_EntityName = CurrentEntityNode.GetAttribute("EntityName", "");

                        OperObj = new Operation("ENTITY", "DELETE");
                        OperObj.AddParameter("ENTITYID", str_EntityInstID);
                        OperObj.AddParameter("ENTITYTYPENAME", str_EntityName.ToUpper());
                        OMQueueObj.AddOperation(OperObj);
                    }

                    str_ExternalOutPutXML = OMQueueObj.Xml;
                    sErrorMessage = OMIObj.Execute(ref str_ExternalOutPutXML);

                    if (sErrorMessage != null)
                    {
                        ErrObj = new ALEngineError();
                        ErrObj.AppendError("ERR_INFRASTRUCTUREENGINE_DELETEENTITYINSTANCE_ENETITYDELETIONFAILED", this.GetType().ToString(), "DeleteEntityInstance", null, sErrorMessage);
                        str_ErrXml = ErrObj.ErrorCollectionXML;
                        return str_ErrXml;
                    }
                }

            }
            catch (Exception Ex)
            {
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("ERR_INFRASTRUCTUREENGINE_DELETEENTITYINSTANCE_ENETITYDELETIONFAILED", this.GetType().ToString(), "DeleteEntityInstance", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }
            return null;
        }

        /// <summary>
        /// Enriches the entity's template configuration with the output file path, schemas,
        /// named-hierarchy files and the network path. It then writes the result into the office
        /// processor folder and asks the office processor web service to build the import template.
        /// FileCollectionXML is filled by that service.
        /// </summary>
        public string GenerateImportExcelTemplateForEntity(string EntityConfigXML, out string FileCollectionXML)
        {
            Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS objALMSOfficeProcessorWSObject = null;
            ALTMSWS objAltmsws = null;
            Welbeza.WebServices.ALTMSWS.ALServiceHeader objServiceHeader = null;
            string str_EntityName = null;
            string str_EntityUniqueId = null;
            string str_ExcelCompleteFilePath = null;
            string str_ExcelFileName = null;
            string str_ExceleCompleteFilePath = null;
            string str_LocalFilePath = null;
            string str_NetworkPath = null;
            string str_EntityConfigXml = null;
            string str_InsertXml = null;
            string str_ErrXml = null;
            string str_ConfigFileName = null;
            string str_ConfigFileWithPath = null;
            string str_ConfigFileWithPathOnApplicationServer = null;
            FacetSeries objFS;
            string str_SchemaXml = null;
            string str_AssociatedSchemaXML = null;
            TMEngine objTME;

            XPathDocument objXpathDocSchemaXml = null;
            XPathNavigator objXpathNvgtrSchemaXml = null;
            XPathNodeIterator xItr_NHCollection = null;

            string NHId = null;
            string NHHierarchyXml = null;
            string CompleteNHFileName = null;
            FileCollectionXML = null;
            try
            {
                #region INPUT Checks

                // Errors in this method go into the shared ALEngineErrorObj collector rather than
                // a local ALEngineError.
                if (string.IsNullOrEmpty(EntityConfigXML))
                {
                    ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_ENTITY_CONFIG_XMLNOTNULL", this.GetType().ToString(), "GenerateImportExcelTemplateForFacetSeries", null, str_ErrXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                #endregion INPUT Checks

                str_EntityConfigXml = EntityConfigXML;

                // Values are pulled out by the literal start and end tags passed to GetInnerValue.
                // A missing ENTITYUNIQUEID stops the method just below.
                str_EntityName = ALCommon.GetInnerValue(ref str_EntityConfigXml, "<ENTITYNAME>", "</ENTITYNAME>");
                str_EntityUniqueId = ALCommon.GetInnerValue(ref str_EntityConfigXml, "<ENTITYUNIQUEID>", "</ENTITYUNIQUEID>");
                if (string.IsNullOrEmpty(str_EntityUniqueId))
                {
                    ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_ImportEntity_UNIQUEIDNOTFOUND", this.GetType().ToString(), "GenerateImportExcelTemplateForEntity", null, str_ErrXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                objFS = new FacetSeries(this.UserID, this.Language, this.TenantName);

                // read the MS Office processor folder paths
                str_ErrXml = objFS.getMSOfficeProcessorFolderPath(str_EntityUniqueId, out str_LocalFilePath, out str_NetworkPath);
                if ((string.IsNullOrEmpty(str_LocalFilePath)) || (string.IsNullOrEmpty(str_NetworkPath)))
                {
                    ALEngineErrorObj.AppendError("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", this.GetType().ToString(), "GenerateImportExcelTemplateForEntity", null, str_ErrXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                str_ExcelFileName = ALCommon.GetInnerValue(ref str_EntityConfigXml, "<EXCELFILENAME>", "</EXCELFILENAME>");

                #region Prepare Full path of the Excel file to which data will be written to

                // Example: network path N and file name F give N\F, and any existing file with
                // that name is deleted first.
                str_ExceleCompleteFilePath = str_NetworkPath + "\\" + str_ExcelFileName;
                if (System.IO.File.Exists(str_ExceleCompleteFilePath))
                {
                    System.IO.File.Delete(str_ExceleCompleteFilePath);
                }
                str_ExcelCompleteFilePath = "<EXCELCOMPLETEFILEPATH>" + str_ExceleCompleteFilePath + "</EXCELCOMPLETEFILEPATH>";
                // Every insertion goes just before </ENTITYCONFIGFOREXCEL>, so items appear in
                // call order: EXCELCOMPLETEFILEPATH, then SCHEMAXML holding ENTITYINFO with the
                // entity schema followed by the associated schema, then
                // MSOFFICEPROCESSORNETWORKPATH.
                str_EntityConfigXml = ALCommon.InsertBefore(ref str_EntityConfigXml, "</ENTITYCONFIGFOREXCEL>", ref str_ExcelCompleteFilePath);
                #endregion Prepare Full path of the Excel file to which data will be written to

                #region READ SchemaXML for entity and associated entities

                objTME = new TMEngine(this.UserID, this.Language, this.TenantName);
                str_ErrXml = objTME.GetTypeInfobyName("ENTITY", str_EntityName, ref str_SchemaXml);
                if (!string.IsNullOrEmpty(str_ErrXml))
                {
                    ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_ASSOCIATEDSCHEMAREADFAILED", this.GetType().ToString(), "GenerateImportExcelTemplateForEntity", null, str_ErrXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                // SCHEMAXML and ENTITYINFO are opened and closed by separate insertions, so this
                // sequence must stay in order for the result to stay well-formed.
                str_InsertXml = "<SCHEMAXML><ENTITYINFO>";
                str_EntityConfigXml = ALCommon.InsertBefore(ref str_EntityConfigXml, "</ENTITYCONFIGFOREXCEL>", ref str_InsertXml);
                str_EntityConfigXml = ALCommon.InsertBefore(ref str_EntityConfigXml, "</ENTITYCONFIGFOREXCEL>", ref str_SchemaXml);
                str_InsertXml = "</ENTITYINFO>";
                str_EntityConfigXml = ALCommon.InsertBefore(ref str_EntityConfigXml, "</ENTITYCONFIGFOREXCEL>", ref str_InsertXml);
                // The associated schema, read with the "BOTH" and "DESCENDENT" arguments, is
                // inserted after </ENTITYINFO> but still inside SCHEMAXML.
                str_ErrXml = objTME.GetAssociatedSchemaByName("ENTITY", str_EntityName, "BOTH", "DESCENDENT", ref str_AssociatedSchemaXML);
                if (!string.IsNullOrEmpty(str_ErrXml))
                {
                    ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_ASSOCIATEDSCHEMAREADFAILED", this.GetType().ToString(), "GenerateImportExcelTemplateForEntity", null, str_ErrXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    str_EntityConfigXml = ALCommon.InsertBefore(ref str_EntityConfigXml, "</ENTITYCONFIGFOREXCEL>", ref str_AssociatedSchemaXML);
                    str_InsertXml = "</SCHEMAXML>";
                    str_EntityConfigXml = ALCommon.InsertBefore(ref str_EntityConfigXml, "</ENTITYCONFIGFOREXCEL>", ref str_InsertXml);
                }
                #endregion READ SchemaXML for entity and associated entities

                #region ADD Network Path XML - To Be used to Save The Cell Data in case of Lookup objects/attributes
                str_InsertXml = "<MSOFFICEPROCESSORNETWORKPATH>" + str_NetworkPath + "</MSOFFICEPROCESSORNETWORKPATH>";
                str_EntityConfigXml = ALCommon.InsertBefore(ref str_EntityConfigXml, "</ENTITYCONFIGFOREXCEL>", ref str_InsertXml);
                #endregion ADD Network Path XML - To Be used to Save The Cell Data in case of Lookup objects/attributes

                // The header carries this instance's identity to the type web service for the
                // named-hierarchy calls below.
                objServiceHeader = new Welbeza.WebServices.ALTMSWS.ALServiceHeader();
                objServiceHeader.UserID = this.UserID;
                objServiceHeader.Language = this.Language;
                objServiceHeader.SessionID = this.SessionID;
                objServiceHeader.TenantName = this.TenantName;



                objAltmsws = new Welbeza.WebServices.ALTMSWS.ALTMSWS();
                objAltmsws.Url = ALCommon.GetWebServiceURL("ALTMSWS");
                objAltmsws.ALServiceHeaderValue = objServiceHeader;

                objXpathDocSchemaXml = new XPathDocument(new StringReader(str_EntityConfigXml));
                objXpathNvgtrSchemaXml = objXpathDocSchemaXml.CreateNavigator();
                // This XPath assumes the entity schema's root is TYPE, directly under ENTITYINFO.
                // Only fields that have a NAMEDHIERARCHYID child are selected.
                xItr_NHCollection = objXpathNvgtrSchemaXml.Select("ENTITYCONFIGFOREXCEL/SCHEMAXML/ENTITYINFO/TYPE/FIELDCOLLECTION/FIELD[NAMEDHIERARCHYID]");

                if (xItr_NHCollection.Count > 0)
                {
                    while (xItr_NHCollection.MoveNext())
                    {
                        // Each hierarchy is fetched and written as <local
                        // path>\<id>_NHHierarchy.xml. Two fields with the same id write the same
                        // file.
                        NHId = xItr_NHCollection.Current.SelectSingleNode("NAMEDHIERARCHYID").Value;
                        if (!string.IsNullOrEmpty(NHId))
                        {
                            objAltmsws.getNamedHierarchyValues(NHId, false, ref NHHierarchyXml);  // read all the NH values
                            if (!string.IsNullOrEmpty(NHHierarchyXml))
                            {
                                CompleteNHFileName = str_LocalFilePath + "\\" + NHId + "_NHHierarchy.xml";
                                System.IO.File.WriteAllText(CompleteNHFileName, NHHierarchyXml);
                            }
                        }
                    }
                }


                xItr_NHCollection = null;
                // A second pass covers facet types found in the associated schema, with the same
                // file naming.
                xItr_NHCollection = objXpathNvgtrSchemaXml.Select("ENTITYCONFIGFOREXCEL/SCHEMAXML/TYPEINFOCOLLECTION/TYPE[OBJECTTYPE='FACET']/FIELDCOLLECTION/FIELD[NAMEDHIERARCHYID]");

                while (xItr_NHCollection.MoveNext())
                {
                    NHId = xItr_NHCollection.Current.SelectSingleNode("NAMEDHIERARCHYID").Value;
                    if (!string.IsNullOrEmpty(NHId))
                    {
                        objAltmsws.getNamedHierarchyValues(NHId, false, ref NHHierarchyXml);  // read all the NH values
                        if (!string.IsNullOrEmpty(NHHierarchyXml))
                        {
                            CompleteNHFileName = str_LocalFilePath + "\\" + NHId + "_NHHierarchy.xml";
                            System.IO.File.WriteAllText(CompleteNHFileName, NHHierarchyXml);
                        }
                    }
                }


                #region Write Entity Config Xml to the local path
                str_ConfigFileName = str_EntityUniqueId + "_Config.xml";
                str_ConfigFileWithPath = str_LocalFilePath + "\\" + str_ConfigFileName;
                // The enriched configuration is written under the local path as <unique
                // id>_Config.xml. The service is then given that file name under the network path.
                System.IO.File.WriteAllText(str_ConfigFileWithPath, str_EntityConfigXml);
                #endregion Write Entity Config Xml to the local path

                //Prepare the ConfigFile Network Path
                str_ConfigFileWithPathOnApplicationServer = str_NetworkPath + "\\" + str_EntityUniqueId + "_Config.xml";

                #region Call MS Office processor API


                objALMSOfficeProcessorWSObject = new Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS();
                objALMSOfficeProcessorWSObject.Url = ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");
                // The timeout comes from GetWebServiceTimeout: one hour unless the
                // WebServiceTimeout app setting holds an integer.
                objALMSOfficeProcessorWSObject.Timeout = GetWebServiceTimeout();

                // The service's error XML becomes the method's result, and FileCollectionXML is
                // filled by ref.
                str_ErrXml = objALMSOfficeProcessorWSObject.GenerateImportExcelTemplateForEntity(str_ConfigFileWithPathOnApplicationServer, ref FileCollectionXML);


                #endregion Call MS Office processor API
            }
            catch (Exception Ex)
            {
                // Exceptions go into the same shared collector, and its XML is returned.
                ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_GENERATEEXCELTEMPALTEFAILED", this.GetType().ToString(), "GenerateImportExcelTemplateForEntity", Ex, null);
                str_ErrXml = ALEngineErrorObj.ErrorCollectionXML;
            }

            return str_ErrXml;
        }

        /// <summary>
        /// Copies an entity in stages. It reads the source with all facets and related keys,
        /// reshapes that XML according to CopyConfigurationDetails, gives it a new primary key and
        /// applies the caller's values from EntityDetails. It then creates the copy with one
        /// CREATEDATA operation and, when the configuration tracks changes, records the change
        /// afterward.
        /// </summary>
        public string CopyEntityInstance(ulong SourceEntityID, ref string EntityDetails, String CopyConfigurationDetails)
        {
            string str_ErrXml = null;
            string str_AssociatedObjectTypAndRelXML = null;
            string str_SearchOutputXML = null;
            string str_OperationXML = null;
            string str_EntityName = null;
            string str_PrimaryKeyName = null;
            string str_RelatedPrimaryKeyName = null;
            string str_RelationshipName = null;
            string str_RelatedTypeName = null;
            string str_RelatedKeyValue = null;
            string str_AutoPopulateData = null;
            string str_TrackChangeForField = null;
            string str_TargetObject = null;
            string str_DataType = null;
            string str_IsObjectIDSeries = null;
            string str_IsStaticValue = null;
            string str_ObjectIDSeriesName = null;
            string str_NextIDInSeries = null;
            string str_FieldXPath = null;
            string str_FieldName = null;
            string str_SolName = null;
            string str_TrackChangesForEntity = null;
            string str_ChangeXML = null;
            StringBuilder sb_QueryFrame = null;
            StringBuilder sb_RelationSelectList = null;

            XPathDocument objXPathDocConfig = null;
            XPathDocument objXPathDocEntityInfo = null;
            XPathDocument objXPathDocEntityDetails = null;

            XPathNavigator objXPathNavConfigData_Entity = null;
            XPathNavigator objXPathNavEntityInfo_TYPE = null;
            XPathNavigator objXPathNavOmittedRelation = null;
            XPathNavigator objXPathNavEntityDetails = null;

            XPathNodeIterator objXPathItrRelatedFacets = null;
            XPathNodeIterator objXPathItrRelatedEntities = null;
            XPathNodeIterator objXPathItrEntityDetails = null;
            XPathNodeIterator objXPathItrOmittedFields = null;
            XPathNodeIterator objXPathItrOmittedFileFields = null;

            XmlDocument objXmlSearchOutputXml = null;
            XmlNode objXmlEntityNode = null;
            XmlNode objXmlCurrentNode = null;
            XmlNode objXmlFieldNode = null;
            XmlNode objXmlFileNode = null;
            XmlNodeList objXmlRelatedNodes = null;

            ulong ulng_UniqueNumber = 0;

            try
            {
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Mandatory checks - Begin");
                if (string.IsNullOrEmpty(CopyConfigurationDetails))
                {
                    // This first check writes into ALEngineErrorObj as it stands, before the
                    // collector is replaced below.
                    ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_COPYENTITY_CONFIGXMLNOTNULL", this.GetType().ToString(), "CopyEntityInstance", null, str_ErrXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Mandatory checks - End");

                sb_QueryFrame = new StringBuilder(1000);
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                // From here on a fresh collector is used, so errors returned later hold only this
                // call's entries.
                ALEngineErrorObj = new ALEngineError();
                sb_RelationSelectList = new StringBuilder(1000);

                objXPathDocConfig = new XPathDocument(new StringReader(CopyConfigurationDetails));
                objXPathNavConfigData_Entity = objXPathDocConfig.CreateNavigator();
                // The configuration root must be ENTITY, with Name and PrimaryKayName attributes
                // (read with that exact spelling) and TRACKCHANGES and SOLUTIONNAME_FOR_CHANGEMGMT
                // children. A missing child throws into the catch.
                objXPathNavConfigData_Entity = objXPathNavConfigData_Entity.SelectSingleNode("ENTITY");
                str_EntityName = objXPathNavConfigData_Entity.GetAttribute("Name", "");
                str_PrimaryKeyName = objXPathNavConfigData_Entity.GetAttribute("PrimaryKayName", "");
                str_TrackChangesForEntity = objXPathNavConfigData_Entity.SelectSingleNode("TRACKCHANGES").Value;
                str_SolName = objXPathNavConfigData_Entity.SelectSingleNode("SOLUTIONNAME_FOR_CHANGEMGMT").Value;

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Get related Object types that can be associated with Given Entity - Start");
                // The type hierarchy lists the related facet and entity types with their
                // relationship names and primary keys. Every reshaping step below is driven by it.
                str_ErrXml = GetAssociatedObjectTypeHierarchy(str_EntityName, ref str_AssociatedObjectTypAndRelXML);
                if (!string.IsNullOrEmpty(str_ErrXml))
                {
                    return str_ErrXml;
                }

                objXPathDocEntityInfo = new XPathDocument(new StringReader(str_AssociatedObjectTypAndRelXML));
                objXPathNavEntityInfo_TYPE = objXPathDocEntityInfo.CreateNavigator();
                // A foreach over an XPathNodeIterator enumerates a clone, so the related-entity
                // iterator can be walked twice below. The facet iterator is advanced with MoveNext
                // and used only once.
                objXPathItrRelatedFacets = objXPathNavEntityInfo_TYPE.Select("TYPE/RELATEDFACETTYPECOLLECTION/TYPE");
                objXPathItrRelatedEntities = objXPathNavEntityInfo_TYPE.Select("TYPE/RELATEDENTITYTYPECOLLECTION/TYPE");

                // Select the primary key of every related entity along with the relationship
                foreach (XPathNavigator objXPathNavRelatedEntity in objXPathItrRelatedEntities)
                {
                    str_RelationshipName = objXPathNavRelatedEntity.GetAttribute("RelationshipName", "");
                    // Example: relationship "REL_A" with primary key "A_ID" adds <RELATIONSHIP
                    // NAME='REL_A'> selecting A_ID, so the search returns each related entity with
                    // its key.
                    sb_RelationSelectList.AppendFormat(@"<RELATIONSHIP NAME='{0}'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>{1}</FIELDNAME>
                                                                    <ALIAS>{1}</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>", str_RelationshipName, objXPathNavRelatedEntity.SelectSingleNode("PRIMARYKEY").Value);
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Get related Object types that can be associated with Given Entity - End");

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Get Entity details along with the required Facets - Start");
                // Placeholders {0}–{3} fill the session info, {4} the entity name, {6} the key
                // field and {5} the source id, and {7} inserts the relationship select lists.
                // SEARCHALLFACETS returns every facet along with the entity.
                sb_QueryFrame.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>{4}</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
                                                <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}' SessionID='{3}'/>
                                                <TARGETENTITY>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>{6}</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    {7}                                                        
                                                 </TARGETENTITY>
                                            </SEARCH>", this.UserID, this.TenantName, this.Language, this.SessionID, str_EntityName, SourceEntityID, str_PrimaryKeyName, sb_RelationSelectList.ToString());
                str_ErrXml = OMIObj.GetHierarchialData(sb_QueryFrame.ToString(), ref str_SearchOutputXML);
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Get Entity details along with the required Facets SearchInputXML - " + sb_QueryFrame.ToString());
                if (str_ErrXml != null)
                {
                    ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Get Entity details along with the required Facets ErrorXML - " + str_ErrXml);
                    ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_ENTITY_READ_FAILED", this.GetType().ToString(), "CopyEntityInstance", null, str_ErrXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Get Entity details along with the required Facets OutputXML - " + str_SearchOutputXML);

                objXmlSearchOutputXml = new XmlDocument();
                objXmlSearchOutputXml.LoadXml(str_SearchOutputXML);
                // Example: entity "CLAIM" is found at CLAIMCOLLECTION/CLAIM. A missing entity
                // leaves this null, and the key update below then throws into the catch.
                objXmlEntityNode = objXmlSearchOutputXml.SelectSingleNode(str_EntityName + "COLLECTION/" + str_EntityName);
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Get Entity details along with the required Facets - Start");

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Remove primary key nodes From Facets - Start");
                // Facets stay in the copy but are marked as relations and stripped of their
                // primary keys by RemovePrimaryKeyNodes.
                while (objXPathItrRelatedFacets.MoveNext())
                {
                    str_RelationshipName = objXPathItrRelatedFacets.Current.GetAttribute("RelationshipName", "");
                    str_RelatedPrimaryKeyName = objXPathItrRelatedFacets.Current.SelectSingleNode("PRIMARYKEY").Value;
                    RemovePrimaryKeyNodes(str_RelatedPrimaryKeyName, str_RelationshipName, objXmlSearchOutputXml, str_TrackChangesForEntity);
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Remove primary key nodes From Facets - End");

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Process Related Entities- Start");
                foreach (XPathNavigator objXPathNavRelatedEntity in objXPathItrRelatedEntities)
                {
                    str_AutoPopulateData = null;
                    str_RelatedPrimaryKeyName = null;
                    str_RelatedKeyValue = null;
                    str_RelationshipName = objXPathNavRelatedEntity.GetAttribute("RelationshipName", "");
                    str_RelatedTypeName = objXPathNavRelatedEntity.SelectSingleNode("TYPENAME").Value;
                    str_RelatedPrimaryKeyName = objXPathNavRelatedEntity.SelectSingleNode("PRIMARYKEY").Value;
                    // A relationship listed under OMITTEDRELATIONS is either re-pointed to the
                    // current user or dropped. A relationship not listed keeps the source's
                    // related entities, by key.
                    objXPathNavOmittedRelation = objXPathNavConfigData_Entity.SelectSingleNode("OMITTEDRELATIONS/RELATIONSHIP[@Name='" + str_RelationshipName + "']");
                    // "//" finds the relationship elements at any depth, including inside facets.
                    objXmlRelatedNodes = objXmlSearchOutputXml.SelectNodes("//" + str_RelationshipName);

                    if (objXPathNavOmittedRelation == null)
                    {
                        // Replace the related entity details by the relationship to its key
                        foreach (XmlNode objXmlRelationNode in objXmlRelatedNodes)
                        {
                            foreach (XmlNode objXmlRelatedEntity in objXmlRelationNode.SelectNodes(str_RelatedTypeName))
                            {
                                objXmlCurrentNode = objXmlSearchOutputXml.CreateElement(str_RelationshipName);
                                ((XmlElement)objXmlCurrentNode).SetAttribute("TYPE", "RELATION");
                                if (string.Compare(str_TrackChangesForEntity, "YES", true) == 0)
                                    ((XmlElement)objXmlCurrentNode).SetAttribute("TrackChanges", "TRUE");
                                str_RelatedKeyValue = objXmlRelatedEntity.SelectSingleNode(str_RelatedPrimaryKeyName).InnerText;
                                objXmlCurrentNode.InnerText = str_RelatedKeyValue;
                                objXmlRelationNode.ParentNode.AppendChild(objXmlCurrentNode);
                            }
                            objXmlRelationNode.ParentNode.RemoveChild(objXmlRelationNode);
                        }
                        continue;
                    }

                    // With AutoPopulateData true, each relationship element is emptied and set to
                    // this.UserID. TrackChanges and DisplayFieldName are added only when the
                    // entity tracks changes.
                    str_AutoPopulateData = objXPathNavOmittedRelation.GetAttribute("AutoPopulateData", "");
                    str_TrackChangeForField = objXPathNavOmittedRelation.GetAttribute("TrackChangeForField", "");
                    if (string.Compare(str_AutoPopulateData, "true", true) == 0)
                    {
                        // Relate the copy to the current user
                        foreach (XmlNode objXmlRelationNode in objXmlRelatedNodes)
                        {
                            ((XmlElement)objXmlRelationNode).SetAttribute("TYPE", "RELATION");
                            if (string.Compare(str_TrackChangesForEntity, "YES", true) == 0)
                            {
                                ((XmlElement)objXmlRelationNode).SetAttribute("TrackChanges", "TRUE");
                                ((XmlElement)objXmlRelationNode).SetAttribute("DisplayFieldName", str_TrackChangeForField);
                            }
                            objXmlRelationNode.InnerXml = "";
                            objXmlRelationNode.InnerText = this.UserID.ToString();
                        }
                        continue;
                    }

                    // An omitted relationship without AutoPopulateData is removed from the copy
                    // entirely.
                    foreach (XmlNode objXmlRelationNode in objXmlRelatedNodes)
                    {
                        objXmlRelationNode.ParentNode.RemoveChild(objXmlRelationNode);
                    }
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Process Related Entities- End");

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Remove EntityID node, update required fields - Start");
                // The copy's primary key gets a fresh number from UniqueID.Read in place of the
                // source id.
                objXmlCurrentNode = objXmlEntityNode.SelectSingleNode(str_PrimaryKeyName);
                UniqueID.Read(ref ulng_UniqueNumber);
                objXmlCurrentNode.InnerText = ulng_UniqueNumber.ToString();

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Replace User Input Data - Start");
                // For each element under the caller's <entity name> root, the first element with
                // the same local name anywhere in the search document is overwritten. "//"
                // searches from the document root even when called on a node.
                if (!string.IsNullOrEmpty(EntityDetails))
                {
                    objXPathDocEntityDetails = new XPathDocument(new StringReader(EntityDetails));
                    objXPathNavEntityDetails = objXPathDocEntityDetails.CreateNavigator();
                    objXPathNavEntityDetails = objXPathNavEntityDetails.SelectSingleNode(str_EntityName);
                    objXPathItrEntityDetails = objXPathNavEntityDetails.SelectDescendants(XPathNodeType.Element, false);
                    foreach (XPathNavigator objXPathNavInputField in objXPathItrEntityDetails)
                    {
                        objXmlFieldNode = objXmlEntityNode.SelectSingleNode("//" + objXPathNavInputField.LocalName);
                        if (objXmlFieldNode != null)
                        {
                            objXmlFieldNode.InnerXml = objXPathNavInputField.InnerXml;
                        }
                    }
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Replace User Input Data - End");

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Remove Omitted Fields  - Start");
                objXPathItrOmittedFields = objXPathNavConfigData_Entity.Select("OMITTEDFIELDS/FIELD");
                foreach (XPathNavigator objXPathNavOmittedField in objXPathItrOmittedFields)
                {
                    str_NextIDInSeries = null;
                    str_TargetObject = objXPathNavOmittedField.GetAttribute("TargetObject", "");
                    str_DataType = objXPathNavOmittedField.GetAttribute("DataType", "");
                    str_AutoPopulateData = objXPathNavOmittedField.GetAttribute("AutoPopulateData", "");
                    str_IsObjectIDSeries = objXPathNavOmittedField.GetAttribute("IsObjectIDSeries", "");
                    str_IsStaticValue = objXPathNavOmittedField.GetAttribute("IsStaticValue", "");
                    str_FieldXPath = string.Format("*/{0}/{1}", str_TargetObject, objXPathNavOmittedField.GetAttribute("Name", ""));
                    objXmlFieldNode = objXmlSearchOutputXml.SelectSingleNode(str_FieldXPath);
                    if (objXmlFieldNode != null)
                    {
                        // AutoPopulateData true fills the field instead of removing it. DATETIME
                        // gets the current date. STRING and INTEGER get the next number of
                        // ObjectIDSeriesName or, with IsStaticValue, the configured field's inner
                        // XML. Other data types keep the source value.
                        if (string.Compare(str_AutoPopulateData, "true", true) == 0)
                        {
                            ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "AutoPopulated Fields  - start " + objXmlFieldNode.LocalName);
                            switch (str_DataType.ToUpper())
                            {
                                case "DATETIME":
                                    objXmlFieldNode.InnerXml = ALBaseEngine.GetCurrentDate();
                                    break;
                                case "STRING":
                                case "INTEGER":
                                    if (string.Compare(str_IsObjectIDSeries, "true", true) == 0)
                                    {
                                        str_ObjectIDSeriesName = objXPathNavOmittedField.GetAttribute("ObjectIDSeriesName", "");
                                        if (!string.IsNullOrEmpty(str_ObjectIDSeriesName))
                                        {
                                            // The series counter is advanced and stored by this
                                            // call on its own, before the copy is created.
                                            GetNextIDInSeries(str_ObjectIDSeriesName, ref str_NextIDInSeries);
                                            objXmlFieldNode.InnerXml = str_NextIDInSeries;
                                        }
                                    }
                                    else if (string.Compare(str_IsStaticValue, "true", true) == 0)
                                    {
                                        objXmlFieldNode.InnerXml = objXPathNavOmittedField.InnerXml;
                                    }
                                    break;
                            }
                            ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "AutoPopulated Fields  - End");
                        }
                        else
                        {
                            // An omitted field without AutoPopulateData is removed from the copy.
                            objXmlFieldNode.ParentNode.RemoveChild(objXmlFieldNode);
                        }
                    }
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Remove Omitted Fields  - End");
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Remove EntityID node, update required fields - End");

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Add COPYFILES Attribute to Fields of Type FILE/BINDER - Start");
                objXPathItrOmittedFileFields = objXPathNavConfigData_Entity.Select("OMITTEDFILEFIELDS/FIELD");
                foreach (XPathNavigator objXPathNavOmittedFileField in objXPathItrOmittedFileFields)
                {
                    str_DataType = objXPathNavOmittedFileField.GetAttribute("DataType", "");
                    str_FieldName = objXPathNavOmittedFileField.GetAttribute("Name", "");
                    // Example: DataType "FILE" and Name "DOC" select
                    // FILESYSTEM/FILE[FIELDNAME='DOC']. Its parent FILESYSTEM element, with
                    // everything in it, is then removed from the copy.
                    str_FieldXPath = string.Format("FILESYSTEM/{0}[FIELDNAME='{1}']", str_DataType, str_FieldName);
                    objXmlFileNode = objXmlEntityNode.SelectSingleNode(str_FieldXPath);
                    if (objXmlFileNode != null)
                    {
                        objXmlFileNode = objXmlFileNode.ParentNode;
                        ((XmlElement)objXmlFileNode).SetAttribute("COPYFILES", "FALSE");
                        objXmlFileNode.ParentNode.RemoveChild(objXmlFileNode);
                    }
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Add COPYFILES Attribute to Fields of Type FILE/BINDER - End");

                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Execute OM calls - Start");
                // Uses the instance fields for the queue and the operation, in a transactional
                // queue, with a COPYFILES="TRUE" attribute on the operation.
                OMQueueObj = new OperationQueue(true);
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddAttribute("COPYFILES", "TRUE");
                OperObj.AddParameter("INPUTXML", objXmlEntityNode.OuterXml);
                OMQueueObj.AddOperation(OperObj);
                str_OperationXML = OMQueueObj.Xml;
                // Execute may rewrite str_OperationXML, and the change-tracking step below reads
                // it after this call.
                str_ErrXml = OMIObj.Execute(ref str_OperationXML);
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Execute OM calls OperationXML- " + str_OperationXML);
                if (!string.IsNullOrEmpty(str_ErrXml))
                {
                    ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Execute OM calls ErrorXML - " + str_ErrXml);
                    ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_ENTITY_COPY_FAILED", this.GetType().ToString(), "CopyEntityInstance", null, str_ErrXml);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "Execute OM calls - End");

                if (string.Compare(str_TrackChangesForEntity, "YES", true) == 0)
                {
                    if (!string.IsNullOrEmpty(str_OperationXML))
                    {
                        // The change XML is the content of the executed operation's INPUTXML
                        // parameter, cut out between the literal start and end text.
                        str_ChangeXML = ALCommon.GetInnerValue(ref str_OperationXML, "<PARAM Name=\"INPUTXML\">", "</PARAM>");
                    }
                    // Only CLAIM and LABEL get user display text added before the change is
                    // recorded.
                    if (str_EntityName == "CLAIM" || str_EntityName == "LABEL")
                    {
                        ProcessChangeXMLForRelationship("ENTITY", str_EntityName, ref str_ChangeXML);
                    }
                    // The change-recording result is assigned but not returned. Once creation
                    // succeeds, the method returns null.
                    str_ErrXml = BusinessEvent.AppendChangeByRelationship(this.SessionID.ToString(), this.UserID.ToString(), this.TenantName, this.Language, str_SolName,
                                                                          null, null, null, this.UserID.ToString(), DateTime.Now, str_ChangeXML, null, "INNERXML", null, true, null);
                }

                return null;
            }
            catch (Exception Ex)
            {
                ALCommon.WriteLog(this.TenantName, this.SolutionName, "CopyEntity", this.SessionID.ToString(), "CopyEntityInstance Exception- " + Ex.StackTrace);
                ALEngineErrorObj.AppendError("ERR_INFRASTRUCTUREENGINE_ENTITY_COPY_FAILED", this.GetType().ToString(), "CopyEntityInstance", Ex, null);
                str_ErrXml = ALEngineErrorObj.ErrorCollectionXML;
                return str_ErrXml;
            }
        }

        /// <summary>
        /// Hands the job XML to BatchUpdateEntityFacets, built from this instance's context and
        /// solution name, and returns its result unchanged. Only exceptions are wrapped here.
        /// </summary>
        public string BatchUpdateEntityFacetInstancesInJob(string JobInfoXML)
        {
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string sErrorMessage = null;
            BatchUpdateEntityFacets objBatchUpdFacets = null;

            try
            {
                objBatchUpdFacets = new BatchUpdateEntityFacets(this.SessionID, this.UserID, this.Language, this.TenantName);
                objBatchUpdFacets.SolutionName = this.SolutionName;

                sErrorMessage = objBatchUpdFacets.BatchUpdateEntityFacetInstances(JobInfoXML);

            }
            catch (Exception Ex)
            {
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("INFRASTRUCTUREENGINE_BATCHUPDATEENTITYFACETINSTANCESINJOB_ENETITYFACETUPDATIONFAILED", this.GetType().ToString(), "BatchUpdateEntityFacetInstances", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }
            return sErrorMessage;
        }

        /// <summary>
        /// Method to Process Change XML : Add DisplayText and DisplayFieldName For USER Type only
        /// </summary>
        /// <param name="ref string ChangeXML"></param>
        /// <returns></returns>
        public string ProcessChangeXMLForRelationship(string ObjectType, string ObjectTypeName, ref string ChangeXML)
        {
            // For relation elements in ChangeXML that point to a USER, adds DisplayFieldName
            // "LOGINNAME" and a formatted user name as DisplayText. The document is then written
            // back into ChangeXML.
            TMEngine objTME = null;
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            string str_TypeInfoXML = null;
            string str_AssociatedObject = null;
            XmlDocument objXmlDocChangeXML = null;
            XPathDocument objXpathDocTypeInfo = null;
            XPathNavigator objXpathNavChangeXML = null;
            XPathNavigator objXpathNavTypeInfo = null;
            XPathNavigator objXPathTarget = null;
            XPathNavigator objXPathTargetTypeName = null;
            XPathNodeIterator objChangeXMLItr = null;

            string sDispText = null;
            System.IO.StringReader xmlFile = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XPathNavigator xpNodeIter = null;

            string str_UserODID = null;


            try
            {

                objTME = new TMEngine(this.UserID, this.Language, this.TenantName);
                // If the type lookup fails, its error is returned and ChangeXML is left unchanged.
                str_ErrXml = objTME.GetAssociatedObjectTypes(ObjectType, ObjectTypeName, ref str_TypeInfoXML);
                if (string.IsNullOrEmpty(str_ErrXml))
                {
                    objXmlDocChangeXML = new XmlDocument();
                    // An XmlDocument is loaded because its navigator is editable. CreateAttribute
                    // below needs that, and a navigator over an XPathDocument is read-only.
                    objXmlDocChangeXML.LoadXml(ChangeXML);

                    objXpathNavChangeXML = objXmlDocChangeXML.CreateNavigator();
                    objXpathDocTypeInfo = new XPathDocument(new StringReader(str_TypeInfoXML));
                    objXpathNavTypeInfo = objXpathDocTypeInfo.CreateNavigator();

                    // Selects direct children of the <ObjectTypeName> root whose TYPE is exactly
                    // "RELATION" or "Relation"; other casings are not matched.
                    objChangeXMLItr = objXpathNavChangeXML.Select(ObjectTypeName + "/* [@TYPE='RELATION'] | " + ObjectTypeName + "/* [@TYPE='Relation']"); // Added Relation for backward compitibility
                    while (objChangeXMLItr.MoveNext())
                    {
                        // Elements marked DISASSOCIATE, or that contain child elements, are
                        // skipped, so only plain key values are enriched.
                        if (string.IsNullOrEmpty(objChangeXMLItr.Current.GetAttribute("DISASSOCIATE", "")) && objChangeXMLItr.Current.SelectChildren(XPathNodeType.Element).Count == 0) //Avoid  disassosiate calls
                        {
                            // The element's name is taken as the relationship name and looked up
                            // in the associated types.
                            objXPathTarget = objXpathNavTypeInfo.SelectSingleNode("RELATIONSHIPTYPECOLLECTION/ENTITYCOLLECTION/RELATIONSHIPTYPE[RELATIONSHIPNAME/text()='" + objChangeXMLItr.Current.Name + "']");
                            if (objXPathTarget != null)
                            {
                                objXPathTargetTypeName = objXPathTarget.SelectSingleNode("CONTAINSTYPENAME");

                                if (objXPathTargetTypeName.Value.ToUpper() == "USER")
                                {
                                    // The culture is set before FormatUserName so the name is
                                    // formatted for this engine's language.
                                    Localization.SetCultureForPage(this.Language, this.TenantName);
                                    // The element's inner XML is used as the user id for the
                                    // lookup.
                                    GetUserXmlByID(objChangeXMLItr.Current.InnerXml, out str_UserODID);

                                    if (str_UserODID != null)
                                    {
                                        // The underlying XmlElement is reached through IHasXmlNode
                                        // to test for existing attributes, so values already
                                        // present are kept.
                                        XmlNode currentNode = ((IHasXmlNode)objChangeXMLItr.Current).GetNode();

                                        xmlFile = new StringReader(str_UserODID);
                                        xpDoc = new XPathDocument(xmlFile);

                                        xpNav = xpDoc.CreateNavigator();

                                        xpNodeIter = xpNav.SelectSingleNode("USERCOLLECTION/USER");

                                        // Example: in <CLAIM><ASSIGNEDTO
                                        // TYPE="RELATION">55</ASSIGNEDTO></CLAIM>, where
                                        // ASSIGNEDTO contains USER, the element gains
                                        // DisplayFieldName="LOGINNAME" and DisplayText set to user
                                        // 55's formatted name.
                                        sDispText = (ALCommon.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(xpNodeIter.OuterXml, this.TenantName, this.Language)));
                                        if (!((XmlElement)currentNode).HasAttribute("DisplayFieldName", ""))
                                            objChangeXMLItr.Current.CreateAttribute("", "DisplayFieldName", "", "LOGINNAME");
                                        if (!((XmlElement)currentNode).HasAttribute("DisplayText", ""))
                                            objChangeXMLItr.Current.CreateAttribute("", "DisplayText", "", sDispText);
                                    }
                                }
                            }
                        }
                    }
                    // Adding attributes does not change which elements the iterator selected, so
                    // every element is handled before the document is serialized back.
                    ChangeXML = objXmlDocChangeXML.OuterXml;
                    return str_ErrXml;
                }
            }
            catch (Exception Ex)
            {
                str_ErrXml = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(this.TenantName, str_ErrXml);
                ErrObj = new ALEngineError();
                ErrObj.AppendError("INFRASTRUCTUREENGINE_PROCESSCHANGEXMLFORRELATIONSHIP_FAILED", this.GetType().ToString(), "ProcessChangeXMLForRelationship", Ex, null);
                str_ErrXml = ErrObj.ErrorCollectionXML;
                return str_ErrXml;
            }
            return str_ErrXml;
        }
        #endregion "métodos públicos"

        #region "métodos privados"
        /// <summary>
        /// Creates one NEXTID record in its own transactional queue. InputXML goes in as the record
        /// XML and comes back as the executed queue XML.
        /// </summary>
        private string createObjectIDSeries(ref string InputXML)
        {
            string str_ErrorXML = null;
            Operation objOperation = null;
            OperationQueue objOperationQueue = null;
            OMInterface OMIObj = null;
            string str_InputXML = null;

            try
            {
                objOperationQueue = new OperationQueue(true);
                objOperation = new Operation("ENTITY", "CREATEDATA");
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                objOperation.AddParameter("INPUTXML", InputXML);
                objOperationQueue.AddOperation(objOperation);
                str_InputXML = objOperationQueue.Xml;
                str_ErrorXML = OMIObj.Execute(ref str_InputXML);
                InputXML = str_InputXML;
                return str_ErrorXML;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in createObjectIDSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in createObjectIDSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }
        /// <summary>
        /// Same as createObjectIDSeries, with UPDATEDATA. SetObjectIDSeries and
        /// GenerateObjectSeriesNextID use it to store series changes and advanced counters.
        /// </summary>
        private string updateObjectIDSeries(ref string InputXML)
        {
            string str_ErrorXML = null;

            Operation objOperation = null;
            OperationQueue objOperationQueue = null;
            OMInterface OMIObj = null;
            string str_InputXML = null;

            try
            {
                objOperationQueue = new OperationQueue(true);
                objOperation = new Operation("ENTITY", "UPDATEDATA");
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                objOperation.AddParameter("INPUTXML", InputXML);
                objOperationQueue.AddOperation(objOperation);
                str_InputXML = objOperationQueue.Xml;
                str_ErrorXML = OMIObj.Execute(ref str_InputXML);
                InputXML = str_InputXML;
                return str_ErrorXML;
            }
            catch (Exception Ex)
            {
                ExceptionTracing.TraceLog("Begin Exception in updateObjectIDSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog(Ex.Message, "InfrastructureEngine", this.TenantName, DateTime.Now);
                ExceptionTracing.TraceLog("End Exception in updateObjectIDSeries", "InfrastructureEngine", this.TenantName, DateTime.Now);
                return ALEngineError.PrepareExceptionXML(Ex);
            }
        }
        /// <summary>
        /// Reads one NEXTID record and returns its current number as prefix + delimiter + counter,
        /// then stores the advanced counter. Missing numeric fields default to 0, and missing text
        /// fields to null.
        /// </summary>
        private string GenerateObjectSeriesNextID(string str_SearchOutputXML, out string ObjectIDSeriesNumber)
        {
            ALEngineError ErrObj = null;
            string str_ErrXml = null;
            StringBuilder sb_QueryFrame = null;
            string str_Prefix = null;
            string str_Delimiter = null;
            string str_ResetRule = null;
            string str_NextIDPK = null;
            string str_OutputXML = null;
            long lng_CurrentNextID = 0;
            long lng_IncreamentBy = 0;
            long lng_InitialValue = 0;
            long lng_MaxValuePossible = 0;
            long lng_NewNextID = 0;
            long lng_MaxNoOfDigits = 0;
            long lng_MaxValueSupported = 1000000000L;

            XPathDocument objXPathDocNextIDSearchOutputXML = null;
            XPathNavigator objXPathNavigatorNextIDSearchOutputXML_ROOT = null;
            XPathNavigator objXPathNavigatorNextIDSearchOutputXML_NEXTID = null;
            XPathNavigator objXPathNavigatorNextIDSearchOutputXML_PK = null;
            XPathNavigator objXPathNavigatorNextIDSearchOutputXML_VALUE = null;

            ObjectIDSeriesNumber = null;
            // Empty search output returns null and hands out no number.
            if (!string.IsNullOrEmpty(str_SearchOutputXML))
            {
                objXPathDocNextIDSearchOutputXML = new XPathDocument(new StringReader(str_SearchOutputXML));
                objXPathNavigatorNextIDSearchOutputXML_ROOT = objXPathDocNextIDSearchOutputXML.CreateNavigator();
                if (objXPathNavigatorNextIDSearchOutputXML_ROOT != null)
                {
                    // Output without a NEXTID record returns SERIESNAMENOTFOUND.
                    objXPathNavigatorNextIDSearchOutputXML_NEXTID = objXPathNavigatorNextIDSearchOutputXML_ROOT.SelectSingleNode("NEXTIDCOLLECTION/NEXTID");
                    if (objXPathNavigatorNextIDSearchOutputXML_NEXTID != null)
                    {
                        objXPathNavigatorNextIDSearchOutputXML_PK = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("NEXTIDPK");
                        if (objXPathNavigatorNextIDSearchOutputXML_PK != null)
                        {
                            str_NextIDPK = objXPathNavigatorNextIDSearchOutputXML_PK.InnerXml.ToString();
                        }

                        objXPathNavigatorNextIDSearchOutputXML_VALUE = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("INITIALVALUE");
                        if (objXPathNavigatorNextIDSearchOutputXML_VALUE != null)
                        {
                            str_OutputXML = objXPathNavigatorNextIDSearchOutputXML_VALUE.InnerXml.ToString();
                            if (!string.IsNullOrEmpty(str_OutputXML))
                            {
                                lng_InitialValue = Convert.ToInt64(str_OutputXML);
                            }
                        }

                        objXPathNavigatorNextIDSearchOutputXML_VALUE = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("MAXVALUE");
                        if (objXPathNavigatorNextIDSearchOutputXML_VALUE != null)
                        {
                            str_OutputXML = objXPathNavigatorNextIDSearchOutputXML_VALUE.InnerXml.ToString();
                            if (!string.IsNullOrEmpty(str_OutputXML))
                            {
                                lng_MaxValuePossible = Convert.ToInt64(str_OutputXML);
                            }
                        }

                        objXPathNavigatorNextIDSearchOutputXML_VALUE = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("NEXTID");
                        if (objXPathNavigatorNextIDSearchOutputXML_VALUE != null)
                        {
                            str_OutputXML = objXPathNavigatorNextIDSearchOutputXML_VALUE.InnerXml.ToString();
                            if (!string.IsNullOrEmpty(str_OutputXML))
                            {
                                lng_CurrentNextID = Convert.ToInt64(str_OutputXML);
                            }
                        }

                        objXPathNavigatorNextIDSearchOutputXML_VALUE = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("INCREAMENTBY");
                        if (objXPathNavigatorNextIDSearchOutputXML_VALUE != null)
                        {
                            str_OutputXML = objXPathNavigatorNextIDSearchOutputXML_VALUE.InnerXml.ToString();
                            if (!string.IsNullOrEmpty(str_OutputXML))
                            {
                                lng_IncreamentBy = Convert.ToInt64(str_OutputXML);
                            }
                        }

                        objXPathNavigatorNextIDSearchOutputXML_VALUE = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("PREFIX");
                        if (objXPathNavigatorNextIDSearchOutputXML_VALUE != null)
                        {
                            str_Prefix = objXPathNavigatorNextIDSearchOutputXML_VALUE.InnerXml.ToString();
                        }

                        objXPathNavigatorNextIDSearchOutputXML_VALUE = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("DELIMITER");
                        if (objXPathNavigatorNextIDSearchOutputXML_VALUE != null)
                        {
                            str_Delimiter = objXPathNavigatorNextIDSearchOutputXML_VALUE.InnerXml.ToString();
                        }


                        objXPathNavigatorNextIDSearchOutputXML_VALUE = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("RESETRULE");
                        if (objXPathNavigatorNextIDSearchOutputXML_VALUE != null)
                        {
                            str_ResetRule = objXPathNavigatorNextIDSearchOutputXML_VALUE.InnerXml.ToString();
                        }

                        objXPathNavigatorNextIDSearchOutputXML_VALUE = objXPathNavigatorNextIDSearchOutputXML_NEXTID.SelectSingleNode("MAXNOOFDIGITS");
                        if (objXPathNavigatorNextIDSearchOutputXML_VALUE != null)
                        {
                            str_OutputXML = objXPathNavigatorNextIDSearchOutputXML_VALUE.InnerXml.ToString();
                            if (!string.IsNullOrEmpty(str_OutputXML))
                            {
                                lng_MaxNoOfDigits = Convert.ToInt64(str_OutputXML);
                            }
                        }
                    }
                    else
                    {
                        //Data mismatch in the number series table
                        ErrObj = new ALEngineError();
                        ErrObj.AppendError("SERIESNAMENOTFOUND",
                          this.GetType().ToString(), "GetNextIDInSeries", null, str_ErrXml);

                        str_ErrXml = ErrObj.ErrorCollectionXML;
                        return str_ErrXml;
                    }

                    // The number handed out is the counter before advancing, with no padding.
                    // Example: PREFIX "INV", DELIMITER "-" and NEXTID 41 give "INV-41".
                    ObjectIDSeriesNumber = str_Prefix + str_Delimiter + lng_CurrentNextID;
                    // Upper bound: MAXVALUE when it is set. Otherwise MAXNOOFDIGITS nines, so 4
                    // digits give 9999. With neither set, the bound is 1,000,000,000.
                    if (lng_MaxNoOfDigits == 0 && lng_MaxValuePossible == 0)
                    {
                        lng_MaxValuePossible = lng_MaxValueSupported;
                    }
                    else if (lng_MaxNoOfDigits > 0 && lng_MaxValuePossible == 0)
                    {
                        str_OutputXML = "";
                        for (int iResetCount = 0; iResetCount < lng_MaxNoOfDigits; iResetCount++)
                        {
                            str_OutputXML = str_OutputXML + "9";
                        }
                        if (!string.IsNullOrEmpty(str_OutputXML))
                        {
                            lng_MaxValuePossible = Convert.ToInt64(str_OutputXML);
                        }
                    }

                    // The counter must be non-negative and the increment positive. With
                    // INCREAMENTBY 0, for example, ERR_ObjectIDSeriesGenerateNumber is returned
                    // and nothing is stored, though ObjectIDSeriesNumber is already filled.
                    if (lng_CurrentNextID >= 0 && lng_IncreamentBy > 0)
                    {
                        lng_NewNextID = lng_CurrentNextID + lng_IncreamentBy;
                    }
                    else
                    {
                        ErrObj = new ALEngineError();
                        ErrObj.AppendError("ERR_ObjectIDSeriesGenerateNumber",
                          this.GetType().ToString(), "GetNextIDInSeries", null, str_ErrXml);

                        str_ErrXml = ErrObj.ErrorCollectionXML;
                        return str_ErrXml;

                    }

                    // Wrap-around example: maximum 9999, counter 9999, increment 1. The next value
                    // 10000 exceeds the bound, so the stored counter becomes 0 under RESETRULE
                    // "ZERO" (any casing) or INITIALVALUE otherwise. The number returned this time
                    // is still the one ending in 9999.
                    if (lng_NewNextID < 0 || lng_NewNextID > lng_MaxValuePossible)
                    {
                        if (str_ResetRule.Equals("ZERO", StringComparison.CurrentCultureIgnoreCase))
                        {
                            lng_NewNextID = 0;
                        }
                        else
                        {
                            lng_NewNextID = lng_InitialValue;
                        }
                    }

                    sb_QueryFrame = new StringBuilder(100);
                    // The update carries only the record's key and the new counter.
                    sb_QueryFrame.Append(@"<NEXTID>
                                            <NEXTIDPK>" + str_NextIDPK + @"</NEXTIDPK>
                                            <NEXTID>" + lng_NewNextID.ToString() + @"</NEXTID>
                                          </NEXTID>");
                    str_OutputXML = sb_QueryFrame.ToString();

                    //Update the PK with new NEXTID Value
                    str_ErrXml = updateObjectIDSeries(ref str_OutputXML);
                    // A storing error is returned while ObjectIDSeriesNumber keeps the formatted
                    // number.
                    return str_ErrXml;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads WebServiceTimeout from appSettings as milliseconds. A missing or non-integer value
        /// falls back to 3600000 ms, which is one hour, while "120000" would give two minutes.
        /// </summary>
        public int GetWebServiceTimeout()
        {
            string str_WebServiceTimeout;
            int int_WebServiceTimeout;

            str_WebServiceTimeout = System.Configuration.ConfigurationManager.AppSettings["WebServiceTimeout"];

            if (Int32.TryParse(str_WebServiceTimeout, out int_WebServiceTimeout))
                return int_WebServiceTimeout;
            else
                return 3600000;     // Default Value = 1hour = 3600 sec 


        }

        /// <summary>
        /// Performs the same fetch-and-write step as the two loops in
        /// GenerateImportExcelTemplateForEntity, for any field iterator. Each field must have
        /// FIELDNAME and NAMEDHIERARCHYID children, or reading .Value throws. Files are named
        /// &lt;local path&gt;\&lt;id&gt;_NHHierarchy.xml.
        /// </summary>
        private void GetNamedHierarchyValue(XPathNodeIterator xpItr_NHFieldList, string str_MSOfficeProcessorLocalPath, ref ALTMSWS webservice_TMS)
        {
            String FName = null;
            String NHId = null;
            String NHHierarchyXml = null;
            String CompleteNHFileName = null;

            while (xpItr_NHFieldList.MoveNext())
            {
                FName = xpItr_NHFieldList.Current.SelectSingleNode("FIELDNAME").Value;
                NHId = xpItr_NHFieldList.Current.SelectSingleNode("NAMEDHIERARCHYID").Value;
                if (!string.IsNullOrEmpty(NHId))
                {
                    webservice_TMS.getNamedHierarchyValues(NHId, false, ref NHHierarchyXml);  // read all the NH values
                    if (!string.IsNullOrEmpty(NHHierarchyXml))
                    {
                        CompleteNHFileName = str_MSOfficeProcessorLocalPath + "\\" + NHId + "_NHHierarchy.xml";
                        System.IO.File.WriteAllText(CompleteNHFileName, NHHierarchyXml);
                    }
                }
            }
        }


        /// <summary>
        /// Reads the full type hierarchy of an entity type through GetTypeData with a RELATION
        /// READTYPEHIERARCHY operation. CopyEntityInstance expects the result rooted at TYPE, with
        /// RELATEDFACETTYPECOLLECTION and RELATEDENTITYTYPECOLLECTION children.
        /// </summary>
        public string GetAssociatedObjectTypeHierarchy(String EntityTypeName, ref String AssociatedTypeRelshipXML)
        {
            ALEngineError ErrObj = null;
            Operation OperObj = null;
            string str_ErrXml = null;
            OMInterface OMIObj = null;
            string str_SearchOutputXML = null;
            string str_InputXml = null;
            OperationQueue OMQueueObj = null;
            try
            {
                OMQueueObj = new OperationQueue(false);
                OperObj = new Operation("RELATION", "READTYPEHIERARCHY");
                OperObj.AddParameter("TYPENAME", EntityTypeName);
                OperObj.AddParameter("OBJECTTYPE", "ENTITY");
                OperObj.AddParameter("HIERARCHYLEVEL", "ALL");
                OMQueueObj.AddOperation(OperObj);
                str_InputXml = OMQueueObj.Xml;
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                str_ErrXml = OMIObj.GetTypeData(str_InputXml, ref AssociatedTypeRelshipXML);
                if (str_ErrXml != null)
                {
                    string sError = ALEngineError.PrepareErrorXML(str_ErrXml);
                    return sError;
                }
            }
            catch (Exception Ex)
            {
                ErrObj = new ALEngineError();
                ErrObj.AppendError("ERR_INFRASTRUCTUREENGINE_FAILED_TO_RETRIEVE_ASSOCIATED_TYPES"
                    , this.GetType().ToString(), "GetAssociatedObjectTypeHierarchy", Ex, null);

                string sError = ErrObj.ErrorCollectionXML;
                return sError;
            }
            return null;
        }

        /// <summary>
        /// For every element named RelationshipName anywhere in the document, sets TYPE="RELATION"
        /// and adds TrackChanges when the entity tracks changes. It also deletes the grandchildren
        /// named PrimaryKeyName.
        /// </summary>
        private string RemovePrimaryKeyNodes(string PrimaryKeyName, string RelationshipName, XmlDocument ObjectCollectionXMLDoc, string str_TrackChangesForEntity)
        {
            StringBuilder stringBuilder1 = null;
            XmlNodeList xNL_RelatedEntities = null;
            XmlNodeList xNL_PrimaryKeyNodes = null;
            ALEngineError ErrObj = null;
            List<XmlNode> objxml_toremove = null;

            try
            {
                objxml_toremove = new List<XmlNode>();
                stringBuilder1 = new StringBuilder(15);
                stringBuilder1.AppendFormat("//{0}", RelationshipName);
                xNL_RelatedEntities = ObjectCollectionXMLDoc.SelectNodes(stringBuilder1.ToString());
                foreach (XmlNode xRelatedEntity in xNL_RelatedEntities)
                {
                    ((XmlElement)xRelatedEntity).SetAttribute("TYPE", "RELATION");
                    if (string.Compare(str_TrackChangesForEntity, "YES", true) == 0)
                        ((XmlElement)xRelatedEntity).SetAttribute("TrackChanges", "TRUE");
                    stringBuilder1.Remove(0, stringBuilder1.Length);
                    stringBuilder1.AppendFormat("*/{0}", PrimaryKeyName);
                    xNL_PrimaryKeyNodes = xRelatedEntity.SelectNodes(stringBuilder1.ToString());

                    // Nodes are collected first and removed in a second loop, so the list being
                    // enumerated is never changed during its own enumeration.
                    objxml_toremove.Clear();
                    foreach (XmlNode xPrimaryKeyNode in xNL_PrimaryKeyNodes)
                    {
                        objxml_toremove.Add(xPrimaryKeyNode);
                    }
                    foreach (XmlNode xPrimaryKeyNode in objxml_toremove)
                    {
                        xPrimaryKeyNode.ParentNode.RemoveChild(xPrimaryKeyNode);
                    }
                }
            }
            catch (Exception Ex)
            {
                ErrObj = new ALEngineError();
                ErrObj.AppendError("ERR_INFRASTRUCTUREENGINE_REMOVING_PRIMARYKEY_NODES_FAILED", this.GetType().ToString(), "RemovePrimaryKeyNodes", Ex, null);
                string sError = ErrObj.ErrorCollectionXML;
                return sError;
            }
            return null;
        }
        #endregion "métodos privados"

        /// <summary>
        /// Builds a static report of storage locations per tenant. For each tenant in the
        /// TenantList it adds the file and XML mount points from tenant settings and every
        /// non-empty vault mount point from a search. Any failure aborts the whole report and
        /// leaves OutPutXml null.
        /// </summary>
        public static string GetAllProtectedFolders(out string OutPutXml)
        {
            string str_ErrXml = null;
            string str_TenantListXML = null;
            StringBuilder objSB_Outxml = new StringBuilder(1024);

            OutPutXml = null;

            try
            {
                // Without a TenantList element the list stays null. The StringReader constructor
                // then throws ArgumentNullException, which the catch turns into error XML.
                str_ErrXml = GetAllTenants(ref str_TenantListXML);

                if (string.IsNullOrEmpty(str_ErrXml))
                {
                    WelbezaSearch objSearchWS = null;
                    XPathDocument xPathDocTenantList = new XPathDocument(new System.IO.StringReader(str_TenantListXML));
                    XPathNavigator xPathNavTenantList = xPathDocTenantList.CreateNavigator();

                    XPathNodeIterator xPathTenantIter = xPathNavTenantList.Select("TenantList/Tenant");

                    string sTenantName = null;
                    string sMountPoint = null;

                    ALCommon objALCommon = new ALCommon();

                    // Example output: <TENANTCOLLECTION><TENANT Name="acme"><MOUNTPOINT
                    // Type='FILEMOUNTPOINT' Path="..."/>…</TENANT></TENANTCOLLECTION>.
                    objSB_Outxml.Append("<TENANTCOLLECTION>");
                    while (xPathTenantIter.MoveNext())
                    {
                        sTenantName = xPathTenantIter.Current.GetAttribute("Name", "");

                        objSB_Outxml.AppendFormat("<TENANT Name=\"{0}\">", sTenantName);

                        //File MOUNTPOINT
                        str_ErrXml = objALCommon.GetTenantSetting(sTenantName, "CONFIGURATION/FILESYSTEM/MOUNTPOINT", out sMountPoint);
                        // Each path passes through TrimAndReplaceSpecialChars before it goes into
                        // the Path attribute.
                        if (string.IsNullOrEmpty(str_ErrXml))
                            objSB_Outxml.AppendFormat("<MOUNTPOINT Type='FILEMOUNTPOINT' Path=\"{0}\" />", ALSpecialCharHandling.TrimAndReplaceSpecialChars(sMountPoint));
                        else
                        {
                            return ALEngineError.PrepareErrorXML("Error Reading File MountPoint for Tenant " + sTenantName + " : " + str_ErrXml);
                        }

                        //XML MOUNTPOINT
                        str_ErrXml = objALCommon.GetTenantSetting(sTenantName, "CONFIGURATION/XMLFILESYSTEM/XMLMOUNTPOINT", out sMountPoint);
                        if (string.IsNullOrEmpty(str_ErrXml))
                            objSB_Outxml.AppendFormat("<MOUNTPOINT Type='XMLMOUNTPOINT' Path=\"{0}\" />", ALSpecialCharHandling.TrimAndReplaceSpecialChars(sMountPoint));
                        else
                        {
                            return ALEngineError.PrepareErrorXML("Error Reading Xml MountPoint for Tenant " + sTenantName + " : " + str_ErrXml);
                        }

                        //Vault MOUNTPOINT
                        StringBuilder strSearchInputXML = new StringBuilder(1024);
                        string strOutputXML = null;
                        // The vault search carries its own session info: user and session 0,
                        // language English, no authorization check. This static method has no
                        // instance context to supply.
                        strSearchInputXML.Append("<SEARCH>\r\n"
                            + "<SESSIONINFO SessionID='0' UserID='0' TenantName='" + sTenantName + "' Language='English'/>\r\n"
                            + "<TARGETOBJECT>VAULT</TARGETOBJECT>\r\n"
                            + "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n"
                            + "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n"
                            + "<SEARCHALLFACETS>False</SEARCHALLFACETS>\r\n"
                            + "<TARGETENTITY>\r\n"
                            + "<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n<FILTERLIST/>\r\n<SELECTLIST>\r\n"
                            + "<EXPRESSION>\r\n<FIELDNAME>VAULTID</FIELDNAME>\r\n<ALIAS>VAULTID</ALIAS>\r\n</EXPRESSION>\r\n"
                            + "<EXPRESSION>\r\n<FIELDNAME>MOUNTPOINT</FIELDNAME>\r\n<ALIAS>MOUNTPOINT</ALIAS>\r\n</EXPRESSION>\r\n"
                            + "</SELECTLIST>\r\n</TARGETENTITY>\r\n</SEARCH>");
                        // A new search web-service client is created for each tenant.
                        objSearchWS = new WelbezaSearch();
                        str_ErrXml = objSearchWS.GetHierarchialData(strSearchInputXML.ToString(), ref strOutputXML);
                        if (string.IsNullOrEmpty(str_ErrXml))
                        {
                            XPathDocument xpathDocVaults = new XPathDocument(new System.IO.StringReader(strOutputXML));
                            XPathNavigator xpathNavVaults = xpathDocVaults.CreateNavigator();
                            XPathNodeIterator xpItrVaultMountPoints = xpathNavVaults.Select("VAULTCOLLECTION/VAULT");

                            while (xpItrVaultMountPoints.MoveNext())
                            {
                                // Each VAULT must contain MOUNTPOINT, and empty paths are skipped.
                                sMountPoint = xpItrVaultMountPoints.Current.SelectSingleNode("MOUNTPOINT").Value;
                                if (!string.IsNullOrEmpty(sMountPoint))
                                    objSB_Outxml.AppendFormat("<MOUNTPOINT Type='VAULTMOUNTPOINT' Path=\"{0}\" />", ALSpecialCharHandling.TrimAndReplaceSpecialChars(sMountPoint));
                            }
                        }
                        else
                        {
                            return ALEngineError.PrepareErrorXML("Error Getting Vaults for Tenant " + sTenantName + "  : " + str_ErrXml);
                        }                        
                       
                        objSB_Outxml.Append("</TENANT>");
                    }
                    objSB_Outxml.Append("</TENANTCOLLECTION>");
                    OutPutXml = objSB_Outxml.ToString();
                }
                else
                {
                    return ALEngineError.PrepareErrorXML("Error Processing GetAllTenants Call : " + str_ErrXml);
                }
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareErrorXML("Error Processing GetAllProtectedFolders Call : " + ex.Message);
            }

            // The report travels in OutPutXml; a null return means success.
            return null;
        }
    }
}
