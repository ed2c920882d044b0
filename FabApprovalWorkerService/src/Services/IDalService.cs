/*
 * Declares the data-access contract, a raw SQL query and a bulk update, that DalService
 * implements.
 */
using Dapper;
using Dapper.Contrib.Extensions;

namespace FabApprovalWorkerService.Services
{
    public interface IDalService
    {
        Task<IEnumerable<T>> QueryAsync<T>(string sql);
        Task<bool> UpdateAsync<T>(ICollection<T> collection);
    }
}
