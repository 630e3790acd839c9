using System;
using System.Collections.Generic;
using System.Reflection;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.DorraRo
{
  /// <summary>
  /// Source of the known types of the service and callback contracts: the printer-specific and
  /// derived data contracts that travel where the contract names their base type or an interface.
  /// The base data contracts name the same types with [KnownType] for runtimes that do not read
  /// ServiceKnownType.
  /// </summary>
  public static class LantavoPrinterSpecificTypesCache
  {
    private static readonly Type[] _knownTypes = new Type[]
    {
      typeof(LantavoFileInfoBasic),
      typeof(LantavoInstalledPrinter),
      typeof(LantavoPrinterStatePrinterSpecificOpenApi),
      typeof(LantavoRasterPageDetail),
      typeof(LantavoPdfPageDetail),
      typeof(LantavoPostscriptPageDetail),
      typeof(LantavoHpglPageDetail),
      typeof(LantavoDwfPageDetail),
      typeof(LantavoHistogramRgb),
      typeof(LantavoHistogramLab),
      typeof(LantavoFolder),
    };

    /// <summary>
    /// Called by WCF through ServiceKnownType("GetKnownTypes").
    /// </summary>
    public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
    {
      return _knownTypes;
    }
  }
}
