/*
 * Builds the example site inside each test's temporary install, starts it through XspSite, and
 * checks the HTML of Form.aspx for menus, labels, saved data and search results. Site copies the
 * page files, the facade binaries and the host into Root/site, switches the solution named in
 * Site.master, and passes the install's registry and a page to wait for. Post replays a page's
 * fields and adds the button and the ProjectForm fields under the content placeholder's prefix.
 * Each test stores its records with AddToStore before the site is built.
 */
using System.Collections.Specialized;
using System.IO;
using Xunit;

namespace Welbeza.Tests.Facade
{
    /// <summary>The facades' pages of the example site (examples/ListControlSite), served from a temp copy on a free port.</summary>
    public class FacadeSiteTests
    {
        /// <summary>
        /// Two projects used by the save, label and search tests: 7 Pegasus, Open, with milestone
        /// 9, and 8 Orion, Closed, with milestone 10.
        /// </summary>
        private const string PROJECTS = "<PROJECT><PROJECTID>7</PROJECTID><NAME>Pegasus</NAME><STATUS>Open</STATUS><PROJECT_MILESTONE TYPE=\"RELATION\"><MILESTONE>"
            + "<MILESTONEID>9</MILESTONEID><TITLE>Survey</TITLE></MILESTONE></PROJECT_MILESTONE></PROJECT><PROJECT><PROJECTID>8</PROJECTID><NAME>Orion</NAME>"
            + "<STATUS>Closed</STATUS><PROJECT_MILESTONE TYPE=\"RELATION\"><MILESTONE><MILESTONEID>10</MILESTONEID><TITLE>Launch</TITLE></MILESTONE></PROJECT_MILESTONE></PROJECT>";
        /// <summary>
        /// The name prefix for controls inside the master page's content placeholder.
        /// </summary>
        private const string MAIN = "ctl00$Welbeza_MainContentPlaceHolder$";

        /// <summary>The site with the form page, on the install's store, ready once str_Page answers; its left bar of solution str_Solution.</summary>
        private static XspSite Site(FacadeInstall obj_Install, string str_Page, string str_Solution = "MOM")
        {
            string str_Repo = TestTree.RepoRoot();
            string str_Site = obj_Install.Root + "/site";
            Directory.CreateDirectory(str_Site + "/bin");
            foreach (string str_File in new[] { "Site.master", "Form.aspx", "web.config" })
                File.Copy(Path.Combine(str_Repo, "examples/ListControlSite", str_File), Path.Combine(str_Site, str_File));
            foreach (string str_File in Directory.GetFiles(Path.Combine(str_Repo, "001_WelbezaSolutionsFacadeCommonFaca/bin/Debug")))
                File.Copy(str_File, Path.Combine(str_Site, "bin", Path.GetFileName(str_File)), true);
            File.Copy(Path.Combine(str_Repo, "stubs/Xsp/bin/Debug/XspHost.exe"), str_Site + "/bin/XspHost.exe");
            // Site.master names the solution as the literal "MOM"). Replacing it lets a test
            // choose another solution, or an empty one.
            File.WriteAllText(str_Site + "/Site.master", File.ReadAllText(str_Site + "/Site.master").Replace("\"MOM\")", "\"" + str_Solution + "\")"));
            return new XspSite(str_Site, obj_Install.Install.Registry, str_Page);
        }

        /// <summary>Posts a page back as a browser does with its button: its text and hidden inputs, the form's fields given.</summary>
        private static string Post(XspSite obj_Server, string str_Page, string str_Html, string str_Button, params string[] arr_Fields)
        {
            NameValueCollection obj_Form = new NameValueCollection();
            // Starts from every field the rendered page already holds, such as hidden state, so
            // the post-back carries the page's own values.
            foreach (var obj_Field in ListControl.ListControlSite.Fields(str_Html)) obj_Form[obj_Field.Key] = obj_Field.Value;
            // The submit button is sent under its name, with its text set to the same string.
            obj_Form[MAIN + str_Button] = str_Button;
            // arr_Fields alternates name and value. For example, "ProjectName", "Pegasus II" sets
            // MAIN + ProjectForm$F_ProjectName. An odd count would index past the end of the
            // array.
            for (int i = 0; i < arr_Fields.Length; i += 2) obj_Form[MAIN + "ProjectForm$F_" + arr_Fields[i]] = arr_Fields[i + 1];
            return obj_Server.Post(str_Page, obj_Form);
        }

