using System;
using System.IO;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Where the graphics engine and its helper process are found.
    /// </summary>
    public static class BelriVoFactory
    {
        /// <summary>
        /// File name of the helper process that runs the graphics engine.
        /// </summary>
        public const string ClientProcessFileName = "De.Lantavo.Ipc.exe";

        private static string _graphicsEngineFolder;

        /// <summary>
        /// Gets or sets the folder of the graphics engine files; by default the folder of this assembly.
        /// </summary>
        public static string GraphicsEngineFolder
        {
            get { return _graphicsEngineFolder ?? ApplicationFolder(); }
            set { _graphicsEngineFolder = value; }
        }

        /// <summary>
        /// Full path of the helper process, beside this assembly.
        /// </summary>
        public static string ClientProcessPath()
        {
            return Path.Combine(ApplicationFolder(), ClientProcessFileName);
        }

        /// <summary>
        /// The folder the assembly was loaded from (not its shadow copy).
        /// </summary>
        private static string ApplicationFolder()
        {
            return Path.GetDirectoryName(new Uri(typeof(BelriVoFactory).Assembly.CodeBase).LocalPath);
        }
    }
}
