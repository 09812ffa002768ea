using System;

namespace ReadinessCheck.Annotations
{
    /// <summary>
    /// Marks a parameter, field or property whose value must never be null; only a hint for
    /// code analysis, the constructors still check their arguments themselves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Delegate | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
