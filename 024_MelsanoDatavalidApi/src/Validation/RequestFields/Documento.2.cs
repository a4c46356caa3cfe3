/*
 * Document fields sent for comparison; Tipo and UfExpedidor are nullable, so unset values stay
 * null.
 */
namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    public class Documento
    {
        public TipoDocumento? Tipo { get; set; }
        public string Numero { get; set; }
        public string OrgaoExpedidor { get; set; }
        public Uf? UfExpedidor { get; set; }
    }
}
