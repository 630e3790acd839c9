namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Gives the model the targets (printers) and the sizes and borders they can print.
    /// </summary>
    public interface ILantavoTargetProvider
    {
        ObservableCollection<ILantavoTarget> Targets { get; }

        ILantavoTarget GetTargetById(long targetId);

        LantavoMillimeterSizePlain GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier);

        LantavoMillimeterSize GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier, int mediaSizeId, LantavoFeederType feederType, bool? doCropOnPrinterMargins);

        IEnumerable<LantavoMillimeterSizePlain> GetSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId);

        IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoFeederType feederType, int mediaSizeId);

        IEnumerable<LantavoMillimeterSizePlain> GetPossibleSizes(long targetId, LantavoFeederType feederType, int mediaSizeId);

        LantavoMillimeterBorder GetPrinterBorder(long targetId, LantavoMarginType marginType);

        /// <summary>
        /// The placement the target uses.
        /// </summary>
        LantavoPlacement GetPlacement(long targetId);
    }
}
