using System;
using System.IO;
using Microsoft.Win32;

namespace Welbeza.Tests.Facade
{
    /// <summary>
    /// A temporary copy of install/ for the facades, which run in this process as the pages join them: its root is set
    /// as InstallationDir in a registry folder of the test run's own.
    /// </summary>
    public sealed class FacadeInstall : IDisposable
    {
        private static readonly string str_Registry = Path.Combine(Path.GetTempPath(), "welbeza-facade-registry-" + Guid.NewGuid().ToString("N"));
        public readonly string Root;
        public readonly string InstallDir;

        static FacadeInstall()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", str_Registry);
            AppDomain.CurrentDomain.ProcessExit += delegate { try { Directory.Delete(str_Registry, true); } catch (Exception) { } };
        }

        public FacadeInstall()
        {
            Root = Path.Combine(Path.GetTempPath(), "welbeza-facade-" + Guid.NewGuid().ToString("N"));
            InstallDir = Path.Combine(Root, "welbeza") + "/";
            Infra.InfraInstall.CopyFolder(Path.Combine(Infra.InfraInstall.RepoRoot(), "install"), InstallDir);
            using (RegistryKey obj_Key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WELBEZA"))
            {
                obj_Key.SetValue("InstallationDir", InstallDir);
            }
        }

        /// <summary>Adds entities to tenant Acme's entity store (before its first use).</summary>
        public void AddToStore(string str_EntitiesXml)
        {
            string str_Store = InstallDir + "Acme/Data/EntityStore.xml";
            File.WriteAllText(str_Store, File.ReadAllText(str_Store).Replace("</STORE>", str_EntitiesXml + "</STORE>"));
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }
}
