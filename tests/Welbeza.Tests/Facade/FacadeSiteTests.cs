using System.IO;
using Xunit;

namespace Welbeza.Tests.Facade
{
    /// <summary>The facades' pages of the example site (examples/ListControlSite), served from a temp copy on a free port.</summary>
    public class FacadeSiteTests
    {
        [Fact]
        public void TheFormPageShowsTheFormAndALeftBarWithoutTheUnlicensedSection()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                obj_Install.AddToStore("<PAGE><PAGEID>1001</PAGEID><PAGENAME>Reports</PAGENAME></PAGE><PAGE><PAGEID>1002</PAGEID><PAGENAME>Projects</PAGENAME></PAGE>");
                string str_Repo = TestTree.RepoRoot();
                string str_Site = obj_Install.Root + "/site";
                Directory.CreateDirectory(str_Site + "/bin");
                foreach (string str_File in new[] { "Site.master", "Form.aspx", "web.config" })
                    File.Copy(Path.Combine(str_Repo, "examples/ListControlSite", str_File), Path.Combine(str_Site, str_File));
                foreach (string str_File in Directory.GetFiles(Path.Combine(str_Repo, "001_WelbezaSolutionsFacadeCommonFaca/bin/Debug")))
                    File.Copy(str_File, Path.Combine(str_Site, "bin", Path.GetFileName(str_File)), true);
                File.Copy(Path.Combine(str_Repo, "stubs/Xsp/bin/Debug/XspHost.exe"), str_Site + "/bin/XspHost.exe");
                string str_Form = "Form.aspx?SessionID=1&UserID=102&TenantName=Acme&Language=English";
                using (XspSite obj_Server = new XspSite(str_Site, obj_Install.Install.Registry, str_Form))
                {
                    string str_Page = obj_Server.Get(str_Form);
                    Assert.Contains(">New project</a>", str_Page);
                    Assert.Contains(">Find a project</a>", str_Page);
                    Assert.Contains(">Project list</a>", str_Page);
                    Assert.DoesNotContain("Diagnostic reports", str_Page);
                    Assert.Contains("value=\"New project\"", str_Page);
                }
            }
        }
    }
}
