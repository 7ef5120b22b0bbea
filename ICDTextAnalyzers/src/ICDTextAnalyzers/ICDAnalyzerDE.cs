/*
 * Builds Lucene.NET token-stream chains for German text, each stage switched on by a public flag.
 * CreateComponents picks a tokenizer from SettingTokenizer. It then wraps that tokenizer in each
 * enabled filter in a fixed order: lowercase, stop words, hyphen synonyms, word splitting, the
 * other synonym maps, keyword marking with light German stemming, and ASCII folding last. The
 * resources repository supplies the stop words, synonym maps and stemmer exclusion set.
 * GetAnalyzer turns a preset name into an instance with a fixed set of flags.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.De;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;
using System;
using System.IO;
using System.Text.RegularExpressions;


namespace ICDTextAnalyzers
{

    public class ICDAnalyzerDE : ICDAnalyzer
    {

        /// <summary>
        /// Holds the stop-word set, synonym maps and stemmer exclusion set. It is only dereferenced
        /// when the matching filters are enabled.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Built once per analyzer and reused by every token stream it creates.
        /// </summary>
        private readonly Regex _tokenizerPattern;
        /// <summary>
        /// Lucene caches the components it builds, so change these flags before the analyzer
        /// produces its first token stream.
        /// </summary>
        public TokenizerEnum SettingTokenizer { get; set; } = TokenizerEnum.StandardTokenizer;
        public bool UseLowerCaseFilter { get; set; } = false;
        public bool UseStopWordsFilter { get; set; } = false;
        //This filter shoul be applied before WordDelimeterfilter as hyphens are deleted after the WordDelimeterFilter
        public bool UseSynonymsWithHyphenFilter { get; set; } = false;
        public bool UseWordDelimeterFilter { get; set; } = false;
        public bool UseSynonymsWithoutHyphenFilter { get; set; } = false;
        //New stemmer
        public bool UseGermanStemmerFilter { get; set; } = false;
        public bool UseASCIIFoldingFilter { get; set; } = false;
        public bool UseSynonymBroader { get; set; } = false;
        public bool UseSynonymExpand { get; set; } = false;
        public ICDAnalyzerDE(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // Characters in this class split tokens, but the plain hyphen is absent: "Typ-2
            // Diabetes" gives "Typ-2" and "Diabetes".
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// result always holds the current end of the chain, and result ?? token_stream lets the
        /// first enabled filter wrap the tokenizer directly. With only lowercase and folding on,
        /// the chain is ASCIIFoldingFilter(LowerCaseFilter(tokenizer)).
        /// </summary>
        protected override TokenStreamComponents CreateComponents(String fieldName, TextReader reader)
        {
            Tokenizer token_stream;
            TokenStream result = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 makes matches separators, so the text between them becomes the tokens.
                token_stream = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                token_stream = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Any other TokenizerEnum value aborts component creation.
                throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? token_stream);
            } 
            if (UseStopWordsFilter)
            {
                // Placed after lowercasing, so with both on the stop set is matched against
                // lowercased tokens.
                result = new StopFilter(LuceneVersion.LUCENE_48, result ?? token_stream, _analyzerResourcesRepo.StopWords);
            }

            //This filter shoul be applied before WordDelimeterfilter as hyphens are deleted after the WordDelimeterFilter
            if (UseSynonymsWithHyphenFilter)
            {
                result = new SynonymFilter(result ?? token_stream, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                  // Breaks tokens at non-alphanumeric characters and letter-digit boundaries,
                  // keeping only the parts, so "abc123" yields "abc" and "123"; null means no
                  // protected words.
                  result = new WordDelimiterFilter(LuceneVersion.LUCENE_48, result ?? token_stream, WordDelimiterFlags.GENERATE_WORD_PARTS |
                    WordDelimiterFlags.GENERATE_NUMBER_PARTS |
                    WordDelimiterFlags.SPLIT_ON_NUMERICS, null);

            }

            if (UseSynonymsWithoutHyphenFilter)
            {
                result = new SynonymFilter(result ?? token_stream, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }
            if (UseSynonymBroader)
            {
                result = new SynonymFilter(result ?? token_stream, _analyzerResourcesRepo.SynonymsBroader, true);
            }
            if (UseSynonymExpand)
            {
                result = new SynonymFilter(result ?? token_stream, _analyzerResourcesRepo.SynonymsExpand, true);
            }
            if (UseGermanStemmerFilter)
            {
                // Marks exclusion-set tokens as keywords so the light stemmer leaves them as they
                // are.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    result = new SetKeywordMarkerFilter(result ?? token_stream, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                result = new GermanLightStemFilter(result ?? token_stream);
            }

            if (UseASCIIFoldingFilter)
            {
                // Folds after stemming, so the stemmer sees umlauts; "ü" then becomes "u".
                result = new ASCIIFoldingFilter(result ?? token_stream);
            }


            return new TokenStreamComponents(token_stream, result ?? token_stream);
        }
        /// <summary>
        /// Maps an exact, case-sensitive preset name to a new configured analyzer that uses the
        /// caller's repository.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(String name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
                    return new ICDAnalyzerDE(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseGermanStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };

            // The pattern tokenizer keeps hyphenated words whole; this preset has no synonyms,
            // splitting or stemming, but it does fold accents.
            if (name == "icdanalyzerWOSynonyms")
                    return new ICDAnalyzerDE(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseASCIIFoldingFilter = true
                    };

            // Same filter set as "icdanalyzer", with the broader synonym map added.
            if (name == "icdanalyzer-find-broader-alternatives")
                    return new ICDAnalyzerDE(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseSynonymBroader = true,
                        UseGermanStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };
                

            // Unmatched or null names end here.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
