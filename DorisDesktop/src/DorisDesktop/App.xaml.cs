/*
 * Starts the MAUI app: loads the XAML resources, sets MainPage as the root page and titles each
 * window it creates DORIS Desktop.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace DorisDesktop
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new MainPage();
        }

        protected override Window CreateWindow(IActivationState activationState)
        {
            Window window = base.CreateWindow(activationState);
            window.Title = "DORIS Desktop";
            return window;
        }
    }
}
