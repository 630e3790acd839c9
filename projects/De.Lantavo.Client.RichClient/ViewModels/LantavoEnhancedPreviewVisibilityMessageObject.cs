namespace De.Lantavo.Client.RichClient.ViewModels
{
  /// <summary>
  /// Immutable message: visibility is fixed when constructed, so receivers cannot alter it.
  /// </summary>
  class LantavoEnhancedPreviewVisibilityMessageObject
  {
    public string PreviewSpecifier
    {
      get;
      private set;
    }

    public bool PreviewVisible
    {
      get;
      private set;
    }

    /// <summary>
    /// Parameter previewSpecifier names the view ("Print", "Scan", "Copy", "Rename"); visible maps directly to PreviewVisible; true shows the preview.
    /// </summary>
    public LantavoEnhancedPreviewVisibilityMessageObject(string previewSpecifier, bool visible)
    {
      PreviewSpecifier = previewSpecifier;
      PreviewVisible = visible;
    }
  }
}
