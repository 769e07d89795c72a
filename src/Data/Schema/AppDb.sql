-- Schema of the API database (AppDbContext): the api_ objects mirrored from the ERP and the
-- api2_ tables this API writes. Run once on a new database.

CREATE TABLE [api_banks] (
    [gen_acc_id] int NOT NULL,
    [acc_id] int NOT NULL,
    [acc_name] nvarchar(max) NULL,
    CONSTRAINT [PK_api_banks] PRIMARY KEY ([gen_acc_id])
);
GO

CREATE TABLE [api_colors] (
    [color_id] int NOT NULL,
    [color_code] int NULL,
    [color_auto_code] int NULL,
    [color_name] nvarchar(max) NULL,
    [name_eng] nvarchar(max) NULL,
    [note] nvarchar(max) NULL,
    [created_user_id] int NULL,
    [update_user_id] int NULL,
    [int_created_date] int NULL,
    [int_update_date] int NULL,
    [item_disc] decimal(18,5) NULL,
    [stoped] tinyint NULL,
    CONSTRAINT [PK_api_colors] PRIMARY KEY ([color_id])
);
GO

CREATE TABLE [api_constants] (
    [option_id] int NOT NULL,
    [is_api_db] tinyint NULL,
    [api_pass] nvarchar(max) NULL,
    [allow_transfer_code] nvarchar(max) NULL,
    [outer_server_name] nvarchar(max) NULL,
    [outer_db_name] nvarchar(max) NULL,
    [allow_add_am_from_mobyle] tinyint NULL,
    [bigin_date] nvarchar(max) NULL,
    [end_date] nvarchar(max) NULL,
    CONSTRAINT [PK_api_constants] PRIMARY KEY ([option_id])
);
GO

CREATE TABLE [api_groups] (
    [group_id] int NOT NULL,
    [group_code] int NULL,
    [group_name] nvarchar(max) NULL,
    CONSTRAINT [PK_api_groups] PRIMARY KEY ([group_id])
);
GO

CREATE TABLE [api_halls] (
    [gen_file_id] int NOT NULL,
    [gen_file_code] int NULL,
    [gen_file_name] nvarchar(max) NULL,
    CONSTRAINT [PK_api_halls] PRIMARY KEY ([gen_file_id])
);
GO

CREATE TABLE [api_kinds] (
    [kind_id] int NOT NULL,
    [kind_code] int NULL,
    [kind_name] nvarchar(max) NULL,
    CONSTRAINT [PK_api_kinds] PRIMARY KEY ([kind_id])
);
GO

CREATE TABLE [api_offers] (
    [gen_file_id] int NOT NULL,
    [gen_file_auto_code] int NULL,
    [gen_file_code] int NULL,
    [gen_file_name] nvarchar(max) NULL,
    [gen_file_name_eng] nvarchar(max) NULL,
    [note] nvarchar(max) NULL,
    [created_user_id] int NULL,
    [update_user_id] int NULL,
    [int_created_date] int NULL,
    [int_update_date] int NULL,
    [client_times] rowversion NOT NULL,
    [am_class_id] int NULL,
    [is_active_over] tinyint NULL,
    [int_over_start_date] int NULL,
    [int_over_end_date] int NULL,
    CONSTRAINT [PK_api_offers] PRIMARY KEY ([gen_file_id])
);
GO

CREATE TABLE [api_options] (
    [option_id] int NOT NULL,
    [option_code] nvarchar(max) NULL,
    [option_nsame] nvarchar(max) NULL,
    [option_value] decimal(18,5) NULL,
    CONSTRAINT [PK_api_options] PRIMARY KEY ([option_id])
);
GO

CREATE TABLE [api_powers] (
    [power_id] int NOT NULL,
    [power_name] nvarchar(max) NULL,
    [eng_power_name] nvarchar(max) NULL,
    [power_code] nvarchar(max) NULL,
    [def_state] nvarchar(max) NULL,
    CONSTRAINT [PK_api_powers] PRIMARY KEY ([power_id])
);
GO

CREATE TABLE [api_price_classes] (
    [price_id] bigint NOT NULL,
    [price_name] nvarchar(max) NULL,
    [disc_per] decimal(18,5) NULL,
    CONSTRAINT [PK_api_price_classes] PRIMARY KEY ([price_id])
);
GO

