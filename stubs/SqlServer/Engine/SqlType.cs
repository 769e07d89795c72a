// Part of the SQL Server stand-in (stubs/SqlServer), its engine:
// The T-SQL type of a column, variable or expression, SQL Server's type precedence, and the
// conversion of values between the CLR (what the TDS front end sends and receives) and SQLite
// storage (INTEGER, REAL, TEXT, BLOB).
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Stubs.SqlServer.Engine;

public sealed record SqlType(SqlKind Kind, byte Precision = 0, byte Scale = 0)
{
    public static readonly SqlType Bit = new(SqlKind.Bit), TinyInt = new(SqlKind.TinyInt),
        SmallInt = new(SqlKind.SmallInt), Int = new(SqlKind.Int), BigInt = new(SqlKind.BigInt),
        Float = new(SqlKind.Float), NVarChar = new(SqlKind.NVarChar), DateTime = new(SqlKind.DateTime),
        DateTime2 = new(SqlKind.DateTime2), Guid = new(SqlKind.UniqueIdentifier), VarBinary = new(SqlKind.VarBinary);

    /// <summary>
    /// Out-of-range arguments are clamped, precision to 1 through 38 and scale to 0 through that
    /// precision, where SQL Server rejects such a declaration with an error; decimal(40,2) becomes
    /// decimal(38,2) here.
    /// </summary>
    public static SqlType Decimal(int precision, int scale) =>
        new(SqlKind.Decimal, (byte)Math.Clamp(precision, 1, 38), (byte)Math.Clamp(scale, 0, Math.Clamp(precision, 1, 38)));

    public bool IsString => Kind == SqlKind.NVarChar;
    public bool IsDate => Kind is SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.Date;
    public bool IsInteger => Kind is SqlKind.Bit or SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.BigInt;
    public bool IsExact => IsInteger || Kind == SqlKind.Decimal;
    public bool IsApprox => Kind is SqlKind.Float or SqlKind.Real;
    /// <summary>Compared case-insensitively, as under SQL Server's default collation.</summary>
    public bool IsText => Kind is SqlKind.NVarChar or SqlKind.UniqueIdentifier;

    public SqlColumn Column(string name) => new(name, Kind, Precision, Scale);

    public override string ToString() => Kind switch
    {
        SqlKind.Decimal => $"decimal({Precision},{Scale})",
        SqlKind.UniqueIdentifier => "uniqueidentifier",
        _ => Kind.ToString().ToLowerInvariant(),
    };

    /// <summary>Reads back the text written by ToString (the engine's own catalog).</summary>
    public static SqlType Parse(string text)
    {
        var open = text.IndexOf('(');
        var name = open < 0 ? text : text[..open];
        if (open >= 0 && name.Equals("decimal", StringComparison.OrdinalIgnoreCase))
        {
            var ps = text[(open + 1)..^1].Split(',');
            return Decimal(int.Parse(ps[0], CultureInfo.InvariantCulture), int.Parse(ps[1], CultureInfo.InvariantCulture));
        }
        return new SqlType(Enum.Parse<SqlKind>(name, ignoreCase: true));
    }

    /// <summary>The type a T-SQL type name stands for.</summary>
    public static SqlType From(DataTypeReference type)
    {
        if (type is not SqlDataTypeReference sql)
        {
            var name = type.Name.BaseIdentifier.Value.ToLowerInvariant();
            return name == "sysname" ? NVarChar
                : throw new SqlError(2715, $"Column, parameter, or variable: Cannot find data type {type.Name.BaseIdentifier.Value}.");
        }
        int Arg(int i, int dflt) => sql.Parameters.Count > i && sql.Parameters[i] is IntegerLiteral l
            ? int.Parse(l.Value, CultureInfo.InvariantCulture) : dflt;
        // Every character type maps to the one nvarchar kind, so declared lengths and the
        // varchar/nvarchar distinction are not kept; smalldatetime becomes datetime without SQL
        // Server's rounding to the minute, and timestamp and rowversion become plain varbinary
        // without the value SQL Server generates on each write.
        return sql.SqlDataTypeOption switch
        {
            SqlDataTypeOption.Bit => Bit,
            SqlDataTypeOption.TinyInt => TinyInt,
            SqlDataTypeOption.SmallInt => SmallInt,
            SqlDataTypeOption.Int => Int,
            SqlDataTypeOption.BigInt => BigInt,
            SqlDataTypeOption.Decimal or SqlDataTypeOption.Numeric => Decimal(Arg(0, 18), Arg(1, 0)),
            SqlDataTypeOption.Money => Decimal(19, 4),
            SqlDataTypeOption.SmallMoney => Decimal(10, 4),
            SqlDataTypeOption.Float => Arg(0, 53) <= 24 ? new SqlType(SqlKind.Real) : Float,
            SqlDataTypeOption.Real => new SqlType(SqlKind.Real),
            SqlDataTypeOption.Char or SqlDataTypeOption.VarChar or SqlDataTypeOption.NChar or SqlDataTypeOption.NVarChar
                or SqlDataTypeOption.Text or SqlDataTypeOption.NText => NVarChar,
            SqlDataTypeOption.DateTime or SqlDataTypeOption.SmallDateTime => DateTime,
            SqlDataTypeOption.DateTime2 => DateTime2,
            SqlDataTypeOption.Date => new SqlType(SqlKind.Date),
            SqlDataTypeOption.UniqueIdentifier => Guid,
            SqlDataTypeOption.Binary or SqlDataTypeOption.VarBinary or SqlDataTypeOption.Image
                or SqlDataTypeOption.Timestamp or SqlDataTypeOption.Rowversion => VarBinary,
            _ => throw new SqlError(2715, $"Column, parameter, or variable: data type {sql.Name.BaseIdentifier.Value} is not supported by the stand-in."),
        };
    }

