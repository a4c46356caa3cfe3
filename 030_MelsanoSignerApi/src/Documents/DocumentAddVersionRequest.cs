/*
 * Request models for adding a new version: a single file for a document or a file list for an
 * envelope, each with optional prepositioned marks grouped by flow action.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.DocumentMark;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentAddVersionRequest
    {
        public FileUploadModel File { get; set; }

        [SwaggerExclude]
        public bool IsFileScanned { get; set; }

        public bool DisablePendingActionNotifications { get; set; }

        public DocumentAdditionalInfoData AdditionalInfo { get; set; }

        public List<PrePositionedMarkModel> PrePositionedMarks { get; set; }
    }

    /// <summary>
    /// Envelope counterpart of DocumentAddVersionRequest, taking several files and carrying no scan
    /// flag.
    /// </summary>
    public class EnvelopeAddVersionRequest
    {
        public List<FileUploadModel> Files { get; set; }

        public bool DisablePendingActionNotifications { get; set; }

        public DocumentAdditionalInfoData AdditionalInfo { get; set; }

        public List<PrePositionedMarkModel> PrePositionedMarks { get; set; }
    }

    /// <summary>
    /// Ties a list of prepositioned marks to the flow action identified by FlowActionId.
    /// </summary>
    public class PrePositionedMarkModel
    {
        public Guid FlowActionId { get; set; }

        public List<PrePositionedDocumentMarkModel> PrePositionedDocumentMarks { get; set; }
    }
}
