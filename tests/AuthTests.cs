using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace api.Tests;

public class AuthTests(ShopFixture shop) : IClassFixture<ShopFixture>
{
    [Fact]
    public async Task GuestLogin_GivesATokenThatTheGuestOrCustomerPolicyAccepts()
    {
        var client = shop.CreateClient();
        var login = await client.PostAsync("/api/auth/guest-login", null);
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("authToken").GetString();

        // A wishlist is a GuestOrCustomer endpoint: without the token it is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/wishlists")).StatusCode);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/wishlists")).StatusCode);
    }
}
