// Stand-in (replacement) for the iText XML worker types that XSLReportEngine.ConvertHTMLToPDF calls;
// the XML worker package is not served here. Only the members called there exist. The work is
// handed to the iTextSharp.LGPLv2.Core package's HtmlWorker: the HTML becomes document elements,
// and image sources resolve against the image provider's root path.
using System.IO;
using System.util;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using iTextSharp.text.xml.simpleparser;
using iTextSharp.tool.xml.html;
using iTextSharp.tool.xml.pipeline.css;
using iTextSharp.tool.xml.pipeline.end;
using iTextSharp.tool.xml.pipeline.html;

namespace iTextSharp.tool.xml.html
{
    /// <summary>
    /// Chooses how tags are turned into elements; HtmlWorker handles the HTML tags itself.
    /// </summary>
    public interface ITagProcessorFactory
    {
    }

    public static class Tags
    {
        /// <summary>
        /// The factory for HTML tags.
        /// </summary>
        public static ITagProcessorFactory GetHtmlTagProcessorFactory()
        {
            return new HtmlTagProcessorFactory();
        }

        private class HtmlTagProcessorFactory : ITagProcessorFactory
        {
        }
    }
}

namespace iTextSharp.tool.xml.pipeline.css
{
    /// <summary>
    /// Gives the style sheet that the HTML's tags are styled with.
    /// </summary>
    public interface ICSSResolver
    {
        StyleSheet StyleSheet { get; }
    }

    public class CssResolverPipeline
    {
        public CssResolverPipeline(ICSSResolver resolver, HtmlPipeline next)
        {
            Resolver = resolver;
            Next = next;
        }

        internal ICSSResolver Resolver { get; private set; }
        internal HtmlPipeline Next { get; private set; }
    }
}

namespace iTextSharp.tool.xml.pipeline.end
{
    /// <summary>
    /// The end of the pipeline: the document that the elements are added to.
    /// </summary>
    public class PdfWriterPipeline
    {
        public PdfWriterPipeline(Document document, PdfWriter writer)
        {
            Document = document;
        }

        internal Document Document { get; private set; }
    }
}

namespace iTextSharp.tool.xml.pipeline.html
{
    /// <summary>
    /// Gives the folder that relative image sources are resolved against.
    /// </summary>
    public abstract class AbstractImageProvider
    {
        public abstract string GetImageRootPath();
    }

    public class HtmlPipelineContext
    {
        /// <param name="cssAppliers">Not used: the styles come from the CSS resolver.</param>
        public HtmlPipelineContext(object cssAppliers)
        {
        }

        public void SetTagFactory(ITagProcessorFactory factory)
        {
        }

        public void SetImageProvider(AbstractImageProvider imageProvider)
        {
            ImageProvider = imageProvider;
        }

        internal AbstractImageProvider ImageProvider { get; private set; }
    }

    public class HtmlPipeline
    {
        public HtmlPipeline(HtmlPipelineContext context, PdfWriterPipeline next)
        {
            Context = context;
            Next = next;
        }

        internal HtmlPipelineContext Context { get; private set; }
        internal PdfWriterPipeline Next { get; private set; }
    }
}

namespace iTextSharp.tool.xml
{
    public class XMLWorkerHelper
    {
        private static readonly XMLWorkerHelper s_instance = new XMLWorkerHelper();

        public static XMLWorkerHelper GetInstance()
        {
            return s_instance;
        }

        /// <summary>
        /// A resolver whose style sheet, with the default CSS, sizes and bolds the headings as
        /// browsers do for a 12pt body (HtmlWorker would take a heading's HTML size as points)
        /// and leaves a little space below each paragraph.
        /// </summary>
        public ICSSResolver GetDefaultCssResolver(bool addDefaultCss)
        {
            StyleSheet styleSheet = new StyleSheet();
            if (addDefaultCss)
            {
                string[] headingSizes = { "24pt", "18pt", "14pt", "12pt", "10pt", "8pt" };
                for (int i = 0; i < headingSizes.Length; i++)
                {
                    styleSheet.LoadTagStyle("h" + (i + 1), "size", headingSizes[i]);
                    styleSheet.LoadTagStyle("h" + (i + 1), "b", "b");
                }
                styleSheet.LoadTagStyle("p", "after", "6");
            }
            return new StyleSheetResolver(styleSheet);
        }

        private class StyleSheetResolver : ICSSResolver
        {
            private readonly StyleSheet m_styleSheet;

            public StyleSheetResolver(StyleSheet styleSheet)
            {
                m_styleSheet = styleSheet;
            }

            public StyleSheet StyleSheet
            {
                get { return m_styleSheet; }
            }
        }
    }

    public class XMLWorker
    {
        /// <param name="parseHtml">True when the input is HTML, which may leave tags unclosed.</param>
        public XMLWorker(CssResolverPipeline pipeline, bool parseHtml)
        {
            Pipeline = pipeline;
            ParseHtml = parseHtml;
        }

        internal CssResolverPipeline Pipeline { get; private set; }
        internal bool ParseHtml { get; private set; }
    }
}

namespace iTextSharp.tool.xml.parser
{
    public class XMLParser
    {
        private readonly XMLWorker m_worker;

        public XMLParser(XMLWorker worker)
        {
            m_worker = worker;
        }

        /// <summary>
        /// Parses the HTML and adds its elements to the pipeline's document.
        /// </summary>
        public void Parse(TextReader reader)
        {
            HtmlPipeline htmlPipeline = m_worker.Pipeline.Next;
            HtmlWorker htmlWorker = new HtmlWorker(htmlPipeline.Next.Document);
            htmlWorker.Style = m_worker.Pipeline.Resolver.StyleSheet;

            AbstractImageProvider imageProvider = htmlPipeline.Context.ImageProvider;
            if (imageProvider != null)
            {
                htmlWorker.InterfaceProps = new NullValueDictionary<string, object>();
                htmlWorker.InterfaceProps["img_provider"] = new RootPathImageProvider(imageProvider.GetImageRootPath());
            }

            SimpleXmlParser.Parse(htmlWorker, null, reader, m_worker.ParseHtml);
        }

        /// <summary>
        /// Loads each image source from under the root path; an absolute source stays as it is.
        /// </summary>
        private class RootPathImageProvider : IImageProvider
        {
            private readonly string m_rootPath;

            public RootPathImageProvider(string rootPath)
            {
                m_rootPath = rootPath ?? string.Empty;
            }

            public Image GetImage(string src, INullValueDictionary<string, string> h, ChainedProperties cprops, IDocListener doc)
            {
                return Image.GetInstance(Path.Combine(m_rootPath, src));
            }
        }
    }
}
