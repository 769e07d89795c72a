/*
 * Drives the shop's payment endpoints end to end through the in-process program. It covers the
 * admin's payment settings, the listed methods and banks, which online methods are allowed, the
 * assignment of methods to banks, and the online pay flow with its signed webhook. xUnit gives all
 * tests in this class one ShopFixture, so they share its databases; each test therefore first sets
 * the options it relies on through SetOptionsAsync or ReadyToPayAsync. The pay test finds the
 * session the fixture's Kashier server recorded for the order and signs a webhook with
 * KashierStandIn.Sign. Stored state is read straight from the ShopApi database through
 * ScalarAsync.
 */
extern alias standins;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using standins::Stubs.Kashier;

namespace api.Tests;

public class PaymentTests(ShopFixture shop) : IClassFixture<ShopFixture>
{
    /// <summary>
    /// Saved as the test API key, compared with the key the Kashier session received, and used to
    /// sign webhooks; the signature only validates while the program holds this same key with
    /// isLive false.
    /// </summary>
    private const string TestApiKey = "test-api-key";
    /// <summary>
    /// The order matters: the methods test compares it as a sequence with the codes the server
    /// lists.
    /// </summary>
    private static readonly string[] AllMethods = ["card", "bank_installments", "wallet", "fawry"];

    [Fact]
    public async Task PaymentSettings_KeysAreStoredEncryptedAndReadBackInPlain()
    {
        var admin = await shop.AdminAsync();
        // All five key fields are sent with isLive false; the GET below must return every one of
        // them in plain.
        var put = await admin.PutAsJsonAsync("/api/payment-settings", new
        {
            merchantId = "MID-1", apiKey = "live-api", secretKey = "live-secret",
            testApiKey = TestApiKey, testSecretKey = "test-secret", isLive = false,
        });
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);

        // The raw column must be present, must differ from the value sent, and must decrypt back
        // to it through the program's own helper, so the column holds ciphertext that the helper
        // round-trips.
        var stored = (string?)await shop.ScalarAsync("ShopApi", "SELECT TOP 1 api_key FROM api2_payment_settings");
        Assert.NotNull(stored);
        Assert.NotEqual("live-api", stored);
        Assert.Equal("live-api", api.Helpers.PaymentSettingsEncryptionHelper.Decrypt(stored));

