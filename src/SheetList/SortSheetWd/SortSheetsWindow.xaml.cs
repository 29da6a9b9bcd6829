/*
 * The Sorting Rules dialog: up to six rule pickers, the first the main key and each next one
 * breaking ties, filled with the parameters of the sheets and starting from the saved rules. OK
 * saves the chosen rules to Paths.SortSettingsPath and exposes them in SelectedSortRules; Cancel
 * changes nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using LanvoRo.Localization;
using Newtonsoft.Json;

namespace LanvoRo.SheetList.SortSheetWd
{
    public partial class SortSheetsWindow : Window
    {
        /// <summary>
        /// Sets how many rule rows the constructor builds. Each row holds a label and a picker, and
        /// every picker offers the same list of parameters.
        /// </summary>
        public const int MaxRules = 6;
        private readonly List<ComboBox> _pickers = new List<ComboBox>();

        /// <summary>
        /// Only OK fills this list, so it stays empty when the dialog is cancelled or closed.
        /// </summary>
        public List<SortParameter> SelectedSortRules { get; } = new List<SortParameter>();

        public SortSheetsWindow(List<ViewSheet> sheets)
        {
            InitializeComponent();
            Icon = AppConfig.Instance.IconWindow;
            Title = TranslationManager.Translate("Title_SortingRules", "SORTING RULES");
            BtnOk.Content = TranslationManager.Translate("Btn_OK", "OK");
            BtnCancel.Content = TranslationManager.Translate("Btn_Cancel", "Cancel");

            var available = InitParametersClass.InitParameters(sheets);
            // Load gives null when the settings file is missing or unreadable. A first run then
            // starts from an empty rule list, and every picker falls back to the first entry.
            var saved = SortConfiguration.Load()?.Rules ?? new List<SortRule>();
            for (int i = 0; i < MaxRules; i++)
            {
                RulesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new TextBlock
                {
                    Text = i == 0 ? TranslationManager.Translate("Txt_SortBy", "Sort by:") : TranslationManager.Translate("Txt_ThenBy", "Then by:"),
                    Margin = new Thickness(0, 0, 8, 4),
                    VerticalAlignment = VerticalAlignment.Center
                };
                var picker = new ComboBox { ItemsSource = available, DisplayMemberPath = nameof(SortParameter.ParamName), Margin = new Thickness(0, 0, 0, 4) };
                // Saved rule i goes back to picker i, matched by built-in parameter number or else
                // by name. A picker falls back to the first entry in two cases: its saved
                // parameter is no longer among the sheets' parameters, or it lies beyond the saved
                // count. For example, with two saved rules, pickers 0 and 1 show them and pickers
                // 2 to 5 start at entry 0.
                picker.SelectedItem = i < saved.Count ? saved[i].FindIn(available) ?? available[0] : available[0];
                Grid.SetRow(label, i);
                Grid.SetRow(picker, i);
                Grid.SetColumn(picker, 1);
                RulesGrid.Children.Add(label);
                RulesGrid.Children.Add(picker);
                _pickers.Add(picker);
            }
        }

        /// <summary>
        /// Rules keep picker order, and pickers left at the first entry are dropped, so later picks
        /// move up. With only pickers 0 and 2 set, picker 2's parameter becomes the second rule.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The first entry of every picker is the none entry.
            SelectedSortRules.AddRange(_pickers.Where(p => p.SelectedIndex > 0).Select(p => (SortParameter)p.SelectedItem));
            // Each rule is stored with its built-in flag, parameter number and name, which are the
            // fields FindIn matches on when the dialog next opens.
            var config = new SortConfiguration { Rules = SelectedSortRules.Select(SortRule.From).ToList() };
            // The file is overwritten on every OK. If the write throws, DialogResult is never set
            // and the dialog stays open.
            File.WriteAllText(AppConfig.Instance.Paths.SortSettingsPath, JsonConvert.SerializeObject(config, Formatting.Indented));
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }

    /// <summary>A parameter to sort sheets by: built-in ones by their BuiltInParameter, others by name.</summary>
    public class SortParameter
    {
        public SortParameter() { }

        public SortParameter(Parameter parameter)
        {
            ParamName = parameter.Definition.Name;
            // A parameter counts as built-in only when its definition is internal and names a
            // built-in parameter other than INVALID. All other parameters keep Bip at INVALID and
            // are matched by name.
            if (parameter.Definition is InternalDefinition definition && definition.BuiltInParameter != BuiltInParameter.INVALID)
            {
                IsBuiltIn = true;
                Bip = definition.BuiltInParameter;
            }
        }

        public string ParamName { get; set; }
        public bool IsBuiltIn { get; set; }
        public BuiltInParameter Bip { get; set; } = BuiltInParameter.INVALID;
    }

    /// <summary>The saved sorting rules (Paths.SortSettingsPath).</summary>
    public class SortConfiguration
    {
        public List<SortRule> Rules { get; set; } = new List<SortRule>();

        /// <summary>
        /// Any failure, such as a missing file or malformed JSON, gives null instead of throwing. A
        /// file holding the JSON literal null also gives null.
        /// </summary>
        public static SortConfiguration Load()
        {
            try
            {
                return JsonConvert.DeserializeObject<SortConfiguration>(File.ReadAllText(AppConfig.Instance.Paths.SortSettingsPath));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The stored form of a rule, with BipId holding the BuiltInParameter as a number.
    /// </summary>
    public class SortRule
    {
        public bool IsBuiltIn { get; set; }
        public long BipId { get; set; }
        public string ParamName { get; set; }

        public static SortRule From(SortParameter p) => new SortRule { IsBuiltIn = p.IsBuiltIn, BipId = (long)p.Bip, ParamName = p.ParamName };

        /// <summary>
        /// A built-in rule matches on the parameter number alone, so it still matches if the
        /// parameter's display name differs. Any other rule needs an exact, case-sensitive name.
        /// Returns null when nothing matches.
        /// </summary>
        public SortParameter FindIn(List<SortParameter> available) => IsBuiltIn
            ? available.FirstOrDefault(p => p.IsBuiltIn && (long)p.Bip == BipId)
            : available.FirstOrDefault(p => !p.IsBuiltIn && p.ParamName == ParamName);
    }
}
