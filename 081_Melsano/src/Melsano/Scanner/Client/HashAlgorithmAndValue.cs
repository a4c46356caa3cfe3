/*
 * Pairs a hash algorithm name with the hash value string reported for a document.
 */
using Melsano.Scanner.Api;
using System.Security.Cryptography;

namespace Melsano.Scanner.Client
{
    public class HashAlgorithmAndValue
    {
        public HashAlgorithmName Algorithm { get; }

        public string Value { get; }

        public HashAlgorithmAndValue(HashAlgorithmName algorithm, string value)
        {
            Algorithm = algorithm;
            Value = value;
        }

        /// <summary>
        /// The model's algorithm string is wrapped in a HashAlgorithmName as is, without checking
        /// whether it names a known algorithm.
        /// </summary>
        public HashAlgorithmAndValue(HashAlgorithmAndValueModel model)
            : this(new HashAlgorithmName(model.Algorithm), model.Value) { }
    }
}
