namespace Melsano.Signer.Site.Error;

/// <summary>
/// Has only an empty constructor and no members.
/// </summary>
public class ErrorModelResource
{
    public ErrorModelResource()
    {

    }
}
