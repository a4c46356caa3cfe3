namespace Melsano.Signer.Api.Signature {
    /// <summary>
    /// Cloud signature request carrying provider authorization data or a kept session.
    /// </summary>
    public class TspFastSignatureRequest : RemoteFastSignatureRequest {
        public string Code { get; set; }
        public string State { get; set; }
        public string EncodedSession { get; set; }
        public string Provider { get; set; }
        /// <summary>
        /// KeepSessionActive defaults to false.
        /// </summary>
        public bool KeepSessionActive { get; set; }
        /// <summary>
        /// ID da sessão iniciada, que mantém os dados validados e fornecidos pelo usuário
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// Chave de acesso para a sessão iniciada, que mantém os dados validados e fornecidos pelo usuário
        /// </summary>
        public string SessionKey { get; set; }
        /// <summary>
        /// Title is redeclared here, hiding the inherited Title.
        /// </summary>
        public string Title { get; set; }
    }
}
