// Stand-in for the rule engine library "DorisRuleEngine" (not to be had here). DorisEngine is a
// plain stand-in for the WHO rule engine: it does not apply the ICD-11 mortality rules. Compile
// takes the starting point from the certificate itself (the first condition on the lowest used
// line of Part 1; else the first Part 2 condition, with a warning; with no condition at all the
// certificate is rejected) and reports how it chose it.
using System.Text.RegularExpressions;
using DorisRuleEngine.DeathCertificate.Standard;
using OCT.Base;
using OCT.ICD11;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.PostCoordination;

namespace DorisRuleEngine
{
    public enum Classification { MMS }

    /// <summary>What the engine lends to conversions and messages.</summary>
    public class EngineSupport
    {
        public ILanguageResource LanguageResource { get; set; }
        public Language Language { get; set; }
        public ILinearization Linearization { get; set; }

        public string L(string key) => LanguageResource?.GetText(key, Language) ?? key;
    }

    public static class ICD11Handler
    {
        /// <summary>Linearization URIs (with or without release id) as foundation entity URIs.</summary>
        public static string UriToId(string uri) => uri == null ? null :
            Regex.Replace(uri, @"https?://id\.who\.int/icd/release/11/(?:[^/&]+/)?mms/(\d+)", "http://id.who.int/icd/entity/$1");
    }

    public class DorisEngine
    {
        public const string DORIS_FILE_VERSION = "2";
        public const string RulesFileName = "doris_rules.txt";

        public EngineSupport EngineSupport { get; } = new();

        public DorisEngine(Classification classification, InMemoryOntology icd11) =>
            EngineSupport.Linearization = icd11.GetLinearization("MMS");

        /// <summary>Reads the rules file that the DORIS zip put into the folder; a missing one throws.</summary>
        public Task LoadFromFolderAsync(string folder) => File.ReadAllLinesAsync(Path.Combine(folder, RulesFileName));

        public void Compile(DeathCertificateStandard dc, bool computeUnderlyingCause, bool verbose, bool createReport, string onlyRule, bool checkCodes)
        {
            var output = new UCComputed { Reject = false };
            var report = new List<string>();
            var linearization = EngineSupport.Linearization;
            string L(string key) => EngineSupport.L(key);

            // Every code must be known to the classification.
            foreach (var (name, line) in dc.Part1Lines().Append(("Part2", dc.Part2)))
                foreach (var c in line?.Conditions ?? new())
                    if (Resolve(linearization, c) == null)
                        output.Errors.Add(string.Format(L("DORIS_RE_W_IV_LinearizationMMSNotFound"), c.Code ?? c.LinearizationURI));

            var lowest = dc.Part1Lines().LastOrDefault(l => l.Line?.Conditions?.Count > 0);
            Condition start = null;
            if (lowest.Line != null)
            {
                start = lowest.Line.Conditions[0];
                report.Add(string.Format(L("DORIS_RE_R_StartingPointPart1"), start.Code, lowest.Letter));
            }
            else if (dc.Part2?.Conditions?.Count > 0)
            {
                start = dc.Part2.Conditions[0];
                output.Warnings.Add(L("DORIS_RE_W_NoPart1Conditions"));
                report.Add(string.Format(L("DORIS_RE_R_StartingPointPart2"), start.Code));
            }

            var pccs = start == null ? null : Resolve(linearization, start);
            if (start == null)
            {
                output.Reject = true;
                output.Errors.Add(L("DORIS_RE_E_NoConditions"));
            }
            else if (pccs == null)
            {
                output.Reject = true;
            }
            else
            {
                var cluster = pccs.GetTheCodeString();
                var stem = Regex.Split(cluster, "[&/]")[0];
                var stemUri = PostcoordinationCodeSet.CreateFromCode(linearization, stem).PCCS.GetTheURIString();
                output.UC = new CodeAndUri { Code = stem, LinearizationURI = stemUri };
                output.Cluster = new CodeAndUri { Code = cluster, LinearizationURI = pccs.GetTheURIString() };
                report.Add(string.Format(L("DORIS_RE_R_UnderlyingCause"), stem, pccs.GetLabel(EngineSupport.Language)));
            }
            output.Report = createReport ? string.Join("\n", report) : null;
            dc.UCComputed = output;
        }

