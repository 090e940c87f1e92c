using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using XlFileFormat = Microsoft.Office.Interop.Excel.XlFileFormat;
using XlFixedFormatType = Microsoft.Office.Interop.Excel.XlFixedFormatType;
using XlFixedFormatQuality = Microsoft.Office.Interop.Excel.XlFixedFormatQuality;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Reporting worker class that runs the reporting process in a separate thread
    /// The class is marked as "Synchronized" so the callback to the UI works properly 
    /// </summary>
    [Synchronization(SynchronizationAttribute.REQUIRES_NEW, true)]
	internal class ReportingWorkerClass : ContextBoundObject, IDisposable
    {
        /// <summary>
        /// Name of the result data file that the add-in reads, looked up inside the temporary
        /// results folder.
        /// </summary>
        private static readonly string m_ReportFilename = "Report.xml";

        internal ReportStage ReportStage
        {
            get { return m_reportStage; }
        }
        private bool m_print = true;
        private bool m_printPreview = true;
        private string m_printerPath = "<Default>";

        public ReportingWorkerClass(string templatePath,
                                        string temporaryResultsFolder,
                                        bool print,
                                        bool printPreview,
                                        string printerPath,
                                        bool saveToXLS,
                                        bool saveToPDF,
                                        string[] fileNamesToSave,
                                        bool deleteTempFolder,
                                        ExcelObjectHandler excelHandler
									   )
        {
            // The temporary folder is joined to the file name with no separator added, so it must
            // end with a path separator.
            m_TemplatePath = templatePath;
            m_temporaryResultFolder = temporaryResultsFolder;

            m_print = print;
            m_printPreview = printPreview;
            m_printerPath = printerPath;
            m_saveToXLS = saveToXLS;
            m_saveToPDF = saveToPDF;
            m_fileNamesToSave = fileNamesToSave;
            m_deleteTemporaryFolder = deleteTempFolder;
            m_ExcelHandler = excelHandler;
            
            m_EndLoop = false;
            m_ThreadObj = null;
            // Guards m_EndLoop between the reporting thread and the thread that calls Kill.
            m_EndLoopMutex = new Mutex();
        }

	    #region Destructor
        /// <summary>
        /// Dispose method
        /// </summary>
        ~ReportingWorkerClass()
        {
            Kill();
        }
        #endregion

        internal ExcelObjectHandler ExcelHandler
        {
            get { return m_ExcelHandler; }
        }

        #region Properties
        private bool EndLoop
        {
            get
            {
                bool bEndLoop = false;
                m_EndLoopMutex.WaitOne();
                bEndLoop = m_EndLoop;
                m_EndLoopMutex.ReleaseMutex();
                return bEndLoop;
            }

            set
            {
                m_EndLoopMutex.WaitOne();
                m_EndLoop = value;
                m_EndLoopMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Exception happened during reporting process, null when okay
        /// </summary>
        public System.Exception exceptionResult
        {
            get
            {
                return m_Exception;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Creates the report in Excel and saves, prints or previews it
        /// </summary>
        public void DoReport()
        {
            if (m_Disposed)
                return;

            // Recorded so Kill can join the thread that is running the report.
            m_ThreadObj = Thread.CurrentThread;

            if(EndLoop)
                return;

            ApplicationClass excelObj = null;
            if (m_ExcelHandler != null)
            {
                excelObj = m_ExcelHandler.ExcelObject;
                if (null == excelObj)
                {
                    m_ExcelHandler.ObjectInUse = false;
                    return;
                }

                try
                {
                    // Toggling Installed off and on reloads the add-in, so its macros are
                    // available in this Excel instance.
                    AddIn addIn = excelObj.AddIns["MassHunter Reporting Qual"];
                    addIn.Installed = false;
                    addIn.Installed = true;

                    // Open the report workbook
                    m_reportStage = Agilent.MassSpectrometry.DataAnalysis.ReportStage.OpenWorkbook;
                    OpenWorkbook(excelObj, m_TemplatePath);

                    // Execute the macro to create the report
                    m_reportStage = Agilent.MassSpectrometry.DataAnalysis.ReportStage.ProcessReport;
                    ProcessReport(excelObj, m_temporaryResultFolder + m_ReportFilename);

                    // Preview wins when both print and preview are set.
                    ReportDestination destination = m_printPreview ? ReportDestination.PrintPreview : ReportDestination.Printer;

                    m_reportStage = Agilent.MassSpectrometry.DataAnalysis.ReportStage.SaveReport;
                    // Saving runs before showing and closing, while the workbook is still open.
                    SaveReport();

                    if (m_print || m_printPreview)
                    {
                        m_reportStage = Agilent.MassSpectrometry.DataAnalysis.ReportStage.ShowReport;
                        ShowReport(excelObj, destination);
                    }

                    // Close the report without saving
                    m_reportStage = Agilent.MassSpectrometry.DataAnalysis.ReportStage.CloseWorkBook;
                    // The workbook is closed whether or not anything was shown, so the handler can
                    // be reused for the next report.
                    CloseReport(excelObj);

                    // if reporting is finished and the temporary directory has to be deleted: delete the temporary directory
                    if (m_deleteTemporaryFolder && Directory.Exists(m_temporaryResultFolder))
                        Directory.Delete(m_temporaryResultFolder, true);
                }
                catch(UnauthorizedAccessException)
                {
                    // On this path the report is closed again; if closing already succeeded,
                    // CloseReport finds no report workbook and does nothing.
                    System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:DoReport, UnauthorizedAccessException while Deleting files");
                    // Close the report without saving
                    CloseReport(excelObj);
                }
                catch(System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:DoReport, Other exception from reporting");
                    System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), ex.Message);
                    // Not rethrown; the caller must read exceptionResult after the thread ends to
                    // learn of a failure.
                    m_Exception = ex;
                }
                finally
                {
                    // Always frees the handler, even on failure, so another report can claim it.
                    m_ExcelHandler.ObjectInUse = false;
                }
            }

        }

        private void SaveReport()
        {
            if (m_saveToXLS)
            {
                foreach (string filename in m_fileNamesToSave)
                {
                    string filenameToSaveWith = filename;
                    // A name whose extension already starts with ".xls", such as ".xlsx", is left
                    // as it is.
                    if (!Path.GetExtension(filenameToSaveWith).StartsWith(".xls", StringComparison.Ordinal))
                        filenameToSaveWith += ".xls";

                    // save as xls, without any confirmation dialogs
                    bool dispAlertState = m_ExcelHandler.ExcelObject.DisplayAlerts;
                    // Restores the caller's alert setting even when SaveAs throws.
                    try
                    {
                        m_ExcelHandler.ExcelObject.DisplayAlerts = false;
                        // With alerts off, an existing file is overwritten without a prompt.
                        m_ReportWorkbook.SaveAs(filenameToSaveWith, XlFileFormat.xlExcel8, Missing.Value, Missing.Value, Missing.Value, false, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    }
                    finally
                    {
                        m_ExcelHandler.ExcelObject.DisplayAlerts = dispAlertState;
                    }
                }
            }

			if (m_saveToPDF)
			{
			    try
			    {
			        foreach (string filename in m_fileNamesToSave)
			        {
			            // Only an extension starting with ".xls" is stripped, so "a.xls" and "a.xlsx"
			            // give "a.pdf", and a folder name is left as it is.
			            string filenameToSaveWith = Path.GetExtension(filename).StartsWith(".xls", StringComparison.Ordinal)
			                ? Path.ChangeExtension(filename, null) : filename;
			            m_ReportWorkbook.ExportAsFixedFormat(XlFixedFormatType.xlTypePDF,
			                                                 filenameToSaveWith + ".pdf",
			                                                 XlFixedFormatQuality.xlQualityStandard,
			                                                 true,
			                                                 false,
			                                                 Missing.Value, Missing.Value,
			                                                 false,
			                                                 Missing.Value);
			        }
			    }
			    catch(Exception ex)
                {
					System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), ex.Message);

                    // Get user message object and throw the exception back to the main thread
                    UserMessage userMsg = new UserMessage(ProgramModule.Query, ReportingError.ExportToPDFNotSuccessful, new object[] {ex.Message});
                    // Wraps the failure as a user message; DoReport stores it in exceptionResult.
                    throw new MSDAApplicationException(userMsg);
                }
            }
        }

		public void DoPreview()
		{
			throw new NotSupportedException(BaseUtilities.GetResourceString("ReportEngine_NoLongerSupported", true));
		}

		/// <summary>
		/// Ends the worker loop and waits for the reporting thread to finish
		/// </summary>
		public void Kill()
		{
			try
			{
				// Only a thread that is still running the report is joined.
				if (null != m_ThreadObj && m_ThreadObj.IsAlive)
				{
					// The flag is only checked once, at the start of DoReport, so Join waits for
					// any report already running to finish.
					EndLoop = true;
					// and join the thread
					m_ThreadObj.Join();
				}

				// Closed only after the join, so the reporting thread never uses a closed mutex. It
				// is closed also when DoReport never ran or has already ended.
				if (null != m_EndLoopMutex)
					m_EndLoopMutex.Close();
			}
			catch (System.Threading.ThreadStateException)
			{
				System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:Kill(): Got ThreadStateException");
			}
		}

        #region Private Functions
        private void OpenWorkbook(ApplicationClass excelObj, string fileToOpen)
        {
            if (Disposed)
            {
                System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:OpenWorkbook: Object has already been disposed");
                return;
            }

            try
            {
                // Add opens the template as a new unsaved workbook, so the template file itself is
                // never changed.
                if (null != excelObj)
                m_ReportWorkbook = excelObj.Workbooks.Add(fileToOpen);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:OpenWorkbook: Exception while opening workbook");
                throw;
            }
        }

        private void ProcessReport(ApplicationClass excelObj, string targetWorkbook)
        {
            if (Disposed)
            {
                System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:ExecuteMacro: Object has already been disposed");
                return;
            }
            try
            {
				//we can't invoke a macro with say 7 arguments, and have the macro call a macro with 8 arguments and expect that odd eighth argument to come through unscathed - we have to use all thirty:
				if (null != excelObj)
				    excelObj.Run("AddinMakeReport", targetWorkbook,
				        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
				        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
				        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:ExecuteMacro: Exception while executing macro");
                throw;
            }
        }

        /// <summary>
        /// Closes the report workbook via the add-in
        /// </summary>
        /// <param name="excelObj">Excel object</param>
        private void CloseReport(ApplicationClass excelObj)
        {
            if (Disposed)
                return;

            try
            {
                if (null != excelObj && null != excelObj.ActiveWorkbook && null != m_ReportWorkbook)
                { 

                    // The name is taken before the wrapper is released, because the add-in closes
                    // the workbook by name.
                    string workbookName = m_ReportWorkbook.Name;
                    Marshal.FinalReleaseComObject(m_ReportWorkbook);
                    m_ReportWorkbook = null;

				    //we can't invoke a macro with say 7 arguments, and have the macro call a macro with 8 arguments and expect that odd eighth argument to come through unscathed - we have to use all thirty:
				    excelObj.Run("AddinCloseReport", workbookName,
				        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
				        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
				        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:CloseReport: Exception while closing report workbook via Addin");
                throw;
            }
        }

        /// <summary>
        /// Shows the report via the add-in
        /// </summary>
        /// <param name="excelObj">Excel object</param>
        /// <param name="destination">Destination of the report</param>
        private void ShowReport(ApplicationClass excelObj, ReportDestination destination)
        {
            if (Disposed)
                return;

            try
            {
                if (null != excelObj)
                {
                    // check if first worksheet already exists and use it instead of the addin to avoid hourglass
                    Worksheet sheet = excelObj.Sheets[1] as Worksheet;
                    // When the first sheet is not a worksheet, nothing is shown, and no error is
                    // raised.
                    if (null != sheet)
                    {
                        if (destination == ReportDestination.PrintPreview)
                        {
                            // Excel must be visible for the user to see the print preview; it is
                            // hidden again once the macro returns.
                            excelObj.Visible = true;
                        }

						//we need to use all 30 arguments:
						excelObj.Run("AddinShowReport", destination, m_printerPath, ",",
						    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
						    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
						    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        excelObj.Visible = false;
                    }
                    
                }
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine(typeof(ReportingWorkerClass), "ReportingWorkerClass:ShowReport: Exception while executing macro");
                throw;
            }
        }
        #endregion Private Functions

        #region IDisposable implementation
        public void Dispose()
        {
            Kill();
            // Set once Kill has joined the reporting thread, so a running report is not cut short.
            lock (this)
            {
                m_Disposed = true;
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
        #endregion IDisposable implementation
		#endregion Public Functions

        #region Private Members

		/// <summary>
		/// template what will be preprocessed now
		/// </summary>
        private string m_TemplatePath;

		/// <summary>
		/// temporary cache for result data (xml result file + images) while processing templates
		/// </summary>
		private string m_temporaryResultFolder;

        /// <summary>
        /// indicates if the report should be saved to xls
        /// </summary>
        private bool m_saveToXLS;

        /// <summary>
        /// indicates if the report should be saved to pdf
        /// </summary>
        private bool m_saveToPDF;

        /// <summary>
        /// array of filenames to save the report to
        /// </summary>
        private string[] m_fileNamesToSave;

        /// <summary>
        /// if TRUE: the local temporary folder will be removed after processing
        /// </summary>
        private bool m_deleteTemporaryFolder;

        /// <summary>
        /// Excel object management
        /// </summary>
        private ExcelObjectHandler m_ExcelHandler;

        /// <summary>
        /// Excel workbook opened.
        /// </summary>
		private Microsoft.Office.Interop.Excel.Workbook m_ReportWorkbook;

        /// <summary>
        /// Indicates whether object has been disposed or not
        /// </summary>
        private bool m_Disposed;
        #region used while reporting (thread synch, abort)
		/// <summary>
		/// exception of the reporting process, this variable must be polled by the caller
		/// if the thread has finished execution
		/// </summary>
		private System.Exception m_Exception;

        /// <summary>
        /// Current stage of the Report 
        /// </summary>
        private ReportStage m_reportStage;
		#endregion used while reporting (thread synch, abort)

		private bool m_useBlockingCall;

		/// <summary>
		/// references the currently processing thread
		/// </summary>
		private System.Threading.Thread m_ThreadObj;

		/// <summary>
		/// when set, the worker method ends without reporting
		/// </summary>
		private bool m_EndLoop;
		/// <summary>
		/// necessary to synchronize m_EndLoop
		/// </summary>
		private System.Threading.Mutex m_EndLoopMutex;
		#endregion
	}
}
