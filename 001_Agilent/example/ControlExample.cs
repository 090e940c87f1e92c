/*
 * Two pairs of sets go to the control as original and current: template selections, each built
 * afresh over the Templates folder so original and current are separate objects that start with
 * equal values, and a reporting-type pair that starts at the Grid engine. The work runs on its own
 * STA thread that the caller waits on. The closing handler reads the current objects the control
 * edited, so what it prints is whatever the user left in them.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis;

namespace ReportExample
{
    /// <summary>
    /// "control" mode: does a host's part for the report template selection control. It hands the
    /// control an original and a current set built on Templates/ beside the program, shows it in a
    /// window with Reset and Default buttons, and prints the current values when the window closes.
    /// </summary>
    internal static class ControlExample
    {
        internal static void Run()
        {
            // The Browse button's folder dialog needs a single-threaded apartment.
            Thread uiThread = new Thread(ShowSettings);
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            // Join blocks the caller until the window has closed and its values are printed, so
            // Main writes Done. only after them.
            uiThread.Join();
        }

        private static void ShowSettings()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
            // Kept in a local, not read back from the control, so the FormClosed handler prints
            // from the very object handed in as the current set.
            PSetReportTemplateSelection current = BuildSelection(folder);
            PSetReportingType currentType = new PSetReportingType();

            ReportTemplateSelectionControl control = new ReportTemplateSelectionControl();
            IParamControl paramControl = control;
            paramControl.ParameterSets = new[]
            {
                new PSetReferences { OriginalPSet = BuildSelection(folder), CurrentPSet = current },
                new PSetReferences { OriginalPSet = new PSetReportingType(), CurrentPSet = currentType },
            };

            // Placed 8 pixels under the control, with Default 8 pixels to the right of Reset.
            Button reset = new Button { Text = "Reset", Left = control.Left, Top = control.Bottom + 8 };
            Button defaults = new Button { Text = "Default", Left = reset.Right + 8, Top = reset.Top };
            reset.Click += delegate { paramControl.Reset(); };
            defaults.Click += delegate { paramControl.Default(); };

            // GrowAndShrink sizes the form to fit the control and both buttons.
            Form form = new Form { Text = "Report template settings", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            form.Controls.AddRange(new Control[] { control, reset, defaults });
            form.FormClosed += delegate
            {
                Console.WriteLine("Engine: " + currentType.Engine);
                Console.WriteLine("Template folder: " + current.ReportTemplateFolderPath);
                Console.WriteLine("Analysis report template: " + current.AnalysisReportTemplate + " (XSL: " + current.AnalysisReportTemplateXSL + ")");
                Console.WriteLine("Compound report template: " + current.CompoundReportTemplate + " (XSL: " + current.CompoundReportTemplateXSL + ")");
                Console.WriteLine("Method report template: " + current.DAMethodReportTemplate + " (XSL: " + current.DAMethodReportTemplateXSL + ")");
                Console.WriteLine("Acquisition method template: " + current.AcqMethodReportTemplate);
                // Changed is the negation of AreParameterSetsEqual, so it reads false when every
                // current set still equals its original.
                Console.WriteLine("Changed: " + !paramControl.AreParameterSetsEqual() + ", valid: " + paramControl.IsCurrentSetValid());
            };
            Application.Run(form);
        }

        /// <summary>
        /// The templates the host knows, and its saved choice of each.
        /// </summary>
        private static PSetReportTemplateSelection BuildSelection(string folder)
        {
            PSetReportTemplateSelection selection = new PSetReportTemplateSelection(new PSetAvailableReportTemplates(folder, new[]
            {
                new ReportTemplateDefinition("Summary", ReportStyleType.AnalysisLegacy),
                new ReportTemplateDefinition("Batch", ReportStyleType.AnalysisLegacy),
                new ReportTemplateDefinition("Compound", ReportStyleType.QualitativeCompound),
                new ReportTemplateDefinition("Method", ReportStyleType.Qualitative),
            }));
            // The chained assignment gives the plain and the XSL entry the same name, without
            // extension; AcqMethod below has no XSL entry.
            selection.AnalysisReportTemplate = selection.AnalysisReportTemplateXSL = "Summary";
            selection.CompoundReportTemplate = selection.CompoundReportTemplateXSL = "Compound";
            selection.DAMethodReportTemplate = selection.DAMethodReportTemplateXSL = "Method";
            selection.AcqMethodReportTemplate = "AcqMethod";
            return selection;
        }
    }
}
