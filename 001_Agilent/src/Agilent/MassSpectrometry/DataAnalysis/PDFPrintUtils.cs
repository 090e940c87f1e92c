using System.IO;
using Microsoft.Win32;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Finds the installed Adobe Reader, which prints the PDF reports.
    /// </summary>
    public static class PDFPrintUtils
    {
        // Windows registers an installed program's full path as the default value of its
        // App Paths key. (Mono keeps the registry in files, under /etc/mono/registry.)
        private const string AdobeReaderAppPathKey =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe";

        /// <summary>
        /// Full path of the reader's program, or null when none is registered.
        /// </summary>
        public static string AdobeReaderInstallPath
        {
            get
            {
                return Registry.GetValue(AdobeReaderAppPathKey, string.Empty, null) as string;
            }
        }

        /// <summary>
        /// True when a reader is registered and its program file exists.
        /// </summary>
        public static bool IsAdobeReaderInstalled()
        {
            string path = AdobeReaderInstallPath;
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }
}
