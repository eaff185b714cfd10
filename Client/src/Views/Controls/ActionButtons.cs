/*
 * Wraps a GTK widget so that a pluggable ActionState decides whether it is sensitive, whether it
 * is visible and what it runs. Assigning ActionState hooks a Button's Clicked signal or a
 * MenuItem's Activated signal to the state's Command, which receives the main form's tree source.
 * SetControlState then re-evaluates the Enabled and Visible delegates for a given source and set
 * of control states.
 */
using System;
using Client.Enums;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Controls
{
    public class ActionButton
    {
        /// <summary>
        /// When false, ActionState can still be set and still drives SetControlState, but no click
        /// or activate handler is attached.
        /// </summary>
        private readonly bool allowCommand;
        
        public ActionButton(Widget widget, bool allowCommand = true)
        {
            Widget = widget;
            this.allowCommand = allowCommand;
        }
        
        private ActionState actionState = new ActionState();
        
        public ActionState ActionState
        {
            get => actionState;
            set
            {
                actionState = value;
                if (!allowCommand)
                {
                    return;
                }
                switch (Widget)
                {
                    case Button button:
                        // The handler reads the actionState field when the signal fires, not the
                        // value it had when the handler was attached.
                        button.Clicked += (sender, args) =>
                        {
                            actionState.Command(((IMainForm)UIManager.FrmMain).TreeSource);
                        };
                        break;
                    case MenuItem item:
                        item.Activated += (sender, args) =>
                        {
                            actionState.Command(((IMainForm)UIManager.FrmMain).TreeSource);
                        };
                        break;
                }
            }
        }
        
        private Widget Widget { get; }

        /// <summary>
        /// Lets an ActionButton be passed wherever a Widget is expected, such as when adding it to
        /// a container.
        /// </summary>
        public static implicit operator Widget(ActionButton button)
        {
            return button.Widget;
        }
        
        public void SetControlState(IConnectionSource source, ConnectionControlStates states)
        {
            Widget.Sensitive = ActionState.Enabled(source, states);
            Widget.Visible = ActionState.Visible(source, states);
        }
    }

    public class ActionState
    {
        /// <summary>
        /// All three delegates default to no-ops that leave the widget enabled and visible.
        /// </summary>
        public Func<IConnectionSource, ConnectionControlStates, Boolean> Enabled { get; set; } = (source, states) => true;
        public Func<IConnectionSource, ConnectionControlStates, Boolean> Visible { get; set; } = (source, states) => true;
        public Action<IConnectionSource> Command { get; set; } = source => { };
    }
}
