namespace De.DorraRo
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The version of a program (its assembly), e.g. to compare with the server's version at log-on.
    /// </summary>
    public sealed class LantavoProgramVersionInfo
    {
        public LantavoProgramVersionInfo(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            this.Version = assembly.GetName().Version;
        }

        /// <summary>
        /// The assembly version.
        /// </summary>
        public Version Version { get; }

        public override string ToString()
        {
            return this.Version.ToString();
        }
    }
}
