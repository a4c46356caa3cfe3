using Melsano.Pki;
using Melsano.Pki.Cades;
using System;

namespace Melsano.PkiExpress {
	/// <summary>
	/// A CAdES policy mapper which allows some customization globally.
	/// </summary>
	class CadesPolicyWrapperBySignerInfo : ICadesPolicyMapperBySignerInfo {

		/// <summary>
		/// The underlying policy mapper.
		/// </summary>
		private ICadesPolicyMapperBySignerInfo policyMapper;


		/// <summary>
		/// Initializes a new instance of CadesPolicyWrapperBySignerInfo class.
		/// </summary>
		/// <param name="policyMapper">The underlying policy mapper.</param>
		public CadesPolicyWrapperBySignerInfo(ICadesPolicyMapperBySignerInfo policyMapper) {
			// No null check here, so a null mapper only fails later, when GetPolicy is called.
			this.policyMapper = policyMapper;
		}

		/// <summary>
		/// An arbitrary function to customize the <see cref="CadesPolicySpec"/>.
		/// </summary>
		public Action<CadesPolicySpec> PolicyEditor { get; set; }

		/// <summary>
		/// The editor runs after the underlying mapper, so its changes win, and it edits the
		/// returned policy in place.
		/// </summary>
		public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo) {
			var policy = policyMapper.GetPolicy(signerInfo);
			if (PolicyEditor != null) {
				PolicyEditor(policy);
			}
			return policy;
		}

	}

}
