/*
 * Dashboard panel for a selected session. It shows a header with the connection's image and name,
 * an action list for opening, closing, adding and editing, and the inherited web view in the
 * second pane of the split view.
 */
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Dashboard
{
    public class DashboardConnectionView : BaseDashboardView
    {
        [Builder.Object]
        private readonly Paned splitView;
        
        [Builder.Object]
        private readonly Viewport actionContainer;
        
        [Builder.Object]
        private readonly Image connectionImage;

        [Builder.Object]
        private readonly Label connectionName;
        
        private readonly DashboardActionList actionList;

        public DashboardConnectionView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardConnectionView"))
        {
        }

        private DashboardConnectionView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // Autoconnect fills the [Builder.Object] fields, so it must run before the constructor
            // touches actionContainer or splitView.
            builder.Autoconnect(this);
            
            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            // AllowedActions is set before the DashboardActionList is built from it.
            AllowedActions = new List<Enums.DashboardActionType>
            {
                Enums.DashboardActionType.OPEN_SESSION,
                Enums.DashboardActionType.CLOSE_SESSION,
                Enums.DashboardActionType.ADD_ENTRY,
                Enums.DashboardActionType.EDIT_SESSION,
            };
            
            actionList = new DashboardActionList(AllowedActions);
            actionContainer.Add(actionList);
            splitView.Add2(webView);
            
            ShowAll();
        }

        public override void SetControlState(Connection connection)
        {
            // With a null connection the header keeps whatever image and name it last showed, but
            // the action list is still refreshed.
            if (connection != null)
            {
                connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
                connectionName.Text = connection.Name;
            }
            // The list is pointed at the main form's current tree source before refreshing, so the
            // buttons are evaluated against that source.
            actionList.Source = ((IMainForm)UIManager.FrmMain).TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
