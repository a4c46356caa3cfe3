using Melsano.TelreTo.Api.Documents;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.FileValidation {

	public class FileValidationOptions {
		public List<AcceptableFileNamePattern> AcceptablePatterns { get; set; }
		public bool RemoteValidationEnabled { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Documents {

	/// <summary>
	/// Answer of the file-validation API: RejectReason is set when Accept is false.
	/// </summary>
	public class ValidateFileResponse {
		public bool Accept { get; set; }
		public string RejectReason { get; set; }
	}
}
