using System;
using System.Collections.Generic;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// The scheme information of a TSL.
	/// </summary>
	internal abstract class SchemeInformation {

		public abstract int Number { get; protected set; }

		public abstract TslType TslType { get; protected set; }

		public abstract List<MlName> Name { get; protected set; }

		public abstract List<MlName> OperatorName { get; protected set; }

		public abstract List<MlUri> InformationUri { get; protected set; }

		public abstract int HistoricalInformationPeriod { get; protected set; }

		public abstract DateTimeOffset ThisUpdate { get; protected set; }

		public abstract Nullable<DateTimeOffset> NextUpdate { get; protected set; }

		public abstract int Version { get; protected set; }

		/// <summary>
		/// Whether the list is current: issued before now and, when it names a next update, not
		/// past it.
		/// </summary>
		public bool IsInsideValidity {
			get {
				var now = PkiTimeProvider.Now;
				return ThisUpdate <= now && (NextUpdate == null || now <= NextUpdate.Value);
			}
		}
	}
}
