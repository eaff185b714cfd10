using System.Diagnostics;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Starts a process and waits for it a given time, keeping what it wrote to its output and
    /// error streams when asked (RedirectOutput), to show it when it fails.
    /// </summary>
    public class StartProcessHelper
    {
        private readonly ProcessStartInfo processStartInfo;

        private readonly StringBuilder output = new StringBuilder();

        public StartProcessHelper(ProcessStartInfo processStartInfo)
        {
            this.processStartInfo = processStartInfo;
        }

        /// <summary>
        /// What the process wrote (output, then errors) when RedirectOutput was set; empty
        /// otherwise.
        /// </summary>
        public string Message
        {
            get
            {
                lock (this.output)
                {
                    return this.output.ToString().Trim();
                }
            }
        }

        /// <summary>
        /// The started process; null before Start.
        /// </summary>
        public Process Process { get; private set; }

        /// <summary>
        /// Whether the output and error streams are read into Message (the process then starts
        /// without the shell).
        /// </summary>
        public bool RedirectOutput { get; set; }

        /// <summary>
        /// Milliseconds Start waits for the process to end; 0 does not wait.
        /// </summary>
        public int WaitForExit { get; set; }

        /// <summary>
        /// Starts the process and waits up to WaitForExit for it.
        /// </summary>
        public void Start()
        {
            if (this.RedirectOutput)
            {
                this.processStartInfo.UseShellExecute = false;
                this.processStartInfo.RedirectStandardOutput = true;
                this.processStartInfo.RedirectStandardError = true;
            }

            var process = new Process { StartInfo = this.processStartInfo };
            if (this.RedirectOutput)
            {
                process.OutputDataReceived += (sender, args) => this.Append(args.Data);
                process.ErrorDataReceived += (sender, args) => this.Append(args.Data);
            }

            process.Start();
            this.Process = process;

            if (this.RedirectOutput)
            {
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            if (this.WaitForExit > 0 && process.WaitForExit(this.WaitForExit) && this.RedirectOutput)
            {
                // Lets the asynchronous readers hand over the last lines.
                process.WaitForExit();
            }
        }

        private void Append(string line)
        {
            if (line == null)
            {
                return;
            }

            lock (this.output)
            {
                this.output.AppendLine(line);
            }
        }
    }
}
