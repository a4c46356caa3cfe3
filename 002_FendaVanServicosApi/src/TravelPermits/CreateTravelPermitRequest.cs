/*
 * Travel permit creation input: the permit content plus the list of SignerData entries naming its
 * signers.
 */
using FendaVan.Servicos.Api.Signers;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.TravelPermits
{
    public class CreateTravelPermitRequest
    {
        public TravelPermitData PermitData { get; set; }
        public List<SignerData> Signers { get; set; }
    }
}
