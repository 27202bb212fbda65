/*
 * Tests the facet-series facade, which runs in this process against a temporary install. Each test
 * builds the facade inside a FacadeInstall using block, after the install has written
 * InstallationDir to the registry folder set aside for the test run. The first test checks the
 * template file name, its folder and that the file is not empty. The second checks that an empty
 * configuration is refused with an error code and no file list.
 */
using System.IO;
using Welbeza.Solutions.Facade.CommonFacade;
using Xunit;

namespace Welbeza.Tests.Facade
{
    /// <summary>FacetSeriesFacade (part 001): facet-series spreadsheets through the infrastructure web service and the file transfer.</summary>
    public class FacetSeriesFacadeTests
    {
        /// <summary>
        /// A form with one section, column and field, each with order 1, matching the SECTIONORDER,
        /// COLUMNORDER and FIELDORDER values. TITLE is displayed and REFERENCE is not.
        /// FACETSERIESFORMNAME supplies the template's file name.
        /// </summary>
        private const string CONFIG = "<FACETSERIESCONFIGFOREXCEL><FACETSERIESUNIQUEID>fs1</FACETSERIESUNIQUEID><FACETSERIESFORMNAME>Project milestones</FACETSERIESFORMNAME>"
            + "<EXCELFILENAME>Template.xls</EXCELFILENAME><SECTIONORDER>1</SECTIONORDER><COLUMNORDER>1</COLUMNORDER><FIELDORDER>1</FIELDORDER><FACETSERIESFORMXML><Form>"
            + "<Section Order=\"1\"><Column Order=\"1\"><Field Order=\"1\" UseAllColumnsForImportExport=\"true\"><Configuration><DisplayLayout><List TARGETOBJECTNAME=\"MILESTONE\">"
            + "<DisplayColumns><TargetObject><Column Name=\"TITLE\" DisplayState=\"YES\"/><Column Name=\"REFERENCE\" DisplayState=\"NO\"/></TargetObject></DisplayColumns></List>"
            + "</DisplayLayout></Configuration></Field></Column></Section></Form></FACETSERIESFORMXML></FACETSERIESCONFIGFOREXCEL>";

        [Fact]
        public void GenerateImportExcelTemplateForFacetSeriesPutsTheTemplateInTheSessionsDownloadFolder()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                string str_Files;
                // The arguments are session 1, user 102, tenant Acme and language English, the
                // same order the left-bar URLs show. A null return means success, and the file
                // list comes back through the out parameter.
                Assert.Null(new FacetSeriesFacade("1", "102", "Acme", "English").GenerateImportExcelTemplateForFacetSeries(CONFIG, out str_Files));
                // The path is the tenant, then Download, then the session id. The name is
                // FACETSERIESFORMNAME plus "_FacetSeries_ImportExcelTemplate.xls", so "Project
                // milestones" gives "Project milestones_FacetSeries_ImportExcelTemplate.xls".
                // EXCELFILENAME plays no part in the name.
                string str_Template = obj_Install.InstallDir + "Acme/Download/1/Project milestones_FacetSeries_ImportExcelTemplate.xls";
                Assert.Contains("<FILE><EXCELTEMPLATEFILENAME>Project milestones_FacetSeries_ImportExcelTemplate.xls</EXCELTEMPLATEFILENAME>", str_Files);
                Assert.True(File.Exists(str_Template));
                Assert.True(new FileInfo(str_Template).Length > 0);
            }
        }

        [Fact]
        public void GenerateImportExcelTemplateForFacetSeriesWithoutAConfigurationIsRefused()
        {
            using (new FacadeInstall())
            {
                string str_Files;
                // An empty configuration returns an error string containing
                // ERR_FS_LISTDATAXMLNOTNULL instead of null, and leaves the out file list null.
                Assert.Contains("ERR_FS_LISTDATAXMLNOTNULL", new FacetSeriesFacade("1", "102", "Acme", "English").GenerateImportExcelTemplateForFacetSeries("", out str_Files));
                Assert.Null(str_Files);
            }
        }
    }
}
