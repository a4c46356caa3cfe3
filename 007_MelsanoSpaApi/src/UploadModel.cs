/*
 * Describes an upload by id, name and a required content type; Name and ContentType are virtual,
 * so derived types can override them.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api 
{
    public class UploadModel
    {
        public Guid Id { get; set; }
        public virtual string Name { get; set; }
        [Required]
        public virtual string ContentType { get; set; }
    }
}
