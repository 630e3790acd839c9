namespace De.DalnoVel
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.GraphicsEngine;

    /// <summary>
    /// Calculates histograms of job areas with the graphics engine and applies them to the filter
    /// chains: a colour picked from a part of the image, or the adaptive black and white point of a
    /// whole area.
    /// </summary>
    public class LantavoFilterChainManager : ILantavoFilterChainManager
    {
    #region Private Fields

        /// <summary>Resolution of the histograms of rendered pages (raster pages are read at their own); enough to count the colours of an area.</summary>
        private const double _histogramResolution = 50;

        /// <summary>Part of the pixels that may lie beyond an adaptive black or white point.</summary>
        private const double _adaptiveClipFraction = 0.005;

        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;

        private readonly ConcurrentDictionary<Guid, LantavoFilterChainManagerQueueItem> _queueItems = new ConcurrentDictionary<Guid, LantavoFilterChainManagerQueueItem>();

    #endregion

    #region Constructors

        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="graphicsCoreCommandManager">The graphics engine that calculates the histograms.</param>
        public LantavoFilterChainManager(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager)
        {
            if (graphicsCoreCommandManager == null)
            {
                throw new ArgumentNullException("graphicsCoreCommandManager");
            }

            this._graphicsCoreCommandManager = graphicsCoreCommandManager;
            this._graphicsCoreCommandManager.ExecutingCommandFinished += this.GraphicsCoreCommandManager_ExecutingCommandDone;
            this._graphicsCoreCommandManager.ExecutingCommandError += this.GraphicsCoreCommandManager_ExecutingCommandDone;
            this._graphicsCoreCommandManager.ExecutingCommandCanceled += this.GraphicsCoreCommandManager_ExecutingCommandDone;
        }

    #endregion

    #region ILantavoFilterChainManager

        /// <inheritdoc />
        public void EnqueueColorPickerCalculation(LantavoJobArea jobArea, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback)
        {
            this.Enqueue(new LantavoFilterChainManagerQueueItem(jobArea, rectangle, finishCallback), LantavoColorManagementColorSpace.RGB);
        }

        /// <inheritdoc />
        public void EnqueueLabColorPickerCalculation(LantavoJobArea jobArea, LantavoPrintQualitySetting printQualitySetting, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback)
        {
            // The colours are counted in Lab whatever the print quality's colour space, as its Lab chain exchanges them.
            this.Enqueue(new LantavoFilterChainManagerQueueItem(jobArea, rectangle, finishCallback), LantavoColorManagementColorSpace.CieLab);
        }

        /// <inheritdoc />
        public void EnqueueAdaptiveBlackWhitePointCalculation(LantavoJobArea jobArea, Action<LantavoHistogram, LantavoJobArea> finishCallback)
        {
            this.Enqueue(new LantavoFilterChainManagerQueueItem(jobArea, jobArea?.Rectangle ?? new LantavoRelativeRectangle(0, 0, 1, 1), finishCallback), LantavoColorManagementColorSpace.RGB);
        }

    #endregion

    #region Apply

        /// <summary>Sets the adaptive black and white points of the scan's filter chain of the colour mode.</summary>
        public static void ApplyAdaptiveBlackWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting, LantavoColorMode colorMode)
        {
            ApplyAdaptiveBlackWhitePoint(histogram, scanSetting?.ScanQuality?.GetFilterChain(colorMode));
        }

        /// <summary>Sets the adaptive black and white points of the print quality's filter chain of the colour mode.</summary>
        public static void ApplyAdaptiveBlackWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting, LantavoColorMode colorMode)
        {
            ApplyAdaptiveBlackWhitePoint(histogram, printQualitySetting?.GetFilterChain(colorMode));
        }

        /// <summary>The picked colour becomes the black point of the colour scan.</summary>
        public static void ApplyColorPickerRgbBlackPoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            SetPoint(scanSetting?.FilterChainColor?.BlackWhitePoint?.BlackPoint, MeanColor(histogram, false));
        }

        /// <summary>The picked colour becomes the black point of the RGB print quality.</summary>
        public static void ApplyColorPickerRgbBlackPoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            SetPoint(printQualitySetting?.FilterChainRgb?.BlackWhitePoint?.BlackPoint, MeanColor(histogram, false));
        }

        /// <summary>The picked colour becomes the white point of the colour scan.</summary>
        public static void ApplyColorPickerRgbWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            SetPoint(scanSetting?.FilterChainColor?.BlackWhitePoint?.WhitePoint, MeanColor(histogram, false));
        }

        /// <summary>The picked colour becomes the white point of the RGB print quality.</summary>
        public static void ApplyColorPickerRgbWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            SetPoint(printQualitySetting?.FilterChainRgb?.BlackWhitePoint?.WhitePoint, MeanColor(histogram, false));
        }

        /// <summary>The picked grey becomes the black point of the mono scan.</summary>
        public static void ApplyColorPickerGrayBlackPoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            SetPoint(scanSetting?.FilterChainMono?.BlackWhitePoint?.BlackPoint, MeanColor(histogram, true));
        }

        /// <summary>The picked grey becomes the black point of the grey print quality.</summary>
        public static void ApplyColorPickerGrayBlackPoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            SetPoint(printQualitySetting?.FilterChainGray?.BlackWhitePoint?.BlackPoint, MeanColor(histogram, true));
        }

        /// <summary>The picked grey becomes the white point of the mono scan.</summary>
        public static void ApplyColorPickerGrayWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            SetPoint(scanSetting?.FilterChainMono?.BlackWhitePoint?.WhitePoint, MeanColor(histogram, true));
        }

        /// <summary>The picked grey becomes the white point of the grey print quality.</summary>
        public static void ApplyColorPickerGrayWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            SetPoint(printQualitySetting?.FilterChainGray?.BlackWhitePoint?.WhitePoint, MeanColor(histogram, true));
        }

        /// <summary>The picked colour is added to the grey corrections of the colour scan.</summary>
        public static void ApplyColorPickerGrayCorrection(LantavoHistogram histogram, LantavoScanSetting scanSetting)
        {
            AddGreyCorrection(scanSetting?.FilterChainColor?.GreyCorrection, MeanColor(histogram, false));
        }

        /// <summary>The picked colour is added to the grey corrections of the RGB print quality.</summary>
        public static void ApplyColorPickerGrayCorrection(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            AddGreyCorrection(printQualitySetting?.FilterChainRgb?.GreyCorrection, MeanColor(histogram, false));
        }

        /// <summary>The picked Lab colour is added to the colour exchanges of the Lab print quality, first exchanged for itself.</summary>
        public static void ApplyColorPickerLabColorExchange(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
        {
            var lab = histogram as LantavoHistogramLab;
            var filter = printQualitySetting?.FilterChainLab?.ColorExchange;
            if (lab == null || filter == null || lab.LChannel.Total == 0)
            {
                LantavoTracer.TraceWarning("No Lab colour to exchange.");
                return;
            }

            // a and b are counted shifted by 128 to fit the 256 levels.
            var color = new LantavoLabColorValue((byte)Mean(lab.LChannel), (short)(Mean(lab.AChannel) - 128), (short)(Mean(lab.BChannel) - 128));
            filter.ColorExchanges.Add(new LantavoColorExchange { SourceColor = color, TargetColor = new LantavoLabColorValue(color.ValueL, color.ValueA, color.ValueB) });
            filter.Active = true;
        }

    #endregion

    #region Private Methods

        private void Enqueue(LantavoFilterChainManagerQueueItem queueItem, LantavoColorManagementColorSpace colorSpace)
        {
            var jobPage = queueItem.JobArea.JobPage;
            var fileDetail = jobPage?.JobFile?.FileDetail;
            var pageDetail = jobPage?.PageDetail;
            if (fileDetail == null || pageDetail == null)
            {
                LantavoTracer.TraceWarning("No file details for the histogram of area {0}.", queueItem.JobArea.DisplayName);
                return;
            }

            var pageSize = pageDetail.Size;
            var rectangle = new LantavoMillimeterRectangle(
                pageSize.Width * queueItem.Rectangle.Position.Left,
                pageSize.Height * queueItem.Rectangle.Position.Top,
                pageSize.Width * queueItem.Rectangle.Size.Width,
                pageSize.Height * queueItem.Rectangle.Size.Height);
            string inputFile = string.IsNullOrWhiteSpace(fileDetail.DownloadFilePath) ? fileDetail.OriginalFileName : fileDetail.DownloadFilePath;

            var id = Guid.NewGuid();
            this._queueItems[id] = queueItem;
            this._graphicsCoreCommandManager.AddCommandFromParameter(new LantavoGffCommandParameterHistogram(
                LantavoGffCommandPriority.ClientHigherPriority, inputFile, fileDetail.FileType, fileDetail.ImageDataFormat, jobPage.PageIndex, rectangle, id,
                (pageDetail as LantavoRasterPageDetail)?.Resolution ?? new LantavoResolution(_histogramResolution), colorSpace, null, null));
        }

        private void GraphicsCoreCommandManager_ExecutingCommandDone(object sender, LantavoExecutingCommandEventArgs e)
        {
            LantavoFilterChainManagerQueueItem queueItem;
            if (!(e?.CommandParameter?.Tag is Guid) || !this._queueItems.TryRemove((Guid)e.CommandParameter.Tag, out queueItem))
            {
                return;
            }

            var histogram = e.Result as LantavoHistogram;
            if (histogram == null)
            {
                LantavoTracer.TraceWarning("No histogram calculated for area {0}.", queueItem.JobArea.DisplayName);
                return;
            }

            try
            {
                queueItem.FinishCallback(histogram, queueItem.JobArea);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private static void ApplyAdaptiveBlackWhitePoint(LantavoHistogram histogram, LantavoFilterChain filterChain)
        {
            var rgb = histogram as LantavoHistogramRgb;
            var blackWhitePoint = filterChain?.BlackWhitePoint;
            if (rgb == null || blackWhitePoint == null || rgb.RedChannel.Total == 0)
            {
                return;
            }

            if (blackWhitePoint.BlackPoint != null && blackWhitePoint.BlackPoint.IsAdaptive)
            {
                blackWhitePoint.BlackPoint.Value = new LantavoColorQuad(Level(rgb.RedChannel, _adaptiveClipFraction), Level(rgb.GreenChannel, _adaptiveClipFraction), Level(rgb.BlueChannel, _adaptiveClipFraction), -1);
            }

            if (blackWhitePoint.WhitePoint != null && blackWhitePoint.WhitePoint.IsAdaptive)
            {
                blackWhitePoint.WhitePoint.Value = new LantavoColorQuad(Level(rgb.RedChannel, 1 - _adaptiveClipFraction), Level(rgb.GreenChannel, 1 - _adaptiveClipFraction), Level(rgb.BlueChannel, 1 - _adaptiveClipFraction), -1);
            }
        }

        /// <summary>The lowest level below or at which the given part of the pixels lies.</summary>
        private static short Level(LantavoHistogramChannel channel, double fraction)
        {
            long limit = (long)Math.Ceiling(channel.Total * fraction);
            long count = 0;
            for (short level = 0; level < channel.HistogramData.Length; level++)
            {
                count += channel.HistogramData[level];
                if (count >= Math.Max(limit, 1))
                {
                    return level;
                }
            }

            return LantavoColorQuad.MaximumValue;
        }

        private static short Mean(LantavoHistogramChannel channel)
        {
            long total = channel.Total;
            return total == 0 ? (short)0 : (short)Math.Round(channel.HistogramData.Select((count, level) => (double)count * level).Sum() / total);
        }

        /// <summary>The mean colour of an RGB histogram (as grey: the mean of its channels); null for another histogram.</summary>
        private static LantavoColorQuad MeanColor(LantavoHistogram histogram, bool asGrey)
        {
            var rgb = histogram as LantavoHistogramRgb;
            if (rgb == null || rgb.RedChannel.Total == 0)
            {
                return null;
            }

            short red = Mean(rgb.RedChannel), green = Mean(rgb.GreenChannel), blue = Mean(rgb.BlueChannel);
            if (asGrey)
            {
                red = green = blue = (short)Math.Round((red + green + blue) / 3d);
            }

            return new LantavoColorQuad(red, green, blue, -1);
        }

        /// <summary>A picked colour replaces the point's colour; the point no longer follows the image.</summary>
        private static void SetPoint(LantavoFilterColorPoint colorPoint, LantavoColorQuad color)
        {
            if (colorPoint == null || color == null)
            {
                LantavoTracer.TraceWarning("No colour picked.");
                return;
            }

            colorPoint.Value = color;
            colorPoint.IsAdaptive = false;
        }

        private static void AddGreyCorrection(LantavoFilterGreyCorrection filter, LantavoColorQuad color)
        {
            if (filter == null || color == null)
            {
                LantavoTracer.TraceWarning("No colour picked.");
                return;
            }

            filter.GreyCorrections.Add(new LantavoGreyCorrection { Value = color });
            filter.Active = true;
        }

    #endregion
    }
}
