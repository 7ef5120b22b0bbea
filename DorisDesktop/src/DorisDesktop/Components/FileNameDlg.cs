/*
 * Renders a Radzen dialog body that asks for a file name and closes the dialog with the result.
 * The code builds its markup by hand in BuildRenderTree. The parent passes in the folder, the
 * extension and a starting name. The text box writes each edit back into FileName. OK returns that
 * current value through the injected DialogService, and Cancel returns null. Every visible label
 * is looked up through L in the configured language.
 */
using System;
using System.Linq.Expressions;
using DorisConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace DorisDesktop.Components
{
    /// <summary>
    /// Built from code instead of Razor markup, so each sequence number below is fixed per call
    /// site, and Blazor diffs on those numbers.
    /// </summary>
    public class FileNameDlg : ComponentBase
    {
        /// <summary>
        /// Shown after the name as "." plus this value. The exact value "dorisdb" also changes the
        /// heading text.
        /// </summary>
        [Parameter]
        public string Extension { get; set; }

        /// <summary>
        /// Shown verbatim in the heading; it is never joined to FileName here.
        /// </summary>
        [Parameter]
        public string Folder { get; set; }
        /// <summary>
        /// Holds the starting name and is then overwritten by each text box edit, so OK returns
        /// whatever the user last typed.
        /// </summary>
        [Parameter]
        public string FileName { get; set; }

        [Inject]
        private IDorisConfig TheDorisConfig { get; set; }

        [Inject]
        private DialogService TheDialogService { get; set; }

        /// <summary>
        /// Looks the key up in the configured language resource using the currently selected
        /// language.
        /// </summary>
        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        /// <summary>
        /// An emptied text box gives "" rather than null, so the caller can still tell an empty
        /// name from a cancel.
        /// </summary>
        public void OK()
        {
            this.TheDialogService.Close(FileName);
        }

        public void Cancel()
        {
            // Null is the cancel signal; it is distinct from any typed name, including an empty
            // one.
            this.TheDialogService.Close(null);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(stack =>
            {
                // Only the exact lowercase string "dorisdb" shows the data-set location heading;
                // any other extension, including null, shows the save-location heading.
                if (Extension == "dorisdb")
                {
                    stack.OpenComponent<RadzenText>(2);
                    stack.AddAttribute(3, "ChildContent", (RenderFragment)(location =>
                    {
                        location.AddContent(4, L("DORIS_UI_DataSetCreationLocation"));
                        location.AddContent(5, ": ");
                        location.AddContent(6, Folder);
                    }));
                    stack.CloseComponent();
                }
                else
                {
                    stack.OpenComponent<RadzenText>(7);
                    stack.AddAttribute(8, "ChildContent", (RenderFragment)(location =>
                    {
                        location.AddContent(9, L("DORIS_UI_SaveLocation"));
                        // Unlike the branch above, no space follows the colon, so the folder sits
                        // directly after it.
                        location.AddContent(10, ":");
                        location.AddContent(11, Folder);
                    }));
                    stack.CloseComponent();
                }

                stack.OpenComponent<RadzenStack>(12);
                stack.AddAttribute(13, "Orientation", Orientation.Horizontal);
                stack.AddAttribute(14, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenFormField>(15);
                    row.AddAttribute(16, "class", "w-75");
                    row.AddAttribute(17, "Text", L("DORIS_UI_FileName"));
                    row.AddAttribute(18, "Variant", Variant.Text);
                    row.AddAttribute(19, "ChildContent", (RenderFragment)(field =>
                    {
                        field.OpenComponent<RadzenTextBox>(20);
                        field.AddAttribute(21, "Value", FileName);
                        // Together with Value and ValueExpression this gives two-way binding: each
                        // edit reassigns FileName, and the next render feeds it back.
                        field.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => FileName = value));
                        field.AddAttribute(23, "ValueExpression", (Expression<Func<string>>)(() => FileName));
                        field.CloseComponent();
                        // Empty span placed after the text box inside the form field.
                        field.AddMarkupContent(24, "<span></span>");
                    }));
                    row.CloseComponent();

                    // Shows the extension beside the box; for name "report" and extension "csv"
                    // the dialog reads report and .csv, but OK still returns only "report".
                    row.OpenElement(25, "span");
                    row.AddAttribute(26, "class", "w-25 pt-4");
                    row.AddAttribute(27, "Style", "display:inline-block;vertical-align:baseline");
                    row.AddContent(28, ".");
                    row.AddContent(29, Extension);
                    row.CloseElement();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();

            // Empty paragraph that puts vertical space between the form and the buttons.
            builder.AddMarkupContent(30, "<p></p>");

            builder.OpenComponent<RadzenButton>(31);
            builder.AddAttribute(32, "Text", L("DORIS_UI_OK"));
            // EventCallback bound to this component, so the component re-renders after the handler
            // runs, although OK closes the dialog anyway.
            builder.AddAttribute(33, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OK));
            builder.AddAttribute(34, "Style", "margin-right: 10px;");
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(35);
            builder.AddAttribute(36, "Text", L("DORIS_UI_Cancel"));
            builder.AddAttribute(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(38, "Style", "margin-right: 10px;");
            builder.CloseComponent();
        }
    }
}
