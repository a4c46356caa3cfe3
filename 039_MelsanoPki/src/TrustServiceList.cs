using System;
using System.Linq;
using Melsano.Pki.Stores;
using Melsano.Pki.Tsl;
using Melsano.Pki.Tsl.Store;

namespace Melsano.Pki {
	/// <summary>
	/// A trust arbitrator that trusts the CA certificates listed by a trust service status list: the
	/// list is downloaded from its URL (and cached by the TSL stores), and used only when it is
	/// current and its signer's chain ends at the given TSL root.
	/// </summary>
	public class TrustServiceList : ITrustArbitrator {

		private readonly Uri tslUrl;
		private readonly PKCertificate tslRoot;

		public TrustServiceList(Uri tslUrl, PKCertificate tslRoot) {
			this.tslUrl = tslUrl;
			this.tslRoot = tslRoot;
		}

		public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr) {
			vr = new ValidationResults();
			var tsl = OnlineTslStore.Instance.Get(tslUrl);
			if (tsl == null) {
				vr.AddError(new ValidationItem(ValidationItemTypes.TslNotAvailable, Language.GetString(TslMessageKeys.TslNotAvailable, tslUrl)));
				return false;
			}

			var tslResults = tsl.Validate(new CertificateValidationOptions(new TrustedRoots(tslRoot)));
			if (!tslResults.IsValid) {
				vr.AddError(new ValidationItem(ValidationItemTypes.InvalidTsl, tslResults));
				return false;
			}

			var service = tsl.CheckCertificate(root);
			if (service == null) {
				vr.AddError(new ValidationItem(ValidationItemTypes.CertificateChainRootNotTrusted, Language.GetString(TslMessageKeys.TspNotFound, root.SubjectDisplayName)));
				return false;
			}

			// The status in force at the date: the current one from its starting date on, before
			// that the latest history entry that had started.
			var date = dateReference ?? PkiTimeProvider.Now;
			ServiceStatus status;
			if (date >= service.StatusStartingDate) {
				status = service.Status;
			} else {
				var history = service.ServicesHistory?.Where(h => h.StatusStartingDate <= date).OrderByDescending(h => h.StatusStartingDate).FirstOrDefault();
				if (history == null) {
					vr.AddError(new ValidationItem(ValidationItemTypes.CertificateChainRootNotTrusted, Language.GetString(TslMessageKeys.CaHasNoValidServiceHistory, root.SubjectDisplayName, date)));
					return false;
				}
				status = history.Status;
			}

			if (!isValidStatus(status)) {
				vr.AddError(new ValidationItem(ValidationItemTypes.CertificateChainRootNotTrusted, Language.GetString(dateReference == null ? TslMessageKeys.CaNotValid : TslMessageKeys.CaWasNotValid, root.SubjectDisplayName, date)));
				return false;
			}
			vr.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, Language.GetString(TslMessageKeys.CaWasValid, root.SubjectDisplayName, date)));
			return true;
		}

		/// <summary>
		/// The certificates of the list's services (none while the list cannot be had).
		/// </summary>
		public ICertificateStore GetCertificateStore() {
			return (ICertificateStore)OnlineTslStore.Instance.Get(tslUrl) ?? new MemoryCertificateStore();
		}

		private static bool isValidStatus(ServiceStatus status) {
			switch (status) {
				case ServiceStatus.Granted:
				case ServiceStatus.RecognisedAtNationalLevel:
				case ServiceStatus.InAccordance:
				case ServiceStatus.Accredited:
				case ServiceStatus.UnderSupervision:
				case ServiceStatus.SupervisionInCessation:
				case ServiceStatus.SetByNationalLaw:
					return true;
				default:
					return false;
			}
		}
	}
}
