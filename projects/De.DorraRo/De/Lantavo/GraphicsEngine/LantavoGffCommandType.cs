namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// The job a graphics engine command does. Callers name some jobs in two ways; the aliases
    /// name the same values.
    /// </summary>
    public enum LantavoGffCommandType
    {
        Print = 0,
        SeparatorSheet,
        Dither,
        MultipagePsSeparation,
        FileSizeDetection,
        PreviewGeneration,
        Preview = PreviewGeneration,
        PreviewGenerationTile,
        PreviewTiles = PreviewGenerationTile,
        HistogramGeneration,
        Scan,
        ScannerCommand,
        ScanProcessing,
        InteractiveScan,
        CreateTemplate,
        GetSsimCommand,
        GetPsnrCommand,
    }
}
