// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// Whether a step succeeded, and the error when it did not.
    /// </summary>
    public class Result
    {
        public static readonly Result Success = new Result(true);

        public Result(bool succeeded)
        {
            this.Succeeded = succeeded;
        }

        public Result(Error error)
        {
            this.Error = error;
        }

        public Error Error { get; }

        public bool Succeeded { get; }
    }
}
