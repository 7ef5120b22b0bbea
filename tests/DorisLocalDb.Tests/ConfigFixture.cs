/*
 * Shares one `DorisConfig` across every test class in the "config" collection. The constructor
 * makes a temporary root and points `XDG_DATA_HOME` inside it. It then initializes Essentials,
 * builds the config in English for ICD version 2024-01-21, and blocks until loading ends.
 * `Dispose` deletes the whole root, including the datasets and app data written by the tests.
 */
using DorisLocalDb;
using OCT.Base;

namespace DorisLocalDb.Tests;

/// <summary>The real DorisConfig on the Essentials stand-in, with a temporary app data folder.</summary>
public sealed class ConfigFixture : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("doristests").FullName;
    public DorisDesktop.DorisConfig Config { get; }
    /// <summary>
    /// `CreateDirectory` does nothing when the folder exists, so every read returns a path that is
    /// sure to be there.
    /// </summary>
    public string DatasetFolder => Directory.CreateDirectory(Path.Combine(Root, "datasets")).FullName;

    public ConfigFixture()
    {
        // Set before Essentials and the config start, so app data under `XDG_DATA_HOME` lands in
        // `Root` and is removed with it.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        LinuxEssentials.Essentials.Init(typeof(DorisDesktop.DorisConfig).Assembly);
        Config = new DorisDesktop.DorisConfig(Language.EN, "2024-01-21", "1.0.0", DatasetFolder);
        WaitInitialized();
    }

    public void WaitInitialized(DorisDesktop.DorisConfig? config = null)
    {
        config ??= Config;
        // Polls every 50 ms for up to 60 seconds. Only `Initialized` is asserted afterwards, so
        // the test goes on if `LanguageInitialized` is still false when the time runs out.
        var until = DateTime.Now.AddSeconds(60);
        while (!(config.Initialized && config.LanguageInitialized) && DateTime.Now < until) Thread.Sleep(50);
        Assert.True(config.Initialized, "DorisConfig did not initialize");
    }

    /// <summary>
    /// Each call gives a new provider, and every provider shares the fixture's `Config`.
    /// </summary>
    public DbDeathCertificateProvider Provider() => new(Config);

    public void Dispose() => Directory.Delete(Root, true);
}

/// <summary>
/// xUnit builds one `ConfigFixture` for all classes marked `[Collection("config")]` and does not
/// run those classes in parallel with each other.
/// </summary>
[CollectionDefinition("config")]
public class ConfigCollection : ICollectionFixture<ConfigFixture> { }
