/*
 * Extracts one named entry from a xar archive by running the external xar tool twice: first to
 * list the entry and learn its output path, then to extract it into a new folder under the system
 * temp directory. Returns the extracted file's full path, or null when the archive is missing, the
 * listing is empty, or the file does not appear. The temp folder is passed out once created, even
 * on a null return, and nothing here deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class XarHelper
    {
        public static string ExtractFileFromXarFile(string xarFilename, string internalFilename, out string tempDirectory)
        {
            if (!File.Exists(xarFilename))
            {
                tempDirectory = null;
                return null;
            }

            string tmpPath = Path.GetTempPath();
            tempDirectory = Path.Combine(tmpPath, Guid.NewGuid().ToString());

            Directory.CreateDirectory(tempDirectory);

            string xarOutputFile = GetXarOutputFile(xarFilename, internalFilename);

            if (string.IsNullOrEmpty(xarOutputFile))
            {
                return null;
            }

            Process process = Process.Start(new ProcessStartInfo()
            {
                FileName = "xar",
                Arguments = string.Format(@"-xf ""{0}"" ""{1}""", EscapeArgument(xarFilename), EscapeArgument(internalFilename)),
                UseShellExecute = false,
                WorkingDirectory = tempDirectory
            });

            process.WaitForExit();

            string outputFile = Path.Combine(tempDirectory, xarOutputFile);

            if (File.Exists(outputFile))
            {
                return outputFile;
            }

            return null;
        }

        private static string GetXarOutputFile(string xarFilename, string internalFilename)
        {
            Process process = Process.Start(new ProcessStartInfo()
            {
                FileName = "xar",
                Arguments = string.Format(@"-tf ""{0}"" ""{1}""", EscapeArgument(xarFilename), EscapeArgument(internalFilename)),
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The rest of stdout is drained after the first line so the child cannot block on a
            // full pipe while WaitForExit waits.
            string firstLine = process.StandardOutput.ReadLine();
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return firstLine;
        }

        private static string EscapeArgument(string value)
        {
            // Doubles backslashes first, then escapes double quotes, because values are placed
            // inside double-quoted arguments. For example, a"b becomes a\"b.
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
