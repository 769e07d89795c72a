// Part of the SQL Server stand-in (stubs/SqlServer), its engine:
// INSERT, UPDATE, DELETE and EF's insert-only MERGE, with OUTPUT (as RETURNING).
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Stubs.SqlServer.Engine;

/// <summary>The SQLite statements that carry out one T-SQL statement, in order. When Output is
/// set, every step returns rows of those columns.</summary>
public sealed class Plan(StatementKind kind, string? targetDb = null)
{
    public StatementKind Kind { get; } = kind;
    /// <summary>The database the statement writes (for error messages), or whose schema it changes.</summary>
    public string? TargetDb { get; } = targetDb;
    public string? TargetTable { get; init; }
    public bool ChangesSchema { get; init; }
    public List<string> Steps { get; } = [];
    public List<OutCol>? Output { get; set; }
}

public sealed partial class Translator
{
    public Plan Insert(InsertStatement st)
    {
        var spec = st.InsertSpecification;
        // OUTPUT ... INTO is refused in every statement here, though SQL Server supports it.
        if (spec.OutputIntoClause != null) throw Unsupported(spec.OutputIntoClause, "OUTPUT ... INTO");
        var (db, table) = Target(spec.Target);
        var with = With(st.WithCtesAndXmlNamespaces);
        var cols = TargetColumns(db, table, spec.Columns);
        var head = $"INSERT INTO {Sql.Q(db)}.{Sql.Q(table.Name)}" + (cols.Count > 0 ? $" ({string.Join(", ", cols.Select(c => Sql.Q(c.Name)))})" : "");
        string body;
        switch (spec.InsertSource)
        {
            case ValuesInsertSource { IsDefaultValues: true }:
                body = " DEFAULT VALUES";
                break;
            case ValuesInsertSource v:
                body = " VALUES " + string.Join(", ", v.RowValues.Select(r => $"({string.Join(", ", RowValues(r.ColumnValues, cols, new Scope(null)))})"));
                break;
            case SelectInsertSource s:
            {
                var q = Query(s.Select, null);
                if (q.Columns.Count != cols.Count)
                    throw new SqlError(121, "The select list for the INSERT statement contains a different number of items than the insert list.");
                var converted = q.Columns.Select((c, i) => Convert(new Expr($"\"s\".{Sql.Q(c.Alias)}", c.Type), cols[i].Type).Sql).ToList();
                body = converted.Select((c, i) => c == $"\"s\".{Sql.Q(q.Columns[i].Alias)}").All(same => same)
                    ? " " + q.Sql
                    : $" SELECT {string.Join(", ", converted)} FROM ({q.Sql}) AS \"s\"";
                break;
            }
            default:
                // INSERT ... EXEC, which SQL Server supports, is refused.
                throw Unsupported(spec.InsertSource, "INSERT ... EXEC");
        }
        var plan = new Plan(StatementKind.Insert, db) { TargetTable = table.Name };
        var (returning, output) = Returning(spec.OutputClause, table, inserted: true, deleted: false, extra: null);
        plan.Output = output;
        plan.Steps.Add(with + head + body + returning);
        return plan;
    }

    /// <summary>The values of one inserted row, converted to the columns' types.</summary>
    IEnumerable<string> RowValues(IList<ScalarExpression> values, List<ColumnInfo> cols, Scope scope)
    {
        if (values.Count != cols.Count)
            throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
        // The DEFAULT keyword in a VALUES row is refused here, whereas SQL Server fills in the
        // column's default.
        return values.Select((v, i) => v is DefaultLiteral ? throw Unsupported(v, "DEFAULT in VALUES") : Convert(Scalar(v, scope), cols[i].Type).Sql);
    }

