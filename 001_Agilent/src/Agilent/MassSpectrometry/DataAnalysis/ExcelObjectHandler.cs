using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Handles Excel object creation and cleanup
    /// </summary>
    internal class ExcelObjectHandler : IDisposable
    {
        /// <summary>
        /// Used only to map the Excel main window handle to its process ID, so the process can be
        /// killed even when Quit does not end it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, out IntPtr lpdwProcessId);

        /// <summary>
        /// Constructor creating objects
        /// </summary>
        public ExcelObjectHandler()
        {
            // Each handler starts its own Excel instance and owns it until ResetExcelHandler runs.
            m_ExcelApp = new ApplicationClass();
            m_InUse = false;

            IntPtr pid;
            // The process ID is read once, at creation, while the window handle is valid; later
            // cleanup relies on this ID after the COM object is released.
            GetWindowThreadProcessId(new IntPtr(m_ExcelApp.Hwnd), out pid);
            m_processID = pid.ToInt32();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ExcelObjectHandler()
        {
            // The finalizer runs on the finalizer thread, so Excel is quit and the process killed
            // even if Dispose was never called.
            if (!m_Disposed)
            {
                ResetExcelHandler();
            }
        }

        #region Properties

        /// <summary>
        /// Returns if the excel object is being used of not
        /// </summary>
        public bool ObjectInUse
        {
            get
            {
                bool retValue = false;
                lock (this)
                {
                    retValue = m_InUse;
                }

                return retValue;
            }

            set
            {
                lock (this)
                {
                    m_InUse = value;
                }
            }
        }

        /// <summary>
        /// Excel object
        /// </summary>
        public ApplicationClass ExcelObject
        {
            get
            {
                return m_ExcelApp;
            }
        }
        #endregion Properties

        #region Public Functions
        /// <summary>
        /// Resets the Excel Object
        /// </summary>
        public void ResetExcelHandler()
        {
            // release objects
            try
            {
                if (null != m_ExcelApp)
                {
                    // Closing with false discards changes, so no save prompt can block Quit.
                    if (null != m_ExcelApp.ActiveWorkbook)
                    {
                        m_ExcelApp.ActiveWorkbook.Close(false, Type.Missing, Type.Missing);
                    }
                    // close Excel
                    m_ExcelApp.Quit();
                    // Releases every runtime wrapper reference so Excel is not kept alive by this
                    // process.
                    Marshal.FinalReleaseComObject(m_ExcelApp);
                }
            }
            catch
            {
                // Failures here are logged and ignored so the process kill below still runs.
                System.Diagnostics.Trace.WriteLine(typeof(ExcelObjectHandler), "ExcelObjectHandler:ResetExcelHandler, Exception occurred while closing/quitting Excel");
            }

            // Runs even after a clean Quit, because Excel can stay resident once its COM
            // references are gone.
            try
            {
                // get handle and force kill it
                using (System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(m_processID))
                {
                    if (null != process && !process.HasExited)
                    {
                        System.Diagnostics.Trace.WriteLine(typeof(ExcelObjectHandler), "ExcelObjectHandler:ResetExcelHandler, Excel process killed");
                        process.Kill();
                    }
                }
            }
            catch
            {
                // GetProcessById throws when the process has already exited, which is the normal
                // case after a clean Quit, so this is expected.
                System.Diagnostics.Trace.WriteLine(typeof(ExcelObjectHandler), "ExcelObjectHandler:ResetExcelHandler, Exception occurred while killing Excel (OK)");
            }

            // After this call ExcelObject returns null, and DoReport treats that as a handler with
            // nothing to run.
            m_ExcelApp = null;
            m_InUse = false;
        }

        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            // Locked so two concurrent Dispose calls cannot both reset Excel.
            lock (this)
            {
                if (!Disposed)
                {
                    ResetExcelHandler();
                    m_Disposed = true;
                }
            }
        }

        /// <summary>
        /// Returns if the object has been disposed or not
        /// </summary>
        protected bool Disposed
        {
            get
            {
                bool retValue = false;
                lock (this)
                {
                    retValue = m_Disposed;
                }

                return retValue;
            }
        }

        #endregion Public Functions

        #region Private Data Members
        /// <summary>
        /// Excel object
        /// </summary>
        private ApplicationClass m_ExcelApp;

        /// <summary>
        /// Indicates whether excel is in use or not
        /// </summary>
        private bool m_InUse;

        /// <summary>
        /// Indicates whether object has been disposed or not
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// Excel process ID
        /// </summary>
        private int m_processID;

        #endregion Private Data Members
    }
}
