namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Describes a color in an RGB color space, plus an alpha channel value describing its opacity.
    /// </summary>
    public class ColorModel
    {
        /// <summary>
        /// The red component of the color, an integer in the  range [0,255].
        /// </summary>
        public int Red { get; set; }
        /// <summary>
        /// The green component of the color, an integer in the  range [0,255].
        /// </summary>
        public int Green { get; set; }
        /// <summary>
        /// The blue component of the color, an integer in the  range [0,255].
        /// </summary>
        public int Blue { get; set; }
        /// <summary>
        /// The alpha component of the color, an float in the  range [0,1] where 0 is full transparency and 1 is full opacity.
        /// </summary>
        public double Alpha { get; set; }
    }
}
