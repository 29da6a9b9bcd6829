/*
 * Tests the licence check, sign-in and activity record against a local HTTP port. One test runs
 * LicenseServerStandIn on a free port and expects its refusal reason back from both CheckLicAsync
 * and SignIn. Another points the server address at a port with no listener. A third checks that
 * constructing PluginActivityService writes a tab-separated record and resets ReportError. Each
 * licence test writes a saved login first.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LicenseManager;
using Newtonsoft.Json;
using Xunit;

namespace LanvoRo.Tests;

public class LicenseTests : TempFolderTest
{
    /// <summary>
    /// Binding to port 0 makes the OS pick an unused loopback port; the listener is stopped at once
    /// so the test can hand that number to the server.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void SaveSignIn() =>
        File.WriteAllText(AppConfig.Instance.Paths.LoginFile, JsonConvert.SerializeObject(new SavedLogin { Email = "a@b.c", Token = "t" }));

    [Fact]
    public void LicenceServerStandInRefusesCheckAndSignIn()
    {
        var port = FreePort();
        // Points the licence client at the same port the server below listens on.
        AppConfig.Instance.LicenseServer = $"http://127.0.0.1:{port}/";
        using (LicenseServerStandIn.Start(port))
        {
            SaveSignIn();
            // Wait blocks, so the assertions see the state the finished check left behind.
            ReadLicHelper.CheckLicAsync().Wait();
            Assert.False(ReadLicHelper.IsLicensed);
            Assert.Equal(LicenseServerStandIn.Reason, ReadLicHelper.LastReason);

            Assert.False(ReadLicHelper.SignIn("a@b.c", "secret", out var reason));
            Assert.Equal(LicenseServerStandIn.Reason, reason);
            Assert.False(ReadLicHelper.IsLicensed);
        }
    }

    [Fact]
    public void NoServerAnsweringMeansNotLicensed()
    {
        // Nothing is started on this port, so the request cannot connect and the reason is
        // expected to begin with "No answer".
        AppConfig.Instance.LicenseServer = $"http://127.0.0.1:{FreePort()}/";
        SaveSignIn();
        ReadLicHelper.CheckLicAsync().Wait();
        Assert.False(ReadLicHelper.IsLicensed);
        Assert.StartsWith("No answer", ReadLicHelper.LastReason);
    }

    [Fact]
    public void ActivityRecordHoldsNameAndErrorThenClearsIt()
    {
        // ReportError is static, so a value set before construction is picked up by the
        // constructor, written into the record and then reset to null.
        PluginActivityService.ReportError = "Boom";
        new PluginActivityService("LTM");
        Assert.Null(PluginActivityService.ReportError);
        var record = File.ReadAllText(AppConfig.Instance.Paths.ActivityLogPath);
        Assert.Contains("\tLTM\tBoom", record);
    }
}
