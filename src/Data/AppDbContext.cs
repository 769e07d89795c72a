/*
 * Maps the entities onto SQL Server and adds raw SQL helpers for stock figures, a linked server
 * and a SQL Server Agent job that copies web orders into the ERP. OnModelCreating registers two
 * scalar SQL functions and the table, view and relationship mappings. A last pass over every
 * entity then renames columns to snake_case, makes non-key strings nullable and turns off key
 * generation for primary keys of api_ tables. When the ERP is on another server, the job reaches
 * it through the linked server, so that link must exist whenever the job runs. Creating, dropping
 * and reading the job all name it through SyncJobName.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;

namespace api.Models
{
    /// <summary>
    /// The API's own database: the api_ objects mirrored from the ERP (read only) and the api2_
    /// tables this API writes. Columns are the snake_case of the property names; the schema is
    /// Data/Schema/AppDb.sql.
    /// </summary>
    public class AppDbContext : DbContext
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

        // ERP mirror (api_)
        public DbSet<Item> Items { get; set; }
        public DbSet<TypeQuantity> TypeQuantities { get; set; }
        public DbSet<Group> Groups { get; set; }
        public DbSet<Kind> Kinds { get; set; }
        public DbSet<Stor> Stors { get; set; }
        public DbSet<Color> Colors { get; set; }
        public DbSet<Size> Sizes { get; set; }
        public DbSet<Offer> Offers { get; set; }
        public DbSet<OfferDet> OfferDets { get; set; }
        public DbSet<Bank> Banks { get; set; }
        public DbSet<Hall> Halls { get; set; }
        public DbSet<Tawla> Tawlas { get; set; }
        public DbSet<PriceClass> PriceClasses { get; set; }
        public DbSet<Option> Options { get; set; }
        public DbSet<ApiConstant> ApiConstants { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<UserPower> UsersPowers { get; set; }

        // The API's own tables (api2_)
        public DbSet<UnitDetails> UnitsDetails { get; set; }
        public DbSet<TypeDetails> TypesDetails { get; set; }
        public DbSet<GroupDetails> GroupsDetails { get; set; }
        public DbSet<KindDetails> KindsDetails { get; set; }
        public DbSet<Property> Properties { get; set; }
        public DbSet<GroupProperty> GroupProperties { get; set; }
        public DbSet<PropertyOption> PropertiesOptions { get; set; }
        public DbSet<ItemPropertyValue> ItemPropertyValues { get; set; }
        public DbSet<OperHead> OperHeads { get; set; }
        public DbSet<FatDet> FatDets { get; set; }
        public DbSet<Cart> Carts { get; set; }
        public DbSet<Wishlist> Wishlists { get; set; }
        public DbSet<Client> Clients { get; set; }
        public DbSet<ClientInfo> ClientInfos { get; set; }
        public DbSet<Address> Addresses { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<State> States { get; set; }
        public DbSet<City> Cities { get; set; }
        public DbSet<Region> Regions { get; set; }
        public DbSet<ShippingPrice> ShippingPrices { get; set; }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<SMSSettings> SMSSettings { get; set; }
        public DbSet<PaymentSettings> PaymentSettings { get; set; }
        public DbSet<PaymentOptions> PaymentOptions { get; set; }
        public DbSet<BankPaymentMethod> BankPaymentMethods { get; set; }
        public DbSet<Payment> Payments { get; set; }

        /// <summary>
        /// dbo.GetMaxUnitConvertByTypeId: the largest unit_convert among the units of a type.
        /// Only for LINQ queries; the static and instance forms map to the same SQL function.
        /// </summary>
        public static decimal? GetMaxUnitConvertByTypeId(int typeId) => throw new NotSupportedException();
        /// <summary>
        /// Both bodies only throw, so any call EF does not translate fails with
        /// NotSupportedException. OnModelCreating looks the two overloads up by parameter type (int
        /// for the static form, int? for the instance form), so changing either signature breaks
        /// the mapping when the model is built.
        /// </summary>
        public decimal? GetMaxUnitConvertByTypeId(int? typeId) => throw new NotSupportedException();

        /// <summary>
        /// dbo.GetTotalApiReservedQtyByTypeId: base-unit quantity of a type held by web orders not
        /// yet saved in the ERP. Only for LINQ queries.
        /// </summary>
        public static decimal? GetTotalApiReservedQtyByTypeId(int typeId) => throw new NotSupportedException();
        /// <summary>
        /// Registered the same way as GetMaxUnitConvertByTypeId; GetTotalApiReservedQuantity below
        /// runs the same SQL function directly, outside a LINQ query.
        /// </summary>
        public decimal? GetTotalApiReservedQtyByTypeId(int? typeId) => throw new NotSupportedException();

        /// <summary>
        /// Selects the scalar function as a one-row result. SqlQuery over a scalar type reads the
        /// column named Value, hence the alias. The interpolated typeId is sent as a SQL parameter,
        /// and a NULL from the function comes back as null.
        /// </summary>
        public async Task<decimal?> GetTotalQuantityInStock(int typeId) =>
            (await Database.SqlQuery<decimal?>($"SELECT dbo.GetTotalQtyInStockByTypeId({typeId}) AS [Value]").ToListAsync()).FirstOrDefault();

        /// <summary>
        /// Same one-row pattern as GetTotalQuantityInStock, for the reservation function that LINQ
        /// queries reach through the mapped GetTotalApiReservedQtyByTypeId.
        /// </summary>
        public async Task<decimal?> GetTotalApiReservedQuantity(int typeId) =>
            (await Database.SqlQuery<decimal?>($"SELECT dbo.GetTotalApiReservedQtyByTypeId({typeId}) AS [Value]").ToListAsync()).FirstOrDefault();

        /// <summary>
        /// The linked server named after the outer server's data source, or null.
        /// </summary>
        public async Task<LinkedServer?> GetLinkedServerAsync(string dataSource) =>
            (await Database.SqlQuery<LinkedServer>(
                $"SELECT name AS Name, data_source AS DataSource FROM sys.servers WHERE is_linked = 1 AND name = {dataSource}")
                .ToListAsync()).FirstOrDefault();

        /// <summary>
        /// Links the outer server under its data source name, so the sync job can reach it by
        /// four-part names; without a user the link uses the caller's own login.
        /// </summary>
        public async Task CreateLinkedServerAsync(string dataSource, string? userId, string? password, string? catalog)
        {
            // With the product name N'SQL Server', the link's name doubles as the target's network
            // name, so dataSource must be a server name this database server can reach. Adding a
            // name that is already linked makes the procedure raise an error, which
            // ExecuteSqlAsync throws.
            await Database.ExecuteSqlAsync(
                $"EXEC master.dbo.sp_addlinkedserver @server = {dataSource}, @srvproduct = N'SQL Server'");
            // Neither call passes @locallogin, so the mapping covers every local login on this
            // server. A non-empty userId therefore sends all of them to the remote side as that
            // one account.
            if (string.IsNullOrEmpty(userId))
                await Database.ExecuteSqlAsync(
                    $"EXEC master.dbo.sp_addlinkedsrvlogin @rmtsrvname = {dataSource}, @useself = N'TRUE'");
            else
                await Database.ExecuteSqlAsync(
                    $"EXEC master.dbo.sp_addlinkedsrvlogin @rmtsrvname = {dataSource}, @useself = N'FALSE', @rmtuser = {userId}, @rmtpassword = {password}");
        }

        public async Task DropLinkedServerAsync(string dataSource) =>
            await Database.ExecuteSqlAsync(
                $"IF EXISTS (SELECT 1 FROM sys.servers WHERE name = {dataSource}) EXEC master.dbo.sp_dropserver @server = {dataSource}, @droplogins = N'droplogins'");

        /// <summary>
        /// A SQL Server Agent job that runs SyncCommand in the API database every intervalSeconds,
        /// reaching the ERP database by three-part names on the same server and four-part names
        /// through the linked server otherwise.
        /// </summary>
        public async Task CreateSyncJobAsync(string? handlerDatabase, string? remoteServer, string? remoteDatabase, int intervalSeconds)
        {
            // The same name that DropSyncJobAsync and GetSqlJobAsync derive, e.g.
            // api_sync_local_Erp for a database Erp on this server.
            var job = SyncJobName(remoteDatabase, remoteServer);
            // Prefix for {erp}. A null remoteServer with remoteDatabase Erp gives [Erp].dbo., a
            // three-part name on this server; SRV1 with Erp gives [SRV1].[Erp].dbo., a four-part
            // name through the linked server.
            var erp = (remoteServer == null ? "" : Quote(remoteServer) + ".") + Quote(remoteDatabase) + ".dbo.";
            // Plain text substitution into every {erp} of SyncCommand; the finished batch then
            // goes to sp_add_jobstep as a parameter value and is not run here.
            var command = SyncCommand.Replace("{erp}", erp);
            // The four procedures must run in this order, since each later one finds the job by
            // @job_name. sp_add_job fails when a job of that name already exists, so recreating
            // one needs DropSyncJobAsync first.
            await Database.ExecuteSqlAsync($"EXEC msdb.dbo.sp_add_job @job_name = {job}");
            // @database_name sets the database the step runs in, so the unprefixed dbo.api2_
            // tables in SyncCommand resolve in handlerDatabase.
            await Database.ExecuteSqlAsync(
                $"EXEC msdb.dbo.sp_add_jobstep @job_name = {job}, @step_name = N'sync', @subsystem = N'TSQL', @database_name = {handlerDatabase}, @command = {command}");
            // freq_type 4 with freq_interval 1 means every day. freq_subday_type 2 repeats every
            // freq_subday_interval seconds through the day, so intervalSeconds 30 runs the sync
            // every 30 seconds. The schedule takes the job's name, and GetSqlJobAsync reads these
            // subday fields back.
            await Database.ExecuteSqlAsync(
                $"EXEC msdb.dbo.sp_add_jobschedule @job_name = {job}, @name = {job}, @freq_type = 4, @freq_interval = 1, @freq_subday_type = 2, @freq_subday_interval = {intervalSeconds}");
            // Targets the job at this server; Agent does not run a job that has no target server.
            await Database.ExecuteSqlAsync($"EXEC msdb.dbo.sp_add_jobserver @job_name = {job}, @server_name = N'(local)'");
        }

        public async Task DropSyncJobAsync(string? remoteDatabase, string? remoteServer)
        {
            var job = SyncJobName(remoteDatabase, remoteServer);
            // A missing job is skipped by IF EXISTS. @delete_unused_schedule = 1 also removes the
            // job's schedule when no other job uses it. The linked server stays;
            // DropLinkedServerAsync removes it.
            await Database.ExecuteSqlAsync(
                $"IF EXISTS (SELECT 1 FROM msdb.dbo.sysjobs WHERE name = {job}) EXEC msdb.dbo.sp_delete_job @job_name = {job}, @delete_unused_schedule = 1");
        }

        /// <summary>
        /// The sync job with its interval in seconds, or null when it does not exist.
        /// </summary>
        public async Task<SqlJob?> GetSqlJobAsync(string? remoteDatabase, string? remoteServer)
        {
            var job = SyncJobName(remoteDatabase, remoteServer);
            // IntervalSeconds converts the schedule back to seconds: type 4 (minutes) times 60,
            // type 8 (hours) times 3600, and anything else is taken as seconds, so a 5-minute
            // schedule gives 300. The inner joins return no row for a job without a schedule, so
            // that also yields null; with several schedules, one unordered row is picked.
            return (await Database.SqlQuery<SqlJob>($@"SELECT j.name AS Name,
                    s.freq_subday_interval * CASE s.freq_subday_type WHEN 4 THEN 60 WHEN 8 THEN 3600 ELSE 1 END AS IntervalSeconds
                FROM msdb.dbo.sysjobs j
                JOIN msdb.dbo.sysjobschedules js ON js.job_id = j.job_id
                JOIN msdb.dbo.sysschedules s ON s.schedule_id = js.schedule_id
                WHERE j.name = {job}").ToListAsync()).FirstOrDefault();
        }

        /// <summary>
        /// The server comes first in the name although it is the second parameter: (Erp, null)
        /// gives api_sync_local_Erp and (Erp, SRV1) gives api_sync_SRV1_Erp.
        /// </summary>
        private static string SyncJobName(string? remoteDatabase, string? remoteServer) =>
            $"api_sync_{remoteServer ?? "local"}_{remoteDatabase}";

        /// <summary>
        /// Delimits a name for SQL text, doubling any ] inside it: a]b becomes [a]]b], and null
        /// gives [].
        /// </summary>
        private static string Quote(string? name) => "[" + name?.Replace("]", "]]") + "]";

        /// <summary>
        /// Copies each web order not yet saved in the ERP, with its lines, into the ERP's
        /// myoper_head / myfat_det (api_oper_id = the order's id), then marks it saved. Orders
        /// without lines yet are left for the next run.
        /// </summary>
        private const string SyncCommand = @"
BEGIN TRANSACTION;
INSERT INTO {erp}myoper_head (api_oper_id, order_id, operate_status, section_type_no, oper_time, int_oper_date,
    basic_acc_id, acc_uuid, acc_uu_name, acc_uu_address, tel1, email, pay_method_id, saraf_acc_id,
    oper_value, oper_net_value, tax_value, oper_net_value_with_tax, notes, location_code, location_name)
SELECT h.oper_id, 0, 0, h.section_type_no, h.oper_time, h.int_oper_date,
    h.basic_acc_id, h.acc_uuid, h.acc_uu_name, h.acc_uu_address, h.tel1, h.email, h.pay_method_id, h.saraf_acc_id,
    h.oper_value, h.oper_net_value, h.tax_value, h.oper_net_value_with_tax, h.notes, h.location_code, h.location_name
FROM dbo.api2_oper_head h
WHERE h.is_saved_in_server = 0
    AND EXISTS (SELECT 1 FROM dbo.api2_fat_det d WHERE d.oper_id = h.oper_id)
    AND NOT EXISTS (SELECT 1 FROM {erp}myoper_head m WHERE m.api_oper_id = h.oper_id);
INSERT INTO {erp}myfat_det (oper_id, unit_id, fat_qty, fat_price)
SELECT m.oper_id, d.unit_id, d.fat_qty, d.fat_price
FROM dbo.api2_fat_det d
JOIN dbo.api2_oper_head h ON h.oper_id = d.oper_id
JOIN {erp}myoper_head m ON m.api_oper_id = h.oper_id
WHERE h.is_saved_in_server = 0;
UPDATE dbo.api2_oper_head SET is_saved_in_server = 1
WHERE is_saved_in_server = 0
    AND EXISTS (SELECT 1 FROM {erp}myoper_head m WHERE m.api_oper_id = api2_oper_head.oper_id);
COMMIT TRANSACTION;";

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // Every decimal property defaults to decimal(18, 5): at most 13 digits before the
            // point and 5 after.
            configurationBuilder.Properties<decimal>().HavePrecision(18, 5);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            foreach (var method in new[] { nameof(GetMaxUnitConvertByTypeId), nameof(GetTotalApiReservedQtyByTypeId) })
            {
                // Each function keeps its C# method name under the dbo schema. GetMethod picks the
                // overload by parameter type, and if a signature changes it returns null and
                // HasDbFunction throws while the model is built.
                modelBuilder.HasDbFunction(typeof(AppDbContext).GetMethod(method, [typeof(int)])!).HasSchema("dbo").HasName(method);
                modelBuilder.HasDbFunction(typeof(AppDbContext).GetMethod(method, [typeof(int?)])!).HasSchema("dbo").HasName(method);
            }

            // ERP mirror: keys come from the ERP, never generated here.
            modelBuilder.Entity<Item>(e =>
            {
                // One Item row per unit, keyed on UnitId; UnitDetails is the dependent side of a
                // one-to-one on that same id.
                e.ToTable("api_items").HasKey(i => i.UnitId);
                e.HasOne(i => i.UnitDetails).WithOne().HasForeignKey<UnitDetails>(u => u.UnitId);
                // type_id is shared by every unit of a type, so the type-level rows are reached
                // without making it a key of Item.
                e.HasOne(i => i.TypeDetails).WithMany().HasForeignKey(i => i.TypeId).HasPrincipalKey(t => t.TypeId);
                // TypeDetails above and OfferDet here are joined on TypeId as an alternate key,
                // which EF treats as unique, so at most one row of each per TypeId can be tracked.
                // Both links are one-way: TypeDetails has no navigation back, and OfferDet.Item is
                // ignored below.
                e.HasOne(i => i.OfferDet).WithMany().HasForeignKey(i => i.TypeId).HasPrincipalKey(o => o.TypeId);
                // Many-to-many with TypeQuantity through the api_items_types_qtys view, using a
                // dictionary join entity keyed on (UnitId, QuantityId). TypeQuantity.Item is
                // ignored below, so this join is the only link between the two.
                e.HasMany(i => i.TypeQuantities).WithMany("ItemsOfType").UsingEntity<Dictionary<string, object>>("ItemTypeQuantity",
                    r => r.HasOne<TypeQuantity>().WithMany().HasForeignKey("QuantityId"),
                    l => l.HasOne<Item>().WithMany().HasForeignKey("UnitId"),
                    j => { j.ToView("api_items_types_qtys"); j.HasKey("UnitId", "QuantityId"); });
                // Same join pattern for property values, through the
                // api2_items_properties_values_units view keyed on (UnitId, ItemPropertyValueId).
                e.HasMany(i => i.PropertiesValues).WithMany("ItemsOfType").UsingEntity<Dictionary<string, object>>("ItemPropertyValueUnit",
                    r => r.HasOne<ItemPropertyValue>().WithMany().HasForeignKey("ItemPropertyValueId"),
                    l => l.HasOne<Item>().WithMany().HasForeignKey("UnitId"),
                    j => { j.ToView("api2_items_properties_values_units"); j.HasKey("UnitId", "ItemPropertyValueId"); });
                // Each FatDet references one unit through UnitId, and an Item lists its FatDets.
                e.HasMany(i => i.FatDets).WithOne(f => f.Item).HasForeignKey(f => f.UnitId);
            });
            modelBuilder.Entity<TypeQuantity>(e =>
            {
                // Keyed on QuantityId, the key the join above refers to.
                e.ToTable("api_types_qtys").HasKey(t => t.QuantityId);
                e.Ignore(t => t.Item);
            });
            // Group, Kind and Stor may each have one details row whose foreign key is the ERP id
            // (GroupId, KindId, StorId).
            modelBuilder.Entity<Group>().ToTable("api_groups")
                .HasOne(g => g.GroupDetails).WithOne().HasForeignKey<GroupDetails>(d => d.GroupId);
            modelBuilder.Entity<Kind>().ToTable("api_kinds")
                .HasOne(k => k.KindDetails).WithOne().HasForeignKey<KindDetails>(d => d.KindId);
            modelBuilder.Entity<Stor>().ToTable("api_stors")
                .HasOne(s => s.StorDetails).WithOne().HasForeignKey<StorDetails>(d => d.StorId);
            modelBuilder.Entity<Color>().ToTable("api_colors");
            modelBuilder.Entity<Size>().ToTable("api_sizes");
            // Offers are keyed on GenFileId, which OfferDet.TypeMoverId references below.
            modelBuilder.Entity<Offer>().ToTable("api_offers").HasKey(o => o.GenFileId);
            modelBuilder.Entity<OfferDet>(e =>
            {
                e.ToTable("api_offers_dets");
                e.HasOne(o => o.Offer).WithMany(o => o.OfferDets).HasForeignKey(o => o.TypeMoverId);
                e.Ignore(o => o.Item);
            });
            modelBuilder.Entity<Bank>().ToTable("api_banks").HasKey(b => b.GenAccId);
            modelBuilder.Entity<Hall>().ToTable("api_halls").HasKey(h => h.GenFileId);
            modelBuilder.Entity<Tawla>().ToTable("api_tawlas").HasKey(t => t.GenId);
            modelBuilder.Entity<PriceClass>().ToTable("api_price_classes").HasKey(p => p.PriceId);
            modelBuilder.Entity<Option>().ToTable("api_options");
            modelBuilder.Entity<ApiConstant>().ToTable("api_constants").HasKey(a => a.OptionId);
            modelBuilder.Entity<User>().ToTable("api_users");
            modelBuilder.Entity<UserPower>().ToTable("api_users_powers");
            // Power has no DbSet here; the mapping lets it be reached through Set<Power>() or
            // navigations.
            modelBuilder.Entity<Power>().ToTable("api_powers");

            // The API's own tables: keys are identities.
            modelBuilder.Entity<UnitDetails>().ToTable("api2_units_details");
            modelBuilder.Entity<TypeDetails>().ToTable("api2_types_details");
            modelBuilder.Entity<GroupDetails>().ToTable("api2_groups_details");
            modelBuilder.Entity<KindDetails>().ToTable("api2_kinds_details");
            // StorDetails has its own key, StorDetailId, while its link to Stor uses StorId, set
            // above.
            modelBuilder.Entity<StorDetails>().ToTable("api2_stors_details").HasKey(s => s.StorDetailId);
            modelBuilder.Entity<Property>().ToTable("api2_properties");
            modelBuilder.Entity<GroupProperty>().ToTable("api2_groups_properties");
            modelBuilder.Entity<PropertyOption>().ToTable("api2_properties_options").HasKey(o => o.OptionId);
            modelBuilder.Entity<ItemPropertyValue>(e =>
            {
                e.ToTable("api2_items_properties_values");
                // Values reach items only through the join view mapped under Item.
                e.Ignore(v => v.Item);
                // With NoAction, EF neither deletes nor nulls values when their option is deleted.
                e.HasOne(v => v.Option).WithMany().HasForeignKey(v => v.OptionId).OnDelete(DeleteBehavior.NoAction);
            });
            // The web order head that SyncCommand copies; its identity OperId reaches the ERP as
            // api_oper_id.
            modelBuilder.Entity<OperHead>().ToTable("api2_oper_head").HasKey(o => o.OperId);
            // Deleting a head through EF also deletes its tracked lines; SyncCommand copies only
            // heads that already have lines.
            modelBuilder.Entity<FatDet>().ToTable("api2_fat_det")
                .HasOne(f => f.OperHead).WithMany(o => o.FatDets).HasForeignKey(f => f.OperId).OnDelete(DeleteBehavior.Cascade);
            // Cart and wishlist rows load their Item by UnitId, with no collection back on Item.
            modelBuilder.Entity<Cart>().ToTable("api2_carts")
                .HasOne(c => c.Item).WithMany().HasForeignKey(c => c.UnitId);
            modelBuilder.Entity<Wishlist>().ToTable("api2_wishlists")
                .HasOne(w => w.Item).WithMany().HasForeignKey(w => w.UnitId);
            modelBuilder.Entity<Client>().ToTable("api2_clients");
            // A view over api2_clients, so a registered client is readable at once.
            modelBuilder.Entity<ClientInfo>().ToView("api2_clients_info").HasKey(c => c.ClientId);
            modelBuilder.Entity<Address>(e =>
            {
                e.ToTable("api2_addresses");
                // None of the three lookups cascades, so EF leaves addresses untouched when a
                // country, state or city is removed.
                e.HasOne(a => a.Country).WithMany(c => c.Addresses).HasForeignKey(a => a.CountryId).OnDelete(DeleteBehavior.NoAction);
                e.HasOne(a => a.State).WithMany(s => s.Addresses).HasForeignKey(a => a.StateId).OnDelete(DeleteBehavior.NoAction);
                e.HasOne(a => a.City).WithMany(c => c.Addresses).HasForeignKey(a => a.CityId).OnDelete(DeleteBehavior.NoAction);
            });
            modelBuilder.Entity<Country>().ToTable("api2_countries");
            modelBuilder.Entity<State>().ToTable("api2_states");
            // A city has at most one shipping price, tied to it by CityId, and removing the city
            // removes its price.
            modelBuilder.Entity<City>().ToTable("api2_cities")
                .HasOne(c => c.ShippingPrice).WithOne(s => s.City).HasForeignKey<ShippingPrice>(s => s.CityId).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Region>().ToTable("api2_regions");
            modelBuilder.Entity<ShippingPrice>().ToTable("api2_shipping_prices");
            modelBuilder.Entity<Setting>().ToTable("api2_settings");
            modelBuilder.Entity<SMSSettings>().ToTable("api2_sms_settings");
            modelBuilder.Entity<PaymentSettings>().ToTable("api2_payment_settings");
            modelBuilder.Entity<PaymentOptions>().ToTable("api2_payment_options");
            // BankId references Bank's key, GenAccId.
            modelBuilder.Entity<BankPaymentMethod>().ToTable("api2_bank_payment_methods")
                .HasOne(b => b.Bank).WithMany().HasForeignKey(b => b.BankId);
            modelBuilder.Entity<Payment>().ToTable("api2_payments");

            // Runs after all mappings above, join and view-mapped entities included, so every
            // column name comes from this rule.
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                // Decided by table name: api_items counts as ERP, but api2_ tables do not match
                // because their fourth character is 2. View-mapped entities have no table name and
                // count as not ERP.
                var erpMirror = entity.GetTableName()?.StartsWith("api_") == true;
                foreach (var property in entity.GetProperties())
                {
                    // Inserts _ before a capital that follows a lowercase letter or digit, or
                    // before a capital that starts a word after another capital, then lowercases:
                    // UnitId gives unit_id, IntCreatedDate gives int_created_date and XOrder gives
                    // x_order.
                    property.SetColumnName(Regex.Replace(property.Name,
                        "(?<=[a-z0-9])([A-Z])|(?<=[A-Z])([A-Z])(?=[a-z])", "_$1$2").ToLowerInvariant());
                    // The ERP leaves many text columns empty, so no string is required here.
                    if (property.ClrType == typeof(string) && !property.IsKey())
                        property.IsNullable = true;
                    // EF would otherwise treat a single integer key as store-generated, whereas
                    // ERP keys are copied in as given. The string rule above skips any key,
                    // alternate keys included; this rule touches primary keys only.
                    if (erpMirror && property.IsPrimaryKey())
                        property.ValueGenerated = Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never;
                }
            }
        }
    }
}
