using System;
using System.Globalization;
using System.Text;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Makes the 8 x 8 stipple patterns with which a black and white output draws a grey.
    /// </summary>
    public class LantavoPrintPatternGenerator
    {
        /// <summary>The 8 x 8 ordered dither (Bayer) thresholds 0 to 63.</summary>
        private static readonly int[,] _thresholds =
        {
            { 0, 32, 8, 40, 2, 34, 10, 42 },
            { 48, 16, 56, 24, 50, 18, 58, 26 },
            { 12, 44, 4, 36, 14, 46, 6, 38 },
            { 60, 28, 52, 20, 62, 30, 54, 22 },
            { 3, 35, 11, 43, 1, 33, 9, 41 },
            { 51, 19, 59, 27, 49, 17, 57, 25 },
            { 15, 47, 7, 39, 13, 45, 5, 37 },
            { 63, 31, 55, 23, 61, 29, 53, 21 },
        };

        /// <summary>
        /// The pattern that covers the given fraction (0 to 1) of the pixels, as 8 rows of two
        /// hex digits; the highest bit of a row is its leftmost pixel.
        /// </summary>
        public string GetPrintBWPatternAsString(double coverage)
        {
            int setPixels = (int)Math.Round(Math.Max(0, Math.Min(1, coverage)) * 64);
            var pattern = new StringBuilder(16);
            for (int row = 0; row < 8; row++)
            {
                int bits = 0;
                for (int column = 0; column < 8; column++)
                {
                    if (_thresholds[row, column] < setPixels)
                    {
                        bits |= 0x80 >> column;
                    }
                }
                pattern.Append(bits.ToString("X2", CultureInfo.InvariantCulture));
            }
            return pattern.ToString();
        }
    }
}
