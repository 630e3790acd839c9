namespace De.DorraRo.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// The standard scale factors: the steps between the ISO A paper sizes (each step is the square root of two),
    /// from A0 to A4 (25 %) up to A4 to A0 (400 %).
    /// </summary>
    public class LantavoScaleFactorsProvider : ILantavoScaleFactorsProvider
    {
        private static readonly double[] Factors = { 0.25, 0.354, 0.5, 0.707, 1.0, 1.414, 2.0, 2.828, 4.0 };

        public IEnumerable<double> ScaleFactors
        {
            get { return Factors; }
        }
    }
}
