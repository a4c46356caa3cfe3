/*
 * Declares a batch create-user request type that has no properties.
 */
namespace Grant.Id.Api.Applications
{
    public class ApplicationCreateUserRequestBatch
    {

    }
}
