namespace De.Lantavo.Client.RichClient.ViewModels
{
  /// <summary>
  /// Immutable message: visibility is fixed when constructed, so receivers cannot alter it.
  /// </summary>
  class LantavoEnhancedPreviewVisibilityMessageObject
  {
    public bool ShowPreview
    {
      get;
      private set;
    }

    /// <summary>
    /// Parameter visible maps directly to ShowPreview; true shows the preview.
    /// </summary>
    public LantavoEnhancedPreviewVisibilityMessageObject(bool visible)
    {
      ShowPreview = visible;
    }
  }
}
