using System;

namespace Melsano.Pki
{
	/// <summary>
	/// A logical entry of the PKCertificate's Authority Information Access extension. Each instance
	/// corresponds to one AccessDescription entry in the extension.
	/// </summary>
	public class AuthorityInfoAccessEntry
    {
		private Uri _uri;
		private AuthorityInfoAccessTypes _type;

		/// <summary>
		/// Contructs an instance of this class.
		/// </summary>
		public AuthorityInfoAccessEntry()
		{
		}

		/// <summary>
		/// Gets or sets the URI pointing to the access description.
		/// </summary>
		public Uri Uri
		{
			get { return _uri; }
			set { _uri = value; }
		}

		/// <summary>
		/// Gets or sets the type of resource to which this entry points.
		/// </summary>
		public AuthorityInfoAccessTypes Type
		{
			get { return _type; }
			set { _type = value; }
		}
    }
}
