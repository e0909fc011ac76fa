// Stand-in for the snackbar service of Wpf.Ui (package WPF-UI), which no registry here serves.
// It shows each message in the SnackbarPresenter that the window hands to it.
using Wpf.Ui.Controls;

namespace Wpf.Ui;

public interface ISnackbarService
{
    void SetSnackbarPresenter(SnackbarPresenter contentPresenter);

    void Show(string title, string message, ControlAppearance appearance, SymbolIcon? icon, TimeSpan timeout);
}

public class SnackbarService : ISnackbarService
{
    private SnackbarPresenter? _presenter;

    public void SetSnackbarPresenter(SnackbarPresenter contentPresenter)
    {
        _presenter = contentPresenter;
    }

    public void Show(string title, string message, ControlAppearance appearance, SymbolIcon? icon, TimeSpan timeout)
    {
        _presenter?.Show(title, message, appearance, icon, timeout);
    }
}
