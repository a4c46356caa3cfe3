/*
 * Returns the Guid id given to a newly created template.
 */
using System;

namespace Melsano.Signer.Api.Templates
{
    public class CreateTemplateResponse
    {
        public Guid Id { get; set; }
    }
}
