using Xunit;

namespace De.Lantavo.Tests
{
    /// <summary>
    /// Tests that point the accounting database's connection string (a static of the context) at
    /// their own file run one after the other.
    /// </summary>
    [CollectionDefinition(Name)]
    public class AccountingDatabaseCollection
    {
        public const string Name = "AccountingDatabase";
    }
}
