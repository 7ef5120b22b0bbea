/*
 * Drives `DbDeathCertificateProvider` end to end: importing JSON, CSV and Excel data into
 * `.dorisdb` datasets, with text-to-code run during import. It also covers rule processing,
 * reopening and editing datasets, and exporting to CSV, JSON, Excel and ANACOD form. Each test
 * takes fresh providers from the shared fixture. Each writes its source files under the fixture
 * root with a name of its own, so datasets from different tests do not collide.
 */
using MiniExcelLibs;
using Newtonsoft.Json.Linq;

namespace DorisLocalDb.Tests;

[Collection("config")]
public class ProviderTests(ConfigFixture fixture)
{
    // 1: text only; 2: codes on A and B, Part 2 with a duration; 3: Part 2 only; 4: nothing; 5: an unknown code.
    private const string Json = """
    [
      { "AdministrativeData": { "CertificateKey": "k1", "Sex": "1", "EstimatedAge": "P70Y" },
        "Part1": { "A": { "Text": "Acute pneumonia with fever" }, "B": { "Text": "Chronic obstructive pulmonary disease" } } },
      { "AdministrativeData": { "CertificateKey": "k2", "Sex": "2", "EstimatedAge": "P81Y" },
        "Part1": { "A": { "Conditions": [ { "Code": "BA41", "Interval": "P2D" } ] }, "B": { "Conditions": [ { "Code": "BA00" }, { "Code": "BD10/BA00" } ] } },
        "Part2": { "Conditions": [ { "Code": "5A11", "Interval": "P5Y" } ] } },
      { "AdministrativeData": { "CertificateKey": "k3" }, "Part2": { "Conditions": [ { "Code": "5A11" } ] } },
      { "AdministrativeData": { "CertificateKey": "k4" }, "Part1": { "A": { "Text": "xyzzy plugh" } } },
      { "AdministrativeData": { "CertificateKey": "k5" }, "Part1": { "A": { "Conditions": [ { "Code": "ZZ99" } ] } } }
    ]
    """;

