/*
 * Pairs a caption and an SVG name with two caller-supplied callbacks for acting on a connection.
 * Execute and IsEnabled run those callbacks with this object as sender, and return false when no
 * handler is attached.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionCustomAction
    {
        public delegate bool ExecuteActionHandler(object sender, Connection connection);
        public delegate bool IsEnabledActionHandler(object sender, Connection connection);

        public event ExecuteActionHandler OnExecute;
        public event IsEnabledActionHandler OnIsEnabled;

        public string SvgName { get; set; }
        public string Text { get; set; }

        public ConnectionCustomAction(string text, string svgName, ExecuteActionHandler onExecute, IsEnabledActionHandler onIsEnabled)
        {
            this.SvgName = svgName;
            this.Text = text;
            // The handlers are added with +=, so a null argument leaves the event empty rather
            // than failing.
            this.OnExecute += onExecute;
            this.OnIsEnabled += onIsEnabled;
        }

        public bool Execute(Connection connection)
        {
            // With several subscribers, Invoke returns only the last handler's result. With none,
            // the short-circuit returns false without invoking anything.
            return this.OnExecute != null && this.OnExecute.Invoke(this, connection);
        }

        public bool IsEnabled(Connection connection)
        {
            return OnIsEnabled != null && this.OnIsEnabled.Invoke(this, connection);
        }
    }
}
