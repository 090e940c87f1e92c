namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Stage of the reporting process
    /// </summary>
    internal enum ReportStage
    {
        /// <summary>
        /// Recorded by DoReport before each step, so after a failure it names the step that threw.
        /// </summary>
        Idle = 0,
        OpenWorkbook = 1,
        ProcessReport = 2,
        SaveReport = 3,
        ShowReport = 4,
        /// <summary>
        /// Last stage, set just before the workbook is closed.
        /// </summary>
        CloseWorkBook = 5,
    }
}
