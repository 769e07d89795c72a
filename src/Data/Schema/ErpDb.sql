-- Schema of the ERP database as this API sees it (OuterDbContext, the account statement and the
-- sync job): operation headers and lines, account movements, the statement view and the reserved
-- quantity function. Run once on a new database.

-- The units of the ERP's items (the API mirrors them as api_items).
CREATE TABLE [myitems_units] (
    [unit_id] int NOT NULL,
    [type_id] int NOT NULL,
    [unit_convert] decimal(18,5) NOT NULL,
    CONSTRAINT [PK_myitems_units] PRIMARY KEY ([unit_id])
);
GO

CREATE TABLE [myoper_head] (
    [oper_id] int NOT NULL IDENTITY,
    -- The web order this operation was copied from (0 when it was made in the ERP).
    [api_oper_id] int NOT NULL DEFAULT 0,
    -- The order an invoice was made from (0 for the order itself).
    [order_id] int NOT NULL DEFAULT 0,
    [operate_status] tinyint NULL,
    [section_type_no] int NULL,
    [oper_type_name] nvarchar(100) NULL,
    [oper_code] int NULL,
    [oper_time] nvarchar(20) NULL,
    [int_oper_date] int NULL,
    [basic_acc_id] int NULL,
    [acc_uuid] nvarchar(100) NULL,
    [acc_uu_name] nvarchar(max) NULL,
    [acc_uu_address] nvarchar(max) NULL,
    [tel1] nvarchar(50) NULL,
    [email] nvarchar(200) NULL,
    [pay_method_id] tinyint NULL,
    [saraf_acc_id] int NULL,
    [oper_value] decimal(18,5) NULL,
    [oper_net_value] decimal(18,5) NULL,
    [tax_value] decimal(18,5) NULL,
    [oper_net_value_with_tax] decimal(18,5) NULL,
    [notes] nvarchar(max) NULL,
    [location_code] nvarchar(max) NULL,
    [location_name] nvarchar(max) NULL,
    CONSTRAINT [PK_myoper_head] PRIMARY KEY ([oper_id])
);
GO

CREATE INDEX [IX_myoper_head_api_oper_id] ON [myoper_head] ([api_oper_id]);
GO

CREATE TABLE [myfat_det] (
    [fat_det_id] int NOT NULL IDENTITY,
    [oper_id] int NOT NULL,
    [unit_id] int NOT NULL,
    [fat_qty] decimal(18,5) NOT NULL,
    [fat_price] decimal(18,5) NULL,
    CONSTRAINT [PK_myfat_det] PRIMARY KEY ([fat_det_id]),
    CONSTRAINT [FK_myfat_det_myoper_head_oper_id] FOREIGN KEY ([oper_id]) REFERENCES [myoper_head] ([oper_id]) ON DELETE CASCADE
);
GO

-- Account movements: one row per account an operation touches, with the running balance after it.
CREATE TABLE [myoper_det] (
    [oper_det_id] int NOT NULL IDENTITY,
    [oper_id] int NOT NULL,
    [acc_id] int NOT NULL,
    [int_oper_det_date] int NOT NULL,
    [debit] decimal(18,5) NULL,
    [credit] decimal(18,5) NULL,
    [balance_after] decimal(18,5) NULL,
    [notes] nvarchar(max) NULL,
    CONSTRAINT [PK_myoper_det] PRIMARY KEY ([oper_det_id]),
    CONSTRAINT [FK_myoper_det_myoper_head_oper_id] FOREIGN KEY ([oper_id]) REFERENCES [myoper_head] ([oper_id]) ON DELETE CASCADE
);
GO

CREATE INDEX [IX_myoper_det_acc_id] ON [myoper_det] ([acc_id], [int_oper_det_date]);
GO

