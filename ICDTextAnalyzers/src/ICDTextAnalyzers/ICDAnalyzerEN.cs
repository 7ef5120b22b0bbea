/*
 * Builds Lucene.NET token-stream chains for English text, with each stage switched on by a public
 * flag. CreateComponents selects a tokenizer from SettingTokenizer. It then applies each enabled
 * filter in a fixed order: possessive removal, lowercase, stop words, hyphen synonyms, word
 * splitting, the other synonym maps, keyword marking with Porter stemming, and ASCII folding. The
 * stop words, synonym maps and stemmer exclusion set come from the shared resources repository.
 * GetAnalyzer turns one of six preset names into an instance with a fixed set of flags.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.En;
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

    /// <summary>
    /// eng
    /// Summary description for ICDAnalyzerEN
    /// </summary> 
    public class ICDAnalyzerEN : ICDAnalyzer
    {

        /// <summary>
        /// Provides the stop-word set, the four synonym maps and the stemmer exclusion set. It is
        /// only read by the filters that use them, so those filters need a non-null repository.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Compiled once per analyzer and shared by the pattern tokenizers it creates.
        /// </summary>
        private readonly Regex _tokenizerPattern;
        /// <summary>
        /// Lucene reuses the components it builds, so set these flags before the analyzer is first
        /// used.
        /// </summary>
        public TokenizerEnum SettingTokenizer { get; set; } = TokenizerEnum.StandardTokenizer;
        public bool UseEnglishPossesiveFilter { get; set; } = false;
        public bool UseLowerCaseFilter { get; set; } = false;
        public bool UseStopWordsFilter { get; set; } = false;
        //This filter shoul be applied before WordDelimeterfilter as hyphens are deleted after the WordDelimeterFilter
        public bool UseSynonymsWithHyphenFilter { get; set; } = false;
        public bool UseWordDelimeterFilter { get; set; } = false;
        public bool UseSynonymsWithoutHyphenFilter { get; set; } = false;
        //New stemmer
        public bool UseEnglishStemmerFilter { get; set; } = false;
        public bool UseASCIIFoldingFilter { get; set; } = false;
        public bool UseSynonymBroader { get; set; } = false;
        public bool UseSynonymExpand { get; set; } = false;


        public ICDAnalyzerEN(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // Space, punctuation, brackets, slash, em dash and both straight and curly apostrophes
            // split tokens; the plain hyphen does not, so "type-2" stays one token.
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// result holds the current end of the chain, and each enabled filter wraps it; result ??
        /// token_stream makes the first enabled filter wrap the tokenizer. With no flag set, the
        /// tokenizer alone is returned.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(String fieldName, TextReader reader)
        {
            Tokenizer token_stream;
            TokenStream result = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // With group -1 the regex matches are separators and the text between them forms
                // the tokens.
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

            if (UseEnglishPossesiveFilter)
            {
                // Wraps the tokenizer directly because it is always the first filter, so result is
                // still null here. It strips a trailing possessive: "patient's" becomes "patient".
                result = new EnglishPossessiveFilter(LuceneVersion.LUCENE_48, token_stream);
            }
            if (UseLowerCaseFilter)
            {
                result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? token_stream);
            }
            if (UseStopWordsFilter)
            {
                // Runs after lowercasing, so when both are on the stop set sees lowercased tokens.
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
                // the parts: "covid19" yields "covid" and "19". No protected words are passed.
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

            if (UseEnglishStemmerFilter)
            {
                // Exclusion-set tokens are marked as keywords so the Porter stemmer leaves them
                // whole; all other tokens are stemmed, for example "infections" becomes "infect".
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    result = new SetKeywordMarkerFilter(result ?? token_stream, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                result = new PorterStemFilter(result ?? token_stream);
            }

            if (UseASCIIFoldingFilter)
            {
                // Placed after stemming, so accents are folded only in the stemmed output, for
                // example "é" to "e".
                result = new ASCIIFoldingFilter(result ?? token_stream);
            }


            return new TokenStreamComponents(token_stream, result ?? token_stream);
        }
        /// <summary>
        /// Maps an exact, case-sensitive preset name to a new analyzer built on the caller's
        /// repository.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(String name, AnalyzerResourcesRepository aRep)
        {
            if (name == "icdanalyzer")
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseEnglishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };

            // Pattern tokenizer with possessive, lowercase, stop-word and folding filters only.
            if (name == "icdanalyzerWOSynonyms")
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseASCIIFoldingFilter = true
                };
            
            // Like "icdanalyzer" but without hyphen synonyms or word splitting, so only the
            // no-hyphen map applies.
            if (name == "icdanalyzer_nodelim_synonym")
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseEnglishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            
            // The full "icdanalyzer" chain with the broader synonym map added after the no-hyphen
            // map.
            if (name == "icdanalyzer-find-broader-alternatives")
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseEnglishStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };

            // Pattern tokenizer with the expand synonym map and no stemming, so synonyms match
            // unstemmed, lowercased tokens.
            if (name == "icdanalyzerWOStemmer")
                return new ICDAnalyzerEN(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseEnglishPossesiveFilter = true,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymExpand = true,
                    UseASCIIFoldingFilter = true
                };

                        // Same as "icdanalyzerWOSynonyms" plus Porter stemming; the exclusion set
                        // still applies.
                        if (name == "icdanalyzerWOSynonymsWithStemmer")
                                  return new ICDAnalyzerEN(aRep)
                                  {
                                      SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                                      UseEnglishPossesiveFilter = true,
                                      UseLowerCaseFilter = true,
                                      UseStopWordsFilter = true,
                                      UseEnglishStemmerFilter = true,
                                      UseASCIIFoldingFilter = true
                                  };


            // Any other name, null included, ends here.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }

        /// <summary>
        /// Delegates straight to the base analyzer's disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
