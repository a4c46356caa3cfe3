using System;
using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo {
    /// <inheritdoc />
    /// <summary>
    /// Represents an instance that connects on HSM and
    /// provides a connected instance of <see cref="T:Dinamo.Hsm.DinamoClient" />.
    /// </summary>
    public interface IDinamoClientConnector : IDisposable {
        /// <summary>
        /// Gets a connected instance of <see cref="T:Dinamo.Hsm.DinamoClient" />.
        /// </summary>
        /// <returns>A connected instance of <see cref="T:Dinamo.Hsm.DinamoClient" />.</returns>
        DinamoClient GetClient();
    }
}
