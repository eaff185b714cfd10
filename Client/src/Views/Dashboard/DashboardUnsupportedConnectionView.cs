using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Gtk;

namespace Client.Views.Dashboard
{
    /// <summary>
    /// Fallback panel for entries that have no dashboard of their own; it offers open, close and
    /// edit only.
    /// </summary>
    public class DashboardUnsupportedConnectionView : BaseDashboardView
    {
        [Builder.Object]
        private readonly Paned splitView;
        
        [Builder.Object]
        private readonly Viewport actionContainer;
        
        private readonly DashboardActionList actionList;

        public DashboardUnsupportedConnectionView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardUnsupportedConnectionView"))
        {
        }

        private DashboardUnsupportedConnectionView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            
            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            AllowedActions = new List<DashboardActionType>
            {
                DashboardActionType.OPEN_SESSION,
                DashboardActionType.CLOSE_SESSION,
                DashboardActionType.EDIT_SESSION,
            };
            
            // The web view is never added and ShowAll is not called on the panel, so it shows only
            // what the builder file makes visible plus the action list shown below.
            actionList = new DashboardActionList(AllowedActions);
            actionContainer.Add(actionList);
            actionList.ShowAll();
        }
    }
}
