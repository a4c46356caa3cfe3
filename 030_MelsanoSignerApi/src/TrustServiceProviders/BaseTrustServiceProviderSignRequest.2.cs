using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;

namespace Melsano.Signer.Api.TrustServiceProviders
{
    /// <summary>
    /// Fields shared by every TSP sign request: the document, flow action, positions, images, time
    /// zone and provider. When SignaturePosition and SignaturePositions are both sent, the request
    /// is rejected.
    /// </summary>
    public class BaseTrustServiceProviderSignRequest : ISignaturePositionRequest
    {

        /// <summary>
        /// Id do documento assinado
        /// </summary>
        public Guid? DocumentId { get; set; }

        /// <summary>
        /// Ticket do documento assinado
        /// </summary>
        public string Ticket { get; set; }

        /// <summary>
        /// Chave do Participante para identificar o fluxo de assinatura
        /// <para>Para assinaturas por Rede Social o valor deve ser: "{NomeParticipante}, CPF {CpfParticipante}" Exemplo: "José da Silva, CPF 00011122244"</para>
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Id da ação no fluxo
        /// </summary>
        public Guid FlowActionId { get; set; }

        /// <summary>
        /// Posição da assinatura do participante: em caso de assinaturas em lote usar o parâmetro
        /// `signaturePositions` com o mesmo objeto desejado. Caso seja enviado este campo e
        /// `signaturePositions` o sistema devera retornar um erro.
        /// </summary>
        public DocumentMarkPositionModel SignaturePosition { get; set; }

        /// <summary>
        /// Posições das assinaturas do participante a serem inseridas no documento - para ser utilizado em
        /// situações de assinaturas em lote.
        /// </summary>
        public List<DocumentMarkPositionModel> SignaturePositions { get; set; }

        /// <summary>
        /// Posições das vistos do participante a serem inseridas no documento.
        /// </summary>
        public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }

        /// <summary>
        /// Imagem para uso nas assinaturas. Caso essa informação seja preenchida a imagem padrão de
        /// assinaturas será sobrescrita no ato da assinatura.
        /// <para>"Id" - id da imagem carregada.</para>
        /// <para>"contentType" - media type ("image/*").</para>
        /// <para>"save" - indica se a imagem será salva como padrão do participante.</para>
        /// <para>"showSignerInformation" - indica se as informações do signatário devem ser colocadas na imagem (nome, CPF e horário da assinatura).</para>
        /// <para>"alignTextOnMiddle" - centraliza o texto no centro da imagem caso o campo seja `true`.</para>
        /// </summary>
        public SignatureImageUploadModel SignatureImage { get; set; }

        /// <summary>
        /// Imagem para uso nos vistos. Caso essa informação seja preenchida a imagem padrão de vistos
        /// será sobrescrita no ato da assinatura.
        /// <para>"Id" - id da imagem carregada.</para>
        /// <para>"contentType" - media type ("image/*").</para>
        /// <para>"save" - indica se a imagem será salva como padrão dos vistos do participante.</para>
        /// </summary>
        public ImageUploadModel InitialsImage { get; set; }

        /// <summary>
        /// Offset de fuso horário do usuário (provide em minutos)
        /// </summary>
        public int? UserTimeZoneOffset { get; set; }

        /// <summary>
        /// Provedor de TSP usado pelo o usuário
        /// </summary>
        public string Provider { get; set; }

    }

}
