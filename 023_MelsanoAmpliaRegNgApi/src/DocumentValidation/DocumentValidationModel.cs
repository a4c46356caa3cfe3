/*
 * Result of one document validation: status, optional completion date, validation type, details
 * text, a report file, and whether manual approval is required.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.DocumentValidation
{
    public class DocumentValidationModel
    {
        public Guid Id { get; set; }
        public DocumentValidationStatus Status { get; set; }
        public DateTimeOffset? CompletedDate { get; set; }
        public DocumentValidationTypes Type { get; set; }
        public string Details { get; set; }
        public FileModel Report { get; set; }
        public bool RequiresManualApproval { get; set; }
    }
}
