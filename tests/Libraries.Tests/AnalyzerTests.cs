/*
 * Builds per-language analyzer configuration folders under a temporary root, loads
 * `AnalyzerResourcesRepository` from them and checks the token output of its presets. The presets
 * drop stop words, map synonyms and stem through Hunspell affix and dictionary files, a Stempel
 * table or jieba resources. Other tests load a language over HTTP into a cache, round-trip the
 * repository through protobuf and run the synonym-file reader on its own. xUnit builds a new
 * instance for each test, so every test gets its own root, which `Dispose` deletes.
 */
using System.IO.Compression;
using ICDTextAnalyzers;
using ProtoBuf;

namespace Libraries.Tests;

public class AnalyzerTests : IDisposable
{
    /// <summary>
    /// The temporary root is created at construction and removed in `Dispose`.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("analyzers").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>Writes a conf folder for one language: one stop word and one synonym line.</summary>
    private string MakeConf(string lang, string stopWord = "zzstop", string synonyms = "zzsyn,qqtarget")
    {
        // The repository is given the `conf` root and a language code, and it reads the subfolder
        // named after that code.
        var folder = Directory.CreateDirectory(Path.Combine(_root, "conf", lang)).FullName;
        File.WriteAllLines(Path.Combine(folder, "stopwords.txt"), new[] { stopWord });
        // The synonym line maps `qqtarget` onto `zzsyn`, because every term of a comma line maps
        // to the first term.
        File.WriteAllLines(Path.Combine(folder, "_synonyms_nohyphen.txt"), new[] { synonyms });
        return folder;
    }

    private async Task<AnalyzerResourcesRepository> Repo(string lang)
    {
        var repo = new AnalyzerResourcesRepository();
        // A null cache folder means the files are read where they are.
        await repo.InitializeAsync(Path.Combine(_root, "conf"), null, lang);
        return repo;
    }

    [Theory]
    [InlineData("en")] [InlineData("es")] [InlineData("fr")] [InlineData("ar")] [InlineData("de")]
    [InlineData("tr")] [InlineData("ru")] [InlineData("pt")] [InlineData("cs")] [InlineData("sv")]
    public async Task DefaultPresetDropsStopWordsAndAppliesSynonyms(string lang)
    {
        MakeConf(lang);
        var repo = await Repo(lang);
        // Made-up words keep real stop words and stemming rules of each language out of the
        // result.
        var tokens = repo.Tokenize("zzstop qqtarget", "icdanalyzer");
        Assert.DoesNotContain("zzstop", tokens);
        // `Superset` checks that `qqtarget` became whatever `zzsyn` itself turns into, without
        // depending on the exact stemmed form.
        Assert.Superset(repo.Tokenize("zzsyn", "icdanalyzer"), tokens);
        Assert.DoesNotContain("qqtarget", tokens);
    }

    [Theory]
    [InlineData("de")] [InlineData("uz")] [InlineData("es")] [InlineData("fr")]
    public async Task BroaderPresetAddsTheBroaderSynonyms(string lang)
    {
        var conf = MakeConf(lang);
        File.WriteAllLines(Path.Combine(conf, "synonyms_broader.txt"), new[] { "zzbroad,qqwide" });
        // The Uzbek analyzer reads a Hunspell dictionary, so a minimal affix file and a one-word
        // dictionary are written.
        if (lang == "uz")
        {
            File.WriteAllLines(Path.Combine(conf, "uz_UZ.aff"), new[] { "SET UTF-8" });
            File.WriteAllLines(Path.Combine(conf, "uz_UZ.dic"), new[] { "1", "kost" });
        }
        var repo = await Repo(lang);
        // The default preset ignores the broader synonyms and gives a single token.
        Assert.Single(repo.Tokenize("zzbroad", "icdanalyzer"));
        // The broader preset also emits `qqwide`, which makes two tokens.
        Assert.Equal(2, repo.Tokenize("zzbroad", "icdanalyzer-find-broader-alternatives").Count());
    }

