using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Pki.Tsl.Store
{
	/// <summary>
	/// Returns cached lists when present and otherwise downloads and caches them. While a list is
	/// being served from cache, at most one background refresh per source URI runs.
	/// </summary>
	internal class OnlineTslStore {

		/// <summary>
		/// Created without locking, like LocalTslStore, so concurrent first access can create more
		/// than one instance and more than one task map.
		/// </summary>
		private static OnlineTslStore _instance;
		/// <summary>
		/// Keyed by the source URI's ToString. An entry stays until its refresh succeeds, which
		/// stops duplicate refreshes of the same source.
		/// </summary>
		private Dictionary<string, Task> _downloadsPreemptivaTasks;

		private OnlineTslStore() {
			_downloadsPreemptivaTasks = new Dictionary<string, Task>();
		}

		public static OnlineTslStore Instance {
			get {
				if (_instance == null) {
					_instance = new OnlineTslStore();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Recupera a TSL a partir do cache e caso necessário baixa a partir da URL original no Decreto Brasileiro ou EU List Of Trusted Lists
		/// </summary>
		/// <param name="tslSource">Uri original de origem da TSL, Decreto Brasileiro ou EU List Of Trusted Lists</param>
		/// <returns>Um objeto com as informações desta TSL</returns>
		public TrustServiceListInfo Get(Uri tslSource) {
			// Caso a TSL esteja no cache local, ela será recuperada, caso contrário
			// a Tsl será baixada da origem (Decreto ou EU LotL).
			var tslInfo = LocalTslStore.Instance.Get(tslSource);

			// tenta baixar uma nova versão da TSL que esta local esteja próxima de expirar em modo preemptivo
			// (não da pra baixar preemptivamente a cada validação porque baixar e atualizar uma TSL é um procedimento custoso)
			if (tslInfo != null) {
				// Called on every cache hit, but it starts a task only when the list is near
				// expiry and no refresh for that source is already listed.
				TryToDownloadPreemptively(tslSource);
				return tslInfo;
			}

			byte[] tslContent = null;

			try {

				// A download failure returns null instead of throwing, so callers must treat null
				// as "no list available".
				tslContent = InternalUtil.DownloadData(tslSource, PkiConfig.TslDownloadTimeout, "The TSL could not be downloaded from {0}", null);
			}
			catch (Exception ex) {
				Logger.Warning(ex, string.Format("Download de TSL de {0} falhou", tslSource));
				return null;
			}

			try {

				tslInfo = TslUtil.DecodeTsl(tslContent);
			}
			catch (Exception ex) {
				// A decode failure leaves tslInfo null, so the check below returns null and
				// nothing is cached.
				Logger.Warning(ex, string.Format("Download e codificação de TSL de {0} falhou", tslSource));
			}

			if (tslInfo == null) {
				return null;
			}

			// atualiza no repositorio local
			LocalTslStore.Instance.Set(tslSource, tslInfo);

			return tslInfo;
		}

		public void TryToDownloadPreemptively(Uri tslSource) {
			var local = LocalTslStore.Instance.Get(tslSource);

			// Get only calls this with a valid cached list, but outside callers may reach this
			// branch and force a background download.
			if (local == null) {
				addDownloadTask(tslSource);
			}
			else if (isNearExpiration(local)) {
				addDownloadTask(tslSource);
			}
		}

		/// <summary>
		/// Adiciona uma tarefa de bauixar uma determinada TSL no repositorio local caso ainda não exista uma tarefa para ela.
		/// </summary>
		/// <param name="tslSource">The TSL source.</param>
		private void addDownloadTask(Uri tslSource) {
			lock (_downloadsPreemptivaTasks) {
				if (!_downloadsPreemptivaTasks.ContainsKey(tslSource.ToString())) {
					// The task is started while the lock is held. This is safe because StartNew
					// returns at once and does not wait for the work.
					_downloadsPreemptivaTasks[tslSource.ToString()] = new TslPreemptiveDownload(tslSource).StartPreemptiveDownload();
				}
			}
		}

		/// <summary>
		/// Removes the task from list after complete the download task.
		/// </summary>
		/// <param name="tslSource">The TSL source.</param>
		public void RemoveDownloadTask(Uri tslSource) {
			lock (_downloadsPreemptivaTasks) {
				if (_downloadsPreemptivaTasks.ContainsKey(tslSource.ToString())) {
					_downloadsPreemptivaTasks.Remove(tslSource.ToString());
				}
			}
		}

		/// <summary>
		/// Verifica se a TSL está próxima de expirar.
		/// </summary>
		/// <param name="tsl">The TSL.</param>
		/// <returns>
		///   <c>true</c> if [is near expiration] [the specified TSL]; otherwise, <c>false</c>.
		/// </returns>
		private bool isNearExpiration(TrustServiceListInfo tsl) {
			// Without NextUpdate the list never counts as near expiry, so it is never refreshed in
			// the background.
			if (!tsl.SchemeInfo.NextUpdate.HasValue) {
				// regra de Próxima de expirar válida apenas para TSLs com data de expiração (NextUpdate)
				return false;
			}
			// A TSL é considerada próxima de expirar quando resta menos de 20% do seu período de validade
			return (tsl.SchemeInfo.NextUpdate.Value - PkiTimeProvider.Now).TotalSeconds < (tsl.SchemeInfo.NextUpdate.Value - tsl.SchemeInfo.ThisUpdate).TotalSeconds * 0.2;
		}
	}

	/// <summary>
	/// Responsavel por realizar o download preemptivo das TSLs, isto eh, as vezes as TSLs estão proximas de expirar então algumas
	/// matérias tomam ações proativas para realizar o download da TSL preemptivamente. Essa classe assume à responsabilidade de fazer
	/// este download a medida que estas TSLs ficam proximas de expirar.
	/// </summary>
	internal class TslPreemptiveDownload {

		/// <summary>
		/// The source
		/// </summary>
		private Uri _source;

		/// <summary>
		/// Initializes a new instance of the <see cref="TslPreemptiveDownload"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		public TslPreemptiveDownload(Uri source) {
			_source = source;
		}

		/// <summary>
		/// Starts the preemptive download.
		/// </summary>
		/// <returns></returns>
		public Task StartPreemptiveDownload() {
			return Task.Factory.StartNew(this.preemptiveDownloadWork,
										 CancellationToken.None,
										 TaskCreationOptions.LongRunning,
										 TaskScheduler.Default);
		}

		/// <summary>
		/// Preemptives the download work.
		/// </summary>
		private void preemptiveDownloadWork() {

			// Unlike the foreground path, this download uses no configured timeout.
			var client = new WebClient();

			while (true) {

				byte[] content = null;

				try {

					content = client.DownloadData(_source);
				}
				catch (Exception ex) {
					Logger.Warning(ex, string.Format("Download de TSL de {0} falhou", _source));
					// A network failure ends the task faulted, and the source's entry is never
					// removed, so no later refresh for that URI is scheduled in this process.
					throw;
				}

				TrustServiceListInfo newTslInfo = null;

				try {

					newTslInfo = TslUtil.DecodeTsl(content);
				}
				catch (Exception ex) {
					Logger.Warning(ex, string.Format("Download e codificação de TSL de {0} falhou", _source));
				}

				if (newTslInfo != null) {
					// atualiza pois esta é mais recente
					LocalTslStore.Instance.Set(_source, newTslInfo);

					break;
				}
				else {
					// aguarda 5 minutos, talvez seja uma falha de conexão intermitente ou
					// mesmo download mal sucedido então tenta denovo né
					Task.WaitAll(Task.Delay(TimeSpan.FromMinutes(5)));
				}
			}

			// remove download task from running task list, because the task was successfully completed.
			OnlineTslStore.Instance.RemoveDownloadTask(_source);
		}
	}
}
