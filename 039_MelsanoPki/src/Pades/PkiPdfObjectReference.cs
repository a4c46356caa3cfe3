namespace Melsano.Pki.Pades
{
	/// <summary>
	/// Identifies an indirect object by its object number and generation number, as written in "12
	/// 0 R".
	/// </summary>
	internal class PkiPdfObjectReference
	{
		private readonly int _Number;
		private readonly int _Generation;

		public PkiPdfObjectReference(int number, int generation)
		{
			_Number = number;
			_Generation = generation;
		}

		/// <summary>
		/// The indirect reference object number
		/// </summary>
		public int Number => _Number;

        /// <summary>
        /// The indirect reference generation number
        /// </summary>
		public int Generation => _Generation;
	}
}
