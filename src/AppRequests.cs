/*
 * Calls a remote monitoring service over one shared HttpClient whose base address comes from the
 * MONITOR_APP_URL environment variable, with a fixed fallback. The static constructor adds the API
 * key header once, so every request carries it. CheckCredentials posts a login and Activate posts
 * a device registration. Both return tuples instead of throwing, using the Success, Exists and
 * Fail strings as status markers.
 */
using System.Net.Http;
using System.Net.Http.Json;

namespace EnviroGuardRadar
{
    public static class MonitorAppRequests
    {
        private static readonly HttpClient httpClient = new() { BaseAddress = new Uri(Environment.GetEnvironmentVariable("MONITOR_APP_URL") ?? "https://monitor-app.example") };
        private const string apiKey = "YOUR_API_KEY";
        /// <summary>
        /// Status markers returned in the message slot; Success also prefixes the body of a
        /// successful activation reply.
        /// </summary>
        public static readonly string Success = "OK";
        public static readonly string Exists = "EXIST";
        public static readonly string Fail = "FAIL";

        static MonitorAppRequests()
        {
            httpClient.DefaultRequestHeaders.Add("X-API-Key", apiKey);
        }

        public static async Task<(bool, string)> CheckCredentials(string username, string password)
        {
            try
            {
                Credentials cr = new() { UserName = username, Password = password };
                var response  = await httpClient.PostAsJsonAsync<Credentials>(@"api/sensors/auth", cr);

                // Any 2xx status counts as valid credentials, and the response body is never read.
                if (response != null && response.IsSuccessStatusCode)
                    return (true, Success);
                return (false, "Username or password incorrect for Cloud service...");
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }
        public static async Task<(bool res, string msg, string uin)> Activate(string username, string password, string name, string mac, string sn)
        {
            try
            {
                Registration request = new()
                {
                    UserName = username,
                    Password = password,
                    Name = name,
                    MAC = mac,
                    SerialNumber = sn,
                };
                var response = await httpClient.PostAsJsonAsync<Registration>(@"api/sensors/activate", request);

                if (response != null && response.IsSuccessStatusCode)
                {
                    var uin = await response.Content.ReadAsStringAsync();
                    // A reply such as "OK;12345" yields uin "12345". Replace drops every "OK;" in
                    // the body. Any other successful body is reported as Exists with an empty uin.
                    if(uin.StartsWith(Success))
                        return (true, Success, uin.Replace(Success + ";", ""));
                    else
                        return (false, Exists, "");
                }
                
                return (false, Fail, "");
            }
            catch (Exception ex)
            {
                return (false, ex.Message, "");
            }
        }
    }
}
