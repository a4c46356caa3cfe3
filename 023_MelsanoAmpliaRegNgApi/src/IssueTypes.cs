/*
 * Lists the ways an order can be issued, each tagged with a Code; several added names are aliases
 * that share an existing value and repeat its code.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum IssueTypes
    {
        [Code("PR")]
        Presential = 1,
        [Code("VC")]
        VideoConference = 2,
        [Code("PA")]
        PreApproved = 3,
        [Code("VI")]
        VideoIdentification = 4,
        [Code("OI")]
        OnlineIssuance = 5,
        // Members the site (006) uses.
        [Code("AP")] AppPhotoId = 6,
        [Code("BL")] Blank = 7,
        [Code("CL")] CompanyLegalRepThroughParent = 8,
        /// <summary>
        /// FaceToFace, FacialDocument and InPerson all equal Presential (1) and carry its PR code,
        /// so whichever alias a lookup lands on yields the same code; Enum.ToString on 1 may return
        /// any of these names.
        /// </summary>
        [Code("PR")] FaceToFace = Presential,
        // The liveness rules name the presential and videoconference issuances FacialDocument and Video.
        [Code("PR")] FacialDocument = Presential,
        [Code("PR")] InPerson = Presential,
        /// <summary>
        /// Values 9 and 20 are left unused between the numbered members.
        /// </summary>
        [Code("IW")] IssueWithoutReview = 10,
        [Code("LE")] Legal = 11,
        [Code("NO")] Normal = 12,
        [Code("OR")] OrganizationalId = 13,
        [Code("RE")] Recurrence = 14,
        [Code("R2")] RemoteEndorsed = 15,
        [Code("RS")] RemoteSigned = 16,
        [Code("SA")] Safe = 17,
        [Code("TO")] Token = 18,
        [Code("UN")] Unroutable = 19,
        [Code("VC")] ViaVideoConference = VideoConference,
        [Code("VC")] Video = VideoConference,
        [Code("VC")] Videoconference = VideoConference,
        [Code("IS")] iccSignIcpBrasilA3 = 21,
        [Code("SS")] singleSignIcpBrasilA3 = 22,
        [Code("DUP")] Duplicate = 23,
        [Code("POR_WIT_DOC")] PortraitWithDocument = 24,
    }
}
