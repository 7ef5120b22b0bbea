/*
 * Builds a configurable Lucene token chain for Swedish text: boolean properties switch stages on,
 * and CreateComponents stacks the enabled ones in a fixed order on one of two tokenizers. Stop
 * words, synonym maps and the stemmer exclusion set are read from the resources repository each
 * time a chain is built. GetAnalyzer turns a preset name into an instance with a set of flags
 * already chosen.
 */
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Sv;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers;

public class ICDAnalyzerSV : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    private readonly Regex _tokenizerPattern;

    public TokenizerEnum SettingTokenizer { get; set; }
    public bool UseLowerCaseFilter { get; set; }
    public bool UseStopWordsFilter { get; set; }
    public bool UseSynonymsWithHyphenFilter { get; set; }
    public bool UseWordDelimeterFilter { get; set; }
    public bool UseSynonymsWithoutHyphenFilter { get; set; }
    public bool UseSwedishStemmerFilter { get; set; }
    public bool UseASCIIFoldingFilter { get; set; }
    public bool UseSynonymBroader { get; set; }
    public bool UseSynonymExpand { get; set; }

    public ICDAnalyzerSV(AnalyzerResourcesRepository analyzerResourcesRepo)
    {
        _analyzerResourcesRepo = analyzerResourcesRepo;
        // Token separators for the pattern tokenizer. The plain hyphen is not listed, so "arm-ben"
        // stays one token. Space is the only whitespace listed, so a tab or newline does not
        // split.
        _tokenizerPattern = new Regex(@"[ ,.;()—/+\[\]':>“”%""<’`?‘=&'{}#\\*\$~'±„´!…¨\|]");
    }

    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        Tokenizer tokenizer;

        // Outermost stage so far. Every enabled stage wraps filter ?? tokenizer, so the first one
        // wraps the tokenizer and each later one wraps the stage before it.
        TokenStream? filter = null;

        if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
        {
            // Group -1 treats the regex as a splitter, so the text between matches becomes the
            // tokens: "arm/ben" gives "arm" and "ben".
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
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? tokenizer);
        }

        if (UseStopWordsFilter)
        {
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? tokenizer, _analyzerResourcesRepo.StopWords);
        }

        // Runs before the word delimiter, so this map sees tokens that are not yet split at
        // hyphens. The true argument makes synonym matching ignore case.
        if (UseSynonymsWithHyphenFilter)
        {
            filter = new SynonymFilter(filter ?? tokenizer, _analyzerResourcesRepo.SynonymsHyphen, true);
        }

        if (UseWordDelimeterFilter)
        {
            // With only these flags, the delimiter emits the parts and drops the whole token, so
            // "abc123" becomes "abc" and "123". The null means there are no protected words.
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

        if (UseSwedishStemmerFilter)
        {
            // Tokens in this set are flagged as keywords, which the stemmer leaves as they are. If
            // the set is null, every token is stemmed.
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
            {
                filter = new SetKeywordMarkerFilter(filter ?? tokenizer, _analyzerResourcesRepo.IgnoredFromStemmer);
            }

            filter = new SwedishLightStemFilter(filter ?? tokenizer);
        }

        if (UseASCIIFoldingFilter)
        {
            // Last stage, after stemming, so the stemmer still sees å, ä and ö before they fold to
            // a, a and o.
            filter = new ASCIIFoldingFilter(filter ?? tokenizer);
        }

        // The tokenizer receives each new reader. Consumers read the outermost stage, or the
        // tokenizer alone when no flag is set.
        return new TokenStreamComponents(tokenizer, filter ?? tokenizer);
    }

    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        switch (name)
        {
            case "icdanalyzer":
                return
                    new ICDAnalyzerSV(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseSwedishStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };

            // Pattern tokenizer with lowercasing, stop words and folding, and none of the synonym,
            // delimiter or stemming stages.
            case "icdanalyzerWOSynonyms":
                return
                    new ICDAnalyzerSV(aRep)
                        {
                            SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                            UseLowerCaseFilter = true,
                            UseStopWordsFilter = true,
                            UseASCIIFoldingFilter = true
                        };

            // Has the same flags as "icdanalyzer" and the broader synonyms; expand synonyms stay off here.
            case "icdanalyzer-find-broader-alternatives":
                return
                    new ICDAnalyzerSV(aRep)
                        {
                            SettingTokenizer = TokenizerEnum.StandardTokenizer,
                            UseLowerCaseFilter = true,
                            UseStopWordsFilter = true,
                            UseSynonymsWithHyphenFilter = true,
                            UseWordDelimeterFilter = true,
                            UseSynonymsWithoutHyphenFilter = true,
                            UseSynonymBroader = true,
                            UseSwedishStemmerFilter = true,
                            UseASCIIFoldingFilter = true
                        };
            default:
                throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
