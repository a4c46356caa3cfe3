namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    /// <summary>
    /// RG - Registro Geral = 31<br />
    /// CIN - Cédula de Identidade Nacional = 27<br />
    /// DN - Declaração de Nascimento = 29<br />
    /// DNI - Documento Nacional de Identificación = 42<br />
    /// </summary>
    public enum TipoDocumento
    {
        /// <summary>
        /// 1
        /// </summary>
        IdentidadePublica = 1,
        /// <summary>
        /// 3 ou 37
        /// </summary>
        CarteiraDeTrabalho = 3,
        /// <summary>
        /// 27
        /// </summary>
        Cin = 27,
        /// <summary>
        /// 31
        /// </summary>
        Rg = 31, 
        /// <summary>
        /// 35
        /// </summary>
        Rane = 35,
        /// <summary>
        /// 36
        /// </summary>
        Rne = 36, 
        /// <summary>
        /// 40
        /// </summary>
        Cpf = 40,  
        /// <summary>
        /// 42
        /// </summary>
        Dni = 42, 
        /// <summary>
        /// 50
        /// </summary>
        Passaporte = 50
    }
}
