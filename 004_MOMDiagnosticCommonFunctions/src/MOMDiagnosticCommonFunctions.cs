/*
 * Two independent static helpers: one appends a timestamped, typed entry to a text file, the other
 * formats a byte count using the largest binary unit that comes to at least one. The size
 * constants are used only by the formatter.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace MOMDiagnosticCommonFunctions
{
    /// <summary>
    /// The member name, not its number, is written into each log entry, so renaming a member
    /// changes the log text.
    /// </summary>
    public enum LogType
    {
        Information = 0,
        Error = 1,
        Warning = 2
    }

    public class MOMDiagnosticCommonFunctions
    {
        /// <summary>
        /// Units step by 1024, so 1 KB here is 1024 bytes.
        /// </summary>
        private const long KB = 1024;
        private const long MB = 1024 * KB;
        private const long GB = 1024 * MB;
        private const long TB = 1024 * GB;

        public static void WriteLog(LogType logEntryType, string str_ContentToWrite, string str_FileName)
        {
            StringBuilder objSb = new StringBuilder();

            // The "HH" format gives a 24-hour clock, so morning and evening
            // entries have distinct hour values.
            objSb.AppendFormat("{0}    {1}    {2}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:fff"), logEntryType.ToString(), str_ContentToWrite);

            FileStream ObjFileStream = null;
            StreamWriter ObjStreamWriter = null;

            try
            {
                // Each call opens the file, writes one entry, and closes it again.
                if (File.Exists(str_FileName))
                {
                    ObjFileStream = new FileStream(str_FileName, FileMode.Append);
                }
                else
                {
                    ObjFileStream = new FileStream(str_FileName, FileMode.Create);
                }

                ObjStreamWriter = new StreamWriter(ObjFileStream);

                ObjStreamWriter.WriteLine(objSb);
                // The empty line leaves a blank line between entries.
                ObjStreamWriter.WriteLine();
            }
            finally
            {
                // With no catch block, write errors still reach the caller after the writer and
                // stream are closed.
                if (ObjStreamWriter != null)
                {
                    ObjStreamWriter.Close();
                }
                if (ObjFileStream != null)
                {
                    ObjFileStream.Close();
                }

                ObjStreamWriter = null;
                ObjFileStream = null;
            }//end try
        }

        /// <summary>
        /// Convert the size, in bytes, to a user-friendly size.  
        /// </summary>
        public static string ConvertToUserFriendlySize(double value, int decimalPlaces = 1)
        {
            // Each unit is rounded before the comparisons, so rounding can promote a value:
            // 1048000 bytes / MB is 0.99945, which rounds to 1.0 and gives "1 MB".
            double size_tb = Math.Round(value / TB, decimalPlaces);
            double size_gb = Math.Round(value / GB, decimalPlaces);
            double size_mb = Math.Round(value / MB, decimalPlaces);
            double size_kb = Math.Round(value / KB, decimalPlaces);

            string convertedSize =
                (size_tb >= 1 ? String.Format("{0} TB", size_tb) :
                (size_gb >= 1 ? String.Format("{0} GB", size_gb):
                (size_mb >= 1 ? String.Format("{0} MB", size_mb) :
                (size_kb >= 1 ? String.Format("{0} KB", size_kb) : String.Format("{0} B", Math.Round(value, 0))))));

            return convertedSize;
        }
    }
}
