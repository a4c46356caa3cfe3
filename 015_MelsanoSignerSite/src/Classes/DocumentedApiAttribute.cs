namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Marks an action as part of the published API: the Swagger configurator documents only marked
/// actions (and uploads).
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class DocumentedApiAttribute : Attribute
{
}
