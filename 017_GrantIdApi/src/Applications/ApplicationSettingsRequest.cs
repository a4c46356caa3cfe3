/*
 * Declares the application settings request type, which has no properties.
 */
namespace Grant.Id.Api.Applications
{
    public class ApplicationSettingsRequest
    {

    }
}
