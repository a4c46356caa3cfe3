using Newtonsoft.Json;

namespace Melsano.Datavalid.Api.Validation.V5.ResponseFields
{
    /// <summary>
    /// QR code result from the CNH. Most checked items come in pairs: a similarity from 0 to 1 or a
    /// true/false flag, plus the value decoded from the code. All decoded values stay strings,
    /// including dates and codes, so callers parse them if they need typed values.
    /// CategoriaDecodificada is a numeric code, e.g. "5" stands for AB. ObservacoesDecodificada
    /// holds observation codes, not their descriptions. PermissaoDecodificada and AccDecodificada
    /// are absent when the licence does not carry that permission. UfEmissaoDecodificada exists
    /// only on the newer CNH model, so older cards leave it unset. The decoded names may differ
    /// from what the user sent, e.g. NomeCivilDecodificado holds the civil name, which should be
    /// compared separately from NomeDecodificado. NumeroValidacaoDecodificado must be sent along
    /// with later queries.
    /// </summary>
    public class QrCodeResultV5
    {
        /// <summary>
        /// Códigos retornados para validação do QR Code.
        /// </summary>
        public string CodigoRetorno { get; set; }
        /// <summary>
        /// Similaridade do nome utilizado na consulta com o nome decodificado no QrCode.
        /// </summary>
        public float? NomeSimilaridade { get; set; }
        /// <summary>
        /// Nome informado no Qrcode.
        /// Observação: Confrontar com nome informado pelo usuário.
        /// </summary>
        public string NomeDecodificado { get; set; }
        /// <summary>
        /// Nome civil informado no Qrcode.
        /// Observação: Nos casos de transexualidade, a CNH-e será impressa com os dados coletados no sistema Denatran, os quais terão por base a emissão do RG.
        /// </summary>
        public string NomeCivilDecodificado { get; set; }
        /// <summary>
        /// Similaridade entre numDocIdentidade informado na consulta com o numDocIdentidade decodificado do QrCode.
        /// </summary>
        public float? DocumentoOrigemSimilaridade { get; set; }
        /// <summary>
        /// Número do documento infomado no Qrcode.
        /// </summary>
        public string DocumentoOrigemDecodificado { get; set; }
        /// <summary>
        /// Indica se a dataNascimento informada pelo usuário é igual a dataNascimento decodificada do QrCode.
        /// </summary>
        public bool? DataNascimento { get; set; }
        /// <summary>
        /// Data de nascimento informada no qrcode.
        /// </summary>
        public string DataNascimentoDecodificada { get; set; }
        /// <summary>
        /// Similaridade entre nomemae informado na consulta com o Nome da Mãe decodificado do QrCode.  Nos casos de transexualidade, a CNH-e será impressa com os dados coletados no sistema Denatran, os quais terão por base a emissão do RG.
        /// </summary>
        public float? FiliacaoMaeSimilaridade { get; set; }
        /// <summary>
        /// Nome da mãe informado no Qrcode.
        /// </summary>
        public string FiliacaoMaeDecodificada { get; set; }
        /// <summary>
        /// Similaridade entre o nomepai informado na consulta com o Nome do Pai decodificado do QrCode. Nos casos de transexualidade, a CNH-e será impressa com os dados coletados no sistema Denatran, os quais terão por base a emissão do RG.
        /// </summary>
        public float? FiliacaoPaiSimilaridade { get; set; }
        /// <summary>
        /// Nome do pai informado no Qrcode.
        /// </summary>
        public string FiliacaoPaiDecodificada { get; set; }
        /// <summary>
        /// Código de Permissão Internacional. Informado caso permissão internacional de condução automóvel tenha sido marcado na CNH-e, se não vier será sinal de vazio.
        /// </summary>
        public string PermissaoDecodificada { get; set; }
        /// <summary>
        /// Código de ACC. Informado caso habilitado em Acompanhante de Condutor (ACC), se não vier será sinal de vazio.
        /// </summary>
        public string AccDecodificada { get; set; }
        /// <summary>
        /// Similaridade entre categoriaHabilitacao informada na consulta com o código de categoria decodificado do QrCode.
        /// </summary>
        public float? CategoriaSimilaridade { get; set; }
        /// <summary>
        /// Código das categorias de habilitação na CNH.
        /// Os códigos para categoria decodificada no QrCode são: 
        ///     0 = A 
        ///     1 = B
        ///     2 = C
        ///     3 = D
        ///     4 = E
        ///     5 = AB
        ///     6 = AC
        ///     7 = AD
        ///     8 = AE
        /// </summary>
        public string CategoriaDecodificada { get; set; }
        /// <summary>
        /// Indica se numeroRegistro informado na consulta com o número de registro decodificado do QrCode.
        /// </summary>
        public bool? NumeroRegistro { get; set; }
        /// <summary>
        /// Número de registro decodificado do QrCode.
        /// </summary>
        public string NumeroRegistroDecodificado { get; set; }
        /// <summary>
        /// Indica se dataValidade informado na consulta com a data de validade decodificada do QrCode.
        /// </summary>
        public bool? DataValidade { get; set; }
        /// <summary>
        /// Data de validade decodificada do QrCode.
        /// </summary>
        public string DataValidadeDecodificada { get; set; }
        /// <summary>
        /// Indica se dataPrimeiraHabilitacao informado na consulta com a data primeira habilitação decodificada do QrCode.
        /// </summary>
        public bool? DataPrimeiraHabilitacao { get; set; }
        /// <summary>
        /// Data primeira habilitação decodificada do QrCode.
        /// </summary>
        public string DataPrimeiraHabilitacaoDecodificada { get; set; }
        /// <summary>
        /// Similaridade entre observacoes informado na consulta com Observações decodificadas do QrCode.
        /// </summary>
        public float? ObservacoesSimilaridade { get; set; }
        /// <summary>
        /// Observações armazenadas no QrCode.
        /// Todos os campos Observações terão um código de acordo com o Marco Zero de SENATRAN conforme Resolução CONTRAN 765.
        /// Tabela de códigos para o campo Observações Decodificadas do QrCode:
        ///     1 A Muletas 2 Bengalas 3 Eletromédico 4 Lentes corretivas 5 Prótese auditiva 6 Trânsito diurno 7 sem óculos/lentes corretivas 8 com lente de contato 9 Exceto rodov. em peq. aclive/declive 10 Exceto rodov. nas proximidades do município de residência 11 Equipado com duplo comando 12 Exceto rodov. pistas de mão dupla 14 Veículos c/ transmissão automática 15 Veículos adaptados 16 Freio elétrico/motor 20 Sem carona em moto -139,5Kg 21 Com carona em moto -139,5Kg 33 Braço Esquerdo 34 Braço Direito 35 Coxa Direita 36 Perna Direita 37 Pé Direito 38 Coxa Esquerda 39 Perna Esquerda 40 Pé Esquerdo
        /// </summary>
        public string ObservacoesDecodificada { get; set; }
        /// <summary>
        /// Código da UF de Emissão no QrCode.
        /// Relação de UFs conforme Resolução CONTRAN 723/18: 
        ///     “AC” “AL” “AM” “AP” “BA” “CE” “DF” “ES” “GO” “MA” “MG” “MS” “MT” “PA” “PB” “PE” “PI” “PR” “RJ” “RN” “RO” “RR” “RS” “SC” “SE” “SP” “TO”
        /// </summary>
        public string LocalEmissaoDecodificado { get; set; }
        /// <summary>
        /// Código da UF de Emissão no QrCode.
        /// Observação: Existente apenas no novo modelo da CNH, pois a CNH antiga não possui esse campo.
        ///Relação de UFs conforme Resolução CONTRAN 723/18:
        ///     “AC” “AL” “AM” “AP” “BA” “CE” “DF” “ES” “GO” “MA” “MG” “MS” “MT” “PA” “PB” “PE” “PI” “PR” “RJ” “RN” “RO” “RR” “RS” “SC” “SE” “SP” “TO”
        /// </summary>
        public string UfEmissaoDecodificada { get; set; }
        /// <summary>
        /// Indica se dataUltimaEmissao informado na consulta com a data última emissão decodificada do QrCode.
        /// </summary>
        public bool? DataUltimaEmissao { get; set; }
        /// <summary>
        /// Data última emissão decodificada do QrCode.
        /// </summary>
        public string DataUltimaEmissaoDecodificada { get; set; }
        /// <summary>
        /// Número de validação de segurança que deve ser informado junto com as consultas.
        /// </summary>
        public string NumeroValidacaoDecodificado { get; set; }
        /// <summary>
        /// CHARACTER Número de registro do condutor no Renach.
        /// </summary>
        public string NumeroRenachDecodificado { get; set; }
    }

}
