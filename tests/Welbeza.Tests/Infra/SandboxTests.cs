/*
 * Drives the SandboxEngine class through the example program, with one process per call. It checks
 * sandbox creation, the rule that an update needs the lock held by the caller, and aborting. Each
 * test builds its own temporary install, so the entity store read back through Store holds only
 * what that test made. Create must run first in each test, because the later calls need the
 * sandbox ID it parses from the output.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Welbeza.Tests.Infra
{
    /// <summary>Sandboxes of part 008: create, the lock rule of updates, abort.</summary>
    public class SandboxTests
    {
        /// <summary>
        /// Every call here passes a user ID, so --user is always sent and the engine call runs as
        /// that user of the tenant.
        /// </summary>
        private static string Sandbox(InfraInstall obj_Install, string str_User, params string[] args)
        {
            return obj_Install.RunAs(str_User, InfraInstall.ASSEMBLY, "SandboxEngine", args);
        }

        /// <summary>
        /// Creates a sandbox as user 102 and takes the digits of the first SANDBOXID element in the
        /// output. If none is printed, the match fails and the ID returned is an empty string.
        /// </summary>
        private static string Create(InfraInstall obj_Install)
        {
            string str_Out = Sandbox(obj_Install, "102", "CreateSandbox", "Plan", "<PLAN><NAME>Q1</NAME></PLAN>", "<NOTE>draft</NOTE>", "<RELATIONSHIPXML/>");
            Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
            return Regex.Match(str_Out, "<SANDBOXID>(\\d+)</SANDBOXID>").Groups[1].Value;
        }

        [Fact]
        public void CreateSandboxStoresADraftOfTheCreator()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Create(obj_Install);
                string str_Store = obj_Install.Store;
                Assert.Contains("<STATUS>Draft</STATUS>", str_Store);
                Assert.Contains("<SANDBOX_CREATOR TYPE=\"RELATION\">102</SANDBOX_CREATOR>", str_Store);
                Assert.Contains("<ISSANDBOXLOCKED>0</ISSANDBOXLOCKED>", str_Store);
            }
        }

        [Fact]
        public void UpdateSandboxNeedsTheLockOfTheUser()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_ID = Create(obj_Install);
                string str_Change = "<SANDBOX><SANDBOXID>" + str_ID + "</SANDBOXID><SANDBOX_XML><PLAN><NAME>Q2</NAME></PLAN></SANDBOX_XML></SANDBOX>";
                // The unlocked sandbox refuses the change, and the output carries
                // ASSOCIATION_DELETION_FAILED rather than a null return.
                Assert.Contains("ASSOCIATION_DELETION_FAILED", Sandbox(obj_Install, "102", "UpdateSandbox", str_Change));
                // The lock update sets the locked flag, names user 102 as holder and adds a LOCK
                // log entry. Only after it does the same change succeed and reach the store.
                string str_Lock = "<SANDBOX><SANDBOXID>" + str_ID + "</SANDBOXID><ISSANDBOXLOCKED>1</ISSANDBOXLOCKED><SANDBOX_LOCKEDBY TYPE='RELATION'>102</SANDBOX_LOCKEDBY>"
                    + "<SANDBOX_SANDBOXLOGINFO><SANDBOXLOGINFO><OPERATION>LOCK</OPERATION></SANDBOXLOGINFO></SANDBOX_SANDBOXLOGINFO></SANDBOX>";
                Assert.Equal("(null)", InfraInstall.Value(Sandbox(obj_Install, "102", "UpdateSandbox", str_Lock), "RETURN"));
                Assert.Equal("(null)", InfraInstall.Value(Sandbox(obj_Install, "102", "UpdateSandbox", str_Change), "RETURN"));
                Assert.Contains("<NAME>Q2</NAME>", obj_Install.Store);
            }
        }

        [Fact]
        public void UpdateSandboxOfANonAdministratorChecksWhoHoldsTheLock()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Users 200 and 201 are created first through InfrastructureEngineClass so that
                // sandbox calls can run as them.
                obj_Install.Iec("CreateEntityInstance", "<USER><USERID>200</USERID><LOGINNAME>jdoe</LOGINNAME></USER>");
                obj_Install.Iec("CreateEntityInstance", "<USER><USERID>201</USERID><LOGINNAME>mroe</LOGINNAME></USER>");
                string str_ID = Create(obj_Install);
                // User 200 takes the lock; this call's output is not checked, since the two calls
                // below show its effect.
                Sandbox(obj_Install, "200", "UpdateSandbox", "<SANDBOX><SANDBOXID>" + str_ID + "</SANDBOXID><ISSANDBOXLOCKED>1</ISSANDBOXLOCKED>"
                    + "<SANDBOX_LOCKEDBY TYPE='RELATION'>200</SANDBOX_LOCKEDBY><SANDBOX_SANDBOXLOGINFO><SANDBOXLOGINFO><OPERATION>LOCK</OPERATION></SANDBOXLOGINFO></SANDBOX_SANDBOXLOGINFO></SANDBOX>");
                string str_Change = "<SANDBOX><SANDBOXID>" + str_ID + "</SANDBOXID><STATUS>Review</STATUS></SANDBOX>";
                // User 201 does not hold the lock and is refused, while the holder, 200, may make
                // the same status change.
                Assert.Contains("ASSOCIATION_DELETION_FAILED", Sandbox(obj_Install, "201", "UpdateSandbox", str_Change));
                Assert.Equal("(null)", InfraInstall.Value(Sandbox(obj_Install, "200", "UpdateSandbox", str_Change), "RETURN"));
            }
        }

        [Fact]
        public void AbortSandboxMarksItAborted()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_ID = Create(obj_Install);
                Assert.Equal("(null)", InfraInstall.Value(Sandbox(obj_Install, "102", "AbortSandbox", "<SANDBOX><SANDBOXID>" + str_ID + "</SANDBOXID></SANDBOX>"), "RETURN"));
                Assert.Contains("<STATUS>Aborted</STATUS>", obj_Install.Store);
                // An ID with no sandbox in this fresh store gives the abort failure code instead
                // of a null return.
                Assert.Contains("INFRASTRUCTUREENGINE_SANDBOX_ABORT_FAILED", Sandbox(obj_Install, "102", "AbortSandbox", "<SANDBOX><SANDBOXID>999</SANDBOXID></SANDBOX>"));
            }
        }
    }
}
