using Melsano.Commons.TrustArbitrator;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration.Authentication;

namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// The "SignatureTypes" section: which signature types (simple, advanced, qualified) the
	/// instance offers, the default one, and each type's settings.
	/// </summary>
	public class SignatureTypesConfig
	{
		public bool Enabled { get; set; }

		public SignatureTypes DefaultType { get; set; }

		public SimpleSignatureConfig Simple { get; set; } = new();

		public AdvancedSignatureConfig Advanced { get; set; } = new();

		public QualifiedSignatureConfig Qualified { get; set; }
	}

	public class SimpleSignatureConfig
	{
		public bool Disabled { get; set; }

		public bool AllowAdvancedElectronicSignatures { get; set; }

		/// <summary>
		/// When set, simple signatures are validated by the trust arbitrator service named
		/// "SimpleTrustArbitrator"; when null, by ICP-Brasil.
		/// </summary>
		public TrustArbitratorOptions TrustArbitrator { get; set; }

		public SimpleSignatureAuthenticationConfig Authentication { get; set; }
	}

	public class AdvancedSignatureConfig
	{
		public bool DisplaySecurityContextNames { get; set; }

		public bool AllowSimpleElectronicSignatures { get; set; }
	}

	public class QualifiedSignatureConfig
	{
		/// <summary>
		/// When set, qualified signatures are validated by the trust arbitrator service named
		/// "QualifiedTrustArbitrator"; when null, by ICP-Brasil.
		/// </summary>
		public TrustArbitratorOptions TrustArbitrator { get; set; }
	}
}
