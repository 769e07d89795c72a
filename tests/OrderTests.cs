/*
 * Tests placing, reading, listing and cancelling cash-on-delivery orders through the HTTP API,
 * both as customers and as the admin. Every test builds at least one fresh verified customer with
 * a random letter tag, an address with 25 shipping and the same two-line cart, so orders and
 * searches stay apart even though all tests share one fixture. Totals are checked against
 * constants worked out from list price, offer and tax. Tests that change shared settings or
 * payment options restore them in a finally block. Direct SQL writes to both databases stand in
 * for the ERP's side.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace api.Tests;

public class OrderTests(ShopFixture shop) : IClassFixture<ShopFixture>
{
    // Cart used by every order: 2 boxes of Cola (57.00, 10% offer, 14% tax) and 1 orange juice
    // (35.00, no offer, 14% tax), at price class 1.
    private const decimal Net = 2 * 51.3m + 35m, Tax = 2 * 51.3m * 0.14m + 35m * 0.14m, Shipping = 25m;

    [Fact]
    public async Task PlaceCashOnDeliveryOrder_WithAndWithoutImage_TakesTheCartWithPricesTaxAndShipping()
    {
        // The second item of the tuple is the client id, which this test does not use.
        var (customer, _, addressId, name) = await CustomerWithCartAsync();
        var options = await customer.GetFromJsonAsync<JsonElement>("/api/payment-options");
        Assert.True(options.GetProperty("isCashOnDeliveryEnabled").GetBoolean());

        var operId = await PlaceOrderAsync(customer, addressId, notes: "ring twice");

        var order = await customer.GetFromJsonAsync<JsonElement>($"/api/opers/{operId}");
        // This is the gross value before the offer: 2 × 57 + 35 = 149.
        Assert.Equal(149m, order.GetProperty("operValue").GetDecimal());
        Assert.Equal(Net, order.GetProperty("operNetValue").GetDecimal());
        Assert.Equal(Tax, order.GetProperty("taxValue").GetDecimal());
        Assert.Equal(14m, order.GetProperty("taxPer").GetDecimal());
        // 137.60 + 19.264 = 156.864, which becomes 181.864 once shipping is added below.
        Assert.Equal(Net + Tax, order.GetProperty("operNetValueWithTax").GetDecimal());
        Assert.Equal(Shipping, order.GetProperty("operExpenseValue").GetDecimal());
        Assert.Equal(Net + Tax + Shipping, order.GetProperty("operNetValueWithTaxAndExp").GetDecimal());
        Assert.Equal(1, order.GetProperty("payMethodId").GetInt32());
        Assert.Equal(0, order.GetProperty("orderState").GetInt32());
        Assert.Equal("ring twice", order.GetProperty("notes").GetString());
        Assert.Equal(name, order.GetProperty("accUuName").GetString());
        // The address text the customer gave is copied onto the order.
        Assert.Contains("5 Makram Ebeid St, Nasr City", order.GetProperty("accUuAddress").GetString());
        // The web user (1) places it, with its box 1101 and default employee 3001.
        Assert.Equal([1, 1101, 3001], new[] { "createdUserId", "clientAccId", "employId" }.Select(p => order.GetProperty(p).GetInt32()));
        // Lines are sorted by item number, so the Cola line comes first whatever order the server
        // lists them in.
        var lines = order.GetProperty("fatDets").EnumerateArray().OrderBy(l => l.GetProperty("fatItemNo").GetInt32()).ToList();
        Assert.Equal(2, lines.Count);
        Assert.Equal(1002, lines[0].GetProperty("unitId").GetInt32());
        Assert.Equal(2m, lines[0].GetProperty("fatQty").GetDecimal());
        Assert.Equal(12m, lines[0].GetProperty("modiFatQty").GetDecimal());
        Assert.Equal(57m, lines[0].GetProperty("fatPrice").GetDecimal());
        Assert.Equal(10m, lines[0].GetProperty("fatDiscPer").GetDecimal());
        // This is 57.00 less the 10% offer.
        Assert.Equal(51.3m, lines[0].GetProperty("fatNetPrice").GetDecimal());
        // 51.30 × 2 = 102.60, plus 14% tax of 14.364, gives 116.964.
        Assert.Equal(116.964m, lines[0].GetProperty("fatValueWithTax").GetDecimal());
        Assert.Equal(35m, lines[1].GetProperty("fatPrice").GetDecimal());
        // 14% of 35.00 is 4.90, with no offer taken off.
        Assert.Equal(4.9m, lines[1].GetProperty("fatAddValue").GetDecimal());
        // Placing the order empties the cart.
        Assert.Empty(await CartAsync(customer));

        // The same again with a picture: it is stored under orders/ and named in the notes.
        await FillCartAsync(customer);
        var withImage = await PlaceOrderAsync(customer, addressId, notes: "see photo", image: [1, 2, 3]);
        order = await customer.GetFromJsonAsync<JsonElement>($"/api/opers/{withImage}");
        // The notes gain a comma and the image's URL, which ends in the order id with a .png
        // extension.
        Assert.Matches($"^see photo,http.*/images/orders/{withImage}\\.png$", order.GetProperty("notes").GetString());
        // The stored file holds exactly the three uploaded bytes, under the fixture's images
        // folder.
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(shop.ImagesPath, "orders", $"{withImage}.png")));
        Assert.Equal(2, order.GetProperty("fatDets").GetArrayLength());
        Assert.Empty(await CartAsync(customer));
    }

    [Fact]
    public async Task PlaceOrder_IsRefusedWithoutCashOnDeliveryAnEmptyCartOrAnUnknownAddress()
    {
        var (customer, _, addressId, _) = await CustomerWithCartAsync();
        var admin = await shop.AdminAsync();
        // The current options are read first so they can be restored exactly.
        var options = await admin.GetFromJsonAsync<JsonElement>("/api/payment-options");
        var methods = options.GetProperty("allowedOnlinePaymentMethods").EnumerateArray().Select(m => m.GetProperty("code").GetString()).ToList();
        // Builds an update that changes only the cash-on-delivery flag and keeps the online
        // settings as read.
        object Options(bool cash) => new { isCashOnDeliveryEnabled = cash, isOnlinePaymentEnabled = options.GetProperty("isOnlinePaymentEnabled").GetBoolean(), allowedOnlinePaymentMethods = methods };
        (await admin.PostAsJsonAsync("/api/payment-options/update", Options(false))).EnsureSuccessStatusCode();
        // Every test in the fixture shares these options, so the finally restores the flag even
        // when an assertion fails.
        try
        {
            Assert.False((await customer.GetFromJsonAsync<JsonElement>("/api/payment-options")).GetProperty("isCashOnDeliveryEnabled").GetBoolean());
            var refused = await PostOrderAsync(customer, addressId);
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("Cash On Delivery Is Not Enabled", await refused.Content.ReadAsStringAsync());
            // A refused order leaves both cart lines in place.
            Assert.Equal(2, (await CartAsync(customer)).Length);
        }
        finally
        {
            (await admin.PostAsJsonAsync("/api/payment-options/update", Options(options.GetProperty("isCashOnDeliveryEnabled").GetBoolean()))).EnsureSuccessStatusCode();
        }

        // The test assumes an id 100000 above the fresh address belongs to nobody. The cart is
        // still full here, so the refusal comes from the address.
        var badAddress = await PostOrderAsync(customer, addressId + 100000);
        Assert.Equal(HttpStatusCode.BadRequest, badAddress.StatusCode);
        Assert.Contains("Invalid Address", await badAddress.Content.ReadAsStringAsync());
        // A successful order empties the cart, so the next attempt is refused for that reason.
        await PlaceOrderAsync(customer, addressId);
        var empty = await PostOrderAsync(customer, addressId);
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Contains("Cart is empty", await empty.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CustomerOrders_ArePagedFilteredAndSearched_AndCancelledWithOrWithoutRestoringTheCart()
    {
        var (customer, clientId, addressId, _) = await CustomerWithCartAsync();
        var first = await PlaceOrderAsync(customer, addressId);
        await FillCartAsync(customer);
        // Each order takes the whole cart, so the cart has to be refilled between orders.
        var second = await PlaceOrderAsync(customer, addressId);
        // The sample customer already has an ERP account (5001): his orders are found by it.
        var (ahmed, _, ahmedAddress, _) = await CustomerWithCartAsync(sample: true);
        var ahmedOrder = await PlaceOrderAsync(ahmed, ahmedAddress);
        var ahmedOrders = await ahmed.GetFromJsonAsync<JsonElement>("/api/opers");
        // The sample customer's list shows only his own order.
        Assert.Equal([ahmedOrder], OperIds(ahmedOrders));
        Assert.Equal(5001, ahmedOrders.GetProperty("items")[0].GetProperty("basicAccId").GetInt32());
        // Another customer's order can be neither read nor cancelled.
        Assert.Equal(HttpStatusCode.NotFound, (await customer.GetAsync($"/api/opers/{ahmedOrder}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await customer.DeleteAsync($"/api/opers/{ahmedOrder}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await ahmed.GetAsync($"/api/opers/{ahmedOrder}")).StatusCode);

        // Only the customer's own orders, paged in either direction, by state and by order id.
        var page = await customer.GetFromJsonAsync<JsonElement>("/api/opers?pageSize=1&pageNumber=2");
        // Two orders at one per page give two pages, and both orders count as pending.
        Assert.Equal((2, 2, 2), (page.GetProperty("totalItems").GetInt32(), page.GetProperty("totalPages").GetInt32(), page.GetProperty("pendingOpers").GetInt32()));
        // Ascending by default, page 2 holds the second order; descending puts the first order
        // there instead.
        Assert.Equal([second], OperIds(page));
        Assert.Equal([first], OperIds(await customer.GetFromJsonAsync<JsonElement>("/api/opers?pageSize=1&pageNumber=2&isDescending=true")));
        Assert.Equal([first, second], OperIds(await customer.GetFromJsonAsync<JsonElement>("/api/opers?orderState=0")));
        Assert.Empty(OperIds(await customer.GetFromJsonAsync<JsonElement>("/api/opers?orderState=1")));
        // Searching by an order id finds only that order, because the name tag contains letters
        // only.
        Assert.Equal([second], OperIds(await customer.GetFromJsonAsync<JsonElement>($"/api/opers?searchQuery={second}")));

        // Cancelling without restoring leaves the cart empty; with restoring it gets the lines back.
        var cancelled = await customer.DeleteAsync($"/api/opers/{first}");
        Assert.Equal(HttpStatusCode.OK, cancelled.StatusCode);
        // The second order had already emptied the cart, so cancelling the first puts nothing
        // back.
        Assert.Empty(await CartAsync(customer));
        // A cancelled order is gone: it can be neither read nor cancelled again.
        Assert.Equal(HttpStatusCode.NotFound, (await customer.GetAsync($"/api/opers/{first}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await customer.DeleteAsync($"/api/opers/{first}")).StatusCode);

        var restored = await customer.DeleteAsync($"/api/opers/{second}?restoreItemsToCart=true");
        Assert.Equal(HttpStatusCode.OK, restored.StatusCode);
        // The second order's two lines come back with their quantities.
        Assert.Contains("2 items restored to cart", await restored.Content.ReadAsStringAsync());
        // The pairs are sorted so the comparison does not depend on the cart's order.
        var cart = (await CartAsync(customer)).Select(c => (c.GetProperty("unitId").GetInt32(), c.GetProperty("quantity").GetDecimal())).OrderBy(c => c);
        Assert.Equal([(1002, 2m), (1003, 1m)], cart);
        // Both orders are cancelled, so the customer's list is now empty.
        Assert.Equal(0, (await customer.GetFromJsonAsync<JsonElement>("/api/opers")).GetProperty("totalItems").GetInt32());

        // An order the sync job has saved in the ERP can no longer be cancelled.
        var saved = await PlaceOrderAsync(customer, addressId);
        // Sets the flag the sync job would set.
        await MarkSavedAsync(saved);
        Assert.Equal(HttpStatusCode.BadRequest, (await customer.DeleteAsync($"/api/opers/{saved}")).StatusCode);

        // Items go back only to the order's client: with none left, the order is kept.
        await FillCartAsync(customer);
        var orphan = await PlaceOrderAsync(customer, addressId);
        // Replacing the client's uuid leaves the order with no client to restore the items to.
        await shop.ScalarAsync("ShopApi", $"UPDATE api2_clients SET uuid = N'{Guid.NewGuid()}' WHERE client_id = {clientId}");
        var admin = await shop.AdminAsync();
        // The admin's cancel with restore is refused, and the order is still there to read.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.DeleteAsync($"/api/opers/{orphan}?restoreItemsToCart=true")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync($"/api/opers/{orphan}")).StatusCode);
    }

    [Fact]
    public async Task WithUseOuterDb_StateAndDeliveredQuantitiesComeFromTheErp()
    {
        var (customer, _, addressId, _) = await CustomerWithCartAsync();
        var operId = await PlaceOrderAsync(customer, addressId);
        // The sync job pushed the order to the ERP, which made one invoice delivering 1 box and 1 bottle.
        await MarkSavedAsync(operId);
        // Plays the ERP's part: a head row points back to the shop order through api_oper_id, with
        // operate_status 0, and its generated oper_id is returned.
        var erpId = Convert.ToInt32(await shop.ScalarAsync("ShopErp",
            $"INSERT INTO myoper_head (api_oper_id, order_id, operate_status, section_type_no) OUTPUT INSERTED.oper_id VALUES ({operId}, 0, 0, 10)"));
        // A second row's order_id points at the first row, and it carries one line each of units
        // 1002 and 1003 at quantity 1.
        var invoice = Convert.ToInt32(await shop.ScalarAsync("ShopErp",
            $"INSERT INTO myoper_head (api_oper_id, order_id, section_type_no) OUTPUT INSERTED.oper_id VALUES (0, {erpId}, 1)"));
        await shop.ScalarAsync("ShopErp", $"INSERT INTO myfat_det (oper_id, unit_id, fat_qty, fat_price) VALUES ({invoice}, 1002, 1, 57), ({invoice}, 1003, 1, 35)");

        var admin = await shop.AdminAsync();
        // The setting is read first and put back in the finally block, because other tests in the
        // fixture share it.
        var before = (await admin.GetFromJsonAsync<JsonElement>("/api/settings/use_outer_db")).GetProperty("settingValue").ToString();
        try
        {
            // With the setting off, state and delivered quantities keep their local values of 0.
            await SetOuterDbAsync(admin, "False");
            var order = await customer.GetFromJsonAsync<JsonElement>($"/api/opers/{operId}");
            Assert.Equal(0, order.GetProperty("orderState").GetInt32());
            Assert.All(order.GetProperty("fatDets").EnumerateArray(), l => Assert.Equal(0m, l.GetProperty("doneFatQty").GetDecimal()));

            // With it on, the same order reads state 1, and each line reads a delivered quantity
            // of 1 from the ERP rows above.
            await SetOuterDbAsync(admin, "True");
            order = await customer.GetFromJsonAsync<JsonElement>($"/api/opers/{operId}");
            Assert.Equal(1, order.GetProperty("orderState").GetInt32());
            Assert.All(order.GetProperty("fatDets").EnumerateArray(), l => Assert.Equal(1m, l.GetProperty("doneFatQty").GetDecimal()));

            // The ERP rejects it: the list shows it rejected and counts it.
            await shop.ScalarAsync("ShopErp", $"UPDATE myoper_head SET operate_status = 2 WHERE oper_id = {erpId}");
            var list = await customer.GetFromJsonAsync<JsonElement>("/api/opers");
            // The fresh customer has only this one order, so it is the first item.
            Assert.Equal(2, list.GetProperty("items")[0].GetProperty("orderState").GetInt32());
            Assert.Equal(1, (await customer.GetFromJsonAsync<JsonElement>("/api/opers")).GetProperty("deliveredOpers").GetInt32());
        }
        finally
        {
            await SetOuterDbAsync(admin, before!);
        }
    }

    [Fact]
    public async Task Admin_SeesCustomersAndEveryCustomersOrders()
    {
        var (one, oneId, oneAddress, oneName) = await CustomerWithCartAsync("One");
        // Passing the first customer's tag makes both names start with the same word, so one
        // search finds exactly these two customers.
        var (two, twoId, twoAddress, _) = await CustomerWithCartAsync("Two", tag: oneName.Split(' ')[0]);
        var oneOrder = await PlaceOrderAsync(one, oneAddress);
        var twoOrder = await PlaceOrderAsync(two, twoAddress);
        var admin = await shop.AdminAsync();

        var tag = oneName.Split(' ')[0];
        var clients = await admin.GetFromJsonAsync<JsonElement>($"/api/clients?searchQuery={tag}&pageSize=1&pageNumber=2");
        Assert.Equal(2, clients.GetProperty("totalItems").GetInt32());
        var onPage2 = clients.GetProperty("items").EnumerateArray().Single().GetProperty("clientId").GetInt32();
        var onPage1 = (await admin.GetFromJsonAsync<JsonElement>($"/api/clients?searchQuery={tag}&pageSize=1")).GetProperty("items")[0].GetProperty("clientId").GetInt32();
        // The two ids are compared as a sorted pair, so the test does not rely on which client
        // comes first.
        Assert.Equal([oneId, twoId], new[] { onPage1, onPage2 }.Order());
        // Adding the word one narrows the search to the first client alone.
        Assert.Equal(oneId, (await admin.GetFromJsonAsync<JsonElement>($"/api/clients?searchQuery=one {tag}")).GetProperty("items").EnumerateArray().Single().GetProperty("clientId").GetInt32());
        Assert.Equal(oneName, (await admin.GetFromJsonAsync<JsonElement>($"/api/clients/{oneId}")).GetProperty("name").GetString());
        // A customer asking for another client's id gets their own record.
        Assert.Equal(twoId, (await two.GetFromJsonAsync<JsonElement>($"/api/clients/{oneId}")).GetProperty("clientId").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/api/clients/999999")).StatusCode);

        // The reply carries the updated flag, and a fresh read shows that it was stored.
        var report = await admin.PutAsJsonAsync($"/api/clients/{oneId}/account-report", new { hasAccountReport = true });
        Assert.True((await report.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("hasAccountReport").GetBoolean());
        Assert.True((await admin.GetFromJsonAsync<JsonElement>($"/api/clients/{oneId}")).GetProperty("hasAccountReport").GetBoolean());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsJsonAsync("/api/clients/999999/account-report", new { hasAccountReport = true })).StatusCode);

        // The admin sees both customers' orders, searched by name, and narrows them by client.
        Assert.Equal([oneOrder, twoOrder], OperIds(await admin.GetFromJsonAsync<JsonElement>($"/api/opers?searchQuery={tag}")));
        // The tag search gives both orders in the order they were placed; filtering by client id
        // keeps only the second.
        Assert.Equal([twoOrder], OperIds(await admin.GetFromJsonAsync<JsonElement>($"/api/opers?clientId={twoId}")));
        Assert.Equal(twoOrder, (await admin.GetFromJsonAsync<JsonElement>($"/api/opers/{twoOrder}")).GetProperty("operId").GetInt32());
        // The admin may cancel any customer's order, after which the search finds only the other
        // one.
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/opers/{oneOrder}")).StatusCode);
        Assert.Equal([twoOrder], OperIds(await admin.GetFromJsonAsync<JsonElement>($"/api/opers?searchQuery={tag}")));
    }

    // ---------------------------------------------------------------- helpers

    /// <summary>A new verified customer with no ERP account yet (or the sample customer), with an
    /// address in a new city that has a shipping price, and the standard cart.</summary>
    private async Task<(HttpClient Customer, int ClientId, int AddressId, string Name)> CustomerWithCartAsync(string suffix = "Client", string? tag = null, bool sample = false)
    {
        // The settings are seeded again before each customer is made.
        var admin = await shop.AdminAsync();
        (await admin.PostAsync("/api/settings/seed", null)).EnsureSuccessStatusCode();
        // Letters only, so a search for an order id never matches a name.
        tag ??= new string(Guid.NewGuid().ToString("N")[..8].Select(c => (char)('a' + c % 16)).ToArray());
        // The tag maps each of 8 hex digits to a letter from a to p by its character code mod 16:
        // '0' (48) gives a and 'f' (102) gives g.
        var name = $"{tag} {suffix}";
        var email = $"{tag}.{suffix}@example.com";
        // The sample customer is client 1 and is not inserted. A new customer goes straight into
        // the shop database, already verified, without the account report right, on price class 1
        // and with a new uuid.
        var clientId = sample ? 1 : Convert.ToInt32(await shop.ScalarAsync("ShopApi",
            "INSERT INTO api2_clients (name, email, phone_number, password, is_email_verified, has_account_report, price_id, uuid) " +
            $"OUTPUT INSERTED.client_id VALUES (N'{name}', N'{email}', N'0100{tag}{suffix}', N'Pass#123', 1, 0, 1, N'{Guid.NewGuid()}')"));
        var customer = sample ? await shop.CustomerAsync() : await shop.CustomerAsync(email, "Pass#123");
        // Every customer's address gets the 25 shipping that the totals assume.
        var address = await shop.NewAddressAsync(customer, Shipping, name);
        await FillCartAsync(customer);
        return (customer, clientId, address, name);
    }

    /// <summary>
    /// This is the cart every order uses: 2 of unit 1002 and 1 of 1003, matching the Net and Tax
    /// constants.
    /// </summary>
    private static async Task FillCartAsync(HttpClient customer)
    {
        (await customer.PostAsJsonAsync("/api/carts", new { unitId = 1002, quantity = 2 })).EnsureSuccessStatusCode();
        (await customer.PostAsJsonAsync("/api/carts", new { unitId = 1003, quantity = 1 })).EnsureSuccessStatusCode();
    }

    private static async Task<JsonElement[]> CartAsync(HttpClient customer)
    {
        var cart = await customer.GetFromJsonAsync<JsonElement>("/api/carts");
        return cart.GetProperty("carts").EnumerateArray().ToArray();
    }

    /// <summary>
    /// Returns the order ids in the order the server listed them.
    /// </summary>
    private static List<int> OperIds(JsonElement page) =>
        page.GetProperty("items").EnumerateArray().Select(o => o.GetProperty("operId").GetInt32()).ToList();

    /// <summary>What the sync job does once it has copied the order into the ERP.</summary>
    private Task MarkSavedAsync(int operId) =>
        shop.ScalarAsync("ShopApi", $"UPDATE api2_oper_head SET is_saved_in_server = 1 WHERE oper_id = {operId}");

    /// <summary>
    /// Throws if the update is refused, so a failed restore does not pass silently.
    /// </summary>
    private static async Task SetOuterDbAsync(HttpClient admin, string value) =>
        (await admin.PutAsJsonAsync("/api/settings/use_outer_db", new { settingValue = value })).EnsureSuccessStatusCode();

    /// <summary>
    /// Asserts success with the status and body in the message, then returns the new order's id.
    /// </summary>
    private static async Task<int> PlaceOrderAsync(HttpClient customer, int addressId, string notes = "", byte[]? image = null)
    {
        var reply = await PostOrderAsync(customer, addressId, notes, image);
        Assert.True(reply.IsSuccessStatusCode, $"order: {reply.StatusCode} {await reply.Content.ReadAsStringAsync()}");
        return (await reply.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("operId").GetInt32();
    }

    /// <summary>
    /// Returns the raw reply so tests can check refusals themselves.
    /// </summary>
    private static Task<HttpResponseMessage> PostOrderAsync(HttpClient customer, int addressId, string notes = "", byte[]? image = null)
    {
        // The location code and name are the same for every order; only the address, notes and
        // image vary.
        var form = new MultipartFormDataContent
        {
            { new StringContent(addressId.ToString()), "OrderRequest.AddressId" },
            { new StringContent("LOC-1"), "OrderRequest.LocationCode" },
            { new StringContent("Home"), "OrderRequest.LocationName" },
            { new StringContent(notes), "OrderRequest.Notes" }
        };
        // The image part is added only when bytes are given, as a file named photo.png.
        if (image != null)
            form.Add(new ByteArrayContent(image), "Image", "photo.png");
        return customer.PostAsync("/api/opers", form);
    }
}
