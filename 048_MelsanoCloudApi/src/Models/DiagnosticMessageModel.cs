/*
 * Diagnostic message payload with an optional, nullable DeviceId, plus a response type that holds
 * only a Success flag.
 */
using System;

namespace Melsano.Cloud.Api.Models
{
	public class DiagnosticMessageModel
	{
		public Guid? DeviceId { get; set; }
		public string FirebaseId { get; set; }
		public string Text { get; set; }
	}

	public class DiagnosticMessageResponse
	{
		public bool Success { get; set; }
	}
}
