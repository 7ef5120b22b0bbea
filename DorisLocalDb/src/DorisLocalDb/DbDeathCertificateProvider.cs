/*
 * Loads death certificates from CSV or JSON files into a local database file, runs the rule engine
 * over them in batches, and writes them out as CSV, Excel, JSON or an Anacod3 CSV. An import picks
 * an unused .dorisdb name and opens and migrates that database through OpenDorisDb. It then
 * converts records in parallel batches, adding codes from the text when the configured language is
 * supported, and bulk-inserts them with Ids numbered from 1 in file order. Finally it stores a
 * summary row and recomputes the counters in SetDbParameters. Process relies on those contiguous
 * Ids to select batches, and it overlaps processing one batch with writing the previous one
 * through two extra contexts. Process and every export require OpeningStatus to be DbOpen.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Utils;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;
using Newtonsoft.Json;
using DorisConfig;
using MiniExcelLibs;

/// <summary>
/// Class to load a Doris database in a local C# runtime.
/// </summary>
namespace DorisLocalDb
{
  public class DbDeathCertificateProvider
  {

    /// <summary>
    /// Null until OpenDorisDb succeeds. Every query and export goes through this context, and
    /// Process replaces it with a fresh one when it finishes.
    /// </summary>
    private DeathCertificateContext? _context;

    private IDorisConfig _dorisConfig;
    
    public bool DorisDbActivated => _context != null;

    public string? DorisDbFileName { get; set; }
    
    /// <summary>
    /// The folder defaults to the user's Documents folder until OpenDorisDb sets it from the opened
    /// file's path.
    /// </summary>
    public string DorisDbFullFileName => DorisDbFileName == null ? "Not Loaded" : Path.Combine(DorisDbFilesFolder!, DorisDbFileName);
    
    /// <summary>
    /// Drops the last eight characters, which is the length of ".dorisdb", so "deaths.dorisdb"
    /// gives "deaths".
    /// </summary>
    public string DorisDbFileNameWOExtension => DorisDbFileName == null ? "Not Loaded" : DorisDbFileName[..^8];

    public string DorisDbFilesFolder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    public OpeningStatusEnum OpeningStatus { get; set; }

    public ProcessingStatusEnum ProcessingStatus { get; set; }

    /// <summary>
    /// -1 means no import is running. The CSV and JSON imports set it back to -1 when they finish.
    /// </summary>
    public int RecordsInFileBeingImported = -1;

    /// <summary>
    /// Export progress counter: the CSV and JSON exports raise it per record, and the Excel and
    /// Anacod3 exports set it to Count once they finish.
    /// </summary>
    public int RecordsInFileBeingExported = 0;
    /// <summary>
    /// Stays -1 until SetDbParameters counts the certificates after an open, an import or a
    /// processing run.
    /// </summary>
    private int _count = -1;

    /// <summary>
    /// The CSV import raises it from parallel workers through Interlocked. The JSON import raises
    /// it on one thread and uses it as the next Id.
    /// </summary>
    private int _loadedCertificates = 0;

    public DbDeathCertificateProvider(IDorisConfig dorisConfig)
    {
      this._dorisConfig = dorisConfig;
    }
    
    public int LoadedCertificates => _loadedCertificates;

    public int Count => _count;

    /// <summary>
    /// Seeded from the database on open, reset to 0 by a forced Process, and raised by the size of
    /// each batch written back.
    /// </summary>
    private int _processedCertificates = 0;

    public int ProcessedCertificates => _processedCertificates;

    public bool ContainsCodedData
    {
      get { return _containsCodedData; }
      set { _containsCodedData = value; }
    }

    public bool ContainsTextualData => _containsTextualData;

    private bool? _preprocessingPerformed = null;

    public bool DataPreprocessed
    {
      get
      {
        // Read lazily from the summary row and cached; OpenDorisDb clears the cache. With no open
        // database or no summary row it returns false without caching, so a summary saved later by
        // an import is still picked up.
        if (_preprocessingPerformed == null)
        {
          if (_context == null)
          {
            return false;
          }
          if (!_context.DbSummaryInfos.Any())
          {
            return false;
          }
          else
          {
            _preprocessingPerformed = _context.DbSummaryInfos.First().PreprocessingPerformed;
          }
        }
        return _preprocessingPerformed.Value;
      }
    }

    /// <summary>
    /// Loaded with AsNoTracking, so changes made to this object are not saved by SaveChangesAsync.
    /// </summary>
    public DorisDbSummaryInfo? DbSummaryInfo { get; set; }

    private int _rejects = 0;
    public int Rejects => _rejects;

    private int _errors = 0;
    public int Errors => _errors;

    private int _warnings = 0;
    public int Warnings => _warnings;
    
    private bool _containsCodedData = false;
    private bool _containsTextualData = false;

    public async Task SaveChangesAsync()
    {
      if (this._context != null)
      {
        await _context!.SaveChangesAsync();
      }
    }

    public IQueryable<DeathCertificateEntity> GetDeathCertificateEntities()
    {
      if (DorisDbActivated)
      {
        // Ordered by Id, so callers see the file order. With no database open, an empty in-memory
        // query is returned instead of null.
        return _context.DeathCertificates.OrderBy(dc => dc.Id);
      }
      return Enumerable.Empty<DeathCertificateEntity>().AsQueryable();
    }
    
    public async Task OpenDorisDb(string dorisDbFileName, OpeningStatusEnum statusAfterOpen = OpeningStatusEnum.DbOpen)
    {
      FileInfo fi = new FileInfo(dorisDbFileName);
      if (fi.DirectoryName == null)
      {
        throw new ArgumentException("DorisDb file does not exist");
      }
      
      // Folder, name and status are assigned before the already-open check, so they change even
      // when the early return is taken.
      DorisDbFilesFolder = fi.DirectoryName;
      DorisDbFileName = fi.Name;
      OpeningStatus = statusAfterOpen;
      
      // Reopening the same file keeps the current context and does not refresh the counters.
      if (this._context != null && this._context.DorisDbFilesFolder == this.DorisDbFilesFolder
                                && this._context.DbFileName == DorisDbFileName)
      {
        return; // already opened
      }

      // A separate short-lived context applies pending EF Core migrations, which creates the
      // database file when it does not exist yet.
      DeathCertificateContext migrationContext = new DeathCertificateContext(DorisDbFilesFolder, dorisDbFileName);
      try
      {
        migrationContext.Database.Migrate();
      }
      catch (Exception e)
      {
        migrationContext.Dispose();
        throw new InvalidOperationException("Error opening DorisDb", e);
      }
      migrationContext.Dispose();
      // The previous context is disposed only after the migration succeeded, so a failed migration
      // throws above and leaves the old database open.
      this._context?.Dispose();
      this._context = new DeathCertificateContext(DorisDbFilesFolder, DorisDbFileName);
      // The processed count must be read before SetDbParameters, because it chooses
      // ProcessingStatus by comparing Count against this value.
      _processedCertificates = _context.DeathCertificates.Count(dce => dce.Processed);
      _preprocessingPerformed = null;
      SetDbParameters(statusAfterOpen);
    }

    /// <summary>
    /// Recomputes every database-wide counter with separate queries over _context, so _context must
    /// already be set.
    /// </summary>
    private void SetDbParameters(OpeningStatusEnum statusAfterOpen = OpeningStatusEnum.DbOpen)
    {
      _containsCodedData = _context.DeathCertificates.Any(c =>
        !string.IsNullOrEmpty(c.CauseOfDeathCodeA)
        || !string.IsNullOrEmpty(c.CauseOfDeathCodeB)
        || !string.IsNullOrEmpty(c.CauseOfDeathURIA)
        || !string.IsNullOrEmpty(c.CauseOfDeathURIB));
      _containsTextualData = _context.DeathCertificates.Any(c =>
        !string.IsNullOrEmpty(c.CauseOfDeathTextA)
        || !string.IsNullOrEmpty(c.CauseOfDeathTextB));
      _count = _context.DeathCertificates.Count();
      // Reject is stored as text. Only a value that lowercases to "true" is counted.
      _rejects = _context.DeathCertificates.Count(dce => dce.Reject.ToLower() == "true");
      _errors = _context.DeathCertificates.Count(dce => !string.IsNullOrWhiteSpace(dce.Errors));
      _warnings = _context.DeathCertificates.Count(dce => !string.IsNullOrWhiteSpace(dce.Warnings));

      DbSummaryInfo = _context.DbSummaryInfos.AsNoTracking().FirstOrDefault();
      
      if (_count >= 0)
      {
        OpeningStatus = statusAfterOpen;
      }
      // An empty database has 0 of 0 processed and is therefore reported as Processed. With 2500
      // rows and 1000 processed, the last branch gives PartiallyProcessed.
      if (_count == _processedCertificates)
      {
        ProcessingStatus = ProcessingStatusEnum.Processed;
        return;
      }
      if (_processedCertificates == 0)
      {
        ProcessingStatus = ProcessingStatusEnum.UnProcessed;
        return;
      }
      if (_processedCertificates < _count)
      {
        ProcessingStatus = ProcessingStatusEnum.PartiallyProcessed;
        return;
      }
    }

    public async Task ImportFromCSVAsync(string csvFileName, string delimeter, string? nameToBeUsed = null)
    {
      // Counters and text-to-code statistics are reset so that the summary saved at the end covers
      // only this file.
      _loadedCertificates = 0;
      _dorisConfig.TextToCodeConverter.ResetStatistics();
      var dorisdbFileName = BuildDorisDbFileName(csvFileName, nameToBeUsed);
      
      var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
      {
        HasHeaderRecord = true,
        Delimiter = delimeter,
        MissingFieldFound = null
      };
      
      OpeningStatus = OpeningStatusEnum.ImportingIntoDb;
      
      // reads the file and counts the rows to import
      int cnt = 0;
      // Counts non-blank lines, header line included, so a header plus 2500 rows gives 2501. An
      // empty file gives 0.
      using (TextReader tr = File.OpenText(csvFileName))
      {
        do
        {
          String? line = tr.ReadLine();
          if (!string.IsNullOrWhiteSpace(line))
          {
            cnt++;
          }
        } while (tr.Peek() != -1);
      }

      RecordsInFileBeingImported = cnt;
      
      // to measure the speed of both processing and writing
      Stopwatch swProcess = new Stopwatch();
      Stopwatch swReadWrite = new Stopwatch();
      swReadWrite.Start();
      
      // opens the file to be processed
      int pieceSize = 1000;
      
      
      using (TextReader reader = File.OpenText(csvFileName))
      using (var csv = new CsvReader(reader, csvConfig, false))
      {
        // CsvHelper needs a Read before ReadHeader. The first row is consumed as the header, and
        // its column names are passed to FromCSV for every row.
        await csv.ReadAsync()
          .ConfigureAwait(false);
        csv.ReadHeader();
        List<string> headers = DeathCertificateFlat.GetCSVHeaders(csv);
        
        // Opening with ImportingIntoDb keeps OpeningStatus away from DbOpen, so Process and the
        // exports refuse to run until the import ends.
        await OpenDorisDb(dorisdbFileName, OpeningStatusEnum.ImportingIntoDb)
          .ConfigureAwait(false);
        List<DeathCertificateFlat> flats = new List<DeathCertificateFlat>(pieceSize);
        // A ConcurrentBag because PreprocessOneBatch adds to it from several threads. Order inside
        // it does not matter, since each entity carries its own Id.
        var entities = new ConcurrentBag<DeathCertificateEntity>();
        // The 1-based number of the data row being read.
        int i = 1;

        while (await csv.ReadAsync()
                 .ConfigureAwait(false))
        {
          DeathCertificateFlat flat = DeathCertificateFlat.FromCSV(csv, headers);

          
          flats.Add(flat);
          // Every 1000th row flushes a full batch. Its first Id is i-1000+1, so rows 1..1000 get
          // Ids 1..1000 and the next batch starts at 1001.
          if (i % pieceSize == 0)
          {
            // swProcess times only the preprocessing, and swReadWrite times the reading and
            // inserting around it.
            swReadWrite.Stop();
            // uses parallel for to increase conversion speed, 
            swProcess.Start();
            PreprocessOneBatch(flats, entities,i-flats.Count+1);
            swProcess.Stop();
            swReadWrite.Start();
            flats.Clear();
            
            // bulk insert
            await _context.BulkInsertAsync(entities.ToList()).ConfigureAwait(false);
            entities.Clear();
          }
          i++;
        }
        swReadWrite.Stop();
        swProcess.Start();
        // After the loop, i is one past the last row. With 2500 rows, i is 2501, 500 flats remain
        // and their Ids start at 2001. When the row count is a multiple of 1000, this batch is
        // empty.
        PreprocessOneBatch(flats, entities,i - flats.Count);
        swProcess.Stop();
        swReadWrite.Start();
        // handle remaining records
        await _context.BulkInsertAsync(entities).ConfigureAwait(false);
      }
      
      // final speed calculations
      swReadWrite.Stop();
      var conversionSpeed = swProcess.ElapsedMilliseconds;
      var importSpeed = swReadWrite.ElapsedMilliseconds;
      
      // The summary is written only if the database has none. The counters are then recomputed,
      // and OpeningStatus goes back to DbOpen.
      await SaveDorisDbInfoAsync().ConfigureAwait(false);
      SetDbParameters(OpeningStatusEnum.DbOpen);
      RecordsInFileBeingImported = -1;
    }

    /// <summary>
    /// Converts one batch in parallel. When the configured ICD language is supported, each row is
    /// turned into a standard certificate, gets codes added from its text, and has its processed
    /// parts and output fields copied back before it becomes an entity. Ids are startIndex+j, so
    /// they do not depend on which thread finishes first.
    /// </summary>
    private void PreprocessOneBatch(List<DeathCertificateFlat> flats, ConcurrentBag<DeathCertificateEntity> entities, int startIndex)
    {
      Parallel.For(0, flats.Count, (j) =>
      {
        if (_dorisConfig.IsSupportedICDLanguage)
        {
          var dc = DeathCertificateFlat.FromDeathCertificateFlat(flats[j],
            _dorisConfig.TheDorisEngine.EngineSupport, false, false, false);
          _dorisConfig.TextToCodeConverter.AddCodeUsingTextualFields(dc, _dorisConfig.TheLanguage);
          flats[j].UpdateProcessedPart1andPart2(dc);
          flats[j].CopyOutputFieldsFrom(dc);
        }
        DeathCertificateEntity entity = new DeathCertificateEntity(flats[j]);
        entity.Id = startIndex + j;
        if (_dorisConfig.IsSupportedICDLanguage)
        {
          entity.Preprocessed = true;
        }
        entities.Add(entity);
        // Interlocked because the loop body runs on several threads at once.
        Interlocked.Increment(ref this._loadedCertificates);
      });
    }

    /// <summary>
    /// Only the first call for a database writes a row. Its counts come from the converter
    /// statistics that the import reset at its start.
    /// </summary>
    private async Task SaveDorisDbInfoAsync()
    {
      if (!_context.DbSummaryInfos.Any())
      {
        DorisDbSummaryInfo info = new DorisDbSummaryInfo()
        {
          NoOfTextToCodePerformed = _dorisConfig.TextToCodeConverter.NoOfTextToCodePerformed,
          NoOfTextToCodePerformedWithGoodMatch =
            _dorisConfig.TextToCodeConverter.NoOfTextToCodePerformedWithGoodMatch,
          NoOfTextToCodePerformedWithNoMatch = _dorisConfig.TextToCodeConverter.NoOfTextToCodePerformedWithNoMatch,
          NoOfTextToCodePerformedWithOtherMatch =
            _dorisConfig.TextToCodeConverter.NoOfTextToCodePerformedWithOtherMatch,
        };
        info.PreprocessingPerformed = _dorisConfig.IsSupportedICDLanguage;
        // The language is kept either way: the dataset information names it when the textual
        // fields could not be coded in it.
        info.LanguageUsedInPreprocessing = _dorisConfig.TheLanguage.LanguageCode;
        if (info.PreprocessingPerformed == true)
        {
          // The ICD version is recorded only when preprocessing actually ran.
          info.ICDVersionUsedUsedInPreprocessing = _dorisConfig.ICDVersion;
        }
        
        this._context.DbSummaryInfos.Add(info);
        await _context.SaveChangesAsync();
      }
    }

    /// <summary>
    /// Parses the whole stream into memory just to count the top-level elements. Throws
    /// ArgumentException when the root is not an array.
    /// </summary>
    public static int CountJsonArrayElements(Stream stream)
    {
      using (JsonDocument doc = JsonDocument.Parse(stream))
      {
        JsonElement root = doc.RootElement;
        if (root.ValueKind == JsonValueKind.Array)
        {
          int count = 0;
          foreach (JsonElement element in root.EnumerateArray())
          {
            count++;
          }
          return count;
        }
        else
        {
          throw new ArgumentException("The provided JSON is not an array.");
        }
      }
    }
    
    public async Task ImportFromJsonAsync(string jsonFileName, string? nameToBeUsed = null)
    {
      _loadedCertificates = 0;
      _dorisConfig.TextToCodeConverter.ResetStatistics();
      var dorisdbFileName = BuildDorisDbFileName(jsonFileName, nameToBeUsed);
      DeathCertificateStandard? dc;

      using (FileStream stream = File.OpenRead(jsonFileName))
      {
        // The counting stream is closed before the file is opened again for the real read.
        RecordsInFileBeingImported = CountJsonArrayElements(stream);
      }

      var serializer = new Newtonsoft.Json.JsonSerializer
      {
        Formatting = Formatting.Indented,
      };
      
      using (StreamReader sr = new StreamReader(jsonFileName))
      using (JsonReader reader = new JsonTextReader(sr))
      {
        await OpenDorisDb(dorisdbFileName);
        // Switched right after opening so that Process and the exports refuse to run during the
        // import.
        OpeningStatus = OpeningStatusEnum.ImportingIntoDb;
        List<DeathCertificateEntity> entities = new List<DeathCertificateEntity>(10000);
        while (await reader.ReadAsync())
        {
          // Deserialize consumes the whole object up to its EndObject, so objects nested inside a
          // certificate are never seen here as separate certificates.
          if (reader.TokenType == JsonToken.StartObject)
          {
            dc = serializer.Deserialize<DeathCertificateStandard>(reader);
            if (dc != null)
            {
              var dcFlat = DeathCertificateFlat.ToDeathCertificateFlat(dc);
              
              // Codes found from the text are merged into the flat record only through
              // UpdateProcessedPart1andPart2.
              if (_dorisConfig.IsSupportedICDLanguage)
              {
                var dcStd = DeathCertificateFlat.FromDeathCertificateFlat(dcFlat,
                  _dorisConfig.TheDorisEngine.EngineSupport,false, false, true);
                _dorisConfig.TextToCodeConverter.AddCodeUsingTextualFields(dcStd, _dorisConfig.TheLanguage);
                dcFlat.UpdateProcessedPart1andPart2(dcStd);
              }
              
              var dbDc = new DeathCertificateEntity(dcFlat);
              // Numbered from 1 in file order, as the CSV import does, so Process finds them by Id.
              dbDc.Id = ++_loadedCertificates;
              if (_dorisConfig.IsSupportedICDLanguage)
              {
                dbDc.Preprocessed = true;
              }
              entities.Add(dbDc);
            }
          }
          // Checked after every token. When the loaded count is a multiple of 10000, the pending
          // entities are inserted; after the 10000th certificate, for example, all 10000 go in and
          // the list is cleared.
          if (LoadedCertificates % 10000 == 0)
          {
            await _context.BulkInsertAsync(entities);
            entities.Clear();
          }
        }
        // Inserts whatever is left after the last full group of 10000.
        await _context.BulkInsertAsync(entities);
      }
      await SaveDorisDbInfoAsync().ConfigureAwait(false);
      SetDbParameters(OpeningStatusEnum.DbOpen);
      RecordsInFileBeingImported = -1;
    }

    /// <summary>
    /// a DorisDbFilename is created from the Csv/JsonFilename by
    /// using the default folder from the configuration
    /// or by using the folder part from the csv/jsonFilename
    /// and by replacing the csv/json extension by dorisdb
    /// </summary>
    /// <param name="csvOrJsonfileName"></param>
    /// <returns></returns>
    public string BuildDorisDbFileName(string csvOrJsonfileName, string? nameToBeUsed)
    {
      // Every occurrence of the extension in the name is replaced, so "deaths.csv" becomes
      // "deaths.dorisdb". With nameToBeUsed "run1", the name is "run1.dorisdb". The folder is
      // always DefaultDatasetFolder from the configuration.
      FileInfo fi = new FileInfo(csvOrJsonfileName);
      var dbFileName = nameToBeUsed == null
        ? fi.Name.Replace(fi.Extension, ".dorisdb")
        : nameToBeUsed + ".dorisdb";
        
      return GetUnusedFileName(Path.Combine(_dorisConfig.DefaultDatasetFolder, dbFileName));
    }
    
    /// <summary>
    /// Returns fileName unchanged when no such file exists. Otherwise it tries new names until one
    /// is free.
    /// </summary>
    public static string GetUnusedFileName(string fileName)
    {
      FileInfo fi = new FileInfo(fileName);
      var extension = fi.Extension;
      if (fi.Exists)
      {
        while (fi.Exists)
        {
          // check if the file already contains a number in the form _N
          // if so, increment N
          // else append _2
          Match match = Regex.Match(fi.Name, "_([0-9]+)");
          if (match.Success)
          {
            try
            {
              var fileNumber = Convert.ToInt32(match.Groups[1].Value);
              fileName = Path.Combine(fi.DirectoryName!, fi.Name.Replace(Regex.Match(fi.Name, "_[0-9]+").Value, $"_{fileNumber + 1}"));
            }
            catch
            {
              // A number too large for Int32 makes Convert throw. The name then gets a GUID
              // inserted before the extension instead.
              fileName = Path.Combine(fi.DirectoryName!, fi.Name.Replace(extension, $"_{Guid.NewGuid()}{extension}"));
            }
          }
          else
          {
            fileName = Path.Combine(fi.DirectoryName!, fi.Name.Replace(extension, "_2" + extension));
          }
          fi = new FileInfo(fileName);
        }
      }
      return fileName;
    }

    public void Process(bool forceReprocess)
    {
      if (OpeningStatus != OpeningStatusEnum.DbOpen)
      {
        throw new InvalidOperationException("Cannot process when Database is not open");
      }
      
      int pieceSize = 1000;

      if (DorisDbActivated)
      {
        if (forceReprocess)
        {
          // On a forced run the counter restarts, so progress climbs from 0 across the full set.
          _processedCertificates = 0;
        }
        ProcessingStatus = ProcessingStatusEnum.Processing;
        // Ceiling division: 2500 certificates give 2 + 1 = 3 batches.
        int pieces = _count / pieceSize + ((_count % pieceSize) > 0 ? 1 : 0);
        using DeathCertificateContext readContext =
          new DeathCertificateContext(DorisDbFilesFolder!, _context.DbFileName);
        using DeathCertificateContext writeContext =
          new DeathCertificateContext(DorisDbFilesFolder!, _context.DbFileName);
        // Batch 0 covers Ids 1..1000. It is processed before the loop, so every loop round has a
        // previous batch to write.
        List<DeathCertificateEntity>? dcesPrev = ProcessOneBatch(forceReprocess, readContext, 0, pieceSize);

        List<DeathCertificateEntity>? dces = dcesPrev;
        
        for (int i = 1; i < pieces; i++)
        {
          int skip = i * pieceSize;
          // The lambda captures the variable dcesPrev, not its value. It is reassigned only after
          // processPreviousBatch.Wait, so the write task always sees the batch it was started for.
          Task processPreviousBatch = Task.Run(() =>
          {
            writeContext.BulkUpdate(dcesPrev);

            Interlocked.Add(ref _processedCertificates, dcesPrev.Count);
          });
          
          Task<List<DeathCertificateEntity>> processNewBatch = Task.Run(() =>
          {
            return ProcessOneBatch(forceReprocess, readContext, skip, pieceSize);
          });
          // Both tasks are waited on each round, so at most one read and one write run at the same
          // time.
          processNewBatch.Wait();
          dces = processNewBatch.Result;
          
          // first save the previous batch 
          // and update progress counter
          processPreviousBatch.Wait();
          dcesPrev = dces;
        }
        
        // save the last batch
        if (dces != null)
        {
          // With a single batch the loop never runs, and dces is still batch 0, which is written
          // here.
          writeContext.BulkUpdate(dces);
          Interlocked.Add(ref _processedCertificates, dces.Count);
        }
        
        ProcessingStatus = ProcessingStatusEnum.Processed;
        
        // update in DB to indicate that this dorisdb file has been processed
        var info = _context.DbSummaryInfos.First();
        info.ICDVersionUsedInProcessing = _dorisConfig.ICDVersion;
        info.LanguageUsedInProcessing = _dorisConfig.TheLanguage.LanguageCode;
        _context.SaveChanges();
        
        // Reload the Db context to ensure we are not using this old Db context
        _context.Dispose();
        this._context = new DeathCertificateContext(DorisDbFilesFolder!, _context.DbFileName);
        SetDbParameters(OpeningStatusEnum.DbOpen);
      }
    }

    /// <summary>
    /// Selects the Id range (skip, skip+take]; skip 1000 and take 1000 give Ids 1001..2000. This
    /// relies on Ids running contiguously from 1, as the imports number them. Without force, only
    /// unprocessed or edited certificates in the range are taken, so a batch can be short or empty.
    /// </summary>
    private List<DeathCertificateEntity> ProcessOneBatch(bool forceReprocess, DeathCertificateContext context, int skip,
      int take)
    {
      List<DeathCertificateEntity> dces;
      if (forceReprocess)
      {
        // Select where Id goes from skip to skip+pieceSize
        dces = context.DeathCertificates
          .Where(dce => dce.Id > skip && dce.Id <= (skip + take))
          .AsNoTracking()
          .ToList();
      }
      else
      {
        // Select where Id goes from skip to skip+pieceSize
        // and dce.Processed == false
        dces = context.DeathCertificates
          .Where(dce => (dce.Processed == false || dce.Edited == true) && dce.Id > skip && dce.Id <= (skip + take))
          .AsNoTracking()
          .ToList();
      }

      // The shared engine converts and compiles each certificate concurrently. Each one is then
      // marked processed and has its edit flag cleared, and BulkUpdate on the write context stores
      // the changes, since these entities are not tracked.
      Parallel.For(0, dces.Count, (j) =>
      {
        DeathCertificateStandard dcs = DeathCertificateFlat.FromDeathCertificateFlat(dces[j],
          _dorisConfig.TheDorisEngine.EngineSupport, true, false, false);
        _dorisConfig.TheDorisEngine.Compile(dcs, true, false, true, null, true);
        dces[j].CopyOutputFieldsFrom(dcs);
        dces[j].Processed = true;
        dces[j].Edited = false;
      });
      return dces;
    }

    public async Task<string> ExportToCsv(string folderName, string fileNameWOExtension)
    {
      if (OpeningStatus != OpeningStatusEnum.DbOpen)
      {
        throw new InvalidOperationException("Cannot export when Database is not open");
      }
      var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
      {
        HasHeaderRecord = true,
        Delimiter = ",",
        MissingFieldFound = null
      };
      var fullFileName = Path.Combine(folderName, fileNameWOExtension +".csv");
      RecordsInFileBeingExported = 0;
      // An unused name is chosen so that an existing export is never overwritten.
      fullFileName = GetUnusedFileName(fullFileName);
      using (var writer = new StreamWriter(fullFileName))
      {
        using (var csv = new CsvWriter(writer, configuration: csvConfig, leaveOpen: false))
        {
          
          // write header
          csv.WriteHeader<DeathCertificateFlat>();
          await csv.NextRecordAsync();
          
          int skip = 0;
          int take = 1000;
          // consume all the death certificates in small bites to reduce the memory consumption
          var res = _context
            .DeathCertificates
            .OrderBy(dc => dc.Id)
            .Skip(skip)
            .Take(take);
          List<DeathCertificateEntity> oneBite = res.ToList();
          while (oneBite.Count > 0)
          {
            await csv.WriteRecordsAsync<DeathCertificateFlat>(oneBite);
            RecordsInFileBeingExported += oneBite.Count;
            skip += take;
            oneBite = _context
              .DeathCertificates
              .OrderBy(dc => dc.Id)
              .Skip(skip)
              .Take(take)
              .ToList();
          }
        }
      }
      return fullFileName;
    }
    
    public async Task<string> ExportToExcel(string folderName, string fileNameWOExtension)
    {
      // The counter is reset before the status check, so a refused export still zeroes it.
      RecordsInFileBeingExported = 0;
      if (OpeningStatus != OpeningStatusEnum.DbOpen)
      {
        throw new InvalidOperationException("Cannot export when Database is not open");
      }
      var fullFileName = Path.Combine(folderName, fileNameWOExtension +".xlsx");
      fullFileName = GetUnusedFileName(fullFileName);

      // The whole query is handed to MiniExcel, with one row of GetAllFields per certificate. The
      // counter jumps to Count only after the save completes.
      await MiniExcel.SaveAsAsync(fullFileName, this._context.DeathCertificates
        .Select(c=>c.GetAllFields()));
      
      RecordsInFileBeingExported = this.Count;
      return fullFileName;
    }

    public string ExportToJson(string folderName, string fileNameWOExtension)
    {
      if (OpeningStatus != OpeningStatusEnum.DbOpen)
      {
        throw new InvalidOperationException("Cannot export when Database is not open");
      }

      
      string fullFileName = Path.Combine(folderName, fileNameWOExtension +".json");
      fullFileName = GetUnusedFileName(fullFileName);
      
      var serializer = new Newtonsoft.Json.JsonSerializer();
      serializer.Formatting = Formatting.Indented;
      RecordsInFileBeingExported = 0;
      using (FileStream fs = File.Open(fullFileName, FileMode.Create))
      using (StreamWriter sw = new StreamWriter(fs))
      using (JsonTextWriter writer = new JsonTextWriter(sw))
      {
        // Writes a single top-level array, the shape that ImportFromJsonAsync and
        // CountJsonArrayElements expect.
        writer.WriteStartArray();
        foreach (var dce in _context.DeathCertificates.OrderBy(dc => dc.Id))
        {
          // Each entity is converted to the standard certificate form before it is serialized, one
          // at a time in Id order.
          var dcs =
            DeathCertificateFlat.FromDeathCertificateFlat(dce, 
              _dorisConfig.TheDorisEngine.EngineSupport, false, true, true);
          serializer.Serialize(writer, dcs);
          RecordsInFileBeingExported ++;
        }
        writer.WriteEndArray();
      }
      
      return fullFileName;
    }
    
    public string ExportToAnacod(string folderName, string fileNameWOExtension)
    {
      if (OpeningStatus != OpeningStatusEnum.DbOpen)
      {
        throw new InvalidOperationException("Cannot export when Database is not open");
      }

      string fullFileName = Path.Combine(folderName, fileNameWOExtension +".csv");
      fullFileName = GetUnusedFileName(fullFileName);
      
      RecordsInFileBeingExported = 0;

      // Anacod3 is initialised before any record is added. The file is written only once, after
      // all records are added.
      Anacod3.Init();

      foreach (var dce in _context.DeathCertificates.OrderBy(dc => dc.Id))
      {
        var dcs =
          DeathCertificateFlat.FromDeathCertificateFlat(dce, 
            _dorisConfig.TheDorisEngine.EngineSupport, false, true, true);
        // A certificate contributes its computed underlying-cause code only when that code exists,
        // is non-empty and is not rejected. Rejected certificates and certificates without a code
        // get the "MH2Y" code instead.
        if (dcs != null && dcs.UCComputed != null && dcs.UCComputed.UC!=null
            && dcs.UCComputed.UC.Code != null && dcs.UCComputed.UC.Code!="")
        {
          if (dcs.UCComputed.Reject.Value != true)
          {
            // AnaCoD does not support duplication
            Anacod3.AddRecord(dcs.UCComputed.UC.Code, dcs.AdministrativeData.Sex, dcs.AdministrativeData.EstimatedAge);
          }
          else
          {
            // Use missing data code value
            Anacod3.AddRecord("MH2Y", dcs.AdministrativeData.Sex, dcs.AdministrativeData.EstimatedAge);
          }
        }
        else
        {
          if (dcs!=null)
          {
            // Use missing data code value
            Anacod3.AddRecord("MH2Y", dcs.AdministrativeData.Sex, dcs.AdministrativeData.EstimatedAge);
          }
          // else do not add record
        }
      }

      Anacod3.ToCsv(fullFileName, ",");
      
      // Progress is set to Count even though certificates whose conversion returns null add no
      // record.
      RecordsInFileBeingExported = Count;

      return fullFileName;
    }
  }
}
