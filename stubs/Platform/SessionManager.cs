// Stand-in for the platform's session manager (authentication against the stored users). Users are USER entities in
// the tenant's entity store; sessions are SESSION entities there; system-connect tokens are kept in the store of the
// install (<install>Data). Passwords are kept and passed encrypted (ALCommon.Encrypt).
using System;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using Welbeza.PlatformStandIn;

namespace Welbeza
{
    /// <summary>Signs users in and out, keeps sessions, registers users and changes passwords. Each method returns null or error XML.</summary>
    public class SessionManagerInterfaceClass
    {
        #region Fields
        private ulong ulng_SessionID;
        private ulong ulng_UserID;
        private string str_Language;
        private string str_TenantName;
        #endregion

        public SessionManagerInterfaceClass(ulong SessionID, ulong UserID, string Language, string TenantName)
        {
            ulng_SessionID = SessionID;
            ulng_UserID = UserID;
            str_Language = Language;
            str_TenantName = TenantName;
        }

        #region Sign-in
        /// <summary>
        /// Checks a login name and password against the stored user. A wrong password counts a failure; at the tenant's
        /// LOGINFAILURECOUNT the account is locked (AUTOUNLOCKHOURS later it opens again; 0 keeps it locked).
        /// </summary>
        public string AuthenticateUser(string LoginName, string Password, string IPAddress, string Mode, string CallerIdentity,
            ref ulong SessionID, ref string UserInfoXML, ref bool IsAccountLocked)
        {
            lock (EntityStore.obj_Lock)
            {
                EntityStore obj_Store = EntityStore.Get(str_TenantName);
                XmlElement xe_User = FindUser(obj_Store, "LOGINNAME", LoginName);
                if (xe_User == null) return Error("INVALID_LOGIN", "The login name or the password is wrong.");
                if (Field(xe_User, "STATUS") == "Locked")
                {
                    int int_Hours = Setting("AUTOUNLOCKHOURS", 0);
                    DateTime dt_Locked;
                    if (int_Hours > 0 && DateTime.TryParse(Field(xe_User, "ACCOUNTLOCKEDON"), out dt_Locked) && DateTime.Now >= dt_Locked.AddHours(int_Hours))
                    {
                        SetField(xe_User, "STATUS", "Active");
                        SetField(xe_User, "LOGINFAILURECOUNT", "0");
                    }
                    else
                    {
                        IsAccountLocked = true;
                        return Error("ACCOUNT_LOCKED", "The account is locked.");
                    }
                }
                if (!SamePassword(Field(xe_User, "PASSWORD"), Password))
                {
                    int int_Failures = Convert.ToInt32("0" + Field(xe_User, "LOGINFAILURECOUNT")) + 1;
                    SetField(xe_User, "LOGINFAILURECOUNT", int_Failures.ToString());
                    int int_Limit = Setting("LOGINFAILURECOUNT", 0);
                    if (int_Limit > 0 && int_Failures >= int_Limit)
                    {
                        SetField(xe_User, "STATUS", "Locked");
                        SetField(xe_User, "ACCOUNTLOCKEDON", DateTime.Now.ToString("s"));
                        SetField(xe_User, "ACCOUNTLOCKEDDATE", ALCommon.DateTimeToXml(DateTime.Now), true);
                        IsAccountLocked = true;
                    }
                    obj_Store.Save();
                    return Error(IsAccountLocked ? "ACCOUNT_LOCKED" : "INVALID_LOGIN", "The login name or the password is wrong.");
                }
                SetField(xe_User, "LOGINFAILURECOUNT", "0");
                SessionID = OpenSession(obj_Store, Field(xe_User, "USERID"), IPAddress, Mode);
                UserInfoXML = UserInfo(xe_User);
                obj_Store.Save();
                return null;
            }
        }

        /// <summary>Checks the system user's key and password (as Welbeza.xml SYSTEMUSER keeps them) and issues an impersonation token.</summary>
        public string SystemConnect(string SystemUserLoginName, string SystemUserPassword, ref string ImpersonationToken)
        {
            XmlDocument obj_Config = new XmlDocument();
            obj_Config.Load(ALCommon.GetConfigurationXMLPath() + "Welbeza.xml");
            XmlNode xn_System = null;
            foreach (XmlNode xn_User in obj_Config.SelectNodes("Welbeza/SYSTEMUSER"))
            {
                if (SamePassword(OMInterface.Text(xn_User, "LOGINNAME"), SystemUserLoginName) && SamePassword(OMInterface.Text(xn_User, "PASSWORD"), SystemUserPassword)) xn_System = xn_User;
            }
            if (xn_System == null)
            {
                return Error("INVALID_SYSTEM_LOGIN", "The system user's key or password is wrong.");
            }
            lock (EntityStore.obj_Lock)
            {
                EntityStore obj_Store = SystemStore();
                string str_Token = Guid.NewGuid().ToString("N");
                XmlElement xe_Token = obj_Store.Doc.CreateElement("SYSTEMTOKEN");
                xe_Token.InnerXml = "<SYSTEMTOKENID>" + str_Token + "</SYSTEMTOKENID><ISSUEDON>" + DateTime.Now.ToString("s") + "</ISSUEDON>";
                obj_Store.Doc.DocumentElement.AppendChild(xe_Token);
                obj_Store.Save();
                ImpersonationToken = str_Token;
            }
            return null;
        }

