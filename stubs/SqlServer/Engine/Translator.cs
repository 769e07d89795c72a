// Part of the SQL Server stand-in (stubs/SqlServer), its engine:
// Turns one T-SQL statement (a ScriptDom tree) into SQLite SQL, working out the T-SQL type of
// every expression on the way. Every table source gets a generated alias ("t1", "t2", ...) and
// every column reference is emitted qualified with it, so inlined views and functions never
// capture each other's names. This file: queries and scalar/boolean expressions; Dml.cs and
// Ddl.cs hold the rest.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Stubs.SqlServer.Engine;

/// <summary>SQLite SQL for a scalar expression and its T-SQL type (null = an untyped NULL).</summary>
public sealed record Expr(string Sql, SqlType? Type);

/// <summary>A column of a query: T-SQL name (may be empty), type, and the name SQLite knows it by.</summary>
public sealed record OutCol(string Name, SqlType Type, string Alias);

public sealed record Query(string Sql, List<OutCol> Columns);

/// <summary>A table source in scope. SqlAlias null: columns are emitted bare (RETURNING, SET);
/// Values set: columns stand for those expressions (a MERGE source row).</summary>
public sealed class Source
{
    public required string Exposed { get; init; }
    public string? SqlAlias { get; init; }
    public required List<OutCol> Columns { get; init; }
    public Dictionary<string, Expr>? Values { get; init; }
    /// <summary>Set for a base table: (database key, table).</summary>
    public (string Db, TableInfo Table)? Base { get; init; }
}

public sealed class Scope(Scope? parent)
{
    public Scope? Parent { get; } = parent;
    public List<Source> Sources { get; } = [];
}

public sealed partial class Translator(SqlSession session)
{
    readonly SqlSession _s = session;
    int _aliases;
    int _depth;
    /// <summary>Database that unqualified names resolve in (changes inside inlined views/functions).</summary>
    string _db = session.CurrentKey;
    Dictionary<string, (string Name, List<OutCol> Columns)> _ctes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Parameters and locals of a function body being inlined.</summary>
    Dictionary<string, Expr>? _fnVars;

    /// <summary>SQLite parameter values by name ("@p0"), for the statement being translated.</summary>
    public Dictionary<string, object> Bindings { get; } = [];

    string NewAlias() => "t" + ++_aliases;

    public static SqlError Unsupported(TSqlFragment f, string what = "") =>
        new(40000, $"The SQL Server stand-in does not support {(what == "" ? f.GetType().Name : what)}: {Shorten(Sql.Text(f))}");

    static string Shorten(string s) => s.Length > 120 ? s[..120] + "..." : s;

    // ---------------------------------------------------------------- queries

    /// <summary>A SELECT statement with its WITH clause.</summary>
    public Query Select(SelectStatement st)
    {
        // SELECT ... INTO is refused here with error 40000, whereas SQL Server runs it and creates
        // a new table from the query's result.
        if (st.Into != null) throw Unsupported(st, "SELECT ... INTO");
        var with = With(st.WithCtesAndXmlNamespaces);
        var q = Query(st.QueryExpression, null);
        return with == "" ? q : q with { Sql = with + q.Sql };
    }

    /// <summary>Translates the CTEs (making them visible to the rest of the statement) and
    /// returns the SQLite WITH clause.</summary>
    public string With(WithCtesAndXmlNamespaces? with)
    {
        if (with == null || with.CommonTableExpressions.Count == 0) return "";
        var parts = new List<string>();
        foreach (var cte in with.CommonTableExpressions)
        {
            var q = Query(cte.QueryExpression, null, cte.Columns.Count > 0 ? cte.Columns.Select(c => c.Value).ToList() : null);
            var cols = q.Columns.Select(c => c with { Alias = c.Name == "" ? c.Alias : c.Name }).ToList();
            if (cols.Any(c => c.Name == ""))
                throw new SqlError(8155, $"No column name was specified for a column of '{cte.ExpressionName.Value}'.");
            _ctes[cte.ExpressionName.Value] = (cte.ExpressionName.Value, cols);
            parts.Add($"{Sql.Q(cte.ExpressionName.Value)}({string.Join(", ", cols.Select(c => Sql.Q(c.Alias)))}) AS ({q.Sql})");
        }
        return "WITH " + string.Join(", ", parts) + " ";
    }

    public Query Query(QueryExpression q, Scope? parent, IList<string>? names = null) => q switch
    {
        QuerySpecification qs => Spec(qs, parent, names),
        QueryParenthesisExpression p when p.OrderByClause == null && p.OffsetClause == null => Query(p.QueryExpression, parent, names),
        BinaryQueryExpression b => Compound(b, parent, names),
        _ => throw Unsupported(q),
    };

