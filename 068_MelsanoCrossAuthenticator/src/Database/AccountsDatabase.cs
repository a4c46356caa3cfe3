/*
 * Keeps Account records in one shared SQLite connection, creating the Account table when it is
 * first used. Each read and write runs while holding a single-slot semaphore. Public methods first
 * await the initialization task that the constructor starts. Combined operations, such as
 * incrementing a counter, deleting by guid or updating, look the account up first and release the
 * semaphore before taking it again for the write. So the lookup and the write are two separate
 * locked steps.
 */
using Melsano.CrossAuthenticator.Models;
using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.CrossAuthenticator.Database
{
    internal class AccountsDatabase
    {
        /// <summary>
        /// The semaphore has a count of one and is static, so only one database call runs at a
        /// time, shared by all callers. Every use releases it in a finally block, so an exception
        /// still frees it.
        /// </summary>
        public static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        private static AccountsDatabase instance;
        /// <summary>
        /// The connection is created only when Database is first read, which happens in
        /// InitializeAsync when Instance first builds the object.
        /// </summary>
        private static readonly Lazy<SQLiteAsyncConnection> lazyInitializer = new Lazy<SQLiteAsyncConnection>(() =>
        {
            return new SQLiteAsyncConnection(Constants.DatabasePath, Constants.DatabaseFlags, true);
        });

        private static SQLiteAsyncConnection Database => lazyInitializer.Value;
        private static bool initialized = false;
        private readonly Task initTask;

        public static AccountsDatabase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AccountsDatabase();
                }

                return instance;
            }
        }

        private AccountsDatabase()
        {
            // The task is kept so that each query method can await it; without this a query could
            // run before the table exists.
            initTask = InitializeAsync();
            Util.SafeFireAndForget(initTask, false, null);
        }

        private async Task InitializeAsync()
        {
            if (!initialized)
            {
                // Table creation is skipped when the connection already has a mapping whose type
                // name matches Account.
                if (!Database.TableMappings.Any(m => m.MappedType.Name == typeof(Account).Name))
                {
                    await Database.CreateTablesAsync(CreateFlags.None, typeof(Account)).ConfigureAwait(false);
                    initialized = true;
                }
            }
        }

        public async Task<Account> GetAccountAsync(string guid)
        {
            // Initialization is awaited before taking the semaphore, so waiting for setup does not
            // hold the lock.
            await initTask;
            await Semaphore.WaitAsync();
            try
            {
                return await Database.Table<Account>().FirstOrDefaultAsync(acc => acc.Guid == guid);
            }
            finally
            {
                Semaphore.Release();
            }
        }

        public async Task<List<Account>> GetAccountsAsync()
        {
            await initTask;
            await Semaphore.WaitAsync();
            try
            {
                return await Database.Table<Account>().ToListAsync();
            }
            finally
            {
                Semaphore.Release();
            }
        }

        public async Task<bool> DeleteAllAsync()
        {
            await initTask;
            await Semaphore.WaitAsync();
            try
            {
                await Database.DeleteAllAsync<Account>();
            }
            finally
            {
                Semaphore.Release();
            }
            return true;
        }

        public async Task<bool> ExistsAsync(string issuer, string user)
        {
            await initTask;
            await Semaphore.WaitAsync();
            try
            {
                var existing = await Database.Table<Account>().FirstOrDefaultAsync(acc => acc.User == user && acc.Issuer == issuer);
                return existing != null;
            }
            finally
            {
                Semaphore.Release();
            }
        }

        public async Task<string> GetSecretAsync(string guid)
        {
            // Yields null when no stored account has this guid.
            return (await GetAccountAsync(guid))?.Secret;
        }

        public async Task IncrementCounterAsync(string guid)
        {
            var account = await GetAccountAsync(guid);
            // The counter is changed in memory and saved through the update branch, because an
            // account read back from storage already has a guid.
            account.Counter += 1;
            await InsertOrUpdateAsync(account);
        }

        public async Task DeleteAsync(string guid)
        {
            var acc = await GetAccountAsync(guid);

            await Semaphore.WaitAsync();
            try
            {
                // The row is deleted by its Id key, not by the guid used to find it.
                await Database.DeleteAsync<Account>(acc.Id);
            }
            finally
            {
                Semaphore.Release();
            }
        }

        public async Task<Account> InsertOrUpdateAsync(Account account)
        {
            // A null, empty or whitespace guid marks a new record, which receives a fresh guid
            // string before it is inserted.
            if (string.IsNullOrWhiteSpace(account.Guid))
            {
                account.Guid = $"{Guid.NewGuid()}";

                await initTask;
                await Semaphore.WaitAsync();
                try
                {
                    await Database.InsertAsync(account);
                }
                finally
                {
                    Semaphore.Release();
                }

                return account;
            }
            else
            {
                // A caller-supplied guid is only updated when a stored row with that guid exists.
                var existingAcc = await GetAccountAsync(account.Guid);
                if (existingAcc != null)
                {
                    await Semaphore.WaitAsync();
                    try
                    {
                        // The row is updated by the primary key of the passed object.
                        await Database.UpdateAsync(account);
                    }
                    finally
                    {
                        Semaphore.Release();
                    }
                    return account;
                }
            }

            // Reached when a guid is set but no stored account matches it.
            return null;
        }
    }
}
