namespace De.DorraRo.Model
{
    /// <summary>
    /// The unit of an OpenApi counter: its code and the name the accounting log writes for it.
    /// </summary>
    public class LantavoOpenApiCounterUnitInfo
    {
        public LantavoOpenApiCounterUnitInfo(long unit)
        {
            this.Unit = unit;
        }

        /// <summary>
        /// The unit code (0 metre, 1 decimetre, 2 square metre, 3 square decimetre, 4 number, 8 feet, 9 square feet).
        /// </summary>
        public long Unit { get; private set; }

        /// <summary>
        /// The unit as the accounting log writes it; empty for an unknown code.
        /// </summary>
        public string AccountingLogString
        {
            get
            {
                switch (this.Unit)
                {
                    case 0: return "m";
                    case 1: return "dm";
                    case 2: return "m2";
                    case 3: return "dm2";
                    case 4: return "number";
                    case 8: return "ft";
                    case 9: return "ft2";
                    default: return string.Empty;
                }
            }
        }
    }
}
