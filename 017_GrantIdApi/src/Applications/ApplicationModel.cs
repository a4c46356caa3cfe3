/*
 * Declares the application model type, which has no properties.
 */
namespace Grant.Id.Api.Applications
{
    public class ApplicationModel
    {

    }
}
