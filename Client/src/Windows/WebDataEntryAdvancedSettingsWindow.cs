/*
 * A modal GTK dialog edits web auto-fill settings: the browser to use, text fields for form ID,
 * username, domain, password, one-time password and submit, and a list of custom HTML items. The
 * constructor loads widgets from a builder layout, fills the browser store with localized enum
 * names and values, and adds one custom item row per supplied element. Callers set the properties
 * before showing the dialog and read them back afterwards.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Client.Helpers;
using Client.Resources;
using Client.Views.Controls;
using Daldevel.Resources;
using Action = System.Action;

namespace Client.Windows
{
	public class WebDataEntryAdvancedSettingsWindow : BaseModalDialog
	{
		[Builder.Object]
		private readonly ComboBox cbBrowser;

		[Builder.Object]
		private readonly ListStore browserStore;
		
		[Builder.Object]
		private readonly Label lblNotSupported;

		[Builder.Object]
		private readonly Entry txtFormID;

		[Builder.Object]
		private readonly Entry txtUsername;

		[Builder.Object]
		private readonly Entry txtDomain;

		[Builder.Object]
		private readonly Entry txtPassword;

		[Builder.Object]
		private readonly Entry txtOTP;

		[Builder.Object]
		private readonly Entry txtSubmit;

		[Builder.Object]
		private readonly FlowBox fbCustom;

		public WebDataEntryAdvancedSettingsWindow(WebCustomAutoFillHtmlItem[] customControlItems = null) :
			this(customControlItems, BuilderHelper.CreateBuilder("Windows.WebDataEntryAdvancedSettingsWindow"))
		{
		}

		private WebDataEntryAdvancedSettingsWindow(WebCustomAutoFillHtmlItem[] customControlItems, Builder builder) :
			base(builder.GetRawOwnedObject("MainWidget"))
		{
			// Autoconnect binds the fields marked Builder.Object, so it must run before any of
			// them, such as browserStore, is used.
			builder.Autoconnect(this);
			this.Translate();

			// Each row holds the localized name in column 0 and the enum value in column 1;
			// WebBrowser and OnBrowserChanged read column 1.
			EnumHelper.EachLocalizedValue<WebBrowserApplication>((value, name) =>
			{
				this.browserStore.AppendValues(name, value);
			});

			if (customControlItems != null)
			{
				customControlItems.ForEachExecute(item =>
				{
					this.fbCustom.Add(new WebCustomHtmlItem(item));
				});
			}
		}

		public WebBrowserApplication WebBrowser
		{
			get
			{
				if (this.cbBrowser.GetActiveIter(out var iter))
				{
					return (WebBrowserApplication)this.browserStore.GetValue(iter, 1);
				}

				// With no row selected, the getter reports DaldevelWebDriver rather than
				// failing.
				return WebBrowserApplication.DaldevelWebDriver;
			}
			set
			{
				// With an empty store, or a value matching no row, the current selection is left
				// unchanged.
				if (!this.browserStore.GetIterFirst(out var iter))
				{
					return;
				}
				do
				{
					if ((WebBrowserApplication)this.browserStore.GetValue(iter, 1) == value)
					{
						this.cbBrowser.SetActiveIter(iter);
						break;
					}
				} while (this.browserStore.IterNext(ref iter));
			}
		}

		public string FormID
		{
			get => this.txtFormID.Text;
			set => this.txtFormID.Text = value;
		}

		public string Username
		{
			get => this.txtUsername.Text;
			set => this.txtUsername.Text = value;
		}

		public string Domain
		{
			get => this.txtDomain.Text;
			set => this.txtDomain.Text = value;
		}

		public string Password
		{
			get => this.txtPassword.Text;
			set => this.txtPassword.Text = value;
		}

		public string OneTimePassword
		{
			get => this.txtOTP.Text;
			set => this.txtOTP.Text = value;
		}

		public string Submit
		{
			get => this.txtSubmit.Text;
			set => this.txtSubmit.Text = value;
		}

		public WebCustomAutoFillHtmlItem[] CustomControlItems
		{
			get
			{
				var list = new List<WebCustomAutoFillHtmlItem>();
				foreach (Widget widget in this.fbCustom.Children)
				{
					// Rows whose Save returns false are left out; three rows with one failing save
					// yield an array of two.
					if (widget is WebCustomHtmlItem item && item.Save())
					{
						list.Add(item.CustomControlItem);
					}
				}

				return list.ToArray();
			}
		}

		private void OnBrowserChanged(object sender, EventArgs args)
		{
			// With no active row the label keeps its current visibility.
			if (!this.cbBrowser.GetActiveIter(out var item))
			{
				return;
			}

			switch ((WebBrowserApplication)this.browserStore.GetValue(item, 1))
			{
				case WebBrowserApplication.MozillaFirefox:
				case WebBrowserApplication.GoogleChrome:
				case WebBrowserApplication.None:
					this.lblNotSupported.Visible = true;
					break;
				default:
					this.lblNotSupported.Visible = false;
					break;
			}
		}

		private void OnAddCustomElement(object sender, EventArgs args)
		{
			// The new empty row is returned by CustomControlItems only once its Save succeeds.
			this.fbCustom.Add(new WebCustomHtmlItem());	
		}
	}
}
