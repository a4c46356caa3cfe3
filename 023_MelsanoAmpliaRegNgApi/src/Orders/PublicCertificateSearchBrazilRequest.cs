/*
 * Public certificate search for Brazil: a required captcha, a CPF checked by Cpf, and a birth
 * date.
 */
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicCertificateSearchBrazilRequest
    {
        [Required]
        public string Captcha { get; set; }

        [Required]
        [Cpf]
        public string Cpf { get; set; }

        /// <summary>
        /// A non-nullable DateTime without Required, so an omitted value stays DateTime.MinValue
        /// and still reaches the BirthDate check.
        /// </summary>
        [BirthDate]
        public DateTime BirthDate { get; set; }
    }
}
