namespace De.DorraRo.Model
{
    /// <summary>
    /// Extension methods of <see cref="LantavoAnchorPage"/>.
    /// </summary>
    public static class LantavoAnchorPageExtensions
    {
        /// <summary>
        /// The anchor of a page after the page has been turned clockwise by the given rotation
        /// (e.g. TopLeft turned by 90 degrees is TopRight). Rotations other than the three turns
        /// leave the anchor as it is.
        /// </summary>
        public static LantavoAnchorPage AddRotation(this LantavoAnchorPage anchor, LantavoRotation rotation)
        {
            int turns;
            switch (rotation)
            {
                case LantavoRotation.Rotate90:
                    turns = 1;
                    break;
                case LantavoRotation.Rotate180:
                    turns = 2;
                    break;
                case LantavoRotation.Rotate270:
                    turns = 3;
                    break;
                default:
                    turns = 0;
                    break;
            }
            // Row and column from -1 to 1; one clockwise turn maps (x, y) to (-y, x).
            int x = (int)anchor % 3 - 1;
            int y = (int)anchor / 3 - 1;
            for (int i = 0; i < turns; i++)
            {
                int turnedX = -y;
                y = x;
                x = turnedX;
            }
            return (LantavoAnchorPage)((y + 1) * 3 + (x + 1));
        }
    }
}
