using System;
using Melsano.Scanner.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site.Configuration {
    /// <summary>
    /// Poderá ser um arquivo ou combinação de campos de configuração que ficará responsável por apresentar a configuração do 
    /// usuário no que tange ao escaneamento de documentos físicos.
    /// </summary>
    public class AppScannerConfig {

        /// <summary>
        /// Id da Assinatura Melsano Online para a qual o usuário deseja enviar os pdfs para processamento pelo sistema de scanner.
        /// </summary>
        public Guid? SubscriptionId { get; set; } = null;

        /// <summary>
        /// Dicionário de variáveis e seus respectivos valores.
        /// É o DE/PARA essencial direcionar o sistema de scanner sobre quais metadados são esperados.
        /// 
        /// Exemplo: DocNum=Nome da organização:CPF:Nome1-Nome2, onde DocNum é o Metadado do documento,
        /// Nome da organização seria o valor que é importante achar e armazenar em DocNum. Em conjunto, seria 
        /// mais ou menos assim DocNum=Caixa de crédito
        /// CPF e Nome1-Nome2 são palavras chaves que em conjunto servem para os pdfs gerados pelo sistema de scanner
        /// no nome. Ex: MeuCPFEMeuNome.pdf
        /// </summary>
        public MetadataPresets MetadataPresets { get; set; } = null;

        /// <summary>
        /// Serve para determinar qual será o modo de digitalização a ser feito. 
        /// Dependendo da escolha, mensagens diferentes são apresentadas na UI do sistema de scanner.
        /// </summary>
        public InputTypes InputType { get; set; }

        /// <summary>
        /// Liga ou desliga a tela de scanner de metadados
        /// </summary>
        public bool MetadataInputEnabled { get; set; } = true;
    }
}