        /// <summary>Opens a session for a stored user on a token from SystemConnect; the user's XML is &lt;USER&gt;&lt;USERID/&gt;...</summary>
        public string ImpersonateUser(string LoginName, string TenantName, string ImpersonationToken, string IPAddress, string Mode,
            string CallerIdentity, ref ulong SessionID, ref string UserInfoXML)
        {
            lock (EntityStore.obj_Lock)
            {
                if (string.IsNullOrEmpty(ImpersonationToken) || SystemStore().Find("SYSTEMTOKEN", ImpersonationToken) == null)
                {
                    return Error("INVALID_IMPERSONATION_TOKEN", "The impersonation token is not valid.");
                }
                EntityStore obj_Store = EntityStore.Get(TenantName);
                XmlElement xe_User = FindUser(obj_Store, "LOGINNAME", LoginName);
                if (xe_User == null) return Error("USER_READ_FAILED", "No user " + LoginName + " is stored in tenant " + TenantName + ".");
                SessionID = OpenSession(obj_Store, Field(xe_User, "USERID"), IPAddress, Mode);
                UserInfoXML = UserInfo(xe_User);
                obj_Store.Save();
                return null;
            }
        }

        /// <summary>True where the session is open and belongs to the user.</summary>
        public string IsSessionValid(ref bool IsValid)
        {
            lock (EntityStore.obj_Lock)
            {
                XmlElement xe_Session = EntityStore.Get(str_TenantName).Find("SESSION", ulng_SessionID.ToString());
                IsValid = xe_Session != null && Field(xe_Session, "USERID") == ulng_UserID.ToString() && Field(xe_Session, "ISACTIVE") == "1";
                return null;
            }
        }

        /// <summary>Closes a user's session.</summary>
        public string SignOut(ulong UserID, ulong SessionID)
        {
            lock (EntityStore.obj_Lock)
            {
                EntityStore obj_Store = EntityStore.Get(str_TenantName);
                XmlElement xe_Session = obj_Store.Find("SESSION", SessionID.ToString());
                if (xe_Session == null || Field(xe_Session, "USERID") != UserID.ToString() || Field(xe_Session, "ISACTIVE") != "1")
                {
                    return Error("SESSION_NOT_FOUND", "No open session " + SessionID + " of user " + UserID + ".");
                }
                SetField(xe_Session, "ISACTIVE", "0");
                SetField(xe_Session, "SIGNEDOUTON", DateTime.Now.ToString("s"));
                obj_Store.Save();
                return null;
            }
        }
        #endregion

