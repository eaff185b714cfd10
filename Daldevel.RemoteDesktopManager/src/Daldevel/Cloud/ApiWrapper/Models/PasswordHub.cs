namespace Daldevel.Cloud.ApiWrapper.Models
{
    /// <summary>
    /// A hub that the account of the online service belongs to.
    /// </summary>
    public class PasswordHub
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
