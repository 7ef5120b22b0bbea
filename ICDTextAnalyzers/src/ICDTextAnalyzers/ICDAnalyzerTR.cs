/*
 * Builds a configurable Lucene token chain for Turkish text. It uses the same stage order and flag
 * scheme as the Swedish analyzer, but with Turkish lowercasing and a Snowball Turkish stemmer. All
 * word lists and synonym maps come from the repository given to the constructor and are read when
 * CreateComponents builds a chain. GetAnalyzer maps a preset name to an instance with its flags
 * set.
 */
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Analysis.Tr;
using Lucene.Net.Tartarus.Snowball.Ext;
using Lucene.Net.Analysis.Snowball;
using Lucene.Net.Util;

namespace ICDTextAnalyzers;

public class ICDAnalyzerTR : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    private readonly Regex _tokenizerPattern;

    public TokenizerEnum SettingTokenizer { get; set; }
    public bool UseLowerCaseFilter { get; set; }
    public bool UseStopWordsFilter { get; set; }
    public bool UseSynonymsWithHyphenFilter { get; set; }
    public bool UseWordDelimeterFilter { get; set; }
    public bool UseSynonymsWithoutHyphenFilter { get; set; }
    public bool UseTurkishStemmerFilter { get; set; }
    public bool UseASCIIFoldingFilter { get; set; }
    public bool UseSynonymBroader { get; set; }
    public bool UseSynonymExpand { get; set; }

    public ICDAnalyzerTR(AnalyzerResourcesRepository analyzerResourcesRepo)
    {
        _analyzerResourcesRepo = analyzerResourcesRepo;
        // Splits on the listed punctuation and on the space character only. Hyphens and tabs are
        // not separators here.
        _tokenizerPattern = new Regex(@"[ ,.;()—/+\[\]':>“”%""<’`?‘=&'{}#\\*\$~'±„´!…¨\|]");
    }

    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        Tokenizer tokenizer;

        // Each enabled stage wraps filter ?? tokenizer, so removing or reordering a block changes
        // what every later stage receives.
        TokenStream? filter = null;

        if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
        {
            tokenizer = new PatternTokenizer(reader, _tokenizerPattern, -1);
        }
        else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
        {
            tokenizer = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
        }
        else
        {
            throw new Exception(NotSupportedTokenizer);
        }

        if (UseLowerCaseFilter)
        {
            // Turkish lowercasing maps "I" to dotless "ı" and "İ" to "i", so "KALIN" becomes
            // "kalın" rather than "kalin". Stop words and synonym entries must be written in that
            // form to match.
            filter = new TurkishLowerCaseFilter(filter ?? tokenizer);
        }

        if (UseStopWordsFilter)
        {
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? tokenizer,
                _analyzerResourcesRepo.StopWords);
        }

        if (UseSynonymsWithHyphenFilter)
        {
            filter = new SynonymFilter(filter ?? tokenizer, _analyzerResourcesRepo.SynonymsHyphen, true);
        }

        if (UseWordDelimeterFilter)
        {
            // Emits word and number parts only, so "b12" becomes "b" and "12" and the original
            // token is dropped. Hyphenated synonyms were matched just before this stage.
            filter = new WordDelimiterFilter(
                LuceneVersion.LUCENE_48,
                filter ?? tokenizer,
                WordDelimiterFlags.GENERATE_WORD_PARTS
                | WordDelimiterFlags.GENERATE_NUMBER_PARTS
                | WordDelimiterFlags.SPLIT_ON_NUMERICS,
                null);
        }

        if (UseSynonymsWithoutHyphenFilter)
        {
            filter = new SynonymFilter(filter ?? tokenizer, _analyzerResourcesRepo.SynonymsNoHyphen, true);
        }

        if (UseSynonymBroader)
        {
            filter = new SynonymFilter(filter ?? tokenizer, _analyzerResourcesRepo.SynonymsBroader, true);
        }

        if (UseSynonymExpand)
        {
            filter = new SynonymFilter(filter ?? tokenizer, _analyzerResourcesRepo.SynonymsExpand, true);
        }

        if (UseTurkishStemmerFilter)
        {
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
            {
                // Keyword-flagged tokens pass the Snowball stemmer unchanged. With a null set the
                // marker is skipped and every token is stemmed.
                filter = new SetKeywordMarkerFilter(filter ?? tokenizer, _analyzerResourcesRepo.IgnoredFromStemmer);
            }

            filter = new SnowballFilter(filter ?? tokenizer, new TurkishStemmer());
        }

        if (UseASCIIFoldingFilter)
        {
            // Runs after the stemmer, so stemming sees the Turkish letters. Here "ı", "ş" and "ğ"
            // fold to "i", "s" and "g".
            filter = new ASCIIFoldingFilter(filter ?? tokenizer);
        }

        // When no flag is set, the tokenizer is both source and output.
        return new TokenStreamComponents(tokenizer, filter ?? tokenizer);
    }

    /// <summary>
    /// Each call returns a new instance. Name matching is case-sensitive, and an unknown or null
    /// name reaches default and throws ArgumentException.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        switch (name)
        {
            case "icdanalyzer":
                return
                    new ICDAnalyzerTR(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseTurkishStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };

            case "icdanalyzerWOSynonyms":
                // Unlike the Swedish preset of this name, no ASCII folding is applied, so Turkish
                // letters stay in the output.
                return
                    new ICDAnalyzerTR(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true
                    };

            // Has the same flags as "icdanalyzer" and the broader synonyms.
            case "icdanalyzer-find-broader-alternatives":
                // Adds the broader map after the base synonym maps, so its rules can also match
                // synonyms those maps inserted.
                return
                    new ICDAnalyzerTR(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseSynonymBroader = true,
                        UseTurkishStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };
            default:
                throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
