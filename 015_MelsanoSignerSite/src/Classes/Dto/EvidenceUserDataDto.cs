/*
 * Picks the signer's identity fields out of signature evidences, preferring authenticated values
 * over plain account data.
 */
namespace Melsano.Signer.Site.Classes.Dto;

public class EvidenceUserDataDto
{
    public string Email { get; set; }
    public string Name { get; set; }
    public string SocialName { get; set; }
    public string Identifier { get; set; }
    public bool UseEvidenceIdentifier { get; set; }
    public Melsano.Signer.Api.IdentifierTypes? IdentifierType { get; set; }

    public EvidenceUserDataDto(SignatureEvidencesModel evidences)
    {
        // A null evidences object leaves every property null or false.
        if(evidences is null) return;

        var authenticatedCpf = evidences.AuthenticatedCpf;
        // This is true when an authenticated CPF or a user name is present, even when the
        // identifier itself falls back to UserIdentifier.
        var useEvidenceIdentifier = !string.IsNullOrEmpty(authenticatedCpf) || !string.IsNullOrEmpty(evidences.UserName);
        // ?? falls back only on null, so an empty CPF string is kept as the identifier.
        var identifier = authenticatedCpf ?? evidences.UserIdentifier;

        Email = evidences.AuthenticatedEmail ?? evidences.AccountVerifiedEmail;
        Name = evidences.UserName;
        SocialName = evidences.UserSocialName;
        UseEvidenceIdentifier = useEvidenceIdentifier;
        Identifier = identifier;
        IdentifierType = evidences.IdentifierType;
    }
}
