/*
 * Declares an EmbeddedAttribute with no members in the Microsoft.CodeAnalysis namespace. It can
 * only act as a marker on classes, structs, enums, interfaces and delegates.
 */
namespace Microsoft.CodeAnalysis
{
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
