/*
 * The add-in's message box, over WPF's MessageBox.
 */
using System.Windows;

namespace LanvoRo.LanvoRoMessageBox;

public static class MyMsgBox
{
    /// <summary>
    /// Defaults to an OK button and no icon, and hands back whatever WPF's MessageBox returns for
    /// the user's click.
    /// </summary>
    public static MessageBoxResult Show(string text, string caption,
        MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
    {
        return MessageBox.Show(text, caption, button, icon);
    }
}
