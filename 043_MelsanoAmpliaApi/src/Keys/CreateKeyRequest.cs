using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// A request to POST to the keys endpoint to create a new Amplia-controlled key for use inside CMS signatures.
    /// </summary>
    public class CreateKeyRequest
    {
        /// <summary>
        /// The arbitrary user-defined name of this Key to be stored on the server.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Defines the length of the HSM key to be generated.
        /// </summary>
        /// <remarks>Only required when the associated KeyType == RSA.</remarks>
        public int? Size { get; set; }

        /// <summary>
        /// <para>
        /// Defines the HSM to use to create the key.
        /// Not required unless the containing subscription has a list of HSM options to choose from (usually in a round-robin fashion).
        /// </para>
        /// <para>
        /// List of common store names are as follows: AWS, YubiKey_PIV, SoftHSMv2_PIV, ThalesESecure, SafeNet_PIV, SafeNet_PTKPIV, Persona, P2pg, LunaPTKPIV.
        /// </para>
        /// </summary>
        public string KeyStore { get; set; }

        /// <summary>
        /// <para>
        /// Defines the digital signature algorithm to use to create the key.
        /// Not required unless the containing subscription has a list of HSM options to choose from (usually in a round-robin fashion).
        /// </para>
        /// </summary>
        public string Curve { get; set; }

        /// <summary>
        /// Defines the type of the key to be created.
        /// </summary>
        /// <remarks>Required only when KeyStore == AWS.</remarks>
        public KeyTypes KeyType { get; set; } = KeyTypes.RSA;
    }

    /// <summary>
    /// A request to generate a protected key that can only be used for cryptographical operations when the PIN is sent. The
    /// key is deleted right after its first use, since it's short-lived.
    /// </summary>
    public class CreateProtectedKeyRequest : CreateKeyRequest
    {
        /// <summary>
        /// A PIN to be associated with this key. 
        /// </summary>
        [Required]
        public string Pin { get; set; }
    }
}