CREATE TABLE [api_sizes] (
    [size_id] int NOT NULL,
    [name_eng] nvarchar(max) NULL,
    [update_user_id] int NULL,
    [int_update_date] int NULL,
    [size_code] int NULL,
    [size_auto_code] int NULL,
    [x_order] int NULL,
    [size_name] nvarchar(max) NULL,
    [size_name_eng] nvarchar(max) NULL,
    [note] nvarchar(max) NULL,
    [created_user_id] int NULL,
    [updated_user_id] int NULL,
    [int_created_date] int NULL,
    [int_updated_date] int NULL,
    [stoped] tinyint NULL,
    CONSTRAINT [PK_api_sizes] PRIMARY KEY ([size_id])
);
GO

CREATE TABLE [api_stors] (
    [stor_id] int NOT NULL,
    [stor_code] int NOT NULL,
    [stor_name] nvarchar(max) NULL,
    CONSTRAINT [PK_api_stors] PRIMARY KEY ([stor_id])
);
GO

CREATE TABLE [api_tawlas] (
    [gen_id] int NOT NULL,
    [gen_code] int NULL,
    [gen_name] nvarchar(max) NULL,
    [hall_id] int NULL,
    [is_busy] int NULL,
    [is_special_tawla] tinyint NULL,
    CONSTRAINT [PK_api_tawlas] PRIMARY KEY ([gen_id])
);
GO

CREATE TABLE [api_users] (
    [user_id] int NOT NULL,
    [user_code] int NULL,
    [user_name] nvarchar(max) NULL,
    [password] nvarchar(max) NULL,
    [def_stor_id] int NULL,
    [def_am_acc_id] int NULL,
    [def_employ_acc_id] int NULL,
    [def_box_acc_id] int NULL,
    [fat_disc_kind] tinyint NULL,
    [fat_max_per] decimal(18,5) NULL,
    [fat_max_discc_value] decimal(18,5) NULL,
    [allow_change_def_employ] tinyint NULL,
    [allow_change_def_stor] tinyint NULL,
    [allow_change_def_box] tinyint NULL,
    [edit_password] nvarchar(max) NULL,
    [branch_id] int NULL,
    [comp_id] int NULL,
    [def_saraf_acc_id] int NULL,
    [allow_change_def_saraf] tinyint NULL,
    CONSTRAINT [PK_api_users] PRIMARY KEY ([user_id])
);
GO

CREATE TABLE [api2_clients] (
    [client_id] int NOT NULL IDENTITY,
    [name] nvarchar(max) NULL,
    [email] nvarchar(max) NULL,
    [phone_number] nvarchar(max) NULL,
    [password] nvarchar(max) NULL,
    [verification_code] nvarchar(max) NULL,
    [is_email_verified] bit NOT NULL,
    [has_account_report] bit NOT NULL,
    [price_id] int NOT NULL,
    [uuid] nvarchar(max) NULL,
    -- Filled from the ERP once the client is synchronised.
    [pay_by_cash_only] tinyint NULL,
    [am_id] int NULL,
    [am_code] int NULL,
    [acc_id] int NULL,
    [employ_acc_id] int NULL,
    [tax_file_no] nvarchar(max) NULL,
    [tax_record_no] nvarchar(max) NULL,
    [national_no] nvarchar(max) NULL,
    [max_credit] decimal(18,5) NULL,
    [cur_balance] decimal(18,5) NULL,
    [day_id] int NULL,
    [city_name] nvarchar(max) NULL,
    [country_name] nvarchar(max) NULL,
    [address] nvarchar(max) NULL,
    [acc_barcode] nvarchar(max) NULL,
    [kest_value] decimal(18,5) NULL,
    [int_kest_date] int NULL,
    [total_kest_value] decimal(18,5) NULL,
    [is_web_acc] tinyint NULL,
    [has_saved_in_server] tinyint NULL,
    [int_last_visit_date] int NULL,
    [location_code] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_clients] PRIMARY KEY ([client_id])
);
GO

CREATE TABLE [api2_countries] (
    [country_id] int NOT NULL IDENTITY,
    [country_name] nvarchar(max) NULL,
    [country_code] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_countries] PRIMARY KEY ([country_id])
);
GO

