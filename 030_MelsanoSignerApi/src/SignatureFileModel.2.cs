using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using System.Collections.Generic;

namespace Melsano.Signer.Api
{

    /// <summary>
    /// Upload request that also carries where and how signature marks, initials and the
    /// authenticity stamp are placed.
    /// </summary>
    public class SignatureFileModel : FileUploadModel, ISignaturePositionRequest
    {

        public SignatureFileModel()
        {
        }

        /// <summary>
        /// Keeps only the base upload fields. Positions and images start null.
        /// </summary>
        public SignatureFileModel(UploadModel upload) : base(upload)
        {
        }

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
        /// Posição a ser inserida uma estampa de autenticidade no documento.
        /// </summary>
        public DocumentMarkPositionModel AuthenticationStampPosition { get; set; }

        /// <summary>
        /// Imagem para uso nos vistos. Caso essa informação seja preenchida a imagem padrão de vistos
        /// será sobrescrita no ato da assinatura.
        /// <para>"Id" - id da imagem carregada.</para>
        /// <para>"contentType" - media type ("image/*").</para>
        /// <para>"save" - indica se a imagem será salva como padrão dos vistos do participante.</para>
        /// </summary>

        public ImageUploadModel InitialsImage { get; set; }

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
    }

}
