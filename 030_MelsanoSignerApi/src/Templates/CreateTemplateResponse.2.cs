/*
 * Returns the Guid of a newly created template to the caller.
 */
using System;

namespace Melsano.Signer.Api.Templates
{
    public class CreateTemplateResponse
    {
        public Guid Id { get; set; }
    }
}
