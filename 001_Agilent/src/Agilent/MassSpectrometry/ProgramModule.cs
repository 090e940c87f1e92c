namespace Agilent.MassSpectrometry
{
    /// <summary>
    /// The program module that a user message comes from.
    /// </summary>
    public enum ProgramModule
    {
        Query = 0,
        ReportingModuleId = 1,
    }
}
