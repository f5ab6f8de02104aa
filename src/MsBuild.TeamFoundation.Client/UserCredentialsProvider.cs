using System;
using Microsoft.TeamFoundation.Client;

namespace MsBuild.TeamFoundation.Client
{
    /// <summary>
    /// Credential provider using a fixed user name, password and domain
    /// </summary>
    public class UserCredentialsProvider : ICredentialsProvider
    {
        /// <summary>
        /// the credentials to use to authenticate.
        /// </summary>
        private readonly string username = string.Empty;
        private readonly string password = string.Empty;
        private readonly string domain   = string.Empty;

        public UserCredentialsProvider(string username, string password, string domain)
        {
            // Arguments are stored as given, so a null argument replaces the empty-string
            // initializer.
            this.username = username;
            this.password = password;
            this.domain   = domain;
        }

        /// <summary>
        /// Returns the configured authentication information
        /// </summary>
        public System.Net.ICredentials GetCredentials(
            Uri uri,
            System.Net.ICredentials failedCredentials)
        {
            // The same fixed values are returned on every call; uri and failedCredentials are not
            // consulted.
            return new System.Net.NetworkCredential(username, password, domain);
        }

        /// <summary>
        /// Notify the credential provider that credentials it returned
        /// were confirmed to be valid.
        /// </summary>
        public void NotifyCredentialsAuthenticated(Uri uri)
        {
        }

        /// <summary>
        /// If the failed credentials have a domain, then we want to
        /// return domain\username so that any prompt to the user
        /// contains that information.  This lets the user decide
        /// if they want to enter new credentials for the same domain
        /// or a different one.
        /// </summary>
        internal static string FailedUserName(
            Uri uri,
            System.Net.ICredentials failedCredentials)
        {
            // Stays empty when no failed credentials were passed.
            string failedUserName = string.Empty;
            if (null != failedCredentials)
            {
                System.Net.NetworkCredential failedNC =
                    failedCredentials.GetCredential(uri, null);

                if ((null != failedNC) && (failedNC.Domain.Length > 0) && (failedNC.UserName.Length > 0))
                {
                    failedUserName = failedNC.Domain + "\\" + failedNC.UserName;
                }
                else if (null != failedNC)
                {
                    // Without a domain only the user name is returned, which may itself be empty.
                    failedUserName = failedNC.UserName;
                }
            }
            return failedUserName;
        }
    }
}
