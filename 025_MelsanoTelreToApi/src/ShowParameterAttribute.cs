using System;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Marks a transaction type whose entries carry a parameter (EnumEncoding lists it with ShowParameter set).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ShowParameterAttribute : Attribute
	{
		public ShowParameterAttribute(TransactionTypeParameters parameter)
		{
			Parameter = parameter;
		}

		public TransactionTypeParameters Parameter { get; }
	}

	public enum TransactionTypeParameters
	{
		TimestampPlanId = 1
	}

	public enum SortDirection
	{
		ASC,
		DESC
	}
}
