using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.FaceTec;

/// <summary>
/// Every server call goes through the lazy client, so none of them reach the server while
/// FaceTecAbisConfig.Disabled is set.
/// </summary>
public class FaceTecAbisClient
{

    /// <summary>
    /// A lazy instantiated <see cref="FaceTecHttpClient"/>. Used instead getting it
    /// on the constructor. It avoids a bunch of messages on startup when debugging the Site, as the Docker
    /// container isn't ready at the time and should only be used when making a request
    /// </summary>
    private readonly Lazy<IFaceTecHttpClient> faceTecHttpClient;

    /// <summary>
    /// Contructor should do minimal work as it will be constructed on every protected controller
    /// </summary>
    public FaceTecAbisClient(IServiceProvider serviceProvider,
        IOptions<FaceTecAbisConfig> options)
    {
        // Options are read inside the factory, once per instance, so configuration is taken from
        // its state at first use, not at construction.
        faceTecHttpClient = new(() =>
        {
            // this is done this way because of when using aspirate _and_ docker, when we inject the httpClient the
            // endpoint is http://localhost:59381/ and that endpoint works on debug when running outside aspirate
            // on docker when we create our own http client it works
            var appSettingsFaceTecConfig = options.Value;

            // The factory runs on first access to Value, so a disabled feature fails the first
            // request rather than construction; with the default Lazy mode the exception is cached
            // and rethrown on every later access for this instance.
            if (appSettingsFaceTecConfig.Disabled)
            {
                throw new InvalidOperationException("FaceTecAbis is disabled");
            }

            // if we haven't got any endpoint we will use the `http` one that should be defined when running aspirate
            if (string.IsNullOrEmpty(appSettingsFaceTecConfig.Endpoint))
            {
                // An empty or null Endpoint falls back to the registered IFaceTecHttpClient, so
                // that registration must exist or GetRequiredService throws here.
                return serviceProvider.GetRequiredService<IFaceTecHttpClient>();
            }

            // if we set the endpoint we will create our very own http client with the base address
            return serviceProvider.GetRequiredService<FaceTecHttpClientFactory>()
                .Create(nameof(FaceTecAbisClient), new Melsano.FaceTec.Client.FaceTecOptions { Endpoint = appSettingsFaceTecConfig.Endpoint,
                    ApiKey = appSettingsFaceTecConfig.ApiKey });
        });
    }

    public async Task<FaceTecServerAbisRecordEnrollResponse> Enroll3dOnDbAsync(
        FaceTecServerAbis3dDbEnrollRequest request, FaceTecAbisDatabaseTypes type)
    {
        // Only database types that pass IsEnroll3d are accepted here; the rest belong to
        // Enroll2dOnDbAsync.
        if (!type.IsEnroll3d())
        {
            throw new InvalidOperationException();
        }

        var result = await faceTecHttpClient.Value
            .ApiPostAsync<FaceTecServerAbisRecordEnrollResponse>($"{type.ServerRoute()}/enroll", request);

        return result;
    }

    public async Task<FaceTecServerAbisSearchResponse> Search3dOnDbAsync(
        FaceTecServerAbis3dDbSearchRequest request, FaceTecAbisDatabaseTypes type)
    {
        if (!type.IsSearch3d())
        {
            throw new InvalidOperationException();
        }

        var result = await faceTecHttpClient.Value
            .ApiPostAsync<FaceTecServerAbisSearchResponse>($"{type.ServerRoute()}/search", request);

        return result;
    }

    public async Task<FaceTecServerAbisRecordEnrollResponse> Enroll2dOnDbAsync(
        FaceTecServerAbis2dDbEnrollRequest request, FaceTecAbisDatabaseTypes type)
    {
        // The 2D enroll accepts exactly the types the 3D enroll rejects, so each type routes to
        // one of the two.
        if (type.IsEnroll3d())
        {
            throw new InvalidOperationException();
        }
        
        var result = await faceTecHttpClient.Value
            .ApiPostAsync<FaceTecServerAbisRecordEnrollResponse>($"{type.ServerRoute()}/enroll", request);

        return result;
    }

    public async Task<FaceTecServerAbisSearchResponse> Search2dOnDbAsync(
        FaceTecServerAbis2dDbSearchRequest request, FaceTecAbisDatabaseTypes type)
    {
        // Mirrors the 3D search guard: any type passing IsSearch3d is rejected here.
        if (type.IsSearch3d())
        {
            throw new InvalidOperationException();
        }

        var result = await faceTecHttpClient.Value
            .ApiPostAsync<FaceTecServerAbisSearchResponse>($"{type.ServerRoute()}/search", request);

        return result;
    }

    public async Task<BaseFaceTecServerResponse> DeleteOnSearchDbAsync(FaceTecServerAbisRecordInfoRequest request,
        FaceTecAbisDatabaseTypes type)
    {
        // No type check here, so any database type's route receives the delete.
        var result = await faceTecHttpClient.Value
            .ApiPostAsync<BaseFaceTecServerResponse>($"{type.ServerRoute()}/delete", request);

        return result;
    }

    public async Task<BaseFaceTecServerResponse> ExistsOnSearchDbAsync(FaceTecServerAbisRecordInfoRequest request,
        FaceTecAbisDatabaseTypes type)
    {
        var result = await faceTecHttpClient.Value
            .ApiPostAsync<BaseFaceTecServerResponse>($"{type.ServerRoute()}/get", request);

        return result;
    }
    
    /// <summary>
    /// Calling this forces client creation and throws when the feature is disabled.
    /// </summary>
    public IFaceTecHttpClient GetFaceTecHttpClient() => faceTecHttpClient.Value;
}
