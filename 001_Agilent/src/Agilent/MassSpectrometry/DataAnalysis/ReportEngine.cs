using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;
using Agilent.MassSpectrometry;
using Agilent.MassSpectrometry.DataAnalysis.Properties;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.tool.xml;
using iTextSharp.tool.xml.html;
using iTextSharp.tool.xml.pipeline.css;
using iTextSharp.tool.xml.pipeline.end;
using iTextSharp.tool.xml.pipeline.html;
using iTextSharp.tool.xml.parser;
using Rectangle = iTextSharp.text.Rectangle;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Turns the report XML into HTML through an XSL template, and then the HTML into a PDF that is
    /// copied to export paths, previewed or printed.
    /// </summary>
    public static class XSLReportEngine
    {
        // Use the same delegate signature for GenerateReport
        // so we can call it asynchronously (either on a new thread
        // or in a web service
        public delegate void GenerateReportDelegate (string tempFolder, string templatePath, 
            string[] filesToSave, bool transformOnly, string transformOutputPath, bool print, 
            bool printPreview, string printerPath, bool deleteTempFolderWhenDone,
            bool forceLandscapeOrientation, ReportPageSize pageSizeOverride, bool excludeHeader, bool excludeFooter); 

        private static readonly TraceSwitch ts = new TraceSwitch("XSLReportEngine", "Trace for XSL Report Engine");
        public const string ReportTypeName = "AgilentReportType";
        public const string ReportSubTypeName = "AgilentReportSubType";

        // Maximum time in milliseconds to wait for the Acrobat Reader process
        // to exit after sending it a print command
        private const int AcrobatWaitTime = 10000; // ms

        // Generate the HTML report either for preview or export internally
        // calling it from other assemblies is not supported anymore.
        //
        // parameters:
        //   templatePath - Path to the xsl template
        //   tempFolder - folder holding Report.xml, in which the temporary
        //   reporting files are created; it is deleted when the routine
        //   completes if deleteTempFolderWhenDone is set.

        public static void GenerateReport (string tempFolder, string templatePath, 
            string[] filesToSave, bool transformOnly, string transformOutputPath, 
            bool print, bool printPreview, string printerPath, bool deleteTempFolderWhenDone,
            bool forceLandscapeOrientation, ReportPageSize pageSizeOverride, bool excludeHeader, bool excludeFooter)
        {
            // The finally block removes the temp folder when asked, even when a step throws, so a
            // failed run does not leave temporary files behind.
            try
            {
                // Process the report data through the XSL transformation
                string reportHTMLPath;
                try
                {
                    // In transform-only mode the HTML is written to the caller's path, and its
                    // folder is created if needed. No PDF is made, and nothing is printed.
                    if (transformOnly)
                        {
                        string transformOutputFolder;
                        try
                        {
                            transformOutputFolder = Path.GetDirectoryName(transformOutputPath);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLineIf(ts.TraceError, "Invalid output folder for transform: " + ex.Message);
                            UserMessage message = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.TransformOutputFolderInvalid_0, transformOutputPath);
                            throw new MSDAApplicationException(message, ex);
                        }

                        // GetDirectoryName returns null or empty for a root or a bare file name.
                        // Such a path is rejected before anything is written.
                        if (string.IsNullOrEmpty(transformOutputFolder))
                        {
                            UserMessage message = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.TransformOutputFolderInvalid_0, transformOutputPath);
                            throw new MSDAApplicationException(message);
                        } 

                        if (!Directory.Exists(transformOutputFolder))
                        {
                            try
                            {
                                Directory.CreateDirectory(transformOutputFolder);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLineIf(ts.TraceError, "Couldn't create output folder for transform: " + ex.Message);
                                UserMessage message = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.TransformOutputFolderNotCreated_0, transformOutputFolder);
                                throw new MSDAApplicationException(message, ex);
                            }
                        }
                        reportHTMLPath = transformOutputPath;
                    }
                    else
                    {
                    reportHTMLPath = Path.Combine( tempFolder, @"Report.html" );
                    }

                    // Perform the transform into the output file
                    string reportXMLPath = Path.Combine( tempFolder, @"Report.xml" );
                    TransformXML(reportXMLPath, templatePath, reportHTMLPath );
                }
                catch (MSDAApplicationException)
                {
                    throw;
                }
                catch (XsltException ex)
                {
                    UserMessage msg = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.XsltExceptionTransform_0_1, ex.SourceUri, ex.Message);
                    throw new MSDAApplicationException(msg, ex);
                }
                catch (Exception ex)
                {
                    UserMessage msg = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.TransformNotSuccessful_0, ex.Message);
                    throw new MSDAApplicationException(msg, ex);
                }

				// Convert HTML to PDF
                string pdfPath = string.Empty;

                try
                {
                    if (!transformOnly)
                    {
                        // The PDF is only built when something uses it: an export, printing or
                        // preview.
                        if ((filesToSave.Length > 0) || print || printPreview)
                        {
                            pdfPath = Path.Combine(tempFolder, "Report.pdf");
                            ConvertHTMLToPDF(
                                reportHTMLPath, tempFolder, templatePath, pdfPath, 
                                forceLandscapeOrientation, pageSizeOverride, excludeHeader, excludeFooter);

                            // Replicate the pdf file into all the export files, replacing any existing files
                            foreach (string filename in filesToSave)
                            {
                                // Each export target keeps its folder and base name but always
                                // gets a .pdf extension. For example, C:\out\run.txt becomes
                                // C:\out\run.pdf, and an existing file there is overwritten.
                                string exportPdfPath = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + ".pdf");
                                File.Copy(pdfPath, exportPdfPath, true);
                            }
                        }
                    }
                }
                catch (XmlException ex)
                {
                    UserMessage msg = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.XmlExceptionExportPDF_0_1, ex.SourceUri, ex.Message);
                    throw new MSDAApplicationException(msg, ex);
                }
                catch (Exception ex)
                {
                    UserMessage msg = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.ExportToPDFNotSuccessful, ex.Message);
                    throw new MSDAApplicationException(msg, ex);
                }

                // Send the resulting PDF to printer or display
                try
                {
                    if (!transformOnly)
                    {
                        if (print || printPreview)
                        {
                            // pdfPath is set above whenever print or preview is requested, so it
                            // is never empty here.
                            PrintPDF(pdfPath, print, printPreview, printerPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    UserMessage msg = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.PrintPDFNotSuccessful_0, ex.Message);
                    throw new MSDAApplicationException(msg, ex);
                }
            }
            finally
            {
                if (deleteTempFolderWhenDone)
                {
                    try
                    {
                    // Cleanup temporary directory
                        if (Directory.Exists(tempFolder))
                        {
                            Directory.Delete(tempFolder, true);
                        }
                    }
                    catch
                    {
                        // Dont worry if the temp directory is not deleted
                    }
                }
            }
        }


        /// <summary>
        /// Send the PDF to either print or preview, or both
        /// </summary>
        /// <param name="pdfPath">Path to the pdf file to print</param>
        /// <param name="print">True to print the pdf</param>
        /// <param name="printPreview">True to show a print preview of the pdf</param>
        /// <param name="printerPath">Name of the printer to print on (if printing)</param>
        public static void PrintPDF(string pdfPath, bool print, bool printPreview, string printerPath)
        {
            // If printing a preview, launch Acrobat with the pdf
            if (printPreview)
            {
                // Create a process to open the pdf file with the default PDF viewer
                Process process = new Process();
                process.StartInfo.FileName = pdfPath;
                process.StartInfo.UseShellExecute = true;
                // Mono's shell execute does not hand a document to its viewer; there xdg-open opens
                // it with the default viewer.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    process.StartInfo.FileName = "xdg-open";
                    process.StartInfo.Arguments = "\"" + pdfPath + "\"";
                }

                // Start our viewer as a child process so we can wait for it to exit
                ManualResetEvent exitEvent = new ManualResetEvent(false);
                process.EnableRaisingEvents = true;
                process.Exited += (sender, args) => exitEvent.Set();

                // Now start it up and wait for it to exit. This blocks the calling thread with no
                // timeout until the viewer process exits, so the temp PDF is not deleted while it
                // is still open. When a running viewer takes the file, no process is started and
                // there is nothing to wait for.
                if (process.Start())
                {
                    exitEvent.WaitOne();
                }
            }
            else if (print)
            {
                // Make sure Acrobat is installed so we know where to find it
                if (!PDFPrintUtils.IsAdobeReaderInstalled())
                {
                    UserMessage message = new UserMessage(ProgramModule.ReportingModuleId, ReportingError.AdobeReaderMissing);
                    throw new MSDAApplicationException(message);
                }

                // Determine the printer name to send to Acrobat
                string printer = printerPath;
                // "<Default>" is a marker value that is swapped for the system default printer. If
                // no default can be found, the marker itself is passed on.
                if (printerPath.Equals("<Default>", StringComparison.InvariantCulture))
                {
                    string defaultPrinterName = NativeMethods.GetDefaultPrinterName();
                    if (!string.IsNullOrEmpty(defaultPrinterName))
                    {
                        printer = defaultPrinterName;
                    }
                }

                // Determine the path to Acrobat
                string exePath = PDFPrintUtils.AdobeReaderInstallPath;
                Process acroBat = new Process();
                acroBat.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                acroBat.StartInfo.Verb = "PrintTo";
                acroBat.StartInfo.FileName = exePath;
                // Quotes are removed from both values so they cannot end the quoted arguments
                // early. Null values become empty strings.
                acroBat.StartInfo.Arguments = String.Format("/n /h /s /t \"{0}\" \"{1}\"",
                    (pdfPath ?? string.Empty).Replace("\"", string.Empty),
                    (printer ?? string.Empty).Replace("\"", string.Empty));
                acroBat.StartInfo.UseShellExecute = false;

                // Start our viewer as a child process so we can wait for it to exit
                ManualResetEvent exitEvent = new ManualResetEvent(false);
                acroBat.EnableRaisingEvents = true;
                acroBat.Exited += (sender, args) => exitEvent.Set();
                acroBat.Start();

                // Poke it and see if it's there. Next we'll wait for it to exit. That is: for it to finish printing. 
                NativeMethods.MinimizeWindow(acroBat.MainWindowHandle);

                // If Acrobat hasn't exited already, wait for it so it can finish printing
                exitEvent.WaitOne(AcrobatWaitTime);

                // If it still hasn't exited (weird, stuck, etc), kill it
                if (!acroBat.HasExited)
                {
                    try
                    {
                        // Can't use acroBat since it holds references that crash the app
                        Process attachedProcess = Process.GetProcessById(acroBat.Id);
                        attachedProcess.Kill();
                    }
                    catch
                    {
                        // We'll just ignore the error if we couldn't kill it
                    }
                }

                // The wait event is left to its finalizer: a reader killed above can still raise
                // Exited, which sets it.
                acroBat.Dispose();
            }
        }

        // Perform the transformation on the xml report data
        public static void TransformXML(string reportXMLPath, string xsltPath, string outputPath)
        {
            try
            {
                // Specify any arguments passed to the stylesheet
                XsltArgumentList args = new XsltArgumentList();

                XslCompiledTransform xslTransform = new XslCompiledTransform();
                xslTransform.Load(xsltPath);

                // Output to file, deleting contents if already a file
                using (StreamWriter sw = new StreamWriter(outputPath, false, Encoding.Unicode))
                {
                    xslTransform.Transform(reportXMLPath, args, sw);
                }
            }
            catch (XsltException xslException)
            {
                Trace.WriteLineIf(ts.TraceError, string.Format("{3}: {2} at line {0}, col {1}",
                    xslException.LineNumber, xslException.LinePosition, xslException.Message, xslException.SourceUri));
                throw;
            }
            catch (XmlException xmlException)
            {
                Trace.WriteLineIf(ts.TraceError, string.Format("{3}: {2} at line {0}, col {1}",
                    xmlException.LineNumber, xmlException.LinePosition, xmlException.Message, xmlException.SourceUri));
                throw;
            }
        }

        public static void ConvertHTMLToPDF(string htmlPath, string imagePath, string templatePath, string pdfPath, 
            bool forceLandscape, ReportPageSize pageSizeOverride, bool excludeHeader, bool excludeFooter)
        {
            // Create a page settings object for the printing
            PageSettings pageSettings;
            try
            {
                // The page settings file sits next to the template with the same base name. For
                // example, C:\t\rep.xsl uses C:\t\rep.xml.
                string xmlPath = Path.Combine(Path.GetDirectoryName(templatePath), Path.GetFileNameWithoutExtension(templatePath) + ".xml");
                pageSettings = new PageSettings();
                pageSettings.Read(xmlPath);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ts.TraceError, string.Format("{0}: Couldn't get page settings for template: {1}", templatePath, ex.Message));
                throw;
            }
            
            try
            {
                FontFactory.RegisterDirectories();

                Rectangle pageSize = pageSettings.PageSize;
                // The override always wins over the size in the settings file. Any value other
                // than A4 gives Letter, so the size read from the file is always replaced.
                switch (pageSizeOverride)
                {
                    case ReportPageSize.A4:
                        if (pageSize != PageSize.A4)
                        {
                            pageSize = PageSize.A4;
                        }
                        break;
                    default:
                        if (pageSize != PageSize.Letter)
                        {
                            pageSize = PageSize.Letter;
                        }
                        break;
                }

                // The page is rotated after its size is chosen, so landscape swaps the width and
                // height of whichever size was picked.
                if (pageSettings.Landscape || forceLandscape)
                {
                    pageSize = pageSize.Rotate();
                }
                
                // Page margins are read through PageSettings

                using (Document doc = new Document(pageSize))
                {
                    doc.SetMargins(pageSettings.LeftMargin, pageSettings.RightMargin,
                                   pageSettings.TopMargin, pageSettings.BottomMargin);

                    // Open and write the PDF document
                    PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(pdfPath, FileMode.Create));
                    // The header and footer are drawn by the page event handler, which must be
                    // attached before doc.Open so it receives the first page's events.
                    MyPageEventHandler pageEventHandler = new MyPageEventHandler(pageSettings, excludeHeader, excludeFooter);
                    writer.PageEvent = pageEventHandler;

                    doc.Open();

                    // Our embedded PNG images are defined with local file paths
                    HtmlPipelineContext htmlcontext = new HtmlPipelineContext(null);
                    htmlcontext.SetTagFactory(Tags.GetHtmlTagProcessorFactory());
                    // Image sources in the HTML are resolved against imagePath, which is the temp
                    // folder holding the report files.
                    htmlcontext.SetImageProvider(new MyImageProvider(imagePath));

                    // Now set up the parser and pipeline that we'll use to create our PDF
                    HtmlPipeline htmlPipeline = new HtmlPipeline(htmlcontext, new PdfWriterPipeline(doc, writer));
                    ICSSResolver cssResolver = XMLWorkerHelper.GetInstance().GetDefaultCssResolver(true);
                    CssResolverPipeline cssRp = new CssResolverPipeline(cssResolver, htmlPipeline);
                    XMLWorker worker = new XMLWorker(cssRp, true);
                    XMLParser parser = new XMLParser(worker);

                    // Parse the report from HTML and write it to the PDF
                    parser.Parse(new StreamReader(htmlPath, Encoding.Unicode));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ts.TraceError, "Exception occurred while converting HTML to PDF: " + ex.Message);
                throw;
            }
        }




        /// <summary>
        /// Given path to specified stylesheet, return specified report type string
        /// and return report sub-type string if it's available (blank string, if not)
        /// </summary>
        /// <param name="xsltPath"></param>
        /// <param name="subType"></param>
        /// <returns></returns>
        public static string GetXSLTemplateType(string xsltPath, out string subType)
        {
            using (XmlTextReader reader = new XmlTextReader(xsltPath))
            {
                reader.XmlResolver = null;
                subType = string.Empty;

                XPathDocument doc = new XPathDocument(reader);
                XPathNavigator nav = doc.CreateNavigator();

                nav.MoveToFirstChild();

                XmlNamespaceManager nsMgr = new XmlNamespaceManager(nav.NameTable);
                // The xsl prefix is bound to whatever namespace the root element uses, so the
                // lookup works whatever prefix the stylesheet itself uses.
                nsMgr.AddNamespace("xsl", nav.NamespaceURI);

                string path =
                    string.Format(@"/xsl:stylesheet/xsl:variable[@name=""{0}""]", ReportTypeName);

                XPathNavigator reportTypeNav = nav.SelectSingleNode(path, nsMgr);

                if (reportTypeNav == null)
                {
                    return string.Empty;
                }

                string reportType = reportTypeNav.GetAttribute("select", "");

                string subpath =
                    string.Format(@"/xsl:stylesheet/xsl:variable[@name=""{0}""]", ReportSubTypeName);
                XPathNavigator reportSubTypeNav = nav.SelectSingleNode(subpath, nsMgr);

                if (reportSubTypeNav != null)
                {
                    subType = reportSubTypeNav.GetAttribute("select", "");
                }

                return reportType;
            }
        }
    }

    /// <summary>
    /// This provider makes relative image paths in the HTML resolve under the given base folder.
    /// </summary>
    class MyImageProvider : AbstractImageProvider
    {
        readonly string m_basePath;

        public MyImageProvider(string basePath)
        {
            m_basePath = basePath;
        }

        public override string GetImageRootPath()
        {
            return m_basePath;
        }
    }
    
}
