/*
 * Holds the measurement units and page optimization that define PDF coordinates. Their values come
 * either from a marks request or from signature options. The parameterless constructor leaves both
 * unset so callers can assign them later.
 */
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Pdf;
using Melsano.TelreTo.Api.Signature;

namespace Melsano.TelreTo.Site.Classes;

public class PdfCoordinatesSystem : IPdfCoordinatesSystem
{
    public PadesMeasurementUnits? MeasurementUnits { get; set; }
    public PadesPageOptimizationModel PageOptimization { get; set; }

    public PdfCoordinatesSystem() {
    }

    public PdfCoordinatesSystem(PdfAddMarksRequest addMarksRequest) {
        MeasurementUnits = addMarksRequest.MeasurementUnits;
        PageOptimization = addMarksRequest.PageOptimization;
    }

    public PdfCoordinatesSystem(PdfSignatureOptions options) {
        MeasurementUnits = options.MeasurementUnits;
        PageOptimization = options.PageOptimization;
    }
}
