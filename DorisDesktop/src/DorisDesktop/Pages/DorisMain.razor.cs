/*
 * Renders the main desktop page as a hand-built Blazor render tree and handles the user actions on
 * it: opening or importing a dataset, processing it, exporting it and filtering the certificate
 * grid. Each action changes the injected DbDCProvider's OpeningStatus or ProcessingStatus and
 * re-renders through InvokeAsync, and BuildRenderTree reads those statuses to choose between the
 * footer progress, the start information and the grid. Long operations run while a one-second
 * System.Timers.Timer from TimerBasedRefresh re-renders the page, so the footer shows the
 * provider's progress counters; the caller disposes that timer when the work ends. The grid
 * fetches rows on demand through LoadData, which applies the dynamic LINQ filter and sort, pages
 * the query and keeps FilteredRowCount for the pager and header. JavaScript resize callbacks,
 * debounced, recompute how many rows fit on a page.
 */
using DorisLocalDb;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using OCT.Base;
using Radzen;
using DorisConfig;
using Microsoft.JSInterop;
using System.Globalization;
using System.Linq;
using System;
using System.Linq.Dynamic.Core;
using Radzen.Blazor;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using CommunityToolkit.Maui.Storage;
using DorisDesktop.Components;

namespace DorisDesktop.Pages
{
    /// <summary>
    /// Represents the main page of the Doris Desktop application.
    /// This class handles the initialization, data loading, and various actions related to the main page.
    /// </summary>
    [Route("/")]
    public class DorisMain : ComponentBase
    {
        /// <summary>
        /// True only while ExportTo is writing a file. It makes BuildRenderTree show the footer and
        /// selects the export branch of BuildFooterContent; both the success path and the catch
        /// block set it back to false.
        /// </summary>
        private bool Exporting = false;
        /// <summary>
        /// Progress bar mode for exports. ExportTo switches it to Indeterminate for the xlsx and
        /// anacod formats, where the footer shows a full bar with no percentage, and back to
        /// Determinate afterwards, also on failure.
        /// </summary>
        private ProgressBarMode ExportingProgressBarMode = ProgressBarMode.Determinate;
        /// <summary>
        /// Rows per grid page, passed to the grid's PageSize parameter. It starts at 30 and is
        /// replaced by CalculateGridPageSize once the window height is known.
        /// </summary>
        private int GridPageSize = 30;
        /// <summary>
        /// Time of the most recent Debounce call. Each pending debounce timer compares against it
        /// to tell whether a newer call arrived after it was started.
        /// </summary>
        private DateTime LastResizeCall = DateTime.MinValue;
        /// <summary>
        /// Filter text for which FilteredRowCount was last computed. LoadData compares against it
        /// so the full filtered count is rerun only when the filter changes, not on each page or
        /// sort change. It starts empty, matching the unfiltered case whose count OpenDataset and
        /// ImportFromFile set directly.
        /// </summary>
        private string earlierFilter = "";

        /// <summary>
        /// Hidden detail columns of the grid that the user can show through the column picker.
        /// </summary>
        private static readonly (string Property, string Title)[] HiddenDetailColumns =
        {
            ("SurgeryWasPerformed", "Surgery Was Performed"),
            ("SurgeryReason", "Surgery Reason"),
            ("AutopsyWasRequested", "Autopsy Was Requested"),
            ("AutopsyFindings", "Autopsy Findings"),
            ("MannerOfDeath", "Manner Of Death"),
            ("MannerOfDeathDateOfExternalCauseOrPoisoning", "Manner Of Death Date Of External Cause Or Poisoning"),
            ("MannerOfDeathDescriptionExternalCause", "Manner Of Death Description External Cause"),
            ("MannerOfDeathPlaceOfOccuranceExternalCause", "Manner Of Death Place Of Occurance External Cause"),
            ("FetalOrInfantDeathMultiplePregnancy", "Fetal Or Infant Death Multiple Pregnancy"),
            ("FetalOrInfantDeathStillborn", "Fetal Or Infant Death Stillborn"),
            ("FetalOrInfantDeathDeathWithin24h", "Fetal Or Infant Death Death Within 24h"),
            ("FetalOrInfantDeathBirthWeight", "Fetal Or Infant Death Birth Weight"),
            ("FetalOrInfantDeathPregnancyWeeks", "Fetal Or Infant Death Pregnancy Weeks"),
            ("FetalOrInfantDeathAgeMother", "Fetal Or Infant Death Age Mother"),
            ("FetalOrInfantDeathPerinatalDescription", "Fetal Or Infant Death Perinatal Description"),
            ("MaternalDeathWasPregnant", "MaternalDeathWasPregnant"),
            ("MaternalDeathTimeFromPregnancy", "MaternalDeathTimeFromPregnancy"),
            ("MaternalDeathPregnancyContribute", "MaternalDeathPregnancyContribute"),
        };

        /// <summary>
        /// Gets or sets the path to the input file.
        /// </summary>
        public string InputFileName { get; set; }

        public string CertKeyFilter;

        /// <summary>
        /// Gets or sets the JavaScript runtime instance.
        /// </summary>
        [Inject]
        public IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Gets or sets the Doris configuration instance.
        /// </summary>
        [Inject]
        private IDorisConfig TheDorisConfig { get; set; }

        /// <summary>
        /// Gets or sets the language resource instance.
        /// </summary>
        public ILanguageResource TheLanguageResource => TheDorisConfig.TheLanguageResource;

        /// <summary>
        /// Gets or sets the error message to be displayed.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Gets the number of certificates in the opened dataset.
        /// </summary>
        public int GridCount { get; private set; }

        /// <summary>
        /// Gets or sets the logical filter operator for the Radzen grid.
        /// </summary>
        LogicalFilterOperator TheLogicalFilterOperator = LogicalFilterOperator.And;

        /// <summary>
        /// Gets or sets the file picker instance.
        /// </summary>
        [Inject]
        public Microsoft.Maui.Storage.IFilePicker TheFilePicker { get; set; }

        /// <summary>
        /// Gets or sets the language instance.
        /// </summary>
        public Language TheLanguage => TheDorisConfig.TheLanguage;

        /// <summary>
        /// Gets or sets the dialog service instance.
        /// </summary>
        [Inject]
        DialogService TheDialogService { get; set; }

        /// <summary>
        /// Gets or sets the database death certificate provider instance.
        /// </summary>
        [Inject]
        public DbDeathCertificateProvider DbDCProvider { get; set; }

