/*
 * Drives the shop API over HTTP for a shopper's cart and wishlist, a customer's delivery
 * addresses, and the admin's country, state, city and region lists with city shipping prices. Each
 * test gets clients from the shared ShopFixture and builds its own data, either through the API or
 * with direct SQL (a fresh customer row, a fresh chain of places). It then checks the status codes
 * and JSON fields of the replies. Settings and offer rows changed during a test are put back in
 * finally blocks, because the fixture and its databases serve every test of the class. Ok and
 * Created assert a reply's status before parsing it, so a failed call stops the test with the
 * server's body in the message.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace api.Tests;

/// <summary>
/// Cart, wishlist, delivery addresses, and the admin's locations and shipping prices. Expected
/// money values follow ReceiptCoreService over the sample prices: 1001 Cola can 10.00 (tax 14%,
/// the offer takes 10% off type 101), 1003 Orange juice 35.00 (tax 14%, no offer).
/// </summary>
public class CartTests(ShopFixture shop) : IClassFixture<ShopFixture>
{
    /// <summary>
    /// Walks a fresh customer's cart through add, list, change, remove and clear, checking the
    /// receipt totals at each step. It then ends the running offer and starts one on the juice's
    /// type.
    /// </summary>
    [Fact]
    public async Task Cart_AddListChangeRemoveClear_ForACustomerWithReceiptTotals()
    {
        // Every cart test first asks the admin seed endpoint for the settings and requires a 200,
        // so the cart never starts without its settings rows.
        await SeedSettingsAsync();
        // A customer made for this test starts with an empty cart, so the line counts and totals
        // below do not depend on what other tests left behind.
        var customer = await NewCustomerAsync();
        // Adding a line replies with that line, including its own receipt values.
        var cola = await Ok(await customer.PostAsJsonAsync("/api/carts", new { unitId = 1001, quantity = 3 }));
        // 3 x 10 = 30, 10% off = 27 before tax, 14% tax = 3.78, 30.78 with tax.
        Assert.Equal(30m, cola.GetProperty("total").GetDecimal());
        Assert.Equal(27m, cola.GetProperty("netValue").GetDecimal());
        Assert.Equal(30.78m, cola.GetProperty("netValueWithTax").GetDecimal());
        // Juice is unit 1003 at 35.00 with no offer: 2 x 35 = 70, tax 9.80, 79.80 with tax.
        var juice = await Ok(await customer.PostAsJsonAsync("/api/carts", new { unitId = 1003, quantity = 2 }));
        // The item page counts this unit's quantity in the cart only.
        Assert.Equal(2m, (await Ok(await customer.GetAsync("/api/items/1003"))).GetProperty("quantityInCart").GetDecimal());

        // Totals over both lines: value 30 + 70 = 100, discount only the cola's 3, net 97, tax
        // 3.78 + 9.80 = 13.58, and 97 + 13.58 = 110.58 with tax.
        var cart = await Ok(await customer.GetAsync("/api/carts"));
        Assert.Equal(2, cart.GetProperty("carts").GetArrayLength());
        Assert.Equal(100m, cart.GetProperty("totalValue").GetDecimal());
        Assert.Equal(3m, cart.GetProperty("totalDiscountValue").GetDecimal());
        Assert.Equal(97m, cart.GetProperty("totalNet").GetDecimal());
        Assert.Equal(13.58m, cart.GetProperty("totalTaxValue").GetDecimal());
        Assert.Equal(110.58m, cart.GetProperty("totalNetWithTax").GetDecimal());

        // Change the juice to 4: 140 with tax 19.6; the totals follow.
        var juiceId = juice.GetProperty("cartId").GetInt32();
        // The PUT reply carries the changed line under updatedCart and the new cart totals: net 27
        // + 140 = 167, and 30.78 + 159.60 = 190.38 with tax.
        var updated = await Ok(await customer.PutAsJsonAsync($"/api/carts/{juiceId}", new { quantity = 4 }));
        Assert.Equal(4m, updated.GetProperty("updatedCart").GetProperty("quantity").GetDecimal());
        Assert.Equal(167m, updated.GetProperty("totalNet").GetDecimal());
        Assert.Equal(190.38m, updated.GetProperty("totalNetWithTax").GetDecimal());
        // Beyond stock (type 102 holds 52) and a quantity of zero are refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await customer.PutAsJsonAsync($"/api/carts/{juiceId}", new { quantity = 53 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await customer.PutAsJsonAsync($"/api/carts/{juiceId}", new { quantity = 0 })).StatusCode);

        // Another user can neither change nor remove the line.
        var guest = await shop.GuestAsync();
        // A stranger's change is a bad request and a stranger's removal is not found; either way
        // the line stays at 4, which the removal below relies on.
        Assert.Equal(HttpStatusCode.BadRequest, (await guest.PutAsJsonAsync($"/api/carts/{juiceId}", new { quantity = 1 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await guest.DeleteAsync($"/api/carts/{juiceId}")).StatusCode);

        // Removing replies with the removed line as it was, still at quantity 4. A second delete
        // of the same id is not found.
        var removed = await Ok(await customer.DeleteAsync($"/api/carts/{juiceId}"));
        Assert.Equal(1003, removed.GetProperty("unitId").GetInt32());
        Assert.Equal(4m, removed.GetProperty("quantity").GetDecimal());
        Assert.Equal(HttpStatusCode.NotFound, (await customer.DeleteAsync($"/api/carts/{juiceId}")).StatusCode);
        // Only the cola line is left, so the total with tax falls back to that line's 30.78.
        cart = await Ok(await customer.GetAsync("/api/carts"));
        Assert.Equal(30.78m, cart.GetProperty("totalNetWithTax").GetDecimal());

        // The clear route is a fixed path next to the id route, and it leaves this customer's cart
        // with no lines.
        Assert.Equal(HttpStatusCode.OK, (await customer.DeleteAsync("/api/carts/clear")).StatusCode);
        cart = await Ok(await customer.GetAsync("/api/carts"));
        Assert.Equal(0, cart.GetProperty("carts").GetArrayLength());
        Assert.Equal(0m, cart.GetProperty("totalNetWithTax").GetDecimal());

        // Each line takes the offer that holds its type: with the first offer ended, a second
        // running one gives the juice 20% off and the cola nothing.
        await shop.ScalarAsync("ShopApi", "UPDATE api_offers SET int_over_end_date = 20200101 WHERE gen_file_id = 1; " +
            "INSERT INTO api_offers (gen_file_id, int_over_start_date, int_over_end_date) VALUES (2, 20200101, 20991231); " +
            "INSERT INTO api_offers_dets (id, type_mover_id, type_id, over_per) VALUES (2, 2, 102, 20)");
        // The try starts only after the SQL has run, so the finally restores offer 1's end date of
        // 20351231 and deletes offer 2 even when an assertion fails. The class's expected values
        // assume the 10% offer on type 101 is running.
        try
        {
            // The juice (type 102) matches offer 2's detail line and gets 20%. The cola (type 101)
            // matches only the ended offer 1 and gets 0.
            Assert.Equal(20m, (await Ok(await customer.PostAsJsonAsync("/api/carts", new { unitId = 1003, quantity = 1 }))).GetProperty("discountPer").GetDecimal());
            Assert.Equal(0m, (await Ok(await customer.PostAsJsonAsync("/api/carts", new { unitId = 1001, quantity = 1 }))).GetProperty("discountPer").GetDecimal());
        }
        finally
        {
            // Offer 2's rows are deleted detail first and head second, the reverse of the insert
            // order.
            await shop.ScalarAsync("ShopApi", "DELETE FROM api_offers_dets WHERE id = 2; DELETE FROM api_offers WHERE gen_file_id = 2; " +
                "UPDATE api_offers SET int_over_end_date = 20351231 WHERE gen_file_id = 1");
        }
    }

    /// <summary>
    /// The sum_item_in_cart setting, read at the time of each add, decides whether a second add of
    /// the same unit joins the existing line or opens a new one.
    /// </summary>
    [Fact]
    public async Task Cart_AddingTheSameItemAgain_SumsTheLineOrAddsAnotherBySetting()
    {
        await SeedSettingsAsync();
        var admin = await shop.AdminAsync();
        var guest = await shop.GuestAsync();
        // Everything that changes the setting sits inside the try, so the setting is back at
        // "True" whatever fails.
        try
        {
            // With "True", adding 1 and then 2 of unit 1001 ends in one line of 3, and the reply
            // is that merged line.
            await SetSettingAsync(admin, "sum_item_in_cart", "True");
            await Ok(await guest.PostAsJsonAsync("/api/carts", new { unitId = 1001, quantity = 1 }));
            var summed = await Ok(await guest.PostAsJsonAsync("/api/carts", new { unitId = 1001, quantity = 2 }));
            Assert.Equal(3m, summed.GetProperty("quantity").GetDecimal());

            // With "False", the next add of 2 becomes a separate line and the earlier line of 3 is
            // left as it was.
            await SetSettingAsync(admin, "sum_item_in_cart", "False");
            var apart = await Ok(await guest.PostAsJsonAsync("/api/carts", new { unitId = 1001, quantity = 2 }));
            Assert.Equal(2m, apart.GetProperty("quantity").GetDecimal());
            var cart = await Ok(await guest.GetAsync("/api/carts"));
            // The order of the lines in the cart is not relied on: their quantities are sorted and
            // reversed before being compared with [3, 2].
            Assert.Equal([3m, 2m], cart.GetProperty("carts").EnumerateArray().Select(c => c.GetProperty("quantity").GetDecimal()).Order().Reverse());
            // The guest pays the default price class (1): 5 cans at 10, 10% off, 14% tax.
            Assert.Equal(51.3m, cart.GetProperty("totalNetWithTax").GetDecimal());
        }
        finally
        {
            // Puts back the summing behaviour even when an assertion above has failed.
            await SetSettingAsync(admin, "sum_item_in_cart", "True");
        }
    }

    /// <summary>
    /// can-add-item answers whether a quantity could be added, refusing on stock and on a per-unit
    /// maxQty. POST /api/carts must give the same refusals.
    /// </summary>
    [Fact]
    public async Task Cart_CanAddItem_RefusesBeyondStockAndBeyondMaxQty()
    {
        await SeedSettingsAsync();
        var admin = await shop.AdminAsync();
        var guest = await shop.GuestAsync();

        // Type 102 has 52 in stock over both stores; nothing is reserved.
        var can = await Ok(await guest.PostAsJsonAsync("/api/carts/can-add-item", new { unitId = 1003, quantity = 52 }));
        // 52 is exactly the stock, so the bound is inclusive; 53 is refused with the message
        // checked below.
        Assert.True(can.GetProperty("status").GetBoolean());
        var over = await guest.PostAsJsonAsync("/api/carts/can-add-item", new { unitId = 1003, quantity = 53 });
        Assert.Equal(HttpStatusCode.BadRequest, over.StatusCode);
        Assert.Equal("Not enough stock available.", (await over.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
        // An unknown unit is "not found".
        var unknown = await guest.PostAsJsonAsync("/api/carts/can-add-item", new { unitId = 9999, quantity = 1 });
        // For an unknown unit only the message is checked, not the status code.
        Assert.Equal("Item not found.", (await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
        // Adding to the cart directly refuses the same 53 that can-add-item refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await guest.PostAsJsonAsync("/api/carts", new { unitId = 1003, quantity = 53 })).StatusCode);
        // Stock is counted in base units: 168 cans make 28 boxes of 6.
        Assert.True((await Ok(await guest.PostAsJsonAsync("/api/carts/can-add-item", new { unitId = 1002, quantity = 28 }))).GetProperty("status").GetBoolean());
        // 29 boxes would need 29 x 6 = 174 cans, more than the 168 in stock.
        Assert.Equal(HttpStatusCode.BadRequest, (await guest.PostAsJsonAsync("/api/carts/can-add-item", new { unitId = 1002, quantity = 29 })).StatusCode);

        // Washing powder (type 105, 35 in stock) limited to 4 a customer.
        var details = await admin.PostAsJsonAsync("/api/items/1008/unit_details", new { maxQty = 4 });
        // maxQty is set per unit through the admin's unit_details route, and the try that follows
        // resets those details in its finally.
        Assert.Equal(HttpStatusCode.OK, details.StatusCode);
        try
        {
            // Checked with and without a line of the item already in the cart.
            Assert.Equal(HttpStatusCode.BadRequest, (await guest.PostAsJsonAsync("/api/carts/can-add-item", new { unitId = 1008, quantity = 5 })).StatusCode);
            // The guest's line of 3 counts toward the limit: 3 + 1 = 4 is allowed and 3 + 2 = 5 is
            // not, although 35 are in stock.
            await Ok(await guest.PostAsJsonAsync("/api/carts", new { unitId = 1008, quantity = 3 }));
            Assert.True((await Ok(await guest.PostAsJsonAsync("/api/carts/can-add-item", new { unitId = 1008, quantity = 1 }))).GetProperty("status").GetBoolean());
            var beyond = await guest.PostAsJsonAsync("/api/carts/can-add-item", new { unitId = 1008, quantity = 2 });
            Assert.Equal(HttpStatusCode.BadRequest, beyond.StatusCode);
            // The refusal message begins with the limit that was exceeded.
            Assert.StartsWith("Cannot add more than 4", (await beyond.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
            Assert.Equal(HttpStatusCode.BadRequest, (await guest.PostAsJsonAsync("/api/carts", new { unitId = 1008, quantity = 2 })).StatusCode);
        }
        finally
        {
            // Posts unit details with no fields to reset item 1008's details. The reply is not
            // checked.
            await admin.PostAsJsonAsync("/api/items/1008/unit_details", new { });
        }
    }

    /// <summary>
    /// The wishlist holds at most one line per unit, and a guest can list, remove and clear only
    /// its own lines.
    /// </summary>
    [Fact]
    public async Task Wishlist_AddTwiceKeepsOneLine_ListRemoveClear()
    {
        var guest = await shop.GuestAsync();
        var first = await Ok(await guest.PostAsJsonAsync("/api/wishlists", new { unitId = 1001 }));
        var again = await Ok(await guest.PostAsJsonAsync("/api/wishlists", new { unitId = 1001 }));
        // Adding a unit already on the wishlist returns the existing line's id instead of making a
        // second line.
        Assert.Equal(first.GetProperty("wishlistId").GetInt32(), again.GetProperty("wishlistId").GetInt32());
        var juice = await Ok(await guest.PostAsJsonAsync("/api/wishlists", new { unitId = 1003 }));

        // The wishlist reply is a bare array. Unit ids are sorted before the comparison, so the
        // reply's order is not checked; each entry carries its item, here read for the name.
        var list = await Ok(await guest.GetAsync("/api/wishlists"));
        Assert.Equal([1001, 1003], list.EnumerateArray().Select(w => w.GetProperty("unitId").GetInt32()).Order());
        Assert.Equal("Cola Can 330 ml", list.EnumerateArray().First(w => w.GetProperty("unitId").GetInt32() == 1001).GetProperty("item").GetProperty("itemName").GetString());

        var juiceId = juice.GetProperty("wishlistId").GetInt32();
        // A second guest client from the fixture is treated as another user, so deleting this
        // guest's line is not found for it.
        Assert.Equal(HttpStatusCode.NotFound, (await (await shop.GuestAsync()).DeleteAsync($"/api/wishlists/{juiceId}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await guest.DeleteAsync($"/api/wishlists/{juiceId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await guest.DeleteAsync($"/api/wishlists/{juiceId}")).StatusCode);
        // Removing the juice leaves only the cola line.
        Assert.Equal(1, (await Ok(await guest.GetAsync("/api/wishlists"))).GetArrayLength());

        // Clear succeeds with 200 and leaves an empty array.
        Assert.Equal(HttpStatusCode.OK, (await guest.DeleteAsync("/api/wishlists/clear")).StatusCode);
        Assert.Equal(0, (await Ok(await guest.GetAsync("/api/wishlists"))).GetArrayLength());
    }

    /// <summary>
    /// A customer's first address becomes the default whatever it asks for, a later default request
    /// moves the flag, and another customer cannot reach any of it.
    /// </summary>
    [Fact]
    public async Task Addresses_AddListGetUpdateDelete_WithTheDefaultMovingAndOthersHidden()
    {
        var admin = await shop.AdminAsync();
        // Each test builds its own chain of places with its own name prefix, so names such as
        // "Addr city" in the replies trace back to it.
        var place = await NewPlaceAsync(admin, "Addr");
        var customer = await NewCustomerAsync();
        var other = await NewCustomerAsync();

        // Creating an address answers 201, hence Created rather than Ok.
        var home = await Created(await customer.PostAsJsonAsync("/api/address", Address(place, "Home", isDefault: false)));
        Assert.True(home.GetProperty("isDefault").GetBoolean()); // the first address is the default
        Assert.Equal("Addr city", home.GetProperty("cityName").GetString());
        // Work asks to be the default and takes the flag away from Home.
        var work = await Created(await customer.PostAsJsonAsync("/api/address", Address(place, "Work", isDefault: true)));
        var homeId = home.GetProperty("addressId").GetInt32();
        var workId = work.GetProperty("addressId").GetInt32();

        var list = await Ok(await customer.GetAsync("/api/address/client"));
        // The customer's list is expected in exactly this order, Work (now the default) before
        // Home.
        Assert.Equal([workId, homeId], list.EnumerateArray().Select(a => a.GetProperty("addressId").GetInt32()));
        Assert.False((await Ok(await customer.GetAsync($"/api/address/{homeId}"))).GetProperty("isDefault").GetBoolean());

        // The update replaces the fields and asks for the default, so the flag moves back to Home
        // and Work loses it.
        var update = await Ok(await customer.PutAsJsonAsync($"/api/address/{homeId}", Address(place, "Home 2", isDefault: true)));
        Assert.Equal("Home 2 street", update.GetProperty("streetAddress").GetString());
        Assert.True(update.GetProperty("isDefault").GetBoolean());
        Assert.False((await Ok(await customer.GetAsync($"/api/address/{workId}"))).GetProperty("isDefault").GetBoolean());

        // Another customer sees none of it.
        Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"/api/address/{homeId}")).StatusCode);
        // The other customer gets 404 on read, update and delete alike, not a permission error.
        Assert.Equal(HttpStatusCode.NotFound, (await other.PutAsJsonAsync($"/api/address/{homeId}", Address(place, "X", false))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await other.DeleteAsync($"/api/address/{homeId}")).StatusCode);

        // A successful address delete answers 204 with no body, and the address is then not found.
        Assert.Equal(HttpStatusCode.NoContent, (await customer.DeleteAsync($"/api/address/{workId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await customer.GetAsync($"/api/address/{workId}")).StatusCode);
        Assert.Equal(1, (await Ok(await customer.GetAsync("/api/address/client"))).GetArrayLength());
    }

    /// <summary>
    /// The customer reads the location lookups and a city's shipping price, while only the admin
    /// may set prices or list cities with them.
    /// </summary>
    [Fact]
    public async Task Locations_LookUpsAndShippingPrices_ForTheCustomerAndTheAdmin()
    {
        var admin = await shop.AdminAsync();
        var place = await NewPlaceAsync(admin, "Look");
        var customer = await NewCustomerAsync();

        // Each lookup lists the children of its parent id. Indexing [0] works because the new
        // country, state and city each have exactly one child.
        Assert.Contains((await Ok(await customer.GetAsync("/api/countries"))).EnumerateArray(), c => c.GetProperty("countryId").GetInt32() == place.Country);
        Assert.Equal("Look state", (await Ok(await customer.GetAsync($"/api/states/{place.Country}")))[0].GetProperty("stateName").GetString());
        Assert.Equal("Look city", (await Ok(await customer.GetAsync($"/api/cities/{place.State}")))[0].GetProperty("cityName").GetString());
        Assert.Equal("Look region", (await Ok(await customer.GetAsync($"/api/regions/{place.City}")))[0].GetProperty("regionName").GetString());

        // A known city with no price yet answers 200 with price null, while an unknown city id
        // answers 204 with no body.
        var city = await Ok(await customer.GetAsync($"/api/shipping-prices/{place.City}"));
        Assert.Equal(JsonValueKind.Null, city.GetProperty("price").ValueKind);
        Assert.Equal(HttpStatusCode.NoContent, (await customer.GetAsync("/api/shipping-prices/999999")).StatusCode);
        // Setting a price needs the admin; a customer token is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await customer.PutAsJsonAsync("/api/shipping-prices", new { cityId = place.City, price = 1 })).StatusCode);

        // A second PUT for the same city overwrites the first, so the price reads back as 50, not
        // 45.5.
        await Ok(await admin.PutAsJsonAsync("/api/shipping-prices", new { cityId = place.City, price = 45.5 }));
        await Ok(await admin.PutAsJsonAsync("/api/shipping-prices", new { cityId = place.City, price = 50 }));
        Assert.Equal(50m, (await Ok(await customer.GetAsync($"/api/shipping-prices/{place.City}"))).GetProperty("price").GetDecimal());
        // An unknown city on PUT is 404, unlike the 204 that GET gives for one.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsJsonAsync("/api/shipping-prices", new { cityId = 999999, price = 1 })).StatusCode);

        // The admin's price list is filtered by country and state in the query string. Each row
        // carries its country's name and the city's price.
        var cities = await Ok(await admin.GetAsync($"/api/shipping-prices?countryId={place.Country}&stateId={place.State}"));
        var only = Assert.Single(cities.EnumerateArray());
        Assert.Equal("Look country", only.GetProperty("countryName").GetString());
        Assert.Equal(50m, only.GetProperty("price").GetDecimal());
    }

    /// <summary>
    /// Locations still referenced by an address cannot be deleted; once free, deleting a city or a
    /// country also removes what hangs below it.
    /// </summary>
    [Fact]
    public async Task Locations_AdminDeletes_RefusedWhileAnAddressUsesThem()
    {
        var admin = await shop.AdminAsync();
        var place = await NewPlaceAsync(admin, "Del");
        var customer = await NewCustomerAsync();
        // The address refers to the country, state and city but not to the region, since Address
        // sends no region.
        var address = await Created(await customer.PostAsJsonAsync("/api/address", Address(place, "Del", true)));
        // A signed-in customer gets 403 rather than 401 on an admin delete.
        Assert.Equal(HttpStatusCode.Forbidden, (await customer.DeleteAsync($"/api/regions/{place.Region}")).StatusCode);

        // Each level the address refers to answers 409 Conflict, while the unreferenced region
        // deletes with 204 and a second delete is 404.
        Assert.Equal(HttpStatusCode.Conflict, (await admin.DeleteAsync($"/api/countries/{place.Country}")).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await admin.DeleteAsync($"/api/states/{place.State}")).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await admin.DeleteAsync($"/api/cities/{place.City}")).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/regions/{place.Region}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/regions/{place.Region}")).StatusCode);

        // With the address gone, a new state with nothing under it deletes with 204. Creating a
        // state answers 200, not 201.
        Assert.Equal(HttpStatusCode.NoContent, (await customer.DeleteAsync($"/api/address/{address.GetProperty("addressId").GetInt32()}")).StatusCode);
        var spare = await Ok(await admin.PostAsJsonAsync("/api/states", new { countryId = place.Country, stateName = "Spare", stateCode = "S" }));
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/states/{spare.GetProperty("stateId").GetInt32()}")).StatusCode);
        // A city goes with its shipping price; a country with its states.
        await Ok(await admin.PutAsJsonAsync("/api/shipping-prices", new { cityId = place.City, price = 20 }));
        // Deleting the city also drops its shipping price, so the price lookup answers 204 as it
        // does for an unknown city.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/cities/{place.City}")).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync($"/api/shipping-prices/{place.City}")).StatusCode);
        // The country deletes even though its state still exists, and takes the state with it: the
        // state list is empty and the state and the country both become 404.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/countries/{place.Country}")).StatusCode);
        Assert.Equal(0, (await Ok(await admin.GetAsync($"/api/states/{place.Country}"))).GetArrayLength());
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/states/{place.State}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/countries/{place.Country}")).StatusCode);
    }

    /// <summary>
    /// Ids of one country, state, city and region chain built by NewPlaceAsync.
    /// </summary>
    private record Place(int Country, int State, int City, int Region);

    /// <summary>
    /// Builds an address request body whose names all come from one word, so replies such as "Home
    /// 2 street" can be matched. Notes are sent as an explicit null and no region is sent.
    /// </summary>
    private static object Address(Place p, string name, bool isDefault) => new
    {
        countryId = p.Country, stateId = p.State, cityId = p.City, fullName = name + " name",
        phoneNumber = "01000000000", streetAddress = name + " street", notes = (string?)null, isDefault,
    };

    /// <summary>
    /// Creates the chain from the top down. Each step needs the id from the previous reply, so the
    /// order is fixed, and every create must answer 200.
    /// </summary>
    private static async Task<Place> NewPlaceAsync(HttpClient admin, string name)
    {
        var country = (await Ok(await admin.PostAsJsonAsync("/api/countries", new { countryName = name + " country", countryCode = "EG" }))).GetProperty("countryId").GetInt32();
        var state = (await Ok(await admin.PostAsJsonAsync("/api/states", new { countryId = country, stateName = name + " state", stateCode = "C" }))).GetProperty("stateId").GetInt32();
        var city = (await Ok(await admin.PostAsJsonAsync("/api/cities", new { stateId = state, cityName = name + " city" }))).GetProperty("cityId").GetInt32();
        var region = (await Ok(await admin.PostAsJsonAsync("/api/regions", new { cityId = city, regionName = name + " region" }))).GetProperty("regionId").GetInt32();
        return new Place(country, state, city, region);
    }

    /// <summary>A verified customer of the test's own, put straight into api2_clients.</summary>
    private async Task<HttpClient> NewCustomerAsync()
    {
        // A Guid in "N" format makes the email unique for each call. The row goes in already
        // verified with price class 1, and the same email and password are then used to sign in
        // through the fixture.
        var email = $"c{Guid.NewGuid():N}@example.com";
        await shop.ScalarAsync("ShopApi", $"INSERT INTO api2_clients (name, email, password, is_email_verified, has_account_report, price_id) VALUES (N'Test', N'{email}', N'Pw#1', 1, 0, 1)");
        return await shop.CustomerAsync(email, "Pw#1");
    }

    /// <summary>
    /// Takes a fresh admin client from the fixture for each seed call.
    /// </summary>
    private async Task SeedSettingsAsync() =>
        Assert.Equal(HttpStatusCode.OK, (await (await shop.AdminAsync()).PostAsync("/api/settings/seed", null)).StatusCode);

    /// <summary>
    /// Setting values are sent as strings; Ok requires a 200.
    /// </summary>
    private static async Task SetSettingAsync(HttpClient admin, string key, string value) =>
        await Ok(await admin.PutAsJsonAsync($"/api/settings/{key}", new { settingValue = value }));

    private static async Task<JsonElement> Ok(HttpResponseMessage reply)
    {
        // The failure text is built before Assert.True runs, so the body is read even on success,
        // and a failure shows both the status and the body.
        Assert.True(reply.StatusCode == HttpStatusCode.OK, $"{reply.StatusCode}: {await reply.Content.ReadAsStringAsync()}");
        return await reply.Content.ReadFromJsonAsync<JsonElement>();
    }

    private static async Task<JsonElement> Created(HttpResponseMessage reply)
    {
        // Same as Ok but for 201, which address creation answers.
        Assert.True(reply.StatusCode == HttpStatusCode.Created, $"{reply.StatusCode}: {await reply.Content.ReadAsStringAsync()}");
        return await reply.Content.ReadFromJsonAsync<JsonElement>();
    }
}
