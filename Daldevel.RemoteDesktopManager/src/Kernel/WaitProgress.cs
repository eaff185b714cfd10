namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The progress of an action run by UIService.ShowWaitProgress: the busy window shows the
    /// step reached out of the maximum.
    /// </summary>
    public class WaitProgress
    {
        private readonly string text;
        private readonly int maximum;

        public WaitProgress(string text, int maximum)
        {
            this.text = text;
            this.maximum = maximum;
        }

        public void SetProgress(int value)
        {
            UIService.Invoke(() => UIService.ShowWaitProgress($"{this.text} ({value}/{this.maximum})", 300));
        }
    }
}
