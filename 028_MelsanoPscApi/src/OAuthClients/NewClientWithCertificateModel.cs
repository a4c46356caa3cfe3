/*
 * Returns the same client_id and client_secret as the base model, adding nothing.
 */
namespace Melsano.Psc.Api.OAuthClients
{
    public class NewClientWithCertificateModel : BaseNewClientModel
    {
    }
}
