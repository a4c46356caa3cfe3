/*
 * Abstract view of one service entry: its type, names, certificate, key identifier, subject name,
 * current status with its start date, and earlier states. TrustServiceListInfo.CheckCertificate
 * matches certificates against these fields.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// A service provided by a trust service provider.
	/// </summary>
	internal abstract class TspService {

		public abstract ServiceType Type { get; protected set; }

		/// <summary>
		/// CheckCertificate reads First() of this list, so it must contain at least one name.
		/// </summary>
		public abstract List<MlName> Name { get; protected set; }

		public abstract PKCertificate Certificate { get; protected set; }

		public abstract byte[] SubjectKeyIdentifier { get; protected set; }

		public abstract Name SubjectName { get; protected set; }

		public abstract ServiceStatus Status { get; protected set; }

		public abstract DateTimeOffset StatusStartingDate { get; protected set; }

		public abstract List<ServiceHistory> ServicesHistory { get; protected set; }
	}
}
