/*
 * RFB query input: a required CPF and birth date, each checked by its attribute, plus an optional
 * Cnpj-checked value. BirthDate is a string here, unlike the DateTime in the Brazil search
 * request.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class RfbQueryRequest
    {
        [Required]
        [Cpf]
        public string Cpf { get; set; }

        [Required]
        [BirthDate]
        public string BirthDate { get; set; }

        [Cnpj]
        public string Cnpj { get; set; }
    }
}
