-- Sample data for the SQL Server stand-in: the API database "ShopApi" (run after
-- src/Data/Schema/AppDb.sql on a fresh database). It is what a small shop already has on the ERP
-- side (the api_ mirror tables) plus one customer who already exists in the ERP. Every other
-- api2_ table stays empty: the API and its admin fill them. Consistent with ShopErp.sql.
--
-- Sample logins
--   Admin (api pass):  Admin#2026
--       stored in api_constants.api_pass as CryptoApi.EncryptTripleDES(" " + pass)
--   Customer:          Ahmed Hassan, email ahmed@example.com or phone 01001234567,
--                      password Pass#123 (verified, price class 1, ERP account 5001 with a
--                      statement in ShopErp)
--
-- Key ids
--   Groups 1 Drinks, 2 Snacks, 3 Cleaning; kinds 1 Soft drinks, 2 Juices, 3 Chips, 4 Detergents
--   (kind_id / color_id / size_id 0 = none).
--   Types (type_id: units)
--     101 Cola can 330 ml        1001 can (x1), 1002 box of 6 (x6)  - offer: 10% off
--     102 Orange juice 1 l       1003 bottle (x1)
--     103 Potato chips 45 g      1004 bag (x1), 1005 box of 12 (x12) - out of stock
--     104 Microfiber cloth       1006 piece (x1), 1007 pack of 3 (x3) - blue, large; store 2 only
--     105 Washing powder 3 kg    1008 pack (x1)
--   Stores 1 Main store, 2 Branch store. Price classes 1 Retail (out_price), 2 Half wholesale
--   (out_price2), 3 Wholesale (out_price3). Web user 1 (store 1, box 1101, employee 3001).

-- ---------------------------------------------------------------- catalogue
INSERT INTO [api_groups] ([group_id], [group_code], [group_name]) VALUES
    (1, 1, N'Drinks'),
    (2, 2, N'Snacks'),
    (3, 3, N'Cleaning');
GO

INSERT INTO [api_kinds] ([kind_id], [kind_code], [kind_name]) VALUES
    (1, 1, N'Soft drinks'),
    (2, 2, N'Juices'),
    (3, 3, N'Chips'),
    (4, 4, N'Detergents');
GO

INSERT INTO [api_colors] ([color_id], [color_code], [color_auto_code], [color_name], [name_eng], [note],
    [created_user_id], [update_user_id], [int_created_date], [int_update_date], [item_disc], [stoped]) VALUES
    (1, 1, 1, N'Red', N'Red', NULL, 1, 1, 20240101, 20240101, 0, 0),
    (2, 2, 2, N'Blue', N'Blue', NULL, 1, 1, 20240101, 20240101, 0, 0),
    (3, 3, 3, N'Green', N'Green', NULL, 1, 1, 20240101, 20240101, 0, 0);
GO

INSERT INTO [api_sizes] ([size_id], [name_eng], [update_user_id], [int_update_date], [size_code], [size_auto_code],
    [x_order], [size_name], [size_name_eng], [note], [created_user_id], [updated_user_id], [int_created_date],
    [int_updated_date], [stoped]) VALUES
    (1, N'Small', 1, 20240101, 1, 1, 1, N'Small', N'Small', NULL, 1, 1, 20240101, 20240101, 0),
    (2, N'Medium', 1, 20240101, 2, 2, 2, N'Medium', N'Medium', NULL, 1, 1, 20240101, 20240101, 0),
    (3, N'Large', 1, 20240101, 3, 3, 3, N'Large', N'Large', NULL, 1, 1, 20240101, 20240101, 0);
GO

-- Units. Prices are before tax: out_price = class 1, out_price2 = class 2, out_price3 = class 3
-- (out_price4..8 stay NULL, so those classes fall back to out_price). av_price / la_price are
-- the average and last purchase costs.
INSERT INTO [api_items] ([unit_id], [type_id], [item_id], [item_code], [item_name], [unit_barcode],
    [out_price], [out_price2], [out_price3], [av_price], [la_price], [unit_convert], [unit_name], [tax_per],
    [notes], [color_id], [size_id], [group_id], [kind_id]) VALUES
    (1001, 101, 1, N'DR-001', N'Cola Can 330 ml', N'6221031490011',
        10.00, 9.50, 9.00, 7.50, 7.60, 1, N'Can', 14, NULL, 0, 0, 1, 1),
    (1002, 101, 1, N'DR-001', N'Cola Can 330 ml', N'6221031490028',
        57.00, 54.00, 51.00, 45.00, 45.60, 6, N'Box of 6', 14, NULL, 0, 0, 1, 1),
    (1003, 102, 2, N'DR-002', N'عصير برتقال طبيعي 1 لتر', N'6223000510013',
        35.00, 33.25, 31.50, 26.00, 26.50, 1, N'زجاجة', 14, N'Orange juice 1 l', 0, 0, 1, 2),
    (1004, 103, 3, N'SN-001', N'Salted Potato Chips 45 g', N'6224008120014',
        8.00, 7.60, 7.20, 5.50, 5.50, 1, N'Bag', 14, NULL, 0, 1, 2, 3),
    (1005, 103, 3, N'SN-001', N'Salted Potato Chips 45 g', N'6224008120021',
        90.00, 85.50, 81.00, 66.00, 66.00, 12, N'Box of 12', 14, NULL, 0, 1, 2, 3),
    (1006, 104, 4, N'CL-001', N'Microfiber Cleaning Cloth 40x40', N'6225017340016',
        45.00, 42.75, 40.50, 30.00, 30.00, 1, N'Piece', 14, NULL, 2, 3, 3, 0),
    (1007, 104, 4, N'CL-001', N'Microfiber Cleaning Cloth 40x40', N'6225017340023',
        125.00, 118.75, 112.50, 85.00, 85.00, 3, N'Pack of 3', 14, NULL, 2, 3, 3, 0),
    (1008, 105, 5, N'CL-002', N'مسحوق غسيل أوتوماتيك 3 كجم', N'6226040050018',
        240.00, 228.00, 216.00, 180.00, 182.00, 1, N'عبوة', 14, N'Automatic washing powder 3 kg', 0, 3, 3, 4);
