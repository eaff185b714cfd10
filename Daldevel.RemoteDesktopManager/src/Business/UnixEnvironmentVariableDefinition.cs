namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A variable of this process's environment, as %NAME%, with its current value.
    /// </summary>
    public class UnixEnvironmentVariableDefinition
    {
        public UnixEnvironmentVariableDefinition(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