    // SQL Server's data type precedence, highest first (only the kinds the seam has).
    static readonly SqlKind[] Precedence =
    [
        SqlKind.DateTime2, SqlKind.DateTime, SqlKind.Date, SqlKind.Float, SqlKind.Real, SqlKind.Decimal,
        SqlKind.BigInt, SqlKind.Int, SqlKind.SmallInt, SqlKind.TinyInt, SqlKind.Bit,
        SqlKind.UniqueIdentifier, SqlKind.NVarChar, SqlKind.VarBinary,
    ];

    /// <summary>The type of an expression mixing a and b (CASE branches, COALESCE, comparisons);
    /// null stands for an untyped NULL.</summary>
    public static SqlType? Higher(SqlType? a, SqlType? b)
    {
        if (a == null || b == null) return a ?? b;
        if (a.Kind == SqlKind.Decimal || b.Kind == SqlKind.Decimal)
        {
            var ia = Array.IndexOf(Precedence, a.Kind);
            var ib = Array.IndexOf(Precedence, b.Kind);
            if (Math.Min(ia, ib) < Array.IndexOf(Precedence, SqlKind.Decimal)) return ia < ib ? a : b;
            var (pa, sa) = a.AsDecimal();
            var (pb, sb) = b.AsDecimal();
            var scale = Math.Max(sa, sb);
            return Decimal(Math.Max(pa - sa, pb - sb) + scale, scale);
        }
        return Array.IndexOf(Precedence, a.Kind) <= Array.IndexOf(Precedence, b.Kind) ? a : b;
    }

    /// <summary>Precision and scale of an exact numeric type seen as decimal.</summary>
    public (int P, int S) AsDecimal() => Kind switch
    {
        SqlKind.Decimal => (Precision, Scale),
        SqlKind.BigInt => (19, 0),
        SqlKind.Int => (10, 0),
        SqlKind.SmallInt => (5, 0),
        SqlKind.TinyInt => (3, 0),
        _ => (1, 0),
    };

    /// <summary>Result type of a + - * / % b for numeric operands (SQL Server's rules, decimal
    /// precision capped at 38).</summary>
    public static SqlType Arithmetic(BinaryExpressionType op, SqlType? a, SqlType? b)
    {
        a ??= b ?? Int;
        b ??= a;
        if (a.IsApprox || b.IsApprox) return Float;
        if (a.Kind != SqlKind.Decimal && b.Kind != SqlKind.Decimal)
        {
            var t = Higher(a, b)!;
            return t.Kind is SqlKind.Bit or SqlKind.TinyInt or SqlKind.SmallInt && op != BinaryExpressionType.Modulo ? Int : t;
        }
        var (p1, s1) = a.AsDecimal();
        var (p2, s2) = b.AsDecimal();
        int p, s;
        switch (op)
        {
            case BinaryExpressionType.Multiply: s = s1 + s2; p = p1 + p2 + 1; break;
            case BinaryExpressionType.Divide: s = Math.Max(6, s1 + p2 + 1); p = p1 - s1 + s2 + s; break;
            default: s = Math.Max(s1, s2); p = Math.Max(p1 - s1, p2 - s2) + s + 1; break;
        }
        if (p > 38)
        {
            s = Math.Max(Math.Min(s, 6), 38 - (p - s));
            p = 38;
        }
        return Decimal(p, Math.Min(s, p));
    }

    // ---- values ----

    /// <summary>Canonical text of stored date/time values: comparable as text, one format for
    /// date, datetime and datetime2.</summary>
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

