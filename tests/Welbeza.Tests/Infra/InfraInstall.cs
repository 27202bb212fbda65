using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Welbeza.Tests.Infra
{
    /// <summary>A temporary copy of install/ with its own registry folder; runs examples/EngineExample on it as the README does.</summary>
    public sealed class InfraInstall : IDisposable
    {
        public const string ASSEMBLY = "Welbeza.Services.Engines.InfrastructureEngine";
        public const string DAM = "Welbeza.Services.Engines.DAMEngine";
        public readonly string Root;
        public readonly string InstallDir;
        public string Registry { get { return Path.Combine(Root, "registry"); } }

        public InfraInstall()
        {
            Root = Path.Combine(Path.GetTempPath(), "welbeza-infra-" + Guid.NewGuid().ToString("N"));
            InstallDir = Path.Combine(Root, "welbeza") + "/";
            TestTree.CopyFolder(Path.Combine(TestTree.RepoRoot(), "install"), InstallDir);
            TestTree.SetRegistryValue(Registry, "InstallationDir", InstallDir);
        }

        /// <summary>Runs one engine method through the example and gives its output.</summary>
        public string Run(params string[] args)
        {
            ProcessStartInfo obj_Start = new ProcessStartInfo("mono");
            obj_Start.Arguments = Quote(typeof(Welbeza.Examples.Program).Assembly.Location);
            foreach (string str_Arg in args) obj_Start.Arguments += " " + Quote(str_Arg);
            obj_Start.UseShellExecute = false;
            obj_Start.RedirectStandardOutput = true;
            obj_Start.RedirectStandardError = true;
            obj_Start.EnvironmentVariables["MONO_IOMAP"] = "all";
            obj_Start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            using (Process obj_Process = Process.Start(obj_Start))
            {
                string str_Out = obj_Process.StandardOutput.ReadToEnd() + obj_Process.StandardError.ReadToEnd();
                obj_Process.WaitForExit();
                return str_Out;
            }
        }

        /// <summary>Runs a method of an engine class (args: the method, then its arguments) as a user of Acme (null: the administrator 102).</summary>
        public string RunAs(string str_User, string str_Assembly, string str_Class, params string[] args)
        {
            List<string> lst_All = new List<string>();
            if (str_User != null) { lst_All.Add("--user"); lst_All.Add(str_User); }
            lst_All.Add(str_Assembly);
            lst_All.Add(str_Class);
            lst_All.AddRange(args);
            return Run(lst_All.ToArray());
        }

        /// <summary>Runs a method of InfrastructureEngineClass (args: the method, then its arguments) as user 102 of Acme.</summary>
        public string Iec(params string[] args)
        {
            return RunAs(null, ASSEMBLY, "InfrastructureEngineClass", args);
        }

        /// <summary>The host's configuration that the example takes with --config: DefaultPath under the install tree; makes the folder of vault Main.</summary>
        public string HostConfig()
        {
            string str_Config = Path.Combine(Root, "host.config");
            File.WriteAllText(str_Config, "<configuration><appSettings><add key=\"DefaultPath\" value=\"" + InstallDir + "Data\"/></appSettings></configuration>");
            Directory.CreateDirectory(InstallDir + "Vaults/Main");
            return str_Config;
        }

        /// <summary>The value printed for a returned or ref/out value ("RETURN", "SessionID", ...).</summary>
        public static string Value(string str_Output, string str_Name)
        {
            Match obj_Match = Regex.Match(str_Output, "^" + str_Name + ": (.*)$", RegexOptions.Multiline);
            return obj_Match.Success ? obj_Match.Groups[1].Value.TrimEnd('\r') : null;
        }

        public string Store { get { return File.ReadAllText(InstallDir + "Acme/Data/EntityStore.xml"); } }

        /// <summary>Adds entities to tenant Acme's entity store, as the platform stand-in stores them (before its first use).</summary>
        public void AddToStore(string str_EntitiesXml)
        {
            string str_Store = InstallDir + "Acme/Data/EntityStore.xml";
            File.WriteAllText(str_Store, File.ReadAllText(str_Store).Replace("</STORE>", str_EntitiesXml + "</STORE>"));
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }

        private static string Quote(string str_Arg)
        {
            return "\"" + str_Arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
