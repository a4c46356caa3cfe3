/*
 * Holds a pending signature record: the data to sign, its hash, the name of the digest algorithm,
 * an optional signer certificate and the signature bytes. Attributes on each property shape how
 * Entity Framework stores the column. The second Create computes the hash from the data with the
 * given algorithm, so hash, data and algorithm agree from the start. The parameterless Create only
 * assigns a new Id.
 */
using Melsano.CommonEntityFramework;
using Melsano.Pki;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Melsano.TelreTo.Site.Classes
{
    public class ClientSideSignature
    {
        internal const string ClassId = "BUayc6ztOvTjEJrDfMOP48BZtWnRmCjoxQpUUgg3a2GxyxourgSHiU4GrM+hVQAh3QkP7GAR7R6FLrqiLeguQws/gd+DKwSUt1klnQzMuC5RdLqMGgVY6n66BPRXq+GvqQThkO4kUNIfGuPoUr50FCJULvl8aV7CZ9skzImD0NwI5h2DG8cEmLoSqI2d++KaaoOlczBv1kLjDrFkiu2flnSzIhPlSnr0gUQK6Nu/KZVY3kkZmh00evIkTQabVR4UUe/3vUtXeS8a8in9WjI4xXnlcHDdfqLIUhSoRCwqNcpCR+T4AlphRHmvrZobz36bPG1vRpgpJ/Ia1BA6HE5DejVukgnir84/26dgjPG9tilQjGo6ocD2A0ejSQID5Gl4uPItg6gQZ8Kna9ir0cEuiHL6z7ChXEZHgaJX+MfPIqyT72TYFsvnxwhY075fqHfZYUMmmu3EVpmCN3Mayb1Lb410NtE1nMMrJvz9Bnj8d6mChvFbipgBHg8vT1WbALPy+sa60T7c7pDypb19F7mjR/U6qukYGUk/9nqSNHXD4/ik+y3RhqKhvTZpl1je1pGeyqKpNN6zSnlQpTT3Wxet2aXSrDRSH49x5LAhMFHUamOGO1XAnWJAynTYZNGom5HMMbavTrOwCRfmpPNJF050Cez6bOqT4FCFD90JaA7dgljFfPRRyr5Qa2vTyW1GHyPCOlH/DVUgtkNRDtBjfaqZOUv0KaQVpUIz61wP/NIFNpcrKcr3qJz3XeXa0WnqZOiMsVHNBl8fOmAIQTNIolqRh1J21/2GE8DgQqxApjJwaTW4Adhuqjb5JtIqgcGhl/NHU6ozcxy5Tfb9yfzjdyz9eX5zTcbZfEJ3IdnfC+GmiV3mFUHvyUw5UZC8gz9eEhwhZsBGxtaKDDoS3acxzYjwWyN1iHhIxAG4su2ZfSui3MNmR9yyVb3DGdnRsTVSKV/z6KRxeNDGht6umQeuX9SnqrJGxok3g+hk3U/UrHvJ6eKOv1uif/TtHMvk7lBOQuxQZwvnBIucNgvzTLomJdMmtUEZDCzVlvHdo6pTffLVoVd+zyypq9cHERxwW9VMl/0fE1NIEgKa+0AaGc4Rijq/AoIRIt+er7Ld22GkbEcJe59ZttcBdE/epYgWH0VDNY4ETR/vtUTJBhPpwaEYddSfvUhq9RMkRouOX6nDPv1kYfbm538hw5NiLJIkUumgXndNUM1QdbrhW7ZEJl22UUJtfI+WniVnJX7BysCn4KAShZZ0phxHJz2gmWGIqDWSBhjfKXsElxNNH8UnBwTMAiPSm8TRWTMNusFMPf4fq42Et44gJRzF+45nFQDVgr0ISe0SbUGcECoisB98En2Mmxi8uU34dWH9yO0whJfmP+blzKfbwBu/PHioTTqn8GP6uQlsDDF3wc2CqEGrZPZWsiv2NBxEwQyWR4P8H6G1LHHl3tkh6z01UFhaeD4khRTjIWsbY13lIWuukxwiGzENXGXBqV6V4ZBMpJkS9TLo3qSShiBlpnrOfTEgloY6BlEEczbiLGOLJU+tkFQsluDA2kORbgfl9g8=";

        [Key]
        public Guid Id { get; set; }

        [MaxLength(64)]
        public byte[] ToSignHash { get; set; }

        public byte[] ToSignData { get; set; }

        [FixedLengthAttribute(10)]
        [NonUnicodeAttribute]
        public string DigestAlgorithmName { get; set; }

        /// <summary>
        /// Not stored as a column. It is derived from DigestAlgorithmName on each read and written
        /// back to it on each set, so the name column is the only persisted form of the algorithm.
        /// </summary>
        [NotMapped]
        public DigestAlgorithm DigestAlgorithm
        {
            get
            {
                if (DigestAlgorithmName == null)
                {
                    return null;
                }
                else
                {
                    // The name is trimmed before lookup because the column is fixed at 10
                    // characters, and a shorter name may come back padded with spaces, e.g.
                    // "SHA256" read back as "SHA256    ".
                    return DigestAlgorithm.GetInstanceByName(DigestAlgorithmName.Trim());
                }
            }
            set
            {
                // Setting null clears the name, which the getter then maps back to null.
                DigestAlgorithmName = value != null ? value.Name : null;
            }
        }

        public byte[] CertificateContent { get; set; }

        public bool CertificateIsReadOnly { get; set; }

        [MaxLength(512)]
        public byte[] Signature { get; set; }


        /// <summary>
        /// Only assigns a fresh Id; data, hash, algorithm and certificate stay null and
        /// CertificateIsReadOnly stays false.
        /// </summary>
        public static ClientSideSignature Create()
        {
            var instance = new ClientSideSignature
            {
                Id = Guid.NewGuid()
            };
            return instance;
        }

        /// <summary>
        /// digestAlgorithm must not be null, because it is used to hash toSignData while the object
        /// is built. When signerCertificate is given, its encoded bytes are stored and
        /// CertificateIsReadOnly becomes true. Without one, CertificateContent is null and the flag
        /// is false.
        /// </summary>
        public static ClientSideSignature Create(byte[] toSignData, DigestAlgorithm digestAlgorithm, PKCertificate signerCertificate = null)
        {
            var instance = new ClientSideSignature
            {
                Id = Guid.NewGuid(),
                ToSignData = toSignData,
                ToSignHash = digestAlgorithm.ComputeHash(toSignData),
                DigestAlgorithm = digestAlgorithm,
                CertificateContent = signerCertificate != null ? signerCertificate.EncodedValue : null,
                CertificateIsReadOnly = signerCertificate != null
            };
            return instance;
        }
    }
}
