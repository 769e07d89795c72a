// Part of the SQL Server stand-in (stubs/SqlServer), its engine:
// What only SQL Server itself does: the server catalog (sys.servers and its linked logins,
// SQL Server Agent's msdb tables) and the system procedures that change it. The catalog is
// plain T-SQL tables in the master database file, so SELECTs over them (joins included) go
// through the ordinary translator; msdb.dbo.x and sys.x both resolve to it.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Stubs.SqlServer.Engine;

public static class SystemProcedures
{
    public const string CatalogScript = """
        CREATE TABLE servers (server_id int NOT NULL PRIMARY KEY, name nvarchar(128) NOT NULL UNIQUE,
            product nvarchar(128) NOT NULL, provider nvarchar(128) NOT NULL, data_source nvarchar(4000) NULL,
            location nvarchar(4000) NULL, provider_string nvarchar(4000) NULL, catalog nvarchar(128) NULL,
            is_linked bit NOT NULL, is_remote_login_enabled bit NOT NULL DEFAULT 0, is_rpc_out_enabled bit NOT NULL DEFAULT 0,
            is_data_access_enabled bit NOT NULL DEFAULT 0, modify_date datetime NOT NULL DEFAULT GETDATE());
        CREATE TABLE linked_logins (server_id int NOT NULL REFERENCES servers (server_id) ON DELETE CASCADE,
            local_login nvarchar(128) NULL, uses_self_credential bit NOT NULL, remote_name nvarchar(128) NULL,
            remote_password nvarchar(128) NULL, modify_date datetime NOT NULL DEFAULT GETDATE());
        CREATE TABLE sysjobs (job_id uniqueidentifier NOT NULL PRIMARY KEY, name nvarchar(128) NOT NULL UNIQUE,
            enabled tinyint NOT NULL, description nvarchar(512) NULL, start_step_id int NOT NULL DEFAULT 1,
            owner_login_name nvarchar(128) NULL, date_created datetime NOT NULL DEFAULT GETDATE(),
            date_modified datetime NOT NULL DEFAULT GETDATE());
        CREATE TABLE sysjobsteps (job_id uniqueidentifier NOT NULL REFERENCES sysjobs (job_id) ON DELETE CASCADE,
            step_id int NOT NULL, step_name nvarchar(128) NOT NULL, subsystem nvarchar(40) NOT NULL, command nvarchar(max) NULL,
            database_name nvarchar(128) NULL, on_success_action tinyint NOT NULL, on_success_step_id int NOT NULL,
            on_fail_action tinyint NOT NULL, on_fail_step_id int NOT NULL, retry_attempts int NOT NULL, retry_interval int NOT NULL,
            last_run_outcome int NOT NULL DEFAULT 0, last_run_date int NOT NULL DEFAULT 0, last_run_time int NOT NULL DEFAULT 0,
            PRIMARY KEY (job_id, step_id));
        CREATE TABLE sysschedules (schedule_id int IDENTITY(1,1) NOT NULL PRIMARY KEY, schedule_uid uniqueidentifier NOT NULL,
            name nvarchar(128) NOT NULL, enabled int NOT NULL, freq_type int NOT NULL, freq_interval int NOT NULL,
            freq_subday_type int NOT NULL, freq_subday_interval int NOT NULL, freq_relative_interval int NOT NULL,
            freq_recurrence_factor int NOT NULL, active_start_date int NOT NULL, active_end_date int NOT NULL,
            active_start_time int NOT NULL, active_end_time int NOT NULL, date_created datetime NOT NULL DEFAULT GETDATE());
        CREATE TABLE sysjobschedules (schedule_id int NOT NULL REFERENCES sysschedules (schedule_id) ON DELETE CASCADE,
            job_id uniqueidentifier NOT NULL REFERENCES sysjobs (job_id) ON DELETE CASCADE,
            next_run_date int NOT NULL DEFAULT 0, next_run_time int NOT NULL DEFAULT 0);
        CREATE TABLE sysjobservers (job_id uniqueidentifier NOT NULL REFERENCES sysjobs (job_id) ON DELETE CASCADE,
            server_id int NOT NULL, last_run_outcome tinyint NOT NULL DEFAULT 5, last_outcome_message nvarchar(4000) NULL,
            last_run_date int NOT NULL DEFAULT 0, last_run_time int NOT NULL DEFAULT 0, last_run_duration int NOT NULL DEFAULT 0);
        CREATE TABLE sysjobhistory (instance_id int IDENTITY(1,1) NOT NULL PRIMARY KEY, job_id uniqueidentifier NOT NULL,
            step_id int NOT NULL, step_name nvarchar(128) NOT NULL, message nvarchar(4000) NULL, run_status int NOT NULL,
            run_date int NOT NULL, run_time int NOT NULL, run_duration int NOT NULL, server nvarchar(128) NOT NULL);
        INSERT INTO servers (server_id, name, product, provider, data_source, is_linked, is_rpc_out_enabled, is_data_access_enabled)
            VALUES (0, N'{server}', N'SQL Server', N'SQLNCLI', N'{server}', 0, 1, 0);
        """;

