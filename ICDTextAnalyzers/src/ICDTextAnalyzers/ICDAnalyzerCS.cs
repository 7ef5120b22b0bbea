/*
 * Builds Lucene.NET token-stream chains for Czech text, each stage switched on by a public flag.
 * CreateComponents chooses a tokenizer from SettingTokenizer. It then wraps that tokenizer in each
 * enabled filter in a fixed order: lowercase, stop words, hyphen synonyms, word splitting, the
 * other synonym maps, keyword marking with Czech stemming, and finally ASCII folding. Stop words,
 * synonym maps and the stemmer exclusion set are taken from the shared resources repository.
 * GetAnalyzer maps a preset name to an instance with a fixed set of flags.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Cz;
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
    public class ICDAnalyzerCS : ICDAnalyzer
    {

        /// <summary>
        /// Supplies stop words, synonym maps and the stemmer exclusion set. It is read only by the
        /// filters that need them, so a null repository fails only when one of those filters is on.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        private readonly Regex _tokenizerPattern;
        public TokenizerEnum SettingTokenizer { get; set; } = TokenizerEnum.StandardTokenizer;
        public bool UseLowerCaseFilter { get; set; } = false;
        public bool UseStopWordsFilter { get; set; } = false;
        //This filter shoul be applied before WordDelimeterfilter as hyphens are deleted after the WordDelimeterFilter
        public bool UseSynonymsWithHyphenFilter { get; set; } = false;
        public bool UseWordDelimeterFilter { get; set; } = false;
        public bool UseSynonymsWithoutHyphenFilter { get; set; } = false;
        //New stemmer
        public bool UseCzechStemmerFilter { get; set; } = false;
        public bool UseASCIIFoldingFilter { get; set; } = false;
        public bool UseSynonymBroader { get; set; } = false;
        public bool UseSynonymExpand { get; set; } = false;


        public ICDAnalyzerCS(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // The class lists separators for the pattern tokenizer; the plain hyphen is not among
            // them, so "a-b, c" gives "a-b" and "c".
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// Each enabled filter wraps the chain built so far, held in result; the ?? fallback lets
        /// the first one wrap the tokenizer. If no flag is set, the tokenizer is both source and
        /// end.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(String fieldName, TextReader reader)
        {
            Tokenizer token_stream;
            TokenStream result = null;

            switch (SettingTokenizer)
            {
                case TokenizerEnum.NoHyphenPatternTokenizer:
                    // Group -1 treats each regex match as a separator rather than as a token.
                    token_stream = new PatternTokenizer(reader, _tokenizerPattern, -1);
                    break;
                case TokenizerEnum.StandardTokenizer:
                    token_stream = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
                    break;
                default:
                    // Any TokenizerEnum value other than the two handled aborts component
                    // creation.
                    throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? token_stream);
            }
            if (UseStopWordsFilter)
            {
                // Comes after lowercasing, so when both are on the stop set sees lowercased
                // tokens.
                result = new StopFilter(LuceneVersion.LUCENE_48, result ?? token_stream, _analyzerResourcesRepo.StopWords);
            }

            //This filter shoul be applied before WordDelimeterfilter as hyphens are deleted after the WordDelimeterFilter
            if (UseSynonymsWithHyphenFilter)
            {
                result = new SynonymFilter(result ?? token_stream, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // Splits at non-alphanumeric characters and letter-digit boundaries, emitting only
                // the parts: "x2y" gives "x", "2" and "y". No protected-word set is passed.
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

            if (UseCzechStemmerFilter)
            {
                // Exclusion-set tokens are marked as keywords so the Czech stemmer skips them;
                // without a set, all tokens are stemmed.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    result = new SetKeywordMarkerFilter(result ?? token_stream, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                result = new CzechStemFilter(result ?? token_stream);
            }

            if (UseASCIIFoldingFilter)
            {
                // Runs after the stemmer, so stemming still sees diacritics; folding then turns
                // "č" into "c", so accented and plain spellings end up as the same term.
                result = new ASCIIFoldingFilter(result ?? token_stream);
            }


            return new TokenStreamComponents(token_stream, result ?? token_stream);
        }
        /// <summary>
        /// Returns a new analyzer for an exactly matching preset name, sharing the caller's
        /// repository.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(String name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
                return new ICDAnalyzerCS(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseCzechStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };

            // Pattern tokenizer plus lowercase and stop words only, with no synonyms, splitting,
            // stemming or folding.
            if (name == "icdanalyzerWOSynonyms")
                return new ICDAnalyzerCS(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                };

            // Same filters as "icdanalyzer", with the broader synonym map added.
            if (name == "icdanalyzer-find-broader-alternatives")
                return new ICDAnalyzerCS(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseCzechStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };


            // Unknown or null names end here.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