CREATE TABLE [api2_oper_head] (
    [oper_id] int NOT NULL IDENTITY,
    [section_type_no] int NULL,
    [oper_code] int NULL,
    [oper_time] nvarchar(max) NULL,
    [basic_acc_id] int NULL,
    [client_acc_id] int NULL,
    [employ_id] int NULL,
    [created_user_id] int NULL,
    [int_created_date] int NULL,
    [int_oper_date] int NULL,
    [int_oper_due_date] int NULL,
    [oper_value] decimal(18,5) NULL,
    [oper_disc_per] decimal(18,5) NULL,
    [oper_disc_value] decimal(18,5) NULL,
    [oper_add_per] decimal(18,5) NULL,
    [oper_add_value] decimal(18,5) NULL,
    [oper_net_value] decimal(18,5) NULL,
    [cash_value] decimal(18,5) NULL,
    [reside_value] decimal(18,5) NULL,
    [tax_per] decimal(18,5) NULL,
    [tax_value] decimal(18,5) NULL,
    [oper_net_value_with_tax] decimal(18,5) NULL,
    [oper_expense_value] decimal(18,5) NULL,
    [oper_net_value_with_tax_and_exp] decimal(18,5) NULL,
    [oper_profit] decimal(18,5) NULL,
    [is_form_for_fat] tinyint NULL,
    [is_form_has_affect_on_stock] tinyint NULL,
    [is_form_for_output_stock] tinyint NULL,
    [stor_id] int NULL,
    [comp_id] int NULL,
    [branch_id] int NULL,
    [is_saved_in_server] tinyint NULL,
    [refrence_id] nvarchar(max) NULL,
    [save_error_mes] nvarchar(max) NULL,
    [sender_oper_id] int NULL,
    [is_review_from_sender] tinyint NULL,
    [is_sender_complete_status] tinyint NULL,
    [is_for_price_with_tax] tinyint NULL,
    [notes] nvarchar(max) NULL,
    [location_code] nvarchar(max) NULL,
    [location_name] nvarchar(max) NULL,
    [extend_time] datetime2 NULL,
    [extend_time2] datetime2 NULL,
    [oper_disc_value_with_tax] decimal(18,5) NULL,
    [oper_add_value_with_tax] decimal(18,5) NULL,
    [in_stor_id] int NULL,
    [saraf_acc_id] int NULL,
    [saraf_cash_value] decimal(18,5) NULL,
    [pay_method_id] tinyint NULL,
    [acc_uuid] nvarchar(max) NULL,
    [acc_uu_name] nvarchar(max) NULL,
    [acc_uu_address] nvarchar(max) NULL,
    [city_id] int NULL,
    [country_id] int NULL,
    [address_id] int NULL,
    [address_uuid] nvarchar(max) NULL,
    [tax_file_no] nvarchar(max) NULL,
    [tax_record_no] nvarchar(max) NULL,
    [national_no] nvarchar(max) NULL,
    [pay_by_cash_only] tinyint NULL,
    [tel1] nvarchar(max) NULL,
    [price_id] int NULL,
    [employ_acc_id] int NULL,
    [email] nvarchar(max) NULL,
    [acc_barcode] nvarchar(max) NULL,
    [order_state] tinyint NULL,
    [is_web] tinyint NULL,
    CONSTRAINT [PK_api2_oper_head] PRIMARY KEY ([oper_id])
);
GO

CREATE TABLE [api2_payment_options] (
    [id] int NOT NULL IDENTITY,
    [is_cash_on_delivery_enabled] bit NOT NULL,
    [is_online_payment_enabled] bit NOT NULL,
    [allowed_online_payment_methods] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_payment_options] PRIMARY KEY ([id])
);
GO

CREATE TABLE [api2_payment_settings] (
    [id] int NOT NULL IDENTITY,
    [api_key] nvarchar(max) NULL,
    [secret_key] nvarchar(max) NULL,
    [test_api_key] nvarchar(max) NULL,
    [test_secret_key] nvarchar(max) NULL,
    [is_live] bit NOT NULL,
    [merchant_id] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_payment_settings] PRIMARY KEY ([id])
);
GO

CREATE TABLE [api2_payments] (
    [payment_id] int NOT NULL IDENTITY,
    [client_id] int NOT NULL,
    [transaction_id] nvarchar(max) NULL,
    [merchant_order_id] nvarchar(max) NULL,
    [address_id] int NOT NULL,
    [location_code] nvarchar(max) NULL,
    [location_name] nvarchar(max) NULL,
    [amount] decimal(18,5) NOT NULL,
    [payment_method] nvarchar(max) NULL,
    [status] nvarchar(max) NULL,
    [notes] nvarchar(max) NULL,
    [created_at] datetime2 NOT NULL,
    [updated_at] datetime2 NOT NULL,
    CONSTRAINT [PK_api2_payments] PRIMARY KEY ([payment_id])
);
GO

