/*
 * Extends a transaction with detail fields: its linked bio sessions, a nullable success flag and a
 * nullable liveness tier. Each bio session reference holds two identifiers and a date.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Transactions
{
	public class TransactionDetailsModel : TransactionModel
	{
		public List<TransactionBioSessionReference> BioSessions { get; set; }
		public bool? Success { get; set; }
		public FaceTecLiveness3dMonthlyUserTransactionTiers? Liveness3dMonthlyUserTier { get; set; }
	}

	public class TransactionBioSessionReference
	{
		public Guid BioSessionId { get; set; }
		public Guid ChildId { get; set; }

		public DateTimeOffset Date { get; set; }
	}
}
