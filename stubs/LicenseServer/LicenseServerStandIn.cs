/*
 * STAND-IN for the LanvoRo licence and sign-in server. It listens on 127.0.0.1 only and refuses
 * every request, always: licence checks with 403, sign-ins with 401, each with a JSON reason.
 * It grants no licence and issues no sign-in. Run it as "LicenseServer [port]" (default 47815,
 * the port in src/Settings/LanvoRo.json), or start it in-process with Start(port).
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

public sealed class LicenseServerStandIn : IDisposable
{
    public const string Reason = "This licence server stand-in grants no licence and accepts no sign-in.";
    private readonly HttpListener _listener = new HttpListener();

    public static LicenseServerStandIn Start(int port)
    {
        var server = new LicenseServerStandIn();
        server._listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        server._listener.Start();
        new Thread(server.Serve) { IsBackground = true }.Start();
        return server;
    }

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); }
            catch (Exception) { return; }
            var signIn = context.Request.Url.AbsolutePath.EndsWith("/signin", StringComparison.OrdinalIgnoreCase);
            var body = Encoding.UTF8.GetBytes("{\"licensed\":false,\"reason\":\"" + Reason + "\"}");
            context.Response.StatusCode = signIn ? 401 : 403;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();

    private static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 47815;
        using (Start(port))
        {
            Console.WriteLine($"Licence server stand-in refusing every request on http://127.0.0.1:{port}/ (Enter stops it)");
            Console.ReadLine();
        }
    }
}
