namespace Daldevel.Server.ApiWrapper.Models
{
    /// <summary>
    /// The body of a refused call of the online service: {"message": "..."}.
    /// </summary>
    public class ErrorResponse
    {
        public string Message { get; set; }
    }
}
