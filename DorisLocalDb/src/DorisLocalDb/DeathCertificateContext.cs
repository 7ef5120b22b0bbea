/*
 * Defines the Entity Framework Core context for a SQLite database file that holds
 * death-certificate records and summary rows. The constructors only record a folder and a file
 * name, and OnConfiguring joins them into the connection string when the context is first used, so
 * both must be set by then. OnModelCreating stores the entity's ExtraFields dictionary as a single
 * JSON text column and gives many certificate columns an index of their own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Collections.Generic;
using System.Text.Json;

namespace DorisLocalDb;
public class DeathCertificateContext : DbContext
{
    /// <summary>
    /// Table of certificate rows; their key is Internal_Id, while Id is only an indexed column.
    /// </summary>
    public DbSet<DeathCertificateEntity> DeathCertificates { get; set; }
    public DbSet<DorisDbSummaryInfo> DbSummaryInfos { get; set; }

    /// <summary>
    /// Folder the DB file will be place in
    /// </summary>
    public string DorisDbFilesFolder { get; set; }
    /// <summary>
    /// Name of the Db file (excluding path name)
    /// </summary>
    public string DbFileName { get; set; }

    /// <summary>
    /// Takes options as well as the file location, but OnConfiguring still calls UseSqlite with the
    /// file built from these two values.
    /// </summary>
    public DeathCertificateContext(DbContextOptions<DeathCertificateContext> options, string dbFilesFolder, string fileName) : base(options)
    {
        DbFileName = fileName;
        DorisDbFilesFolder = dbFilesFolder;
    }

    /// <summary>
    /// With no options passed, OnConfiguring is what sets the SQLite provider for this context.
    /// </summary>
    public DeathCertificateContext(string dbFilesFolder, string fileName)
    {
        DbFileName = fileName;
        DorisDbFilesFolder = dbFilesFolder;
    }

    /// <summary>
    /// Default Contructor which creates a default Db file in the system Temporary folder
    /// </summary>
    public DeathCertificateContext()
    {
        DbFileName = "DorisScaffold.db";
        DorisDbFilesFolder = Path.GetTempPath();
    }

    /// <summary>
    /// ExtraFields is saved as JSON text and read back as a new Dictionary&lt;string, string&gt;,
    /// and each HasIndex call below covers one column.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<DeathCertificateEntity>()
            .Property(p => p.ExtraFields)
            .HasConversion(
                v => JsonSerializer.Serialize(v, new JsonSerializerOptions()),
                v => JsonSerializer.Deserialize<Dictionary<string, string>>(v, new JsonSerializerOptions()),
                // Compared and snapshotted by content, so an entry added or changed in place is saved.
                new ValueComparer<Dictionary<string, string>>(
                    (a, b) => a == null ? b == null : b != null && a.Count == b.Count && !a.Except(b).Any(),
                    v => v == null ? 0 : v.Count,
                    v => v == null ? null : new Dictionary<string, string>(v)));

        // None of these indexes is marked unique, so two rows may share an Id or any other indexed
        // value. Each index speeds filtering on its column, but every insert and update must also
        // maintain it.
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Id);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Processed);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Edited);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.EstimatedAge);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Sex);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.TextMatchHasIssues);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodeA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodeB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodeC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodeD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodePart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CertificateKey);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextPart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodeA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodeB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodeC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodeD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodePart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathTextA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathTextB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathTextC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathTextD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitleA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitleB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitleC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitleD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitlePart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelPart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Errors);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Warnings);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Reject);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Report);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Path.Combine adds a separator only when the folder lacks one, so the temporary folder
        // path from the default constructor works as it is.
        var dbFile = Path.Combine(DorisDbFilesFolder, DbFileName);

        // Pooling=false turns off pooling in Microsoft.Data.Sqlite, so closing a connection also
        // closes the file instead of holding it open in a pool.
        optionsBuilder.UseSqlite($"Filename={dbFile};Pooling=false");
    }
}
