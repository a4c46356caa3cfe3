using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Templates
{
    /// <summary>
    /// Form values keyed by the field id; the dictionary is required, so a duplicate id in the JSON
    /// cannot produce two entries.
    /// </summary>
    public class TemplateCreateFormRequest
    {
        /// <summary>
        /// Id do campo da pasta do modelo, id do campo de formulário.
        /// </summary>
        [Required]
        public Dictionary<Guid, TemplateFieldFormData> Values { get; set; }
    }

    /// <summary>
    /// One form value. Hidden defaults to false, so the field is visible unless the client says
    /// otherwise.
    /// </summary>
    public class TemplateFieldFormData
    {
        /// <summary>
        /// Valor do campo
        /// </summary>
        [Required]
        public string Value { get; set; }

        /// <summary>
        /// Indica se o campo deve ser visível no documento.
        /// <para>False: o campo será visível no documento final.</para>
        /// <para>True: o campo não será visível no documento final.</para>
        /// </summary>
        public bool Hidden { get; set; }
    }

}
