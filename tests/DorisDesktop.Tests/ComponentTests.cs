/*
 * Drives the main page, its dialogs and the information components in bUnit against the shared
 * app. Each test builds its own context, with either a fresh provider that has no dataset open or
 * a processed dataset from the fixture. FixedPicker answers file picks with a set path. The
 * CommunityToolkit folder picker reads its answers from a static text reader, which tests point at
 * a StringReader and put back to the console in finally. Actions that open a Radzen dialog are
 * started with InvokeAsync and not awaited. The test then waits for the dialog markup, clicks its
 * buttons, and only then awaits the action.
 */
using Bunit;
using DorisDesktop.Components;
using DorisDesktop.Pages;
using DorisLocalDb;
using Microsoft.Maui.Storage;
using OCT.Base;
using Radzen;
using Radzen.Blazor;

namespace DorisDesktop.Tests;

[Collection("app")]
public class ComponentTests(AppFixture fixture)
{
    private sealed class FixedPicker(string path) : IFilePicker
    {
        /// <summary>
        /// Mutable, so one test can pick a second file after the first. Null makes PickAsync return
        /// null, as a cancelled pick does.
        /// </summary>
        public string Picked = path;
        public Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(Picked == null ? null : new FileResult(Picked));
        public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) => throw new NotSupportedException();
    }

    /// <summary>
    /// Finds a menu item by its text; Single throws if the text is missing or appears twice.
    /// </summary>
    private static IRenderedComponent<RadzenMenuItem> MenuItem(IRenderedComponent<DorisMain> page, string text) =>
        page.FindComponents<RadzenMenuItem>().Single(m => m.Instance.Text == text);

    [Fact]
    public void MainPageShowsTheStartInformationAndMenusByStatus()
    {
        // A provider with no dataset open: Data is enabled, while Compute and Export are disabled.
        using var ctx = fixture.Context(new DbDeathCertificateProvider(fixture.Config));
        var page = ctx.Render<DorisMain>();
        Assert.Contains("Cause of death coding with ICD-11", page.Markup);
        Assert.NotEmpty(page.FindComponents<DorisInfo>());
        Assert.False(MenuItem(page, "Data").Instance.Disabled);
        Assert.True(MenuItem(page, "Compute").Instance.Disabled);
        Assert.True(MenuItem(page, "Export").Instance.Disabled);

        var provider = ctx.Services.GetService(typeof(DbDeathCertificateProvider)) as DbDeathCertificateProvider;
        // The status is set straight on the provider the page uses, so the page is rendered again
        // to pick it up. While importing, Data is disabled, the start information is hidden and
        // the footer names the import.
        provider!.OpeningStatus = OpeningStatusEnum.ImportingIntoDb;
        page.Render();
        Assert.True(MenuItem(page, "Data").Instance.Disabled);
        Assert.Empty(page.FindComponents<DorisInfo>());
        Assert.Contains("Importing", page.Find("footer, .rz-footer").TextContent);
    }

    [Fact]
    public async Task ADatasetThatCannotBeOpenedLeavesTheFooterError()
    {
        var broken = Path.Combine(fixture.Root, "broken.dorisdb");
        // A file that is not a database. Opening it must leave the error in place, keep the start
        // information and keep Data enabled.
        File.WriteAllText(broken, "not a database");
        using var ctx = fixture.Context(new DbDeathCertificateProvider(fixture.Config), new FixedPicker(broken));
        var page = ctx.Render<DorisMain>();
        await page.InvokeAsync(() => page.Instance.OpenDataset());
        page.Render();
        Assert.StartsWith("Problem opening the dataset", page.Find(".error").TextContent.Trim());
        Assert.NotEmpty(page.FindComponents<DorisInfo>());
        Assert.False(MenuItem(page, "Data").Instance.Disabled);
    }

    [Fact]
    public async Task OpenedDatasetShowsTheGridAndComputedColumns()
    {
        // The picker returns the processed file, so OpenDataset opens it like a user's pick. The
        // grid loads asynchronously, hence WaitForAssertion on the record count of 2.
        var processed = await fixture.ProcessedDataset("grid");
        var picker = new FixedPicker(processed.DorisDbFullFileName);
        using var ctx = fixture.Context(new DbDeathCertificateProvider(fixture.Config), picker);
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<DorisMain>();
        await page.InvokeAsync(() => page.Instance.OpenDataset());
        page.WaitForAssertion(() => Assert.Contains("Records found: 2", page.Markup));
        Assert.Contains("Certificates have been processed", page.Markup);
        var titles = page.FindComponents<RadzenDataGridColumn<DeathCertificateEntity>>().Select(c => c.Instance.Title).ToList();
        Assert.Contains("Underlying cause of death", titles);
        Assert.Contains("Reject", titles);

        // A JSON import made while the dataset is shown lists its own certificates at once.
        picker.Picked = Path.Combine(fixture.Root, "imported.json");
        File.WriteAllText(picker.Picked, """[ { "AdministrativeData": { "CertificateKey": "z" } } ]""");
        // Not awaited yet: the import waits on the file-name dialog, which is answered only below.
        // Awaiting first would block for good.
        var import = page.InvokeAsync(() => page.Instance.ImportFromFile());
        dialogs.WaitForAssertion(() => Assert.Contains("New datasets are created in", dialogs.Markup));
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("OK")).Click();
        await import;
        page.WaitForAssertion(() => Assert.Contains("Records found: 1", page.Markup));
        // After the import, the grid shows only the new dataset, whose single certificate is "z".
        Assert.Equal(["z"], page.FindComponent<RadzenDataGrid<DeathCertificateEntity>>().Instance.Data.Select(e => e.CertificateKey));
    }

    [Fact]
    public async Task GridFiltersTheEmptyValueAsMissingAndTheFilterButtonsFindIssues()
    {
        var processed = await fixture.ProcessedDataset("filters");
        using var ctx = fixture.Context(new DbDeathCertificateProvider(fixture.Config), new FixedPicker(processed.DorisDbFullFileName));
        var page = ctx.Render<DorisMain>();
        await page.InvokeAsync(() => page.Instance.OpenDataset());
        page.WaitForAssertion(() => Assert.Contains("Records found: 2", page.Markup));
        var grid = page.FindComponent<RadzenDataGrid<DeathCertificateEntity>>();

        // The empty value means missing: only "b" has no text on line A.
        await page.InvokeAsync(() => grid.Instance.LoadData.InvokeAsync(new LoadDataArgs { Filter = "(CauseOfDeathTextA == \"\")", Skip = 0, Top = 10 }));
        page.WaitForAssertion(() => Assert.Contains("Records found: 1", page.Markup));

        // The filter buttons, as a user clicks them.
        page.Find("button[title='Clear all filters']").Click();
        page.WaitForAssertion(() => Assert.Contains("Records found: 2", page.Markup));
        page.Find("button[title='Processing issues']").Click();
        page.WaitForAssertion(() => Assert.Contains("Records found: 1", page.Markup));
        page.Find("button[title='Clear all filters']").Click();
        page.WaitForAssertion(() => Assert.Contains("Records found: 2", page.Markup));
        page.Find("button[title='Text-to-code issues']").Click();
        page.WaitForAssertion(() => Assert.Contains("Records found: 0", page.Markup));
    }

    [Fact]
    public async Task DatasetFolderChangeIsStoredAndACancelledPickKeepsIt()
    {
        using var ctx = fixture.Context(new DbDeathCertificateProvider(fixture.Config));
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<DorisMain>();
        var before = fixture.Config.DefaultDatasetFolder;
        var folder = Directory.CreateDirectory(Path.Combine(fixture.Root, "chosen")).FullName;
        // The first line answers the first folder pick. The second, empty line answers the second
        // pick, after which the folder stays as it was and no error shows.
        CommunityToolkit.Maui.Storage.FolderPicker.Input = new StringReader(folder + "\n\n");
        CommunityToolkit.Maui.Storage.FolderPicker.Output = TextWriter.Null;
        try
        {
            var change = page.InvokeAsync(() => page.Instance.SetDefaultDatasetFolder());
            // The confirmation first names the current folder; Yes opens the picker, and a second
            // dialog confirms the change.
            dialogs.WaitForAssertion(() => Assert.Contains(before, dialogs.Markup));
            dialogs.FindAll("button").Single(b => b.TextContent.Contains("Yes")).Click();
            dialogs.WaitForAssertion(() => Assert.Contains("The dataset folder has been changed to", dialogs.Markup));
            dialogs.FindAll("button").Single(b => b.TextContent.Contains("OK")).Click();
            await change;
            Assert.Equal(folder, fixture.Config.DefaultDatasetFolder);
            // The new folder is kept both in the config and in the stored preferences.
            Assert.Equal(folder, Preferences.Default.Get("defaultDatasetFolder", ""));

            var cancelled = page.InvokeAsync(() => page.Instance.SetDefaultDatasetFolder());
            dialogs.WaitForAssertion(() => Assert.Contains("Yes", dialogs.Markup));
            dialogs.FindAll("button").Single(b => b.TextContent.Contains("Yes")).Click();
            await cancelled;
            page.Render();
            Assert.Empty(page.FindAll(".error"));
            Assert.Equal(folder, fixture.Config.DefaultDatasetFolder);
        }
        finally
        {
            // The fixture is shared, so the original folder and the console streams are restored
            // even when an assertion fails.
            fixture.Config.DefaultDatasetFolder = before;
            CommunityToolkit.Maui.Storage.FolderPicker.Input = Console.In;
            CommunityToolkit.Maui.Storage.FolderPicker.Output = Console.Out;
        }
    }

    [Fact]
    public async Task FileNameDialogReturnsTheTypedNameOrNull()
    {
        using var ctx = fixture.Context();
        var dialogs = ctx.Render<RadzenDialog>();
        var service = ctx.Services.GetService(typeof(DialogService)) as DialogService;
        // The dialog takes an extension, a folder and a default file name; the folder shows in its
        // text.
        var parameters = new Dictionary<string, object> { { "Extension", "dorisdb" }, { "Folder", "/data" }, { "FileName", "deaths" } };

        var typed = dialogs.InvokeAsync(() => service!.OpenAsync<FileNameDlg>("", parameters));
        dialogs.WaitForAssertion(() => Assert.Contains("New datasets are created in: /data", dialogs.Markup));
        dialogs.Find("input").Change("renamed");
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("OK")).Click();
        // OK returns the typed name as the dialog result, and Cancel returns null.
        Assert.Equal("renamed", (string)await typed);

        var cancelled = dialogs.InvokeAsync(() => service!.OpenAsync<FileNameDlg>("", parameters));
        dialogs.WaitForAssertion(() => Assert.Contains("Cancel", dialogs.Markup));
        dialogs.FindAll("button").Single(b => b.TextContent.Contains("Cancel")).Click();
        Assert.Null((string)await cancelled);
    }

    [Fact]
    public async Task DatasetInformationShowsProcessingDetailsOnceProcessed()
    {
        var provider = await fixture.ProcessedDataset("info");
        using var ctx = fixture.Context(provider);
        var info = ctx.Render<DatabaseInfo>();
        Assert.Contains("Processed", info.Markup);
        Assert.Contains("Rejects:", info.Markup);
        Assert.Contains("Language used in text-to-code:", info.Markup);
        // Newlines are replaced because "." in the pattern does not match them, while the label
        // and its count of 1 may sit on different lines of markup.
        Assert.Matches(@"Coded textual phrases:.*?1", info.Markup.Replace("\n", " "));

        // A text-to-code language the program does not know is named by its code.
        provider.DbSummaryInfo!.LanguageUsedInPreprocessing = "xx";
        Assert.Contains("(xx)", ctx.Render<DatabaseInfo>().Markup);
    }

    [Fact]
    public async Task AFailedExportOrProcessShowsTheErrorAndEndsTheFooter()
    {
        var provider = await fixture.ProcessedDataset("failing");
        using var ctx = fixture.Context(provider);
        var dialogs = ctx.Render<RadzenDialog>();
        var page = ctx.Render<DorisMain>();
        var folder = Directory.CreateDirectory(Path.Combine(fixture.Root, "removed")).FullName;
        // The folder is deleted while the "Save location" dialog is open, so writing fails only
        // after OK is clicked.
        CommunityToolkit.Maui.Storage.FolderPicker.Input = new StringReader(folder + "\n");
        CommunityToolkit.Maui.Storage.FolderPicker.Output = TextWriter.Null;
        try
        {
            // The folder goes away before the file is written.
            var export = page.InvokeAsync(() => page.Instance.ExportToCsv());
            dialogs.WaitForAssertion(() => Assert.Contains("Save location", dialogs.Markup));
            Directory.Delete(folder);
            dialogs.FindAll("button").Single(b => b.TextContent.Contains("OK")).Click();
            await export;
            page.Render();
            Assert.StartsWith("Problem exporting the file", page.Find(".error").TextContent.Trim());
            // The footer's Exporting status must be gone after the failure.
            Assert.DoesNotContain("Exporting", page.Markup);
        }
        finally
        {
            CommunityToolkit.Maui.Storage.FolderPicker.Input = Console.In;
            CommunityToolkit.Maui.Storage.FolderPicker.Output = Console.Out;
        }

        // Processing fails in the worker when no dataset is open.
        provider.OpeningStatus = OpeningStatusEnum.NoDbOpen;
        await page.InvokeAsync(() => page.Instance.Process());
        page.Render();
        Assert.StartsWith("Problem processing the dataset", page.Find(".error").TextContent.Trim());
    }

    [Fact]
    public void LanguageAndVersionDialogsChangeTheConfig()
    {
        using var ctx = fixture.Context();
        var languages = ctx.Render<LanguageChange>();
        Assert.Contains("Prerelease", languages.Markup);
        languages.FindAll("button").Single(b => b.TextContent.Contains("Français")).Click();
        // The language changes asynchronously, so the check waits up to 5 s. The completion
        // message then shows in French and the choice is kept in preferences.
        languages.WaitForAssertion(() => Assert.Equal(Language.FR, fixture.Config.TheLanguage), TimeSpan.FromSeconds(5));
        languages.WaitForAssertion(() => Assert.Contains("Changement de langue terminé", languages.Markup));
        Assert.Equal("fr", Preferences.Default.Get("language", ""));
        // Switched back and waited for, so later tests of the shared app see English.
        fixture.Config.ChangeLanguage(Language.EN);
        fixture.WaitInitialized();

        var versions = ctx.Render<ICDVersionChange>();
        Assert.Contains("2023-01", versions.Markup);
        // Clicking an older version sets it on the config at once. The test then waits for loading
        // and switches back to the version the other tests expect.
        versions.FindAll("button").Single(b => b.TextContent.Contains("2023-01")).Click();
        Assert.Contains("ICD version change complete", versions.Markup);
        Assert.Equal("2023-01-23", fixture.Config.ICDVersion);
        fixture.WaitInitialized();
        fixture.Config.ChangeICDVersion("2024-01-21");
        fixture.WaitInitialized();
    }

    [Fact]
    public void AboutShowsTheVersions()
    {
        using var ctx = fixture.Context();
        // The about page shows the program version, the classification version and the current
        // language.
        var about = ctx.Render<About>();
        Assert.Contains("DORIS version:", about.Markup);
        Assert.Contains("2024-01", about.Markup);
        Assert.Contains("English", about.Markup);
    }

    /// <summary>
    /// The T before the time part tells minutes from months: "P2M" is 2 Months while "PT2M" is 2
    /// Minutes. Converting value and type back gives the same string.
    /// </summary>
    [Theory]
    [InlineData("P12Y", 12, "Years")]
    [InlineData("PT3H", 3, "Hours")]
    [InlineData("P2M", 2, "Months")]
    [InlineData("PT2M", 2, "Minutes")]
    public void DurationHelpersRoundTrip(string duration, int value, string type)
    {
        Assert.Equal(value, Utils.DurationFromStandardGetValue(duration));
        Assert.Equal(type, Utils.DurationFromStandardGetType(duration));
        Assert.Equal(duration, Utils.DurationToStandard(value, type));
        // A unit the helper does not know gives an empty duration.
        Assert.Equal("", Utils.DurationToStandard(1, "Unknown"));
    }
}
