/*
 * Describes a Paraguay certificate type whose enum is persisted as a one-letter code.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class ParaguayCertificateType : CertificateType
    {
        [NotMapped]
        public PkiParaguayCertificateTypes ParaguayType { get; set; }

        [Required, MaxLength(1)]
        public string ParaguayTypeCode
        {
            // Physical, Legal and Organizational map to "F", "S" and "T". Any other value throws
            // NotImplementedException in either direction, which also makes a save or load fail.
            get => ParaguayType switch {
                PkiParaguayCertificateTypes.Physical => "F",
                PkiParaguayCertificateTypes.Legal => "S",
                PkiParaguayCertificateTypes.Organizational => "T",
                _ => throw new NotImplementedException()
            };

            set => ParaguayType = value switch {
                "F" => PkiParaguayCertificateTypes.Physical,
                "S" => PkiParaguayCertificateTypes.Legal,
                "T" => PkiParaguayCertificateTypes.Organizational,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Fixed to the IcpParaguay format for every instance.
        /// </summary>
        public override CertificateFormats Format => CertificateFormats.IcpParaguay;
    }
}
