using System.Linq;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// A PadesPolicyMapperBySignerInfo implementation that can be constructed from a generic IPadesPolicyMapper.
	/// </summary>
	internal class PadesPolicyMapperBySignerInfoFromSimpleMapper : IPadesPolicyMapperBySignerInfo {
		/// <summary>
		/// The simple mapper.
		/// </summary>
		IPadesPolicyMapper simpleMapper;

		/// <summary>
		/// Initializes a new PadesPolicyMapperBySignerInfoFromSimpleMapper with a mapper.
		/// </summary>
		/// <param name="mapper">The mapper to use.</param>
		public PadesPolicyMapperBySignerInfoFromSimpleMapper(IPadesPolicyMapper mapper) {
			// The wrapped mapper sees only the signing certificate, so anything it decides cannot
			// depend on the signature's declared policy.
			this.simpleMapper = mapper;
		}

		/// <summary>
		/// Gets a PadesPolicySpec from a PadesSignerInfo. The signing certificate is gotten from the signerInfo.Signer.SigningCertificate property.
		/// </summary>
		/// <param name="signerInfo">The PadesSignerInfo that represents the signer.</param>
		/// <returns>The policy returned by the simple mapper.</returns>
		public PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo) {
			return simpleMapper.GetPolicy(signerInfo.Signer.SigningCertificate);
		}
	}
}
