using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Android.Host;
using CompanyServerStandIn;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using SwatMobile.Droid;
using SwatMobile.Droid.Repos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwatMobile.Tests;

/// <summary>
/// The app keeps static state (DatasRepo, SyncSession): each test runs alone on devices of its
/// own, each with its own data folder and database.
/// </summary>
public abstract class AppTest : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), "swat-tests", Guid.NewGuid().ToString("N"));
    WebApplication server;
    protected string ServerUrl;

    protected AppTest()
    {
        UseDevice("tablette1");
    }

    /// <summary>
    /// Boots the device whose data folder has that name and points the app at it.
    /// </summary>
    protected void UseDevice(string name)
    {
        var dir = Path.Combine(root, name);
        DeviceHost.Boot(dir);
        DatasRepo.DbFilePath = Path.Combine(dir, "swat-mobile.db3");
        typeof(SyncSession).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    protected void WriteSession(long? syncTimestamp)
    {
        var dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        File.WriteAllText(Path.Combine(dir, "swat-mobile.session"), JsonConvert.SerializeObject(new SyncSessionDatas { ServiceUrl = "http://127.0.0.1:9", Key = "-", SyncTimestamp = syncTimestamp }));
        typeof(SyncSession).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// Starts the server stand-in on a free loopback port and offers it first on the pairing screen.
    /// </summary>
    protected void StartServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        ServerUrl = $"http://127.0.0.1:{port}";
        server = CompanyServer.Start(ServerUrl);
        Environment.SetEnvironmentVariable("SERVICE_URL", ServerUrl);
    }

    /// <summary>
    /// Pairs this device with the server and runs the first sync, as AssociateActivity does.
    /// </summary>
    protected async Task Pair(string login = Users.Login, string password = Users.Password)
    {
        if (server == null) StartServer();
        DatasRepo.InitDb();
        await SyncSession.Register(Helpers.GetDeviceId(), login, password, ServerUrl);
        await SyncSession.Sync(true);
        Assert.Equal(SyncSessionState.SyncOK, SyncSession.State);
    }

    protected static async Task<Inter> Visit(string subject) => (await DatasRepo.InterGetAll()).Single(i => i.Subject == subject);

    protected static T View<T>(string id) where T : Android.Views.View => (T)DeviceHost.Find(id);

    protected static string Text(string id) => View<Android.Widget.TextView>(id).Text;

    public void Dispose()
    {
        // A sync the app started in the background ends before the next test moves the database.
        DeviceHost.WaitIdle();
        Thread.Sleep(100);
        var syncLock = (SemaphoreSlim)typeof(SyncSession).GetField("sync_lock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        if (syncLock.Wait(10000)) syncLock.Release();
        Environment.SetEnvironmentVariable("SERVICE_URL", null);
        server?.StopAsync().GetAwaiter().GetResult();
        server?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        try { Directory.Delete(root, true); } catch (IOException) { }
    }
}

/// <summary>
/// What the server stand-in's data.json holds for the tests.
/// </summary>
static class Users
{
    public const string Login = "m.lefebvre", Password = "Visite2024!", FullName = "Marc Lefebvre";
    public const string Today = "Panne imprimante de production", Tomorrow = "Installation du commutateur réseau";
}
