/*
 * Builds the folder dashboard from its own builder layout. After binding and translating its
 * widgets, it adds an action list for open, close, add and edit to the action area and puts the
 * base class's web view in the second pane, then shows everything. SetControlState later updates
 * the folder image and name and recomputes the buttons from the main form's tree source, and the
 * inherited LoadConnectionOverview renders the folder into the web view.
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
    /// <summary>
    /// Dashboard for a folder, with the same actions as a session entry.
    /// </summary>
    public class DashboardGroupView : BaseDashboardView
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

        public DashboardGroupView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardGroupView"))
        {
        }

        private DashboardGroupView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // Binds the Builder.Object fields; it runs before any of them is used, since they stay
            // null until then.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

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
            
            // ShowAll runs last so the action list and web view added above are shown with the
            // rest of the layout.
            ShowAll();
        }

        /// <summary>
        /// A null entry leaves the header unchanged, but button states are still recomputed from
        /// the tree source.
        /// </summary>
        public override void SetControlState(Connection connection)
        {
            if (connection != null)
            {
                connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
                connectionName.Text = connection.Name;
            }
            actionList.Source = ((IMainForm)UIManager.FrmMain).TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
