/*
 * Reads a mode word and its arguments from the command line and either turns them into options for
 * Generate or runs the control example. The result maps to an exit code: 0 on success, 1 when the
 * report library throws its application exception, 2 for a mode or argument count that fits no
 * case. Generate stages a private copy of the sample data in a temp folder for each run.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry;
using Agilent.MassSpectrometry.DataAnalysis;

namespace ReportExample
{
    /// <summary>
    /// The report library's example: runs XSLReportEngine.GenerateReport on the sample report
    /// (Sample/Report.xml through Sample/Sample.xslt, page settings in Sample/Sample.xml).
    /// </summary>
    internal static class Program
    {
        private const string Usage =
            "usage: ReportExample transform <html path>\n" +
            "       ReportExample pdf [--a4] [--landscape] <export path>...\n" +
            "       ReportExample preview\n" +
            "       ReportExample print <printer name | \"<Default>\">\n" +
            "       ReportExample control";

        private static int Main(string[] args)
        {
            // No arguments give an empty mode, which reaches the default case and prints the
            // usage.
            string mode = args.Length > 0 ? args[0] : string.Empty;
            string[] rest = args.Skip(1).ToArray();
            try
            {
                switch (mode)
                {
                    case "transform" when rest.Length == 1:
                        Generate(transformOutputPath: rest[0]);
                        break;
                    // Any argument starting with -- counts as a flag and is dropped from the file
                    // list; for example pdf --a4 out.pdf saves out.pdf on A4 in portrait, while
                    // pdf --a4 alone shows the usage.
                    case "pdf" when rest.Any(a => !a.StartsWith("--")):
                        Generate(filesToSave: rest.Where(a => !a.StartsWith("--")).ToArray(),
                            pageSize: rest.Contains("--a4") ? ReportPageSize.A4 : ReportPageSize.Letter,
                            landscape: rest.Contains("--landscape"));
                        break;
                    case "preview":
                        Generate(preview: true);
                        break;
                    // The name is passed on as given, including the literal <Default> text.
                    case "print" when rest.Length == 1:
                        Generate(printer: rest[0]);
                        break;
                    case "control":
                        ControlExample.Run();
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
            catch (MSDAApplicationException ex)
            {
                Console.Error.WriteLine(ex.Message);
                // The inner message is added only when the outer one does not already contain it,
                // so it is not printed twice.
                if (ex.InnerException != null && !ex.Message.Contains(ex.InnerException.Message))
                {
                    Console.Error.WriteLine("  " + ex.InnerException.Message);
                }
                return 1;
            }
            Console.WriteLine("Done.");
            return 0;
        }

        /// <summary>
        /// Copies the sample Report.xml into a new temp folder and generates the report from it;
        /// the engine deletes the folder when done.
        /// </summary>
        private static void Generate(string transformOutputPath = null, string[] filesToSave = null,
            ReportPageSize pageSize = ReportPageSize.Letter, bool landscape = false, bool preview = false, string printer = null)
        {
            string sampleFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample");
            // The N format writes the Guid as 32 hex digits without hyphens, giving each run its
            // own folder name.
            string tempFolder = Path.Combine(Path.GetTempPath(), "ReportExample-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempFolder);
            // Only Report.xml is copied; the XSLT is read straight from the Sample folder.
            File.Copy(Path.Combine(sampleFolder, "Report.xml"), Path.Combine(tempFolder, "Report.xml"));

            XSLReportEngine.GenerateReport(tempFolder, Path.Combine(sampleFolder, "Sample.xslt"),
                filesToSave ?? new string[0], transformOutputPath != null, transformOutputPath,
                printer != null, preview, printer, true, landscape, pageSize, false, false);
        }
    }
}
