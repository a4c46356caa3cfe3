/*
 * Empty internal marker attribute for structs, parameters, properties or return values, applied
 * once and not inherited.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
