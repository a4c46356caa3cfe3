namespace Melsano.Spa.Engine.Classes;

/// <summary>
/// Marks an API action, or every action of a controller, to be listed in the site's API document (the sites'
/// Swagger configurators look for it on the action and on its declaring class).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class DocumentedApiAttribute : Attribute
{
}