-- The account statement: each movement with its operation's header.
CREATE VIEW [vvv_oper_det_with_oper_head_for_acc] AS
SELECT
    d.[debit] AS [debit],
    d.[credit] AS [credit],
    d.[acc_id] AS [acc_id],
    d.[balance_after] AS [balance_after],
    N'' AS [acc_name],
    d.[int_oper_det_date] AS [int_oper_det_date],
    CAST(NULL AS decimal(18,5)) AS [oper_profit],
    ISNULL(d.[notes], N'') AS [notes],
    N'' AS [mst_no],
    N'' AS [benef_name],
    N'' AS [bank_name],
    CAST(NULL AS tinyint) AS [is_form_for_fat],
    N'' AS [pay_method_name2],
    N'' AS [client_acc_name2],
    N'' AS [stor_name2],
    h.[section_type_no] AS [section_type_no],
    h.[oper_id] AS [oper_id],
    CAST(NULL AS int) AS [trans_id],
    ISNULL(h.[oper_type_name], N'') AS [oper_type_name],
    CAST(d.[int_oper_det_date] AS nvarchar(8)) AS [oper_date],
    N'' AS [basic_acc_code],
    N'' AS [basic_acc_name],
    h.[oper_code] AS [oper_code],
    CAST(NULL AS int) AS [oper_auto_code],
    N'' AS [created_user_name],
    CAST(0 AS tinyint) AS [snd_status],
    CAST(NULL AS int) AS [created_user_id],
    CAST(NULL AS int) AS [oper_head_times],
    N'' AS [notes2],
    CAST(NULL AS int) AS [client_acc_id],
    ISNULL(h.[oper_time], N'') AS [oper_time],
    N'' AS [mow_fat_no],
    N'' AS [mow_fat_date],
    N'' AS [oper_due_date],
    d.[oper_det_id] AS [oper_det_id],
    CAST(NULL AS decimal(18,5)) AS [eng_debit],
    CAST(NULL AS decimal(18,5)) AS [eng_credit],
    N'' AS [employ_name],
    CAST(NULL AS int) AS [employ_id],
    N'' AS [currency_name],
    CAST(NULL AS decimal(18,5)) AS [currency_unit_convert],
    CAST(NULL AS decimal(18,5)) AS [eng_balance_after],
    CAST(NULL AS decimal(18,5)) AS [det_currency_unit_convert],
    ISNULL(h.[tax_value], 0) AS [tax_value],
    CAST(NULL AS int) AS [s_branch_id],
    CAST(NULL AS decimal(18,5)) AS [cash_value],
    CAST(NULL AS int) AS [det_currency_id],
    h.[basic_acc_id] AS [basic_acc_id],
    CAST(NULL AS int) AS [basic_oper_id],
    CAST(NULL AS int) AS [cost_man_id],
    CAST(NULL AS int) AS [cost_group_id],
    CAST(NULL AS int) AS [cost_oper_id],
    CAST(NULL AS int) AS [client_cost_oper_id],
    CAST(NULL AS int) AS [saraf_basic_oper_id],
    CAST(NULL AS int) AS [contract_id],
    CAST(NULL AS smallint) AS [comp_id],
    h.[oper_value] AS [oper_value],
    h.[oper_net_value] AS [oper_net_value],
    h.[oper_net_value_with_tax] AS [oper_net_value_with_tax],
    CAST(0 AS decimal(18,5)) AS [tax_value2],
    N'' AS [extend_basic_acc_name],
    CAST(0 AS tinyint) AS [is_debit_basic_acc],
    CAST(0 AS tinyint) AS [is_multi_oper_det],
    N'' AS [c_name],
    N'' AS [edit_c_name],
    CAST(NULL AS int) AS [ext_acc_id],
    CAST(NULL AS int) AS [ext_acc_id2],
    CAST(NULL AS int) AS [analysis_code],
    N'' AS [analysis_name],
    CAST(NULL AS int) AS [master_section_type_no],
    N'' AS [ext_oper_type_name],
    CAST(NULL AS int) AS [ext_oper_id],
    h.[pay_method_id] AS [pay_method_id],
    CAST(NULL AS decimal(18,5)) AS [oper_disc_value],
    CAST(0 AS decimal(18,5)) AS [expense_value],
    CAST(0 AS decimal(18,5)) AS [saraf_cash_value],
    CAST(NULL AS int) AS [glink_stor_id],
    N'' AS [glink_stor_name],
    N'' AS [branch_name],
    CAST(NULL AS tinyint) AS [is_review],
    CAST(NULL AS int) AS [branch_id],
    N'' AS [modi_oper_date],
    N'' AS [multi_notes],
    N'' AS [acc_code]
FROM [myoper_det] d
JOIN [myoper_head] h ON h.[oper_id] = d.[oper_id];
GO

-- Quantity of a type (in base units) held by ERP orders not yet invoiced: the lines of the web
-- orders copied in (not rejected) less the lines of the invoices made from orders.
CREATE FUNCTION [dbo].[get_reside_reserve_qty_by_type_id] (@type_id int)
RETURNS decimal(18,5)
AS
BEGIN
    RETURN (SELECT ISNULL(SUM(CASE WHEN h.[order_id] = 0 THEN f.[fat_qty] ELSE -f.[fat_qty] END * u.[unit_convert]), 0)
            FROM [myfat_det] f
            JOIN [myoper_head] h ON h.[oper_id] = f.[oper_id]
            JOIN [myitems_units] u ON u.[unit_id] = f.[unit_id]
            WHERE u.[type_id] = @type_id
                AND ((h.[api_oper_id] <> 0 AND h.[order_id] = 0 AND ISNULL(h.[operate_status], 0) <> 2) OR h.[order_id] <> 0));
END
GO
