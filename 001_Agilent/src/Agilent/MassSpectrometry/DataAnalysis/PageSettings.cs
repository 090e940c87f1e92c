/*
 * Loads the page layout used for PDF output from an XML file rooted at Page, exposing header,
 * footer, margin, size and orientation values through properties that only this class or its
 * subclasses can set. Read loads the document once and hands it to one reader per section. Each
 * reader selects fixed element paths and passes the nodes to small helpers that turn text or
 * attributes into iTextSharp alignment constants, fonts, images and numbers. A missing element, or
 * text a helper does not recognise, yields the matching Default constant, so a successful Read
 * assigns every property even for a nearly empty file. The default fonts are built by the static
 * constructor before any instance exists, and ParseFont relies on them for its fallback family,
 * size and style.
 */
using System;
using System.Xml;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Until Read is called, an instance holds nulls for its strings, fonts, images and PageSize,
    /// zero margins and false flags.
    /// </summary>
    public class PageSettings
    {
        public string HeaderTitleText { get; protected set; }
        public int HeaderTitleAlignment { get; protected set; }
        public Font HeaderTitleFont { get; protected set; }
        public int HeaderImageAlignment { get; protected set; }
        /// <summary>
        /// Null when the settings give no image file path.
        /// </summary>
        public Image HeaderImage { get; protected set; }
        public float HeaderImageScale { get; protected set; }
        public string HeaderAdditionalText { get; protected set; }
        public int HeaderAdditionalTextAlignment { get; protected set; }
        public Font HeaderAdditionalTextFont { get; protected set; }
        public bool UseHeaderLine { get; protected set; }

        /// <summary>
        /// Taken verbatim from the XML whenever the Format element exists, even when it is empty;
        /// the default applies only when the element is absent.
        /// </summary>
        public string FooterPageFormat { get; protected set; }
        public int FooterPageAlignment { get; protected set; }
        public Font FooterPageFont { get; protected set; }
        public bool UseFooterTotalPages { get; protected set; }
        public string FooterTotalPageFormat { get; protected set; }
        public string FooterPrintDateFormat { get; protected set; }
        public int FooterPrintDateAlignment { get; protected set; }
        public Font FooterPrintDateFont { get; protected set; }
        public int FooterImageAlignment { get; protected set; }
        public Image FooterImage { get; protected set; }
        public float FooterImageScale { get; protected set; }
        public string FooterText { get; protected set; }
        public int FooterTextAlignment { get; protected set; }
        public Font FooterTextFont { get; protected set; }
        public bool UseFooterLine { get; protected set; }

        public float LeftMargin { get; protected set; }
        public float RightMargin { get; protected set; }
        public float BottomMargin { get; protected set; }
        public float TopMargin { get; protected set; }

        public Rectangle PageSize { get; protected set; }
        public bool Landscape { get; protected set; }

        /// <summary>
        /// iTextSharp measures in PDF points of 1/72 inch, so 54 is three quarters of an inch.
        /// </summary>
        public const float DefaultLeftMargin = 54f;
        public const float DefaultRightMargin = 54f;
        public const float DefaultTopMargin = 54f;
        public const float DefaultBottomMargin = 54f;

        public const int DefaultHeaderTitleAlignment = Element.ALIGN_CENTER;
        public const int DefaultHeaderImageAlignment = Element.ALIGN_LEFT;
        public const float DefaultHeaderImageScale = 100f;
        public const int DefaultHeaderTextAlignment = Element.ALIGN_RIGHT;
        public const bool DefaultUseHeaderLine = false;

        // Page <this_page> of <total_pages>
        public const string DefaultFooterPageFormat = "Page {0} of ";
        /// <summary>
        /// Also the fallback for any Size text other than Letter or A4.
        /// </summary>
        public static readonly Rectangle DefaultPageSize = iTextSharp.text.PageSize.Letter;
        public const int DefaultFooterPageAlignment = Element.ALIGN_CENTER;
        public const bool DefaultFooterPageTotal = true;
        public const string DefaultFooterPageTotalFormat = "{0}";

        // Printed at <time> on <date>
        public const string DefaultFooterPrintDateFormat = "Printed at {0:h:mm tt} on {0:d-MMM-yyyy}";
        public const int DefaultFooterPrintDateAlignment = Element.ALIGN_RIGHT;

        public const int DefaultFooterImageAlignment = Element.ALIGN_LEFT;
        public const float DefaultFooterImageScale = 100f;
        public const int DefaultFooterTextAlignment = Element.ALIGN_LEFT;
        public const bool DefaultUseFooterLine = true;
            
        /// <summary>
        /// Registers the system font folders with FontFactory before the fonts are looked up by the
        /// name tahoma.
        /// </summary>
        static PageSettings()
        {
            FontFactory.RegisterDirectories();

            DefaultHeaderTitleFont = FontFactory.GetFont("tahoma", 10, Font.BOLD);
            DefaultHeaderTextFont = FontFactory.GetFont("tahoma", 8, Font.NORMAL);
            DefaultFooterPageFont = FontFactory.GetFont("tahoma", 8, Font.NORMAL);
            DefaultFooterPrintDateFont = FontFactory.GetFont("tahoma", 8, Font.NORMAL);
            DefaultFooterTextFont = FontFactory.GetFont("tahoma", 8, Font.NORMAL);
        }

        /// <summary>
        /// These fields have no initializers; only the static constructor above assigns them.
        /// </summary>
        public static readonly Font DefaultHeaderTitleFont;
        public static readonly Font DefaultHeaderTextFont;
        public static readonly Font DefaultFooterPageFont;
        public static readonly Font DefaultFooterPrintDateFont;
        public static readonly Font DefaultFooterTextFont;

        // Read the page settings from the specified XML file
        public void Read(string xmlPath)
        {
            // Disposing the reader at the end of the using block closes the settings file.
            using (XmlTextReader reader = new XmlTextReader(xmlPath))
            {
                // Keeps the reader from fetching external DTDs or entities that the file refers
                // to.
                reader.XmlResolver = null;
                XmlDocument settings = new XmlDocument();
                settings.Load(reader);

                // The header and footer readers take xmlPath to resolve relative image paths; if
                // an image fails to load, the exception leaves Read before margins, size and
                // orientation are set, while properties set earlier keep their new values.
                ReadHeader(settings, xmlPath);
                ReadFooter(settings, xmlPath);
                ReadMargins(settings);
                ReadSize(settings);
                ReadOrientation(settings);
            }
        }


        protected void ReadOrientation(XmlDocument settings)
        {
            XmlNode orientationNode = settings.SelectSingleNode("/Page/Orientation"); 
            String orientationText = GetNodeText(orientationNode); 
            // Exact, case-sensitive comparison on untrimmed text, so "landscape", " Landscape" or
            // a missing element all give portrait.
            Landscape = (orientationText == "Landscape");
        }

        protected void ReadSize(XmlDocument settings)
        {
            XmlNode pageSizeNode = settings.SelectSingleNode("/Page/Size");
            string pageSizeText = GetNodeText(pageSizeNode);

            // The text is not trimmed, so surrounding whitespace around A4 falls to the default
            // page size.
            switch (pageSizeText)
            {
                case "Letter":
                    PageSize = iTextSharp.text.PageSize.Letter;
                    break;
                case "A4":
                    PageSize = iTextSharp.text.PageSize.A4;
                    break;
                default:
                    PageSize = DefaultPageSize;
                    break;
            }
        }

        protected void ReadMargins(XmlDocument settings)
        {
            XmlNode leftNode = settings.SelectSingleNode("/Page/Margins/Left");
            string leftText = GetNodeText(leftNode);
            // For example, <Left>36</Left> gives 36, while a missing element gives an empty string
            // that fails to parse and yields 54.
            LeftMargin = ParseMargin(leftText, DefaultLeftMargin);

            XmlNode rightNode = settings.SelectSingleNode("/Page/Margins/Right");
            string rightText = GetNodeText(rightNode);
            RightMargin = ParseMargin(rightText, DefaultRightMargin);

            XmlNode topNode = settings.SelectSingleNode("/Page/Margins/Top");
            string topText = GetNodeText(topNode);
            TopMargin = ParseMargin(topText, DefaultTopMargin);

            XmlNode bottomNode = settings.SelectSingleNode("/Page/Margins/Bottom");
            string bottomText = GetNodeText(bottomNode);
            BottomMargin = ParseMargin(bottomText, DefaultBottomMargin);
        }

        protected static float ParseMargin(string marginText, float defaultMargin)
        {
            float margin;
            // Parsed with the current culture's number format; negative or very large values pass
            // through unchecked.
            if (!float.TryParse(marginText, out margin))
            {
                return defaultMargin;
            }

            return margin;
        }

        protected void ReadFooter(XmlDocument settings, string xmlPath)
        {
            XmlNode pageNumberFormatNode = settings.SelectSingleNode("/Page/Footer/PageNumber/Format");
            FooterPageFormat = GetNodeText(pageNumberFormatNode, DefaultFooterPageFormat);

            XmlNode pageNumberFontNode = settings.SelectSingleNode("/Page/Footer/PageNumber/Font");
            FooterPageFont = ParseFont(pageNumberFontNode, DefaultFooterPageFont);

            XmlNode pageNumberAlignmentNode = settings.SelectSingleNode("/Page/Footer/PageNumber/Alignment");
            FooterPageAlignment = ParseAlignment(pageNumberAlignmentNode, DefaultFooterPageAlignment);

            XmlNode pageNumberTotalPagesNode = settings.SelectSingleNode("/Page/Footer/PageNumber/ShowTotalPages");
            // Expects the lowercase words yes or no; see ParseBool.
            UseFooterTotalPages = ParseBool(pageNumberTotalPagesNode, DefaultFooterPageTotal);

            XmlNode pageNumberTotalFormatNode = settings.SelectSingleNode("/Page/Footer/PageNumber/TotalFormat");
            FooterTotalPageFormat = GetNodeText(pageNumberTotalFormatNode, DefaultFooterPageTotalFormat);

            XmlNode printDateFormatNode = settings.SelectSingleNode("/Page/Footer/PrintDate/Format");
            FooterPrintDateFormat = GetNodeText(printDateFormatNode, DefaultFooterPrintDateFormat);

            XmlNode printDateFontNode = settings.SelectSingleNode("/Page/Footer/PrintDate/Font");
            FooterPrintDateFont = ParseFont(printDateFontNode, DefaultFooterPrintDateFont);

            XmlNode printDateAlignmentNode = settings.SelectSingleNode("/Page/Footer/PrintDate/Alignment");
            FooterPrintDateAlignment = ParseAlignment(printDateAlignmentNode, DefaultFooterPrintDateAlignment);

            XmlNode imageFilePathNode = settings.SelectSingleNode("/Page/Footer/Image/FilePath");
            // A relative path is resolved against the folder holding the settings file.
            FooterImage = GetImage(imageFilePathNode, xmlPath);

            XmlNode imageAlignmentNode = settings.SelectSingleNode("/Page/Footer/Image/Alignment");
            FooterImageAlignment = ParseAlignment(imageAlignmentNode, DefaultFooterImageAlignment);

            XmlNode imageScaleNode = settings.SelectSingleNode("/Page/Footer/Image/Scale");
            FooterImageScale = ParseFloat(imageScaleNode, DefaultFooterImageScale);

            XmlNode textNode = settings.SelectSingleNode("/Page/Footer/AdditionalText/Text");
            // Empty string when the element is missing; no default text applies.
            FooterText = GetNodeText(textNode);

            XmlNode textFontNode = settings.SelectSingleNode("/Page/Footer/AdditionalText/Font");
            FooterTextFont = ParseFont(textFontNode, DefaultFooterTextFont);

            XmlNode textAlignmentNode = settings.SelectSingleNode("/Page/Footer/AdditionalText/Alignment");
            FooterTextAlignment = ParseAlignment(textAlignmentNode, DefaultFooterTextAlignment);

            XmlNode useHorizontalLineNode = settings.SelectSingleNode("/Page/Footer/HorizontalLine");
            UseFooterLine = ParseBool(useHorizontalLineNode, DefaultUseFooterLine);
        }

        protected static float ParseFloat(XmlNode node, float defaultValue)
        {
            string text = GetNodeText(node);

            float value;
            // Same parsing as ParseMargin but takes the node itself; for example <Scale>50</Scale>
            // gives 50, while "abc" or a missing element gives the default.
            if (!float.TryParse(text, out value))
            {
                return defaultValue;
            }

            return value;
        }

        protected static bool ParseBool(XmlNode node, bool defaultValue)
        {
            string text = GetNodeText(node);

            // Only lowercase yes and no are recognised; "Yes", "true" or "1" return the default.
            switch (text)
            {
                case "yes":
                    return true;
                case "no":
                    return false;
                default:
                    return defaultValue;
            }
        }

        protected static Image GetImage(XmlNode node, string xmlPath)
        {
            string imagePath = GetNodeText(node);
            // A missing element or empty text returns null without touching the file system.
            if (string.IsNullOrEmpty(imagePath))
            {
                return null;
            }

            string fullImagePath = imagePath;

            // An absolute path is used as given; a relative one such as images/logo.png becomes
            // images/logo.png under the settings file's folder.
            if (!Path.IsPathRooted(imagePath))
            {
                string path = Path.GetDirectoryName(xmlPath);
                // When no directory can be taken from xmlPath, the relative path is passed on
                // unchanged and resolves against the process working directory.
                if (path != null)
                {
                    fullImagePath = Path.Combine(path, imagePath);
                }
            }
            
            // Nothing here catches load errors, so any exception from GetInstance propagates out
            // of Read.
            return Image.GetInstance(fullImagePath);
        }

        protected void ReadHeader(XmlDocument settings, string xmlPath)
        {
            XmlNode titleNode = settings.SelectSingleNode("/Page/Header/Title/Text");
            // Empty string when the element is missing.
            HeaderTitleText = GetNodeText(titleNode);

            XmlNode titleFontNode = settings.SelectSingleNode("/Page/Header/Title/Font");
            HeaderTitleFont = ParseFont(titleFontNode, DefaultHeaderTitleFont);

            XmlNode titleAlignmentNode = settings.SelectSingleNode("/Page/Header/Title/Alignment");
            HeaderTitleAlignment = ParseAlignment(titleAlignmentNode, DefaultHeaderTitleAlignment);

            XmlNode imageAlignmentNode = settings.SelectSingleNode("/Page/Header/Image/Alignment");
            HeaderImageAlignment = ParseAlignment(imageAlignmentNode, DefaultHeaderImageAlignment);
            
            XmlNode imageFilePathNode = settings.SelectSingleNode("/Page/Header/Image/FilePath");
            HeaderImage = GetImage(imageFilePathNode, xmlPath);

            XmlNode imageScaleNode = settings.SelectSingleNode("/Page/Header/Image/Scale");
            HeaderImageScale = ParseFloat(imageScaleNode, DefaultHeaderImageScale);

            XmlNode textNode = settings.SelectSingleNode("/Page/Header/AdditionalText/Text");
            HeaderAdditionalText = GetNodeText(textNode);

            XmlNode textFontNode = settings.SelectSingleNode("/Page/Header/AdditionalText/Font");
            HeaderAdditionalTextFont = ParseFont(textFontNode, DefaultHeaderTextFont);

            XmlNode textAlignmentNode = settings.SelectSingleNode("/Page/Header/AdditionalText/Alignment");
            HeaderAdditionalTextAlignment = ParseAlignment(textAlignmentNode, DefaultHeaderTextAlignment);

            XmlNode useHorizontalLineNode = settings.SelectSingleNode("/Page/Header/HorizontalLine");
            UseHeaderLine = ParseBool(useHorizontalLineNode, DefaultUseHeaderLine);
        }

        protected static Font ParseFont(XmlNode node, Font defaultFont)
        {
            // With a null node all three values fall back to the default font, yet a new font is
            // still created; for example <Font size="12"/> under the title keeps the default title
            // family and bold style at size 12.
            string family = GetNodeAttribute(node, "family", defaultFont.Familyname);
            float size = ParseFontSize(node, defaultFont.Size);
            int style = ParseFontStyle(node, defaultFont.Style);

            // Identity-H is the horizontal Unicode encoding for CID fonts, so the chosen font is
            // not limited to a single-byte code page.
            return FontFactory.GetFont(family, "Identity-H", size, style);
        }

        protected static int ParseFontStyle(XmlNode node, int defaultStyle)
        {
            // Reads the style attribute; only Bold and Normal are recognised, so "Italic" or
            // "bold" keep the default style.
            string styleName = GetNodeAttribute(node, "style");

            switch (styleName)
            {
                case "Bold":
                    return Font.BOLD;
                case "Normal":
                    return Font.NORMAL;
                default:
                    return defaultStyle;
            }
        }

        protected static float ParseFontSize(XmlNode node, float defaultSize)
        {
            // Reads the size attribute, such as size="9" giving 9; a missing or unparsable value
            // keeps the default size.
            string fontSizeString = GetNodeAttribute(node, "size");

            float fontSize;
            if (!float.TryParse(fontSizeString, out fontSize))
            {
                return defaultSize;
            }

            return fontSize;
        }

        protected static int ParseAlignment(XmlNode node, int defaultAlignment)
        {
            string text = GetNodeText(node);

            // Exact, case-sensitive match on untrimmed text, returning iTextSharp's Element
            // alignment constants.
            switch (text)
            {
                case "Center":
                    return Element.ALIGN_CENTER;
                case "Left":
                    return Element.ALIGN_LEFT;
                case "Right":
                    return Element.ALIGN_RIGHT;
                default:
                    return defaultAlignment;
            }
        }

        /// <summary>
        /// The default applies only to a missing node; an existing empty element returns an empty
        /// string, and InnerText joins the text of all descendants without trimming.
        /// </summary>
        protected static string GetNodeText(XmlNode node, string defaultValue = "")
        {
            if (node == null)
            {
                return defaultValue;
            }
            else
            {
                return node.InnerText;
            }
        }

        protected static string GetNodeAttribute(XmlNode node, string name, string defaultValue = "")
        {
            // Attributes is null for nodes that are not elements, so both checks are needed before
            // indexing.
            if (node == null || node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
            {
                return defaultValue;
            }

            return attribute.Value;
        }
    }
}
