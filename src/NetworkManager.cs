/*
 * Reads the machine's network adapters and its DNS host entry. GetMacAddress formats the hardware
 * address of the first adapter of a given type. GetLocalIPs lists the IPv4 addresses resolved for
 * the host name. GetCurrentIPs builds NetworkIface records for the IPv4 addresses of wired and
 * Wi-Fi adapters, sorted by adapter name. No state is kept, so each call queries the system
 * afresh.
 */
using System.Data;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace EnviroGuardRadar
{
    static class NetworkManager
    {
        public static string GetMacAddress(NetworkInterfaceType type)
        {
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            if (nis == null || nis.Length < 1)
                return "";

            // Only the first adapter of the requested type is used; when none matches, the result
            // is an empty string.
            var ni = nis.FirstOrDefault(e => e.NetworkInterfaceType == type);
            if (ni == null)
                return "";

            var bytes = ni.GetPhysicalAddress().GetAddressBytes();

            string res = "";
            // Bytes become uppercase hex pairs joined by colons, e.g. 00 1A 2B 3C 4D 5E gives
            // "00:1A:2B:3C:4D:5E". An adapter with no address bytes yields "".
            for(int i = 0; i < bytes.Length; i++) 
            { 
                res += bytes[i].ToString("X2"); 
                if(i != bytes.Length - 1)
                    res += ":";
            }

            return res;
        }

        public static IList<string> GetLocalIPs()
        {
            // Addresses come from resolving the local host name, not from the adapter list, so the
            // result follows what DNS returns.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            List<string> ips = [];

            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    ips.Add(ip.ToString());
            }

            return ips;
        }

        public record NetworkIface(string Name, string IP, string Mask, int MaskDigits)
        {
            public override string ToString() => IP.Length > 0 ? $"{Name} ({IP} - {Mask}\\{MaskDigits})" : Name;

            /// <summary>
            /// Null when IP does not parse, for instance an empty string.
            /// </summary>
            public IPAddress? IPAddress => IPAddress.TryParse(IP, out var ipAdd) ? ipAdd : null;
        }

        static bool FilterAcceptedNetworkIfaces(NetworkInterface ni)
        {
            return ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                   ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet3Megabit ||
                   ni.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx ||
                   ni.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT ||
                   ni.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                   ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211;
        }


        public static IList<NetworkIface> GetCurrentIPs()
        {
            List<NetworkIface> interfaces = [];

            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var ni in nis)
            {
                // Loopback, tunnel and every other adapter type outside the filter are skipped.
                if (!FilterAcceptedNetworkIfaces(ni))
                    continue;

                var props = ni.GetIPProperties();

                foreach (UnicastIPAddressInformation ip in props.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork &&
                        !ip.Address.IsIPv6LinkLocal &&
                        !ip.Address.IsIPv6Multicast &&
                        !ip.Address.IsIPv6SiteLocal &&
                        !ip.Address.IsIPv6Teredo)
                    {
                        // An adapter with several IPv4 addresses gives one record per address, and
                        // the stable sort keeps their order within that adapter.
                        interfaces.Add(new NetworkIface(ni.Name,
                                                        ip.Address.ToString(),
                                                        ip.IPv4Mask.ToString(),
                                                        ip.PrefixLength));
                    }
                }
            }

            return interfaces.OrderBy(e => e.Name).ToList();
        }
    }
}
