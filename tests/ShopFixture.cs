/*
 * Starts the program in process with each outside service replaced by a local server, and gives
 * tests logged-in clients and direct database reads. The constructor starts the SQL Server, SMTP,
 * SMS and Kashier servers before building the factory, because their ports and base URLs go into
 * the program's configuration through UseSetting. AdminAsync, GuestAsync and CustomerAsync log in
 * over HTTP and wrap the returned token in a Bearer client. NewAddressAsync builds fresh reference
 * rows through the admin before adding the customer's address. Dispose stops everything in the
 * reverse order of starting and then deletes the temporary data directory.
 */
extern alias standins;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using standins::Stubs.Kashier;
using standins::Stubs.Sms;
using Stubs.Smtp;
using Stubs.SqlServer;

namespace api.Tests;

/// <summary>
/// The real program, started in-process against the stand-ins of stubs/ (SQL Server with fresh
/// databases from the schema and the sample data, SMTP, SMS Misr and Kashier); one per test class.
/// </summary>
public sealed class ShopFixture : IDisposable
{
    /// <summary>
    /// The password passed to the dashboard check in AdminAsync.
    /// </summary>
    public const string AdminPass = "Admin#2026";
    /// <summary>
    /// Computed once per process by walking up from the test binaries; schema and sample-data
    /// scripts are resolved against it.
    /// </summary>
    public static readonly string Root = FindRoot();

    private readonly WebApplicationFactory<Program> _factory;
    /// <summary>
    /// A unique temporary directory per fixture instance. It holds the sql, sms, kashier and images
    /// folders, so fixtures of different classes never share these files.
    /// </summary>
    private readonly string _data = Path.Combine(Path.GetTempPath(), "shop-tests-" + Guid.NewGuid().ToString("N"));

    public SqlServerStandIn Sql { get; }
    public SmtpStandIn Smtp { get; }
    public SmsStandIn Sms { get; }
    public KashierStandIn Kashier { get; }
    public string ImagesPath { get; }

