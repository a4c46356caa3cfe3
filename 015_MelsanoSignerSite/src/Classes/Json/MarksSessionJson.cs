namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// A marks session (positions of signature marks), stored as JSON.
/// </summary>
public class MarksSessionJson
{
}
