// Stand-in for the maker's cloud service (a sign-in and registration service, not rebuilt):
// it answers the HTTP requests of src/AppRequests.cs for one account given to it at start.
using System.Net;
using System.Text;
using System.Text.Json;

namespace Stubs;

public sealed class CloudStub : IDisposable
{
    record Request(string? UserName, string? Password, string? SerialNumber);

    readonly HttpListener listener = new();
    readonly string userName;
    readonly string password;
    readonly Dictionary<string, string> ids = []; // serial number -> id

    // url like http://127.0.0.1:5080/
    public CloudStub(string url, string userName, string password)
    {
        (this.userName, this.password) = (userName, password);
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Serve();
    }

    async Task Serve()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; } // stopped
            var req = await JsonSerializer.DeserializeAsync<Request>(ctx.Request.InputStream, JsonSerializerOptions.Web);
            string body = "";
            if (req?.UserName != userName || req.Password != password)
                ctx.Response.StatusCode = 401;
            else if (ctx.Request.Url?.AbsolutePath == "/api/sensors/activate" && req.SerialNumber is string sn)
                body = ids.ContainsKey(sn) ? "EXIST" : $"OK;{ids[sn] = Guid.NewGuid().ToString("N")}";
            else if (ctx.Request.Url?.AbsolutePath != "/api/sensors/auth")
                ctx.Response.StatusCode = 404;
            await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
            ctx.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
