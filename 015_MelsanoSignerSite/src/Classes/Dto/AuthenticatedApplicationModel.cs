using Melsano.Signer.Api.Applications;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// The application whose ticket a signature went through, as its evidences keep it (the API's application display model).
/// </summary>
public class AuthenticatedApplicationModel : ApplicationDisplayModel
{
}
