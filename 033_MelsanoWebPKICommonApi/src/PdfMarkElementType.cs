namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Define the type of the element on a PDF Mark.
    /// </summary>
    public enum PdfMarkElementType
    {
        /// <summary>
        ///  Text element.
        /// </summary>
        Text = 1,
        /// <summary>
        /// Image element.
        /// </summary>
        Image = 2
    }
}
