/*
 * Modal prompt that keeps Retry disabled through a five-second countdown; the caller reads IsRetry
 * after the window closes to decide whether to try again.
 */
using LanvoRo.Localization;
using System.Windows;

namespace LanvoRo.Settings
{
    public partial class WaitAutoCadDialog : Window
    {
        /// <summary>
        /// Seconds left before Retry is enabled; each timer tick subtracts one.
        /// </summary>
        private int _countdown = 5;
        private readonly System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// Stays false when the window is closed by Cancel, Esc or the title bar; only the Retry
        /// button sets it true.
        /// </summary>
        public bool IsRetry { get; private set; } = false;

        public WaitAutoCadDialog()
        {
            InitializeComponent();
            SetupLanguage();
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = System.TimeSpan.FromSeconds(1);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void SetupLanguage()
        {
            this.Title = TranslationManager.Translate("Title_Warning", "WARNING");
            txtMessage.Text = TranslationManager.Translate("Msg_AutoCadRunning", "AutoCAD is still running.\nIf you have already closed AutoCAD but still see this warning, it may still be running in the background.");
            BtnRetry.Content = TranslationManager.Translate("Btn_RetryCountdown", "Retry (5)");
            BtnCancel.Content = TranslationManager.Translate("Btn_Cancel", "Cancel");
        }

        private void Timer_Tick(object? sender, System.EventArgs e)
        {
            // Starting at 5, ticks show 4, 3, 2 and 1 on the button; the fifth tick reaches 0,
            // stops the timer and enables Retry.
            _countdown--;
            if (_countdown > 0)
            {
                string retryText = TranslationManager.Translate("Btn_Retry", "Retry");
                BtnRetry.Content = $"{retryText} ({_countdown})";
            }
            else
            {
                _timer.Stop();
                BtnRetry.Content = TranslationManager.Translate("Btn_Retry", "Retry");
                BtnRetry.IsEnabled = true;
            }
        }

        private void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            IsRetry = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsRetry = false;
            Close();
        }
    }
}
