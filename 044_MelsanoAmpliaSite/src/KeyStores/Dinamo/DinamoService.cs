/*
 * Wraps one HSM client connection and logs every call with its arguments, duration and result. All
 * entries are written inside a logging scope tagged with a per-instance random session id, so the
 * entries of one connection can be correlated. Each public method logs its inputs and then runs
 * the client call through performOperation, which times it and logs completion. Passwords, tokens,
 * OTP values and results flagged sensitive are replaced by a redaction marker unless
 * sensitive-data logging is enabled in the general config. Byte arrays are logged as hex.
 */
using Dinamo.Hsm;
using Melsano.Amplia.Site.Classes;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Melsano.Amplia.Site.KeyStores.Dinamo;

public class DinamoService(IOptions<GeneralConfig> generalConfig, ILogger<DinamoService> logger) : IDisposable
{
    /// <summary>
    /// One client per service instance, so each DinamoService represents a single HSM session.
    /// </summary>
    private readonly DinamoClient client = new();
    /// <summary>
    /// The scope is opened at construction with a fresh GUID and stays open until Dispose, so
    /// entries from the whole session carry the same DinamoSessionId.
    /// </summary>
    private readonly IDisposable loggerScope = logger.BeginScope(new List<KeyValuePair<string, object>>() { new("DinamoSessionId", Guid.NewGuid()) });


    public void Connect(string Address, string User, string Password)
    {
        const string operation = "Connect";
        // The password is redacted unless sensitive-data logging is enabled; the address and user
        // are always logged.
        logger.LogInformation("{Operation} -- address: '{Address}', user: '{User}', password: '{Password}'", operation, Address, User, getSensitiveProperty(Password));
        performOperation(operation, () => client.Connect(Address, User, Password));
    }

    public void ConnectToken(string Address, string User, string Token)
    {
        const string operation = "ConnectToken";
        logger.LogInformation("{Operation} -- address: '{Address}', user: '{User}', token: '{Token}'", operation, Address, User, getSensitiveProperty(Token));
        performOperation(operation, () => client.ConnectToken(Address, User, Token));
    }

    public void CreateUser(string UserId, string Password)
    {
        const string operation = "CreateUser";
        logger.LogInformation("{Operation} -- userId: '{UserId}', password: '{Password}'", operation, UserId, getSensitiveProperty(Password));
        performOperation(operation, () => client.CreateUser(UserId, Password));
    }

    public void ChangeUserPassword(string szPassword)
    {
        const string operation = "ChangeUserPassword";
        // Only the new password is logged, and it goes through the redaction check.
        logger.LogInformation("{Operation} -- szPassword: '{szPassword}'", operation, getSensitiveProperty(szPassword));
        performOperation(operation, () => client.ChangeUserPassword(szPassword));
    }

    public IntPtr GenerateKey(string KeyId, DinamoClient.KEY_ALG Alg, bool Exportable)
    {
        const string operation = "GenerateKey";
        logger.LogInformation("{Operation} -- keyId: '{KeyId}', alg: {Alg}, exportable: {Exportable}", operation, KeyId, Alg, Exportable);
        return performOperation(operation, () => client.GenerateKey(KeyId, Alg, Exportable));
    }

    public IntPtr GenerateKey(string KeyId, DinamoClient.KEY_ALG Alg, bool Exportable, bool Temporary)
    {
        const string operation = "GenerateKey";
        logger.LogInformation("{Operation} -- keyId: '{KeyId}', alg: {Alg}, exportable: {Exportable}, temporary: {Temporary}", operation, KeyId, Alg, Exportable, Temporary);
        return performOperation(operation, () => client.GenerateKey(KeyId, Alg, Exportable, Temporary));
    }

    public IntPtr GetUserKey(string KeyId)
    {
        const string operation = "GetUserKey";
        logger.LogInformation("{Operation} -- keyId: '{KeyId}'", operation, KeyId);
        return performOperation(operation, () => client.GetUserKey(KeyId));
    }

    public byte[] ExportKey(IntPtr hKey, IntPtr hKeyEncryptionKey, DinamoClient.BLOB_TYPE BlobType)
    {
        const string operation = "ExportKey";
        logger.LogInformation("{Operation} -- hKey: {hKey}, hKeyEncryptionKey: {hKeyEncryptionKey}, blobType: {BlobType}", operation, hKey, hKeyEncryptionKey, BlobType);
        // The result is marked sensitive for every blob type except the RSA public blob, so
        // exported public keys are logged in hex while other exported material is redacted.
        return performOperation(operation, () => client.ExportKey(hKey, hKeyEncryptionKey, BlobType), BlobType != DinamoClient.BLOB_TYPE.RSA_FULL_PUBLIC);
    }

    public byte[] SignHash(string keyId, byte[] bHash, DinamoClient.HASH_ALG algHash, int dwFlags)
    {
        const string operation = "SignHash";
        // The hash is logged in full as hex, without redaction.
        logger.LogInformation("{Operation} -- keyId: '{keyId}', bHash: {bHash}, algHash: {algHash}, dwFlags: {dwFlags}", operation, keyId, getBinaryProperty(bHash), algHash, dwFlags);
        return performOperation(operation, () => client.SignHash(keyId, bHash, algHash, dwFlags));
    }

