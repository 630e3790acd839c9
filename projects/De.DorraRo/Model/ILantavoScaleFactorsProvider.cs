using System.Collections.Generic;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the scale factors that are offered as scaling presets (1.0 = 100 %).
    /// </summary>
    public interface ILantavoScaleFactorsProvider
    {
        IEnumerable<double> ScaleFactors { get; }
    }
}