    /// <summary>
    /// Writes into the fixture root and replaces any file of the same name.
    /// </summary>
    private string Write(string name, string content)
    {
        var path = Path.Combine(fixture.Root, name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// The dataset takes its name from the file name: "jsonimport.json" becomes
    /// "jsonimport.dorisdb" in the dataset folder.
    /// </summary>
    private async Task<DbDeathCertificateProvider> ImportJson(string name)
    {
        var provider = fixture.Provider();
        await provider.ImportFromJsonAsync(Write(name + ".json", Json));
        return provider;
    }

    /// <summary>
    /// `Single` throws when a key is missing or repeated, so each lookup also checks that keys are
    /// unique.
    /// </summary>
    private static DeathCertificateEntity Key(DbDeathCertificateProvider p, string key) =>
        p.GetDeathCertificateEntities().Single(e => e.CertificateKey == key);

    [Fact]
    public async Task JsonImportCodesTheTextsAndNumbersTheRecords()
    {
        var p = await ImportJson("jsonimport");
        Assert.Equal(OpeningStatusEnum.DbOpen, p.OpeningStatus);
        Assert.Equal(ProcessingStatusEnum.UnProcessed, p.ProcessingStatus);
        Assert.Equal(5, p.Count);
        // Ids are numbered from 1 in file order.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, p.GetDeathCertificateEntities().Select(e => e.Id));
        Assert.True(p.ContainsCodedData);
        Assert.True(p.ContainsTextualData);
        // The dataset lands in the configured dataset folder, not beside the source file.
        Assert.Equal(Path.Combine(fixture.DatasetFolder, "jsonimport.dorisdb"), p.DorisDbFullFileName);

        var k1 = Key(p, "k1");
        Assert.Equal(("CA40", "MatchHasAdditionalWords"), (k1.ProcessedCauseOfDeathCodeA, k1.ProcessedCauseOfDeathMatchLevelA));
        Assert.Equal(("CA22", "GoodMatch", "Chronic obstructive pulmonary disease"), (k1.ProcessedCauseOfDeathCodeB, k1.ProcessedCauseOfDeathMatchLevelB, k1.ProcessedCauseOfDeathEntityTitleB));
        // k1 is flagged because line A matched with additional words. k2 has codes and no text, so
        // there is nothing to flag.
        Assert.True(k1.TextMatchHasIssues);
        Assert.Equal("NoMatch", Key(p, "k4").ProcessedCauseOfDeathMatchLevelA);
        var k2 = Key(p, "k2");
        // Codes on one line are joined with commas, and a Part 2 duration is added in parentheses:
        // `5A11` with `P5Y` gives "5A11 (P5Y)".
        Assert.Equal(("BA00,BD10/BA00", "5A11 (P5Y)"), (k2.CauseOfDeathCodeB, k2.CauseOfDeathCodePart2));
        Assert.False(k2.TextMatchHasIssues);

        var info = p.DbSummaryInfo!;
        // Three texts were coded: k1 line B is a good match, k4 line A is no match, and k1 line A
        // falls under other matches.
        Assert.Equal((3, 1, 1, 1), (info.NoOfTextToCodePerformed, info.NoOfTextToCodePerformedWithGoodMatch, info.NoOfTextToCodePerformedWithNoMatch, info.NoOfTextToCodePerformedWithOtherMatch));
        Assert.True(p.DataPreprocessed);
        Assert.Equal(("2024-01-21", "en"), (info.ICDVersionUsedUsedInPreprocessing, info.LanguageUsedInPreprocessing));

        // The same name again gets _2.
        var again = await ImportJson("jsonimport");
        // A second import under a taken name gets a "_2" suffix and does not replace the first
        // dataset.
        Assert.Equal("jsonimport_2.dorisdb", again.DorisDbFileName);
    }

    [Fact]
    public async Task ProcessComputesEveryRecordAndPicksUpEditedOnes()
    {
        var p = await ImportJson("process");
        // `false` computes only records not yet processed, which here is all five.
        p.Process(false);
        Assert.Equal(ProcessingStatusEnum.Processed, p.ProcessingStatus);
        Assert.Equal(5, p.ProcessedCertificates);
        // The two errors come from k4, which has no condition, and k5, with its unknown code. The
        // one warning comes from k3, whose Part 1 is empty.
        Assert.Equal((2, 2, 1), (p.Rejects, p.Errors, p.Warnings));
        Assert.Equal(("en", "2024-01-21"), (p.DbSummaryInfo!.LanguageUsedInProcessing, p.DbSummaryInfo.ICDVersionUsedInProcessing));

        // The lowest used line of Part 1, from text-to-code when no code was entered.
        var k1 = Key(p, "k1");
        // `Reject` is stored as the string "True" or "False", not as a bool.
        Assert.Equal(("CA22", "False"), (k1.UnderlyingCauseOfDeathComputed, k1.Reject));
        Assert.Contains("line of Part 1 (B)", k1.Report);
        var k2 = Key(p, "k2");
        Assert.Equal(("BA00", "BA00"), (k2.UnderlyingCauseOfDeathComputed, k2.ClusterUnderlyingCauseOfDeathComputed));
        Assert.Equal("http://id.who.int/icd/release/11/mms/1209640734", k2.UnderlyingCauseOfDeathComputedURI);
        var k3 = Key(p, "k3");
        Assert.Equal("5A11", k3.UnderlyingCauseOfDeathComputed);
        Assert.Contains("Part 1 is empty", k3.Warnings);
        var k4 = Key(p, "k4");
        Assert.Equal("True", k4.Reject);
        Assert.Contains("no condition", k4.Errors);
        Assert.Contains("ZZ99", Key(p, "k5").Errors);

        // An edited record is computed again; the others are left as they are.
        var reopened = fixture.Provider();
        await reopened.OpenDorisDb(p.DorisDbFullFileName);
        Assert.Equal(ProcessingStatusEnum.Processed, reopened.ProcessingStatus);
        var edited = Key(reopened, "k2");
        // Setting `Edited` marks k2 to be computed again. k3 is changed without that flag, so
        // `Process(false)` has to leave its report alone.
        edited.CauseOfDeathCodeB = "BD10/BA00";
        edited.Edited = true;
        Key(reopened, "k3").Report = "kept";
        await reopened.SaveChangesAsync();
        reopened.Process(false);
        // With only the cluster code `BD10/BA00` on line B, the cause becomes `BD10` while the
        // cluster field keeps the whole code. Processing clears `Edited`.
        Assert.Equal(("BD10", "BD10/BA00", false), (Key(reopened, "k2").UnderlyingCauseOfDeathComputed, Key(reopened, "k2").ClusterUnderlyingCauseOfDeathComputed, Key(reopened, "k2").Edited));
        Assert.Equal("kept", Key(reopened, "k3").Report);

        // Reprocessing computes all of them again.
        reopened.Process(true);
        // Reprocessing overwrote the "kept" report that `Process(false)` left in place.
        Assert.Contains("Starting point: 5A11", Key(reopened, "k3").Report);
        Assert.Equal(5, reopened.ProcessedCertificates);
    }

    [Fact]
    public async Task CsvAndExcelImportsAndOpeningADataset()
    {
        // Headers named like entity fields fill those fields, and an unknown column such as
        // `Region` goes into `ExtraFields`.
        var csv = Write("deaths.csv", "CertificateKey,Sex,CauseOfDeathTextA,CauseOfDeathCodeB,Region\nc1,1,Pneumonia,,North\nc2,2,,BA00,South\n");
        var p = fixture.Provider();
        // The last argument names the dataset, not the file.
        await p.ImportFromCSVAsync(csv, ",", "fromcsv");
        Assert.Equal(2, p.Count);
        Assert.Equal(new[] { 1, 2 }, p.GetDeathCertificateEntities().Select(e => e.Id));
        var c1 = Key(p, "c1");
        Assert.Equal(("CA40", "GoodMatch", "North"), (c1.ProcessedCauseOfDeathCodeA, c1.ProcessedCauseOfDeathMatchLevelA, c1.ExtraFields["Region"]));
        // An empty CSV cell becomes null, not an empty string.
        Assert.Null(c1.CauseOfDeathCodeB);
        // The counter returns to -1 once the import has finished.
        Assert.Equal(-1, p.RecordsInFileBeingImported);

        var xlsx = Path.Combine(fixture.Root, "deaths.xlsx");
        // MiniExcel writes the dictionary keys as the header row.
        MiniExcel.SaveAs(xlsx, new[]
        {
            new Dictionary<string, object> { ["CertificateKey"] = "x1", ["CauseOfDeathTextA"] = "Heart attack" },
            new Dictionary<string, object> { ["CertificateKey"] = "x2", ["CauseOfDeathTextA"] = "Stroke" },
        }, overwriteFile: true);
        var fromExcel = fixture.Provider();
        // The Excel sheet is first converted to a CSV file and then goes through the same CSV
        // import.
        await fromExcel.ImportFromCSVAsync(DorisDesktop.ExcelToCsv.ConvertExcelToCsv(xlsx), ",", "fromexcel");
        Assert.Equal(new[] { "BA41", "8B11" }, fromExcel.GetDeathCertificateEntities().Select(e => e.ProcessedCauseOfDeathCodeA));

        var opened = fixture.Provider();
        await opened.OpenDorisDb(p.DorisDbFullFileName);
        // The content flags come back from the file, and a dataset that was never processed
        // reopens as `UnProcessed`.
        Assert.Equal((2, true, true, ProcessingStatusEnum.UnProcessed), (opened.Count, opened.ContainsCodedData, opened.ContainsTextualData, opened.ProcessingStatus));
        // Changes to `ExtraFields` are saved too, as a third provider opening the file shows.
        Key(opened, "c1").ExtraFields["Region"] = "West";
        await opened.SaveChangesAsync();
        var again = fixture.Provider();
        await again.OpenDorisDb(p.DorisDbFullFileName);
        Assert.Equal("West", Key(again, "c1").ExtraFields["Region"]);
        var textOnly = fixture.Provider();
        await textOnly.OpenDorisDb(fromExcel.DorisDbFullFileName);
        // The Excel dataset had texts only, so it holds no entered codes, even though text-to-code
        // filled in processed codes.
        Assert.False(textOnly.ContainsCodedData);

        // A file that is not a database is refused with `InvalidOperationException`.
        await Assert.ThrowsAsync<InvalidOperationException>(() => fixture.Provider().OpenDorisDb(Write("broken.dorisdb", "not a database")));
        // Processing before any dataset is open is refused with `InvalidOperationException`.
        Assert.Throws<InvalidOperationException>(() => fixture.Provider().Process(false));
    }

    [Fact]
    public async Task ExportsWriteEveryCertificate()
    {
        var p = await ImportJson("export");
        p.Process(false);
        var folder = Directory.CreateDirectory(Path.Combine(fixture.Root, "exports")).FullName;

        // The CSV and Excel exports are asynchronous, while the JSON and ANACOD exports are not.
        var csv = await p.ExportToCsv(folder, "out");
        var fromCsv = fixture.Provider();
        await fromCsv.ImportFromCSVAsync(csv, ",", "csvback");
        var json = p.ExportToJson(folder, "out");
        Assert.Equal(5, JArray.Parse(File.ReadAllText(json)).Count);
        var fromJson = fixture.Provider();
        await fromJson.ImportFromJsonAsync(json);
        // Both round trips have to give back the same seven fields for every record, in the same
        // order.
        foreach (var back in new[] { fromCsv, fromJson })
            Assert.Equal(
                p.GetDeathCertificateEntities().AsEnumerable().Select(e => (e.CertificateKey, e.Sex, e.CauseOfDeathCodeA, e.IntervalA, e.CauseOfDeathCodeB, e.CauseOfDeathCodePart2, e.CauseOfDeathTextA)),
                back.GetDeathCertificateEntities().AsEnumerable().Select(e => (e.CertificateKey, e.Sex, e.CauseOfDeathCodeA, e.IntervalA, e.CauseOfDeathCodeB, e.CauseOfDeathCodePart2, e.CauseOfDeathTextA)));
        // `out.csv` already holds the CSV export, so the ANACOD file gets the "_2" suffix.
        Assert.Equal("out_2.csv", Path.GetFileName(p.ExportToAnacod(folder, "out")));

        // The Excel export is read back with its header row, and the rows keep k1 to k5 order.
        var rows = MiniExcel.Query(await p.ExportToExcel(folder, "out"), useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
        Assert.Equal(new object[] { "k1", "k2", "k3", "k4", "k5" }, rows.Select(r => r["CertificateKey"]));
        Assert.Equal("BA00", rows[1]["UnderlyingCauseOfDeathComputed"]);

        var anacod = File.ReadAllLines(Path.Combine(folder, "out_2.csv"));
        // Each row holds the computed cause, the sex and the age in whole years from
        // `EstimatedAge` (`P70Y` gives 70). A missing sex is written as 9 and a missing age as an
        // empty field. k4 and k5, which have errors, both come out as `MH2Y`.
        Assert.Equal(new[] { "Code,Sex,Age", "CA22,1,70", "BA00,2,81", "5A11,9,", "MH2Y,9,", "MH2Y,9," }, anacod);
        // After an export the counter holds the number of records written.
        Assert.Equal(5, p.RecordsInFileBeingExported);
    }
}
