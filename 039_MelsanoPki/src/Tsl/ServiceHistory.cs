using System;
using System.Collections.Generic;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// A previous state of a trust service, as listed in the service history of a TSL.
	/// </summary>
	internal abstract class ServiceHistory {

		/// <summary>
		/// Mirrors TspService, describing the service state in effect from StatusStartingDate.
		/// </summary>
		public abstract ServiceType Type { get; protected set; }

		public abstract List<MlName> Name { get; protected set; }

		public abstract PKCertificate Certificate { get; protected set; }

		public abstract byte[] SubjectKeyIdentifier { get; protected set; }

		public abstract Name SubjectName { get; protected set; }

		public abstract ServiceStatus Status { get; protected set; }

		public abstract DateTimeOffset StatusStartingDate { get; protected set; }
	}
}
