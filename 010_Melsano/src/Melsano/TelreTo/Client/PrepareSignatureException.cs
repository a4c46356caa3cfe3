using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using System;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Exception thrown by the <c>PrepareSignature</c> methods in the service.
    /// </summary>
    public class PrepareSignatureException : Exception
    {
        /// <summary>
        /// Code of the failure that ocurred in the signature preparation.
        /// </summary>
        public PrepareSignatureFailures Failure { get; }

        /// <summary>
        /// The selected certificate, provided so that the integrator can notify the user if the issue is with the wrong certificate type being selected.
        /// </summary>
        public PKCertificate Certificate { get; }

        /// <summary>
        /// The certificate path validation results.
        /// </summary>
        public ValidationResults ValidationResults { get; }

        /// <param name="failure">Code for which failure occurred when preparing the signature</param>
        /// <param name="certificateModel">The selected certificate, to provide information if the issue is with the wrong certificate type being selected</param>
        /// <param name="validationResultsModel">The certificate path validation results.</param>
        public PrepareSignatureException(PrepareSignatureFailures failure, CertificateModel certificateModel, ValidationResultsModel validationResultsModel) :
            base($"The signature preparation failed: {failure}")
        {
            // The exception message already contains the failure code, so callers can log it
            // without reading the properties.
            Failure = failure;
            // The certificate and validation results are optional, and their properties stay null
            // when not provided.
            if (certificateModel != null)
            {
                Certificate = new PKCertificate(certificateModel);
            }
            if (validationResultsModel != null)
            {
                ValidationResults = new ValidationResults(validationResultsModel);
            }
        }
    }
}
