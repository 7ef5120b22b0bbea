/*
 * Code-behind for the MAUI page; InitializeComponent loads its compiled XAML.
 */
using Microsoft.Maui.Controls;

namespace DorisDesktop;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
    }
}
