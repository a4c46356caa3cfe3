#if NET45

using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#else

using Melsano.Pki.DotNetCore;

#endif

namespace Melsano.Pki {
	public partial class PKCertificate : Certificate {

		internal ValidationResults ValidateRootTrust(CertificateValidationOptions options) {
			ValidationResults errors = new ValidationResults();

			if (options.ValidateRootTrust) {
				ValidationResults trustErrors;
				if (options.TrustArbitrator.IsRootTrusted(this, options.DateReference, out trustErrors)) {
					errors.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, trustErrors, Language.GetString(CertificateMessageKeys.RootTrusted, SubjectDisplayName)));
				} else {
					errors.AddFailure(new ValidationItem(ValidationItemTypes.CertificateChainRootNotTrusted, trustErrors, Language.GetString(CertificateMessageKeys.RootNotTrusted, SubjectDisplayName)), options.ValidationLevels);
				}
			}

			return errors;
		}
	}
}
