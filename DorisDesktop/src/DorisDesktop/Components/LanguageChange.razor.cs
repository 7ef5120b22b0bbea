/*
 * Lets the user pick a display language and shows a busy state until the config reports that the
 * new language is loaded. ChangeLanguage sets LanguageChanging to true and rerenders before asking
 * the config to switch. The handler subscribed to OnLanguageInitialized then clears the flag and
 * rerenders through InvokeAsync, which runs it on the component's dispatcher. Alt+R asks for
 * confirmation, refreshes the translation files and reports success or failure in a dialog.
 */
using DorisConfig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using OCT.Base;
using Radzen;

namespace DorisDesktop.Components

{
    public partial class LanguageChange : IDisposable
    {
        [Parameter]
        public EventCallback<OCT.Base.Language> OnLanguageSelected { get; set; }

        [Inject]
        private IDorisConfig TheDorisConfig { get; set; }

        [Inject]
        private DialogService TheDialogService { get; set; }

        public Language SelectedLanguage { get; set; }

        /// <summary>
        /// Null until the first change, true while a switch is pending, and false once the config
        /// raises OnLanguageInitialized.
        /// </summary>
        public bool? LanguageChanging { get; set; }

        private EventHandler languageInitializedHandler;

        protected override void OnInitialized()
        {
            languageInitializedHandler = (obj, args) =>
            {
                LanguageChanging = false;

                InvokeAsync(() => { StateHasChanged(); });
            };
            TheDorisConfig.OnLanguageInitialized += languageInitializedHandler;
        }

        // The config outlives the dialog, so its handler is removed when the dialog closes.
        public void Dispose()
        {
            TheDorisConfig.OnLanguageInitialized -= languageInitializedHandler;
        }

        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        public async Task ChangeLanguage(Language language)
        {
            LanguageChanging = true;

            SelectedLanguage = language;
            await InvokeAsync(() => { StateHasChanged(); });
            // The pause lets the render with LanguageChanging true show before the switch starts.
            await Task.Delay(500);
            TheDorisConfig.ChangeLanguage(SelectedLanguage);
        }

        private async Task KeyDown(KeyboardEventArgs args)
        {
            if (args.AltKey && args.Key == "r")
            {
                // Any result other than true, including a dismissed dialog, cancels the refresh.
                if (await TheDialogService.Confirm(L("Are you sure you want to update the translation files?"), "",
                        new ConfirmOptions { OkButtonText = L("DORIS_UI_OK"), CancelButtonText = L("DORIS_UI_Cancel") }) !=
                    true)
                {
                    return;
                }

                try
                {
                    await TheDorisConfig.RefreshLanguageResources();
                }
                catch
                {
                    // Any exception from the refresh is reported here, and the success message is
                    // skipped.
                    await TheDialogService.Alert(L("Error updating translation files"), "",
                        new ConfirmOptions { OkButtonText = L("DORIS_UI_OK") });
                    return;
                }

                await TheDialogService.Alert(
                    L("Translation files are updated. You need to restart the application to use the updates"), "",
                    new ConfirmOptions { OkButtonText = L("DORIS_UI_OK") });
            }
        }
    }
}
