/*
 * Drives the DAM engine's job classes for tenant Acme. DAMProcess and DAMJob records are created,
 * updated and deleted, a download job is processed against a stored rendition, and a job log is
 * written. FileWatcher mount points and file notifications are read and changed. Most tests call
 * the engine through the example via Run, which passes a null user, and then check the output's
 * RETURN value or the raw store text. Tests that process files first call HostWithRendition and
 * pass the returned configuration with --config, while the last FileWatcher tests build the engine
 * class in this process on a FacadeInstall.
 */
using System.IO;
using Welbeza.Tests.Infra;
using Xunit;

namespace Welbeza.Tests.Dam
{
    /// <summary>Part 002's DAMJob, DAMProcess and FileWatcher jobs for tenant Acme through the engine example, and the engine kept for further calls in this process.</summary>
    public class JobTests
    {

        /// <summary>
        /// The null user runs the call as the administrator.
        /// </summary>
        private static string Run(InfraInstall obj_Install, string str_Class, params string[] args)
        {
            return obj_Install.RunAs(null, InfraInstall.DAM, str_Class, args);
        }

        [Fact]
        public void DamProcessesAreCreatedUpdatedAndDeleted()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Out = Run(obj_Install, "DAMProcess", "CreateProcesses",
                    "<DAMPROCESSCOLLECTION><DAMASSETPROCESSORS><NAME>Zip</NAME></DAMASSETPROCESSORS></DAMPROCESSCOLLECTION>");
                // The new ID is cut out of the DAMProcessXML output. Groups[1].Value is an empty
                // string when nothing matches, which the next assert catches.
                string str_ID = System.Text.RegularExpressions.Regex.Match(InfraInstall.Value(str_Out, "DAMProcessXML"), "<DAMASSETPROCESSORSID>(\\d+)<").Groups[1].Value;
                Assert.NotEqual("", str_ID);
                // The update addresses the processor by that ID and renames it from Zip to
                // Archive.
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "DAMProcess", "UpdateProcesses", "<DAMPROCESSCOLLECTION><DAMASSETPROCESSORS><DAMASSETPROCESSORSID>"
                    + str_ID + "</DAMASSETPROCESSORSID><NAME>Archive</NAME></DAMASSETPROCESSORS></DAMPROCESSCOLLECTION>"), "RETURN"));
                Assert.Contains("<NAME>Archive</NAME>", obj_Install.Store);
                string str_Delete = "<DAMPROCESSCOLLECTION><DAMASSETPROCESSORS><DAMASSETPROCESSORSID>" + str_ID + "</DAMASSETPROCESSORSID></DAMASSETPROCESSORS></DAMPROCESSCOLLECTION>";
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "DAMProcess", "DeleteProcesses", str_Delete), "RETURN"));
                Assert.DoesNotContain("<NAME>Archive</NAME>", obj_Install.Store);
                // Deleting the same ID a second time, after the record is gone, fails with the
                // delete error code.
                Assert.Contains("DAMENGINE_DAMPROCESS_DELETEPROCESSFAILED", Run(obj_Install, "DAMProcess", "DeleteProcesses", str_Delete));
            }
        }

        [Fact]
        public void DamJobsAreCreatedUpdatedAndDeleted()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Out = Run(obj_Install, "DAMJob", "CreateJob", "<DAMJOB><JOBNAME>Download</JOBNAME><STATUS>New</STATUS></DAMJOB>");
                // Same ID extraction as for processes, from the DAMJobXML output.
                string str_ID = System.Text.RegularExpressions.Regex.Match(InfraInstall.Value(str_Out, "DAMJobXML"), "<DAMJOBID>(\\d+)<").Groups[1].Value;
                Assert.NotEqual("", str_ID);
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "DAMJob", "UpdateJob", "<DAMJOB><DAMJOBID>" + str_ID + "</DAMJOBID><STATUS>Done</STATUS></DAMJOB>"), "RETURN"));
                Assert.Contains("<STATUS>Done</STATUS>", obj_Install.Store);
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "DAMJob", "DeleteJob", "<DAMJOBCOLLECTION><DAMJOB><DAMJOBID>" + str_ID + "</DAMJOBID></DAMJOB></DAMJOBCOLLECTION>"), "RETURN"));
                Assert.DoesNotContain("<JOBNAME>Download</JOBNAME>", obj_Install.Store);
                // An update of the deleted job is refused with the update error code.
                Assert.Contains("DAMENGINE_DAMJOB_UPDATEJOBFAILED", Run(obj_Install, "DAMJob", "UpdateJob", "<DAMJOB><DAMJOBID>" + str_ID + "</DAMJOBID></DAMJOB>"));
            }
        }

        /// <summary>The host's configuration (DefaultPath under the install tree) and a stored ORIGINAL rendition with its file.</summary>
        internal static string HostWithRendition(InfraInstall obj_Install, string str_RenditionID)
        {
            string str_Config = obj_Install.HostConfig();
            // Writes the file that the rendition's PATH points at; the processing tests check that
            // it is still there afterwards.
            File.WriteAllText(obj_Install.InstallDir + "Vaults/Main/photo.jpg", "JPEG");
            // Stores the rendition under the given ID with an absolute PATH into the install's
            // Vaults/Main folder. DownloadJob refers to rendition 8001, so callers pass that ID.
            obj_Install.Iec("CreateEntityInstance", "<ASSETRENDITION><ASSETRENDITIONID>" + str_RenditionID + "</ASSETRENDITIONID><NAME>photo</NAME><RENDITIONTYPE>ORIGINAL</RENDITIONTYPE>"
                + "<FILEFORMAT>JPEG</FILEFORMAT><FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><NAME>photo.jpg</NAME><PATH>" + obj_Install.InstallDir
                + "Vaults/Main/photo.jpg</PATH></FILE></FILESYSTEM></ASSETRENDITION>");
            return str_Config;
        }

        private static string DownloadJob(string str_Processor)
        {
            // The job's input lists one asset with rendition 8001 and original format JPEG. The
            // processor ID goes into the DAMJOB_DAMASSETPROCESS relation, and an empty string
            // leaves that relation empty.
            return "<DAMJOB><JOBNAME>Download</JOBNAME><STATUS>New</STATUS><SUBMISSIONTIME><DAY>13</DAY></SUBMISSIONTIME><INPUTXML><BATCHDOWNLOAD><ASSET>"
                + "<ASSETRENDITIONID>8001</ASSETRENDITIONID><DIGITALASSETID>8100</DIGITALASSETID><NAME>photo</NAME><ORGFILEFORMAT>JPEG</ORGFILEFORMAT></ASSET>"
                + "</BATCHDOWNLOAD></INPUTXML><CONFIGXML><COMPRESSION>ZIP</COMPRESSION></CONFIGXML><DAMJOB_DAMASSETPROCESS TYPE=\"RELATION\">" + str_Processor
                + "</DAMJOB_DAMASSETPROCESS></DAMJOB>";
        }

        [Fact]
        public void ProcessJobMovesTheRenditionsIntoTheJobFolderAndQueuesTheProcessorRequest()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = HostWithRendition(obj_Install, "8001");
                // The job ID is taken from CreateJob's whole output, then ProcessJob runs under
                // the host configuration.
                string str_ID = System.Text.RegularExpressions.Regex.Match(Run(obj_Install, "DAMJob", "CreateJob", DownloadJob("9101")), "<DAMJOBID>(\\d+)<").Groups[1].Value;
                Assert.Equal("(null)", InfraInstall.Value(obj_Install.Run("--config", str_Config, InfraInstall.DAM, "DAMJob", "ProcessJob", str_ID), "RETURN"));
                // The input copy is named from the asset's NAME and ORGFILEFORMAT (photo plus
                // .JPEG) under a folder named after the job ID. The vault file must still exist,
                // so the original stays in place.
                Assert.True(File.Exists(obj_Install.InstallDir + "Data/Plugins/" + str_ID + "/INPUT/photo.JPEG"));
                Assert.True(File.Exists(obj_Install.InstallDir + "Vaults/Main/photo.jpg"));
                // The job moves to In-Progress, and a processor request with mode
                // SEQUENTIALDOWNLOAD_APP is stored.
                Assert.Contains("<STATUS>In-Progress</STATUS>", obj_Install.Store);
                Assert.Contains("<MODE>SEQUENTIALDOWNLOAD_APP</MODE>", obj_Install.Store);
            }
        }

        [Fact]
        public void ProcessJobOfAJobWithoutProcessorLogsTheErrorAndMarksTheJob()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = HostWithRendition(obj_Install, "8001");
                // Replacing >9101< with >< empties the processor relation, so ProcessJob reports
                // that the processor does not exist.
                string str_ID = System.Text.RegularExpressions.Regex.Match(Run(obj_Install, "DAMJob", "CreateJob", DownloadJob("9101").Replace(">9101<", "><")), "<DAMJOBID>(\\d+)<").Groups[1].Value;
                Assert.Contains("DAMENGINE_DAMJOB_PROCESSORDOESNOTEXISTS", obj_Install.Run("--config", str_Config, InfraInstall.DAM, "DAMJob", "ProcessJob", str_ID));
                string str_Store = obj_Install.Store;
                // The failure is recorded on the job as status Error plus a DAMJOB_JOBERROR
                // relation to a stored error, while the vault file is left alone.
                Assert.Contains("<STATUS>Error</STATUS>", str_Store);
                Assert.Matches("<DAMJOB_JOBERROR TYPE=\"RELATION\">\\d+</DAMJOB_JOBERROR>", str_Store);
                Assert.True(File.Exists(obj_Install.InstallDir + "Vaults/Main/photo.jpg"));
            }
        }

        [Fact]
        public void CreateAndProcessJobProcessesTheNewJobOnItsOwnThread()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                string str_Config = HostWithRendition(obj_Install, "8001");
                // CreateAndProcessJob creates and processes in one call; the job ID is read from
                // its output.
                string str_Out = obj_Install.Run("--config", str_Config, InfraInstall.DAM, "DAMJob", "CreateAndProcessJob", DownloadJob("9102"));
                Assert.Equal("(null)", InfraInstall.Value(str_Out, "RETURN"));
                string str_ID = System.Text.RegularExpressions.Regex.Match(str_Out, "<DAMJOBID>(\\d+)<").Groups[1].Value;
                Assert.True(File.Exists(obj_Install.InstallDir + "Data/Plugins/" + str_ID + "/INPUT/photo.JPEG"));
                // Unlike ProcessJob, this path stores the processor request with mode
                // SIMULTANEOUSDOWNLOAD_APP.
                Assert.Contains("<MODE>SIMULTANEOUSDOWNLOAD_APP</MODE>", obj_Install.Store);
            }
        }

        [Fact]
        public void WriteLogWritesThePageLogWhenLoggingIsOn()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Turns logging on through the registry value EnableLog before writing.
                TestTree.SetRegistryValue(obj_Install.Registry, "EnableLog", "1");
                // Arguments are tenant, application, page path, 0 and the message. The page
                // /pages/Job List.aspx gives the log file Job_List.txt under Acme/Logs/DAM, with
                // the space turned into an underscore and the extension replaced.
                Run(obj_Install, "DAMJob", "WriteLog", "Acme", "DAM", "/pages/Job List.aspx", "0", "Job started");
                // The entry holds the message followed by a Date: stamp.
                Assert.Contains("Job started Date:", File.ReadAllText(obj_Install.InstallDir + "Acme/Logs/DAM/Job_List.txt"));
            }
        }

        [Fact]
        public void GetAllFileWatcherMountPointsGivesTheTenantsCatalogerAndNetworkFolders()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // With the default tenant configuration, the single FILEWATCHER entry carries the
                // cataloger mount point, external mount point, versioning, network folder and XMP
                // settings.
                Assert.Equal("<FILEWATCHERCOLLECTION><FILEWATCHER><TENANTNAME>Acme</TENANTNAME><APPLICATION>CATALOGER</APPLICATION><MOUNTPOINT>Cataloger</MOUNTPOINT>"
                    + "<EXTERNALCATALOGERMOUNTPOINT>ExternalWatch</EXTERNALCATALOGERMOUNTPOINT><ENABLEVERSONING>TRUE</ENABLEVERSONING><SUPPORTNETWORKFOLDER>TRUE</SUPPORTNETWORKFOLDER>"
                    + "<NETWORKFOLDERPATH>NetworkDrop</NETWORKFOLDERPATH><XMPSUPPORTREQUIRED>NO</XMPSUPPORTREQUIRED></FILEWATCHER></FILEWATCHERCOLLECTION>",
                    InfraInstall.Value(Run(obj_Install, "FileWatcher", "GetAllFileWatcherMountPoints"), "FileWatcherMountPoints"));
                string str_Config = obj_Install.InstallDir + "Acme/Configuration/XML/Acme.xml";
                // Singleline lets .* cross line breaks, and the greedy match runs to the last
                // </CATALOGER>. This cuts out the network folder settings and the CATALOGER end,
                // after which the call gives an empty collection.
                File.WriteAllText(str_Config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(str_Config), "<SUPPORTNETWORKFOLDER>.*</CATALOGER>", "<XMPSUPPORTREQUIRED>NO</XMPSUPPORTREQUIRED></DAMSETTINGS>",
                    System.Text.RegularExpressions.RegexOptions.Singleline));
                Assert.Equal("<FILEWATCHERCOLLECTION />", InfraInstall.Value(Run(obj_Install, "FileWatcher", "GetAllFileWatcherMountPoints"), "FileWatcherMountPoints"));
            }
        }

        [Fact]
        public void GetUnProcessedJobsCancelsOrphansAndGivesJobsUnderTheMountPoint()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                // Notifications 7001 and 7004 have an empty ORIGINALPATH, one in status New Job
                // and one in Job Arrived. 7002 lies under the Cataloger mount point, and 7003 lies
                // under another folder.
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "FileWatcher", "CreateFileNotification",
                    "<FILENOTIFICATION><NOTIFICATIONID>7001</NOTIFICATIONID><JOBNAME>Orphan</JOBNAME><ORIGINALPATH></ORIGINALPATH><STATUS>New Job</STATUS></FILENOTIFICATION>"), "RETURN"));
                Run(obj_Install, "FileWatcher", "CreateFileNotification",
                    "<FILENOTIFICATION><NOTIFICATIONID>7004</NOTIFICATIONID><JOBNAME>Orphan2</JOBNAME><ORIGINALPATH></ORIGINALPATH><STATUS>Job Arrived</STATUS></FILENOTIFICATION>");
                Run(obj_Install, "FileWatcher", "CreateFileNotification",
                    "<FILENOTIFICATION><NOTIFICATIONID>7002</NOTIFICATIONID><JOBNAME>Drop</JOBNAME><ORIGINALPATH>Cataloger\\a.jpg</ORIGINALPATH><STATUS>Job Arrived</STATUS></FILENOTIFICATION>");
                Run(obj_Install, "FileWatcher", "CreateFileNotification",
                    "<FILENOTIFICATION><NOTIFICATIONID>7003</NOTIFICATIONID><JOBNAME>Other</JOBNAME><ORIGINALPATH>Elsewhere\\b.jpg</ORIGINALPATH><STATUS>Job Arrived</STATUS></FILENOTIFICATION>");
                // Only 7002 comes back, tagged with its tenant. 7003 is left out because its path
                // is outside the mount point, and the orphans are left out as well.
                string str_Jobs = InfraInstall.Value(Run(obj_Install, "FileWatcher", "GetUnProcessedJobs", "FILEWATCHER"), "FileNotificationCollectionXML");
                Assert.Contains("<FILENOTIFICATION TenantName=\"Acme\"><NOTIFICATIONID>7002</NOTIFICATIONID>", str_Jobs);
                Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(str_Jobs, "<FILENOTIFICATION ").Count);
                Assert.DoesNotContain("7003", str_Jobs);
                Assert.DoesNotContain("Orphan", str_Jobs);
                string str_Store = obj_Install.Store;
                // Both orphans are stored as Cancelled, 7001 with a FILENOTIFICATION_JOBERROR
                // relation, and the stored error text holds the service-stopped code.
                Assert.Matches("<NOTIFICATIONID>7001</NOTIFICATIONID>\\s*<JOBNAME>Orphan</JOBNAME>\\s*<ORIGINALPATH />\\s*<STATUS>Cancelled</STATUS>\\s*<FILENOTIFICATION_JOBERROR TYPE=\"RELATION\">", str_Store);
                Assert.Matches("<NOTIFICATIONID>7004</NOTIFICATIONID>\\s*<JOBNAME>Orphan2</JOBNAME>\\s*<ORIGINALPATH />\\s*<STATUS>Cancelled</STATUS>", str_Store);
                Assert.Contains("DAMENGINE_FILEWATCHER_SERVICE_STOPPED_BEFORE_JOB_COULD_BE_PROCESSED", str_Store);
            }
        }

        [Fact]
        public void GetUnProcessedJobsLeavesTheEngineToItsUser()
        {
            using (Facade.FacadeInstall obj_Install = new Facade.FacadeInstall())
            {
                // The engine class is built directly for user 104. After the call its UserID must
                // still be 104, so GetUnProcessedJobs does not switch the instance to another
                // user.
                Welbeza.Services.Engines.DAMEngine.FileWatcher obj_Watcher = new Welbeza.Services.Engines.DAMEngine.FileWatcher(104, "English", "Acme");
                string str_Jobs;
                Assert.Null(obj_Watcher.GetUnProcessedJobs("FILEWATCHER", out str_Jobs));
                Assert.Equal(104UL, obj_Watcher.UserID);
            }
        }

        [Fact]
        public void DeleteFileNotificationJobsAfterAFailedCallReportsItsOwnSuccess()
        {
            using (Facade.FacadeInstall obj_Install = new Facade.FacadeInstall())
            {
                Welbeza.Services.Engines.DAMEngine.FileWatcher obj_Watcher = new Welbeza.Services.Engines.DAMEngine.FileWatcher(102, "English", "Acme");
                // The unparsable "<" gives a non-null error, and the next valid call must give
                // null, so the first failure does not carry over into the instance's later result.
                Assert.NotNull(obj_Watcher.DeleteFileNotificationJobs("<"));
                Assert.Null(obj_Watcher.DeleteFileNotificationJobs("<FILENOTIFICATIONCOLLECTION/>"));
            }
        }

        [Fact]
        public void FileNotificationsAreUpdatedAssociatedWithAUserAndDeleted()
        {
            using (InfraInstall obj_Install = new InfraInstall())
            {
                Run(obj_Install, "FileWatcher", "CreateFileNotification", "<FILENOTIFICATION><NOTIFICATIONID>7002</NOTIFICATIONID><JOBNAME>Drop</JOBNAME></FILENOTIFICATION>");
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "FileWatcher", "UpdateFileNotification",
                    "<FILENOTIFICATION><NOTIFICATIONID>7002</NOTIFICATIONID><STATUS>Completed</STATUS></FILENOTIFICATION>"), "RETURN"));
                Assert.Contains("<STATUS>Completed</STATUS>", obj_Install.Store);
                // Associating user 102 adds a USER_FILENOTIFICATION relation, while the unknown
                // notification 7999 fails with the association error code.
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "FileWatcher", "AssociateUserWithFileNotification", "102", "7002"), "RETURN"));
                Assert.Contains("<USER_FILENOTIFICATION TYPE=\"RELATION\">102</USER_FILENOTIFICATION>", obj_Install.Store);
                Assert.Contains("DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONASSOCIATIONFAILED", Run(obj_Install, "FileWatcher", "AssociateUserWithFileNotification", "102", "7999"));
                // Deleting by NOTIFICATIONID removes the notification from the store.
                Assert.Equal("(null)", InfraInstall.Value(Run(obj_Install, "FileWatcher", "DeleteFileNotificationJobs",
                    "<FILENOTIFICATIONCOLLECTION><FILENOTIFICATION><NOTIFICATIONID>7002</NOTIFICATIONID></FILENOTIFICATION></FILENOTIFICATIONCOLLECTION>"), "RETURN"));
                Assert.DoesNotContain("<JOBNAME>Drop</JOBNAME>", obj_Install.Store);
            }
        }
    }
}
