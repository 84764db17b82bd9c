// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Security namespace, not the real thing.
// The AuthenticationManager keeps the servers registered with it and the credentials added to it (a feature
// table's requests carry the token of the credential found for their URL). A token service is a sign-in service,
// not rebuilt here: GenerateCredentialAsync answers a credential for the service asked about, with a new token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Http;

namespace Esri.ArcGISRuntime.Security
{
    public enum TokenAuthenticationType { ArcGISToken = 0, OAuthImplicit = 1, OAuthAuthorizationCode = 2, OAuthClientCredentials = 3 }

    public sealed class ServerInfo
    {
        public Uri ServerUri { get; set; }
        public TokenAuthenticationType TokenAuthenticationType { get; set; }
        public Uri TokenServiceUri { get; set; }
    }

    public abstract class Credential
    {
        public Uri ServiceUri { get; set; }
    }

    public class TokenCredential : Credential
    {
        public string Token { get; set; }
    }

    /// <summary>A user name credential. The app imports it (using static) and calls nothing on it.</summary>
    public class UserCredential : Credential { }

    public sealed class AuthenticationManager
    {
        readonly object gate = new object();
        readonly List<ServerInfo> servers = new List<ServerInfo>();
        readonly List<Credential> credentials = new List<Credential>();

        AuthenticationManager() { }

        public static AuthenticationManager Current { get; } = new AuthenticationManager();

        public void RegisterServer(ServerInfo serverInfo)
        {
            if (serverInfo?.ServerUri == null) throw new ArgumentException("The server info needs a ServerUri.");
            lock (gate) { servers.RemoveAll(s => Same(s.ServerUri, serverInfo.ServerUri)); servers.Add(serverInfo); }
        }

        public ServerInfo FindServerInfo(Uri uri)
        {
            lock (gate) return servers.Where(s => Under(uri, s.ServerUri)).OrderByDescending(s => s.ServerUri.AbsoluteUri.Length).FirstOrDefault();
        }

        public void AddCredential(Credential credential)
        {
            if (credential?.ServiceUri == null) throw new ArgumentException("The credential needs a ServiceUri.");
            lock (gate) { credentials.RemoveAll(c => Same(c.ServiceUri, credential.ServiceUri)); credentials.Add(credential); }
        }

        /// <summary>The credential added for this URL or the nearest URL above it (null when none).</summary>
        public Credential FindCredential(Uri uri)
        {
            if (uri == null) return null;
            lock (gate) return credentials.Where(c => Under(uri, c.ServiceUri)).OrderByDescending(c => c.ServiceUri.AbsoluteUri.Length).FirstOrDefault();
        }

        /// <summary>A credential for the service, with a new token (the server stand-in takes any token).</summary>
        public Task<TokenCredential> GenerateCredentialAsync(Uri serviceUri, string username, string password)
        {
            if (serviceUri == null) throw new ArgumentNullException(nameof(serviceUri));
            return Task.FromResult(new TokenCredential { ServiceUri = serviceUri, Token = Guid.NewGuid().ToString("N") });
        }

        static bool Same(Uri a, Uri b) => string.Equals(a?.AbsoluteUri.TrimEnd('/'), b?.AbsoluteUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

        static bool Under(Uri uri, Uri root)
        {
            if (uri == null || root == null) return false;
            var u = uri.AbsoluteUri.TrimEnd('/'); var r = root.AbsoluteUri.TrimEnd('/');
            return u.Equals(r, StringComparison.OrdinalIgnoreCase) || u.StartsWith(r + "/", StringComparison.OrdinalIgnoreCase);
        }
    }
}
