// Stand-in for the NuGet package Biwen.EFCore.UseRowNumberForPaging, which the registry does not
// serve: UseRowNumberForPaging() makes EF Core's Skip/Take paging on SQL Server come out as a
// ROW_NUMBER() window instead of OFFSET ... FETCH, for servers that lack OFFSET/FETCH.
#pragma warning disable EF1001 // SqlServerQuerySqlGenerator is EF's own generator, extended here.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.SqlServer.Infrastructure.Internal;
using Microsoft.EntityFrameworkCore.SqlServer.Query.Internal;
using Microsoft.EntityFrameworkCore.Storage;

namespace Biwen.EFCore.UseRowNumberForPaging;

public static class RowNumberPagingExtensions
{
    public static SqlServerDbContextOptionsBuilder UseRowNumberForPaging(this SqlServerDbContextOptionsBuilder builder)
    {
        ((IRelationalDbContextOptionsBuilderInfrastructure)builder).OptionsBuilder
            .ReplaceService<IQuerySqlGeneratorFactory, RowNumberQuerySqlGeneratorFactory>();
        return builder;
    }
}

public class RowNumberQuerySqlGeneratorFactory(
    QuerySqlGeneratorDependencies dependencies,
    IRelationalTypeMappingSource typeMappingSource,
    ISqlServerSingletonOptions sqlServerSingletonOptions) : IQuerySqlGeneratorFactory
{
    public QuerySqlGenerator Create() =>
        new RowNumberQuerySqlGenerator(dependencies, typeMappingSource, sqlServerSingletonOptions);
}

/// <summary>
/// A SELECT with an offset becomes
/// SELECT [__rn].[c1], ... FROM (SELECT c1, ..., ROW_NUMBER() OVER(ORDER BY o) AS [__RowNumber__] FROM ...) AS [__rn]
/// WHERE [__rn].[__RowNumber__] > offset AND [__rn].[__RowNumber__] &lt;= offset + limit
/// (ordered by the row number when it is the outermost query).
/// </summary>
public class RowNumberQuerySqlGenerator(
    QuerySqlGeneratorDependencies dependencies,
    IRelationalTypeMappingSource typeMappingSource,
    ISqlServerSingletonOptions sqlServerSingletonOptions)
    : SqlServerQuerySqlGenerator(dependencies, typeMappingSource, sqlServerSingletonOptions)
{
    private const string RowNumber = "__RowNumber__";
    private const string Alias = "__rn";
    private SelectExpression? _windowed;
    private int _depth;

    protected override Expression VisitSelect(SelectExpression selectExpression)
    {
        _depth++;
        try
        {
            if (selectExpression.Offset == null || selectExpression.Projection.Any(p => string.IsNullOrEmpty(p.Alias)))
                return base.VisitSelect(selectExpression);

            // A subquery keeps its alias: base writes "(...) AS [alias]" and the window wraps it
            // in a second pair under the same alias.
            var alias = selectExpression.Alias;
            var window = alias ?? Alias;
            var helper = Dependencies.SqlGenerationHelper;
            var rn = helper.DelimitIdentifier(RowNumber, window);
            var aliasIndent = alias == null ? null : Sql.AppendLine("(").Indent();
            Sql.Append("SELECT ")
                .Append(string.Join(", ", selectExpression.Projection.Select(p => helper.DelimitIdentifier(p.Alias, window))))
                .AppendLine().Append("FROM ");
            var outer = _windowed;
            _windowed = selectExpression;
            if (alias == null)
            {
                Sql.Append("(");
                using (Sql.Indent())
                {
                    Sql.AppendLine();
                    base.VisitSelect(selectExpression);
                }
                Sql.AppendLine().Append(") AS ").Append(helper.DelimitIdentifier(Alias));
            }
            else
            {
                base.VisitSelect(selectExpression);
            }
            _windowed = outer;
            Sql.AppendLine().Append("WHERE ").Append(rn).Append(" > ");
            Visit(selectExpression.Offset);
            if (selectExpression.Limit != null)
            {
                Sql.Append(" AND ").Append(rn).Append(" <= ");
                Visit(selectExpression.Offset);
                Sql.Append(" + ");
                Visit(selectExpression.Limit);
            }
            if (_depth == 1)
                Sql.AppendLine().Append("ORDER BY ").Append(rn);
            if (aliasIndent != null)
            {
                aliasIndent.Dispose();
                Sql.AppendLine().Append(") AS ").Append(helper.DelimitIdentifier(alias!));
            }
            return selectExpression;
        }
        finally
        {
            _depth--;
        }
    }

    protected override void GenerateProjection(SelectExpression selectExpression)
    {
        base.GenerateProjection(selectExpression);
        if (selectExpression != _windowed)
            return;
        Sql.Append(", ROW_NUMBER() OVER(ORDER BY ");
        if (selectExpression.Orderings.Count == 0)
            Sql.Append("(SELECT 1)");
        for (var i = 0; i < selectExpression.Orderings.Count; i++)
        {
            if (i > 0)
                Sql.Append(", ");
            Visit(selectExpression.Orderings[i]);
        }
        Sql.Append(") AS ").Append(Dependencies.SqlGenerationHelper.DelimitIdentifier(RowNumber));
    }

    protected override void GenerateOrderings(SelectExpression selectExpression)
    {
        if (selectExpression != _windowed)
            base.GenerateOrderings(selectExpression);
    }

    protected override void GenerateLimitOffset(SelectExpression selectExpression)
    {
        if (selectExpression != _windowed)
            base.GenerateLimitOffset(selectExpression);
    }
}
