/*
 * Declares a configuration contract exposing version strings, an in-memory linearization with its
 * index, a text-to-code converter, an engine, and the current language with its resource. Callers
 * can switch language or version, refresh language resources asynchronously, list supported
 * languages and versions, and subscribe to three initialization events.
 */
using DorisRuleEngine.TextToCode;
using DorisRuleEngine;
using OCT.Base;
using OCT.NewIndex;
using OCT;
using OCT.InMemory;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorisConfig
{
    public interface IDorisConfig
    {
        string DORISVersion { get; set;} 
        string ICDVersion { get; set; }
        /// <summary>
        /// Read-only in this contract; readiness of the whole configuration and of the language are
        /// reported as separate flags.
        /// </summary>
        bool Initialized { get; }
        bool LanguageInitialized { get; }
        InMemoryLinearization MMS { get; }
        OCT.NewIndex.SingleIndex MmsIndex { get; }
        TextToCodeConverter TextToCodeConverter { get; }
        DorisEngine TheDorisEngine { get; }
        Language TheLanguage { get; set; }
        ILanguageResource TheLanguageResource { get; }
        void ChangeLanguage(Language language);
        void ChangeICDVersion(string version);
        Task RefreshLanguageResources();
        bool IsSupportedICDLanguage { get; }
        bool IsSupportedUILanguage { get; }
        IEnumerable<Language> SupportedICDLanguages { get; }
        IEnumerable<Language> SupportedUILanguages { get; }
        IEnumerable<Language> SupportedPrereleaseICDLanguages { get; }
        IEnumerable<Language> SupportedICDLanguagesByVersion(string version);
        IEnumerable<string> SupportedICDVersions { get; }
        string DefaultDatasetFolder { get; set; }

        event System.EventHandler OnInitializing;

        event System.EventHandler OnInitialized;

        event System.EventHandler OnLanguageInitialized;
        
    }
}
