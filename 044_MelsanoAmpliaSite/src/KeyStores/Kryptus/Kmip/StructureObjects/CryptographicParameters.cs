using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects
{
    /// <summary>
    /// Carries the cryptographic parameters under their own tag; every field is optional and only
    /// the ones set by the caller matter to the server.
    /// </summary>
    public class CryptographicParameters : CryptographicParametersAttributeValue
    {
        public override KmipTags Tag => KmipTags.CryptographicParameters;

        /// <summary>
        /// All arguments are passed unchanged to the attribute value base in the same order, so
        /// adding a parameter means keeping both lists aligned. Each restriction noted beside an
        /// argument describes what the server accepts; nothing here checks it.
        /// </summary>
        public CryptographicParameters(
            KmipBlockCipherModes? blockCipherMode =
                null, //Valid only when the CryptographicAlgorithm is AES and the operation is Encrypt or Decrypt.
            KmipPaddingMethods? paddingMethod =
                null, //Valid only when the CryptographicAlgorithm is RSA, DSA, ECDSA, or EdDSA.
            KmipHashingAlgorithms?
                hashingAlgorithm = null, //Required only when CryptographicAlgorithm value is HMAC-SHA1 or HMAC-SHA256.
            KmipKeyRoleTypes? keyRoleType = null,
            KmipDigitalSignatureAlgorithms? digitalSignatureAlgorithm = null,
            KmipCryptographicAlgorithms?
                cryptographicAlgorithm = null, //Required for MAC operations and for Wrapping and Unwrapping
            bool? randomIv = null,
            int? ivLength =
                null, //Specified in bits, it's the length of TIv parameter. Valid only when the CryptographicAlgorithm is AES and the BlockCipherMode is Counter.
            int? tagLength =
                null, //Specified in bytes, it's the length of TTag parameter. Valid only when the CryptographicAlgorithm is AES and the BlockCipherMode is GCM. Valid values depend on the underlying block cipher mode implementation (SunPKCS11 or IcsfPKCS11) and size of Initialization Vector (ivLength). For IcsfPKCS11 valid values are 4, 8, 12 and 16 bytes while with SunPKCS11, values less than 128 bits are invalid when the ivLength is less than 96 bits.
            int? fixedFieldLength =
                null, //Specified in bits, it's the length of TFixedField parameter. Valid only when the CryptographicAlgorithm is AES and the BlockCipherMode is Counter.
            int? invocationFieldLength =
                null, //Specified in bits, it's the length of TInvocationField parameter. Valid only when the CryptographicAlgorithm is AES and the BlockCipherMode is Counter.
            int? counterLength =
                null, //Specified in bits, it's the length of TCounter parameter. Valid only when the CryptographicAlgorithm is AES and the BlockCipherMode is Counter.
            int? initialCounterLength =
                null, //Specified in bits, it's the length of TInitialCounter parameter. Valid only when the CryptographicAlgorithm is AES and the BlockCipherMode is Counter.
            int? saltLength = null, //Used for RSA signature operations when the padding method is set to PSS.
            KmipMaskGenerators?
                maskGenerator =
                    null, //Valid only when the CryptographicAlgorithm is RSA and the PaddingMethod is OAEP or PSS.
            KmipMaskGeneratorHashingAlgorithms?
                maskGeneratorHashingAlgorithm =
                    null, //When a MaskGenerator is specified, this field indicates the hashing algorithm being used by the mask generator.
            byte[]? pSource =
                null //psource as a byte array. When the psource is specified, it must have at least 9 bytes and the end of the array must be the psource terminator 0x000000000000000900010000; Valid only when the CryptographicAlgorithm is RSA and the PaddingMethod is OAEP and the MaskGenerator is MGF1; Complies with the PKCS1 spec.
            ) : base(blockCipherMode, paddingMethod, hashingAlgorithm, keyRoleType, digitalSignatureAlgorithm,
            cryptographicAlgorithm, randomIv, ivLength, tagLength, fixedFieldLength, invocationFieldLength,
            counterLength, initialCounterLength, saltLength, maskGenerator, maskGeneratorHashingAlgorithm, pSource)
        {
        }
    }
}
