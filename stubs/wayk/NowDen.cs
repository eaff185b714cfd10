// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// A Wayk Den server (the directory that finds hosts); the stand-in reaches none.
    /// </summary>
    public class NowDen : IDisposable
    {
        private NowDen(string address)
        {
            this.Address = address;
        }

        public string Address { get; }

        public bool Enabled { get; set; }

        public bool OnDemand { get; set; }

        public static NowDen Get(string address)
        {
            return new NowDen(address);
        }

        public void Dispose()
        {
        }

        public void EditEnter()
        {
        }

        public void EditLeave()
        {
        }

        /// <summary>
        /// The stand-in does not contact the Den.
        /// </summary>
        public void Start()
        {
        }
    }
}
