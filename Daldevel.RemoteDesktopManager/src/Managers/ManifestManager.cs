using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The files built into the program (its manifest resources), found by their full name,
    /// e.g. "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css" for
    /// src/Resources/CSS/ExportHtmlStyle.css of the core.
    /// </summary>
    public static class ManifestManager
    {
        /// <summary>
        /// The text of the built-in file with that name (UTF-8); empty, and logged, when there is
        /// none.
        /// </summary>
        public static string GetText(string resourceName)
        {
            var assembly = typeof(ManifestManager).Assembly;
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    LogManager.LogError($"No built-in resource named {resourceName}.");
                    return string.Empty;
                }

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// A style sheet made ready to be written into a page: without its comments and blank
        /// lines, each line trimmed.
        /// </summary>
        public static string PrepareCssText(string css)
        {
            if (string.IsNullOrEmpty(css))
            {
                return string.Empty;
            }

            string withoutComments = Regex.Replace(css, @"/\*.*?\*/", string.Empty, RegexOptions.Singleline);
            var lines = withoutComments.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0);
            return string.Join(Environment.NewLine, lines);
        }
    }
}
