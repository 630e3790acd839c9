namespace De.DorraRo.Model
{
    /// <summary>
    /// A corner of a page, e.g. where the legend of a drawing lies.
    /// </summary>
    public enum LantavoCorner
    {
        Undefined = 0,
        Unknown = 1,
        NotDetermined = 2,
        LeftTop = 3,
        RightTop = 4,
        LeftBottom = 5,
        RightBottom = 6,
        BottomRight = RightBottom,
    }
}
