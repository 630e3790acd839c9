namespace De.DalnoVel
{
    using System;

    using De.DorraRo.Model;

    /// <summary>
    /// Calculates histograms of job areas with the graphics engine, one after the other, for the
    /// colour picker and the adaptive black and white point of the filter chains.
    /// </summary>
    public interface ILantavoFilterChainManager
    {
        /// <summary>Queues the histogram of a part of an area for the colour picker.</summary>
        void EnqueueColorPickerCalculation(LantavoJobArea jobArea, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback);

        /// <summary>Queues the Lab histogram of a part of an area, in the colour space of the given print quality.</summary>
        void EnqueueLabColorPickerCalculation(LantavoJobArea jobArea, LantavoPrintQualitySetting printQualitySetting, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback);

        /// <summary>Queues the histogram of a whole area for its adaptive black and white point.</summary>
        void EnqueueAdaptiveBlackWhitePointCalculation(LantavoJobArea jobArea, Action<LantavoHistogram, LantavoJobArea> finishCallback);
    }
}