CREATE TABLE [api2_properties] (
    [property_id] int NOT NULL IDENTITY,
    [name] nvarchar(max) NULL,
    [property_type] int NOT NULL,
    [value_type] nvarchar(max) NULL,
    [unit] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_properties] PRIMARY KEY ([property_id])
);
GO

CREATE TABLE [api2_settings] (
    [setting_id] int NOT NULL IDENTITY,
    [setting_key] nvarchar(max) NULL,
    [setting_name] nvarchar(max) NULL,
    [setting_value] nvarchar(max) NULL,
    [value_type] nvarchar(max) NULL,
    [ui_type] nvarchar(max) NULL,
    [updated_at] datetime2 NOT NULL,
    CONSTRAINT [PK_api2_settings] PRIMARY KEY ([setting_id])
);
GO

CREATE TABLE [api2_sms_settings] (
    [id] int NOT NULL IDENTITY,
    [username] nvarchar(max) NULL,
    [password] nvarchar(max) NULL,
    [sender_id] nvarchar(max) NULL,
    [use_sms_verification] bit NOT NULL,
    CONSTRAINT [PK_api2_sms_settings] PRIMARY KEY ([id])
);
GO

CREATE TABLE [api2_types_details] (
    [type_details_id] int NOT NULL IDENTITY,
    [type_id] int NOT NULL,
    [info_url] nvarchar(max) NULL,
    [video_url] nvarchar(max) NULL,
    [description] nvarchar(max) NULL,
    [item_barcode] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_types_details] PRIMARY KEY ([type_details_id]),
    CONSTRAINT [AK_api2_types_details_type_id] UNIQUE ([type_id])
);
GO

CREATE TABLE [api2_bank_payment_methods] (
    [id] int NOT NULL IDENTITY,
    [bank_id] int NOT NULL,
    [payment_method_code] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_bank_payment_methods] PRIMARY KEY ([id])
);
GO

CREATE TABLE [api2_groups_details] (
    [group_details_id] int NOT NULL IDENTITY,
    [group_id] int NOT NULL,
    [new_group_name] nvarchar(max) NULL,
    [is_stopped] bit NOT NULL,
    CONSTRAINT [PK_api2_groups_details] PRIMARY KEY ([group_details_id])
);
GO

CREATE TABLE [api2_kinds_details] (
    [kind_details_id] int NOT NULL IDENTITY,
    [kind_id] int NOT NULL,
    [new_kind_name] nvarchar(max) NULL,
    [is_stopped] bit NOT NULL,
    CONSTRAINT [PK_api2_kinds_details] PRIMARY KEY ([kind_details_id])
);
GO

CREATE TABLE [api_offers_dets] (
    [id] int NOT NULL,
    [type_mover_id] int NOT NULL,
    [type_id] int NOT NULL,
    [use_limited_qty] tinyint NULL,
    [limited_qty] decimal(18,5) NULL,
    [over_qty] decimal(18,5) NULL,
    [over_price_id] int NULL,
    [is_fixed_price] tinyint NULL,
    [over_free_qty] decimal(18,5) NULL,
    [over_per] decimal(18,5) NULL,
    [forbid_use_powers] tinyint NULL,
    [over_qty2] decimal(18,5) NULL,
    [over_price_id2] int NULL,
    [over_free_qty2] decimal(18,5) NULL,
    [over_per2] decimal(18,5) NULL,
    [over_qty3] decimal(18,5) NULL,
    [over_price_id3] int NULL,
    [over_free_qty3] decimal(18,5) NULL,
    [over_per3] decimal(18,5) NULL,
    CONSTRAINT [PK_api_offers_dets] PRIMARY KEY ([id]),
    CONSTRAINT [AK_api_offers_dets_type_id] UNIQUE ([type_id])
);
GO

CREATE TABLE [api_types_qtys] (
    [quantity_id] int NOT NULL,
    [type_id] int NOT NULL,
    [item_id] int NULL,
    [stor_id] int NOT NULL,
    [current_quantity] decimal(18,5) NULL,
    [no_in_quantity] decimal(18,5) NULL,
    [type_quantity_id] int NOT NULL,
    [year_id] int NULL,
    [in_qty] decimal(18,5) NULL,
    [out_qty] decimal(18,5) NULL,
    [in_cost] decimal(18,5) NULL,
    [out_cost] decimal(18,5) NULL,
    [min_qty] decimal(18,5) NULL,
    [max_qty] decimal(18,5) NULL,
    [last_oper_code] int NULL,
    [last_date] date NULL,
    [last_date_time] int NULL,
    CONSTRAINT [PK_api_types_qtys] PRIMARY KEY ([quantity_id])
);
GO

