/*
 * Pairs a field type with a string value; validation rejects values over 200 characters, and null
 * passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class BrazilOrganizationalUnitFieldModel {
        public BrazilOrganizationalUnitFieldTypes Type { get; set; }
        [MaxLength(200)]
        public string Value { get; set; }
    }
}
