// Stand-in for the Dinamo Networks HSM .NET client (Dinamo.Hsm.DinamoClient), a vendor library
// that is not served. It holds no network code: a "module" is an in-memory set of files and RSA
// keys that a test puts in with AddKey/AddFile, shared by all clients connected to the same
// address. Only the members the PKI add-on 037 calls are here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Dinamo.Hsm
{
    public class DinamoClient
    {
        public enum KEY_ALG { ALG_RSA_512, ALG_RSA_1024, ALG_RSA_2048, ALG_RSA_4096 }

        public enum HASH_ALG { ALG_MD5, ALG_SHA1, ALG_SHA2_256, ALG_SHA2_384, ALG_SHA2_512 }

        public class CertAssociation
        {
            public string CertificateName { get; set; }
            public string PrivateKeyName { get; set; }
        }

        private class Module
        {
            public string User;
            public string Secret;
            public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
            public readonly ConcurrentDictionary<string, RSA> Keys = new ConcurrentDictionary<string, RSA>();
            public readonly List<CertAssociation> Associations = new List<CertAssociation>();
        }

        private static readonly ConcurrentDictionary<string, Module> modules = new ConcurrentDictionary<string, Module>();

        private Module module;

        /// <summary>
        /// Test set-up: creates (or replaces) the in-memory module at an address with one user.
        /// </summary>
        public static void CreateModule(string address, string user, string secret)
        {
            modules[address] = new Module { User = user, Secret = secret };
        }

        /// <summary>
        /// Test set-up: stores a key and its certificate in a module and associates them.
        /// </summary>
        public static void AddKeyAndCertificate(string address, string keyName, RSA key, string certificateName, byte[] certificate)
        {
            var m = modules[address];
            m.Keys[keyName] = key;
            m.Files[certificateName] = certificate;
            lock (m.Associations)
            {
                m.Associations.Add(new CertAssociation { CertificateName = certificateName, PrivateKeyName = keyName });
            }
        }

        public void Connect(string address, string user, string password) => connect(address, user, password, "Connect");

        public void ConnectToken(string address, string user, string token) => connect(address, user, token, "ConnectToken");

        public void Disconnect()
        {
            module = null;
        }

        public List<CertAssociation> ListCertAssociations(bool onlyWithPrivateKey)
        {
            var m = connected("ListCertAssociations");
            lock (m.Associations)
            {
                return m.Associations.Where(a => !onlyWithPrivateKey || m.Keys.ContainsKey(a.PrivateKeyName)).ToList();
            }
        }

        public byte[] ReadFile(string name)
        {
            var m = connected("ReadFile");
            if (!m.Files.TryGetValue(name, out var content))
            {
                throw new DinamoException("ReadFile", 5004);
            }
            return content;
        }

        public byte[] SignHash(string keyId, byte[] hash, HASH_ALG hashAlgorithm)
        {
            var m = connected("SignHash");
            if (!m.Keys.TryGetValue(keyId, out var key))
            {
                throw new DinamoException("SignHash", 5004);
            }
            var name = hashAlgorithm switch
            {
                HASH_ALG.ALG_MD5 => HashAlgorithmName.MD5,
                HASH_ALG.ALG_SHA1 => HashAlgorithmName.SHA1,
                HASH_ALG.ALG_SHA2_256 => HashAlgorithmName.SHA256,
                HASH_ALG.ALG_SHA2_384 => HashAlgorithmName.SHA384,
                _ => HashAlgorithmName.SHA512,
            };
            return key.SignHash(hash, name, RSASignaturePadding.Pkcs1);
        }

        private void connect(string address, string user, string secret, string function)
        {
            if (!modules.TryGetValue(address ?? "", out var m))
            {
                throw new DinamoException(function, 1005);
            }
            if (m.User != user || m.Secret != secret)
            {
                throw new DinamoException(function, 2001);
            }
            module = m;
        }

        private Module connected(string function)
        {
            return module ?? throw new DinamoException(function, 1006);
        }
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