    [Theory]
    [InlineData("ar")] [InlineData("es")] [InlineData("cs")] [InlineData("fr")] [InlineData("ru")]
    public async Task AnAnalyzerWithNoFilterGivesTheTokenizerOutput(string lang)
    {
        MakeConf(lang);
        var repo = await Repo(lang);
        // Analyzers built directly get no filters, so tokens keep their original case. The
        // repository presets, by contrast, lowercase.
        ICDAnalyzer analyzer = lang switch
        {
            "ar" => new ICDAnalyzerAR(repo), "es" => new ICDAnalyzerES(repo), "cs" => new ICDAnalyzerCS(repo),
            "fr" => new ICDAnalyzerFR(repo), _ => new ICDAnalyzerRU(repo),
        };
        Assert.Equal(new HashSet<string> { "Acute", "Fever" }, analyzer.Tokenize("Acute Fever"));
    }

    [Fact]
    public async Task ChineseUsesJiebaResources()
    {
        var conf = MakeConf("zh", "的", "心病,心脏病");
        // The jieba segmentation resources are copied from the test output folder into
        // `conf/zh/Resources`.
        CopyFolder(Path.Combine(AppContext.BaseDirectory, "jieba", "Resources"), Path.Combine(conf, "Resources"));
        var repo = await Repo("zh");
        // The preset without synonyms still drops the stop word and keeps the segmented word
        // whole.
        var tokens = repo.Tokenize("的心脏病", "icdanalyzerWOSynonyms");
        Assert.DoesNotContain("的", tokens);
        Assert.Contains("心脏病", tokens);
        // With synonyms, the word also maps to the first term of its synonym line.
        Assert.Contains("心病", repo.Tokenize("的心脏病", "icdanalyzer"));
    }

    [Theory]
    [InlineData("sk")]
    [InlineData("uz")]
    public async Task HunspellLanguagesStemWithTheirDictionary(string lang)
    {
        var conf = MakeConf(lang);
        var code = lang == "sk" ? "sk_SK" : "uz_UZ";
        // The affix rule `S` adds a final "y" with no strip and any condition, so `kost/S` lets
        // "kosty" stem to "kost".
        File.WriteAllLines(Path.Combine(conf, code + ".aff"), new[] { "SET UTF-8", "SFX S Y 1", "SFX S 0 y ." });
        File.WriteAllLines(Path.Combine(conf, code + ".dic"), new[] { "1", "kost/S" });
        var repo = await Repo(lang);
        Assert.Contains("kost", repo.Tokenize("zzstop kosty", "icdanalyzer"));
        Assert.DoesNotContain("zzstop", repo.Tokenize("zzstop kosty", "icdanalyzer"));
    }

    [Fact]
    public async Task PolishStemsWithStempelTable()
    {
        var conf = MakeConf("pl");
        // The Stempel table maps "kości" to "kość". The result "kosc" shows that ASCII folding
        // follows stemming, and the stop word is gone.
        File.WriteAllLines(Path.Combine(conf, "stemmer_20000.tbl"), new[] { "kości\tkość" });
        var repo = await Repo("pl");
        var tokens = repo.Tokenize("zzstop kości", "icdanalyzer");
        Assert.Equal(new[] { "kosc" }, tokens);
    }

    [Fact]
    public async Task UnknownPresetOrLanguageIsRefused()
    {
        MakeConf("en");
        var repo = await Repo("en");
        // An unknown preset name throws `ArgumentException`.
        Assert.Throws<ArgumentException>(() => repo.GetAnalyzer("nosuchpreset"));
        MakeConf("xx");
        var unknown = await Repo("xx");
        // A language without an analyzer still initializes, and fails only when `GetAnalyzer`
        // runs, with a plain `Exception`.
        Assert.Contains("xx is not supported", Assert.Throws<Exception>(() => unknown.GetAnalyzer("icdanalyzer")).Message);
    }

    [Fact]
    public async Task TokenLocationsAndAsciiFolding()
    {
        MakeConf("en");
        var repo = await Repo("en");
        var located = repo.TokenizeWithTokenLocations("Acute zzstop Pneumonia", null);
        Assert.Equal("Acute zzstop Pneumonia", located.FullText);
        // Offsets point into the original text: "Acute " (6) plus "zzstop " (7) puts "pneumonia"
        // at 13, with length 9. The dropped stop word leaves a gap in the offsets but never shifts
        // them.
        Assert.Equal(new[] { (0, 5, "acute"), (13, 9, "pneumonia") },
            located.TokensList.Select(t => (t.Start, t.Length, t.Token)));
        // Folding removes accents and keeps letter case.
        Assert.Equal("Ecole Cafe", ICDAnalyzer.FoldToASCII("École Café"));
    }

