-- Sample data for the SQL Server stand-in: the ERP database "ShopErp" (run after
-- src/Data/Schema/ErpDb.sql on a fresh database). Consistent with ShopApi.sql: the same units,
-- and the account statement of the sample customer Ahmed Hassan (acc_id 5001).
--
-- Accounts: 5001 Ahmed Hassan (customer), 1101 cash box (web user's box), 4101 sales,
-- 2201 VAT payable, 3901 opening balances. Balances are debit minus credit.
--
-- No ERP order is included, so get_reside_reserve_qty_by_type_id is 0 for every type. The function
-- counts only web orders copied in by the sync job (api_oper_id <> 0) and subtracts invoices made
-- from orders (order_id <> 0): an order made in the ERP itself (api_oper_id 0) is not counted, so a
-- partial invoice of it would make the reservation negative, and a copied web order would need an
-- api2_oper_head row in ShopApi (left empty) and would clash with the first real web order.
-- The invoices below are plain ERP sales (api_oper_id 0, order_id 0), which the function ignores.

-- ---------------------------------------------------------------- units (as api_items)
INSERT INTO [myitems_units] ([unit_id], [type_id], [unit_convert]) VALUES
    (1001, 101, 1),
    (1002, 101, 6),
    (1003, 102, 1),
    (1004, 103, 1),
    (1005, 103, 12),
    (1006, 104, 1),
    (1007, 104, 3),
    (1008, 105, 1);
GO

-- ---------------------------------------------------------------- operations of account 5001
-- section_type_no: 194 opening balance (left out of the statement's sums), 10 sales invoice,
-- 20 cash receipt. pay_method_id: 1 cash, 2 on account. operate_status 1 = done.
SET IDENTITY_INSERT [myoper_head] ON;
INSERT INTO [myoper_head] ([oper_id], [api_oper_id], [order_id], [operate_status], [section_type_no], [oper_type_name],
    [oper_code], [oper_time], [int_oper_date], [basic_acc_id], [acc_uuid], [acc_uu_name], [acc_uu_address], [tel1],
    [email], [pay_method_id], [saraf_acc_id], [oper_value], [oper_net_value], [tax_value], [oper_net_value_with_tax],
    [notes], [location_code], [location_name]) VALUES
    (1, 0, 0, 1, 194, N'Opening balance', 1, N'08:00:00', 20260101, 5001, NULL, N'Ahmed Hassan', NULL, N'01001234567',
        N'ahmed@example.com', NULL, NULL, 1500.00, 1500.00, 0, 1500.00, N'Opening balance 2026', NULL, NULL),
    (2, 0, 0, 1, 10, N'Sales invoice', 1001, N'10:30:00', 20260115, 5001, NULL, N'Ahmed Hassan', NULL, N'01001234567',
        N'ahmed@example.com', 2, NULL, 1770.00, 1770.00, 247.80, 2017.80, NULL, NULL, NULL),
    (3, 0, 0, 1, 20, N'Cash receipt', 501, N'12:15:00', 20260201, 5001, NULL, N'Ahmed Hassan', NULL, N'01001234567',
        N'ahmed@example.com', 1, NULL, 3000.00, 3000.00, 0, 3000.00, NULL, NULL, NULL),
    (4, 0, 0, 1, 10, N'Sales invoice', 1002, N'16:45:00', 20260214, 5001, NULL, N'Ahmed Hassan', NULL, N'01001234567',
        N'ahmed@example.com', 2, NULL, 820.00, 820.00, 114.80, 934.80, NULL, NULL, NULL),
    (5, 0, 0, 1, 20, N'Cash receipt', 502, N'09:20:00', 20260305, 5001, NULL, N'Ahmed Hassan', NULL, N'01001234567',
        N'ahmed@example.com', 1, NULL, 1000.00, 1000.00, 0, 1000.00, NULL, NULL, NULL),
    (6, 0, 0, 1, 10, N'Sales invoice', 1003, N'18:05:00', 20260320, 5001, NULL, N'Ahmed Hassan', NULL, N'01001234567',
        N'ahmed@example.com', 2, NULL, 495.00, 495.00, 69.30, 564.30, NULL, NULL, NULL);
SET IDENTITY_INSERT [myoper_head] OFF;
GO

-- Invoice lines (prices before tax, 14% VAT on top).
INSERT INTO [myfat_det] ([oper_id], [unit_id], [fat_qty], [fat_price]) VALUES
    (2, 1002, 10, 57.00),
    (2, 1008, 5, 240.00),
    (4, 1005, 4, 90.00),
    (4, 1003, 6, 35.00),
    (4, 1007, 2, 125.00),
    (6, 1001, 12, 10.00),
    (6, 1006, 3, 45.00),
    (6, 1008, 1, 240.00);
GO

-- Account movements, each with the account's running balance after it (date/time order).
-- 5001: 1500.00, 3517.80, 517.80, 1452.60, 452.60, 1016.90. Without the opening balance the
-- statement sums to debit 3516.90 and credit 4000.00: 1500.00 + 3516.90 - 4000.00 = 1016.90.
INSERT INTO [myoper_det] ([oper_id], [acc_id], [int_oper_det_date], [debit], [credit], [balance_after], [notes]) VALUES
    (1, 5001, 20260101, 1500.00, 0, 1500.00, N'Opening balance 2026'),
    (1, 3901, 20260101, 0, 1500.00, -1500.00, N'Opening balance 2026 - Ahmed Hassan'),
    (2, 5001, 20260115, 2017.80, 0, 3517.80, N'Sales invoice 1001'),
    (2, 4101, 20260115, 0, 1770.00, -1770.00, N'Sales invoice 1001 - Ahmed Hassan'),
    (2, 2201, 20260115, 0, 247.80, -247.80, N'VAT on sales invoice 1001'),
    (3, 5001, 20260201, 0, 3000.00, 517.80, N'Cash receipt 501'),
    (3, 1101, 20260201, 3000.00, 0, 3000.00, N'Cash receipt 501 - Ahmed Hassan'),
    (4, 5001, 20260214, 934.80, 0, 1452.60, N'Sales invoice 1002'),
    (4, 4101, 20260214, 0, 820.00, -2590.00, N'Sales invoice 1002 - Ahmed Hassan'),
    (4, 2201, 20260214, 0, 114.80, -362.60, N'VAT on sales invoice 1002'),
    (5, 5001, 20260305, 0, 1000.00, 452.60, N'Cash receipt 502'),
    (5, 1101, 20260305, 1000.00, 0, 4000.00, N'Cash receipt 502 - Ahmed Hassan'),
    (6, 5001, 20260320, 564.30, 0, 1016.90, N'Sales invoice 1003'),
    (6, 4101, 20260320, 0, 495.00, -3085.00, N'Sales invoice 1003 - Ahmed Hassan'),
    (6, 2201, 20260320, 0, 69.30, -431.90, N'VAT on sales invoice 1003');
GO
