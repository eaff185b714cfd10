// Stand-in for the maker's licence library, which can't be had. Serial keys are made and checked
// with the maker's own keys, which this project does not hold: this stand-in makes no key and
// accepts no serial, so the registration check stays in force.
namespace Daldevel.RemoteDesktopManager.Business
{
    public class License
    {
        private License(string serial)
        {
            this.Serial = serial;
        }

        /// <summary>
        /// Always empty: no serial can be made here.
        /// </summary>
        public string Serial { get; }

        public static License GenerateKey(string name, string productName, string productVersion, System.DateTime date, int count)
        {
            return new License(string.Empty);
        }

        public static bool IsTrial(string serial, string productName, string productVersion)
        {
            return false;
        }

        public static bool IsValid(string serial, string productName, string productVersion)
        {
            return false;
        }
    }
}
