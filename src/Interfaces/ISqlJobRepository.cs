/*
 * Declares a nullable read of the SQL job; the interface is partial.
 */
using api.Models;

namespace api.Interfaces;

public partial interface ISqlJobRepository
{
    Task<SqlJob?> GetSqlJobAsync();

}
