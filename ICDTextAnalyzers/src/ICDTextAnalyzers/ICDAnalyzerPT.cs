/*
 * Builds the Portuguese Lucene analysis chain. CreateComponents selects a tokenizer from
 * SettingTokenizer and wraps it in each filter whose flag is set, in a fixed order, each one
 * reading the previous enabled stage. Lookup data for stop words, the four synonym maps and
 * stemmer exclusions comes from the AnalyzerResourcesRepository given at construction. GetAnalyzer
 * builds one of three named presets by setting flags. The flags matter only when CreateComponents
 * runs.
 */
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Pt;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers;

public class ICDAnalyzerPT : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    /// <summary>
    /// Separator pattern for the pattern tokenizer. Hyphen-minus is not listed, so hyphenated words
    /// stay one token, while the em dash does split.
    /// </summary>
    private readonly Regex _tokenizerPattern;

    /// <summary>
    /// Values other than the two handled tokenizer kinds make CreateComponents throw.
    /// </summary>
    public TokenizerEnum SettingTokenizer { get; set; }


    public bool UseLowerCaseFilter { get; set; }


    public bool UseStopWordsFilter { get; set; }


    public bool UseSynonymsWithHyphenFilter { get; set; }


    public bool UseWordDelimeterFilter { get; set; }


    public bool UseSynonymsWithoutHyphenFilter { get; set; }


    public bool UsePortugueseStemmerFilter { get; set; }


    public bool UseASCIIFoldingFilter { get; set; }


    public bool UseSynonymBroader { get; set; }


    public bool UseSynonymExpand { get; set; }


    public ICDAnalyzerPT(AnalyzerResourcesRepository analyzerResourcesRepo) : base()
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
                    // Group -1 treats pattern matches as gaps between tokens: "dor, aguda" gives
                    // "dor" and "aguda".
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

        // Null until the first enabled stage. filter ?? source chains every enabled filter onto
        // the last one, or onto the tokenizer if none came before.
        TokenStream filter = null;

        if (UseLowerCaseFilter)
        {
            // Lowercase first so stop words and synonyms are looked up in one case.
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? source);
        }

        if (UseStopWordsFilter)
        {
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? source, _analyzerResourcesRepo.StopWords);
        }

        if (UseSynonymsWithHyphenFilter)
        {
            // Case-insensitive match, applied to whole tokens before they are split.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
        }

        if (UseWordDelimeterFilter)
        {
            // Word and number parts are emitted and letter-digit changes split too, so "hba1c"
            // gives "hba", "1" and "c". No protected words are given.
            filter = new WordDelimiterFilter(LuceneVersion.LUCENE_48, filter ?? source, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
        }

        if (UseSynonymsWithoutHyphenFilter)
        {
            // Matches against the parts produced by the delimiter filter.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
        }

        if (UseSynonymBroader)
        {
            // The broader and expand maps come after the others, so they also see injected
            // synonyms.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
        }

        if (UseSynonymExpand)
        {
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
        }

        if (UsePortugueseStemmerFilter)
        {
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
            {
                // Listed tokens become keywords and skip stemming. If the set is null, every token
                // is stemmed.
                filter = new SetKeywordMarkerFilter(filter ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
            }

            // Stemming comes after every synonym map, so those maps match unstemmed words.
            filter = new PortugueseLightStemFilter(filter ?? source);
        }

        if (UseASCIIFoldingFilter)
        {
            // Last step, so accents such as "ç" or "ã" are still present for stop words, synonyms
            // and the stemmer.
            filter = new ASCIIFoldingFilter(filter ?? source);
        }

        // The tokenizer is the whole stream when no filter is enabled.
        return new TokenStreamComponents(source, filter ?? source);
    }

    /// <summary>
    /// Exact, case-sensitive name lookup; an unknown name throws ArgumentException.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        if (name == "icdanalyzer")
        {
            return new ICDAnalyzerPT(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UsePortugueseStemmerFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        if (name == "icdanalyzerWOSynonyms")
        {
            // Unlike the Polish, Slovak and Russian variants, this no-synonym preset also folds
            // accents.
            return new ICDAnalyzerPT(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        if (name == "icdanalyzer-find-broader-alternatives")
        {
            // The icdanalyzer chain with the broader synonym map added.
            return new ICDAnalyzerPT(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UseSynonymBroader = true,
                       UsePortugueseStemmerFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        throw new ArgumentException("Could not find the analyzer:" + name);
    }
}
