/*
 * Identifies a signature policy by id, name and type, with a read-only flag.
 */
using System;

namespace Melsano.TelreTo.Api.SignaturePolicy
{
	public class SignaturePolicySummary
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public SignaturePolicyTypes Type { get; set; }
		public bool IsReadOnly { get; set; }
	}
}
