// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Parameters
{
    using Ninject.Planning.Targets;

    /// <summary>
    /// A value given with a request or a binding for the instance being created.
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// The parameter's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Whether the value is given for the target.
        /// </summary>
        bool AppliesTo(ITarget target);

        /// <summary>
        /// The value for the target.
        /// </summary>
        object GetValue(ITarget target);
    }
}