        /// <summary>
        /// Initializes the page by setting up event handlers and waiting for language initialization.
        /// </summary>
        protected override void OnInitialized()
        {
            // These handlers may run outside the renderer's dispatcher, so each one re-renders
            // through InvokeAsync, which runs StateHasChanged on the component's dispatcher as
            // Blazor requires.
            TheDorisConfig.OnInitializing += (sender, args) =>
            {
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            };

            TheDorisConfig.OnInitialized += (sender, args) =>
            {
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            };

            TheDorisConfig.OnLanguageInitialized += (sender, args) =>
            {
                InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            };

            // The first render calls L for every label, so initialization does not return until
            // the configuration reports the language resources ready; the flag is polled every 200
            // ms.
            while (TheDorisConfig.LanguageInitialized == false)
            {
                // Wait until language resources are initialized
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Runs action only if no newer Debounce call arrives within the quiet period. Each call
        /// starts its own timer and stamps LastResizeCall; when a timer fires it runs action only
        /// if more than milliseconds have passed since the latest stamp. Example with 800 ms: calls
        /// at 0 and 300 ms start two timers; the first fires near 800 ms, sees only about 500 ms
        /// since the last call and does nothing, so only the second timer's action can run.
        /// </summary>
        public void Debounce(Func<Task> action, int milliseconds = 500)
        {
            var timer = new System.Timers.Timer(milliseconds);
            timer.Elapsed += async (s, e) =>
            {
                if (DateTime.Now - LastResizeCall > TimeSpan.FromMilliseconds(milliseconds))
                    await action();
                // Disposing inside the handler stops the timer after its first tick, whether or
                // not the action ran.
                timer.Dispose();
            };
            // The stamp is taken before the timer starts, so every pending timer measures from
            // this call or a later one.
            LastResizeCall = DateTime.Now;
            timer.Start();
        }


        /// <summary>
        /// Called from JavaScript with the window height, through the DotNetObjectReference
        /// registered in OnAfterRenderAsync. Bursts of calls are debounced with an 800 ms quiet
        /// period before the page size is recomputed. The page then re-renders through InvokeAsync,
        /// because the debounce timer runs outside the renderer's dispatcher.
        /// </summary>
        [JSInvokable]
        public async Task OnBrowserResize(int windowHeight)
        {
            Debounce((async () =>
            {
                JSRuntime.InvokeVoidAsync("console.log", "resize process");
                CalculateGridPageSize(windowHeight);
                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            } ), 800);
        }
        /// <summary>
        /// Turns a window height in pixels into the number of grid rows that fit. The fixed header
        /// allowance is subtracted, the rest is divided by the row height, and the cast truncates
        /// to whole rows. Example: a height of 1000 leaves 720 px, and 720 / 37.333 is about 19.3,
        /// giving 19 rows per page.
        /// </summary>
        void CalculateGridPageSize(int windowHeight)
        {
            double itemHeight = 37.333; // Each item's height in pixels
            double headerHeight = 280; // The header of the grid
            double availableHeightForList = windowHeight- headerHeight; // Remove top row header size
            int itemsPerPage = (int)(availableHeightForList / itemHeight);

            // Only the field is set here; callers decide when to re-render so that the grid
            // receives the new PageSize.
            GridPageSize = itemsPerPage;

        }

        /// <summary>
        /// Updates the count of rows that match the current filter criteria.
        /// </summary>
        public async Task UpdateFilteredRowCount(string newFilter)
        {
            // An empty or null filter counts the whole dataset through the provider's Count
            // without running a query. Otherwise the dynamic LINQ filter string, already rewritten
            // by LoadData, is applied to the full entity query, so the result is the number of
            // matching rows across all pages, not just the visible page.
            if(string.IsNullOrEmpty(newFilter))
            {
                FilteredRowCount = DbDCProvider.Count;
            }
            else
            {
                FilteredRowCount = DbDCProvider.GetDeathCertificateEntities().Where(newFilter).Count();
            }
            // The count appears in the grid header and, through FakeCount, drives the pager, so
            // the page re-renders once the count is known.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Number of rows matching the current grid filter across all pages. It is shown in the
        /// grid header and copied to FakeCount for the pager. OpenDataset and ImportFromFile set it
        /// to the full count, and UpdateFilteredRowCount updates it when the filter changes.
        /// </summary>
        private int FilteredRowCount = 0;
        /// <summary>
        /// Total row count handed to the grid's Count parameter, so the pager can compute the
        /// number of pages while VisibleData holds only the current page. LoadData copies
        /// FilteredRowCount into it on each load.
        /// </summary>
        private int FakeCount = 0;
        /// <summary>
        /// Rows of the current page only, materialized by LoadData and passed to the grid as Data.
        /// </summary>
        private IEnumerable<DeathCertificateEntity> VisibleData { get; set; }
        /// <summary>
        /// Set while LoadData runs and passed to the grid's IsLoading parameter.
        /// </summary>
        private bool IsLoading = false;
        /// <summary>
        /// True when the last LoadData call had a non-empty filter. It shows the logical filter
        /// operator dropdown and enables the clear filters button.
        /// </summary>
        private bool HasFilter = false;
        /// <summary>
        /// Reference to the rendered grid, captured in BuildGrid. It stays null until the grid has
        /// rendered, which only happens once a dataset is open, so the open and import paths check
        /// it before Reload.
        /// </summary>
        private RadzenDataGrid<DeathCertificateEntity> TheRadzenGrid;

        /// <summary>
        /// Translates the specified text using the current language resources.
        /// </summary>
        /// <param name="text">The text to be translated.</param>
        /// <returns>The translated text.</returns>
        public string L(string text)
        {
            // Looks up a resource key in the configured language resource for the current
            // language; every visible label on the page goes through this method.
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        /// <summary>
        /// On the first render only, hands this component to the JavaScript resize helper so it can
        /// later call OnBrowserResize, then reads the current window height and sizes the grid
        /// page. Nothing here forces a render, so the new GridPageSize is used when the page next
        /// renders.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var dotNetObjectReference = DotNetObjectReference.Create(this);
                JSRuntime.InvokeVoidAsync("ResizeHelper.registerResizeCallback", dotNetObjectReference);
                var windowHeight = await JSRuntime.InvokeAsync<int>("ResizeHelper.getWindowHeight");
                CalculateGridPageSize(windowHeight);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Opens a dialog to select and open a Doris dataset file.
        /// </summary>
        public async Task OpenDataset()
        {
            // The picker filter lists the dataset extension per platform: the WinUI entry has a
            // leading dot, the macOS entry a bare extension.
            var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.WinUI, new[] { ".dorisdb" } },
                    { DevicePlatform.macOS, new[] { "dorisdb" } },
                });

            PickOptions options = new()
            {
                FileTypes = customFileType,
            };
            try
            {
                // A new attempt clears any earlier error so that the footer no longer shows it.
                Error = null;
                var result = await TheFilePicker.PickAsync(options);
                // A null result means the picker was closed without choosing a file, and the page
                // is left unchanged.
                if (result != null)
                {

                    // Switching to OpeningDb before the long open makes BuildRenderTree show the
                    // opening spinner in the footer, disables the Data menu and hides the start
                    // information.
                    DbDCProvider.OpeningStatus = OpeningStatusEnum.OpeningDb;

                    await InvokeAsync(() =>
                    {
                        StateHasChanged();
                    });
                    // The short pause gives the renderer time to draw the spinner before the
                    // provider starts opening the file.
                    await Task.Delay(300);

                    // DbOpen is passed as the target status; BuildRenderTree shows the dataset
                    // grid only when OpeningStatus is DbOpen.
                    await DbDCProvider.OpenDorisDb(result.FullPath, OpeningStatusEnum.DbOpen);

                    // A freshly opened dataset has no filter applied yet, so the filtered count
                    // starts equal to the full count.
                    GridCount = DbDCProvider.Count;
                    FilteredRowCount = GridCount;

                    // When a dataset was already showing, the existing grid reloads its rows from
                    // the new dataset; on a first open the grid is created at the next render and
                    // loads through LoadData then.
                    if (TheRadzenGrid != null)
                        await TheRadzenGrid.Reload();

                    await InvokeAsync(() =>
                    {
                        StateHasChanged();
                    });
                    await Task.Delay(300);
                }
            }
            catch (Exception ex)
            {
                Error = L("DORIS_UI_ProblemOpeningDataset");
                JSRuntime.InvokeVoidAsync("console.log", "file picker exception" + ex.Message);
                // On any failure the provider is returned to NoDbOpen, which shows the start
                // information again in place of a half-open dataset.
                DbDCProvider.OpeningStatus = OpeningStatusEnum.NoDbOpen;
            }
        }

        /// <summary>
        /// Opens a dialog to select and import a dataset file in JSON, CSV or Excel format.
        /// </summary>
        public async Task ImportFromFile()
        {
            // Accepted import formats are JSON, CSV and Excel, listed per platform in the same dot
            // and no-dot forms as in OpenDataset.
            var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.WinUI, new[] { ".json", ".csv", ".xlsx" } },
                    { DevicePlatform.macOS, new[] { "json", "csv", "xlsx" } },
                });

