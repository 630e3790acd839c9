using System;
using De.DorraRo.Model;
namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// Used by EventHandlers transfering a page detail, index within the page detail sequence and allocated interaction id... 
  /// </summary>
  public class LantavoGraphicsEngineProviderPageDetailEventArgs : EventArgs
  {
    public LantavoPageDetail PageDetail { get; private set; }

    public int IndexWithinPageDetails { get; private set; }

    public Guid InteractionId { get; private set; }

    public Guid? CustomId { get; private set; }

    public LantavoGraphicsEngineProviderPageDetailEventArgs(LantavoPageDetail pageDetail, int indexWithinPageDetails, Guid interactionId, Guid? customId)
    {
      PageDetail = pageDetail;
      // Values are stored as given. Neither pageDetail nor indexWithinPageDetails is checked for
      // null or range.
      IndexWithinPageDetails = indexWithinPageDetails;
      InteractionId = interactionId;
      CustomId = customId;
    }
  }
}
