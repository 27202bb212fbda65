/*
 * Runs the Cataloger job methods for Acme on a fresh InfraInstall per test and checks their
 * outputs and the raw store text. Jobs are created through CreateCatalogJob from XML built by Job,
 * so each test starts with known IDs, statuses, priorities and types. The tests then list, update,
 * cancel and delete those jobs. One test builds a Cataloger directly as user 104 to check that its
 * UserID is unchanged after the calls.
 */
using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>Part 002's Cataloger jobs for tenant Acme through the engine example, and the engine kept for further calls in this process.</summary>
    public class CatalogerTests
    {

        /// <summary>
        /// Builds one job: its JOBNAME is "J" plus the ID (5001 gives J5001), its machine IP is
        /// empty, and its creator is user 102. The caller picks the status, priority and type.
        /// </summary>
        internal static string Job(string str_ID, string str_Priority, string str_Status, string str_Type)
        {
            return "<CATALOGJOB><CATALOGJOBID>" + str_ID + "</CATALOGJOBID><JOBNAME>J" + str_ID + "</JOBNAME><STATUS>" + str_Status + "</STATUS><PRIORITY>"
                + str_Priority + "</PRIORITY><TYPEOFJOB>" + str_Type + "</TYPEOFJOB><CATALOGERMACHINEIP></CATALOGERMACHINEIP>"
                + "<CATALOGJOB_CREATOR TYPE=\"RELATION\">102</CATALOGJOB_CREATOR></CATALOGJOB>";
        }

        /// <summary>
        /// Passes a null user to RunAs, so no user is named for the call.
        /// </summary>
        private static string Run(InfraInstall obj_Install, params string[] args)
        {
            return obj_Install.RunAs(null, InfraInstall.DAM, "Cataloger", args);
        }

        [Fact]
        public void GetNewCatalogerJobsGivesReleasedAndInProgressJobsSortedWithoutCopies()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // On a store with no jobs, the result is an empty, self-closed collection rather
                // than an error.
                Assert.Equal("<CATALOGJOBCOLLECTION />", InfraInstall.Value(Run(obj_Install, "GetNewCatalogerJobs", "127.0.0.1", "true"), "CatalogJobXML"));
                // 5001 is Released with priority 2, 5002 is In-Progress with priority 1, 5003 is
                // Released but a COPY job, and 5004 is Completed.
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "CreateCatalogJob", Job("5001", "2", "Released", "UPLOAD")), "RETURN"));
                Run(obj_Install, "CreateCatalogJob", Job("5002", "1", "In-Progress", "UPLOAD"));
                Run(obj_Install, "CreateCatalogJob", Job("5003", "1", "Released", "COPY"));
                Run(obj_Install, "CreateCatalogJob", Job("5004", "1", "Completed", "UPLOAD"));
                // Only 5002 and 5001 may appear, with 5002 (priority 1) first. The first job also
                // carries the tenant and its creator's name, email and ID as attributes.
                string str_Jobs = InfraInstall.Value(Run(obj_Install, "GetNewCatalogerJobs", "127.0.0.1", "true"), "CatalogJobXML");
                Assert.Matches("^<CATALOGJOBCOLLECTION><CATALOGJOB TenantName=\"Acme\" SenderName=\"Acme Administrator\" SenderEmail=\"admin@acme.example\" SenderID=\"102\">"
                    + "<CATALOGJOBID>5002</CATALOGJOBID>.*<CATALOGJOBID>5001</CATALOGJOBID>.*</CATALOGJOBCOLLECTION>$", str_Jobs);
                Assert.DoesNotContain("5003", str_Jobs);
                Assert.DoesNotContain("5004", str_Jobs);
            }
        }

        [Fact]
        public void CancelCatalogJobsCancelsReleasedJobsAndUpdateCatalogJobThenRefusesThem()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Run(obj_Install, "CreateCatalogJob", Job("5001", "1", "Released", "UPLOAD"));
                Run(obj_Install, "CreateCatalogJob", Job("5002", "1", "In-Progress", "UPLOAD"));
                // While 5001 is still Released, an update of its PRIORITY is accepted and written
                // to the store.
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "UpdateCatalogJob", "<CATALOGJOB><CATALOGJOBID>5001</CATALOGJOBID><PRIORITY>3</PRIORITY></CATALOGJOB>"), "RETURN"));
                Assert.Contains("<PRIORITY>3</PRIORITY>", obj_Install.Store);
                // One cancel covers both jobs. 5002 is In-Progress and gets the already-started
                // error, while 5001 still ends up Cancelled.
                string str_Out = Run(obj_Install, "CancelCatalogJobs", "<CATALOGJOBCOLLECTION><CATALOGJOB><CATALOGJOBID>5001</CATALOGJOBID></CATALOGJOB>"
                    + "<CATALOGJOB><CATALOGJOBID>5002</CATALOGJOBID></CATALOGJOB></CATALOGJOBCOLLECTION>");
                Assert.Contains("DAMENGINE_CATALOGER_CATALOGJOBPROCESSINGHASALREADYSTARTED", str_Out);
                Assert.Contains("<STATUS>Cancelled</STATUS>", obj_Install.Store);
                // Once 5001 is cancelled, a further update of it is refused with the cancelled
                // error.
                Assert.Contains("DAMENGINE_CATALOGER_CATALOGJOBISMARKEDASCANCELED",
                    Run(obj_Install, "UpdateCatalogJob", "<CATALOGJOB><CATALOGJOBID>5001</CATALOGJOBID><PRIORITY>4</PRIORITY></CATALOGJOB>"));
            }
        }

        [Fact]
        public void DeleteCatalogJobsAndDeleteJobDetailsRemoveThem()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Run(obj_Install, "CreateCatalogJob", Job("5001", "1", "Released", "UPLOAD"));
                // Adds a JOBDETAILS row that points at job 5001, for DeleteJobDetails to remove
                // later.
                obj_Install.Iec("CreateEntityInstance", "<JOBDETAILS><JOBDETAILSID>5101</JOBDETAILSID><CATALOGJOBID>5001</CATALOGJOBID></JOBDETAILS>");
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "DeleteCatalogJobs",
                    "<CATALOGJOBCOLLECTION><CATALOGJOB><CATALOGJOBID>5001</CATALOGJOBID></CATALOGJOB></CATALOGJOBCOLLECTION>"), "RETURN"));
                // After the delete, J5001 is gone from the store, and a MARKASDELETED flag of 1 is
                // present.
                Assert.DoesNotContain("<JOBNAME>J5001</JOBNAME>", obj_Install.Store);
                Assert.Contains("<MARKASDELETED>1</MARKASDELETED>", obj_Install.Store);
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "DeleteJobDetails", "5101"), "RETURN"));
                // No text "5101" may remain anywhere in the store.
                Assert.DoesNotContain("5101", obj_Install.Store);
            }
        }

        [Fact]
        public void GetAllFileFormatsAndTheXmpFacetMappingAreGivenPerTenant()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // The formats come grouped per tenant. The first listed format ID is 9001, and a
                // ppt extension appears later in the list.
                Assert.Matches("^<TENANTCOLLECTION><Tenant TenantName=\"Acme\"><FILEFORMAT><FILEFORMATID>9001</FILEFORMATID>.*<FILEEXTENSION>ppt</FILEEXTENSION>",
                    InfraInstall.Value(Run(obj_Install, "GetAllFileFormats"), "FileFormatXML"));
                Assert.StartsWith("<TENANTCOLLECTION><ACME><MetadataFacetMapping><Solution Name=\"DAM\">",
                    InfraInstall.Value(Run(obj_Install, "GetTenantwiseXMPFacetConfigXML"), "XMPFacetConfigXML"));
            }
        }

        [Fact]
        public void GetNewCatalogerJobsAndGetAllFileFormatsLeaveTheEngineToItsUser()
        {
            using (Facade.FacadeInstall obj_Install = new Facade.FacadeInstall())
            {
                // User 104 is named explicitly. The checks after each call show that the Cataloger
                // still reports that user afterwards.
                Welbeza.Services.Engines.DAMEngine.Cataloger obj_Cataloger = new Welbeza.Services.Engines.DAMEngine.Cataloger(104, "English", "Acme");
                string str_Xml;
                Assert.Null(obj_Cataloger.GetNewCatalogerJobs("127.0.0.1", true, out str_Xml));
                Assert.Equal(104UL, obj_Cataloger.UserID);
                Assert.Null(obj_Cataloger.GetAllFileFormats(out str_Xml));
                Assert.Equal(104UL, obj_Cataloger.UserID);
            }
        }
    }
}
