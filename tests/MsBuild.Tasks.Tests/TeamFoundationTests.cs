/*
 * Runs the two Team Foundation get tasks against a TfsServer started in this process on a free
 * local port. The server serves a temporary folder holding $/proj and a file next to it. Each test
 * first runs its task with a wrong password and expects failure with one logged error, then runs
 * it with the right password and checks the files written to the local folder. The listener is
 * disposed at the end of each test, which stops the server.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace MsBuild.Tasks.Tests
{
    public class TeamFoundationTests
    {
        private static HttpListener StartServer(out string root, out int port)
        {
            root = BuildEngine.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "proj", "sub"));
            File.WriteAllText(Path.Combine(root, "proj", "a.txt"), "one");
            File.WriteAllText(Path.Combine(root, "proj", "sub", "b.txt"), "two");
            File.WriteAllText(Path.Combine(root, "other.txt"), "other");
            // Binding to port 0 lets the system choose a free port, which is read and then
            // released so the server can use it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The server accepts only Basic credentials for CORP\alice with password secret, so
            // the runs that pass need the tasks to join Domain and Username into that form.
            return TfsServer.Program.Start(root, port, "CORP\\alice", "secret");
        }

        private static NAnt.TeamFoundation.Client.TFSGetTask NewTFSGetTask(BuildEngine engine, int port, string localPath, string password)
        {
            NAnt.TeamFoundation.Client.TFSGetTask task = new NAnt.TeamFoundation.Client.TFSGetTask();
            task.BuildEngine = engine;
            task.Server = "localhost";
            task.Port = port;
            task.Secured = false;
            task.Repository = "$/proj";
            task.LocalPath = localPath;
            task.Username = "alice";
            task.Password = password;
            task.Domain = "CORP";
            return task;
        }

        private static MsBuild.TeamFoundation.Client.TfsGet NewTfsGet(BuildEngine engine, int port, string localPath)
        {
            MsBuild.TeamFoundation.Client.TfsGet task = new MsBuild.TeamFoundation.Client.TfsGet();
            task.BuildEngine = engine;
            task.Server = "localhost";
            task.Port = port;
            task.Secured = false;
            task.Repository = "$/proj";
            task.LocalPath = localPath;
            task.Username = "alice";
            task.Password = "secret";
            task.Domain = "CORP";
            return task;
        }

        [Fact]
        public void TFSGetTaskGetsTreeIntoFolderWithTheRightPasswordOnly()
        {
            string root;
            int port;
            using (HttpListener server = StartServer(out root, out port))
            {
                BuildEngine engine = new BuildEngine();
                string local = BuildEngine.NewFolder();

                Assert.False(NewTFSGetTask(engine, port, local, "wrong").Execute());
                Assert.Single(engine.Errors);
                // A refused sign-in must leave the local folder empty.
                Assert.Empty(Directory.GetFileSystemEntries(local));

                Assert.True(NewTFSGetTask(engine, port, local, "secret").Execute());
                Assert.Equal("one", File.ReadAllText(Path.Combine(local, "a.txt")));
                Assert.Equal("two", File.ReadAllText(Path.Combine(local, "sub", "b.txt")));
                // Only items under $/proj are fetched, so other.txt at the root stays out.
                Assert.False(File.Exists(Path.Combine(local, "other.txt")));
                // Expects a log line for each fetched item, naming its full server path.
                Assert.Contains("Get $/proj/sub/b.txt", engine.Messages);
            }
        }

        [Fact]
        public void TfsGetReusesWorkspaceMappedToFolderUntilUnbind()
        {
            string root;
            int port;
            using (HttpListener server = StartServer(out root, out port))
            {
                BuildEngine engine = new BuildEngine();
                string local = BuildEngine.NewFolder();
                MsBuild.TeamFoundation.Client.TfsGet wrong = NewTfsGet(engine, port, local);
                wrong.Password = "wrong";
                Assert.False(wrong.Execute());
                Assert.Single(engine.Errors);

                Assert.True(NewTfsGet(engine, port, local).Execute());
                Assert.Equal("two", File.ReadAllText(Path.Combine(local, "sub", "b.txt")));
                // The served file is changed between runs to check that the second run fetches it
                // again into the same folder.
                File.WriteAllText(Path.Combine(root, "proj", "a.txt"), "changed");
                Assert.True(NewTfsGet(engine, port, local).Execute());
                Assert.Equal("changed", File.ReadAllText(Path.Combine(local, "a.txt")));
                // Two successful runs give only one creation message, so the second run reuses the
                // workspace already mapped to the folder.
                Assert.Single(engine.Messages.FindAll(message => message == "Creating new workspace"));

                MsBuild.TeamFoundation.Client.TfsGet unbind = NewTfsGet(engine, port, local);
                unbind.Unbind = true;
                Assert.True(unbind.Execute());
                Assert.True(NewTfsGet(engine, port, local).Execute());
                // The count goes from one to three, so both the Unbind run and the run after it
                // log a new workspace: after Unbind, no workspace mapped to the folder is left to
                // reuse.
                Assert.Equal(3, engine.Messages.FindAll(message => message == "Creating new workspace").Count);
            }
        }
    }
}
