/*
 * Loads language availability from a JSON document and exposes it as Language objects. Deserialize
 * fills two collections: ICD language codes keyed by version, and UI language codes. The query
 * members read these lazily, splitting ICD codes into released ones and prerelease ones marked by
 * a leading tilde. Codes that Language.GetLanguage does not resolve are dropped without error.
 * Deserialize must run, or both properties be set, before querying.
 */
using OCT.Base;
using System.Text.Json;

public class LanguageSupport
{
    public Dictionary<string, List<string>> ICDLanguages { get; set; }
    public List<string> SupportedUILanguageCodes { get; set; }

    /// <summary>
    /// Expects ICDLanguages as an array of objects, each mapping version names to string arrays,
    /// e.g. [{"v1":["en","~fr"]}]. A version repeated across objects makes Dictionary.Add throw,
    /// and a missing root property makes GetProperty throw.
    /// </summary>
    public static LanguageSupport Deserialize(string json)
    {
        var languageSupport = new LanguageSupport();
        using var doc = JsonDocument.Parse(json);

        var icdVersions = doc.RootElement.GetProperty("ICDLanguages");
        languageSupport.ICDLanguages = new Dictionary<string, List<string>>();
        foreach (var version in icdVersions.EnumerateArray())
        {
            foreach (var versionProp in version.EnumerateObject())
            {
                var vers = versionProp.Name;
                var languages = new List<string>();
                foreach (var language in versionProp.Value.EnumerateArray())
                {
                    languages.Add(language.GetString());
                }
                languageSupport.ICDLanguages.Add(vers, languages);
            }
        }

        var uiLangs = doc.RootElement.GetProperty("DorisDesktopLanguages");
        languageSupport.SupportedUILanguageCodes = new List<string>();
        foreach (var uiLang in uiLangs.EnumerateArray())
        {
            languageSupport.SupportedUILanguageCodes.Add(uiLang.GetString());
        }

        return languageSupport;
    }
    public IEnumerable<Language> SupportedICDLanguages(string version)
    {
        // An unknown version yields an empty sequence rather than throwing.
        if (ICDLanguages.ContainsKey(version))
        {
            foreach (var language in ICDLanguages[version].Where(l => !l.StartsWith("~")))
            {
                if (Language.GetLanguage(language) is Language l)
                {
                    yield return l;
                }
            }
        }
    }
    public IEnumerable<Language> SupportedPrereleaseICDLanguages(string version)
    {
        if (ICDLanguages.ContainsKey(version))
        {
            foreach (var language in ICDLanguages[version].Where(l => l.StartsWith("~")))
            {
                // Strips the tilde marker, so "~fr" is looked up as "fr".
                if (Language.GetLanguage(language.Substring(1, language.Length - 1)) is Language l)
                {
                    yield return l;
                }
            }
        }
    }
    /// <summary>
    /// Re-evaluated on each enumeration, so it reflects the current SupportedUILanguageCodes.
    /// </summary>
    public IEnumerable<Language> SupportedUILanguages
    {
        get
        {
            foreach (var code in SupportedUILanguageCodes)
                if (Language.GetLanguage(code) is Language lang)
                {
                    yield return lang;
                }
        }
    }
}
