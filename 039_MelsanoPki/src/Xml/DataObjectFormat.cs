/*
 * Holds the description, OID and MIME type of a signed data object. Outside code can only read
 * them, because every setter is internal to the assembly.
 */
namespace Melsano.Pki.Xml {

	public class DataObjectFormat {
		private string _description;
		private string _oid;
		private string _mimeType;
		private string _objectReference;

		/// <summary>
		/// Leaves all four values null until assembly code sets them.
		/// </summary>
		public DataObjectFormat() {
		}

		public string Description {
			get { return _description; }
			internal set { _description = value; }
		}

		public string Oid {
			get { return _oid; }
			internal set { _oid = value; }
		}

		public string MimeType {
			get { return _mimeType; }
			internal set { _mimeType = value; }
		}

		/// <summary>
		/// Internal-use property that provides a reference to the corresponding SignedPart.
		/// </summary>
		internal string ObjectReference {
			get { return _objectReference; }
			set { _objectReference = value; }

		}
	}
}
