/*
 * Declares async retrieval of a token as a string.
 */
namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;

public interface INorletraPSBioAuthenticator
{
    Task<string> GetTokenAsync();
}
