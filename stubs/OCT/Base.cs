// Stand-in for the ICD-11 classification library "OCT" (not to be had here): languages and
// language resources. Own code, written from what the program calls.
namespace OCT.Base
{
    public class Language
    {
        public static readonly Language EN = new("en", "English");
        public static readonly Language ES = new("es", "Español");
        public static readonly Language FR = new("fr", "Français");
        public static readonly Language AR = new("ar", "العربية");
        public static readonly Language ZH = new("zh", "中文");
        public static readonly Language RU = new("ru", "Русский");
        public static readonly Language DE = new("de", "Deutsch");
        public static readonly Language PT = new("pt", "Português");
        public static readonly Language TR = new("tr", "Türkçe");
        public static readonly Language CS = new("cs", "Čeština");
        public static readonly Language SK = new("sk", "Slovenčina");
        public static readonly Language UZ = new("uz", "Oʻzbekcha");
        public static readonly Language PL = new("pl", "Polski");
        public static readonly Language SV = new("sv", "Svenska");

        private static readonly Language[] All = { EN, ES, FR, AR, ZH, RU, DE, PT, TR, CS, SK, UZ, PL, SV };

        public string LanguageCode { get; }
        public string LanguageName { get; }

        private Language(string code, string name)
        {
            LanguageCode = code;
            LanguageName = name;
        }

        /// <summary>The language of a code, or null for an unknown or null code.</summary>
        public static Language GetLanguage(string code) =>
            code == null ? null : All.FirstOrDefault(l => l.LanguageCode == code.Trim().ToLowerInvariant());

        public override string ToString() => LanguageCode;
    }

    public interface ILanguageResource
    {
        /// <summary>The text of the key in the language, else in English, else the key itself.</summary>
        string GetText(string key, Language language);
    }
}

namespace LanguageResourceNS
{
    using OCT.Base;

    /// <summary>
    /// Reads a tab-separated text file: a header line "key, language codes...", then one line a key
    /// with its text in each language (an empty cell means no text in that language).
    /// </summary>
    public class LanguageResource : ILanguageResource
    {
        private readonly Dictionary<string, Dictionary<string, string>> _texts = new();

        public LanguageResource(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0) return;
            var codes = lines[0].Split('\t');
            foreach (var line in lines.Skip(1))
            {
                var cells = line.Split('\t');
                if (cells[0].Length == 0) continue;
                var texts = new Dictionary<string, string>();
                for (int i = 1; i < cells.Length && i < codes.Length; i++)
                    if (cells[i].Length > 0) texts[codes[i]] = cells[i];
                _texts[cells[0]] = texts;
            }
        }

        public string GetText(string key, Language language)
        {
            if (key != null && _texts.TryGetValue(key, out var texts))
            {
                if (language != null && texts.TryGetValue(language.LanguageCode, out var text)) return text;
                if (texts.TryGetValue("en", out var english)) return english;
            }
            return key;
        }
    }
}
