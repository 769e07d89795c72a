using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace api.Tests;

[CollectionDefinition(Name)]
public class ShopCollection : ICollectionFixture<ShopFixture>
{
    public const string Name = "shop";
}

/// <summary>
/// The real program, started in-process against the stand-ins of stubs/.
/// </summary>
public sealed class ShopFixture : IDisposable
{
    private readonly WebApplicationFactory<Program> _factory;

    public ShopFixture()
    {
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseEnvironment("Testing"));
    }

    public HttpClient CreateClient() => _factory.CreateClient();

    public void Dispose() => _factory.Dispose();
}
