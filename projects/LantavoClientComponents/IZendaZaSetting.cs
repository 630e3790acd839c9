namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The client setting of the local graphics engine (its helper processes).
    /// </summary>
    public interface IZendaZaSetting : ILantavoClientSetting
    {
        /// <summary>Gets the number of graphics engine processes.</summary>
        int NumberOfGffThreads { get; }

        /// <summary>Gets a value indicating whether idle graphics engine processes are ended.</summary>
        bool GffKillIdleGraphicsEngines { get; }

        /// <summary>Gets the data directory of the graphics engine.</summary>
        string GraphicsEngineDataPath { get; }

        /// <summary>Gets the debug directory of the graphics engine.</summary>
        string GraphicsEngineDebugPath { get; }

        /// <summary>Gets a value indicating whether the graphics engine traces verbosely.</summary>
        bool GffVerboseMode { get; }

        /// <summary>Gets the largest size text is rendered in.</summary>
        int MaximumTextRenderSize { get; }

        /// <summary>Gets a value indicating whether the extended gamut check is used.</summary>
        bool UseCheckGamutEx { get; }
    }
}
