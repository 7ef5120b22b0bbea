// Stand-in for the ICD-11 classification library "OCT" (not to be had here): the classification
// read from a file, its MMS linearization, post-coordinated code sets and URI helpers.
// The classification file is this stand-in's own format (plain or gzip-compressed text):
//   #date<TAB>yyyy-MM-dd
//   code<TAB>id<TAB>en<TAB>es ...     (header: the language of each title column)
//   1A00<TAB>257068234<TAB>Cholera<TAB>Cólera
using System.IO.Compression;
using System.Text.RegularExpressions;
using OCT.Base;

namespace OCT.LinearizationsNS
{
    public class LinearizationEntity
    {
        public string Code { get; init; }
        public string Id { get; init; }
        public Dictionary<string, string> Titles { get; } = new();

        public string GetTitle(Language language) =>
            language != null && Titles.TryGetValue(language.LanguageCode, out var t) ? t : Titles.GetValueOrDefault("en", Code);
    }

    public interface ILinearization
    {
        string ReleaseId { get; }
        LinearizationEntity GetEntityByCode(string code);
        LinearizationEntity GetEntityById(string id);
    }
}

namespace OCT.InMemory
{
    using OCT.LinearizationsNS;

    public class InMemoryLinearization : ILinearization
    {
        private readonly Dictionary<string, LinearizationEntity> _byCode = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, LinearizationEntity> _byId = new();

        public string ReleaseId { get; }

        public InMemoryLinearization(string releaseId, IEnumerable<LinearizationEntity> entities)
        {
            ReleaseId = releaseId;
            foreach (var e in entities)
            {
                _byCode[e.Code] = e;
                _byId[e.Id] = e;
            }
        }

        public LinearizationEntity GetEntityByCode(string code) => code != null && _byCode.TryGetValue(code.Trim(), out var e) ? e : null;
        public LinearizationEntity GetEntityById(string id) => id != null && _byId.TryGetValue(id, out var e) ? e : null;
    }

    public class InMemoryOntology
    {
        private readonly InMemoryLinearization _mms;
        public DateTime Date { get; }

        private InMemoryOntology(DateTime date, InMemoryLinearization mms)
        {
            Date = date;
            _mms = mms;
        }

        public static InMemoryOntology ProtoCreateFromSerialization(string path)
        {
            var lines = ReadLines(path);
            var date = DateTime.ParseExact(lines[0].Split('\t')[1], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var languages = lines[1].Split('\t');
            var entities = new List<LinearizationEntity>();
            foreach (var line in lines.Skip(2).Where(l => l.Length > 0))
            {
                var cells = line.Split('\t');
                var entity = new LinearizationEntity { Code = cells[0], Id = cells[1] };
                for (int i = 2; i < cells.Length && i < languages.Length; i++)
                    if (cells[i].Length > 0) entity.Titles[languages[i]] = cells[i];
                entities.Add(entity);
            }
            return new InMemoryOntology(date, new InMemoryLinearization(date.ToString("yyyy-MM"), entities));
        }

        public ILinearization GetLinearization(string name) => name == "MMS" ? _mms : null;

        private static string[] ReadLines(string path)
        {
            var bytes = File.ReadAllBytes(path);
            Stream stream = new MemoryStream(bytes);
            if (bytes.Length > 1 && bytes[0] == 0x1f && bytes[1] == 0x8b) stream = new GZipStream(stream, CompressionMode.Decompress);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd().Replace("\r", "").Split('\n');
        }
    }
}

namespace OCT.ICD11
{
    public static class ICD11Helper
    {
        /// <summary>"http://id.who.int/icd/release/11/2024-01/mms/123" becomes "http://id.who.int/icd/release/11/mms/123".</summary>
        public static string LinURIWithReleaseIdToLinURIWithoutReleaseId(string uri) =>
            uri == null ? null : Regex.Replace(uri, @"/release/11/[^/&]+/mms/", "/release/11/mms/");
    }
}

namespace OCT.PostCoordination
{
    using OCT.LinearizationsNS;

    public class PostcoordinationCodeSetResult
    {
        public bool Error { get; init; }
        public PostcoordinationCodeSet PCCS { get; init; }
    }

    /// <summary>A cluster of known codes joined by '&amp;' (extension) or '/' (combination).</summary>
    public class PostcoordinationCodeSet
    {
        private const string UriPattern = @"https?://id\.who\.int/icd/(?:release/11/(?:[^/&]+/)?mms|entity)/(\d+)";
        private readonly ILinearization _linearization;
        private readonly List<(LinearizationEntity Entity, char Separator)> _parts;

        private PostcoordinationCodeSet(ILinearization linearization, List<(LinearizationEntity, char)> parts)
        {
            _linearization = linearization;
            _parts = parts;
        }

        public static PostcoordinationCodeSetResult CreateFromCode(ILinearization linearization, string code, bool allowClusters = true)
        {
            if (linearization == null || string.IsNullOrWhiteSpace(code)) return Fail;
            var parts = new List<(LinearizationEntity, char)>();
            char separator = ' ';
            foreach (var piece in Regex.Split(code.Trim(), @"([&/])"))
            {
                if (piece == "&" || piece == "/") { separator = piece[0]; continue; }
                var entity = linearization.GetEntityByCode(piece.Trim());
                if (entity == null) return Fail;
                parts.Add((entity, separator));
            }
            if (parts.Count > 1 && !allowClusters) return Fail;
            return new PostcoordinationCodeSetResult { PCCS = new PostcoordinationCodeSet(linearization, parts) };
        }

        public static PostcoordinationCodeSetResult CreateFromLinUri(ILinearization linearization, string uri, bool allowClusters = true)
        {
            if (linearization == null || string.IsNullOrWhiteSpace(uri)) return Fail;
            var matches = Regex.Matches(uri, UriPattern);
            if (matches.Count == 0) return Fail;
            var parts = new List<(LinearizationEntity, char)>();
            for (int i = 0; i < matches.Count; i++)
            {
                var entity = linearization.GetEntityById(matches[i].Groups[1].Value);
                if (entity == null) return Fail;
                char separator = i == 0 ? ' ' : uri[matches[i].Index - 1];
                parts.Add((entity, separator));
            }
            if (parts.Count > 1 && !allowClusters) return Fail;
            return new PostcoordinationCodeSetResult { PCCS = new PostcoordinationCodeSet(linearization, parts) };
        }

        private static readonly PostcoordinationCodeSetResult Fail = new() { Error = true };

        private string Join(Func<LinearizationEntity, string> text, string separatorPad = "") =>
            string.Concat(_parts.Select((p, i) => (i == 0 ? "" : separatorPad + p.Separator + separatorPad) + text(p.Entity)));

        public string GetTheURIString(bool withReleaseId = false) =>
            Join(e => withReleaseId
                ? $"http://id.who.int/icd/release/11/{_linearization.ReleaseId}/mms/{e.Id}"
                : $"http://id.who.int/icd/release/11/mms/{e.Id}");

        public string GetTheCodeString(bool withSpaces = false) => Join(e => e.Code, withSpaces ? " " : "");

        public string GetLabel(Language language) => Join(e => e.GetTitle(language), " ");
    }
}
