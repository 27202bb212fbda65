/*
 * Tests batch updates of PROJECT entities and their MILESTONE facets. Prepare stores project 50
 * with one milestone (reference R1), project 51 without one, and batch-update job 60 listing both.
 * Each test then runs the job or a batch update and parses the store back to check the changed
 * fields. It also checks the JOBSTATUS and the BATCHUPDATESTATUS that the run writes onto each
 * listed instance inside the job's input XML. A RETURN value of "(null)" marks success.
 */
using System.Xml;
using Xunit;

namespace Welbeza.Tests.Infra
{
    /// <summary>Batch updates of part 008: the OM batch update and the batch-update job over entities and facets.</summary>
    public class BatchUpdateTests
    {
        /// <summary>
        /// Job 60 lists projects 50 and 51. Placeholder {0} takes the update details
        /// (ENTITYDETAILS, FACETDETAILS or nothing) after the instance collection. Because the text
        /// passes through string.Format, the template must hold no other braces.
        /// </summary>
        private const string JOB = "<BATCHUPDATEJOB><JOBID>60</JOBID><JOBINPUTXML><BATCHUPDATE><ENTITYINSTANCECOLLECTION><ENTITYNAME>PROJECT</ENTITYNAME>"
            + "<PRIMARYKEY>PROJECTID</PRIMARYKEY><LASTUPDATEDBYRELATION>PROJECT_LASTUPDATEDBY</LASTUPDATEDBYRELATION><ENTITYCOLLECTION><PROJECTCOLLECTION>"
            + "<PROJECT><PROJECTID>50</PROJECTID></PROJECT><PROJECT><PROJECTID>51</PROJECTID></PROJECT></PROJECTCOLLECTION></ENTITYCOLLECTION></ENTITYINSTANCECOLLECTION>"
            + "{0}</BATCHUPDATE></JOBINPUTXML></BATCHUPDATEJOB>";
        /// <summary>
        /// Names only the job id. The run reads the instances and details from the stored job.
        /// </summary>
        private const string RUN = "<EXTRAINFORMATION><BATCHUPDATEJOB><JOBID>60</JOBID></BATCHUPDATEJOB></EXTRAINFORMATION>";

