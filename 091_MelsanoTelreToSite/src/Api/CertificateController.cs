using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Certificate;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNet.Identity;
using NLog;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.TelreTo.Site.Attributes;

namespace Melsano.TelreTo.Site.Api {

    public class CertificateController : BaseApiController {

        private static Logger logger = LogManager.GetCurrentClassLogger();

        //
        // POST: /Api/Certificates/Open
        /// <summary>
        /// Opens the provided certificate and returns its information.
        /// </summary>
        /// <param name="request">
        /// The POST request containing base64-encoded certificate and the TelreToSettings.
        /// </param>
        /// <returns>
        /// A OpenCertificateResponse containing the certificate information.
        /// </returns>
        [RestrictTransaction(TransactionTypes.OpenCertificate)]
        [HttpPost]
        [Route("Api/Certificates/Open")]
        [ResponseType(typeof(OpenCertificateResponse))]
        public async Task<IHttpActionResult> Index(OpenCertificateRequest request) {

            // Reads request.Validate before any null check, so a missing body throws here.
            logger.Debug($"Action started: POST Api/Certificates/Open -- userId: {UserId}, validate: {request.Validate}");

            // Opening and validation are done by CertificateExplorer with the current request
            // context.
            var certificateExplorer = new CertificateExplorer(AppRequestContext);
            var openResponse = await certificateExplorer.OpenAsync(request);

            logger.Trace($"Action ended: POST Api/Certificates/Open -- userId: {UserId}");
            return Ok(openResponse);
        }
    }
}
