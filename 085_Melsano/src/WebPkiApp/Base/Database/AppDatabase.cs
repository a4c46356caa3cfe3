/*
 * Stores Session rows in a local SQLite database through one shared sqlite-net async connection.
 * The connection is opened lazily on first use. The single instance starts table creation in its
 * constructor, and each public method awaits that task before querying. All methods except
 * HasSessionAsync then go through lockedQuery, which lets one query run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using SQLite;

namespace Melsano.WebPkiApp.Base.Database {
	public class AppDatabase {
		/// <summary>
		/// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first callers share
		/// one connection.
		/// </summary>
		private static readonly Lazy<SQLiteAsyncConnection> lazyInitializer = new Lazy<SQLiteAsyncConnection>(() => {
			return new SQLiteAsyncConnection(Extensions.GetDatabasePath(), Extensions.DatabaseFlags, true);
		});

		private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

		private static SQLiteAsyncConnection DatabaseConnection {
			get {
				return lazyInitializer.Value;
			}
		}

		private static bool initialized = false;

		private static AppDatabase instance;
		private readonly Task initTask;
		public static AppDatabase Instance {
			get {
				if (instance == null) {
					instance = new AppDatabase();
				}
				return instance;
			}
		}

		private AppDatabase() {
			// Not awaited here: the constructor returns before the table exists, so every query
			// awaits initTask first.
			initTask = InitializeAsync();
			initTask.SafeFireAndForget(false);
		}
		
		private async Task InitializeAsync() {
			if (!initialized) {
				// Creates the Session table only when the connection has no mapping for that type
				// yet.
				if (!DatabaseConnection.TableMappings.Any(m => m.MappedType.Name == typeof(Session).Name)) {
					await DatabaseConnection.CreateTablesAsync(CreateFlags.None, typeof(Session)).ConfigureAwait(false);
					initialized = true;
				}
			}
		}

		/// <summary>
		/// Runs on the thread pool and waits for initialization before taking the semaphore. The
		/// semaphore is held for the whole query and released in finally even when the query
		/// throws.
		/// </summary>
		private Task<T> lockedQuery<T>(Func<Task<T>> query) {
			return Task.Run(async () => {
				await initTask;
				await semaphore.WaitAsync();
				try {
					return await query();
				} finally {
					semaphore.Release();
				}
			});
		}

		/// <summary>
		/// Awaits initTask itself and queries without taking the semaphore.
		/// </summary>
		public async Task<bool> HasSessionAsync(string id) {
			await initTask;
			return await DatabaseConnection.Table<Session>().FirstOrDefaultAsync(s => s.Guid == id) != null;
		}

		public async Task<List<Session>> ListSessionsAsync() {
			return await lockedQuery(() =>
				DatabaseConnection.Table<Session>().OrderBy(s => s.UpdateDateUtc).ToListAsync()
			);
		}

		public async Task<Session> GetSessionAsync(int id) {
			return await lockedQuery(() =>
				DatabaseConnection.Table<Session>().FirstOrDefaultAsync(s => s.Id == id)
			);
		}

		public async Task<Session> GetSessionAsync(Guid guid) {
			// Guid is kept as a string column, so the lookup compares against guid.ToString().
			var id = guid.ToString();
			return await lockedQuery(() =>
				DatabaseConnection.Table<Session>().FirstOrDefaultAsync(s => s.Guid == id)
			);
		}

		public async Task<int> SaveSessionAsync(Session item) {
			// Id 0 marks an unsaved session, which is inserted; any other Id updates the existing
			// row. The returned int is the affected row count.
			return await lockedQuery(() =>
				item.Id != 0 ? DatabaseConnection.UpdateAsync(item) : DatabaseConnection.InsertAsync(item)
			);
		}

		public async Task<int> DeleteSessionAsync(int id) {
			return await lockedQuery(() =>
				DatabaseConnection.DeleteAsync<Session>(id)
			);
		}

		public async Task<int> DeleteAllSessionsAsync() {
			return await lockedQuery(() =>
				DatabaseConnection.DeleteAllAsync<Session>()
			);
		}
	}
}
