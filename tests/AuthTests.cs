/*
 * Exercises the shop API's sign-in flows over HTTP through the shared ShopFixture: guest tokens,
 * registration and verification by email or phone, login and the merge of a guest's cart, password
 * reset, the profile, customer-class pricing and the SMS settings. Verification and reset codes
 * are never returned by the API, so each test reads them from the fixture's captured SMTP or SMS
 * messages and extracts them with Code. All tests share one fixture and its data, so each uses new
 * emails or phones, and a test that changes a setting puts it back in a finally block.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace api.Tests;

/// <summary>
/// As an xUnit class fixture, one ShopFixture instance and its server, data and message lists serve
/// every test in this class. No test may rely on another having run first.
/// </summary>
public class AuthTests(ShopFixture shop) : IClassFixture<ShopFixture>
{
    [Fact]
    public async Task GuestLogin_GivesATokenThatTheGuestOrCustomerPolicyAccepts()
    {
        var client = shop.CreateClient();
        var login = await client.PostAsync("/api/auth/guest-login", null);
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        // The token comes from the authToken property of the JSON reply. The same client then
        // proves it is needed: refused without it, accepted with it.
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("authToken").GetString();

        // A wishlist is a GuestOrCustomer endpoint: without the token it is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/wishlists")).StatusCode);
        // Setting the default header makes every later request from this client carry the bearer
        // token.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/wishlists")).StatusCode);
    }

    [Fact]
    public async Task RegisterByEmail_MailsACode_ThatVerifiesTheAccount()
    {
        // Each test that registers an account first posts the settings seed as the admin.
        await (await shop.AdminAsync()).PostAsync("/api/settings/seed", null);
        var api = shop.CreateClient();
        var email = NewEmail();

        var register = await api.PostAsJsonAsync("/api/auth/register", new { name = "Mona", email, password = "Old#1" });
        // A status of 0 in the body marks an accepted registration. The same email a second time,
        // once verified, gives 1 below instead of an HTTP error.
        Assert.Equal(0, (await Json(register)).GetProperty("status").GetInt32());
        // Last with To.Contains(email) picks this test's newest mail out of a list that every test
        // fills. The address is new, so no other test's mail can match.
        var mail = shop.Smtp.Messages.Last(m => m.To.Contains(email));
        Assert.Equal("info@demoshop.example", mail.From);
        Assert.Equal("info@demoshop.example", mail.User);
        var first = Code(mail.Body);

        Assert.Equal(HttpStatusCode.OK, (await api.PostAsJsonAsync("/api/auth/send-verification", new { email })).StatusCode);
        var second = Code(shop.Smtp.Messages.Last(m => m.To.Contains(email)).Body);
        // The new code replaces the first one.
        if (first != second)
            Assert.Equal(HttpStatusCode.NotFound, (await Verify(api, new { email, verificationCode = first })).StatusCode);
        // A four-digit value can never equal a six-digit code, so this is refused whatever code
        // was sent.
        Assert.Equal(HttpStatusCode.NotFound, (await Verify(api, new { email, verificationCode = "0000" })).StatusCode);

        var verified = await Verify(api, new { email, verificationCode = second });
        Assert.Equal(HttpStatusCode.OK, verified.StatusCode);
        Assert.True((await Json(verified)).GetProperty("isEmailVerified").GetBoolean());

        var again = await api.PostAsJsonAsync("/api/auth/register", new { name = "Mona", email, password = "Other#1" });
        Assert.Equal(1, (await Json(again)).GetProperty("status").GetInt32());
    }

    [Fact]
    public async Task RegisterByPhone_WithSmsOn_SendsTheCodeBySms()
    {
        var admin = await shop.AdminAsync();
        var api = shop.CreateClient();
        var phone = NewPhone();
        await SetSmsAsync(admin, true);
        try
        {
            // The number is sent with a +2 prefix. The SMS is then matched, and the account
            // verified and read back, by the bare number. The API is therefore expected to store
            // it without that prefix.
            var register = await api.PostAsJsonAsync("/api/auth/register", new { name = "Omar", phoneNumber = "+2" + phone, password = "Pass#1" });
            Assert.Equal(0, (await Json(register)).GetProperty("status").GetInt32());
            var sms = shop.Sms.Messages.Last(m => m.Mobile == phone);
            // The sender is the senderId set by SetSmsAsync, so the ampersand and plus must arrive
            // unchanged.
            Assert.Equal("Shop & Co+1", sms.Sender);
            // The email of a verified account can't be taken by a new phone.
            var taken = await api.PostAsJsonAsync("/api/auth/register", new { name = "Twin", email = "ahmed@example.com", phoneNumber = NewPhone(), password = "Pass#1" });
            Assert.Equal(1, (await Json(taken)).GetProperty("status").GetInt32());

            var verified = await Verify(api, new { phoneNumber = phone, verificationCode = Code(sms.Text) });
            Assert.Equal(HttpStatusCode.OK, verified.StatusCode);
            Assert.Equal(phone, (await Json(verified)).GetProperty("phoneNumber").GetString());
        }
        finally { await SetSmsAsync(admin, false); }

        // With SMS off a phone gets no code.
        var off = await api.PostAsJsonAsync("/api/auth/send-verification", new { phoneNumber = phone });
        // After the finally block turns SMS off, sending a code to a phone answers 500 rather than
        // a client error.
        Assert.Equal(HttpStatusCode.InternalServerError, off.StatusCode);
    }

    [Fact]
    public async Task Login_ByEmailAndByPhone_RefusesAWrongPasswordAndAnUnverifiedAccount()
    {
        var api = shop.CreateClient();
        var byEmail = await api.PostAsJsonAsync("/api/auth/login", new { email = "ahmed@example.com", password = "Pass#123" });
        Assert.Equal(HttpStatusCode.OK, byEmail.StatusCode);
        var user = (await Json(byEmail)).GetProperty("user");
        // The seeded account has clientId 1. The reply must not carry a password property.
        Assert.Equal(1, user.GetProperty("clientId").GetInt32());
        Assert.False(user.TryGetProperty("password", out _));
        // The same seeded account logs in by its phone written with the +20 country prefix.
        var byPhone = await api.PostAsJsonAsync("/api/auth/login", new { phoneNumber = "+201001234567", password = "Pass#123" });
        Assert.Equal(HttpStatusCode.OK, byPhone.StatusCode);

        var wrong = await api.PostAsJsonAsync("/api/auth/login", new { email = "ahmed@example.com", password = "Wrong#123" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);

        await (await shop.AdminAsync()).PostAsync("/api/settings/seed", null);
        var email = NewEmail();
        await api.PostAsJsonAsync("/api/auth/register", new { name = "Nour", email, password = "Pass#1" });
        var unverified = await api.PostAsJsonAsync("/api/auth/login", new { email, password = "Pass#1" });
        // An account that was registered but never verified is refused with the same 401 as a
        // wrong password.
        Assert.Equal(HttpStatusCode.Unauthorized, unverified.StatusCode);
    }

    [Fact]
    public async Task Login_WithAGuestToken_MergesTheGuestCartAndWishlist()
    {
        var email = await NewCustomerAsync();
        var own = await shop.CustomerAsync(email, "Pass#1");
        // The customer holds 1 of unit 1003 and the guest adds 2 of the same unit. After the merge
        // the single line must show 1 + 2 = 3.
        Assert.Equal(HttpStatusCode.OK, (await own.PostAsJsonAsync("/api/carts", new { unitId = 1003, quantity = 1 })).StatusCode);
        var guest = await shop.GuestAsync();
        Assert.Equal(HttpStatusCode.OK, (await guest.PostAsJsonAsync("/api/carts", new { unitId = 1003, quantity = 2 })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await guest.PostAsJsonAsync("/api/wishlists", new { unitId = 1008 })).StatusCode);

        // Login is posted from the guest's client, not a new one, so the request comes from the
        // guest whose cart and wishlist are merged.
        var login = await guest.PostAsJsonAsync("/api/auth/login", new { email, password = "Pass#1" });
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        var customer = shop.CreateClient((await Json(login)).GetProperty("authToken").GetString()!);

        // The guest's line joins the customer's line of the same unit (sum_item_in_cart).
        var line = Assert.Single((await customer.GetFromJsonAsync<JsonElement>("/api/carts")).GetProperty("carts").EnumerateArray());
        Assert.Equal(1003, line.GetProperty("unitId").GetInt32());
        Assert.Equal(3m, line.GetProperty("quantity").GetDecimal());
        var wish = Assert.Single((await customer.GetFromJsonAsync<JsonElement>("/api/wishlists")).EnumerateArray());
        Assert.Equal(1008, wish.GetProperty("unitId").GetInt32());
        // Nothing is left under the guest.
        Assert.Empty((await guest.GetFromJsonAsync<JsonElement>("/api/carts")).GetProperty("carts").EnumerateArray());
        Assert.Empty((await guest.GetFromJsonAsync<JsonElement>("/api/wishlists")).EnumerateArray());
    }

    [Fact]
    public async Task ForgetPassword_MailsACode_ThatResetsThePassword()
    {
        var email = await NewCustomerAsync();
        var api = shop.CreateClient();
        // An unknown email gets 404, as does a wrong code at reset.
        Assert.Equal(HttpStatusCode.NotFound, (await api.PostAsJsonAsync("/api/auth/forget-password", new { email = "nobody@example.com" })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await api.PostAsJsonAsync("/api/auth/forget-password", new { email })).StatusCode);
        var code = Code(shop.Smtp.Messages.Last(m => m.To.Contains(email)).Body);
        var wrong = await api.PostAsJsonAsync("/api/auth/reset-password", new { email, newPassword = "New#1", verificationCode = "000000" });
        Assert.Equal(HttpStatusCode.NotFound, wrong.StatusCode);
        var reset = await api.PostAsJsonAsync("/api/auth/reset-password", new { email, newPassword = "New#1", verificationCode = code });
        Assert.Equal(HttpStatusCode.OK, reset.StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await api.PostAsJsonAsync("/api/auth/login", new { email, password = "New#1" })).StatusCode);
        // After the reset the old password Pass#1 no longer works.
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.PostAsJsonAsync("/api/auth/login", new { email, password = "Pass#1" })).StatusCode);
    }

    [Fact]
    public async Task Profile_ACustomerSeesTheirOwnRecord()
    {
        var customer = await shop.CustomerAsync();
        // A customer's own id from the token wins over the id in the route.
        var profile = await customer.GetAsync("/api/clients/999");
        Assert.Equal(HttpStatusCode.OK, profile.StatusCode);
        var body = await Json(profile);
        Assert.Equal("ahmed@example.com", body.GetProperty("email").GetString());
        Assert.Equal(5001, body.GetProperty("accId").GetInt32());
        // Without a token the profile answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await shop.CreateClient().GetAsync("/api/clients/1")).StatusCode);
    }

    [Fact]
    public async Task Catalogue_WithACustomerToken_PricesByTheCustomersClass()
    {
        // A new customer takes the default_price_class setting: class 3 prices with out_price3.
        var admin = await shop.AdminAsync();
        await admin.PostAsync("/api/settings/seed", null);
        (await admin.PutAsJsonAsync("/api/settings/default_price_class", new { settingValue = "3" })).EnsureSuccessStatusCode();
        string email;
        try { email = await NewCustomerAsync(); }
        finally { await admin.PutAsJsonAsync("/api/settings/default_price_class", new { settingValue = "1" }); }
        var customer = await shop.CustomerAsync(email, "Pass#1");

        var list = await customer.PostAsJsonAsync("/api/items?pageSize=50", new { });
        Assert.Equal(HttpStatusCode.OK, list.StatusCode);
        var juice = (await Json(list)).GetProperty("items").EnumerateArray().First(i => i.GetProperty("unitId").GetInt32() == 1003);
        // The class-3 customer is shown 31.50 for unit 1003 both in the list and in the detail.
        // Without a token the same unit shows 35.
        Assert.Equal(31.50m, juice.GetProperty("price").GetDecimal());

        var detail = await customer.GetAsync("/api/items/1003");
        Assert.Equal(HttpStatusCode.OK, detail.StatusCode);
        Assert.Equal(31.50m, (await Json(detail)).GetProperty("price").GetDecimal());

        var anonymous = await shop.CreateClient().GetFromJsonAsync<JsonElement>("/api/items/1003");
        Assert.Equal(35m, anonymous.GetProperty("price").GetDecimal());
    }

    [Fact]
    public async Task SmsSettings_TheAdminChangesThem()
    {
        var admin = await shop.AdminAsync();
        var put = await admin.PutAsJsonAsync("/api/sms-settings", new { username = "u2", password = "p2", senderId = "S2", useSmsVerification = false });
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);
        // Reading the SMS settings without a token is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await shop.CreateClient().GetAsync("/api/sms-settings")).StatusCode);
        var read = await admin.GetFromJsonAsync<JsonElement>("/api/sms-settings");
        Assert.Equal("u2", read.GetProperty("username").GetString());
        Assert.Equal("S2", read.GetProperty("senderId").GetString());

        var customer = await shop.CustomerAsync();
        var refused = await customer.PutAsJsonAsync("/api/sms-settings", new { username = "x", password = "x", senderId = "x", useSmsVerification = true });
        // A customer token gets 401 here, not 403.
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    private static string NewEmail() => $"user-{Guid.NewGuid().ToString("N")[..10]}@example.com";
    /// <summary>
    /// Gives an 11-digit number such as 01091234567. Next's upper bound is exclusive, so the suffix
    /// always has seven digits.
    /// </summary>
    private static string NewPhone() => "0109" + Random.Shared.Next(1000000, 9999999);
    /// <summary>
    /// Takes the first run of six digits. If none is present, Match.Value is empty and the later
    /// verify call fails its status check.
    /// </summary>
    private static string Code(string text) => Regex.Match(text, @"\d{6}").Value;
    private static async Task<JsonElement> Json(HttpResponseMessage reply) => await reply.Content.ReadFromJsonAsync<JsonElement>();
    private static Task<HttpResponseMessage> Verify(HttpClient api, object body) => api.PostAsJsonAsync("/api/auth/verify-account", body);

    /// <summary>
    /// All four settings are sent on each call, so turning SMS on or off also resets the username,
    /// password and sender.
    /// </summary>
    private static Task SetSmsAsync(HttpClient admin, bool on) =>
        admin.PutAsJsonAsync("/api/sms-settings", new { username = "shop", password = "secret", senderId = "Shop & Co+1", useSmsVerification = on });

    /// <summary>Registers and verifies a new customer by email, with password Pass#1.</summary>
    private async Task<string> NewCustomerAsync()
    {
        // Seeds the settings, then registers and verifies by email. EnsureSuccessStatusCode throws
        // on any failed step, so a setup failure fails the calling test at its source.
        await (await shop.AdminAsync()).PostAsync("/api/settings/seed", null);
        var api = shop.CreateClient();
        var email = NewEmail();
        (await api.PostAsJsonAsync("/api/auth/register", new { name = "Sara", email, password = "Pass#1" })).EnsureSuccessStatusCode();
        var code = Code(shop.Smtp.Messages.Last(m => m.To.Contains(email)).Body);
        (await Verify(api, new { email, verificationCode = code })).EnsureSuccessStatusCode();
        return email;
    }
}
