using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Welbeza.Tests.Infra
{
    /// <summary>A temporary copy of install/ with its own registry folder; runs examples/EngineExample on it as the README does.</summary>
    public sealed class InfraInstall : IDisposable
    {
        public const string ASSEMBLY = "Welbeza.Services.Engines.InfrastructureEngine";
        public readonly string Root;
        public readonly string InstallDir;

        public InfraInstall()
        {
            Root = Path.Combine(Path.GetTempPath(), "welbeza-infra-" + Guid.NewGuid().ToString("N"));
            InstallDir = Path.Combine(Root, "welbeza") + "/";
            CopyFolder(Path.Combine(RepoRoot(), "install"), InstallDir);
            string str_Registry = Path.Combine(Root, "registry", "LocalMachine", "software", "welbeza");
            Directory.CreateDirectory(str_Registry);
            File.WriteAllText(Path.Combine(str_Registry, "values.xml"),
                "<values><value name=\"InstallationDir\" type=\"string\">" + InstallDir + "</value></values>");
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
            obj_Start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            using (Process obj_Process = Process.Start(obj_Start))
            {
                string str_Out = obj_Process.StandardOutput.ReadToEnd() + obj_Process.StandardError.ReadToEnd();
                obj_Process.WaitForExit();
                return str_Out;
            }
        }

        /// <summary>Runs a method of InfrastructureEngineClass as user 102 of Acme.</summary>
        public string Iec(string str_Method, params string[] args)
        {
            string[] arr_All = new string[args.Length + 3];
            arr_All[0] = ASSEMBLY; arr_All[1] = "InfrastructureEngineClass"; arr_All[2] = str_Method;
            args.CopyTo(arr_All, 3);
            return Run(arr_All);
        }

        /// <summary>The value printed for a returned or ref/out value ("RETURN", "SessionID", ...).</summary>
        public static string Value(string str_Output, string str_Name)
        {
            Match obj_Match = Regex.Match(str_Output, "^" + str_Name + ": (.*)$", RegexOptions.Multiline);
            return obj_Match.Success ? obj_Match.Groups[1].Value.TrimEnd('\r') : null;
        }

        public string Store { get { return File.ReadAllText(InstallDir + "Acme/Data/EntityStore.xml"); } }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }

        private static string Quote(string str_Arg)
        {
            return "\"" + str_Arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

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
    }
}
