/*
 * Checks the public catalogue endpoints (item list, item page, name search, best sellers, sales
 * and property values) against the fixed sample rows, and also the admin pass sign-in. Most reads
 * go through an anonymous client. Where stock, prices or offers must change, a test writes rows
 * straight into the ShopApi or ShopErp database through the fixture, reads the effect through the
 * API, and removes or restores those rows in a finally block. ListAsync posts filters to the item
 * list and GetAsync reads a URL. Units, Is, Unit and Dec pull unit ids and decimals out of either
 * a bare array or a page object with an items array.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace api.Tests;

/// <summary>
/// Browsing the catalogue of the sample data (ShopApi.sql: stock in base units over stores 1 and 2,
/// 14% tax, a running 10% offer on type 101) and the admin sign-in. Expected values are worked out
/// from ItemsService / ItemQueryExtenstions against the sample rows.
/// </summary>
public class CatalogueTests(ShopFixture shop) : IClassFixture<ShopFixture>
{
    /// <summary>
    /// The item list takes its filters as a POST body and its paging, search and sort in the query
    /// string; this empty object is the body when a test gives no filters.
    /// </summary>
    private static readonly object NoFilters = new { };

    /// <summary>
    /// Uses an anonymous client unless one is passed, and demands a 200.
    /// </summary>
    private async Task<JsonElement> ListAsync(string query, object? filters = null, HttpClient? client = null)
    {
        var reply = await (client ?? shop.CreateClient()).PostAsJsonAsync("/api/items?" + query, filters ?? NoFilters);
        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
        return await reply.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// GetFromJsonAsync throws on a non-success status, so tests that expect a 404 call GetAsync on
    /// a raw client instead.
    /// </summary>
    private async Task<JsonElement> GetAsync(string url, HttpClient? client = null) =>
        await (client ?? shop.CreateClient()).GetFromJsonAsync<JsonElement>(url);

    /// <summary>
    /// Accepts both reply shapes: the names endpoint returns a bare array, and paged endpoints
    /// return an object with items.
    /// </summary>
    private static int[] Units(JsonElement page) =>
        (page.ValueKind == JsonValueKind.Array ? page : page.GetProperty("items")).EnumerateArray().Select(i => i.GetProperty("unitId").GetInt32()).ToArray();

    /// <summary>
    /// Checks the exact ids in the exact order, so the count and the sort are checked too.
    /// </summary>
    private static void Is(JsonElement page, params int[] units) => Assert.Equal(units, Units(page));

    /// <summary>
    /// Single fails when the unit is missing from the page or appears twice.
    /// </summary>
    private static JsonElement Unit(JsonElement page, int unitId) =>
        page.GetProperty("items").EnumerateArray().Single(i => i.GetProperty("unitId").GetInt32() == unitId);

    private static decimal Dec(JsonElement e, string name) => e.GetProperty(name).GetDecimal();

    /// <summary>
    /// Throws through EnsureSuccessStatusCode when the admin update is refused.
    /// </summary>
    private async Task PutSettingAsync(HttpClient admin, string key, string value) =>
        (await admin.PutAsJsonAsync($"/api/settings/{key}", new { SettingValue = value })).EnsureSuccessStatusCode();

    /// <summary>Copies a web order into the ERP the way the sync job does (api_oper_id set, no invoice yet).</summary>
    private async Task<object?> ErpOrderAsync(int unitId, int qty)
    {
        // The head row is written first because the detail row needs the oper_id it returns
        // through OUTPUT INSERTED. The quantity is in the given unit, so 1 box of unit 1002 holds
        // 6 cans.
        var operId = await shop.ScalarAsync("ShopErp", "INSERT INTO myoper_head (api_oper_id, order_id, operate_status, section_type_no) OUTPUT INSERTED.oper_id VALUES (9001, 0, 1, 10)");
        await shop.ScalarAsync("ShopErp", $"INSERT INTO myfat_det (oper_id, unit_id, fat_qty, fat_price) VALUES ({operId}, {unitId}, {qty}, 0)");
        return operId;
    }

    /// <summary>
    /// Deletes the detail row before its head, the reverse of the insert order.
    /// </summary>
    private Task DropErpOrderAsync(object? operId) =>
        shop.ScalarAsync("ShopErp", $"DELETE FROM myfat_det WHERE oper_id = {operId}; DELETE FROM myoper_head WHERE oper_id = {operId}");

    [Fact]
    public async Task Items_PageSearchAndFilterTheSampleUnits_WithPricesAndStockInEachUnit()
    {
        // 8 sample units at 3 a page make ceil(8 / 3) = 3 pages, and page 3 holds the last two.
        var first = await ListAsync("PageSize=3");
        Assert.Equal(8, first.GetProperty("totalItems").GetInt32());
        Assert.Equal(3, first.GetProperty("totalPages").GetInt32());
        Is(first, 1001, 1002, 1003);
        Is(await ListAsync("PageSize=3&PageNumber=3"), 1007, 1008);

        // Box of 6 cans: 57 + 14% tax = 64.98, less the 10% offer = 58.482; 120 + 48 cans = 28 boxes.
        var box = Unit(first, 1002);
        // Compared as one tuple, so a failure shows all five values together.
        Assert.Equal((57m, 64.98m, 10m, 58.482m, 28m), (Dec(box, "price"), Dec(box, "priceWithTax"), Dec(box, "discountPer"), Dec(box, "netPrice"), Dec(box, "quantity")));
        var juice = Unit(first, 1003);
        Assert.Equal((39.9m, 39.9m, 52m), (Dec(juice, "priceWithTax"), Dec(juice, "netPrice"), Dec(juice, "quantity")));
        // A unit with no offer has discountPer null, not 0.
        Assert.Equal(JsonValueKind.Null, juice.GetProperty("discountPer").ValueKind);

        // Every word of the search must be in the name.
        Is(await ListAsync("SearchQuery=can%20cola"), 1001, 1002);
        // No name contains both "cola" and "chips", so the page is empty.
        Assert.Empty(Units(await ListAsync("SearchQuery=cola%20chips")));
        // A search in a non-Latin script is escaped for the URL and matches only the juice.
        Is(await ListAsync("SearchQuery=" + Uri.EscapeDataString("برتقال")), 1003);
        // KindId narrows the list to the two chips units.
        Is(await ListAsync("KindId=3"), 1004, 1005);
        // The price range is on the class-1 price before tax: 45 and 125 are in, 240 is not.
        Is(await ListAsync("GroupId=3&MinPrice=40&MaxPrice=130"), 1006, 1007);
        // The chips (type 103) have no stock; the cloth packs (30 pieces in store 2 only) are 10.
        var available = await ListAsync("IsAvailable=true");
        Is(available, 1001, 1002, 1003, 1006, 1007, 1008);
        // 30 pieces in packs of 3 give 10 packs.
        Assert.Equal(10m, Dec(Unit(available, 1007), "quantity"));
        // Colors and Sizes go in the body as id arrays. Sizes alone gives 1006, 1007 and 1008, and
        // adding the color leaves the first two.
        Is(await ListAsync("", new { Colors = new[] { 2 }, Sizes = new[] { 3 } }), 1006, 1007);
        Is(await ListAsync("", new { Sizes = new[] { 3 } }), 1006, 1007, 1008);
        // Sorting by out_price, highest first, with the first page of 3.
        Is(await ListAsync("SortBy=out_price&IsDescending=true&PageSize=3"), 1008, 1007, 1005);
    }

    [Fact]
    public async Task ItemDetails_ShowTheUnitWithItsOfferAndStockLessTheErpReservation_UnknownUnitIs404()
    {
        var box = await GetAsync("/api/items/1002");
        // The item page shows the same prices and stock as the list does for the box.
        Assert.Equal((57m, 64.98m, 58.482m, 28m), (Dec(box, "price"), Dec(box, "priceWithTax"), Dec(box, "netPrice"), Dec(box, "quantity")));
        Assert.Equal("Drinks", box.GetProperty("group").GetProperty("groupName").GetString());
        Assert.Equal("Soft drinks", box.GetProperty("kind").GetProperty("kindName").GetString());
        // The page lists every unit of the item, the can and the box.
        Assert.Equal([1001, 1002], box.GetProperty("units").EnumerateArray().Select(u => u.GetProperty("unitId").GetInt32()));
        // The offer's class is -30, the value the prices test writes back in its finally.
        Assert.Equal((10m, -30), (Dec(box.GetProperty("itemOffer"), "discountPercent"), box.GetProperty("itemOffer").GetProperty("offerPriceId").GetInt32()));

        // One box of a web order already in the ERP holds 6 cans (dbo.get_reside_reserve_qty_by_type_id).
        var erpOrder = await ErpOrderAsync(1002, 1);
        try
        {
            // 168 - 6 = 162 cans remain, which is 162 / 6 = 27 boxes, so the reservation shows in
            // both units of the type.
            Assert.Equal(27m, Dec(await GetAsync("/api/items/1002"), "quantity"));
            Assert.Equal(162m, Dec(await GetAsync("/api/items/1001"), "quantity"));
        }
        finally { await DropErpOrderAsync(erpOrder); }

        // A raw GetAsync, because the helper would throw on the 404.
        var unknown = await shop.CreateClient().GetAsync("/api/items/999");
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task ItemNames_MatchEveryWordOfTheSearch()
    {
        // The names endpoint answers a bare array; both chips units match, in this order with
        // their unit names.
        var chips = await GetAsync("/api/items/names?searchQuery=salted%20chips");
        Is(chips, 1004, 1005);
        Assert.Equal(["Bag", "Box of 12"], chips.EnumerateArray().Select(n => n.GetProperty("unitName").GetString()));
        // A two-word search in a non-Latin script matches only unit 1008.
        Is(await GetAsync("/api/items/names?searchQuery=" + Uri.EscapeDataString("مسحوق غسيل")), 1008);
        Assert.Empty(Units(await GetAsync("/api/items/names?searchQuery=cola%20chips")));
    }

    [Fact]
    public async Task BestSellers_RankTheUnitsOfWebOrders_AndTheirLinesAreReservedStock()
    {
        // With no web orders there is nothing to rank.
        var none = await GetAsync("/api/items/best-sellers");
        Assert.Equal(0, none.GetProperty("totalItems").GetInt32());
        Assert.Empty(Units(none));

        // A web order not yet saved in the ERP: 5 cloths, 3 cans, 2 boxes of 6 cans (12 cans).
        // POST /api/opers is another job; its lines are written here as it writes them.
        var operId = await shop.ScalarAsync("ShopApi", "INSERT INTO api2_oper_head (basic_acc_id, is_saved_in_server) OUTPUT INSERTED.oper_id VALUES (5001, 0)");
        await shop.ScalarAsync("ShopApi", "INSERT INTO api2_fat_det (oper_id, unit_id, unit_convert, fat_qty, modi_fat_qty) VALUES " +
            $"({operId}, 1006, 1, 5, 5), ({operId}, 1001, 1, 3, 3), ({operId}, 1002, 6, 2, 12)");
        try
        {
            // Page size 2 over 3 ranked units, with 1006 first and 1001 second.
            var top = await GetAsync("/api/items/best-sellers?pageNumber=1&pageSize=2");
            Assert.Equal(3, top.GetProperty("totalItems").GetInt32());
            Is(top, 1006, 1001);
            // 30 - 5 = 25 cloths; 168 - 3 - 12 = 153 cans for the can.
            Assert.Equal(25m, Dec(Unit(top, 1006), "quantity"));
            Assert.Equal(153m, Dec(Unit(top, 1001), "quantity"));
            var next = await GetAsync("/api/items/best-sellers?pageNumber=2&pageSize=2");
            Is(next, 1002);
            // (168 - 15) cans / 6.
            Assert.Equal(25.5m, Dec(Unit(next, 1002), "quantity"));
            // The item list of type 101 shows the same reduced stock, so the reservation applies
            // outside the best-sellers view too.
            Assert.Equal(25.5m, Dec(Unit(await ListAsync("TypeId=101"), 1002), "quantity"));
        }
        finally { await shop.ScalarAsync("ShopApi", $"DELETE FROM api2_fat_det WHERE oper_id = {operId}; DELETE FROM api2_oper_head WHERE oper_id = {operId}"); }
    }

    [Fact]
    public async Task Sales_ListTheUnitsOfTheRunningOffer()
    {
        var sales = await GetAsync("/api/items/sales");
        // The running offer covers type 101, so both of its units are on sale.
        Assert.Equal(2, sales.GetProperty("totalItems").GetInt32());
        Is(sales, 1001, 1002);
        var can = Unit(sales, 1001);
        // 10 x 1.14 = 11.4, less 10% = 10.26. With nothing reserved the can shows all 168.
        Assert.Equal((10m, 11.4m, 10.26m, 168m), (Dec(can, "price"), Dec(can, "priceWithTax"), Dec(can, "netPrice"), Dec(can, "quantity")));
    }

    [Fact]
    public async Task Prices_FollowTheOfferClassThenTheCustomersClass_AndAnEndedOfferGivesNoDiscountOrSales()
    {
        // The customer's class comes from the token; the sample customer is set to class 2 to sign in.
        await shop.ScalarAsync("ShopApi", "UPDATE api2_clients SET price_id = 2 WHERE client_id = 1");
        // Declared before the try so that it is definitely assigned after the try/finally. The row
        // goes back to class 1 right after sign-in because the class already travels in the token.
        HttpClient customer;
        try { customer = await shop.CustomerAsync(); }
        finally { await shop.ScalarAsync("ShopApi", "UPDATE api2_clients SET price_id = 1 WHERE client_id = 1"); }

        // Class 2: 54 + 14% = 61.56, less 10% = 55.404; the juice has no offer: 33.25 + 14% = 37.905.
        var page = await ListAsync("GroupId=1", client: customer);
        Assert.Equal((54m, 61.56m, 55.404m), (Dec(Unit(page, 1002), "price"), Dec(Unit(page, 1002), "priceWithTax"), Dec(Unit(page, 1002), "netPrice")));
        Assert.Equal(37.905m, Dec(Unit(page, 1003), "netPrice"));
        // The can is 9.5 under class 2, against 10 under class 1.
        Assert.Equal(9.5m, Dec(await GetAsync("/api/items/1001", customer), "price"));

        try
        {
            // An offer line with its own class wins over the customer's: class 3 = 51 for the box.
            await shop.ScalarAsync("ShopApi", "UPDATE api_offers_dets SET over_price_id = 3 WHERE id = 1");
            // The offer's class 3 price applies both to the class-2 customer and to the anonymous
            // client.
            Assert.Equal(51m, Dec(Unit(await ListAsync("TypeId=101", client: customer), 1002), "price"));
            Assert.Equal(51m, Dec(Unit(await ListAsync("TypeId=101"), 1002), "price"));

            // Once the offer has ended neither its discount nor its class applies, and nothing is on sale.
            await shop.ScalarAsync("ShopApi", "UPDATE api_offers SET int_over_end_date = 20250101 WHERE gen_file_id = 1");
            var ended = Unit(await ListAsync("TypeId=101", client: customer), 1002);
            // Once the offer has ended, the box falls back to the customer's class-2 price of 54
            // and netPrice equals priceWithTax.
            Assert.Equal((54m, 61.56m, 61.56m), (Dec(ended, "price"), Dec(ended, "priceWithTax"), Dec(ended, "netPrice")));
            Assert.Equal(JsonValueKind.Null, ended.GetProperty("discountPer").ValueKind);
            var sales = await GetAsync("/api/items/sales");
            Assert.Equal(0, sales.GetProperty("totalItems").GetInt32());
        }
        finally
        {
            // Restores the offer line's class and the offer's end date that the other expected
            // values assume.
            await shop.ScalarAsync("ShopApi", "UPDATE api_offers_dets SET over_price_id = -30 WHERE id = 1");
            await shop.ScalarAsync("ShopApi", "UPDATE api_offers SET int_over_end_date = 20351231 WHERE gen_file_id = 1");
        }
    }

    [Fact]
    public async Task ItemPropertyValues_AreSharedByTheUnitsOfAType_AndShownOnTheItemPage()
    {
        var admin = await shop.AdminAsync();
        // Creates a property, links it to group 3, and sets its value on unit 1006.
        var property = await (await admin.PostAsJsonAsync("/api/properties", new { Name = "Fabric", PropertyType = 0 })).Content.ReadFromJsonAsync<JsonElement>();
        var groupProperty = await (await admin.PostAsJsonAsync("/api/groups-properties", new { GroupId = 3, PropertyId = property.GetProperty("propertyId").GetInt32() })).Content.ReadFromJsonAsync<JsonElement>();
        var groupPropertyId = groupProperty.GetProperty("groupPropertyId").GetInt32();
        (await admin.PostAsJsonAsync("/api/items-properties-values", new { UnitId = 1006, GroupPropertyId = groupPropertyId, Value = "Microfiber" })).EnsureSuccessStatusCode();

        // The value was set on 1006 but is read through 1007; both belong to type 104, so the
        // value is stored per type.
        var values = await GetAsync("/api/items-properties-values/1007");
        var value = Assert.Single(values.EnumerateArray());
        Assert.Equal(("Fabric", "Microfiber", 104), (value.GetProperty("propertyName").GetString(), value.GetProperty("value").GetString(), value.GetProperty("typeId").GetInt32()));
        // A unit of another type has no value.
        Assert.Empty((await GetAsync("/api/items-properties-values/1001")).EnumerateArray());

        // The item page of 1007 lists the same value under properties.
        Assert.Equal("Microfiber", Assert.Single((await GetAsync("/api/items/1007")).GetProperty("properties").EnumerateArray()).GetProperty("value").GetString());
    }

    [Fact]
    public async Task DisplaySettings_PickTheSmallestOrLargestUnit_AndHideUnitsWithNoStockInThatUnit()
    {
        var admin = await shop.AdminAsync();
        (await admin.PostAsync("/api/settings/seed", null)).EnsureSuccessStatusCode();
        // Stays null until the ERP order is written, so the finally drops only an order that
        // exists.
        object? erpOrder = null;
        try
        {
            // Setting 1 keeps the smaller unit of each item (1001, 1004, 1006). Units 1003 and
            // 1008 appear under every setting.
            await PutSettingAsync(admin, "display_unit_type", "1");
            Is(await ListAsync(""), 1001, 1003, 1004, 1006, 1008);
            // Setting 2 keeps the larger unit instead: 1002, 1005, 1007.
            await PutSettingAsync(admin, "display_unit_type", "2");
            Is(await ListAsync(""), 1002, 1003, 1005, 1007, 1008);
            // Back to 0 before the next part, so every unit is listed again.
            await PutSettingAsync(admin, "display_unit_type", "0");

            await PutSettingAsync(admin, "hide_unavailable_items", "True");
            // The chips units 1004 and 1005 have no stock, so they drop out of the list, and the
            // item page of 1004 becomes 404.
            Is(await ListAsync(""), 1001, 1002, 1003, 1006, 1007, 1008);
            Assert.Equal(HttpStatusCode.NotFound, (await shop.CreateClient().GetAsync("/api/items/1004")).StatusCode);
            // 28 of the 30 cloths held by an ERP order leave 2 pieces, i.e. 2/3 of a pack of 3.
            erpOrder = await ErpOrderAsync(1006, 28);
            Assert.Equal(2m, Dec(await GetAsync("/api/items/1006"), "quantity"));
            // 2 / 3 is about 0.667, so a range is used instead of an exact decimal.
            Assert.InRange(Dec(await GetAsync("/api/items/1007"), "quantity"), 0.66m, 0.67m);
        }
        finally
        {
            if (erpOrder != null) await DropErpOrderAsync(erpOrder);
            // Both settings go back to their starting values even when an assertion fails.
            await PutSettingAsync(admin, "display_unit_type", "0");
            await PutSettingAsync(admin, "hide_unavailable_items", "False");
        }
    }

    [Fact]
    public async Task AdminSignIn_GivesAnAdminTokenOnlyForTheRightPass()
    {
        var client = shop.CreateClient();
        // The fixture's pass is escaped for the query string. The reply's token then opens the
        // admin price-class list.
        var reply = await client.GetAsync($"/api/dashboard/check-api-pass?apiPass={Uri.EscapeDataString(ShopFixture.AdminPass)}");
        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
        var token = (await reply.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString()!;

        var classes = await GetAsync("/api/price-classes", shop.CreateClient(token));
        // The three price classes are checked in this order.
        Assert.Equal(["Retail", "Half wholesale", "Wholesale"], classes.EnumerateArray().Select(c => c.GetProperty("priceName").GetString()));

        // A wrong pass is 401, a missing pass is 400, and no token at all is 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/dashboard/check-api-pass?apiPass=Admin%232025")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/dashboard/check-api-pass")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/price-classes")).StatusCode);
        // A pass with letters beyond ASCII matches only itself.
        var stored = await shop.ScalarAsync("ShopApi", "SELECT api_pass FROM api_constants");
        // Stores a new pass encrypted with CryptoApi.EncryptTripleDES.
        await shop.ScalarAsync("ShopApi", $"UPDATE api_constants SET api_pass = N'{api.Helpers.CryptoApi.EncryptTripleDES(" Süd#2026")}'");
        try
        {
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/dashboard/check-api-pass?apiPass={Uri.EscapeDataString("Süd#2026")}")).StatusCode);
            // A pass that differs from the stored one in a single non-ASCII letter is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync($"/api/dashboard/check-api-pass?apiPass={Uri.EscapeDataString("Söd#2026")}")).StatusCode);
        }
        finally { await shop.ScalarAsync("ShopApi", $"UPDATE api_constants SET api_pass = N'{stored}'"); }
        // A customer token is not an admin token.
        Assert.Equal(HttpStatusCode.Unauthorized, (await (await shop.CustomerAsync()).GetAsync("/api/price-classes")).StatusCode);
    }
}
