/*
 * Holds the values this client needs from an OpenID Connect discovery response: the signing key
 * set, the issuer, and the authorization and token endpoints, copied once at construction and
 * read-only afterwards.
 */
using IdentityModel.Client;
using IdentityModel.Jwk;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    public class Endpoints
    {
        public Endpoints(DiscoveryDocumentResponse discovery)
        {
            KeySet = discovery.KeySet;
            Issuer = discovery.Issuer;
            AuthorizeEndpoint = discovery.AuthorizeEndpoint;
            TokenEndpoint = discovery.TokenEndpoint;
        }

        public string AuthorizeEndpoint { get; }

        public string Issuer { get; }

        public JsonWebKeySet KeySet { get; }

        public string TokenEndpoint { get; }
    }
}
