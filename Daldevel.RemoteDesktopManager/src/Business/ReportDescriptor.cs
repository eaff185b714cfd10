using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A report that the program builds as an HTML page, and the style sheets its pages use.
    /// </summary>
    public class ReportDescriptor
    {
        /// <summary>
        /// The built-in style sheet with that resource name (see ManifestManager). With
        /// addStyleTag the text comes inside a style element whose id is built from styleID, so
        /// that the page's scripts and readers can find the sheet; otherwise it is the bare CSS.
        /// </summary>
        public static string GetCssText(string resourceName, Guid styleID, bool addStyleTag)
        {
            string css = ManifestManager.GetText(resourceName);
            if (!addStyleTag)
            {
                return css;
            }

            return $"<style type=\"text/css\" id=\"style-{styleID:D}\">{Environment.NewLine}{css}{Environment.NewLine}</style>";
        }
    }
}
