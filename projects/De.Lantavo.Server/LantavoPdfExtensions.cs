using De.DorraRo;
using De.DorraRo.Localization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;
using System;
using System.Drawing;
using System.IO;

namespace De.Lantavo.Server
{
    /// <summary>
    /// This class contains helper methods for using the PdfSharp library.
    /// </summary>
    public static class LantavoPdfExtensions
    {
        #region Public Methods
        /// <summary>
        /// Applies the document settings.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="author">The author.</param>
        /// <param name="title">The title.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="keywords">The keywords.</param>
        /// <param name="creationDate">The creation date.</param>
        /// <param name="creator">The creator.</param>
        public static void ApplyDocumentSettings(this PdfDocument document, string author, string title, string subject, string keywords, DateTime creationDate, string creator)
        {
            // A null document or a blank title skips every metadata field, including the author
            // and creator.
            if (document == null
                || string.IsNullOrWhiteSpace(title))
                return;

            document.Info.Author = author;
            document.Info.Title = title;
            document.Info.Subject = subject;
            document.Info.Keywords = keywords;
            document.Info.CreationDate = creationDate;
            document.Info.Creator = creator;
        }

        /// <summary>
        /// Creates a pdf page with an image on it.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="title">The title.</param>
        /// <param name="text">The text.</param>
        /// <param name="imageData">The image data, may be null to leave the image out.</param>
        /// <param name="addBackground">if set to <c>true</c> [add background].</param>
        /// <exception cref="System.ArgumentNullException">document</exception>
        public static void CreatePage(this PdfDocument document, string title, string text, byte[] imageData, string fontName, bool addBackground)
        {
            // Adds one page with a title header, an optional image at the top right, a horizontal
            // rule below the header, an optional gray background, and a text block.
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // Where the system gives PDFsharp no fonts (Linux), its failsafe fonts are used.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FailsafeFontResolver();

            // create page
            var page = document.AddPage();
            if (page != null)
            {
                // The image size stays zero when no image data is given.
                XUnit imageWidth = 0;
                XUnit imageHeight = 0;

                //use the letter format if the culture is imperial
                if (Loc.GetCurrentSystem().IsImperial)
                {
                    // The page size must be set before its width and height are read below.
                    page.Size = PdfSharp.PageSize.Letter;
                }
                else
                {
                    page.Size = PdfSharp.PageSize.A4;
                }

                XUnit pageWidth = page.Width;
                XUnit pageHeight = page.Height;
                // The header band is 200 points high. The title, the rule and the content area are
                // all placed relative to it.
                XUnit headerHeight = 200;

                // get device context
                var gfx = XGraphics.FromPdfPage(page);
                if (gfx != null)
                {
                    // create pdf font options to draw
                    XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default);

                    if (imageData != null && imageData.Length > 0)
                    {
                        XImage image = null;
                        MemoryStream stream = null;
                        try
                        {
                            // build an image from the stream
                            stream = new MemoryStream(imageData);
                            image = XImage.FromStream(stream);
                            // Pixels are converted to points at 72 points per inch. For example,
                            // 300 px at 150 dpi gives 144 pt. Both dimensions use the horizontal
                            // resolution.
                            imageWidth = image.PixelWidth * 72 / image.HorizontalResolution;
                            imageHeight = image.PixelHeight * 72 / image.HorizontalResolution;

                            // draw the image onto the page
                            gfx.DrawImage(image, Math.Max(0, pageWidth - imageWidth - 30), 30, imageWidth, imageHeight);
                        }
                        finally
                        {
                            // The image has already been drawn here, so both the stream and the
                            // image can be released.
                            stream?.Dispose();
                            image?.Dispose();
                        }
                    }

                    // create title font and text formatter
                    var fontTitle = new XFont(fontName, 20, XFontStyleEx.Regular, options);
                    var formatter = new XTextFormatter(gfx);

                    // draw the title
                    formatter.DrawString(title, fontTitle, XBrushes.Black, new XRect(40, 30, Math.Max(0, pageWidth - imageWidth - 70), headerHeight - 40), XStringFormats.TopLeft);

                    // draw line below header
                    gfx.DrawLine(XPens.Black, 0, headerHeight, pageWidth, headerHeight);

                    if(addBackground)
                    {
                        // The background sits inside 40 pt side margins. The text rectangle below
                        // is inset a further 10 pt on each side.
                        var backgroundRect = new XRect(40, headerHeight + 10, pageWidth - 80, pageHeight - headerHeight - 40);
                        gfx.DrawRectangle(XBrushes.LightGray, backgroundRect);
                    }

                    

                    // create text font and draw content
                    var fontText = new XFont(fontName, 14, XFontStyleEx.Regular, options);
                    var boundingRect = new XRect(50, headerHeight + 20, pageWidth - 100, pageHeight - headerHeight - 50);
                    formatter.DrawString(text, fontText, XBrushes.Black, boundingRect, XStringFormats.TopLeft);
                }
                else
                {
                    // Nothing is drawn when no graphics object is available, but the empty page
                    // stays in the document.
                    LantavoTracer.TraceError("Could not create a XGraphixs object to draw to the pdf page.");
                }
            }
            else
            {
                LantavoTracer.TraceError("Could not create a page for the pdf document.");
            }
        }
        #endregion
    }
}
