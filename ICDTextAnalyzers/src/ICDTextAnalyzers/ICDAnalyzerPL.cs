/*
 * Builds the Polish Lucene analysis chain. CreateComponents picks a tokenizer from
 * SettingTokenizer and stacks each enabled filter on the previous one in a fixed order: lowercase,
 * stop words, synonym maps around word splitting, the Stempel stemmer, then ASCII folding. Stop
 * words, synonym maps and stemmer exclusions come from the AnalyzerResourcesRepository passed to
 * the constructor. The stemmer comes from the static _stempelStemmer, which is shared by every
 * instance and which this class never assigns. GetAnalyzer maps a preset name to an instance with
 * a fixed set of flags.
 */
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Stempel;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers;

public class ICDAnalyzerPL : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    /// <summary>
    /// Split pattern for the pattern tokenizer. Hyphen-minus is not among its characters, so
    /// hyphenated words stay one token, while the em dash does split.
    /// </summary>
    private readonly Regex _tokenizerPattern;

    /// <summary>
    /// Starts null and is passed unchanged to StempelFilter. Nothing here sets it, so it has to be
    /// assigned before a stemming analyzer builds its components.
    /// </summary>
    public static StempelStemmer _stempelStemmer = null;

    public TokenizerEnum SettingTokenizer { get; set; }


    public bool UseLowerCaseFilter { get; set; }


    public bool UseStopWordsFilter { get; set; }


    public bool UseSynonymsWithHyphenFilter { get; set; }


    public bool UseWordDelimeterFilter { get; set; }


    public bool UseSynonymsWithoutHyphenFilter { get; set; }

    public bool UsePolishStemmerFilter { get; set; }

    public bool UseASCIIFoldingFilter { get; set; }


    public bool UseSynonymBroader { get; set; }


    public bool UseSynonymExpand { get; set; }


    public ICDAnalyzerPL(AnalyzerResourcesRepository analyzerResourcesRepo) : base()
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
                    // Group -1 uses the pattern as a separator, so "zapalenie (ostre)" yields
                    // "zapalenie" and "ostre" with no punctuation tokens.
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

        // Stays null until a filter is enabled. filter ?? source makes the first enabled stage
        // read the tokenizer and each later stage read the one before.
        TokenStream filter = null;

        if (UseLowerCaseFilter)
        {
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? source);
        }

        if (UseStopWordsFilter)
        {
            // Runs after lowercasing, so the stop-word set only needs lowercase entries to match
            // capitalised input.
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? source, _analyzerResourcesRepo.StopWords);
        }

        if (UseSynonymsWithHyphenFilter)
        {
            // The true argument ignores case. Applied before word splitting, so this map matches
            // whole tokens.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
        }

        if (UseWordDelimeterFilter)
        {
            // Produces word and number parts and splits at letter-digit changes, so "b12" gives
            // "b" and "12". No protected words are given.
            filter = new WordDelimiterFilter(LuceneVersion.LUCENE_48, filter ?? source, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
        }

        if (UseSynonymsWithoutHyphenFilter)
        {
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
        }

        if (UseSynonymBroader)
        {
            // Broader and expand maps follow the other synonym maps and so also see their injected
            // synonyms.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
        }

        if (UseSynonymExpand)
        {
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
        }

        if (UsePolishStemmerFilter)
        {
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
            {
                // Marked tokens pass the stemmer unchanged. Without an exclusion set, every token
                // is stemmed.
                filter = new SetKeywordMarkerFilter(filter ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
            }

            filter = new StempelFilter(filter ?? source, _stempelStemmer);
        }

        if (UseASCIIFoldingFilter)
        {
            // Folding after stemming lets the stemmer see Polish diacritics; "ł" or "ą" are
            // reduced only here.
            filter = new ASCIIFoldingFilter(filter ?? source);
        }

        // If no filter is enabled, the tokenizer alone is returned as the output.
        return new TokenStreamComponents(source, filter ?? source);
    }

    /// <summary>
    /// Exact, case-sensitive name match; any other name throws ArgumentException.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        if (name == "icdanalyzer")
        {
            return new ICDAnalyzerPL(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UsePolishStemmerFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        if (name == "icdanalyzerWOSynonyms")
        {
            // This preset has no ASCII folding, so diacritics are kept in its tokens.
            return new ICDAnalyzerPL(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true
                   };
        }

        if (name == "icdanalyzer-find-broader-alternatives")
        {
            // The icdanalyzer chain plus the broader synonym map.
            return new ICDAnalyzerPL(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UseSynonymBroader = true,
                       UsePolishStemmerFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        throw new ArgumentException("Could not find the analyzer:" + name);
    }
}
