namespace Melsano.AmpliaReg.Api.Signature
{
    /// <summary>
    /// Requisição que encerra a captura de dados de assinatura
    /// </summary>
    public class CompleteSignatureRequest
    { 
        /// <summary>
        /// Token que identifica o buffer de imagens na nuvem
        /// Para mais informações consulte a documentação da Rest Fingers.
        /// </summary>
        public string Token { get; set; }
    }
}
