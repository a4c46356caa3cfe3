using Melsano.Datavalid.Api.Validation.RequestFields;
using System;
using System.Collections.Generic;

namespace Melsano.Datavalid.Api.Validation
{
    /// <summary>
    /// Fields shared by the byte-array requests and the V3 requests. Enums and dates are nullable,
    /// so an unset field stays null instead of taking the enum's first member or DateTime.MinValue.
    /// </summary>
    public class BaseValidationRequest
    {
        /// <summary>
        /// Nome (acentos e caracteres especiais serão aceitos e removidos caso sejam incorretos)
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// F para Feminino, M para Masculino
        /// </summary>
        public Sexo? Sexo { get; set; }

        /// <summary>
        /// BRASILEIRO, BRASILEIRO_NATURALIZADO, ESTRANGEIRO, BRASILEIRO_NASCIDO_EXTERIOR
        /// </summary>
        public Nacionalidade? Nacionalidade { get; set; }

        /// <summary>
        /// Nome da mãe e nome do pai
        /// </summary>
        public Filiacao Filiacao { get; set; }

        /// <summary>
        /// Tipo e número de documento
        /// </summary>
        public Documento Documento { get; set; }

        /// <summary>
        /// Endereço enxuto apenas com Logradouro, CEP, Município e Estado
        /// </summary>
        public Endereco Endereco { get; set; }

        /// <summary>
        /// Dados da CNH
        /// </summary>
        public Cnh Cnh { get; set; }

        /// <summary>
        /// Data de nascimento no formato ISO_8601.
        /// Seguido de timezone. Ex: -03:00
        /// </summary>
        public DateTime? DataNascimento { get; set; }

        /// <summary>
        /// Situação cadastral do cpf
        /// </summary>
        public SituacaoCpf? SituacaoCpf { get; set; }
    }

    /// <summary>
    /// Face image as raw bytes. Newtonsoft.Json writes a byte array as a base64 string, so callers
    /// pass the file contents, not text they have already encoded.
    /// </summary>
    public class FaceValidationRequest: BaseValidationRequest
    {
        /// <summary>
        /// Imagem(JPG/PNG/WSQ/PDF) codificada em base 64 para ser utilizada na validação biométrica facial. (máx: 700 kb).
        /// </summary>
        public byte[] BiometriaFace { get; set; }      
    }

    /// <summary>
    /// Adds fingerprints to the face request. Each entry carries its own finger position and file
    /// format.
    /// </summary>
    public class ValidationRequest: FaceValidationRequest
    {
        /// <summary>
        /// Uma relação de digitais com as figuras dos dedos (JPG/PNG/WSQ/PDF) codificada em base 64 e a sua posição referente para a utilizada na validação 
        /// </summary>
        public List<BiometriaDigital> Digitais { get; set; }
    }

    /// <summary>
    /// V3 shape. The face is sent as a FaceAnswer object with format and description instead of
    /// bare bytes, so this class cannot derive from FaceValidationRequest.
    /// </summary>
    public class FaceValidationRequestV3 : BaseValidationRequest
    {
        /// <summary>
        /// Imagem(JPG/PNG/WSQ/PDF) codificada em base 64 para ser utilizada na validação biométrica facial. (máx: 700 kb).
        /// </summary>
        public FaceAnswer BiometriaFace { get; set; }
    }

    /// <summary>
    /// V3 counterpart of ValidationRequest. It uses BiometriaDigitalV3 entries, whose format enum
    /// also allows ISO.
    /// </summary>
    public class ValidationRequestV3 : FaceValidationRequestV3
    {
        /// <summary>
        /// Uma relação de digitais com as figuras dos dedos (JPG/PNG/WSQ/PDF) codificada em base 64 e a sua posição referente para a utilizada na validação 
        /// </summary>
        public List<BiometriaDigitalV3> Digitais { get; set; }
    }
}