    [Fact]
    public void SynonymLinesBecomeMaps()
    {
        // "a,b,c" maps every term to the first; "x => y" maps left to right; one-term lines are skipped.
        var map = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(new[] { "mi,infarct,heart attack", "tb => tuberculosis", "lonely" }, false);
        // Trace: "infarct" and "mi" both give "mi", "tb" gives "tuberculosis", and "lonely" passes
        // through unchanged. "heartattack" gives "mi", so the two-word term is stored without its
        // space.
        Assert.Equal(new[] { "mi", "mi", "tuberculosis", "lonely", "mi" }, Apply(map, "infarct mi tb lonely heartattack"));
        // With expansion on, each term maps to every term of its line, so "infarct" gives both
        // "mi" and "infarct".
        var expanded = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(new[] { "mi,infarct" }, true);
        Assert.Equal(new[] { "mi", "infarct" }, Apply(expanded, "infarct"));
        // A null line list is refused with `ArgumentNullException`.
        Assert.Throws<ArgumentNullException>(() => ElasticStyleSynonymFileReader.GetLuceneSynonymMap(null, false));
    }

    /// <summary>
    /// Splits the text on whitespace and runs it through the synonym filter with case ignored.
    /// `Reset`, `IncrementToken`, `End` and `Dispose` follow the order that Lucene token streams
    /// require.
    /// </summary>
    private static List<string> Apply(Lucene.Net.Analysis.Synonym.SynonymMap map, string text)
    {
        var stream = new Lucene.Net.Analysis.Synonym.SynonymFilter(
            new Lucene.Net.Analysis.Core.WhitespaceTokenizer(Lucene.Net.Util.LuceneVersion.LUCENE_48, new StringReader(text)), map, true);
        var term = stream.AddAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>();
        var terms = new List<string>();
        stream.Reset();
        while (stream.IncrementToken()) terms.Add(term.ToString());
        stream.End();
        stream.Dispose();
        return terms;
    }

    [Fact]
    public async Task InitializesFromAWebFolderIntoACacheAndSurvivesProtobuf()
    {
        // The served folder holds the word lists as plain files and the stemmer table only inside
        // `stemmerResources.zip`.
        var web = Directory.CreateDirectory(Path.Combine(_root, "web", "pl")).FullName;
        File.WriteAllLines(Path.Combine(web, "stopwords.txt"), new[] { "zzstop" });
        File.WriteAllLines(Path.Combine(web, "_synonyms_nohyphen.txt"), new[] { "zzsyn,qqtarget" });
        var tableFolder = Directory.CreateDirectory(Path.Combine(_root, "table")).FullName;
        File.WriteAllLines(Path.Combine(tableFolder, "stemmer_20000.tbl"), new[] { "kości\tkość" });
        ZipFile.CreateFromDirectory(tableFolder, Path.Combine(web, "stemmerResources.zip"));
        using var server = new WebFolderServer(Path.Combine(_root, "web"));
        var cache = Path.Combine(_root, "cache");

        var repo = new AnalyzerResourcesRepository();
        // Given a URL and a cache folder, the repository downloads into `cache/pl` and unpacks the
        // zip there.
        await repo.InitializeAsync(server.Url, cache, "pl");

        Assert.Equal(Path.Combine(cache, "pl"), repo.LocalConfFolder);
        Assert.True(File.Exists(Path.Combine(cache, "pl", "stemmer_20000.tbl")));
        Assert.Equal(new[] { "kosc", "zzsyn" }, repo.Tokenize("zzstop kości qqtarget", "icdanalyzer").OrderBy(t => t));

        using var ms = new MemoryStream();
        // The protobuf copy keeps the language, the remote folder with the language and a trailing
        // slash, and the stop words. It tokenizes the same way without being initialized again.
        Serializer.Serialize(ms, repo);
        ms.Position = 0;
        var copy = Serializer.Deserialize<AnalyzerResourcesRepository>(ms);
        Assert.Equal("pl", copy.LanguageCode);
        Assert.Equal(server.Url + "pl/", copy.ConfFolder);
        Assert.Contains("zzstop", (ISet<string>)copy.StopWords);
        Assert.Equal(new[] { "kosc", "zzsyn" }, copy.Tokenize("zzstop kości qqtarget", "icdanalyzer").OrderBy(t => t));
    }

    /// <summary>
    /// Copies only the files at the top level, not subfolders. `File.Copy` throws if a target file
    /// already exists.
    /// </summary>
    private static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
    }
}
