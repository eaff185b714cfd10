// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// What went wrong: a code (0 when there is none) and a text.
    /// </summary>
    public class Error
    {
        public Error(string message) : this(0, message)
        {
        }

        public Error(int code, string message)
        {
            this.Code = code;
            this.Message = message;
        }

        public int Code { get; }

        public string Message { get; }

        public override string ToString()
        {
            return this.Message;
        }
    }
}
