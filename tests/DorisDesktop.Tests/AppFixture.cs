/*
 * Starts one app instance for a whole test collection inside a fresh temporary folder. Before
 * MauiProgram.CreateMauiApp runs, the XDG data folder and the default dataset folder preference
 * are pointed into that folder, and the constructor then waits for the config to finish loading.
 * Tests take bUnit contexts that share the app's config and either its data provider or one they
 * pass in. ProcessedDataset gives them a small imported and processed dataset, and Dispose removes
 * the folder.
 */
using Bunit;
using DorisLocalDb;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Radzen;

namespace DorisDesktop.Tests;

/// <summary>The app's services as MauiProgram.CreateMauiApp registers them, on the Essentials stand-in.</summary>
public sealed class AppFixture : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("dorisdesktop").FullName;
    public MauiApp App { get; }
    public DorisConfig Config => (DorisConfig)App.Services.GetRequiredService<global::DorisConfig.IDorisConfig>();

    public AppFixture()
    {
        // Set before Essentials.Init and the first preference write, so whatever the Essentials
        // layer keeps under the XDG data folder lands under Root.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        LinuxEssentials.Essentials.Init(typeof(MauiProgram).Assembly);
        Preferences.Default.Set("defaultDatasetFolder", Directory.CreateDirectory(Path.Combine(Root, "datasets")).FullName);
        App = MauiProgram.CreateMauiApp();
        WaitInitialized();
    }

    public void WaitInitialized()
    {
        // Polls every 50 ms for up to 60 s. Only Initialized is asserted, so a language load still
        // running at the deadline does not fail here.
        var until = DateTime.Now.AddSeconds(60);
        while (!(Config.Initialized && Config.LanguageInitialized) && DateTime.Now < until) Thread.Sleep(50);
        Assert.True(Config.Initialized);
    }

    /// <summary>A bUnit context holding the app's services and a fresh data provider.</summary>
    public BunitContext Context(DbDeathCertificateProvider provider = null, IFilePicker picker = null)
    {
        var ctx = new BunitContext();
        // Loose mode answers JS calls from Radzen components with default values instead of
        // throwing.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<global::DorisConfig.IDorisConfig>(Config);
        ctx.Services.AddSingleton(provider ?? App.Services.GetRequiredService<DbDeathCertificateProvider>());
        ctx.Services.AddSingleton(picker ?? App.Services.GetRequiredService<IFilePicker>());
        // Scoped, so a RadzenDialog rendered in this context and the components that open dialogs
        // share one DialogService.
        ctx.Services.AddScoped<DialogService>();
        return ctx;
    }

    public async Task<DbDeathCertificateProvider> ProcessedDataset(string name)
    {
        var json = Path.Combine(Root, name + ".json");
        // Certificate "a" has text on line A and "b" has none; several tests count on exactly
        // these two records.
        File.WriteAllText(json, """
            [ { "AdministrativeData": { "CertificateKey": "a" }, "Part1": { "A": { "Text": "Pneumonia" } } },
              { "AdministrativeData": { "CertificateKey": "b" } } ]
            """);
        var provider = new DbDeathCertificateProvider(Config);
        await provider.ImportFromJsonAsync(json);
        provider.Process(false);
        return provider;
    }

    public void Dispose() => Directory.Delete(Root, true);
}

/// <summary>
/// Every class marked with the "app" collection shares the one AppFixture, and xUnit does not run
/// tests of one collection in parallel, so the shared config and preferences are changed by one
/// test at a time.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }

internal static class ThreadPoolSetup
{
    // On a two-core machine the pool starts with two threads, which bUnit's blocking waits and
    // the provider's blocking batch waits can hold at once; the other test assemblies share the cores.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void RaiseMinThreads()
    {
        // Runs once when the test assembly loads, before any test. The 20 s applies to bUnit waits
        // that give no timeout of their own.
        ThreadPool.SetMinThreads(16, 16);
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(20);
    }
}
