using System.Linq;
using System.Text;

namespace Daldevel.Utils
{
    public static class SerialFormatter
    {
        /// <summary>
        /// A serial as typed, in the form XXXXX-XXXXX-XXXXX-XXXXX-XXXXX: letters and digits only,
        /// upper case, grouped by five, at most five groups.
        /// </summary>
        public static string FormatSerial(string text)
        {
            var characters = (text ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).Take(25).ToArray();
            var serial = new StringBuilder();
            for (var i = 0; i < characters.Length; i++)
            {
                if (i > 0 && i % 5 == 0)
                {
                    serial.Append('-');
                }

                serial.Append(characters[i]);
            }

            return serial.ToString();
        }
    }
}