    List<ColumnInfo> TargetColumns(string db, TableInfo table, IList<ColumnReferenceExpression> named)
    {
        var cols = named.Count == 0
            ? table.Columns.Where(c => !c.IsIdentity && !c.IsRowVersion).ToList()
            : named.Select(c => table.Find(c.MultiPartIdentifier.Identifiers[^1].Value)
                ?? throw new SqlError(207, $"Invalid column name '{c.MultiPartIdentifier.Identifiers[^1].Value}'.")).ToList();
        if (cols.Any(c => c.IsIdentity) && !_s.IdentityInsert(db, table.Name))
            throw new SqlError(544, $"Cannot insert explicit value for identity column in table '{table.Name}' when IDENTITY_INSERT is set to OFF.");
        if (cols.Any(c => c.IsRowVersion))
            throw new SqlError(273, "Cannot insert an explicit value into a timestamp column. Use INSERT with a column list to exclude the timestamp column, or insert a DEFAULT into the timestamp column.");
        return cols;
    }

    (string Db, TableInfo Table) Target(TableReference target)
    {
        if (target is not NamedTableReference n) throw Unsupported(target, "this target");
        var (cat, table, module) = Resolve(n.SchemaObject);
        if (table != null) return (cat.Key, table);
        // SQL Server can change data through an updatable view; this stub refuses any view as a
        // target.
        if (module != null) throw Unsupported(target, "changing data through a view");
        throw new SqlError(208, $"Invalid object name '{Sql.Name(n.SchemaObject)}'.");
    }

    /// <summary>OUTPUT as RETURNING: INSERTED.x is the new row's column, DELETED.x the deleted
    /// row's, and extra (a MERGE source row) supplies its own columns.</summary>
    (string Sql, List<OutCol>? Columns) Returning(OutputClause? oc, TableInfo table, bool inserted, bool deleted, Source? extra)
    {
        if (oc == null) return ("", null);
        var scope = new Scope(null);
        var cols = TableColumns(table);
        if (inserted) scope.Sources.Add(new Source { Exposed = "INSERTED", Columns = cols });
        if (deleted) scope.Sources.Add(new Source { Exposed = "DELETED", Columns = cols });
        if (extra != null) scope.Sources.Add(extra);
        var items = new List<string>();
        var output = new List<OutCol>();
        foreach (var el in oc.SelectColumns)
        {
            switch (el)
            {
                case SelectScalarExpression s:
                    var e = Scalar(s.Expression, scope);
                    items.Add(e.Sql);
                    output.Add(new OutCol(s.ColumnName?.Value ?? (s.Expression is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers[^1].Value : ""), e.Type ?? SqlType.Int, ""));
                    break;
                case SelectStarExpression:
                    items.AddRange(cols.Select(c => Sql.Q(c.Alias)));
                    output.AddRange(cols);
                    break;
                default:
                    throw Unsupported(el);
            }
        }
        return (" RETURNING " + string.Join(", ", items), output);
    }

    public Plan Update(UpdateStatement st)
    {
        var spec = st.UpdateSpecification;
        // UPDATE TOP and, in Delete, DELETE TOP are refused, though SQL Server accepts both.
        if (spec.TopRowFilter != null) throw Unsupported(spec.TopRowFilter, "UPDATE TOP");
        if (spec.OutputIntoClause != null) throw Unsupported(spec.OutputIntoClause, "OUTPUT ... INTO");
        var with = With(st.WithCtesAndXmlNamespaces);
        var (db, table, alias, scope, from, where) = DmlSources(spec.Target, spec.FromClause, spec.WhereClause);
        var sets = spec.SetClauses.Select(sc =>
        {
            // SET @variable = ... forms, which SQL Server allows in UPDATE, are refused.
            if (sc is not AssignmentSetClause { Column: not null } a) throw Unsupported(sc, "assigning variables in UPDATE");
            var col = table.Find(a.Column.MultiPartIdentifier.Identifiers[^1].Value)
                ?? throw new SqlError(207, $"Invalid column name '{a.Column.MultiPartIdentifier.Identifiers[^1].Value}'.");
            if (col.IsIdentity) throw new SqlError(8102, $"Cannot update identity column '{col.Name}'.");
            var value = Scalar(a.NewValue, scope);
            if (a.AssignmentKind != AssignmentKind.Equals)
            {
                var op = a.AssignmentKind switch
                {
                    AssignmentKind.AddEquals => col.Type.IsString ? "||" : "+",
                    AssignmentKind.SubtractEquals => "-",
                    AssignmentKind.MultiplyEquals => "*",
                    AssignmentKind.DivideEquals => "/",
                    _ => throw Unsupported(sc),
                };
                value = new Expr($"({ColumnSql(scope.Sources[0], new OutCol(col.Name, col.Type, col.Name)).Sql} {op} {value.Sql})", col.Type);
            }
            value = Convert(value, col.Type);
            // With a FROM clause each value is read from the joined row of the updated row.
            return $"{Sql.Q(col.Name)} = " + (from == null ? value.Sql : $"(SELECT {value.Sql}{from}{AndKey(where, scope, alias)} LIMIT 1)");
        }).ToList();
        var plan = new Plan(StatementKind.Update, db) { TargetTable = table.Name };
        // Only INSERTED is in scope for OUTPUT here; SQL Server also lets an UPDATE's OUTPUT read
        // the old values through DELETED.
        var (returning, output) = Returning(spec.OutputClause, table, inserted: true, deleted: false, extra: null);
        plan.Output = output;
        // Rowversion columns get no new value from this statement, unlike SQL Server, where every
        // update of a row changes its rowversion.
        plan.Steps.Add($"{with}UPDATE {Sql.Q(db)}.{Sql.Q(table.Name)} AS {Sql.Q(alias)} SET {string.Join(", ", sets)}{Filter(from, where, scope, alias)}{returning}");
        return plan;
    }

