/*
 * Models the CNPJ query reply as nested classes, with CnpjEnterpriseV2Result as the root holding
 * status, address, phones, activity codes, tax-regime details and partners. Code-and-text pairs
 * such as legal nature, CNAE entries, municipality and country all reuse CodigoDescricao. Fixed
 * code lists map through the Tipos enums, whose string converters turn wire codes such as "2" into
 * members. Every field is nullable except CapitalSocial, so a key missing from the reply leaves
 * null rather than failing.
 */
using System;
using System.Collections.Generic;

namespace Melsano.SerproClient.Api.CnpjEnterpriseV2;

public class SituacaoCadastral2
{
    /// <summary>
    /// Read from a code string such as "8", which becomes TiposSituacaoCadastral.Baixada even
    /// though that member's underlying number is 5.
    /// </summary>
    public TiposSituacaoCadastral? Codigo { get; set; }

    public DateTime? Data { get; set; }

    public string? Motivo { get; set; }
}

public class CodigoDescricao
{
    public string? Codigo { get; set; }

    public string? Descricao { get; set; }
}

public class Endereco2
{
    public string? TipoLogradouro { get; set; }

    public string? Logradouro { get; set; }

    public string? Numero { get; set; }

    public string? Complemento { get; set; }

    public string? Cep { get; set; }

    public string? Bairro { get; set; }

    /// <summary>
    /// Municipality and country come as code plus description, while Uf is a bare string.
    /// </summary>
    public CodigoDescricao? Municipio { get; set; }

    public string? Uf { get; set; }

    public CodigoDescricao? Pais { get; set; }
}

public class Telefone
{
    public string? DDD { get; set; }

    public string? Numero { get; set; }
}

public class PeriodoSimples
{
    public DateTime? DataInicio { get; set; }

    public DateTime? DataFim { get; set; }
}

public class InformacoesAdicionais
{
    public string? OptanteSimples { get; set; }

    public string? OptanteMei { get; set; }

    /// <summary>
    /// One entry per period; DataFim may be null alongside a set DataInicio.
    /// </summary>
    public List<PeriodoSimples>? ListaPeriodosSimples { get; set; }
}

public class RepresentanteLegal
{
    public string? CPF { get; set; }

    public string? Nome { get; set; }

    public TiposQualificacaoRepresentanteLegalSocio? Qualificacao { get; set; }
}

public class Socio
{
    public TiposSocio? TipoSocio { get; set; }

    public string? CPF { get; set; }

    public string? Nome { get; set; }

    public TiposQualificacaoSocio? Qualificacao { get; set; }

    public DateTime? DataInclusao { get; set; }

    public CodigoDescricao? Pais { get; set; }

    /// <summary>
    /// Nested representative of this partner, typed with its own qualification enum rather than
    /// TiposQualificacaoSocio.
    /// </summary>
    public RepresentanteLegal? RepresentanteLegal { get; set; }
}

public class CnpjEnterpriseV2Result
{
    public string? NI { get; set; }

    public TiposEstabelecimento? TipoEstabelecimento { get; set; }

    public string? NomeEmpresarial { get; set; }

    public string? NomeFantasia { get; set; }

    public SituacaoCadastral2? SituacaoCadastral { get; set; }

    public CodigoDescricao? NaturezaJuridica { get; set; }

    public DateTime? DataAbertura { get; set; }

    public CodigoDescricao? CnaePrincipal { get; set; }

    public List<CodigoDescricao>? CnaeSecundarias { get; set; }

    public Endereco2? Endereco { get; set; }

    public CodigoDescricao? MunicipioJurisdicao { get; set; }

    public List<Telefone>? Telefones { get; set; }

    public string? CorreioEletronico { get; set; }

    /// <summary>
    /// Not nullable, so an omitted value stays 0 and looks the same as a reported zero capital.
    /// </summary>
    public long CapitalSocial { get; set; }

    public TiposPorteEmpresa? Porte { get; set; }

    public string? SituacaoEspecial { get; set; }

    public DateTime? DataSituacaoEspecial { get; set; }

    public InformacoesAdicionais? InformacoesAdicionais { get; set; }

    public List<Socio>? Socios { get; set; }
}
