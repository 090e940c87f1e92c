/*
 * Exercises the report engine end to end. Each test builds its own folder under the temp directory
 * with a Report.xml, runs XSLReportEngine with the T.xslt template from the Data folder beside the
 * test assembly, and checks the files, PDF text or exception message it produces. PDF text is read
 * by running pdftotext in layout mode, so those tests need that program on PATH. The preview and
 * print tests put shell scripts on PATH or in the registry in place of the viewer and reader. They
 * change process-wide environment variables, which stay changed for any later test in the same
 * process. UserMessage and PageSettings are also tested directly, for message texts and for
 * page-setting parsing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.MassSpectrometry;
using Agilent.MassSpectrometry.DataAnalysis;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using Xunit;

namespace ReportEngine.Tests
{
    /// <summary>
    /// Tests leave their temp folders behind; only the folder handed to GenerateReport is expected
    /// to be gone afterward, as the Directory.Exists assertions check.
    /// </summary>
    public class ReportEngineTests
    {
        /// <summary>
        /// Resolved from the test run's base directory, so the template, with its T.xml settings
        /// beside it that HeaderOrFooterIsLeftOutOnRequest reads, must be copied to the output's
        /// Data subfolder.
        /// </summary>
        private static readonly string Template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "T.xslt");

        // A new temp folder holding a Report.xml with the given number of rows.
        private static string NewReport(int rows = 3)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ret-" + Guid.NewGuid().ToString("N"))).FullName;
            // A GUID in the folder name keeps folders from separate tests apart; with rows 3 the
            // file is <R><C>row 1</C><C>row 2</C><C>row 3</C></R>.
            File.WriteAllText(Path.Combine(folder, "Report.xml"),
                "<R>" + string.Concat(Enumerable.Range(1, rows).Select(i => "<C>row " + i + "</C>")) + "</R>");
            return folder;
        }

        private static void Generate(string temp, string[] exports = null, string htmlPath = null,
            string printer = null, bool preview = false, string template = null)
        {
            // The HTML export flag is set whenever a path is given and the print flag whenever a
            // printer name is given; the trailing arguments are the same for every test.
            XSLReportEngine.GenerateReport(temp, template ?? Template, exports ?? new string[0], htmlPath != null, htmlPath,
                printer != null, preview, printer, true, false, ReportPageSize.Letter, false, false);
        }

        private static string Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read to its end before WaitForExit, so a long output cannot fill the
                // pipe and leave the child blocked.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string PdfText(string pdfPath)
        {
            // The trailing dash sends the text to standard output, which Run returns; the path is
            // quoted in case it holds spaces.
            return Run("pdftotext", "-layout \"" + pdfPath + "\" -");
        }

        // Converts a small HTML page with the page settings given, which sit beside a copy of the template.
        private static string ConvertWithSettings(string settingsXml, bool forceLandscape = false,
            ReportPageSize size = ReportPageSize.Letter, bool excludeHeader = false, bool excludeFooter = false)
        {
            string folder = NewReport();
            string template = Path.Combine(folder, "t.xslt");
            File.Copy(Template, template);
            // Written as t.xml beside the t.xslt copy, so the conversion picks these page settings
            // up as the template's own.
            File.WriteAllText(Path.Combine(folder, "t.xml"), settingsXml);
            // Written as UTF-16 with a byte-order mark, so reading the HTML is exercised with a
            // file that is not UTF-8.
            File.WriteAllText(Path.Combine(folder, "in.html"), "<html><body><p>Body text</p></body></html>", Encoding.Unicode);
            string pdf = Path.Combine(folder, "out.pdf");
            XSLReportEngine.ConvertHTMLToPDF(Path.Combine(folder, "in.html"), folder, template, pdf,
                forceLandscape, size, excludeHeader, excludeFooter);
            return pdf;
        }

        private static PageSettings ReadSettings(string xml)
        {
            // A fresh folder per call, so each read sees only its own file.
            string path = Path.Combine(NewReport(), "s.xml");
            File.WriteAllText(path, xml);
            PageSettings settings = new PageSettings();
            settings.Read(path);
            return settings;
        }

        [Fact]
        public void TransformOnlyWritesTheHtmlCreatingItsFolder()
        {
            string temp = NewReport();
            // Neither subfolder exists yet, so the test checks that the engine creates the whole
            // folder chain.
            string target = Path.Combine(NewReport(), "new", "sub", "out.html");
            Generate(temp, htmlPath: target);
            string text = File.ReadAllText(target);
            Assert.Contains("Body Title", text);
            Assert.Contains("row 3", text);
            Assert.False(Directory.Exists(temp));
        }

        [Fact]
        public void PdfIsCopiedToEveryExportPathWithHeaderAndFooter()
        {
            // Forty rows spill onto a second page, so the footer's Page 2 of 2 can be checked.
            string temp = NewReport(rows: 40);
            string outFolder = NewReport();
            Generate(temp, exports: new[] { Path.Combine(outFolder, "a.txt"), Path.Combine(outFolder, "b.pdf") });

            Assert.False(Directory.Exists(temp));
            Assert.True(File.Exists(Path.Combine(outFolder, "b.pdf")));
            // a.pdf is read though a.txt was asked for: the export path's extension is replaced by
            // .pdf, while b.pdf is written as given.
            string text = PdfText(Path.Combine(outFolder, "a.pdf"));
            foreach (string expected in new[] { "Body Title", "row 40", "Head Title", "Head Extra", "Foot note",
                "Page 1 of 2", "Page 2 of 2", "Printed " + DateTime.Now.ToString("yyyy-MM-dd") })
            {
                Assert.Contains(expected, text);
            }
        }

        [Fact]
        public void PreviewOpensTheDefaultViewerAndWaitsForIt()
        {
            // A stand-in default viewer first on PATH: it keeps a copy of the PDF a second after it starts.
            string folder = NewReport();
            // The script sleeps a second, then copies its first argument, the PDF path, to
            // seen.pdf beside itself; the file exists by the assertion only if Generate waited for
            // the viewer to exit.
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\nsleep 1\ncp \"$1\" \"$(dirname \"$0\")/seen.pdf\"\n");
            Run("chmod", "+x \"" + Path.Combine(folder, "xdg-open") + "\"");
            // The colon separator makes this a Unix-style PATH.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));

            string temp = NewReport();
            Generate(temp, preview: true);

            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(folder, "seen.pdf")));
        }

        [Fact]
        public void PrintHandsThePdfToTheRegisteredReader()
        {
            // Mono keeps the registry in files: point it, before its first use here, at an empty one.
            string folder = NewReport();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));

            string temp = NewReport();
            // With no reader registered, printing fails with the missing-reader message before
            // anything is run.
            MSDAApplicationException missing = Assert.Throws<MSDAApplicationException>(() => Generate(temp, printer: "Lab"));
            Assert.Contains("Adobe Reader is not installed", missing.Message);

            string reader = Path.Combine(folder, "reader");
            // The script writes each argument on its own line to reader.args and copies its fifth
            // argument, the PDF path, to reader.pdf.
            File.WriteAllText(reader, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\ncp \"$5\" \"$0.pdf\"\n");
            Run("chmod", "+x \"" + reader + "\"");
            // An empty value name sets the key's default value, which is where the reader
            // program's path is looked up.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe", "", reader);

            temp = NewReport();
            Generate(temp, printer: "Lab \"2\"");
            // Expected arguments are the four switches, the Report.pdf inside the temp folder, and
            // the printer name with its quote characters gone, so Lab "2" arrives as Lab 2.
            Assert.Equal(new[] { "/n", "/h", "/s", "/t", Path.Combine(temp, "Report.pdf"), "Lab 2" }, File.ReadAllLines(reader + ".args"));
            Assert.StartsWith("%PDF", File.ReadAllText(reader + ".pdf"));
        }

        [Theory]
        [InlineData("<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:variable name='AgilentReportType' select='Cpd'/><xsl:variable name='AgilentReportSubType' select='Sum'/></xsl:stylesheet>", "Cpd", "Sum")]
        [InlineData("<x:stylesheet version='1.0' xmlns:x='http://www.w3.org/1999/XSL/Transform'><x:variable name='AgilentReportType' select='Cpd'/></x:stylesheet>", "Cpd", "")]
        [InlineData("<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:variable name='AgilentReportSubType' select='Sum'/></xsl:stylesheet>", "", "")]
        public void TemplateTypeIsReadFromTheStylesheetVariables(string xslt, string type, string subType)
        {
            string path = Path.Combine(NewReport(), "t.xslt");
            File.WriteAllText(path, xslt);
            string readSubType;
            Assert.Equal(type, XSLReportEngine.GetXSLTemplateType(path, out readSubType));
            Assert.Equal(subType, readSubType);
        }

        [Theory]
        [InlineData(ReportingError.TransformNotSuccessful_0, "The report transformation was not successful: a")]
        [InlineData(ReportingError.XsltExceptionTransform_0_1, "The report template could not be applied (a): b")]
        [InlineData(ReportingError.AdobeReaderMissing, "Adobe Reader is not installed. It is needed to print the report.")]
        [InlineData(ReportingError.TransformOutputFolderNotCreated_0, "The transform output folder could not be created: a")]
        public void ErrorMessageIsTheErrorsTextWithItsArguments(ReportingError error, string expected)
        {
            // a and b fill placeholders {0} and {1}; a text with fewer placeholders ignores the
            // extra arguments, as the missing-reader case shows.
            Exception inner = new Exception();
            MSDAApplicationException ex = new MSDAApplicationException(new UserMessage(ProgramModule.ReportingModuleId, error, "a", "b"), inner);
            Assert.Equal(expected, ex.Message);
            Assert.Same(inner, ex.InnerException);
        }

        [Fact]
        public void EveryReportingErrorHasItsOwnText()
        {
            // Unspecified is left out; for any other value, a Text equal to the value's name means
            // UserMessage found no attribute or resource string and fell back to the name.
            foreach (ReportingError error in Enum.GetValues(typeof(ReportingError)).Cast<ReportingError>().Where(e => e != ReportingError.Unspecified))
            {
                Assert.NotEqual(error.ToString(), new UserMessage(ProgramModule.ReportingModuleId, error, "a", "b").Text);
            }
        }

        [Theory]
        [InlineData("report.html", null, "The transform output path is not valid: report.html")]
        [InlineData("{file}/sub/out.html", null, "The transform output folder could not be created: {file}/sub")]
        [InlineData(null, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:bad/></xsl:stylesheet>", "The report template could not be applied (")]
        [InlineData(null, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'/>", "Exporting the report to PDF was not successful.")]
        public void FailingStepsGiveTheirErrorTexts(string htmlPath, string xslt, string expectedStart)
        {
            string temp = NewReport();
            string file = Path.Combine(NewReport(), "Report.xml");
            string template = null;
            if (xslt != null)
            {
                // The template has no page settings file beside it.
                template = Path.Combine(NewReport(), "bad.xslt");
                File.WriteAllText(template, xslt);
            }
            MSDAApplicationException ex = Assert.Throws<MSDAApplicationException>(() =>
                Generate(temp, exports: new[] { Path.Combine(temp, "x.pdf") }, htmlPath: htmlPath?.Replace("{file}", file), template: template));
            Assert.StartsWith(expectedStart.Replace("{file}", file), ex.Message);
            // Even when a step fails, the temp report folder is removed.
            Assert.False(Directory.Exists(temp));
        }

        [Fact]
        public void PageSettingsDefaults()
        {
            PageSettings settings = ReadSettings("<Page/>");
            // 54 points is three quarters of an inch, and 612 by 792 points is US Letter.
            Assert.Equal(new[] { 54f, 54f, 54f, 54f }, new[] { settings.LeftMargin, settings.RightMargin, settings.TopMargin, settings.BottomMargin });
            Assert.Equal(new[] { 612f, 792f }, new[] { settings.PageSize.Width, settings.PageSize.Height });
            Assert.False(settings.Landscape);
            Assert.Equal("", settings.HeaderTitleText);
            Assert.Null(settings.HeaderImage);
            Assert.Equal(Element.ALIGN_CENTER, settings.HeaderTitleAlignment);
            Assert.Equal(Element.ALIGN_RIGHT, settings.HeaderAdditionalTextAlignment);
            Assert.False(settings.UseHeaderLine);
            Assert.True(settings.UseFooterLine);
            Assert.True(settings.UseFooterTotalPages);
            // The page format and the separate total format together give texts like Page 1 of 2,
            // as in the export test.
            Assert.Equal("Page {0} of ", settings.FooterPageFormat);
            Assert.Equal("{0}", settings.FooterTotalPageFormat);
            // The default fonts need the tahoma font files installed.
            Assert.Contains("Tahoma", settings.HeaderTitleFont.BaseFont.PostscriptFontName);
            Assert.Equal(10f, settings.HeaderTitleFont.Size);
        }

        [Fact]
        public void PageSettingsParsing()
        {
            PageSettings settings = ReadSettings(
                "<Page><Size>A4</Size><Orientation>Landscape</Orientation>" +
                "<Margins><Left>10</Left><Right>20</Right><Top>30</Top><Bottom>x</Bottom></Margins>" +
                "<Header><Title><Text>T</Text><Font size='14' style='Bold'/><Alignment>Right</Alignment></Title><HorizontalLine>yes</HorizontalLine></Header>" +
                "<Footer><PageNumber><Format/><ShowTotalPages>no</ShowTotalPages></PageNumber><HorizontalLine>Yes</HorizontalLine></Footer></Page>");
            // A4 is 595 by 842 points; Landscape is only recorded as a flag here, and the size is
            // not turned.
            Assert.Equal(new[] { 595f, 842f }, new[] { settings.PageSize.Width, settings.PageSize.Height });
            Assert.True(settings.Landscape);
            // x is not a number, so Bottom keeps the default 54.
            Assert.Equal(new[] { 10f, 20f, 30f, 54f }, new[] { settings.LeftMargin, settings.RightMargin, settings.TopMargin, settings.BottomMargin });
            Assert.Equal("T", settings.HeaderTitleText);
            Assert.Equal(14f, settings.HeaderTitleFont.Size);
            Assert.Contains("Bold", settings.HeaderTitleFont.BaseFont.PostscriptFontName);
            Assert.Equal(Element.ALIGN_RIGHT, settings.HeaderTitleAlignment);
            // yes and Yes both turn a line on; an empty Format element gives an empty page format
            // rather than the default.
            Assert.True(settings.UseHeaderLine);
            Assert.Equal("", settings.FooterPageFormat);
            Assert.False(settings.UseFooterTotalPages);
            Assert.True(settings.UseFooterLine);

            // Names are case-sensitive: these fall back to the defaults.
            settings = ReadSettings("<Page><Size>a4</Size><Orientation>landscape</Orientation></Page>");
            Assert.Equal(612f, settings.PageSize.Width);
            Assert.False(settings.Landscape);
        }

        [Theory]
        [InlineData("A4", "Portrait", ReportPageSize.Letter, false, 612, 792)]
        [InlineData("Letter", "Portrait", ReportPageSize.A4, false, 595, 842)]
        [InlineData("Letter", "Landscape", ReportPageSize.A4, false, 842, 595)]
        [InlineData("A4", "Portrait", ReportPageSize.Letter, true, 792, 612)]
        public void PageSizeOverrideWinsAndLandscapeTurnsThePage(string size, string orientation, ReportPageSize pageSize, bool forceLandscape, float width, float height)
        {
            string pdf = ConvertWithSettings("<Page><Size>" + size + "</Size><Orientation>" + orientation + "</Orientation></Page>", forceLandscape, pageSize);
            Rectangle page = new PdfReader(pdf).GetPageSizeWithRotation(1);
            Assert.Equal(new[] { width, height }, new[] { page.Width, page.Height });
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void HeaderOrFooterIsLeftOutOnRequest(bool excludeHeader, bool excludeFooter)
        {
            // The template's own settings hold the header title and footer note looked for below.
            string settings = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Template), "T.xml"));
            string text = PdfText(ConvertWithSettings(settings, excludeHeader: excludeHeader, excludeFooter: excludeFooter));
            Assert.Contains("Body text", text);
            Assert.Equal(!excludeHeader, text.Contains("Head Title"));
            Assert.Equal(!excludeFooter, text.Contains("Page 1 of 1"));
            Assert.Equal(!excludeFooter, text.Contains("Foot note"));
        }
    }
}
