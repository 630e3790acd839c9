// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject
{
    using System;

    /// <summary>
    /// Thrown when the kernel cannot create an instance of a requested service.
    /// </summary>
    [Serializable]
    public class ActivationException : Exception
    {
        public ActivationException(string message)
            : base(message)
        {
        }

        public ActivationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
