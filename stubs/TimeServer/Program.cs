// Stand-in for the game's time server: answers GET on this machine with the current Unix time in
// seconds, as plain text (what GetTimeStamp parses). Start it before the host:
//   dotnet run --project stubs/TimeServer [PREFIX]   (default http://127.0.0.1:8080/timestamp/)
using System;
using System.Net;
using System.Text;

namespace TimeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/timestamp/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("time server on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
