/*
 * Builds the Russian Lucene analysis chain. A tokenizer chosen by SettingTokenizer is wrapped in
 * each enabled filter in a fixed order: lowercase, stop words, synonym maps before and after word
 * splitting, then the Russian light stemmer. There is no ASCII folding stage, so Cyrillic text
 * reaches the index unfolded. The AnalyzerResourcesRepository passed to the constructor supplies
 * the word lists and synonym maps. GetAnalyzer turns a preset name into a configured instance.
 */
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Ru;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers;

public class ICDAnalyzerRU : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    /// <summary>
    /// Split pattern for the pattern tokenizer. Hyphen-minus is not among its characters, so
    /// hyphenated words stay whole, while the em dash does split.
    /// </summary>
    private readonly Regex _tokenizerPattern;

    public TokenizerEnum SettingTokenizer { get; set; }


    public bool UseLowerCaseFilter { get; set; }


    public bool UseStopWordsFilter { get; set; }


    public bool UseSynonymsWithHyphenFilter { get; set; }


    public bool UseWordDelimeterFilter { get; set; }


    public bool UseSynonymsWithoutHyphenFilter { get; set; }


    public bool UseRussianStemmerFilter { get; set; }


    public bool UseSynonymBroader { get; set; }


    public bool UseSynonymExpand { get; set; }


    public ICDAnalyzerRU(AnalyzerResourcesRepository analyzerResourcesRepo) : base()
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
                    // Group -1 splits on the pattern, so "боль (острая)" gives "боль" and
                    // "острая".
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
                    // NotSupportedTokenizer is defined in the ICDAnalyzer base class.
                    throw new Exception(NotSupportedTokenizer);
                }
        }

        // Null until a filter is enabled. Every stage wraps filter ?? source, so the chain grows
        // onto whatever came last.
        TokenStream filter = null;

        if (UseLowerCaseFilter)
        {
            // Lowercases Cyrillic as well, so stop words and synonym keys only need lowercase
            // forms.
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? source);
        }

        if (UseStopWordsFilter)
        {
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? source, _analyzerResourcesRepo.StopWords);
        }

        if (UseSynonymsWithHyphenFilter)
        {
            // The true argument ignores case. This map sees whole tokens because splitting happens
            // after it.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
        }

        if (UseWordDelimeterFilter)
        {
            // Emits word and number parts and splits letter-digit changes, so "д3" gives "д" and
            // "3". No protected words are given.
            filter = new WordDelimiterFilter(LuceneVersion.LUCENE_48, filter ?? source, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
        }

        if (UseSynonymsWithoutHyphenFilter)
        {
            // This map sees the parts produced by the delimiter filter.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
        }

        if (UseSynonymBroader)
        {
            // The broader and expand maps run last among the synonym maps, so they also see
            // synonyms injected earlier.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
        }

        if (UseSynonymExpand)
        {
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
        }

        if (UseRussianStemmerFilter)
        {
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
            {
                // Keyword-marked tokens pass the stemmer unchanged. Without a set, every token is
                // stemmed.
                filter = new SetKeywordMarkerFilter(filter ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
            }

            // The stemmer is the final stage whenever it is enabled, because this class has no
            // folding step.
            filter = new RussianLightStemFilter(filter ?? source);
        }

        // If no flag is set, the tokenizer is returned as the output.
        return new TokenStreamComponents(source, filter ?? source);
    }

    /// <summary>
    /// Exact, case-sensitive name match; any other name throws ArgumentException.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        if (name == "icdanalyzer")
        {
            return new ICDAnalyzerRU(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UseRussianStemmerFilter = true
                   };
        }

        if (name == "icdanalyzerWOSynonyms")
        {
            // Lowercase and stop words only, over hyphen-preserving pattern tokens.
            return new ICDAnalyzerRU(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true
                   };
        }

        if (name == "icdanalyzer-find-broader-alternatives")
        {
            // Same as icdanalyzer plus the broader synonym map.
            return new ICDAnalyzerRU(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UseSynonymBroader = true,
                       UseRussianStemmerFilter = true
                   };
        }

        throw new ArgumentException("Could not find the analyzer:" + name);
    }
}
