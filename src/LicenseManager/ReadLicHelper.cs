/*
 * Licence and sign-in. ReadLicHelper asks the licence server (Settings/LanvoRo.json) in the
 * background, at Revit start, whether the saved sign-in holds a licence, and keeps the answer; no
 * saved sign-in, a refusal or no answer all mean not licensed. AuthService is the gate every export
 * and settings command passes first: while not licensed it opens the sign-in window over Revit and
 * lets the command go on only if a licence was obtained there. LicManagerCmd is the ribbon's
 * License button.
 */
using System.Net;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanvoRo.LicenseManager;

public class SavedLogin
{
    public string Email { get; set; }
    public string Token { get; set; }
}

public static class ReadLicHelper
{
    private static Task _check = Task.CompletedTask;

    public static bool IsLicensed { get; private set; }

    /// <summary>Why the last check or sign-in did not give a licence.</summary>
    public static string LastReason { get; private set; } = string.Empty;

    public static Task CheckLicAsync() => _check = Task.Run(CheckLic);

    public static void WaitForCheck(TimeSpan timeout) => _check.Wait(timeout);

    private static void CheckLic()
    {
        IsLicensed = false;
        var file = AppConfig.Instance.Paths.LoginFile;
        if (!File.Exists(file))
        {
            LastReason = "Not signed in.";
            return;
        }
        var login = JsonConvert.DeserializeObject<SavedLogin>(File.ReadAllText(file));
        var answer = Post("license/check", login, out var accepted);
        IsLicensed = accepted && answer.Value<bool>("licensed");
        LastReason = answer.Value<string>("reason") ?? string.Empty;
    }

    /// <summary>Signs in; on success the sign-in is saved and the licence it holds is kept.</summary>
    public static bool SignIn(string email, string password, out string reason)
    {
        var answer = Post("auth/signin", new { email, password }, out var accepted);
        reason = LastReason = answer.Value<string>("reason") ?? string.Empty;
        if (!accepted) return false;
        var login = new SavedLogin { Email = email, Token = answer.Value<string>("token") };
        File.WriteAllText(AppConfig.Instance.Paths.LoginFile, JsonConvert.SerializeObject(login));
        IsLicensed = answer.Value<bool>("licensed");
        return true;
    }

    /// <summary>POSTs JSON to the server; accepted is true only for a 2xx answer.</summary>
    private static JObject Post(string path, object body, out bool accepted)
    {
        accepted = false;
        try
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(AppConfig.Instance.LicenseServer), path));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 10000;
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            using var response = (HttpWebResponse)request.GetResponse();
            accepted = true;
            return Read(response);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse refused)
        {
            using (refused) return Read(refused);
        }
        catch (Exception ex)
        {
            return new JObject { ["reason"] = "No answer from the licence server: " + ex.Message };
        }
    }

    private static JObject Read(HttpWebResponse response)
    {
        using var reader = new StreamReader(response.GetResponseStream());
        var text = reader.ReadToEnd();
        try { return JObject.Parse(text); }
        catch (JsonException) { return new JObject { ["reason"] = $"{(int)response.StatusCode} {response.StatusDescription}" }; }
    }
}

public class AuthService
{
    private readonly UIApplication _uiApp;

    public AuthService(UIApplication uiApp) { _uiApp = uiApp; }

    public bool CheckLicenseAndLogin()
    {
        ReadLicHelper.WaitForCheck(TimeSpan.FromSeconds(15));
        if (ReadLicHelper.IsLicensed) return true;
        LicenseWd.ShowOver(_uiApp.MainWindowHandle);
        return ReadLicHelper.IsLicensed;
    }
}

[Transaction(TransactionMode.Manual)]
public class LicManagerCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        LicenseWd.ShowOver(commandData.Application.MainWindowHandle);
        return Result.Succeeded;
    }
}
