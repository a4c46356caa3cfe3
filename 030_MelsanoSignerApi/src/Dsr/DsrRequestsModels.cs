using System;
using System.Collections.Generic;
using System.Text;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Dsr;
using Newtonsoft.Json;

namespace Melsano.Signer.Api.DsrRequests
{
    /// <summary>
    /// A stored data-subject request: the request, the answer and, when the subject was found,
    /// the data held about them (written from the site's DSR service and repository).
    /// </summary>
    public class DsrRequest
    {
        public DsrRequestModel Request { get; set; }
        public DsrResponseModel Response { get; set; }
        public DsrResultsModel Results { get; set; }

        /// <summary>
        /// UTF-8 JSON, as the repository reads it back.
        /// </summary>
        public byte[] Serialize() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
    }

    /// <summary>
    /// The data held about a subject.
    /// </summary>
    public class DsrResultsModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string Identifier { get; set; }
        public string Phone { get; set; }
        public BillingInformationModel BillingInformation { get; set; }
        public byte[] SignatureInitialsImage { get; set; }
        public List<byte[]> SignatureImages { get; set; }
    }

    /// <summary>
    /// The subject's identities by kind, as the user lookup takes them.
    /// </summary>
    public class SubjectIdentitiesData
    {
        public string IdCpf { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
