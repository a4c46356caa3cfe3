using System.Linq;
using System.Data.Entity;
using System.Web.Http;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Api {
    /// <summary>
    /// Controller for obtaining information about the certificate store. This a privileged
    /// operation, restricted to administrators.
    /// </summary>
    [Route("Api/CertificateStore")]
    [ClaimsAuthorization("IsAdmin", "True")]
    public class CertificateStoreController : BaseApiController {
        /// <summary>
        /// Gets the certificate store content.
        /// </summary>
        /// <returns>A List of byte[] representing the contents of the certificate store.</returns>
        public async Task<IHttpActionResult> Get() { 
            // Requires the IsAdmin claim set to True on the class attribute.
            var intermediates = await OwinDbContext.GetIntermediateCAs().ToListAsync();

            // Only the raw certificate bytes are returned; each is serialized to base64 in JSON.
            return Ok(intermediates.Select(c => c.CertificateContent).ToList());
        }
    }
}
