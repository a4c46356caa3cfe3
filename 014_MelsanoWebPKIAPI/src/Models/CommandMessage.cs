using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
	/// <summary>
	/// Represents a command request which is sent to the Web PKI native component
	/// </summary>
	public class CommandMessage {
		/// <summary>
		/// Current license key
		/// </summary>
		[JsonProperty(ItemIsReference = false)]
		public object License { get; set; }

		/// <summary>
		/// The domain that is requesting the command, i.e, portal.example
		/// </summary>
		public string Domain { get; set; }

		/// <summary>
		/// Command to execute e.g. "ListCertificates"
		/// </summary>
		public string Command { get; set; }

		/// <summary>
		/// Command request object.
		/// </summary>
		public object Request { get; set; }

		/// <summary>
		/// Request ID. For informational purposes only, i.e, logging
		/// </summary>
		public string RequestId { get; set; }

		/// <summary>
		/// Set when the connection should remain open after this command.
		/// </summary>
		public bool KeepAlive { get; set; }

		/// <summary>
		/// Language being used for the localized strings (i18n)
		/// </summary>
		public string Language { get; set; }

		/// <summary>
		/// Tracing
		/// </summary>
		public bool Trace { get; set; }

		/// <summary>
		/// List of paths containing PKCS11 modules to be loaded
		/// </summary>
		public List<string> Pkcs11Modules { get; set; }

		/// <summary>
		/// Root path for store apps.
		/// </summary>
		public string AppDataRootPath { get; set; }

		/// <summary>
		/// Asks for the domain licence check even for a command that does not need it.
		/// </summary>
		public bool RequireLicense { get; set; }
	}
}
