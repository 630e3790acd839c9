/*
 * Carries the user of a job together with its accounting field values keyed by integer; the
 * dictionary is created once and cannot be replaced by callers.
 */
using De.DorraRo.Model;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
  public class LantavoJobAccountingInfo
  {
    public LantavoUser User { get; set; }
    public Dictionary<int, string> AccountingFields { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public LantavoJobAccountingInfo()
    {
      AccountingFields = new Dictionary<int, string>();
    }
  }
}
