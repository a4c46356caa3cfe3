using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Dsr
{
    /// <summary>
    /// A data-subject request (LGPD): who the subject is, by one or more identities (written from
    /// the site's DSR service and controller).
    /// </summary>
    public class DsrRequestModel
    {
        public Guid SubjectRequestId { get; set; }
        public string ApiVersion { get; set; }
        public List<SubjectIdentityModel> SubjectIdentities { get; set; } = new List<SubjectIdentityModel>();
        public DsrSubjectRequestType SubjectRequestType { get; set; }
    }

    public class SubjectIdentityModel
    {
        public DsrSubjectIdentityType IdentityType { get; set; }
        public string IdentityValue { get; set; }
    }

    /// <summary>
    /// The answer to a data-subject request: whether the subject was found and where the results
    /// are, with the request as received (Base64 of its JSON).
    /// </summary>
    public class DsrResponseModel
    {
        public string ApiVersion { get; set; }
        public Guid SubjectRequestId { get; set; }
        public DsrRequestStatus RequestStatus { get; set; }
        public DateTimeOffset? ReceivedTime { get; set; }
        public DateTimeOffset? ExpectedCompletionTime { get; set; }
        public Uri ResultsUrl { get; set; }
        public string EncodedRequest { get; set; }
    }
}
