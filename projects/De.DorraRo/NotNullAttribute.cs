namespace De.DorraRo
{
    using System;

    /// <summary>
    /// Marks a parameter, field, property or return value that must not be null (an annotation for readers and code analysis).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Method)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
