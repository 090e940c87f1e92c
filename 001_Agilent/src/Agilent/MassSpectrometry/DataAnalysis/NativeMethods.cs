/*
 * Offers two Windows helpers: one minimizes a window through user32 only when it is not already
 * minimized, and one queries WMI's Win32_Printer class for the name of the default printer.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    public static class NativeMethods
    {
        // SW identifiers: http://msdn.microsoft.com/en-us/library/windows/desktop/ms633548(v=vs.85).aspx
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        // Note: using ShowWindowAsync as application is already running as it's own thread
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms633539(v=vs.85).aspx
        // BOOL IsIconic( HWND hWnd );
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// IsIconic is checked first so an already minimized window gets no further minimize
        /// request; ShowWindowAsync posts the request without waiting for the window to act on it.
        /// </summary>
        public static void MinimizeWindow(IntPtr hWnd)
        {
            if (!IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, SW_SHOWMINIMIZED);
            }
        }

        // Get the default printer
        public static string GetDefaultPrinterName()
        {
            const string WIN32_QUERY = @"SELECT * FROM Win32_Printer";
            ObjectQuery query = new ObjectQuery(WIN32_QUERY);
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection printers = searcher.Get())
            {
                // Each printer object is disposed as it is read; returning from inside the loop
                // still disposes the searcher and collection through the using blocks.
                foreach (ManagementObject item in printers)
                {
                    using (item)
                    {
                        // A missing or non-boolean Default value counts as not default, and null
                        // is returned when no printer is marked default.
                        if (item["Default"] as bool? == true)
                        {
                            return item["Name"] as string;
                        }
                    }
                }
            }
            return null;
        }
    }
}
