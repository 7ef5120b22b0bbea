using DorisRuleEngine.DeathCertificate.Standard;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorisLocalDb;

/// <summary>
/// A certificate row: the flat certificate fields plus the local key and processing flags.
/// </summary>
public class DeathCertificateEntity : DeathCertificateFlat
{
    /// <summary>
    /// Static and shared by all instances and threads, so it counts blanked fields across every
    /// certificate converted in the process, and nothing shown resets it.
    /// </summary>
    public static int BlankedFieldCount = 0;

    /// <summary>
    /// The Primary Key of the table.  
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Internal_Id { get; set; }

    /// <summary>
    /// eg 8231 (the record identifier per supplier)
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Has pre-processor been run on this record
    /// </summary>
    public bool Preprocessed { get; set; }
    /// <summary>
    /// Has processor been run on this record
    /// </summary>
    public bool Processed { get; set; }
    /// <summary>
    /// Has this record had any changes made to it i.e. after pre-processor
    /// </summary>
    public bool Edited { get; set; }
    /// <summary>
    /// Indicates if there is some issues with text matching
    /// </summary>
    public bool TextMatchHasIssues { get; set; }

    /// <summary>
    /// Copies each DeathCertificateFlat property, turning empty or whitespace strings into null so
    /// blank text is stored as null. Example: a field holding "  " becomes null and adds 1 to
    /// BlankedFieldCount.
    /// </summary>
    public DeathCertificateEntity(DeathCertificateFlat dcf)
    {
        foreach (System.Reflection.PropertyInfo p in typeof(DeathCertificateFlat).GetProperties())
        {
            object? v = p.GetValue(dcf);
            if (v is string vAsString && string.IsNullOrWhiteSpace(vAsString))
            {
                v = null;
                BlankedFieldCount++;
            }
            p.SetValue(this, v);
        }
        // Runs after the copy, because it reads the match levels just copied.
        SetTextMatchHasIssuesField();
    }

    /// <summary>
    /// Sets the flag if any match level, Part2 included, contains NoMatch, FlexiMatch or
    /// MatchHasAdditionalWords; the check is a case-sensitive substring test and null levels are
    /// skipped.
    /// </summary>
    public void SetTextMatchHasIssuesField()
    {
        var matchPhrasesThatNeedExamination = new[] { "NoMatch", "FlexiMatch", "MatchHasAdditionalWords" };
        var dcExtraDetails = new[] { ProcessedCauseOfDeathMatchLevelA, ProcessedCauseOfDeathMatchLevelB,
            ProcessedCauseOfDeathMatchLevelC, ProcessedCauseOfDeathMatchLevelD,
            ProcessedCauseOfDeathMatchLevelE, ProcessedCauseOfDeathMatchLevelPart2 };
        // Reset first so a recheck after edits can clear the flag.
        TextMatchHasIssues = false;
        foreach(string? detail in dcExtraDetails)
        {
            if (detail != null && matchPhrasesThatNeedExamination.Any(detail.Contains))
            {
                TextMatchHasIssues = true;
                return;
            }
        }
    }

    /// <summary>
    /// Needed by Entity Framework to build rows when reading.
    /// </summary>
    public DeathCertificateEntity()
    {
    }
}
