/*
 * Issuance modes numbered 1 to 4, each paired with a two-letter code.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum IssueTypes
    {
        [Code("PR")] Presential = 1,
        [Code("VC")] VideoConference = 2,
        [Code("PA")] PreApproved = 3,
        [Code("VI")] VideoIdentification = 4
    }
}
