using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The placement of several job areas edited as one: a value reads as the value all areas share
    /// (null where they differ), and writing a value writes it to every area.
    /// </summary>
    public class LantavoUnitaryPlacementSetting : INotifyPropertyChanged
    {
        private readonly List<LantavoPlacementSetting> _settings = new List<LantavoPlacementSetting>();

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

        /// <summary>
        /// Replaces the settings that are edited; every value may have changed.
        /// </summary>
        public void SetSettings(IEnumerable<LantavoPlacementSetting> settings)
        {
            this._settings.Clear();
            if (settings != null)
                this._settings.AddRange(settings.Where(x => x != null));
            this.OnPropertyChanged(string.Empty);
        }

        private TValue? Common<TValue>(Func<LantavoPlacementSetting, TValue?> read) where TValue : struct
        {
            if (this._settings.Count == 0)
                return null;
            var first = read(this._settings[0]);
            return this._settings.Skip(1).All(x => Nullable.Equals(read(x), first)) ? first : null;
        }

        /// <summary>
        /// Writes a value to every setting; null (values that differ) writes nothing.
        /// </summary>
        private void SetAll<TValue>(TValue? value, Action<LantavoPlacementSetting, TValue> write, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) where TValue : struct
        {
            if (!value.HasValue)
                return;
            foreach (var setting in this._settings)
                write(setting, value.Value);
            this.OnPropertyChanged(propertyName);
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
