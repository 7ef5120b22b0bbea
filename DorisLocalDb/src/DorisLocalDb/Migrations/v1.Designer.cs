using DorisLocalDb;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DorisLocalDb.Migrations
{
    public partial class v1 : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "DbSummaryInfos");

            migrationBuilder.DropTable(
                name: "DeathCertificates");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "8.0.2");

            modelBuilder.Entity("DorisLocalDb.DeathCertificateEntity", b =>
                {
                    b.Property<int>("Internal_Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("AutopsyFindings")
                        .HasColumnType("TEXT");

                    b.Property<string>("AutopsyWasRequested")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeA")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeB")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeC")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeD")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeE")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodePart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextA")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextB")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextC")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextD")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextE")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIA")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIB")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIC")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURID")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIE")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("CertificateKey")
                        .HasColumnType("TEXT");

                    b.Property<string>("ClusterUnderlyingCauseOfDeathComputed")
                        .HasColumnType("TEXT");

                    b.Property<string>("ClusterUnderlyingCauseOfDeathComputedURI")
                        .HasColumnType("TEXT");

                    b.Property<string>("DateBirth")
                        .HasColumnType("TEXT");

                    b.Property<string>("DateDeath")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Edited")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Errors")
                        .HasColumnType("TEXT");

                    b.Property<string>("EstimatedAge")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExtraFields")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathAgeMother")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathBirthWeight")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathDeathWithin24h")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathMultiplePregnancy")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathPerinatalDescription")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathPregnancyWeeks")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathStillborn")
                        .HasColumnType("TEXT");

                    b.Property<string>("ICDMinorVersion")
                        .HasColumnType("TEXT");

                    b.Property<string>("ICDVersion")
                        .HasColumnType("TEXT");

                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IntervalA")
                        .HasColumnType("TEXT");

                    b.Property<string>("IntervalB")
                        .HasColumnType("TEXT");

                    b.Property<string>("IntervalC")
                        .HasColumnType("TEXT");

                    b.Property<string>("IntervalD")
                        .HasColumnType("TEXT");

                    b.Property<string>("IntervalE")
                        .HasColumnType("TEXT");

                    b.Property<string>("MannerOfDeath")
                        .HasColumnType("TEXT");

                    b.Property<string>("MannerOfDeathDateOfExternalCauseOrPoisoning")
                        .HasColumnType("TEXT");

                    b.Property<string>("MannerOfDeathDescriptionExternalCause")
                        .HasColumnType("TEXT");

                    b.Property<string>("MannerOfDeathPlaceOfOccuranceExternalCause")
                        .HasColumnType("TEXT");

                    b.Property<string>("MaternalDeathPregnancyContribute")
                        .HasColumnType("TEXT");

                    b.Property<string>("MaternalDeathTimeFromPregnancy")
                        .HasColumnType("TEXT");

                    b.Property<string>("MaternalDeathWasPregnant")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Preprocessed")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Processed")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessagePart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodePart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitlePart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURID")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("Reject")
                        .HasColumnType("TEXT");

                    b.Property<string>("Report")
                        .HasColumnType("TEXT");

                    b.Property<string>("Sex")
                        .HasColumnType("TEXT");

                    b.Property<string>("SurgeryDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("SurgeryReason")
                        .HasColumnType("TEXT");

                    b.Property<string>("SurgeryWasPerformed")
                        .HasColumnType("TEXT");

                    b.Property<bool>("TextMatchHasIssues")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Timestamp")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnderlyingCauseOfDeath")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnderlyingCauseOfDeathComputed")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnderlyingCauseOfDeathComputedURI")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnderlyingCauseOfDeathURI")
                        .HasColumnType("TEXT");

                    b.Property<string>("Validate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Warnings")
                        .HasColumnType("TEXT");

                    b.HasKey("Internal_Id");

                    b.HasIndex("CauseOfDeathCodeA");

                    b.HasIndex("CauseOfDeathCodeB");

                    b.HasIndex("CauseOfDeathCodeC");

                    b.HasIndex("CauseOfDeathCodeD");

                    b.HasIndex("CauseOfDeathCodePart2");

                    b.HasIndex("CauseOfDeathTextA");

                    b.HasIndex("CauseOfDeathTextB");

                    b.HasIndex("CauseOfDeathTextC");

                    b.HasIndex("CauseOfDeathTextD");

                    b.HasIndex("CauseOfDeathTextPart2");

                    b.HasIndex("CertificateKey");

                    b.HasIndex("Edited");

                    b.HasIndex("Errors");

                    b.HasIndex("EstimatedAge");

                    b.HasIndex("Id");

                    b.HasIndex("Processed");

                    b.HasIndex("ProcessedCauseOfDeathCodeA");

                    b.HasIndex("ProcessedCauseOfDeathCodeB");

                    b.HasIndex("ProcessedCauseOfDeathCodeC");

                    b.HasIndex("ProcessedCauseOfDeathCodeD");

                    b.HasIndex("ProcessedCauseOfDeathCodePart2");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitleA");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitleB");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitleC");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitleD");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitlePart2");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelA");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelB");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelC");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelD");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelPart2");

                    b.HasIndex("ProcessedCauseOfDeathTextA");

                    b.HasIndex("ProcessedCauseOfDeathTextB");

                    b.HasIndex("ProcessedCauseOfDeathTextC");

                    b.HasIndex("ProcessedCauseOfDeathTextD");

                    b.HasIndex("Reject");

                    b.HasIndex("Report");

                    b.HasIndex("Sex");

                    b.HasIndex("TextMatchHasIssues");

                    b.HasIndex("Warnings");

                    b.ToTable("DeathCertificates");
                });

            modelBuilder.Entity("DorisLocalDb.DorisDbSummaryInfo", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ICDVersionUsedInProcessing")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ICDVersionUsedUsedInPreprocessing")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LanguageUsedInPreprocessing")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LanguageUsedInProcessing")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("NoOfTextToCodePerformed")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NoOfTextToCodePerformedWithGoodMatch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NoOfTextToCodePerformedWithNoMatch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NoOfTextToCodePerformedWithOtherMatch")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("PreprocessingPerformed")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("DbSummaryInfos");
                });
#pragma warning restore 612, 618
        }
    }
}
