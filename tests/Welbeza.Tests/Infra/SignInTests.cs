/*
 * Exercises the sign-in calls of InfrastructureEngineClass through the example program, on a new
 * temporary install for each test. It covers Connect and session checks, lockout after wrong
 * passwords, system connect with impersonation, user registration, password change under the
 * tenant's policy, and password lookup by e-mail address. Each engine call is its own process, so
 * a session opened by one call reaches the next only by passing its SessionID with --session.
 * REGISTRATION wraps a new user 200 record in the INPUTXML form that both registration calls take.
 */
using Xunit;

namespace Welbeza.Tests.Infra
{
    /// <summary>Sign-in, sessions, passwords and registration of part 008, run through examples/EngineExample.</summary>
    public class SignInTests
    {
        /// <summary>
        /// Internal, so it is visible to other tests in this assembly; REGISTRATION also uses it as
        /// the new user's password.
        /// </summary>
        internal const string ADMIN_PASSWORD = "XXQyPWrWiwWcpQAX2oH8pD==";
        private const string SYSTEM_KEY = "DjUvNw+HjyYauvbuxN++bWSzK3Ju9kMYXrQt1Pajjjg=";
        private const string SYSTEM_PASSWORD = "DjYvAq+ZgvCiursgoB++nJRTJ1Y7JGRvecKI8dHviPU=";
        private const string REGISTRATION = "<INPUTXML><OPERATION><PARAM Name=\"INPUTXML\"><USER><USERID>200</USERID><LOGINNAME>jdoe</LOGINNAME><PASSWORD>"
            + ADMIN_PASSWORD + "</PASSWORD><FIRSTNAME>John</FIRSTNAME><LASTNAME>Doe</LASTNAME><EMAILID>jdoe@acme.example</EMAILID><PHONENUMBER>555</PHONENUMBER><COMPANY>Acme</COMPANY><COUNTRY>US</COUNTRY>"
            + "<USER_REGISTRATIONINFORMATION><USERREGISTRATIONINFO><REFERREDBY>Admin</REFERREDBY><PURPOSEOFREGISTRATION>Trial</PURPOSEOFREGISTRATION>"
            + "</USERREGISTRATIONINFO></USER_REGISTRATIONINFORMATION></USER></PARAM></OPERATION></INPUTXML>";

        /// <summary>
        /// Passes the login and password, then fixed client details in the order Connect takes
        /// them. No --user is sent, because Iec passes a null user.
        /// </summary>
        internal static string Connect(InfraInstall obj_Install, string str_Login, string str_Password)
        {
            return obj_Install.Iec("Connect", str_Login, str_Password, "127.0.0.1", "WEB", "Tests", "0", "");
        }

