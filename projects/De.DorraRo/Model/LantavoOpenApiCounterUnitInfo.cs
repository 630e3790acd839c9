namespace De.DorraRo.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// The unit of an OpenApi counter (code 0 m, 1 dm, 2 m², 3 dm², 4 pieces, 8 ft, 9 ft²) as the accounting log
    /// writes it.
    /// </summary>
    public class LantavoOpenApiCounterUnitInfo
    {
        private static readonly Dictionary<long, string> _accountingLogStrings = new Dictionary<long, string>
        {
            { 0, "m" }, { 1, "dm" }, { 2, "m2" }, { 3, "dm2" }, { 4, "pcs" }, { 8, "ft" }, { 9, "ft2" }
        };

        public LantavoOpenApiCounterUnitInfo(long unit)
        {
            this.Unit = unit;
        }

        public long Unit { get; private set; }

        /// <summary>
        /// The unit in the accounting log; empty for an unknown code.
        /// </summary>
        public string AccountingLogString
        {
            get
            {
                string text;
                return _accountingLogStrings.TryGetValue(this.Unit, out text) ? text : string.Empty;
            }
        }
    }
}
