/*
 * Creates the first SQLite schema for DeathCertificateContext: a table of processing settings and
 * counters, a wide table with one row per death certificate, and a set of single-column indexes on
 * the certificate table. EF Core runs Up when the database is migrated and records this
 * migration's identifier, so a database that has already applied it will not run it again. The
 * certificate table must exist before its indexes, because each CreateIndex call names it. None of
 * the indexes is unique, so they speed up lookups, filters and sorting but never reject duplicate
 * values.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DorisLocalDb.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DeathCertificateContext))]
    [Migration("20240429141518_v1")]
    public partial class v1 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each DbSummaryInfos row is keyed by Id. The Sqlite:Autoincrement annotation adds
            // SQLite's AUTOINCREMENT, so the ids of deleted rows are not handed out again. Every
            // other column is NOT NULL, so saving a row with any of the four strings left null
            // fails. PreprocessingPerformed is a bool stored as INTEGER 0 or 1. The total and the
            // three match counters are separate columns and the schema does not tie them together,
            // so any sum between them depends on the code that writes them.
            migrationBuilder.CreateTable(
                name: "DbSummaryInfos",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ICDVersionUsedInProcessing = table.Column<string>(type: "TEXT", nullable: false),
                    ICDVersionUsedUsedInPreprocessing = table.Column<string>(type: "TEXT", nullable: false),
                    LanguageUsedInPreprocessing = table.Column<string>(type: "TEXT", nullable: false),
                    LanguageUsedInProcessing = table.Column<string>(type: "TEXT", nullable: false),
                    NoOfTextToCodePerformed = table.Column<int>(type: "INTEGER", nullable: false),
                    NoOfTextToCodePerformedWithGoodMatch = table.Column<int>(type: "INTEGER", nullable: false),
                    NoOfTextToCodePerformedWithNoMatch = table.Column<int>(type: "INTEGER", nullable: false),
                    NoOfTextToCodePerformedWithOtherMatch = table.Column<int>(type: "INTEGER", nullable: false),
                    PreprocessingPerformed = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_DbSummaryInfos", x => x.Id));

            // Rows are keyed by Internal_Id, which SQLite assigns through AUTOINCREMENT. Id is a
            // separate required integer with no default and no unique constraint, so several rows
            // may share one Id. Most columns come in sets with the suffixes A to E and Part2: one
            // set for the certificate as entered and one with a Processed prefix. The Interval set
            // has no Part2. Edited, Preprocessed, Processed and TextMatchHasIssues are required
            // bools stored as 0 or 1. Every column besides these four, Internal_Id and Id is
            // nullable TEXT, dates and ages included, so SQLite compares their values as text.
            migrationBuilder.CreateTable(
                name: "DeathCertificates",
                columns: table => new
                {
                    Internal_Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AutopsyFindings = table.Column<string>(type: "TEXT", nullable: true),
                    AutopsyWasRequested = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeA = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeB = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeC = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeD = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeE = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodePart2 = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextA = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextB = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextC = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextD = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextE = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathURIA = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathURIB = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathURIC = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathURID = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathURIE = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathURIPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    CertificateKey = table.Column<string>(type: "TEXT", nullable: true),
                    ClusterUnderlyingCauseOfDeathComputed = table.Column<string>(type: "TEXT", nullable: true),
                    ClusterUnderlyingCauseOfDeathComputedURI = table.Column<string>(type: "TEXT", nullable: true),
                    DateBirth = table.Column<string>(type: "TEXT", nullable: true),
                    DateDeath = table.Column<string>(type: "TEXT", nullable: true),
                    Edited = table.Column<bool>(type: "INTEGER", nullable: false),
                    Errors = table.Column<string>(type: "TEXT", nullable: true),
                    EstimatedAge = table.Column<string>(type: "TEXT", nullable: true),
                    ExtraFields = table.Column<string>(type: "TEXT", nullable: true),
                    FetalOrInfantDeathAgeMother = table.Column<string>(type: "TEXT", nullable: true),
                    FetalOrInfantDeathBirthWeight = table.Column<string>(type: "TEXT", nullable: true),
                    FetalOrInfantDeathDeathWithin24h = table.Column<string>(type: "TEXT", nullable: true),
                    FetalOrInfantDeathMultiplePregnancy = table.Column<string>(type: "TEXT", nullable: true),
                    FetalOrInfantDeathPerinatalDescription = table.Column<string>(type: "TEXT", nullable: true),
                    FetalOrInfantDeathPregnancyWeeks = table.Column<string>(type: "TEXT", nullable: true),
                    FetalOrInfantDeathStillborn = table.Column<string>(type: "TEXT", nullable: true),
                    ICDMinorVersion = table.Column<string>(type: "TEXT", nullable: true),
                    ICDVersion = table.Column<string>(type: "TEXT", nullable: true),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    IntervalA = table.Column<string>(type: "TEXT", nullable: true),
                    IntervalB = table.Column<string>(type: "TEXT", nullable: true),
                    IntervalC = table.Column<string>(type: "TEXT", nullable: true),
                    IntervalD = table.Column<string>(type: "TEXT", nullable: true),
                    IntervalE = table.Column<string>(type: "TEXT", nullable: true),
                    MannerOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    MannerOfDeathDateOfExternalCauseOrPoisoning = table.Column<string>(type: "TEXT", nullable: true),
                    MannerOfDeathDescriptionExternalCause = table.Column<string>(type: "TEXT", nullable: true),
                    MannerOfDeathPlaceOfOccuranceExternalCause = table.Column<string>(type: "TEXT", nullable: true),
                    MaternalDeathPregnancyContribute = table.Column<string>(type: "TEXT", nullable: true),
                    MaternalDeathTimeFromPregnancy = table.Column<string>(type: "TEXT", nullable: true),
                    MaternalDeathWasPregnant = table.Column<string>(type: "TEXT", nullable: true),
                    Preprocessed = table.Column<bool>(type: "INTEGER", nullable: false),
                    Processed = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProcessedCauseOfDeathAutoCodingMessageA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathAutoCodingMessageB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathAutoCodingMessageC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathAutoCodingMessageD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathAutoCodingMessageE = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathAutoCodingMessagePart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeE = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodePart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleE = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitlePart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelE = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextE = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathURIA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathURIB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathURIC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathURID = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathURIE = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathURIPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    Reject = table.Column<string>(type: "TEXT", nullable: true),
                    Report = table.Column<string>(type: "TEXT", nullable: true),
                    Sex = table.Column<string>(type: "TEXT", nullable: true),
                    SurgeryDate = table.Column<string>(type: "TEXT", nullable: true),
                    SurgeryReason = table.Column<string>(type: "TEXT", nullable: true),
                    SurgeryWasPerformed = table.Column<string>(type: "TEXT", nullable: true),
                    TextMatchHasIssues = table.Column<bool>(type: "INTEGER", nullable: false),
                    Timestamp = table.Column<string>(type: "TEXT", nullable: true),
                    UnderlyingCauseOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    UnderlyingCauseOfDeathComputed = table.Column<string>(type: "TEXT", nullable: true),
                    UnderlyingCauseOfDeathComputedURI = table.Column<string>(type: "TEXT", nullable: true),
                    UnderlyingCauseOfDeathURI = table.Column<string>(type: "TEXT", nullable: true),
                    Validate = table.Column<string>(type: "TEXT", nullable: true),
                    Warnings = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_DeathCertificates", x => x.Internal_Id));

            // CreateIndex without unique: true emits a plain CREATE INDEX on one column. SQLite
            // can use it for equality, IN and range filters on CauseOfDeathCodeA and for ORDER BY
            // on that column. Each index also adds work to every insert and to each update of its
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodeA",
                table: "DeathCertificates",
                column: "CauseOfDeathCodeA");

            // Like the other indexes here, this one also holds entries for NULL values, so a
            // filter such as CauseOfDeathCodeB IS NULL can be answered from the index.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodeB",
                table: "DeathCertificates",
                column: "CauseOfDeathCodeB");

            // SQLite keeps all index names in one namespace per database, so a later migration
            // that adds an index under one of these names fails unless it drops the old index
            // first.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodeC",
                table: "DeathCertificates",
                column: "CauseOfDeathCodeC");

            // For a filter that joins two conditions with AND on one table, SQLite normally uses
            // one of these single-column indexes and checks the other column row by row. A query
            // on both CauseOfDeathCodeA and CauseOfDeathCodeD works this way.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodeD",
                table: "DeathCertificates",
                column: "CauseOfDeathCodeD");

            // The entered code columns are indexed for lines A to D and Part2. CauseOfDeathCodeE
            // has no index, so a filter on it reads every row.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodePart2",
                table: "DeathCertificates",
                column: "CauseOfDeathCodePart2");

            // Entered text is indexed as whole values. Under SQLite's default BINARY collation,
            // equality is case-sensitive, so WHERE CauseOfDeathTextA = 'Sepsis' does not find a
            // row holding 'sepsis'.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathTextA",
                table: "DeathCertificates",
                column: "CauseOfDeathTextA");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathTextB",
                table: "DeathCertificates",
                column: "CauseOfDeathTextB");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathTextC",
                table: "DeathCertificates",
                column: "CauseOfDeathTextC");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathTextD",
                table: "DeathCertificates",
                column: "CauseOfDeathTextD");

            // The entered text set is indexed for A to D and Part2. CauseOfDeathTextE has no
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathTextPart2",
                table: "DeathCertificates",
                column: "CauseOfDeathTextPart2");

            // CertificateKey gets a plain index, not a unique one. Two rows may carry the same
            // key, so a lookup by key can return more than one certificate.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CertificateKey",
                table: "DeathCertificates",
                column: "CertificateKey");

            // Edited is NOT NULL and has no database default, so each insert must supply a value
            // for it.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Edited",
                table: "DeathCertificates",
                column: "Edited");

            // Errors, Warnings and Report are free text and still indexed. An index helps only
            // with equality checks and prefix matches on these values. A search for text inside
            // the value, such as LIKE '%x%', cannot use it. Long values also make the index larger.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Errors",
                table: "DeathCertificates",
                column: "Errors");

            // EstimatedAge is TEXT, so a range filter through this index follows string order.
            // '10' sorts before '9', so the filter EstimatedAge > '9' misses a row holding '10'.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_EstimatedAge",
                table: "DeathCertificates",
                column: "EstimatedAge");

            // This index only speeds up searches by Id. Because it is not unique, WHERE Id = 5 may
            // return several rows, and Internal_Id remains the column that tells rows apart.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Id",
                table: "DeathCertificates",
                column: "Id");

            // The Processed and Edited indexes each cover a column that holds only 0 or 1.
            // Such an index helps most when one of the two values is rare among the rows.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Processed",
                table: "DeathCertificates",
                column: "Processed");

            // The processed code columns are indexed for lines A to D and Part2, the same lines as
            // the entered codes. ProcessedCauseOfDeathCodeE has no index.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathCodeA",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathCodeA");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathCodeB",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathCodeB");

            // A filter on one processed code, such as a given ProcessedCauseOfDeathCodeC, can use
            // its index. A condition that compares two columns of the same row, such as
            // CauseOfDeathCodeC <> ProcessedCauseOfDeathCodeC, cannot use either index and reads
            // every row.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathCodeC",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathCodeC");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathCodeD",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathCodeD");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathCodePart2",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathCodePart2");

            // Entity titles are indexed for lines A to D and Part2. Neither URI set has an index,
            // and neither does any AutoCodingMessage or UnderlyingCauseOfDeath column, so filters
            // on those columns read every row.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathEntityTitleA",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathEntityTitleA");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathEntityTitleB",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathEntityTitleB");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathEntityTitleC",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathEntityTitleC");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathEntityTitleD",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathEntityTitleD");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathEntityTitlePart2",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathEntityTitlePart2");

            // MatchLevel values are compared as text. A query that checks several lines at once,
            // such as MatchLevelA = 'x' OR MatchLevelB = 'x', needs an index on each line. SQLite
            // can combine these indexes through its OR optimisation; otherwise it reads every row.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathMatchLevelA",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathMatchLevelA");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathMatchLevelB",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathMatchLevelB");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathMatchLevelC",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathMatchLevelC");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathMatchLevelD",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathMatchLevelD");

            // The MatchLevel set is indexed for lines A to D and Part2 but not E, like the code
            // and entity-title sets.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathMatchLevelPart2",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathMatchLevelPart2");

            // The processed text set is indexed differently from the entered text set. Only
            // ProcessedCauseOfDeathTextA to D get an index; neither Part2 nor E has one.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathTextA",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathTextA");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathTextB",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathTextB");

            // Processed text uses the same BINARY comparison as entered text, so an exact match
            // must agree in case, spacing and punctuation.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathTextC",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathTextC");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathTextD",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathTextD");

            // Reject is nullable TEXT rather than a bool. A filter must compare it against the
            // stored text or test it for NULL, and this index serves both kinds of filter.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Reject",
                table: "DeathCertificates",
                column: "Reject");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Report",
                table: "DeathCertificates",
                column: "Report");

            // Sex and EstimatedAge are the only demographic columns with an index. Filters on
            // other columns, such as DateBirth or DateDeath, read every row.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Sex",
                table: "DeathCertificates",
                column: "Sex");

            // TextMatchHasIssues is a required 0 or 1 column, like Processed and Edited. A filter
            // TextMatchHasIssues = 1 can read just the flagged rows through this index.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_TextMatchHasIssues",
                table: "DeathCertificates",
                column: "TextMatchHasIssues");

            // Warnings is the last index Up creates. EF Core does not rerun a migration that a
            // database has already applied, so a change to the columns or indexes created here
            // reaches only new databases. Existing databases need a new migration.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Warnings",
                table: "DeathCertificates",
                column: "Warnings");
        }
    }
}
