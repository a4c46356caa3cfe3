using System;

namespace Melsano.AmpliaReg.Api.Uploads
{
    /// <summary>
    /// Informações sobre um arquivo carregado
    /// </summary>
    public class UploadModel
    {
        /// <summary>
        /// Identifier of the upload. Length is an int, which caps sizes at 2,147,483,647 bytes,
        /// about 2 GiB.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Nome do arquivo carregado
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Tipo de conteúdo em formato MIME
        /// </summary>
        public string ContentType { get; set; }
        /// <summary>
        /// Tipo de documento. Veja o valor do tipo da Documentação na documentação da rota.
        /// </summary>
        public string DocumentType { get; set; }
        /// <summary>
        /// Tamanho do arquivo em bytes
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// Digest do arquivo
        /// </summary>
        public string Digest { get; set; }
    }
}
