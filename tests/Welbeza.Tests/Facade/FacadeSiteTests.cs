using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Welbeza.Tests.Facade
{
    /// <summary>The facades' pages of the example site (examples/ListControlSite), served from a temp copy on a free port.</summary>
    public class FacadeSiteTests
    {
        [Fact]
        public void TheFormPageShowsTheFormAndALeftBarWithoutTheUnlicensedSection()
        {
            using (FacadeInstall obj_Install = new FacadeInstall())
            {
                obj_Install.AddToStore("<PAGE><PAGEID>1001</PAGEID><PAGENAME>Reports</PAGENAME></PAGE><PAGE><PAGEID>1002</PAGEID><PAGENAME>Projects</PAGENAME></PAGE>");
                string str_Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
                string str_Site = obj_Install.Root + "/site";
                Directory.CreateDirectory(str_Site + "/bin");
                foreach (string str_File in new[] { "Site.master", "Form.aspx", "web.config" })
                    File.Copy(Path.Combine(str_Repo, "examples/ListControlSite", str_File), Path.Combine(str_Site, str_File));
                foreach (string str_File in Directory.GetFiles(Path.Combine(str_Repo, "001_WelbezaSolutionsFacadeCommonFaca/bin/Debug")))
                    File.Copy(str_File, Path.Combine(str_Site, "bin", Path.GetFileName(str_File)), true);
                File.Copy(Path.Combine(str_Repo, "stubs/Xsp/bin/Debug/XspHost.exe"), str_Site + "/bin/XspHost.exe");
                string str_Registry = obj_Install.Root + "/registry/LocalMachine/software/welbeza";
                Directory.CreateDirectory(str_Registry);
                File.WriteAllText(str_Registry + "/values.xml", "<values><value name=\"InstallationDir\" type=\"string\">" + obj_Install.InstallDir + "</value></values>");
                TcpListener obj_Probe = new TcpListener(IPAddress.Loopback, 0);
                obj_Probe.Start();
                int int_Port = ((IPEndPoint)obj_Probe.LocalEndpoint).Port;
                obj_Probe.Stop();
                ProcessStartInfo obj_Start = new ProcessStartInfo("mono", "\"" + str_Site + "/bin/XspHost.exe\" --address 127.0.0.1 --port " + int_Port + " --root \"" + str_Site + "\"");
                obj_Start.UseShellExecute = false;
                obj_Start.RedirectStandardOutput = true;
                obj_Start.RedirectStandardError = true;
                obj_Start.EnvironmentVariables["MONO_REGISTRY_PATH"] = obj_Install.Root + "/registry";
                obj_Start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process obj_Server = Process.Start(obj_Start))
                {
                    try
                    {
                        obj_Server.OutputDataReceived += delegate { };
                        obj_Server.ErrorDataReceived += delegate { };
                        obj_Server.BeginOutputReadLine();
                        obj_Server.BeginErrorReadLine();
                        string str_Page = null;
                        for (int i = 0; str_Page == null; i++)
                        {
                            try
                            {
                                using (WebClient obj_Client = new WebClient())
                                    str_Page = obj_Client.DownloadString("http://127.0.0.1:" + int_Port + "/Form.aspx?SessionID=1&UserID=102&TenantName=Acme&Language=English");
                            }
                            catch (WebException) when (i < 120)
                            {
                                Thread.Sleep(500);
                            }
                        }
                        Assert.Contains(">New project</a>", str_Page);
                        Assert.Contains(">Find a project</a>", str_Page);
                        Assert.Contains(">Project list</a>", str_Page);
                        Assert.DoesNotContain("Diagnostic reports", str_Page);
                        Assert.Contains("value=\"New project\"", str_Page);
                    }
                    finally
                    {
                        obj_Server.Kill();
                        obj_Server.WaitForExit(5000);
                    }
                }
            }
        }
    }
}
