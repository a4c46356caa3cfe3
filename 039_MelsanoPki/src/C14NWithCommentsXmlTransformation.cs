using System;

namespace Melsano.Pki
{
	/// <summary>
	/// The Canonical XML 1.0 transformation with comments.
	/// </summary>
	internal class C14NWithCommentsXmlTransformation : XmlTransformation
	{
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public C14NWithCommentsXmlTransformation() : base()
		{ }

		/// <summary>
		/// Gets the transformation name.
		/// </summary>
		public override string Name
		{
			get { return t.A(1625960092); }
		}

		/// <summary>
		/// Gets the transformation URI.
		/// </summary>
		public override string Uri
		{
			get { return t.A(1625960134); }
		}

		/// <summary>
		/// Gets the System.Security.Cryptography.Xml.Transform for this transformation.
		/// </summary>
		/// <returns>The System.Security.Cryptography.Xml.Transform for this transformation.</returns>
		internal override System.Security.Cryptography.Xml.Transform GetTransform()
		{
			// true turns comment preservation on in the standard canonicalization transform.
			return new System.Security.Cryptography.Xml.XmlDsigC14NTransform(true);
		}
	}
}
