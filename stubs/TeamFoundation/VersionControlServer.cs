// Stand-in for the Team Foundation client library (Microsoft.TeamFoundation.VersionControl.Client):
// workspaces and items are kept by the stand-in server of stubs/TfsServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class VersionControlServer
    {
        private readonly HttpClient client;

        public event GettingEventHandler Getting;
        public event OperationEventHandler OperationStarting;
        public event OperationEventHandler OperationFinished;
        public event WorkspaceEventHandler UpdatedWorkspace;

        internal VersionControlServer(HttpClient client)
        {
            this.client = client;
        }

        public Workspace CreateWorkspace(string name)
        {
            Workspace workspace = new Workspace(this, name);
            Update(workspace);
            return workspace;
        }

        /// <summary>
        /// Finds the server's workspace that maps the local folder; throws where none does.
        /// </summary>
        public Workspace GetWorkspace(string localPath)
        {
            Dictionary<string, Workspace> workspaces = new Dictionary<string, Workspace>();
            foreach (string line in Lines(Send(HttpMethod.Get, "ws", null)))
            {
                string[] fields = line.Split('\t');
                if (!workspaces.ContainsKey(fields[0]))
                    workspaces[fields[0]] = new Workspace(this, fields[0]);
                workspaces[fields[0]].Folders.Add(new WorkingFolder(fields[1], fields[2]));
            }
            foreach (Workspace workspace in workspaces.Values)
            {
                if (workspace.IsLocalPathMapped(localPath))
                    return workspace;
            }
            throw new InvalidOperationException("No workspace maps " + Path.GetFullPath(localPath));
        }

        internal void Update(Workspace workspace)
        {
            string mappings = string.Empty;
            foreach (WorkingFolder folder in workspace.Folders)
                mappings += folder.ServerItem + "\t" + folder.LocalItem + "\n";
            Send(HttpMethod.Put, "ws?name=" + Uri.EscapeDataString(workspace.Name), mappings);
            if (workspace.Folders.Count > 0 && UpdatedWorkspace != null)
                UpdatedWorkspace(this, new WorkspaceEventArgs());
        }

        internal void Delete(Workspace workspace)
        {
            Send(HttpMethod.Delete, "ws?name=" + Uri.EscapeDataString(workspace.Name), null);
        }

        /// <summary>
        /// Writes every file under each mapped server item into the mapped local folder.
        /// </summary>
        internal void Get(Workspace workspace)
        {
            if (OperationStarting != null)
                OperationStarting(this, new OperationEventArgs(OperationEventType.Get));
            // Each call downloads and rewrites every file under each mapping; the library's Get
            // fetches only items whose version in the workspace is out of date.
            foreach (WorkingFolder folder in workspace.Folders)
            {
                foreach (string item in Lines(Send(HttpMethod.Get, "items?path=" + Uri.EscapeDataString(folder.ServerItem), null)))
                {
                    if (Getting != null)
                        Getting(this, new GettingEventArgs(item));
                    string localItem = Path.Combine(folder.LocalItem, item.Substring(folder.ServerItem.Length).TrimStart('/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(localItem));
                    File.WriteAllBytes(localItem, client.GetByteArrayAsync("file?path=" + Uri.EscapeDataString(item)).Result);
                }
            }
            if (OperationFinished != null)
                OperationFinished(this, new OperationEventArgs(OperationEventType.Get));
        }

        internal string Send(HttpMethod method, string query, string body)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, query);
            if (body != null)
                request.Content = new StringContent(body);
            HttpResponseMessage response = client.Send(request);
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string[] Lines(string text)
        {
            return text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
