/*
 * Read-only PDF coordinate settings; measurement units are nullable and may be absent.
 */
using Melsano.TelreTo.Api.PadesSignature;

namespace Melsano.TelreTo.Site.Classes
{
    public interface IPdfCoordinatesSystem
    {
        PadesMeasurementUnits? MeasurementUnits { get; }
        PadesPageOptimizationModel PageOptimization { get; }
    }
}
