// Part of the SQL Server stand-in (stubs/SqlServer), its engine:
// CREATE TABLE / INDEX / VIEW / FUNCTION: the SQLite table (text and GUID columns NOCASE,
// IDENTITY as INTEGER PRIMARY KEY AUTOINCREMENT, foreign keys with their actions) plus the
// engine's own record of declared types and of view/function texts.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Stubs.SqlServer.Engine;

public sealed partial class Translator
{
    /// <summary>The database a new object goes into; fails if the name is taken.</summary>
    DbCatalog NewObject(SchemaObjectName name, bool replacing = false)
    {
        var (cat, table, module) = Resolve(name);
        if (table != null || (module != null && !replacing))
            throw new SqlError(2714, $"There is already an object named '{name.BaseIdentifier.Value}' in the database.");
        return cat;
    }

    public Plan CreateTable(CreateTableStatement st)
    {
        var name = st.SchemaObjectName.BaseIdentifier.Value;
        var cat = NewObject(st.SchemaObjectName);
        var def = st.Definition;
        // An inline INDEX in CREATE TABLE is refused here, while SQL Server accepts it; the same
        // goes for computed columns below.
        if (def.Indexes.Count > 0) throw Unsupported(def.Indexes[0], "inline INDEX in CREATE TABLE (use CREATE INDEX)");
        var constraints = def.TableConstraints.Concat(def.ColumnDefinitions.SelectMany(c => c.Constraints)).ToList();
        var pk = new List<string>();
        foreach (var c in def.ColumnDefinitions)
            if (c.Constraints.OfType<UniqueConstraintDefinition>().Any(u => u.IsPrimaryKey)) pk.Add(c.ColumnIdentifier.Value);
        foreach (var u in def.TableConstraints.OfType<UniqueConstraintDefinition>().Where(u => u.IsPrimaryKey))
            pk.AddRange(u.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers[^1].Value));

