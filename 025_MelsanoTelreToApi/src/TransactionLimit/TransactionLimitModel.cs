/*
 * A transaction limit for one user and type, given by type name and code; limit, tolerance and
 * warning are nullable.
 */
using System;

namespace Melsano.TelreTo.Api.TransactionLimit
{
	public class TransactionLimitModel
	{
		public Guid Id { get; set; }
		public string UserId { get; set; }
		public string TypeName { get; set; }
		public string TypeCode { get; set; }
		public int? Limit { get; set; }
		public int? Tolerance { get; set; }
		public int? Warning { get; set; }
		public string Parameter { get; set; }
	}
}