            PickOptions options = new()
            {
                FileTypes = customFileType,
            };
            System.Timers.Timer timer = null;
            try
            {
                Error = null;
                var result = await TheFilePicker.PickAsync(options);

                if (result != null)
                {
                    // The status in force before the import is saved so that a cancelled
                    // confirmation or name dialog can restore it, leaving an already open dataset
                    // visible.
                    var statusBefore = DbDCProvider.OpeningStatus;
                    DbDCProvider.OpeningStatus = OpeningStatusEnum.ImportingIntoDb;

                    await InvokeAsync(() =>
                    {
                        StateHasChanged();
                    });
                    
                    // The import needs the configuration fully initialized, so it waits here after
                    // the footer has switched to the importing state.
                    await CheckAndWaitForDorisConfigInitialization();
                    
                    // Tabular files, CSV and xlsx, need an explicit confirmation that shows three
                    // localized message lines; JSON files skip it.
                    if(!result.FileName.EndsWith("json", StringComparison.OrdinalIgnoreCase))
                    {
                        var line1 = L("DORIS_UI_TabularImportMessage1");
                        var line2 = L("DORIS_UI_TabularImportMessage2");
                        var line3 = L("DORIS_UI_TabularImportMessage3");

                        bool? confirmation = await TheDialogService.Confirm($"<p>{line1}</p><p>{line2}</p><p>{line3}</p>", "",
                            new ConfirmOptions() { OkButtonText = L("DORIS_UI_OK"), CancelButtonText = L("DORIS_UI_Cancel")});

                        // Cancel returns false and closing the dialog returns null; both abort the
                        // import and restore the earlier status.
                        if (!confirmation.HasValue || confirmation.Value == false)
                        {
                            DbDCProvider.OpeningStatus = statusBefore;
                            return;
                        }

                    }

                    // Ask for the dataset name
                    var fn = result.FullPath;
                    var fileInfo = new System.IO.FileInfo(fn);
                    // Suggested dataset name: the picked file name without its extension. Example:
                    // "deaths.csv" has length 10 and the extension ".csv" has length 4, giving
                    // "deaths".
                    var fnWithoutExt = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
                    bool fileNotSet;
                    string fileName;
                    do
                    {
                        // FileNameDlg receives the dataset extension, the default dataset folder
                        // and the suggested name, and returns the chosen name without extension,
                        // or null when cancelled.
                        fileName = await TheDialogService.OpenAsync<FileNameDlg>("", new Dictionary<string, object>() { { "Extension", "dorisdb" }, { "Folder", TheDorisConfig.DefaultDatasetFolder } , { "FileName", fnWithoutExt } }, new DialogOptions() { Width = "50%", ShowClose = false, ShowTitle = false });
                        
                        if (fileName == null)
                        {
                            DbDCProvider.OpeningStatus = statusBefore;
                            return;
                        }
                        fileNotSet = false;
                        // The name counts as taken if a file with that name and the ".dorisdb"
                        // extension already exists in the default dataset folder.
                        if (System.IO.File.Exists(Path.Combine(TheDorisConfig.DefaultDatasetFolder, fileName + ".dorisdb"))) 
                        {
                            // Show popup and repeat until unique name provided or cancel pressed
                            string line = L("DORIS_UI_FileAlreadyExists");
                            await TheDialogService.Alert(line + " <br/> " + fileName + ".dorisdb", "", 
                                new ConfirmOptions() { OkButtonText = L("DORIS_UI_OK")});
                            // The dialog reopens prefilled with the name just typed, so the user
                            // can edit it instead of starting again from the source file name.
                            fnWithoutExt = fileName;
                            fileNotSet = true;
                        }
                    } while (fileNotSet);

                    // JSON files are imported directly. The one-second refresh timer keeps
                    // re-rendering so that the footer reads the provider's import counters while
                    // the import runs.
                    if (result.FileName.EndsWith("json", StringComparison.OrdinalIgnoreCase))
                    {
                        timer = TimerBasedRefresh(1000);

                        await DbDCProvider.ImportFromJsonAsync(result.FullPath, fileName);
                        GridCount = DbDCProvider.Count;
                        FilteredRowCount = GridCount;

                        if (TheRadzenGrid != null)
                            await TheRadzenGrid.Reload();

                        await InvokeAsync(() =>
                        {
                            StateHasChanged();
                        });
                        await Task.Delay(300);

                        // Disposing the timer ends the periodic re-rendering. The JSON path is
                        // then finished, because the tabular branch below only runs for other
                        // extensions.
                        timer.Dispose();
                    }
                    else if (result.FileName.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
                    {
                        // Excel files are first converted to CSV and fn is pointed at the
                        // converted file, so xlsx imports continue through the CSV branch below.
                        fn = ExcelToCsv.ConvertExcelToCsv(fn);
                    }

                    if (!result.FileName.EndsWith("json", StringComparison.OrdinalIgnoreCase))
                    {
                        timer = TimerBasedRefresh(1000);
                        // CSV input, either original or converted from xlsx, is imported with a
                        // comma as the separator under the chosen dataset name.
                        await DbDCProvider.ImportFromCSVAsync(fn, ",", fileName);

                        GridCount = DbDCProvider.Count;
                        FilteredRowCount = GridCount;

                        if (TheRadzenGrid != null)
                            await TheRadzenGrid.Reload();

                        await InvokeAsync(() =>
                        {
                            StateHasChanged();
                        });
                        await Task.Delay(400);
                        timer.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The refresh timer exists only if the failure happened after an import had
                // started, hence the null check.
                timer?.Dispose();
                Error = L("DORIS_UI_ProblemImportingFile");
                JSRuntime.InvokeVoidAsync("console.log", "file picker exception" + ex.Message);
                // After any import failure no dataset is open, so the start information is shown
                // again with the error in the footer.
                DbDCProvider.OpeningStatus = OpeningStatusEnum.NoDbOpen;
            }
            // Success and failure both end with a render, so the footer drops the importing state
            // or shows the error.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
            
        }


        /// <summary>
        /// Returns only once the configuration reports Initialized, checking every 500 ms without
        /// blocking the caller's thread. Import and both processing paths await it before using the
        /// provider.
        /// </summary>
        private async Task CheckAndWaitForDorisConfigInitialization()
        {
            while (TheDorisConfig.Initialized == false)
            {
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Creates a timer that will refresh the UI periodically.
        /// </summary>
        private System.Timers.Timer TimerBasedRefresh(int intevalInMilliSeconds, bool includeDelay = false)
        {
            // The timer starts ticking as soon as it is returned and repeats every interval until
            // it is disposed. The caller owns it and must dispose it on each exit path to stop the
            // re-rendering.
            System.Timers.Timer timer = new System.Timers.Timer
            {
                Interval = intevalInMilliSeconds // set up the timer interval in milliseconds
            };
            // Ticks arrive on a thread-pool thread, so the render is marshalled with InvokeAsync.
            // With includeDelay set, each tick also waits 100 ms after the render.
            timer.Elapsed += async (s, e) =>
            {
                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });

                if (includeDelay) await Task.Delay(100);

            };
            timer.AutoReset = true;
            timer.Enabled = true;
            return timer;
        }

        /// <summary>
        /// Shared body of Process and ForceReprocess; forceReprocess is handed straight to the
        /// provider. The provider's Process runs on the thread pool through Task.Run, which keeps
        /// the dispatcher free to render the progress that the one-second refresh timer requests.
        /// </summary>
        async Task InnerProcess(bool forceReprocess)
        {
            var timer = TimerBasedRefresh(1000);

            var processTask = Task.Run(() =>
            {
                DbDCProvider.Process(forceReprocess);
            });

            // A render and a short pause before awaiting the work let the footer appear while
            // processing starts.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
            await Task.Delay(300);
            try
            {
                // Awaiting the task rethrows here any exception raised inside the provider's
                // Process, so the catch below handles it.
                await processTask;
            }
            catch (Exception ex)
            {
                // On failure the refresh timer is stopped, the error is shown in the footer and
                // the completion alert is skipped.
                timer.Dispose();
                Error = L("DORIS_UI_ProblemProcessingDataset");
                JSRuntime.InvokeVoidAsync("console.log", "exception" + ex.Message);
                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });
                return;
            }


            // On success the grid reloads its rows so the computed results appear, and the render
            // picks up the result columns that BuildGridColumns adds when the status is Processed
            // or PartiallyProcessed.
            timer.Dispose();

            if (TheRadzenGrid != null)
                await TheRadzenGrid.Reload();

            await InvokeAsync(() =>
            {
                StateHasChanged();
            });

            // Show popup
            await TheDialogService.Alert(L("DORIS_UI_DatasetProcessingComplete"), "", new ConfirmOptions() { OkButtonText = L("DORIS_UI_OK")});
        }

        /// <summary>
        /// Processes the opened dataset. This includes autocoding death certificates.
        /// </summary>
        public async Task Process()
        {
            // Setting Processing first disables the Data menu, shows the footer and switches
            // BuildFooterContent to the processing progress bar before any work starts.
            DbDCProvider.ProcessingStatus = ProcessingStatusEnum.Processing;

            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
            await Task.Delay(300);
            await CheckAndWaitForDorisConfigInitialization();
            
            // Passes false for forceReprocess; ForceReprocess takes the same path with true.
            await this.InnerProcess(false);
        }

        /// <summary>
        /// Reprocesses the opened dataset. This includes autocoding death certificates.
        /// </summary>
        public async Task ForceReprocess()
        {

            // Same steps as Process but with forceReprocess set to true. The menu only enables
            // this entry when a dataset is open and already processed.
            DbDCProvider.ProcessingStatus = ProcessingStatusEnum.Processing;

            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
            await Task.Delay(300);
            await CheckAndWaitForDorisConfigInitialization();
            await this.InnerProcess(true);
        }

        /// <summary>
        /// Opens the about dialog.
        /// </summary>
        public async Task OpenAbout()
        {
            // Side dialogs on this page close on a click outside them and show no mask, so the
            // page stays visible next to them.
            await TheDialogService.OpenSideAsync<Components.About>(L("DORIS_UI_About"), options: new SideDialogOptions() { CloseDialogOnOverlayClick = true, ShowMask = false } );
        }

        /// <summary>
        /// Opens the information dialog for the currently opened dataset.
        /// </summary>
        public async Task OpenDatabaseInfo()
        {
            // Same side dialog settings as OpenAbout, limited to 40% of the width.
            await TheDialogService.OpenSideAsync<Components.DatabaseInfo>(L("DORIS_UI_DatasetInformation"), options: new SideDialogOptions() { CloseDialogOnOverlayClick = true, ShowMask = false, Width = "40%" } );
        }

        /// <summary>
        /// Exports the current dataset to CSV format.
        /// </summary>
        public async Task ExportToCsv()
        {
            await ExportTo(csv);
        }


        /// <summary>
        /// Exports the current dataset to Excel format.
        /// </summary>
        public async Task ExportToExcel()
        {
            await ExportTo(xls);
        }

        /// <summary>
        /// Exports the current dataset to JSON format.
        /// </summary>
        public async Task ExportToJson()
        {
            await ExportTo(json);
        }

