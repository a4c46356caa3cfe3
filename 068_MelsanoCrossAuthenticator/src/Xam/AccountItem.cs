/*
 * Pairs one account with the view model that lists it, so each list entry can reach that view
 * model.
 */
using System.Runtime.CompilerServices;
using Melsano.CrossAuthenticator.Models;
using Melsano.Xam.Common;

namespace Melsano.CrossAuthenticator.Xam
{
	public class AccountItem
	{
		#region Public Properties

		public BaseAccountsViewModel ViewModel { get; set; }
		public AccountModel Account { get; set; }

		#endregion
	}
}
