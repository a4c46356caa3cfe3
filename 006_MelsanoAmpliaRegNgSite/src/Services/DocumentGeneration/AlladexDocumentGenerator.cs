/*
 * Builds the Portuguese-language terms-of-holding document for this registration authority as
 * iTextSharp paragraphs, plugging into StandardDocumentGenerator by overriding layout values and
 * the sections it asks for. GetAgreementTerms picks one of two fixed clause sets, one for SSL
 * orders and one for all other orders. Each set lays its clauses out in two columns and calls
 * AppendOrderInfo right after the legal framework, so sections 1, 2 and 2.1 come before clause 3.
 * AppendOrderInfo in turn takes authority rows from GetAuthorityInfo and holder rows from the
 * format service matching the order's certificate format. Seal certificates get their own short
 * identity block, and audit trails are declared unsupported.
 */
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Amplia.Client;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Pki;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Text.RegularExpressions;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentGeneration {
    /// <summary>
    /// Apart from the constructor, the fields and the two private term builders, every member here
    /// overrides a base member. The layout values and sections only take effect when the base
    /// generator calls these overrides, so the order in which the document is put together lives in
    /// the base class.
    /// </summary>
    public class AlladexDocumentGenerator : StandardDocumentGenerator {
        /// <summary>
        /// Kept here so the clause text can resolve the revocation, site and repository links for
        /// the order's own registration authority.
        /// </summary>
        private readonly UrlProvider urlProvider;
        /// <summary>
        /// Supplies section 2: it looks up the service for the order type's format and asks it for
        /// the holder rows.
        /// </summary>
        private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;

        /// <summary>
        /// Extra spacing passed to each numbered clause heading and to a few standalone term
        /// paragraphs, giving a gap of 4 before a new clause. Both clause sets sit in
        /// MultiColumnText blocks of fixed height, so raising this uses more of that height.
        /// </summary>
        protected override int SpaceBeforeClausule {
            get {
                return 4;
            }
        }

        /// <summary>
        /// Handed to the base constructor and also kept in this class.
        /// </summary>
        private readonly SafCache safCache;

        /// <summary>
        /// Passes every dependency unchanged to the base generator in the base's parameter order.
        /// Only the URL provider, the format service provider and the cache are also stored here.
        /// </summary>
        public AlladexDocumentGenerator(IDataProtectionProvider dataProtectionProvider, UrlProvider urlProvider, IStringLocalizer<BaseDocumentGenerator> localizer, HolderRepository holderRepository, BlobStorage blobStorage,
            ILogger<AlladexDocumentGenerator> logger, IOptions<GeneralConfig> generalConfig, IOptions<OrderConfig> orderConfig, ICustomizableAssetLoader customizableAssetLoader,
            CertificateFormatServiceProvider certificateFormatServiceProvider, IFlavourService flavourService, IResourceLoader resourCeLoader, HolderFileTypeService holderFileTypeService, RequestContext requestContext, IAmpliaService ampliaService,
            ModelConverter mc,
            Melsano.Abstractions.ITimeProvider timeProvider, SafCache safCache, IOptions<AppGeneralConfig> appConfig)
            : base(dataProtectionProvider, urlProvider, localizer, holderRepository, blobStorage, logger, generalConfig, orderConfig, customizableAssetLoader, certificateFormatServiceProvider, flavourService, resourCeLoader, holderFileTypeService, requestContext, ampliaService, mc,

            timeProvider, safCache, appConfig) {
            this.urlProvider = urlProvider;
            this.certificateFormatServiceProvider = certificateFormatServiceProvider;
            this.safCache = safCache;
        }

        /// <summary>
        /// Portuguese label for the registration agent role, in line with the Portuguese clause
        /// text.
        /// </summary>
        protected override string RegistrationAgentLabel {
            get {
                return "Agente de Registo";
            }
        }

        /// <summary>
        /// Lookup key for this variant's page background image, so renaming it changes which image
        /// is requested.
        /// </summary>
        protected override string BackgroundImageAssetName {
            get {
                return "pdf-background-alladex";
            }
        }

        /// <summary>
        /// Fixed header leading of 16 in place of the base value.
        /// </summary>
        protected override int? CustomHeaderLeading {
            get {
                return 16;
            }
        }

        /// <summary>
        /// Left indent of 70 points for the header block, iTextSharp measuring in points.
        /// </summary>
        protected override float HeaderIndentLeft {
            get {
                return 70f;
            }
        }

        protected override double PublicKeyHashTopMargin {
            get {
                // Public Key Hash is using very much space, lets save some space in order to fit it in only one line
                return 4.5;
            }
        }

        /// <summary>
        /// Builds the identity lines printed for a seal certificate. The first is the subject's
        /// organization in bold, or its common name when the organization is null or empty. A NIF
        /// line follows only when an organization identifier is present, so the list always holds
        /// one or two paragraphs.
        /// </summary>
        protected override List<Paragraph> GetSealCertificateInfos(PKCertificate sealCert) {
            // The first paragraph is always added. The fallback to CommonName is used as-is,
            // without its own emptiness check.
            var paragraphs = new List<Paragraph>() {
                GetTermParagraph(!String.IsNullOrEmpty(sealCert.SubjectName.Organization) ? sealCert.SubjectName.Organization : sealCert.SubjectName.CommonName, BodyBoldFont)
            };

            string organizationIdentifier = sealCert.SubjectName.OrganizationIdentifier;
            // A null or empty identifier produces no NIF line at all rather than a bare label.
            if (!string.IsNullOrEmpty(organizationIdentifier)) {
                // Removes exactly two leading uppercase letters. For example, "AB123456789"
                // becomes "123456789" and "ABC12" becomes "C12", because only the first two
                // letters match. "123456789" and "ab123" pass through unchanged, since the pattern
                // is anchored and case-sensitive.
                string pureOrgId = Regex.Replace(sealCert.SubjectName.OrganizationIdentifier, @"^[A-Z]{2}", "");
                paragraphs.Add(GetTermParagraph("NIF: " + pureOrgId, BodyBoldFont));
            }
            return paragraphs;
        }

        /// <summary>
        /// Picks the clause set by the order's runtime type. An SslOrder gets the SSL wording, and
        /// every other order gets the default wording.
        /// </summary>
        protected override MultiColumnText GetAgreementTerms(Order order, Document doc) {
            if (order is SslOrder sslOrder) {
                // The pattern match hands the SSL builder an already typed SslOrder, so no
                // separate cast is needed.
                return getSslAgreementTerms(sslOrder, doc);
            }
            return getDefaultAgreementTerms(order, doc);
        }

        /// <summary>
        /// Builds the default agreement in one fluent chain: the legal framework, then order info
        /// sections 1 to 2.1 through AppendOrderInfo, then clauses 3 to 7. Clause numbers are
        /// literal text. Inserting a clause therefore means renumbering the strings by hand,
        /// including the cross-reference to item 5.2 inside clause 4.3.1.
        /// </summary>
        private MultiColumnText getDefaultAgreementTerms(Order order, Document doc) {
            // 450 is the height given to MultiColumnText for this set. Three values come from the
            // order: the revocation and repository links resolved for its registration authority,
            // the validity text from GetStringValidity, and the certification authority's name in
            // the final declaration.
            var mcText = new MultiColumnText(450)
                    .Then(c => {
                        // The two columns run from 40 points inside the left edge to 40 inside the
                        // right, with a 24-point gutter. On a page 595 points wide that leaves 515
                        // points; minus the gutter, that is 491, split into two columns of 245.5
                        // each.
                        c.AddRegularColumns(40, doc.PageSize.Width - 40, 24, 2);
                    })
                    .Append(
                        // Framework
                        GetTermParagraph().Append(
                            GetChunk("ENQUADRAMENTO: ", BodyBoldFont),
                            GetChunk("Nos termos do Decreto-Lei nº 33/2007, de 24 de Setembro, que aprova o Regime que Regula o uso da assinatura eletrónica, o reconhecimento da sua eficácia jurídica, a atividade de certificação, bem como a contratação eletrónica, (art. 6.º) "),
                            GetChunk("\"Nenhuma declaração ou informação contida numa mensagem de dados pode ser contestada quanto à sua validade e eficácia jurídicas com fundamento único no facto de se encontrar em forma de mensagem de dados.\"", BodyItalicFont),
                            GetChunk(" e (art. 7.º) "),
                            GetChunk("\"Não podem ser contestadas validade e eficácia jurídicas e força probatória de uma informação com fundamento único no facto de não se encontrar contida na mensagem de dados desde que a mesma fi gura implicitamente na mensagem de dados em forma de remissão.\"", BodyItalicFont)
                        ),
                        GetTermParagraph("As mensagens em formato eletrônico produzidas com a aposição de assinatura eletrónica qualificada certificada por uma entidade certificadora credenciada pela ICP-CV têm a força probatória legal nos termos gerais do direito e dos artigos 368º e 376º do Código Civil.")
                    )
                    .Then(c => AppendOrderInfo(order, c))

                    // Dados para constar no Certificado Digital
                    .Append(
                        // Dados para constar no Certificado Digital
                        GetTermParagraph("3. Dados para constar no Certificado Digital.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("3.1 É obrigatório o preenchimento dos seguintes campos do Certificado Digital, com as informações do Titular, constantes nos documentos apresentados:"),
                        GetTermParagraph("a) Nome completo, sem abreviações;"),
                        GetTermParagraph("b) Data de nascimento;"),
                        GetTermParagraph("c) Demais campos definidos como obrigatórios na Política de Certificado-PC."),
                        GetTermParagraph("3.2 Cabe ao Titular, de acordo com a Política de Certificado – PC da Autoridade Certificadora - CA, informar os documentos de preenchimento facultativo para a emissão do Certificado Digital."),
                        GetTermParagraph("O não preenchimento dos campos facultativos pode impossibilitar a sua utilização em aplicações que os exijam."),
                        GetTermParagraph("3.2.1 O Titular declara ter ciência que o Certificado Digital é um documento eletrônico de caráter público e seu uso pressupõe a disponibilização de todos os dados nele contidos."),
                        // Endereco de residencia
                        GetTermParagraph("3.2.2 O Titular declara residir no endereço acima mencionado e se responsabiliza por todas as declarações aqui prestadas, sob pena de todas as sanções e responsabilidades passiveis de serem aplicadas e assacadas à luz da legislação aplicável.")
                        )

                    .Append(
                        //Responsabilidades do Titular
                        GetTermParagraph("4. Responsabilidades do Titular.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("4.1 Apresentar a documentação original comprobatória dos dados constantes em seu Certificado Digital;"),
                        GetTermParagraph("4.2 Responsabilizar-se pela criação, troca, utilização e proteção das senhas, chave privada e do suporte criptográfico que as contém;"),
                        GetTermParagraph("4.3 Garantir a proteção e o sigilo de sua chave privada, mediante o cumprimento das suas obrigações constantes da legislação aplicável e dos termos de utilização disponível no endereço: https://pki.certauthority.example/terms_of_use;", BodyBoldFont),
                        GetTermParagraph("4.3.1 Em caso de suspeita de perda de confidencialidade de sua chave privada, solicite imediatamente a revogação do certificado conforme o item 5.2 deste documento;", BodyBoldFont),
                        GetTermParagraph("4.4 Responsabilizar-se por todos os atos praticados com a utilização de sua chave privada, contida no Certificado Digital contratado, especialmente pelos atos praticados perante a Autoridade Tributária;")
                        )

                    // Revogação do Certificado
                    .Append(
                        GetTermParagraph("5. Revogação do Certificado Digital.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("5.1. O Titular pode solicitar a revogação do Certificado Digital a qualquer tempo, sendo obrigatória a solicitação imediata quando: "),
                        GetTermParagraph("5.1.1 Houver suspeita do comprometimento de sua chave privada, dispositivo criptográfico ou senha, especialmente em caso de perda, furto, roubo, acesso indevido;"),
                        GetTermParagraph("5.1.2 Houver alteração de qualquer informação constante do Certificado."),
                        GetTermParagraph().Append(
                            GetChunk("5.2. A revogação pode ser feita no endereço eletrônico "),
                            GetChunk(urlProvider.GetRevocationUrl(order.RegistrationAuthority), BodyBoldFont),
                            GetChunk(", mediante fornecimento das chaves de emissão 1 e 2, ou por solicitação à Entidade de Registo via os contactos habituais.")
                        )
                    )

                    // Responsabilidades da AC
                    .Append(
                        // OBRIGAÇÕES DA AC
                        GetTermParagraph("6. Responsabilidade da Entidade Certificadora – CA e da Entidade de Registro – RA.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("6.1 A CA e a RA:"),
                        GetTermParagraph("6.1.1 Não mantém cópia de segurança da chave privada do titular do Certificado de Assinatura Digital por ela emitido;"),
                        GetTermParagraph("6.1.2 Não mantém cópia das senhas de proteção e das senhas dos dispositivos criptográficos Certificado Digital por ela emitido;"),
                        GetTermParagraph("6.1.3 Reservam-se ao direito de revogar o Certificado, caso o pagamento não se confirme;"),
                        GetTermParagraph("6.1.4 Manterão sigilo dos documentos recebidos.")
                    )

                    .Append(
                        // DISPOSIÇÃO FINAL
                        GetTermParagraph("7. Disposição Final.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("7.1 À Certificação Digital aplicam-se as disposições normativas aplicáveis."),
                        // Validity
                        GetTermParagraph().Append(
                            GetChunk("7.2 Este Certificado Digital tem "),
                            GetChunk("validade de " + GetStringValidity(order), BodyBoldFont),
                            GetChunk(" a partir da data de emissão.")
                        ),


                        // Certificate terms
                        GetTermParagraph(null, null, SpaceBeforeClausule).Append(
                            GetChunk("Certificado Digital obedece, cumulativamente, aos termos de utilização acima identificada, que pode ser acedida em: "),
                            GetChunk(urlProvider.GetRepositoryUrl(order.RegistrationAuthority), BodyBoldFont)
                        ),
                        // Final paragraph
                        GetTermParagraph().Append(
                                GetChunk("Declaro, ainda, que todos os dados informados neste termo são verdadeiros e assumo toda e qualquer responsabilidade, civil, criminal ou outra que eventualmente possa ser assacada, acerca da veracidade do mesmo. Desta forma, isento a "),
                                GetChunk(order.RegistrationAuthority.CertificationAuthority.Name, BodyBoldFont),
                                GetChunk(" de qualquer encargo ou responsabilidade e aceito o disposto neste Termo de Titularidade e Responsabilidade.")
                            )
                    );

            return mcText;
        }

        /// <summary>
        /// Same structure as the default builder, with these differences: clause 3 asks for domain
        /// or IP and NIF; clause 4 lists the applicant/holder duties in eight items; clause 5 adds
        /// 5.3 with a reporting link from GetSiteUrl; and clause 6 adds 6.1.5 and 6.1.6. The
        /// terms-of-use link and the final declaration are fixed text here rather than values taken
        /// from the order's authority.
        /// </summary>
        private MultiColumnText getSslAgreementTerms(SslOrder sslOrder, Document doc) {
            var mcText = new MultiColumnText(500)
                    .Then(c => {
                        // Same two-column geometry as the default terms, so both variants share
                        // margins and gutter.
                        c.AddRegularColumns(40, doc.PageSize.Width - 40, 24, 2);
                    })
                    .Append(
                        // Framework
                        GetTermParagraph().Append(
                            GetChunk("ENQUADRAMENTO: ", BodyBoldFont),
                            GetChunk("Nos termos do Decreto-Lei nº 27/2023, de 20 de Outubro, que aprova o Regime que Regula o uso da assinatura\u00A0eletrónica, o reconhecimento da sua eficácia jurídica, a\u00A0atividade\u00A0de certificação, bem como a contratação\u00A0eletrónica, (art. 5.º) "),
                            GetChunk("\"Nenhuma declaração ou informação contida numa mensagem de dados pode ser contestada quanto à sua validade e eficácia jurídicas com fundamento único no facto de se encontrar em forma de mensagem de dados.\"", BodyItalicFont),
                            GetChunk(" e (art. 6.º) "),
                            GetChunk("\"Não podem ser contestadas validade e eficácia jurídicas e força probatória de uma informação com fundamento único no facto de não se encontrar contida na mensagem de dados desde que a mesma figura implicitamente na mensagem de dados em forma de remissão.\"", BodyItalicFont)
                        ),
                        GetTermParagraph("As mensagens em formato eletrônico produzidas com a aposição de assinatura eletrónica qualificada certificada por uma entidade certificadora credenciada pela ICP-CV têm a força probatória legal nos termos gerais do direito e dos artigos 368º e 376º do Código Civil.")
                    )
                    .Then(c => AppendOrderInfo(sslOrder, c))

                    // Dados para constar no Certificado Digital
                    .Append(
                        // Dados para constar no Certificado Digital
                        GetTermParagraph("3. Dados para constar no Certificado Digital.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("3.1 É obrigatório o preenchimento dos seguintes campos do Certificado Digital, com as informações do Titular, constantes nos documentos apresentados:"),
                        GetTermParagraph("a) Domínio ou IP Adress;"),
                        GetTermParagraph("b) NIF;"),
                        GetTermParagraph("c) Demais campos definidos como obrigatórios na Política de Certificado-PC."),
                        GetTermParagraph("3.2 Cabe ao requerente, de acordo com a Política de Certificado – PC da Entidade Certificadora - CA, informar sobre os documentos de preenchimento facultativo para a emissão do Certificado Digital."),
                        GetTermParagraph("O não preenchimento dos campos facultativos pode impossibilitar a sua utilização em aplicações que os exijam."),
                        GetTermParagraph("3.2.1 O requerente declara ter consciência que o Certificado Digital é um documento eletrônico de caráter público e seu uso pressupõe a disponibilização de todos os dados nele contidos."),
                        // Endereco de residencia
                        GetTermParagraph("3.2.2 O requerente declara que o titular exerce a atividade no endereço acima mencionado e se responsabiliza por todas as declarações aqui prestadas, sob pena de todas as sanções e responsabilidades passiveis de serem aplicadas e assacadas à luz da legislação aplicável.")
                        )

                    .Append(
                        //Responsabilidades do Titular
                        GetTermParagraph("4. Responsabilidades do Requerente/Titular.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("4.1 Apresentar a documentação original comprobatória dos dados do titular. Submeter a informação que considere exata e completa com relação aos dados que a ALLADEX solicite para realizar o processo de registo e informar de qualquer modificação desta informação;"),
                        GetTermParagraph("4.2 Limitar e adequar a utilização dos certificados de acordo com as utilizações previstas nas Políticas de Certificado;"),
                        GetTermParagraph("4.3 Tomar todos os cuidados e medidas necessárias para garantir a posse da sua chave privada;"),
                        GetTermParagraph("4.3.1 Solicitar de imediato a revogação de um certificado em caso de ter conhecimento ou suspeita de compromisso da chave privada correspondente à chave pública contida no certificado, de acordo com o item 5.2 deste documento;"),
                        GetTermParagraph("4.3.2 Não utilizar o certificado digital que tenha perdido a sua eficácia, quer por ter sido revogado, suspendido ou por ter expirado o período de validade."),
                        GetTermParagraph("4.4 Responsabilizar - se por todos os atos praticados com a utilização da chave privada, contida no Certificado Digital contratado, especialmente pelos atos praticados perante a Autoridade Tributária;"),
                        GetTermParagraph("4.5 Não monitorizar, manipular ou efetuar ações de “engenharia inversa” sobre a implantação técnica (hardware e software) dos serviços de certificação, sem a devida autorização prévia, por escrito, da PKI da ALLADEX;"),
                        GetTermParagraph("4.6 Aceitar estes termos e condições de emissão e utilização do certificado.")
                        )

                    // Revogação do Certificado
                    .Append(
                        GetTermParagraph("5. Revogação do Certificado Digital.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("5.1. O Requerente pode solicitar a revogação do Certificado Digital a qualquer tempo, sendo obrigatória a solicitação imediata quando: "),
                        GetTermParagraph("5.1.1 Houver suspeita do comprometimento da chave privada ou senha, especialmente em caso de perda, furto, roubo, acesso indevido;"),
                        GetTermParagraph("5.1.2 Houver alteração de qualquer informação constante do Certificado."),
                        GetTermParagraph().Append(
                            GetChunk("5.2. A revogação pode ser feita no endereço eletrônico "),
                            GetChunk(urlProvider.GetRevocationUrl(sslOrder.RegistrationAuthority), BodyBoldFont),
                            GetChunk(", mediante fornecimento das chaves de emissão 1 e 2, ou por solicitação à Entidade de Registo via os contactos habituais.")
                        ),
                        GetTermParagraph().Append(
                            GetChunk("5.3. A denuncia de suspeita de comprometimento da chave privada, pode ainda ser efetuada no portal "),
                            GetChunk(urlProvider.GetSiteUrl(sslOrder.RegistrationAuthority), BodyBoldFont),
                            GetChunk(", mediante o preenchimento e submissão do formulário disponível para o efeito.")
                        )
                    )

                    // Responsabilidades da AC
                    .Append(
                        // OBRIGAÇÕES DA AC
                        GetTermParagraph("6. Responsabilidade da Entidade Certificadora – CA e da Entidade de Registro – RA.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("6.1 A CA e a RA:"),
                        GetTermParagraph("6.1.1 Não manter cópia de segurança da chave privada do titular do Certificado de Assinatura Digital por ela emitido;"),
                        GetTermParagraph("6.1.2 Não manter cópia das senhas de proteção e das senhas dos dispositivos criptográficos Certificado Digital por ela emitido;"),
                        GetTermParagraph("6.1.3 Reservar-se o direito de revogar o Certificado, caso o pagamento não se confirme;"),
                        GetTermParagraph("6.1.4 Manter sigilo dos documentos recebidos;"),
                        GetTermParagraph("6.1.5 Revogar os certificados nos termos da secção 4.9 da DPC da SISPQWAC e publicar na respetiva CRL, com a frequência estipulada na secção 4.9.7 do mesmo documento;"),
                        GetTermParagraph("6.1.6 Garantir atendimento e suporte ao requerente/titular 24X7.")
                    )

                    .Append(
                        // DISPOSIÇÃO FINAL
                        GetTermParagraph("7. Disposição Final.", BodyBoldFont, SpaceBeforeClausule),
                        GetTermParagraph("7.1 À Certificação Digital aplicam-se as disposições normativas aplicáveis."),
                        // Validity
                        GetTermParagraph().Append(
                            GetChunk("7.2 Este Certificado Digital tem "),
                            GetChunk("validade de " + GetStringValidity(sslOrder), BodyBoldFont),
                            GetChunk(" a partir da data de emissão.")
                        ),


                        // Certificate terms
                        GetTermParagraph(null, null, SpaceBeforeClausule).Append(
                            GetChunk("Declaro ter conhecimento de que a utilização do Certificado Digital obedece, cumulativamente, aos termos de utilização acima identificada, que pode ser acedida em: "),
                            GetChunk("https://pki.certauthority.example/terms_of_use", BodyBoldFont)
                        ),
                        // Final paragraph
                        GetTermParagraph("Declaro, ainda, que todos os dados informados neste termo são verdadeiros e assumo toda e qualquer responsabilidade, civil, criminal ou outra que eventualmente possa ser assacada, acerca da veracidade do mesmo. Desta forma, isento a CA de qualquer encargo ou responsabilidade e aceito o disposto neste Termo de Titularidade e Responsabilidade.")
                    );

            return mcText;
        }

        /// <summary>
        /// Adds sections 1, 2 and 2.1 to the column text it is given and returns nothing, so it
        /// works only by changing multiColumnText. Both builders call it straight after the
        /// framework paragraphs, which keeps these sections ahead of clause 3.
        /// </summary>
        protected override void AppendOrderInfo(Order order, MultiColumnText multiColumnText) {
            // Section 1 prints one info paragraph per name/value pair from GetAuthorityInfo.
            // Section 2 prints one paragraph per holder group from the format service and keeps a
            // group only when at least one entry has a value, so an entirely empty group adds
            // nothing. Section 2.1 shows the serial number twice: in decimal, and as "(0x" plus
            // its DER hex form, so hex 01A2 prints as (0x01A2). With no serial number, both slots
            // are passed as null.
            multiColumnText

                // Section 1
                .Append(
                    GetTermParagraph("1. Identificação da Entidade Certificadora - CA e da Entidade de Registos - RA", BodyBoldFont, SpaceBeforeClausule)
                )
                    // Authority info
                    .AppendConverting(GetInfoParagraph, GetAuthorityInfo(order.RegistrationAuthority))

                // Section 2
                .Append(
                    GetTermParagraph("2. Identificação do Titular do Certificado Digital.", BodyBoldFont, SpaceBeforeClausule)
                )

                    // Certificate formats holder infos
                    .AppendConverting(
                            GetInfoListParagraph,
                            certificateFormatServiceProvider
                                .GetService(order.Type.Format)
                                .GetDocumentHolderInfo(order)
                                .Where(infoList => infoList.Any(info => info.HasValue)).ToArray()
                    )

                // Section 2.1
                .Append(
                    GetTermParagraph("2.1. Número de série do Certificado Digital", BodyBoldFont, SpaceBeforeClausule),
                    order.HasSerialNumber ? GetTermParagraph(order.SerialNumber) : null, // Decimal value
                    order.HasSerialNumber ? GetTermParagraph("(0x" + order.GetSerialNumberDerHexValue() + ")") : null // Hex value
                );
        }

        /// <summary>
        /// Lists the certification authority's contacts, then the registration authority's, as
        /// eight labelled pairs, and drops every pair whose HasValue is false. The Website, E-mail
        /// and Telefone labels repeat, so the only thing telling CA rows from RA rows is their
        /// position after the Nome CA or Nome RA row. If the RA had no name, its remaining rows
        /// would follow the CA's rows with no RA heading.
        /// </summary>
        protected override NameValue[] GetAuthorityInfo(RegistrationAuthority ra) {
            return new NameValue[] {
                new NameValue("Nome CA", ra.CertificationAuthority.Name),
                new NameValue("Website", ra.CertificationAuthority.SiteLink),
                new NameValue("E-mail", ra.CertificationAuthority.EmailAddress),
                new NameValue("Telefone", ra.CertificationAuthority.FormattedPhone),
                new NameValue("Nome RA", ra.Name),
                new NameValue("Website", ra.SiteLink),
                new NameValue("E-mail", ra.EmailAddress),
                new NameValue("Telefone", ra.FormattedPhone)
            }.Where(nv => nv.HasValue).ToArray();
        }
        
        /// <summary>
        /// Declares that this generator produces no audit trail. Callers should check this flag
        /// before calling GenerateAuditTrailAsync, which always throws.
        /// </summary>
        public override bool AuditTrailSupported => false;
        /// <summary>
        /// Throws NotSupportedException synchronously on every call instead of returning a faulted
        /// task, and writes nothing to outStream.
        /// </summary>
        public override Task GenerateAuditTrailAsync(Order order, AuditTrailModel trail, IDictionary<int, EventData> eventDatas, Stream outStream) {
            throw new System.NotSupportedException();
        }
    }
}
