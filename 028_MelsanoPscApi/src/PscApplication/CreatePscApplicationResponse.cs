/*
 * Returns the created application's Guid id and its secret.
 */
using System;

namespace Melsano.Psc.Api.PscApplication
{
    public class CreatePscApplicationResponse
    {
        public Guid Id { get; set; }
        public string Secret { get; set; }
    }
}
