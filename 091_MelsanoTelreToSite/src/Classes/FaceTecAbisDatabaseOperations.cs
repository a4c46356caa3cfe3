/*
 * Names the two face database operations, search and enroll; zero is not a member.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecAbisDatabaseOperations
    {
        Search = 1,
        Enroll = 2
    }
}
