// Stand-in for the Team Foundation client library: the version control events that the tasks log.
using System;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum OperationEventType
    {
        Get
    }

    public delegate void GettingEventHandler(object sender, GettingEventArgs e);

    public delegate void OperationEventHandler(object sender, OperationEventArgs e);

    public delegate void WorkspaceEventHandler(object sender, WorkspaceEventArgs e);

    /// <summary>
    /// Carries only ServerItem; the library's GettingEventArgs also reports local paths and the
    /// status of the get.
    /// </summary>
    public class GettingEventArgs : EventArgs
    {
        private readonly string serverItem;

        public GettingEventArgs(string serverItem)
        {
            this.serverItem = serverItem;
        }

        public string ServerItem
        {
            get { return serverItem; }
        }
    }

    public class OperationEventArgs : EventArgs
    {
        private readonly OperationEventType type;

        public OperationEventArgs(OperationEventType type)
        {
            this.type = type;
        }

        public OperationEventType Type
        {
            get { return type; }
        }
    }

    public class WorkspaceEventArgs : EventArgs
    {
    }
}
