using Melsano.Pki.Pades;
using Melsano.WebPki.CommonApi;
namespace Melsano.PkiExpress {

    // An implementation of IPdfCoordinatesSystem that uses Cartesian coordinates for positioning
    // visual representations on PDF documents.
    //
    // This class allows configuring with which measurement unit the coordinates are specified, as
    // well as with which coordinate scheme should be used to place the visual representation at
    // pages that have been flipped and/or rotated.
    public class PdfCoordinatesSystem : IPdfCoordinatesSystem {

        // Create a PdfCoordinatesSystem instance
        public PdfCoordinatesSystem() {}

        // Unit of measurement with which the coordinates are specified.
        public PadesMeasurementUnits? MeasurementUnits { get; set; }

        // How to place visual representations at pages that have been flipped and/or rotated.
        public PadesPageOptimizationModel PageOptimization { get; set; }

    }

}