        var lines = new List<string>();
        var meta = new List<ColumnInfo>();
        long? seed = null;
        foreach (var c in def.ColumnDefinitions)
        {
            var col = c.ColumnIdentifier.Value;
            if (c.ComputedColumnExpression != null) throw Unsupported(c, "computed columns");
            var rowVersion = c.DataType is SqlDataTypeReference { SqlDataTypeOption: SqlDataTypeOption.Timestamp or SqlDataTypeOption.Rowversion };
            var type = SqlType.From(c.DataType);
            var identity = c.IdentityOptions != null;
            var notNull = c.Constraints.OfType<NullableConstraintDefinition>().Any(n => !n.Nullable) || pk.Contains(col, StringComparer.OrdinalIgnoreCase);
            string line;
            if (identity)
            {
                // SQL Server allows IDENTITY on any integer or scale-0 decimal column, key or not;
                // this stub takes it only on an integer column that is the sole key or when no key
                // is declared, and then makes it the primary key.
                if (!(pk.Count == 0 || (pk.Count == 1 && pk[0].Equals(col, StringComparison.OrdinalIgnoreCase))) || !type.IsInteger)
                    throw Unsupported(c, "an IDENTITY column that is not the table's only key column");
                // Any increment other than 1 is refused, though SQL Server accepts any nonzero
                // increment.
                if (c.IdentityOptions!.IdentityIncrement is IntegerLiteral { Value: not "1" })
                    throw Unsupported(c, "an IDENTITY increment other than 1");
                if (c.IdentityOptions.IdentitySeed is IntegerLiteral s) seed = long.Parse(s.Value, CultureInfo.InvariantCulture);
                line = $"{Sql.Q(col)} INTEGER PRIMARY KEY AUTOINCREMENT";
            }
            else
            {
                line = $"{Sql.Q(col)} {StorageType(type)}";
                if (notNull) line += " NOT NULL";
                // A rowversion column gets eight random bytes as its default, unlike SQL Server,
                // where rowversion values rise across the database.
                if (rowVersion) line += " DEFAULT (randomblob(8))";
                else if (c.DefaultConstraint != null)
                    line += $" DEFAULT ({Convert(Scalar(c.DefaultConstraint.Expression, new Scope(null)), type).Sql})";
                // Text columns compare case-insensitively unless the collation name contains _CS
                // or _BIN; SQLite's NOCASE folds only ASCII letters, unlike SQL Server's
                // case-insensitive collations.
                if (type.IsText && !(c.Collation?.Value.Contains("_CS", StringComparison.OrdinalIgnoreCase) ?? false)
                    && !(c.Collation?.Value.Contains("_BIN", StringComparison.OrdinalIgnoreCase) ?? false))
                    line += " COLLATE NOCASE";
                // SQLite's UNIQUE lets many rows hold NULL, whereas a SQL Server unique constraint
                // allows a single NULL.
                if (c.Constraints.OfType<UniqueConstraintDefinition>().Any(u => !u.IsPrimaryKey)) line += " UNIQUE";
            }
            lines.Add(line);
            meta.Add(new ColumnInfo(col, type, identity, rowVersion));
        }
        if (pk.Count > 0 && !meta.Any(m => m.IsIdentity)) lines.Add($"PRIMARY KEY ({string.Join(", ", pk.Select(Sql.Q))})");
        foreach (var u in def.TableConstraints.OfType<UniqueConstraintDefinition>().Where(u => !u.IsPrimaryKey))
            lines.Add($"UNIQUE ({string.Join(", ", u.Columns.Select(x => Sql.Q(x.Column.MultiPartIdentifier.Identifiers[^1].Value)))})");
        foreach (var c in def.ColumnDefinitions)
            foreach (var fk in c.Constraints.OfType<ForeignKeyConstraintDefinition>())
                lines.Add(ForeignKey(cat, name, [c.ColumnIdentifier.Value], fk));
        foreach (var fk in def.TableConstraints.OfType<ForeignKeyConstraintDefinition>())
            lines.Add(ForeignKey(cat, name, fk.Columns.Select(x => x.Value).ToList(), fk));
        foreach (var col in meta.Select(m => m.Name).Concat(pk))
            if (meta.Count(m => m.Name.Equals(col, StringComparison.OrdinalIgnoreCase)) != 1)
                throw new SqlError(1911, $"Column name '{col}' does not exist in the target table or view, or is given twice.");

