namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Priority of a graphics engine command. Commands with a lower value run first
    /// (see <see cref="LantavoGffCommand.CompareTo"/>). Callers spell the priorities in two ways;
    /// the aliases name the same values.
    /// </summary>
    public enum LantavoGffCommandPriority
    {
        /// <summary>Runs before everything else, e.g. scanner commands.</summary>
        High = 0,
        ImmediateHighPriority = High,

        /// <summary>Requests of a waiting client.</summary>
        ClientHigherPriority = 1,

        /// <summary>Normal work.</summary>
        Normal = 2,
        NormalPriority = Normal,

        /// <summary>Background work.</summary>
        Low = 3,
        LowPriority = Low,
    }
}
