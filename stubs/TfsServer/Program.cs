// Stand-in for a Team Foundation Server: serves a folder as the repository root $/ over plain HTTP
// on http://localhost:<port>/, to the one user it is started with, and keeps workspaces in memory.
//   GET /auth                   checks the credentials
//   GET /items?path=$/...       the files under a server item, one server path a line
//   GET /file?path=$/...        a file's content
//   GET /ws                     every workspace mapping, one "name<TAB>server item<TAB>local folder" a line
//   PUT /ws?name=...            creates a workspace or sets its mappings ("server item<TAB>local folder" lines)
//   DELETE /ws?name=...         deletes a workspace
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace TfsServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Start(args[0], int.Parse(args[1]), args[2], args[3]);
            Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " as $/ on http://localhost:" + args[1] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving root on the port for user (domain\user where a domain is used) and password.
        /// </summary>
        public static HttpListener Start(string root, int port, string user, string password)
        {
            Dictionary<string, string> workspaces = new Dictionary<string, string>();
            string authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    if (context.Request.Headers["Authorization"] != authorization)
                    {
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"TFS\"");
                    }
                    else
                    {
                        try
                        {
                            Serve(context, root, workspaces);
                        }
                        catch (IOException)
                        {
                            context.Response.StatusCode = 404;
                        }
                    }
                    context.Response.Close();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Serve(HttpListenerContext context, string root, Dictionary<string, string> workspaces)
        {
            HttpListenerRequest request = context.Request;
            string path = request.QueryString["path"];
            string local = path == null ? null : Path.Combine(root, path.TrimStart('$', '/'));
            string name = request.QueryString["name"];
            StringBuilder text = new StringBuilder();
            switch (request.HttpMethod + " " + request.Url.AbsolutePath)
            {
                case "GET /auth":
                    break;
                case "GET /items":
                    if (Directory.Exists(local))
                    {
                        List<string> files = new List<string>(Directory.GetFiles(local, "*", SearchOption.AllDirectories));
                        files.Sort(StringComparer.Ordinal);
                        foreach (string file in files)
                            text.Append(path.TrimEnd('/') + "/" + Path.GetRelativePath(local, file).Replace('\\', '/') + "\n");
                    }
                    else if (File.Exists(local))
                    {
                        text.Append(path + "\n");
                    }
                    break;
                case "GET /file":
                    byte[] content = File.ReadAllBytes(local);
                    context.Response.OutputStream.Write(content, 0, content.Length);
                    return;
                case "GET /ws":
                    foreach (KeyValuePair<string, string> workspace in workspaces)
                    {
                        foreach (string mapping in workspace.Value.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                            text.Append(workspace.Key + "\t" + mapping + "\n");
                    }
                    break;
                case "PUT /ws":
                    workspaces[name] = new StreamReader(request.InputStream).ReadToEnd();
                    break;
                case "DELETE /ws":
                    workspaces.Remove(name);
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
            byte[] body = Encoding.UTF8.GetBytes(text.ToString());
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
