using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The scaling of several job areas edited as one: a value reads as the value all areas share
    /// (null, or <see cref="NonUnitaryFactor"/> for the factor, where they differ), and writing a
    /// value writes it to every area.
    /// </summary>
    public class LantavoUnitaryScalingSetting : INotifyPropertyChanged
    {
        public const string ScaleByPropertyName = nameof(ScaleBy);
        public const string FactorPropertyName = nameof(Factor);

        /// <summary>
        /// The factor read when the areas are scaled by different factors.
        /// </summary>
        public const double NonUnitaryFactor = -1.0;

        private readonly List<LantavoScalingSetting> _settings = new List<LantavoScalingSetting>();

        public LantavoUnitaryScalingSetting()
        {
        }

        public LantavoUnitaryScalingSetting(IEnumerable<LantavoScalingSetting> settings)
        {
            this.SetSettings(settings);
        }

        /// <summary>
        /// The scaling settings of the areas that are edited.
        /// </summary>
        public IReadOnlyList<LantavoScalingSetting> Settings
        {
            get { return this._settings; }
        }

        public LantavoScaleBy? ScaleBy
        {
            get { return this.Common(x => (LantavoScaleBy?)x.ScaleBy); }
            set { this.SetAll(value, (x, v) => x.ScaleBy = v); }
        }

        public double Factor
        {
            get { return this.Common(x => (double?)x.Factor) ?? NonUnitaryFactor; }
            set { this.SetAll(value == NonUnitaryFactor ? (double?)null : value, (x, v) => x.Factor = v); }
        }

        public double? Width
        {
            get { return this.Common(x => (double?)x.Width); }
            set { this.SetAll(value, (x, v) => x.Width = v); }
        }

        public double? Height
        {
            get { return this.Common(x => (double?)x.Height); }
            set { this.SetAll(value, (x, v) => x.Height = v); }
        }

        public bool? DoFitToPlacementPage
        {
            get { return this.Common(x => (bool?)x.DoFitToPlacementPage); }
            set { this.SetAll(value, (x, v) => x.DoFitToPlacementPage = v); }
        }

        /// <summary>
        /// Replaces the settings that are edited; every value may have changed.
        /// </summary>
        public void SetSettings(IEnumerable<LantavoScalingSetting> settings)
        {
            this._settings.Clear();
            if (settings != null)
                this._settings.AddRange(settings.Where(x => x != null));
            this.OnPropertyChanged(string.Empty);
        }

        private TValue? Common<TValue>(Func<LantavoScalingSetting, TValue?> read) where TValue : struct
        {
            if (this._settings.Count == 0)
                return null;
            var first = read(this._settings[0]);
            return this._settings.Skip(1).All(x => Nullable.Equals(read(x), first)) ? first : null;
        }

        /// <summary>
        /// Writes a value to every setting; null (values that differ) writes nothing.
        /// </summary>
        private void SetAll<TValue>(TValue? value, Action<LantavoScalingSetting, TValue> write, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) where TValue : struct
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
