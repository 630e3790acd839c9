namespace De.DorraRo.FileSystem
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// A class representing the result of an enumeration of network shares.
  /// </summary>
  public class LantavoNetworkShareResult
  {
    /// <summary>
    /// The <see cref="IEnumerable{LantavoShare}"/> resulting from the network enumeration.
    /// </summary>
    /// <value>
    /// The shares.
    /// </value>
    public IEnumerable<LantavoShare> Shares { get; private set; }

    /// <summary>
    /// The error resulting from the network enumeration.
    /// </summary>
    /// <value>
    /// The error.
    /// </value>
    public LantavoNetworkShareError Error { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoNetworkShareResult"/> class.
    /// </summary>
    /// <param name="error">The error which occured.</param>
    public LantavoNetworkShareResult(LantavoNetworkShareError error)
    {
      // LantavoNetworkShareError.None must never be used while initializing the class, since it would not make sense in this context.
      if (LantavoNetworkShareError.None == error)
      {
        // Exactly one of Shares or Error carries meaning. An error result always has null Shares
        // and an Error other than None.
        throw new ArgumentException(
          LantavoNewToolsPortable.ExceptionFormat("'{0}' is not valid", error),
          "error");
      }

      Shares = null;
      Error = error;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoNetworkShareResult"/> class.
    /// </summary>
    /// <param name="shares">The shares which have been read successfully.</param>
    public LantavoNetworkShareResult(IEnumerable<LantavoShare> shares)
    {
      if (null == shares)
      {
        throw new ArgumentNullException("shares");
      }
 
      // A success result always has Error None. An empty collection is valid and means no shares
      // were found.
      Shares = shares;
      Error = LantavoNetworkShareError.None;
    }
  }
}
