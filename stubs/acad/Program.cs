/*
 * STAND-IN for AutoCAD (acad.exe), which these machines lack. Placed in an "AutoCAD 20NN" folder
 * it is found like a real install; when started it records, in acad-started.txt beside itself,
 * the command line and the script given with /b and what that script holds, then exits. It does
 * not open or merge any drawing.
 */
using System;
using System.IO;

internal static class Program
{
    private static int Main(string[] args)
    {
        var record = "args: " + string.Join(" ", args) + Environment.NewLine;
        var scriptAt = Array.FindIndex(args, a => a.Equals("/b", StringComparison.OrdinalIgnoreCase)) + 1;
        if (scriptAt > 0 && scriptAt < args.Length)
        {
            record += "script: " + args[scriptAt] + Environment.NewLine;
            if (File.Exists(args[scriptAt])) record += File.ReadAllText(args[scriptAt]);
        }
        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "acad-started.txt"), record);
        return 0;
    }
}
