/*
 * Dashboard panel for the root of the tree, with two action lists. One is for adding entries,
 * sessions, folders, data entries and credentials, and an admin list holds the system settings
 * action. Unlike the connection panels, it places no web view and ignores the connection passed to
 * SetControlState.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Dashboard
{
    public class DashboardRootView : BaseDashboardView
    {
        [Builder.Object]
        private readonly Paned splitView;
        
        [Builder.Object]
        private readonly Viewport actionContainer;
        
        [Builder.Object]
        private readonly Viewport adminContainer;
        
        [Builder.Object]
        private readonly Image connectionImage;

        [Builder.Object]
        private readonly Label connectionName;
        
        private readonly DashboardActionList actionList;
        private readonly DashboardActionList adminList;

        public DashboardRootView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardRootView"))
        {
        }

        private DashboardRootView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            AllowedActions = new List<DashboardActionType>
            {
                DashboardActionType.ADD_ENTRY,
                DashboardActionType.ADD_SESSION,
                DashboardActionType.ADD_FOLDER,
                DashboardActionType.ADD_DATA_ENTRY,
                DashboardActionType.ADD_CREDENTIALS,
            };

            // Admin actions get their own list so they can be shown in the separate
            // adminContainer.
            AllowedAdminActions = new List<DashboardActionType>
            {
                DashboardActionType.ADMIN_SYSTEM_SETTINGS,
            };
            
            actionList = new DashboardActionList(AllowedActions);
            // A MaxChildrenPerLine of 10 lets up to ten admin buttons share a row; the main list
            // keeps DashboardActionList's default.
            adminList = new DashboardActionList(AllowedAdminActions){MaxChildrenPerLine = 10};
            actionContainer.Add(actionList);
            adminContainer.Add(adminList);
            
            ShowAll();
        }
        
        private List<DashboardActionType> AllowedAdminActions { get; }

        public override void SetControlState(Connection connection)
        {
            // Only the main list is given the tree source; the admin list is refreshed without one
            // being set here.
            actionList.Source = ((IMainForm)UIManager.FrmMain).TreeSource;
            actionList.RefreshActionButtons();
            
            adminList.RefreshActionButtons();
        }
    }
}
