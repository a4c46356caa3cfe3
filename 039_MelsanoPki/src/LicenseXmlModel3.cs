using System.Xml.Serialization;

namespace Melsano.Pki {

	[XmlRoot("MelsanoPkiLicense")]
	/// <summary>
	/// This class is used to serialize the license xml file
	/// </summary>
	public class LicenseXmlModel3 : LicenseXmlModel2 {

		/// <summary>
		/// Bit flags. When the element is absent from older files it defaults to 0, meaning no
		/// features.
		/// </summary>
		private int _Features;

		/// <summary>
		/// Bitmap of features that are enabled in this license.
		/// </summary>
		public int Features {
			get { return _Features; }
			set { _Features = value; }
		}
	}
}