        [Fact]
        public void TheFormPageShowsTheFormAndALeftBarWithoutTheUnlicensedSection()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                // Only pages 1001 and 1002 are stored, and the left bar must still leave out
                // Diagnostic reports.
                obj_Install.AddToStore("<PAGE><PAGEID>1001</PAGEID><PAGENAME>Reports</PAGENAME></PAGE><PAGE><PAGEID>1002</PAGEID><PAGENAME>Projects</PAGENAME></PAGE>");
                string str_Form = "Form.aspx?SessionID=1&UserID=102&TenantName=Acme&Language=English";
                using (XspSite obj_Server = Site(obj_Install, str_Form))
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

        [Fact]
        public void SavingAStoredProjectGivesDataWithItsKeys()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                obj_Install.AddToStore(PROJECTS);
                using (XspSite obj_Server = Site(obj_Install, "Form.aspx?ProjectID=7"))
                {
                    string str_Page = Post(obj_Server, "Form.aspx?ProjectID=7", obj_Server.Get("Form.aspx?ProjectID=7"), "Save", "ProjectName", "Pegasus II");
                    // The saved data appears HTML-encoded. It must hold id 7 with the new name and
                    // still carry milestone 9, which is not a field on the form.
                    Assert.Contains("&lt;PROJECT&gt;&lt;PROJECTID&gt;7&lt;/PROJECTID&gt;&lt;NAME&gt;Pegasus II&lt;/NAME&gt;", str_Page);
                    Assert.Contains("&lt;MILESTONEID&gt;9&lt;/MILESTONEID&gt;", str_Page);
                }
            }
        }

        [Fact]
        public void TheFormShowsTheConfiguredLabelsAndNotTheSectionTheRulesHide()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                obj_Install.AddToStore(PROJECTS);
                using (XspSite obj_Server = Site(obj_Install, "Form.aspx?ProjectID=8"))
                {
                    string str_Page = obj_Server.Get("Form.aspx?ProjectID=8");
                    Assert.Contains(">Name</label>", str_Page);
                    // Project 8 must not show the milestone title field, while project 7 shows the
                    // Next milestone label. The same page differs with the record it loads.
                    Assert.DoesNotContain("MilestoneTitle", str_Page);
                    Assert.Contains(">Next milestone</label>", obj_Server.Get("Form.aspx?ProjectID=7"));
                }
            }
        }

        [Fact]
        public void TheSearchFormListsTheProjectsFound()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                obj_Install.AddToStore(PROJECTS);
                using (XspSite obj_Server = Site(obj_Install, "Form.aspx?Mode=SEARCH"))
                {
                    // Searching for the name Peg with an empty status must list only Pegasus,
                    // linked by its id.
                    string str_Page = Post(obj_Server, "Form.aspx?Mode=SEARCH", obj_Server.Get("Form.aspx?Mode=SEARCH"), "FindButton", "ProjectName", "Peg", "ProjectStatus", "");
                    Assert.Contains("<a href=\"Form.aspx?ProjectID=7\">Pegasus</a>", str_Page);
                    Assert.DoesNotContain("Orion", str_Page);
                }
            }
        }

        [Fact]
        public void WithoutASolutionTheSearchPanesSectionsAreCheckedAgainstTheirOwnPages()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                obj_Install.AddToStore("<PAGE><PAGEID>1002</PAGEID><PAGENAME>Projects</PAGENAME></PAGE><PAGE><PAGEID>1003</PAGEID><PAGENAME>Find</PAGENAME></PAGE>");
                string str_Config = obj_Install.InstallDir + "Acme/Configuration/XML/";
                // Writes the Acme task pane as a copy of MOM's, with Find a project set to check
                // access to page 1003. The solution in Site.master is then emptied, and the
                // section must still show because page 1003 is stored.
                File.WriteAllText(str_Config + "Acme_TaskPane.xml", File.ReadAllText(str_Config + "MOM/MOM_TaskPane.xml")
                    .Replace("SectionName=\"Find a project\"", "SectionName=\"Find a project\" CheckForPageAccess=\"TRUE\" PageID=\"1003\""));
                using (XspSite obj_Server = Site(obj_Install, "Form.aspx", ""))
                {
                    string str_Page = obj_Server.Get("Form.aspx");
                    Assert.Contains(">Project list</a>", str_Page);
                    Assert.Contains(">Find a project</a>", str_Page);
                }
            }
        }
    }
}
