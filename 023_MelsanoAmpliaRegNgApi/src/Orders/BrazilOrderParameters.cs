/*
 * Carries Brazil-specific order data: the NorletraPSBio status model, its two report files,
 * whether the holder has a Cnh, and the data-validation response type.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class BrazilOrderParameters
	{
		public NorletraPSBioStatusModel NorletraPSBioStatusModel { get; set; }
		public FileModel NorletraPSBioReport { get; set; }
		public FileModel NorletraPSBioCpfExistsReport { get; set; }
		/// <summary>
		/// Nullable, so null stays distinct from a recorded false.
		/// </summary>
		public bool? HolderHasCnh { get; set; }
		public DataValidResponseTypes? DataValidResponseType { get; set; }
	}
}
