/*
 * Builds the data entry dashboard from its builder layout and wires it up. Widgets are bound and
 * translated, a one-button action list goes into the action area, and the base class's web view
 * goes into the second pane. SetControlState then refreshes the header and the button from the
 * main form's tree source, while the inherited LoadConnectionOverview fills the web view.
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
    /// Dashboard for a data entry; editing is the only action it offers.
    /// </summary>
    public class DashboardDataEntryView : BaseDashboardView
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

        public DashboardDataEntryView()
            : this(BuilderHelper.CreateBuilder("Views.Dashboard.DashboardDataEntryView"))
        {
        }

        private DashboardDataEntryView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // This must run first: it fills the Builder.Object fields that every later line uses,
            // and until then they are null.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            AllowedActions = new List<Enums.DashboardActionType>
            {
                Enums.DashboardActionType.EDIT_SESSION,
            };
            
            actionList = new DashboardActionList(AllowedActions);
            actionContainer.Add(actionList);
            // The web view is made by the base constructor, so it is placed into the second pane
            // here.
            splitView.Add2(webView);

            ShowAll();
        }

        /// <summary>
        /// With no entry the header stays as it was; the edit button state still follows the tree
        /// selection.
        /// </summary>
        public override void SetControlState(Connection connection)
        {
            if (connection != null)
            {
                connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
                connectionName.Text = connection.Name;
            }
            // The source is read again on each call, so the button follows the current tree.
            actionList.Source = ((IMainForm)UIManager.FrmMain).TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