    // Each procedure's parameters in declaration order (positional arguments map onto them).
    static readonly Dictionary<string, string[]> Parameters = new(StringComparer.OrdinalIgnoreCase)
    {
        ["sp_addlinkedserver"] = ["@server", "@srvproduct", "@provider", "@datasrc", "@location", "@provstr", "@catalog", "@linkedstyle"],
        ["sp_addlinkedsrvlogin"] = ["@rmtsrvname", "@useself", "@locallogin", "@rmtuser", "@rmtpassword"],
        ["sp_dropserver"] = ["@server", "@droplogins"],
        ["sp_serveroption"] = ["@server", "@optname", "@optvalue"],
        ["sp_add_job"] = ["@job_name", "@enabled", "@description", "@start_step_id", "@category_name", "@category_id",
            "@owner_login_name", "@notify_level_eventlog", "@notify_level_email", "@notify_level_netsend", "@notify_level_page",
            "@notify_email_operator_name", "@notify_netsend_operator_name", "@notify_page_operator_name", "@delete_level", "@job_id", "@originating_server"],
        ["sp_add_jobstep"] = ["@job_id", "@job_name", "@step_id", "@step_name", "@subsystem", "@command", "@additional_parameters",
            "@cmdexec_success_code", "@on_success_action", "@on_success_step_id", "@on_fail_action", "@on_fail_step_id", "@server",
            "@database_name", "@database_user_name", "@retry_attempts", "@retry_interval", "@os_run_priority", "@output_file_name",
            "@flags", "@proxy_id", "@proxy_name", "@step_uid"],
        ["sp_add_jobschedule"] = ["@job_id", "@job_name", "@name", "@enabled", "@freq_type", "@freq_interval", "@freq_subday_type",
            "@freq_subday_interval", "@freq_relative_interval", "@freq_recurrence_factor", "@active_start_date", "@active_end_date",
            "@active_start_time", "@active_end_time", "@schedule_id", "@automatic_post", "@schedule_uid"],
        ["sp_add_jobserver"] = ["@job_id", "@job_name", "@server_name"],
        ["sp_delete_job"] = ["@job_id", "@job_name", "@originating_server", "@delete_history", "@delete_unused_schedule"],
    };

    sealed class Args(string proc, Dictionary<string, (object? Value, Variable? Output)> raw)
    {
        public string? Str(string name) => raw.TryGetValue(name, out var a) ? a.Value?.ToString() : null;
        public int Int(string name, int dflt) => raw.TryGetValue(name, out var a) && a.Value != null ? Convert.ToInt32(a.Value is bool b ? (b ? 1 : 0) : a.Value) : dflt;
        public bool Has(string name) => raw.ContainsKey(name);
        public object? Value(string name) => raw.TryGetValue(name, out var a) ? a.Value : null;
        public void Output(string name, object? value)
        {
            // A job id into a BINARY(16) variable, as SSMS's job scripts declare it.
            if (raw.TryGetValue(name, out var a) && a.Output != null)
                a.Output.Value = value is Guid g && a.Output.Type?.Kind == SqlKind.VarBinary ? g.ToByteArray() : value;
        }
        public string Required(string name) => Str(name)
            ?? throw new SqlError(201, $"Procedure or function '{proc}' expects parameter '{name}', which was not supplied.");
    }