    Query Compound(BinaryQueryExpression b, Scope? parent, IList<string>? names)
    {
        var first = Query(b.FirstQueryExpression, parent, names);
        var second = Query(b.SecondQueryExpression, parent);
        if (first.Columns.Count != second.Columns.Count)
            throw new SqlError(205, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.");
        var op = b.BinaryQueryExpressionType switch
        {
            BinaryQueryExpressionType.Union => b.All ? "UNION ALL" : "UNION",
            BinaryQueryExpressionType.Except => "EXCEPT",
            _ => "INTERSECT",
        };
        static string Member(Query m) => $"SELECT * FROM ({m.Sql})";
        var cols = first.Columns.Select((c, i) => c with { Type = SqlType.Higher(c.Type, second.Columns[i].Type)! }).ToList();
        var sql = new StringBuilder($"{Member(first)} {op} {Member(second)}");
        if (b.OrderByClause != null)
        {
            // Only result columns (by name or position) can order a compound query.
            sql.Append(" ORDER BY ").Append(string.Join(", ", b.OrderByClause.OrderByElements.Select(o =>
            {
                var key = o.Expression switch
                {
                    IntegerLiteral l => l.Value,
                    ColumnReferenceExpression c => Sql.Q((cols.FirstOrDefault(x => x.Name.Equals(c.MultiPartIdentifier.Identifiers[^1].Value, StringComparison.OrdinalIgnoreCase))
                        ?? throw new SqlError(207, $"Invalid column name '{c.MultiPartIdentifier.Identifiers[^1].Value}'.")).Alias),
                    _ => throw Unsupported(o, "ORDER BY expressions on UNION"),
                };
                return key + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
            })));
        }
        return new Query(sql.ToString(), cols);
    }

    /// <summary>One SELECT ... FROM ... block. overrideSelect replaces the select list (the
    /// expressions of SELECT @v = expr assignments).</summary>
    public Query Spec(QuerySpecification qs, Scope? parent, IList<string>? names = null, IList<ScalarExpression>? overrideSelect = null)
    {
        var scope = new Scope(parent);
        var from = qs.FromClause == null ? "" : " FROM " + string.Join(", ", qs.FromClause.TableReferences.Select(t => TableRef(t, scope)));

        var items = new List<string>();
        var cols = new List<OutCol>();
        void Add(string name, Expr e)
        {
            var alias = names != null && names.Count > cols.Count ? names[cols.Count] : name;
            if (alias == "" || cols.Any(c => c.Alias.Equals(alias, StringComparison.OrdinalIgnoreCase))) alias = "__c" + cols.Count;
            if (names != null && names.Count > cols.Count) name = names[cols.Count];
            items.Add($"{e.Sql} AS {Sql.Q(alias)}");
            cols.Add(new OutCol(name, e.Type ?? SqlType.Int, alias));
        }
        if (overrideSelect != null)
            foreach (var e in overrideSelect) Add("", Scalar(e, scope));
        else
            foreach (var el in qs.SelectElements)
            {
                switch (el)
                {
                    case SelectStarExpression star:
                        var qual = star.Qualifier?.Identifiers[^1].Value;
                        var sources = scope.Sources.Where(s => qual == null || s.Exposed.Equals(qual, StringComparison.OrdinalIgnoreCase)).ToList();
                        if (sources.Count == 0)
                            throw qual == null ? new SqlError(263, "Must specify table to select from.")
                                : new SqlError(4104, $"The multi-part identifier \"{qual}\" could not be bound.");
                        foreach (var s in sources)
                            foreach (var c in s.Columns) Add(c.Name, ColumnSql(s, c));
                        break;
                    case SelectScalarExpression sc:
                        var e = Scalar(sc.Expression, scope);
                        var name = sc.ColumnName?.Value ?? (sc.Expression is ColumnReferenceExpression cr ? cr.MultiPartIdentifier.Identifiers[^1].Value : "");
                        Add(name, e);
                        break;
                    case SelectSetVariable:
                        throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                    default:
                        throw Unsupported(el);
                }
            }

        var sql = new StringBuilder("SELECT ");
        if (qs.UniqueRowFilter == UniqueRowFilter.Distinct) sql.Append("DISTINCT ");
        sql.Append(string.Join(", ", items)).Append(from);
        if (qs.WhereClause != null)
        {
            if (qs.WhereClause.Cursor != null) throw Unsupported(qs.WhereClause);
            sql.Append(" WHERE ").Append(Bool(qs.WhereClause.SearchCondition, scope));
        }
        // Only plain expressions can be grouped on, so ROLLUP, CUBE and GROUPING SETS are refused
        // here, though SQL Server accepts them.
        if (qs.GroupByClause != null)
            sql.Append(" GROUP BY ").Append(string.Join(", ", qs.GroupByClause.GroupingSpecifications.Select(g =>
                g is ExpressionGroupingSpecification eg ? Scalar(eg.Expression, scope).Sql : throw Unsupported(g))));
        if (qs.HavingClause != null) sql.Append(" HAVING ").Append(Bool(qs.HavingClause.SearchCondition, scope));
        if (qs.OrderByClause != null) sql.Append(OrderBy(qs.OrderByClause, scope, cols));
        if (qs.TopRowFilter != null)
        {
            // TOP with PERCENT or WITH TIES is refused here, while SQL Server supports both; a
            // plain TOP becomes a SQLite LIMIT.
            if (qs.TopRowFilter.Percent || qs.TopRowFilter.WithTies) throw Unsupported(qs.TopRowFilter, "TOP PERCENT / WITH TIES");
            sql.Append(" LIMIT ").Append(Scalar(qs.TopRowFilter.Expression, scope).Sql);
        }
        if (qs.OffsetClause != null)
        {
            var fetch = qs.OffsetClause.FetchExpression == null ? "-1" : Scalar(qs.OffsetClause.FetchExpression, scope).Sql;
            sql.Append($" LIMIT {fetch} OFFSET {Scalar(qs.OffsetClause.OffsetExpression, scope).Sql}");
        }
        return new Query(sql.ToString(), cols);
    }

    string OrderBy(OrderByClause ob, Scope scope, List<OutCol>? selectColumns)
    {
        var terms = ob.OrderByElements.Select(o =>
        {
            string term;
            SqlType? type;
            // A bare name that is a select-list alias orders by that result column.
            var alias = o.Expression is ColumnReferenceExpression { MultiPartIdentifier.Count: 1 } c && selectColumns != null
                ? selectColumns.FirstOrDefault(x => x.Name != "" && x.Name.Equals(c.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase))
                : null;
            if (alias != null) (term, type) = (Sql.Q(alias.Alias), alias.Type);
            else if (o.Expression is IntegerLiteral pos && selectColumns != null) (term, type) = (pos.Value, null);
            else (term, type) = Scalar(o.Expression, scope);
            if (type?.IsText == true) term += " COLLATE NOCASE";
            return term + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
        });
        return " ORDER BY " + string.Join(", ", terms);
    }

    // ---------------------------------------------------------------- FROM

    string TableRef(TableReference t, Scope scope)
    {
        switch (t)
        {
            case NamedTableReference n:
                return Named(n, scope);
            case QueryDerivedTable d:
            {
                var q = Query(d.QueryExpression, scope.Parent, d.Columns.Count > 0 ? d.Columns.Select(c => c.Value).ToList() : null);
                return AddSource(scope, d.Alias.Value, q.Columns, $"({q.Sql})");
            }
            case InlineDerivedTable v:
            {
                var rows = v.RowValues.Select(r => r.ColumnValues.Select(e => Scalar(e, new Scope(scope.Parent))).ToList()).ToList();
                var types = Enumerable.Range(0, v.Columns.Count).Select(i => rows.Select(r => r[i].Type).Aggregate(SqlType.Higher) ?? SqlType.Int).ToList();
                var cols = v.Columns.Select((c, i) => new OutCol(c.Value, types[i], c.Value)).ToList();
                var selects = rows.Select((r, ri) => "SELECT " + string.Join(", ", r.Select((e, i) => ri == 0 ? $"{e.Sql} AS {Sql.Q(cols[i].Alias)}" : e.Sql)));
                return AddSource(scope, v.Alias.Value, cols, $"({string.Join(" UNION ALL ", selects)})");
            }
            case QualifiedJoin j:
            {
                var kind = j.QualifiedJoinType switch
                {
                    QualifiedJoinType.Inner => "JOIN",
                    QualifiedJoinType.LeftOuter => "LEFT JOIN",
                    QualifiedJoinType.RightOuter => "RIGHT JOIN",
                    _ => "FULL JOIN",
                };
                var left = TableRef(j.FirstTableReference, scope);
                var right = TableRef(j.SecondTableReference, scope);
                return $"{left} {kind} {right} ON {Bool(j.SearchCondition, scope)}";
            }
            case UnqualifiedJoin { UnqualifiedJoinType: UnqualifiedJoinType.CrossJoin } u:
                return $"{TableRef(u.FirstTableReference, scope)} CROSS JOIN {TableRef(u.SecondTableReference, scope)}";
            case JoinParenthesisTableReference p:
                return $"({TableRef(p.Join, scope)})";
            default:
                // CROSS APPLY, OUTER APPLY and table-valued function calls in FROM are refused
                // here, though SQL Server accepts them.
                throw Unsupported(t, "this kind of table source (APPLY, table-valued function, ...)");
        }
    }

    string AddSource(Scope scope, string exposed, List<OutCol> cols, string sql, (string, TableInfo)? table = null)
    {
        var alias = NewAlias();
        scope.Sources.Add(new Source { Exposed = exposed, SqlAlias = alias, Columns = cols, Base = table });
        return $"{sql} AS {Sql.Q(alias)}";
    }

    string Named(NamedTableReference n, Scope scope)
    {
        var name = n.SchemaObject;
        var exposed = n.Alias?.Value ?? name.BaseIdentifier.Value;
        if (name.SchemaIdentifier == null && name.DatabaseIdentifier == null && _ctes.TryGetValue(name.BaseIdentifier.Value, out var cte))
            return AddSource(scope, exposed, cte.Columns, Sql.Q(cte.Name));
        var (cat, table, module) = Resolve(name);
        if (table != null)
            return AddSource(scope, exposed, TableColumns(table), $"{Sql.Q(cat.Key)}.{Sql.Q(table.Name)}", (cat.Key, table));
        if (module is { Kind: "V" })
        {
            var q = View(cat, module);
            return AddSource(scope, exposed, q.Columns, $"({q.Sql})");
        }
        throw new SqlError(208, $"Invalid object name '{Sql.Name(name)}'.");
    }

    static List<OutCol> TableColumns(TableInfo t) => t.Columns.Select(c => new OutCol(c.Name, c.Type, c.Name)).ToList();

    /// <summary>The catalog an object name points into and the table or module it names.</summary>
    public (DbCatalog Cat, TableInfo? Table, ModuleInfo? Module) Resolve(SchemaObjectName name)
    {
        var key = _s.ResolveDatabase(name.ServerIdentifier?.Value, name.DatabaseIdentifier?.Value, name.SchemaIdentifier?.Value) ?? _db;
        var cat = _s.Catalog(key);
        var baseName = name.BaseIdentifier.Value;
        return (cat, cat.Tables.GetValueOrDefault(baseName), cat.Modules.GetValueOrDefault(baseName));
    }

    /// <summary>Translates a view's query in its own database, for use as a derived table.</summary>
    Query View(DbCatalog cat, ModuleInfo view) => InModule(cat, () =>
    {
        var body = (ViewStatementBody)view.Statement;
        var with = With(body.SelectStatement.WithCtesAndXmlNamespaces);
        var q = Query(body.SelectStatement.QueryExpression, null, body.Columns.Count > 0 ? body.Columns.Select(c => c.Value).ToList() : null);
        return q with { Sql = with + q.Sql };
    });

    T InModule<T>(DbCatalog cat, Func<T> body)
    {
        if (++_depth > 16) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 16).");
        var (db, ctes, vars) = (_db, _ctes, _fnVars);
        (_db, _ctes, _fnVars) = (cat.Key, new(StringComparer.OrdinalIgnoreCase), null);
        try { return body(); }
        finally { (_db, _ctes, _fnVars) = (db, ctes, vars); _depth--; }
    }

