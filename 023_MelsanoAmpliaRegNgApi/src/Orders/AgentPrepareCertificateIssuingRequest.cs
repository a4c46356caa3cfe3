/*
 * Prepare-issuing request: State and IssueKey2 are required, while IssueKey1 and the start
 * validity date may be omitted.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AgentPrepareCertificateIssuingRequest
	{
		[Required]
		public string State { get; set; }
		public DateTimeOffset? StartValidityDate { get; set; }
		public string IssueKey1 { get; set; }
		[Required]
		public string IssueKey2 { get; set; }
	}
}
