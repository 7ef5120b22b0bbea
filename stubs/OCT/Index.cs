// Stand-in for the ICD-11 classification library "OCT" (not to be had here): the index that
// text-to-code searches. The index zip is this stand-in's own format: "index.tsv" holds
//   #language<TAB>en
//   #version<TAB>2024-01
//   code<TAB>index term        (one line a term; a code may have several)
// and a folder named by the language code with the analyzer files (stopwords.txt, synonyms)
// that the project's own ICDTextAnalyzers read. Terms and texts are analysed alike and compared.
using System.IO.Compression;
using ICDTextAnalyzers;
using OCT.Base;
using OCT.InMemory;
using OCT.LinearizationsNS;

namespace OCT.NewIndex
{
    public class IndexMatch
    {
        public LinearizationEntity Entity { get; init; }
        public string MatchLevel { get; init; }
        public string Message { get; init; }
    }

    public class SingleIndex
    {
        public static string SerializationFormatVersion = "1";
        private const string Analyzer = "icdanalyzer";

        private readonly List<(string Code, string Term)> _terms;
        private readonly string _confFolder;
        private List<(LinearizationEntity Entity, string Term, HashSet<string> Tokens)> _entries = new();
        private AnalyzerResourcesRepository _analyzers;

        public Language TheLanguage { get; }
        public string Version { get; }
        public ILinearization Linearization { get; private set; }

        internal SingleIndex(Language language, string version, string confFolder, List<(string, string)> terms)
        {
            TheLanguage = language;
            Version = version;
            _confFolder = confFolder;
            _terms = terms;
        }

        internal void Initialize(ILinearization linearization)
        {
            Linearization = linearization;
            _analyzers = new AnalyzerResourcesRepository();
            _analyzers.InitializeAsync(_confFolder, null, TheLanguage.LanguageCode).GetAwaiter().GetResult();
            _entries = _terms
                .Select(t => (Entity: linearization.GetEntityByCode(t.Code), t.Term))
                .Where(t => t.Entity != null)
                .Select(t => (t.Entity, t.Term, _analyzers.Tokenize(t.Term, Analyzer)))
                .Where(t => t.Item3.Count > 0)
                .ToList();
        }

        /// <summary>
        /// The entry whose analysed terms fit the text best: the same words (GoodMatch), all its
        /// words and more (MatchHasAdditionalWords), at least half of its words (FlexiMatch).
        /// </summary>
        public IndexMatch Search(string text)
        {
            var tokens = string.IsNullOrWhiteSpace(text) ? new HashSet<string>() : _analyzers.Tokenize(text, Analyzer);
            double bestScore = 0;
            (LinearizationEntity Entity, string Term, HashSet<string> Tokens) best = default;
            foreach (var entry in _entries)
            {
                int common = entry.Tokens.Count(tokens.Contains);
                double score = 0;
                if (common == entry.Tokens.Count && common == tokens.Count) score = 3;
                else if (common == entry.Tokens.Count) score = 2 + (double)common / tokens.Count;
                else if (common * 2 >= entry.Tokens.Count) score = 1 + (double)common / entry.Tokens.Union(tokens).Count();
                if (score > bestScore)
                {
                    bestScore = score;
                    best = entry;
                }
            }
            if (bestScore == 0)
                return new IndexMatch { MatchLevel = "NoMatch", Message = $"No index term fits \"{text}\"" };
            var extra = tokens.Except(best.Tokens).ToList();
            return bestScore switch
            {
                3 => new IndexMatch { Entity = best.Entity, MatchLevel = "GoodMatch", Message = $"Index term \"{best.Term}\"" },
                >= 2 => new IndexMatch { Entity = best.Entity, MatchLevel = "MatchHasAdditionalWords", Message = $"Index term \"{best.Term}\"; words not used: {string.Join(" ", extra)}" },
                _ => new IndexMatch { Entity = best.Entity, MatchLevel = "FlexiMatch", Message = $"Index term \"{best.Term}\" fits in part" },
            };
        }
    }

    public class IndexRepository
    {
        private readonly List<SingleIndex> _indexes;

        internal IndexRepository(List<SingleIndex> indexes) => _indexes = indexes;

        /// <summary>Joins each index to the MMS linearization of the ontology of its version.</summary>
        public void Initialize(IEnumerable<InMemoryOntology> ontologies, bool buildSearch)
        {
            foreach (var index in _indexes)
            {
                var ontology = ontologies.FirstOrDefault(o => o.Date.ToString("yyyy-MM") == index.Version) ?? ontologies.First();
                index.Initialize(ontology.GetLinearization("MMS"));
            }
        }

        public SingleIndex GetIndexByVersionAndLinId(string version, string linId) =>
            linId == "MMS" ? _indexes.FirstOrDefault(i => i.Version == version) : null;
    }
}

namespace OCT.ICD11
{
    using OCT.NewIndex;

    public static class ICD11RelatedExtensions
    {
        /// <summary>Extracts the index zip beside it and reads its terms; null when the file is not an index.</summary>
        public static async Task<IndexRepository> CreateIndexFromLocalZipFile(string zipFileName)
        {
            if (!File.Exists(zipFileName)) return null;
            var folder = zipFileName + "_files";
            try
            {
                ZipFile.ExtractToDirectory(zipFileName, folder, true);
            }
            catch (InvalidDataException)
            {
                return null;
            }
            var indexFile = Path.Combine(folder, "index.tsv");
            if (!File.Exists(indexFile)) return null;
            var lines = await File.ReadAllLinesAsync(indexFile);
            var header = lines.Where(l => l.StartsWith('#')).Select(l => l[1..].Split('\t')).ToDictionary(c => c[0], c => c[1]);
            var terms = lines.Where(l => l.Length > 0 && !l.StartsWith('#')).Select(l => l.Split('\t')).Select(c => (c[0], c[1])).ToList();
            var language = Language.GetLanguage(header.GetValueOrDefault("language"));
            if (language == null) return null;
            return new IndexRepository(new List<SingleIndex> { new(language, header.GetValueOrDefault("version"), folder, terms) });
        }
    }
}
