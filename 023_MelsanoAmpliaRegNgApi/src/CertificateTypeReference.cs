/*
 * Identifies a certificate type by Guid id or by code. Each factory sets exactly one of the two,
 * and the class attribute names both properties.
 */
using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api
{
    [AtLeastOneProperty(nameof(Id), nameof(Code))]
    public class CertificateTypeReference
    {
        /// <summary>
        /// The certificate type's ID.
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// The certificate type's code.
        /// </summary>
        public string Code { get; set; }

        public static CertificateTypeReference FromId(Guid id)
        {
            return new CertificateTypeReference { Id = id };
        }

        public static CertificateTypeReference FromCode(string code)
        {
            return new CertificateTypeReference { Code = code };
        }

        public override string ToString()
        {
            // Id wins when present, so with both set the text is "id" plus the Guid. With neither
            // set, the null Code prints as "code " with nothing after it.
            if (Id.HasValue) return $"id {Id}";
            else return $"code {Code}";
        }
    }
}
