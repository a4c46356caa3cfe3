using System.Xml.Serialization;

namespace Melsano.Pki {
	[XmlRoot("MelsanoPkiLicense")]
	/// <summary>
	/// This class is used to serialize the license xml file
	/// </summary>
	public class LicenseXmlModel2 : LicenseXmlModel {

		/// <summary>
		/// Null means the license has no product restriction. Older files that lack the element
		/// deserialize to null.
		/// </summary>
		private string _RestrictedToProducts;

		/// <summary>
		/// A string indicating which products are covered bu the license.
		/// Using null means no product restricions.
		/// </summary>
		public string RestrictedToProducts {
			get { return _RestrictedToProducts; }
			set { _RestrictedToProducts = value; }
		}
	}
}
