/*
 * Keeps an observable list of account items in step with the accounts database: adding or removing
 * an account goes through AccountService and then reloads the whole list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Melsano.CrossAuthenticator.Models;
using Melsano.CrossAuthenticator.QRCode;
using Melsano.Xam.Common;

namespace Melsano.CrossAuthenticator.Xam
{
	public abstract class BaseAccountsViewModel : BaseNotifyChange
	{
		#region Private Properties

		private IEnumerable<AccountModel> accounts;

		private bool isBusy;
		public bool IsBusy
		{
			get { return isBusy; }
			set { SetProperty(ref isBusy, value); }
		}

		#endregion

		#region Public Methods

		public virtual async Task AddAccountAsync(OtpQRCode qrCodeData)
		{
			await AccountService.AddAccountAsync(qrCodeData);
			await RefreshAccountsAsync();
		}

		public virtual async Task RemoveAccountAsync(Guid guid)
		{
			await AccountService.RemoveAccountAsync(guid);
			await RefreshAccountsAsync();
		}

		/// <summary>
		/// IsBusy stays true from the start of the load until after a further half-second pause; a
		/// failure while fetching is swallowed and leaves Items as it was, and IsBusy is reset in
		/// every case.
		/// </summary>
		public virtual async Task RefreshAccountsAsync()
		{
			IsBusy = true;
			try
			{
				accounts = await AccountService.GetAccountsAsync();

				// Items is cleared and rebuilt, so each refresh creates new AccountItem objects.
				Items.Clear();
				foreach (AccountModel account in accounts)
				{
					Items.Add(new AccountItem
					{
						Account = account,
						ViewModel = this,
					});
				}

				await Task.Delay(TimeSpan.FromSeconds(0.5));
			}
			catch (Exception)
			{ }
			finally
			{ IsBusy = false; }
		}

		#endregion

		#region Public Properties

		public ObservableCollection<AccountItem> Items { get; protected set; } = new ObservableCollection<AccountItem>();

		#endregion
	}
}
