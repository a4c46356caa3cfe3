using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.IssueProcedure
{
    /// <summary>
    /// The CSR must use a key of at least the KeySize returned when the procedure started.
    /// </summary>
    public class CompleteIssueProcedureRequest
    {
        /// <summary>
        /// A Base64 encoded PKCS#10 CSR.
        /// </summary>
        [Required]
        public string Csr { get; set; }

        /// <summary>
        /// An optional key media preference.
        /// <para>
        /// Must be present in the order's list of KeyMediaConstraints to be accepted, otherwise
        /// raises an error and issuance is canceled.
        /// </para>
        /// <para>
        /// Typically, a certificate order with only one KeyMediaConstraint specified is bound to that media.
        /// </para>
        /// <para>
        /// If this field is omitted, then Amplia will select the best media based on the following priority:
        /// <list type="number">
        /// <item> <term> Cloud </term> </item>
        /// <item> <term> Smartcard </term> </item>
        /// <item> <term> PEM </term> </item>
        /// </list>
        /// </para>
        /// </summary>
        public KeyMedia? KeyMedia { get; set; }
    }

    /// <summary>
    /// Returned after issuance.
    /// </summary>
    public class CompleteIssueProcedureResponse
    {
        /// <summary>
        /// The issued certificate's basic information.
        /// </summary>
        public Certificates.CertificateModel Certificate { get; set; }
    }
}
