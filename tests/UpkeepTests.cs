/*
 * Tests catalogue upkeep and storefront reads against the sample data: groups and kinds,
 * properties and their options and values, item details, images, settings, stores and reference
 * lists. Each test reads through an anonymous client and makes changes through an admin client,
 * and checks that anonymous calls to admin routes get 401. The class shares the fixture's
 * databases, so switches that hide data (stopped groups, kinds, a stopped store) are turned back
 * in finally blocks. GetJson and Ok assert the status, put method, URL, status and body in any
 * failure message, and parse the reply. Ids and Single pick rows out of JSON arrays by an id
 * property.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace api.Tests;

/// <summary>
/// Catalogue upkeep and storefront content (issue 7): groups, kinds, properties, item details,
/// images, settings, stores and reference lists. Global switches flipped here are restored in the
/// same test.
/// </summary>
public class UpkeepTests(ShopFixture shop) : IClassFixture<ShopFixture>
{
    /// <summary>
    /// The same bytes are sent for every upload, whatever the file name's extension, and served
    /// files are compared with them byte for byte.
    /// </summary>
    private static readonly byte[] Png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3];

    [Fact]
    public async Task GroupsAndKinds_AreListed_StoppedOnesHidden_AdminRenamesAndSeesDetails()
    {
        // No token, so it sees only what the storefront shows and gets 401 on admin routes.
        var anon = shop.CreateClient();
        var admin = await shop.AdminAsync();

        // Ids keeps array order, so these asserts also fix the ascending order of ids. In the
        // sample data, kinds 1 and 2 belong to group 1.
        Assert.Equal([1, 2, 3], Ids(await GetJson(anon, "/api/groups"), "groupId"));
        Assert.Equal([1, 2, 3, 4], Ids(await GetJson(anon, "/api/kinds"), "kindId"));
        Assert.Equal([1, 2], Ids(await GetJson(anon, "/api/kinds?groupId=1"), "kindId"));

        // Stopping happens before the try, and the finally undoes both switches even when an
        // assertion inside fails.
        await Ok(admin.PostAsync("/api/groups/2/is-stopped?isStopped=true", null));
        await Ok(admin.PostAsync("/api/kinds/4/is-stopped?isStopped=true", null));
        try
        {
            // Stopped rows drop out of the storefront lists: group 2 leaves [1, 3] and kind 4
            // leaves [1, 2, 3].
            Assert.Equal([1, 3], Ids(await GetJson(anon, "/api/groups"), "groupId"));
            Assert.Equal([1, 2, 3], Ids(await GetJson(anon, "/api/kinds"), "kindId"));
            // The admin detail views still list stopped rows and flag them with isStopped.
            var groups = await GetJson(admin, "/api/groups/details");
            Assert.True(groups.EnumerateArray().Single(g => g.GetProperty("groupId").GetInt32() == 2).GetProperty("isStopped").GetBoolean());
            var kinds = await GetJson(admin, "/api/kinds/details");
            Assert.True(kinds.EnumerateArray().Single(k => k.GetProperty("kindId").GetInt32() == 4).GetProperty("isStopped").GetBoolean());
        }
        finally
        {
            await Ok(admin.PostAsync("/api/groups/2/is-stopped?isStopped=false", null));
            await Ok(admin.PostAsync("/api/kinds/4/is-stopped?isStopped=false", null));
        }
        // After restoring, group 2 is listed again.
        Assert.Equal([1, 2, 3], Ids(await GetJson(anon, "/api/groups"), "groupId"));

        // A new name shows on the storefront; the admin view keeps both names.
        await Ok(admin.PostAsync("/api/groups/3/new-name?newGroupName=Home%20care", null));
        await Ok(admin.PostAsync("/api/kinds/2/new-name?newKindName=Fresh%20juices", null));
        // The renames are left in place; no other test in this class reads group or kind names.
        Assert.Equal("Home care", Single(await GetJson(anon, "/api/groups"), "groupId", 3).GetProperty("groupName").GetString());
        Assert.Equal("Fresh juices", Single(await GetJson(anon, "/api/kinds"), "kindId", 2).GetProperty("kindName").GetString());
        var group = Single(await GetJson(admin, "/api/groups/details"), "groupId", 3);
        // The details keep the sample name in groupName and the new one in newGroupName; the
        // storefront shows only the new one.
        Assert.Equal(("Cleaning", "Home care"), (group.GetProperty("groupName").GetString(), group.GetProperty("newGroupName").GetString()));
        var kind = Single(await GetJson(admin, "/api/kinds/details"), "kindId", 2);
        Assert.Equal(("Juices", "Fresh juices"), (kind.GetProperty("kindName").GetString(), kind.GetProperty("newKindName").GetString()));

        // Upkeep is for the admin only.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anon.PostAsync("/api/groups/1/is-stopped?isStopped=true", null)).StatusCode);
        // Both a change and a details read must be refused without a token.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anon.GetAsync("/api/kinds/details")).StatusCode);
    }

    [Fact]
    public async Task Properties_AreCreatedReadUpdatedAndDeleted()
    {
        var anon = shop.CreateClient();
        var admin = await shop.AdminAsync();

        // The type is sent as the number 1 and returned as the name Number; against the list
        // checked below, Text, Number, Boolean, Date, Color, that is zero-based position 1. The
        // Created argument makes Ok expect 201.
        var created = await Ok(admin.PostAsJsonAsync("/api/properties", new { name = "Weight", propertyType = 1 }), HttpStatusCode.Created);
        var id = created.GetProperty("propertyId").GetInt32();
        Assert.Equal("Number", created.GetProperty("propertyType").GetString());
        Assert.Contains(id, Ids(await GetJson(anon, "/api/properties"), "propertyId"));

        // The id goes in the query string and only the name is sent; the read below shows the type
        // kept.
        await Ok(admin.PutAsJsonAsync($"/api/properties?propertyId={id}", new { name = "Net weight" }));
        var read = await GetJson(anon, $"/api/properties/{id}");
        Assert.Equal(("Net weight", "Number"), (read.GetProperty("name").GetString(), read.GetProperty("propertyType").GetString()));

        var types = await GetJson(anon, "/api/properties/property-types");
        Assert.Equal(["Text", "Number", "Boolean", "Date", "Color"], types.EnumerateArray().Select(t => t.GetProperty("name").GetString()));

        // After the delete, both a read and a second delete give 404.
        await Ok(admin.DeleteAsync($"/api/properties/{id}"));
        Assert.Equal(HttpStatusCode.NotFound, (await anon.GetAsync($"/api/properties/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/properties/{id}")).StatusCode);
    }

    [Fact]
    public async Task GroupPropertiesOptionsAndItemValues_FilterTheItemList()
    {
        var anon = shop.CreateClient();
        var admin = await shop.AdminAsync();

        // Both are Text properties, type 0.
        var material = (await Ok(admin.PostAsJsonAsync("/api/properties", new { name = "Material", propertyType = 0 }), HttpStatusCode.Created)).GetProperty("propertyId").GetInt32();
        var origin = (await Ok(admin.PostAsJsonAsync("/api/properties", new { name = "Origin", propertyType = 0 }), HttpStatusCode.Created)).GetProperty("propertyId").GetInt32();
        // Material is bound to group 3; Origin, with a null groupId, is general.
        var groupProp = (await Ok(admin.PostAsJsonAsync("/api/groups-properties", new { groupId = 3, propertyId = material }))).GetProperty("groupPropertyId").GetInt32();
        var generalProp = (await Ok(admin.PostAsJsonAsync("/api/groups-properties", new { groupId = (int?)null, propertyId = origin }))).GetProperty("groupPropertyId").GetInt32();

        // A group's list includes general properties unless includeGeneral=false is passed, and
        // the general one comes first.
        Assert.Equal([generalProp, groupProp], Ids(await GetJson(anon, "/api/groups-properties?groupId=3"), "groupPropertyId"));
        Assert.Equal([groupProp], Ids(await GetJson(anon, "/api/groups-properties?groupId=3&includeGeneral=false"), "groupPropertyId"));

        // An option of the group property; read, listed, renamed.
        var option = (await Ok(admin.PostAsJsonAsync("/api/properties-options", new { groupPropertyId = groupProp, value = "Cotton" }), HttpStatusCode.Created)).GetProperty("optionId").GetInt32();
        // The option is renamed through its id in the query string; the read, the option list and
        // the group property's embedded options must all show the one option.
        await Ok(admin.PutAsJsonAsync($"/api/properties-options?propertyOptionId={option}", new { value = "Microfiber" }));
        Assert.Equal("Microfiber", (await GetJson(anon, $"/api/properties-options/{option}")).GetProperty("value").GetString());
        Assert.Equal([option], Ids(await GetJson(anon, $"/api/properties-options?groupPropertyId={groupProp}"), "optionId"));
        var listed = Single(await GetJson(anon, "/api/groups-properties?groupId=3"), "groupPropertyId", groupProp);
        Assert.Equal([option], Ids(listed.GetProperty("options"), "optionId"));

        // Values are per type: the option on 1006 marks both units of type 104.
        var byOption = await Ok(admin.PostAsJsonAsync("/api/items-properties-values", new { unitId = 1006, groupPropertyId = groupProp, value = "", optionId = option }));
        Assert.Equal("Microfiber", byOption.GetProperty("optionValue").GetString());
        var byText = (await Ok(admin.PostAsJsonAsync("/api/items-properties-values", new { unitId = 1008, groupPropertyId = generalProp, value = "Egypt" }))).GetProperty("itemPropertyValueId").GetInt32();
        // FilteredUnits sorts by unit_id, so results compare as fixed lists. The option filter
        // matches 1006 and 1007; the text filter matches 1008.
        Assert.Equal([1006, 1007], await FilteredUnits(anon, new { groupPropertyId = groupProp, value = "", optionId = option }));
        Assert.Equal([1008], await FilteredUnits(anon, new { groupPropertyId = generalProp, value = "Egypt" }));
        // With two filters the result is the union [1006, 1007, 1008], so a unit is listed when it
        // matches any filter, not all.
        Assert.Equal([1006, 1007, 1008], await FilteredUnits(anon, new { groupPropertyId = groupProp, value = "", optionId = option }, new { groupPropertyId = generalProp, value = "Egypt" }));

        // After the change, Egypt matches nothing and Turkey matches 1008; the per-unit listing
        // for 1008 shows the new text.
        await Ok(admin.PutAsJsonAsync($"/api/items-properties-values/{byText}", new { value = "Turkey" }));
        Assert.Empty(await FilteredUnits(anon, new { groupPropertyId = generalProp, value = "Egypt" }));
        Assert.Equal([1008], await FilteredUnits(anon, new { groupPropertyId = generalProp, value = "Turkey" }));
        Assert.Equal("Turkey", Single(await GetJson(anon, "/api/items-properties-values/1008"), "itemPropertyValueId", byText).GetProperty("value").GetString());

        // With both values deleted, the option filter matches nothing, and deleting a value that
        // is already gone gives 404.
        await Ok(admin.DeleteAsync($"/api/items-properties-values/{byText}"));
        await Ok(admin.DeleteAsync($"/api/items-properties-values/{byOption.GetProperty("itemPropertyValueId").GetInt32()}"));
        Assert.Empty(await FilteredUnits(anon, new { groupPropertyId = groupProp, value = "", optionId = option }));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/items-properties-values/{byText}")).StatusCode);

        await Ok(admin.DeleteAsync($"/api/properties-options/{option}"));
        Assert.Equal(HttpStatusCode.NotFound, (await anon.GetAsync($"/api/properties-options/{option}")).StatusCode);
        // A group property goes with the options it still has.
        await Ok(admin.PostAsJsonAsync("/api/properties-options", new { groupPropertyId = groupProp, value = "Wool" }), HttpStatusCode.Created);
        // Deleting a group property also deletes the Wool option it still had, as the direct count
        // shows.
        await Ok(admin.DeleteAsync($"/api/groups-properties/{groupProp}"));
        Assert.Equal(0, Convert.ToInt32(await shop.ScalarAsync("ShopApi", $"SELECT COUNT(*) FROM api2_properties_options WHERE group_property_id = {groupProp}")));
        await Ok(admin.DeleteAsync($"/api/groups-properties/{generalProp}"));
        // Zero needs the sample data to hold no other group properties for group 3 and no general
        // ones.
        Assert.Equal(0, (await GetJson(anon, "/api/groups-properties?groupId=3")).GetArrayLength());
        // A second delete of the same group property gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/groups-properties/{groupProp}")).StatusCode);
    }

    [Fact]
    public async Task UnitAndTypeDetails_ShowOnTheItemPage()
    {
        var anon = shop.CreateClient();
        var admin = await shop.AdminAsync();

        // Unit details and type details are posted for unit 1003.
        await Ok(admin.PostAsJsonAsync("/api/items/1003/unit_details", new { maxQty = 4, stepQty = 1, defaultQty = 1, hasQuantityOptions = true }));
        await Ok(admin.PostAsJsonAsync("/api/items/1003/type_details", new { infoUrl = "https://example.com/juice", description = "Fresh orange juice" }));
        // A second post overwrites the same rows.
        await Ok(admin.PostAsJsonAsync("/api/items/1003/unit_details", new { maxQty = 5, stepQty = 1, defaultQty = 1, hasQuantityOptions = true }));

        // The item page shows the latest maxQty, 5, and the type description.
        var page = await GetJson(anon, "/api/items/1003");
        Assert.Equal(5m, page.GetProperty("unitDetails").GetProperty("maxQty").GetDecimal());
        Assert.Equal("Fresh orange juice", page.GetProperty("typeDetails").GetProperty("description").GetString());
        // The count of one shows that the second post updated the row rather than adding another.
        Assert.Equal(1, Convert.ToInt32(await shop.ScalarAsync("ShopApi", "SELECT COUNT(*) FROM api2_units_details WHERE unit_id = 1003")));

        // maxQty 0 is refused with 400, and an unknown unit gives 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/items/1003/unit_details", new { maxQty = 0 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsJsonAsync("/api/items/9999/type_details", new { description = "x" })).StatusCode);
    }

    [Fact]
    public async Task Images_AreUploadedServedListedAndRemoved()
    {
        var anon = shop.CreateClient();
        var admin = await shop.AdminAsync();

        // Upload returns the reply body as it is, which is the image URL. The main image's file is
        // named 1 with the extension of the uploaded file name.
        var main = await Upload(admin, "/api/items/1004/images?isMain=true", "a.png");
        var extra = await Upload(admin, "/api/items/1004/images?isMain=false", "b.jpg");
        Assert.EndsWith("/images/items/1004/1.png", main);
        // Only the URL's path is requested, so the fetch goes to the in-process server.
        Assert.Equal(Png, await anon.GetByteArrayAsync(new Uri(main).AbsolutePath));
        Assert.Equal(Png, await anon.GetByteArrayAsync(new Uri(extra).AbsolutePath));
        // A new main image replaces the old one, whatever its extension.
        var newMain = await Upload(admin, "/api/items/1004/images?isMain=true", "c.webp");
        // The replaced main image's URL now gives 404, even though the new one has another
        // extension.
        Assert.Equal(HttpStatusCode.NotFound, (await anon.GetAsync(new Uri(main).AbsolutePath)).StatusCode);
        var page = await GetJson(anon, "/api/items/1004");
        Assert.Equal(newMain, page.GetProperty("imageUrl").GetString());
        // Three uploads, one of them replaced, leave two image URLs on the page.
        Assert.Equal(2, page.GetProperty("imagesUrls").GetArrayLength());

        var group = await Upload(admin, "/api/groups/2/images", "g.png");
        var kind = await Upload(admin, "/api/kinds/3/images", "k.png");
        // The group and kind image URLs appear on the storefront lists as returned by the upload.
        Assert.Equal(group, Single(await GetJson(anon, "/api/groups"), "groupId", 2).GetProperty("imageUrl").GetString());
        Assert.Equal(kind, Single(await GetJson(anon, "/api/kinds"), "kindId", 3).GetProperty("imageUrl").GetString());
        Assert.Equal(Png, await anon.GetByteArrayAsync(new Uri(kind).AbsolutePath));

        await Upload(admin, "/api/images/app-icon", "icon.png");
        var icon = await anon.GetAsync("/api/images/app-icon");
        // The content type follows the uploaded file's .png name.
        Assert.Equal("image/png", icon.Content.Headers.ContentType?.MediaType);
        Assert.Equal(Png, await icon.Content.ReadAsByteArrayAsync());

        var home = await Upload(admin, "/api/images/home", "h.jpg");
        Assert.Contains(home, (await GetJson(anon, "/api/images/home")).EnumerateArray().Select(u => u.GetString()));
        // The full URL is escaped into the query value. A second removal gives 404, a value that
        // is not a URL gives 400, and an anonymous upload gives 401.
        await Ok(admin.DeleteAsync($"/api/images/remove?fileUrl={Uri.EscapeDataString(home)}"));
        Assert.DoesNotContain(home, (await GetJson(anon, "/api/images/home")).EnumerateArray().Select(u => u.GetString()));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/images/remove?fileUrl={Uri.EscapeDataString(home)}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.DeleteAsync("/api/images/remove?fileUrl=not-a-url")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await anon.PostAsync("/api/images/home", Form("x.png"))).StatusCode);
    }

    [Fact]
    public async Task Settings_AreSeededOnceReadAndUpdated()
    {
        var anon = shop.CreateClient();
        var admin = await shop.AdminAsync();

        // The result of the first seed is ignored, since settings may already exist; the second
        // must add none, so seeding only adds missing keys.
        await Ok(admin.PostAsync("/api/settings/seed", null));
        var second = await Ok(admin.PostAsync("/api/settings/seed", null));
        Assert.Equal("0 settings added.", second.GetProperty("message").GetString());

        var all = await GetJson(anon, "/api/settings");
        // 23 is the number of settings after seeding; any change to the seeded list changes it.
        Assert.Equal(23, all.GetArrayLength());
        var unitType = all.EnumerateArray().Single(s => s.GetProperty("settingKey").GetString() == "display_unit_type");
        // display_unit_type carries its allowed values as a JSON array.
        Assert.Equal(JsonValueKind.Array, unitType.GetProperty("valueOptions").ValueKind);

        // The new site_name shows both in the single read and in the full list; it is not
        // restored.
        await Ok(admin.PutAsJsonAsync("/api/settings/site_name", new { settingValue = "Corner Shop" }));
        Assert.Equal("Corner Shop", (await GetJson(anon, "/api/settings/site_name")).GetProperty("settingValue").GetString());
        Assert.Equal("Corner Shop", (await GetJson(anon, "/api/settings")).EnumerateArray()
            .Single(s => s.GetProperty("settingKey").GetString() == "site_name").GetProperty("settingValue").GetString());

        // An unknown key gives 404 for both read and update.
        Assert.Equal(HttpStatusCode.NotFound, (await anon.GetAsync("/api/settings/no_such_key")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsJsonAsync("/api/settings/no_such_key", new { settingValue = "1" })).StatusCode);
    }

    [Fact]
    public async Task StoppedStore_DropsOutOfAvailableQuantities()
    {
        var anon = shop.CreateClient();
        var admin = await shop.AdminAsync();
        var stores = await GetJson(anon, "/api/stors");
        Assert.Equal(["Main store", "Branch store"], stores.EnumerateArray().Select(s => s.GetProperty("storName").GetString()));

        // Unit 1001 totals 168 across stores; with store 2 stopped it drops to 120, so store 2
        // holds 168 − 120 = 48 of it, and unit 1006 is held only there.
        Assert.Equal(168m, await Quantity(anon, 1001));
        // The refused anonymous stop must leave the quantity unchanged.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anon.PostAsJsonAsync("/api/stors/2", new { isStopped = true })).StatusCode);
        Assert.Equal(168m, await Quantity(anon, 1001));
        // The reply echoes the store's new isStopped state under storDetails.
        var stopped = await Ok(admin.PostAsJsonAsync("/api/stors/2", new { isStopped = true }));
        try
        {
            Assert.True(stopped.GetProperty("storDetails").GetProperty("isStopped").GetBoolean());
            Assert.Equal(120m, await Quantity(anon, 1001));
            Assert.Equal(0m, await Quantity(anon, 1006));
        }
        finally
        {
            // The finally restarts store 2 even if an assertion fails, so later reads see 168
            // again.
            await Ok(admin.PostAsJsonAsync("/api/stors/2", new { isStopped = false }));
        }
        Assert.Equal(168m, await Quantity(anon, 1001));
        // An unknown store id gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsJsonAsync("/api/stors/99", new { isStopped = true })).StatusCode);
    }

    [Fact]
    public async Task ReferenceLists_AreReadable()
    {
        var anon = shop.CreateClient();
        var admin = await shop.AdminAsync();

        // The reply is a single user object, not a list; its powers are nested under
        // power.powerCode.
        var user = await GetJson(admin, "/api/users");
        Assert.Equal("web", user.GetProperty("userName").GetString());
        Assert.Contains("allow_sale_with_minus_store_qty", user.GetProperty("userPowers").EnumerateArray()
            .Select(p => p.GetProperty("power").GetProperty("powerCode").GetString()));
        // Price classes are compared in order; options count three, and tax_per holds 14.
        Assert.Equal(["Retail", "Half wholesale", "Wholesale"], (await GetJson(admin, "/api/price-classes")).EnumerateArray().Select(p => p.GetProperty("priceName").GetString()));
        Assert.Equal(3, (await GetJson(admin, "/api/options")).GetArrayLength());
        Assert.Equal(14m, (await GetJson(admin, "/api/options/tax_per")).GetProperty("optionValue").GetDecimal());
        Assert.Equal(3, (await GetJson(anon, "/api/tawla")).GetArrayLength());
        Assert.Equal(["Main hall", "Terrace"], (await GetJson(anon, "/api/hall")).EnumerateArray().Select(h => h.GetProperty("genFileName").GetString()));

        // Page 2 of size 2 over three colours holds only id 3, and totalPages is 3 / 2 rounded up,
        // 2.
        var colors = await GetJson(anon, "/api/colors?pageNumber=2&pageSize=2");
        Assert.Equal((3, 2), (colors.GetProperty("totalItems").GetInt32(), colors.GetProperty("totalPages").GetInt32()));
        Assert.Equal([3], Ids(colors.GetProperty("items"), "colorId"));
        var sizes = await GetJson(anon, "/api/sizes?pageNumber=1&pageSize=2");
        Assert.Equal([1, 2], Ids(sizes.GetProperty("items"), "sizeId"));

        // Both admin reference lists refuse anonymous callers.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anon.GetAsync("/api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await anon.GetAsync("/api/price-classes")).StatusCode);
    }

    private static async Task<JsonElement> GetJson(HttpClient client, string url)
    {
        var reply = await client.GetAsync(url);
        // The body is read before asserting so that a failure message can include it.
        var body = await reply.Content.ReadAsStringAsync();
        Assert.True(reply.IsSuccessStatusCode, $"GET {url}: {(int)reply.StatusCode} {body}");
        return JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// Takes an already started call and requires exactly the expected status, 200 by default.
    /// </summary>
    private static async Task<JsonElement> Ok(Task<HttpResponseMessage> call, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var reply = await call;
        var body = await reply.Content.ReadAsStringAsync();
        Assert.True(reply.StatusCode == expected, $"{reply.RequestMessage?.Method} {reply.RequestMessage?.RequestUri}: {(int)reply.StatusCode} {body}");
        // Only a body starting with { or [ is parsed; any other body, such as an empty one, gives
        // a default JsonElement, which callers that use the result must not hit.
        return body.StartsWith('{') || body.StartsWith('[') ? JsonDocument.Parse(body).RootElement : default;
    }

    /// <summary>
    /// Array order is kept, so Assert.Equal against a list also checks order.
    /// </summary>
    private static List<int> Ids(JsonElement list, string name) =>
        list.EnumerateArray().Select(e => e.GetProperty(name).GetInt32()).ToList();

    /// <summary>
    /// Throws when no row or more than one row has the id.
    /// </summary>
    private static JsonElement Single(JsonElement list, string name, int id) =>
        list.EnumerateArray().Single(e => e.GetProperty(name).GetInt32() == id);

    /// <summary>
    /// The single part is named file and carries the given file name with the fixed bytes.
    /// </summary>
    private static MultipartFormDataContent Form(string fileName) =>
        new() { { new ByteArrayContent(Png), "file", fileName } };

    /// <summary>
    /// Not routed through Ok, because the body is a plain URL and not JSON.
    /// </summary>
    private static async Task<string> Upload(HttpClient admin, string url, string fileName)
    {
        var reply = await admin.PostAsync(url, Form(fileName));
        var body = await reply.Content.ReadAsStringAsync();
        Assert.True(reply.IsSuccessStatusCode, $"POST {url}: {(int)reply.StatusCode} {body}");
        return body;
    }

    private static async Task<List<int>> FilteredUnits(HttpClient anon, params object[] properties)
    {
        // Each argument becomes one entry of the properties filter. pageSize 50 and sorting by
        // unit_id return matches in ascending unit order.
        var page = await Ok(anon.PostAsJsonAsync("/api/items?pageSize=50&sortBy=unit_id", new { properties }));
        return Ids(page.GetProperty("items"), "unitId");
    }

    private static async Task<decimal> Quantity(HttpClient anon, int unitId)
    {
        // An empty filter lists all items, 50 per page; the unit must be on the first page, or
        // Single throws.
        var page = await Ok(anon.PostAsJsonAsync("/api/items?pageSize=50", new { }));
        return Single(page.GetProperty("items"), "unitId", unitId).GetProperty("quantity").GetDecimal();
    }
}
