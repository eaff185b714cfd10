namespace Daldevel.IdentityModel
{
    /// <summary>
    /// A signed-in account: its e-mail, tokens and picture, with the context it signed in with.
    /// </summary>
    public class DaldevelLoginCredentials
    {
        public DaldevelLoginCredentials()
        {
        }

        public DaldevelLoginCredentials(string email, string bearerToken, string refreshToken, string picture, DaldevelAuthenticationContext context)
        {
            this.Email = email;
            this.BearerToken = bearerToken;
            this.RefreshToken = refreshToken;
            this.Picture = picture;
            this.AuthenticationContext = context;
        }

        public DaldevelAuthenticationContext AuthenticationContext { get; set; }

        /// <summary>
        /// The access token sent with each call of the online service.
        /// </summary>
        public string BearerToken { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The address of the account's picture.
        /// </summary>
        public string Picture { get; set; }

        public string RefreshToken { get; set; }
    }
}
