using System;
using System.IO;

namespace Welbeza.Diagnostic
{
    /// <summary>
    /// The engines' error and trace log: lines appended to &lt;install&gt;&lt;tenant&gt;\Logs\&lt;tenant&gt;_Error.log and _Trace.log.
    /// Logging never throws.
    /// </summary>
    public class ExceptionTracing
    {
        /// <summary>Appends an error XML to the tenant's error log.</summary>
        public static void LogError(string TenantName, string ErrorXml)
        {
            Write(TenantName, "Error", DateTime.Now.ToString("s") + " " + ErrorXml);
        }

        /// <summary>Appends a trace line (message, source) to the tenant's trace log.</summary>
        public static void TraceLog(string Message, string Source, string TenantName, DateTime LogTime)
        {
            Write(TenantName, "Trace", LogTime.ToString("s") + " [" + Source + "] " + Message);
        }

        private static void Write(string str_Tenant, string str_Kind, string str_Line)
        {
            try
            {
                string str_Folder = ALCommon.GetInstallationDir() + (string.IsNullOrEmpty(str_Tenant) ? "" : str_Tenant + "\\") + "Logs";
                Directory.CreateDirectory(str_Folder);
                File.AppendAllText(str_Folder + "\\" + (str_Tenant ?? "Welbeza") + "_" + str_Kind + ".log", str_Line + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