CREATE TABLE [api2_stors_details] (
    [stor_detail_id] int NOT NULL IDENTITY,
    [stor_id] int NOT NULL,
    [is_stopped] bit NOT NULL,
    CONSTRAINT [PK_api2_stors_details] PRIMARY KEY ([stor_detail_id])
);
GO

CREATE TABLE [api_users_powers] (
    [id] int NOT NULL,
    [power_id] int NOT NULL,
    [user_id] int NOT NULL,
    [power_state] nvarchar(max) NULL,
    CONSTRAINT [PK_api_users_powers] PRIMARY KEY ([id])
);
GO

CREATE TABLE [api2_states] (
    [state_id] int NOT NULL IDENTITY,
    [state_name] nvarchar(max) NULL,
    [state_code] nvarchar(max) NULL,
    [country_id] int NOT NULL,
    CONSTRAINT [PK_api2_states] PRIMARY KEY ([state_id]),
    CONSTRAINT [FK_api2_states_api2_countries_country_id] FOREIGN KEY ([country_id]) REFERENCES [api2_countries] ([country_id]) ON DELETE CASCADE
);
GO

CREATE TABLE [api2_groups_properties] (
    [group_property_id] int NOT NULL IDENTITY,
    [group_id] int NULL,
    [property_id] int NOT NULL,
    CONSTRAINT [PK_api2_groups_properties] PRIMARY KEY ([group_property_id]),
    CONSTRAINT [FK_api2_groups_properties_api2_properties_property_id] FOREIGN KEY ([property_id]) REFERENCES [api2_properties] ([property_id]) ON DELETE CASCADE
);
GO

CREATE TABLE [api_items] (
    [unit_id] int NOT NULL,
    [type_id] int NULL,
    [item_id] int NULL,
    [item_code] nvarchar(max) NULL,
    [item_name] nvarchar(max) NULL,
    [unit_barcode] nvarchar(max) NULL,
    [gen_low_out_per] decimal(18,5) NULL,
    [out_price] decimal(18,5) NOT NULL,
    [low_out_per] decimal(18,5) NULL,
    [out_price2] decimal(18,5) NULL,
    [low_out_per2] decimal(18,5) NULL,
    [out_price3] decimal(18,5) NULL,
    [low_out_per3] decimal(18,5) NULL,
    [out_price4] decimal(18,5) NULL,
    [low_out_per4] decimal(18,5) NULL,
    [out_price5] decimal(18,5) NULL,
    [low_out_per5] decimal(18,5) NULL,
    [out_price6] decimal(18,5) NULL,
    [low_out_per6] decimal(18,5) NULL,
    [out_price7] decimal(18,5) NULL,
    [low_out_per7] decimal(18,5) NULL,
    [out_price8] decimal(18,5) NULL,
    [low_out_per8] decimal(18,5) NULL,
    [mar_price] decimal(18,5) NULL,
    [def_over_price] decimal(18,5) NULL,
    [av_price] decimal(18,5) NULL,
    [la_price] decimal(18,5) NULL,
    [unit_convert] decimal(18,5) NULL,
    [unit_name] nvarchar(max) NULL,
    [tax_per] decimal(18,5) NOT NULL,
    [notes] nvarchar(max) NULL,
    [color_id] int NULL,
    [size_id] int NULL,
    [group_id] int NULL,
    [kind_id] int NULL,
    CONSTRAINT [PK_api_items] PRIMARY KEY ([unit_id])
);
GO

CREATE TABLE [api2_cities] (
    [city_id] int NOT NULL IDENTITY,
    [city_name] nvarchar(max) NULL,
    [state_id] int NOT NULL,
    CONSTRAINT [PK_api2_cities] PRIMARY KEY ([city_id]),
    CONSTRAINT [FK_api2_cities_api2_states_state_id] FOREIGN KEY ([state_id]) REFERENCES [api2_states] ([state_id]) ON DELETE CASCADE
);
GO