        var plan = new Plan(StatementKind.Other, cat.Key) { ChangesSchema = true };
        plan.Steps.Add($"CREATE TABLE {Sql.Q(cat.Key)}.{Sql.Q(name)} (\n  {string.Join(",\n  ", lines)}\n)");
        plan.Steps.Add($"INSERT INTO {Sql.Q(cat.Key)}.__tsql_columns VALUES " + string.Join(", ", meta.Select((m, i) =>
            $"({Sql.Str(name)}, {i}, {Sql.Str(m.Name)}, {Sql.Str(m.Type.ToString())}, {(m.IsIdentity ? 1 : 0)}, {(m.IsRowVersion ? 1 : 0)})")));
        if (seed is { } sd && sd != 1)
            plan.Steps.Add($"INSERT INTO {Sql.Q(cat.Key)}.sqlite_sequence (name, seq) VALUES ({Sql.Str(name)}, {sd - 1})");
        return plan;
    }

    /// <summary>SQLite column type: only its storage affinity matters; the T-SQL type is kept in
    /// the engine's catalog.</summary>
    static string StorageType(SqlType t) => t.Kind switch
    {
        _ when t.IsInteger => "INT",
        SqlKind.Decimal => "NUMERIC",
        SqlKind.Float or SqlKind.Real => "REAL",
        SqlKind.VarBinary => "BLOB",
        _ => "TEXT",
    };

    string ForeignKey(DbCatalog cat, string table, List<string> cols, ForeignKeyConstraintDefinition fk)
    {
        var refName = fk.ReferenceTableName;
        var (refCat, refTable, _) = Resolve(refName);
        if (refCat.Key != cat.Key || (refTable == null && !refName.BaseIdentifier.Value.Equals(table, StringComparison.OrdinalIgnoreCase)))
            throw new SqlError(1767, $"Foreign key '{fk.ConstraintIdentifier?.Value}' references invalid table '{Sql.Name(refName)}'.");
        static string Action(DeleteUpdateAction a) => a switch
        {
            DeleteUpdateAction.Cascade => "CASCADE",
            DeleteUpdateAction.SetNull => "SET NULL",
            DeleteUpdateAction.SetDefault => "SET DEFAULT",
            _ => "NO ACTION",
        };
        var refCols = fk.ReferencedTableColumns.Count > 0 ? $" ({string.Join(", ", fk.ReferencedTableColumns.Select(c => Sql.Q(c.Value)))})" : "";
        return $"FOREIGN KEY ({string.Join(", ", cols.Select(Sql.Q))}) REFERENCES {Sql.Q(refName.BaseIdentifier.Value)}{refCols}" +
               $" ON DELETE {Action(fk.DeleteAction)} ON UPDATE {Action(fk.UpdateAction)}";
    }

    public Plan CreateIndex(CreateIndexStatement st)
    {
        var (cat, table, _) = Resolve(st.OnName);
        if (table == null) throw new SqlError(1088, $"Cannot find the object \"{Sql.Name(st.OnName)}\" because it does not exist or you do not have permissions.");
        var scope = new Scope(null);
        scope.Sources.Add(new Source { Exposed = table.Name, Columns = TableColumns(table) });
        var cols = st.Columns.Select(c =>
        {
            var col = Scalar(c.Column, scope).Sql;
            return c.SortOrder == SortOrder.Descending ? col + " DESC" : col;
        });
        var where = st.FilterPredicate == null ? "" : " WHERE " + Bool(st.FilterPredicate, scope);
        var plan = new Plan(StatementKind.Other, cat.Key) { ChangesSchema = true };
        // Only the key columns, their order, UNIQUE and the filter carry over; options such as
        // CLUSTERED or INCLUDE are not read.
        plan.Steps.Add($"CREATE {(st.Unique ? "UNIQUE " : "")}INDEX {Sql.Q(cat.Key)}.{Sql.Q(table.Name + "." + st.Name.Value)} " +
                       $"ON {Sql.Q(table.Name)} ({string.Join(", ", cols)}){where}");
        return plan;
    }

    /// <summary>CREATE [OR ALTER] / ALTER VIEW and FUNCTION: checked by translating them once,
    /// then kept as text to be inlined where used.</summary>
    public Plan CreateModule(TSqlStatement st)
    {
        var (name, kind) = st switch
        {
            ViewStatementBody v => (v.SchemaObjectName, "V"),
            FunctionStatementBody f => (f.Name, "FN"),
            _ => throw Unsupported(st),
        };
        var replacing = st is AlterViewStatement or AlterFunctionStatement or CreateOrAlterViewStatement or CreateOrAlterFunctionStatement;
        var cat = NewObject(name, replacing);
        if (st is AlterViewStatement or AlterFunctionStatement && !cat.Modules.ContainsKey(name.BaseIdentifier.Value))
            throw new SqlError(208, $"Invalid object name '{Sql.Name(name)}'.");
        var module = new ModuleInfo(name.BaseIdentifier.Value, kind, Sql.Text(st));
        var plan = new Plan(StatementKind.Other, cat.Key) { ChangesSchema = true };
        // Checked by translating it once and letting SQLite compile the result.
        if (kind == "V") plan.Steps.Add($"SELECT * FROM ({View(cat, module).Sql}) LIMIT 0");
        else
        {
            var f = (FunctionStatementBody)st;
            plan.Steps.Add($"SELECT {InlineFunction(cat, module, f.Parameters.Select(p => new Expr("NULL", SqlType.From(p.DataType))).ToList()).Sql} LIMIT 0");
        }
        plan.Steps.Add($"INSERT OR REPLACE INTO {Sql.Q(cat.Key)}.__tsql_modules VALUES ({Sql.Str(module.Name)}, '{kind}', {Sql.Str(module.Definition)})");
        return plan;
    }
}
