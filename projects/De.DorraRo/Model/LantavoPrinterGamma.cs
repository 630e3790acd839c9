using System;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Conversions of gamma values.
    /// </summary>
    public static class LantavoPrinterGamma
    {
        /// <summary>
        /// Converts a modified gamma, symmetric around 0, into a gamma: 0 gives 1, +1 gives 2 and
        /// -1 gives 0.5.
        /// </summary>
        public static double ModifiedGamma2Gamma(double modifiedGamma)
        {
            return modifiedGamma >= 0 ? 1.0 + modifiedGamma : 1.0 / (1.0 - modifiedGamma);
        }

        /// <summary>The inverse of <see cref="ModifiedGamma2Gamma"/>; gamma must be positive.</summary>
        public static double Gamma2ModifiedGamma(double gamma)
        {
            if (gamma <= 0) throw new ArgumentOutOfRangeException(nameof(gamma), gamma, "Gamma must be positive");
            return gamma >= 1 ? gamma - 1.0 : 1.0 - 1.0 / gamma;
        }
    }
}
