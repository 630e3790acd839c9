namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// The unit systems values are shown in (metric: m and m², imperial: ft and ft²; the standard
    /// units are mm and mm²) and the one currently chosen.
    /// </summary>
    public static class LantavoConversion
    {
        private static readonly LantavoUnitsInfo _metric = new LantavoUnitsInfo(false,
            new LantavoUnitInfo(DorraRoResource.Units_Meter_UnitSymbol, 1000.0),
            new LantavoUnitInfo(DorraRoResource.Units_SquareMeter_UnitSymbol, 1000.0 * 1000.0));

        private static readonly LantavoUnitsInfo _imperial = new LantavoUnitsInfo(true,
            new LantavoUnitInfo(DorraRoResource.Units_Feet_UnitSymbol, 304.8),
            new LantavoUnitInfo(DorraRoResource.Units_SquareFeet_UnitSymbol, 304.8 * 304.8));

        private static LantavoUnitsInfo _currentSystem = _metric;

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static IEnumerable<LantavoUnitsInfo> AvailableSystems
        {
            get { return new[] { _metric, _imperial }; }
        }

        public static LantavoUnitsInfo CurrentSystem
        {
            get { return _currentSystem; }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (ReferenceEquals(_currentSystem, value)) return;
                _currentSystem = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(CurrentSystem)));
            }
        }

        /// <summary>
        /// The system the culture's region uses; metric for a culture without a region.
        /// </summary>
        public static LantavoUnitsInfo GetFallbackSystem(CultureInfo culture)
        {
            if (culture == null || culture.IsNeutralCulture || string.IsNullOrEmpty(culture.Name))
            {
                return _metric;
            }

            try
            {
                return new RegionInfo(culture.Name).IsMetric ? _metric : _imperial;
            }
            catch (ArgumentException)
            {
                return _metric;
            }
        }
    }
}
