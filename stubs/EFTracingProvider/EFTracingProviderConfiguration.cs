// Stand-in for EFTracingProvider (a tracing wrapper around an ADO.NET connection), written from its callers in this repository.
namespace EFTracingProvider
{
    /// <summary>
    /// The provider's registration. A traced connection is made by wrapping a connection in an
    /// <see cref="EFTracingConnection"/>; the registration hands out the provider's invariant name.
    /// </summary>
    public static class EFTracingProviderConfiguration
    {
        /// <summary>
        /// The invariant name of the tracing provider.
        /// </summary>
        public const string ProviderInvariantName = "EFTracingProvider";

        /// <summary>
        /// Registers the provider and returns its invariant name.
        /// </summary>
        public static string RegisterProvider()
        {
            return ProviderInvariantName;
        }
    }
}
