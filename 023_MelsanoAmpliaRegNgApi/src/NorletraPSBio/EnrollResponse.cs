/*
 * Enrollment outcome with its result value and a Tcn string.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class EnrollResponse
    {
        public EnrollResults Result { get; set; }

        public string Tcn { get; set; }
    }
}
