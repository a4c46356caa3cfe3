namespace Melsano.Pki.Pades {
	/// <summary>
	/// Each value equals its PadesDssEntries counterpart so one can be cast to the other; VRI
	/// itself has no per-entry form.
	/// </summary>
	public enum PadesVriEntries {
		Cert = (int)PadesDssEntries.Certs,
		Crl = (int)PadesDssEntries.Crls,
		Ocsp = (int)PadesDssEntries.Ocsps,
		PbadPolicyArtifact = (int)PadesDssEntries.PbadPolicyArtifacts,
		PbadLpaArtifact = (int)PadesDssEntries.PbadLpaArtifacts,
		PbadLpaSignature = (int)PadesDssEntries.PbadLpaSignatures
	}
}
