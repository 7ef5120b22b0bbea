// Stand-in for the package Lucene.Net.Analysis.Stempel (not served here): the Polish stemmer that
// ICDAnalyzerPL uses. Its stem table is a plain text format of this stand-in's own: one
// "word<TAB>stem" pair a line; blank lines and lines starting with '#' are skipped.
using Lucene.Net.Analysis.TokenAttributes;

namespace Lucene.Net.Analysis.Stempel
{
    public class StempelStemmer
    {
        private readonly Dictionary<string, string> _stems = new(StringComparer.Ordinal);

        public StempelStemmer(Stream stemmerTable)
        {
            using var reader = new StreamReader(stemmerTable);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0 || line.StartsWith('#')) continue;
                var parts = line.Split('\t');
                if (parts.Length == 2) _stems[parts[0].Trim()] = parts[1].Trim();
            }
        }

        /// <summary>The stem of a listed word, else null.</summary>
        public string Stem(string word) => _stems.TryGetValue(word, out var stem) ? stem : null;
    }

    /// <summary>Replaces each term that the table lists by its stem; keyword-marked terms stay.</summary>
    public sealed class StempelFilter : TokenFilter
    {
        private readonly StempelStemmer _stemmer;
        private readonly ICharTermAttribute _termAtt;
        private readonly IKeywordAttribute _keywordAtt;

        public StempelFilter(TokenStream input, StempelStemmer stemmer) : base(input)
        {
            _stemmer = stemmer;
            _termAtt = AddAttribute<ICharTermAttribute>();
            _keywordAtt = AddAttribute<IKeywordAttribute>();
        }

        public override bool IncrementToken()
        {
            if (!m_input.IncrementToken()) return false;
            if (!_keywordAtt.IsKeyword)
            {
                var stem = _stemmer.Stem(_termAtt.ToString());
                if (stem != null) _termAtt.SetEmpty().Append(stem);
            }
            return true;
        }
    }
}