    // ---------------------------------------------------------------- scalar expressions

    public Expr Scalar(ScalarExpression e, Scope scope)
    {
        switch (e)
        {
            case ColumnReferenceExpression c: return Column(c, scope);
            case IntegerLiteral l:
                var big = long.Parse(l.Value, CultureInfo.InvariantCulture);
                // A literal outside the int range is typed bigint here, whereas SQL Server types
                // such a literal as numeric with scale 0; for example, 2147483648 is numeric(10,0)
                // there.
                return new Expr(l.Value, big is >= int.MinValue and <= int.MaxValue ? SqlType.Int : SqlType.BigInt);
            case NumericLiteral n:
            {
                var digits = n.Value.TrimStart('0', '-', '+');
                var dot = digits.IndexOf('.');
                var scale = dot < 0 ? 0 : digits.Length - dot - 1;
                return new Expr(n.Value.EndsWith('.') ? n.Value + "0" : n.Value.StartsWith('.') ? "0" + n.Value : n.Value,
                    SqlType.Decimal(Math.Max(digits.Replace(".", "").Length, scale + 1), scale));
            }
            case RealLiteral r: return new Expr(r.Value, SqlType.Float);
            // A money literal such as $1.50 is typed decimal(19,4) here rather than money as in
            // SQL Server, though the two share precision and scale.
            case MoneyLiteral m: return new Expr(m.Value.TrimStart('$'), SqlType.Decimal(19, 4));
            // Every string literal is typed nvarchar here, while in SQL Server a literal without
            // the N prefix, such as 'abc', is varchar.
            case StringLiteral s: return new Expr(Sql.Str(s.Value), SqlType.NVarChar);
            case NullLiteral: return new Expr("NULL", null);
            case BinaryLiteral b: return new Expr($"X'{b.Value[2..]}'", SqlType.VarBinary);
            case VariableReference v: return Variable(v.Name);
            case GlobalVariableExpression g: return Global(g);
            case ParenthesisExpression p: var inner = Scalar(p.Expression, scope); return inner with { Sql = $"({inner.Sql})" };
            case UnaryExpression u:
            {
                var x = Scalar(u.Expression, scope);
                return u.UnaryExpressionType switch
                {
                    UnaryExpressionType.Negative => new Expr($"(-{x.Sql})", x.Type),
                    UnaryExpressionType.BitwiseNot => new Expr($"(~{x.Sql})", x.Type),
                    _ => x,
                };
            }
            case BinaryExpression b: return Binary(b, scope);
            case FunctionCall f: return Function(f, scope);
            case LeftFunctionCall lf:
            {
                var a = Args(lf.Parameters, scope, 2, "LEFT");
                return new Expr($"substr({a[0].Sql}, 1, {a[1].Sql})", SqlType.NVarChar);
            }
            case RightFunctionCall rf:
            {
                var a = Args(rf.Parameters, scope, 2, "RIGHT");
                return new Expr($"(CASE WHEN {a[1].Sql} > 0 THEN substr({a[0].Sql}, -({a[1].Sql})) ELSE '' END)", SqlType.NVarChar);
            }
            case CastCall c: return Convert(Scalar(c.Parameter, scope), SqlType.From(c.DataType));
            // TRY_CAST and TRY_CONVERT translate exactly like CAST, so a value that fails to
            // convert does not become NULL as SQL Server makes it. The style argument of CONVERT
            // is not read either, so SQL Server's style-dependent date and number formats are not
            // reproduced.
            case TryCastCall c: return Convert(Scalar(c.Parameter, scope), SqlType.From(c.DataType));
            case ConvertCall c: return Convert(Scalar(c.Parameter, scope), SqlType.From(c.DataType));
            case TryConvertCall c: return Convert(Scalar(c.Parameter, scope), SqlType.From(c.DataType));
            case SearchedCaseExpression sc:
            {
                var whens = sc.WhenClauses.Select(w => (Cond: Bool(w.WhenExpression, scope), Then: Scalar(w.ThenExpression, scope))).ToList();
                var els = sc.ElseExpression == null ? null : Scalar(sc.ElseExpression, scope);
                var type = whens.Select(w => w.Then.Type).Append(els?.Type).Aggregate(SqlType.Higher);
                var sql = "CASE" + string.Concat(whens.Select(w => $" WHEN {w.Cond} THEN {w.Then.Sql}")) + (els == null ? "" : $" ELSE {els.Sql}") + " END";
                return new Expr(sql, type);
            }
            case SimpleCaseExpression sc:
            {
                var input = Scalar(sc.InputExpression, scope);
                var whens = sc.WhenClauses.Select(w => (When: Scalar(w.WhenExpression, scope), Then: Scalar(w.ThenExpression, scope))).ToList();
                var els = sc.ElseExpression == null ? null : Scalar(sc.ElseExpression, scope);
                var type = whens.Select(w => w.Then.Type).Append(els?.Type).Aggregate(SqlType.Higher);
                var sql = $"CASE {input.Sql}{(input.Type?.IsText == true ? " COLLATE NOCASE" : "")}"
                    + string.Concat(whens.Select(w => $" WHEN {w.When.Sql} THEN {w.Then.Sql}")) + (els == null ? "" : $" ELSE {els.Sql}") + " END";
                return new Expr(sql, type);
            }
            case IIfCall iif:
            {
                var t = Scalar(iif.ThenExpression, scope);
                var f = Scalar(iif.ElseExpression, scope);
                return new Expr($"(CASE WHEN {Bool(iif.Predicate, scope)} THEN {t.Sql} ELSE {f.Sql} END)", SqlType.Higher(t.Type, f.Type));
            }
            case CoalesceExpression co:
            {
                var args = co.Expressions.Select(x => Scalar(x, scope)).ToList();
                return new Expr($"COALESCE({string.Join(", ", args.Select(a => a.Sql))})", args.Select(a => a.Type).Aggregate(SqlType.Higher));
            }
            case NullIfExpression ni:
            {
                var a = Scalar(ni.FirstExpression, scope);
                return new Expr($"NULLIF({a.Sql}, {Scalar(ni.SecondExpression, scope).Sql})", a.Type);
            }
            case ScalarSubquery sq:
            {
                var q = Query(sq.QueryExpression, scope);
                if (q.Columns.Count != 1)
                    throw new SqlError(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                return new Expr($"({q.Sql})", q.Columns[0].Type);
            }
            case ParameterlessCall pc:
                return pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp
                    ? new Expr("tsql_now(0)", SqlType.DateTime)
                    : new Expr(Sql.Str(_s.User), SqlType.NVarChar);
            default:
                throw Unsupported(e);
        }
    }

    List<Expr> Args(IList<ScalarExpression> ps, Scope scope, int count, string name)
    {
        if (ps.Count != count)
            throw new SqlError(174, $"The {name.ToLowerInvariant()} function requires {count} argument(s).");
        return ps.Select(p => Scalar(p, scope)).ToList();
    }

    Expr Column(ColumnReferenceExpression c, Scope scope)
    {
        if (c.ColumnType != ColumnType.Regular) throw Unsupported(c);
        var ids = c.MultiPartIdentifier.Identifiers;
        var name = ids[^1].Value;
        var qual = ids.Count > 1 ? ids[^2].Value : null;
        for (var s = scope; s != null; s = s.Parent)
        {
            var hits = new List<(Source Src, OutCol Col)>();
            foreach (var src in s.Sources)
            {
                if (qual != null && !src.Exposed.Equals(qual, StringComparison.OrdinalIgnoreCase)) continue;
                var col = src.Columns.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (col != null) hits.Add((src, col));
            }
            if (hits.Count == 1) return ColumnSql(hits[0].Src, hits[0].Col);
            if (hits.Count > 1) throw new SqlError(209, $"Ambiguous column name '{name}'.");
            if (qual != null && s.Sources.Any(x => x.Exposed.Equals(qual, StringComparison.OrdinalIgnoreCase)))
                throw new SqlError(207, $"Invalid column name '{name}'.");
        }
        if (qual != null)
            throw new SqlError(4104, $"The multi-part identifier \"{string.Join(".", ids.Select(i => i.Value))}\" could not be bound.");
        throw new SqlError(207, $"Invalid column name '{name}'.");
    }

    static Expr ColumnSql(Source s, OutCol c) =>
        s.Values != null ? s.Values[c.Name]
        : new Expr(s.SqlAlias == null ? Sql.Q(c.Alias) : $"{Sql.Q(s.SqlAlias)}.{Sql.Q(c.Alias)}", c.Type);

    Expr Variable(string name)
    {
        if (_fnVars != null)
            return _fnVars.TryGetValue(name, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        var variable = _s.Variable(name) ?? throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        var p = "@" + new string(name.TrimStart('@').ToLowerInvariant().Select(ch => char.IsAsciiLetterOrDigit(ch) ? ch : '_').ToArray());
        Bindings[p] = SqlType.ToSqlite(variable.Value);
        return new Expr(p, variable.Type);
    }

    Expr Global(GlobalVariableExpression g) => g.Name.ToUpperInvariant() switch
    {
        "@@TRANCOUNT" => new Expr(_s.TranCount.ToString(CultureInfo.InvariantCulture), SqlType.Int),
        "@@ROWCOUNT" => new Expr(_s.LastRowCount.ToString(CultureInfo.InvariantCulture), SqlType.Int),
        "@@IDENTITY" => new Expr("last_insert_rowid()", SqlType.Decimal(38, 0)),
        "@@SPID" => new Expr(_s.Id.ToString(CultureInfo.InvariantCulture), SqlType.SmallInt),
        "@@SERVERNAME" => new Expr(Sql.Str(Environment.MachineName.ToUpperInvariant()), SqlType.NVarChar),
        _ => throw Unsupported(g, "this global variable"),
    };

    Expr Binary(BinaryExpression b, Scope scope)
    {
        var l = Scalar(b.FirstExpression, scope);
        var r = Scalar(b.SecondExpression, scope);
        if (b.BinaryExpressionType == BinaryExpressionType.Add && (l.Type?.IsString ?? r.Type?.IsString ?? false) && (r.Type?.IsString ?? true))
            return new Expr($"({l.Sql} || {r.Sql})", SqlType.NVarChar);
        // Date and time operands of + or - are refused here, while SQL Server adds a number of
        // days to a datetime; for example, GETDATE() + 1 is tomorrow at this time.
        if (l.Type?.IsDate == true || r.Type?.IsDate == true) throw Unsupported(b, "date arithmetic");
        var type = SqlType.Arithmetic(b.BinaryExpressionType, l.Type, r.Type);
        var op = b.BinaryExpressionType switch
        {
            BinaryExpressionType.Add => "+",
            BinaryExpressionType.Subtract => "-",
            BinaryExpressionType.Multiply => "*",
            BinaryExpressionType.Divide => "/",
            BinaryExpressionType.Modulo => "%",
            BinaryExpressionType.BitwiseAnd => "&",
            BinaryExpressionType.BitwiseOr => "|",
            _ => null,
        };
        if (op == null) return new Expr($"(({l.Sql} | {r.Sql}) - ({l.Sql} & {r.Sql}))", type); // XOR
        // Decimals may be stored as whole numbers; divide them as reals, as SQL Server does.
        if (op == "/" && !type.IsInteger) return new Expr($"(CAST({l.Sql} AS REAL) / {r.Sql})", type);
        return new Expr($"({l.Sql} {op} {r.Sql})", type);
    }

    /// <summary>CAST/CONVERT, and the implicit conversion of a value stored into a column.</summary>
    public static Expr Convert(Expr e, SqlType t)
    {
        var from = e.Type;
        var x = e.Sql;
        if (x == "NULL") return new Expr(x, t);
        // A conversion within one kind returns the SQL untouched, so a length in the target type
        // does not shorten the string. SQL Server cuts CAST(N'abcdef' AS nvarchar(3)) to 'abc'.
        if (from != null && from.Kind == t.Kind && (t.Kind != SqlKind.Decimal || from.Scale <= t.Scale)) return new Expr(x, t);
        // Integer targets use SQLite's CAST, which gives 0 for text with no leading number and
        // never checks range. So CAST('abc' AS int) is 0 and CAST(300 AS tinyint) stays 300 here,
        // where SQL Server raises a conversion or overflow error. Decimal targets pass through a
        // REAL, so digits beyond double precision are lost, where SQL Server's decimal keeps up to
        // 38.
        var sql = t.Kind switch
        {
            SqlKind.Bit when x is "0" or "1" => x,
            SqlKind.Bit when from?.IsString == true =>
                $"(CASE WHEN {x} IS NULL THEN NULL WHEN upper(trim({x})) = 'TRUE' THEN 1 WHEN upper(trim({x})) = 'FALSE' THEN 0 WHEN CAST({x} AS REAL) <> 0 THEN 1 ELSE 0 END)",
            SqlKind.Bit => $"(CASE WHEN {x} IS NULL THEN NULL WHEN {x} <> 0 THEN 1 ELSE 0 END)",
            SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.BigInt => from?.IsInteger == true ? x : $"CAST({x} AS INTEGER)",
            SqlKind.Decimal => from?.IsInteger == true ? x : $"round(CAST({x} AS REAL), {t.Scale})",
            SqlKind.Float or SqlKind.Real => $"CAST({x} AS REAL)",
            SqlKind.NVarChar => from == null || from.IsString ? x
                : from.Kind == SqlKind.Decimal ? $"printf('%.{from.Scale}f', {x})"
                : from.Kind == SqlKind.UniqueIdentifier ? $"upper({x})"
                : $"CAST({x} AS TEXT)",
            SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.Date => $"tsql_datetime({x}, {(t.Kind == SqlKind.Date ? 1 : 0)})",
            SqlKind.UniqueIdentifier => $"tsql_guid({x})",
            _ => $"CAST({x} AS BLOB)",
        };
        return new Expr(sql, t);
    }

    Expr Function(FunctionCall f, Scope scope)
    {
        var name = f.FunctionName.Value.ToUpperInvariant();
        if (f.CallTarget != null) return UserFunction(f, scope);
        if (f.OverClause != null) return Window(f, name, scope);
        var distinct = f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
        List<Expr> A(int min, int max)
        {
            if (f.Parameters.Count < min || f.Parameters.Count > max)
                throw new SqlError(174, $"The {name.ToLowerInvariant()} function requires {min} argument(s).");
            return f.Parameters.Select(p => Scalar(p, scope)).ToList();
        }
        switch (name)
        {
            case "COUNT" or "COUNT_BIG":
            {
                var type = name == "COUNT" ? SqlType.Int : SqlType.BigInt;
                if (f.Parameters is [ColumnReferenceExpression { ColumnType: ColumnType.Wildcard }]) return new Expr("COUNT(*)", type);
                return new Expr($"COUNT({distinct}{A(1, 1)[0].Sql})", type);
            }
            case "SUM" or "AVG" or "MIN" or "MAX":
            {
                var a = A(1, 1)[0];
                var t = a.Type ?? SqlType.Int;
                if (name == "SUM" || name == "AVG")
                    t = t.Kind switch
                    {
                        SqlKind.Decimal => SqlType.Decimal(38, name == "AVG" ? Math.Max((int)t.Scale, 6) : t.Scale),
                        SqlKind.Bit or SqlKind.TinyInt or SqlKind.SmallInt => SqlType.Int,
                        SqlKind.Real => SqlType.Float,
                        _ => t,
                    };
                var agg = $"{name}({distinct}{a.Sql}{(name is "MIN" or "MAX" && t.IsText ? " COLLATE NOCASE" : "")})";
                // AVG of integers is an integer in SQL Server.
                return new Expr(name == "AVG" && t.IsInteger ? $"CAST({agg} AS INTEGER)" : agg, t);
            }
            case "ISNULL":
            {
                var a = A(2, 2);
                var t = a[0].Type ?? a[1].Type;
                return new Expr($"IFNULL({a[0].Sql}, {(t == null ? a[1] : Convert(a[1], t)).Sql})", t);
            }
            case "LEN": return new Expr($"length(rtrim({A(1, 1)[0].Sql}, ' '))", SqlType.Int);
            case "DATALENGTH":
            {
                var a = A(1, 1)[0];
                // Every string counts two bytes per character here, as nvarchar does, whereas a
                // varchar in SQL Server counts one byte per character, so DATALENGTH('abc') is 3
                // there.
                return new Expr(a.Type?.IsString == true ? $"(length({a.Sql}) * 2)" : $"length(CAST({a.Sql} AS BLOB))", SqlType.Int);
            }
            case "CHARINDEX":
            {
                var a = A(2, 3);
                var (find, within) = ($"lower({a[0].Sql})", $"lower({a[1].Sql})");
                if (a.Count == 2) return new Expr($"instr({within}, {find})", SqlType.Int);
                var start = $"max({a[2].Sql}, 1)";
                var pos = $"instr(substr({within}, {start}), {find})";
                return new Expr($"(CASE WHEN {pos} = 0 THEN 0 ELSE {pos} + {start} - 1 END)", SqlType.Int);
            }
            case "SUBSTRING":
            {
                var a = A(3, 3);
                // SQLite's substr counts a negative start from the end of the string, so
                // SUBSTRING('abc', -1, 3) gives 'c' here but 'a' in SQL Server, which counts the
                // positions -1 and 0 as empty.
                return new Expr($"substr({a[0].Sql}, {a[1].Sql}, {a[2].Sql})", a[0].Type ?? SqlType.NVarChar);
            }
            case "UPPER" or "LOWER" or "LTRIM" or "RTRIM" or "TRIM" or "REPLACE" or "REVERSE":
            {
                var a = A(1, 3);
                return new Expr($"{name.ToLowerInvariant()}({string.Join(", ", a.Select(x => x.Sql))})", SqlType.NVarChar);
            }
            case "CONCAT":
            {
                var a = A(2, 254);
                return new Expr("(" + string.Join(" || ", a.Select(x => $"IFNULL({Convert(x, SqlType.NVarChar).Sql}, '')")) + ")", SqlType.NVarChar);
            }
            case "ABS" or "FLOOR" or "CEILING":
            {
                var a = A(1, 1)[0];
                var fn = name == "CEILING" ? "ceil" : name.ToLowerInvariant();
                return new Expr($"{fn}({a.Sql})", a.Type?.Kind == SqlKind.Decimal && name != "ABS" ? SqlType.Decimal(a.Type.Precision, 0) : a.Type);
            }
            case "ROUND":
            {
                var a = A(2, 3);
                // The third ROUND argument is accepted but not read, so ROUND(2.567, 1, 1) rounds
                // to 2.6 here, where SQL Server truncates it to 2.5.
                return new Expr($"round({a[0].Sql}, {a[1].Sql})", a[0].Type);
            }
            case "GETDATE": A(0, 0); return new Expr("tsql_now(0)", SqlType.DateTime);
            case "GETUTCDATE": A(0, 0); return new Expr("tsql_now(1)", SqlType.DateTime);
            case "SYSDATETIME": A(0, 0); return new Expr("tsql_now(0)", SqlType.DateTime2);
            case "SYSUTCDATETIME": A(0, 0); return new Expr("tsql_now(1)", SqlType.DateTime2);
            case "NEWID": A(0, 0); return new Expr("tsql_newid()", SqlType.Guid);
            // SCOPE_IDENTITY and @@IDENTITY both read SQLite's last_insert_rowid(), so they always
            // agree here, while SQL Server keeps an identity inserted by a trigger out of
            // SCOPE_IDENTITY. Also, 0 rather than NULL results when nothing has been inserted on
            // the connection.
            case "SCOPE_IDENTITY": A(0, 0); return new Expr("last_insert_rowid()", SqlType.Decimal(38, 0));
            // DB_NAME takes no argument here, while SQL Server also accepts a database id and
            // returns that database's name.
            case "DB_NAME": A(0, 0); return new Expr(Sql.Str(_s.Catalog(_db).Name), SqlType.NVarChar);
            default:
                // Every built-in function name not listed above ends here with error 195,
                // including ones SQL Server provides.
                throw new SqlError(195, $"'{f.FunctionName.Value}' is not a recognized built-in function name (or not one the SQL Server stand-in supports).");
        }
    }

    Expr Window(FunctionCall f, string name, Scope scope)
    {
        var over = f.OverClause;
        // Window frames (ROWS or RANGE BETWEEN ...) are refused here, though SQL Server supports
        // them.
        if (over.WindowFrameClause != null) throw Unsupported(over, "window frames");
        var parts = new List<string>();
        if (over.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", over.Partitions.Select(p => Scalar(p, scope).Sql)));
        if (over.OrderByClause != null) parts.Add(OrderBy(over.OrderByClause, scope, null).TrimStart());
        var window = $" OVER ({string.Join(" ", parts)})";
        switch (name)
        {
            case "ROW_NUMBER" or "RANK" or "DENSE_RANK":
                return new Expr($"{name.ToLowerInvariant()}(){window}", SqlType.BigInt);
            default:
                // Aggregates over a window: the aggregate's own SQL and type, then the window.
                var copy = new FunctionCall { FunctionName = f.FunctionName, UniqueRowFilter = f.UniqueRowFilter };
                foreach (var p in f.Parameters) copy.Parameters.Add(p);
                var agg = Function(copy, scope);
                return agg with { Sql = agg.Sql + window };
        }
    }

    // ---------------------------------------------------------------- scalar user functions

    Expr UserFunction(FunctionCall f, Scope scope)
    {
        if (f.CallTarget is not MultiPartIdentifierCallTarget target) throw Unsupported(f);
        var ids = target.MultiPartIdentifier.Identifiers;
        var name = new SchemaObjectName();
        foreach (var id in ids) name.Identifiers.Add(id);
        name.Identifiers.Add(f.FunctionName);
        var (cat, _, module) = Resolve(name);
        if (module is not { Kind: "FN" })
            throw new SqlError(4121, $"Cannot find either column \"{ids[^1].Value}\" or the user-defined function or aggregate \"{Sql.Name(name)}\", or the name is ambiguous.");
        var args = f.Parameters.Select(p => Scalar(p, scope)).ToList();
        return InlineFunction(cat, module, args);
    }

    /// <summary>A scalar function call as a scalar subquery: its body run symbolically, each
    /// variable standing for the SQL of its current value.</summary>
    public Expr InlineFunction(DbCatalog cat, ModuleInfo fn, IList<Expr> args) => InModule(cat, () =>
    {
        var body = (FunctionStatementBody)fn.Statement;
        if (body.ReturnType is not ScalarFunctionReturnType ret) throw Unsupported(body, "table-valued functions");
        var returnType = SqlType.From(ret.DataType);
        if (args.Count != body.Parameters.Count)
            throw new SqlError(313, $"An insufficient number of arguments were supplied for the procedure or function {fn.Name}.");
        _fnVars = new Dictionary<string, Expr>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < args.Count; i++)
        {
            var p = body.Parameters[i];
            _fnVars[p.VariableName.Value] = Convert(args[i] with { Sql = $"({args[i].Sql})" }, SqlType.From(p.DataType));
        }
        var result = FunctionBody(body.StatementList.Statements, returnType)
            ?? throw new SqlError(455, "The last statement included within a function must be a return statement.");
        return new Expr($"({result.Sql})", returnType);
    });

    Expr? FunctionBody(IList<TSqlStatement> statements, SqlType returnType)
    {
        var vars = _fnVars!;
        var empty = new Scope(null);
        foreach (var st in statements)
        {
            switch (st)
            {
                case BeginEndBlockStatement b:
                    if (FunctionBody(b.StatementList.Statements, returnType) is { } r) return r;
                    break;
                case DeclareVariableStatement d:
                    foreach (var v in d.Declarations)
                    {
                        var t = SqlType.From(v.DataType);
                        vars[v.VariableName.Value] = v.Value == null ? new Expr("NULL", t) : Convert(Scalar(v.Value, empty), t);
                    }
                    break;
                case SetVariableStatement s when s.AssignmentKind == AssignmentKind.Equals && s.Expression != null:
                    vars[s.Variable.Name] = Convert(Scalar(s.Expression, empty), Variable(s.Variable.Name).Type ?? SqlType.Int);
                    break;
                case SelectStatement { QueryExpression: QuerySpecification qs, WithCtesAndXmlNamespaces: null } when qs.SelectElements.All(e => e is SelectSetVariable):
                    foreach (SelectSetVariable a in qs.SelectElements)
                    {
                        if (a.AssignmentKind != AssignmentKind.Equals) throw Unsupported(a, "compound assignment");
                        var prev = Variable(a.Variable.Name);
                        var q = Spec(qs, null, null, [a.Expression]);
                        var value = Convert(new Expr($"({q.Sql})", q.Columns[0].Type), prev.Type ?? q.Columns[0].Type);
                        // No row leaves the variable as it was.
                        vars[a.Variable.Name] = prev.Sql == "NULL" ? value
                            : new Expr($"(CASE WHEN EXISTS ({q.Sql}) THEN {value.Sql} ELSE {prev.Sql} END)", prev.Type);
                    }
                    break;
                case ReturnStatement ret when ret.Expression != null:
                    return Convert(Scalar(ret.Expression, empty), returnType);
                default:
                    // A function body here may hold only blocks, DECLARE, plain SET,
                    // variable-assigning SELECT and RETURN. IF, WHILE and compound SET such as SET
                    // @x += 1 end in this error, though SQL Server allows them in scalar
                    // functions.
                    throw Unsupported(st, "this statement in a function body");
            }
        }
        return null;
    }

    // ---------------------------------------------------------------- predicates

    public string Bool(BooleanExpression b, Scope scope)
    {
        switch (b)
        {
            case BooleanBinaryExpression bb:
                return $"({Bool(bb.FirstExpression, scope)} {(bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? "AND" : "OR")} {Bool(bb.SecondExpression, scope)})";
            case BooleanNotExpression n: return $"(NOT {Bool(n.Expression, scope)})";
            case BooleanParenthesisExpression p: return $"({Bool(p.Expression, scope)})";
            case BooleanComparisonExpression c:
            {
                var op = c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => "=",
                    BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
                    BooleanComparisonType.GreaterThan => ">",
                    BooleanComparisonType.LessThan => "<",
                    BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => ">=",
                    BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => "<=",
                    _ => throw Unsupported(c),
                };
                var (l, r) = Comparable(Scalar(c.FirstExpression, scope), Scalar(c.SecondExpression, scope));
                return $"{l} {op} {r.Sql}";
            }
            case BooleanIsNullExpression n: return $"{Scalar(n.Expression, scope).Sql} IS {(n.IsNot ? "NOT " : "")}NULL";
            case InPredicate i:
            {
                var x = Scalar(i.Expression, scope);
                string left, list;
                if (i.Subquery != null)
                {
                    var q = Query(i.Subquery.QueryExpression, scope);
                    (left, list) = (Comparable(x, new Expr("", q.Columns[0].Type)).Left, q.Sql);
                }
                else
                {
                    var values = i.Values.Select(v => Scalar(v, scope)).ToList();
                    left = Comparable(x, values[0]).Left;
                    list = string.Join(", ", values.Select(v => Comparable(x, v).Right.Sql));
                }
                return $"{left} {(i.NotDefined ? "NOT IN" : "IN")} ({list})";
            }
            case LikePredicate l:
            {
                if (l.OdbcEscape) throw Unsupported(l);
                var esc = l.EscapeExpression == null ? "" : $" ESCAPE {Scalar(l.EscapeExpression, scope).Sql}";
                // SQLite's LIKE knows only % and _, so a bracketed class such as '[a-c]%' is
                // matched literally here, while SQL Server reads it as a character range.
                return $"{Scalar(l.FirstExpression, scope).Sql} {(l.NotDefined ? "NOT LIKE" : "LIKE")} {Scalar(l.SecondExpression, scope).Sql}{esc}";
            }
            case ExistsPredicate e: return $"EXISTS ({Query(e.Subquery.QueryExpression, scope).Sql})";
            case BooleanTernaryExpression t:
            {
                var x = Scalar(t.FirstExpression, scope);
                var (l, lo) = Comparable(x, Scalar(t.SecondExpression, scope));
                var hi = Comparable(x, Scalar(t.ThirdExpression, scope)).Right;
                var not = t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? "NOT " : "";
                return $"{l} {not}BETWEEN {lo.Sql} AND {hi.Sql}";
            }
            default:
                throw Unsupported(b);
        }
    }

    /// <summary>Both sides of a comparison: strings compared with a date or GUID converted to
    /// it, text compared case-insensitively. Returns the left SQL (with its collation) and the
    /// right expression.</summary>
    static (string Left, Expr Right) Comparable(Expr l, Expr r)
    {
        static bool Converts(SqlType? to, SqlType? from) => to != null && from != null &&
            (from.IsString && (to.IsDate || to.Kind == SqlKind.UniqueIdentifier) || from.Kind == SqlKind.VarBinary && to.Kind == SqlKind.UniqueIdentifier);
        if (Converts(l.Type, r.Type)) r = Convert(r, l.Type!);
        if (Converts(r.Type, l.Type)) l = Convert(l, r.Type!);
        var text = l.Type?.IsText == true || r.Type?.IsText == true;
        return (text ? $"{l.Sql} COLLATE NOCASE" : l.Sql, r);
    }
}
