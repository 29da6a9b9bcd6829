/*
 * A progress window on its own UI thread, so it keeps repainting and can be cancelled while
 * Revit's thread is busy exporting. The window is reached only through delegates, so this class
 * holds no WPF-typed field.
 */
using System.Threading;
using System.Windows.Threading;
using LanvoRo.WPF;

namespace LanvoRo.Others;

/// <summary>The progress window with its Cancel button, as the export windows use it.</summary>
public class ProgressBarWd : ProgressWindow
{
    public ProgressBarWd() : base(true) { }
}

public class ProgressData
{
    public volatile bool IsCancelled;
}

public class ThreadedProgressBar
{
    private Action<string, int, int> _update;
    private Action _close;

    public ProgressData Data { get; } = new ProgressData();

    public ThreadedProgressBar(int total)
    {
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() => Run(total, ready));
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        ready.Wait();
    }

    private void Run(int total, ManualResetEventSlim ready)
    {
        var window = new ProgressBarWd();
        window.Bar.Maximum = total;
        window.Cancelled += () => Data.IsCancelled = true;
        window.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
        _update = (message, current, max) => window.Dispatcher.BeginInvoke(new Action(() =>
        {
            window.Message.Text = message;
            window.Bar.Maximum = max;
            window.Bar.Value = current;
        }));
        _close = () => window.Dispatcher.BeginInvoke(new Action(window.Close));
        window.Show();
        ready.Set();
        Dispatcher.Run();
    }

    public void Update(string message, int current, int total) => _update(message, current, total);

    public void Close() => _close();
}
