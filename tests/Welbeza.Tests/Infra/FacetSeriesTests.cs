/*
 * Tests facet-series spreadsheets run through the FacetSeries class. Each workbook, the status
 * file and the import output go to OfficeProcessor/MSOfficeProcessor/Acme/fs1/, where fs1 comes
 * from FACETSERIESUNIQUEID. Export must come first: it writes the workbook that the import tests
 * edit, and it creates the status.xml that the status calls read and rewrite. Workbooks are opened
 * with the Open XML SDK to read sheet names and cell text.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Welbeza.Tests.Infra
{
    /// <summary>Facet-series spreadsheets of part 008 through the Office-processor stand-in.</summary>
    public class FacetSeriesTests
    {
        private const string LIST = "<FACETSERIESLISTDATAXML><List TARGETOBJECTNAME=\"MILESTONE\" TARGETOBJECTPRIMARYKEY=\"MILESTONEID\"><Header>"
            + "<Column Name=\"MILESTONEID\" NavigationPath=\"MILESTONE\" DisplayState=\"NO\"/><Column Name=\"TITLE\" NavigationPath=\"MILESTONE\" DisplayState=\"YES\"/>"
            + "<Column Name=\"DUEDATE\" NavigationPath=\"MILESTONE\" DisplayState=\"YES\" DataType=\"DATETIME\"/>"
            + "<Column Name=\"REFERENCE\" NavigationPath=\"MILESTONE\" DisplayState=\"YES\" DoAutoGenerate=\"true\" SeriesID=\"{0}\"/></Header></List></FACETSERIESLISTDATAXML>";
        /// <summary>
        /// Two milestones, Design and Build, with references R1 and R2.
        /// </summary>
        private const string DATA = "<MILESTONECOLLECTION><MILESTONE><MILESTONEID>1</MILESTONEID><TITLE>Design</TITLE><DUEDATE>2026-01-10</DUEDATE><REFERENCE>R1</REFERENCE></MILESTONE>"
            + "<MILESTONE><MILESTONEID>2</MILESTONEID><TITLE>Build</TITLE><DUEDATE>2026-02-10</DUEDATE><REFERENCE>R2</REFERENCE></MILESTONE></MILESTONECOLLECTION>";
        /// <summary>
        /// Identifies the status file by unique id and file name for the Get and Set status calls.
        /// </summary>
        private const string STATUS = "<X><FACETSERIESUNIQUEID>fs1</FACETSERIESUNIQUEID><PROGRESSSTATUSFILENAME>status.xml</PROGRESSSTATUSFILENAME></X>";

        /// <summary>
        /// Builds the export and import configuration with FLAGUSEALLCOLUMNS FALSE. The series id
        /// is formatted into LIST, and "0" is used where no series was created.
        /// </summary>
        private static string Config(string str_ExcelName, string str_SeriesID)
        {
            return "<FACETSERIESCONFIGFOREXCEL><FACETSERIESUNIQUEID>fs1</FACETSERIESUNIQUEID><PROGRESSSTATUSFILENAME>status.xml</PROGRESSSTATUSFILENAME><EXCELFILENAME>"
                + str_ExcelName + "</EXCELFILENAME><FLAGUSEALLCOLUMNS>FALSE</FLAGUSEALLCOLUMNS>" + string.Format(LIST, str_SeriesID) + "</FACETSERIESCONFIGFOREXCEL>";
        }

        /// <summary>
        /// The path ends with a slash, so file names are appended directly.
        /// </summary>
        private static string Folder(InfraInstall obj_Install)
        {
            return obj_Install.InstallDir + "OfficeProcessor/MSOfficeProcessor/Acme/fs1/";
        }

        private static string Fs(InfraInstall obj_Install, params string[] args)
        {
            return obj_Install.RunAs(null, InfraInstall.ASSEMBLY, "FacetSeries", args);
        }

        /// <summary>Exports the data, then puts a copy of the workbook, with cells changed, in the session's temp folder.</summary>
        private static void ExportAndEdit(InfraInstall obj_Install, string str_EditedName, params string[] arr_Changes)
        {
            // Exports first, so Milestones.xls exists to be copied.
            Assert.Equal("(null)", InfraInstall.Value(Fs(obj_Install, "GenerateExcelForFacetSeries", Config("Milestones.xls", "0"), DATA), "RETURN"));
            // The import reads the edited workbook from the session's Temp/0 folder, which must
            // exist before the copy.
            Directory.CreateDirectory(obj_Install.InstallDir + "Temp/0");
            string str_Edited = obj_Install.InstallDir + "Temp/0/" + str_EditedName;
            File.Copy(Folder(obj_Install) + "Milestones.xls", str_Edited);
            using (SpreadsheetDocument obj_Book = SpreadsheetDocument.Open(str_Edited, true))
            {
                // Only the first worksheet is edited.
                foreach (Cell obj_Cell in obj_Book.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>())
                {
                    // The changes come in pairs of old and new text. For example, "R2", "" blanks
                    // the cell holding R2. An odd count would read past the array's end.
                    for (int i = 0; i < arr_Changes.Length; i += 2)
                    {
                        if (obj_Cell.InnerText == arr_Changes[i]) obj_Cell.InlineString = new InlineString(new Text(arr_Changes[i + 1]));
                    }
                }
            }
        }

        private static string CreateSeries(InfraInstall obj_Install)
        {
            // The series has prefix REF, delimiter "-" and next value 1, so the first id drawn is
            // REF-1. NEXTIDPK is its key, which the configuration's SeriesID must carry.
            string str_Out = obj_Install.Iec("SetObjectIDSeries", "<NEXTIDCOLLECTION><NEXTID><OBJECTIDSERIESNAME>Ref</OBJECTIDSERIESNAME><PREFIX>REF</PREFIX>"
                + "<DELIMITER>-</DELIMITER><INITIALVALUE>1</INITIALVALUE><INCREAMENTBY>1</INCREAMENTBY><NEXTID>1</NEXTID></NEXTID></NEXTIDCOLLECTION>");
            return Regex.Match(str_Out, "<NEXTIDPK>(\\d+)</NEXTIDPK>").Groups[1].Value;
        }

        [Fact]
        public void GenerateExcelForFacetSeriesWritesTheRecordsAndCompletesTheStatus()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Out = Fs(obj_Install, "GenerateExcelForFacetSeries", Config("Milestones.xls", "0"), DATA);
                Assert.Contains("<NAME>Milestones</NAME>", InfraInstall.Value(str_Out, "FileCollectionXML"));
                using (SpreadsheetDocument obj_Book = SpreadsheetDocument.Open(Folder(obj_Install) + "Milestones.xls", false))
                {
                    string[] arr_Cells = obj_Book.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>().Select(c => c.InnerText).ToArray();
                    // The header row holds all four columns, including hidden MILESTONEID,
                    // followed by each record row by row. DUEDATE stays as its text.
                    Assert.Equal(new[] { "MILESTONEID", "TITLE", "DUEDATE", "REFERENCE", "1", "Design", "2026-01-10", "R1", "2", "Build", "2026-02-10", "R2" }, arr_Cells);
                }
                // A finished export leaves COMPLETED in the status log.
                Assert.Contains("COMPLETED", InfraInstall.Value(Fs(obj_Install, "GetStatusLogForFacetSeriesExcelGeneration", STATUS), "ExcelGenerationStatusLogXML"));
            }
        }

        [Fact]
        public void ImportExcelForFacetSeriesReadsTheEditedWorkbookAndDrawsTheMissingIDs()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_SeriesID = CreateSeries(obj_Install);
                // Renames Design to "Design v2" and blanks Build's reference R2.
                ExportAndEdit(obj_Install, "Edited.xls", "Design", "Design v2", "R2", "");
                string str_Out = Fs(obj_Install, "ImportExcelForFacetSeries", Config("Edited.xls", str_SeriesID), "");
                Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
                // R1 is kept. The blank REFERENCE on Build's row is drawn from the series as REF-1
                // (prefix REF, delimiter "-", value 1). The result is written as
                // fs1_ImportData.xml.
                Assert.Equal("<MILESTONECOLLECTION><MILESTONE><MILESTONEID>1</MILESTONEID><TITLE>Design v2</TITLE><DUEDATE>2026-01-10</DUEDATE><REFERENCE>R1</REFERENCE></MILESTONE>"
                    + "<MILESTONE><MILESTONEID>2</MILESTONEID><TITLE>Build</TITLE><DUEDATE>2026-02-10</DUEDATE><REFERENCE>REF-1</REFERENCE></MILESTONE></MILESTONECOLLECTION>",
                    File.ReadAllText(Folder(obj_Install) + "fs1_ImportData.xml"));
            }
        }

        [Fact]
        public void ImportOfAWorkbookWithABadRowFailsNamingTheRow()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Build's due date becomes "next spring". The header is row 1 and Build is the
                // second data row, so the error names row 3.
                ExportAndEdit(obj_Install, "Bad.xls", "2026-02-10", "next spring");
                string str_Out = Fs(obj_Install, "ImportExcelForFacetSeries", Config("Bad.xls", "0"), "");
                Assert.Contains("ERR_FS_IMPORTFAILED", str_Out);
                Assert.Contains("<INNERERROR>Row 3: the value 'next spring' of column DUEDATE is not a DATETIME.</INNERERROR>", str_Out);
                // The failed import writes no import data and logs FAILED.
                Assert.False(File.Exists(Folder(obj_Install) + "fs1_ImportData.xml"));
                Assert.Contains("FAILED", InfraInstall.Value(Fs(obj_Install, "GetStatusLogForFacetSeriesExcelGeneration", STATUS), "ExcelGenerationStatusLogXML"));
            }
        }

        [Fact]
        public void GenerateImportExcelTemplateForFacetSeriesWritesTheDisplayedColumnsAndTheirLists()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Stores the named hierarchy MSTATUS with values Open and Done before the template
                // that refers to it is built.
                obj_Install.Iec("CreateEntityInstance", "<NAMEDHIERARCHY><NAMEDHIERARCHYID>MSTATUS</NAMEDHIERARCHYID><NAMEDHIERARCHY_VALUE><NAMEDHIERARCHYVALUE><NAME>Open</NAME>"
                    + "</NAMEDHIERARCHYVALUE><NAMEDHIERARCHYVALUE><NAME>Done</NAME></NAMEDHIERARCHYVALUE></NAMEDHIERARCHY_VALUE></NAMEDHIERARCHY>");
                // FIELDORDER 2 picks the field with Order="2". TITLE and STATE are displayed, with
                // "yes" accepted in lower case, and NOTE is not. STATE's NAMEDHIERARCHYID adds a
                // sheet named MSTATUS.
                string str_Config = "<FACETSERIESCONFIGFOREXCEL><FACETSERIESUNIQUEID>fs1</FACETSERIESUNIQUEID><EXCELFILENAME>Template.xls</EXCELFILENAME><SECTIONORDER>1</SECTIONORDER>"
                    + "<COLUMNORDER>1</COLUMNORDER><FIELDORDER>2</FIELDORDER><FACETSERIESFORMXML><Form><Section Order=\"1\"><Column Order=\"1\"><Field Order=\"2\" UseAllColumnsForImportExport=\"false\">"
                    + "<Configuration><DisplayLayout><List TARGETOBJECTNAME=\"MILESTONE\"><DisplayColumns><TargetObject><Column Name=\"TITLE\" DisplayState=\"YES\"/>"
                    + "<Column Name=\"STATE\" DisplayState=\"yes\" NAMEDHIERARCHYID=\"MSTATUS\"/><Column Name=\"NOTE\" DisplayState=\"NO\"/></TargetObject></DisplayColumns></List>"
                    + "</DisplayLayout></Configuration></Field></Column></Section></Form></FACETSERIESFORMXML></FACETSERIESCONFIGFOREXCEL>";
                Assert.Equal("(null)", InfraInstall.Value(Fs(obj_Install, "GenerateImportExcelTemplateForFacetSeries", str_Config), "RETURN"));
                using (SpreadsheetDocument obj_Book = SpreadsheetDocument.Open(Folder(obj_Install) + "Template.xls", false))
                {
                    Assert.Equal(new[] { "TITLE", "STATE" }, obj_Book.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>().Select(c => c.InnerText).ToArray());
                    // The first sheet takes its name from EXCELFILENAME without the extension,
                    // Template.xls giving Template. The hierarchy sheet follows it.
                    Assert.Equal(new[] { "Template", "MSTATUS" }, obj_Book.WorkbookPart.Workbook.Descendants<Sheet>().Select(s => s.Name.Value).ToArray());
                }
            }
        }

        [Fact]
        public void SetStatusLogForFacetSeriesExcelGenerationRewritesAnExistingStatusOnly()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Set = STATUS.Replace("</X>", "<FACETSERIESEXPORTSTATUS>CANCELLED</FACETSERIESEXPORTSTATUS></X>");
                // Before any export there is no status file. The set still returns null but
                // creates no status.xml.
                Assert.Equal("(null)", InfraInstall.Value(Fs(obj_Install, "SetStatusLogForFacetSeriesExcelGeneration", str_Set), "RETURN"));
                Assert.False(File.Exists(Folder(obj_Install) + "status.xml"));
                Fs(obj_Install, "GenerateExcelForFacetSeries", Config("Milestones.xls", "0"), DATA);
                // After the export has made status.xml, the same set rewrites it to CANCELLED.
                Fs(obj_Install, "SetStatusLogForFacetSeriesExcelGeneration", str_Set);
                Assert.Contains("CANCELLED", InfraInstall.Value(Fs(obj_Install, "GetStatusLogForFacetSeriesExcelGeneration", STATUS), "ExcelGenerationStatusLogXML"));
            }
        }

        [Fact]
        public void GetMSOfficeProcessorFolderPathMakesTheStagingFolderAndRefusesAnEscape()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Out = Fs(obj_Install, "getMSOfficeProcessorFolderPath", "fs9");
                // The returned local path joins its parts with backslashes, and the folder is
                // created on the call.
                Assert.EndsWith("MSOfficeProcessor\\Acme\\fs9", InfraInstall.Value(str_Out, "MSOfficeProcessorLocalPath"));
                Assert.True(Directory.Exists(obj_Install.InstallDir + "OfficeProcessor/MSOfficeProcessor/Acme/fs9"));
                // A relative path climbing out of the tenant's folder is refused with an error
                // code.
                Assert.Contains("ERR_FS_MSOFFICEPROCESSORPATHNOTGENERATE", Fs(obj_Install, "getMSOfficeProcessorFolderPath", "..\\..\\Globex"));
            }
        }
    }
}
