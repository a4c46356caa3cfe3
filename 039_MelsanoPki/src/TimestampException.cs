using System;
using System.Collections.Generic;
using Melsano.Pki.Asn1;

namespace Melsano.Pki {
	/// <summary>
	/// A timestamp could not be obtained.
	/// </summary>
	public class TimestampException : Exception {
		public TimestampException(string message) : base(message) {
		}

		public TimestampException(string message, Exception innerException) : base(message, innerException) {
		}
	}

	/// <summary>
	/// The timestamp authority refused the request (RFC 3161 status other than granted).
	/// </summary>
	public class TimestampRequestException : TimestampException {
		public TimestampRequestException(string message, Rfc3161StatusCodes status, List<string> statusStrings, Rfc3161FailureInfos? failureInfo) : base(message) {
			Status = status;
			StatusStrings = statusStrings;
			FailureInfo = failureInfo;
		}

		public Rfc3161StatusCodes Status { get; private set; }

		public Rfc3161StatusCodes StatusCode => Status;

		public List<string> StatusStrings { get; private set; }

		public Rfc3161FailureInfos? FailureInfo { get; private set; }
	}
}
