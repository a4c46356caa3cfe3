/*
 * Extends the PDF handler with an overload for the second visual-representation type.
 */
using System;
namespace Melsano.Pki.Pades
{
    public interface IPdfHandler2 : IPdfHandler
    {
        void SetVisualRepresentation(PadesVisualRepresentation2 visual, DateTimeOffset? signingTime);
    }
}