GO

-- ---------------------------------------------------------------- stores and stock
INSERT INTO [api_stors] ([stor_id], [stor_code], [stor_name]) VALUES
    (1, 1, N'Main store'),
    (2, 2, N'Branch store');
GO

-- Stock per type per store in base units (current_quantity = in_qty - out_qty).
-- 101: 168 cans (28 boxes); 102: 52; 103: out of stock; 104: 30, in store 2 only; 105: 35.
INSERT INTO [api_types_qtys] ([quantity_id], [type_id], [item_id], [stor_id], [current_quantity], [no_in_quantity],
    [type_quantity_id], [year_id], [in_qty], [out_qty], [in_cost], [out_cost], [min_qty], [max_qty],
    [last_oper_code], [last_date], [last_date_time]) VALUES
    (1, 101, 1, 1, 120, 0, 1, 2026, 300, 180, 2250.00, 1350.00, 24, 600, 1003, '2026-03-20', NULL),
    (2, 101, 1, 2, 48, 0, 2, 2026, 96, 48, 720.00, 360.00, 12, 240, 1003, '2026-03-20', NULL),
    (3, 102, 2, 1, 40, 0, 3, 2026, 60, 20, 1560.00, 520.00, 6, 120, 1002, '2026-02-14', NULL),
    (4, 102, 2, 2, 12, 0, 4, 2026, 24, 12, 624.00, 312.00, 6, 60, 1002, '2026-02-14', NULL),
    (5, 103, 3, 1, 0, 0, 5, 2026, 120, 120, 660.00, 660.00, 12, 240, 1002, '2026-02-14', NULL),
    (6, 103, 3, 2, 0, 0, 6, 2026, 48, 48, 264.00, 264.00, 12, 120, 1002, '2026-02-14', NULL),
    (7, 104, 4, 2, 30, 0, 7, 2026, 40, 10, 1200.00, 300.00, 5, 100, 1003, '2026-03-20', NULL),
    (8, 105, 5, 1, 25, 0, 8, 2026, 40, 15, 7200.00, 2700.00, 5, 80, 1003, '2026-03-20', NULL),
    (9, 105, 5, 2, 10, 0, 9, 2026, 12, 2, 2160.00, 360.00, 3, 30, 1003, '2026-03-20', NULL);
GO

-- ---------------------------------------------------------------- price classes and the offer
-- The price logic understands classes 1 to 8 (1 = out_price, n = out_pricen).
INSERT INTO [api_price_classes] ([price_id], [price_name], [disc_per]) VALUES
    (1, N'Retail', 0),
    (2, N'Half wholesale', 5),
    (3, N'Wholesale', 10);
GO

-- The one current offer (client_times is a rowversion and is filled by the server).
INSERT INTO [api_offers] ([gen_file_id], [gen_file_auto_code], [gen_file_code], [gen_file_name], [gen_file_name_eng],
    [note], [created_user_id], [update_user_id], [int_created_date], [int_update_date], [am_class_id],
    [is_active_over], [int_over_start_date], [int_over_end_date]) VALUES
    (1, 1, 1, N'Cola 10% off', N'Cola 10% off', N'10% off every Cola unit', 1, 1, 20240101, 20240101, NULL,
        1, 20240101, 20351231);
GO

