namespace De.Lantavo.Printer
{
    using System.Collections.Generic;
    using System.Linq;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Helpers for targets: the comparer by id and the host printer of a target list.
    /// </summary>
    public static class LantavoTarget
    {
        /// <summary>
        /// Compares targets by their id.
        /// </summary>
        public static readonly IEqualityComparer<ILantavoTarget> IdComparer = new LantavoDelegateComparer<ILantavoTarget>((x, y) => x.Id == y.Id);

        /// <summary>
        /// The installed printer of the targets that is the host printer; null if none is.
        /// </summary>
        public static LantavoInstalledPrinter HostPrinter(this IEnumerable<ILantavoTarget> targets)
        {
            return targets?.OfType<LantavoInstalledPrinter>().FirstOrDefault(x => x.IsHostPrinter);
        }

        /// <summary>
        /// The installed printers of the targets that are guest printers.
        /// </summary>
        public static IEnumerable<LantavoInstalledPrinter> GuestPrinter(this IEnumerable<ILantavoTarget> targets)
        {
            return targets?.OfType<LantavoInstalledPrinter>().Where(x => x.IsGuestPrinter).ToList() ?? new List<LantavoInstalledPrinter>();
        }
    }
}
