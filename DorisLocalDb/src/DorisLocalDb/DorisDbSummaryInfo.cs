/*
 * Holds counters and settings about the work done on one database, namely text-to-code counts and
 * the language and ICD version used in each stage.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorisLocalDb;

public class DorisDbSummaryInfo
{
    /// <summary>
    /// Normally 0
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public int NoOfTextToCodePerformed { get; set; }
    public int NoOfTextToCodePerformedWithGoodMatch { get; set; }
    public int NoOfTextToCodePerformedWithNoMatch { get; set; }
    public int NoOfTextToCodePerformedWithOtherMatch { get; set; }
    public bool PreprocessingPerformed { get; set; }
    /// <summary>
    /// The string settings start as empty strings rather than null, so a new row can be saved
    /// without setting them.
    /// </summary>
    public string LanguageUsedInPreprocessing { get; set; } = "";
    public string LanguageUsedInProcessing { get; set; } = "";
    public string ICDVersionUsedUsedInPreprocessing { get; set; } = "";
    public string ICDVersionUsedInProcessing { get; set; } = "";
}