-- 10% off type 101 (both units); over_price_id -30 keeps the customer's own price class.
INSERT INTO [api_offers_dets] ([id], [type_mover_id], [type_id], [use_limited_qty], [limited_qty], [over_qty],
    [over_price_id], [is_fixed_price], [over_free_qty], [over_per], [forbid_use_powers], [over_qty2],
    [over_price_id2], [over_free_qty2], [over_per2], [over_qty3], [over_price_id3], [over_free_qty3],
    [over_per3]) VALUES
    (1, 1, 101, 0, 0, 1, -30, 0, 0, 10, 0, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
GO

-- ---------------------------------------------------------------- ERP users and powers
-- The first user (lowest user_id) is the web user the API creates its orders as.
INSERT INTO [api_users] ([user_id], [user_code], [user_name], [password], [def_stor_id], [def_am_acc_id],
    [def_employ_acc_id], [def_box_acc_id], [fat_disc_kind], [fat_max_per], [fat_max_discc_value],
    [allow_change_def_employ], [allow_change_def_stor], [allow_change_def_box], [edit_password], [branch_id],
    [comp_id], [def_saraf_acc_id], [allow_change_def_saraf]) VALUES
    (1, 1, N'web', NULL, 1, 5000, 3001, 1101, 0, 0, 0, 0, 0, 0, NULL, 1, 1, 0, 0),
    (2, 2, N'cashier', NULL, 2, 5000, 3002, 1102, 0, 5, 50, 0, 0, 0, NULL, 1, 1, 0, 0);
GO

INSERT INTO [api_powers] ([power_id], [power_name], [eng_power_name], [power_code], [def_state]) VALUES
    (510, N'السماح بالبيع بالسالب', N'Allow sale with minus store quantity', N'allow_sale_with_minus_store_qty', N'0'),
    (520, N'السماح بخصم على الفاتورة', N'Allow invoice discount', N'allow_fat_discount', N'0'),
    (530, N'السماح بتعديل سعر البيع', N'Allow changing the sale price', N'allow_change_sale_price', N'0');
GO

-- The web user may not sell below zero stock (510 = '0') but may give invoice discounts (520 = '1').
INSERT INTO [api_users_powers] ([id], [power_id], [user_id], [power_state]) VALUES
    (1, 510, 1, N'0'),
    (2, 520, 1, N'1');
GO

-- ---------------------------------------------------------------- banks, halls, tables, options
INSERT INTO [api_banks] ([gen_acc_id], [acc_id], [acc_name]) VALUES
    (1, 1201, N'National Bank of Egypt'),
    (2, 1202, N'Banque Misr');
GO

INSERT INTO [api_halls] ([gen_file_id], [gen_file_code], [gen_file_name]) VALUES
    (1, 1, N'Main hall'),
    (2, 2, N'Terrace');
GO

INSERT INTO [api_tawlas] ([gen_id], [gen_code], [gen_name], [hall_id], [is_busy], [is_special_tawla]) VALUES
    (1, 1, N'Table 1', 1, 0, 0),
    (2, 2, N'Table 2', 1, 0, 0),
    (3, 3, N'VIP table', 2, 0, 1);
GO

INSERT INTO [api_options] ([option_id], [option_code], [option_nsame], [option_value]) VALUES
    (1, N'tax_per', N'Default VAT %', 14),
    (2, N'price_decimals', N'Price decimal places', 2),
    (3, N'max_fat_disc_per', N'Maximum invoice discount %', 10);
GO

-- api_pass = CryptoApi.EncryptTripleDES(" " + "Admin#2026"), computed by running that method.
INSERT INTO [api_constants] ([option_id], [is_api_db], [api_pass], [allow_transfer_code], [outer_server_name],
    [outer_db_name], [allow_add_am_from_mobyle], [bigin_date], [end_date]) VALUES
    (1, 1, N'JvTjepj1fS9uOSkz0kTMtQ==', NULL, NULL, N'ShopErp', 1, N'2026-01-01', N'2026-12-31');
GO

-- ---------------------------------------------------------------- the customer
-- Already in the ERP (account 5001, statement in ShopErp); cur_balance is the ERP balance
-- after the last movement there.
SET IDENTITY_INSERT [api2_clients] ON;
INSERT INTO [api2_clients] ([client_id], [name], [email], [phone_number], [password], [verification_code],
    [is_email_verified], [has_account_report], [price_id], [uuid], [pay_by_cash_only], [am_id], [am_code],
    [acc_id], [employ_acc_id], [tax_file_no], [tax_record_no], [national_no], [max_credit], [cur_balance],
    [day_id], [city_name], [country_name], [address], [acc_barcode], [kest_value], [int_kest_date],
    [total_kest_value], [is_web_acc], [has_saved_in_server], [int_last_visit_date], [location_code]) VALUES
    (1, N'Ahmed Hassan', N'ahmed@example.com', N'01001234567', N'Pass#123', NULL,
        1, 1, 1, N'3f2b8c1e-7d4a-4e9b-9c21-5a6d8e0f1b23', 0, 1, 1001,
        5001, 3001, NULL, NULL, NULL, 5000, 1016.90,
        NULL, N'Cairo', N'Egypt', N'12 Abbas El Akkad St, Nasr City', NULL, NULL, NULL,
        NULL, 0, 1, NULL, NULL);
SET IDENTITY_INSERT [api2_clients] OFF;
GO
