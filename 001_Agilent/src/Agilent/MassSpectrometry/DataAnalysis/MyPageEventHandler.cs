/*
 * Draws page headers and footers into a PDF built with iTextSharp by reacting to its page events.
 * OnOpenDocument runs first and builds one header template and one footer template from the page
 * settings, each as wide as the text column and as tall as the top or bottom margin. OnEndPage
 * then stamps both templates into the margins of every page and writes the page number straight
 * onto the page, recording where that text ends. OnCloseDocument writes the total page count into
 * the shared footer template at that recorded spot, and because every page references the same
 * template, the total shows on all of them.
 */
using System;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    internal class MyPageEventHandler : PdfPageEventHelper
    {
        private const float HeaderFooterPadding = 1.0F;
        private const float HeaderFooterContentPadding = 1.0F;

        private const float HorizontalLineWidth = 1.5F;

        private PageSettings m_pageSettings;
        private bool m_excludeHeader;
        private bool m_excludeFooter;
        /// <summary>
        /// Each template is created once in OnOpenDocument and placed again on every page; it stays
        /// null when its part is excluded.
        /// </summary>
        private PdfTemplate m_headerTemplate;
        private PdfTemplate m_footerTemplate;

        /// <summary>
        /// Top of the footer content area in footer-template coordinates: below the top padding
        /// and, if drawn, the footer line. The print date, page number and total page text all hang
        /// their baselines one font size below it.
        /// </summary>
        private float m_footerContentY;
        /// <summary>
        /// Footer-template x where the total page text starts; -1 means the last page showed no
        /// page text, so OnCloseDocument writes no total.
        /// </summary>
        private float m_footerPageCountX;

        public MyPageEventHandler(PageSettings pageSettings, bool excludeHeader, bool excludeFooter)
            : base()
        {
            m_pageSettings = pageSettings;
            m_excludeHeader = excludeHeader;
            m_excludeFooter = excludeFooter;
        }

        // we override the onOpenDoc event
        public override void OnOpenDocument(iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document document)
        {
            Rectangle pageSize = document.PageSize;

            // Content byte
            PdfContentByte cb = writer.DirectContent;

            // Both templates take this width so they fit between the side margins, e.g. page width
            // 612 with margins 36 and 36 gives 540.
            float columnWidth = pageSize.Width - document.LeftMargin - document.RightMargin;

            if (!m_excludeHeader)
            {
                // The header fills the top margin exactly, because OnEndPage places its bottom
                // edge at page height minus the top margin.
                float headerHeight = document.TopMargin;
                m_headerTemplate = cb.CreateTemplate(columnWidth, headerHeight);

                if (m_pageSettings.HeaderTitleText.Length > 0)
                {
                    Font font = m_pageSettings.HeaderTitleFont;
                    float width = new Chunk(m_pageSettings.HeaderTitleText, font).GetWidthPoint();
                    float contentHeight = font.Size;
                    // Centers the text vertically in the header, e.g. header height 36 and font
                    // size 10 give y = 1 + 13 = 14, raised to 16.5 when a header line is drawn so
                    // the text clears it.
                    float y = HeaderFooterPadding + (headerHeight - contentHeight) / 2.0f;
                    if (m_pageSettings.UseHeaderLine)
                    {
                        y += HorizontalLineWidth + HeaderFooterPadding;
                    }
                    float x = AlignedX(columnWidth, width, m_pageSettings.HeaderTitleAlignment);

                    m_headerTemplate.BeginText();
                    m_headerTemplate.SetFontAndSize(font.BaseFont, font.Size);
                    // Left alignment is used because x has already been shifted by AlignedX for
                    // the configured alignment.
                    m_headerTemplate.ShowTextAligned(Element.ALIGN_LEFT, m_pageSettings.HeaderTitleText, x, y, 0f);
                    m_headerTemplate.EndText();
                }

                if (m_pageSettings.HeaderImage != null)
                {
                    iTextSharp.text.Image img = m_pageSettings.HeaderImage;
                    img.ScalePercent(m_pageSettings.HeaderImageScale);

                    float x = AlignedX(columnWidth, img.ScaledWidth, m_pageSettings.HeaderImageAlignment);
                    float y = HeaderFooterPadding;
                    if (m_pageSettings.UseHeaderLine)
                    {
                        y += HorizontalLineWidth + HeaderFooterPadding;
                    }

                    // If the image is larger than the valid area inside the header, then scale it to fit
                    // Note: width won't be clipped
                    float maxHeight = headerHeight - y;
                    if (img.ScaledHeight > maxHeight)
                    {
                        float scale = maxHeight * m_pageSettings.HeaderImageScale / img.ScaledHeight;
                        img.ScalePercent(scale);
                    }

                    img.SetAbsolutePosition(x, y);
                    m_headerTemplate.AddImage(img);
                }

                if (!string.IsNullOrEmpty(m_pageSettings.HeaderAdditionalText))
                {
                    Font font = m_pageSettings.HeaderAdditionalTextFont;
                    float width = new Chunk(m_pageSettings.HeaderAdditionalText, font).GetWidthPoint();
                    float contentHeight = font.Size;
                    float y = HeaderFooterPadding + (headerHeight - contentHeight) / 2.0f;
                    if (m_pageSettings.UseHeaderLine)
                    {
                        y += HorizontalLineWidth + HeaderFooterPadding;
                    }
                    float x = AlignedX(columnWidth, width, m_pageSettings.HeaderAdditionalTextAlignment);

                    m_headerTemplate.BeginText();
                    m_headerTemplate.SetFontAndSize(font.BaseFont, font.Size);
                    m_headerTemplate.ShowTextAligned(Element.ALIGN_LEFT, m_pageSettings.HeaderAdditionalText, x, y, 0f);
                    m_headerTemplate.EndText();
                }

                if (m_pageSettings.UseHeaderLine)
                {
                    m_headerTemplate.SetLineWidth(HorizontalLineWidth);
                    // The line is drawn near the template bottom, inside the space the text and
                    // image were lifted by.
                    m_headerTemplate.MoveTo(0, HeaderFooterPadding + HorizontalLineWidth);
                    m_headerTemplate.LineTo(m_headerTemplate.Width, HeaderFooterPadding + HorizontalLineWidth);
                    m_headerTemplate.Stroke();
                }
            }

            if (!m_excludeFooter)
            {
                float footerHeight = document.BottomMargin;
                m_footerTemplate = cb.CreateTemplate(columnWidth, footerHeight);

                // Footer content is laid out top-down, starting one padding below the footer's top
                // edge.
                m_footerContentY = footerHeight - HeaderFooterPadding;

                // Horizontal Line (to be drawn below the reserved area for all footer content)
                float footerColumnLineY;
                if (m_pageSettings.UseFooterLine)
                {
                    // With a bottom margin of 36 the line sits at 33.5 and the content top drops
                    // from 35 to 32.5.
                    footerColumnLineY = footerHeight - HorizontalLineWidth - HeaderFooterPadding;
                    m_footerTemplate.SetLineWidth(HorizontalLineWidth);
                    m_footerTemplate.MoveTo(0, footerColumnLineY);
                    m_footerTemplate.LineTo(m_footerTemplate.Width, footerColumnLineY);
                    m_footerTemplate.Stroke();
                    m_footerContentY -= HorizontalLineWidth + HeaderFooterPadding;
                }

                // The format is filled with the current time; a format that produces an empty
                // string skips the date.
                string printDateText = string.Format(m_pageSettings.FooterPrintDateFormat, DateTime.Now);
                if (printDateText.Length > 0)
                {
                    Font font = m_pageSettings.FooterPrintDateFont;
                    float width = new Chunk(printDateText, font).GetWidthPoint();
                    float x = AlignedX(columnWidth, width, m_pageSettings.FooterPrintDateAlignment);

                    m_footerTemplate.BeginText();
                    m_footerTemplate.SetFontAndSize(font.BaseFont, font.Size);
                    m_footerTemplate.ShowTextAligned(Element.ALIGN_LEFT, printDateText, x, m_footerContentY - font.Size, 0f);
                    m_footerTemplate.EndText();
                }

                if (m_pageSettings.FooterImage != null)
                {
                    iTextSharp.text.Image img = m_pageSettings.FooterImage;
                    img.ScalePercent(m_pageSettings.FooterImageScale);

                    float x = AlignedX(columnWidth, img.ScaledWidth, m_pageSettings.FooterImageAlignment);

                    // If the image is larger than the content area inside the footer, then scale it to fit
                    // Note: width won't be clipped
                    float maxHeight = m_footerContentY - HeaderFooterPadding;
                    if (img.ScaledHeight > maxHeight)
                    {
                        float scale = maxHeight * m_pageSettings.FooterImageScale / img.ScaledHeight;
                        img.ScalePercent(scale);
                    }

                    img.SetAbsolutePosition(x, m_footerContentY - img.ScaledHeight - HeaderFooterPadding);
                    m_footerTemplate.AddImage(img);
                }

                if (!string.IsNullOrEmpty(m_pageSettings.FooterText))
                {
                    Font font = m_pageSettings.FooterTextFont;
                    // Footer text may hold several lines; the widest line sets x for the whole
                    // block, so every line shares one left edge.
                    string[] lines = m_pageSettings.FooterText.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                    float maxLineWidth = lines.Select(line => new Chunk(line, font).GetWidthPoint()).Max();
                    float x = AlignedX(columnWidth, maxLineWidth, m_pageSettings.FooterTextAlignment);

                    m_footerTemplate.BeginText();
                    m_footerTemplate.SetFontAndSize(font.BaseFont, font.Size);
                    float y = m_footerContentY - font.Size;

                    foreach (string line in lines)
                    {
                        // A line whose baseline would drop below the template bottom is skipped,
                        // and y stops moving from then on, so every later line is skipped too.
                        if (y >= 0)
                        {
                            m_footerTemplate.ShowTextAligned(Element.ALIGN_LEFT, line, x, y, 0f);
                            y -= font.Size;
                        }
                    }
                    m_footerTemplate.EndText();
                }
            }
        }

        /// <summary>
        /// Maps an alignment to a left x inside the column: center with width 540 and text 100
        /// gives 220, right gives 440, and left or any other value gives 0. Content wider than the
        /// column gets a negative x.
        /// </summary>
        protected static float AlignedX(float columnWidth, float width, int alignment)
        {
            float x = 0f;
            switch (alignment)
            {
                case Element.ALIGN_CENTER:
                    x = (columnWidth - width) / 2.0f;
                    break;
                case Element.ALIGN_RIGHT:
                    x = columnWidth - width;
                    break;
            }
            return x;
        }

        // we override the oEndPage event
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            Rectangle pageSize = document.PageSize;

            // Content byte
            PdfContentByte cb = writer.DirectContent;

            if (!m_excludeHeader)
            {
                // The header's bottom edge is set at page height minus the top margin, and the
                // footer sits at y 0, so each fills its margin.
                cb.AddTemplate(m_headerTemplate, document.LeftMargin, pageSize.Height - document.TopMargin);
            }

            if (!m_excludeFooter)
            {
                cb.AddTemplate(m_footerTemplate, document.LeftMargin, 0f);

                // The format receives the current page number; when it yields an empty string, the
                // page text and the later total are both skipped.
                string pageNumText = string.Format(m_pageSettings.FooterPageFormat, writer.PageNumber);

                // Display no page text?
                // This is useful when the contents are to be added to another document, and the page count text isdesired
                if (pageNumText.Length == 0)
                {
                    m_footerPageCountX = -1f;
                    return;
                }

                Font font = m_pageSettings.FooterPageFont;
                float width = new Chunk(pageNumText, font).GetWidthPoint();

                float columnWidth = m_footerTemplate.Width;
                float columnX = document.LeftMargin;
                switch (m_pageSettings.FooterPageAlignment)
                {
                    case Element.ALIGN_CENTER:
                        columnX += (columnWidth - width) / 2.0f;
                        break;
                    case Element.ALIGN_RIGHT:
                        // Right alignment leaves a gap one page-text width wide at the column's
                        // right edge, where OnCloseDocument later writes the total.
                        columnX += columnWidth - (2 * width);
                        break;
                }

                cb.BeginText();
                cb.SetFontAndSize(font.BaseFont, font.Size);
                cb.ShowTextAligned(Element.ALIGN_UNDEFINED, pageNumText, columnX, m_footerContentY - font.Size, 0f);
                cb.EndText();

                // Converts the end of the page text to footer-template coordinates by removing the
                // left margin the template is placed at, e.g. 36 + 220 + 30 - 36 = 250.
                m_footerPageCountX = columnX + width - document.LeftMargin;
            }
        }

        // we override the onCloseDoucment event
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);

            // Runs once at close and uses the position recorded by the last OnEndPage call.
            if (!m_excludeFooter && m_pageSettings.UseFooterTotalPages && m_footerPageCountX > -1.0f)
            {
                // At close the writer's page number is one past the last page written, so one is
                // subtracted to get the total.
                string totalPageText = string.Format(m_pageSettings.FooterTotalPageFormat, writer.PageNumber - 1);
                Font font = m_pageSettings.FooterPageFont;

                m_footerTemplate.BeginText();
                m_footerTemplate.SetFontAndSize(font.BaseFont, font.Size);
                m_footerTemplate.SetTextMatrix(0, 0);
                m_footerTemplate.ShowTextAligned(PdfContentByte.ALIGN_LEFT, totalPageText, m_footerPageCountX, m_footerContentY - font.Size, 0f);
                m_footerTemplate.EndText();
            }
        }
    }
}
