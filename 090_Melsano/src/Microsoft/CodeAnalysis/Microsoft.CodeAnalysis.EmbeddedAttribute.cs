/*
 * Declares an empty internal sealed attribute type with no members.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    sealed class EmbeddedAttribute : Attribute
    {
    }
}
