namespace Melsano.Signer.Site.Business;

public class SignatureSheetService
{
}
