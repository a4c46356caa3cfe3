/*
 * Declares TLS client types for the BC.Crypto.Tls namespace: enums for compression, record
 * content, digest and elliptic-curve encodings, and the interfaces a client handshake is split
 * across. A TlsClient receives its TlsClientContext through Init, which supplies the random source
 * and security parameters. The client then offers cipher suites, compression methods and
 * extensions, is notified of what the server chose, and supplies the key exchange, authentication,
 * compression and cipher objects. TlsKeyExchange pairs each optional server message with a Skip or
 * a Process member, so a caller can report either outcome.
 */
using System;
using System.Collections;
using System.IO;

namespace BC.Crypto.Tls {

/// <summary>
/// The byte-based enums hold the one-byte codes carried in TLS messages, so a byte read from a
/// record casts straight to a member.
/// </summary>
internal enum CompressionMethod : byte {
    NULL = 0,
    DEFLATE = 1,
}

internal enum ContentType : byte {
    change_cipher_spec = 20,
    alert = 21,
    handshake = 22,
    application_data = 23,
}

/// <summary>
/// Unlike the enums around it, this one is int-based, and NULL is its default value 0.
/// </summary>
internal enum DigestAlgorithm {
    NULL = 0,
    MD5 = 1,
    SHA = 2,
    SHA256 = 3,
    SHA384 = 4,
}

internal enum ECCurveType : byte {
    explicit_prime = 1,
    explicit_char2 = 2,
    named_curve = 3,
}

internal enum ECPointFormat : byte {
    uncompressed = 0,
    ansiX962_compressed_prime = 1,
    ansiX962_compressed_char2 = 2,
}

[Obsolete("Perform certificate verification in TlsAuthentication implementation")]
internal interface ICertificateVerifyer {
    bool IsValid(BC.Asn1.X509.X509CertificateStructure[] certs);
}

internal interface TlsAgreementCredentials : TlsCredentials {
    byte[] GenerateAgreement(AsymmetricKeyParameter peerPublicKey);
}

internal interface TlsAuthentication {
    void NotifyServerCertificate(Certificate serverCertificate);
    TlsCredentials GetClientCredentials(CertificateRequest certificateRequest);
}

/// <summary>
/// Both members work on a slice of the array, bytes offset to offset+len-1, and receive the
/// record's ContentType alongside it.
/// </summary>
internal interface TlsCipher {
    byte[] EncodePlaintext(ContentType type, byte[] plaintext, int offset, int len);
    byte[] DecodeCiphertext(ContentType type, byte[] ciphertext, int offset, int len);
}

internal interface TlsCipherFactory {
    TlsCipher CreateCipher(TlsClientContext context, EncryptionAlgorithm encryptionAlgorithm, DigestAlgorithm digestAlgorithm);
}

internal interface TlsClient {
    void Init(TlsClientContext context);
    CipherSuite[] GetCipherSuites();
    CompressionMethod[] GetCompressionMethods();
    IDictionary GetClientExtensions();
    void NotifySessionID(byte[] sessionID);
    void NotifySelectedCipherSuite(CipherSuite selectedCipherSuite);
    void NotifySelectedCompressionMethod(CompressionMethod selectedCompressionMethod);
    void NotifySecureRenegotiation(bool secureRenegotiation);
    void ProcessServerExtensions(IDictionary serverExtensions);
    TlsKeyExchange GetKeyExchange();
    TlsAuthentication GetAuthentication();
    TlsCompression GetCompression();
    TlsCipher GetCipher();
}

internal interface TlsClientContext {
    BC.Security.SecureRandom SecureRandom { get; }
    SecurityParameters SecurityParameters { get; }
    object UserObject { get; set; }
}

internal interface TlsCompression {
    Stream Compress(Stream output);
    Stream Decompress(Stream output);
}

internal interface TlsCredentials {
    Certificate Certificate { get; }
}

internal interface TlsKeyExchange {
    void SkipServerCertificate();
    void ProcessServerCertificate(Certificate serverCertificate);
    void SkipServerKeyExchange();
    void ProcessServerKeyExchange(Stream input);
    void ValidateCertificateRequest(CertificateRequest certificateRequest);
    void SkipClientCredentials();
    void ProcessClientCredentials(TlsCredentials clientCredentials);
    void GenerateClientKeyExchange(Stream output);
    byte[] GeneratePremasterSecret();
}

internal interface TlsSigner {
    byte[] CalculateRawSignature(BC.Security.SecureRandom random, AsymmetricKeyParameter privateKey, byte[] md5andSha1);
    bool VerifyRawSignature(byte[] sigBytes, AsymmetricKeyParameter publicKey, byte[] md5andSha1);
    ISigner CreateSigner(BC.Security.SecureRandom random, AsymmetricKeyParameter privateKey);
    ISigner CreateVerifyer(AsymmetricKeyParameter publicKey);
    bool IsValidPublicKey(AsymmetricKeyParameter publicKey);
}

internal interface TlsSignerCredentials : TlsCredentials {
    byte[] GenerateCertificateSignature(byte[] md5andSha1);
}
}
