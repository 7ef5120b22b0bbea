/*
 * Checks that `DorisConfig` loads ICD data, languages and texts from the packaged assets, and that
 * changing language or ICD version reloads the right data. All tests here except one use the
 * fixture's shared config. `LanguageAndVersionChanges` alters that shared config and finishes back
 * on English and 2024-01-21, so other tests see the starting state.
 */
using Microsoft.Maui.Storage;
using OCT.Base;

namespace DorisLocalDb.Tests;

[Collection("config")]
public class ConfigTests(ConfigFixture fixture)
{
    private DorisDesktop.DorisConfig Config => fixture.Config;

    [Fact]
    public void InitializesFromThePackagedAssets()
    {
        // These are sequence comparisons, so the order of versions and languages in the assets
        // matters.
        Assert.Equal(new[] { "2024-01-21", "2023-01-23" }, Config.SupportedICDVersions);
        Assert.Equal(new[] { Language.EN }, Config.SupportedICDLanguages);
        Assert.Equal(new[] { Language.ES }, Config.SupportedPrereleaseICDLanguages);
        Assert.Equal(new[] { Language.EN, Language.FR }, Config.SupportedUILanguages);
        // Spanish is only a prerelease ICD language and not a UI language, so its UI text comes
        // back in English. An unknown key comes back as the key itself.
        Assert.Equal("Données", Config.TheLanguageResource.GetText("DORIS_UI_Data", Language.FR));
        Assert.Equal("Cause of death coding with ICD-11", Config.TheLanguageResource.GetText("DORIS_Web_Main_SecondaryTitle", Language.ES));
        Assert.Equal("NoSuchKey", Config.TheLanguageResource.GetText("NoSuchKey", Language.EN));
        Assert.NotNull(Config.MMS.GetEntityByCode("CA40"));
        Assert.Equal(Language.EN, Config.MmsIndex.TheLanguage);
        Assert.NotNull(Config.TheDorisEngine);
        var log = File.ReadAllText(Path.Combine(FileSystem.Current.AppDataDirectory, "initlog.txt"));
        Assert.Contains("Loaded ICD-11 2024-01-21", log);
        Assert.Contains("created DORIS Engine object", log);
    }

    [Fact]
    public void StartInAUIOnlyLanguageLoadsEnglishICDData()
    {
        // A second config, separate from the fixture's, starts in French, which is a UI-only
        // language. The ICD index still loads in English.
        var config = new DorisDesktop.DorisConfig(Language.FR, "2024-01-21", "1.0.0", fixture.DatasetFolder);
        fixture.WaitInitialized(config);
        Assert.NotNull(config.TheDorisEngine);
        Assert.Equal(Language.EN, config.MmsIndex.TheLanguage);
        var dc = Certificate("Pneumonia");
        // With a UI-only language the converter codes nothing, so line A keeps a null
        // `TextToCode`.
        config.TextToCodeConverter.AddCodeUsingTextualFields(dc, Language.FR);
        Assert.Null(dc.Part1.A.TextToCode);
    }

    [Fact]
    public void LanguageSupportReadsVersionsAndLanguages()
    {
        // A leading `~` marks a prerelease language. Unknown codes such as `xx` and `yy` are
        // dropped, and a version that is absent yields an empty list.
        var support = LanguageSupport.Deserialize("""{"ICDLanguages":[{"v1":["en","xx","~es"]}],"DorisDesktopLanguages":["fr","yy"]}""");
        Assert.Equal(new[] { Language.EN }, support.SupportedICDLanguages("v1"));
        Assert.Equal(new[] { Language.ES }, support.SupportedPrereleaseICDLanguages("v1"));
        Assert.Empty(support.SupportedICDLanguages("v2"));
        Assert.Equal(new[] { Language.FR }, support.SupportedUILanguages);
        // Listing the same version twice is refused with `ArgumentException`.
        Assert.Throws<ArgumentException>(() => LanguageSupport.Deserialize("""{"ICDLanguages":[{"v1":["en"]},{"v1":["fr"]}],"DorisDesktopLanguages":[]}"""));
    }

    [Fact]
    public void LanguageAndVersionChanges()
    {
        // A UI-only language empties text-to-code and is stored.
        Config.ChangeLanguage(Language.FR);
        // The choice is kept as the lowercase code under the "language" preference.
        Assert.Equal("fr", Preferences.Default.Get("language", ""));
        Assert.False(Config.IsSupportedICDLanguage);
        Assert.True(Config.IsSupportedUILanguage);
        var dc = Certificate("Pneumonia");
        Config.TextToCodeConverter.AddCodeUsingTextualFields(dc, Language.FR);
        Assert.Null(dc.Part1.A.TextToCode);

        // Back to an ICD language: the ICD data are loaded again.
        Config.ChangeLanguage(Language.EN);
        // Right after the switch `Initialized` is false, so the reload runs asynchronously and has
        // to be waited for before coding.
        Assert.False(Config.Initialized);
        fixture.WaitInitialized();
        dc = Certificate("Pneumonia");
        Config.TextToCodeConverter.AddCodeUsingTextualFields(dc, Language.EN);
        Assert.Equal("CA40", dc.Part1.A.TextToCode.Code);

        // Another version with the current language.
        Config.ChangeICDVersion("2023-01-23");
        fixture.WaitInitialized();
        // The year of the ontology date shows which ICD version is loaded.
        Assert.Equal(2023, Config.TheOntology.Date.Year);
        Assert.NotNull(Config.TextToCodeConverter);

        // A version without the current language loads English and empties text-to-code.
        Config.ChangeLanguage(Language.ES);
        // Spanish is missing from this version's full ICD languages, so the version loads with
        // English data.
        Config.ChangeICDVersion("2024-01-21");
        fixture.WaitInitialized();
        Assert.Equal(2024, Config.TheOntology.Date.Year);
        // Restores English so the shared config and the stored preference match what the other
        // tests expect.
        Config.ChangeLanguage(Language.EN);
        fixture.WaitInitialized();
        Assert.Equal("en", Preferences.Default.Get("language", ""));
    }

    /// <summary>
    /// Builds a certificate whose only content is the text on line A of Part 1.
    /// </summary>
    internal static DorisRuleEngine.DeathCertificate.Standard.DeathCertificateStandard Certificate(string textA)
    {
        var dc = new DorisRuleEngine.DeathCertificate.Standard.DeathCertificateStandard();
        dc.Part1.A.Text = textA;
        return dc;
    }
}
