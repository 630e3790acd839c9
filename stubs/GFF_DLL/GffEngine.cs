// Stand-in for the native GFF graphics engine (GFF_DLL), written from the setup strings and calls of its managed wrapper.
// It reads its input (raster files, PDF/PostScript page sizes, its own dithered PGF files, a test picture for the
// scanner), and writes real output: preview and tile images, histograms, dithered files, print pages to a folder.
// PDF and PostScript pages are not rendered: they come out as white pages of the detected size.
namespace Gff
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// One engine instance: calls with an input and an output setup string, size detection and a scanner.
    /// </summary>
    public sealed class GffEngine
    {
        /// <summary>Result of a call: done.</summary>
        public const int Ok = 0;

        /// <summary>Result of a call: failed (see the log file).</summary>
        public const int Failed = 1;

        /// <summary>Result of a call: interrupted.</summary>
        public const int Interrupted = 2;

        /// <summary>Longest page side in pixels for unrendered (PDF/PostScript) pages.</summary>
        private const int MaximumPagePixels = 4000;

        private readonly string _debugPath;
        private readonly bool _verbose;
        private volatile bool _interrupt;
        private int _callNumber;
        private bool _scannerInitialized;
        private string _scannerJobParameter = string.Empty;

        public GffEngine(string engineDirectory, string dataDirectory, string debugPath, bool verbose)
        {
            this._debugPath = string.IsNullOrEmpty(debugPath) ? Path.GetTempPath() : debugPath;
            this._verbose = verbose;
            Directory.CreateDirectory(this._debugPath);
        }

        /// <summary>The log file of the last call.</summary>
        public string LastLogFile { get; private set; }

        /// <summary>Scanner status: state (1 ready, 6 busy, 8 not available), paper (1 none, 4 loaded), button (1 none), firmware, serial number.</summary>
        public event Action<int, int, int, string, string> ScannerStatus;

        /// <summary>Interrupts the running call at its next progress step.</summary>
        public void Interrupt()
        {
            this._interrupt = true;
        }

        /// <summary>Pages of a file with their sizes.</summary>
        public List<GffPageInfo> GetFileDetails(string fileName, bool extended, bool detectColor)
        {
            var log = new StringBuilder();
            log.AppendLine("size detection of " + fileName);
            var pages = GffFileInspector.Inspect(fileName, extended, detectColor);
            foreach (var page in pages)
            {
                log.AppendFormat(CultureInfo.InvariantCulture, "page {0}: kind {1}, {2:F1} x {3:F1} mm {4}", page.PageIndex, page.Kind, page.WidthMm, page.HeightMm, page.ErrorMessage).AppendLine();
            }
            this.WriteLog(log);
            return pages;
        }

        /// <summary>Runs a call; returns <see cref="Ok"/>, <see cref="Failed"/> or <see cref="Interrupted"/>.</summary>
        public int Call(string setupIn, string setupOut, GffCallbacks callbacks)
        {
            this._interrupt = false;
            callbacks = callbacks ?? new GffCallbacks();
            var log = new StringBuilder();
            log.AppendLine("in: " + setupIn).AppendLine("out: " + setupOut);
            try
            {
                this.Run(GffSetup.Parse(setupIn), GffSetup.Parse(setupOut), callbacks, log);
                log.AppendLine("done");
                return Ok;
            }
            catch (OperationCanceledException)
            {
                log.AppendLine("interrupted");
                return Interrupted;
            }
            catch (Exception exc)
            {
                log.AppendLine("failed: " + exc);
                return Failed;
            }
            finally
            {
                this.WriteLog(log);
            }
        }

        public int ScannerInit(string engineParameter, string scannerParameter, string jobParameter)
        {
            this._scannerInitialized = true;
            this._scannerJobParameter = jobParameter ?? string.Empty;
            this.RaiseScannerStatus();
            return Ok;
        }

        public int ScannerUpdate(string engineParameter, string scannerParameter, string jobParameter)
        {
            if (!this._scannerInitialized) return Failed;
            this._scannerJobParameter = jobParameter ?? string.Empty;
            this.RaiseScannerStatus();
            return Ok;
        }

        public int ScannerStop()
        {
            this._interrupt = true;
            this.RaiseScannerStatus();
            return Ok;
        }

        public int ScannerReset()
        {
            this._scannerJobParameter = string.Empty;
            this.RaiseScannerStatus();
            return Ok;
        }

        public int ScannerLightNormalization()
        {
            return this._scannerInitialized ? Ok : Failed;
        }

        /// <summary>Scans the test picture with the scan setup (/bits, /dpi, /xsize, /ysize in pixels; A4 where not given), streams it and writes it as the processing setup says (/scale, /config x_dpi, /writer and /out; nothing for /out_dummy).</summary>
        public int Scan(string setup, string processingSetup, GffCallbacks callbacks)
        {
            this._interrupt = false;
            callbacks = callbacks ?? new GffCallbacks();
            var log = new StringBuilder();
            log.AppendLine("scan: " + setup + " " + this._scannerJobParameter).AppendLine("processing: " + processingSetup);
            try
            {
                if (!this._scannerInitialized) throw new InvalidOperationException("scanner not initialized");
                var config = GffSetup.Parse(setup);
                double dpi = config.Number("dpi", 200);
                long width = (long)config.Number("xsize", 210 / 25.4 * dpi);
                long height = (long)config.Number("ysize", 297 / 25.4 * dpi);
                int bits = (int)config.Number("bits", 24);
                using (var picture = GffImaging.Reduce(GffImaging.TestPicture(width, height, dpi), bits))
                {
                    this.Progress(callbacks, 50);
                    Stream(picture, callbacks);
                    var processing = GffSetup.Parse(processingSetup ?? string.Empty);
                    var writer = processing.Group("writer");
                    var outGroup = processing.Group("out");
                    if (writer != null && outGroup != null)
                    {
                        var scaled = Scale(picture, processing.Group("scale"));
                        var resolution = processing.Groups("config").LastOrDefault(x => x.Has("x_dpi"));
                        if (resolution != null) scaled.SetResolution((float)resolution.Number("x_dpi", 0), (float)resolution.Number("y_dpi", 0));
                        GffImaging.Save(scaled, outGroup.Value("name"), writer.Value("type"));
                        if (!ReferenceEquals(scaled, picture)) scaled.Dispose();
                        log.AppendLine("written " + outGroup.Value("name"));
                    }
                }
                this.Progress(callbacks, 100);
                return Ok;
            }
            catch (OperationCanceledException)
            {
                return Interrupted;
            }
            catch (Exception exc)
            {
                log.AppendLine("failed: " + exc);
                return Failed;
            }
            finally
            {
                this.WriteLog(log);
            }
        }

        private void RaiseScannerStatus()
        {
            this.ScannerStatus?.Invoke(this._scannerInitialized ? 1 : 8, 4, 1, "GFF stand-in 1.0", "0000");
        }

        private void Run(GffSetup input, GffSetup output, GffCallbacks callbacks, StringBuilder log)
        {
            this.Progress(callbacks, 0);
            var gs = input.Group("gs");
            if (gs != null && gs.Value("pages") == "all")
            {
                this.SplitPages(gs, callbacks, log);
                return;
            }

            var pages = LoadInput(input);
            try
            {
                for (int index = 0; index < pages.Count; index++)
                {
                    this.Progress(callbacks, 10 + 80.0 * index / pages.Count);
                    var scaled = Scale(pages[index], input.Group("scale"));
                    if (!ReferenceEquals(scaled, pages[index]))
                    {
                        pages[index].Dispose();
                        pages[index] = scaled;
                    }
                    this.Write(pages[index], index, output, callbacks, log);
                }
            }
            finally
            {
                pages.ForEach(p => p.Dispose());
            }
            this.Progress(callbacks, 100);
        }

        private static List<Bitmap> LoadInput(GffSetup input)
        {
            var result = new List<Bitmap>();
            var reader = input.Group("reader") ?? GffSetup.Parse(string.Empty);
            foreach (var file in input.Groups("in"))
            {
                string name = file.Value("name");
                Bitmap page;
                if (GffImaging.IsPgf(name))
                {
                    page = GffImaging.ReadPgf(name);
                }
                else
                {
                    string header = GffFileInspector.Header(name);
                    if (header.StartsWith("%PDF", StringComparison.Ordinal) || header.StartsWith("%!", StringComparison.Ordinal))
                    {
                        page = VectorPage(name, (int)reader.Number("index", 0), reader.Number("x_dpi", 72), reader.Number("y_dpi", 72));
                    }
                    else
                    {
                        using (var image = Image.FromFile(name))
                        {
                            int index = (int)reader.Number("index", 0);
                            if (index > 0) image.SelectActiveFrame(FrameDimension.Page, index);
                            page = GffImaging.ToRgb(image);
                        }
                    }
                }
                if (reader.Has("cut_len"))
                {
                    var cut = GffImaging.Crop(page, (long)reader.Number("cut_x", 0), (long)reader.Number("cut_y", 0), (long)reader.Number("cut_len", page.Width), (long)reader.Number("cut_lin", page.Height));
                    page.Dispose();
                    page = cut;
                }
                result.Add(page);
            }

            var gs = input.Group("gs");
            if (gs != null)
            {
                result.Add(VectorPage(gs.Value("in"), (int)gs.Number("index", 0), gs.Number("x_dpi", 72), gs.Number("y_dpi", 72)));
            }

            var dummy = input.Group("in_dummy");
            if (dummy != null)
            {
                var label = input.Group("win_label");
                string text = label?.Value("text")?.Replace('\a', '\n');
                double dpi = input.Group("config")?.Number("x_dpi", 300) ?? 300;
                result.Add(GffImaging.Page((long)dummy.Number("len", 1000), Math.Max((long)dummy.Number("lin", 1), (long)(dpi * 2)), dpi, dpi, text));
            }

            if (input.Has("hg"))
            {
                throw new NotSupportedException("HP-GL/2 input is not rendered by this engine.");
            }
            if (result.Count == 0)
            {
                throw new ArgumentException("The setup names no input.");
            }
            return result;
        }

        /// <summary>A PDF or PostScript page as a white page of its size at the given resolution.</summary>
        private static Bitmap VectorPage(string fileName, int index, double dpiX, double dpiY)
        {
            double[] size;
            if (GffFileInspector.Header(fileName).StartsWith("%PDF", StringComparison.Ordinal))
            {
                var sizes = GffFileInspector.PdfPageSizes(fileName);
                size = sizes[Math.Min(index, sizes.Count - 1)];
            }
            else
            {
                int pages;
                string text;
                size = GffFileInspector.PostScriptPageSize(fileName, out pages, out text);
            }
            double width = size[0] / 72 * dpiX, height = size[1] / 72 * dpiY;
            double reduce = Math.Min(1, MaximumPagePixels / Math.Max(width, height));
            return GffImaging.Page((long)(width * reduce), (long)(height * reduce), dpiX * reduce, dpiY * reduce,
                string.Format(CultureInfo.InvariantCulture, "{0} page {1}", Path.GetFileName(fileName), index + 1));
        }

        private static Bitmap Scale(Bitmap page, GffSetup scale)
        {
            if (scale == null) return page;
            if (scale.Has("max_len") && scale.Has("max_lin"))
            {
                double factor = Math.Min(scale.Number("max_len", page.Width) / page.Width, scale.Number("max_lin", page.Height) / page.Height);
                return factor > 0 && factor != 1 ? GffImaging.Scale(page, factor, factor) : page;
            }
            double f = scale.Number("factor", 1);
            double fx = scale.Number("x_factor", f), fy = scale.Number("y_factor", f);
            return fx > 0 && fy > 0 && (fx != 1 || fy != 1) ? GffImaging.Scale(page, fx, fy) : page;
        }

        private void Write(Bitmap page, int index, GffSetup output, GffCallbacks callbacks, StringBuilder log)
        {
            var statistics = output.Group("statistics");
            if (statistics != null)
            {
                var counts = GffImaging.Histogram(page);
                var address = new IntPtr(long.Parse(statistics.Value("stat"), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                for (int channel = 0; channel < 3; channel++)
                {
                    Marshal.Copy(counts[channel], 0, address + channel * 256 * sizeof(int), 256);
                }
            }

            var outFile = output.Group("out_file");
            if (outFile != null)
            {
                GffImaging.Save(page, outFile.Value("name"), null);
                log.AppendLine("written " + outFile.Value("name"));
            }

            foreach (var tile in output.Groups("tpipe"))
            {
                var skipX = tile.Group("skip_x");
                var skipY = tile.Group("skip_y");
                using (var cut = GffImaging.Crop(page, (long)skipX.Number("offset", 0), (long)skipY.Number("offset", 0), (long)skipX.Number("len", page.Width), (long)skipY.Number("lin", page.Height)))
                {
                    var scaled = Scale(cut, tile.Group("scale"));
                    GffImaging.Save(scaled, tile.Group("out").Value("name"), tile.Group("writer")?.Value("type"));
                    if (!ReferenceEquals(scaled, cut)) scaled.Dispose();
                }
                this.Progress(callbacks, 90);
            }

            var writer = output.Group("writer");
            var outGroup = output.Group("out");
            if (writer != null && outGroup != null)
            {
                GffImaging.Save(page, outGroup.Value("name"), writer.Value("type"));
                log.AppendLine("written " + outGroup.Value("name"));
            }

            var plotter = output.Group("plotter");
            if (plotter != null)
            {
                this.Print(page, index, plotter, callbacks, log);
            }

            if (callbacks.Data != null)
            {
                Stream(page, callbacks);
            }
        }

        /// <summary>Prints a page: only folder targets (/directory) are reachable; the page is written there dithered.</summary>
        private void Print(Bitmap page, int index, GffSetup plotter, GffCallbacks callbacks, StringBuilder log)
        {
            string directory = plotter.Value("directory");
            if (string.IsNullOrEmpty(directory))
            {
                throw new IOException("Printer not reachable: " + (plotter.Group("out")?.Value("name") ?? plotter.Value("hostname")));
            }
            Directory.CreateDirectory(directory);
            string fileName = Path.Combine(directory, string.Format(CultureInfo.InvariantCulture, "print_{0:yyyyMMdd_HHmmss}_{1}_{2}.pgf", DateTime.Now, Guid.NewGuid().ToString("N").Substring(0, 8), index + 1));
            GffImaging.WritePgf(fileName, page);
            log.AppendLine("printed " + fileName);

            var counts = GffImaging.Histogram(page);
            double pixels = (double)page.Width * page.Height;
            double inked = 1 - (counts[0][255] + counts[1][255] + counts[2][255]) / (3 * pixels);
            double black = counts[0].Take(64).Sum() / pixels;
            callbacks.Coverage?.Invoke(index, inked, black);

            string returnInfo = plotter.Value("return_info_file");
            if (!string.IsNullOrEmpty(returnInfo))
            {
                File.AppendAllText(returnInfo, string.Format(CultureInfo.InvariantCulture, "page={0} file={1} length_mm={2:F1}{3}", index + 1, fileName, page.Height * 25.4 / page.VerticalResolution, Environment.NewLine));
            }
        }

        /// <summary>Writes each page of a PDF/PostScript file to its own file named after /n_out_prototype.</summary>
        private void SplitPages(GffSetup gs, GffCallbacks callbacks, StringBuilder log)
        {
            string input = gs.Value("in");
            string prototype = gs.Value("n_out_prototype");
            int pages;
            string text;
            bool pdf = GffFileInspector.Header(input).StartsWith("%PDF", StringComparison.Ordinal);
            List<string> parts = null;
            if (pdf)
            {
                pages = GffFileInspector.PdfPageSizes(input).Count;
            }
            else
            {
                GffFileInspector.PostScriptPageSize(input, out pages, out text);
                parts = SplitPostScript(text);
            }
            for (int index = 0; index < pages; index++)
            {
                this.Progress(callbacks, 100.0 * index / pages);
                string pageFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(prototype)), string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}", Path.GetFileNameWithoutExtension(prototype), index + 1, Path.GetExtension(prototype)));
                if (pdf)
                {
                    using (var page = VectorPage(input, index, gs.Number("x_dpi", 72), gs.Number("y_dpi", 72)))
                    {
                        GffImaging.WritePgf(pageFile, page);
                    }
                }
                else
                {
                    File.WriteAllText(pageFile, parts[index], Encoding.GetEncoding("ISO-8859-1"));
                }
                log.AppendLine("page " + pageFile);
                callbacks.PageFinished?.Invoke(pageFile, index);
            }
            this.Progress(callbacks, 100);
        }

        /// <summary>Prolog plus one page section per page.</summary>
        private static List<string> SplitPostScript(string text)
        {
            var starts = new List<int>();
            int at = -1;
            while ((at = text.IndexOf("%%Page:", at + 1, StringComparison.Ordinal)) >= 0)
            {
                if (at == 0 || text[at - 1] == '\n' || text[at - 1] == '\r') starts.Add(at);
            }
            if (starts.Count == 0) return new List<string> { text };
            string prolog = text.Substring(0, starts[0]);
            int trailer = text.IndexOf("%%Trailer", starts[starts.Count - 1], StringComparison.Ordinal);
            int end = trailer >= 0 ? trailer : text.Length;
            string tail = text.Substring(end);
            return starts.Select((s, i) => prolog + text.Substring(s, (i + 1 < starts.Count ? starts[i + 1] : end) - s) + tail).ToList();
        }

        /// <summary>Streams the lines of a page as 24 bit RGB packets.</summary>
        private static void Stream(Bitmap page, GffCallbacks callbacks)
        {
            int bytesPerLine = page.Width * 3;
            callbacks.DataInit?.Invoke(page.Width, page.Height, 24, bytesPerLine, page.HorizontalResolution, page.VerticalResolution);
            if (callbacks.Data == null) return;
            int stride;
            var pixels = GffImaging.Pixels(page, out stride);
            var data = new byte[bytesPerLine * page.Height];
            for (int y = 0; y < page.Height; y++)
                for (int x = 0; x < page.Width; x++)
                {
                    int i = y * stride + x * 3, o = y * bytesPerLine + x * 3;
                    data[o] = pixels[i + 2];
                    data[o + 1] = pixels[i + 1];
                    data[o + 2] = pixels[i];
                }
            int packet = callbacks.DataWidth > 0 ? (int)callbacks.DataWidth : bytesPerLine;
            for (int offset = 0; offset < data.Length; offset += packet)
            {
                int length = Math.Min(packet, data.Length - offset);
                var chunk = new byte[length];
                Buffer.BlockCopy(data, offset, chunk, 0, length);
                callbacks.Data(chunk, offset + length >= data.Length);
            }
        }

        private void Progress(GffCallbacks callbacks, double progress)
        {
            if (this._interrupt || (callbacks.Progress != null && !callbacks.Progress(progress)))
            {
                throw new OperationCanceledException();
            }
        }

        private void WriteLog(StringBuilder log)
        {
            string name = Path.Combine(this._debugPath, string.Format(CultureInfo.InvariantCulture, "gff_{0}_{1}.log", System.Diagnostics.Process.GetCurrentProcess().Id, Interlocked.Increment(ref this._callNumber)));
            try
            {
                File.WriteAllText(name, log.ToString());
                this.LastLogFile = name;
            }
            catch (IOException)
            {
                this.LastLogFile = string.Empty;
            }
        }
    }
}
