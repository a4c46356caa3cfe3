/*
 * Full travel permit content: required CustodianA, Minor and Escort, optional CustodianB, plus
 * expiration date, a timestamp and locality text that the code form does not carry.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.TravelPermits
{
    public class TravelPermitData
    {
        public DateTime ExpirationDate { get; set; }

        [Required]
        public Custodian CustodianA { get; set; }
        public Custodian CustodianB { get; set; }

        [Required]
        public Minor Minor { get; set; }

        [Required]
        public Escort Escort { get; set; }
        public DateTimeOffset Date { get; set; }
        public string Locality { get; set; }
    }
}
