/*
 * Holds one flag per action a caller may take on a document, such as moving it, editing its flow,
 * handling attachments and meetings, refusing, cancelling, pausing and restoring. Each flag starts
 * false, so any action not explicitly set stays false. Only Move and EditFlow lack the
 * SwaggerExclude mark.
 */
using Melsano.Signer.Api.Attributes;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentPermissionsModel
    {
        public bool Move { get; set; }
        public bool EditFlow { get; set; }
        [SwaggerExclude]
        public bool ViewSignedDocumentWithExternalFlowBeforeCompleted { get; set; }
        [SwaggerExclude]
        public bool SubmitExternalFlowFiles { get; set; }
        [SwaggerExclude]
        public bool UpdateDocumentVersion { get; set; }
        [SwaggerExclude]
        public bool CreateAttachments { get; set; }
        [SwaggerExclude]
        public bool DeleteAttachments { get; set; }
        [SwaggerExclude]
        public bool ViewPrivateAttachments { get; set; }
        [SwaggerExclude]
        public bool EditAttachments { get; set; }
        [SwaggerExclude]
        public bool CreateMeeting { get; set; }
        [SwaggerExclude]
        public bool DeleteMeeting { get; set; }
        [SwaggerExclude]
        public bool Refuse { get; set; }
        [SwaggerExclude]
        public bool EditInformation { get; set; }
        [SwaggerExclude]
        public bool Cancel { get; set; }
        [SwaggerExclude]
        public bool EditParticipantInformation { get; set; }
        [SwaggerExclude]
        public bool Pause { get; set; }

        /// <summary>
        /// RestoreStatus and RestoreDeleted repeat the two flags of
        /// DocumentRecoveryPermissionsModel under the same names.
        /// </summary>
        [SwaggerExclude]
        public bool RestoreStatus { get; set; }

        [SwaggerExclude]
        public bool RestoreDeleted { get; set; }
    }
}
