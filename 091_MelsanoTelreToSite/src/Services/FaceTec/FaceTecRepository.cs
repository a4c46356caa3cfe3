/*
 * Reads, stages and lazily loads face-scan records in an Entity Framework Core context, and reads
 * their JSON payloads from two blob stores. Session lookups first load a bio session's root
 * sessions and each root's attempts, then filter and order them in memory. Load flags and null
 * checks keep repeated load calls from querying again. Add and register methods only stage
 * entities in the shared context, so callers must call DbContextSaveChangesAsync to persist them.
 * ABIS database creation is the exception: it commits at once through a separate context.
 */
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec
{
	public class FaceTecRepository
	{
		private readonly AppDbContext _dbContext;
		private readonly BlobStorage _blobStorage;
		private readonly Bio.BioDataStorage _bioDataStorage;
		/// <summary>
		/// Used only to open a separate scope, and through it a second AppDbContext, when an ABIS
		/// database is created.
		/// </summary>
		private readonly IServiceProvider _serviceProvider;
		private readonly ICombProvider _combProvider;
		private readonly ITimeProvider _timeProvider;

		public FaceTecRepository (AppDbContext dbContext, BlobStorage blobStorage, Bio.BioDataStorage bioDataStorage, IServiceProvider serviceProvider, ICombProvider combProvider, ITimeProvider timeProvider)
		{
			_dbContext = dbContext;
			_blobStorage = blobStorage;
			_bioDataStorage = bioDataStorage;
			_serviceProvider = serviceProvider;
			_combProvider = combProvider;
			_timeProvider = timeProvider;

		}

		/// <summary>
		/// Both queries eager-load one navigation (BioSubject, Transaction), so entities read
		/// through them need no separate load for it.
		/// </summary>
		private IQueryable <FaceTecSubject> subjectsQuery => _dbContext.FaceTecSubjects.Include(fts => fts.BioSubject);
		private IQueryable <FaceTecAttempt> attemptsQuery => _dbContext.FaceTecAttempts.Include(fts => fts.Transaction);

		public async Task<FaceTecAttempt> FindIdScanAttemptAsync (byte[] hash)
		{
			// Returns the first attempt whose stored hash equals the given bytes, or null when
			// none matches.
			return await attemptsQuery.Where(fa => fa.IdScanHash == hash).FirstOrDefaultAsync();
		}

		public async Task<FaceTecAttempt> FindFaceScanAttemptAsync (byte[] hash)
		{
			return await attemptsQuery.Where(fa => fa.FaceScanHash == hash).FirstOrDefaultAsync();
		}

		public async Task<FaceTecReplayCheck> FindV10ReplayCheckAsync (string sha256Hash)
		{
			return await _dbContext.FaceTecReplayChecks.Where(rc => rc.Sha256Hash == sha256Hash).FirstOrDefaultAsync();
		}

		public async Task<FaceTecFaceMap> GetRequiredFaceMapAsync(Guid id)
		{
			var faceMap = await _dbContext.FaceTecFaceMaps.Where(fm => fm.Id == id).FirstOrDefaultAsync();
			// Throws a plain Exception carrying the id instead of returning null, so callers never
			// receive a missing face map.
			return faceMap ?? throw new Exception($"FaceTecFaceMap not found: {id}");
		}

		public async Task<FaceTecSubject?> GetSubjectByIdAsync (Guid id)
		{
			return await subjectsQuery.Where(fe => fe.Id == id).FirstOrDefaultAsync();
		}

		public async Task<FaceTecSubject> GetRequiredSubjectByIdAsync (Guid id)
		{
			var re = await GetSubjectByIdAsync(id);
			return re ?? throw new Exception($"FaceTecSubject not found: {id}");
		}

		public async Task<FaceTecSession> GetSessionByParentIdAsync (Guid parentId)
		{
			return await _dbContext.FaceTecSessions.Where(fts => fts.ParentId == parentId).FirstOrDefaultAsync();
		}

		public async Task<FaceTecSession?> GetSessionByIdAsync (Guid id)
		{
			return await _dbContext.FaceTecSessions.Where(fts => fts.Id == id).FirstOrDefaultAsync();
		}

		public async Task<FaceTecSession> GetRequiredSessionByIdAsync (Guid id)
		{
			var re = await GetSessionByIdAsync(id);
			return re ?? throw new Exception ($"FaceTecSession not found: {id}.");
		}

		public async Task<FaceTecSession?> GetLastFaceTecFaceScanSessionAsync (BioSession bioSession, bool onlySuccessfull)
		{
			// Loading and filtering happen in memory on the root sessions with liveness; no
			// further database query is made here.
			var attempts = await GetFaceScanAttemptsAsync(bioSession);
			// Newest DateStarted wins; with onlySuccessfull, sessions whose DateSucceeded is null
			// are skipped. Example: a success started at t1 and a failure at t2 > t1 gives the t1
			// session when onlySuccessfull is true, and the t2 session otherwise.
			return attempts
				.OrderByDescending(fts => fts.DateStarted)
				.FirstOrDefault(fts => onlySuccessfull ? fts.DateSucceeded != null : true);
		}

		/// <summary>
		/// Same newest-first selection as the face-scan lookup, but over root sessions whose Type
		/// reports an ID scan.
		/// </summary>
		public async Task<FaceTecSession> GetLastFaceTecIdScanSessionAsync (BioSession bioSession, bool onlySuccessfull)
		{
			// Obtem tudo
			await LoadAllAttemptsAsync(bioSession);
			// Procura na raiz
			return bioSession.FaceTecSessions.
				OrderByDescending(fts => fts.DateStarted)
				.FirstOrDefault(fts => fts.Type.HasIdScan() && (onlySuccessfull ? fts.DateSucceeded != null : true));
		}

		// Os attempts na raiz (não filhos)
		public async Task<List<FaceTecSession>> GetFaceScanAttemptsAsync (BioSession bioSession)
		{
			// Obtem tudo
			await LoadAllAttemptsAsync(bioSession);
			// FindAll returns a new list, so callers can change it without altering the loaded
			// collection.
			return bioSession.FaceTecSessions.FindAll(fts => fts.Type.HasLiveness3d());
		}

		/// <summary>
		/// Carrega, das referências no BD os transactions.
		/// </summary>
		public async Task LoadTransactionsAsync(FaceTecSession session)
		{
			// Each reference is loaded only when its foreign key is set and the navigation is
			// still empty. Calling again after loading, or with a null key, makes no database
			// call.
			if (session.TransactionId != null && session.Transaction == null)
			{
				await _dbContext.Entry(session).Reference(s => s.Transaction).LoadAsync();
			}
			if (session.Liveness3dMonthlyUserTransactionId != null && session.Liveness3dMonthlyUserTransaction == null)
			{
				await _dbContext.Entry(session).Reference(s => s.Liveness3dMonthlyUserTransaction).LoadAsync();
			}
		}

		public async Task LoadTransactionsAsync(FaceTecSubject subject)
		{
			if (subject.CurrentLiveness3dMonthlyUserTransactionId != null && subject.CurrentLiveness3dMonthlyUserTransaction == null)
			{
				await _dbContext.Entry(subject).Reference(s => s.CurrentLiveness3dMonthlyUserTransaction).LoadAsync();
			}
		}

		public async Task LoadTransactionsAsync(FaceTecAttempt attempt)
		{
			if (attempt.TransactionId != null && attempt.Transaction == null)
			{
				await _dbContext.Entry(attempt).Reference(s => s.Transaction).LoadAsync();
			}
		}


		public async Task LoadAllAttemptsAsync(BioSession session)
		{
			// The FaceTecSessionsLoaded flag stops the collection being reloaded on later calls.
			// The loop then loads every root session's attempts, each guarded by its own
			// AttemptsLoaded flag.
			if (session.FaceTecSessionsLoaded == false)
			{
				await _dbContext.Entry(session).Collection(s => s.FaceTecSessions).LoadAsync();
				session.FaceTecSessionsLoaded = true;
			}
			foreach (var sub in session.FaceTecSessions)
			{
				// This calls the FaceTecSession overload, so loading goes exactly one level below
				// the bio session.
				await LoadAllAttemptsAsync(sub);
			}
		}

		public async Task LoadAllAttemptsAsync(FaceTecSession session)
		{
			if (session.AttemptsLoaded == false)
			{
				await _dbContext.Entry(session).Collection(s => s.Attempts).LoadAsync();
				session.AttemptsLoaded = true;
			}
		}

		public async Task LoadFaceTecSubjectAsync(BioSubject bioSubject)
		{
			// When the subject has no FaceTecSubject row, the navigation stays null and every call
			// queries again.
			if (bioSubject.FaceTecSubject == null)
			{
				await _dbContext.Entry(bioSubject).Reference(bs => bs.FaceTecSubject).LoadAsync();
			}
		}

		public async Task LoadFaceMapAsync(FaceTecSubject subject)
		{
			if (subject.CurrentFaceMap == null)
			{
				// Without a CurrentFaceMapId there is nothing to load, so the navigation is left
				// null with no query.
				if (subject.CurrentFaceMapId != null)
				{
					await _dbContext.Entry(subject).Reference(bs => bs.CurrentFaceMap).LoadAsync();
				}				
			}
		}

		public async Task<List<FaceTecSession>> GetSessionsOfTypeSortedByDateAscendingAsync(BioSession bioSession, FaceTecSessionTypes faceTecSessionType)
		{
			await LoadAllAttemptsAsync(bioSession);
			// Matches the session type exactly, unlike the HasIdScan and HasLiveness3d checks.
			// Results are oldest first.
			return bioSession.FaceTecSessions.OrderBy(fts => fts.DateStarted).Where(fts => fts.Type == faceTecSessionType).ToList();
		}

		public async Task<FaceTecEncryptionKey> GetOrCreateEncryptionKeyAsync(byte[] publicKey, string publicKeyThumbprint)
		{
			// Keys are looked up by thumbprint. A new key is only tracked until the next
			// DbContextSaveChangesAsync.
			var key = await _dbContext.FaceTecEncryptionKeys.FirstOrDefaultAsync(ftk => ftk.Thumbprint == publicKeyThumbprint);
			if (key == null)
			{
				key = new FaceTecEncryptionKey()
				{
					Id = _combProvider.Create(),
					Thumbprint = publicKeyThumbprint,
					PublicKey = publicKey
				};
				await _dbContext.AddAsync(key);
			}
			return key;
		}

		public async Task AddAsync(FaceTecAttempt attempt)
		{
			await _dbContext.FaceTecAttempts.AddAsync(attempt);
		}

		public async Task AddAsync(FaceTecSession session)
		{
			await _dbContext.FaceTecSessions.AddAsync(session);
		}

		public async Task AddAsync(FaceTecSubject subject)
		{
			await _dbContext.FaceTecSubjects.AddAsync(subject);
		}

		public async Task AddAsync(FaceTecFaceMap faceMap)
		{
			await _dbContext.FaceTecFaceMaps.AddAsync(faceMap);
		}

		public async Task AddAsync(FaceTecAbisRecord record)
		{
			await _dbContext.FaceTecAbisRecords.AddAsync(record);
		}

		public async Task DbContextSaveChangesAsync (CancellationToken ct = default)
		{
			await _dbContext.SaveChangesAsync(ct);	
		}

		public async Task<FaceTecFaceMapJsonStorageData?> GetFaceMapBlobAsync(FaceTecFaceMap faceMap)
		{
			// The blob is addressed by the face map's Id string in the face-map folder and
			// deserialized from JSON.
			return await _bioDataStorage.GetAsJsonAsync<FaceTecFaceMapJsonStorageData>(BlobStorageFolders.FaceTecFaceMaps, faceMap.Id.ToString());
		}

		public async Task<T?> GetAttemptBlobAsync<T>(FaceTecAttempt attempt)
		{
			return await _bioDataStorage.GetAsJsonAsync<T>(BlobStorageFolders.FaceTecAttempts, attempt.Id.ToString());
		}

		/// <summary>
		/// Reads through the plain BlobStorage rather than BioDataStorage, from a folder the caller
		/// chooses.
		/// </summary>
		public async Task<T?> GetLegacyAttemptBlobAsync<T> (Guid attemptId, BlobStorageFolders folder)
		{
			return await _blobStorage.GetJsonAsAsync<T>(folder, attemptId.ToString());
		}

		public async Task<FaceTecAttempt?> GetAttemptByIdAsync(Guid id)
		{
			// Adds the attempt's Session and that session's BioSession to the Transaction already
			// included by attemptsQuery.
			return await attemptsQuery.Include(fta => fta.Session).ThenInclude(fts => fts.BioSession).Where(fta => fta.Id == id).FirstOrDefaultAsync();
		}

		/// <summary>
		/// A subscription holds one database per type; it is created on first use.
		/// </summary>
		public async Task<FaceTecAbisDatabase> GetOrCreateAbisDatabaseAsync (Guid subscriptionId, FaceTecAbisDatabaseTypes type)
		{
			// The lookup compares the encoded TypeCode column, so the type must be encoded the
			// same way it was stored.
			var typeCode = Melsano.Spa.Engine.EnumEncoding.GetCode(type);
			// Creation runs only when no row matches both subscription and type.
			return await _dbContext.FaceTecAbisDatabases.FirstOrDefaultAsync(d => d.SubscriptionId == subscriptionId && d.TypeCode == typeCode)
				?? await createAbisDatabaseAsync(subscriptionId, type);
		}

		async Task<FaceTecAbisDatabase> createAbisDatabaseAsync (Guid subscriptionId, FaceTecAbisDatabaseTypes type)
		{
			// A separate scope gives a second context, so the save below commits only the new
			// database row and none of the changes still pending on _dbContext.
			using var detachedScope = _serviceProvider.CreateScope();
			var detachedDbContext = detachedScope.ServiceProvider.GetRequiredService<AppDbContext>();
			var db = new FaceTecAbisDatabase()
			{
				Id = _combProvider.Create(),
				SubscriptionId = subscriptionId,
				Type = type,
				DateCreated = _timeProvider.Now
			};
			await detachedDbContext.FaceTecAbisDatabases.AddAsync(db);
			await detachedDbContext.SaveChangesAsync();
			// Attach the newly created DB so it can be used later
			_dbContext.Attach(db);
			return db;
		}

		public async Task<FaceTecAbisMatch> RegisterAbisMatchAsync(FaceTecAbisRecord matched, Guid BioSessionId, int matchLevel)
		{
			// The match refers to the record through its navigation, and the time comes from the
			// injected time provider. The match is only staged until DbContextSaveChangesAsync.
			var abisMatch = new FaceTecAbisMatch()
			{
				Id = _combProvider.Create(),
				Record = matched,
				BioSessionId = BioSessionId,
				MatchLevel = matchLevel,
				Date = _timeProvider.Now
			};
			await _dbContext.FaceTecAbisMatches.AddAsync(abisMatch);
			return abisMatch;
		}

		public async Task<FaceTecAbisRecord?> GetAbisRecordByIdAsync(Guid id)
		{
			// BioSubject is eager-loaded so callers can reach the matched subject without another
			// query; the result is null when the id is unknown.
			return await _dbContext.FaceTecAbisRecords.Include(abr => abr.BioSubject).Where(abr => abr.Id == id).FirstOrDefaultAsync();
		}
	}
}
