namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A %ENVIRONMENT% variable offered to the user, with an example of its value.
    /// </summary>
    public class EnvironmentVariableDefinition
    {
        public EnvironmentVariableDefinition(string name, string example)
        {
            this.Name = name;
            this.Example = example;
        }

        public string Example { get; }

        public string Name { get; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
