using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace Welbeza.Tests.ListControl
{
    /// <summary>
    /// The example site of part 007 (examples/ListControlSite) served on a free port of 127.0.0.1,
    /// from a temp copy of the site and of install/, with a registry folder of its own.
    /// </summary>
    public sealed class ListControlSite : IDisposable
    {
        public readonly string Repo, Root, Install, Registry, Url;
        private readonly Process obj_Server;

        public ListControlSite()
        {
            Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            Root = Path.Combine(Path.GetTempPath(), "ListControlSite_" + Guid.NewGuid().ToString("N"));
            Install = Path.Combine(Root, "install") + "/";
            Registry = Path.Combine(Root, "registry");
            string str_Site = Path.Combine(Root, "site");
            CopyTree(Path.Combine(Repo, "install"), Install);
            Directory.CreateDirectory(Path.Combine(str_Site, "bin"));
            foreach (string str_File in new[] { "Default.aspx", "web.config", "SampleList.xml" })
                File.Copy(Path.Combine(Repo, "examples", "ListControlSite", str_File), Path.Combine(str_Site, str_File));
            CopyTree(Path.Combine(Install, "Acme"), Path.Combine(str_Site, "Acme"));
            foreach (string str_File in new[] { "007_WelbezaCustomControls/bin/Debug/Welbeza.CustomControls.dll", "007_WelbezaCustomControls/bin/Debug/WelbezaCommon.dll", "stubs/Xsp/bin/Debug/XspHost.exe" })
                File.Copy(Path.Combine(Repo, str_File), Path.Combine(str_Site, "bin", Path.GetFileName(str_File)));
            Directory.CreateDirectory(Path.Combine(Registry, "LocalMachine", "software", "welbeza"));
            File.WriteAllText(Path.Combine(Registry, "LocalMachine", "software", "welbeza", "values.xml"),
                "<values>\n<value name=\"InstallationDir\"\ntype=\"string\">" + SecurityElementEscape(Install) + "</value>\n</values>\n");

            TcpListener obj_Probe = new TcpListener(IPAddress.Loopback, 0);
            obj_Probe.Start();
            int int_Port = ((IPEndPoint)obj_Probe.LocalEndpoint).Port;
            obj_Probe.Stop();
            Url = "http://127.0.0.1:" + int_Port + "/Default.aspx";

            ProcessStartInfo obj_Start = new ProcessStartInfo("mono", "\"" + Path.Combine(str_Site, "bin", "XspHost.exe") + "\" --address 127.0.0.1 --port " + int_Port + " --root \"" + str_Site + "\"");
            obj_Start.UseShellExecute = false;
            obj_Start.RedirectStandardOutput = true;
            obj_Start.RedirectStandardError = true;
            obj_Start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            obj_Start.EnvironmentVariables["MONO_IOMAP"] = "all";
            obj_Server = Process.Start(obj_Start);
            obj_Server.OutputDataReceived += delegate { };
            obj_Server.ErrorDataReceived += delegate { };
            obj_Server.BeginOutputReadLine();
            obj_Server.BeginErrorReadLine();
            for (int i = 0; ; i++)
            {
                try
                {
                    Get();
                    break;
                }
                catch (WebException) when (i < 120)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>The page as first opened.</summary>
        public string Get()
        {
            using (WebClient obj_Client = new WebClient())
                return obj_Client.DownloadString(Url);
        }

        /// <summary>Posts the page's form back as a browser does: its fields, the event target and argument, and the changed fields.</summary>
        public string Post(string str_Page, string str_Target, string str_Argument, IDictionary<string, string> dic_Changes = null)
        {
            NameValueCollection obj_Form = new NameValueCollection();
            foreach (KeyValuePair<string, string> obj_Field in Fields(str_Page)) obj_Form[obj_Field.Key] = obj_Field.Value;
            obj_Form["__EVENTTARGET"] = str_Target;
            obj_Form["__EVENTARGUMENT"] = str_Argument;
            if (dic_Changes != null) foreach (KeyValuePair<string, string> obj_Change in dic_Changes) obj_Form[obj_Change.Key] = obj_Change.Value;
            using (WebClient obj_Client = new WebClient())
                return System.Text.Encoding.UTF8.GetString(obj_Client.UploadValues(Url, obj_Form));
        }

        /// <summary>The text and hidden inputs of a page, by name.</summary>
        public static Dictionary<string, string> Fields(string str_Page)
        {
            Dictionary<string, string> dic_Fields = new Dictionary<string, string>();
            foreach (Match obj_Input in Regex.Matches(str_Page, "<input([^>]*)>"))
            {
                string str_Attrs = obj_Input.Groups[1].Value;
                Match obj_Name = Regex.Match(str_Attrs, "name=\"([^\"]*)\"");
                Match obj_Type = Regex.Match(str_Attrs, "type=\"([^\"]*)\"");
                Match obj_Value = Regex.Match(str_Attrs, "value=\"([^\"]*)\"");
                if (!obj_Name.Success || (obj_Type.Success && obj_Type.Groups[1].Value != "text" && obj_Type.Groups[1].Value != "hidden")) continue;
                dic_Fields[obj_Name.Groups[1].Value] = obj_Value.Success ? HttpUtility.HtmlDecode(obj_Value.Groups[1].Value) : "";
            }
            return dic_Fields;
        }

        public void Dispose()
        {
            try { if (!obj_Server.HasExited) obj_Server.Kill(); obj_Server.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        private static string SecurityElementEscape(string str_Value)
        {
            return System.Security.SecurityElement.Escape(str_Value);
        }

        private static void CopyTree(string str_From, string str_To)
        {
            Directory.CreateDirectory(str_To);
            foreach (string str_Dir in Directory.GetDirectories(str_From, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(str_To.TrimEnd('/') + str_Dir.Substring(str_From.Length));
            foreach (string str_File in Directory.GetFiles(str_From, "*", SearchOption.AllDirectories))
                File.Copy(str_File, str_To.TrimEnd('/') + str_File.Substring(str_From.Length));
        }
    }
}
