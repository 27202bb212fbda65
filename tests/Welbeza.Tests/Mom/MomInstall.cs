using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace Welbeza.Tests.Mom
{
    /// <summary>
    /// A temp install tree (a copy of install/) with its own registry folder, an app and a media
    /// file store, and the SQL Server stand-in on a free port over a fresh tenant database.
    /// </summary>
    public sealed class MomInstall : IDisposable
    {
        public readonly string Root, Inst, Registry, AppDir, MediaDir;
        private readonly string str_ConnectionString;
        private readonly Process obj_Server;
        private static readonly string str_Bin = Path.GetDirectoryName(typeof(MomInstall).Assembly.Location);

        public MomInstall()
        {
            Root = Path.Combine(Path.GetTempPath(), "mom_" + Guid.NewGuid().ToString("N"));
            Inst = Path.Combine(Root, "inst");
            Registry = Path.Combine(Root, "registry");
            TestTree.CopyFolder(Path.Combine(TestTree.RepoRoot(), "install"), Inst);
            TestTree.SetRegistryValue(Registry, "InstallationDir", Inst + "/");
            AppDir = Path.Combine(Inst, "Acme", "FileStore", "app");
            MediaDir = Path.Combine(Inst, "Acme", "FileStore", "media");
            Directory.CreateDirectory(AppDir);
            Directory.CreateDirectory(MediaDir);

            int int_Port = TestTree.FreePort();

            // The shipped connection string names the stand-in's default port; point it at this one.
            string str_TenantXml = Path.Combine(Inst, "Acme", "Configuration", "XML", "Acme.xml");
            XmlDocument xml_Tenant = new XmlDocument();
            xml_Tenant.Load(str_TenantXml);
            XmlNode xn_Conn = xml_Tenant.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING");
            str_ConnectionString = ALCommon.Decrypt(xn_Conn.InnerText).Replace("127.0.0.1,14330", "127.0.0.1," + int_Port);
            xn_Conn.InnerText = ALCommon.Encrypt(str_ConnectionString);
            xml_Tenant.Save(str_TenantXml);

            obj_Server = Start(Path.Combine(str_Bin, "SqlServer.exe"), int_Port + " \"" + Path.Combine(Root, "Acme.db") + "\"", true);
            obj_Server.StandardOutput.ReadLine();
            Execute(File.ReadAllText(Path.Combine(Inst, "Database", "ALFS.sql")));
        }

        /// <summary>Runs a statement with @p0, @p1, ... bound to the values; returns the rows affected.</summary>
        public int Execute(string str_Sql, params object[] arr_Values)
        {
            using (SqlConnection obj_Con = new SqlConnection(str_ConnectionString))
            using (SqlCommand obj_Cmd = Command(obj_Con, str_Sql, arr_Values))
            {
                return obj_Cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The first column of the first row, or null.</summary>
        public object Scalar(string str_Sql, params object[] arr_Values)
        {
            using (SqlConnection obj_Con = new SqlConnection(str_ConnectionString))
            using (SqlCommand obj_Cmd = Command(obj_Con, str_Sql, arr_Values))
            {
                object obj_Value = obj_Cmd.ExecuteScalar();
                return obj_Value is DBNull ? null : obj_Value;
            }
        }

        /// <summary>A command on an opened connection with @p0, @p1, ... bound to the values.</summary>
        private static SqlCommand Command(SqlConnection obj_Con, string str_Sql, object[] arr_Values)
        {
            SqlCommand obj_Cmd = new SqlCommand(str_Sql, obj_Con);
            for (int i = 0; i < arr_Values.Length; i++) obj_Cmd.Parameters.AddWithValue("@p" + i, arr_Values[i] ?? DBNull.Value);
            obj_Con.Open();
            return obj_Cmd;
        }

        public void AddFolder(long lng_Id, string str_Path, bool bln_Media)
        {
            Execute("INSERT INTO ALFS_FOLDER (FOLDERID, PATH, ONMEDIASERVER) VALUES (@p0, @p1, @p2)", lng_Id, str_Path, bln_Media ? "TRUE" : "FALSE");
        }

        /// <summary>A file row; with a size, the file itself (named by its id) is written to the folder.</summary>
        public void AddFile(long lng_Id, string str_Path, bool bln_Media, string str_MarkAsDeleted, long? lng_DbSize, int int_DiskSize)
        {
            Execute("INSERT INTO ALFS_FILE (FILEID, PATH, FILESIZE, OBJECTID, SCHEMAID, NAME, MARKASDELETED, ONMEDIASERVER) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                lng_Id, str_Path, lng_DbSize, 1000 + lng_Id, 7L, "file" + lng_Id + ".txt", str_MarkAsDeleted, bln_Media ? "TRUE" : "FALSE");
            if (int_DiskSize >= 0) WriteFile(str_Path, lng_Id.ToString(), int_DiskSize);
        }

        public static void WriteFile(string str_Dir, string str_Name, int int_Size)
        {
            File.WriteAllBytes(Path.Combine(str_Dir, str_Name), new byte[int_Size]);
        }

        /// <summary>Runs one of the utilities as it is started: the exe under mono, on this install tree.</summary>
        public void Run(string str_Exe)
        {
            using (Process obj_Run = Start(Path.Combine(str_Bin, str_Exe), "", false))
            {
                if (!obj_Run.WaitForExit(120000)) { obj_Run.Kill(); throw new TimeoutException(str_Exe); }
                Assert(obj_Run.ExitCode == 0, str_Exe + " exited with " + obj_Run.ExitCode);
            }
        }

        public string LogDir { get { return Path.Combine(Inst, "Logs", "MOMDiagnosticUtility"); } }

        /// <summary>The single file in the log folder matching a pattern, e.g. "MDURG_Acme_*_LOG.txt".</summary>
        public string LogFile(string str_Pattern)
        {
            return Directory.GetFiles(LogDir, str_Pattern).Single();
        }

        public XmlDocument Settings()
        {
            XmlDocument xml_Settings = new XmlDocument();
            xml_Settings.Load(Path.Combine(Inst, "Binaries", "MOMDiagnosticUtilitySettings.xml"));
            return xml_Settings;
        }

        private Process Start(string str_Exe, string str_Args, bool bln_Output)
        {
            ProcessStartInfo obj_Info = new ProcessStartInfo("mono", "\"" + str_Exe + "\" " + str_Args) { UseShellExecute = false, RedirectStandardOutput = bln_Output };
            obj_Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            obj_Info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            return Process.Start(obj_Info);
        }

        private static void Assert(bool bln_Condition, string str_Message)
        {
            if (!bln_Condition) throw new Exception(str_Message);
        }

        public void Dispose()
        {
            try { obj_Server.Kill(); obj_Server.WaitForExit(5000); } catch (InvalidOperationException) { }
            obj_Server.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