    public ShopFixture()
    {
        // Each database is given its schema script followed by its sample-data script, in that
        // array order.
        var sql = new SqlServerOptions { DataDirectory = Path.Combine(_data, "sql"), Fresh = true };
        sql.DatabaseScripts["ShopApi"] = [Path.Combine(Root, "src/Data/Schema/AppDb.sql"), Path.Combine(Root, "stubs/SqlServer/SampleData/ShopApi.sql")];
        sql.DatabaseScripts["ShopErp"] = [Path.Combine(Root, "src/Data/Schema/ErpDb.sql"), Path.Combine(Root, "stubs/SqlServer/SampleData/ShopErp.sql")];
        Sql = new SqlServerStandIn(sql);
        Sql.Start();
        // The certificate that tests/run.sh made trusted before this process started.
        Smtp = new SmtpStandIn(Path.Combine(Root, ".data/smtp"));
        Smtp.Start();
        Sms = new SmsStandIn(Path.Combine(_data, "sms"));
        // The constructor cannot await, so the async starts are blocked on.
        Sms.StartAsync().GetAwaiter().GetResult();
        Kashier = new KashierStandIn(Path.Combine(_data, "kashier"));
        Kashier.StartAsync().GetAwaiter().GetResult();
        // CreateDirectory returns the directory, and its absolute path is handed to the program as
        // the image store.
        ImagesPath = Directory.CreateDirectory(Path.Combine(_data, "images")).FullName;

        // The factory only builds its host when the first client is created, so every server above
        // has to be running and have its port by then. Both Kashier URLs point at the same server,
        // so live and test mode reach it alike.
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b
            .UseEnvironment("Testing")
            .UseSetting("ConnectionStrings:DefaultConnection", ConnectionString("ShopApi"))
            .UseSetting("ConnectionStrings:OuterConnection", ConnectionString("ShopErp"))
            .UseSetting("MailSettings:Port", Smtp.Port.ToString())
            .UseSetting("SmsMisr:BaseUrl", Sms.BaseUrl)
            .UseSetting("Kashier:BaseUrl", Kashier.BaseUrl)
            .UseSetting("Kashier:TestBaseUrl", Kashier.BaseUrl)
            .UseSetting("Storage:ImagesStoragePath", ImagesPath));
    }

    /// <summary>
    /// The port comes from the running SQL server, so this is only valid after Sql.Start.
    /// </summary>
    public string ConnectionString(string database, string server = "127.0.0.1") =>
        $"Server={server},{Sql.Port};Database={database};User ID=sa;Password=StandIn#1;Encrypt=False";

    /// <summary>
    /// This client carries no Authorization header; tests use it for anonymous calls.
    /// </summary>
    public HttpClient CreateClient() => _factory.CreateClient();

    public HttpClient CreateClient(string token)
    {
        var client = _factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>A client of the program started with one setting changed, against the same stand-ins.</summary>
    public HttpClient CreateClient(string token, string setting, string value)
    {
        // WithWebHostBuilder yields a further factory whose host has the same configuration plus
        // this one override.
        var client = _factory.WithWebHostBuilder(b => b.UseSetting(setting, value)).CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public async Task<HttpClient> AdminAsync()
    {
        // The password goes in the query string, escaped so that characters reserved in URLs reach
        // the server unchanged; the reply's token becomes the admin's Bearer token.
        var reply = await CreateClient().GetFromJsonAsync<JsonElement>($"/api/dashboard/check-api-pass?apiPass={Uri.EscapeDataString(AdminPass)}");
        return CreateClient(reply.GetProperty("token").GetString()!);
    }

    public async Task<HttpClient> GuestAsync()
    {
        // The reply is parsed without checking its status, so a failed guest login surfaces as a
        // missing authToken property.
        var reply = await (await CreateClient().PostAsync("/api/auth/guest-login", null)).Content.ReadFromJsonAsync<JsonElement>();
        return CreateClient(reply.GetProperty("authToken").GetString()!);
    }

    /// <summary>Logs a customer in (the sample customer by default).</summary>
    public async Task<HttpClient> CustomerAsync(string email = "ahmed@example.com", string password = "Pass#123")
    {
        var reply = await CreateClient().PostAsJsonAsync("/api/auth/login", new { email, password });
        reply.EnsureSuccessStatusCode();
        var body = await reply.Content.ReadFromJsonAsync<JsonElement>();
        return CreateClient(body.GetProperty("authToken").GetString()!);
    }

    /// <summary>Posts a new row and returns the id the reply names.</summary>
    public static async Task<int> PostIdAsync(HttpClient client, string url, object body, string idName)
    {
        // The failure message carries the URL, the status code and the body.
        var reply = await client.PostAsJsonAsync(url, body);
        Assert.True(reply.IsSuccessStatusCode, $"{url}: {(int)reply.StatusCode} {await reply.Content.ReadAsStringAsync()}");
        return (await reply.Content.ReadFromJsonAsync<JsonElement>()).GetProperty(idName).GetInt32();
    }

    /// <summary>An address of the customer in a new country, state and city with this shipping price.</summary>
    public async Task<int> NewAddressAsync(HttpClient customer, decimal shipping, string fullName = "Ahmed Hassan")
    {
        // Each call posts a new country, state and city, so the returned ids are new and the
        // shipping price applies only to this address's city.
        var admin = await AdminAsync();
        var countryId = await PostIdAsync(admin, "/api/countries", new { countryName = "Egypt", countryCode = "EG" }, "countryId");
        var stateId = await PostIdAsync(admin, "/api/states", new { countryId, stateName = "Cairo", stateCode = "C" }, "stateId");
        var cityId = await PostIdAsync(admin, "/api/cities", new { stateId, cityName = "Nasr City" }, "cityId");
        (await admin.PutAsJsonAsync("/api/shipping-prices", new { cityId, price = shipping })).EnsureSuccessStatusCode();
        return await PostIdAsync(customer, "/api/address", new
        {
            countryId, stateId, cityId, fullName, phoneNumber = "01001234567", streetAddress = "5 Makram Ebeid St", isDefault = true,
        }, "addressId");
    }

    /// <summary>Runs T-SQL on one of the stand-in's databases, returning the first column of the first row.</summary>
    public async Task<object?> ScalarAsync(string database, string sql)
    {
        await using var connection = new SqlConnection(ConnectionString(database));
        await connection.OpenAsync();
        await using var command = new SqlCommand(sql, connection);
        var value = await command.ExecuteScalarAsync();
        // ExecuteScalarAsync returns null when there are no rows and DBNull when the value is SQL
        // NULL; both reach the caller as null.
        return value is DBNull ? null : value;
    }

    public void Dispose()
    {
        // The program is stopped first, so nothing still calls the servers while they shut down.
        _factory.Dispose();
        Kashier.DisposeAsync().AsTask().GetAwaiter().GetResult();
        Sms.DisposeAsync().AsTask().GetAwaiter().GetResult();
        Smtp.Dispose();
        Sql.Dispose();
        // An IOException while deleting leaves the directory behind instead of failing teardown.
        try { Directory.Delete(_data, true); } catch (IOException) { }
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Climbs parent directories until one holds BackEnd.slnx; if the file system root is
        // passed without finding it, Parent is null and the next check throws.
        while (!File.Exists(Path.Combine(dir!.FullName, "BackEnd.slnx")))
            dir = dir.Parent;
        return dir.FullName;
    }
}
