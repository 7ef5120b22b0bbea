/*
 * Builds the Slovak Lucene analysis chain. The tokenizer picked by SettingTokenizer is wrapped in
 * each enabled filter in a fixed order: lowercase, stop words, synonym maps around word splitting,
 * Hunspell stemming, then ASCII folding. Stop words, synonyms and stemmer exclusions come from the
 * AnalyzerResourcesRepository given to the constructor. The Hunspell dictionary is the static
 * _hunspellDictionary, which is shared by all instances and is not assigned in this class.
 * GetAnalyzer maps a preset name to a configured instance.
 */
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Hunspell;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers;

public class ICDAnalyzerSK : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    /// <summary>
    /// Split pattern for the pattern tokenizer. Hyphen-minus is not listed, so hyphenated words
    /// stay one token, while the em dash does split.
    /// </summary>
    private readonly Regex _tokenizerPattern;

    /// <summary>
    /// Starts null and goes unchanged to HunspellStemFilter. Since this class never sets it, it has
    /// to be loaded before a stemming analyzer builds its components.
    /// </summary>
    public static Dictionary _hunspellDictionary = null;

    public TokenizerEnum SettingTokenizer { get; set; }


    public bool UseLowerCaseFilter { get; set; }


    public bool UseStopWordsFilter { get; set; }


    public bool UseSynonymsWithHyphenFilter { get; set; }


    public bool UseWordDelimeterFilter { get; set; }


    public bool UseSynonymsWithoutHyphenFilter { get; set; }

    public bool UseSlovakStemmerFilter { get; set; }

    public bool UseASCIIFoldingFilter { get; set; }


    public bool UseSynonymBroader { get; set; }


    public bool UseSynonymExpand { get; set; }


    public ICDAnalyzerSK(AnalyzerResourcesRepository analyzerResourcesRepo) : base()
    {
        _analyzerResourcesRepo = analyzerResourcesRepo;
        _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
    }

    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        Tokenizer source;

        switch (SettingTokenizer)
        {
            case TokenizerEnum.NoHyphenPatternTokenizer:
                {
                    // Group -1 makes matches act as separators: "bolesť (akútna)" yields "bolesť"
                    // and "akútna".
                    source = new PatternTokenizer(reader, _tokenizerPattern, -1);
                    break;
                }
            case TokenizerEnum.StandardTokenizer:
                {
                    source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
                    break;
                }
            default:
                {
                    // NotSupportedTokenizer comes from the ICDAnalyzer base class.
                    throw new Exception(NotSupportedTokenizer);
                }
        }

        // Null until the first enabled stage. filter ?? source hooks each enabled filter onto the
        // previous one, or onto the tokenizer.
        TokenStream filter = null;

        if (UseLowerCaseFilter)
        {
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? source);
        }

        if (UseStopWordsFilter)
        {
            // Follows lowercasing, so the stop-word set matches regardless of input case.
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? source, _analyzerResourcesRepo.StopWords);
        }

        if (UseSynonymsWithHyphenFilter)
        {
            // Case-insensitive matching on whole tokens, before word splitting.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
        }

        if (UseWordDelimeterFilter)
        {
            // Emits word and number parts and splits at digit boundaries, so "c3" gives "c" and
            // "3". No protected words are given.
            filter = new WordDelimiterFilter(LuceneVersion.LUCENE_48, filter ?? source, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
        }

        if (UseSynonymsWithoutHyphenFilter)
        {
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
        }

        if (UseSynonymBroader)
        {
            // Broader and expand maps see the synonyms injected by the earlier maps.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
        }

        if (UseSynonymExpand)
        {
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
        }

        if (UseSlovakStemmerFilter)
        {
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
            {
                // Listed tokens are marked as keywords, and the Hunspell stemmer leaves them as
                // they are. Without a set, every token is stemmed.
                filter = new SetKeywordMarkerFilter(filter ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
            }

            // Hunspell runs after lowercasing, so dictionary lookups get lowercase words with
            // diacritics intact.
            filter = new HunspellStemFilter(filter ?? source, _hunspellDictionary);
        }

        if (UseASCIIFoldingFilter)
        {
            // Folding after stemming keeps "ť" or "á" for the dictionary lookup; they become "t"
            // and "a" only here.
            filter = new ASCIIFoldingFilter(filter ?? source);
        }

        // The tokenizer is the output when no filter is enabled.
        return new TokenStreamComponents(source, filter ?? source);
    }

    /// <summary>
    /// Exact, case-sensitive lookup; an unknown name throws ArgumentException.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        if (name == "icdanalyzer")
        {
            return new ICDAnalyzerSK(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UseSlovakStemmerFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        if (name == "icdanalyzerWOSynonyms")
        {
            // No folding in this preset, so Slovak diacritics stay in its tokens.
            return new ICDAnalyzerSK(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true
                   };
        }

        if (name == "icdanalyzer-find-broader-alternatives")
        {
            // The icdanalyzer chain plus the broader synonym map.
            return new ICDAnalyzerSK(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UseSynonymBroader = true,
                       UseSlovakStemmerFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        throw new ArgumentException("Could not find the analyzer:" + name);
    }
}
