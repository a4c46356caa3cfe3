/*
 * Adds the ICP-Brasil specific certificate type fields. Enums and the list of organizational units
 * live in unmapped properties and are persisted through string columns that convert on every
 * access. The code properties convert through EnumEncoding, and the units are stored as JSON with
 * the database serializer settings.
 */
using PkiBrazilCertificateTypes = Melsano.AmpliaRegNg.Api.PkiBrazilCertificateTypes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Engine;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class BrazilCertificateType:CertificateType
    {
        /// <summary>
        /// Only BrazilTypeCode reaches the database. When a row is loaded, its code value goes
        /// through the BrazilTypeCode setter, which fills this enum.
        /// </summary>
        [NotMapped]
        public PkiBrazilCertificateTypes BrazilType { get; set; }

        [Required, MaxLength(2)]
        public string BrazilTypeCode
        {
            get
            {
                return EnumEncoding.GetCode(BrazilType);
            }

            set
            {
                BrazilType =  EnumEncoding.GetValue<PkiBrazilCertificateTypes>(value);
            }
        }

        public bool AppendIdentifierToCommonName { get; set; }

        [MaxLength(200)]
        public string DNOrganization { get; set; }

        [NotMapped]
        public List<BrazilOrganizationalUnitFieldModel> OrganizationalUnits { get; set; }

        /// <summary>
        /// A null list stores a null column, and a null or empty column reads back as a null list
        /// rather than an empty one.
        /// </summary>
        public string OrganizationalUnitsJson
        {
            get
            {
                if (OrganizationalUnits == null)
                {
                    return null;
                }

                return JsonConvert.SerializeObject(OrganizationalUnits, Constants.DatabaseJsonSerializerSettings);
            }

            set
            {
                OrganizationalUnits = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<List<BrazilOrganizationalUnitFieldModel>>(value, Constants.DatabaseJsonSerializerSettings) : null;
            }
        }

        public bool AppendLocality { get; set; }

        [NotMapped]
        public AppendStateNameTypes AppendStateNameType { get; set; }

        [Required, MaxLength(4)]
        public string AppendStateNameTypeCode
        {
            get
            {
                return EnumEncoding.GetCode(AppendStateNameType);
            }

            set
            {
                AppendStateNameType = EnumEncoding.GetValue<AppendStateNameTypes>(value);
            }
        }

        /// <summary>
        /// Fixed per subclass, so the subtype alone decides the certificate format.
        /// </summary>
        public override CertificateFormats Format { get => CertificateFormats.IcpBrasil; }
    }
}
