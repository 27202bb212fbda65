/*
 * Builds a throwaway copy of the list control example site and serves it through XspSite, so tests
 * can fetch the page and post it back as a browser would. The constructor lays out a temporary
 * root holding a copy of install/ and a registry folder whose InstallationDir points at that copy.
 * It also fills a site folder with the page files, the tenant folder and the needed assemblies in
 * bin. The server starts last, once every file is in place. Post rebuilds the form from a page's
 * inputs, so each call should get the page returned by the call before it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace Welbeza.Tests.ListControl
{
    /// <summary>
    /// The example site of part 007 (examples/ListControlSite) served on a free port of 127.0.0.1,
    /// from a temp copy of the site and of install/, with a registry folder of its own.
    /// </summary>
    public sealed class ListControlSite : IDisposable
    {
        public readonly string Root, Install, Registry;
        private readonly XspSite obj_Server;

        public ListControlSite()
        {
            string str_Repo = TestTree.RepoRoot();
            Root = Path.Combine(Path.GetTempPath(), "ListControlSite_" + Guid.NewGuid().ToString("N"));
            Install = Path.Combine(Root, "install") + "/";
            Registry = Path.Combine(Root, "registry");
            string str_Site = Path.Combine(Root, "site");
            TestTree.CopyFolder(Path.Combine(str_Repo, "install"), Install);
            Directory.CreateDirectory(Path.Combine(str_Site, "bin"));
            foreach (string str_File in new[] { "Default.aspx", "web.config", "SampleList.xml" })
                File.Copy(Path.Combine(str_Repo, "examples", "ListControlSite", str_File), Path.Combine(str_Site, str_File));
            // The tenant folder goes into the site folder as well as into the install copy.
            TestTree.CopyFolder(Path.Combine(Install, "Acme"), Path.Combine(str_Site, "Acme"));
            foreach (string str_File in new[] { "007_WelbezaCustomControls/bin/Debug/Welbeza.CustomControls.dll", "007_WelbezaCustomControls/bin/Debug/WelbezaCommon.dll", "stubs/Xsp/bin/Debug/XspHost.exe" })
                File.Copy(Path.Combine(str_Repo, str_File), Path.Combine(str_Site, "bin", Path.GetFileName(str_File)));
            TestTree.SetRegistryValue(Registry, "InstallationDir", Install);
            // Created last, after the site folder and the registry value exist.
            obj_Server = new XspSite(str_Site, Registry, "Default.aspx");
        }

        /// <summary>The page as first opened.</summary>
        public string Get()
        {
            return obj_Server.Get("Default.aspx");
        }

        /// <summary>Posts the page's form back as a browser does: its fields, the event target and argument, and the changed fields.</summary>
        public string Post(string str_Page, string str_Target, string str_Argument, IDictionary<string, string> dic_Changes = null)
        {
            NameValueCollection obj_Form = new NameValueCollection();
            // Page fields go in first, then the event target and argument, then dic_Changes. A
            // change can therefore override any field, the event fields included.
            foreach (KeyValuePair<string, string> obj_Field in Fields(str_Page)) obj_Form[obj_Field.Key] = obj_Field.Value;
            obj_Form["__EVENTTARGET"] = str_Target;
            obj_Form["__EVENTARGUMENT"] = str_Argument;
            if (dic_Changes != null) foreach (KeyValuePair<string, string> obj_Change in dic_Changes) obj_Form[obj_Change.Key] = obj_Change.Value;
            return obj_Server.Post("Default.aspx", obj_Form);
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
                // Skips inputs without a name, and typed inputs other than text or hidden; an
                // input with no type attribute is kept. Only double-quoted attribute values are
                // matched.
                if (!obj_Name.Success || (obj_Type.Success && obj_Type.Groups[1].Value != "text" && obj_Type.Groups[1].Value != "hidden")) continue;
                // A later input with the same name overwrites an earlier one, and a missing value
                // becomes an empty string. Values are HTML-decoded, as a browser submits them.
                dic_Fields[obj_Name.Groups[1].Value] = obj_Value.Success ? HttpUtility.HtmlDecode(obj_Value.Groups[1].Value) : "";
            }
            return dic_Fields;
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted; an IOException from the delete
            // is caught so that disposal does not fail the test.
            obj_Server.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
