namespace De.DorraRo.Model
{
    /// <summary>
    /// Rotation of an image, clockwise in steps of 90 degrees, plus the placement modes that choose
    /// a rotation. The four angles are 0 to 3 so that they can be compared and added; callers spell
    /// them in several ways, the aliases name the same values.
    /// </summary>
    public enum LantavoRotation
    {
        /// <summary>No rotation is defined.</summary>
        Undefined = -1,

        /// <summary>Not rotated.</summary>
        None = 0,
        NoRotation = None,
        Unrotated = None,
        Rotation0 = None,
        Rotation0Degree = None,

        /// <summary>Rotated by 90 degrees clockwise.</summary>
        Rotate90 = 1,
        Deg90 = Rotate90,
        Angle90 = Rotate90,
        Rotation90 = Rotate90,
        Rotation090 = Rotate90,
        Rotation90Degrees = Rotate90,
        Rotated90Degrees = Rotate90,
        R90Degrees = Rotate90,
        RotateCw90 = Rotate90,
        Right90 = Rotate90,
        Plus90 = Rotate90,

        /// <summary>Rotated by 180 degrees.</summary>
        Rotate180 = 2,
        Deg180 = Rotate180,
        Angle180 = Rotate180,
        Rotation180 = Rotate180,
        Rotation180Degrees = Rotate180,
        R180Degrees = Rotate180,

        /// <summary>Rotated by 270 degrees clockwise, that is 90 degrees counterclockwise.</summary>
        Rotate270 = 3,
        Deg270 = Rotate270,
        Angle270 = Rotate270,
        Rotation270 = Rotate270,
        Rotation270Degrees = Rotate270,
        Rotated270Degrees = Rotate270,
        R270Degrees = Rotate270,
        RotateCcw90 = Rotate270,
        Ccw90 = Rotate270,
        Left90 = Rotate270,
        Minus90 = Rotate270,
        CounterClockwise = Rotate270,
        Rotation90CounterClockwise = Rotate270,

        /// <summary>The rotation follows the document (scanner original).</summary>
        Document = 10,
        /// <summary>Rotated so that the image lies landscape.</summary>
        ToLand = 11,
        /// <summary>Rotated so that the top of the image stays the top of the page.</summary>
        ForceTopToTop = 12,
        /// <summary>OmniPort rotation by the printer without turning the sheet.</summary>
        OmniPortSimpleRotation0 = 20,
        OmniPortSimpleRotation90 = 21,
        OmniPortSimpleRotation180 = 22,
    }
}
