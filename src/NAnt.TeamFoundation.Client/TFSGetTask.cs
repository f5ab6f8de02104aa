/*
 * An MSBuild task that gets source from a Team Foundation server. Execute picks fixed credentials
 * or an interactive prompt and authenticates against the address built by GetServerUrl. It then
 * creates a temporary workspace, maps Repository to LocalPath if needed, runs a get and deletes
 * the workspace. Three event handlers write progress to the build log while the version control
 * service works. Any exception is logged, the workspace is deleted if it was created, and the task
 * reports failure.
 */
using System;
using System.Text;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;

namespace NAnt.TeamFoundation.Client
{
    /// <summary>
    /// A MSBuild Task to get source from TFS.
    /// </summary>
public class TFSGetTask : Task
{
      string server = String.Empty;
      int port = 8080;
      bool secured = true;
      string repository = @"$";
      string localPath = ".";
      string domain = String.Empty;

      bool useUICredentials = false;
      string username = string.Empty; 
      string password = string.Empty;

      [Required]
      public string Server
      {
          get { return server;  }
          set { server = value; }
      }

      [Required]
      public int Port
      {
          get { return port;  }
          set { port = value; }
      }

      public bool Secured
      {
          get { return secured;  }
          set { secured = value; }
      }


      [Required]
      public string Repository
      {
          get { return repository;  }
          set { repository = value; }
      }

      public string LocalPath
      {
          get { return localPath;  }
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

      private string GetServerUrl()
      {
          StringBuilder sb = new StringBuilder();
          if (secured)
          {
              sb.Append("https://");
          }
          else
          {
              sb.Append("http://");
          }
          sb.Append(server);
          sb.Append(":");
          sb.Append(port);
          return sb.ToString();
      }

      private void versionControl_OperationFinished(object sender, OperationEventArgs e)
      {
          Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, @"Done");
      }

      private void versionControl_OperationStarting(object sender, OperationEventArgs e)
      {
          // Only Get operations are announced here, but OperationFinished logs "Done" for every
          // operation type.
          if( e.Type == OperationEventType.Get )
          {
            Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, @"Getting of source from server ...");
          }
      }

      private void versionControl_Getting(object sender, GettingEventArgs e)
      {
          Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, @"Get " + e.ServerItem);
      }


      public override bool Execute() 
      {
          // A new GUID name for each run keeps it from clashing with an existing workspace name.
          string workSpaceName=Guid.NewGuid().ToString();
          Workspace workSpace = null;
          
          try
          {
            ICredentialsProvider cp;

            // When UseUICredentials is false, Username, Password and Domain are passed as fixed
            // credentials. Otherwise the user is prompted.
            if ( !useUICredentials )
            {
              cp = new UserCredentialsProvider( username, password, domain);
            }
            else
            {
              cp = new UICredentialsProvider();
            }

            TeamFoundationServer tfs = TeamFoundationServerFactory.GetServer(
                GetServerUrl(), 
                cp);
            
            tfs.Authenticate();

            // If authentication completes without throwing but does not succeed, nothing is
            // fetched and the task still returns true.
            if ( tfs.HasAuthenticated )
            {
              VersionControlServer versionControl = (VersionControlServer)
              tfs.GetService(typeof(VersionControlServer));

              versionControl.Getting += new GettingEventHandler(versionControl_Getting);
              versionControl.OperationStarting += new OperationEventHandler(versionControl_OperationStarting);
              versionControl.OperationFinished += new OperationEventHandler(versionControl_OperationFinished);
            
              // The workspace is assigned before any later step, so the catch block can delete it
              // if mapping or the get throws.
              workSpace = versionControl.CreateWorkspace(workSpaceName);

              // A mapping is added only when localPath is not already mapped in this workspace, so
              // an existing mapping is never duplicated.
              if ( !workSpace.IsLocalPathMapped(localPath) )
              {
                WorkingFolder wf = new WorkingFolder(Repository, localPath);

                workSpace.CreateMapping(wf);
              }

              workSpace.Get();
              
              // The workspace is deleted as soon as the get ends, so it exists only while this
              // task runs.
              workSpace.Delete();
            }
          }
          catch( Exception e )
          {
            Log.LogErrorFromException(e); 
            // This is null when the failure happened before CreateWorkspace returned, for example
            // during authentication.
            if ( workSpace != null )
            {
              workSpace.Delete();
            }
            return false;
          }

          return true;
      }
   }

}
