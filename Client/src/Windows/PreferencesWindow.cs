/*
 * Loads the settings window from its builder layout, fills the category icons, and builds one
 * paged view per category that it adds to a stack under a fixed name. The radio-button handlers
 * switch the visible stack page by that name and then refresh the window title from the page.
 * Closing asks every page to save and then writes the options, while cancelling asks every page to
 * cancel. Both paths destroy the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Preferences;
using Client.Views.Preferences.AdvancedPreferences;
using Client.Views.Preferences.GeneralPreferences;
using Client.Views.Preferences.SessionTypePreferences;
using Client.Views.Preferences.UserInterfacePreferences;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Application = Gtk.Application;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows
{
    /// <summary>
    /// Settings window with one named stack page per category; the radio buttons switch pages and
    /// the title follows the visible page.
    /// </summary>
    public class PreferencesWindow : BaseWindow
    {
        /// <summary>
        /// These image fields are bound by Autoconnect from builder objects of the same name and
        /// stay null until that call; the constructor then gives each a large ribbon icon.
        /// </summary>
        [Builder.Object]
        private readonly Image imgGeneral;

        [Builder.Object]
        private readonly Image imgUserInterface;

        [Builder.Object]
        private readonly Image imgSessionType;

        [Builder.Object]
        private readonly Image imgBrowserExtensions;

        [Builder.Object]
        private readonly Image imgSecurity;

        [Builder.Object]
        private readonly Image imgTools;

        [Builder.Object]
        private readonly Image imgAdvanced;


        [Builder.Object]
        private readonly RadioButton butGeneral;

        [Builder.Object]
        private readonly RadioButton butUserInterface;

        [Builder.Object]
        private readonly RadioButton butSessionType;

        [Builder.Object]
        private readonly RadioButton butBrowserExtensions;

        [Builder.Object]
        private readonly RadioButton butSecurity;

        [Builder.Object]
        private readonly RadioButton butTools;

        [Builder.Object]
        private readonly RadioButton butAdvanced;

        /// <summary>
        /// Holds the category pages, each added by name in the constructor; the toggle handlers and
        /// the close and cancel loops all work through this stack.
        /// </summary>
        [Builder.Object]
        private readonly Stack stkSettingsCategory;


        /// <summary>
        /// The layout name passed here selects the builder file that the private constructor reads
        /// its root window from.
        /// </summary>
        public PreferencesWindow() : this(BuilderHelper.CreateBuilder("Windows.PreferencesWindow"))
        {

        }
        /// <summary>
        /// The root object named PreferencesWindow becomes the base window, so the layout must
        /// define an object under that name.
        /// </summary>
        private PreferencesWindow(Builder builder) : base(builder.GetRawOwnedObject("PreferencesWindow"))
        {
            // Must run before the image and stack fields are used below, since they are only bound
            // by this call.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Each icon key is the text "Ribbon" followed by the settings name, for example
            // "Ribbon" plus SvgNames.GeneralSettings.
            imgGeneral.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.GeneralSettings);
            imgUserInterface.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.UserInterfaceSettings);
            imgSessionType.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.SessionTypeSettings);
            imgBrowserExtensions.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.BrowserExtensionsSettings);
            imgSecurity.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.SecuritySettings);
            imgTools.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.ToolsSettings);
            imgAdvanced.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.AdvancedSettings);

            // The views are given to the paged view in array order, with the startup view before
            // the close view.
            var generalElements = new BasePreferencesView[]
                {
                            new ApplicationStartGeneralPreferencesView(),
                            new ApplicationCloseGeneralPreferencesView()

                };
            // The cloud settings page is added only on development machines.
            if (SystemService.IsDevelopmentComputer)
            {
                // The array is copied to a list so one more view can be appended and then turned
                // back into an array; on other machines the general page keeps only the two views
                // above.
                var tmpElements = generalElements.ToList();
                tmpElements.Add(new CloudGeneralPreferencesView());
                generalElements = tmpElements.ToArray();
            }

            // These page names must match the names used by the toggle handlers.
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblGeneral, generalElements), "general");
            // The user interface page groups the interface view and the tree view under the
            // lblUserInterface heading.
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblUserInterface,
                new BasePreferencesView[]
                    {
                            new UserInterfaceUserInterfacePreferencesView(),
                            new TreeViewUserInterfacePreferencesView()
                    }),
                    "userInterface");
            // The session type page holds three views, one each for RDP, SSH shell and the
            // remaining session types.
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblSessionType,
                new BasePreferencesView[]
                    {
                            new RDPSessionTypePreferencesView(),
                            new SshShellSessionTypePreferencesView(),
                            new OthersSessionTypePreferencesView()
                    }),
                    "sessionType");
            // The advanced page holds a single view and is registered as "advancedPreferences",
            // the name its toggle handler shows.
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblAdvanced,
                new BasePreferencesView[]
                    {
                            new AdvancedPreferencesView()
                    }),
                    "advancedPreferences");
            // Sets the title for the page shown first, because no toggle has fired yet.
            OnCategoryChange();
        }

        private void OnGeneralToggle(object sender, EventArgs args)
        {
            // Switches with no transition, and OnCategoryChange then reads the stack's visible
            // child to set the title.
            stkSettingsCategory.SetVisibleChildFull("general", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnUserInterfaceToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("userInterface", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnSessionTypeToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("sessionType", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnBrowserExtensionToggle(object sender, EventArgs args)
        {
        }

        private void OnSecurityToggle(object sender, EventArgs args)
        {
        }

        private void OnToolsToggle(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Unlike the three empty handlers above it, this one switches to a named page and updates
        /// the title.
        /// </summary>
        private void OnAdvancedToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("advancedPreferences", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnClose(object sender, EventArgs args)
        {
            // Every page saves, including pages that were never opened, before the options are
            // written to storage.
            foreach (Widget widget in stkSettingsCategory.Children)
            {
                (widget as PagedPreferencesView)?.Save();
            }

            // Runs after all page saves, so each page's changes reach the stored options.
            OptionManager.SaveOptions();
            // Destroy runs only after SaveOptions returns, so the pages are still alive while they
            // save.
            Destroy();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // Every page drops its pending changes, and the options are not saved.
            foreach (Widget widget in stkSettingsCategory.Children)
            {
                (widget as PagedPreferencesView)?.Cancel();
            }
            // Nothing is written to storage on this path; the pages' Cancel calls are the only
            // cleanup before the window closes.
            Destroy();
        }

        /// <summary>
        /// Called by each handler that switches pages and once by the constructor, so the title
        /// always reflects the page that was last shown.
        /// </summary>
        private void OnCategoryChange()
        {
            // Title becomes null when the visible child is not a BasePreferencesView.
            Title = (stkSettingsCategory.VisibleChild as BasePreferencesView)?.Title;
        }
    }
}
