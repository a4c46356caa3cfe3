/*
 * Full permit view: the summary fields plus signers and the complete TravelPermitData, also
 * exposed as an IDocumentModel.
 */
using FendaVan.Servicos.Api.Documents;
using FendaVan.Servicos.Api.Signers;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.TravelPermits
{
    public class TravelPermitModel : TravelPermitSummary, IDocumentModel
    {
        public List<SignerModel> Signers { get; set; }
        public TravelPermitData PermitData { get; set; }
    }
}
