/*
 * Holds the evidence gathered around a signature and converts it to and from UTF-8 JSON bytes with
 * Newtonsoft.Json. Serialize writes the whole object. The two Deserialize overloads read it back,
 * one from a byte array and one from a stream. HasAny reports whether any field is filled, so a
 * record that came back with only defaults can be told apart from one with content.
 */
using System.Text;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// The evidences kept beside a signature (written from its callers: the evidences file the
/// services save as JSON and read back, and the user data taken from it).
/// </summary>
public class SignatureEvidencesModel
{
    public string Version { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public string IpAddress { get; set; }
    public string UserAgent { get; set; }
    public GeolocationModel Geolocation { get; set; }
    /// <summary>
    /// Starts as an empty list, so a freshly built model counts as empty in HasAny. JSON can still
    /// set it to null, and the null-conditional check in HasAny tolerates that.
    /// </summary>
    public List<AuthenticationTypes> AuthenticationTypes { get; set; } = new();
    public string AuthenticatedEmail { get; set; }
    public string AuthenticatedPhoneNumber { get; set; }
    public string AuthenticatedCpf { get; set; }
    public string AuthenticatedAccessCode { get; set; }
    public string AccountVerifiedEmail { get; set; }
    public string UserIdentifier { get; set; }
    public IdentifierTypes? IdentifierType { get; set; }
    public string UserName { get; set; }
    public string UserSocialName { get; set; }
    public SelfieModel SelfieModel { get; set; }
    public EvidenceFileModel SignatureImage { get; set; }
    public SignatureConsentModel Consent { get; set; }
    public EvidenceSelfieModel AuthenticatedSelfie { get; set; }
    public EvidencePixModel AuthenticatedPix { get; set; }
    public AuthenticatedApplicationModel AuthenticatedApplication { get; set; }

    /// <summary>
    /// Whether the evidences hold anything at all (an evidences file of an empty object holds
    /// nothing to show).
    /// </summary>
    public bool HasAny() =>
        !string.IsNullOrEmpty(Version) || Timestamp.HasValue || !string.IsNullOrEmpty(IpAddress) || !string.IsNullOrEmpty(UserAgent)
        || Geolocation != null || AuthenticationTypes?.Count > 0 || !string.IsNullOrEmpty(AuthenticatedEmail)
        || !string.IsNullOrEmpty(AuthenticatedPhoneNumber) || !string.IsNullOrEmpty(AuthenticatedCpf) || !string.IsNullOrEmpty(AuthenticatedAccessCode)
        || !string.IsNullOrEmpty(AccountVerifiedEmail) || !string.IsNullOrEmpty(UserIdentifier) || IdentifierType.HasValue
        || !string.IsNullOrEmpty(UserName) || !string.IsNullOrEmpty(UserSocialName) || SelfieModel != null
        || SignatureImage != null || Consent != null || AuthenticatedSelfie != null || AuthenticatedPix != null || AuthenticatedApplication != null;

    /// <summary>
    /// Newtonsoft's default settings write null properties as JSON nulls, and those read back as
    /// null.
    /// </summary>
    public byte[] Serialize() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));

    public static SignatureEvidencesModel Deserialize(byte[] bytes)
        => JsonConvert.DeserializeObject<SignatureEvidencesModel>(Encoding.UTF8.GetString(bytes));

    public static SignatureEvidencesModel Deserialize(Stream stream)
    {
        // leaveOpen keeps the caller's stream usable after the reader is disposed. The true
        // argument lets a byte order mark override UTF-8. Reading starts at the stream's current
        // position and runs to its end.
        using var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true);
        return JsonConvert.DeserializeObject<SignatureEvidencesModel>(reader.ReadToEnd());
    }
}
