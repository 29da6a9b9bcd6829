/*
 * Language picker: lists the six cultures with the current one selected; OK saves the choice and
 * loads it at once, so windows opened afterwards use it. Ribbon labels are built at Revit start,
 * so they change only then.
 */
using System.Globalization;
using System.Windows;

namespace LanvoRo.Localization;

public partial class SelectLanguageWd : Window
{
    public SelectLanguageWd()
    {
        InitializeComponent();
        Icon = AppConfig.Instance.IconWindow;
        Title = TranslationManager.Translate("Title_SelectLanguage", "LANGUAGE");
        txtChoose.Text = TranslationManager.Translate("Txt_SelectLanguage", "Choose the interface language:");
        BtnOk.Content = TranslationManager.Translate("Btn_OK", "OK");
        BtnCancel.Content = TranslationManager.Translate("Btn_Cancel", "Cancel");
        LanguageList.ItemsSource = TranslationManager.Cultures
            .ToDictionary(c => c, c => $"{new CultureInfo(c).NativeName} ({c})");
        LanguageList.SelectedValue = TranslationManager.CurrentCulture;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        if (LanguageList.SelectedValue is not string culture) return;
        LanguageConfigHelper.SaveLanguage(culture);
        TranslationManager.LoadLanguage(culture);
        MessageBox.Show(TranslationManager.Translate("Msg_LanguageSaved", "The language has been changed.\nThe ribbon labels change at the next Revit start."),
            Title, MessageBoxButton.OK, MessageBoxImage.Information);
        DialogResult = true;
    }
}
