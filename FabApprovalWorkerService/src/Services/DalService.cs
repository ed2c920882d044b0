/*
 * Runs SQL through one injected connection with Dapper for reads and Dapper.Contrib for bulk
 * updates. Each call opens the connection, runs, and closes it in a finally block, so the
 * connection is never left open between calls. Failures are logged and rethrown to the caller.
 * Because every call shares one connection, calls on the same instance must not overlap.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using System.Data;
using System.Data.SqlClient;

namespace FabApprovalWorkerService.Services;

public class DalService : IDalService
{
    private readonly IDbConnection _dbConnection;
    private readonly ILogger<DalService> _logger;

    public DalService(IDbConnection dbConnection,
        ILogger<DalService> logger)
    {
        _dbConnection = dbConnection;

        if (_dbConnection is null)
        {
            throw new ArgumentNullException("IDbConnection not injected");
        }

        _logger = logger;

        if (_logger is null)
        {
            throw new ArgumentNullException("ILogger not injected");
        }
    }

    public async Task<IEnumerable<T>> QueryAsync<T>(string sql)
    {
        if (sql is null)
        {
            throw new ArgumentNullException("sql cannot be null");
        }
        try
        {
            _logger.LogInformation("Attempting to perform query with {sql}", sql);
            // The connection must be closed at this point, because the finally block closes it
            // after each call.
            _dbConnection.Open();
            return await _dbConnection.QueryAsync<T>(sql);
        }
        catch (Exception ex)
        {
            _logger.LogError("An exception occurred while attempting to perform a query. Exception: {ex}", ex.Message);
            // A bare throw keeps the original stack trace, so callers such as UserService decide
            // how to handle the error.
            throw;
        }
        finally
        {
            _dbConnection.Close();
        }
    }

    public async Task<bool> UpdateAsync<T>(ICollection<T> collection)
    {
        if (collection is null)
        {
            throw new ArgumentNullException("collection cannot be null");
        }

        try
        {
            _logger.LogInformation("Attempting to perform a bulk update");
            _dbConnection.Open();
            // Dapper.Contrib issues one UPDATE per item, keyed on the [Key] property, and returns
            // true when at least one row changed. An empty collection therefore gives false.
            return await _dbConnection.UpdateAsync(collection);
        }
        catch (Exception ex)
        {
            _logger.LogError("An exception occurred while attempting to perform a bulk update. Exception: {ex}", ex.Message);
            throw;
        }
        finally
        {
            _dbConnection.Close();
        }
    }
}
