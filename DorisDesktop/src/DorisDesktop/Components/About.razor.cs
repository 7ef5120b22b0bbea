/*
 * Looks up each UI text key in the injected config's language resource for the config's current
 * language.
 */
using DorisConfig;
using Microsoft.AspNetCore.Components;

namespace DorisDesktop.Components

{
    public partial class About
    {
        [Inject]
        private IDorisConfig TheDorisConfig { get; set; }

        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }
    }
}
