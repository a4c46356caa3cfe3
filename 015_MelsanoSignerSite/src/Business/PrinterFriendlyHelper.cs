using Melsano.Signer.Site.Services;

namespace Melsano.Signer.Site.Business;

public class PrinterFriendlyHelper
{
}
