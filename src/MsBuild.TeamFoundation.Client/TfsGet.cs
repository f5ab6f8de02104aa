/*
 * Implements an MSBuild task that downloads a Team Foundation version control folder into a local
 * directory. Execute builds the server URL from Secured, Server and Port, picks fixed or UI
 * credentials, authenticates and obtains the version control service. It reuses the workspace
 * found for LocalPath, or creates one with a random name, maps Repository onto LocalPath if
 * needed, then gets the files. With Unbind set, a found workspace is replaced before the get and
 * the workspace used is deleted afterwards. Progress events go to the build log, and any exception
 * is logged and makes the task fail.
 */
using System;
using System.Text;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace MsBuild.TeamFoundation.Client
{
    public class TfsGet : Task
    {
        private string server          = string.Empty;
        private int    port            = 8080;
        /// <summary>
        /// Defaults to true, so the URL uses https unless the build sets Secured to false.
        /// </summary>
        private bool   secured         = true;
        /// <summary>
        /// Server path mapped onto localPath, used only when the workspace has no mapping for
        /// localPath yet.
        /// </summary>
        private string repository      = "$";
        /// <summary>
        /// Used both to look up an existing workspace and as the local side of a new mapping.
        /// </summary>
        private string localPath       = ".";
        private string domain          = string.Empty;

        // for authentification, either use_UI_credentials=true
        // or specify username, password and optionaly the domain
        private bool   useUICredentials = false;
        private string username        = string.Empty;
        private string password        = string.Empty;
        
        /// <summary>
        /// When true, the workspace is recreated before the get and deleted after it.
        /// </summary>
        private bool unbind = false;
        
        [Required]
        public string Server
        {
            get { return server; }
            set { server = value; }
        } 

        [Required]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public bool Secured
        {
            get { return secured; }
            set { secured = value; }
        }

        [Required]
        public string Repository
        {
            get { return repository; }
            set { repository = value; }
        }

        public string LocalPath
        {
            get { return localPath; }
            set { localPath = value; }
        }

        [Required]
        public bool UseUICredentials
        {
            get { return useUICredentials; }
            set { useUICredentials = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        public bool Unbind
        {
            get { return unbind; }
            set { unbind = value; }
        }

        private string GetServerUrl()
        {
            StringBuilder sb = new StringBuilder();

            if (secured)
                sb.Append("https://");
            else
                sb.Append("http://");

            sb.Append(server);
            sb.Append(":");
            sb.Append(port);
            sb.Append("/");

            return sb.ToString();
        }

        private void versionControl_OperationFinished(object sender, OperationEventArgs e)
        {
            Log.LogMessage(MessageImportance.Normal, "Done");
        }
        
        private void versionControl_OperationStarting(object sender, OperationEventArgs e)
        {
            // Only Get operations announce their start, while the finished handler logs Done for
            // every operation.
            if (e.Type == OperationEventType.Get)
                Log.LogMessage(MessageImportance.Normal, "Getting of source from server ...");
        }

        private void versionControl_Getting(object sender, GettingEventArgs e)
        {
            Log.LogMessage(MessageImportance.Normal, "Get " + e.ServerItem);
        }

        public override bool Execute()
        {
            // A fresh GUID gives each workspace created by this run a name unlikely to clash with
            // existing ones.
            string workspaceName = Guid.NewGuid().ToString();
            Workspace workspace = null;
            ICredentialsProvider credential;

            try
            {
                // UseUICredentials wins; otherwise Username, Password and Domain are passed on as
                // given, even when empty.
                if (!useUICredentials)
                    credential = new UserCredentialsProvider(username, password, domain);
                else
                    credential = new UICredentialsProvider();

                TeamFoundationServer server = TeamFoundationServerFactory.GetServer(GetServerUrl(), credential);
                server.Authenticate();
                if (!server.HasAuthenticated)
                    return true;
                
                VersionControlServer versionControl = (VersionControlServer)server.GetService(typeof(VersionControlServer));
                // These handlers only write progress to the build log and do not affect the task's
                // result.
                versionControl.Getting += new GettingEventHandler(versionControl_Getting);
                versionControl.OperationStarting += new OperationEventHandler(versionControl_OperationStarting);
                versionControl.OperationFinished += new OperationEventHandler(versionControl_OperationFinished);
                versionControl.UpdatedWorkspace += new WorkspaceEventHandler(versionControl_UpdatedWorkspace);
                
                try
                {
                    workspace = versionControl.GetWorkspace(localPath);
                    // Unbind discards the found workspace and starts over with a new one, which
                    // has no mappings yet.
                    if (unbind)
                    {
                        workspace.Delete();
                        workspace = CreateWorkspace(versionControl, workspaceName);
                    }
                }
                catch
                {
                    // Any exception from the lookup or from the delete in the unbind branch lands
                    // here, and a new workspace is created instead.
                    workspace = CreateWorkspace(versionControl, workspaceName);
                }

                // mapping of local folder workspace (one time setup)
                if (!workspace.IsLocalPathMapped(localPath))
                {
                    // Maps the Repository server path onto localPath so the following Get knows
                    // where files belong.
                    WorkingFolder workfolder = new WorkingFolder(Repository, localPath);
                    workspace.CreateMapping(workfolder);
                }

                workspace.Get();

                if (unbind)
                { // then delete mapping & workspace
                    // Deletes the workspace used for this get, so an unbound run leaves no
                    // workspace for the next lookup to find.
                    workspace.Delete();
                }
            }
            catch (Exception ex)
            {
                // Logs the exception as a build error; returning false marks the task as failed.
                Log.LogErrorFromException(ex);
                return false;
            }

            return true;
        }

        private Workspace CreateWorkspace(VersionControlServer versionControl, string workspaceName)
        {
            Log.LogMessage("Creating new workspace");
            return versionControl.CreateWorkspace(workspaceName);
        }

        private void versionControl_UpdatedWorkspace(object sender, WorkspaceEventArgs e)
        {
            Log.LogMessage(MessageImportance.Normal, "working copy updated");
        }
    }
}
