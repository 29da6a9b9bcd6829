/*
 * A small progress window: a message, a bar and, when asked for, a Cancel button that raises
 * Cancelled. Without Cancel the bar runs as a plain busy indicator.
 */
using System.Windows;
using LanvoRo.Localization;

namespace LanvoRo.WPF;

public partial class ProgressWindow : Window
{
    public event Action Cancelled;

    public ProgressWindow(bool canCancel)
    {
        InitializeComponent();
        Title = TranslationManager.Translate("Title_Progress", "Processing...");
        BtnCancel.Content = TranslationManager.Translate("Btn_Cancel", "Cancel");
        BtnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
        Bar.IsIndeterminate = !canCancel;
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        BtnCancel.IsEnabled = false;
        Cancelled?.Invoke();
    }
}
