/*
 * Activity records: each command that ran writes one line (time, plugin name, the error it
 * reported) to the activity log in the data folder; the reported error is then cleared.
 */
namespace LanvoRo.LanvoRoConnect;

public class PluginActivityService
{
    public static string ReportError { get; set; }

    public PluginActivityService(string pluginName)
    {
        File.AppendAllText(AppConfig.Instance.Paths.ActivityLogPath,
            $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{pluginName}\t{ReportError}{Environment.NewLine}");
        ReportError = null;
    }
}
