namespace Melsano.Spa.Engine;

/// <summary>
/// What AddMelsanoSpa returns: the services and the application manager, for further setup.
/// </summary>
public class MelsanoSpaBuilder : IMelsanoSpaBuilder
{
    public IServiceCollection Services { get; }
    public ApplicationManager AppManager { get; }

    public MelsanoSpaBuilder(IServiceCollection services, ApplicationManager appManager)
    {
        Services = services;
        AppManager = appManager;
    }
}
