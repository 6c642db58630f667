// Stand-in for the game's time server and bundle server: answers GET on this machine with the
// current Unix time in seconds, as plain text (what GetTimeStamp parses), and, given a folder, GET
// under /bundles/ with the files in that folder (404 for a file not there). Start it before the host:
//   dotnet run --project stubs/TimeServer [PREFIX] [BUNDLE_FOLDER]   (default http://127.0.0.1:8080/timestamp/)
using System;
using System.IO;
using System.Net;
using System.Text;

namespace TimeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:8080/timestamp/", folder = null;
            foreach (string arg in args)
                if (arg.StartsWith("http")) prefix = arg; else folder = Path.GetFullPath(arg);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            if (folder != null) listener.Prefixes.Add(new Uri(new Uri(prefix), "/bundles/").ToString());
            listener.Start();
            Console.WriteLine("time server on " + prefix + (folder != null ? ", bundles from " + folder : ""));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                byte[] body = Encoding.UTF8.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
                if (folder != null && path.StartsWith("/bundles/"))
                {
                    string file = Path.Combine(folder, Uri.UnescapeDataString(path.Substring("/bundles/".Length)));
                    body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                    context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                    Console.WriteLine("GET " + path + " " + context.Response.StatusCode + " (" + body.Length + " bytes)");
                }
                else context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
