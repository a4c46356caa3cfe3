using System;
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

namespace Melsano.TelreTo.Api.Documents {

	/// <summary>
	/// What the site sends to a subscription's file-validation API about a file about to be
	/// uploaded; the session fields are set when the upload is in a signature session.
	/// </summary>
	public class ValidateFileRequest {
		public string Name { get; set; }
		public string ContentType { get; set; }
		public long Length { get; set; }
		public Guid? SignatureSessionId { get; set; }
		public string CallbackArgument { get; set; }
	}
}
