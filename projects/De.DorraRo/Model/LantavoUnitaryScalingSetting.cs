using System;
using System.Collections.Generic;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The scaling of several job areas edited as one: a value reads as the value all areas share
    /// (null, or <see cref="NonUnitaryFactor"/> for the factor, where they differ), and writing a
    /// value writes it to every area.
    /// </summary>
    public class LantavoUnitaryScalingSetting : LantavoUnitarySettingBase<LantavoScalingSetting>
    {
        public const string ScaleByPropertyName = nameof(ScaleBy);
        public const string FactorPropertyName = nameof(Factor);

        /// <summary>
        /// The factor read when the areas are scaled by different factors.
        /// </summary>
        public const double NonUnitaryFactor = -1.0;

        public LantavoUnitaryScalingSetting()
        {
        }

        public LantavoUnitaryScalingSetting(IEnumerable<LantavoScalingSetting> settings)
        {
            this.SetSettings(settings);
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
    }
}
