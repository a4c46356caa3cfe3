namespace af.O
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    #region Optimized methods
    /// <summary>
    /// Contains methods that have significant performance gain over the provided
    /// LINQ methods.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal static class Optimized
    {
        /// <summary>
        /// Determines whether the sequence equal to the supplied value.
        /// </summary>
        /// <param name="b0">A sequence to compare.</param>
        /// <param name="b1">A sequence to compare with.</param>
        /// <returns><c>true</c> if the sequences match; <c>false</c> otherwise.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="b0"/> or <paramref name="b1"/> is <c>null</c>.
        /// </exception>
        internal static bool ByteArraySequenceEqual(byte[] b0, byte[] b1)
        {
            // Null throws rather than returning false, even when both arguments are null.
            if (b0 == null || b1 == null) throw new ArgumentNullException();
            // The same array instance matches without comparing elements.
            if (b0 == b1) return true;
            if (b0.Length != b1.Length) return false;
            for (var i = 0; i < b0.Length; i++)
                if (b0[i] != b1[i]) return false;
            return true;
        }



        /// <summary>      
        /// <para>
        /// Determines whether the list contains any elements.
        /// </para>
        /// </summary>
        /// <param name="source"> 
        /// The list to check. 
        /// </param>            
        internal static bool ListAny<T>(List<T> source)
        {
            // A null list throws instead of counting as empty.
            if (source == null) throw new ArgumentNullException();
            return source.Count != 0;
        }


        /// <summary>      
        /// <para>
        /// Determines whether the array contains any elements.
        /// </para>
        /// </summary>
        /// <param name="source"> 
        /// The array to check. 
        /// </param>            
        internal static bool ArrayAny<T>(T[] source)
        {
            // Same rule for arrays: null throws, and an empty array returns false.
            if (source == null) throw new ArgumentNullException();
            return source.Length != 0;
        }
    }
    #endregion
}
