// Stand-in for the part of the Dropbox.Api package that the client calls (no such package is
// served here): the OAuth 2 authorize address and the token that the redirect carries.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Token,
    }

    public sealed class OAuth2Response
    {
        public OAuth2Response(string accessToken, string state)
        {
            this.AccessToken = accessToken;
            this.State = state;
        }

        public string AccessToken { get; }

        public string State { get; }
    }

    public static class DropboxOAuth2Helper
    {
        /// <summary>
        /// The authorize page: setting DropboxAuthorizeUrl (the stand-in sign-in service), else Dropbox's.
        /// </summary>
        private static string AuthorizeUrl => ConfigurationManager.AppSettings["DropboxAuthorizeUrl"] ?? "https://www.dropbox.com/oauth2/authorize";

        public static Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, Uri redirectUri = null, string state = null, bool forceReapprove = false, bool disableSignup = false)
        {
            var query = new List<string> { "response_type=token", "client_id=" + Uri.EscapeDataString(clientId) };
            if (redirectUri != null)
            {
                query.Add("redirect_uri=" + Uri.EscapeDataString(redirectUri.ToString()));
            }

            if (state != null)
            {
                query.Add("state=" + Uri.EscapeDataString(state));
            }

            if (forceReapprove)
            {
                query.Add("force_reapprove=true");
            }

            if (disableSignup)
            {
                query.Add("disable_signup=true");
            }

            return new Uri(AuthorizeUrl + "?" + string.Join("&", query));
        }

        /// <summary>
        /// The token of the redirect's fragment; ArgumentException when it carries none.
        /// </summary>
        public static OAuth2Response ParseTokenFragment(Uri redirectedUri)
        {
            var fragment = redirectedUri.Fragment.TrimStart('#');
            var values = fragment.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty);
            if (!values.TryGetValue("access_token", out var token) || !values.ContainsKey("token_type"))
            {
                throw new ArgumentException("The redirect carries no access token.", nameof(redirectedUri));
            }

            values.TryGetValue("state", out var state);
            return new OAuth2Response(token, state);
        }
    }
}
