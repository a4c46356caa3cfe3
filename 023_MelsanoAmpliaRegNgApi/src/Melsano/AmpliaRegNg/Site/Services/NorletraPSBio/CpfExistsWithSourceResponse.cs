/*
 * Result is a plain existence flag. Source is nullable, and the agency and Idn fields are free
 * strings.
 */
namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio
{
    public class CpfExistsWithSourceResponse
    {
        public bool Result { get; set; }

        public NorletraPSBioSources? Source { get; set; }

        public string ExtraInfo { get; set; }

        public string AgencyPsbioId { get; set; }

        public string AgencyType { get; set; }

        public string Idn { get; set; }
    }
}
