/*
 * Sign-in and licence window: shows the current licence status, and signs in with e-mail and
 * password; a refusal shows the server's reason. It closes by itself once a licence is obtained.
 */
using System.Windows;
using System.Windows.Interop;
using LanvoRo.Localization;

namespace LanvoRo.LicenseManager;

public partial class LicenseWd : Window
{
    public LicenseWd()
    {
        InitializeComponent();
        Icon = AppConfig.Instance.IconWindow;
        Title = TranslationManager.Translate("Title_License", "LANVORO LICENSE");
        txtStatusLabel.Text = TranslationManager.Translate("Txt_LicenseStatus", "Status:");
        txtEmail.Text = TranslationManager.Translate("Txt_Email", "E-mail:");
        txtPassword.Text = TranslationManager.Translate("Txt_Password", "Password:");
        BtnSignIn.Content = TranslationManager.Translate("Btn_SignIn", "Sign in");
        // Opens showing the reason left by the background licence check or the last sign-in, so an
        // unlicensed user sees why at once.
        ShowStatus(ReadLicHelper.LastReason);
    }

    public static void ShowOver(IntPtr owner)
    {
        var window = new LicenseWd();
        // Setting the owner handle ties the dialog to the host's main window; the helper needs no
        // variable because the owner is stored on the window itself.
        new WindowInteropHelper(window) { Owner = owner };
        window.ShowDialog();
    }

    private void ShowStatus(string reason)
    {
        txtStatus.Text = ReadLicHelper.IsLicensed
            ? TranslationManager.Translate("Txt_Licensed", "Licensed")
            : TranslationManager.Translate("Txt_NotLicensed", "Not licensed");
        // The reason is blanked once licensed, since it then only explains a refusal.
        txtReason.Text = ReadLicHelper.IsLicensed ? string.Empty : reason;
    }

    private void BtnSignIn_Click(object sender, RoutedEventArgs e)
    {
        // False covers both a refusal and no answer from the server; reason then holds the
        // server's text or the connection error.
        if (!ReadLicHelper.SignIn(Email.Text, Password.Password, out var reason))
        {
            ShowStatus(string.Format(TranslationManager.Translate("Msg_SignInRefused", "Sign-in refused: {0}"), reason));
            return;
        }
        ShowStatus(reason);
        // An accepted sign-in may still carry licensed false, and then the window stays open
        // showing Not licensed with the server's reason.
        if (ReadLicHelper.IsLicensed) Close();
    }
}
