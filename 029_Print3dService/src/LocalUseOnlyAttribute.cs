/*
 * Marker with no members, allowed once on classes, structs, methods and properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Print3dService
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class LocalUseOnlyAttribute : Attribute { }
}
