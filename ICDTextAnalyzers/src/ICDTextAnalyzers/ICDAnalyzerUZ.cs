/*
 * Builds a configurable Lucene token chain for Uzbek text, with the same stage order and flags as
 * the Swedish and Turkish analyzers but stemming through Hunspell. Word lists and synonym maps
 * come from the constructor's repository. The Hunspell dictionary is a static field shared by
 * every instance. GetAnalyzer maps a preset name to an instance with its flags set.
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

public class ICDAnalyzerUZ : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    private readonly Regex _tokenizerPattern;

    public TokenizerEnum SettingTokenizer { get; set; }
    /// <summary>
    /// Static, so one dictionary serves all instances, and nothing in this class assigns it. It
    /// must hold a loaded Dictionary before any chain with UseUzbekStemmerFilter is built, because
    /// CreateComponents reads it on each build.
    /// </summary>
    public static Dictionary? _hunspellDictionary;
    public bool UseLowerCaseFilter { get; set; }
    public bool UseStopWordsFilter { get; set; }
    public bool UseSynonymsWithHyphenFilter { get; set; }
    public bool UseWordDelimeterFilter { get; set; }
    public bool UseSynonymsWithoutHyphenFilter { get; set; }
    public bool UseUzbekStemmerFilter { get; set; }
    public bool UseASCIIFoldingFilter { get; set; }
    public bool UseSynonymBroader { get; set; }
    public bool UseSynonymExpand { get; set; }

    public ICDAnalyzerUZ(AnalyzerResourcesRepository analyzerResourcesRepo)
    {
        _analyzerResourcesRepo = analyzerResourcesRepo;
        // Same separator set as the Swedish and Turkish analyzers: punctuation and the space
        // split, hyphens do not.
        _tokenizerPattern = new Regex(@"[ ,.;()—/+\[\]':>“”%""<’`?‘=&'{}#\\*\$~'±„´!…¨\|]");
    }

    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        Tokenizer tokenizer;

        // Each stage wraps filter ?? tokenizer, so the blocks below run in source order and the
        // first enabled one wraps the tokenizer.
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
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? tokenizer);
        }

        if (UseStopWordsFilter)
        {
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? tokenizer, 
                _analyzerResourcesRepo.StopWords);
        }

        if (UseSynonymsWithHyphenFilter)
        {
            // Precedes the word delimiter, so hyphenated forms are still whole tokens when this
            // map matches. Case is ignored.
            filter = new SynonymFilter(filter ?? tokenizer, _analyzerResourcesRepo.SynonymsHyphen, true);
        }
        
        if (UseWordDelimeterFilter)
        {
            // Keeps word and number parts and drops the joined token, so "x2y" becomes "x", "2"
            // and "y".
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
        
        if (UseUzbekStemmerFilter)
        {
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
            {
                // Marks listed tokens as keywords so Hunspell leaves them unstemmed. A null set
                // skips this step.
                filter = new SetKeywordMarkerFilter(filter ?? tokenizer, _analyzerResourcesRepo.IgnoredFromStemmer);
            }
            // Hunspell can return several stems for one word, and each is emitted at the position
            // of the token it replaces.
            filter = new HunspellStemFilter(filter ?? tokenizer, _hunspellDictionary);
        }

        if (UseASCIIFoldingFilter)
        {
            // Folds after stemming, so dictionary lookups see the unfolded spelling.
            filter = new ASCIIFoldingFilter(filter ?? tokenizer);
        }

        // Without any flag, the tokenizer alone is returned as both source and output.
        return new TokenStreamComponents(tokenizer, filter ?? tokenizer);
    }

    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        // Name matching is case-sensitive. Unknown or null names throw ArgumentException, and each
        // call builds a new instance.
        switch (name)
        {
            case "icdanalyzer":
                return
                    new ICDAnalyzerUZ(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseUzbekStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };

            case "icdanalyzerWOSynonyms":
                // No folding here, unlike the Swedish preset of this name.
                return
                    new ICDAnalyzerUZ(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true
                    };

            // Same flags as "icdanalyzer" and the broader synonyms.
            case "icdanalyzer-find-broader-alternatives":
                return
                    new ICDAnalyzerUZ(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseSynonymBroader = true,
                        UseUzbekStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };

            default:
                throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }

}
