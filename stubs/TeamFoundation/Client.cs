// Stand-in for the Team Foundation client library (Microsoft.TeamFoundation.Client):
// it talks plain HTTP to the stand-in server of stubs/TfsServer.
using System;
using System.Net;
using System.Net.Http;

namespace Microsoft.TeamFoundation.Client
{
    using Microsoft.TeamFoundation.VersionControl.Client;

    public interface ICredentialsProvider
    {
        ICredentials GetCredentials(Uri uri, ICredentials failedCredentials);

        void NotifyCredentialsAuthenticated(Uri uri);
    }

    /// <summary>
    /// Stands in for the sign-in dialog: asks for the user name (domain\user where a domain is used)
    /// and the password on the console.
    /// </summary>
    public class UICredentialsProvider : ICredentialsProvider
    {
        public ICredentials GetCredentials(Uri uri, ICredentials failedCredentials)
        {
            Console.Write("User name for " + uri + ": ");
            string username = Console.ReadLine();
            Console.Write("Password: ");
            string password = Console.ReadLine();
            return new NetworkCredential(username, password);
        }

        public void NotifyCredentialsAuthenticated(Uri uri)
        {
        }
    }

    public static class TeamFoundationServerFactory
    {
        public static TeamFoundationServer GetServer(string url, ICredentialsProvider provider)
        {
            return new TeamFoundationServer(url, provider);
        }
    }

    public class TeamFoundationServer
    {
        private readonly Uri uri;
        private readonly ICredentialsProvider provider;
        private VersionControlServer versionControl = null;

        public TeamFoundationServer(string url, ICredentialsProvider provider)
        {
            this.uri = new Uri(url.TrimEnd('/') + "/");
            this.provider = provider;
        }

        public bool HasAuthenticated
        {
            get { return versionControl != null; }
        }

        /// <summary>
        /// Has the server check the provider's credentials; throws where it refuses them.
        /// </summary>
        public void Authenticate()
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.Credentials = provider.GetCredentials(uri, null);
            handler.PreAuthenticate = true;
            HttpClient client = new HttpClient(handler);
            client.BaseAddress = uri;
            VersionControlServer server = new VersionControlServer(client);
            server.Send(HttpMethod.Get, "auth", null);
            versionControl = server;
            provider.NotifyCredentialsAuthenticated(uri);
        }

        public object GetService(Type serviceType)
        {
            // Any other service type gives null in this stub, whereas the library's server also
            // supplies its other services, such as ICommonStructureService.
            return serviceType == typeof(VersionControlServer) ? versionControl : null;
        }
    }
}
