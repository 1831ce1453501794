using System;

namespace Zendeno
{
    /// <summary>
    /// Marks a public type that is meant for the product's own tools, not for third parties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum)]
    public sealed class InternalUseAttribute : Attribute
    {
    }
}
