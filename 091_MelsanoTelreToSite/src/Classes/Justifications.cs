namespace Melsano.TelreTo.Site.Classes;

/// <summary>Justifications given where a code-analysis rule is suppressed.</summary>
internal static class Justifications
{
    public const string ModelClassInstantiatedUsingReflection = "The model is instantiated by the serializer through reflection.";
}
