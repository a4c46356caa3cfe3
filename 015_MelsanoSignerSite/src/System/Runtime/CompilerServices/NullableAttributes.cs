/*
 * Declares two internal attributes that carry nullability data as raw bytes. NullableAttribute
 * stores a byte array and can target types, members, parameters, return values and generic
 * parameters. NullableContextAttribute stores a single byte for classes, structs, methods,
 * interfaces and delegates.
 */
namespace System.Runtime.CompilerServices;

#pragma warning disable

using System;



[AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
internal sealed class NullableAttribute : Attribute
{
    public readonly byte[] NullableFlags;

    /// <summary>
    /// A single flag is wrapped in a one-element array, so NullableFlags has the same shape
    /// whichever constructor is used.
    /// </summary>
    public NullableAttribute(byte flag){ NullableFlags = new byte[] {flag}; }
    public NullableAttribute(byte[] flags){ NullableFlags = flags; }
}

[AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Method |
    AttributeTargets.Interface |
    AttributeTargets.Delegate,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class NullableContextAttribute : Attribute
{
    public readonly byte Flag;

    public NullableContextAttribute(byte flag){ Flag=flag;}
}
