// Stand-in for the Dinamo Networks HSM .NET client (Dinamo.Hsm.DinamoClient), a vendor library
// that is not served. It holds no network code: a "module" is an in-memory set of users (HSM
// partitions), each with its files, keys, login state and issued tokens, shared by all clients
// connected to the same address. A test creates a module with CreateModule (its first user is the
// master) and puts keys in with AddKeyAndCertificate. Only the members the PKI add-on 037 and the
// sites' HSM services (044 DinamoService, 015 Dinamo pocket services) call are here; OATH blobs are
// the step and seed in plain (a real module seals them with the master key). Error codes are those
// the callers test for: 5002 wrong password, 5004 no such object, 5020 no such user, 5120 user
// blocked (and 5021, this stand-in's, for a user that exists already).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dinamo.Hsm
{
    public class DinamoClient
    {
        public enum KEY_ALG { ALG_RSA_512, ALG_RSA_1024, ALG_RSA_2048, ALG_RSA_4096, ALG_AES_256 }

        public enum HASH_ALG { ALG_MD5, ALG_SHA1, ALG_SHA2_256, ALG_SHA2_384, ALG_SHA2_512 }

        /// <summary>
        /// RSA_FULL_PUBLIC: the PKCS#1 RSAPublicKey DER of an RSA key.
        /// </summary>
        public enum BLOB_TYPE { RSA_FULL_PUBLIC }

        public class CertAssociation
        {
            public string CertificateName { get; set; }
            public string PrivateKeyName { get; set; }
        }

        /// <summary>
        /// Failed logins after which this stand-in blocks a user.
        /// </summary>
        public const int MaxLoginAttempts = 5;

        private class User
        {
            public string Secret;
            public bool Blocked;
            public int FailedAttempts;
            public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
            public readonly ConcurrentDictionary<string, RSA> Keys = new ConcurrentDictionary<string, RSA>();
            public readonly ConcurrentDictionary<string, byte[]> SecretKeys = new ConcurrentDictionary<string, byte[]>();
            public readonly List<CertAssociation> Associations = new List<CertAssociation>();
            public readonly ConcurrentDictionary<string, DateTime> Tokens = new ConcurrentDictionary<string, DateTime>();
        }

        private class Module
        {
            public string MasterUser;
            public readonly ConcurrentDictionary<string, User> Users = new ConcurrentDictionary<string, User>();
        }

        private static readonly ConcurrentDictionary<string, Module> modules = new ConcurrentDictionary<string, Module>();

        private Module module;
        private User user;
        private readonly List<string> handles = new List<string>();

        /// <summary>
        /// Test set-up: creates (or replaces) the in-memory module at an address with one (master) user.
        /// </summary>
        public static void CreateModule(string address, string user, string secret)
        {
            var m = new Module { MasterUser = user };
            m.Users[user] = new User { Secret = secret };
            modules[address] = m;
        }

        /// <summary>
        /// Test set-up: stores a key and its certificate in the master user of a module and associates them.
        /// </summary>
        public static void AddKeyAndCertificate(string address, string keyName, RSA key, string certificateName, byte[] certificate)
        {
            var m = modules[address].Users[modules[address].MasterUser];
            m.Keys[keyName] = key;
            m.Files[certificateName] = certificate;
            lock (m.Associations)
            {
                m.Associations.Add(new CertAssociation { CertificateName = certificateName, PrivateKeyName = keyName });
            }
        }

        public void Connect(string address, string user, string password)
        {
            var (m, u) = find(address, user, "Connect");
            lock (u)
            {
                if (u.Blocked)
                {
                    throw new DinamoException("Connect", 5120);
                }
                if (u.Secret != password)
                {
                    u.FailedAttempts++;
                    if (u.FailedAttempts >= MaxLoginAttempts)
                    {
                        u.Blocked = true;
                        throw new DinamoException("Connect", 5120);
                    }
                    throw new DinamoException("Connect", 5002);
                }
                u.FailedAttempts = 0;
            }
            module = m;
            this.user = u;
        }

        public void ConnectToken(string address, string user, string token)
        {
            var (m, u) = find(address, user, "ConnectToken");
            if (u.Blocked || token == null || !u.Tokens.TryGetValue(token, out var expiration) || expiration < DateTime.UtcNow)
            {
                throw new DinamoException("ConnectToken", 5002);
            }
            module = m;
            this.user = u;
        }

        /// <summary>
        /// Only this client's fields are cleared, and nothing is closed because no session is held;
        /// the Dinamo client ends its network session with the HSM.
        /// </summary>
        public void Disconnect()
        {
            module = null;
            user = null;
            handles.Clear();
        }

        public void CreateUser(string userId, string password)
        {
            var m = connected("CreateUser").module;
            if (!m.Users.TryAdd(userId, new User { Secret = password }))
            {
                throw new DinamoException("CreateUser", 5021);
            }
        }

        public void ChangeUserPassword(string password)
        {
            connected("ChangeUserPassword").user.Secret = password;
        }

        public void RemoveUser(string userId)
        {
            if (!connected("RemoveUser").module.Users.TryRemove(userId, out _))
            {
                throw new DinamoException("RemoveUser", 5020);
            }
        }

        public bool IsUserBlocked(string userId) => otherUser(userId, "IsUserBlocked").Blocked;

        public int GetUserInvalidLoginAttempts(string userId) => otherUser(userId, "GetUserInvalidLoginAttempts").FailedAttempts;

        public void BlockUser(string userId, bool blocked)
        {
            var u = otherUser(userId, "BlockUser");
            lock (u)
            {
                u.Blocked = blocked;
                if (!blocked)
                {
                    u.FailedAttempts = 0;
                }
            }
        }

        public IntPtr GenerateKey(string keyId, KEY_ALG algorithm, bool exportable) => GenerateKey(keyId, algorithm, exportable, false);

        /// <summary>
        /// The exportable and temporary flags are ignored in this stub, so every key stays
        /// exportable and lasts until it is removed. The Dinamo HSM keeps non-exportable keys
        /// inside it and drops temporary keys when the session ends.
        /// </summary>
        public IntPtr GenerateKey(string keyId, KEY_ALG algorithm, bool exportable, bool temporary)
        {
            var u = connected("GenerateKey").user;
            if (algorithm == KEY_ALG.ALG_AES_256)
            {
                u.SecretKeys[keyId] = RandomNumberGenerator.GetBytes(32);
            }
            else
            {
                var size = algorithm switch
                {
                    KEY_ALG.ALG_RSA_512 => 512,
                    KEY_ALG.ALG_RSA_1024 => 1024,
                    KEY_ALG.ALG_RSA_2048 => 2048,
                    _ => 4096,
                };
                u.Keys[keyId] = RSA.Create(size);
            }
            return handle(keyId);
        }

        public IntPtr GetUserKey(string keyId)
        {
            var u = connected("GetUserKey").user;
            if (!u.Keys.ContainsKey(keyId) && !u.SecretKeys.ContainsKey(keyId))
            {
                throw new DinamoException("GetUserKey", 5004);
            }
            return handle(keyId);
        }

        public byte[] ExportKey(IntPtr key, IntPtr keyEncryptionKey, BLOB_TYPE blobType)
        {
            var u = connected("ExportKey").user;
            var index = (int)key - 1;
            if (index < 0 || index >= handles.Count || !u.Keys.TryGetValue(handles[index], out var rsa))
            {
                throw new DinamoException("ExportKey", 5004);
            }
            return rsa.ExportRSAPublicKey();
        }

        public void RemoveObject(string objectId)
        {
            var u = connected("RemoveObject").user;
            if (!u.Keys.TryRemove(objectId, out _) && !u.SecretKeys.TryRemove(objectId, out _) && !u.Files.TryRemove(objectId, out _))
            {
                throw new DinamoException("RemoveObject", 5004);
            }
        }

        public List<CertAssociation> ListCertAssociations(bool onlyWithPrivateKey)
        {
            var u = connected("ListCertAssociations").user;
            lock (u.Associations)
            {
                return u.Associations.Where(a => !onlyWithPrivateKey || u.Keys.ContainsKey(a.PrivateKeyName)).ToList();
            }
        }

        public byte[] ReadFile(string name)
        {
            var u = connected("ReadFile").user;
            if (!u.Files.TryGetValue(name, out var content))
            {
                throw new DinamoException("ReadFile", 5004);
            }
            return content;
        }

        public byte[] SignHash(string keyId, byte[] hash, HASH_ALG hashAlgorithm) => SignHash(keyId, hash, hashAlgorithm, 0);

        public byte[] SignHash(string keyId, byte[] hash, HASH_ALG hashAlgorithm, int flags)
        {
            var u = connected("SignHash").user;
            if (!u.Keys.TryGetValue(keyId, out var key))
            {
                throw new DinamoException("SignHash", 5004);
            }
            return key.SignHash(hash, hashAlgorithmName(hashAlgorithm), RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// A PKCS#10 request (DER) for the key, with a subject written "/CN=name/O=org".
        /// </summary>
        public byte[] SPBGenerateCSR(string keyId, string subject)
        {
            var u = connected("SPBGenerateCSR").user;
            if (!u.Keys.TryGetValue(keyId, out var key))
            {
                throw new DinamoException("SPBGenerateCSR", 5004);
            }
            var name = string.Join(", ", subject.Split('/', StringSplitOptions.RemoveEmptyEntries).Reverse());
            return new CertificateRequest(name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSigningRequest();
        }

        public string IssueAToken(DateTime expiration)
        {
            var u = connected("IssueAToken").user;
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            u.Tokens[token] = expiration;
            return token;
        }

        /// <summary>
        /// This stub returns the local machine's UTC clock, where the Dinamo client reads the HSM's
        /// own clock.
        /// </summary>
        public DateTime GetHSMDate()
        {
            connected("GetHSMDate");
            return DateTime.UtcNow;
        }

        /// <summary>
        /// A TOTP blob under an AES master key: the step (2 bytes) and a 20-byte seed.
        /// </summary>
        public byte[] OATHIssueGenerateTOTP(string masterKeyId, short step)
        {
            masterKey(masterKeyId, "OATHIssueGenerateTOTP");
            return new[] { (byte)(step >> 8), (byte)step }.Concat(RandomNumberGenerator.GetBytes(20)).ToArray();
        }

        public byte[] OATHGetKey(string masterKeyId, byte[] blob)
        {
            masterKey(masterKeyId, "OATHGetKey");
            return blob.Skip(2).ToArray();
        }

        /// <summary>
        /// Checks a 6-digit TOTP (HMAC-SHA1) of the blob's seed within window steps of now.
        /// </summary>
        public bool OATHCheck(string masterKeyId, string otp, byte[] blob, int window)
        {
            masterKey(masterKeyId, "OATHCheck");
            var step = (blob[0] << 8) | blob[1];
            var counter = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / step;
            using var hmac = new HMACSHA1(blob.Skip(2).ToArray());
            for (var c = counter - window; c <= counter + window; c++)
            {
                var counterBytes = BitConverter.GetBytes(c);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(counterBytes);
                }
                var mac = hmac.ComputeHash(counterBytes);
                var offset = mac[^1] & 0x0f;
                var code = ((mac[offset] & 0x7f) << 24 | mac[offset + 1] << 16 | mac[offset + 2] << 8 | mac[offset + 3]) % 1000000;
                if (code.ToString("D6") == otp)
                {
                    return true;
                }
            }
            return false;
        }

        private static (Module, User) find(string address, string user, string function)
        {
            if (!modules.TryGetValue(address ?? "", out var m))
            {
                throw new DinamoException(function, 1005);
            }
            if (user == null || !m.Users.TryGetValue(user, out var u))
            {
                throw new DinamoException(function, 5002);
            }
            return (m, u);
        }

        private (Module module, User user) connected(string function)
        {
            return module == null ? throw new DinamoException(function, 1006) : (module, user);
        }

        private User otherUser(string userId, string function)
        {
            if (!connected(function).module.Users.TryGetValue(userId, out var u))
            {
                throw new DinamoException(function, 5020);
            }
            return u;
        }

        private void masterKey(string keyId, string function)
        {
            if (!connected(function).user.SecretKeys.ContainsKey(keyId))
            {
                throw new DinamoException(function, 5004);
            }
        }

        private IntPtr handle(string keyId)
        {
            handles.Add(keyId);
            return handles.Count;
        }

        private static HashAlgorithmName hashAlgorithmName(HASH_ALG hashAlgorithm) => hashAlgorithm switch
        {
            HASH_ALG.ALG_MD5 => HashAlgorithmName.MD5,
            HASH_ALG.ALG_SHA1 => HashAlgorithmName.SHA1,
            HASH_ALG.ALG_SHA2_256 => HashAlgorithmName.SHA256,
            HASH_ALG.ALG_SHA2_384 => HashAlgorithmName.SHA384,
            _ => HashAlgorithmName.SHA512,
        };
    }

    public class DinamoException : Exception
    {
        public DinamoException(string function, int errorCode) : base($"{function} failed with code {errorCode}")
        {
            Function = function;
            ErrorCode = errorCode;
        }

        public string Function { get; private set; }

        public int ErrorCode { get; private set; }
    }
}
