namespace Melsano.Signer.Site.Business.Util;

/// <summary>
/// A page area already taken by a positioned mark, which automatic signature placement has to
/// leave free (coordinates as the document marks keep them).
/// </summary>
public sealed record ReservedMarkArea(int? PageNumber, double TopLeftX, double TopLeftY, double Width, double Height);
