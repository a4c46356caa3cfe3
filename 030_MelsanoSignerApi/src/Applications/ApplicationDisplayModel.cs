using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Applications
{
    /// <summary>
    /// An application (API client) as shown beside what it did.
    /// </summary>
    public class ApplicationDisplayModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
