namespace Daldevel.Hub.Interoperability.Entities.Authentication
{
    /// <summary>
    /// The tokens of a signed-in account of the sign-in service.
    /// </summary>
    public class LucidTokens
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
