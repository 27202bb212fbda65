/*
 * Tests that the left-pane facade builds the left-bar XML from a task-pane configuration. The bar
 * is built for solution MOM, or for the tenant when no solution is given. Section attributes carry
 * the selected pane, the form URL with session, tenant, user, language, solution and extra
 * parameters, and visibility from stored pages and licences. Pages are put in the store through
 * FacadeInstall.AddToStore. Licences are cached before GenerateLeftbarXML runs. Page access and a
 * missing task-pane file are checked separately.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Welbeza.Solutions.Facade.CommonFacade;
using Xunit;

namespace Welbeza.Tests.Facade
{
    /// <summary>LeftPaneFacade (part 001): the left bar of solution MOM, under the licence the licence check gives (always refused here).</summary>
    public class LeftPaneFacadeTests
    {
        /// <summary>
        /// Finds a section by its SectionName under TaskPanes/TaskPane/TaskPaneDetails and returns
        /// null when there is none, so a missing section fails at GetAttribute. The name goes into
        /// the XPath between single quotes, so it must not contain one.
        /// </summary>
        private static XmlElement Section(XmlDocument obj_Bar, string str_Name)
        {
            return (XmlElement)obj_Bar.SelectSingleNode("TaskPanes/TaskPane/TaskPaneDetails/Section[@SectionName='" + str_Name + "']");
        }

        [Fact]
        public void GenerateLeftbarXMLShowsTheReadablePagesAndHidesTheUnlicensedSection()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                // Stores pages 1001 and 1002. The readable sections of the bar depend on these
                // stored pages.
                obj_Install.AddToStore("<PAGE><PAGEID>1001</PAGEID><PAGENAME>Reports</PAGENAME></PAGE><PAGE><PAGEID>1002</PAGEID><PAGENAME>Projects</PAGENAME></PAGE>");
                // Caches the product licences for this session before the bar is built. Under the
                // refused licence, the unlicensed section is expected to be hidden.
                LicenseInformation.CacheProductLicenses("1", "102", "Acme", "English");
                // Each entry maps a pane key to the section name that should come out with
                // Selected="True". Here "Projects" maps to "New project".
                Hashtable obj_Panes = new Hashtable();
                obj_Panes["Projects"] = "New project";
                // Each entry is appended to the section URL as a query parameter, so ProjectID=7
                // ends the URL.
                Hashtable obj_Params = new Hashtable();
                obj_Params["ProjectID"] = "7";
                XmlDocument obj_Bar = new XmlDocument();
                obj_Bar.LoadXml(new LeftPaneFacade("1", "102", "Acme", "English", "MOM").GenerateLeftbarXML(obj_Panes, obj_Params));
                Assert.Equal("True", Section(obj_Bar, "New project").GetAttribute("Selected"));
                // The facade's arguments appear in the URL in this order: SessionID, TenantName,
                // UserID, Language, SolutionName. The configured FormName follows, then the extra
                // parameters.
                Assert.Equal("/Form.aspx?SessionID=1&TenantName=Acme&UserID=102&Language=English&SolutionName=MOM&FormName=Project&ProjectID=7",
                    Section(obj_Bar, "New project").GetAttribute("URL"));
                Assert.Equal("True", Section(obj_Bar, "Project list").GetAttribute("Visible"));
                Assert.Equal("False", Section(obj_Bar, "Diagnostic reports").GetAttribute("Visible"));
            }
        }

        [Fact]
        public void GenerateLeftbarXMLWithoutASolutionTakesTheTenantsTaskPane()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                string str_Config = obj_Install.InstallDir + "Acme/Configuration/XML/";
                // With no solution, the facade reads Acme_TaskPane.xml from the tenant's
                // Configuration/XML folder. Copying MOM's file gives it the same sections.
                File.Copy(str_Config + "MOM/MOM_TaskPane.xml", str_Config + "Acme_TaskPane.xml");
                LicenseInformation.CacheProductLicenses("1", "102", "Acme", "English");
                Hashtable obj_Panes = new Hashtable();
                obj_Panes["Find"] = "Find a project";
                XmlDocument obj_Bar = new XmlDocument();
                obj_Bar.LoadXml(new LeftPaneFacade("1", "102", "Acme", "English").GenerateLeftbarXML(obj_Panes, new Hashtable()));
                // The facade was built without a solution, so the URL has no SolutionName. The
                // empty parameter table adds nothing after the configured Mode=SEARCH.
                Assert.Equal("/Form.aspx?SessionID=1&TenantName=Acme&UserID=102&Language=English&FormName=Project&Mode=SEARCH",
                    Section(obj_Bar, "Find a project").GetAttribute("URL"));
            }
        }

        [Fact]
        public void CheckForPageAccessRefusesAPageThatIsNotStored()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                // Only page 1002 is stored, so 1002 passes and the unstored 1003 is refused.
                obj_Install.AddToStore("<PAGE><PAGEID>1002</PAGEID><PAGENAME>Projects</PAGENAME></PAGE>");
                LeftPaneFacade obj_Facade = new LeftPaneFacade("1", "102", "Acme", "English", "MOM");
                Assert.False(obj_Facade.CheckForPageAccess("1003"));
                Assert.True(obj_Facade.CheckForPageAccess("1002"));
            }
        }

        [Fact]
        public void ASolutionWithoutATaskPaneConfigurationIsRefused()
        {
            using (new FacadeInstall())
            {
                // Building the facade already reads the solution's task-pane file. ThrowsAny
                // accepts any IOException subtype, such as a file-not-found or directory-not-found
                // exception.
                Assert.ThrowsAny<IOException>(() => new LeftPaneFacade("1", "102", "Acme", "English", "NOSUCHSOLUTION"));
            }
        }
    }
}
