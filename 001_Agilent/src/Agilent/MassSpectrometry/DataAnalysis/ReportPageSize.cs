namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Page size of a PDF report; it overrides the size in the page settings file.
    /// </summary>
    public enum ReportPageSize
    {
        Letter = 0,
        A4 = 1,
    }
}
