/*
 * Builds a Lucene token chain for Chinese text: a Jieba segmenter splits the text into words, and
 * optional lowercase, stop-word and synonym stages are stacked on it in that order. Word lists and
 * the synonym map come from the constructor's repository. GetAnalyzer picks the flags by preset
 * name.
 */
using JiebaNet.Segmenter;
using JiebaNet.Integration.LuceneNet;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;

namespace ICDTextAnalyzers;

public class ICDAnalyzerZH : ICDAnalyzer
{
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

    public bool UseLowerCaseFilter { get; set; }
    public bool UseStopWordsFilter { get; set; }
    public bool UseSynonymsFilter { get; set; }
    public bool UseSearchTokenizer { get; set; }

    public ICDAnalyzerZH(AnalyzerResourcesRepository analyzerResourcesRepo)
    {
        _analyzerResourcesRepo = analyzerResourcesRepo;
    }

    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        // A new segmenter is created every time a chain is built.
        var jiebaSegmentation = new JiebaSegmenter();
        TokenStream? filter = null;

        // UseSearchTokenizer is passed straight through to the tokenizer. Every preset sets it
        // true except the one without synonyms.
        var tokenizer = new JiebaTokenizer(reader, jiebaSegmentation, UseSearchTokenizer);

        if (UseLowerCaseFilter)
        {
            // Chinese characters have no case, so this stage only changes Latin letters mixed into
            // the text.
            filter = new LowerCaseFilter(LuceneVersion.LUCENE_48, filter ?? tokenizer);
        }

        if (UseStopWordsFilter)
        {
            filter = new StopFilter(LuceneVersion.LUCENE_48, filter ?? tokenizer, _analyzerResourcesRepo.StopWords);
        }

        if (UseSynonymsFilter)
        {
            // Uses the map without hyphens, the same one the other analyzers apply after word
            // splitting. Case is ignored.
            filter = new SynonymFilter(filter ?? tokenizer, _analyzerResourcesRepo.SynonymsNoHyphen, true);
        }

        return new TokenStreamComponents(tokenizer, filter ?? tokenizer);
    }
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        switch (name)
        {
            case "icdanalyzer":

                return new ICDAnalyzerZH(aRep)
                {
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsFilter = true,
                    UseSearchTokenizer = true
                };
            case "icdanalyzerWOSynonyms":

                return new ICDAnalyzerZH(aRep)
                {
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSearchTokenizer = false
                };
            case "icdanalyzer-find-broader-alternatives":
                // This broader preset has no synonym stage at all. It differs from "icdanalyzer"
                // only in that UseSynonymsFilter stays false.
                return new ICDAnalyzerZH(aRep)
                {
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSearchTokenizer = true
                };
            default:
                throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
