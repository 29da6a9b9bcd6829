/*
 * Error reporting: Logger appends an exception to a log file; ShowError records an exception in
 * the add-in's log as soon as it is built and tells the user its message when Show is called.
 * ShowError sits in the root namespace because windows in namespaces that do not import
 * LanvoRo.SendError (SetLayers) build it too.
 */
using System.Windows;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.SendError;

namespace LanvoRo.SendError
{
    public static class Logger
    {
        public static void LogError(Exception exception, string logPath, string context = "", string detail = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logPath)));
            File.AppendAllText(logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {context} {detail}{Environment.NewLine}{exception}{Environment.NewLine}");
        }
    }
}

namespace LanvoRo
{
    public class ShowError
    {
        private readonly Exception _exception;

        public ShowError(Exception exception)
        {
            _exception = exception;
            Logger.LogError(exception, AppConfig.Instance.Paths.LogPath, AppConfig.Instance.AppName, AppConfig.AssemVersion);
        }

        public void Show()
        {
            MyMsgBox.Show(_exception.Message, "LanvoRo Error!", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
