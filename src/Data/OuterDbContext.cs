/*
 * Maps an Entity Framework Core context onto two linked tables, one read-only view of account
 * report rows and two keyless result shapes used for raw SQL. OnModelCreating first gives every
 * decimal property in the model a precision and scale of 18 and 5. It then maps each entity's
 * properties to the snake_case columns of its table or view. Operation heads own their detail rows
 * through OperId, with cascade delete. GetResideReserveQtyAsync reads a scalar database function
 * through the keyless DummyResults set and falls back to zero.
 */
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Data {
    public class OuterDbContext : DbContext {
        /// <summary>
        /// The options, including provider and connection, come from the caller, usually dependency
        /// injection, and are only passed on to the base context.
        /// </summary>
        public OuterDbContext(DbContextOptions<OuterDbContext> options) : base(options) { }

        public virtual DbSet<MyOperHead> OperHeads { get; set; }
        public virtual DbSet<MyFatDet> FatDets { get; set; }
        public virtual DbSet<AccountReport> AccountReports { get; set; }
        /// <summary>
        /// Keyless shape with no table, used only as the row type for the scalar query in
        /// GetResideReserveQtyAsync, so the SQL must alias its column to match the Value property.
        /// </summary>
        public virtual DbSet<DummyResult> DummyResults { get; set; }
        /// <summary>
        /// Keyless shape with no column mapping of its own, so raw SQL feeding it must return
        /// columns named like its properties.
        /// </summary>
        public virtual DbSet<Dtos.AccountReport.SumResult> SumResults { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder) {
            base.OnModelCreating(modelBuilder);

            // Walks every entity type already in the model, including the view and keyless shapes,
            // and sets decimal and nullable-decimal properties to decimal(18,5), which holds 13
            // integer and 5 fraction digits. A precision set later on one specific property would
            // replace this default, because those calls come after the loop.
            foreach (var entity in modelBuilder.Model.GetEntityTypes()) {
                foreach (var property in entity.GetProperties()) {
                    if (property.ClrType == typeof(decimal) || property.ClrType == typeof(decimal?)) {
                        property.SetPrecision(18);
                        property.SetScale(5);
                    }
                }
            }

            // With no key, these rows are never tracked or saved; they only come back from FromSql
            // queries.
            modelBuilder.Entity<DummyResult>().HasNoKey();
            
            modelBuilder.Entity<MyOperHead>(entity => {
                // OperId is the primary key and the column the detail rows point at; ApiOperId and
                // OrderId are plain columns.
                entity.ToTable("myoper_head")
                      .HasKey(e => e.OperId);

                entity.Property(e => e.ApiOperId).HasColumnName("api_oper_id");
                entity.Property(e => e.OperId).HasColumnName("oper_id");
                entity.Property(e => e.OrderId).HasColumnName("order_id");
                entity.Property(e => e.OperStatus).HasColumnName("operate_status");

                // One head has many detail rows whose OperId is the foreign key. Cascade means
                // deleting a head through the context also deletes its tracked details, and a
                // schema built from this model puts ON DELETE CASCADE on that key.
                entity.HasMany(e => e.FatDets)
                      .WithOne(e => e.OperHead)
                      .HasForeignKey(e => e.OperId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<MyFatDet>(entity => {
                // FatDetId is the detail key; OperId below uses the same column name as the head's
                // key, and the relationship above binds it.
                entity.ToTable("myfat_det")
                      .HasKey(e => e.FatDetId);

                entity.Property(e => e.FatDetId).HasColumnName("fat_det_id");
                entity.Property(e => e.OperId).HasColumnName("oper_id");
                entity.Property(e => e.UnitId).HasColumnName("unit_id");
                entity.Property(e => e.FatQty).HasColumnName("fat_qty");
            });

            modelBuilder.Entity<AccountReport>(entity => {
                // The view has no key, so its rows are read-only and untracked. ToView also keeps
                // migrations from trying to create it as a table.
                entity.HasNoKey();
                entity.ToView("vvv_oper_det_with_oper_head_for_acc");

                // Each property is mapped by hand to a view column; a column renamed or dropped in
                // the view must be changed here too, or queries fail when they select it.
                entity.Property(e => e.Debit).HasColumnName("debit");
                entity.Property(e => e.Credit).HasColumnName("credit");
                entity.Property(e => e.AccId).HasColumnName("acc_id");
                entity.Property(e => e.BalanceAfter).HasColumnName("balance_after");
                entity.Property(e => e.AccName).HasColumnName("acc_name");
                entity.Property(e => e.IntOperDetDate).HasColumnName("int_oper_det_date");
                entity.Property(e => e.OperProfit).HasColumnName("oper_profit");
                entity.Property(e => e.Notes).HasColumnName("notes");
                entity.Property(e => e.MstNo).HasColumnName("mst_no");
                entity.Property(e => e.BenefName).HasColumnName("benef_name");
                entity.Property(e => e.ModiOperDate).HasColumnName("modi_oper_date");
                entity.Property(e => e.BankName).HasColumnName("bank_name");
                entity.Property(e => e.IsFormForFat).HasColumnName("is_form_for_fat");
                entity.Property(e => e.PayMethodName2).HasColumnName("pay_method_name2");
                entity.Property(e => e.ClientAccName2).HasColumnName("client_acc_name2");
                entity.Property(e => e.StorName2).HasColumnName("stor_name2");
                entity.Property(e => e.SectionTypeNo).HasColumnName("section_type_no");
                entity.Property(e => e.OperId).HasColumnName("oper_id");
                entity.Property(e => e.TransId).HasColumnName("trans_id");
                entity.Property(e => e.OperTypeName).HasColumnName("oper_type_name");
                entity.Property(e => e.OperDate).HasColumnName("oper_date");
                entity.Property(e => e.BasicAccCode).HasColumnName("basic_acc_code");
                entity.Property(e => e.BasicAccName).HasColumnName("basic_acc_name");
                entity.Property(e => e.OperCode).HasColumnName("oper_code");
                entity.Property(e => e.OperAutoCode).HasColumnName("oper_auto_code");
                entity.Property(e => e.CreatedUserName).HasColumnName("created_user_name");
                entity.Property(e => e.SndStatus).HasColumnName("snd_status");
                entity.Property(e => e.CreatedUserId).HasColumnName("created_user_id");
                entity.Property(e => e.OperHeadTimes).HasColumnName("oper_head_times");
                entity.Property(e => e.Notes2).HasColumnName("notes2");
                entity.Property(e => e.MultiNotes).HasColumnName("multi_notes");
                entity.Property(e => e.ClientAccId).HasColumnName("client_acc_id");
                entity.Property(e => e.OperTime).HasColumnName("oper_time");
                entity.Property(e => e.MowFatNo).HasColumnName("mow_fat_no");
                entity.Property(e => e.MowFatDate).HasColumnName("mow_fat_date");
                entity.Property(e => e.OperDueDate).HasColumnName("oper_due_date");
                entity.Property(e => e.OperDetId).HasColumnName("oper_det_id");
                entity.Property(e => e.EngDebit).HasColumnName("eng_debit");
                entity.Property(e => e.EngCredit).HasColumnName("eng_credit");
                entity.Property(e => e.EmployName).HasColumnName("employ_name");
                entity.Property(e => e.EmployId).HasColumnName("employ_id");
                entity.Property(e => e.CurrencyName).HasColumnName("currency_name");
                // Currency conversion factors are decimals too, so the loop above rounds them to
                // five fraction digits like the money columns.
                entity.Property(e => e.CurrencyUnitConvert).HasColumnName("currency_unit_convert");
                entity.Property(e => e.EngBalanceAfter).HasColumnName("eng_balance_after");
                entity.Property(e => e.DetCurrencyUnitConvert).HasColumnName("det_currency_unit_convert");
                entity.Property(e => e.TaxValue).HasColumnName("tax_value");
                entity.Property(e => e.SBranchId).HasColumnName("s_branch_id");
                entity.Property(e => e.CashValue).HasColumnName("cash_value");
                entity.Property(e => e.DetCurrencyId).HasColumnName("det_currency_id");
                entity.Property(e => e.BasicAccId).HasColumnName("basic_acc_id");
                entity.Property(e => e.BasicOperId).HasColumnName("basic_oper_id");
                entity.Property(e => e.CostManId).HasColumnName("cost_man_id");
                entity.Property(e => e.CostGroupId).HasColumnName("cost_group_id");
                entity.Property(e => e.CostOperId).HasColumnName("cost_oper_id");
                entity.Property(e => e.ClientCostOperId).HasColumnName("client_cost_oper_id");
                entity.Property(e => e.SarafBasicOperId).HasColumnName("saraf_basic_oper_id");
                entity.Property(e => e.ContractId).HasColumnName("contract_id");
                entity.Property(e => e.AccCode).HasColumnName("acc_code");
                entity.Property(e => e.CompId).HasColumnName("comp_id");
                entity.Property(e => e.OperValue).HasColumnName("oper_value");
                entity.Property(e => e.OperNetValue).HasColumnName("oper_net_value");
                entity.Property(e => e.OperNetValueWithTax).HasColumnName("oper_net_value_with_tax");
                entity.Property(e => e.TaxValue2).HasColumnName("tax_value2");
                entity.Property(e => e.ExtendBasicAccName).HasColumnName("extend_basic_acc_name");
                entity.Property(e => e.IsDebitBasicAcc).HasColumnName("is_debit_basic_acc");
                entity.Property(e => e.IsMultiOperDet).HasColumnName("is_multi_oper_det");
                entity.Property(e => e.CName).HasColumnName("c_name");
                entity.Property(e => e.EditCName).HasColumnName("edit_c_name");
                entity.Property(e => e.ExtAccId).HasColumnName("ext_acc_id");
                entity.Property(e => e.ExtAccId2).HasColumnName("ext_acc_id2");
                entity.Property(e => e.AnalysisCode).HasColumnName("analysis_code");
                entity.Property(e => e.AnalysisName).HasColumnName("analysis_name");
                entity.Property(e => e.MasterSectionTypeNo).HasColumnName("master_section_type_no");
                entity.Property(e => e.ExtOperTypeName).HasColumnName("ext_oper_type_name");
                entity.Property(e => e.ExtOperId).HasColumnName("ext_oper_id");
                entity.Property(e => e.PayMethodId).HasColumnName("pay_method_id");
                entity.Property(e => e.OperDiscValue).HasColumnName("oper_disc_value");
                entity.Property(e => e.ExpenseValue).HasColumnName("expense_value");
                entity.Property(e => e.SarafCashValue).HasColumnName("saraf_cash_value");
                entity.Property(e => e.GlinkStorId).HasColumnName("glink_stor_id");
                entity.Property(e => e.GlinkStorName).HasColumnName("glink_stor_name");
                entity.Property(e => e.BranchName).HasColumnName("branch_name");
                entity.Property(e => e.IsReview).HasColumnName("is_review");
                entity.Property(e => e.BranchId).HasColumnName("branch_id");
            });

            // Needs HasNoKey because the type has no key property the conventions could pick up,
            // and model validation rejects an entity without one.
            modelBuilder.Entity<Dtos.AccountReport.SumResult>().HasNoKey();
        }

        /// <summary>
        /// Returns the reserve quantity for one type from a scalar function. The interpolated
        /// typeId is sent as a database parameter rather than pasted into the text.
        /// FirstOrDefaultAsync makes the provider wrap the SELECT in an outer query that takes one
        /// row, which works because the SQL is a single plain SELECT.
        /// </summary>
        public async Task<decimal> GetResideReserveQtyAsync(int typeId) {
            // AsNoTracking keeps the context from holding on to the throwaway row, so repeated
            // calls leave no state behind.
            var result = await DummyResults
                .FromSqlInterpolated($"SELECT dbo.get_reside_reserve_qty_by_type_id({typeId}) AS Value")
                .AsNoTracking()
                .FirstOrDefaultAsync();
            // When no row comes back, result is null and the method returns 0; for example, a
            // query yielding nothing gives 0m instead of throwing.
            return result?.Value ?? 0m;
        }
    }
}
