/*
 * Builds Lucene.NET token-stream chains for Spanish text, with each stage switched on by a public
 * flag. CreateComponents chooses a tokenizer from SettingTokenizer. It then wraps that tokenizer
 * in each enabled filter in a fixed order: lowercase, stop words, hyphen synonyms, word splitting,
 * the other synonym maps, keyword marking with light Spanish stemming, and ASCII folding last. The
 * resources repository supplies the stop words, synonym maps and stemmer exclusion set.
 * GetAnalyzer maps a preset name to an instance with a fixed set of flags.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Es;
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

    public class ICDAnalyzerES : ICDAnalyzer
    {

        /// <summary>
        /// Holds the stop words, synonym maps and stemmer exclusion set. It is only read when a
        /// filter needing them is enabled.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Compiled once and shared by every pattern tokenizer this analyzer builds.
        /// </summary>
        private readonly Regex _tokenizerPattern;
        /// <summary>
        /// Lucene caches built components, so set these flags before the analyzer creates its first
        /// token stream.
        /// </summary>
        public TokenizerEnum SettingTokenizer { get; set; } = TokenizerEnum.StandardTokenizer;
        public bool UseLowerCaseFilter { get; set; } = false;
        public bool UseStopWordsFilter { get; set; } = false;
        //This filter shoul be applied before WordDelimeterfilter as hyphens are deleted after the WordDelimeterFilter
        public bool UseSynonymsWithHyphenFilter { get; set; } = false;
        public bool UseWordDelimeterFilter { get; set; } = false;
        public bool UseSynonymsWithoutHyphenFilter { get; set; } = false;
        //New stemmer
        public bool UseSpanishStemmerFilter { get; set; } = false;
        public bool UseASCIIFoldingFilter { get; set; } = false;
        public bool UseSynonymBroader { get; set; } = false;
        public bool UseSynonymExpand { get; set; } = false;

        public ICDAnalyzerES(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // Each listed character splits tokens, but the plain hyphen does not, so "tipo-2,
            // crónica" gives "tipo-2" and "crónica".
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// result tracks the end of the chain built so far; result ?? token_stream makes the first
        /// enabled filter wrap the tokenizer. With only stop words on, the chain is
        /// StopFilter(tokenizer).
        /// </summary>
        protected override TokenStreamComponents CreateComponents(String fieldName, TextReader reader)
        {
            Tokenizer token_stream;
            TokenStream result = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 turns regex matches into separators, so the tokens are the text between
                // matches.
                token_stream = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                token_stream = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                // Any TokenizerEnum value other than the two handled aborts component creation.
                throw new Exception(NotSupportedTokenizer);
            }

            
            if (UseLowerCaseFilter)
            {
                result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? token_stream);
            } 
            if (UseStopWordsFilter)
            {
                // Follows lowercasing, so when both are on the stop set is checked against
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
                // Splits at non-alphanumeric characters and letter-digit boundaries, emitting only
                // the parts: "abc123" becomes "abc" and "123". No protected words are given.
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

            if (UseSpanishStemmerFilter)
            {
                // Marks exclusion-set tokens as keywords so the light Spanish stemmer leaves them
                // unchanged; with a null set every token is stemmed.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    result = new SetKeywordMarkerFilter(result ?? token_stream, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                result = new SpanishLightStemFilter(result ?? token_stream);
            }

            if (UseASCIIFoldingFilter)
            {
                // Runs after stemming, so the stemmer still sees accented forms; folding then maps
                // "ñ" to "n" and "á" to "a".
                result = new ASCIIFoldingFilter(result ?? token_stream);
            }


            return new TokenStreamComponents(token_stream, result ?? token_stream);
        }
        /// <summary>
        /// Returns a new analyzer for an exact, case-sensitive preset name, using the caller's
        /// repository.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(String name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
                
                    return new ICDAnalyzerES(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseSpanishStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };

            // Pattern tokenizer with lowercase, stop words and folding, and no synonyms, splitting
            // or stemming.
            if (name == "icdanalyzerWOSynonyms")
                    return new ICDAnalyzerES(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseASCIIFoldingFilter = true
                    };

            // Same filter set as "icdanalyzer", with the broader synonym map added.
            if (name == "icdanalyzer-find-broader-alternatives")
                    return new ICDAnalyzerES(aRep)
                    {
                        SettingTokenizer = TokenizerEnum.StandardTokenizer,
                        UseLowerCaseFilter = true,
                        UseStopWordsFilter = true,
                        UseSynonymsWithHyphenFilter = true,
                        UseWordDelimeterFilter = true,
                        UseSynonymsWithoutHyphenFilter = true,
                        UseSynonymBroader = true,
                        UseSpanishStemmerFilter = true,
                        UseASCIIFoldingFilter = true
                    };
                

            // Any other name, null included, ends here.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
