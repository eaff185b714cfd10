using System.Linq;
using Client.Interfaces;
using Gtk;

namespace Client.Views.Preferences
{
    /// <summary>
    /// A category of the preferences window: its pages in a stack, listed by title in a side bar.
    /// </summary>
    public class PagedPreferencesView : BasePreferencesView
    {
        private readonly BasePreferencesView[] pages;

        private readonly Stack stack;

        public PagedPreferencesView(string title, BasePreferencesView[] pages)
        {
            this.Title = title;
            this.Orientation = Orientation.Horizontal;
            this.pages = pages ?? new BasePreferencesView[0];

            this.stack = new Stack { Hexpand = true, Vexpand = true, TransitionType = StackTransitionType.None };
            for (var i = 0; i < this.pages.Length; i++)
            {
                var page = this.pages[i];
                var scroll = new ScrolledWindow { HscrollbarPolicy = PolicyType.Never };
                scroll.Add(page);
                var name = string.IsNullOrEmpty(page.Name) ? "page" + i : page.Name;
                this.stack.AddTitled(scroll, name, page.Title ?? name);
            }

            var sidebar = new StackSidebar { Stack = this.stack, WidthRequest = 180 };
            this.PackStart(sidebar, false, false, 0);
            this.PackStart(new Separator(Orientation.Vertical), false, false, 0);
            this.PackStart(this.stack, true, true, 0);
            this.ShowAll();
        }

        /// <summary>
        /// The pages of the category, in the order they are listed.
        /// </summary>
        public BasePreferencesView[] Pages => this.pages.ToArray();

        /// <summary>
        /// Every page saves, shown or not; false when a page refused.
        /// </summary>
        public bool Save()
        {
            var saved = true;
            foreach (var page in this.pages)
            {
                saved &= (page as ISettingPage)?.Save() ?? true;
            }

            return saved;
        }

        public override void Cancel()
        {
            foreach (var page in this.pages)
            {
                page.Cancel();
            }
        }
    }
}
