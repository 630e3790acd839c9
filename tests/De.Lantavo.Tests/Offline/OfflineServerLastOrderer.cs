using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("De.Lantavo.Tests.Offline.OfflineServerLastOrderer", "De.Lantavo.Tests")]

namespace De.Lantavo.Tests.Offline
{
    /// <summary>
    /// Runs the offline server test after all other collections: stopping the offline server unloads its domain, and
    /// under Mono a domain that runs the server's shared generic code after such an unload can crash the process.
    /// </summary>
    public sealed class OfflineServerLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(x => x.DisplayName == nameof(OfflineServerTests) ? 1 : 0).ToList();
        }
    }
}
