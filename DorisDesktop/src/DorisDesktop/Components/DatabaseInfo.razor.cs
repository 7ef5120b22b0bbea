/*
 * Renders a read-only summary of the loaded death-certificate dataset as a vertical stack of five
 * Radzen cards, built by hand in BuildRenderTree instead of markup. Label/value rows go through
 * AddRow, which puts a label fragment and a value fragment into two RadzenColumns. AddCard,
 * AddRow, AddColumn and AddRadzenText each wrap their output in a region, so every helper can
 * number its own frames from zero. Labels are looked up through L in the configured language, and
 * values are read from the injected DbDeathCertificateProvider while the tree is built.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Storage;
using DorisConfig;
using DorisLocalDb;
using DorisRuleEngine;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using OCT.Base;
using Radzen;
using Radzen.Blazor;

namespace DorisDesktop.Components
{
    public class DatabaseInfo : ComponentBase
    {
        /// <summary>
        /// Passed as the RadzenRow "class" parameter to indent detail rows beneath the header row
        /// of a card.
        /// </summary>
        private const string DetailRowClass = "rz-ml-10";
        private const string NoteClass = "fst-italic rz-ml-5 rz-mb-4 rz-primary";

        [Inject]
        private DbDeathCertificateProvider DbDCProvider { get; set; } = default;

        [Inject]
        private IDorisConfig TheDorisConfig { get; set; } = default;
        /// <summary>
        /// Reads the current language on every call, so a language change in the config shows on
        /// the next render.
        /// </summary>
        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        /// <summary>
        /// Cards get sequences 0 to 4. The regions opened by AddCard let each card's inner rows
        /// restart at 0 without clashing with the other cards.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                AddCard(stack, 0, card =>
                {
                    AddRow(card, 0, HeaderLabel("DORIS_UI_DatasetFile"), 4, 8, TextFragment(DbDCProvider.DorisDbFileName));
                    AddRow(card, 1, HeaderLabel("DORIS_UI_Folder"), 4, 8, TextFragment(DbDCProvider.DorisDbFilesFolder), "Size", "6");
                });
                AddCard(stack, 1, card =>
                    AddRow(card, 0, HeaderLabel("DORIS_UI_NumberOfCerts"), 4, 8, TextFragment(DbDCProvider.Count.ToString("N0"))));
                AddCard(stack, 2, RenderProcessingCard);
                AddCard(stack, 3, card =>
                    AddRow(card, 0, HeaderLabel("DORIS_UI_ContainsCodedData"), 4, 8,
                        TextFragment(DbDCProvider.ContainsCodedData ? L("DORIS_DC_General_Yes") : L("DORIS_DC_General_No"))));
                AddCard(stack, 4, RenderTextualDataCard);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The status label key is built from the enum name, e.g. Processed looks up
        /// "DORIS_UI_Processed". Detail rows appear only for Processed or PartiallyProcessed. Their
        /// DbSummaryInfo reads use ?., so a missing summary leaves those values empty.
        /// </summary>
        private void RenderProcessingCard(RenderTreeBuilder card)
        {
            AddRow(card, 0, HeaderLabel("DORIS_UI_ProcessingStatus"), 4, 8, TextFragment(L($"DORIS_UI_{DbDCProvider.ProcessingStatus}")));

            if (DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Processed || DbDCProvider.ProcessingStatus == ProcessingStatusEnum.PartiallyProcessed)
            {
                AddRow(card, 1, TextFragment(L("DORIS_UI_ICD11Version") + ":", TextStyle.Subtitle1), 4, 8,
                    TextFragment(DbDCProvider.DbSummaryInfo?.ICDVersionUsedInProcessing), "class", DetailRowClass);
                AddRow(card, 2, TextFragment(L("DORIS_UI_Language") + ":", TextStyle.Subtitle1), 4, 8,
                    TextFragment(Language.GetLanguage(DbDCProvider.DbSummaryInfo?.LanguageUsedInProcessing)?.LanguageName), "class", DetailRowClass);
                AddRow(card, 3, TextFragment("Rejects:", TextStyle.Subtitle1), 4, 8,
                    TextFragment(DbDCProvider.Rejects), "class", DetailRowClass);
                AddRow(card, 4, TextFragment(L("DORIS_Web_WS_ReportErrors") + ":", TextStyle.Subtitle1), 4, 8,
                    TextFragment(DbDCProvider.Errors), "class", DetailRowClass);
                AddRow(card, 5, TextFragment(L("DORIS_Web_WS_ReportWarnings") + ":", TextStyle.Subtitle1), 4, 8,
                    TextFragment(DbDCProvider.Warnings), "class", DetailRowClass);
            }
        }

        /// <summary>
        /// Returns after the yes/no row when there is no textual data. Past that point
        /// DbSummaryInfo is dereferenced without a null check, so it must be set whenever
        /// ContainsTextualData is true.
        /// </summary>
        private void RenderTextualDataCard(RenderTreeBuilder card)
        {
            AddRow(card, 0, HeaderLabel("DORIS_UI_ContainsTextualData"), 4, 8,
                TextFragment(DbDCProvider.ContainsTextualData ? L("DORIS_DC_General_Yes") : L("DORIS_DC_General_No")));

            if (!DbDCProvider.ContainsTextualData)
                return;

            Language languageUsedInPreprocessing = Language.GetLanguage(DbDCProvider.DbSummaryInfo.LanguageUsedInPreprocessing);
            // Only a language in the configured ICD language list shows the text-to-code
            // statistics; any other language gets a note naming it instead. Language.GetLanguage
            // on the preprocessing value feeds both branches; a code it does not know is named as
            // stored.
            if (TheDorisConfig.SupportedICDLanguages.Contains(languageUsedInPreprocessing))
            {
                // The supported branch uses sequences 1 to 10 and the other branch uses 11 to 16.
                // Because the numbers never overlap, Blazor's diff treats a switch between
                // branches as different content instead of patching one into the other.
                card.OpenElement(1, "div");
                card.AddAttribute(2, "class", NoteClass);
                card.OpenComponent<RadzenText>(3);
                card.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, L("DORIS_UI_TextualFieldInfo"))));
                card.CloseComponent();
                card.CloseElement();

                // valueSize is null, so the value column gets no Size and takes the width left
                // after the 6-wide label.
                AddRow(card, 5, TextFragment(L("DORIS_UI_LanguageUsedInTextToCode") + ":"), 6, null,
                    TextFragment(languageUsedInPreprocessing.LanguageName), "class", DetailRowClass);
                AddRow(card, 6, TextFragment(L("DORIS_UI_ICD11Version") + ":"), 6, null,
                    TextFragment(DbDCProvider.DbSummaryInfo.ICDVersionUsedUsedInPreprocessing), "class", DetailRowClass);
                AddRow(card, 7, TextFragment(L("DORIS_UI_CodedTextualPhrases") + ":"), 6, null,
                    TextFragment(DbDCProvider.DbSummaryInfo.NoOfTextToCodePerformed), "class", DetailRowClass);
                AddRow(card, 8, TextFragment(L("DORIS_UI_GoodMatches") + ":"), 6, null,
                    TextFragment(DbDCProvider.DbSummaryInfo.NoOfTextToCodePerformedWithGoodMatch), "class", DetailRowClass);
                AddRow(card, 9, TextFragment(L("DORIS_UI_OtherMatches") + ":"), 6, null,
                    TextFragment(DbDCProvider.DbSummaryInfo.NoOfTextToCodePerformedWithOtherMatch), "class", DetailRowClass);
                AddRow(card, 10, TextFragment(L("DORIS_UI_NoMatches")), 6, null,
                    TextFragment(DbDCProvider.DbSummaryInfo.NoOfTextToCodePerformedWithNoMatch), "class", DetailRowClass);
            }
            else
            {
                card.OpenElement(11, "div");
                card.AddAttribute(12, "class", NoteClass);
                card.AddContent(13, L("DORIS_UI_TextualFieldsNotCodedMessage"));
                card.AddContent(14, " (");
                card.AddContent(15, languageUsedInPreprocessing?.LanguageName ?? DbDCProvider.DbSummaryInfo.LanguageUsedInPreprocessing);
                card.AddContent(16, ")");
                card.CloseElement();
            }
        }

        /// <summary>
        /// Produces a bold, localized label with a trailing colon inside Subtitle1 text, e.g. the
        /// key "DORIS_UI_Folder" renders as its translation followed by ":". The lookup runs only
        /// when the fragment renders.
        /// </summary>
        private RenderFragment HeaderLabel(string key) => builder =>
            AddRadzenText(builder, 0, TextStyle.Subtitle1, text =>
            {
                text.OpenElement(0, "b");
                text.AddContent(1, L(key));
                text.AddContent(2, ":");
                text.CloseElement();
            });

        /// <summary>
        /// Takes any object. AddContent renders it through ToString, and a null value renders
        /// nothing. With no style the RadzenText keeps its default TextStyle.
        /// </summary>
        private static RenderFragment TextFragment(object content, TextStyle? style = null) => builder =>
            AddRadzenText(builder, 0, style, text => text.AddContent(0, content));

        /// <summary>
        /// The region scopes the card's own sequences 0 and 1, so only the caller's sequence tells
        /// sibling cards apart.
        /// </summary>
        private static void AddCard(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Lays out the label column first and the value column second. The optional attribute pair
        /// is sent as a component parameter only when attributeName is non-null, so rows without it
        /// carry no extra parameter.
        /// </summary>
        private static void AddRow(RenderTreeBuilder builder, int sequence, RenderFragment label, int labelSize, int? valueSize, RenderFragment value,
            string attributeName = null, string attributeValue = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenRow>(0);
            if (attributeName != null)
                builder.AddComponentParameter(1, attributeName, attributeValue);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                AddColumn(row, 0, labelSize, label);
                AddColumn(row, 1, valueSize, value);
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Size is set only when given; otherwise RadzenColumn sizes itself.
        /// </summary>
        private static void AddColumn(RenderTreeBuilder builder, int sequence, int? size, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenColumn>(0);
            if (size.HasValue)
                builder.AddComponentParameter(1, "Size", size);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Used by both HeaderLabel and TextFragment. The TextStyle parameter is added only when a
        /// style is supplied.
        /// </summary>
        private static void AddRadzenText(RenderTreeBuilder builder, int sequence, TextStyle? style, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenText>(0);
            if (style.HasValue)
                builder.AddComponentParameter(1, "TextStyle", style.Value);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