CREATE TABLE [api2_properties_options] (
    [option_id] int NOT NULL IDENTITY,
    [value] nvarchar(max) NULL,
    [group_property_id] int NOT NULL,
    [property_option_id] int NOT NULL,
    [option_value] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_properties_options] PRIMARY KEY ([option_id]),
    CONSTRAINT [FK_api2_properties_options_api2_groups_properties_group_property_id] FOREIGN KEY ([group_property_id]) REFERENCES [api2_groups_properties] ([group_property_id]) ON DELETE CASCADE
);
GO

CREATE TABLE [api2_carts] (
    [cart_id] int NOT NULL IDENTITY,
    [client_id] int NULL,
    [session_id] nvarchar(max) NULL,
    [unit_id] int NOT NULL,
    [quantity] decimal(18,5) NOT NULL,
    [added_date] datetime2 NOT NULL,
    CONSTRAINT [PK_api2_carts] PRIMARY KEY ([cart_id])
);
GO

CREATE TABLE [api2_fat_det] (
    [fat_det_id] int NOT NULL IDENTITY,
    [oper_id] int NULL,
    [unit_id] int NULL,
    [unit_convert] decimal(18,5) NULL,
    [fat_item_no] int NULL,
    [fat_qty] decimal(18,5) NULL,
    [modi_fat_qty] decimal(18,5) NULL,
    [done_fat_qty] decimal(18,5) NULL,
    [fat_price] decimal(18,5) NULL,
    [fat_disc_per] decimal(18,5) NULL,
    [fat_disc_value] decimal(18,5) NULL,
    [fat_disc_per2] decimal(18,5) NULL,
    [fat_disc_value2] decimal(18,5) NULL,
    [fat_disc_per3] decimal(18,5) NULL,
    [fat_disc_value3] decimal(18,5) NULL,
    [fat_add_per] decimal(18,5) NULL,
    [fat_add_value] decimal(18,5) NULL,
    [fat_add_price_value] decimal(18,5) NULL,
    [fat_disc_price] decimal(18,5) NULL,
    [fat_net_price] decimal(18,5) NULL,
    [fat_value] decimal(18,5) NULL,
    [fat_net_value] decimal(18,5) NULL,
    [profit] decimal(18,5) NULL,
    [free_qty] decimal(18,5) NULL,
    [notes] nvarchar(max) NULL,
    [fat_price_with_tax] decimal(18,5) NULL,
    [fat_disc_value_with_tax] decimal(18,5) NULL,
    [fat_value_with_tax] decimal(18,5) NULL,
    CONSTRAINT [PK_api2_fat_det] PRIMARY KEY ([fat_det_id]),
    CONSTRAINT [FK_api2_fat_det_api2_oper_head_oper_id] FOREIGN KEY ([oper_id]) REFERENCES [api2_oper_head] ([oper_id]) ON DELETE CASCADE
);
GO

CREATE TABLE [api2_units_details] (
    [unit_details_id] int NOT NULL IDENTITY,
    [unit_id] int NOT NULL,
    [diff_qty] decimal(18,5) NULL,
    [max_qty] decimal(18,5) NULL,
    [alert_qty] decimal(18,5) NULL,
    [unit_decimal_format] tinyint NULL,
    [default_qty] decimal(18,5) NULL,
    [step_qty] decimal(18,5) NULL,
    [has_quantity_options] bit NULL,
    [is_stopped] bit NULL,
    CONSTRAINT [PK_api2_units_details] PRIMARY KEY ([unit_details_id])
);
GO

CREATE TABLE [api2_wishlists] (
    [wishlist_id] int NOT NULL IDENTITY,
    [client_id] int NULL,
    [session_id] nvarchar(max) NULL,
    [unit_id] int NOT NULL,
    [added_date] datetime2 NOT NULL,
    CONSTRAINT [PK_api2_wishlists] PRIMARY KEY ([wishlist_id])
);
GO

CREATE TABLE [api2_addresses] (
    [address_id] int NOT NULL IDENTITY,
    [client_id] int NOT NULL,
    [full_name] nvarchar(max) NULL,
    [phone_number] nvarchar(max) NULL,
    [country_id] int NOT NULL,
    [state_id] int NOT NULL,
    [city_id] int NOT NULL,
    [street_address] nvarchar(max) NULL,
    [notes] nvarchar(max) NULL,
    [is_default] bit NOT NULL,
    [created_at] datetime2 NOT NULL,
    [updated_at] datetime2 NULL,
    CONSTRAINT [PK_api2_addresses] PRIMARY KEY ([address_id]),
    CONSTRAINT [FK_api2_addresses_api2_cities_city_id] FOREIGN KEY ([city_id]) REFERENCES [api2_cities] ([city_id]),
    CONSTRAINT [FK_api2_addresses_api2_countries_country_id] FOREIGN KEY ([country_id]) REFERENCES [api2_countries] ([country_id]),
    CONSTRAINT [FK_api2_addresses_api2_states_state_id] FOREIGN KEY ([state_id]) REFERENCES [api2_states] ([state_id])
);
GO

