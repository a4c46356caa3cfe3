/*
 * Public contracts for encryption and signature providers obtained from a private key for a chosen
 * digest algorithm, for grace periods per certificate, logging, a clock, timestamp retrieval, and
 * root-trust decisions with their certificate store.
 */
using System;
using System.IO;

namespace Melsano.Pki {

public interface IEncryptionCsp {
    bool CanDecrypt { get; }
    byte[] Encrypt(byte[] data, EncryptionParameters parameters);
    byte[] Decrypt(byte[] data, EncryptionParameters parameters);
}

public interface IGracePeriodCatalog {
    TimeSpan GetGracePeriod(Certificate targetCertificate);
}

public interface ILogger {
    void Log(LogLevels level, string message, string source);
    void Flush();
}

public interface IPkiTimeProvider {
    DateTimeOffset Now { get; }
}

public interface IPrivateKey {
    ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm);
    IEncryptionCsp GetEncryptionCsp();
}

internal interface IRSACryptoServiceProvider {
    byte[] SignHash(byte[] hash, string hashAlgorithmOid);
}

public interface ISignatureCsp {
    bool CanSign { get; }
    byte[] SignData(byte[] buffer);
    byte[] SignData(Stream inputStream);
    byte[] SignData(byte[] buffer, int offset, int count);
    byte[] SignHash(byte[] hash);
    bool VerifyData(byte[] dataSigned, byte[] signature);
    bool VerifyHash(byte[] hashSigned, byte[] signature);
}

public interface ITimestampRequester {
    Melsano.Pki.Cades.CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest);
}

public interface ITrustArbitrator {
    /// <summary>
    /// Returns the trust decision as a bool and also hands back ValidationResults through the out
    /// parameter; dateReference may be null, since its type is nullable.
    /// </summary>
    bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr);
    Melsano.Pki.Stores.ICertificateStore GetCertificateStore();
}
}
