/*
 * Holds a comment, a date string and a list of serials. The constructor puts ArrayUtils.Empty in
 * place of a null serial array.
 */
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BlackListedSerial
    {
        public BlackListedSerial(string comment, string date, string[] serials)
        {
            this.Comment = comment;
            this.Date = date;
            this.Serials = serials;
            // The null check runs only at construction. Assigning null through the Serials setter
            // later is not guarded.
            if (this.Serials == null)
            {
                this.Serials = ArrayUtils.Empty;
            }
        }
        public string Comment { get; set; }
        public string Date { get; set; }
        public string[] Serials { get; set; }
    }
}
