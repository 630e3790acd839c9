// Stand-in for WPF's PresentationFramework under Mono, written from the members that the shared library's dispatcher helper calls.
namespace System.Windows
{
    using System.Windows.Threading;

    /// <summary>
    /// The WPF application; there is none under Mono, so the dispatcher helper runs its work on the calling thread.
    /// </summary>
    public class Application : DispatcherObject
    {
        /// <summary>
        /// The running application: always null.
        /// </summary>
        public static Application Current
        {
            get { return null; }
        }
    }
}
