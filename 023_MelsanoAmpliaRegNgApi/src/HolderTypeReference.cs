/*
 * Same shape as CertificateTypeReference, for holder types. The factories set only Id or only
 * Code. ToString prefers Id, otherwise printing "code " followed by Code, which is empty when
 * null.
 */
using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api
{
    [AtLeastOneProperty(nameof(Id), nameof(Code))]
    public class HolderTypeReference
    {
        /// <summary>
        /// The holder type's ID.
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// The holder type's code.
        /// </summary>
        public string Code { get; set; }

        public static HolderTypeReference FromId(Guid id)
        {
            return new HolderTypeReference { Id = id };
        }

        public static HolderTypeReference FromCode(string code)
        {
            return new HolderTypeReference { Code = code };
        }

        public override string ToString()
        {
            if (Id.HasValue) return $"id {Id}";
            else return $"code {Code}";
        }
    }
}
