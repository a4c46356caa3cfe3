namespace Melsano.Signer.Site.Services.CloudSignatureSession;

public class CloudSignatureSessionService
{
}
