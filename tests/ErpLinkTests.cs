/*
 * Checks the link between the shop's API and the ERP database over HTTP: the paged account
 * statement the sample customer reads, the admin's create, read and drop of a linked server, and
 * the SQL Agent sync job that copies placed orders into the ERP. Tests that need two servers build
 * an admin client whose OuterConnection reaches the same SQL instance through localhost, so the
 * two data sources differ as text. Tests that create a linked server or a job drop it again in a
 * finally block, so later tests start without it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace api.Tests;

/// <summary>The ERP link: the customer's account statement, the linked server and the sync job.</summary>
public class ErpLinkTests(ShopFixture shop) : IClassFixture<ShopFixture>
{
    // The sample customer's statement (ShopErp.sql, acc_id 5001): six movements dated
    // 20260101 (opening balance, section 194) to 20260320.
    [Fact]
    public async Task AccountReport_GivesAPageOfTheStatementWithCountBalancesAndSums()
    {
        // Logs in as the sample customer, whose ERP account holds the six-movement statement
        // described above.
        var customer = await shop.CustomerAsync();
        var report = await customer.GetFromJsonAsync<JsonElement>("/api/account-report?pageNumber=2&pageSize=2");

        // Six records at two per page give three pages, and the count covers the whole statement,
        // not just this page.
        Assert.Equal(6, report.GetProperty("totalRecords").GetInt32());
        Assert.Equal(3, report.GetProperty("totalPages").GetInt32());
        // The opening balance row is the first row; its own movement does not count.
        Assert.Equal(1500.00m, report.GetProperty("balanceBefore").GetDecimal());
        // Balances and sums span the whole statement rather than the two rows on this page:
        // 1500.00 + 3516.90 debit − 4000.00 credit = 1016.90.
        Assert.Equal(1016.90m, report.GetProperty("balanceAfter").GetDecimal());
        Assert.Equal(3516.90m, report.GetProperty("sumDebit").GetDecimal());
        Assert.Equal(4000.00m, report.GetProperty("sumCredit").GetDecimal());
        // Rows 3 and 4 in date order.
        var rows = report.GetProperty("accountReports").EnumerateArray().ToList();
        // Each row carries the running balance after its own movement; page 2 at size 2 skips the
        // first two rows.
        Assert.Equal([517.80m, 1452.60m], rows.Select(r => r.GetProperty("currentBalance").GetDecimal()));
        Assert.Equal(new DateTime(2026, 2, 1, 12, 15, 0), rows[0].GetProperty("operDate").GetDateTime());
    }

    [Fact]
    public async Task AccountReport_ADateRangeNarrowsRowsBalancesAndSums()
    {
        var customer = await shop.CustomerAsync();
        // The range starts on the day of the 3000 receipt and ends before the last movement on
        // 2026-03-20, which leaves three rows.
        var report = await customer.GetFromJsonAsync<JsonElement>("/api/account-report?FromDate=2026-02-01&ToDate=2026-03-05");

        Assert.Equal(3, report.GetProperty("totalRecords").GetInt32());
        // Before the cash receipt of 3000 on 2026-02-01 the balance was 3517.80.
        Assert.Equal(3517.80m, report.GetProperty("balanceBefore").GetDecimal());
        // The same rule holds inside the range: 3517.80 + 934.80 − 4000.00 = 452.60.
        Assert.Equal(452.60m, report.GetProperty("balanceAfter").GetDecimal());
        Assert.Equal(934.80m, report.GetProperty("sumDebit").GetDecimal());
        Assert.Equal(4000.00m, report.GetProperty("sumCredit").GetDecimal());
        Assert.Equal(3, report.GetProperty("accountReports").GetArrayLength());
    }

    [Fact]
    public async Task AccountReport_ACustomerWithoutTheRightGetsNoReport()
    {
        var email = $"noreport-{Guid.NewGuid():N}@example.com";
        // This client gets the same acc_id 5001 as the sample customer but has_account_report 0,
        // so only the missing right sets it apart from the report above.
        await shop.ScalarAsync("ShopApi", $@"INSERT INTO api2_clients (name, email, password, is_email_verified, has_account_report, price_id, acc_id)
            VALUES (N'No Report', N'{email}', N'Pass#123', 1, 0, 1, 5001)");
        var customer = await shop.CustomerAsync(email, "Pass#123");

        // The repository gives null, which Ok() sends as 204 with no body.
        var reply = await customer.GetAsync("/api/account-report");
        Assert.Equal(HttpStatusCode.NoContent, reply.StatusCode);
        // The reply has no body at all, not even an empty JSON object.
        Assert.Empty(await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task LinkedServer_IsCreatedReadAndDroppedWhenTheOuterConnectionNamesAnotherServer()
    {
        var outer = $"localhost,{shop.Sql.Port}";
        // Reuses the admin's bearer token for a second client built with a different
        // configuration.
        var token = (await shop.AdminAsync()).DefaultRequestHeaders.Authorization!.Parameter!;
        var admin = shop.CreateClient(token, "ConnectionStrings:OuterConnection", shop.ConnectionString("ShopErp", "localhost"));

        // The test starts with no linked server, so the 404 at the end proves the drop rather than
        // a leftover.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/api/linked-server")).StatusCode);
        var created = await admin.PostAsync("/api/linked-server", null);
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var server = await admin.GetFromJsonAsync<JsonElement>("/api/linked-server");
        // Both the server name and its data source equal the outer connection's data source as
        // written.
        Assert.Equal(outer, server.GetProperty("name").GetString());
        Assert.Equal(outer, server.GetProperty("dataSource").GetString());

        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync("/api/linked-server")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/api/linked-server")).StatusCode);
    }

    [Fact]
    public async Task LinkedServer_IsRefusedWhenBothConnectionsNameOneServer()
    {
        var admin = await shop.AdminAsync();
        // The plain admin client's main and outer connections share one data source.
        var reply = await admin.PostAsync("/api/linked-server", null);

        Assert.Equal(HttpStatusCode.InternalServerError, reply.StatusCode);
        Assert.Contains($"Cannot create linked server: Main Server and Outer Server have the same Data Source : (127.0.0.1,{shop.Sql.Port}).",
            await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SyncJob_CopiesACashOnDeliveryOrderIntoTheErpAndMarksItSaved()
    {
        var admin = await shop.AdminAsync();
        // With a two-second interval, the poll below sees the order synced well within its 30
        // seconds.
        var created = await admin.PostAsync("/api/sql-job?intervalSeconds=2", null);
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        try
        {
            var job = await admin.GetFromJsonAsync<JsonElement>("/api/sql-job");
            // When both connections name one server, the job name uses local in place of a server
            // name.
            Assert.Equal("api_sync_local_ShopErp", job.GetProperty("name").GetString());
            Assert.Equal(2, job.GetProperty("intervalSeconds").GetInt32());

            var operId = await PlaceOrderAsync(admin);
            // Waits until the job flags the order; the column arrives as a byte, so the pattern
            // matches byte 1.
            var saved = await PollAsync(async () => await shop.ScalarAsync("ShopApi",
                $"SELECT is_saved_in_server FROM api2_oper_head WHERE oper_id = {operId}") is byte b && b == 1);
            Assert.True(saved, "the order was not marked saved within the time");
            // Exactly one ERP head row points back to the shop order through api_oper_id, and its
            // detail lines sum to the two units ordered.
            Assert.Equal(1, await shop.ScalarAsync("ShopErp", $"SELECT COUNT(*) FROM myoper_head WHERE api_oper_id = {operId}"));
            Assert.Equal(2m, await shop.ScalarAsync("ShopErp",
                $"SELECT SUM(d.fat_qty) FROM myfat_det d JOIN myoper_head h ON h.oper_id = d.oper_id WHERE h.api_oper_id = {operId}"));

            var cancel = await admin.DeleteAsync($"/api/opers/{operId}");
            // An order that is saved in the ERP can no longer be cancelled through the API.
            Assert.Equal(HttpStatusCode.BadRequest, cancel.StatusCode);
            Assert.Contains("saved in the server", await cancel.Content.ReadAsStringAsync());
        }
        finally
        {
            Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync("/api/sql-job")).StatusCode);
        }
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/api/sql-job")).StatusCode);
    }

    [Fact]
    public async Task SyncJob_ReachesTheErpThroughTheLinkedServerWhenTheConnectionsNameTwoServers()
    {
        var outer = $"localhost,{shop.Sql.Port}";
        var token = (await shop.AdminAsync()).DefaultRequestHeaders.Authorization!.Parameter!;
        var admin = shop.CreateClient(token, "ConnectionStrings:OuterConnection", shop.ConnectionString("ShopErp", "localhost"));
        (await admin.PostAsync("/api/linked-server", null)).EnsureSuccessStatusCode();
        (await admin.PostAsync("/api/sql-job?intervalSeconds=1", null)).EnsureSuccessStatusCode();
        // The job is created after the linked server its step command names, and the finally drops
        // the two in reverse order.
        try
        {
            var job = await admin.GetFromJsonAsync<JsonElement>("/api/sql-job");
            Assert.Equal($"api_sync_{outer}_ShopErp", job.GetProperty("name").GetString());
            // The step command, read from msdb, writes to the ERP table by its four-part name
            // through the linked server.
            Assert.Contains($"[{outer}].[ShopErp].dbo.myoper_head", (string?)await shop.ScalarAsync("msdb",
                $"SELECT s.command FROM dbo.sysjobsteps s JOIN dbo.sysjobs j ON j.job_id = s.job_id WHERE j.name = N'api_sync_{outer}_ShopErp'"));

            var operId = await PlaceOrderAsync(admin);
            Assert.True(await PollAsync(async () => await shop.ScalarAsync("ShopErp",
                $"SELECT COUNT(*) FROM myoper_head WHERE api_oper_id = {operId}") is 1), "the order did not reach the ERP within the time");
        }
        finally
        {
            (await admin.DeleteAsync("/api/sql-job")).EnsureSuccessStatusCode();
            (await admin.DeleteAsync("/api/linked-server")).EnsureSuccessStatusCode();
        }
    }

    /// <summary>A cash-on-delivery order of two cans by the sample customer, as the shop's pages place it.</summary>
    private async Task<int> PlaceOrderAsync(HttpClient admin)
    {
        (await admin.PostAsync("/api/settings/seed", null)).EnsureSuccessStatusCode();
        // The settings are seeded first; then the sample customer places an order with a fresh
        // address whose shipping price is 30.
        var customer = await shop.CustomerAsync();
        var address = await shop.NewAddressAsync(customer, shipping: 30m);
        (await customer.PostAsJsonAsync("/api/carts", new { unitId = 1001, quantity = 2m })).EnsureSuccessStatusCode();
        // Only the address is sent, with no notes, location or image.
        var form = new MultipartFormDataContent { { new StringContent(address.ToString()), "OrderRequest.AddressId" } };
        var order = await customer.PostAsync("/api/opers", form);
        Assert.True(order.IsSuccessStatusCode, await order.Content.ReadAsStringAsync());
        return (await order.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("operId").GetInt32();
    }

    /// <summary>
    /// Runs the check at once and then every 250 ms for up to 30 seconds. It returns false on
    /// timeout instead of throwing, so the caller's assertion supplies the message.
    /// </summary>
    private static async Task<bool> PollAsync(Func<Task<bool>> done)
    {
        for (var end = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < end; await Task.Delay(250))
            if (await done()) return true;
        return false;
    }
}
