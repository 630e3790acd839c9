namespace De.Lantavo.GraphicsEngine.ManagedCore
    {
    using System.Diagnostics.CodeAnalysis;
    using De.DorraRo;

    /// <summary>
    /// The fabrique for creating instances of <see cref="LantavoGraphicsEngineCore"/>.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1412:StoreFilesAsUtf8", Justification = "Auto transformation from some core change.")]
    public class BelriVo : ILantavoGraphicsEngineAbstractFactory
        {
        /// <summary>
        /// Settings kept so every created engine instance gets the same directories and verbose
        /// mode.
        /// </summary>
        private string _graphicsEngineDirectory;
        private string _graphicsEngineDataDirectory;
        private string _graphicsEngineDebugPath;
        private bool _verboseMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="BelriVo"/> class.
        /// </summary>
        /// <param name="graphicsEngineDirectory">The directory of the graphics engine (i.e. GFF)</param>
        /// <param name="graphicsEngineDataDirectory">The data directory</param>
        /// <param name="graphicsEngineDebugPath">The path of the folder where log files shall be written.</param>
        /// <param name="verboseMode">If <c>true</c>, the gff messages will be written to the gff log file.</param>
        public BelriVo(string graphicsEngineDirectory, string graphicsEngineDataDirectory, string graphicsEngineDebugPath, bool verboseMode)
            {
            this._graphicsEngineDirectory = graphicsEngineDirectory;
            this._graphicsEngineDataDirectory = graphicsEngineDataDirectory;
            this._graphicsEngineDebugPath = graphicsEngineDebugPath;
            this._verboseMode = verboseMode;
            }

        /// <summary>
        /// Creates an instance of <see cref="LantavoGraphicsEngineCore"/>.
        /// </summary>
        /// <param name="gffPipeAndAppDomainNamePrefix">The prefix for the <see cref="LantavoGffPipeThread"/> and the GFF <see cref="System.AppDomain"/>.</param>
        /// <param name="id">The id of the gff instance.</param>
        /// <returns>
        /// A new graphics engine instance.
        /// </returns>
        [LantavoTraceEntryExit]
        public ILantavoGraphicsEngineCore CreateGraphicsEngineCoreInstance(string gffPipeAndAppDomainNamePrefix, long id)
            {
            // The name prefix and id are not used; each call returns a new engine instance that
            // loads the engine in its constructor.
            return new LantavoGraphicsEngineCore(this._graphicsEngineDirectory, this._graphicsEngineDataDirectory, this._graphicsEngineDebugPath, this._verboseMode);
            }
        }
    }
