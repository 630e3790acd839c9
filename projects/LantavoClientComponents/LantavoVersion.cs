namespace De.Lantavo.Client.Common
{
  using System;

  /// <summary>
  /// A program version that may be unknown.
  /// </summary>
  public class LantavoVersion : IComparable<LantavoVersion>
  {
    private readonly Version _version;

    /// <summary>
    /// Initializes a new instance from a version text; an empty or unreadable text gives an unknown version.
    /// </summary>
    public LantavoVersion(string version)
    {
      Version parsed;
      _version = Version.TryParse(version ?? string.Empty, out parsed) ? parsed : null;
    }

    /// <summary>
    /// Creates the version of the text.
    /// </summary>
    public static LantavoVersion FromString(string version)
    {
      return new LantavoVersion(version);
    }

    /// <summary>
    /// Gets whether the version is unknown or 0.
    /// </summary>
    public bool IsZeroOrNaN()
    {
      return _version == null || _version == new Version(0, 0);
    }

    /// <inheritdoc />
    public int CompareTo(LantavoVersion other)
    {
      var mine = _version ?? new Version(0, 0);
      var theirs = other?._version ?? new Version(0, 0);
      return mine.CompareTo(theirs);
    }

    public static bool operator >=(LantavoVersion left, LantavoVersion right)
    {
      return left.CompareTo(right) >= 0;
    }

    public static bool operator <=(LantavoVersion left, LantavoVersion right)
    {
      return left.CompareTo(right) <= 0;
    }

    /// <inheritdoc />
    public override string ToString()
    {
      return _version?.ToString() ?? string.Empty;
    }
  }
}
