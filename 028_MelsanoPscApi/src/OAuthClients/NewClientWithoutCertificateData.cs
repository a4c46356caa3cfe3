/*
 * Creation payload with only the base client fields, which can be built from an application
 * request.
 */
using Melsano.Psc.Api.PscApplication;

namespace Melsano.Psc.Api.OAuthClients
{
    public class NewClientWithoutCertificateData : BaseNewClientData
    {

        public NewClientWithoutCertificateData()
        {

        }

        /// <summary>
        /// Copies name, comments, redirect URIs and email; the URI list stays the same List
        /// instance as the request's.
        /// </summary>
        public NewClientWithoutCertificateData(PscApplicationBaseRequest request)
        {
            Name = request.Name;
            Comments = request.Comments;
            RedirectURIs = request.RedirectURIs;
            Email = request.Email;
        }
    }
}
