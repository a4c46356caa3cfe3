/*
 * Request with a required non-empty State and IssueKey2, plus an optional IssueKey1.
 * StartValidityDate is also optional; leaving it null sends no start date.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class AgentPrepareCertificateIssuingRequest {
        [Required]
        public string State { get; set; }
        public DateTimeOffset? StartValidityDate { get; set; }
        public string IssueKey1 { get; set; }
        [Required]
        public string IssueKey2 { get; set; }
    }
}
