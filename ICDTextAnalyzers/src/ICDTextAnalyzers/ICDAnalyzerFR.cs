/*
 * Builds the French Lucene analysis chain. CreateComponents picks a tokenizer from
 * SettingTokenizer, then wraps it in each filter whose Use flag is true, always in the same order,
 * so each enabled stage reads the output of the last enabled stage before it. The
 * AnalyzerResourcesRepository given to the constructor supplies the stop words, synonym maps and
 * stemmer exclusions those filters read. GetAnalyzer turns a preset name into an instance with a
 * fixed set of flags. The flags are read only when CreateComponents runs.
 */
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Fr;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers;

public class ICDAnalyzerFR : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    /// <summary>
    /// Delimiter pattern for the pattern tokenizer: any one character of the class ends a token.
    /// Hyphen-minus is not in the class, so a word like "anti-inflammatoire" stays one token, while
    /// the em dash does split.
    /// </summary>
    private readonly Regex _tokenizerPattern;

    /// <summary>
    /// Only NoHyphenPatternTokenizer and StandardTokenizer are handled; any other value makes
    /// CreateComponents throw.
    /// </summary>
    public TokenizerEnum SettingTokenizer { get; set; }

    public bool UseLowerCaseFilter { get; set; }

    public bool UseStopWordsFilter { get; set; }

    public bool UseSynonymsWithHyphenFilter { get; set; }

    public bool UseWordDelimeterFilter { get; set; }

    public bool UseSynonymsWithoutHyphenFilter { get; set; }

    public bool UseFrenchStemmerFilter { get; set; }

    public bool UseASCIIFoldingFilter { get; set; }


    public bool UseSynonymBroader { get; set; }


    public bool UseSynonymExpand { get; set; }


    public ICDAnalyzerFR(AnalyzerResourcesRepository analyzerResourcesRepo) : base()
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
                    // Group -1 makes PatternTokenizer split on matches instead of emitting them,
                    // so "fracture (fémur)" yields "fracture" and "fémur" and no punctuation
                    // tokens.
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
                    throw new Exception(NotSupportedTokenizer);
                }
        }

        // Null until the first enabled filter. Each stage wraps filter ?? source, so the first
        // enabled stage reads the tokenizer directly and each later one reads the previous stage.
        TokenStream filter = null;

        if (UseLowerCaseFilter)
        {
            // Lowercasing comes first so stop-word lookup and synonym matching see a single case.
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? source);
        }

        if (UseStopWordsFilter)
        {
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? source, _analyzerResourcesRepo.StopWords);
        }

        if (UseSynonymsWithHyphenFilter)
        {
            // The true argument makes synonym matching ignore case. This map runs before word
            // splitting, so it matches whole tokens.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
        }

        if (UseWordDelimeterFilter)
        {
            // Splits tokens into word and number parts, also at letter-digit changes because of
            // SPLIT_ON_NUMERICS, so "t4" gives "t" and "4". The null means no protected words.
            filter = new WordDelimiterFilter(LuceneVersion.LUCENE_48, filter ?? source, WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS | WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
        }

        if (UseSynonymsWithoutHyphenFilter)
        {
            // This map runs after splitting, so its entries are matched against the separated
            // parts.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
        }

        if (UseSynonymBroader)
        {
            // The broader and expand maps come after the other synonym maps, so they also see
            // synonyms those maps injected.
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
        }

        if (UseSynonymExpand)
        {
            filter = new SynonymFilter(filter ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
        }

        if (UseFrenchStemmerFilter)
        {
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
            {
                // Listed tokens are marked as keywords, which the stemmer leaves unchanged. When
                // the set is null, every token gets stemmed.
                filter = new SetKeywordMarkerFilter(filter ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
            }

            // Stemming follows all synonym maps, so those maps match unstemmed words and their
            // injected synonyms are stemmed too.
            filter = new FrenchLightStemFilter(filter ?? source);
        }

        if (UseASCIIFoldingFilter)
        {
            // Folding runs last, so stop words, synonyms and the stemmer all still see accented
            // forms; "é" becomes "e" only here.
            filter = new ASCIIFoldingFilter(filter ?? source);
        }

        // With no filter enabled, the tokenizer itself is the output stream.
        return new TokenStreamComponents(source, filter ?? source);
    }

    /// <summary>
    /// Names are compared exactly and case-sensitively; an unknown name throws ArgumentException.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        if (name == "icdanalyzer")
        {
            return new ICDAnalyzerFR(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UseFrenchStemmerFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        if (name == "icdanalyzerWOSynonyms")
        {
            // Pattern tokenizer keeps hyphenated words whole; this preset only lowercases, drops
            // stop words and folds accents.
            return new ICDAnalyzerFR(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        if (name == "icdanalyzer-find-broader-alternatives")
        {
            // Same chain as icdanalyzer plus the broader synonym map.
            return new ICDAnalyzerFR(aRep)
                   {
                       SettingTokenizer = TokenizerEnum.StandardTokenizer,
                       UseLowerCaseFilter = true,
                       UseStopWordsFilter = true,
                       UseSynonymsWithHyphenFilter = true,
                       UseWordDelimeterFilter = true,
                       UseSynonymsWithoutHyphenFilter = true,
                       UseSynonymBroader = true,
                       UseFrenchStemmerFilter = true,
                       UseASCIIFoldingFilter = true
                   };
        }

        throw new ArgumentException("Could not find the analyzer:" + name);
    }
}
