/*
 * Stand-in for the download and tracking servers, which are not reachable here. Listens on
 * 127.0.0.1 (port argument, default 8080), serves the files under a folder (second argument,
 * default the current folder), and answers /tracker/v1/track with 200, appending each query to
 * tracker.log in that folder. Usage: server.exe [port] [folder]
 */
using System;
using System.IO;
using System.Net;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var root = Path.GetFullPath(args.Length > 1 ? args[1] : ".");
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Console.WriteLine($"Serving {root} on port {port}");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context, root);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{context.Request.Url}: {e.Message}");
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerContext context, string root)
        {
            var request = context.Request;
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery}");
            if (request.Url.AbsolutePath == "/tracker/v1/track")
            {
                File.AppendAllText(Path.Combine(root, "tracker.log"), request.Url.Query.TrimStart('?') + Environment.NewLine);
                context.Response.StatusCode = 200;
                return;
            }

            var file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/')));
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            var content = File.ReadAllBytes(file);
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
