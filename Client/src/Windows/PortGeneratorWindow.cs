/*
 * Shows a modal dialog that generates candidate port numbers and returns the one the user picks.
 * OnGenerate takes the range and the inclusion options from the check boxes, asks
 * PortManager.RandomPorts for ports, and fills the flow box with one label per port. The selection
 * enables the Select and Copy buttons. Select, or a double click, closes the dialog with Accept,
 * after which the caller reads SelectedPort. The excluded ports passed to the constructor are
 * forwarded to every generation request.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Application = Gtk.Application;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using UIServices = Daldevel.RemoteDesktopManager.Kernel.UIService;
using Key = Gdk.Key;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;

namespace Client.Windows
{
    public class PortGeneratorWindow : BaseModalDialog
    {
        #region Variables

        [Builder.Object]
        private readonly Button btnClipboard;

        [Builder.Object]
        private readonly Button btnSelect;

        [Builder.Object]
        private readonly Image imgKnownPorts;

        [Builder.Object]
        private readonly Image imgRegisteredPorts;

        [Builder.Object]
        private readonly CheckButton chkBoundaries;

        [Builder.Object]
        private readonly CheckButton chkIncludeWellKnownPorts;

        [Builder.Object]
        private readonly CheckButton chkIncludeRegisteredPorts;

        [Builder.Object]
        private readonly CheckButton chkIncludePortsUsedByOthersSessions;

        [Builder.Object]
        private readonly FlowBox fbPorts;

        [Builder.Object]
        private readonly Image imgPortGenerator;

        [Builder.Object]
        private readonly SpinButton sbMin;

        [Builder.Object]
        private readonly SpinButton sbMax;

        [Builder.Object]
        private readonly SizeGroup sizeGroupBoundaries;

        private readonly int[] excludedPorts;

        #endregion

        #region Constructors
        /// <summary>
        /// The builder is created from the named layout and handed to the private constructor. The
        /// excluded ports are stored only after that chained constructor has run. Null is allowed
        /// and is forwarded unchanged to PortManager.RandomPorts.
        /// </summary>
        public PortGeneratorWindow(int[] excludedPorts = null) : this(BuilderHelper.CreateBuilder("Windows.PortGeneratorWindow"))
        {
            this.excludedPorts = excludedPorts;
        }

        private PortGeneratorWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the Builder.Object fields and binds the On* handlers, so no field
            // is usable before this call.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns -1 when nothing is selected or the selected child is not a label. If the label
        /// text does not parse, TryParse leaves port at 0 and both buttons are disabled. Reading
        /// this property therefore also updates button sensitivity.
        /// </summary>
        public int SelectedPort
        {
            get
            {
                if (fbPorts.SelectedChildren.Count > 0)
                {
                    if (((FlowBoxChild)fbPorts.SelectedChildren[0]).Child is Label lblPort)
                    {
                        var ret = int.TryParse(lblPort.Text, out var port);
                        btnSelect.Sensitive = ret;
                        btnClipboard.Sensitive = btnSelect.Sensitive;
                        return port;
                    }
                }

                return -1;
            }
        }

        #endregion
        #region Event

        private void OnBoundariesToggle(object sender, EventArgs args)
        {
            // Enables the boundary widgets in the size group only while the boundaries box is
            // checked.
            foreach (Widget widget in sizeGroupBoundaries.Widgets)
            {
                widget.Sensitive = chkBoundaries.Active;
            }
        }

        private void OnButtonPressed(object sender, ButtonPressEventArgs args)
        {
            // A double click on a port counts as pressing Select, which accepts the dialog.
            if (args.Event.Type == EventType.TwoButtonPress) { OnSelect(this, EventArgs.Empty); }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
        }

        private void OnCopyToClipboard(object sender, EventArgs args)
        {
            ClipboardManager.SetText(SelectedPort.ToString());
        }

        private void OnGenerate(object sender, EventArgs args)
        {
            foreach (Widget widget in fbPorts.Children)
            {
                fbPorts.Remove(widget);
            }

            // The default range covers every port number, 0 to 65535, and is replaced by the spin
            // button values only when boundaries are enabled.
            int min = 0;
            int max = 65535;

            if (chkBoundaries.Active)
            {
                min = sbMin.ValueAsInt;
                max = sbMax.ValueAsInt;
            }

            int[] ports = PortManager.RandomPorts(min, max, chkIncludeWellKnownPorts.Active, chkIncludeRegisteredPorts.Active, chkIncludePortsUsedByOthersSessions.Active, excludedPorts);

            // When no port qualifies, the list stays cleared and the user is told, so SelectedPort
            // will return -1.
            if (ports.IsEmpty())
            {
                UIManager.ShowMessage(MsgResources.NoPortFound);
                return;
            }

            foreach (int port in ports)
            {
                var flowBoxChild = new FlowBoxChild();

                flowBoxChild.Add(new Label(port.ToString()));
                // Widgets created in code start hidden in GTK, so each new child must be shown
                // before it appears in the box.
                flowBoxChild.ShowAll();
                fbPorts.Add(flowBoxChild);
            }

            // Selecting the first port up front lets Select or Copy be used without clicking a
            // port first.
            if (fbPorts.Children.Length != 0) fbPorts.SelectChild(fbPorts.Children[0] as FlowBoxChild);
        }

        private void OnHelpRegisteredPorts(object sender, EventArgs args)
        {
            WebBrowserService.OpenBrowser("http://en.wikipedia.org/wiki/List_of_TCP_and_UDP_port_numbers#Registered_ports");
        }

        private void OnHelpKnownPorts(object sender, EventArgs args)
        {
            WebBrowserService.OpenBrowser("http://en.wikipedia.org/wiki/List_of_TCP_and_UDP_port_numbers#Well-known_ports");
        }

        private void OnSelect(object sender, EventArgs args)
        {
            Respond(ResponseType.Accept);
        }

        private void OnSelectedChildrenChanged(object sender, EventArgs args)
        {
            // Both buttons are enabled exactly when at least one port is selected.
            btnSelect.Sensitive = btnClipboard.Sensitive = fbPorts.SelectedChildren.Count > 0;
        }

        #endregion
    }
}
