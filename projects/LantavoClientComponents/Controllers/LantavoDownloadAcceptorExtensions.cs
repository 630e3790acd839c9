namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;

    /// <summary>
    /// The answers of a download acceptor to a download it does not take.
    /// </summary>
    public static class LantavoDownloadAcceptorExtensions
    {
        /// <summary>
        /// Traces that the acceptor takes no download of the category and gives no path.
        /// </summary>
        public static Tuple<string, bool> GetDownloadPathUnhandled(this ILantavoDownloadAcceptor acceptor, LantavoInteractionCategory interactionCategory, string reason = null)
        {
            LantavoTracer.TraceWarning("{0} takes no download of {1}. {2}", acceptor?.GetType().Name, interactionCategory, reason);
            return null;
        }

        /// <summary>
        /// Traces that the acceptor takes no finished download of the category; gives false (not handled).
        /// </summary>
        public static bool InformDownloadFinishedUnhandled(this ILantavoDownloadAcceptor acceptor, LantavoInteractionCategory interactionCategory, string reason = null)
        {
            LantavoTracer.TraceWarning("{0} takes no finished download of {1}. {2}", acceptor?.GetType().Name, interactionCategory, reason);
            return false;
        }
    }
}
