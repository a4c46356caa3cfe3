using System;

namespace Melsano.Pki
{
	/// <summary>
	/// The Canonical XML 1.0 transformation (without comments).
	/// </summary>
	internal class C14NXmlTransformation : XmlTransformation
	{
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public C14NXmlTransformation() : base()
		{}

		/// <summary>
		/// Gets the transformation name.
		/// </summary>
		public override string Name
		{
			get { return t.A(1625959941); }
		}

		/// <summary>
		/// Gets the transformation URI.
		/// </summary>
		public override string Uri
		{
			get { return t.A(1625959965); }
		}

		/// <summary>
		/// Gets the System.Security.Cryptography.Xml.Transform for this transformation.
		/// </summary>
		/// <returns>The System.Security.Cryptography.Xml.Transform for this transformation.</returns>
		internal override System.Security.Cryptography.Xml.Transform GetTransform()
		{
			// false drops comments from the canonical output.
			return new System.Security.Cryptography.Xml.XmlDsigC14NTransform(false);
		}
	}
}
