using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.OrderType
{
    /// <summary>
    /// AllowOthers defaults to false. EditOrderTypeRequest inherits this shape and adds no fields.
    /// </summary>
    public class CreateOrderTypeRequest
    {
        /// <summary>
        /// Nome do tipo
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Habilita o preenchimento na emissão remota. Padrão: desabilitado
        /// </summary>
        public bool AllowOthers { get; set; }
        /// <summary>
        /// Tipo de Documentações solicitadas no registro deste cliente
        /// Se não for informado é considerado a Documentação padrão
        /// </summary>
        public List<DocumentationModel> Documentations { get; set; }
    }
}
