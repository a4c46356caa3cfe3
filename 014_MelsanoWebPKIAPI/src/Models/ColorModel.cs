/*
 * Holds an RGB color as integers plus an Alpha that may be fractional.
 */
namespace Melsano.WebPKI.API.Models {
    public class ColorModel {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public double Alpha { get; set; }
    }
}
