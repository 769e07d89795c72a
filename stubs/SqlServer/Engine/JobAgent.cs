// SQL Server Agent's stand-in: every second it reads the enabled jobs and their schedules from
// msdb, and runs each job whose interval (freq_subday_type 2 seconds, 4 minutes, 8 hours) has
// passed since its last run (or since it was first seen): its T-SQL steps in order, each in
// its step's database, following the steps' success/failure actions. Each run and its errors
// go to the log, sysjobhistory and sysjobservers.
using System.Diagnostics;
using System.Globalization;

namespace Stubs.SqlServer.Engine;

public sealed class JobAgent : IDisposable
{
    readonly SqlEngine _engine;
    readonly CancellationTokenSource _stop = new();
    readonly Task _loop;
    readonly Dictionary<Guid, DateTime> _due = [];

    public JobAgent(SqlEngine engine)
    {
        _engine = engine;
        _loop = Task.Run(Loop);
    }

    async Task Loop()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                Tick();
            }
            catch (Exception e)
            {
                _engine.Log(null, "!! job agent: " + e.Message);
            }
            try { await Task.Delay(TimeSpan.FromSeconds(1), _stop.Token); }
            catch (OperationCanceledException) { }
        }
    }

    void Tick()
    {
        using var msdb = _engine.NewSession("msdb", "SQLAgent", quiet: true);
        // Only enabled daily schedules (freq_type 4) that repeat every n seconds, minutes or hours
        // are read. SQL Server Agent also runs once-only, weekly, monthly, start-up and idle
        // schedules, which this stub never picks up.
        var jobs = Rows(msdb, """
            SELECT j.job_id, j.name, s.freq_subday_type, s.freq_subday_interval
            FROM msdb.dbo.sysjobs j
            JOIN msdb.dbo.sysjobschedules js ON js.job_id = j.job_id
            JOIN msdb.dbo.sysschedules s ON s.schedule_id = js.schedule_id
            WHERE j.enabled = 1 AND s.enabled = 1 AND s.freq_type = 4 AND s.freq_subday_type IN (2, 4, 8) AND s.freq_subday_interval > 0
            """);
        var now = DateTime.Now;
        foreach (var id in _due.Keys.Except(jobs.Select(j => (Guid)j[0]!)).ToList()) _due.Remove(id);
        foreach (var job in jobs)
        {
            var id = (Guid)job[0]!;
            var seconds = (int)job[3]! * ((int)job[2]! switch { 2 => 1, 4 => 60, _ => 3600 });
            // The first run falls one interval after the job is first seen, and each later run one
            // interval after the previous run ended. SQL Server Agent instead times runs from the
            // schedule's active start date and time, which this stub does not read.
            if (!_due.TryGetValue(id, out var due)) _due[id] = due = now.AddSeconds(seconds);
            if (now < due || _stop.IsCancellationRequested) continue;
            RunJob(msdb, id, (string)job[1]!);
            _due[id] = DateTime.Now.AddSeconds(seconds);
        }
    }

    static IReadOnlyList<object?[]> Rows(SqlSession s, string sql, params (string, object?)[] args) => s.InternalRows(sql, args);

    void RunJob(SqlSession msdb, Guid job, string name)
    {
        var steps = Rows(msdb, """
            SELECT step_id, step_name, subsystem, command, database_name, on_success_action, on_success_step_id, on_fail_action, on_fail_step_id
            FROM msdb.dbo.sysjobsteps WHERE job_id = @j ORDER BY step_id
            """, ("@j", job)).ToDictionary(r => (int)r[0]!);
        var start = (int)Rows(msdb, "SELECT start_step_id FROM msdb.dbo.sysjobs WHERE job_id = @j", ("@j", job))[0][0]!;
        var began = DateTime.Now;
        var clock = Stopwatch.StartNew();
        _engine.Log(null, $"-- job '{name}' starting");
        bool succeeded = true;
        string message = "The job succeeded.";
        var stepId = start;
        for (var guard = 0; steps.TryGetValue(stepId, out var step) && guard < 100; guard++)
        {
            var stepClock = Stopwatch.StartNew();
            var error = RunStep((string)step[2]!, (string?)step[3], (string?)step[4]);
            var stepName = (string)step[1]!;
            var stepMessage = error == null ? "The step succeeded." : $"Executed as user: SQLAgent. {error} The step failed.";
            _engine.Log(null, $"-- job '{name}' step {stepId} '{stepName}': {stepMessage}");
            History(msdb, job, stepId, stepName, stepMessage, error == null, began, stepClock.Elapsed);
            var (action, next) = error == null ? ((byte)step[5]!, (int)step[6]!) : ((byte)step[7]!, (int)step[8]!);
            // 1 quit reporting success, 2 quit reporting failure, 3 next step, 4 go to step n.
            if (action is 1 or 2)
            {
                succeeded = action == 1;
                if (!succeeded) message = $"The job failed. The Job was invoked by Schedule. The last step to run was step {stepId} ({stepName}).";
                break;
            }
            stepId = action == 3 ? stepId + 1 : next;
        }
        History(msdb, job, 0, "(Job outcome)", message, succeeded, began, clock.Elapsed);
        var (date, time) = Stamp(began);
        // last_run_duration, like run_duration in History, is stored here as whole seconds, so a
        // 90-second run reads 90. SQL Server Agent stores both as HHMMSS, where the same run reads
        // 130.
        Rows(msdb, """
            UPDATE msdb.dbo.sysjobservers SET last_run_outcome = @outcome, last_outcome_message = @message, last_run_date = @date,
                last_run_time = @time, last_run_duration = @duration WHERE job_id = @j
            """, ("@outcome", succeeded ? 1 : 0), ("@message", message), ("@date", date), ("@time", time),
            ("@duration", (int)clock.Elapsed.TotalSeconds), ("@j", job));
        _engine.Log(null, $"-- job '{name}': {message}");
    }

    /// <summary>Runs one step; returns the error text, or null on success.</summary>
    string? RunStep(string subsystem, string? command, string? database)
    {
        if (!subsystem.Equals("TSQL", StringComparison.OrdinalIgnoreCase)) return $"Subsystem {subsystem} is not supported by the stand-in.";
        try
        {
            using var session = _engine.NewSession(database ?? "master", "SQLAgent");
            var error = session.ExecuteBatch(command ?? "").OfType<ErrorResult>().FirstOrDefault();
            return error == null ? null : $"{error.Message} [SQLSTATE 42000] (Error {error.Number}).";
        }
        catch (SqlError e)
        {
            return $"{e.Message} (Error {e.Number}).";
        }
    }

    static void History(SqlSession msdb, Guid job, int step, string stepName, string message, bool ok, DateTime began, TimeSpan took)
    {
        var (date, time) = Stamp(began);
        msdb.Internal("""
            INSERT INTO msdb.dbo.sysjobhistory (job_id, step_id, step_name, message, run_status, run_date, run_time, run_duration, server)
            VALUES (@j, @step, @name, @message, @status, @date, @time, @duration, @@SERVERNAME)
            """, ("@j", job), ("@step", step), ("@name", stepName), ("@message", message), ("@status", ok ? 1 : 0),
            ("@date", date), ("@time", time), ("@duration", (int)took.TotalSeconds));
    }

    static (int Date, int Time) Stamp(DateTime t) =>
        (int.Parse(t.ToString("yyyyMMdd", CultureInfo.InvariantCulture)), int.Parse(t.ToString("HHmmss", CultureInfo.InvariantCulture)));

    public void Dispose()
    {
        _stop.Cancel();
        try { _loop.Wait(TimeSpan.FromSeconds(30)); } catch (AggregateException) { }
    }
}
