namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Extensions to <see cref="byte"/> arrays.
    /// </summary>
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Returns true if the array is null or has length 0.
        /// </summary>
        /// <param name="array">The array.</param>
        public static bool IsNullOrEmpty(this byte[] array)
        {
            // Checking for null first keeps Length from being read on a null array.
            return array == null || array.Length == 0;
        }
    }
}
