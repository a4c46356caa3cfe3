using System.Collections.Generic;
using System.Linq;

namespace Melsano.Amplia.Api.IssueProcedure
{
    /// <summary>
    /// The response from creating an issue procedure.
    /// </summary>
    public class StartIssueProcedureResponse3
    {
        /// <summary>
        /// A flag indicating whether creating the issue procedure was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The code indicating why the request to create the issue procedure failed (if it was not successful).
        /// See the known possible failures in <see cref="StartIssueProcedureFailures"/>.
        /// Note that the set of possible failures may change over time, without breaking API backward compatibility.
        /// </summary>
        public StartIssueProcedureFailures? Failure { get; set; }

        /// <summary>
        /// The order from which the issue procedure was created.
        /// </summary>
        public Orders.OrderModel2 Order { get; set; }

        /// <summary>
        /// The confirmed size of the key (in bits) for the certificate.
        /// </summary>
        public int KeySize { get; set; }

        /// <summary>
        /// If empty, any KeyMedia is permitted.
        /// If non-empty, the client must either select one of the listed KeyMedia options, 
        /// or let Amplia automatically select one of the listed KeyMedia options when issuing the certificate,
        /// or send a CSR generated on a supported KeyMedia.
        /// </summary>
        public List<KeyMedia> KeyMediaConstraints { get; set; }

        /// <summary>
        /// The number of order confirmation attempts remaining.
        /// If zero, no additional order confirmation attempts may be made without restarting the issue procedure.
        /// </summary>
        public int ConfirmAttemptsRemaining { get; set; }

        /// <summary>
        /// A flag indicating whether or not a signed agreement is required before certificate issuance.
        /// </summary>
        public bool AgreementSignatureRequired { get; set; }

        /// <summary>
        /// A data value for presentation as a QR Code for authentication.
        /// </summary>
        public string IssueQRCodeData { get; set; }
    }
}
