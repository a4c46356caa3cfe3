/*
 * Holds a width and height as doubles that can be changed after construction.
 */
namespace Melsano.Pki.Pades
{
    public class PadesSize
    {
        private double width;
        private double height;

        /// <summary>
        /// Assigns through the properties, which do no checks, so zero, negative or NaN values are
        /// stored as given.
        /// </summary>
        public PadesSize(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public double Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }
    }
}
