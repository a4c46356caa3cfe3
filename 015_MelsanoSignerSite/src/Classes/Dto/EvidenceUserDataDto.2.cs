/*
 * Derives a participant's e-mail, name and identifier from signature evidences, preferring
 * authenticated values over declared ones; with null evidences every property keeps its default.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Represents participant data expressed by evidences
    /// </summary>
    public class EvidenceUserDataDto
    {
        public string? Email { get; set; }
        public string? Name { get; set; }
        public string? Identifier { get; set; }
        public bool UseEvidenceIdentifier { get; set; }
        public IdentifierTypes? IdentifierType { get; set; }

        public EvidenceUserDataDto(SignatureEvidencesModel evidences)
        {
            if (evidences == null)
                return;

            var authenticatedIdentifier = evidences.AuthenticatedCpf;
            // True if either the authenticated CPF or the user name is non-empty; an empty CPF
            // counts as missing here.
            var useEvidenceIdentifier = !string.IsNullOrEmpty(authenticatedIdentifier) || !string.IsNullOrEmpty(evidences.UserName);
            // The ?? operator falls back only on null, so an empty authenticated CPF still wins
            // over UserIdentifier.
            var identifier = authenticatedIdentifier ?? evidences.UserIdentifier;

            this.Email = evidences.AuthenticatedEmail ?? evidences.AccountVerifiedEmail;
            this.Name = evidences.UserName;
            this.UseEvidenceIdentifier = useEvidenceIdentifier;
            this.Identifier = identifier;
            this.IdentifierType = evidences.IdentifierType;
        }
    }
}