        /// <summary>
        /// Exports the current dataset to ANACOD format.
        /// </summary>
        public async Task ExportToAnacod()
        {
            await ExportTo(anacod);
        }

        /// <summary>
        /// Export format keys used by the four export entry points and matched in the switch of
        /// ExportTo. Each key is also the file extension, except anacod, whose files are written
        /// with the csv extension.
        /// </summary>
        const string csv = "csv";
        const string xls = "xlsx";
        const string json = "json";
        const string anacod = "anacod";
        /// <summary>
        /// Shared export flow: check processing, pick a target folder, ask for a file name that
        /// does not yet exist there, then run the provider's exporter for the format while the
        /// footer shows progress, and finally report the file name the provider returns.
        /// </summary>
        async Task ExportTo(string fileFormat)
        {
            string fileFormatExtension = fileFormat; // same except for "anacod", which is exported as ".csv";
            if(fileFormatExtension == anacod)
                fileFormatExtension = csv;

            // An unprocessed dataset is exported only after the user confirms through
            // CheckProcessed; declining ends the export without a message.
            if (await CheckProcessed())
            {
                System.Timers.Timer timer = null;
                try
                {
                    var cancellationTokenSource = new CancellationTokenSource();

                   // The folder picker opens at the user's Documents folder.
                   FolderPickerResult res = await FolderPicker.PickAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), cancellationTokenSource.Token);

                    // A dismissed folder picker yields no folder, and the export ends without a
                    // message.
                    if (res.Folder != null)
                    {
                        bool fileNotSet;
                        string fileName;
                        do
                        {
                            // The suggested name is the dataset file name without ".dorisdb".
                            // Example: "deaths.dorisdb" gives "deaths".
                            fileName = await TheDialogService.OpenAsync<FileNameDlg>("", new Dictionary<string, object>() { { "Extension", fileFormatExtension }, { "Folder", res.Folder.Path } , { "FileName", DbDCProvider.DorisDbFileNameWOExtension} }, new DialogOptions() { Width = "50%", ShowClose = false, ShowTitle = false });

                            if (fileName == null)
                            {
                                // Cancelling the name dialog ends the export; no refresh timer has
                                // been created yet at this point.
                                return;
                            }
                            fileNotSet = false;
                            // The existence check uses the chosen folder and the format's
                            // extension, so for anacod an existing ".csv" file with that name
                            // counts as taken.
                            if (System.IO.File.Exists(Path.Combine(res.Folder.Path, fileName + "." + fileFormatExtension))) // if file already exists do not save
                            {
                                // Show popup and repeat until unique name provided or cancel pressed
                                string line = L("DORIS_UI_FileAlreadyExists");
                                await TheDialogService.Alert(line + " <br/> " + fileName + "." + fileFormatExtension, "",
                                    new ConfirmOptions() { OkButtonText = L("DORIS_UI_OK") });
                                fileNotSet = true;
                            }
                        } while (fileNotSet);
                        
                        // Refresh starts only after all dialogs are done, so the footer's export
                        // progress is re-rendered every second while the export runs.
                        timer = TimerBasedRefresh(1000);

                        Exporting = true;
                        switch(fileFormat)
                        {
                            case csv:
                                // The exporters return the name of the file they wrote, which
                                // replaces the user's choice in the completion message.
                                fileName = await DbDCProvider.ExportToCsv(res.Folder.Path, fileName);
                                break;
                            case xls:
                                // For xlsx the bar switches to indeterminate and is rendered
                                // before the export starts, so no percentage is shown for this
                                // format.
                                ExportingProgressBarMode = ProgressBarMode.Indeterminate;
                                await InvokeAsync(() =>
                                {
                                    StateHasChanged();
                                });
                                fileName = await DbDCProvider.ExportToExcel(res.Folder.Path, fileName);
                                ExportingProgressBarMode = ProgressBarMode.Determinate;
                                break;
                            case json:
                                // The JSON and anacod exporters are called through Task.Run, so
                                // they start on the thread pool and the dispatcher stays free to
                                // render the footer.
                                fileName = await Task.Run(() => DbDCProvider.ExportToJson(res.Folder.Path, fileName));
                                break;
                            case anacod:
                                ExportingProgressBarMode = ProgressBarMode.Indeterminate;
                                await InvokeAsync(() =>
                                {
                                    StateHasChanged();
                                });
                                fileName = await Task.Run(() => DbDCProvider.ExportToAnacod(res.Folder.Path, fileName));
                                ExportingProgressBarMode = ProgressBarMode.Determinate;
                                break;
                            default:
                                // Any other format key throws; the catch below turns it into the
                                // export error message.
                                throw new Exception("Unknown export option");
                        }
                        // Clearing the flag and rendering removes the export footer before the
                        // completion alert is shown.
                        Exporting = false;

                        await InvokeAsync(() =>
                        {
                            StateHasChanged();
                        });
                        await Task.Delay(300);

                        timer.Dispose();

                        // Show popup
                        await TheDialogService.Alert(L("DORIS_UI_ExportComplete") + ": " + fileName, "", new ConfirmOptions() { OkButtonText = L("DORIS_UI_OK") });
                    }
                    
                }
                catch (Exception ex)
                {
                    // Failure resets each piece of export state, so the footer shows only the
                    // error message.
                    timer?.Dispose();
                    Exporting = false;
                    ExportingProgressBarMode = ProgressBarMode.Determinate;
                    Error = L("DORIS_UI_ProblemExportingFile");
                    JSRuntime.InvokeVoidAsync("console.log", "file picker exception" + ex.Message);
                }
            }
        }

        
        /// <summary>
        /// Checks if the dataset has been processed before performing certain actions.
        /// </summary>
        /// <returns>True if the dataset is processed or the user chooses to continue, otherwise false.</returns>
        public async Task<bool> CheckProcessed()
        {
            // Any status other than Processed, including PartiallyProcessed, asks for
            // confirmation. Only an explicit Yes returns true; Cancel gives false, and a dismissed
            // dialog gives null, which also counts as false.
            if(DbDCProvider.ProcessingStatus != ProcessingStatusEnum.Processed)
            {
                bool? confirmation = await TheDialogService.Confirm($"{L("DORIS_UI_DatasetNotProcessed")}", "", 
                    new ConfirmOptions() { OkButtonText = L("DORIS_DC_General_Yes"), CancelButtonText = L("DORIS_UI_Cancel") });
                return confirmation == true;
            }
            return true;
        }

        /// <summary>
        /// Opens the dialog to change the current language of the application.
        /// </summary>
        public async Task ChangeLanguage()
        {
            // The language picker opens as a modal dialog with a title and a close button, half
            // the window wide.
            await TheDialogService.OpenAsync<DorisDesktop.Components.LanguageChange>(L("DORIS_UI_ChangeLanguage"),
                                    null, new DialogOptions(){ ShowTitle = true, ShowClose = true, Width = "50%"});
        }

        /// <summary>
        /// Opens the dialog to change the current ICD revision.
        /// </summary>
        public async Task ChangeICDVersion()
        {
            await TheDialogService.OpenAsync<DorisDesktop.Components.ICDVersionChange>(L("DORIS_UI_ChangeICDVersion"),
                                    null, new DialogOptions(){ ShowTitle = true, ShowClose = true, Width = "50%"});
        }

        /// <summary>
        /// Filters the dataset to show records with import text issues.
        /// </summary>
        public async Task FilterTextToCodeIssues()
        {
            // Each column filter is cleared first so that only the text-to-code issue filter
            // applies. BuildGridColumns always adds the TextMatchHasIssues column, hidden, so this
            // lookup finds it even though it is not displayed.
            foreach(var column in TheRadzenGrid.ColumnsCollection)
            {
                column.ClearFilters();
            }

            var col = TheRadzenGrid.ColumnsCollection.Where(c => c.Property == "TextMatchHasIssues").FirstOrDefault();
            // Setting the column's filter value and operator and then reloading makes the grid
            // build a new filter string and call LoadData, which also recounts the filtered rows.
            col.SetFilterValue("true", true);
            col.SetFilterOperator(FilterOperator.Equals);
            await TheRadzenGrid.Reload();
        }

        /// <summary>
        /// Clears all active filters in the grid.
        /// </summary>
        public async Task ClearFilters()
        {
            // Clearing every column filter, restoring the And operator and resetting the grid
            // leaves no filter, so the next LoadData gets an empty filter and HasFilter becomes
            // false.
            foreach(var column in TheRadzenGrid.ColumnsCollection)
            {
                column.ClearFilters();
            }

            TheLogicalFilterOperator = LogicalFilterOperator.And;

            TheRadzenGrid.Reset(true);
            // Returning to the first page with a forced reload runs LoadData, which recounts
            // because the filter text has changed back to empty.
            await TheRadzenGrid.FirstPage(true);
        }
        /// <summary>
        /// Filters the dataset to show records with processing issues.
        /// This includes records with rejections or warnings during processing.
        /// </summary>
        public async Task FilterProcessingIssues()
        {
            foreach(var column in TheRadzenGrid.ColumnsCollection)
            {
                column.ClearFilters();
            }

            // The Reject and Warnings columns exist only when the dataset is Processed or
            // PartiallyProcessed, and the button for this filter is shown only once it is
            // Processed.
            var rejectCol = TheRadzenGrid.ColumnsCollection.Where(c => c.Property == "Reject").FirstOrDefault();
            rejectCol.SetFilterValue("true", true);
            rejectCol.SetFilterOperator(FilterOperator.Equals);

            // Warnings uses IsNotNull, so any record with a warnings value matches, whatever the
            // filter value set just above.
            var warningsCol = TheRadzenGrid.ColumnsCollection.Where(c => c.Property == "Warnings").FirstOrDefault();
            warningsCol.SetFilterValue("true", true);
            warningsCol.SetFilterOperator(FilterOperator.IsNotNull);

            // Or combines the two column filters, so a record matches if it is rejected or has
            // warnings. The same field feeds the grid's LogicalFilterOperator parameter and the
            // operator dropdown shown while a filter is active.
            TheLogicalFilterOperator = LogicalFilterOperator.Or;
            await Task.Delay(200);
            await TheRadzenGrid.Reload();
        }


        /// <summary>
        /// Opens a dialog to set the default folder location for dataset files.
        /// </summary>
        public async Task SetDefaultDatasetFolder()
        {
            try
            {
                // The confirmation shows the current dataset folder between two localized lines;
                // only Yes continues to the folder picker.
                var confirmation = await TheDialogService.Confirm($"{L("DORIS_UI_CurrentFolderForDorisDatasets")} <br/> {TheDorisConfig.DefaultDatasetFolder}<br/> {L("DORIS_UI_ConfirmDatasetFolderChange")}", "", 
                    new ConfirmOptions() { OkButtonText = L("DORIS_DC_General_Yes"), CancelButtonText = L("DORIS_UI_Cancel") });

                if (confirmation.Value)
                {                
                    var cancellationTokenSource = new CancellationTokenSource();

                    FolderPickerResult res = await FolderPicker.PickAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), cancellationTokenSource.Token);
                    // A cancelled pick gives no folder and leaves the dataset folder as it was.
                    if (res.Folder == null)
                        return;
                    // The new folder updates the running configuration and is written to MAUI
                    // Preferences under "defaultDatasetFolder", which keeps it between runs of the
                    // application.
                    TheDorisConfig.DefaultDatasetFolder = res.Folder.Path;
                    Microsoft.Maui.Storage.Preferences.Default.Set("defaultDatasetFolder", TheDorisConfig.DefaultDatasetFolder);

                    // Show popup
                    string line = L("DORIS_UI_DatasetFolderChanged");
                    await TheDialogService.Alert(line + "<br/> " + TheDorisConfig.DefaultDatasetFolder, "", new ConfirmOptions() { OkButtonText = L("DORIS_UI_OK") });
                }
            }
            catch (Exception ex)
            {
                // A failure in the dialogs, the picker or the preferences store is shown as a
                // footer error and logged to the browser console.
                Error = L("DORIS_UI_ProblemChangingDefaultDatasetLocation");
                JSRuntime.InvokeVoidAsync("console.log", "exception" + ex.Message);
            }
        }


        /// <summary>
        /// Handles the selection of a row in the Radzen grid.
        /// Opens a dialog to display details of the selected death certificate.
        /// </summary>
        /// <param name="entity">The selected death certificate entity.</param>
        public async Task OnRowSelected(DeathCertificateEntity entity)
        {
            // The details open in a full-width side dialog titled with the certificate's Id, which
            // receives the entity itself as TheDeathCertificateEntity; the Id button in the first
            // grid column leads here.
            await TheDialogService.OpenSideAsync<Components.DeathCertificateComponent>($"{L("DORIS_DC_DeathCertificate")} ({entity.Id})", new Dictionary<string, object> { { "TheDeathCertificateEntity", entity } }, options: new SideDialogOptions() { CloseDialogOnOverlayClick = true, ShowMask = false, ShowTitle = true, Width = "100%" });
        }

        /// <summary>
        /// Loads data for the Radzen data grid based on the specified filter, sorting, and paging arguments.
        /// </summary>
        /// <param name="args">The load data arguments containing filter, sorting, and paging information.</param>
        private async Task LoadData(LoadDataArgs args)
        {
            // Called by the grid whenever it needs rows: on first render, on paging, sorting and
            // filtering, and on Reload. Only the requested page is materialized into VisibleData;
            // the total comes from FilteredRowCount.
            IsLoading = true;

            HasFilter = args.Filter != "";

            // Yielding lets the page render the loading state before the query runs.
            await Task.Yield(); // To prevent blocking

            var query = DbDCProvider.GetDeathCertificateEntities();
            // Apply filtering using System.Linq.Dynamic
            string newFilter = args.Filter;
            // Filter strings come from the grid in System.Linq.Dynamic.Core syntax and are applied
            // to the provider's query as they are, apart from the rewrite below.
            if (!string.IsNullOrEmpty(args.Filter))
            {
                // Special condition to filter by missing autocoding
                newFilter = args.Filter.Replace("== \"\"", "== null").Replace("!= \"\"", "!= null");
                // Because of the rewrite, a filter part such as CauseOfDeathCodeA == "" reaches
                // the query as CauseOfDeathCodeA == null, and != "" as != null, so the filter
                // selects rows whose value is missing instead of rows holding an empty string.
                query = query.Where(newFilter);
            }

            // The full-dataset count is rerun only when the filter differs from the last counted
            // one; the comparison uses the rewritten filter, the same text passed to
            // UpdateFilteredRowCount.
            if(earlierFilter != newFilter)
            {
                await UpdateFilteredRowCount(newFilter);
                earlierFilter = newFilter;
            }

            // Apply sorting
            if (!string.IsNullOrEmpty(args.OrderBy))
            {
                // Sort order is a dynamic LINQ OrderBy string from the grid, applied after
                // filtering and before paging.
                query = query.OrderBy(args.OrderBy);
            }

            // Copying here keeps the pager's total in step with the count that was just
            // recomputed.
            FakeCount = FilteredRowCount;

            // Skip and Top come from the grid's pager. Example: with 19 rows per page, the third
            // page asks for Skip 38 and Top 19, and only those 19 rows are read into the list.
            VisibleData = query.Skip(args.Skip.Value)
                   .Take(args.Top.Value)
                   .ToList();

            IsLoading = false;
        }

        /// <summary>
        /// Builds the page: title, menu, status footer, start information and the dataset grid.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Blazor diffs render trees by these sequence numbers, so each one is a fixed constant
            // for its place in the code. Gaps such as 7 to 10 are allowed, and the helper methods
            // use regions to get their own numbering.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "top-row  pt-4 pb-4");
            builder.AddMarkupContent(2, "<img src=\"logo.png\" height=\"80\" class=\"m-4\">");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "doristitle");
            builder.AddMarkupContent(5, "<h1 style=\"color:#0050A0\">DORIS</h1>");
            builder.OpenElement(6, "h2");
            builder.AddContent(7, L("DORIS_Web_Main_SecondaryTitle"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "article");
            builder.AddAttribute(11, "class", "content px-4");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "menu");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "material-icons-two-tone");
            builder.OpenComponent<RadzenMenu>(16);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)BuildMenu);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The footer appears while a dataset is opening or importing, while processing or
            // exporting runs, or while an error is pending; BuildFooterContent decides what it
            // shows.
            if (DbDCProvider.OpeningStatus == OpeningStatusEnum.ImportingIntoDb
                || DbDCProvider.OpeningStatus == OpeningStatusEnum.OpeningDb
                || DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processing
                || Exporting
                || Error != null)
            {
                builder.OpenComponent<RadzenFooter>(20);
                builder.AddAttribute(21, "ChildContent", (RenderFragment)BuildFooterContent);
                builder.CloseComponent();
            }

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "messagearea");
            // A placeholder dot fills the message area until the configuration finishes
            // initializing.
            if (!TheDorisConfig.Initialized)
            {
                builder.AddMarkupContent(32, "<span>.</span>");
            }
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "wrapper");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "topsection");
            // Start information is shown only with no dataset open and the dataset view only with
            // one fully open, so during opening or importing neither is shown.
            if (DbDCProvider.OpeningStatus == OpeningStatusEnum.NoDbOpen)
            {
                builder.OpenComponent<DorisInfo>(44);
                builder.AddComponentParameter(45, "TheLanguage", TheDorisConfig.TheLanguage);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "bottomsection");
            if (DbDCProvider.OpeningStatus == OpeningStatusEnum.DbOpen)
            {
                BuildDatasetView(builder);
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Enabled states are derived from the provider's two statuses on each render. Example:
        /// while a file is importing, OpeningStatus is ImportingIntoDb and the Data menu is
        /// disabled; once the status is DbOpen and processing is not running, open, import and
        /// export become available.
        /// </summary>
        private void BuildMenu(RenderTreeBuilder builder)
        {
            bool datasetOpened = DbDCProvider.OpeningStatus == OpeningStatusEnum.DbOpen;
            bool datasetProcessed = DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processed;

            // The Data menu is usable only with no dataset or a fully open one, and never while
            // processing runs.
            AddMenuItem(builder, 0, L("DORIS_UI_Data"), "folder_open",
                disabled: (DbDCProvider.OpeningStatus != OpeningStatusEnum.NoDbOpen && DbDCProvider.OpeningStatus != OpeningStatusEnum.DbOpen) || DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processing,
                childContent: dataMenu =>
                {
                    AddMenuItem(dataMenu, 0, L("DORIS_UI_OpenDorisDataset"), "open_in_new", OpenDataset);
                    AddMenuItem(dataMenu, 1, L("DORIS_UI_Import"), "upload_file", ImportFromFile);
                    AddMenuItem(dataMenu, 2, L("DORIS_UI_Export"), "save", disabled: !datasetOpened,
                        childContent: exportMenu =>
                        {
                            AddMenuItem(exportMenu, 0, L("DORIS_UI_ExportExcel"), "save", ExportToExcel);
                            AddMenuItem(exportMenu, 1, L("DORIS_UI_ExportCSV"), "save", ExportToCsv);
                            AddMenuItem(exportMenu, 2, L("DORIS_UI_ExportJSON"), "save", ExportToJson);
                            AddMenuItem(exportMenu, 3, L("DORIS_UI_ExportANACOD"), "save", ExportToAnacod);
                        });
                    AddMenuItem(dataMenu, 3, L("DORIS_UI_DatasetInformation"), "info", OpenDatabaseInfo, !datasetOpened);
                });

            AddMenuItem(builder, 1, L("DORIS_Web_WS_Compute"), "loop", disabled: !datasetOpened,
                childContent: computeMenu =>
                {
                    // Once processed, this entry reads as already processed and is disabled;
                    // reprocessing is then reached through the Advanced submenu, which needs an
                    // open, processed dataset.
                    AddMenuItem(computeMenu, 0, datasetProcessed ? L("DORIS_UI_CertificatesHaveBeenProcessed") : L("DORIS_UI_ProcessCertificates"), "loop", Process, datasetProcessed);
                    AddMenuItem(computeMenu, 1, L("DORIS_UI_Advanced"), null, disabled: !datasetOpened || !datasetProcessed,
                        childContent: advancedMenu =>
                        {
                            AddMenuItem(advancedMenu, 0, L("DORIS_UI_ReProcessCertificates"), "loop", ForceReprocess, !datasetOpened || !datasetProcessed);
                        });
                });

            AddMenuItem(builder, 2, L("DORIS_Web_WS_Settings"), "settings",
                childContent: settingsMenu =>
                {
                    AddMenuItem(settingsMenu, 0, L("DORIS_UI_ChangeLanguage"), "language", ChangeLanguage);
                    AddMenuItem(settingsMenu, 1, L("DORIS_UI_ChangeICDVersion"), "manage_history", ChangeICDVersion);
                    AddMenuItem(settingsMenu, 2, L("DORIS_UI_ChangeDatasetFolder"), "folder_open", SetDefaultDatasetFolder);
                });

            // Info entries with a path navigate to reference pages instead of running a click
            // handler; the dataset information entry repeats the one in the Data menu.
            AddMenuItem(builder, 3, L("Info"), "help",
                childContent: infoMenu =>
                {
                    AddMenuItem(infoMenu, 0, L("User_Guide"), "menu_book", path: "https://docs.example/doris/en/doris-desktop-user-guide/");
                    AddMenuItem(infoMenu, 1, L("DORIS_UI_ExcelCSVFormatSpecification"), "description", path: "https://docs.example/doris/en/csv-excel-format/");
                    AddMenuItem(infoMenu, 2, L("DORIS_UI_StandardDeathCertificateSpecification"), "description", path: "https://docs.example/doris/en/json-format/");
                    AddMenuItem(infoMenu, 3, L("ICD-11_Reference_Guide"), "menu_book", path: "https://cdn.example/icd11referenceguide/en/html/index.html");
                    AddMenuItem(infoMenu, 4, L("DORIS_UI_DatasetInformation"), "info", OpenDatabaseInfo, !datasetOpened);
                    AddMenuItem(infoMenu, 5, L("DORIS_UI_About"), "info", OpenAbout);
                });
        }

        /// <summary>
        /// Adds one RadzenMenuItem. OpenRegion gives each call its own sequence numbering, so the
        /// fixed numbers 0 to 6 inside cannot clash between sibling items or nested submenus.
        /// Click, Icon, Path and child items are set only when supplied, and a childContent that
        /// calls this method again builds a submenu.
        /// </summary>
        private void AddMenuItem(RenderTreeBuilder builder, int sequence, string text, string icon, Func<Task> click = null, bool disabled = false, string path = null, RenderFragment childContent = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenMenuItem>(0);
            if (click != null)
                builder.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, click));
            builder.AddComponentParameter(2, "Text", text);
            if (icon != null)
                builder.AddComponentParameter(3, "Icon", icon);
            builder.AddComponentParameter(4, "Disabled", disabled);
            if (path != null)
                builder.AddComponentParameter(5, "Path", path);
            if (childContent != null)
                builder.AddAttribute(6, "ChildContent", childContent);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows the status of one running operation, checked in a fixed order: importing, opening,
        /// processing, exporting. Counts use en-US N0 formatting, so 12345 shows as "12,345"
        /// whatever the machine culture. A pending error is added below the status.
        /// </summary>
        private void BuildFooterContent(RenderTreeBuilder builder)
        {
            var culture = CultureInfo.CreateSpecificCulture("en-US");

            if (DbDCProvider.OpeningStatus == OpeningStatusEnum.ImportingIntoDb)
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "messagetext");
                builder.AddContent(2, L("DORIS_UI_Importing"));
                builder.AddContent(3, ":");
                builder.CloseElement();
                // When RecordsInFileBeingImported is -1, a spinner and the running count are shown
                // instead of a bar. Otherwise the percentage is integer arithmetic with the
                // multiplication first: 250 of 1000 records gives 250 * 100 / 1000 = 25.
                if (DbDCProvider.RecordsInFileBeingImported != -1)
                {
                    AddProgressBar(builder, 4, DbDCProvider.LoadedCertificates * 100 / DbDCProvider.RecordsInFileBeingImported, true, ProgressBarMode.Determinate);
                    builder.AddContent(5, "(");
                    builder.AddContent(6, DbDCProvider.LoadedCertificates.ToString("N0", culture));
                    builder.AddContent(7, ")");
                }
                else
                {
                    builder.AddMarkupContent(8, "<img src=\"loading.gif\"> ");
                    builder.OpenElement(9, "span");
                    builder.AddContent(10, DbDCProvider.LoadedCertificates.ToString("N0", culture));
                    builder.CloseElement();
                }
            }
            else if (DbDCProvider.OpeningStatus == OpeningStatusEnum.OpeningDb)
            {
                builder.OpenElement(11, "div");
                builder.AddMarkupContent(12, "<img src=\"loading.gif\">");
                builder.AddContent(13, L("DORIS_UI_Opening"));
                builder.CloseElement();
            }
            else if (DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processing)
            {
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "messagetext");
                builder.AddContent(16, L("DORIS_UI_Processing"));
                builder.CloseElement();
                // Processing progress is measured against the dataset Count. Example: 37 of 200
                // certificates gives 3700 / 200 = 18, the integer division dropping the half.
                AddProgressBar(builder, 17, DbDCProvider.ProcessedCertificates * 100 / DbDCProvider.Count, true, ProgressBarMode.Determinate);
                builder.AddContent(18, "(");
                builder.AddContent(19, DbDCProvider.ProcessedCertificates.ToString("N0", culture));
                builder.AddContent(20, ")");
            }
            else if (Exporting)
            {
                // In determinate mode the bar shows exported records as a percentage of Count; in
                // indeterminate mode, used for xlsx and anacod, it stays at 100 with no value
                // shown.
                bool determinate = ExportingProgressBarMode == ProgressBarMode.Determinate;
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "messagetext");
                builder.AddContent(23, L("DORIS_UI_Exporting"));
                builder.CloseElement();
                AddProgressBar(builder, 24, determinate ? DbDCProvider.RecordsInFileBeingExported * 100 / DbDCProvider.Count : 100, determinate, ExportingProgressBarMode);
                builder.AddContent(25, "(");
                builder.AddContent(26, DbDCProvider.RecordsInFileBeingExported.ToString("N0", culture));
                builder.AddContent(27, ")");
            }

            if (Error != null)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "error");
                builder.AddContent(30, Error);
                builder.OpenComponent<RadzenButton>(31);
                builder.AddComponentParameter(32, "Style", "float:right");
                // The close button only clears Error; the callback re-renders the page, and the
                // footer disappears if no operation is running.
                builder.AddComponentParameter(33, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Error = null));
                builder.AddComponentParameter(34, "Icon", "close");
                builder.AddComponentParameter(35, "ButtonStyle", ButtonStyle.Light);
                builder.AddComponentParameter(36, "Variant", Variant.Text);
                builder.AddComponentParameter(37, "Size", ButtonSize.Small);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Every progress bar is 200 px wide and inline, on a 0 to 100 scale, so callers pass
        /// percentages.
        /// </summary>
        private void AddProgressBar(RenderTreeBuilder builder, int sequence, double value, bool showValue, ProgressBarMode mode)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenProgressBar>(0);
            builder.AddComponentParameter(1, "Style", "display:inline-block;width:200px");
            builder.AddComponentParameter(2, "Value", value);
            builder.AddComponentParameter(3, "Min", 0d);
            builder.AddComponentParameter(4, "Max", 100d);
            builder.AddComponentParameter(5, "ShowValue", showValue);
            builder.AddComponentParameter(6, "Mode", mode);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Dataset view above the grid: a line with the dataset name, its certificate count and an
        /// info button, the logical filter operator picker while filtering, and the quick filter
        /// buttons, followed by the grid itself.
        /// </summary>
        private void BuildDatasetView(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "topline");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flexent");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "Style", "display:inline-block;width:calc((100vw - 700px))");
            builder.AddAttribute(6, "class", "rz-border-radius rz-background-color-white pt-1 pb-1 px-6 ");
            builder.OpenComponent<RadzenText>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(nameText =>
            {
                nameText.AddContent(0, DbDCProvider.DorisDbFileNameWOExtension);
                nameText.OpenElement(1, "span");
                nameText.AddAttribute(2, "Style", "float:right;margin-right:4px");
                nameText.AddMarkupContent(3, "(");
                // N0 without a culture uses the current culture here, unlike the en-US counts in
                // the footer.
                nameText.AddContent(4, DbDCProvider.Count.ToString("N0"));
                nameText.AddMarkupContent(5, ") &nbsp; ");
                AddToolButton(nameText, 6, OpenDatabaseInfo, "info", ButtonStyle.Secondary, Variant.Flat, L("DORIS_UI_DatasetInformation"));
                nameText.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "flexent logicop");
            // The operator dropdown appears only while a filter is active. Choosing a value
            // updates TheLogicalFilterOperator through ValueChanged and reloads the grid through
            // Change.
            if (HasFilter)
            {
                builder.OpenElement(12, "span");
                builder.AddContent(13, L("DORIS_UI_FilterOperator"));
                builder.CloseElement();
                builder.OpenComponent<RadzenDropDown<LogicalFilterOperator>>(14);
                builder.AddComponentParameter(15, "Style", "width:80px;font-size:0.9em;height:30px;");
                builder.AddComponentParameter(16, "Data", Enum.GetValues(typeof(LogicalFilterOperator)));
                builder.AddComponentParameter(17, "Change", EventCallback.Factory.Create<object>(this, args => TheRadzenGrid.Reload()));
                builder.AddComponentParameter(18, "Value", TheLogicalFilterOperator);
                builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<LogicalFilterOperator>(this, value => TheLogicalFilterOperator = value));
                builder.AddComponentParameter(20, "ValueExpression", (System.Linq.Expressions.Expression<Func<LogicalFilterOperator>>)(() => TheLogicalFilterOperator));
                builder.AddComponentParameter(21, "Template", (RenderFragment<dynamic>)(context => item =>
                {
                    // Each option shows the enum member name.
                    item.AddContent(0, Enum.GetName<LogicalFilterOperator>((LogicalFilterOperator)context));
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "filterbuttons");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "Style", "float:right;margin-right:4px;margin-top:8px;");
            // The text-to-code issues button appears only when ContainsTextualData is true and the
            // processing issues button only once the status is Processed. The clear filters button
            // is always shown but disabled when no filter is active.
            if (DbDCProvider.ContainsTextualData)
            {
                AddToolButton(builder, 34, FilterTextToCodeIssues, "subtitles", ButtonStyle.Success, Variant.Outlined, L("DORIS_UI_T2CConversionIssues"), "#cf5243");
            }
            if (DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processed)
            {
                AddToolButton(builder, 35, FilterProcessingIssues, "sync_problem", ButtonStyle.Success, Variant.Outlined, L("DORIS_UI_ProcessingIssues"), "#cf5243");
            }
            AddToolButton(builder, 36, ClearFilters, "filter_alt_off", ButtonStyle.Secondary, Variant.Outlined, L("DORIS_UI_ClearAllFilters"), disabled: !HasFilter);
            builder.CloseElement();
            builder.CloseElement();

            BuildGrid(builder);
        }

        /// <summary>
        /// Adds an icon-only RadzenButton whose title gives its tooltip text, inside its own region
        /// so that its internal sequence numbers cannot clash with other buttons.
        /// </summary>
        private void AddToolButton(RenderTreeBuilder builder, int sequence, Func<Task> click, string icon, ButtonStyle buttonStyle, Variant variant, string title, string iconColor = null, bool disabled = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenButton>(0);
            builder.AddComponentParameter(1, "Text", "");
            builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            builder.AddComponentParameter(3, "Icon", icon);
            builder.AddComponentParameter(4, "Shade", Shade.Default);
            builder.AddComponentParameter(5, "ButtonStyle", buttonStyle);
            builder.AddComponentParameter(6, "title", title);
            builder.AddComponentParameter(7, "Variant", variant);
            if (iconColor != null)
                builder.AddComponentParameter(8, "IconColor", iconColor);
            builder.AddComponentParameter(9, "Size", ButtonSize.Small);
            builder.AddComponentParameter(10, "Disabled", disabled);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The grid is driven entirely by LoadData: Data holds only the current page and Count the
        /// filtered total, so paging, sorting and filtering all go through the provider's query.
        /// Virtualization is off, and pages hold GridPageSize rows.
        /// </summary>
        private void BuildGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGrid<DeathCertificateEntity>>(0);
            builder.AddComponentParameter(1, "Data", VisibleData);
            builder.AddComponentParameter(2, "Count", FakeCount);
            builder.AddComponentParameter(3, "IsLoading", IsLoading);
            builder.AddComponentParameter(4, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, LoadData));
            builder.AddComponentParameter(5, "AllowVirtualization", false);
            builder.AddComponentParameter(6, "AllowFiltering", true);
            builder.AddComponentParameter(7, "AllowColumnResize", true);
            builder.AddComponentParameter(8, "ColumnWidth", "150px");
            builder.AddComponentParameter(9, "FilterPopupRenderMode", PopupRenderMode.Initial);
            builder.AddComponentParameter(10, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            // The logical operator comes from the page field, so changes made by
            // FilterProcessingIssues, ClearFilters or the dropdown reach the grid when this
            // parameter is next rendered.
            builder.AddComponentParameter(11, "LogicalFilterOperator", TheLogicalFilterOperator);
            builder.AddComponentParameter(12, "AllowSorting", true);
            builder.AddComponentParameter(13, "AllowColumnPicking", true);
            builder.AddComponentParameter(14, "AllowPaging", true);
            builder.AddComponentParameter(15, "PagerPosition", PagerPosition.Bottom);
            builder.AddComponentParameter(16, "PagerAlwaysVisible", true);
            builder.AddComponentParameter(17, "PageSize", GridPageSize);
            builder.AddComponentParameter(18, "PagerHorizontalAlign", HorizontalAlign.Center);
            builder.AddComponentParameter(19, "ColumnsShowingText", L("DORIS_UI_Grid_ColumnsShowingText"));
            builder.AddComponentParameter(20, "AllColumnsText", L("DORIS_UI_Grid_AllColumnsText"));
            builder.AddComponentParameter(21, "FilterText", L("DORIS_UI_Grid_FilterText"));
            builder.AddComponentParameter(22, "AndOperatorText", L("DORIS_UI_Grid_AndOperatorText"));
            builder.AddComponentParameter(23, "OrOperatorText", L("DORIS_UI_Grid_OrOperatorText"));
            builder.AddComponentParameter(24, "ContainsText", L("DORIS_UI_Grid_ContainsText"));
            builder.AddComponentParameter(25, "DoesNotContainText", L("DORIS_UI_Grid_DoesNotContainText"));
            builder.AddComponentParameter(26, "EqualsText", L("DORIS_UI_Grid_EqualsText"));
            builder.AddComponentParameter(27, "NotEqualsText", L("DORIS_UI_Grid_NotEqualsText"));
            builder.AddComponentParameter(28, "StartsWithText", L("DORIS_UI_Grid_StartsWithText"));
            builder.AddComponentParameter(29, "EndsWithText", L("DORIS_UI_Grid_EndsWithText"));
            builder.AddComponentParameter(30, "IsEmptyText", L("DORIS_UI_Grid_IsEmptyText"));
            builder.AddComponentParameter(31, "IsNotEmptyText", L("DORIS_UI_Grid_IsNotEmptyText"));
            builder.AddComponentParameter(32, "IsNullText", L("DORIS_UI_Grid_IsNullText"));
            builder.AddComponentParameter(33, "IsNotNullText", L("DORIS_UI_Grid_IsNotNullText"));
            builder.AddComponentParameter(34, "ClearFilterText", L("DORIS_UI_Grid_ClearFilterText"));
            builder.AddComponentParameter(35, "ApplyFilterText", L("DORIS_UI_Grid_ApplyFilterText"));
            builder.AddComponentParameter(36, "Style", "width:calc(100vw - 60px);height:calc(100vh - 120px)");
            // The header shows FilteredRowCount, which LoadData keeps current as filters change.
            builder.AddAttribute(37, "HeaderTemplate", (RenderFragment)(header =>
            {
                header.OpenElement(0, "div");
                header.AddAttribute(1, "class", "filtercount");
                header.OpenComponent<RadzenText>(2);
                header.AddAttribute(3, "ChildContent", (RenderFragment)(countText =>
                {
                    countText.AddContent(0, "Records found: ");
                    countText.AddContent(1, FilteredRowCount.ToString("N0"));
                }));
                header.CloseComponent();
                header.CloseElement();
            }));
            builder.AddAttribute(38, "Columns", (RenderFragment)BuildGridColumns);
            // The captured reference is what the filter buttons, ClearFilters and the open, import
            // and processing paths use to reload or change the grid.
            builder.AddComponentReferenceCapture(39, value => TheRadzenGrid = (RadzenDataGrid<DeathCertificateEntity>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Column order here is the display and column picker order. Sequence numbers are grouped:
        /// 0 to 14 for the identity and administrative columns, 20 to 25 for the cause of death
        /// lines, 100 upward for HiddenDetailColumns and 200 to 210 for the result columns.
        /// </summary>
        private void BuildGridColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<DeathCertificateEntity>>(0);
            builder.AddComponentParameter(1, "Property", "Id");
            builder.AddComponentParameter(2, "Title", "Id");
            builder.AddComponentParameter(3, "Frozen", true);
            builder.AddComponentParameter(4, "Width", "75px");
            // The Id cell is a button that opens the certificate's details through OnRowSelected
            // with that row's entity.
            builder.AddAttribute(5, "Template", (RenderFragment<DeathCertificateEntity>)(data => cell =>
            {
                cell.OpenComponent<RadzenButton>(0);
                cell.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowSelected(data)));
                cell.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Secondary);
                cell.AddComponentParameter(3, "Variant", Variant.Text);
                cell.AddComponentParameter(4, "Size", ButtonSize.ExtraSmall);
                cell.AddComponentParameter(5, "Text", data.Id.ToString());
                cell.AddComponentParameter(6, "class", "ps-3 pe-3 m-0 align-content-center");
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<DeathCertificateEntity>>(6);
            builder.AddComponentParameter(7, "Property", "CertificateKey");
            builder.AddComponentParameter(8, "Frozen", true);
            builder.AddComponentParameter(9, "Title", "Key");
            builder.AddComponentParameter(10, "Width", "75px");
            builder.CloseComponent();

            AddGridColumn(builder, 11, "EstimatedAge", L("DORIS_DC_AdministrativeDataEstimatedAge"), width: "75px");
            AddGridColumn(builder, 12, "Sex", L("DORIS_DC_AdministrativeDataSex"), width: "75px");
            AddGridColumn(builder, 13, "DateBirth", L("DORIS_DC_AdministrativeDataDateOfBirth"), false);
            AddGridColumn(builder, 14, "DateDeath", L("DORIS_DC_AdministrativeDataDateOfDeath"), false);

            // One region per certificate line. Lines A to D and Part2 show their main columns;
            // line E keeps all of them hidden but pickable; Part2 has no interval column and uses
            // P2 as its short label.
            AddCauseOfDeathColumns(builder, 20, "A", "A", "A", true, true);
            AddCauseOfDeathColumns(builder, 21, "B", "B", "B", true, true);
            AddCauseOfDeathColumns(builder, 22, "C", "C", "C", true, true);
            AddCauseOfDeathColumns(builder, 23, "D", "D", "D", true, true);
            AddCauseOfDeathColumns(builder, 24, "E", "E", "E", false, true);
            AddCauseOfDeathColumns(builder, 25, "Part2", "P2", "Part2", true, false);

            // HiddenDetailColumns get sequences from 100 upward, one per entry; the 18 entries use
            // 100 to 117, so the list must stay under 100 entries to keep clear of the result
            // columns at 200.
            for (int i = 0; i < HiddenDetailColumns.Length; i++)
            {
                AddGridColumn(builder, 100 + i, HiddenDetailColumns[i].Property, HiddenDetailColumns[i].Title, false);
            }

            AddGridColumn(builder, 200, "UnderlyingCauseOfDeath", L("DORIS_UI_UnderlyingCauseOfDeathStated"));

            // Computed result columns exist only once the dataset is Processed or
            // PartiallyProcessed; FilterProcessingIssues uses the Reject and Warnings columns from
            // this block.
            if (DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processed || DbDCProvider.ProcessingStatus == ProcessingStatusEnum.PartiallyProcessed)
            {
                AddGridColumn(builder, 201, "UnderlyingCauseOfDeathComputed", L("DORIS_Web_WS_UnderlyingCauseOfDeath"));
                AddGridColumn(builder, 202, "ClusterUnderlyingCauseOfDeathComputed", L("DORIS_Web_WS_IntegralUnderlyingCauseOfDeath"));
                AddGridColumn(builder, 203, "Reject", L("DORIS_UI_Reject"));
                AddGridColumn(builder, 204, "Errors", L("DORIS_Web_WS_ReportErrors"));
                AddGridColumn(builder, 205, "Warnings", L("DORIS_Web_WS_ReportWarnings"));
                AddGridColumn(builder, 206, "Report", L("DORIS_Web_WS_Report"));
            }

            // Added in every state, hidden, because FilterTextToCodeIssues looks this column up by
            // property name.
            AddGridColumn(builder, 210, "TextMatchHasIssues", L("DORIS_UI_TextMatchHasIssues"), false);
        }

        /// <summary>
        /// Adds the columns of one line of the cause of death section of the certificate.
        /// </summary>
        private void AddCauseOfDeathColumns(RenderTreeBuilder builder, int sequence, string line, string label, string uriLabel, bool shown, bool withInterval)
        {
            // Property names are fixed prefixes with the line suffix appended; example: line "B"
            // gives CauseOfDeathCodeB, CauseOfDeathURIB and so on, titled with the localized word
            // plus " B". When shown is true, the code, entity title and interval columns are
            // visible; the text column also needs ContainsTextualData, and the automatic code and
            // match columns need DataPreprocessed. URI and auto-coding message columns start
            // hidden but can be picked.
            builder.OpenRegion(sequence);
            AddGridColumn(builder, 0, "CauseOfDeathCode" + line, L("Code") + " " + label, shown);
            AddGridColumn(builder, 1, "CauseOfDeathURI" + line, "URI " + uriLabel, false);
            AddGridColumn(builder, 2, "CauseOfDeathText" + line, L("DORIS_UI_Text") + " " + label, shown && DbDCProvider.ContainsTextualData);
            AddGridColumn(builder, 3, "ProcessedCauseOfDeathCode" + line, L("Code") + " " + label + " (" + L("DORIS_UI_Auto") + ")", shown && DbDCProvider.DataPreprocessed);
            AddGridColumn(builder, 4, "ProcessedCauseOfDeathURI" + line, "URI " + uriLabel + " (auto)", false);
            AddGridColumn(builder, 5, "ProcessedCauseOfDeathMatchLevel" + line, L("DORIS_UI_Match") + " " + label, shown && DbDCProvider.DataPreprocessed);
            AddGridColumn(builder, 6, "ProcessedCauseOfDeathAutoCodingMessage" + line, L("DORIS_UI_AutoCodingMessage") + " " + label, false);
            AddGridColumn(builder, 7, "ProcessedCauseOfDeathEntityTitle" + line, L("DORIS_UI_ICDTitle") + " " + label, shown);
            if (withInterval)
                AddGridColumn(builder, 8, "Interval" + line, L("DORIS_UI_Interval") + " " + label, shown);
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds one bound column in its own region so that each call can use sequences 0 to 4.
        /// Hidden columns are still created, which keeps them in the column picker and in
        /// ColumnsCollection for the filter methods.
        /// </summary>
        private void AddGridColumn(RenderTreeBuilder builder, int sequence, string property, string title, bool visible = true, string width = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<DeathCertificateEntity>>(0);
            builder.AddComponentParameter(1, "Property", property);
            builder.AddComponentParameter(2, "Title", title);
            builder.AddComponentParameter(3, "Visible", visible);
            if (width != null)
                builder.AddComponentParameter(4, "Width", width);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
