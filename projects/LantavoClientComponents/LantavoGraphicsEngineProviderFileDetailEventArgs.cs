using System;
using De.DorraRo.Model;
namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// Used by EventHandlers transfering a file detail and allocated interaction id... 
  /// </summary>
  public class LantavoGraphicsEngineProviderFileDetailEventArgs : EventArgs
  {
    public LantavoFileDetail FileDetail { get; private set; }

    public Guid InteractionId { get; private set; }

    public Guid? CustomId { get; private set; }

    public LantavoGraphicsEngineProviderFileDetailEventArgs(LantavoFileDetail fileDetail, Guid interactionId, Guid? customId)
    {
      // Values are stored as given; fileDetail is not checked for null.
      FileDetail = fileDetail;
      InteractionId = interactionId;
      CustomId = customId;
    }
  }
}
