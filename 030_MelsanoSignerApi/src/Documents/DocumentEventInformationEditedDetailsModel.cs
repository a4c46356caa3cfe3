/*
 * Records what an information edit changed: name, description, expiration date, access validation
 * type and tags, each with previous and current values. The HasChanged flags for the first four
 * are plain settable values, while HasChangedTags is computed from the tag lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentEventInformationEditedDetailsModel
    {
        public string PreviousName { get; set; }

        public string CurrentName { get; set; }

        public bool HasChangedName { get; set; }

        public string PreviousDescription { get; set; }

        public string CurrentDescription { get; set; }

        public bool HasChangedDescription { get; set; }

        public DateTimeOffset? PreviousExpirationDate { get; set; }

        public DateTimeOffset? CurrentExpirationDate { get; set; }

        public bool HasChangedExpirationDate { get; set; }

        public DocumentAccessValidationType? PreviousAccessValidationType { get; set; }

        public DocumentAccessValidationType? CurrentAccessValidationType { get; set; }

        public bool HasChangedAccessValidationType { get; set; }

        /// <summary>
        /// The tag lists start empty, so an event without tag changes serializes as empty lists,
        /// not null.
        /// </summary>
        public List<DocumentTagModel> AddedTags { get; set; } = new List<DocumentTagModel>();

        public List<EditedDocumentTagModel> EditedTags { get; set; } = new List<EditedDocumentTagModel>();

        public List<DocumentTagModel> DeletedTags { get; set; } = new List<DocumentTagModel>();

        /// <summary>
        /// True when any tag list has an entry; a null list counts as unchanged. For example, no
        /// added tags, one edited tag and a null deleted list gives true.
        /// </summary>
        public bool HasChangedTags => AddedTags?.Any() == true || EditedTags?.Any() == true || DeletedTags?.Any() == true;
    }

    public class EditedDocumentTagModel
    {
        public Guid Id { get; set; }

        public DocumentTagData Current { get; set; }

        public DocumentTagData Previous { get; set; }
    }
}
