/*
 * Edits the terminal settings page of an SSH shell connection: reset-scroll behaviour, scrollback
 * size, expected password prompt, font and colors. After the Builder layout is loaded,
 * LoadSettings copies values from the connection and from global options into the widgets, and
 * Save later copies widget values back into connection.Terminal. There are two sets of color
 * buttons. The plain ones show the global OptionManager palette, the Custom ones hold the
 * per-connection palette, and a stack shows one set or the other according to the color mode
 * combo. Font changes toggle a non-monospace warning, and restoring defaults resets only the
 * Custom buttons.
 */
using Client.Helpers;
using Gtk;
using Client.Model;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Client.Interfaces;
using Client.Business;
using Client.Extensions;
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Cairo;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
	public class SshShellConnectionSettingsTerminalView : BaseSshShellConnectionSettingsView
	{
		[Builder.Object]
		readonly ComboBox cbResetScrollOnDisplay;
		[Builder.Object]
		readonly ListStore resetScrollOnDisplayStore;
		[Builder.Object]
		readonly SpinButton spinMaxScrollbackLines;
		[Builder.Object]
		readonly Entry txtPasswordString;
		[Builder.Object]
		readonly FontButton butFont;
		/// <summary>
		/// Shown or hidden by OnFontChange depending on whether the chosen family is monospace.
		/// </summary>
		[Builder.Object]
		readonly Label lblWarningNotMonospace;
		/// <summary>
		/// Holds two children named "default" and "custom" that OnColorModeChange switches between.
		/// </summary>
		[Builder.Object]
		readonly Stack stkColors;
		[Builder.Object]
		readonly ComboBox cbColors;
		[Builder.Object]
		readonly ListStore colorsStore;
		/// <summary>
		/// The plain color buttons only display the global terminal colors from OptionManager; Save
		/// never reads them.
		/// </summary>
		[Builder.Object]
		readonly ColorButton butForeground;
		[Builder.Object]
		readonly ColorButton butBackground;
		[Builder.Object]
		readonly ColorButton butCursor;
		[Builder.Object]
		readonly ColorButton butCursorText;
		[Builder.Object]
		readonly ColorButton butBlackNormal;
		[Builder.Object]
		readonly ColorButton butBlackBright;
		[Builder.Object]
		readonly ColorButton butRedNormal;
		[Builder.Object]
		readonly ColorButton butRedBright;
		[Builder.Object]
		readonly ColorButton butGreenNormal;
		[Builder.Object]
		readonly ColorButton butGreenBright;
		[Builder.Object]
		readonly ColorButton butYellowNormal;
		[Builder.Object]
		readonly ColorButton butYellowBright;
		[Builder.Object]
		readonly ColorButton butBlueNormal;
		[Builder.Object]
		readonly ColorButton butBlueBright;
		[Builder.Object]
		readonly ColorButton butMagentaNormal;
		[Builder.Object]
		readonly ColorButton butMagentaBright;
		[Builder.Object]
		readonly ColorButton butCyanNormal;
		[Builder.Object]
		readonly ColorButton butCyanBright;
		[Builder.Object]
		readonly ColorButton butWhiteNormal;
		[Builder.Object]
		readonly ColorButton butWhiteBright;
		/// <summary>
		/// The Custom buttons hold the per-connection colors that LoadSettings fills from
		/// connection.Terminal and Save writes back.
		/// </summary>
		[Builder.Object]
		readonly ColorButton butForegroundCustom;
		[Builder.Object]
		readonly ColorButton butBackgroundCustom;
		[Builder.Object]
		readonly ColorButton butCursorCustom;
		[Builder.Object]
		readonly ColorButton butCursorTextCustom;
		[Builder.Object]
		readonly ColorButton butBlackNormalCustom;
		[Builder.Object]
		readonly ColorButton butBlackBrightCustom;
		[Builder.Object]
		readonly ColorButton butRedNormalCustom;
		[Builder.Object]
		readonly ColorButton butRedBrightCustom;
		[Builder.Object]
		readonly ColorButton butGreenNormalCustom;
		[Builder.Object]
		readonly ColorButton butGreenBrightCustom;
		[Builder.Object]
		readonly ColorButton butYellowNormalCustom;
		[Builder.Object]
		readonly ColorButton butYellowBrightCustom;
		[Builder.Object]
		readonly ColorButton butBlueNormalCustom;
		[Builder.Object]
		readonly ColorButton butBlueBrightCustom;
		[Builder.Object]
		readonly ColorButton butMagentaNormalCustom;
		[Builder.Object]
		readonly ColorButton butMagentaBrightCustom;
		[Builder.Object]
		readonly ColorButton butCyanNormalCustom;
		[Builder.Object]
		readonly ColorButton butCyanBrightCustom;
		[Builder.Object]
		readonly ColorButton butWhiteNormalCustom;
		[Builder.Object]
		readonly ColorButton butWhiteBrightCustom;

		public SshShellConnectionSettingsTerminalView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsTerminalView"))
		{
		}

		SshShellConnectionSettingsTerminalView(Connection connection, Gtk.Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			// Autoconnect fills the [Builder.Object] fields, so it has to come before LoadSettings
			// touches any widget.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.LoadSettings(connection);
		}

		/// <summary>
		/// Column of both combo list stores that holds the enum value; Save and CurrentColorMode
		/// cast what they read there back to the enum type.
		/// </summary>
		private const int COMBOBOX_INDEX_VALUE = 1;

		/// <summary>
		/// Reads the enum value of the active color row. With no active row it reports Default, so
		/// the stack then shows the "default" page.
		/// </summary>
		private TerminalColorMode CurrentColorMode
		{
			get
			{
				TreeIter iter;
				if (this.cbColors.GetActiveIter(out iter))
				{
					return (TerminalColorMode)this.colorsStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
				}
				return TerminalColorMode.Default;
			}
		}

		/// <summary>
		/// Writes the widget values into connection.Terminal and returns false when either combo
		/// has no active row. The reset-scroll check comes first and leaves the connection
		/// untouched. By the color check, however, the scroll, password and font values have
		/// already been written.
		/// </summary>
		public override bool Save(Connection connection)
		{
			TreeIter iter;
			if (!this.cbResetScrollOnDisplay.GetActiveIter(out iter))
			{
				return false;
			}
			connection.Terminal.ResetScrollOnDisplay = (DefaultBoolean)this.resetScrollOnDisplayStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
			// ValueAsInt turns the spin button's double value into the integer line count stored
			// on the connection.
			connection.Terminal.MaxScrollbackLines = this.spinMaxScrollbackLines.ValueAsInt;
			connection.Terminal.ExpectedPasswordPrompt = this.txtPasswordString.Text;

			var fontSize = this.butFont.Font.Substring(this.butFont.Font.LastIndexOf(' '));

			// Font and size are saved only for a known monospace family. Otherwise the connection
			// keeps its previous Font and FontSize, which matches the warning OnFontChange shows
			// for such a choice.
			if (this.butFont.FontFamily != null && this.butFont.FontFamily.IsMonospace)
			{
				connection.Terminal.FontSize = this.butFont.FontSize;
				connection.Terminal.Font = this.butFont.FontFamily.Name;
			}

			TreeIter iter2;
			if (!this.cbColors.GetActiveIter(out iter2))
			{
				return false;
			}
			// The custom colors below are written in every color mode, so choosing Default still
			// keeps the stored custom palette for a later switch back to custom.
			connection.Terminal.ColorMode = (TerminalColorMode)this.colorsStore.GetValue(iter2, COMBOBOX_INDEX_VALUE);

			// Each color is stored as the hex string that ToHexColor produces from the button's
			// RGBA.
			connection.Terminal.ColorDefaultForeground = this.butForegroundCustom.Rgba.ToHexColor();
			connection.Terminal.ColorDefaultBackground = this.butBackgroundCustom.Rgba.ToHexColor();
			connection.Terminal.ColorCursorColor = this.butCursorCustom.Rgba.ToHexColor();
			connection.Terminal.ColorCursorText = this.butCursorTextCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIBlack = this.butBlackNormalCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIBlackBold = this.butBlackBrightCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIRed = this.butRedNormalCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIRedBold = this.butRedBrightCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIGreen = this.butGreenNormalCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIGreenBold = this.butGreenBrightCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIYellow = this.butYellowNormalCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIYellowBold = this.butYellowBrightCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIBlue = this.butBlueNormalCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIBlueBold = this.butBlueBrightCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIMagenta = this.butMagentaNormalCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIMagentaBold = this.butMagentaBrightCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSICyan = this.butCyanNormalCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSICyanBold = this.butCyanBrightCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIWhite = this.butWhiteNormalCustom.Rgba.ToHexColor();
			connection.Terminal.ColorANSIWhiteBold = this.butWhiteBrightCustom.Rgba.ToHexColor();

			return true;
		}

		void LoadSettings(Connection connection)
		{
			// The predicate picks the enum value equal to the stored setting as the combo's active
			// row.
			EnumHelper.PopulateLocalized<DefaultBoolean>(this.cbResetScrollOnDisplay, n => n == connection.Terminal.ResetScrollOnDisplay, null);
			this.spinMaxScrollbackLines.Value = (double)connection.Terminal.MaxScrollbackLines;
			this.txtPasswordString.Text = connection.Terminal.ExpectedPasswordPrompt;
			// Builds a font description from family and size, for example "Monospace 10". The font
			// button parses it, and Save reads the result back through FontFamily and FontSize.
			this.butFont.Font = $"{connection.Terminal.Font} {connection.Terminal.FontSize}";
			// The active row chosen here is what CurrentColorMode and Save later read as the color
			// mode.
			EnumHelper.PopulateLocalized<TerminalColorMode>(this.cbColors, n => n == connection.Terminal.ColorMode, null);

			// Plain buttons are filled from the global options, so the "default" page shows the
			// application-wide palette rather than anything stored on the connection.
			this.butForeground.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultForeground);
			this.butBackground.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultBackground);
			this.butCursor.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorCursorBackground);
			this.butCursorText.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorCursorForeground);
			this.butBlackNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlack);
			this.butBlackBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlack);
			this.butRedNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalRed);
			this.butRedBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightRed);
			this.butGreenNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalGreen);
			this.butGreenBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightGreen);
			this.butYellowNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalYellow);
			this.butYellowBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightYellow);
			this.butBlueNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlue);
			this.butBlueBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlue);
			this.butMagentaNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalMagenta);
			this.butMagentaBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightMagenta);
			this.butCyanNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalCyan);
			this.butCyanBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightCyan);
			this.butWhiteNormal.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorNormalWhite);
			this.butWhiteBright.Rgba = this.GetColorFromString(OptionManager.Options.SSHTerminalColorBrightWhite);

			// Custom buttons are filled from the connection's own stored color strings.
			this.butForegroundCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorDefaultForeground);
			this.butBackgroundCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorDefaultBackground);
			this.butCursorCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorCursorColor);
			this.butCursorTextCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorCursorText);
			this.butBlackNormalCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIBlack);
			this.butBlackBrightCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIBlackBold);
			this.butRedNormalCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIRed);
			this.butRedBrightCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIRedBold);
			this.butGreenNormalCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIGreen);
			this.butGreenBrightCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIGreenBold);
			this.butYellowNormalCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIYellow);
			this.butYellowBrightCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIYellowBold);
			this.butBlueNormalCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIBlue);
			this.butBlueBrightCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIBlueBold);
			this.butMagentaNormalCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIMagenta);
			this.butMagentaBrightCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIMagentaBold);
			this.butCyanNormalCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSICyan);
			this.butCyanBrightCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSICyanBold);
			this.butWhiteNormalCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIWhite);
			this.butWhiteBrightCustom.Rgba = this.GetColorFromString(connection.Terminal.ColorANSIWhiteBold);
		}

		/// <summary>
		/// When the font button reports no family, the warning is left in its current state.
		/// </summary>
		void OnFontChange(object sender, EventArgs args)
		{
			if (this.butFont.FontFamily != null)
			{
				this.lblWarningNotMonospace.Visible = !this.butFont.FontFamily.IsMonospace;
			}
		}

		void OnColorModeChange(object sender, EventArgs args)
		{
			// The names passed here must match the stack children in the Builder description. Any
			// mode other than Default shows "custom".
			stkColors.SetVisibleChildFull(this.CurrentColorMode == TerminalColorMode.Default ? "default" : "custom", StackTransitionType.None);
		}

		/// <summary>
		/// Resets only the Custom buttons to a fixed palette; nothing reaches the connection until
		/// Save runs, and the plain buttons are not touched.
		/// </summary>
		void OnRestoreDefaults(object sender, EventArgs args)
		{
			this.butForegroundCustom.Rgba = this.GetColorFromString("#BBBBBB");
			this.butBackgroundCustom.Rgba = this.GetColorFromString("#000000");
			this.butCursorCustom.Rgba = this.GetColorFromString("#00FF00");
			this.butCursorTextCustom.Rgba = this.GetColorFromString("#000000");
			this.butBlackNormalCustom.Rgba = this.GetColorFromString("#000000");
			this.butBlackBrightCustom.Rgba = this.GetColorFromString("#555555");
			this.butRedNormalCustom.Rgba = this.GetColorFromString("#BB0000");
			this.butRedBrightCustom.Rgba = this.GetColorFromString("#FF5555");
			this.butGreenNormalCustom.Rgba = this.GetColorFromString("#00BB00");
			this.butGreenBrightCustom.Rgba = this.GetColorFromString("#55FF55");
			this.butYellowNormalCustom.Rgba = this.GetColorFromString("#BBBB00");
			this.butYellowBrightCustom.Rgba = this.GetColorFromString("#FFFF55");
			this.butBlueNormalCustom.Rgba = this.GetColorFromString("#5555FF");
			this.butBlueBrightCustom.Rgba = this.GetColorFromString("#0000BB");
			this.butMagentaNormalCustom.Rgba = this.GetColorFromString("#BB00BB");
			this.butMagentaBrightCustom.Rgba = this.GetColorFromString("#FF55FF");
			this.butCyanNormalCustom.Rgba = this.GetColorFromString("#00BBBB");
			this.butCyanBrightCustom.Rgba = this.GetColorFromString("#55FFFF");
			this.butWhiteNormalCustom.Rgba = this.GetColorFromString("#BBBBBB");
			this.butWhiteBrightCustom.Rgba = this.GetColorFromString("#FFFFFF");
		}

		/// <summary>
		/// Parses a color string such as "#BBBBBB" into a Gdk.RGBA with GDK's parser. This is used
		/// for both the global option strings and the per-connection strings.
		/// </summary>
		Gdk.RGBA GetColorFromString(string colorInformation)
		{
			var rgba = new Gdk.RGBA();
			rgba.Parse(colorInformation);
			return rgba;
		}
	}
}
