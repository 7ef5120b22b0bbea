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
            // This table and every index below are created together in one migration. Entity
            // Framework records the migration id "20240429141518_v1" in its history table once Up
            // has run. Renaming that id, or editing this method after a database has been created
            // from it, makes existing databases and new ones disagree on the schema. Schema
            // changes belong in a new migration. Each row holds the counts and labels for one
            // processing run. All of these columns are NOT NULL, so an insert must supply every
            // count and all four strings (Version, Year, Tag, RuleSetKey). An empty string is
            // accepted here, but null is not. Boolean HasResults is stored as INTEGER 0 or 1,
            // since SQLite has no separate boolean type.
            migrationBuilder.CreateTable(
                name: "DbSummaryInfos",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PreviouslyProcessed = table.Column<int>(type: "INTEGER", nullable: false),
                    NewInitialProcessedDownloaded = table.Column<int>(type: "INTEGER", nullable: false),
                    NewDataToProcess = table.Column<int>(type: "INTEGER", nullable: false),
                    NewResults = table.Column<int>(type: "INTEGER", nullable: false),
                    HasResults = table.Column<bool>(type: "INTEGER", nullable: false),
                    Version = table.Column<string>(type: "TEXT", nullable: false),
                    Year = table.Column<string>(type: "TEXT", nullable: false),
                    Tag = table.Column<string>(type: "TEXT", nullable: false),
                    RuleSetKey = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_DbSummaryInfos", x => x.Id));

            // Rows are keyed by Internal_Id, which SQLite assigns, and not by Id. Id is only a
            // plain, non-unique column, so the same Id can be stored on several rows. Code that
            // looks up a certificate by Id must expect zero, one or many matches. With the
            // AUTOINCREMENT annotation, SQLite never hands out a key again after its row is
            // deleted, so Internal_Id values only grow and may leave gaps.
            migrationBuilder.CreateTable(
                name: "DeathCertificates",
                columns: table => new
                {
                    Internal_Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    AreThereDifferentFormsOfCauseOfDeath = table.Column<bool>(type: "INTEGER", nullable: false),
                    Processed = table.Column<bool>(type: "INTEGER", nullable: false),
                    Reject = table.Column<bool>(type: "INTEGER", nullable: false),
                    Edited = table.Column<bool>(type: "INTEGER", nullable: false),
                    FamilyNo = table.Column<string>(type: "TEXT", nullable: true),
                    Year = table.Column<string>(type: "TEXT", nullable: true),
                    EstimatedAge = table.Column<string>(type: "TEXT", nullable: true),
                    AgeAtDeath = table.Column<string>(type: "TEXT", nullable: true),
                    Substance = table.Column<string>(type: "TEXT", nullable: true),
                    SubstanceText = table.Column<string>(type: "TEXT", nullable: true),
                    Datasource = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeA = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeB = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeC = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodeD = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathCodePart2 = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextA = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextB = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextC = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextD = table.Column<string>(type: "TEXT", nullable: true),
                    CauseOfDeathTextPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathUnderlyingCode = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodeD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathCodePart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitleD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathEntityTitlePart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathMatchLevelPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextD = table.Column<string>(type: "TEXT", nullable: true),
                    Sex = table.Column<string>(type: "TEXT", nullable: true),
                    VitalStatus = table.Column<string>(type: "TEXT", nullable: true),
                    FormSourceStatus = table.Column<string>(type: "TEXT", nullable: true),
                    AuthorizerStatus = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedAgeGroupA = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedAgeGroupB = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedAgeGroupC = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedAgeGroupD = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedAgeGroupPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCertifierState = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCertifierType = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedDispositionType = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedDecedentState = table.Column<string>(type: "TEXT", nullable: true),
                    Sourced_CauseOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    Sourced_CauseOfDeathSubstance = table.Column<string>(type: "TEXT", nullable: true),
                    SourcedCausesOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    PendingLogicCheck = table.Column<string>(type: "TEXT", nullable: true),
                    SourcedStatus = table.Column<string>(type: "TEXT", nullable: true),
                    Sourced_UnderlyingCauseOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    Sourced_CauseOfDeathOnDeathCertificate = table.Column<string>(type: "TEXT", nullable: true),
                    PanelMatch = table.Column<string>(type: "TEXT", nullable: true),
                    Sourced_ContributingCauseOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    CertificateKey = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedUnderlyingCauseOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    Warnings = table.Column<string>(type: "TEXT", nullable: true),
                    Errors = table.Column<string>(type: "TEXT", nullable: true),
                    Report = table.Column<string>(type: "TEXT", nullable: true),
                    TextMatchHasIssues = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedCauseOfDeathTextPart2 = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedUnderlyingCauseOfDeathText = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedUnderlyingCauseOfDeathEntityTitle = table.Column<string>(type: "TEXT", nullable: true),
                    ProcessedUnderlyingCauseOfDeathMatchLevel = table.Column<string>(type: "TEXT", nullable: true),
                    DecedentState = table.Column<string>(type: "TEXT", nullable: true),
                    CertifierState = table.Column<string>(type: "TEXT", nullable: true),
                    CertifierType = table.Column<string>(type: "TEXT", nullable: true),
                    DispositionType = table.Column<string>(type: "TEXT", nullable: true),
                    DateOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    MannerOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    PlaceOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    InjuryDescription = table.Column<string>(type: "TEXT", nullable: true),
                    InjuryPlace = table.Column<string>(type: "TEXT", nullable: true),
                    InjuryState = table.Column<string>(type: "TEXT", nullable: true),
                    AutopsyPerformed = table.Column<string>(type: "TEXT", nullable: true),
                    AutopsyFindingsAvailable = table.Column<string>(type: "TEXT", nullable: true),
                    TobaccoUse = table.Column<string>(type: "TEXT", nullable: true),
                    Pregnancy = table.Column<string>(type: "TEXT", nullable: true),
                    Race = table.Column<string>(type: "TEXT", nullable: true),
                    Ethnicity = table.Column<string>(type: "TEXT", nullable: true),
                    Education = table.Column<string>(type: "TEXT", nullable: true),
                    MaritalStatus = table.Column<string>(type: "TEXT", nullable: true),
                    Occupation = table.Column<string>(type: "TEXT", nullable: true),
                    Industry = table.Column<string>(type: "TEXT", nullable: true),
                    DecedentCounty = table.Column<string>(type: "TEXT", nullable: true),
                    ResidenceState = table.Column<string>(type: "TEXT", nullable: true),
                    Sourced_MannerOfDeath = table.Column<string>(type: "TEXT", nullable: true),
                    Sourced_Intent = table.Column<string>(type: "TEXT", nullable: true),
                    WarningMessages = table.Column<string>(type: "TEXT", nullable: true),
                    ErrorMessages = table.Column<string>(type: "TEXT", nullable: true),
                    RejectReason = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_DeathCertificates", x => x.Internal_Id));

            // Each cause-of-death code and text slot, A to D plus Part2, has its own single-column
            // index. A query that checks several slots at once, such as a code in any of A to D,
            // can use a separate index for each column, but none of them covers the combination.
            // Every added index also makes inserts and updates slower, because SQLite must update
            // each index on every write.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodeA",
                table: "DeathCertificates",
                column: "CauseOfDeathCodeA");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodeB",
                table: "DeathCertificates",
                column: "CauseOfDeathCodeB");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodeC",
                table: "DeathCertificates",
                column: "CauseOfDeathCodeC");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodeD",
                table: "DeathCertificates",
                column: "CauseOfDeathCodeD");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathCodePart2",
                table: "DeathCertificates",
                column: "CauseOfDeathCodePart2");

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

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CauseOfDeathTextPart2",
                table: "DeathCertificates",
                column: "CauseOfDeathTextPart2");

            // CertificateKey is nullable and indexed without a uniqueness rule. SQLite keeps NULL
            // entries in the index, so many rows can have no key, and two rows can share the same
            // key.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_CertificateKey",
                table: "DeathCertificates",
                column: "CertificateKey");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Edited",
                table: "DeathCertificates",
                column: "Edited");

            // Errors, Warnings, Report and TextMatchHasIssues are free text and still indexed. An
            // index helps only with equality checks and prefix matches on these values. A search
            // for text inside the value, such as LIKE '%x%', cannot use it. Long values also make
            // the index larger.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Errors",
                table: "DeathCertificates",
                column: "Errors");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_EstimatedAge",
                table: "DeathCertificates",
                column: "EstimatedAge");

            // This index on Id is not unique, so it speeds up lookups but allows duplicates.
            // Making it unique later would fail on any database that already holds two rows with
            // the same Id.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Id",
                table: "DeathCertificates",
                column: "Id");

            // The Processed, Reject and Edited indexes each cover a column that holds only 0 or 1.
            // Such an index helps most when one of the two values is rare among the rows.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Processed",
                table: "DeathCertificates",
                column: "Processed");

            // The processed columns are indexed slot by slot in the same way as the source
            // columns. One exception is ProcessedCauseOfDeathTextPart2, which has no index here,
            // and neither do the underlying-cause columns. Queries on those columns scan the whole
            // table.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathCodeA",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathCodeA");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathCodeB",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathCodeB");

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

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathMatchLevelPart2",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathMatchLevelPart2");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathTextA",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathTextA");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathTextB",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathTextB");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathTextC",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathTextC");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCauseOfDeathTextD",
                table: "DeathCertificates",
                column: "ProcessedCauseOfDeathTextD");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Reject",
                table: "DeathCertificates",
                column: "Reject");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Report",
                table: "DeathCertificates",
                column: "Report");

            // Sex and EstimatedAge are the only demographic columns with an index. Filters on
            // other columns, such as Race, DateOfDeath or DecedentState, read every row.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Sex",
                table: "DeathCertificates",
                column: "Sex");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_TextMatchHasIssues",
                table: "DeathCertificates",
                column: "TextMatchHasIssues");

            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Warnings",
                table: "DeathCertificates",
                column: "Warnings");
        }
    }
}
