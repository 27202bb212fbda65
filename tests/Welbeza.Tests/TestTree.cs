using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace Welbeza.Tests
{
    /// <summary>What the tests' temporary install trees share: the repository, a copy of a folder, the Mono registry folder, a free port.</summary>
    internal static class TestTree
    {
        /// <summary>The repository root (the folder holding install/ and Welbeza.sln) above the test binaries.</summary>
        internal static string RepoRoot()
        {
            string str_Dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(str_Dir, "install")) || !File.Exists(Path.Combine(str_Dir, "Welbeza.sln"))) str_Dir = Path.GetDirectoryName(str_Dir.TrimEnd('/'));
            return str_Dir;
        }

        internal static void CopyFolder(string str_From, string str_To)
        {
            Directory.CreateDirectory(str_To);
            foreach (string str_File in Directory.GetFiles(str_From)) File.Copy(str_File, Path.Combine(str_To, Path.GetFileName(str_File)));
            foreach (string str_Sub in Directory.GetDirectories(str_From)) CopyFolder(str_Sub, Path.Combine(str_To, Path.GetFileName(str_Sub)));
        }

        /// <summary>
        /// Adds string values to the product's key (HKLM\SOFTWARE\WELBEZA) in a Mono registry folder (the MONO_REGISTRY_PATH of a run),
        /// keeping the values already there.
        /// </summary>
        internal static void SetRegistryValues(string str_Registry, IDictionary<string, string> dic_Values)
        {
            string str_Key = Path.Combine(str_Registry, "LocalMachine", "software", "welbeza");
            string str_File = Path.Combine(str_Key, "values.xml");
            Directory.CreateDirectory(str_Key);
            StringBuilder sb_Values = new StringBuilder();
            foreach (KeyValuePair<string, string> obj_Pair in dic_Values)
            {
                sb_Values.Append("<value name=\"" + SecurityElement.Escape(obj_Pair.Key) + "\" type=\"string\">" + SecurityElement.Escape(obj_Pair.Value) + "</value>\n");
            }
            sb_Values.Append("</values>");
            File.WriteAllText(str_File, File.Exists(str_File) ? File.ReadAllText(str_File).Replace("</values>", sb_Values.ToString()) : "<values>\n" + sb_Values + "\n");
        }

        internal static void SetRegistryValue(string str_Registry, string str_Name, string str_Value)
        {
            SetRegistryValues(str_Registry, new Dictionary<string, string> { { str_Name, str_Value } });
        }

        internal static int FreePort()
        {
            TcpListener obj_Probe = new TcpListener(IPAddress.Loopback, 0);
            obj_Probe.Start();
            int int_Port = ((IPEndPoint)obj_Probe.LocalEndpoint).Port;
            obj_Probe.Stop();
            return int_Port;
        }
    }

    /// <summary>
    /// A site folder (with XspHost.exe of stubs/Xsp in its bin/) served on a free port of 127.0.0.1 with a registry folder of
    /// its own, as the README starts it; ready once a page answers, stopped when disposed.
    /// </summary>
    internal sealed class XspSite : IDisposable
    {
        public readonly string Url;
        private readonly Process obj_Server;

        public XspSite(string str_Site, string str_Registry, string str_Page)
        {
            int int_Port = TestTree.FreePort();
            Url = "http://127.0.0.1:" + int_Port + "/";
            ProcessStartInfo obj_Start = new ProcessStartInfo("mono", "\"" + Path.Combine(str_Site, "bin", "XspHost.exe") + "\" --address 127.0.0.1 --port " + int_Port + " --root \"" + str_Site + "\"");
            obj_Start.UseShellExecute = false;
            obj_Start.RedirectStandardOutput = true;
            obj_Start.RedirectStandardError = true;
            obj_Start.EnvironmentVariables["MONO_REGISTRY_PATH"] = str_Registry;
            obj_Start.EnvironmentVariables["MONO_IOMAP"] = "all";
            obj_Server = Process.Start(obj_Start);
            obj_Server.OutputDataReceived += delegate { };
            obj_Server.ErrorDataReceived += delegate { };
            obj_Server.BeginOutputReadLine();
            obj_Server.BeginErrorReadLine();
            try
            {
                for (int i = 0; ; i++)
                {
                    try
                    {
                        Get(str_Page);
                        break;
                    }
                    catch (WebException) when (i < 120)
                    {
                        Thread.Sleep(500);
                    }
                }
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        public string Get(string str_Page)
        {
            using (WebClient obj_Client = new WebClient())
                return obj_Client.DownloadString(Url + str_Page);
        }

        /// <summary>Posts a form to a page and gives the page answered.</summary>
        public string Post(string str_Page, System.Collections.Specialized.NameValueCollection obj_Form)
        {
            using (WebClient obj_Client = new WebClient())
                return Encoding.UTF8.GetString(obj_Client.UploadValues(Url + str_Page, obj_Form));
        }

        public void Dispose()
        {
            try { if (!obj_Server.HasExited) obj_Server.Kill(); obj_Server.WaitForExit(5000); } catch (InvalidOperationException) { }
            obj_Server.Dispose();
        }
    }
}