        var got = await admin.GetFromJsonAsync<JsonElement>("/api/payment-settings");
        Assert.Equal("MID-1", got.GetProperty("merchantId").GetString());
        Assert.Equal("live-api", got.GetProperty("apiKey").GetString());
        Assert.Equal("live-secret", got.GetProperty("secretKey").GetString());
        Assert.Equal(TestApiKey, got.GetProperty("testApiKey").GetString());
        Assert.Equal("test-secret", got.GetProperty("testSecretKey").GetString());
        Assert.False(got.GetProperty("isLive").GetBoolean());
    }

    [Fact]
    public async Task PaymentMethodsAndBanks_AreListedForTheAdmin()
    {
        var admin = await shop.AdminAsync();
        var methods = await admin.GetFromJsonAsync<JsonElement>("/api/payment-methods");
        // Assert.Equal on two sequences compares element by element, so both the set of codes and
        // their order are fixed.
        Assert.Equal(AllMethods, methods.EnumerateArray().Select(m => m.GetProperty("code").GetString()));

        var banks = await admin.GetFromJsonAsync<JsonElement>("/api/banks");
        // Bank 2 with account 1202 is the pair that the pay test relies on: it assigns fawry to
        // bank 2 and expects 1202 on the created order.
        Assert.Contains(banks.EnumerateArray(), b => b.GetProperty("genAccId").GetInt32() == 2
            && b.GetProperty("accId").GetInt32() == 1202 && b.GetProperty("accName").GetString() == "Banque Misr");
    }

    [Fact]
    public async Task PaymentOptions_UpdateIsReadBack_AndRemovingAMethodDeletesItsBankMethods()
    {
        var admin = await shop.AdminAsync();
        // Every method is enabled first, because a bank method can only be added for an enabled
        // code (see the refusal in the next test).
        await SetOptionsAsync(admin, online: true, AllMethods);
        var added = await AddBankMethodAsync(admin, 1, "bank_installments");
        Assert.Equal(HttpStatusCode.OK, added.StatusCode);

        // Leaving bank_installments out of the allowed list must also remove its bank rows, which
        // the count below checks.
        await SetOptionsAsync(admin, online: false, ["card", "wallet", "fawry"]);
        var options = await (await shop.CustomerAsync()).GetFromJsonAsync<JsonElement>("/api/payment-options");
        Assert.False(options.GetProperty("isOnlinePaymentEnabled").GetBoolean());
        // The customer view returns display names, not codes, in the order they were sent, even
        // while online payment is off.
        Assert.Equal(["Card", "Wallet", "Fawry"], options.GetProperty("allowedOnlinePaymentMethods").EnumerateArray()
            .Select(m => m.GetProperty("name").GetString()));
        Assert.Equal(0, Convert.ToInt32(await shop.ScalarAsync("ShopApi",
            "SELECT COUNT(*) FROM api2_bank_payment_methods WHERE payment_method_code = 'bank_installments'")));
    }

    [Fact]
    public async Task BankPaymentMethods_AddListDelete_RefusingATakenOrDisabledMethod()
    {
        var admin = await shop.AdminAsync();
        // bank_installments is left disabled so that adding it later is refused as not enabled.
        await SetOptionsAsync(admin, online: true, ["card", "wallet", "fawry"]);
        var added = await (await AddBankMethodAsync(admin, 1, "wallet")).Content.ReadFromJsonAsync<JsonElement>();
        var id = added.GetProperty("id").GetInt32();

        var list = await admin.GetFromJsonAsync<JsonElement>("/api/bank-payment-methods/1");
        Assert.Contains(list.EnumerateArray(), m => m.GetProperty("id").GetInt32() == id
            && m.GetProperty("paymentMethodName").GetString() == "Wallet");

        // wallet already belongs to bank 1, so assigning it to bank 2 gives 400 and a message
        // naming bank 1.
        var taken = await AddBankMethodAsync(admin, 2, "wallet");
        Assert.Equal(HttpStatusCode.BadRequest, taken.StatusCode);
        Assert.Contains("already assigned to another bank 1", await taken.Content.ReadAsStringAsync());
        var disabled = await AddBankMethodAsync(admin, 2, "bank_installments");
        Assert.Equal(HttpStatusCode.BadRequest, disabled.StatusCode);
        Assert.Contains("'bank_installments' is not enabled", await disabled.Content.ReadAsStringAsync());

        // The first delete gives 204; the second finds no row and gives 404.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/bank-payment-methods/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/bank-payment-methods/{id}")).StatusCode);
    }

    [Fact]
    public async Task PayOnline_CreatesAKashierSessionAndAPendingPayment_TheSignedWebhookCreatesTheOrderWithTheBank()
    {
        var admin = await shop.AdminAsync();
        await ReadyToPayAsync(admin);
        // An order paid through a bank needs no cash on delivery.
        await SetOptionsAsync(admin, online: true, AllMethods, cashOnDelivery: false);
        await AddBankMethodAsync(admin, 2, "fawry");
        var customer = await shop.CustomerAsync();
        var addressId = await shop.NewAddressAsync(customer, shipping: 15m);
        await FillCartAsync(customer);

        var created = await CreatePaymentAsync(customer, addressId);
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var data = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data");
        var order = data.GetProperty("paymentParams").GetProperty("order").GetString()!;
        // The merchant order id in the reply's paymentParams finds the session the Kashier server
        // recorded, and the reply's _id must be that session's id.
        var session = shop.Kashier.FindByOrder(order);
        Assert.NotNull(session);
        Assert.Equal(session.Id, data.GetProperty("_id").GetString());
        // Because isLive is false, the program used the test key and the merchant id saved by
        // ReadyToPayAsync.
        Assert.Equal(TestApiKey, session.ApiKey);
        Assert.Equal("MID-PAY", session.MerchantId);
        Assert.EndsWith("/api/payment/webhook", session.WebhookUrl);
        // The Pending payment row must hold the same amount that was sent to Kashier.
        var amount = Convert.ToDecimal(await shop.ScalarAsync("ShopApi", $"SELECT amount FROM api2_payments WHERE merchant_order_id = '{order}' AND status = 'Pending'"));
        Assert.Equal(session.Amount, amount);

        var webhook = Webhook(order, "fawry");
        // The webhook is signed with the key the program holds, so the signature check passes and
        // the payment is completed.
        var paid = await PostWebhookAsync(webhook, KashierStandIn.Sign(webhook, TestApiKey));
        Assert.Equal(HttpStatusCode.OK, paid.StatusCode);
        Assert.Equal("Completed", await shop.ScalarAsync("ShopApi", $"SELECT status FROM api2_payments WHERE merchant_order_id = '{order}'"));
        // The newest order head whose notes carry the text sent by CreatePaymentAsync must book
        // the bank's account 1202, and client 1's cart rows must be gone.
        Assert.Equal(1202, Convert.ToInt32(await shop.ScalarAsync("ShopApi",
            "SELECT TOP 1 saraf_acc_id FROM api2_oper_head WHERE notes = 'paid online' ORDER BY oper_id DESC")));
        Assert.Equal(0, Convert.ToInt32(await shop.ScalarAsync("ShopApi", "SELECT COUNT(*) FROM api2_carts WHERE client_id = 1")));
    }

    [Fact]
    public async Task CreatePayment_IsRefusedWhenOnlinePaymentIsOff_TheCartIsEmpty_OrTheAddressIsBad()
    {
        var admin = await shop.AdminAsync();
        await ReadyToPayAsync(admin);
        var customer = await shop.CustomerAsync();
        var addressId = await shop.NewAddressAsync(customer, shipping: 10m);
        // The cart is emptied while the address is valid, so the only reason left for refusal is
        // the empty cart.
        await customer.DeleteAsync("/api/carts/clear");
        await AssertRefusedAsync(customer, addressId, "Cart is empty.");

        await FillCartAsync(customer);
        // The cart is filled first, so only the unknown address id 999999 can cause the refusal.
        await AssertRefusedAsync(customer, 999999, "Invalid Address");

        // Online payment is switched off last, with cart and address valid. Later tests switch it
        // back on through ReadyToPayAsync.
        await SetOptionsAsync(admin, online: false, AllMethods);
        await AssertRefusedAsync(customer, addressId, "Online Payment Not Enabled");
    }

    [Fact]
    public async Task Webhook_WithAMissingOrWrongSignature_GivesUnauthorized()
    {
        // The settings must hold the test key before the program can check any signature. ORD-none
        // matches no payment, yet both posts must still give 401.
        await ReadyToPayAsync(await shop.AdminAsync());
        var webhook = Webhook("ORD-none", "card");
        // The first post sends no signature header; the second is signed with a different key.
        Assert.Equal(HttpStatusCode.Unauthorized, (await PostWebhookAsync(webhook, null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await PostWebhookAsync(webhook, KashierStandIn.Sign(webhook, "other-key"))).StatusCode);
    }

    /// <summary>
    /// The refusal must be a 400 whose JSON message equals the expected text exactly.
    /// </summary>
    private async Task AssertRefusedAsync(HttpClient customer, int addressId, string message)
    {
        var reply = await CreatePaymentAsync(customer, addressId);
        Assert.Equal(HttpStatusCode.BadRequest, reply.StatusCode);
        Assert.Equal(message, (await reply.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
    }

    /// <summary>
    /// The form field names carry the PaymentRequest. prefix for binding. The Notes text is what
    /// the pay test uses to find the created order head.
    /// </summary>
    private static Task<HttpResponseMessage> CreatePaymentAsync(HttpClient customer, int addressId) =>
        customer.PostAsync("/api/payment/create", new MultipartFormDataContent
        {
            { new StringContent(addressId.ToString()), "PaymentRequest.AddressId" },
            { new StringContent("https://shop.example/paid"), "PaymentRequest.MerchantRedirect" },
            { new StringContent("paid online"), "PaymentRequest.Notes" },
        });

    /// <summary>
    /// Builds a pay event; the @ prefix is needed because event is a keyword, and it still
    /// serialises as "event". signatureKeys names the data fields that go into the signature.
    /// </summary>
    private static string Webhook(string order, string method) => JsonSerializer.Serialize(new
    {
        @event = "pay",
        data = new
        {
            merchantOrderId = order, transactionId = "TX-" + order, method, status = "SUCCESS",
            signatureKeys = new[] { "merchantOrderId", "transactionId", "method", "status" },
        },
    });

    /// <summary>
    /// Uses a client without a token. The header is added only for a non-null signature, so passing
    /// null tests a missing header.
    /// </summary>
    private Task<HttpResponseMessage> PostWebhookAsync(string json, string? signature)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/payment/webhook")
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json"),
        };
        if (signature != null) request.Headers.Add("x-kashier-signature", signature);
        return shop.CreateClient().SendAsync(request);
    }

    // Test-mode Kashier keys, online payment and cash on delivery on, every method allowed, and
    // the default settings.
    private async Task ReadyToPayAsync(HttpClient admin)
    {
        (await admin.PutAsJsonAsync("/api/payment-settings", new
        {
            merchantId = "MID-PAY", testApiKey = TestApiKey, testSecretKey = "test-secret", isLive = false,
        })).EnsureSuccessStatusCode();
        // ReadyToPayAsync always leaves cash on delivery on; the pay test turns it off again
        // afterwards.
        await SetOptionsAsync(admin, online: true, AllMethods);
        (await admin.PostAsync("/api/settings/seed", null)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// EnsureSuccessStatusCode throws on any failure, so a setup step that is refused stops the
    /// test at that point.
    /// </summary>
    private static async Task SetOptionsAsync(HttpClient admin, bool online, string[] methods, bool cashOnDelivery = true) =>
        (await admin.PostAsJsonAsync("/api/payment-options/update", new
        {
            isCashOnDeliveryEnabled = cashOnDelivery, isOnlinePaymentEnabled = online, allowedOnlinePaymentMethods = methods,
        })).EnsureSuccessStatusCode();

    /// <summary>
    /// The response is returned unchecked so that callers can assert refusals.
    /// </summary>
    private static Task<HttpResponseMessage> AddBankMethodAsync(HttpClient admin, int bankId, string code) =>
        admin.PostAsJsonAsync("/api/bank-payment-methods", new { bankId, paymentMethodCode = code });

    private static async Task FillCartAsync(HttpClient customer)
    {
        // Clearing first means the cart holds exactly two of unit 1003, whatever an earlier test
        // left in it.
        await customer.DeleteAsync("/api/carts/clear");
        (await customer.PostAsJsonAsync("/api/carts", new { unitId = 1003, quantity = 2 })).EnsureSuccessStatusCode();
    }
}