    /// <summary>Runs EXEC [master.|msdb.][dbo.]sp_x with its evaluated arguments.</summary>
    public static void Run(SqlSession s, ExecuteStatement e, Dictionary<string, (object? Value, Variable? Output)> raw)
    {
        var name = ((ExecutableProcedureReference)e.ExecuteSpecification.ExecutableEntity).ProcedureReference.ProcedureReference.Name;
        var proc = name.BaseIdentifier.Value;
        // Only the nine procedures listed in Parameters are known here; any other system procedure
        // that SQL Server has gives error 2812.
        if (!Parameters.TryGetValue(proc, out var declared))
            throw new SqlError(2812, $"Could not find stored procedure '{Sql.Name(name)}'.");
        var named = new Dictionary<string, (object?, Variable?)>(StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in raw)
        {
            var param = key.StartsWith('#') ? declared.ElementAtOrDefault(int.Parse(key[1..])) : declared.FirstOrDefault(d => d.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (param == null)
                throw new SqlError(8145, key.StartsWith('#') ? $"Procedure or function {proc} has too many arguments specified." : $"{key} is not a parameter for procedure {proc}.");
            named[param] = value;
        }
        var a = new Args(proc, named);
        switch (proc.ToLowerInvariant())
        {
            case "sp_addlinkedserver": AddLinkedServer(s, a); break;
            case "sp_addlinkedsrvlogin": AddLinkedLogin(s, a); break;
            case "sp_dropserver": DropServer(s, a); break;
            // This only checks that the server exists; the option name and value are neither
            // validated nor stored, whereas SQL Server sets the option, such as rpc out or data
            // access, on that server.
            case "sp_serveroption": ServerId(s, a.Required("@server")); break;
            case "sp_add_job": AddJob(s, a); break;
            case "sp_add_jobstep": AddJobStep(s, a); break;
            case "sp_add_jobschedule": AddJobSchedule(s, a); break;
            // This always targets server id 0 and ignores @server_name, with no check for a job
            // that is already attached, whereas SQL Server resolves the named target server and
            // rejects a duplicate.
            case "sp_add_jobserver": s.Internal("INSERT INTO msdb.dbo.sysjobservers (job_id, server_id) VALUES (@j, 0)", ("@j", JobId(s, a))); break;
            case "sp_delete_job": DeleteJob(s, a); break;
        }
    }

    static int ServerId(SqlSession s, string server) =>
        s.InternalRows("SELECT server_id FROM sys.servers WHERE name = @n", ("@n", server)).FirstOrDefault()?[0] is int id ? id
        : throw new SqlError(15015, $"The server '{server}' does not exist. Use sp_helpserver to show available servers.");

    static void AddLinkedServer(SqlSession s, Args a)
    {
        var server = a.Required("@server");
        if (s.InternalRows("SELECT 1 FROM sys.servers WHERE name = @n", ("@n", server)).Count > 0)
            throw new SqlError(15028, $"The server '{server}' already exists.");
        var product = a.Str("@srvproduct") ?? "";
        // With product 'SQL Server' the server name is the network name; otherwise @datasrc is.
        var sqlServer = product.Equals("SQL Server", StringComparison.OrdinalIgnoreCase);
        s.Internal("""
            INSERT INTO sys.servers (server_id, name, product, provider, data_source, location, provider_string, catalog, is_linked, is_data_access_enabled)
            SELECT ISNULL(MAX(server_id), 0) + 1, @name, @product, @provider, @datasrc, @location, @provstr, @catalog, 1, 1 FROM sys.servers
            """,
            ("@name", server), ("@product", product), ("@provider", sqlServer ? "SQLNCLI" : a.Str("@provider") ?? ""),
            ("@datasrc", sqlServer ? server : a.Str("@datasrc")), ("@location", a.Str("@location")), ("@provstr", a.Str("@provstr")),
            ("@catalog", a.Str("@catalog")));
    }

    static void AddLinkedLogin(SqlSession s, Args a)
    {
        var id = ServerId(s, a.Required("@rmtsrvname"));
        var useSelf = !string.Equals(a.Str("@useself") ?? "TRUE", "FALSE", StringComparison.OrdinalIgnoreCase);
        var local = a.Str("@locallogin");
        s.Internal("DELETE FROM sys.linked_logins WHERE server_id = @id AND ISNULL(local_login, N'') = ISNULL(@local, N'')", ("@id", id), ("@local", local));
        s.Internal("""
            INSERT INTO sys.linked_logins (server_id, local_login, uses_self_credential, remote_name, remote_password)
            VALUES (@id, @local, @self, @user, @password)
            """,
            ("@id", id), ("@local", local), ("@self", useSelf), ("@user", useSelf ? null : a.Str("@rmtuser")),
            ("@password", useSelf ? null : a.Str("@rmtpassword")));
    }

    static void DropServer(SqlSession s, Args a)
    {
        var server = a.Required("@server");
        var id = ServerId(s, server);
        var hasLogins = s.InternalRows("SELECT 1 FROM sys.linked_logins WHERE server_id = @id", ("@id", id)).Count > 0;
        if (hasLogins && !string.Equals(a.Str("@droplogins"), "droplogins", StringComparison.OrdinalIgnoreCase))
            throw new SqlError(15190, $"There are still remote logins or linked logins for the server '{server}'.");
        s.Internal("DELETE FROM sys.linked_logins WHERE server_id = @id; DELETE FROM sys.servers WHERE server_id = @id", ("@id", id));
    }

    static Guid JobId(SqlSession s, Args a)
    {
        if (a.Value("@job_id") is { } value)
        {
            var id = value switch
            {
                Guid guid => guid,
                byte[] { Length: 16 } b => new Guid(b),
                _ => Guid.TryParse(value.ToString(), out var parsed) ? parsed : throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier."),
            };
            return s.InternalRows("SELECT 1 FROM msdb.dbo.sysjobs WHERE job_id = @id", ("@id", id)).Count > 0 ? id
                : throw new SqlError(14262, $"The specified @job_id ('{id}') does not exist.");
        }
        var name = a.Str("@job_name") ?? throw new SqlError(14294, "Supply either @job_id or @job_name to identify the job.");
        return s.InternalRows("SELECT job_id FROM msdb.dbo.sysjobs WHERE name = @n", ("@n", name)).FirstOrDefault()?[0] is Guid found ? found
            : throw new SqlError(14262, $"The specified @job_name ('{name}') does not exist.");
    }

    static void AddJob(SqlSession s, Args a)
    {
        var name = a.Required("@job_name");
        if (s.InternalRows("SELECT 1 FROM msdb.dbo.sysjobs WHERE name = @n", ("@n", name)).Count > 0)
            throw new SqlError(14261, $"The specified @job_name ('{name}') already exists.");
        var id = Guid.NewGuid();
        // Only the name, enabled flag, description, start step and owner are stored; category,
        // notification, delete-level and originating-server arguments are accepted and dropped,
        // whereas SQL Server validates them and keeps them on the job.
        s.Internal("""
            INSERT INTO msdb.dbo.sysjobs (job_id, name, enabled, description, start_step_id, owner_login_name)
            VALUES (@id, @name, @enabled, @description, @start, @owner)
            """,
            ("@id", id), ("@name", name), ("@enabled", a.Int("@enabled", 1)), ("@description", a.Str("@description")),
            ("@start", a.Int("@start_step_id", 1)), ("@owner", a.Str("@owner_login_name") ?? s.User));
        a.Output("@job_id", id);
    }

    static void AddJobStep(SqlSession s, Args a)
    {
        var job = JobId(s, a);
        var subsystem = a.Str("@subsystem") ?? "TSQL";
        var step = a.Has("@step_id") ? a.Int("@step_id", 1)
            : (int)s.InternalRows("SELECT COUNT(*) FROM msdb.dbo.sysjobsteps WHERE job_id = @j", ("@j", job))[0][0]! + 1;
        // Subsystem, database and actions are stored without validation, and a @step_id that is
        // already taken fails on the primary key, whereas SQL Server checks the subsystem and
        // shifts later steps up to make room.
        s.Internal("""
            INSERT INTO msdb.dbo.sysjobsteps (job_id, step_id, step_name, subsystem, command, database_name, on_success_action,
                on_success_step_id, on_fail_action, on_fail_step_id, retry_attempts, retry_interval)
            VALUES (@j, @step, @name, @subsystem, @command, @db, @ok, @okStep, @fail, @failStep, @retries, @retryInterval)
            """,
            ("@j", job), ("@step", step), ("@name", a.Required("@step_name")), ("@subsystem", subsystem), ("@command", a.Str("@command")),
            ("@db", a.Str("@database_name") ?? "master"), ("@ok", a.Int("@on_success_action", 1)), ("@okStep", a.Int("@on_success_step_id", 0)),
            ("@fail", a.Int("@on_fail_action", 2)), ("@failStep", a.Int("@on_fail_step_id", 0)),
            ("@retries", a.Int("@retry_attempts", 0)), ("@retryInterval", a.Int("@retry_interval", 0)));
    }

    static void AddJobSchedule(SqlSession s, Args a)
    {
        var job = JobId(s, a);
        var today = int.Parse(DateTime.Today.ToString("yyyyMMdd"));
        // Frequencies and dates are stored as given, with no check of how they combine, whereas
        // SQL Server validates them and rejects, for example, an unknown @freq_type.
        var rows = s.InternalRows("""
            INSERT INTO msdb.dbo.sysschedules (schedule_uid, name, enabled, freq_type, freq_interval, freq_subday_type,
                freq_subday_interval, freq_relative_interval, freq_recurrence_factor, active_start_date, active_end_date,
                active_start_time, active_end_time)
            OUTPUT INSERTED.schedule_id, INSERTED.schedule_uid
            VALUES (NEWID(), @name, @enabled, @type, @interval, @subType, @subInterval, @relative, @recurrence, @startDate, @endDate,
                @startTime, @endTime)
            """,
            ("@name", a.Required("@name")), ("@enabled", a.Int("@enabled", 1)), ("@type", a.Int("@freq_type", 1)),
            ("@interval", a.Int("@freq_interval", 0)), ("@subType", a.Int("@freq_subday_type", 0)),
            ("@subInterval", a.Int("@freq_subday_interval", 0)), ("@relative", a.Int("@freq_relative_interval", 0)),
            ("@recurrence", a.Int("@freq_recurrence_factor", 0)), ("@startDate", a.Int("@active_start_date", today)),
            ("@endDate", a.Int("@active_end_date", 99991231)), ("@startTime", a.Int("@active_start_time", 0)),
            ("@endTime", a.Int("@active_end_time", 235959)));
        s.Internal("INSERT INTO msdb.dbo.sysjobschedules (schedule_id, job_id) VALUES (@s, @j)", ("@s", rows[0][0]), ("@j", job));
        a.Output("@schedule_id", rows[0][0]);
        a.Output("@schedule_uid", rows[0][1]);
    }

    static void DeleteJob(SqlSession s, Args a)
    {
        var job = JobId(s, a);
        var schedules = s.InternalRows("SELECT schedule_id FROM msdb.dbo.sysjobschedules WHERE job_id = @j", ("@j", job)).Select(r => r[0]).ToList();
        s.Internal("""
            DELETE FROM msdb.dbo.sysjobschedules WHERE job_id = @j;
            DELETE FROM msdb.dbo.sysjobservers WHERE job_id = @j;
            DELETE FROM msdb.dbo.sysjobsteps WHERE job_id = @j;
            DELETE FROM msdb.dbo.sysjobs WHERE job_id = @j;
            """, ("@j", job));
        if (a.Int("@delete_history", 1) != 0) s.Internal("DELETE FROM msdb.dbo.sysjobhistory WHERE job_id = @j", ("@j", job));
        if (a.Int("@delete_unused_schedule", 1) != 0)
            foreach (var id in schedules)
                s.Internal("DELETE FROM msdb.dbo.sysschedules WHERE schedule_id = @s AND NOT EXISTS (SELECT 1 FROM msdb.dbo.sysjobschedules WHERE schedule_id = @s)", ("@s", id));
    }
}