    /// <summary>A CLR value (parameter, variable) as SQLite stores it.</summary>
    public static object ToSqlite(object? value) => value switch
    {
        null or DBNull => DBNull.Value,
        bool b => b ? 1L : 0L,
        byte or sbyte or short or ushort or int or uint or long => Convert.ToInt64(value, CultureInfo.InvariantCulture),
        decimal d => (double)d,
        float f => (double)f,
        double => value,
        System.DateTime dt => dt.ToString(DateFormat, CultureInfo.InvariantCulture),
        DateTimeOffset dto => dto.DateTime.ToString(DateFormat, CultureInfo.InvariantCulture),
        DateOnly d => d.ToDateTime(TimeOnly.MinValue).ToString(DateFormat, CultureInfo.InvariantCulture),
        System.Guid g => g.ToString("D"),
        string or byte[] => value,
        _ => value.ToString() ?? "",
    };

    /// <summary>A value read from SQLite (long, double, string, byte[] or DBNull) as the CLR value
    /// the front end sends for this type.</summary>
    public object? FromSqlite(object? v)
    {
        if (v == null || v is DBNull) return null;
        var inv = CultureInfo.InvariantCulture;
        switch (Kind)
        {
            case SqlKind.Bit: return v is string s ? s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1" : Convert.ToDouble(v, inv) != 0;
            // In C#'s default unchecked context these casts wrap on out-of-range values, so 300
            // read as tinyint gives 44, where SQL Server raises an arithmetic overflow error.
            case SqlKind.TinyInt: return (byte)ToLong(v);
            case SqlKind.SmallInt: return (short)ToLong(v);
            case SqlKind.Int: return (int)ToLong(v);
            case SqlKind.BigInt: return ToLong(v);
            case SqlKind.Decimal:
                var d = v switch { long l => l, double x => (decimal)x, _ => decimal.Parse(Convert.ToString(v, inv)!, NumberStyles.Float, inv) };
                // Only the scale is applied; a value with more integer digits than the precision
                // allows is returned as is, where SQL Server raises an arithmetic overflow error.
                return Math.Round(d, Scale, MidpointRounding.AwayFromZero);
            case SqlKind.Float: return Convert.ToDouble(v, inv);
            case SqlKind.Real: return Convert.ToSingle(v, inv);
            // Bytes are decoded as UTF-8, whereas SQL Server reads them as UTF-16 code units when
            // it converts binary to nvarchar.
            case SqlKind.NVarChar:
                return v switch
                {
                    string text => text,
                    double x => x.ToString("R", inv),
                    byte[] b => System.Text.Encoding.UTF8.GetString(b),
                    _ => Convert.ToString(v, inv),
                };
            case SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.Date:
                var dt = ParseDate(v) ?? throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                return Kind == SqlKind.Date ? dt.Date : dt;
            case SqlKind.UniqueIdentifier: return v is byte[] g ? new System.Guid(g) : System.Guid.Parse(Convert.ToString(v, inv)!);
            // Text turns into its UTF-8 bytes, whereas SQL Server yields UTF-16 bytes when it
            // converts nvarchar to varbinary.
            case SqlKind.VarBinary: return v is byte[] ? v : System.Text.Encoding.UTF8.GetBytes(Convert.ToString(v, inv)!);
        }
        return v;
    }

    static long ToLong(object v) => v switch
    {
        long l => l,
        double d => (long)Math.Truncate(d),
        string s when long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) => l,
        string s => (long)Math.Truncate(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)),
        _ => Convert.ToInt64(v, CultureInfo.InvariantCulture),
    };

    static readonly string[] DateFormats =
    [
        DateFormat, "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd",
        "yyyyMMdd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm",
    ];

    /// <summary>Date/time text (ISO forms, yyyyMMdd) or a number of days since 1900-01-01.</summary>
    public static System.DateTime? ParseDate(object? v)
    {
        var inv = CultureInfo.InvariantCulture;
        if (v is long or double) return new System.DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, inv));
        var s = Convert.ToString(v, inv)?.Trim();
        if (string.IsNullOrEmpty(s)) return new System.DateTime(1900, 1, 1);
        if (System.DateTime.TryParseExact(s, DateFormats, inv, DateTimeStyles.AllowWhiteSpaces, out var dt)) return dt;
        return System.DateTime.TryParse(s, inv, DateTimeStyles.AllowWhiteSpaces, out dt) ? dt : null;
    }
}

/// <summary>A SQL Server error raised by the engine: number, severity class and message.</summary>
public sealed class SqlError(int number, string message, byte @class = 16) : Exception(message)
{
    public int Number { get; } = number;
    public byte Class { get; } = @class;
    public ErrorResult ToResult() => new(Number, Class, Message);
}
