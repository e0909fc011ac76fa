/*
 * Binds the page to its injected view model before the XAML is built.
 */
using PlayRoomClient.ViewModels.Pages;

namespace PlayRoomClient.Views.Pages;

public partial class SettingsPage
{
    public SettingsPage(SettingsViewModel viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();
    }
}
