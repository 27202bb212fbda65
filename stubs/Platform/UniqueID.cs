// Stand-in for the platform's unique-ID service: one counter for the whole install, kept in
// <install>Data\UniqueID.txt, so that a key is never issued twice, across tenants and runs.
using System;
using System.IO;
using System.Text;

namespace Welbeza
{
    /// <summary>Issues keys for new entities and facet rows.</summary>
    public class UniqueID
    {
        private const ulong FIRST_ID = 1000;
        private static readonly object obj_Lock = new object();

        /// <summary>Gives the next unused key; returns null.</summary>
        public static string Read(ref ulong ID)
        {
            lock (obj_Lock)
            {
                string str_Folder = ALCommon.GetInstallationDir() + "Data";
                Directory.CreateDirectory(str_Folder);
                using (FileStream obj_File = new FileStream(str_Folder + "\\UniqueID.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    byte[] arr_Bytes = new byte[obj_File.Length];
                    obj_File.Read(arr_Bytes, 0, arr_Bytes.Length);
                    string str_Last = Encoding.ASCII.GetString(arr_Bytes).Trim();
                    ID = (str_Last.Length == 0 ? FIRST_ID - 1 : Convert.ToUInt64(str_Last)) + 1;
                    byte[] arr_New = Encoding.ASCII.GetBytes(ID.ToString());
                    obj_File.SetLength(0);
                    obj_File.Write(arr_New, 0, arr_New.Length);
                }
            }
            return null;
        }
    }
}
