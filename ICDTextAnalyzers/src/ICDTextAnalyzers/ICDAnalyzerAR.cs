/*
 * Builds Lucene.NET token-stream chains for Arabic text, with each stage switched on by a public
 * flag. CreateComponents picks a tokenizer from SettingTokenizer. It then wraps that tokenizer in
 * each enabled filter in a fixed order: lowercase, stop words, Arabic normalization, hyphen
 * synonyms, word splitting, the other synonym maps, then keyword marking and Arabic stemming. Stop
 * words, synonym maps and the stemmer exclusion set all come from the shared resources repository.
 * GetAnalyzer turns a preset name into an instance with a fixed set of flags.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Ar;
using Lucene.Net.Analysis.Core;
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
    public class ICDAnalyzerAR : ICDAnalyzer
    {

        /// <summary>
        /// Source of the stop-word set, the four synonym maps and the stemmer exclusion set. It is
        /// only read when one of those filters is enabled, so a null repository fails only then.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Separator set for the pattern tokenizer, compiled once per analyzer and shared by every
        /// token stream it builds.
        /// </summary>
        private readonly Regex _tokenizerPattern;
        /// <summary>
        /// The flags are read whenever Lucene asks for new components; because Lucene reuses built
        /// components, set them before the analyzer is first used.
        /// </summary>
        public TokenizerEnum SettingTokenizer { get; set; } = TokenizerEnum.StandardTokenizer;
        public bool UseLowerCaseFilter { get; set; } = false;
        public bool UseStopWordsFilter { get; set; } = false;
        //This filter shoul be applied before WordDelimeterfilter as hyphens are deleted after the WordDelimeterFilter
        public bool UseSynonymsWithHyphenFilter { get; set; } = false;
        public bool UseWordDelimeterFilter { get; set; } = false;
        public bool UseSynonymsWithoutHyphenFilter { get; set; } = false;
        //New stemmer
        public bool UseArabicStemmerFilter { get; set; } = false;
        public bool UseSynonymBroader { get; set; } = false;
        public bool UseSynonymExpand { get; set; } = false;
        public bool UseArabicNormalization { get; set; } = false;


        public ICDAnalyzerAR(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // Each listed character splits tokens, such as space, comma, slash, em dash or
            // brackets. The plain hyphen is absent, so "type-2 diabetes" yields "type-2" and
            // "diabetes".
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// result always holds the current end of the chain, and each enabled filter wraps it;
        /// result ?? token_stream makes the first enabled filter wrap the tokenizer itself. With
        /// only lowercase and stop words on, the chain is StopFilter(LowerCaseFilter(tokenizer)).
        /// </summary>
        protected override TokenStreamComponents CreateComponents(String fieldName, TextReader reader)
        {
            Tokenizer token_stream;
            TokenStream result = null;

            switch (SettingTokenizer)
            {
                case TokenizerEnum.NoHyphenPatternTokenizer:
                    // Group -1 makes regex matches act as separators, so tokens are the text
                    // between them.
                    token_stream = new PatternTokenizer(reader, _tokenizerPattern, -1);
                    break;
                case TokenizerEnum.StandardTokenizer:
                    token_stream = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
                    break;
                default:
                    throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? token_stream);
            }
            if (UseStopWordsFilter)
            {
                // Placed after lowercasing, so when both flags are on the stop set is checked
                // against lowercased tokens.
                result = new StopFilter(LuceneVersion.LUCENE_48, result ?? token_stream, _analyzerResourcesRepo.StopWords);
            }
            if (UseArabicNormalization)
            {
                result = new ArabicNormalizationFilter(result ?? token_stream);
            }
            //This filter shoul be applied before WordDelimeterfilter as hyphens are deleted after the WordDelimeterFilter
            if (UseSynonymsWithHyphenFilter)
            {
                result = new SynonymFilter(result ?? token_stream, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // Splits tokens at non-alphanumeric characters and letter-digit boundaries,
                // keeping neither the original nor joined forms: "abc123" becomes "abc" and "123".
                // The null argument means no protected words.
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
            if (UseArabicStemmerFilter)
            {
                // Tokens in the exclusion set are marked as keywords, so the stemmer below leaves
                // them unchanged; with a null set every token is stemmed.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    result = new SetKeywordMarkerFilter(result ?? token_stream, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                result = new ArabicStemFilter(result ?? token_stream);
            }

            


            // The tokenizer is the source, and result is the end of the chain, or the tokenizer
            // itself when no filter is enabled.
            return new TokenStreamComponents(token_stream, result ?? token_stream);
        }
        /// <summary>
        /// Maps a preset name, compared exactly and case-sensitively, to a new configured analyzer
        /// that uses the caller's repository.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(String name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
                return new ICDAnalyzerAR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseArabicNormalization = true,
                    UseArabicStemmerFilter = true,
                    UseSynonymsWithoutHyphenFilter = true

                };

            // The pattern tokenizer keeps hyphenated words whole, and this preset applies no
            // synonyms, word splitting or stemming.
            if (name == "icdanalyzerWOSynonyms")
                return new ICDAnalyzerAR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseArabicNormalization = true
                };

            // Same as "icdanalyzer" without the hyphen synonyms and word splitting, with the
            // broader synonyms added.
            if (name == "icdanalyzer-find-broader-alternatives")
                return new ICDAnalyzerAR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseArabicNormalization = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseArabicStemmerFilter = true,
                };


            // Any other name, null included, ends here.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
