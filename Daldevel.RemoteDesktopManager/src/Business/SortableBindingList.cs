/*
 * Adds sorting to BindingList so that a bound grid can sort on a column. ApplySortCore orders the
 * underlying list in place by the property's values and raises a reset so the grid redraws. The
 * three fields report the current sort back to the binding machinery, and RemoveSortCore clears
 * only that state while the items keep their last order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A binding list that a grid can sort by any property of its items.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;

        private ListSortDirection sortDirection;

        private PropertyDescriptor sortProperty;

        public SortableBindingList()
        {
        }

        public SortableBindingList(IEnumerable<T> items)
            : base(items.ToList())
        {
        }

        protected override bool IsSortedCore => this.isSorted;

        protected override ListSortDirection SortDirectionCore => this.sortDirection;

        protected override PropertyDescriptor SortPropertyCore => this.sortProperty;

        protected override bool SupportsSortingCore => true;

        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            // Both constructors leave a List<T> underneath. Any other inner list leaves the order
            // and the sort state unchanged.
            var items = this.Items as List<T>;
            if (items == null)
            {
                return;
            }

            // Values compare through IComparable, with nulls first, and values that can't be
            // compared make Sort throw. Descending order only negates each result.
            var comparer = Comparer<object>.Default;
            items.Sort((x, y) =>
            {
                var result = comparer.Compare(property.GetValue(x), property.GetValue(y));
                return direction == ListSortDirection.Ascending ? result : -result;
            });

            this.sortProperty = property;
            this.sortDirection = direction;
            this.isSorted = true;
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            this.isSorted = false;
            this.sortProperty = null;
        }
    }
}
