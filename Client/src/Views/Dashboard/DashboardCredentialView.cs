/*
 * Dashboard panel for a credential entry, laid out like the connection panel. It offers edit and
 * copy actions for the username, the password, both together, and the domain, and the inherited
 * web view fills the second pane.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Dashboard
{
    public class DashboardCredentialView : BaseDashboardView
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

        public DashboardCredentialView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardCredentialView"))
        {
        }

        private DashboardCredentialView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // This must run before actionContainer and splitView are used, since it is what fills
            // those builder fields.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // DashboardName is taken from the runtime type, so a subclass would report its own
            // name.
            DashboardName = GetType().Name;

            AllowedActions = new List<DashboardActionType>
            {
                DashboardActionType.EDIT_SESSION,
                DashboardActionType.COPY_USERNAME_PASSWORD,
                DashboardActionType.COPY_USERNAME,
                DashboardActionType.COPY_PASSWORD,
                DashboardActionType.COPY_DOMAIN,
            };
            
            // The action list is built from the five actions above.
            actionList = new DashboardActionList(AllowedActions);
            actionContainer.Add(actionList);
            // Adds the web view as the second child of the split view, beside the action
            // container.
            splitView.Add2(webView);
            
            ShowAll();
        }
        
        public override void SetControlState(Connection connection)
        {
            // A null connection leaves the header unchanged but still refreshes the actions
            // against the main form's tree source.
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
