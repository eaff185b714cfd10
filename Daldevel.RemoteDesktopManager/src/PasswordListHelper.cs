/*
 * Orders password list items for display by the chosen sort priority and returns a new array. A
 * null input returns null.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    public class PasswordListHelper
    {
        public static PasswordListItem[] SortPasswordListItems(PasswordListItem[] items, PasswordListSortPriority sortPriority)
        {
            if (items == null)
                return null;

            switch (sortPriority)
            {
                case PasswordListSortPriority.Title:
                    // The Title choice sorts by User.
                    return items.OrderBy(x => x.User).ToArray();
                case PasswordListSortPriority.Description:
                    return items.OrderBy(x => x.Description).ToArray();
                case PasswordListSortPriority.Priority:
                default:
                    // Priority and any other value sort by SortPriority descending, then by User.
                    // For example, (2,b),(0,a),(2,a) becomes (2,a),(2,b),(0,a).
                    return items.OrderByDescending(x => x.SortPriority).ThenBy(x => x.User).ToArray();
            }
        }
    }
}
