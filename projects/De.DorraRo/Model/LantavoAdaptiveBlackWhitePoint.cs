namespace De.DorraRo.Model
{
    /// <summary>
    /// The adaptive black and white points of a filter chain: an adaptive point gets its colour
    /// from the histogram of the image; until then its colour is not set.
    /// </summary>
    internal static class LantavoAdaptiveBlackWhitePoint
    {
        /// <summary>
        /// True when the chain has an adaptive black or white point whose colour is not yet
        /// calculated.
        /// </summary>
        public static bool NeedCalculation(LantavoFilterChain filterChain)
        {
            var blackWhitePoint = filterChain?.BlackWhitePoint;
            return blackWhitePoint != null && (IsOpen(blackWhitePoint.BlackPoint) || IsOpen(blackWhitePoint.WhitePoint));
        }

        /// <summary>
        /// Forgets the calculated colours of the adaptive points, so that they are calculated again.
        /// </summary>
        public static void Clear(LantavoFilterChain filterChain)
        {
            var blackWhitePoint = filterChain?.BlackWhitePoint;
            if (blackWhitePoint == null)
                return;
            if (blackWhitePoint.BlackPoint != null && blackWhitePoint.BlackPoint.IsAdaptive)
                blackWhitePoint.BlackPoint.Value = new LantavoColorQuad();
            if (blackWhitePoint.WhitePoint != null && blackWhitePoint.WhitePoint.IsAdaptive)
                blackWhitePoint.WhitePoint.Value = new LantavoColorQuad();
        }

        private static bool IsOpen(LantavoFilterColorPoint colorPoint)
        {
            return colorPoint != null && colorPoint.IsAdaptive && (colorPoint.Value == null || colorPoint.Value.Value0 < 0);
        }
    }
}