    public Plan Delete(DeleteStatement st)
    {
        var spec = st.DeleteSpecification;
        if (spec.TopRowFilter != null) throw Unsupported(spec.TopRowFilter, "DELETE TOP");
        if (spec.OutputIntoClause != null) throw Unsupported(spec.OutputIntoClause, "OUTPUT ... INTO");
        var with = With(st.WithCtesAndXmlNamespaces);
        var (db, table, alias, scope, from, where) = DmlSources(spec.Target, spec.FromClause, spec.WhereClause);
        var plan = new Plan(StatementKind.Delete, db) { TargetTable = table.Name };
        var (returning, output) = Returning(spec.OutputClause, table, inserted: false, deleted: true, extra: null);
        plan.Output = output;
        plan.Steps.Add($"{with}DELETE FROM {Sql.Q(db)}.{Sql.Q(table.Name)} AS {Sql.Q(alias)}{Filter(from, where, scope, alias)}{returning}");
        return plan;
    }

    /// <summary>The target of an UPDATE/DELETE, the alias the statement gives it, and the scope its
    /// expressions see. Without FROM the target is the only source; with FROM (T-SQL's
    /// UPDATE t ... FROM t JOIN ...) the target is the FROM source it names, and the statement
    /// picks its rows with "rowid IN (SELECT ...)".</summary>
    (string Db, TableInfo Table, string Alias, Scope Scope, string? From, string Where) DmlSources(
        TableReference target, FromClause? fromClause, WhereClause? whereClause)
    {
        var scope = new Scope(null);
        string? from = null;
        string db;
        TableInfo table;
        var alias = NewAlias();
        if (fromClause == null)
        {
            (db, table) = Target(target);
            var exposed = ((NamedTableReference)target).Alias?.Value ?? table.Name;
            scope.Sources.Add(new Source { Exposed = exposed, SqlAlias = alias, Columns = TableColumns(table), Base = (db, table) });
        }
        else
        {
            from = " FROM " + string.Join(", ", fromClause.TableReferences.Select(t => TableRef(t, scope)));
            var name = target is NamedTableReference { SchemaObject: var n } ? n : throw Unsupported(target, "this target");
            var src = scope.Sources.FirstOrDefault(s => s.Base != null && name.SchemaIdentifier == null && name.DatabaseIdentifier == null
                          && s.Exposed.Equals(name.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase))
                      ?? scope.Sources.FirstOrDefault(s => s.Base != null && s.Base.Value.Table.Name.Equals(name.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase))
                      ?? throw Unsupported(target, "an UPDATE/DELETE target that is not one of its FROM tables");
            (db, table) = src.Base!.Value;
            scope.Sources.Remove(src);
            scope.Sources.Insert(0, src);
        }
        if (whereClause?.Cursor != null) throw Unsupported(whereClause, "WHERE CURRENT OF");
        var where = whereClause == null ? "" : " WHERE " + Bool(whereClause.SearchCondition, scope);
        return (db, table, alias, scope, from, where);
    }

