/*
 * Edits a list of equivalent URLs, shown as a flow box with one item widget per entry. The
 * constructor fills the box from the given array and OnAdd appends a blank item. The
 * EquivalentUrlItems getter rebuilds an array from whatever widgets the box holds when it is read.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Windows
{
    public class EquivalentUrlsWindow : BaseModalDialog
    {
        [Builder.Object] private readonly FlowBox fbUrls = null;

        public EquivalentUrlsWindow(EquivalentUrlItem[] urlItems) : this(urlItems, BuilderHelper.CreateBuilder("Windows.EquivalentUrlsWindow"))
        {
        }

        private EquivalentUrlsWindow(EquivalentUrlItem[] urlItems, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            urlItems.ForEach(item =>
            {
                this.fbUrls.Add(new EquivalentUrlSettingsItem(item));
            });
        }

        public EquivalentUrlItem[] EquivalentUrlItems
        {
            get
            {
                var urls = new List<EquivalentUrlItem>();

                // Every read calls Save on each item and keeps only those where it returns true,
                // so an item whose Save fails is left out of the result, and reading the property
                // twice runs Save twice.
                foreach (var child in this.fbUrls.Children)
                {
                    if (child is EquivalentUrlSettingsItem item && item.Save())
                    {
                        urls.Add(item.EquivalentUrlItem);
                    }
                }

                return urls.ToArray();
            }
        }

        private void OnAdd(object sender, EventArgs args)
        {
            this.fbUrls.Add(new EquivalentUrlSettingsItem());
        }
    }
}
