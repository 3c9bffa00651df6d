/*
 * Talks to devices by UDP broadcast on a fixed port. GetEnviroDevices broadcasts a discovery
 * message and turns each reply into a SensorItemVM through ParseResponse and SetProp. Each command
 * method formats a space-separated request, sends it through SendRequest, and maps the first reply
 * whose UID matches into an OpResult. Every call opens its own UdpClient and starts its receive
 * loop before sending. It stops listening when its timeout token fires, and only the constant
 * Props table is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace EnviroGuardRadar;

public static class EnviroReqests
{
	/// <summary>
	/// NA means no matching or parsable reply arrived; FAILED means a two-token reply whose status
	/// is neither success nor bad password.
	/// </summary>
	public enum OpResult
    {
        NA = 0,
		OK,
		FAILED,
        BAD_PASS
    }

    private class OpResultData
    {
		public OpResult Result { get; set; }
		public string UID { get; set; } = "";
    }

    /// <summary>
    /// Needs exactly two space-separated tokens, status then UID: "EGPI_BAD_PASS A1B2" gives
    /// BAD_PASS with UID "A1B2", while blank text or any other token count gives NA with an empty
    /// UID.
    /// </summary>
    private static OpResultData ToResult(this string str) => 
        string.IsNullOrWhiteSpace(str) 
            ? new OpResultData() 
            : (str.Split(" ") is string[] arr 
                && arr.Length == 2) 
					? new OpResultData {
						Result = arr[0] switch
						{
							"EGPI_OK" => OpResult.OK,
							"EGPI_BAD_PASS" => OpResult.BAD_PASS,
                       
							 _ => OpResult.FAILED
						 },
						
						UID = arr[1]
					}
					: new OpResultData();

    private const int PORT = 59999;

    /// <summary>
    /// Seconds the discovery listener runs before returning whatever devices it has gathered.
    /// </summary>
    public const int ResponseTimeout = 10;

    public static async Task<IEnumerable<SensorItemVM>> GetEnviroDevices(IPAddress? fromIpAddr) {

        List<SensorItemVM> results;

        var udpClient = new UdpClient
        {
            EnableBroadcast = true
        };

		try {

            // Tries PORT first and moves up one port each time binding fails with AccessDenied;
            // any other socket error leaves the method as an exception.
            var bound = false;
            int port = PORT;
            while (!bound)
            {
                try
                {
                    udpClient.Client.Bind(new IPEndPoint(fromIpAddr ?? IPAddress.Any, port));
                    bound = true;
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AccessDenied)
                {
                    port++;
                }
            }

            // One token bounds both the receive loop and the wait below, so when it fires the
            // pending ReceiveAsync throws and listening ends.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(ResponseTimeout));
			
			results = new List<SensorItemVM>();

			var ct = cts.Token;
			// The receiver runs before the broadcast is sent so replies arriving right after the
			// send are already being read.
			var task = Task.Run(async () =>
			{
				while (true)
				{
					try
					{
						var result = await udpClient.ReceiveAsync(ct);
						if (result.RemoteEndPoint is not IPEndPoint endpoint) {
							continue;
						}
						var content = Encoding.UTF8.GetString(result.Buffer);
						
						if (string.IsNullOrWhiteSpace(content))
						{
							continue;
						}
					
						// After this, ParseResponse and SetProp see only uppercase keys and
						// values, which is why they compare against "TRUE".
						content = content.ToUpper();
						SensorItemVM? dev = null;
	                    
						// Only replies starting with this marker are parsed; all other traffic on
						// the port is skipped.
						if (content.StartsWith("('ENVISENSOR"))
						{						
							dev = ParseResponse(content);
						}
					
						if (dev == null) {
							continue;
						}

						results.Add(dev);
					}
					catch (OperationCanceledException)
					{
						break; // Cancelled
					}
					catch (Exception)
					{
						// Any other receive error ends listening quietly, and the devices found so
						// far are still returned.
						break;
					}
				}
			}, ct);
        
	        var discoveryMessage = "ENVIGUARDPI_ID";
			var bytes = Encoding.UTF8.GetBytes(discoveryMessage);
			await udpClient.SendAsync(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, PORT));

			// Wait for responses (with timeout)
			try {
				// Cancellation at the timeout is the normal way this wait ends, so the exception
				// is swallowed and the gathered results returned.
				await task.WaitAsync(ct);
			}
			catch (OperationCanceledException)
			{
				
			}
            
			udpClient.Client.Dispose();
			udpClient.Close();
			return results;
			
		} finally
		{
			udpClient?.Dispose();
		}
	}

	public static async Task<OpResult> ChangeNetworkSettings(IPAddress? fromIpAddr, string uid, string pass, bool dhcp, string ip, string netmask, string gateway, string dns) {
	
		string request = $"ENVIGUARDPI_SET_NETWORK {uid} {pass} {dhcp} {ip} {netmask} {gateway} {dns}";
		// Each command method follows this pattern: parse every collected reply, take the first
		// whose UID equals uid, and return NA when none arrived before the timeout.
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}
	
	public static async Task<OpResult> ChangeName(IPAddress? fromIpAddr, string uid, string pass, string name) {
	
		string request = $"ENVIGUARDPI_RENAME {uid} {pass} {name}";
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}
	
	public static async Task<OpResult> ActiveCloud(IPAddress? fromIpAddr, string uid, string pass, string id) {
		string cloudAddr = "https://cloud-service.example/api";
		string request = $"ENVIGUARDPI_SET_CLOUD_ID {uid} {pass} {id} {cloudAddr}";
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}

	public static async Task<OpResult> SetDigitalInputModes(IPAddress? fromIpAddr, string uid, string pass, string input1, string input2, string input3, string input4) {
	
		string request = $"ENVIGUARDPI_SET_DIGITAL_INPUTS {uid} {pass} {input1} {input2} {input3} {input4}";
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}
	
	public static async Task<OpResult> ResetDevice(IPAddress? fromIpAddr, string uid, string pass) {
	
		string request = $"ENVIGUARDPI_RESET {uid} {pass}";
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}
	
	public static async Task<OpResult> ChangePasswordDevice(IPAddress? fromIpAddr, string uid, string pass, string newpass) {
	
		string request = $"ENVIGUARDPI_CHANGE_PASS {uid} {pass} {newpass}";
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}
	
	public static async Task<OpResult> CheckPasswordDevice(IPAddress? fromIpAddr, string uid, string pass) {
	
		string request = $"ENVIGUARDPI_CHECK_PASS {uid} {pass}";
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}
	
	public static async Task<OpResult> TurnOffRemoteConfig(IPAddress? fromIpAddr, string uid, string pass) {
	
		string request = $"ENVIGUARDPI_REM_CONF_OFF {uid} {pass}";
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}
	
	public static async Task<OpResult> SNMP_Change(IPAddress? fromIpAddr, string uid, string pass, bool enabled) {
	
		// The flag travels as the literal text True or False.
		string request = $"ENVIGUARDPI_SNMP_ENABLE {uid} {pass} {(enabled ? "True" : "False")}";
		return (await SendRequest(fromIpAddr, request, uid))
			.Select(e => e.ToResult())
			.FirstOrDefault(e => e.UID == uid)?.Result ?? OpResult.NA;
	}
	
	/// <summary>
	/// Collects every reply starting with EGPI for up to 20 seconds, stopping early once one
	/// contains uid. Unlike discovery it binds PORT directly with no fallback, so a refused bind
	/// throws to the caller.
	/// </summary>
	private static async Task<IEnumerable<string>> SendRequest(IPAddress? fromIpAddr, string request, string? uid = null) {
	
        var udpClient = new UdpClient
        {
            EnableBroadcast = true
        };

		try {

            udpClient.Client.Bind(new IPEndPoint(fromIpAddr ?? IPAddress.Any, PORT));
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
			
			var responses = new List<string>();

			var ct = cts.Token;
			var task = Task.Run(async () =>
			{
				while (true)
				{
					try
					{
						var result = await udpClient.ReceiveAsync(ct);
						if (result.RemoteEndPoint is not IPEndPoint endpoint) {
							continue;
						}
						var content = Encoding.UTF8.GetString(result.Buffer);
						
						if (string.IsNullOrWhiteSpace(content))
						{
							continue;
						}
					
						content = content.ToUpper();
						
						if (content.StartsWith("EGPI")) {
							responses.Add(content);

							// Contains matches uid anywhere in the uppercased reply; replies for
							// other devices that came earlier stay in the list and are filtered
							// out by the caller.
							if (uid != null && content.Contains(uid)) //break out when correct uid discovered
								break;
						}
					}
					catch (OperationCanceledException)
					{
						break; // Cancelled
					}
					catch (Exception)
					{
						break;
					}
				}
			}, ct);
        
	        
			var bytes = Encoding.UTF8.GetBytes(request);
			await udpClient.SendAsync(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, PORT));

			// Wait for responses (with timeout)
			try {
				await task.WaitAsync(ct);
			}
			catch (OperationCanceledException)
			{
				
			}
            
			udpClient.Client.Dispose();
			udpClient.Close();
			return responses;
			
		} finally
		{
			udpClient?.Dispose();
		}
	
	}
	
	/// <summary>
	/// Order matters: SetProp recognises each key by its index in this array, so inserting or
	/// reordering entries changes which property a value is written to.
	/// </summary>
	static readonly string[] Props = [
		"MODEL", "SERIALNUMBER", "NAME", 
		"DHCP", "IP", "NETMASK", "GATEWAY", "DNS", 
		"MAC", "SW", "CLOUD", "REMCONFOFF", 
		"DIGIN1", "DIGIN2", "DIGIN3", "DIGIN4", "SNMP"
	];

    /// <summary>
    /// Expects text like ('ENVISENSOR', 'MODEL=X1', 'NAME=LAB'). The outer parentheses and every
    /// quote are removed, then commas split it into trimmed KEY=VALUE pairs. For each key in Props
    /// the first pair starting with it wins, and absent keys leave the item's defaults.
    /// </summary>
    private static SensorItemVM? ParseResponse(string content)
    {

		if (string.IsNullOrWhiteSpace(content)) { 
			return null;
		}
		
		var pairs = content.Trim('(', ')')
			.Replace("'", string.Empty)
			.Split(',').Select(e => e.Trim()).ToArray();
					
		SensorItemVM item = new();

		foreach (var prop in Props)
		{
			foreach (var str in pairs)
			{
				if (str.StartsWith(prop)) {
					// Splitting at the first '=' only lets a value contain '=' itself; a pair
					// without '=' gives an empty value.
					SetProp(item, prop, str.Split('=', 2).ElementAtOrDefault(1) ?? "");
					break;
				}
			}
		}
						
		return item;
	}
	
	private static void SetProp(SensorItemVM item, string prop, string value) {
	
		// Checks both bounds and name, so a prop not at the tested index falls through to the next
		// branch and an unknown prop sets nothing.
		bool isProperyOnIdx(int idx, string propName) => Props.Length > idx && Props[idx] == propName;
	
		if (isProperyOnIdx(0, prop)) {
			item.Model = value;
			
		} else if (isProperyOnIdx(1, prop)) {
			item.SerialNum = value;
			
		} else if (isProperyOnIdx(2, prop)) {
			item.Name = value;
			
		} else if (isProperyOnIdx(3, prop)) {
			// Only the exact value "1" counts as enabled; anything else, blank included, shows No.
			item.DHCP = value == "1" ? "Yes" : "No";
			item.DhcpEnabled = value == "1";
			
		} else if (isProperyOnIdx(4, prop)) {
			item.IP = value;
		} else if (isProperyOnIdx(5, prop)) {
			item.Netmask = value;
			
		} else if (isProperyOnIdx(6, prop)) {
			item.Gateway = value;
			
		} else if (isProperyOnIdx(7, prop)) {
			item.Dns = value;
			
		} else if (isProperyOnIdx(8, prop)) {
			item.MAC = value;
			
		} else if (isProperyOnIdx(9, prop)) {
			item.SW = value;
			
		} else if (isProperyOnIdx(10, prop)) {
			// Compared with uppercase TRUE because the whole reply was uppercased before parsing;
			// any other value gives None.
			item.Cloud = value == "TRUE" ? "CE MonitorApp" : "None";
			
		} else if (isProperyOnIdx(11, prop)) {
			item.RemConfOff = value == "TRUE" ? "Disabled" : "Enabled";
			
		} else if (isProperyOnIdx(12, prop)) {
			item.DigIn1 = Tools.Convert(value);
			
		} else if (isProperyOnIdx(13, prop)) {
			item.DigIn2 = Tools.Convert(value);
			
		} else if (isProperyOnIdx(14, prop)) {
			item.DigIn3 = Tools.Convert(value);
			
		} else if(isProperyOnIdx(15, prop)) {
			item.DigIn4 = Tools.Convert(value);
			
		} else if(isProperyOnIdx(16, prop)) {
			// As with Cloud, only the uppercased "TRUE" enables SNMP.
			item.SnmpEnabled = value == "TRUE";
		}
	}
}
