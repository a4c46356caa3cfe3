// The Acertpix products the document-validation handlers call (written from the handlers): each sends
// an analysis and, except facematch, queries it by the key it was sent with.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.Acertpix;

/// <summary>
/// Base for the three document-analysis products. Subclasses supply only the route and the service
/// type, and both calls build their paths from that one route, so sending and querying always
/// target the same product.
/// </summary>
public abstract class DocumentoscopiaService<TRequest> : AcertpixHttpService where TRequest : BaseAnaliseRequest
{
    protected DocumentoscopiaService(HttpClient client, ILogger logger, IAcertpixAuthenticator authenticator, IOptions<GeneralConfig> generalConfig, IOptions<AcertpixConfig> acertPixConfig)
        : base(client, logger, authenticator, generalConfig, acertPixConfig)
    {
    }

    /// <summary>
    /// Relative path of the product's analysis resource. The query call appends the escaped key to
    /// it, so "documentoscopia-lite/analise" with key "a b" becomes
    /// "documentoscopia-lite/analise/a%20b".
    /// </summary>
    protected abstract string Route { get; }

    public Task<EnviarAnaliseResponse> EnviarAnaliseAsync(TRequest request, CancellationToken cancellationToken = default)
    {
        // All three images go through the size check with optional set, so a request may carry any
        // subset of front, back and selfie. Facematch below checks its two images without that
        // flag.
        ValidateImageSize(request.ImagemFrente, nameof(request.ImagemFrente), optional: true);
        ValidateImageSize(request.ImagemVerso, nameof(request.ImagemVerso), optional: true);
        ValidateImageSize(request.ImagemSelfie, nameof(request.ImagemSelfie), optional: true);
        // POST with the whole request as body to the product route, reading the reply as
        // EnviarAnaliseResponse.
        return SendRequestAsync<EnviarAnaliseResponse>(HttpMethod.Post, Route, request, cancellationToken);
    }

    /// <summary>
    /// GET with no body. The key is escaped with Uri.EscapeDataString, so a key holding "/" or "?"
    /// stays one path segment instead of changing the route.
    /// </summary>
    public Task<ConsultarAnaliseResponse> ConsultarAnaliseAsync(string chave, CancellationToken cancellationToken = default)
        => SendRequestAsync<ConsultarAnaliseResponse>(HttpMethod.Get, $"{Route}/{System.Uri.EscapeDataString(chave)}", null, cancellationToken);
}

/// <summary>
/// Lite and Pro differ only in route and service type; both take the same request DTO.
/// </summary>
public class DocumentoscopiaLiteService(HttpClient client, ILogger<DocumentoscopiaLiteService> logger, IAcertpixAuthenticator authenticator, IOptions<GeneralConfig> generalConfig, IOptions<AcertpixConfig> acertPixConfig)
    : DocumentoscopiaService<EnviarAnaliseDTO>(client, logger, authenticator, generalConfig, acertPixConfig)
{
    protected override AcertpixServiceTypes Type => AcertpixServiceTypes.DocumentoscopiaLite;
    protected override string Route => "documentoscopia-lite/analise";
}

public class DocumentoscopiaProService(HttpClient client, ILogger<DocumentoscopiaProService> logger, IAcertpixAuthenticator authenticator, IOptions<GeneralConfig> generalConfig, IOptions<AcertpixConfig> acertPixConfig)
    : DocumentoscopiaService<EnviarAnaliseDTO>(client, logger, authenticator, generalConfig, acertPixConfig)
{
    protected override AcertpixServiceTypes Type => AcertpixServiceTypes.DocumentoscopiaPro;
    protected override string Route => "documentoscopia-pro/analise";
}

/// <summary>
/// The score product takes its own request type, EnviarAnaliseScoreDTO, through the generic
/// parameter.
/// </summary>
public class DocumentoscopiaScoreService(HttpClient client, ILogger<DocumentoscopiaScoreService> logger, IAcertpixAuthenticator authenticator, IOptions<GeneralConfig> generalConfig, IOptions<AcertpixConfig> acertPixConfig)
    : DocumentoscopiaService<EnviarAnaliseScoreDTO>(client, logger, authenticator, generalConfig, acertPixConfig)
{
    protected override AcertpixServiceTypes Type => AcertpixServiceTypes.DocumentoscopiaScore;
    protected override string Route => "documentoscopia-score/analise";
}

/// <summary>
/// Derives straight from the HTTP base rather than DocumentoscopiaService, so it has no Route and
/// offers no query call.
/// </summary>
public class FacematchService(HttpClient client, ILogger<FacematchService> logger, IAcertpixAuthenticator authenticator, IOptions<GeneralConfig> generalConfig, IOptions<AcertpixConfig> acertPixConfig)
    : AcertpixHttpService(client, logger, authenticator, generalConfig, acertPixConfig)
{
    protected override AcertpixServiceTypes Type => AcertpixServiceTypes.Facematch;

    public Task<BiometriaResponseDTO> EnviarAnaliseAsync(EnviarAnaliseBiometriaDTO request, CancellationToken cancellationToken = default)
    {
        // Front and selfie are checked without the optional flag, unlike the document products,
        // which pass optional: true for every image.
        ValidateImageSize(request.ImagemFrente, nameof(request.ImagemFrente));
        ValidateImageSize(request.ImagemSelfie, nameof(request.ImagemSelfie));
        // Posts to the fixed "facematch/analise" path and reads the reply as BiometriaResponseDTO.
        return SendRequestAsync<BiometriaResponseDTO>(HttpMethod.Post, "facematch/analise", request, cancellationToken);
    }
}
