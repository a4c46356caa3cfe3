/*
 * Two name strings; the response reports a match and a similarity for each.
 */
namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    public class Filiacao
    {
        public string NomeMae { get; set; }
        public string NomePai { get; set; }
    }
}
