// Stand-in for the Team Foundation client library: a workspace of the stand-in server.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class Workspace
    {
        private readonly VersionControlServer versionControl;
        private readonly string name;
        private readonly List<WorkingFolder> folders = new List<WorkingFolder>();

        internal Workspace(VersionControlServer versionControl, string name)
        {
            this.versionControl = versionControl;
            this.name = name;
        }

        internal string Name
        {
            get { return name; }
        }

        internal List<WorkingFolder> Folders
        {
            get { return folders; }
        }

        public bool IsLocalPathMapped(string localPath)
        {
            string localItem = WorkingFolder.FullPath(localPath);
            // Here only a path equal to a mapped folder counts; the library also treats paths
            // inside a mapped folder as mapped.
            return folders.Exists(folder => folder.LocalItem == localItem);
        }

        public void CreateMapping(WorkingFolder workingFolder)
        {
            folders.Add(workingFolder);
            versionControl.Update(this);
        }

        public void Get()
        {
            versionControl.Get(this);
        }

        public void Delete()
        {
            versionControl.Delete(this);
        }
    }

    public class WorkingFolder
    {
        private readonly string serverItem;
        private readonly string localItem;

        public WorkingFolder(string serverItem, string localItem)
        {
            this.serverItem = serverItem;
            this.localItem = FullPath(localItem);
        }

        internal static string FullPath(string localItem)
        {
            return Path.TrimEndingDirectorySeparator(Path.GetFullPath(localItem));
        }

        public string ServerItem
        {
            get { return serverItem; }
        }

        public string LocalItem
        {
            get { return localItem; }
        }
    }
}
