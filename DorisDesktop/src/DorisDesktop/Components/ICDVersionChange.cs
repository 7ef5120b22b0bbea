/*
 * Renders a table of the ICD versions the configuration supports, one row per version. Each row
 * has a button and the version's languages. Clicking a non-current version's button calls
 * ChangeVersion, which switches the version in the shared configuration and sets VersionChanged.
 * Because the click callback is bound to this component, Blazor then re-renders it. On that
 * render, the new current version shows the primary button and a completion message appears. All
 * text goes through L in the configured language.
 */
using System.Linq;
using DorisConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OCT.Base;
using Radzen;
using Radzen.Blazor;

namespace DorisDesktop.Components
{
    public class ICDVersionChange : ComponentBase
    {
        [Parameter] public EventCallback<Language> OnICDVersionSelected { get; set; }

        public string SelectedVersion { get; set; }

        /// <summary>
        /// Set only by ChangeVersion and never cleared here, so the completion message stays for
        /// the life of the component once any switch happens.
        /// </summary>
        public bool VersionChanged { get; set; }

        [Inject]
        private IDorisConfig TheDorisConfig { get; set; }

        /// <summary>
        /// Resolves the key in the configured language resource for the current language.
        /// </summary>
        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        /// <summary>
        /// Applies the change to the configuration first, then raises the flag. The render after
        /// the click therefore reads the new ICDVersion when it picks which button is primary.
        /// </summary>
        public void ChangeVersion(string version)
        {
            TheDorisConfig.ChangeICDVersion(version);
            VersionChanged = true;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // ICD Version description
            builder.OpenElement(0, "table");
            // The header and all version rows live in this one table, which is closed only after
            // the loop.
            builder.AddAttribute(1, "style", "border:solid 1px #909090; width:100%;padding:10px");

            builder.OpenElement(2, "thead");
            builder.AddAttribute(3, "style", "border:solid 1px #909090; background-color:aliceblue");
            builder.OpenElement(4, "tr");
            builder.AddAttribute(5, "style", "margin-bottom:10px");

            builder.OpenElement(6, "th");
            builder.AddAttribute(7, "style", "padding:6px");
            builder.OpenComponent<RadzenText>(8);
            builder.AddAttribute(9, "style", "margin-left:20px");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(header =>
            {
                header.AddContent(11, L("DORIS_UI_ICD11Version"));
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(12, "th");
            builder.AddAttribute(13, "style", "text-align:left");
            builder.OpenComponent<RadzenText>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(header =>
            {
                header.AddContent(16, L("DORIS_UI_ICDTranslation"));
                // Added as markup, so the line break renders as HTML, while the translated texts
                // around it go through AddContent and are encoded.
                header.AddMarkupContent(17, " <br>( ");
                header.AddContent(18, L("DORIS_UI_NeededForTextBasedCoding"));
                header.AddContent(19, " )");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Each pass reuses sequence numbers 20 to 40, since Blazor treats loop output as
            // repeated frames of the same sites; rows follow the order of SupportedICDVersions.
            foreach (var version in TheDorisConfig.SupportedICDVersions)
            {
                builder.OpenElement(20, "tr");
                builder.AddAttribute(21, "style", "border-bottom:solid 1px #909090");

                builder.OpenElement(22, "td");
                builder.AddAttribute(23, "style", "margin-bottom:30px;padding:6px");
                // The current version gets a default-style button with no Click, so clicking it
                // does nothing. Every other version gets a secondary button that switches to it.
                if (version == TheDorisConfig.ICDVersion)
                {
                    builder.OpenComponent<RadzenButton>(24);
                    builder.AddAttribute(25, "Style", "width:100px");
                    builder.AddAttribute(26, "Size", ButtonSize.Small);
                    builder.AddAttribute(27, "ChildContent", (RenderFragment)(button =>
                    {
                        // Shows the first seven characters of the version string; a version
                        // shorter than seven characters makes Substring throw
                        // ArgumentOutOfRangeException.
                        button.AddContent(28, version.Substring(0, 7));
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<RadzenButton>(29);
                    builder.AddAttribute(30, "Style", "width:100px");
                    builder.AddAttribute(31, "Size", ButtonSize.Small);
                    builder.AddAttribute(32, "ButtonStyle", ButtonStyle.Secondary);
                    // The foreach variable is fresh on each iteration, so each button's lambda
                    // switches to its own row's version.
                    builder.AddAttribute(33, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeVersion(version)));
                    builder.AddAttribute(34, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(35, version.Substring(0, 7));
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(36, "td");
                builder.AddAttribute(37, "style", "text-align:left");
                builder.OpenComponent<RadzenText>(38);
                builder.AddAttribute(39, "ChildContent", (RenderFragment)(languages =>
                {
                    // Joins language names with a bare comma, for example English,French, with no
                    // space after the comma.
                    languages.AddContent(40, string.Join(",", TheDorisConfig.SupportedICDLanguagesByVersion(version).Select(l => l.LanguageName)));
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            // Closes the table that was opened before the header.
            builder.CloseElement();

            builder.OpenComponent<RadzenText>(41);
            builder.AddAttribute(42, "TextAlign", TextAlign.Center);
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(hint =>
            {
                hint.AddContent(44, L("DORIS_UI_ClickVersionButtonToChange"));
            }));
            builder.CloseComponent();

            // True only after a switch in this component's lifetime, which is why the message
            // shows on the render that follows the click.
            if (VersionChanged)
            {
                builder.OpenComponent<RadzenText>(45);
                builder.AddAttribute(46, "class", "rz-color-primary");
                builder.AddAttribute(47, "TextStyle", Radzen.Blazor.TextStyle.H6);
                builder.AddAttribute(48, "ChildContent", (RenderFragment)(done =>
                {
                    done.AddContent(49, L("DORIS_UI_VersionChangeComplete"));
                }));
                builder.CloseComponent();
            }
        }
    }
}
