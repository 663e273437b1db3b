/*
 * These tests drive OnlineService.Default against a local CloudServer that records every request
 * line, the machine records and the documents it receives. Each test first calls StartService,
 * which points the SELTEVIK_* environment variables at that server, builds a new service and
 * initializes it. Only then do Identify and the Send calls go out. The calls reach the server
 * asynchronously, so assertions poll the server's records through WaitFor instead of checking
 * right after each call.
 */
using Seltevik.Core.Data;
using Seltevik.Online;
using Seltevik.Online.Models;
using Seltevik.PLC.Data;
using Seltevik.PLC.DataService;
using SeltevikCloud;

namespace Seltevik.Tests;

// OnlineService.Default is one object whose worker thread ticks once a second. Each test starts its own
// stand-in cloud on a free port, points the settings at it, gives Default a fresh service and shuts it down.
public class OnlineTests : IAsyncLifetime
{
    /// <summary>
    /// The server is built with the same username, password and app id that StartService writes
    /// into the environment, so passing "wrong" as the password is what makes the login fail in the
    /// refused-login test.
    /// </summary>
    private CloudServer server = new CloudServer("machine", "secret", "seltevik");

    public Task InitializeAsync()
    {
        return server.StartAsync();
    }

    public Task DisposeAsync()
    {
        // The shared Default is shut down after every test, and the next test's StartService
        // assigns a new instance.
        OnlineService.Default.Shutdown();
        return server.StopAsync();
    }

    [Fact]
    public void IdentifyPostsNewMachineAndPutsKnownOne()
    {
        StartService("secret");
        OnlineService.Default.Identify(Machine("Alpha"));
        // The first Identify finds no record for SN-4711 and posts one. Waiting until it is stored
        // means the second Identify finds it and updates it instead of posting again.
        WaitFor(() => server.Machines.Length == 1);
        OnlineService.Default.Identify(Machine("Beta"));
        WaitFor(() => (string)server.Machines.Single()["Customer"] == "Beta");

        var machine = server.Machines.Single();
        // ID 1 after both calls shows that the PUT updated the first record rather than adding a
        // second one. SystemID comes from StartService.
        Assert.Equal(1, (int)machine["ID"]);
        Assert.Equal("SYSTEM-1", (string)machine["SystemID"]);
        // A single login serves both Identify calls. Each Identify does one GET by serial,
        // followed by POST when the machine is unknown and PUT when it is known.
        Assert.Equal(new[] { "POST /Users/authenticate", "GET /MachineData/sn-4711", "POST /MachineData",
            "GET /MachineData/sn-4711", "PUT /MachineData" }, server.Requests);
    }

    [Fact]
    public void BackupIsStoredOnceAndAgainOnlyWhenChanged()
    {
        StartService("secret");
        OnlineService.Default.Identify(Machine("Alpha"));
        OnlineService.Default.SendRequiredMessage(Backup(1));
        // An identical second backup is expected to be dropped. A changed ProcessStart is stored
        // again, so exactly two documents must arrive.
        OnlineService.Default.SendRequiredMessage(Backup(1));
        OnlineService.Default.SendRequiredMessage(Backup(2));
        WaitFor(() => server.Documents.Length == 2);

        // The stored order 1, 2 shows that the surviving backups keep their sending order.
        Assert.Equal(new[] { 1, 2 }, server.Documents.Select(d => (int)d["Statistic"]["ProcessStart"]));
        Assert.All(server.Documents, d => Assert.Equal("PlcBackupData", (string)d["Table"]));
    }

    [Fact]
    public void TimeSeriesIsSentOnlyWhenChanged()
    {
        StartService("secret");
        OnlineService.Default.Identify(Machine("Alpha"));
        OnlineService.Default.SendRequiredMessage(Backup(1));
        OnlineService.Default.SendTimeSeriesObjectIfChanged("statistic", new { Bends = 10 });
        OnlineService.Default.SendTimeSeriesObjectIfChanged("statistic", new { Bends = 10 });
        OnlineService.Default.SendTimeSeriesObjectIfChanged("statistic", new { Bends = 11 });
        // Only the "statistic" table is counted, because the backup sent before the time series is
        // stored in Documents too.
        WaitFor(() => server.Documents.Count(d => (string)d["Table"] == "statistic") == 2);

        var statistics = server.Documents.Where(d => (string)d["Table"] == "statistic").ToArray();
        Assert.Equal(new[] { 10, 11 }, statistics.Select(d => (int)d["data"]["Bends"]));
        // The Serial is never passed to SendTimeSeriesObjectIfChanged, yet each statistic document
        // carries SN-4711.
        Assert.All(statistics, d => Assert.Equal("SN-4711", (string)d["Serial"]));
        Assert.Equal(6, statistics[0]["ts"].AsArray().Count);
    }

    [Fact]
    public void RefusedLoginStaysDisconnectedAndSendsNothing()
    {
        StartService("wrong");
        OnlineService.Default.Identify(Machine("Alpha"));
        OnlineService.Default.SendRequiredMessage(Backup(1));
        OnlineService.Default.SendTimeSeriesObjectIfChanged("statistic", new { Bends = 10 });
        // The single authenticate request is awaited first, so the sleep that follows only checks
        // that nothing else is sent afterwards.
        WaitFor(() => server.Requests.Length == 1);
        Thread.Sleep(2500); // two ticks of the service loop

        // After the refused login not even the machine GET is sent, and no backup or time series
        // document is posted.
        Assert.Equal(new[] { "POST /Users/authenticate" }, server.Requests);
        Assert.Empty(server.Machines);
        Assert.Empty(server.Documents);
    }

    private void StartService(string password)
    {
        // The variables are set before the instance is created and initialized, so whichever of
        // the two reads them sees this test's server.
        Environment.SetEnvironmentVariable("SELTEVIK_AUTH_URL", server.Url);
        Environment.SetEnvironmentVariable("SELTEVIK_DOC_URL", server.Url);
        Environment.SetEnvironmentVariable("SELTEVIK_APP_URL", server.Url);
        Environment.SetEnvironmentVariable("SELTEVIK_USERNAME", "machine");
        Environment.SetEnvironmentVariable("SELTEVIK_PASSWORD", password);
        Environment.SetEnvironmentVariable("SELTEVIK_APP_ID", "seltevik");
        // Passing true lets Activator use a non-public parameterless constructor. Each test gets a
        // new object with nothing queued or cached from an earlier test.
        OnlineService.Default = (OnlineService)Activator.CreateInstance(typeof(OnlineService), true);
        // SystemID is set before Initialize, and the first test expects "SYSTEM-1" in the stored
        // machine record.
        OnlineService.Default.SystemID = "SYSTEM-1";
        OnlineService.Default.Initialize();
    }

    private static MachineModel Machine(string customer)
    {
        return new MachineModel { Serial = "SN-4711", Customer = customer, Variant = "V2", PlcVersion = "3.1", SafetyCRC = "0x1234", LastLogon = DateTime.Now };
    }

    private static ModelBase Backup(int processStart)
    {
        return new PlcBackupData { Serial = "SN-4711", Statistic = new StatisticData { ProcessStart = processStart } };
    }

    private static void WaitFor(Func<bool> condition)
    {
        // The loop polls every 50 ms for up to 10 seconds. The condition is then asserted once
        // more, so a timeout fails the test instead of returning quietly.
        var end = DateTime.Now.AddSeconds(10);
        while (!condition() && DateTime.Now < end)
            Thread.Sleep(50);
        Assert.True(condition());
    }
}