CREATE TABLE [api2_regions] (
    [region_id] int NOT NULL IDENTITY,
    [city_id] int NOT NULL,
    [region_name] nvarchar(max) NULL,
    CONSTRAINT [PK_api2_regions] PRIMARY KEY ([region_id]),
    CONSTRAINT [FK_api2_regions_api2_cities_city_id] FOREIGN KEY ([city_id]) REFERENCES [api2_cities] ([city_id]) ON DELETE CASCADE
);
GO

CREATE TABLE [api2_shipping_prices] (
    [id] int NOT NULL IDENTITY,
    [city_id] int NULL,
    [price] decimal(18,5) NULL,
    CONSTRAINT [PK_api2_shipping_prices] PRIMARY KEY ([id]),
    CONSTRAINT [FK_api2_shipping_prices_api2_cities_city_id] FOREIGN KEY ([city_id]) REFERENCES [api2_cities] ([city_id]) ON DELETE CASCADE
);
GO

CREATE TABLE [api2_items_properties_values] (
    [item_property_value_id] int NOT NULL IDENTITY,
    [type_id] int NOT NULL,
    [group_property_id] int NOT NULL,
    [value] nvarchar(max) NULL,
    [option_id] int NULL,
    CONSTRAINT [PK_api2_items_properties_values] PRIMARY KEY ([item_property_value_id]),
    CONSTRAINT [FK_api2_items_properties_values_api2_groups_properties_group_property_id] FOREIGN KEY ([group_property_id]) REFERENCES [api2_groups_properties] ([group_property_id]) ON DELETE CASCADE,
    CONSTRAINT [FK_api2_items_properties_values_api2_properties_options_option_id] FOREIGN KEY ([option_id]) REFERENCES [api2_properties_options] ([option_id])
);
GO

CREATE INDEX [IX_api_items_color_id] ON [api_items] ([color_id]);
GO

CREATE INDEX [IX_api_items_group_id] ON [api_items] ([group_id]);
GO

CREATE INDEX [IX_api_items_kind_id] ON [api_items] ([kind_id]);
GO

CREATE INDEX [IX_api_items_size_id] ON [api_items] ([size_id]);
GO

CREATE INDEX [IX_api_items_type_id] ON [api_items] ([type_id]);
GO

CREATE INDEX [IX_api_offers_dets_type_mover_id] ON [api_offers_dets] ([type_mover_id]);
GO

CREATE INDEX [IX_api_types_qtys_stor_id] ON [api_types_qtys] ([stor_id]);
GO

CREATE INDEX [IX_api_users_powers_power_id] ON [api_users_powers] ([power_id]);
GO

CREATE INDEX [IX_api_users_powers_user_id] ON [api_users_powers] ([user_id]);
GO

CREATE INDEX [IX_api2_addresses_city_id] ON [api2_addresses] ([city_id]);
GO

CREATE INDEX [IX_api2_addresses_country_id] ON [api2_addresses] ([country_id]);
GO

CREATE INDEX [IX_api2_addresses_state_id] ON [api2_addresses] ([state_id]);
GO

CREATE INDEX [IX_api2_bank_payment_methods_bank_id] ON [api2_bank_payment_methods] ([bank_id]);
GO

CREATE INDEX [IX_api2_carts_unit_id] ON [api2_carts] ([unit_id]);
GO

CREATE INDEX [IX_api2_cities_state_id] ON [api2_cities] ([state_id]);
GO

CREATE INDEX [IX_api2_fat_det_oper_id] ON [api2_fat_det] ([oper_id]);
GO

CREATE INDEX [IX_api2_fat_det_unit_id] ON [api2_fat_det] ([unit_id]);
GO

CREATE UNIQUE INDEX [IX_api2_groups_details_group_id] ON [api2_groups_details] ([group_id]);
GO

CREATE INDEX [IX_api2_groups_properties_group_id] ON [api2_groups_properties] ([group_id]);
GO

CREATE INDEX [IX_api2_groups_properties_property_id] ON [api2_groups_properties] ([property_id]);
GO

