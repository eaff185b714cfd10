using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Daldevel.RemoteDesktopManager.Managers;
using Microsoft.IdentityModel.Tokens;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    /// <summary>
    /// The claims of an identity token of the sign-in service, once its signature (a key of the
    /// service's key set), issuer, audience (the program's client ID) and lifetime are checked.
    /// </summary>
    public class UserClaims
    {
        private readonly IEnumerable<Claim> claims;

        private UserClaims(IEnumerable<Claim> claims)
        {
            this.claims = claims;
        }

        /// <summary>
        /// The claims of the token; null when it is missing or does not pass the checks.
        /// </summary>
        public static UserClaims FromIdentityToken(string identityToken, string clientID, Endpoints endpoints)
        {
            if (string.IsNullOrEmpty(identityToken) || endpoints?.KeySet == null)
            {
                return null;
            }

            try
            {
                var keys = endpoints.KeySet.Keys.Select(k => (SecurityKey)new JsonWebKey
                {
                    Kty = k.Kty,
                    Kid = k.Kid,
                    Alg = k.Alg,
                    Use = k.Use,
                    E = k.E,
                    N = k.N,
                    K = k.K,
                    Crv = k.Crv,
                    X = k.X,
                    Y = k.Y
                }).ToList();
                var parameters = new TokenValidationParameters
                {
                    ValidIssuer = endpoints.Issuer,
                    ValidAudience = clientID,
                    IssuerSigningKeys = keys,
                    ClockSkew = TimeSpan.FromMinutes(5)
                };
                var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
                var principal = handler.ValidateToken(identityToken, parameters, out _);
                return new UserClaims(principal.Claims);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        /// <summary>
        /// The value of the claim; null when the token has none.
        /// </summary>
        public string GetClaimValue(string type)
        {
            return this.claims.FirstOrDefault(c => c.Type == type)?.Value;
        }
    }
}