        private static void Prepare(InfraInstall obj_Install, string str_Details)
        {
            obj_Install.Iec("CreateEntityInstance", "<PROJECT><PROJECTID>50</PROJECTID><STATUS>Open</STATUS><PROJECT_MILESTONE><MILESTONE><TITLE>Design</TITLE>"
                + "<REFERENCE>R1</REFERENCE></MILESTONE></PROJECT_MILESTONE></PROJECT>");
            obj_Install.Iec("CreateEntityInstance", "<PROJECT><PROJECTID>51</PROJECTID><STATUS>Open</STATUS></PROJECT>");
            // The projects must be stored before the job that lists them. Only the job's creation
            // is asserted.
            Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("CreateEntityInstance", string.Format(JOB, str_Details)), "RETURN"));
        }

        /// <summary>
        /// Parses the whole store, whose root element is STORE, so tests can query it with XPath.
        /// </summary>
        private static XmlDocument Store(InfraInstall obj_Install)
        {
            XmlDocument obj_Store = new XmlDocument();
            obj_Store.LoadXml(obj_Install.Store);
            return obj_Store;
        }

        [Fact]
        public void BatchUpdateEntityFacetInstancesInJobUpdatesEachEntityAndRecordsTheStatus()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Prepare(obj_Install, "<ENTITYDETAILS><FIELDCOLLECTION><FIELD><FIELD_NAME>STATUS</FIELD_NAME><FIELD_VALUE>Closed</FIELD_VALUE></FIELD></FIELDCOLLECTION></ENTITYDETAILS>");
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("BatchUpdateEntityFacetInstancesInJob", RUN), "RETURN"));
                XmlDocument obj_Store = Store(obj_Install);
                // Both listed projects, 50 and 51, now hold Closed, so the count is 2.
                Assert.Equal(2, obj_Store.SelectNodes("STORE/PROJECT[STATUS='Closed']").Count);
                Assert.Equal("Completed", obj_Store.SelectSingleNode("STORE/BATCHUPDATEJOB/JOBSTATUS").InnerText);
                // The // step reaches the PROJECT elements nested in the job's input, and each one
                // gets its own Completed status.
                Assert.Equal(2, obj_Store.SelectNodes("STORE/BATCHUPDATEJOB/JOBINPUTXML//PROJECT[BATCHUPDATESTATUS='Completed']").Count);
            }
        }

        [Fact]
        public void BatchUpdateEntityFacetInstancesInJobReportsAFailedFacetSearchAndMarksTheJobError()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // PROJECT_NOSUCH is not one of PROJECT's relations, so the facet search fails for
                // the job as a whole. The run returns an error and the job's status becomes Error,
                // not "Completed with errors".
                Prepare(obj_Install, "<FACETDETAILS Name=\"MILESTONE\" RelationshipName=\"PROJECT_NOSUCH\" PrimaryKey=\"MILESTONEID\"><FIELDCOLLECTION><FIELD>"
                    + "<FIELD_NAME>REFERENCE</FIELD_NAME><FIELD_VALUE>R9</FIELD_VALUE></FIELD></FIELDCOLLECTION></FACETDETAILS>");
                Assert.NotEqual("(null)", InfraInstall.Value(obj_Install.Iec("BatchUpdateEntityFacetInstancesInJob", RUN), "RETURN"));
                Assert.Equal("Error", Store(obj_Install).SelectSingleNode("STORE/BATCHUPDATEJOB/JOBSTATUS").InnerText);
            }
        }

        [Fact]
        public void BatchUpdateEntityFacetsChangesExistingFacetRowsAndReportsAnInstanceWithout()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Prepare(obj_Install, "<FACETDETAILS Name=\"MILESTONE\" RelationshipName=\"PROJECT_MILESTONE\" PrimaryKey=\"MILESTONEID\"><FIELDCOLLECTION><FIELD>"
                    + "<FIELD_NAME>REFERENCE</FIELD_NAME><FIELD_VALUE>R9</FIELD_VALUE></FIELD></FIELDCOLLECTION></FACETDETAILS>");
                // Runs the facet update class directly with session 0 and takes the raw output
                // text, which carries the per-instance message.
                string str_Out = obj_Install.Run("--session", "0", InfraInstall.ASSEMBLY, "BatchUpdateEntityFacets", "BatchUpdateEntityFacetInstances", RUN);
                Assert.Contains("The instance has no MILESTONE record to update.", str_Out);
                XmlDocument obj_Store = Store(obj_Install);
                // Project 50's milestone changes from R1 to R9.
                Assert.Equal("R9", obj_Store.SelectSingleNode("STORE/PROJECT[PROJECTID='50']/PROJECT_MILESTONE/MILESTONE/REFERENCE").InnerText);
                // Project 51 has no milestone, and none is created for it.
                Assert.Null(obj_Store.SelectSingleNode("STORE/PROJECT[PROJECTID='51']/PROJECT_MILESTONE/MILESTONE"));
                // One instance succeeding and one failing gives "Completed with errors", and only
                // project 51 is marked Error.
                Assert.Equal("Completed with errors", obj_Store.SelectSingleNode("STORE/BATCHUPDATEJOB/JOBSTATUS").InnerText);
                Assert.Equal("Error", obj_Store.SelectSingleNode("STORE/BATCHUPDATEJOB/JOBINPUTXML//PROJECT[PROJECTID='51']/BATCHUPDATESTATUS").InnerText);
            }
        }

        [Fact]
        public void BatchUpdateEntityFacetInstancesSetsTheFieldsOnTheFilteredInstances()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // An empty detail leaves the job without changes. This test needs only the two
                // stored projects.
                Prepare(obj_Install, "");
                // The filter PROJECTID IN (51) picks only project 51, and the sibling STATUS
                // element is the value set on it.
                string str_Batch = "<ENTITYCOLLECTION><PROJECT><FILTERLIST><FILTER><EXPRESSION>PROJECTID</EXPRESSION><OPERATOR>IN</OPERATOR><EXPRESSIONVALUE>(51)</EXPRESSIONVALUE>"
                    + "</FILTER></FILTERLIST><STATUS>Held</STATUS></PROJECT></ENTITYCOLLECTION>";
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Iec("BatchUpdateEntityFacetInstances", str_Batch, "ENTITY", "true"), "RETURN"));
                XmlDocument obj_Store = Store(obj_Install);
                // Project 50 is outside the filter and keeps Open.
                Assert.Equal("Open", obj_Store.SelectSingleNode("STORE/PROJECT[PROJECTID='50']/STATUS").InnerText);
                Assert.Equal("Held", obj_Store.SelectSingleNode("STORE/PROJECT[PROJECTID='51']/STATUS").InnerText);
            }
        }

        [Fact]
        public void GenerateImportExcelTemplateForEntityWritesASheetPerType()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Out = obj_Install.Iec("GenerateImportExcelTemplateForEntity", "<ENTITYCONFIGFOREXCEL><ENTITYNAME>PROJECT</ENTITYNAME><ENTITYUNIQUEID>ent1</ENTITYUNIQUEID>"
                    + "<EXCELFILENAME>Projects.xls</EXCELFILENAME></ENTITYCONFIGFOREXCEL>");
                Assert.Contains("<NAME>Projects.xls</NAME>", InfraInstall.Value(str_Out, "FileCollectionXML"));
                // The file is opened as an Open XML workbook despite its .xls name. Its path is
                // OfficeProcessor/MSOfficeProcessor, then the tenant, then ENTITYUNIQUEID, then
                // EXCELFILENAME.
                using (DocumentFormat.OpenXml.Packaging.SpreadsheetDocument obj_Book = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(
                    obj_Install.InstallDir + "OfficeProcessor/MSOfficeProcessor/Acme/ent1/Projects.xls", false))
                {
                    System.Collections.Generic.List<string> lst_Sheets = new System.Collections.Generic.List<string>();
                    foreach (DocumentFormat.OpenXml.Spreadsheet.Sheet obj_Sheet in obj_Book.WorkbookPart.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>()) lst_Sheets.Add(obj_Sheet.Name);
                    // Assert.Equal compares in order: the entity's sheet comes first, then one
                    // sheet per relation, PROJECT_OWNER, PROJECT_LASTUPDATEDBY and
                    // PROJECT_MILESTONE.
                    Assert.Equal(new[] { "PROJECT", "PROJECT_OWNER", "PROJECT_LASTUPDATEDBY", "PROJECT_MILESTONE" }, lst_Sheets);
                }
            }
        }
    }
}