    public byte[] OATHIssueGenerateTOTP(string szMasterKeyId, short step)
    {
        const string operation = "OATHIssueGenerateTOTP";
        logger.LogInformation("{Operation} -- szMasterKeyId: '{szMasterKeyId}', step: {step}", operation, szMasterKeyId, step);
        return performOperation(operation, () => client.OATHIssueGenerateTOTP(szMasterKeyId, step));
    }

    public byte[] OATHGetKey(string szMasterKey, byte[] pbInBlob)
    {
        const string operation = "OATHGetKey";
        logger.LogInformation("{Operation} -- szMasterKey: '{szMasterKey}', pbInBlob: {pbInBlob}", operation, szMasterKey, getBinaryProperty(pbInBlob));
        // The returned seed value is redacted in the completion entry unless sensitive-data
        // logging is on.
        return performOperation(operation, () => client.OATHGetKey(szMasterKey, pbInBlob), true);
    }

    public bool OATHCheck(string masterKeyId, string otp, byte[] bBlob, int dwFlag)
    {
        const string operation = "OATHCheck";
        logger.LogInformation("{Operation} -- masterKeyId: '{masterKeyId}', otp: '{otp}', bBlob: {bBlob}, dwFlag: {dwFlag}", operation, masterKeyId, getSensitiveProperty(otp), getBinaryProperty(bBlob), dwFlag);
        // The OTP value is redacted, while the blob is logged as hex.
        return performOperation(operation, () => client.OATHCheck(masterKeyId, otp, bBlob, dwFlag));
    }

    public string IssueAToken(DateTime expiration)
    {
        const string operation = "IssueAToken";
        logger.LogInformation("{Operation} -- expiration: {expiration}", operation, expiration);
        // The issued token is redacted in the completion entry.
        return performOperation(operation, () => client.IssueAToken(expiration), true);
    }

    public DateTime GetHSMDate()
    {
        const string operation = "GetHSMDate";
        logger.LogInformation("{Operation}", operation);
        return performOperation(operation, () => client.GetHSMDate());
    }

    public void RemoveObject(string objectId)
    {
        const string operation = "RemoveObject";
        // The object id is passed to the client but not logged.
        logger.LogInformation("{Operation}", operation);
        performOperation(operation, () => client.RemoveObject(objectId));
    }

    public void RemoveUser(string userId)
    {
        const string operation = "RemoveUser";
        logger.LogInformation("{Operation}", operation);
        performOperation(operation, () => client.RemoveUser(userId));
    }

    public bool IsUserBlocked(string userId)
    {
        const string operation = "IsUserBlocked";
        logger.LogInformation("{Operation}", operation);
        return performOperation(operation, () => client.IsUserBlocked(userId));
    }

    public int GetUserInvalidLoginAttempts(string userId)
    {
        const string operation = "GetUserInvalidLoginAttempts";
        logger.LogInformation("{Operation}", operation);
        return performOperation(operation, () => client.GetUserInvalidLoginAttempts(userId));
    }

    public void BlockUser(string userId, bool newValue)
    {
        const string operation = "BlockUser";
        logger.LogInformation("{Operation} -- new state: {newValue}", operation, newValue);
        performOperation(operation, () => client.BlockUser(userId, newValue));
    }

    public void Disconnect()
    {
        const string operation = "Disconnect";
        logger.LogInformation("{Operation}", operation);
        performOperation(operation, () => client.Disconnect());
    }

    /// <summary>
    /// Used for calls without a result, so no result is logged. If the action throws, the
    /// completion entry is skipped and the exception propagates.
    /// </summary>
    private void performOperation(string name, Action action)
    {
        var operationStopwatch = Stopwatch.StartNew();
        action.Invoke();
        logger.LogInformation("{Operation} completed in {Duration} ms", name, operationStopwatch.ElapsedMilliseconds);
    }
    /// <summary>
    /// Byte-array results are formatted as hex and other results with ToString, or "(null)".
    /// Redaction is applied after formatting, so a sensitive byte array is hidden entirely; for
    /// example, a non-public ExportKey blob becomes hex and is then replaced by the marker.
    /// </summary>
    private TResult performOperation<TResult>(string name, Func<TResult> action, bool isSensitive = false)
    {
        var operationStopwatch = Stopwatch.StartNew();
        var result = action.Invoke();

        string resultText;
        if (result is byte[] bytes)
        {
            resultText = getBinaryProperty(bytes);
        }
        else
        {
            resultText = result?.ToString() ?? "(null)";
        }

        if (isSensitive)
        {
            resultText = getSensitiveProperty(resultText);
        }
        logger.LogInformation("{Operation} completed in {Duration} ms yielding {Result}", name, operationStopwatch.ElapsedMilliseconds, resultText);
        return result;
    }

    private string getSensitiveProperty(string value)
    {
        // Returns the value unchanged when EnableSensitiveDataLogging is true and the literal
        // "[REDACTED]" otherwise.
        return generalConfig.Value.EnableSensitiveDataLogging ? value : "[REDACTED]";
    }

    private string getBinaryProperty(byte[] value)
    {
        // A null array is shown as "(null)"; any other array is hex-encoded by
        // Util.ConvertToHexString.
        return value is null ? "(null)" : Util.ConvertToHexString(value);
    }


    #region IDisposable Implementation

    /// <summary>
    /// Only ends the logging scope. The HSM session itself is closed by Disconnect, which the key
    /// store calls explicitly.
    /// </summary>
    public void Dispose()
    {
        loggerScope.Dispose();
    }

    #endregion
}