        #region Users and passwords
        /// <summary>Stores a new user from INPUTXML/OPERATION/PARAM/USER; the login name must be free.</summary>
        public string RegisterUser(string InputXML)
        {
            try
            {
                XmlDocument obj_Input = new XmlDocument();
                obj_Input.LoadXml(InputXML);
                XmlElement xe_User = (XmlElement)obj_Input.SelectSingleNode("INPUTXML/OPERATION/PARAM/USER");
                if (xe_User == null || OMInterface.Text(xe_User, "LOGINNAME").Length == 0 || OMInterface.Text(xe_User, "PASSWORD").Length == 0)
                {
                    return Error("USER_REGISTRATION_FAILED", "The user's login name and password are required.");
                }
                lock (EntityStore.obj_Lock)
                {
                    if (FindUser(EntityStore.Get(str_TenantName), "LOGINNAME", OMInterface.Text(xe_User, "LOGINNAME")) != null)
                    {
                        return Error("USER_ALREADY_EXISTS", "The login name " + OMInterface.Text(xe_User, "LOGINNAME") + " is in use.");
                    }
                    XmlElement xe_Status = (XmlElement)xe_User.SelectSingleNode("STATUS");
                    if (xe_Status == null) xe_User.AppendChild(obj_Input.CreateElement("STATUS")).InnerText = "Active";
                    string str_Stored = null;
                    string str_Error = Store.Create(ulng_UserID, str_Language, str_TenantName, xe_User.OuterXml, ref str_Stored);
                    if (str_Error != null)
                    {
                        ALEngineError obj_Error = new ALEngineError();
                        obj_Error.AppendError("USER_REGISTRATION_FAILED", GetType().ToString(), "RegisterUser", null, str_Error);
                        return obj_Error.ErrorCollectionXML;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return Error("USER_REGISTRATION_FAILED", ex.Message);
            }
        }

        /// <summary>The stored (encrypted) password of the user with an e-mail address.</summary>
        public string GetUserPassword(string EmailID, ref string UserPassword)
        {
            lock (EntityStore.obj_Lock)
            {
                XmlElement xe_User = FindUser(EntityStore.Get(str_TenantName), "EMAILID", EmailID);
                if (xe_User == null) return Error("USER_READ_FAILED", "No user has the e-mail address " + EmailID + ".");
                UserPassword = Field(xe_User, "PASSWORD");
                return null;
            }
        }

        /// <summary>Changes a user's password where the old one is right and the new one keeps the tenant's password policy.</summary>
        public string ChangePassword(ulong UserID, string OldPassword, string NewPassword)
        {
            lock (EntityStore.obj_Lock)
            {
                EntityStore obj_Store = EntityStore.Get(str_TenantName);
                XmlElement xe_User = obj_Store.Find("USER", UserID.ToString());
                if (xe_User == null) return Error("USER_READ_FAILED", "No user " + UserID + " is stored.");
                if (!SamePassword(Field(xe_User, "PASSWORD"), OldPassword)) return Error("INVALID_OLD_PASSWORD", "The old password is wrong.");
                int int_MinLength = Setting("PASSWORDPOLICIES/MINIMUMLENGTH", 0);
                if (Plain(NewPassword).Length < int_MinLength)
                {
                    return Error("PASSWORD_POLICY_VIOLATED", "The password must have at least " + int_MinLength + " characters.");
                }
                SetField(xe_User, "PASSWORD", ALCommon.Encrypt(Plain(NewPassword)));
                obj_Store.Save();
                return null;
            }
        }

        /// <summary>The tenant's PASSWORDPOLICIES settings.</summary>
        public string GetPasswordPolicies(ref string OutputXML)
        {
            XmlDocument obj_Tenant = new XmlDocument();
            obj_Tenant.Load(ALCommon.GetTenantXMLPath(str_TenantName));
            XmlNode xn_Policies = obj_Tenant.SelectSingleNode("//PASSWORDPOLICIES");
            if (xn_Policies == null) return Error("PASSWORDPOLICIES_NOT_FOUND", "The tenant has no password policies.");
            OutputXML = xn_Policies.OuterXml;
            return null;
        }
        #endregion

        #region Helpers
        private static EntityStore SystemStore()
        {
            return EntityStore.Get("Data\\System");
        }

        private ulong OpenSession(EntityStore obj_Store, string str_UserID, string str_IPAddress, string str_Mode)
        {
            ulong ulng_Session = 0;
            UniqueID.Read(ref ulng_Session);
            XmlElement xe_Session = obj_Store.Doc.CreateElement("SESSION");
            xe_Session.InnerXml = "<SESSIONID>" + ulng_Session + "</SESSIONID><USERID>" + str_UserID + "</USERID><ISACTIVE>1</ISACTIVE><IPADDRESS>"
                + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_IPAddress) + "</IPADDRESS><MODE>"
                + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Mode) + "</MODE><SIGNEDINON>" + DateTime.Now.ToString("s") + "</SIGNEDINON>";
            obj_Store.Doc.DocumentElement.AppendChild(xe_Session);
            return ulng_Session;
        }

        private static string UserInfo(XmlElement xe_User)
        {
            StringBuilder sb_User = new StringBuilder("<USER>");
            foreach (string str_Field in new string[] { "USERID", "LOGINNAME", "FIRSTNAME", "LASTNAME", "EMAILID" })
            {
                sb_User.AppendFormat("<{0}>{1}</{0}>", str_Field, ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(Field(xe_User, str_Field)));
            }
            return sb_User.Append("</USER>").ToString();
        }

        private static XmlElement FindUser(EntityStore obj_Store, string str_Field, string str_Value)
        {
            foreach (XmlElement xe_User in obj_Store.Instances("USER"))
            {
                if (string.Equals(Field(xe_User, str_Field), (str_Value ?? "").Trim(), StringComparison.OrdinalIgnoreCase)) return xe_User;
            }
            return null;
        }

        /// <summary>The plain text of a password given encrypted or plain.</summary>
        private static string Plain(string str_Password)
        {
            try { return ALCommon.Decrypt(str_Password); }
            catch (Exception) { return str_Password ?? string.Empty; }
        }

        private static bool SamePassword(string str_Stored, string str_Given)
        {
            return !string.IsNullOrEmpty(str_Given) && Plain(str_Stored) == Plain(str_Given);
        }

        private int Setting(string str_Key, int int_Default)
        {
            string str_Value;
            new ALCommon().GetTenantSetting(str_TenantName, str_Key, out str_Value);
            int int_Value;
            return int.TryParse(str_Value, out int_Value) ? int_Value : int_Default;
        }

        private static string Field(XmlElement xe_Entity, string str_Field)
        {
            return OMInterface.Text(xe_Entity, str_Field);
        }

        private static void SetField(XmlElement xe_Entity, string str_Field, string str_Value, bool bln_Markup = false)
        {
            XmlNode xn_Field = xe_Entity.SelectSingleNode(str_Field);
            if (xn_Field == null) xn_Field = xe_Entity.AppendChild(xe_Entity.OwnerDocument.CreateElement(str_Field));
            if (bln_Markup) xn_Field.InnerXml = str_Value; else xn_Field.InnerText = str_Value;
        }

        private static string Error(string str_Code, string str_Message)
        {
            return "<ERRORCOLLECTION><ERROR><ERRORCODE>" + str_Code + "</ERRORCODE><MESSAGE>"
                + ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(str_Message) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
        }
        #endregion
    }
}