CREATE INDEX [IX_api2_items_properties_values_group_property_id] ON [api2_items_properties_values] ([group_property_id]);
GO

CREATE INDEX [IX_api2_items_properties_values_option_id] ON [api2_items_properties_values] ([option_id]);
GO

CREATE UNIQUE INDEX [IX_api2_kinds_details_kind_id] ON [api2_kinds_details] ([kind_id]);
GO

CREATE INDEX [IX_api2_properties_options_group_property_id] ON [api2_properties_options] ([group_property_id]);
GO

CREATE INDEX [IX_api2_regions_city_id] ON [api2_regions] ([city_id]);
GO

CREATE UNIQUE INDEX [IX_api2_shipping_prices_city_id] ON [api2_shipping_prices] ([city_id]) WHERE [city_id] IS NOT NULL;
GO

CREATE INDEX [IX_api2_states_country_id] ON [api2_states] ([country_id]);
GO

CREATE UNIQUE INDEX [IX_api2_stors_details_stor_id] ON [api2_stors_details] ([stor_id]);
GO

CREATE UNIQUE INDEX [IX_api2_units_details_unit_id] ON [api2_units_details] ([unit_id]);
GO

CREATE INDEX [IX_api2_wishlists_unit_id] ON [api2_wishlists] ([unit_id]);
GO

-- Units joined to the stock rows and property values of their type (Item.TypeQuantities and
-- Item.PropertiesValues are keyed by type_id, which several units share).
CREATE VIEW [api_items_types_qtys] AS
SELECT i.[unit_id], q.[quantity_id]
FROM [api_items] i
JOIN [api_types_qtys] q ON q.[type_id] = i.[type_id];
GO

CREATE VIEW [api2_items_properties_values_units] AS
SELECT i.[unit_id], v.[item_property_value_id]
FROM [api_items] i
JOIN [api2_items_properties_values] v ON v.[type_id] = i.[type_id];
GO

-- Clients as the storefront reads them: readable as soon as a client registers.
CREATE VIEW [api2_clients_info] AS
SELECT c.[client_id], c.[name], c.[email], c.[phone_number], c.[is_email_verified], c.[verification_code],
    c.[has_account_report], ISNULL(c.[pay_by_cash_only], 0) AS [pay_by_cash_only], c.[password], c.[price_id],
    c.[uuid], c.[am_id], c.[am_code], c.[acc_id], c.[employ_acc_id], c.[tax_file_no], c.[tax_record_no],
    c.[national_no], c.[max_credit], c.[cur_balance], c.[day_id], c.[city_name], c.[country_name], c.[address],
    c.[acc_barcode], c.[kest_value], c.[int_kest_date], c.[total_kest_value], c.[is_web_acc],
    c.[has_saved_in_server], c.[int_last_visit_date], c.[location_code]
FROM [api2_clients] c;
GO

-- Stock of a type in base units, over the stores that are not stopped.
CREATE FUNCTION [dbo].[GetTotalQtyInStockByTypeId] (@type_id int)
RETURNS decimal(18,5)
AS
BEGIN
    RETURN (SELECT ISNULL(SUM(q.[current_quantity]), 0)
            FROM [api_types_qtys] q
            LEFT JOIN [api2_stors_details] sd ON sd.[stor_id] = q.[stor_id]
            WHERE q.[type_id] = @type_id AND ISNULL(sd.[is_stopped], 0) = 0);
END
GO

-- The largest unit of a type.
CREATE FUNCTION [dbo].[GetMaxUnitConvertByTypeId] (@type_id int)
RETURNS decimal(18,5)
AS
BEGIN
    RETURN (SELECT ISNULL(MAX([unit_convert]), 0) FROM [api_items] WHERE [type_id] = @type_id);
END
GO

-- Base-unit quantity of a type held by web orders that are not yet saved in the ERP (the ERP
-- counts the saved ones itself).
CREATE FUNCTION [dbo].[GetTotalApiReservedQtyByTypeId] (@type_id int)
RETURNS decimal(18,5)
AS
BEGIN
    RETURN (SELECT ISNULL(SUM(d.[modi_fat_qty]), 0)
            FROM [api2_fat_det] d
            JOIN [api2_oper_head] h ON h.[oper_id] = d.[oper_id]
            JOIN [api_items] i ON i.[unit_id] = d.[unit_id]
            WHERE i.[type_id] = @type_id AND ISNULL(h.[is_saved_in_server], 0) = 0);
END
GO