        private static PostcoordinationCodeSet Resolve(ILinearization linearization, Condition c)
        {
            var result = !string.IsNullOrEmpty(c.Code)
                ? PostcoordinationCodeSet.CreateFromCode(linearization, c.Code)
                : PostcoordinationCodeSet.CreateFromLinUri(linearization, c.LinearizationURI);
            return result.Error ? null : result.PCCS;
        }
    }
}

namespace DorisRuleEngine.Utils
{
    using System.Globalization;
    using DorisRuleEngine.DeathCertificate.Standard;
    using Expressions.DurationNS;

    public static class Utils
    {
        public static int? ParseInt(string s) => int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : null;
    }

    /// <summary>Collects code, sex and age per record for an ANACOD file.</summary>
    public static class Anacod3
    {
        private static readonly List<(string Code, int Sex, string Age)> Records = new();

        public static void Init() => Records.Clear();

        /// <param name="sex">1, 2 or 9 (unknown)</param>
        /// <param name="estimatedAge">an ISO 8601 duration; written in whole years</param>
        public static void AddRecord(string code, string sex, string estimatedAge)
        {
            var age = new Duration(estimatedAge, out var error);
            Records.Add((code, AdministrativeData.ParseSex(sex) ?? 9,
                string.IsNullOrEmpty(estimatedAge) || error != null ? "" : age.Years.ToString(CultureInfo.InvariantCulture)));
        }

        public static void ToCsv(string fileName, string delimiter)
        {
            using var writer = new StreamWriter(fileName);
            writer.WriteLine(string.Join(delimiter, "Code", "Sex", "Age"));
            foreach (var r in Records)
                writer.WriteLine(string.Join(delimiter, r.Code, r.Sex, r.Age));
        }
    }
}

namespace DorisRuleEngine.TextToCode
{
    using DorisRuleEngine.DeathCertificate.Standard;
    using OCT.NewIndex;
    using OCT.PostCoordination;

    /// <summary>Codes the textual cause lines from the index; the converter without an index codes nothing.</summary>
    public class TextToCodeConverter
    {
        private readonly SingleIndex _index;
        private int _performed, _good, _noMatch, _other;

        public TextToCodeConverter() { }
        public TextToCodeConverter(SingleIndex index) => _index = index;

        public int NoOfTextToCodePerformed => _performed;
        public int NoOfTextToCodePerformedWithGoodMatch => _good;
        public int NoOfTextToCodePerformedWithNoMatch => _noMatch;
        public int NoOfTextToCodePerformedWithOtherMatch => _other;

        public void ResetStatistics() => _performed = _good = _noMatch = _other = 0;

        public void AddCodeUsingTextualFields(DeathCertificateStandard dc, OCT.Base.Language language)
        {
            if (_index == null) return;
            foreach (var (_, line) in dc.Part1Lines().Append(("Part2", dc.Part2)))
            {
                if (line == null || string.IsNullOrWhiteSpace(line.Text)) continue;
                var match = _index.Search(line.Text);
                var pccs = match.Entity == null ? null : PostcoordinationCodeSet.CreateFromCode(_index.Linearization, match.Entity.Code).PCCS;
                line.TextToCode = new TextToCodeResult
                {
                    Text = line.Text,
                    Code = match.Entity?.Code,
                    LinearizationURI = pccs?.GetTheURIString(),
                    Title = match.Entity?.GetTitle(language),
                    MatchLevel = match.MatchLevel,
                    Message = match.Message,
                };
                Interlocked.Increment(ref _performed);
                if (match.MatchLevel == "GoodMatch") Interlocked.Increment(ref _good);
                else if (match.MatchLevel == "NoMatch") Interlocked.Increment(ref _noMatch);
                else Interlocked.Increment(ref _other);
            }
        }
    }
}
