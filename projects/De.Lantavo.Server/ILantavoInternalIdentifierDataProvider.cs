/*
 * Declares an internal source that returns a map from string keys to sequences of strings.
 */
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    internal interface ILantavoInternalIdentifierDataProvider
    {
        IDictionary<string, IEnumerable<string>> GetData();
    }
}
