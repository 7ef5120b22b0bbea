// Stand-in for the rule engine library "DorisRuleEngine" (not to be had here): the certificate
// types that import, export and the screens use, written from their callers. The JSON
// certificate (DeathCertificateStandard) is this stand-in's own layout of the same fields.
using System.Globalization;
using System.Reflection;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using CsvHelper.TypeConversion;
using Expressions.DurationNS;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    public class Condition
    {
        public string Code { get; set; }
        public string LinearizationURI { get; set; }
        public string Text { get; set; }
        public string Interval { get; set; }
    }

    /// <summary>One cause line: comma lists of codes, URIs, titles and intervals as conditions.</summary>
    public class Line
    {
        public List<Condition> Conditions { get; set; } = new();

        public Line() { }

        /// <summary>A single interval applies to every condition of the line.</summary>
        public Line(string code, string uri, string text, string interval)
        {
            var codes = Split(code);
            var uris = Split(uri);
            var texts = Split(text);
            var intervals = Split(interval);
            for (int i = 0; i < Math.Max(codes.Length, uris.Length); i++)
                Conditions.Add(new Condition
                {
                    Code = At(codes, i),
                    LinearizationURI = At(uris, i),
                    Text = At(texts, i),
                    Interval = intervals.Length == 1 ? intervals[0] : At(intervals, i),
                });
        }

        /// <summary>Part 2: each code or URI may carry its duration as "CODE (P1Y)".</summary>
        public void AddConditions(string code, string uri, string text)
        {
            var codes = Split(code);
            var uris = Split(uri);
            var texts = Split(text);
            for (int i = 0; i < Math.Max(codes.Length, uris.Length); i++)
            {
                string c = At(codes, i), u = At(uris, i);
                Conditions.Add(new Condition
                {
                    Code = c == null ? null : Duration.GetCleanConditionFromPart2ConditionDuration(c),
                    LinearizationURI = u == null ? null : Duration.GetCleanConditionFromPart2ConditionDuration(u),
                    Text = At(texts, i),
                    Interval = NullIfEmpty(Duration.GetDurationFromPart2Condition(c ?? u)),
                });
            }
        }

        internal static string[] Split(string s) => string.IsNullOrWhiteSpace(s) ? Array.Empty<string>() : s.Split(',').Select(p => p.Trim()).ToArray();
        private static string At(string[] a, int i) => i < a.Length ? NullIfEmpty(a[i]) : null;
        internal static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;
    }

    public class TextToCodeResult
    {
        public string Text { get; set; }
        public string Code { get; set; }
        public string LinearizationURI { get; set; }
        public string Title { get; set; }
        public string MatchLevel { get; set; }
        public string Message { get; set; }
    }

    public class CauseLine
    {
        public string Text { get; set; }
        public List<Condition> Conditions { get; set; } = new();
        public TextToCodeResult TextToCode { get; set; }
    }

    public class Part1
    {
        public CauseLine A { get; set; } = new();
        public CauseLine B { get; set; } = new();
        public CauseLine C { get; set; } = new();
        public CauseLine D { get; set; } = new();
        public CauseLine E { get; set; } = new();
    }

    public class AdministrativeData
    {
        public string CertificateKey { get; set; }
        public string DateBirth { get; set; }
        public string DateDeath { get; set; }
        public string Sex { get; set; }
        public string EstimatedAge { get; set; }

        /// <summary>1 male, 2 female, 9 unknown; null for anything else.</summary>
        public static int? ParseSex(string sex) => sex?.Trim().ToLowerInvariant() switch
        {
            "1" or "m" or "male" => 1,
            "2" or "f" or "female" => 2,
            "9" or "u" or "unknown" => 9,
            _ => null,
        };
    }

    public class Surgery { public string WasPerformed { get; set; } public string Date { get; set; } public string Reason { get; set; } }
    public class Autopsy { public string WasRequested { get; set; } public string Findings { get; set; } }
    public class MannerOfDeathSection
    {
        public string MannerOfDeath { get; set; }
        public string DateOfExternalCauseOrPoisoning { get; set; }
        public string DescriptionExternalCause { get; set; }
        public string PlaceOfOccuranceExternalCause { get; set; }
    }
    public class FetalOrInfantDeath
    {
        public string MultiplePregnancy { get; set; }
        public string Stillborn { get; set; }
        public string DeathWithin24h { get; set; }
        public string BirthWeight { get; set; }
        public string PregnancyWeeks { get; set; }
        public string AgeMother { get; set; }
        public string PerinatalDescription { get; set; }
    }
    public class MaternalDeath { public string WasPregnant { get; set; } public string TimeFromPregnancy { get; set; } public string PregnancyContribute { get; set; } }

    public class CodeAndUri { public string Code { get; set; } public string LinearizationURI { get; set; } }

    /// <summary>What the rule engine computed.</summary>
    public class UCComputed
    {
        public CodeAndUri UC { get; set; }
        public CodeAndUri Cluster { get; set; }
        public bool? Reject { get; set; }
        public List<string> Errors { get; set; } = new();
        public List<string> Warnings { get; set; } = new();
        public string Report { get; set; }
    }

    /// <summary>The certificate as it is read from and written to JSON files.</summary>
    public class DeathCertificateStandard
    {
        public string ICDVersion { get; set; }
        public string ICDMinorVersion { get; set; }
        public string Timestamp { get; set; }
        public string Validate { get; set; }
        public AdministrativeData AdministrativeData { get; set; } = new();
        public Part1 Part1 { get; set; } = new();
        public CauseLine Part2 { get; set; } = new();
        public Surgery Surgery { get; set; } = new();
        public Autopsy Autopsy { get; set; } = new();
        public MannerOfDeathSection MannerOfDeath { get; set; } = new();
        public FetalOrInfantDeath FetalOrInfantDeath { get; set; } = new();
        public MaternalDeath MaternalDeath { get; set; } = new();
        public CodeAndUri UnderlyingCauseOfDeath { get; set; } = new();
        public UCComputed UCComputed { get; set; }
        public Dictionary<string, string> ExtraFields { get; set; } = new();

        /// <summary>Part 1 lines A to E with their letters, in order.</summary>
        public IEnumerable<(string Letter, CauseLine Line)> Part1Lines() =>
            new[] { ("A", Part1.A), ("B", Part1.B), ("C", Part1.C), ("D", Part1.D), ("E", Part1.E) };

        internal IEnumerable<(string Suffix, CauseLine Line)> AllLines() => Part1Lines().Append(("Part2", Part2));
    }

    /// <summary>
    /// The certificate as one row: its public properties are the dataset's columns.
    /// </summary>
    public class DeathCertificateFlat
    {
        // Certificate
        public string CertificateKey { get; set; }
        public string ICDVersion { get; set; }
        public string ICDMinorVersion { get; set; }
        public string Timestamp { get; set; }
        public string Validate { get; set; }
        // Administrative data
        public string DateBirth { get; set; }
        public string DateDeath { get; set; }
        public string Sex { get; set; }
        public string EstimatedAge { get; set; }
        // Part 1 lines A-E and Part 2 (comma lists; Part 2 codes as CODE (DURATION))
        public string CauseOfDeathTextA { get; set; }
        public string CauseOfDeathCodeA { get; set; }
        public string CauseOfDeathURIA { get; set; }
        public string IntervalA { get; set; }
        public string CauseOfDeathTextB { get; set; }
        public string CauseOfDeathCodeB { get; set; }
        public string CauseOfDeathURIB { get; set; }
        public string IntervalB { get; set; }
        public string CauseOfDeathTextC { get; set; }
        public string CauseOfDeathCodeC { get; set; }
        public string CauseOfDeathURIC { get; set; }
        public string IntervalC { get; set; }
        public string CauseOfDeathTextD { get; set; }
        public string CauseOfDeathCodeD { get; set; }
        public string CauseOfDeathURID { get; set; }
        public string IntervalD { get; set; }
        public string CauseOfDeathTextE { get; set; }
        public string CauseOfDeathCodeE { get; set; }
        public string CauseOfDeathURIE { get; set; }
        public string IntervalE { get; set; }
        public string CauseOfDeathTextPart2 { get; set; }
        public string CauseOfDeathCodePart2 { get; set; }
        public string CauseOfDeathURIPart2 { get; set; }
        // Text-to-code results per line
        public string ProcessedCauseOfDeathTextA { get; set; }
        public string ProcessedCauseOfDeathCodeA { get; set; }
        public string ProcessedCauseOfDeathURIA { get; set; }
        public string ProcessedCauseOfDeathEntityTitleA { get; set; }
        public string ProcessedCauseOfDeathMatchLevelA { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageA { get; set; }
        public string ProcessedCauseOfDeathTextB { get; set; }
        public string ProcessedCauseOfDeathCodeB { get; set; }
        public string ProcessedCauseOfDeathURIB { get; set; }
        public string ProcessedCauseOfDeathEntityTitleB { get; set; }
        public string ProcessedCauseOfDeathMatchLevelB { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageB { get; set; }
        public string ProcessedCauseOfDeathTextC { get; set; }
        public string ProcessedCauseOfDeathCodeC { get; set; }
        public string ProcessedCauseOfDeathURIC { get; set; }
        public string ProcessedCauseOfDeathEntityTitleC { get; set; }
        public string ProcessedCauseOfDeathMatchLevelC { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageC { get; set; }
        public string ProcessedCauseOfDeathTextD { get; set; }
        public string ProcessedCauseOfDeathCodeD { get; set; }
        public string ProcessedCauseOfDeathURID { get; set; }
        public string ProcessedCauseOfDeathEntityTitleD { get; set; }
        public string ProcessedCauseOfDeathMatchLevelD { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageD { get; set; }
        public string ProcessedCauseOfDeathTextE { get; set; }
        public string ProcessedCauseOfDeathCodeE { get; set; }
        public string ProcessedCauseOfDeathURIE { get; set; }
        public string ProcessedCauseOfDeathEntityTitleE { get; set; }
        public string ProcessedCauseOfDeathMatchLevelE { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageE { get; set; }
        public string ProcessedCauseOfDeathTextPart2 { get; set; }
        public string ProcessedCauseOfDeathCodePart2 { get; set; }
        public string ProcessedCauseOfDeathURIPart2 { get; set; }
        public string ProcessedCauseOfDeathEntityTitlePart2 { get; set; }
        public string ProcessedCauseOfDeathMatchLevelPart2 { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessagePart2 { get; set; }
        // Other sections
        public string SurgeryWasPerformed { get; set; }
        public string SurgeryDate { get; set; }
        public string SurgeryReason { get; set; }
        public string AutopsyWasRequested { get; set; }
        public string AutopsyFindings { get; set; }
        public string MannerOfDeath { get; set; }
        public string MannerOfDeathDateOfExternalCauseOrPoisoning { get; set; }
        public string MannerOfDeathDescriptionExternalCause { get; set; }
        public string MannerOfDeathPlaceOfOccuranceExternalCause { get; set; }
        public string FetalOrInfantDeathMultiplePregnancy { get; set; }
        public string FetalOrInfantDeathStillborn { get; set; }
        public string FetalOrInfantDeathDeathWithin24h { get; set; }
        public string FetalOrInfantDeathBirthWeight { get; set; }
        public string FetalOrInfantDeathPregnancyWeeks { get; set; }
        public string FetalOrInfantDeathAgeMother { get; set; }
        public string FetalOrInfantDeathPerinatalDescription { get; set; }
        public string MaternalDeathWasPregnant { get; set; }
        public string MaternalDeathTimeFromPregnancy { get; set; }
        public string MaternalDeathPregnancyContribute { get; set; }
        // Underlying cause: reported and computed
        public string UnderlyingCauseOfDeath { get; set; }
        public string UnderlyingCauseOfDeathURI { get; set; }
        public string UnderlyingCauseOfDeathComputed { get; set; }
        public string UnderlyingCauseOfDeathComputedURI { get; set; }
        public string ClusterUnderlyingCauseOfDeathComputed { get; set; }
        public string ClusterUnderlyingCauseOfDeathComputedURI { get; set; }
        public string Reject { get; set; }
        public string Errors { get; set; }
        public string Warnings { get; set; }
        public string Report { get; set; }
        [TypeConverter(typeof(ExtraFieldsConverter))]
        public Dictionary<string, string> ExtraFields { get; set; } = new();

        private static readonly PropertyInfo[] StringProperties = typeof(DeathCertificateFlat).GetProperties()
            .Where(p => p.PropertyType == typeof(string)).ToArray();

        private string Get(string name) => (string)typeof(DeathCertificateFlat).GetProperty(name).GetValue(this);
        private void Set(string name, string value) => typeof(DeathCertificateFlat).GetProperty(name).SetValue(this, value);

        public static List<string> GetCSVHeaders(CsvReader csv) => csv.HeaderRecord.ToList();

        /// <summary>Columns go to the properties of their name; the others into ExtraFields.</summary>
        public static DeathCertificateFlat FromCSV(CsvReader csv, List<string> headers)
        {
            var flat = new DeathCertificateFlat();
            foreach (var header in headers)
            {
                var value = csv.GetField(header);
                var property = StringProperties.FirstOrDefault(p => p.Name.Equals(header, StringComparison.OrdinalIgnoreCase));
                if (property != null) property.SetValue(flat, value);
                else if (header.Equals(nameof(ExtraFields), StringComparison.OrdinalIgnoreCase))
                    foreach (var kv in ExtraFieldsConverter.Parse(value)) flat.ExtraFields[kv.Key] = kv.Value;
                else flat.ExtraFields[header] = value;
            }
            return flat;
        }

        public static DeathCertificateFlat ToDeathCertificateFlat(DeathCertificateStandard dc)
        {
            var f = new DeathCertificateFlat
            {
                ICDVersion = dc.ICDVersion, ICDMinorVersion = dc.ICDMinorVersion, Timestamp = dc.Timestamp, Validate = dc.Validate,
                CertificateKey = dc.AdministrativeData?.CertificateKey, DateBirth = dc.AdministrativeData?.DateBirth,
                DateDeath = dc.AdministrativeData?.DateDeath, Sex = dc.AdministrativeData?.Sex, EstimatedAge = dc.AdministrativeData?.EstimatedAge,
                SurgeryWasPerformed = dc.Surgery?.WasPerformed, SurgeryDate = dc.Surgery?.Date, SurgeryReason = dc.Surgery?.Reason,
                AutopsyWasRequested = dc.Autopsy?.WasRequested, AutopsyFindings = dc.Autopsy?.Findings,
                MannerOfDeath = dc.MannerOfDeath?.MannerOfDeath,
                MannerOfDeathDateOfExternalCauseOrPoisoning = dc.MannerOfDeath?.DateOfExternalCauseOrPoisoning,
                MannerOfDeathDescriptionExternalCause = dc.MannerOfDeath?.DescriptionExternalCause,
                MannerOfDeathPlaceOfOccuranceExternalCause = dc.MannerOfDeath?.PlaceOfOccuranceExternalCause,
                FetalOrInfantDeathMultiplePregnancy = dc.FetalOrInfantDeath?.MultiplePregnancy,
                FetalOrInfantDeathStillborn = dc.FetalOrInfantDeath?.Stillborn,
                FetalOrInfantDeathDeathWithin24h = dc.FetalOrInfantDeath?.DeathWithin24h,
                FetalOrInfantDeathBirthWeight = dc.FetalOrInfantDeath?.BirthWeight,
                FetalOrInfantDeathPregnancyWeeks = dc.FetalOrInfantDeath?.PregnancyWeeks,
                FetalOrInfantDeathAgeMother = dc.FetalOrInfantDeath?.AgeMother,
                FetalOrInfantDeathPerinatalDescription = dc.FetalOrInfantDeath?.PerinatalDescription,
                MaternalDeathWasPregnant = dc.MaternalDeath?.WasPregnant,
                MaternalDeathTimeFromPregnancy = dc.MaternalDeath?.TimeFromPregnancy,
                MaternalDeathPregnancyContribute = dc.MaternalDeath?.PregnancyContribute,
                UnderlyingCauseOfDeath = dc.UnderlyingCauseOfDeath?.Code, UnderlyingCauseOfDeathURI = dc.UnderlyingCauseOfDeath?.LinearizationURI,
                ExtraFields = dc.ExtraFields != null ? new(dc.ExtraFields) : new(),
            };
            foreach (var (letter, line) in dc.Part1Lines())
            {
                f.Set("CauseOfDeathText" + letter, line?.Text);
                f.Set("CauseOfDeathCode" + letter, Join(line?.Conditions, c => c.Code));
                f.Set("CauseOfDeathURI" + letter, Join(line?.Conditions, c => c.LinearizationURI));
                f.Set("Interval" + letter, Join(line?.Conditions, c => c.Interval));
            }
            f.CauseOfDeathTextPart2 = dc.Part2?.Text;
            f.CauseOfDeathCodePart2 = Join(dc.Part2?.Conditions, c => Duration.GetConditionWithDuration(c.Code, c.Interval));
            f.CauseOfDeathURIPart2 = Join(dc.Part2?.Conditions, c => Duration.GetConditionWithDuration(c.LinearizationURI, c.Interval));
            f.UpdateProcessedPart1andPart2(dc);
            f.CopyOutputFieldsFrom(dc);
            return f;
        }

        private static string Join(List<Condition> conditions, Func<Condition, string> part) =>
            conditions == null || conditions.Count == 0 || conditions.All(c => string.IsNullOrEmpty(part(c))) ? null : string.Join(",", conditions.Select(part));

        /// <param name="useProcessedWhenEmpty">a line without entered codes takes the text-to-code result</param>
        /// <param name="includeOutput">the computed underlying cause, reject, errors, warnings and report</param>
        /// <param name="includeTextToCode">the text-to-code results of each line</param>
        public static DeathCertificateStandard FromDeathCertificateFlat(DeathCertificateFlat f, EngineSupport support,
            bool useProcessedWhenEmpty = false, bool includeOutput = true, bool includeTextToCode = true)
        {
            var dc = new DeathCertificateStandard
            {
                ICDVersion = f.ICDVersion, ICDMinorVersion = f.ICDMinorVersion, Timestamp = f.Timestamp, Validate = f.Validate,
                AdministrativeData = new() { CertificateKey = f.CertificateKey, DateBirth = f.DateBirth, DateDeath = f.DateDeath, Sex = f.Sex, EstimatedAge = f.EstimatedAge },
                Surgery = new() { WasPerformed = f.SurgeryWasPerformed, Date = f.SurgeryDate, Reason = f.SurgeryReason },
                Autopsy = new() { WasRequested = f.AutopsyWasRequested, Findings = f.AutopsyFindings },
                MannerOfDeath = new()
                {
                    MannerOfDeath = f.MannerOfDeath, DateOfExternalCauseOrPoisoning = f.MannerOfDeathDateOfExternalCauseOrPoisoning,
                    DescriptionExternalCause = f.MannerOfDeathDescriptionExternalCause, PlaceOfOccuranceExternalCause = f.MannerOfDeathPlaceOfOccuranceExternalCause,
                },
                FetalOrInfantDeath = new()
                {
                    MultiplePregnancy = f.FetalOrInfantDeathMultiplePregnancy, Stillborn = f.FetalOrInfantDeathStillborn,
                    DeathWithin24h = f.FetalOrInfantDeathDeathWithin24h, BirthWeight = f.FetalOrInfantDeathBirthWeight,
                    PregnancyWeeks = f.FetalOrInfantDeathPregnancyWeeks, AgeMother = f.FetalOrInfantDeathAgeMother,
                    PerinatalDescription = f.FetalOrInfantDeathPerinatalDescription,
                },
                MaternalDeath = new() { WasPregnant = f.MaternalDeathWasPregnant, TimeFromPregnancy = f.MaternalDeathTimeFromPregnancy, PregnancyContribute = f.MaternalDeathPregnancyContribute },
                UnderlyingCauseOfDeath = new() { Code = f.UnderlyingCauseOfDeath, LinearizationURI = f.UnderlyingCauseOfDeathURI },
                ExtraFields = f.ExtraFields != null ? new(f.ExtraFields) : new(),
            };
            foreach (var (suffix, line) in dc.AllLines())
            {
                string code = f.Get("CauseOfDeathCode" + suffix), uri = f.Get("CauseOfDeathURI" + suffix);
                if (useProcessedWhenEmpty && string.IsNullOrEmpty(code) && string.IsNullOrEmpty(uri))
                {
                    code = f.Get("ProcessedCauseOfDeathCode" + suffix);
                    uri = f.Get("ProcessedCauseOfDeathURI" + suffix);
                }
                line.Text = f.Get("CauseOfDeathText" + suffix);
                if (suffix == "Part2")
                {
                    var l = new Line();
                    l.AddConditions(code, uri, null);
                    line.Conditions = l.Conditions;
                }
                else line.Conditions = new Line(code, uri, null, f.Get("Interval" + suffix)).Conditions;
                if (includeTextToCode && f.Get("ProcessedCauseOfDeathMatchLevel" + suffix) != null)
                    line.TextToCode = new TextToCodeResult
                    {
                        Text = f.Get("ProcessedCauseOfDeathText" + suffix), Code = f.Get("ProcessedCauseOfDeathCode" + suffix),
                        LinearizationURI = f.Get("ProcessedCauseOfDeathURI" + suffix), Title = f.Get("ProcessedCauseOfDeathEntityTitle" + suffix),
                        MatchLevel = f.Get("ProcessedCauseOfDeathMatchLevel" + suffix), Message = f.Get("ProcessedCauseOfDeathAutoCodingMessage" + suffix),
                    };
            }
            if (includeOutput && (f.UnderlyingCauseOfDeathComputed != null || f.Reject != null || f.Errors != null))
                dc.UCComputed = new UCComputed
                {
                    UC = new() { Code = f.UnderlyingCauseOfDeathComputed, LinearizationURI = f.UnderlyingCauseOfDeathComputedURI },
                    Cluster = new() { Code = f.ClusterUnderlyingCauseOfDeathComputed, LinearizationURI = f.ClusterUnderlyingCauseOfDeathComputedURI },
                    Reject = bool.TryParse(f.Reject, out bool reject) ? reject : null,
                    Errors = SplitMessages(f.Errors),
                    Warnings = SplitMessages(f.Warnings),
                    Report = f.Report,
                };
            return dc;
        }

        private static List<string> SplitMessages(string s) => string.IsNullOrEmpty(s) ? new() : s.Split('\n').ToList();

        /// <summary>The text-to-code results of each line into the Processed columns.</summary>
        public void UpdateProcessedPart1andPart2(DeathCertificateStandard dc)
        {
            foreach (var (suffix, line) in dc.AllLines())
            {
                var t = line?.TextToCode;
                Set("ProcessedCauseOfDeathText" + suffix, t?.Text);
                Set("ProcessedCauseOfDeathCode" + suffix, t?.Code);
                Set("ProcessedCauseOfDeathURI" + suffix, t?.LinearizationURI);
                Set("ProcessedCauseOfDeathEntityTitle" + suffix, t?.Title);
                Set("ProcessedCauseOfDeathMatchLevel" + suffix, t?.MatchLevel);
                Set("ProcessedCauseOfDeathAutoCodingMessage" + suffix, t?.Message);
            }
        }

        /// <summary>The computed output, when the certificate has one.</summary>
        public void CopyOutputFieldsFrom(DeathCertificateStandard dc)
        {
            var o = dc.UCComputed;
            if (o == null) return;
            UnderlyingCauseOfDeathComputed = o.UC?.Code;
            UnderlyingCauseOfDeathComputedURI = o.UC?.LinearizationURI;
            ClusterUnderlyingCauseOfDeathComputed = o.Cluster?.Code;
            ClusterUnderlyingCauseOfDeathComputedURI = o.Cluster?.LinearizationURI;
            Reject = o.Reject?.ToString();
            Errors = o.Errors.Count > 0 ? string.Join("\n", o.Errors) : null;
            Warnings = o.Warnings.Count > 0 ? string.Join("\n", o.Warnings) : null;
            Report = o.Report;
        }

        public void UpdateComputedValues(DeathCertificateStandard dc) => CopyOutputFieldsFrom(dc);

        /// <summary>Every column by name, the extra fields after them, for the Excel export.</summary>
        public Dictionary<string, object> GetAllFields()
        {
            var fields = StringProperties.ToDictionary(p => p.Name, p => (object)p.GetValue(this));
            foreach (var kv in ExtraFields ?? new())
                fields.TryAdd(kv.Key, kv.Value);
            return fields;
        }
    }

    /// <summary>Writes ExtraFields as one CSV column of JSON; FromCSV reads it back with Parse.</summary>
    public class ExtraFieldsConverter : DefaultTypeConverter
    {
        public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData) =>
            value is Dictionary<string, string> d && d.Count > 0 ? System.Text.Json.JsonSerializer.Serialize(d) : "";

        public static Dictionary<string, string> Parse(string text) =>
            string.IsNullOrWhiteSpace(text) ? new() : System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(text);
    }
}
