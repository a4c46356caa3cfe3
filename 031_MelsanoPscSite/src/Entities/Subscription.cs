/*
 * Subscription entity with a required name, an optional alias and a normalized copy of the name.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Psc.Site.Entities
{
	public class Subscription : EngineSubscription, ISubscription
	{
		private string name;

		[Required]
		[MaxLength(300)]
		public string Name
		{
			get => name;
			set
			{
				name = value;
				// Every assignment to Name recomputes NormalizedName, and a null name gives a null
				// normalized value; from outside the class, NormalizedName changes only this way.
				NormalizedName = value?.DbNormalize();
			}
		}

		[MaxLength(300)]
		public string NormalizedName { get; private set; }

		[MaxLength(300)]
		public string Alias { get; set; }
	}
}
