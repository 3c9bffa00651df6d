// Stand-in for the environment sensors (a device, not rebuilt): it answers the UDP requests
// of src/EnviroReqests.cs on port 59999 as its requests and its parser define them.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Stubs;

public record Sensor
{
    public string Model { get; set; } = "EG-1";
    public string SerialNumber { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Dhcp { get; set; }
    public string IP { get; set; } = "";
    public string Netmask { get; set; } = "255.255.255.0";
    public string Gateway { get; set; } = "";
    public string Dns { get; set; } = "";
    public string MAC { get; set; } = "";
    public string SW { get; set; } = "1.0";
    public bool Cloud { get; set; }
    public string CloudId { get; set; } = "";
    public string CloudAddress { get; set; } = "";
    public bool RemConfOff { get; set; }
    public string[] DigIn { get; set; } = ["none", "none", "none", "none"];
    public bool Snmp { get; set; }
    public string PassHash { get; set; } = "";
}

public sealed class SensorStub : IDisposable
{
    public const int Port = 59999;
    public const string DefaultPassword = "admin";

    readonly UdpClient udp = new(new IPEndPoint(IPAddress.Broadcast, Port));
    readonly Sensor[] start;
    readonly Sensor[] sensors;

    // Sensor i gets serial number EG00000i; the odd ones use DHCP. Addresses are data only.
    public SensorStub(int count = 2)
    {
        start = Enumerable.Range(1, count).Select(i => new Sensor
        {
            SerialNumber = $"EG00000{i}",
            Name = $"Sensor{i}",
            Dhcp = i % 2 == 1,
            IP = $"192.168.1.{100 + i}",
            Gateway = "192.168.1.1",
            Dns = "192.168.1.1",
            MAC = $"00:11:22:33:44:{i:X2}",
            DigIn = i == 1 ? ["leak", "smoke", "door", "none"] : ["none", "none", "none", "none"],
            Snmp = i % 2 == 0,
            PassHash = Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(DefaultPassword))),
        }).ToArray();
        sensors = start.Select(e => e with { }).ToArray();
        _ = Serve();
    }

    async Task Serve()
    {
        while (true)
        {
            UdpReceiveResult request;
            try { request = await udp.ReceiveAsync(); }
            catch (Exception) { return; } // disposed
            foreach (var answer in Answer(Encoding.UTF8.GetString(request.Buffer)))
                await udp.SendAsync(Encoding.UTF8.GetBytes(answer), request.RemoteEndPoint);
        }
    }

    IEnumerable<string> Answer(string request)
    {
        var parts = request.Split(' ');
        if (parts[0] == "ENVIGUARDPI_ID")
            return sensors.Select(Describe);

        int i = parts.Length > 2 && parts[0].StartsWith("ENVIGUARDPI_")
            ? Array.FindIndex(sensors, e => e.SerialNumber.Equals(parts[1], StringComparison.OrdinalIgnoreCase))
            : -1;
        return i < 0 ? [] : [$"{Apply(i, parts[0]["ENVIGUARDPI_".Length..], parts[2], parts[3..])} {sensors[i].SerialNumber}"];
    }

    string Apply(int i, string command, string hash, string[] args)
    {
        var s = sensors[i];
        if (!hash.Equals(s.PassHash, StringComparison.OrdinalIgnoreCase))
            return "EGPI_BAD_PASS";
        if (s.RemConfOff)
            return "EGPI_FAILED";

        bool has(int n) => args.Length >= n && args.Take(n).All(e => e.Length > 0);
        switch (command)
        {
            case "RENAME" when has(1): s.Name = args[0]; break;
            case "SET_NETWORK" when has(1) && bool.TryParse(args[0], out var dhcp) && (dhcp || has(5)):
                s.Dhcp = dhcp;
                if (!dhcp)
                    (s.IP, s.Netmask, s.Gateway, s.Dns) = (args[1], args[2], args[3], args[4]);
                break;
            case "SET_DIGITAL_INPUTS" when has(4): s.DigIn = args[..4]; break;
            case "SNMP_ENABLE" when has(1) && bool.TryParse(args[0], out var snmp): s.Snmp = snmp; break;
            case "CHANGE_PASS" when has(1): s.PassHash = args[0]; break;
            case "CHECK_PASS": break;
            case "REM_CONF_OFF": s.RemConfOff = true; break;
            case "SET_CLOUD_ID" when has(2): (s.CloudId, s.CloudAddress, s.Cloud) = (args[0], args[1], true); break;
            case "RESET": sensors[i] = start[i] with { }; break;
            default: return "EGPI_FAILED";
        }
        return "EGPI_OK";
    }

    static string Describe(Sensor s) => "('EnviSensor', " + string.Join(", ", new[]
    {
        $"MODEL={s.Model}", $"SERIALNUMBER={s.SerialNumber}", $"NAME={s.Name}", $"DHCP={(s.Dhcp ? 1 : 0)}",
        $"IP={s.IP}", $"NETMASK={s.Netmask}", $"GATEWAY={s.Gateway}", $"DNS={s.Dns}", $"MAC={s.MAC}", $"SW={s.SW}",
        $"CLOUD={s.Cloud}", $"REMCONFOFF={s.RemConfOff}", $"DIGIN1={s.DigIn[0]}", $"DIGIN2={s.DigIn[1]}",
        $"DIGIN3={s.DigIn[2]}", $"DIGIN4={s.DigIn[3]}", $"SNMP={s.Snmp}",
    }.Select(e => $"'{e}'")) + ")";

    public void Dispose() => udp.Dispose();
}
