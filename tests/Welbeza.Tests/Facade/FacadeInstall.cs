using System;
using System.IO;
using Microsoft.Win32;

namespace Welbeza.Tests.Facade
{
    /// <summary>
    /// A temporary install (InfraInstall) for the facades, which run in this process as the pages join them: its root is set
    /// as InstallationDir in a registry folder of the test run's own.
    /// </summary>
    public sealed class FacadeInstall : IDisposable
    {
        private static readonly string str_Registry = Path.Combine(Path.GetTempPath(), "welbeza-facade-registry-" + Guid.NewGuid().ToString("N"));
        public readonly Infra.InfraInstall Install = new Infra.InfraInstall();

        static FacadeInstall()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", str_Registry);
            AppDomain.CurrentDomain.ProcessExit += delegate { try { Directory.Delete(str_Registry, true); } catch (Exception) { } };
        }

        public FacadeInstall()
        {
            using (RegistryKey obj_Key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WELBEZA"))
            {
                obj_Key.SetValue("InstallationDir", Install.InstallDir);
            }
        }

        public string Root { get { return Install.Root; } }

        public string InstallDir { get { return Install.InstallDir; } }

        public void AddToStore(string str_EntitiesXml)
        {
            Install.AddToStore(str_EntitiesXml);
        }

        public void Dispose()
        {
            Install.Dispose();
        }
    }
}
