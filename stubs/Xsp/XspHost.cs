// Stands in for Debian's xsp4 web server (package mono-xsp4 4.2), whose front end does not start
// on Mono 6.8: it dies with a TypeLoadException on the Mono.Security.Protocol.Tls types that Mono
// 6.8 no longer ships (mono/mono issue 18500), and its XSPWebSource fails the same way. Like
// `xsp4 --address A --port P --root R`, it serves the one ASP.NET application in folder R at "/"
// through System.Web's own hosting (ApplicationHost, HttpRuntime), over HTTP/1.1 on A:P.
// XspHost.exe must sit in R/bin, where ASP.NET loads it into the application's domain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Welbeza.Stubs.Xsp
{
    /// <summary>One request, handed from the listener to the application's domain.</summary>
    [Serializable]
    public class RequestData
    {
        public string Verb, RawUrl, Path, Query, Protocol, RemoteAddress;
        public int RemotePort, LocalPort;
        public string[] HeaderNames, HeaderValues;
        public byte[] Body;
    }

    /// <summary>One response, handed back from the application's domain.</summary>
    [Serializable]
    public class ResponseData
    {
        public int Status = 200;
        public string StatusText = "OK";
        public List<string> HeaderNames = new List<string>();
        public List<string> HeaderValues = new List<string>();
        public byte[] Body;
    }

    /// <summary>The server: takes requests on the address and port and runs them in the application.</summary>
    public static class Program
    {
        private static readonly object obj_Lock = new object();
        private static string str_Root;
        private static AppHost obj_Host;

        public static int Main(string[] args)
        {
            string str_Address = "127.0.0.1";
            str_Root = Directory.GetCurrentDirectory();
            int int_Port = 8080;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--address") str_Address = args[++i];
                else if (args[i] == "--port") int_Port = int.Parse(args[++i]);
                else if (args[i] == "--root") str_Root = Path.GetFullPath(args[++i]);
            }
            Host(null);
            HttpListener obj_Listener = new HttpListener();
            obj_Listener.Prefixes.Add("http://" + str_Address + ":" + int_Port + "/");
            obj_Listener.Start();
            Console.WriteLine("Listening on address: " + str_Address + ", port: " + int_Port + ", root: " + str_Root);
            while (true)
            {
                HttpListenerContext obj_Context = obj_Listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { Serve(obj_Context); });
            }
        }

        /// <summary>
        /// The application's host. It is created again when the application has restarted (its domain unloaded after a
        /// change to web.config or bin/), as xsp4 does; obj_Unloaded is the host that answered AppDomainUnloadedException.
        /// </summary>
        private static AppHost Host(AppHost obj_Unloaded)
        {
            lock (obj_Lock)
            {
                if (obj_Host == null || obj_Host == obj_Unloaded) obj_Host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", str_Root);
                return obj_Host;
            }
        }

        /// <summary>
        /// Unlike xsp4, which sends data to the client as the application flushes, this stub holds
        /// the whole response until EndOfRequest. FlushResponse is empty, so output reaches the
        /// client only when the request ends.
        /// </summary>
        private static void Serve(HttpListenerContext obj_Context)
        {
            try
            {
                HttpListenerRequest obj_Request = obj_Context.Request;
                RequestData obj_Data = new RequestData();
                obj_Data.Verb = obj_Request.HttpMethod;
                obj_Data.RawUrl = obj_Request.RawUrl;
                obj_Data.Path = obj_Request.Url.AbsolutePath;
                obj_Data.Query = obj_Request.Url.Query.TrimStart('?');
                obj_Data.Protocol = "HTTP/" + obj_Request.ProtocolVersion;
                obj_Data.RemoteAddress = obj_Request.RemoteEndPoint.Address.ToString();
                obj_Data.RemotePort = obj_Request.RemoteEndPoint.Port;
                obj_Data.LocalPort = obj_Request.LocalEndPoint.Port;
                obj_Data.HeaderNames = obj_Request.Headers.AllKeys;
                obj_Data.HeaderValues = new string[obj_Data.HeaderNames.Length];
                for (int i = 0; i < obj_Data.HeaderNames.Length; i++) obj_Data.HeaderValues[i] = obj_Request.Headers[obj_Data.HeaderNames[i]];
                using (MemoryStream obj_Body = new MemoryStream())
                {
                    if (obj_Request.HasEntityBody) obj_Request.InputStream.CopyTo(obj_Body);
                    obj_Data.Body = obj_Body.ToArray();
                }
                AppHost obj_App = Host(null);
                ResponseData obj_Response;
                try { obj_Response = obj_App.Process(obj_Data); }
                catch (AppDomainUnloadedException) { obj_Response = Host(obj_App).Process(obj_Data); }
                obj_Context.Response.StatusCode = obj_Response.Status;
                obj_Context.Response.StatusDescription = obj_Response.StatusText;
                for (int i = 0; i < obj_Response.HeaderNames.Count; i++)
                {
                    string str_Name = obj_Response.HeaderNames[i];
                    if (string.Compare(str_Name, "Content-Length", true) == 0 || string.Compare(str_Name, "Transfer-Encoding", true) == 0 || string.Compare(str_Name, "Connection", true) == 0) continue;
                    obj_Context.Response.AppendHeader(str_Name, obj_Response.HeaderValues[i]);
                }
                byte[] arr_Body = obj_Response.Body ?? new byte[0];
                obj_Context.Response.ContentLength64 = arr_Body.Length;
                obj_Context.Response.OutputStream.Write(arr_Body, 0, arr_Body.Length);
                obj_Context.Response.Close();
            }
            catch (Exception obj_Exception)
            {
                Console.Error.WriteLine(obj_Exception);
                try { obj_Context.Response.StatusCode = 500; obj_Context.Response.Close(); } catch (Exception) { }
            }
        }
    }

    /// <summary>Lives in the application's domain and runs requests there.</summary>
    public class AppHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public ResponseData Process(RequestData obj_Data)
        {
            WorkerRequest obj_Worker = new WorkerRequest(obj_Data);
            HttpRuntime.ProcessRequest(obj_Worker);
            obj_Worker.Done.WaitOne();
            return obj_Worker.Response;
        }
    }

    /// <summary>The request as System.Web sees it.</summary>
    public class WorkerRequest : SimpleWorkerRequest
    {
        private readonly RequestData obj_Data;
        private readonly MemoryStream obj_Body = new MemoryStream();
        public readonly ResponseData Response = new ResponseData();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public WorkerRequest(RequestData obj_Request)
            : base(obj_Request.Path.TrimStart('/'), obj_Request.Query, TextWriter.Null)
        {
            obj_Data = obj_Request;
        }

        public override string GetHttpVerbName() { return obj_Data.Verb; }
        public override string GetHttpVersion() { return obj_Data.Protocol; }
        public override string GetRawUrl() { return obj_Data.RawUrl; }
        public override string GetUriPath() { return obj_Data.Path; }
        public override string GetFilePath() { return obj_Data.Path; }
        /// <summary>
        /// Path info is always empty here, so the whole URL path is taken as the file path. xsp4,
        /// by contrast, splits trailing path info off URLs such as /page.aspx/extra.
        /// </summary>
        public override string GetPathInfo() { return string.Empty; }
        public override string GetFilePathTranslated() { return Path.Combine(GetAppPathTranslated(), obj_Data.Path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar)); }
        public override string GetQueryString() { return obj_Data.Query; }
        public override string GetRemoteAddress() { return obj_Data.RemoteAddress; }
        public override int GetRemotePort() { return obj_Data.RemotePort; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return obj_Data.LocalPort; }
        public override string GetServerName() { return "127.0.0.1"; }

        public override string GetKnownRequestHeader(int int_Index)
        {
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(int_Index));
        }

        public override string GetUnknownRequestHeader(string str_Name)
        {
            for (int i = 0; i < obj_Data.HeaderNames.Length; i++)
                if (string.Compare(obj_Data.HeaderNames[i], str_Name, true) == 0) return obj_Data.HeaderValues[i];
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> lst_Headers = new List<string[]>();
            for (int i = 0; i < obj_Data.HeaderNames.Length; i++)
                if (GetKnownRequestHeaderIndex(obj_Data.HeaderNames[i]) < 0) lst_Headers.Add(new string[] { obj_Data.HeaderNames[i], obj_Data.HeaderValues[i] });
            return lst_Headers.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return obj_Data.Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] arr_Buffer, int int_Size) { return 0; }

        public override void SendStatus(int int_Status, string str_Text)
        {
            Response.Status = int_Status;
            Response.StatusText = str_Text;
        }

        public override void SendKnownResponseHeader(int int_Index, string str_Value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(int_Index), str_Value);
        }

        public override void SendUnknownResponseHeader(string str_Name, string str_Value)
        {
            Response.HeaderNames.Add(str_Name);
            Response.HeaderValues.Add(str_Value);
        }

        public override void SendResponseFromMemory(byte[] arr_Data, int int_Length)
        {
            obj_Body.Write(arr_Data, 0, int_Length);
        }

        public override void SendResponseFromFile(string str_File, long lng_Offset, long lng_Length)
        {
            using (FileStream obj_File = File.OpenRead(str_File))
            {
                obj_File.Seek(lng_Offset, SeekOrigin.Begin);
                byte[] arr_Buffer = new byte[lng_Length < 0 ? obj_File.Length - lng_Offset : lng_Length];
                int int_Read = obj_File.Read(arr_Buffer, 0, arr_Buffer.Length);
                obj_Body.Write(arr_Buffer, 0, int_Read);
            }
        }

        public override void FlushResponse(bool bln_FinalFlush)
        {
        }

        public override void EndOfRequest()
        {
            Response.Body = obj_Body.ToArray();
            Done.Set();
        }
    }
}
