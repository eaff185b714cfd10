using System;

namespace Daldevel.Utils
{
    public static class DateUtils
    {
        /// <summary>
        /// Midnight at the start of the date's day, in the same kind (local or UTC).
        /// </summary>
        public static DateTime GetStartOfDay(DateTime date)
        {
            return date.Date;
        }
    }
}
