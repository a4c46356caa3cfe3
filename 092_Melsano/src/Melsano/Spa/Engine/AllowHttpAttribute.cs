namespace Melsano.Spa.Engine;

/// <summary>
/// Specifies that HTTP (instead of HTTPS only) is allowed by the endpoint.
/// </summary>
public class AllowHttpAttribute : Attribute;
