/*
 * Empty sealed internal marker attribute carrying no data, allowed on types, constructors,
 * methods, properties, fields, events, interfaces and delegates.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
