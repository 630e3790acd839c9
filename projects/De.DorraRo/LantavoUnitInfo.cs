namespace De.DorraRo
{
    using System;
    using System.Globalization;

    /// <summary>
    /// One display unit of a unit system: its symbol and how many standard units (mm, mm²) it holds.
    /// </summary>
    public class LantavoUnitInfo
    {
        public LantavoUnitInfo(string symbol, double standardUnitsPerUnit)
        {
            this.Symbol = symbol;
            this.StandardUnitsPerUnit = standardUnitsPerUnit;
        }

        public string Symbol { get; private set; }

        public double StandardUnitsPerUnit { get; private set; }

        /// <summary>
        /// A value in standard units in this unit, rounded to two decimals.
        /// </summary>
        public double FromStandardRounded(double standardValue)
        {
            return Math.Round(standardValue / this.StandardUnitsPerUnit, 2);
        }

        /// <summary>
        /// A value in standard units as text in this unit (two decimals), followed by the symbol
        /// unless <paramref name="withoutSymbol"/> is set.
        /// </summary>
        public string MakeValueStringFromStandard(double standardValue, bool withoutSymbol, CultureInfo culture)
        {
            var text = this.FromStandardRounded(standardValue).ToString("N2", culture);
            return withoutSymbol ? text : text + " " + this.Symbol;
        }
    }
}
