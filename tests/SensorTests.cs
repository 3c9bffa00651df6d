/*
 * Runs the EnviroReqests calls against SensorStub over loopback UDP and checks both the answers
 * and what a new search then shows. xUnit creates a new class instance for each test, so each test
 * starts with fresh sensors, and Dispose frees the port for the next test. The activation test
 * also starts CloudStub to exercise MonitorAppRequests before sending the id to a sensor.
 */
using System.Net;
using EnviroGuardRadar;
using Stubs;
using static EnviroGuardRadar.EnviroReqests;

namespace EnviroGuardRadar.Tests;

// Every test here uses UDP port 59999 on loopback, so none runs beside another.
[CollectionDefinition("udp", DisableParallelization = true)]
public class UdpCollection { }

[Collection("udp")]
public class SensorTests : IDisposable
{
    static readonly IPAddress From = IPAddress.Loopback;
    /// <summary>
    /// This is the hash every sensor starts with, built the same way the window builds it.
    /// </summary>
    static readonly string Pass = Tools.CreatePassHash(SensorStub.DefaultPassword);
    readonly SensorStub stub = new();

    public void Dispose() => stub.Dispose();

    /// <summary>
    /// Searches again and fails unless exactly one sensor has that serial.
    /// </summary>
    static async Task<SensorItemVM> Find(string serial) =>
        Assert.Single(await GetEnviroDevices(From), e => e.SerialNum == serial);

    [Fact]
    public async Task SearchFindsBothSensorsWithTheirFields()
    {
        // Sorting by serial keeps the checks from depending on answer order.
        var found = (await GetEnviroDevices(From)).OrderBy(e => e.SerialNum).ToList();

        Assert.Equal(["EG000001", "EG000002"], found.Select(e => e.SerialNum));
        var (first, second) = (found[0], found[1]);
        // The test expects the name upper-cased ("Sensor1" is sent, "SENSOR1" is read) and DHCP=1
        // shown as "Yes".
        Assert.Equal(("SENSOR1", "Yes", true, "192.168.1.101", "00:11:22:33:44:01"), (first.Name, first.DHCP, first.DhcpEnabled, first.IP, first.MAC));
        Assert.Equal(("No", false), (second.DHCP, second.DhcpEnabled));
        // Cloud off is expected as "None" and remote config still on as "Enabled".
        Assert.Equal(("None", "Enabled"), (first.Cloud, first.RemConfOff));
        Assert.Equal([DigitalInputType.Leakage, DigitalInputType.Smoke, DigitalInputType.Door, DigitalInputType.None], new[] { first.DigIn1, first.DigIn2, first.DigIn3, first.DigIn4 });
        Assert.Equal((false, true), (first.SnmpEnabled, second.SnmpEnabled));
    }

    [Fact]
    public async Task SettingsChangesAnswerOkAndShowInANewSearch()
    {
        Assert.Equal(OpResult.OK, await ChangeName(From, "EG000002", Pass, "Hall"));
        Assert.Equal(OpResult.OK, await SetDigitalInputModes(From, "EG000002", Pass, Tools.Convert(DigitalInputType.Door), "none", "none", Tools.Convert(DigitalInputType.Smoke)));
        Assert.Equal(OpResult.OK, await SNMP_Change(From, "EG000002", Pass, false));
        Assert.Equal(OpResult.OK, await ChangeNetworkSettings(From, "EG000002", Pass, false, "10.0.0.5", "255.0.0.0", "10.0.0.1", "10.0.0.2"));
        // A wrong hash gives BAD_PASS. An unknown serial gets no reply at all, so the call ends in
        // NA.
        Assert.Equal(OpResult.BAD_PASS, await ChangeName(From, "EG000002", Tools.CreatePassHash("wrong"), "Other"));
        Assert.Equal(OpResult.NA, await ChangeName(From, "EG999999", Pass, "Other"));

        var s = await Find("EG000002");
        // Only a new search proves that the sensor kept the changes.
        Assert.Equal(("HALL", DigitalInputType.Door, DigitalInputType.Smoke, false), (s.Name, s.DigIn1, s.DigIn4, s.SnmpEnabled));
        Assert.Equal(("10.0.0.5", "255.0.0.0", "10.0.0.1", "10.0.0.2"), (s.IP, s.Netmask, s.Gateway, s.Dns));
    }

    [Fact]
    public async Task ChangedPasswordReplacesTheOld()
    {
        var newPass = Tools.CreatePassHash("secret");
        Assert.Equal(OpResult.OK, await ChangePasswordDevice(From, "EG000001", Pass, newPass));
        // After the change, the old hash is refused.
        Assert.Equal(OpResult.BAD_PASS, await CheckPasswordDevice(From, "EG000001", Pass));
        Assert.Equal(OpResult.OK, await CheckPasswordDevice(From, "EG000001", newPass));
    }

    [Fact]
    public async Task RemoteConfigOffLocksFurtherChanges()
    {
        Assert.Equal(OpResult.OK, await TurnOffRemoteConfig(From, "EG000001", Pass));
        // Once remote config is off, even the right password gives FAILED.
        Assert.Equal(OpResult.FAILED, await ChangeName(From, "EG000001", Pass, "Other"));
    }

    [Fact]
    public async Task ResetBringsBackTheName()
    {
        Assert.Equal(OpResult.OK, await ChangeName(From, "EG000001", Pass, "Other"));
        // Reset restores the sensor's starting state, so the name reads SENSOR1 again.
        Assert.Equal(OpResult.OK, await ResetDevice(From, "EG000001", Pass));
        Assert.Equal("SENSOR1", (await Find("EG000001")).Name);
    }

    [Fact]
    public async Task ActivationRegistersTheSensorOnceAndTurnsItsCloudOn()
    {
        const string url = "http://127.0.0.1:5080/";
        using var cloud = new CloudStub(url, "user", "cloudpass");
        Environment.SetEnvironmentVariable("MONITOR_APP_URL", url); // before MonitorAppRequests is first used

        Assert.Equal((true, MonitorAppRequests.Success), await MonitorAppRequests.CheckCredentials("user", "cloudpass"));
        Assert.Equal((false, "Username or password incorrect for Cloud service..."), await MonitorAppRequests.CheckCredentials("user", "wrong"));

        var (res, msg, id) = await MonitorAppRequests.Activate("user", "cloudpass", "Sensor1", "00:11:22:33:44:01", "EG000001");
        Assert.True(res && msg == MonitorAppRequests.Success && id.Length > 0);
        // Registering the same serial twice gives Exists with an empty id, and a wrong cloud
        // password gives Fail.
        Assert.Equal((false, MonitorAppRequests.Exists, ""), await MonitorAppRequests.Activate("user", "cloudpass", "Sensor1", "00:11:22:33:44:01", "EG000001"));
        Assert.Equal((false, MonitorAppRequests.Fail, ""), await MonitorAppRequests.Activate("user", "wrong", "Sensor2", "00:11:22:33:44:02", "EG000002"));

        Assert.Equal(OpResult.OK, await ActiveCloud(From, "EG000001", Pass, id));
        // After the id is sent, the search reports the cloud as "CE MonitorApp".
        Assert.Equal("CE MonitorApp", (await Find("EG000001")).Cloud);
    }
}
