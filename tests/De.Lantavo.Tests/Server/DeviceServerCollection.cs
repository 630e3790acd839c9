using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Tests that start the printer and media managers run one after the other: the media caches read their
    /// configuration section when made, and Mono's configuration does not take two first reads at once.
    /// </summary>
    [CollectionDefinition(Name)]
    public class DeviceServerCollection
    {
        public const string Name = "DeviceServer";
    }
}
