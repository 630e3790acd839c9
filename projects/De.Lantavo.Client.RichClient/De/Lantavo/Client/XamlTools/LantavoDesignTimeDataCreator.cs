/*
 * Builds a fully populated in-memory printer object graph with fixed sample values, with Printer()
 * as the entry point that composes the other builders. Printer() first creates the media size
 * list, because two of its feeders take their loaded media size from that list by Id. It then adds
 * four feeders, four colorant cartridges, two exit trays and one folder finishing device. No state
 * is shared between calls, and every call returns new objects.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Client.XamlTools
{
    public static class LantavoDesignTimeDataCreator
    {
        /// <summary>
        /// Builds an installed colorant cartridge whose display color is derived from the colorant
        /// color and whose level is stored as a percentage.
        /// </summary>
        public static LantavoColorantCartridge Colorant(LantavoColorantColor color, double fillLevel)
        {
            var colorant = new LantavoColorantCartridge
            {
                Installed = new LantavoInstallInfoBidi {Installed = true},
                Color = new LantavoCartridgeColor()
            };

            colorant.Color.Color = color;
            colorant.Color.DisplayColor = new LantavoColorantDisplayColor();

            // Colors map to RGB as follows: Magenta 255,0,255, Yellow 255,255,0 and Cyan
            // 0,255,255.
            switch (color)
            {
                case LantavoColorantColor.Magenta:
                    colorant.Color.DisplayColor.Blue = 255;
                    colorant.Color.DisplayColor.Green = 0;
                    colorant.Color.DisplayColor.Red = 255;
                    break;
                case LantavoColorantColor.Yellow:
                    colorant.Color.DisplayColor.Blue = 0;
                    colorant.Color.DisplayColor.Green = 255;
                    colorant.Color.DisplayColor.Red = 255;
                    break;
                case LantavoColorantColor.Cyan:
                    colorant.Color.DisplayColor.Blue = 255;
                    colorant.Color.DisplayColor.Green = 255;
                    colorant.Color.DisplayColor.Red = 0;
                    break;
                // Black and any other enum value share this branch, so an unlisted color shows as
                // 0,0,0.
                case LantavoColorantColor.Black:
                default:
                    colorant.Color.DisplayColor.Blue = 0;
                    colorant.Color.DisplayColor.Green = 0;
                    colorant.Color.DisplayColor.Red = 0;
                    break;
            }

            // The fill level is stored unchanged with no range check, so a value of 150 stays 150
            // with Unit Percent.
            colorant.Level = new LantavoCartridgeLevel();
            colorant.Level.Unit = LantavoCartridgeUnit.Percent;
            colorant.Level.Level = fillLevel;
            return colorant;
        }

        /// <summary>
        /// Builds an installed feeder whose loaded media is read-only and whose state flags are
        /// derived from the remaining-paper percentage.
        /// </summary>
        public static LantavoFeeder Feeder(LantavoFeederType feederType, uint index, LantavoMediaSize mediaSize, double percentage)
        {
            var feeder = new LantavoFeeder();
            // Only a non-zero index sets Name, so index 3 gives "3" and index 0 leaves Name unset.
            // InvariantCulture keeps the digits independent of the current culture.
            if (index > 0)
            {
                feeder.Name = index.ToString(CultureInfo.InvariantCulture);
            }

            feeder.Installed = new LantavoInstallInfoBidi {Installed = true};
            feeder.Type = feederType;
            feeder.Index = index;
            feeder.LoadedMedia = new LantavoLoadedMedia();
            feeder.LoadedMedia.MediaSize = new LantavoMediaSizeBidi();
            // The empty ExcludedFeeders collection is created before any merge, so it exists even
            // when mediaSize is null.
            feeder.LoadedMedia.MediaSize.ExcludedFeeders = new ObservableCollection<uint>();
            // A null mediaSize leaves the loaded size without merged values, as the main and
            // bypass feeders in Printer() do.
            if (mediaSize != null)
            {
                feeder.LoadedMedia.MediaSize.Merge(mediaSize);
            }

            // Media size, media id and media type are all marked ReadOnly, while the feeder state
            // below is InitiallyWriteable.
            feeder.LoadedMedia.MediaSize.UpdateMode = LantavoUpdateMode.ReadOnly;
            feeder.LoadedMedia.RemainingPaper = new LantavoRemainingPaperBidi();
            // A capacity of 100 in Percent units means Value reads directly as percent full.
            feeder.LoadedMedia.RemainingPaper.Capacity = 100;
            feeder.LoadedMedia.RemainingPaper.Unit = LantavoFeederUnit.Percent;
            feeder.LoadedMedia.RemainingPaper.Value = percentage;

            feeder.LoadedMedia.MediaIdBidi = new LantavoMediaIdBidi();
            feeder.LoadedMedia.MediaIdBidi.UpdateMode = LantavoUpdateMode.ReadOnly;

            feeder.LoadedMedia.MediaTypeBidi = new LantavoMediaTypeBidi();
            feeder.LoadedMedia.MediaTypeBidi.UpdateMode = LantavoUpdateMode.ReadOnly;
            feeder.LoadedMedia.MediaTypeBidi.MediaTypeDisplayName = "Bond";
            feeder.State = new LantavoFeederState();
            feeder.State.UpdateMode = LantavoUpdateMode.InitiallyWriteable;

            // The flags follow these thresholds: exactly 0.0 ORs in Empty, above 0 but below 10
            // ORs in LowPaper, and 10 or more adds nothing. For example, 0 gives Empty, 5 gives
            // LowPaper and 75 gives no flag. A negative value also lands in the LowPaper branch.
            if (percentage == 0.0)
            {
                feeder.State.Errors |= LantavoFeederErrors.Empty;
            }
            else if (percentage < 10.0)
            {
                feeder.State.Warnings |= LantavoFeederWarnings.LowPaper;
            }

            return feeder;
        }

        /// <summary>
        /// Builds two cut media sizes: Id 1 "ISO A0" at 841 by 1189 and Id 2 "ISO A1" at 594 by
        /// 841. Printer() looks these up by their Ids.
        /// </summary>
        public static LantavoMediaSizeList MediaSizeList()
        {
            var mediaSizelist = new LantavoMediaSizeList {MediaSizes = new ObservableCollection<LantavoMediaSize>()};
            mediaSizelist.MediaSizes.Add(new LantavoMediaSize
            {
                CutType = LantavoMediaCutType.Cut,
                DisplayName = "ISO A0",
                Id = 1,
                X = 841,
                Y = 1189,
                ExcludedFeeders = new ObservableCollection<uint>()
            });

            mediaSizelist.MediaSizes.Add(new LantavoMediaSize
            {
                CutType = LantavoMediaCutType.Cut,
                DisplayName = "ISO A1",
                Id = 2,
                X = 594,
                Y = 841,
                ExcludedFeeders = new ObservableCollection<uint>()
            });

            return mediaSizelist;
        }

        /// <summary>
        /// The media size list must be assigned before the feeders are built, since feeders 1 and 2
        /// search it. FirstOrDefault yields null for a missing Id, which Feeder accepts.
        /// </summary>
        public static LantavoInstalledPrinter Printer()
        {
            var printer = new LantavoInstalledPrinter();
            printer.DisplayName = "DORRELOR C7800";

            printer.PrinterStateInfo = new LantavoPrinterStateInfo();
            printer.PrinterStateInfo.MediaSizes = MediaSizeList();
            printer.PrinterStateInfo.Feeders = new ObservableCollection<LantavoFeeder>();

            // The four feeders are: main feeder 0 with no media at 0% (Empty), roll feeder 1 with
            // A0 at 75%, roll feeder 2 with A1 at 5% (LowPaper), and bypass 3 with no media at 0%
            // (Empty).
            var feeder0 = Feeder(LantavoFeederType.MainFeeder, 0, null, 0);
            var feeder1 = Feeder(LantavoFeederType.RollFeeder, 1,
                printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == 1), 75.0);
            var feeder2 = Feeder(LantavoFeederType.RollFeeder, 2,
                printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == 2), 5);
            var feeder3 = Feeder(LantavoFeederType.Bypass, 3, null, 0);

            printer.PrinterStateInfo.Feeders.Add(feeder0);
            printer.PrinterStateInfo.Feeders.Add(feeder1);
            printer.PrinterStateInfo.Feeders.Add(feeder2);
            printer.PrinterStateInfo.Feeders.Add(feeder3);

            printer.PrinterStateInfo.ColorantCartridges = new ObservableCollection<LantavoColorantCartridge>();
            // The cartridges are filled as follows: black 50, cyan 75, magenta 25 and yellow 100
            // percent.
            printer.PrinterStateInfo.ColorantCartridges.Add(Colorant(LantavoColorantColor.Black, 50));
            printer.PrinterStateInfo.ColorantCartridges.Add(Colorant(LantavoColorantColor.Cyan, 75));
            printer.PrinterStateInfo.ColorantCartridges.Add(Colorant(LantavoColorantColor.Magenta, 25));
            printer.PrinterStateInfo.ColorantCartridges.Add(Colorant(LantavoColorantColor.Yellow, 100));


            // These members receive new empty instances instead of being left unassigned.
            printer.PrinterStateInfo.WasteCartridges = new ObservableCollection<LantavoWasteCartridge>();
            printer.PrinterStateInfo.ExtraCartridges = new ObservableCollection<LantavoExtraCartridge>();
            printer.PrinterStateInfo.Firmware = new LantavoFirmwareInfo();
            printer.PrinterStateInfo.PrintHeads = new LantavoPrintHeads();
            printer.PrinterStateInfo.ProductInfo = new LantavoHardwareProductInfo();
            printer.PrinterStateInfo.State = new LantavoPrinterStateBidi();

            printer.PrinterStateInfo.ExitTray = new ObservableCollection<LantavoExitTray>();
            // The trays get indices 1 and 2, and the folder below refers to a tray only by this
            // index number.
            printer.PrinterStateInfo.ExitTray.Add(ExitTray(1, "Behind"));
            printer.PrinterStateInfo.ExitTray.Add(ExitTray(2, "Top"));

            // FinishingDevices is not assigned here, so it must already exist on a new
            // LantavoPrinterStateInfo or this line throws.
            printer.PrinterStateInfo.FinishingDevices.Items = new ObservableCollection<LantavoFinishingDeviceBase>();
            // Folder(1) points at the tray with Index 1, named "Behind".
            printer.PrinterStateInfo.FinishingDevices.Items.Add(Folder(1));

            return printer;
        }

        /// <summary>
        /// Builds an installed exit tray with the given index and name, plus empty maximum size,
        /// product info and state objects.
        /// </summary>
        private static LantavoExitTray ExitTray(int index, string displayName)
        {
            var exitTray = new LantavoExitTray();
            exitTray.DisplayName = displayName;
            exitTray.Index = index;
            exitTray.Installed = new LantavoInstallInfoBidi() {Installed = true};
            exitTray.MaximumSize = new LantavoSizeTupleBidi();
            exitTray.ProductInfo = new LantavoHardwareProductInfo();
            exitTray.State = new LantavoExitTrayState();
            return exitTray;
        }

        /// <summary>
        /// Builds an installed folder device tied to an exit tray by index, with empty minimum and
        /// maximum sizes, state and product info.
        /// </summary>
        private static LantavoFolder Folder(int exitTray)
        {
            var folder = new LantavoFolder();
            folder.DisplayName = "Folder";
            folder.ExitTray = exitTray;
            folder.Installed = new LantavoInstallInfoBidi() {Installed = true};
            folder.MaximumSize = new LantavoSizeTupleBidi();
            folder.MinimumSize = new LantavoSizeTupleBidi();
            folder.State = new LantavoFinishingDeviceState();
            folder.ProductInfo = new LantavoHardwareProductInfo();
            return folder;
        }
    }
}
