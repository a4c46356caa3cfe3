/*
 * Runs a database-backed batch job from the command line. RunAsync parses arguments, gets the
 * subclass query and checks that it has rows, showing the count and asking for confirmation when
 * required, then hands the query to RunQueryAsync. RunQueryAsync walks the query in Id order, page
 * by page, and calls the subclass's RunEntryAsync for each entity. It saves per entry, per page or
 * not at all, depending on CommonArgs.SaveChangesStrategy. Subclasses supply GetQuery and
 * RunEntryAsync, adjust CommonArgs in their constructors and can register AcceptedExtraArgs, which
 * ConsumeArgs collects into ExtraArgs.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Commands;

public abstract class BatchCommand<TEntity> : ICommand where TEntity : IHasId
{
  /// <summary>
  /// Shared with subclasses: the base loop saves this same context under OnEntry and OnBatch, so
  /// subclass changes tracked here are committed by those saves.
  /// </summary>
  protected readonly AppDbContext DbContext;

  /// <summary>
  /// Processes one entity. Any exception it throws is caught by RunQueryAsync and counted as an
  /// error, and the run continues.
  /// </summary>
  protected abstract Task RunEntryAsync(TEntity entity);

  /// <summary>
  /// Only BatchSize and LogFrequency can be changed from the command line. The save strategy and
  /// the confirmation flag keep their defaults unless a subclass sets them.
  /// </summary>
  protected CommonArguments CommonArgs { get; set; }
  protected List<AcceptedExtraArgument> AcceptedExtraArgs { get; set; }
  protected List<ExtraArgument> ExtraArgs { get; set; }

  public BatchCommand(AppDbContext dbContext)
  {
    CommonArgs = new CommonArguments();
    ExtraArgs = new List<ExtraArgument>();
    AcceptedExtraArgs = new List<AcceptedExtraArgument>();
    DbContext = dbContext;
  }

  protected virtual Task BeforeStartAsync()
  {
    return Task.CompletedTask;
  }

  protected abstract IQueryable<TEntity> GetQuery();

  public virtual async Task RunAsync(List<string> args)
  {
    ConsumeArgs(args);

    var query = GetQuery();

    // Both branches stop early on an empty result, so RunQueryAsync is never entered without rows.
    if (CommonArgs.RequiresConfirmation)
    {
      var count = await query.CountAsync();

      if (count == 0)
      {
        consoleNoDataFound();
        return;
      }
      
      Console.WriteLine($"Found {count}");
      Console.WriteLine("Are you sure you want to proceed? This action is irreversible");
      Console.WriteLine("(Y) Yes to continue or (CTRL+C) to abort");

      var response = Console.ReadLine();
      // Only an answer beginning with Y or y continues, for example "yes". Empty input or "n"
      // aborts before any entity is touched.
      if (string.IsNullOrWhiteSpace(response) || !response.StartsWith("Y", StringComparison.OrdinalIgnoreCase))
      {
        Console.WriteLine("Command aborted");
        return;
      }
    }
    else
    {
      var any = await query.AnyAsync();
      if (!any)
      {
        consoleNoDataFound();
        return;
      }
    }
    
    await RunQueryAsync(query);
  }

  private void consoleNoDataFound()
  {
    Console.WriteLine("No data found");
  }

  protected virtual async Task RunQueryAsync(IQueryable<TEntity> query)
  {
    var totalIndex = 0;
    // Counted once up front and used only in log labels and the summary, so rows that change
    // during the run are not reflected.
    var total = await query.CountAsync();
    var startChange = DateTime.UtcNow;
    var countError = 0;
    var countSuccess = 0;

    // Keyset paging: each page takes rows whose Id is greater than the last one seen, ordered by
    // Id. Entities that stop matching after processing therefore do not shift later pages.
    // Example: BatchSize 100 over 250 rows loads 100, then 100, then 50, and the following empty
    // page ends the loop.
    Guid? lastId = null;
    while (true)
    {
      var batchQuery = query;
      if (lastId.HasValue)
      {
        batchQuery = batchQuery.Where(e => e.Id > lastId);
      }      
      batchQuery = batchQuery.OrderBy(e => e.Id);

      // BatchSize 0, which ReadNonNegativeIntArg allows, loads all remaining rows in one page. The
      // next pass filters past the last Id and finds none.
      var entities = CommonArgs.BatchSize <= 0 ? await batchQuery.ToListAsync() : await batchQuery.Take(CommonArgs.BatchSize).ToListAsync();

      if (entities.Count == 0)
      {
        break;
      }

      var currentBatchCount = 0;
      
      foreach (var entity in entities)
      {
        totalIndex++;
        // Set before processing, so a failing entity is still passed over and is not retried in
        // this run.
        lastId = entity.Id;

        try
        {
          LogIfFrequency(totalIndex, total, "Started...");
          await RunEntryAsync(entity);

          if (CommonArgs.SaveChangesStrategy == SaveChangesStrategies.OnEntry)
          {
            await DbContext.SaveChangesAsync();
          }
          
          // Under OnBatch success is deferred: the entry counts only once the batch commit
          // succeeds.
          if (CommonArgs.SaveChangesStrategy == SaveChangesStrategies.OnEntry || CommonArgs.SaveChangesStrategy == SaveChangesStrategies.DoNothing)
          {
            LogIfFrequency(totalIndex, total, "Succeeded!");
            countSuccess++;
          }
          else
          {
            LogIfFrequency(totalIndex, total, "Processed (not committed)!");
            currentBatchCount++;
          }
        }
        catch (Exception e)
        {
          countError++;
          if (CommonArgs.SaveChangesStrategy == SaveChangesStrategies.OnEntry)
          {
            // Only this entry's changes are unsaved: undo them, keeping the batch's other entities tracked.
            DbContext.ChangeTracker.UndoPendingChanges();
          }
          Console.WriteLine($"({totalIndex}/{total}) [ERROR] {e.Message}");
        }
      }
      
      // Commits the page's processed entries together. If SaveChangesAsync throws, all of them
      // count as errors and the tracker is cleared, so their changes are not carried into the next
      // page.
      if (CommonArgs.SaveChangesStrategy == SaveChangesStrategies.OnBatch)
      {
        // Example: after 200 entries with 100 pending, this reads "(101-200/250)".
        var batchLog = $"({totalIndex - currentBatchCount + 1}-{totalIndex}/{total})";
        
        try
        {
          Console.WriteLine(batchLog + " Starting commit...");
          await DbContext.SaveChangesAsync();
          countSuccess += currentBatchCount;
          Console.WriteLine(batchLog + " Committed!");

          batchLog = null;
        }
        catch (Exception e)
        {
          countError += currentBatchCount;
          DbContext.ChangeTracker.Clear();
          Console.WriteLine(batchLog + " [ERROR] " + e.Message);

          continue;
        }
      }
    }
    
    var elapsed = DateTime.UtcNow - startChange;
    Console.WriteLine();
    Console.WriteLine("Completed");
    // Counts every entity attempted, whether it succeeded or not.
    Console.WriteLine($"Processed: {totalIndex}");
    Console.WriteLine($"Total succeded: {countSuccess}");
    Console.WriteLine($"Errors: {countError}");
    Console.WriteLine($"Time elapsed: {elapsed:g}");

    LogFinished();
  }

  /// <summary>
  /// Called after the summary is printed; it does nothing by default.
  /// </summary>
  protected virtual void LogFinished()
  {
    
  }

  protected void LogIfFrequency(int index, int total, string log)
  {
    if (CommonArgs.LogFrequency <= 0) return;
    // Logging is off when LogFrequency is 0. Otherwise it logs every Nth index plus the last one:
    // with the default 5 and a total of 12, it logs 5, 10 and 12.
    if (index != total && index % CommonArgs.LogFrequency != 0) return;
    
    Console.WriteLine($"({index}/{total}) {log}");
  }

  protected virtual void ConsumeArgs(List<string> args)
  {
    for (var i = 0; i < args.Count; i++)
    {
      var arg = args[i];

      // The two built-in switches match case-sensitively and read a following value. Any other
      // token must match an AcceptedExtraArgs entry, ignoring case, or an ArgumentException stops
      // the command before the query runs.
      switch (arg)
      {
        case "--batchsize":
          CommonArgs.BatchSize = ReadNonNegativeIntArg(args, ref i, "--batchsize");
          continue;
        case "--logfrequency":
          CommonArgs.LogFrequency = ReadNonNegativeIntArg(args, ref i, "--logfrequency");
          continue;
      }

      var acceptedArg = AcceptedExtraArgs.FirstOrDefault(a => string.Equals(a.Argument, arg, StringComparison.OrdinalIgnoreCase));
      if (acceptedArg == null)
      {
        throw new ArgumentException("Unknown argument: " + arg);
      }
      
      if (acceptedArg.RequiresValue)
      {
        // A value-taking extra consumes the next token whatever it is. The argument is stored as
        // typed, not as registered.
        ExtraArgs.Add(new ExtraArgument(arg, ReadNextValue(args, ref i, arg)));
      }
      else
      {
        ExtraArgs.Add(new ExtraArgument(arg, null));
      }
    }
  }

  /// <summary>
  /// Zero passes, so "--batchsize 0" removes the page limit and "--logfrequency 0" turns progress
  /// logging off.
  /// </summary>
  protected static int ReadNonNegativeIntArg(List<string> args, ref int index, string argName)
  {
    var valueStr = ReadNextValue(args, ref index, argName);

    if (!int.TryParse(valueStr, out var value) || value < 0)
    {
      throw new ArgumentException("Invalid argument for " + argName);
    }
    
    return value;
  }

  /// <summary>
  /// Advances index past the value, so the caller's loop skips it. Throws when the flag is the last
  /// token.
  /// </summary>
  protected static string ReadNextValue(List<string> args, ref int index, string argName)
  {
    if (index + 1 >= args.Count) throw new ArgumentException("Invalid argument for " + argName);

    index++;
    return args[index];
  }

  protected class CommonArguments
  {
    /// <summary>
    /// Defaults: pages of 100, a log line every 5th entry, a commit per page and a prompt before
    /// running.
    /// </summary>
    public int BatchSize { get; set; } = 100;
    public int LogFrequency { get; set; } = 5;
    public SaveChangesStrategies SaveChangesStrategy { get; set; } = SaveChangesStrategies.OnBatch;
    public bool RequiresConfirmation { get; set; } = true;
  }

  protected class AcceptedExtraArgument
  {
    public string Argument { get; set; }
    public bool RequiresValue { get; set; } = false;
  }

  protected class ExtraArgument
  {
    public ExtraArgument(string argument, string value)
    {
      Argument = argument;
      Value = value;
    }
    
    public string Argument { get; set; }
    public string Value { get; set; }
  }

  protected enum SaveChangesStrategies
  {
    OnBatch = 1, OnEntry = 2, DoNothing = 3
  }
}
