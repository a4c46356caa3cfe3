namespace Melsano.Pki.Xml {
	/// <summary>
	/// How the signer references the XAdES SignedProperties element: its Id is the signature Id
	/// plus a suffix, and the reference has the XAdES SignedProperties type.
	/// </summary>
	internal static class XadesReferenceTypes {
		public const string cSignedProperties = "-signedprops";
		public const string cSignedPropertiesRefUri = "#";
		public const string cSignedPropertiesRefType = "http://uri.etsi.org/01903#SignedProperties";
	}
}
