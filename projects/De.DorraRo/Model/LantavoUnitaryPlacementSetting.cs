using System;
using System.Collections.Generic;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The placement of several job areas edited as one: a value reads as the value all areas share
    /// (null where they differ), and writing a value writes it to every area.
    /// </summary>
    public class LantavoUnitaryPlacementSetting : LantavoUnitarySettingBase<LantavoPlacementSetting>
    {
        public LantavoUnitaryPlacementSetting()
        {
        }

        public LantavoUnitaryPlacementSetting(IEnumerable<LantavoPlacementSetting> settings)
        {
            this.SetSettings(settings);
        }

        public LantavoPlacementMode? PlacementMode
        {
            get { return this.Common(x => (LantavoPlacementMode?)x.PlacementMode); }
            set { this.SetAll(value, (x, v) => x.PlacementMode = v); }
        }

        public LantavoAnchorRoll? AnchorRoll
        {
            get { return this.Common(x => (LantavoAnchorRoll?)x.AnchorRoll); }
            set { this.SetAll(value, (x, v) => x.AnchorRoll = v); }
        }

        public bool? DoCropOnPrinterMargins
        {
            get { return this.Common(x => (bool?)x.DoCropOnPrinterMargins); }
            set { this.SetAll(value, (x, v) => x.DoCropOnPrinterMargins = v); }
        }

        public int? PageSizeId
        {
            get { return this.Common(x => (int?)x.PageSizeId); }
            set { this.SetAll(value, (x, v) => x.PageSizeId = v); }
        }

        public double? PageSizeWidth
        {
            get { return this.Common(x => (double?)x.PageSizeWidth); }
            set { this.SetAll(value, (x, v) => x.PageSizeWidth = v); }
        }

        public double? PageSizeHeight
        {
            get { return this.Common(x => (double?)x.PageSizeHeight); }
            set { this.SetAll(value, (x, v) => x.PageSizeHeight = v); }
        }

        public LantavoOrientation? PageSizeOrientation
        {
            get { return this.Common(x => (LantavoOrientation?)x.PageSizeOrientation); }
            set { this.SetAll(value, (x, v) => x.PageSizeOrientation = v); }
        }

        /// <summary>
        /// For a sheet fed by the bypass, turns the placement page to the orientation of the page as the user rotated
        /// it; roll placements keep their orientation.
        /// </summary>
        public void AdjustPageSizeOrientation(bool isBypassSelected, LantavoRotation userRotation, LantavoMillimeterSize pageSize)
        {
            if (!isBypassSelected || pageSize == null)
                return;
            var turned = userRotation == LantavoRotation.Rotate90 || userRotation == LantavoRotation.Rotate270;
            var orientation = pageSize.Orientation;
            this.PageSizeOrientation = !turned ? orientation : orientation == LantavoOrientation.Landscape ? LantavoOrientation.Portrait : LantavoOrientation.Landscape;
        }
    }
}
