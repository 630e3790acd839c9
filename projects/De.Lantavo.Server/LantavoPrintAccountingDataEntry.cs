/*
 * Property-only record of one print accounting entry: job and file names, page and set counters,
 * original and printed size and resolution, media, per-channel coverage and output options, adding
 * nothing else to LantavoBaseAccountingDataEntry.
 */
using De.DalnoVel;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
  public class LantavoPrintAccountingDataEntry
    : LantavoBaseAccountingDataEntry
  {
    /// <summary>
    /// Accounting job identifier.
    /// parte of filename.
    /// </summary>
    public string JobName { get; set; }

    /// <summary>
    /// PageNumber with TotalPageNumber, and SetNumber with TotalSetNumber, form position-of-total
    /// pairs. Nothing here checks that a number stays within its total.
    /// </summary>
    public int PageNumber { get; set; }

    public int TotalPageNumber { get; set; }

    public int SetNumber { get; set; }

    public int TotalSetNumber { get; set; }

    /// <summary>
    /// Filename.
    /// </summary>
    public string FileName { get; set; }

    public LantavoPixelSize OriginalSize { get; set; }

    public LantavoResolution OriginalResolution { get; set; }

    public LantavoPixelSize PrintSize { get; set; }

    public LantavoResolution PrintResolution { get; set; }

    public string MediaName { get; set; }

    public int MediaType { get; set; }

    public int SubMediaType { get; set; }

    public double RollSize { get; set; }

    public string PageSize { get; set; }

    /// <summary>
    /// The four channel coverages and CoverageTotal are set independently; the total is not
    /// computed from them here.
    /// </summary>
    public double CoverageCyan { get; set; }

    public double CoverageMagenta { get; set; }

    public double CoverageYellow { get; set; }

    public double CoverageBlack { get; set; }

    public double CoverageTotal { get; set; }

    public bool Rotation { get; set; }

    public bool Folding { get; set; }

    public string GraphicsMode { get; set; }

    public string QualityMode { get; set; }

    public string Sender { get; set; }

    public string PresetName { get; set; }
  }
}
