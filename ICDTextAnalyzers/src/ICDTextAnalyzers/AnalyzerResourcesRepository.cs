/*
 * Loads the language-specific resources an ICD analyzer needs (stop words, stemmer exclusions and
 * four synonym maps) and hands out analyzers built on them. InitializeAsync resolves a
 * per-language configuration folder. When that folder is an http or https URL, the files are first
 * downloaded into a local cache folder; otherwise they are read from the folder itself. The raw
 * lines are kept in protobuf-serialized arrays, and LoadSynonymsFromSynonymArrays turns them into
 * Lucene CharArraySet and SynonymMap objects; it runs again after deserialization. GetAnalyzer
 * picks the analyzer class by language code and passes this repository to it, so InitializeAsync
 * or deserialization must come before any analyzer is requested.
 */
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using ProtoBuf;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace ICDTextAnalyzers
{
  /// <summary>
  /// Only the ProtoMember fields are serialized: the raw line arrays, the language code and the
  /// configuration folder. The Lucene sets and maps and LocalConfFolder are not serialized; the
  /// sets and maps are rebuilt after deserialization and LocalConfFolder is left unset.
  /// </summary>
  [ProtoContract]
  public class AnalyzerResourcesRepository
  {
    /// <summary>
    /// Both sets are built with ignoreCase true, so lookups match regardless of letter case.
    /// </summary>
    private CharArraySet _stopWords;
    private CharArraySet _ignoredFromStemmer;

    [ProtoMember(1)]
    private string[] _stopwordsArray;

    private SynonymMap _synonymsHyphen;
    [ProtoMember(2)]
    private string[] _synonymsHyphenArray;

    private SynonymMap _synonymsNoHyphen;
    [ProtoMember(3)]
    private string[] _synonymsNoHyphenArray;

    private SynonymMap _synonymsBroader;
    [ProtoMember(4)]
    private string[] _synonymsBroaderArray;

    private SynonymMap _synonymsExpand;
    /// <summary>
    /// _synonymsExpand has no array of its own; it is built from _synonymsNoHyphenArray with
    /// expansion turned on. The ProtoMember(5) tag on the next line belongs to _languageCode.
    /// </summary>
    [ProtoMember(5)]
    private string _languageCode;

    [ProtoMember(6)]
    private string _confFolder;

    [ProtoMember(7)]
    private string[] _ignoredFromStemmerArray;

    [ProtoAfterDeserialization]
    private void ProtoAfterDeserialization()
    {
      // Rebuilds the sets and maps from the deserialized arrays. ConfigureExtraFiles is not rerun
      // here, so deserialization does not restore the static per-language resources that it sets.
      LoadSynonymsFromSynonymArrays();

      // They are no longer needed, and probably not so useful that it is worthwhile
      // serializing them.
      _stopwordsArray = null;
      _synonymsHyphenArray = null;
      _synonymsNoHyphenArray = null;
      _synonymsBroaderArray = null;
      _ignoredFromStemmerArray = null;
    }

    public string LocalConfFolder { get; set; }

    /// <summary>
    /// A single mapping rule that LoadSynonymsFromSynonymArrays substitutes when a synonym array is
    /// null or empty, so every map is built from at least one rule.
    /// </summary>
    private string[] _dummySynonymArray = new string[] { "eieoejhs => wyusdrh" };

    public AnalyzerResourcesRepository()
    {
    }

    /// <summary>
    /// Must complete before GetAnalyzer or the resource properties are used, because the sets and
    /// maps are only populated at its very end.
    /// </summary>
    public async Task InitializeAsync(string confFolder, string confCache, string langCode = "en")
    {
      _languageCode = langCode;
      if (confFolder == null)
      {
        confFolder = "https://conffiles.example/indexconffiles/icd";
      }
      // Trailing slashes or backslashes are removed before the language code is appended. For
      // example, a folder ending in a backslash with langCode de gives that folder without the
      // backslash, followed by /de/.
      _confFolder = confFolder.TrimEnd('/').TrimEnd('\\') + "/" + langCode + "/";

      string localConfFolder;
      if (_confFolder.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase) ||
          _confFolder.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
      {
        if (confCache == null)
        {
          confCache = "./analyzerresources/";
        }
        // Each language gets its own subfolder; for example, the default cache with langCode fr
        // becomes ./analyzerresources/fr.
        confCache = Path.Combine(confCache, langCode);
        if (!Directory.Exists(confCache))
        {
          Directory.CreateDirectory(confCache);
        }

        // Copy conf files locally from web
        var hc = new HttpClient();

        // Don't worry about return values since 
        // if downloading fails, these files may still exist in local cache
        await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "stopwords.txt", hc);
        await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "_synonyms_hyphen.txt", hc);
        await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "_synonyms_nohyphen.txt", hc);
        await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "synonyms_broader.txt", hc);
        await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "prioritytokens.txt", hc);
        await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "stemmer_ignore.txt", hc);

        // Fetches the archives for zh, sk, uz and pl into the same cache, before
        // ConfigureExtraFiles reads them below.
        await LoadExtraFilesAsync(confCache, hc);

        hc.Dispose();
      }
      else
      {
        // A local folder is read in place and no copy is made.
        confCache = _confFolder;
      }
      ConfigureExtraFiles(confCache);

      LocalConfFolder = confCache;

      var stopWordsFile = Path.Combine(confCache, "stopwords.txt");
      // Unlike the other files, stopwords.txt has no fallback. If it is absent, ReadAllLines
      // throws and initialization fails.
      _stopwordsArray = File.ReadAllLines(stopWordsFile);

      var synHypFile = Path.Combine(confCache, "_synonyms_hyphen.txt");
      if (File.Exists(synHypFile))
      {
        _synonymsHyphenArray = File.ReadAllLines(synHypFile);
      }
      else
      {
        // A one-rule placeholder keeps the map non-empty. The synonym reader turns this line into
        // two rules that each map placeholder to placeholder.
        _synonymsHyphenArray = new string[] { "placeholder,placeholder" };
      }

      var synNoHypFile = Path.Combine(confCache, "_synonyms_nohyphen.txt");
      if (File.Exists(synNoHypFile))
      {
        _synonymsNoHyphenArray = File.ReadAllLines(synNoHypFile);
      }
      else
      {
        _synonymsNoHyphenArray = new string[] { "placeholder,placeholder" };
      }

      var synBroaderFile = Path.Combine(confCache, "synonyms_broader.txt");
      if (File.Exists(synBroaderFile))
      {
        _synonymsBroaderArray = File.ReadAllLines(synBroaderFile);
      }
      else
      {
        // An empty array makes LoadSynonymsFromSynonymArrays fall back to the dummy rule for the
        // broader map.
        _synonymsBroaderArray = Array.Empty<string>();
      }

      var ignoredFromStemmerFile = Path.Combine(confCache, "stemmer_ignore.txt");
      if (File.Exists(ignoredFromStemmerFile))
      {
        _ignoredFromStemmerArray = File.ReadAllLines(ignoredFromStemmerFile);
      }

      LoadSynonymsFromSynonymArrays();
    }

    /// <summary>
    /// Errors are logged rather than thrown, so a failed archive download does not stop
    /// initialization. The download helper reports most failures through its return value, which is
    /// ignored here.
    /// </summary>
    public async Task LoadExtraFilesAsync(string confCache, HttpClient httpClient)
    {
      try
      {
        if (_languageCode == "zh")
        {
          await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "jiebaResources.zip", httpClient);
        }
        if (_languageCode == "sk")
        {
          await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "stemmerResources.zip", httpClient);
        }
        if (_languageCode == "uz")
        {
          await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "stemmerResources.zip", httpClient);
        }
        if (_languageCode == "pl")
        {
          await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "stemmerResources.zip", httpClient);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Exception occurred during loading extra files for analyzers");
      }
    }

    /// <summary>
    /// Assigns static members of the per-language analyzer classes, so the resources are shared by
    /// every repository of that language in the process and the last call wins. A missing
    /// dictionary or table file makes FileMode.Open throw; the exception is only logged, and the
    /// static member keeps its previous value.
    /// </summary>
    public void ConfigureExtraFiles(string confCache)
    {
      try
      {
        if (_languageCode == "zh")
        {
          // Need to define confFolder for jieba Tokenizer
          JiebaNet.Segmenter.ConfigManager.ConfigFileBaseDir = Path.Combine(confCache, "Resources");
        }
        else if (_languageCode == "sk")
        {
          using (var affixStream = new FileStream(Path.Combine(confCache, "sk_SK.aff"), FileMode.Open))
          using (var dictStream = new FileStream(Path.Combine(confCache, "sk_SK.dic"), FileMode.Open))
          {
            ICDAnalyzerSK._hunspellDictionary = new Lucene.Net.Analysis.Hunspell.Dictionary(affixStream, dictStream);
          }
        }
        else if (_languageCode == "uz")
        {
          using (var affixStream = new FileStream(Path.Combine(confCache, "uz_UZ.aff"), FileMode.Open))
          using (var dictStream = new FileStream(Path.Combine(confCache, "uz_UZ.dic"), FileMode.Open))
          {
            ICDAnalyzerUZ._hunspellDictionary = new Lucene.Net.Analysis.Hunspell.Dictionary(affixStream, dictStream);
          }
        }
        else if (_languageCode == "pl")
        {
          using (var stempelStream = new FileStream(Path.Combine(confCache, "stemmer_20000.tbl"), FileMode.Open))
          {
            ICDAnalyzerPL._stempelStemmer = new Lucene.Net.Analysis.Stempel.StempelStemmer(stempelStream);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Exception occurred during loading extra files for analyzers");
      }
    }

    /// <summary>
    /// The hyphen and no-hyphen maps are built without expansion, so each left-hand term maps to
    /// the right-hand side. The broader and expand maps use expansion, where every term of a rule
    /// maps to the whole group.
    /// </summary>
    private void LoadSynonymsFromSynonymArrays()
    {
      _stopWords = new CharArraySet(LuceneVersion.LUCENE_48, _stopwordsArray, true);

      // Do not return null, otherwise it will cause an exception in Lucene analyzer
      if (_synonymsHyphenArray != null && _synonymsHyphenArray.Length > 0)
      {
        _synonymsHyphen = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_synonymsHyphenArray, false);
      }
      else
      {
        _synonymsHyphen = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_dummySynonymArray, false);
      }

      if (_synonymsNoHyphenArray != null && _synonymsNoHyphenArray.Length > 0)
      {
        _synonymsNoHyphen = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_synonymsNoHyphenArray, false);
      }
      else
      {
        _synonymsNoHyphen = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_dummySynonymArray, false);
      }

      if (_synonymsBroaderArray != null && _synonymsBroaderArray.Length > 0)
      {
        _synonymsBroader =
          ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_synonymsBroaderArray, true);
      }
      else
      {
        _synonymsBroader = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_dummySynonymArray, true);
      }

      // Uses the same source array as the no-hyphen map, but with expand set to true.
      if (_synonymsNoHyphenArray != null && _synonymsNoHyphenArray.Length > 0)
      {
        _synonymsExpand = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_synonymsNoHyphenArray, true);
      }
      else
      {
        _synonymsExpand = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_dummySynonymArray, true);
      }

      // There is no dummy set here. When stemmer_ignore.txt was missing, _ignoredFromStemmer stays
      // null, and callers of IgnoredFromStemmer must allow for that.
      if (_ignoredFromStemmerArray != null)
      {
        _ignoredFromStemmer = new CharArraySet(LuceneVersion.LUCENE_48, _ignoredFromStemmerArray, true);
      }
    }

    public SynonymMap SynonymsHyphen { get { return _synonymsHyphen; } }
    public SynonymMap SynonymsNoHyphen { get { return _synonymsNoHyphen; } }
    public SynonymMap SynonymsBroader { get { return _synonymsBroader; } }
    public CharArraySet StopWords { get { return _stopWords; } }
    public CharArraySet IgnoredFromStemmer { get { return _ignoredFromStemmer; } }
    public SynonymMap SynonymsExpand { get { return _synonymsExpand; } }
    public string LanguageCode { get { return _languageCode; } }
    public string ConfFolder { get { return _confFolder; } }

    #region Analyzer

    /// <param name="name">Name of the analyzer from engine configuration.</param>
    public ICDAnalyzer GetAnalyzer(string name)
    {
      // Dispatches on the exact code given to InitializeAsync, and each language class receives
      // this repository to read its resources. Any other code, including an upper-case variant
      // such as EN, reaches the exception at the end.
      if (_languageCode == "en")
      {
        return ICDAnalyzerEN.GetAnalyzer(name, this);
      }
      if (_languageCode == "es")
      {
        return ICDAnalyzerES.GetAnalyzer(name, this);
      }
      if (_languageCode == "fr")
      {
        return ICDAnalyzerFR.GetAnalyzer(name, this);
      }
      if (_languageCode == "ar")
      {
        return ICDAnalyzerAR.GetAnalyzer(name, this);
      }
      if (_languageCode == "zh")
      {
        return ICDAnalyzerZH.GetAnalyzer(name, this);
      }
      if (_languageCode == "de")
      {
        return ICDAnalyzerDE.GetAnalyzer(name, this);
      }
      if (_languageCode == "tr")
      {
        return ICDAnalyzerTR.GetAnalyzer(name, this);
      }
      if (_languageCode == "ru")
      {
        return ICDAnalyzerRU.GetAnalyzer(name, this);
      }
      if (_languageCode == "pt")
      {
        return ICDAnalyzerPT.GetAnalyzer(name, this);
      }
      if (_languageCode == "cs")
      {
        return ICDAnalyzerCS.GetAnalyzer(name, this);
      }
      if (_languageCode == "sk")
      {
        return ICDAnalyzerSK.GetAnalyzer(name, this);
      }
      if (_languageCode == "uz")
      {
        return ICDAnalyzerUZ.GetAnalyzer(name, this);
      }
      if (_languageCode == "pl")
      {
        return ICDAnalyzerPL.GetAnalyzer(name, this);
      }
      if (_languageCode == "sv")
      {
        return ICDAnalyzerSV.GetAnalyzer(name, this);
      }

      throw new Exception("Language: " + _languageCode + " is not supported");
    }

    /// <summary>
    /// Gets an analyzer by name, collects the phrase's distinct tokens and disposes the analyzer
    /// before returning them. A null name falls back to the analyzer without synonyms.
    /// </summary>
    public HashSet<string> Tokenize(string phrase, string analyzerToBeUsed)
    {
      if (analyzerToBeUsed == null)
      {
        analyzerToBeUsed = "icdanalyzerWOSynonyms";
      }

      var analyzer = GetAnalyzer(analyzerToBeUsed);
      var tokens = analyzer.Tokenize(phrase);
      analyzer.Dispose();
      return tokens;
    }

    /// <summary>
    /// Follows the same flow as Tokenize, but keeps each token's position and length within the
    /// phrase.
    /// </summary>
    public TokensWithinText TokenizeWithTokenLocations(string phrase, string analyzerToBeUsed)
    {
      if (analyzerToBeUsed == null)
      {
        analyzerToBeUsed = "icdanalyzerWOSynonyms";
      }

      var analyzer = GetAnalyzer(analyzerToBeUsed);
      var tokensWithinText = analyzer.TokenizeWithTokenLocations(phrase);
      analyzer.Dispose();
      return tokensWithinText;
    }

    #endregion Analyzer
  }
}