    static string Filter(string? from, string where, Scope scope, string alias) =>
        from == null ? where : $" WHERE {Sql.Q(alias)}.rowid IN (SELECT {Sql.Q(scope.Sources[0].SqlAlias!)}.rowid{from}{where})";

    static string AndKey(string where, Scope scope, string alias) =>
        (where == "" ? " WHERE " : where + " AND ") + $"{Sql.Q(scope.Sources[0].SqlAlias!)}.rowid = {Sql.Q(alias)}.rowid";

    /// <summary>EF's MERGE for inserting several rows: each source row becomes an INSERT that
    /// returns the OUTPUT columns, the source row's own columns (i._Position) included.</summary>
    public Plan Merge(MergeStatement st)
    {
        var spec = st.MergeSpecification;
        if (spec.OutputIntoClause != null) throw Unsupported(spec.OutputIntoClause, "OUTPUT ... INTO");
        if (spec.TableReference is not InlineDerivedTable source) throw Unsupported(spec.TableReference, "a MERGE source other than VALUES");
        // Only a MERGE with a single unconditioned WHEN NOT MATCHED THEN INSERT from a VALUES
        // source is taken; SQL Server's MERGE also updates and deletes matched rows.
        if (spec.ActionClauses is not [{ Condition: MergeCondition.NotMatched or MergeCondition.NotMatchedByTarget, SearchCondition: null, Action: InsertMergeAction action }])
            throw Unsupported(st, "MERGE other than WHEN NOT MATCHED THEN INSERT");
        if (action.Source is not ValuesInsertSource { RowValues: [var insertRow] })
            throw Unsupported(action, "this MERGE insert");
        var (db, table) = Target(spec.Target);
        var cols = TargetColumns(db, table, action.Columns);
        var targetAlias = spec.TableAlias?.Value ?? table.Name;
        var alwaysInsert = spec.SearchCondition is BooleanComparisonExpression
        {
            ComparisonType: BooleanComparisonType.Equals, FirstExpression: IntegerLiteral a, SecondExpression: IntegerLiteral b,
        } && a.Value != b.Value;
        var plan = new Plan(StatementKind.Insert, db) { TargetTable = table.Name };
        var head = $"INSERT INTO {Sql.Q(db)}.{Sql.Q(table.Name)} ({string.Join(", ", cols.Select(c => Sql.Q(c.Name)))})";
        foreach (var row in source.RowValues)
        {
            var values = source.Columns.Select((c, i) => (c.Value, Scalar(row.ColumnValues[i], new Scope(null))))
                .ToDictionary(x => x.Value, x => x.Item2, StringComparer.OrdinalIgnoreCase);
            var src = new Source
            {
                Exposed = source.Alias.Value,
                Columns = values.Select(v => new OutCol(v.Key, v.Value.Type ?? SqlType.Int, v.Key)).ToList(),
                Values = values,
            };
            var scope = new Scope(null);
            scope.Sources.Add(src);
            var vals = string.Join(", ", RowValues(insertRow.ColumnValues, cols, scope));
            var (returning, output) = Returning(spec.OutputClause, table, inserted: true, deleted: false, extra: src);
            plan.Output = output;
            if (alwaysInsert)
                plan.Steps.Add($"{head} VALUES ({vals}){returning}");
            else
            {
                var on = new Scope(null);
                var alias = NewAlias();
                on.Sources.Add(new Source { Exposed = targetAlias, SqlAlias = alias, Columns = TableColumns(table) });
                on.Sources.Add(src);
                var exists = $"SELECT 1 FROM {Sql.Q(db)}.{Sql.Q(table.Name)} AS {Sql.Q(alias)} WHERE {Bool(spec.SearchCondition, on)}";
                // Each source row is checked and inserted as its own step, so a later row sees
                // rows inserted by earlier ones; SQL Server's MERGE matches all source rows
                // against the target as it stood before the statement.
                plan.Steps.Add($"{head} SELECT {vals} WHERE NOT EXISTS ({exists}){returning}");
            }
        }
        return plan;
    }
}
