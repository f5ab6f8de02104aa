/*
 * Supplies fixed network credentials to the Team Foundation client. Every credentials request
 * returns a NetworkCredential built from the username, password and domain given to the
 * constructor, whatever the URI or failed credentials. A static helper formats the user name of
 * failed credentials.
 */
using System;
using System.Net;

using Microsoft.TeamFoundation.Client;

namespace NAnt.TeamFoundation.Client
{
  public class UserCredentialsProvider: ICredentialsProvider
  {
    private readonly string username = String.Empty;
    private readonly string password = String.Empty;
    private readonly string domain = String.Empty;

    public UserCredentialsProvider(string username, string password, string domain)
    {
      this.username = username;
      this.password = password;
      this.domain = domain;
    }

    public ICredentials GetCredentials(Uri uri, ICredentials failedCredentials) 
    {
      return new NetworkCredential(username, password, domain);
    }

    public void NotifyCredentialsAuthenticated(Uri uri) 
    {
    }
    
    internal static string FailedUserName(Uri uri, ICredentials failedCredentials)
    {
      string userName = String.Empty;
      if ( failedCredentials != null )
      {
        NetworkCredential cred = failedCredentials.GetCredential(uri, null);
        if ( cred != null )
        {
          if ( cred.Domain.Length > 0 && cred.UserName.Length > 0 )
          {
            userName = cred.Domain + @"\" + cred.UserName;
          }
          else
          {
            userName = cred.UserName;
          }
        }
      }
      return userName;
    }
  }
}
