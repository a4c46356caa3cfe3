/*
 * Has exactly the members of PairedUserSummary, adding none.
 */
namespace Melsano.Psc.Api.PairedUsers
{
    public class PairedUserModel : PairedUserSummary
    {
    }
}
