namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A time-based one-time code (OtpHelper.Generate) and how long it stays valid.
    /// </summary>
    public class OtpCode
    {
        public OtpCode(string code, int remainingSeconds)
        {
            this.Code = code;
            this.RemainingSeconds = remainingSeconds;
        }

        public string Code { get; }

        public int RemainingSeconds { get; }

        public override string ToString()
        {
            return this.Code;
        }
    }
}
