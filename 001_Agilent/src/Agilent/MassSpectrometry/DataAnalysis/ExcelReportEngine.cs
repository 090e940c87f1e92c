using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Makes Excel reports on a pool of Excel handlers. Each report runs on its own STA thread. A
    /// named system mutex serialises report creation across processes. Failed attempts are retried,
    /// depending on how far the report got.
    /// </summary>
    public class ExcelReportEngine : IDisposable
    {
        public delegate void OnReportError(Exception ee);

        #region MEMBERS
        public const int DefaultMaxRetries = 2;
        public const string ExcelReportMaxRetriesKey = @"ExcelReportRetries";

        // Note: currently no caller can put a non-zero value in App.Config for this setting
        public const int DefaultExcelReportDelay = 0;
        public const string ExcelReportRetryDelayKey = @"ExcelReportRetryDelay";

        /// <summary>
        /// Every process that uses this name shares a single system-wide lock.
        /// </summary>
        public const string ExcelMutexName = @"QualExcelReportEngineMutex";
        private bool m_Disposed;
        private List<ExcelObjectHandler> m_ExcelObjectList;
        private int m_ObjectPoolSize;
        private static TraceSwitch ts = new TraceSwitch("ReportEngine", "Trace for Report Engine");
        public OnReportError errHandler;
        private Mutex m_excelLock;
        #endregion MEMBERS

        // ReSharper disable StaticFieldInitializersReferesToFieldBelow
        static ExcelReportEngine()
        {
            // Values below the default are raised to it, so at least 2 retries are always allowed.
            s_maxRetries = BaseUtilities.GetAppConfigSetting<int>(ExcelReportMaxRetriesKey, DefaultMaxRetries);
            //MAIN-9522 Application Crash while Generatng Quant Report using Multithreading
            if (s_maxRetries < DefaultMaxRetries)
                s_maxRetries = DefaultMaxRetries;

            // Note: currently no caller can put a non-zero value in App.Config for these settings
            s_retryDelay = BaseUtilities.GetAppConfigSetting<int>(ExcelReportRetryDelayKey, DefaultExcelReportDelay);
            // A negative delay falls back to the default. The delay is in seconds, multiplied by
            // 1000 before sleeping.
            if (s_retryDelay < 0) s_retryDelay = DefaultExcelReportDelay;
        }

        public ExcelReportEngine()
        {
            InitializeReportEngine();
        }

        /// <summary>
        /// The finalizer cleans up the Excel handlers when Dispose was never called.
        /// </summary>
        ~ExcelReportEngine()
        {
            if (!m_Disposed)
                Cleanup();
        }

        public int ObjectPoolSize
        {
            get { return m_ObjectPoolSize; }
            set { m_ObjectPoolSize = value; }
        }

        protected bool Disposed
        {
            get
            {
                // Locks on this instance so the flag read matches the Dispose path, which sets it
                // under the same lock.
                lock (this)
                    return m_Disposed;
            }
        }

        public void Dispose()
        {
            Trace.WriteLineIf(ts.TraceInfo, "Dispose Entered");
            lock (this)
            {
                if (!m_Disposed)
                {
                    // Cleanup runs before the flag is set. If it throws, it logs the error
                    // internally, so the flag is still set.
                    Cleanup();
                    m_Disposed = true;
                }
            }
            Trace.WriteLineIf(ts.TraceInfo, "Dispose Exit");
        }

        protected virtual void Cleanup()
        {
            {
                try
                {
                    Trace.WriteLineIf(ts.TraceInfo, "Cleanup method entered");

                    //Cleanup all the Excel Objects.
                    if (null != m_ExcelObjectList)
                    {
                        // The count is taken once at the start of the loop. Disposing a handler
                        // must not change the list during the loop.
                        for (int count = m_ExcelObjectList.Count, index = 0; index < count; index++)
                        {
                            m_ExcelObjectList[index].Dispose();
                        }
                        m_ExcelObjectList.Clear();
                    }
                    
                    if (m_excelLock != null)
                    {
                        m_excelLock.Dispose();
                        m_excelLock = null;
                    }
                }
                catch (Exception eInfo)
                {
                    Trace.WriteLineIf(ts.TraceError, eInfo.Message);
                    Trace.WriteLineIf(ts.TraceError, "Exception caught");
                }
                finally
                {
                    Trace.WriteLineIf(ts.TraceInfo, "Cleanup method exit");
                }
            }
        }

        public void InitializeReportEngine()
        {
            try
            {
                Trace.WriteLineIf(ts.TraceError, "Method InitializeReportEngine: Entered");
                if (Disposed)
                    throw new ObjectDisposedException("ExcelReportEngine has been disposed");
                m_excelLock = new Mutex(false, ExcelMutexName);
                m_ExcelObjectList = new List<ExcelObjectHandler>();
                // The pool holds at most 5 Excel handlers unless ObjectPoolSize is changed later.
                m_ObjectPoolSize = 5;
            }
            catch
            {
                Trace.WriteLineIf(ts.TraceError, "Method InitializeReportEngine: Exception Caught");
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ts.TraceInfo, "Method InitializeReportEngine Exit");
            }
        }

        public bool CreateReport(string templatePath, string style, string resultsPath, ReportDestination destination, string destinationPath, string destinationParameter, bool cleanFiles, bool useBlockingCall)
        {
            bool save2Excel = false;
            bool printpreview = false;
            string[] saveasFilenames = null;
            string saveDestinationPath = string.Empty;
            bool saveToXLS = false;
            bool saveToPDF = false;

            // Based from the destination enum from CoreDefinitions
            if (destination == ReportDestination.Destination_Printer)
            {
                printpreview = true;
                saveDestinationPath = destinationPath;
            }
            else if (destination == ReportDestination.Destination_Screen)
            {
                save2Excel = true;
                saveDestinationPath = destinationPath;
            }
            else
            {
                // For any other destination, a non-empty path means saving as one XLS file.
                // Otherwise nothing is saved.
                if (destinationPath != null && destinationPath != string.Empty)
                {
                    saveasFilenames = new string[] { destinationPath } ;
                    saveToXLS = true;
                }
                else
                {
                    saveasFilenames = null;
                }
            }            
            // Construct the report engine parameter print argument
            string templateName = string.Concat(templatePath, style, ".xlt");

            // The results directory needs a trailing separator, so the folder is passed as
            // GetDirectoryName plus a separator character.
            return this.CreateReportNew(
                templateName,                               // Path to templates file
                string.Concat(System.IO.Path.GetDirectoryName(resultsPath),Path.DirectorySeparatorChar),       // Tempory result folder
                save2Excel,                                 // print
                printpreview,                               // print preview
                saveDestinationPath,                        // print path
                saveToXLS,                                  // save2excel
                saveToPDF,                                  // save2pdf
                saveasFilenames,                            // save as filename
                cleanFiles,                                 // cleanup temporary files
                useBlockingCall);                           // uses blocking method
        }

        /// <summary>
        /// Create report
        /// </summary>
        /// <param name="templatePath">Full path to the report template file</param>
        /// <param name="temporaryResultFolder">Misc. Agilent MassHunter use SearchSettings.xml, and internally, the report engine work with data in a temporary folder</param>
        /// <param name="print">True to print the report, false otherwise.</param>
        /// <param name="printPreview">True to display report in print preview, false otherwise.</param>
        /// <param name="printerPath">Newtwork printer path</param>
        /// <param name="saveToXLS">True to save report in Excel format, false otherwise.</param>
        ///<param name="saveToPDF">True to save report in pdf format.</param>
        /// <param name="fileNamesToSave">Zero to many file names for saving</param>
        /// <param name="deleteTemporaryFolder">True to delete the temperoary folder after use. Use this flag to clean up temporary file and folders.</param>
        /// <returns>True if success, false otherwise.</returns>
        public bool CreateReportNew(string templatePath,                    // Full path to the report template file         
                                    string temporaryResultFolder,           // Misc. Agilent MassHunter use SearchSettings.xml, and internally, the report engine work with data in a temporary folder
                                    bool print,                             // True to print the report
                                    bool printPreview,                      // True to display report in print preview
                                    string printerPath,                     // Newtwork printer path
                                    bool saveToXLS,                         // True to save report in Excel format
                                    bool saveToPDF,                         // True to save report in pdf format.
                                    string[] fileNamesToSave,               // Zero to many file names for saving
                                    bool deleteTemporaryFolder,             // True to delete the temperoary folder after use. Use this flag to clean up temporary file and folders.
                                    bool useBlockingCall)                   // Blocking call using STA thread
        {
            bool isSuccess = true;
            // true lets the first attempt be retried.
            return CreateReportAndHandleExceptions(isSuccess, templatePath, temporaryResultFolder, print, printPreview,
                printerPath, saveToXLS, saveToPDF, fileNamesToSave, deleteTemporaryFolder);
        }
		//MAIN-9522 Application Crash while Generatng Quant Report using Multithreading
        private static int s_maxRetries;
        private static int s_retryDelay;

        /// <summary>
        /// Runs one report attempt on a new STA thread and calls itself to retry. A retried
        /// attempt returns the nested attempt's result, so a retry that succeeds gives true. The
        /// error handler must be set, because errors are reported through it.
        /// </summary>
        private bool CreateReportAndHandleExceptions(bool retryAfterExcelException, string templatePath,
                                    string temporaryResultFolder,           // Misc. Agilent MassHunter use SearchSettings.xml, and internally, the report engine work with data in a temporary folder
                                    bool print,                             // True to print the report
                                    bool printPreview,                      // True to display report in print preview
                                    string printerPath,                     // Newtwork printer path
                                    bool saveToXLS,                         // True to save report in Excel format
                                    bool saveToPDF,                         // True to save report in pdf format.
                                    string[] fileNamesToSave,               // Zero to many file names for saving
                                    bool deleteTemporaryFolder,             // True to delete the temperoary folder after use. Use this flag to clean up temporary file and folders.
                                    int retryCount = 0)
        {
            var isSuccess = true;
            var retry = false;
            try
            {
                Trace.WriteLineIf(ts.TraceInfo, "CreateReport method entered");

                // Do not proceed if the object has been cleanup.
                if (Disposed)
                {
                    throw new ObjectDisposedException("ExcelReportEngine has been disposed");
                }

                ExcelObjectHandler excelHandler = null;
                var exceptionRedisplayDialog = false;
                Exception exceptionFromThread = null;

                // OK, the Excel reporting is currently not implemented in a thread-safe manner,
                // so we need to serialize access with profiles.  We are using a mutex to accomplish this

                m_excelLock.WaitOne();
                try
                {
                    Trace.WriteLineIf(ts.TraceInfo, "CreateReport mutex acquired");

                    excelHandler = this.GetExcelObjectHandler();
                    var worker = new ReportingWorkerClass(templatePath, temporaryResultFolder, print, printPreview,
                        printerPath, saveToXLS, saveToPDF, fileNamesToSave, deleteTemporaryFolder, excelHandler);
                    var doWorkInThread = new ThreadStart(worker.DoReport);
                    if (doWorkInThread != null)
                    {
                        var oThread = new Thread(doWorkInThread);
                        if (oThread != null)
                        {
                            oThread.IsBackground = true;
                            // XML report files must be generated in a STA apartment.
                            oThread.SetApartmentState(ApartmentState.STA);
                            oThread.Name = "ReportWorker" + oThread.GetHashCode().ToString(System.Globalization.CultureInfo.CurrentUICulture);
                            oThread.Start();

                            // Wait until thread is done
                            oThread.Join();
                            // Retrieve exception Information 
                            exceptionFromThread = worker.exceptionResult;

                            if (exceptionFromThread != null)
                            {
                                isSuccess = false;
                                //PROJECTS-3941
                                //If exception occurred, throw the dirty excel object added in the excel pool, to avoid the subsequent
                                //checks in the if condition below.
                                //The Dispose method of this class calls the Dispose of the Excel Handler and provides the necessary checks.
                                worker.ExcelHandler.Dispose(); 
                                // A failed handler is disposed and taken out of the pool, so a
                                // retry gets a new Excel instance.
                                m_ExcelObjectList.Remove(worker.ExcelHandler);

                                // Once the limit is reached, the retry is stopped and the error
                                // goes to errHandler.
                                if (retryCount >= s_maxRetries)
                                {
                                    Trace.WriteLine(String.Format("Exceeded maximum number of {0} retries", s_maxRetries));
                                    retryAfterExcelException = false;
                                    exceptionRedisplayDialog = true;
                                }

                                // PROJECTS-1484 - Retry behavior
                                if (retryAfterExcelException)
                                {
                                        // Generating a report will involve opening an Excel spreadsheet and perhaps saving it.  Either of these actions occasionally
                                        // fails, and retrying works most of the time.  If we are in one of these 'transient exception' cases, we perform the retry
                                        Trace.WriteLine("Recovering from " + exceptionFromThread.Message);

                                        // A failure while closing the workbook is treated as
                                        // completed output: it is not retried, no error is
                                        // shown, and the report counts as a success.
                                        if (worker.ReportStage == ReportStage.CloseWorkBook)
                                        {
                                            // PROJECTS-36184 - Ignore exception thrown while Closeworkbook and continue further as normal
                                            Trace.WriteLine("Ignoring exception during closeworkbook" + exceptionFromThread.Message);
                                            exceptionRedisplayDialog = false;
                                            isSuccess = true;
                                        }
                                        else if (worker.ReportStage != ReportStage.Idle)
                                        {
                                            Trace.WriteLine(String.Format("Retrying formatting report (attempt {0}) ...", retryCount + 1));
                                            retry = true;
                                            exceptionRedisplayDialog = false;
                                        }
                                }
                            }
                        }
                    }

                    // The worker is stopped and disposed while the mutex is still held.
                    worker.Kill();
                    worker.Dispose();
                }
                finally
                {
                    Trace.WriteLineIf(ts.TraceInfo, "CreateReport mutex released");
                    m_excelLock.ReleaseMutex();
                }

                if (exceptionRedisplayDialog)
                {
                    // The error is reported after the mutex is released, so the handler can block
                    // without holding up other reports.
                    errHandler(exceptionFromThread);
                }

                if (retry && retryCount < s_maxRetries)
                {
                    // The delay applies only on background threads, so a foreground (UI) thread
                    // never sleeps here.
                    if (s_retryDelay > 0 && Thread.CurrentThread.IsBackground)
                    {
                        Trace.WriteLineIf(ts.TraceInfo,
                            String.Format("Waiting {0} seconds before retrying", s_retryDelay));
                        Thread.Sleep(s_retryDelay * 1000);
                    }
                    // The last allowed attempt runs with retry turned off, so its failure is
                    // reported instead of retried again.
                    var willRetry = retryCount < s_maxRetries - 1;
                    isSuccess = CreateReportAndHandleExceptions(willRetry, templatePath, temporaryResultFolder, print, printPreview,
                        printerPath, saveToXLS, saveToPDF, fileNamesToSave, deleteTemporaryFolder, retryCount + 1);
                }
            }
            catch (Exception eInfo)
            {
                Trace.WriteLineIf(ts.TraceError, "Exception caught");
                isSuccess = false;
                errHandler(eInfo);
            }
            finally
            {
                Trace.WriteLineIf(ts.TraceInfo, "CreateReport method exit");
            }

            return isSuccess;
        }

        public void OpenReport(string resultsPath, ReportDestination destination)
        {
            throw new NotSupportedException(BaseUtilities.GetResourceString("ReportEngine_ThisFuntionIsNoLongerSupported", true));
        }

        /// <summary>
        /// This is a common existing excel engine API being used as CQA and QUAN.
        /// This API gets called directly from outside world to create a report file from the results using excel engines.
        /// Theory of operation :
        /// This API will create a new excel object and add it into the existing excel object pool . Then returns that object for the current invoker.
        /// So it basically expands the excel object pool and return the excel object for the current instance.
        /// All objects in this pool will be deleted when the class is destructed or calls dispose.
        /// But remember until dispose is called , this excel object will be loaded in the memory, who ever uses
        /// excel api will see the care heavy usage of the system.
        /// </summary>
        private ExcelObjectHandler GetExcelObjectHandler()
        {
            Trace.WriteLine(typeof(ExcelReportEngine), "ExcelReportEngine::Function GetExcelObjectHandler Entered");
            try
            {
                // Returns null after disposal. The caller then builds a worker with a null
                // handler.
                if (m_Disposed) return null;
                lock (this)
                {
                    bool excelObjectFound = false;
                    ExcelObjectHandler excelObject = null;
                    // Polls every 3 seconds until a handler is free or the pool has room, with no
                    // timeout. It polls while holding the instance lock, so Dispose and other
                    // callers on this instance wait too.
                    while (false == excelObjectFound)
                    {
                        //find in the existing pool.
                        if (null != m_ExcelObjectList)
                        {
                            int excelCount = m_ExcelObjectList.Count;
                            bool found = false;
                            if (excelCount >= 0)
                            {
                                for (int index = 0; index < excelCount; index++)
                                {
                                    excelObject = m_ExcelObjectList[index];
                                    if (false == excelObject.ObjectInUse)
                                    {
                                        found = true;
                                        excelObjectFound = true;
                                        break;
                                    }
                                }
                                // A new handler is created only when none is free and the pool is
                                // below ObjectPoolSize.
                                if ((false == found) && (excelCount < m_ObjectPoolSize))
                                {
                                    excelObject = new ExcelObjectHandler();
                                    lock (m_ExcelObjectList)
                                    {
                                        m_ExcelObjectList.Add(excelObject);
                                        excelObjectFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!excelObjectFound)
                            Thread.Sleep(3000);
                    }
                    // The handler is marked in use while still under the lock, so two callers
                    // never get the same one.
                    if (excelObject != null) excelObject.ObjectInUse = true;

                    return excelObject;
                }
            }
            catch
            {
                Trace.WriteLine(typeof(ExcelReportEngine), "ExcelReportEngine::Function GetExcelObjectHandler: Got Exception");
                throw;
            }
            finally
            {
                Trace.WriteLine(typeof(ExcelReportEngine), "ExcelReportEngine::Function GetExcelObjectHandler Exit");
            }
        }
 
    }
}
