using System.Collections.Generic;
using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Api.IssueProcedure
{
    /// <summary>
    /// Order is null when the order does not allow issuance.
    /// </summary>
    public class StartIssueProcedureResponse
    {
        /// <summary>
        /// The order if it allows for issuance, otherwise null.
        /// </summary>
        public OrderModel Order { get; set; }

        /// <summary>
        /// The minimum size of an RSA key to be associated with the Certificate Request.
        /// </summary>
        public int KeySize { get; set; }
    }

    /// <summary>
    /// Second version, adding lock, attempts and agreement information.
    /// </summary>
    public class StartIssueProcedureResponse2
    {
        /// <summary>
        /// True if the order is locked due to overly attempts to confirm the initiation of the ceremony. Should be false by default.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// The order if it allows for issuance, otherwise null.
        /// </summary>
        public OrderModel2 Order { get; set; }

        /// <summary>
        /// The minimum size of an RSA key to be associated with the Certificate Request.
        /// </summary>
        public int KeySize { get; set; }

        /// <summary>
        /// <para>The key media ordered by the issuer.</para>
        /// <para>
        /// If empty, then the issuer must choose from one of the available <see cref="KeyMedia"/> values,
        /// otherwise send one of them in the issuance stage.
        /// </para>
        /// </summary>
        public List<KeyMedia> KeyMediaConstraints { get; set; }

        /// <summary>
        /// Confirmation attempts left before IsLocked becomes true.
        /// </summary>
        public int ConfirmAttemptsRemaining { get; set; }

        /// <summary>
        /// True if, prior to completing issuance, the user must first sign the subscription agreement.
        /// </summary>
        public bool AgreementSignatureRequired { get; set; }
    }
}