        [Fact]
        public void ConnectOpensASessionThatSignOutCloses()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Out = Connect(obj_Install, "admin", ADMIN_PASSWORD);
                Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
                Assert.Contains("<USERID>102</USERID>", InfraInstall.Value(str_Out, "UserInfoXML"));
                string str_Session = InfraInstall.Value(str_Out, "SessionID");
                // IsValid is the printed out value. It reads True while the session is open and
                // False after SignOut, which gets the same session both as --session and as its
                // argument.
                Assert.Equal("True", InfraInstall.Value(obj_Install.Run("--session", str_Session, InfraInstall.ASSEMBLY, "InfrastructureEngineClass", "IsSessionValid", "false"), "IsValid"));
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Run("--session", str_Session, InfraInstall.ASSEMBLY, "InfrastructureEngineClass", "SignOut", str_Session), "RETURN"));
                Assert.Equal("False", InfraInstall.Value(obj_Install.Run("--session", str_Session, InfraInstall.ASSEMBLY, "InfrastructureEngineClass", "IsSessionValid", "false"), "IsValid"));
            }
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndTheThirdLocksTheAccount()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Three wrong passwords in a row: the first is refused as INVALID_LOGIN, the
                // second's output is not checked, and the third reports ACCOUNT_LOCKED.
                Assert.Contains("INVALID_LOGIN", Connect(obj_Install, "Admin", "wrong"));
                Connect(obj_Install, "Admin", "wrong");
                string str_Out = Connect(obj_Install, "Admin", "wrong");
                Assert.Contains("ACCOUNT_LOCKED", str_Out);
                // Once the account is locked, even the right password is refused, and the store
                // holds an entry with TypeID 7451.
                Assert.Contains("ACCOUNT_LOCKED", Connect(obj_Install, "Admin", ADMIN_PASSWORD));
                Assert.Contains("TypeID=\"7451\"", obj_Install.Store);
            }
        }

        [Fact]
        public void ALockoutWithoutAutoUnlockTellsTheUserTheAdministratorsAddress()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Tenant = obj_Install.InstallDir + "Acme/Configuration/XML/Acme.xml";
                // Changes AUTOUNLOCKHOURS from 1 to 0 in the tenant file. Replace matches only the
                // text with the value 1, so the file must hold exactly that for the change to take
                // effect.
                System.IO.File.WriteAllText(str_Tenant, System.IO.File.ReadAllText(str_Tenant).Replace("<AUTOUNLOCKHOURS>1<", "<AUTOUNLOCKHOURS>0<"));
                obj_Install.Iec("CreateEntityInstance", "<USER><USERID>200</USERID><LOGINNAME>jdoe</LOGINNAME><PASSWORD>" + ADMIN_PASSWORD + "</PASSWORD>"
                    + "<FIRSTNAME>John</FIRSTNAME><LASTNAME>Doe</LASTNAME><EMAILID>jdoe@acme.example</EMAILID><STATUS>Active</STATUS></USER>");
                // Three wrong logins lock the account, so the fourth wrong one reports
                // ACCOUNT_LOCKED.
                for (int i = 0; i < 3; i++) Connect(obj_Install, "jdoe", "wrong");
                Assert.Contains("ACCOUNT_LOCKED", Connect(obj_Install, "jdoe", "wrong"));
                System.Xml.XmlDocument obj_Store = new System.Xml.XmlDocument();
                obj_Store.LoadXml(obj_Install.Store);
                // Picks the notification of that type whose channel collection names user 200. If
                // none matches, xn_Mail is null, and the next line throws instead of failing an
                // assert.
                System.Xml.XmlNode xn_Mail = obj_Store.SelectSingleNode("STORE/NOTIFICATION/NOTIFICATIONXML/NOTIFICATION[@TypeID='7451'][CHANNELCOLLECTION//USERID='200']");
                Assert.Equal("admin@acme.example", xn_Mail.SelectSingleNode("MESSAGE/ADMINEMAIL").InnerText);
            }
        }

        [Fact]
        public void SystemConnectTokenLetsImpersonateUser()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The token comes back through the ImpersonationToken out value; a printed (null)
                // would mean that none was issued.
                string str_Token = InfraInstall.Value(obj_Install.Iec("SystemConnect", SYSTEM_KEY, SYSTEM_PASSWORD, ""), "ImpersonationToken");
                Assert.NotEqual("(null)", str_Token);
                // Impersonating Admin of the tenant with that token returns the administrator's
                // user record, ID 102.
                string str_Out = obj_Install.Iec("ImpersonateUser", "Admin", "Acme", str_Token, "127.0.0.1", "INTERNAL", "Tests", "0", "");
                Assert.Contains("<USERID>102</USERID>", InfraInstall.Value(str_Out, "UserXML"));
                Assert.Contains("INVALID_SYSTEM_LOGIN", obj_Install.Iec("SystemConnect", SYSTEM_KEY, "wrong", ""));
            }
        }

        [Fact]
        public void RegisterUserAndStampNotificationStoresTheUserAndRefusesItsLoginTwice()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // With the flag true, the store then holds notifications with TypeID 6301 and
                // 6302, and the new login can connect with the password given in REGISTRATION.
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("RegisterUserAndStampNotification", REGISTRATION, "true"), "RETURN"));
                Assert.Contains("TypeID=\"6301\"", obj_Install.Store);
                Assert.Contains("TypeID=\"6302\"", obj_Install.Store);
                Assert.Equal("(null)", InfraInstall.Value(Connect(obj_Install, "jdoe", ADMIN_PASSWORD), "RETURN"));
                // Registering the same login a second time, here with the flag false, is refused
                // with UGM_LOGINNAMEALREADYINUSE_SHARED.
                Assert.Contains("UGM_LOGINNAMEALREADYINUSE_SHARED", obj_Install.Iec("RegisterUserAndStampNotification", REGISTRATION, "false"));
            }
        }

        [Fact]
        public void RegisterUserStoresTheUser()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("RegisterUser", REGISTRATION), "RETURN"));
                // Looked up by the new user's e-mail address, the stored password comes back equal
                // to the value given at registration.
                Assert.Equal(ADMIN_PASSWORD, InfraInstall.Value(obj_Install.Iec("GetUserPassword", "jdoe@acme.example", ""), "UserPassword"));
            }
        }

        [Fact]
        public void ChangePasswordKeepsThePolicyAndTheNewPasswordSignsIn()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Session = InfraInstall.Value(Connect(obj_Install, "Admin", ADMIN_PASSWORD), "SessionID");
                // The head carries the session option, class and method, user 102, the session and
                // the old password; Join appends the new password last.
                string[] arr_Head = { "--session", str_Session, InfraInstall.ASSEMBLY, "InfrastructureEngineClass", "ChangePassword", "102", str_Session, ADMIN_PASSWORD };
                // abc is three characters, below the policy's minimum length of 6, so it is
                // refused; Secret#9 passes and then signs in.
                Assert.Contains("PASSWORD_POLICY_VIOLATED", obj_Install.Run(Join(arr_Head, "abc")));
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Run(Join(arr_Head, "Secret#9")), "RETURN"));
                Assert.Equal("(null)", InfraInstall.Value(Connect(obj_Install, "Admin", "Secret#9"), "RETURN"));
                // Session 0, sent without --session, is refused as Session Invalid.
                Assert.Contains("Session Invalid", obj_Install.Iec("ChangePassword", "102", "0", "Secret#9", "Other#99"));
            }
        }

        [Fact]
        public void GetPasswordPoliciesReadsTheTenantsPolicies()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The output must equal this whole XML, so any extra policy element in the
                // tenant's configuration would fail the test.
                Assert.Equal("<PASSWORDPOLICIES><MINIMUMLENGTH>6</MINIMUMLENGTH></PASSWORDPOLICIES>", InfraInstall.Value(obj_Install.Iec("GetPasswordPolicies", ""), "OutputXML"));
            }
        }

        [Fact]
        public void GetUserPasswordRefusesAnUnknownAddress()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Assert.Contains("USER_READ_FAILED", obj_Install.Iec("GetUserPassword", "nobody@acme.example", ""));
            }
        }

        /// <summary>
        /// Returns a new array one longer than arr_Head, with str_Last at the end. arr_Head is left
        /// unchanged, so one head serves both ChangePassword calls.
        /// </summary>
        private static string[] Join(string[] arr_Head, string str_Last)
        {
            string[] arr_All = new string[arr_Head.Length + 1];
            arr_Head.CopyTo(arr_All, 0);
            arr_All[arr_Head.Length] = str_Last;
            return arr_All;
        }
    }
}
