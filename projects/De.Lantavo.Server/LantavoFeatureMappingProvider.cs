namespace De.Lantavo.Server
{
    using System;
    using System.Globalization;

    using De.DorraRo;
    using De.Lantavo.Server.Mappings;

    /// <summary>
    /// Provides the mapping from the Featurestring to the Feature ID via the FeatureMapping resource file.
    /// </summary>
    public class LantavoFeatureMappingProvider : ILantavoMappingProvider<string, int>
    {
        /// <summary>
        /// Maps the feature string to the specific featureID from the given resource file FeatureMapping.resx.
        /// </summary>
        /// <param name="arg">
        /// The featurestring.
        /// </param>
        /// <returns>
        /// Returns the featureID. If the featurestring is not mapped or any other exception occurs, -1 is returned.
        /// </returns>
        public int Map(string arg)
        {
            // Stays -1 when the key has no resource entry or its text is not an integer, since the
            // parse then throws and is only traced.
            int result = -1;

            try
            {
                result = int.Parse(FeatureMapping.ResourceManager.GetString(arg, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "Could not successfully get the feature index for '{0}'.", arg);
            }

            return result;
        }
    }
}
