namespace De.Lantavo.GraphicsEngine.ManagedCore
    {
    /// <summary>
    /// Creates graphics engine instances.
    /// </summary>
    public interface ILantavoGraphicsEngineAbstractFactory
        {
        /// <summary>
        /// Creates a graphics engine instance.
        /// </summary>
        ILantavoGraphicsEngineCore CreateGraphicsEngineCoreInstance(string gffPipeAndAppDomainNamePrefix, long id);
        }
    }
