// Request and response bodies of the Acertpix document-forensics and facematch API, with the fields
// the site sends and reads (written from AcertpixHttpService, the Acertpix handlers, report generators
// and AcertpixAnalysisProcessor).
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;

public class ApiResponseBase
{
    public AcertpixResponseStatus Status { get; set; }
    public List<string> Mensagens { get; set; }
}

/// <summary>
/// An analysis as the API answers a query and as the webhook posts it. Status is the vendor's numeric code.
/// </summary>
public class AnaliseResponse
{
    public int? Id { get; set; }
    /// <summary>The key the site sent with the request: the id of its document validation.</summary>
    public string Chave { get; set; }
    public int? Status { get; set; }
    public string MotivoTexto { get; set; }
    public DateTime? DataResposta { get; set; }
    public Laudo Laudo { get; set; }
}

public class Laudo
{
    public List<ConteudoPadraoAnalise> ConteudoPadraoAnalise { get; set; }
    public List<ConteudoValidacaoDocumento> ConteudoValidacaoDocumento { get; set; }
}

public class ConteudoPadraoAnalise
{
    public string Titulo { get; set; }
    public string Valor { get; set; }
}

public class ConteudoValidacaoDocumento
{
    public string Campo { get; set; }
    public string Valor { get; set; }
    public string MensagemValidacao { get; set; }
}

public class Webhook
{
    public string Url { get; set; }
    public Dictionary<string, string> Headers { get; set; }
}

public class Opcoes
{
    /// <summary>"sim" asks for an expert review.</summary>
    public string RequerMesa { get; set; }
}

public abstract class BaseAnaliseRequest
{
    public string Chave { get; set; }
    public string Cpf { get; set; }
    public Webhook WebHook { get; set; }
    public byte[] ImagemFrente { get; set; }
    public byte[] ImagemVerso { get; set; }
    public byte[] ImagemQrCode { get; set; }
    public byte[] ImagemSelfie { get; set; }
}

public class EnviarAnaliseDTO : BaseAnaliseRequest
{
    public Opcoes Opcoes { get; set; }
}

public class EnviarAnaliseScoreDTO : BaseAnaliseRequest
{
}

public class EnviarAnaliseBiometriaDTO : BaseAnaliseRequest
{
}

public class EnviarAnaliseResponse : ApiResponseBase
{
    public int? AnaliseId { get; set; }
}

public class ConsultarAnaliseResponse : ApiResponseBase
{
    public AnaliseResponse Analise { get; set; }
}

public class BiometriaResponseDTO : ApiResponseBase
{
    public int? AnaliseId { get; set; }
    /// <summary>Similarity of the two faces, in percent.</summary>
    public double? Similaridade { get; set; }
}
